/*
 * Loads an avatar through the ReadyPlayerMe AvatarLoader, moves its mesh onto a template avatar
 * and wraps the resulting skinned renderers in a LODGroup. It also stores the avatar address and
 * packs or applies bone poses as gzipped JSON. Awake must run first, because it fills the static
 * config arrays that LoadLodAvatar indexes. LoadLodAvatar keeps one request in flight through a
 * loading flag that its completion and failure handlers clear. A failure restarts the whole method
 * rather than resuming it. CalculateArmatureDataJson and ApplyArmatureDataJson are a matched pair:
 * the first writes paths relative to the avatar's parent, and the second resolves them there.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using ReadyPlayerMe.Core;
using TMPro;
using System.Threading.Tasks;
using System;
using System.IO;
using System.IO.Compression;
using UnityEngine.Networking;

namespace MetaversePack.Runtime
{
    public class AvatarLoaderUtility : MonoBehaviour
    {
        /// <summary>
        /// Used in place of the saved address once a load reports "Not Found" or has failed ten
        /// times. Only derived classes can replace it.
        /// </summary>
        public static string defaultAvatarUrl { get; protected set; } = "https://models.readyplayer.me/64254d09f5e32e9206d50ef7.glb";
        private const string PLAYER_PREF_AVATAR_URL = "AvatarUrl";
        /// <summary>
        /// Receives the template avatar once the loaded mesh has been moved onto it and its
        /// LODGroup has been added.
        /// </summary>
        public delegate void OnAvatarLoaded(GameObject mainAvatar);
        /// <summary>
        /// Copies the config arrays from the AvatarLoaderConfig asset under Resources into static
        /// fields. Every instance shares them, so each later Awake overwrites them for all callers.
        /// </summary>
        protected virtual void Awake()
        {
            var loaderConfig = Resources.Load("AvatarLoaderConfig") as AvatarLoaderConfig;

            lodConfigsLocal = loaderConfig.localConfigs;
            lodConfigsRemote = loaderConfig.remoteConfigs;
            lodConfigsLocalVR = loaderConfig.vrLocalConfigs;
        }

        private static AvatarConfig[] lodConfigsLocal;
        private static AvatarConfig[] lodConfigsRemote;
        private static AvatarConfig[] lodConfigsLocalVR;

        /// <summary>
        /// Declared async void, so callers cannot await it; the result arrives through
        /// onAvatarLoadedCallback. useDefaultAvatar and failCount carry state into the retries that
        /// onFailure starts as new, independent calls.
        /// </summary>
        public static async void LoadLodAvatar(GameObject templateAvatar, string remoteUrl = null, OnAvatarLoaded onAvatarLoadedCallback = null, bool useDefaultAvatar = false, ushort failCount = 0)
        {
            GameObject mainAvatar = null;
            BodyType bodyType = BodyType.None;

            SkinnedMeshRenderer mainMeshRenderer = null;

            List<SkinnedMeshRenderer> meshRenderersList = new List<SkinnedMeshRenderer>();

            // Set before each request and cleared by whichever handler runs. The loops below poll
            // it, so only one request is outstanding at a time.
            bool loading = false;

            // Each failure ends this call and starts a fresh one with the raised count. A "Not
            // Found" message or the tenth failure switches to the default avatar; other errors
            // retry the same URL. Once the default avatar fails from the tenth failure on, loading
            // stops.
            EventHandler<FailureEventArgs> onFailure = delegate (object sender, FailureEventArgs args)
            {
                failCount++;
                loading = false;
                if (useDefaultAvatar && failCount >= 10)
                    return;

                if(args.Message.Contains("Not Found") || failCount >= 10)//Se avatar non trovato si carica default
                {
                    LoadLodAvatar(templateAvatar, remoteUrl, onAvatarLoadedCallback, true, failCount);
                }
                else//altrimenti crasha per atra causa,si riprova
                {
                    LoadLodAvatar(templateAvatar, remoteUrl, onAvatarLoadedCallback, false, failCount);
                }

            };

            // Index into the chosen config array. It is advanced inside the load call, which ends
            // the loop below after its first request. It also sets the sibling index of renderers
            // added for later levels.
            int lodLevel = 0;
            EventHandler<CompletionEventArgs> onCompleted = delegate (object sender, CompletionEventArgs args)
            {
                // The first completed load supplies the mesh, which TransferMesh puts on the
                // template. Template renderers left without a mesh are destroyed, and the last one
                // that has a mesh becomes mainMeshRenderer.
                if (mainAvatar == null)
                {
                    bodyType = args.Metadata.BodyType;
                    mainAvatar = args.Avatar;
                    mainAvatar.name = args.Avatar.name + LOD_MESH_SUFFIX;

                    mainAvatar.transform.position = templateAvatar.transform.position;
                    mainAvatar.transform.rotation = templateAvatar.transform.rotation;

                    AvatarMeshHelper.TransferMesh(mainAvatar, templateAvatar);

                    foreach (SkinnedMeshRenderer r in templateAvatar.GetComponentsInChildren<SkinnedMeshRenderer>())
                    {
                        if (!r.sharedMesh)
                        {
                            Destroy(r.gameObject);
                        }
                        else
                        {
                            mainMeshRenderer = r;
                        }
                    }

                    mainAvatar = templateAvatar;

                    // Kept hidden until AddLodGroup enables every renderer together.
                    mainMeshRenderer.enabled = false;
                    meshRenderersList.Add(mainMeshRenderer);
                }
                else
                {
                    //La destroy non distrugge immediatmente 
                    //Pertanto in un primo nuovo caricamento di uno stesso avatar
                    //mentre il precedente ancora deve essere distrutto
                    //succede un baco che non gestisce bene Skinnedmeshrender che essendo due risulta disabled sull'ultimo ( disabled res la mesh null)

                    //per questo motivo copiamo i trasform e creiamo nuove skinned per ogni avatar
                    //altrimenti SkinnedMeshRenderer sarebbere uguale sullo stesso di prima


                    args.Avatar.transform.position = templateAvatar.transform.position;
                    args.Avatar.transform.rotation = templateAvatar.transform.rotation;
                    // Each later level gets a fresh GameObject with a copied renderer. It shares
                    // the loaded mesh and material and the first level's root bone and bones, so
                    // all levels deform with one skeleton. CopyComponent skips properties, which
                    // is why these are set by hand.
                    GameObject lodRendererObject = new GameObject("Renderer_Avatar" + string.Format("{0}{1}", LOD_MESH_SUFFIX, lodLevel));
                    SkinnedMeshRenderer skinnedMesh = CopyComponent(templateAvatar.GetComponentInChildren<SkinnedMeshRenderer>(), lodRendererObject);//Aggiungo una copia ad ogni singolo mesh renderer di ogni avatar LOD
                    SkinnedMeshRenderer originalMesh = args.Avatar.GetComponentInChildren<SkinnedMeshRenderer>();
                    skinnedMesh.sharedMesh = originalMesh.sharedMesh;
                    skinnedMesh.sharedMaterial = originalMesh.sharedMaterial;
                    skinnedMesh.transform.SetParent(mainAvatar.transform);
                    skinnedMesh.transform.SetSiblingIndex(lodLevel);

                    skinnedMesh.rootBone = mainMeshRenderer.rootBone;
                    skinnedMesh.bones = mainMeshRenderer.bones;
                    skinnedMesh.enabled = false;

                    meshRenderersList.Add(skinnedMesh);
                }

                // mainAvatar already points at the template, so this removes only the loaded
                // object once its mesh has been taken. Clearing loading afterwards releases the
                // waiting loop.
                Destroy(args.Avatar);
                loading = false;
            };

            while (lodLevel < 1)
            {
                while (loading)
                {
                    await Task.Delay(100);
                }
                loading = true;

                // Default mode swaps in the default address, which also selects the remote branch
                // and the remote configs.
                if (useDefaultAvatar)
                {
                    remoteUrl = defaultAvatarUrl;
                }

                var loader = new AvatarLoader();

                loader.OnCompleted += onCompleted;
                loader.OnFailed += onFailure;
                if (!string.IsNullOrEmpty(remoteUrl))
                {
                    lodLevel =0;
                    if (lodLevel < lodConfigsRemote.Length)
                        loader.LoadAvatar(remoteUrl, null, lodConfigsRemote[lodLevel++]);
                }
                else if (Application.platform == RuntimePlatform.Android)
                {
                    if (lodLevel < lodConfigsLocalVR.Length)
                    {
                        // On Android the streaming-assets path is passed as it is; other platforms
                        // turn it into a file URI first.
                        loader.SilentLoadAvatar(Path.Combine(Application.streamingAssetsPath, $"avatar_name.glb"), null, lodConfigsLocalVR[lodLevel++]);
                    }
                }
                else
                {
                    if (lodLevel < lodConfigsLocal.Length)
                        loader.SilentLoadAvatar(new Uri(Path.Combine(Application.streamingAssetsPath, $"avatar_name.glb")).AbsoluteUri, null, lodConfigsLocal[lodLevel++]);
                }
            }
            // The last LOD must finish loading before the group is built.
            while (loading)
            {
                await Task.Yield();
            }
            // A failed load ends here; onFailure has started any retry.
            if (mainAvatar == null)
                return;

            AddLodGroup(!string.IsNullOrEmpty(remoteUrl) ? lodConfigsRemote : Application.platform == RuntimePlatform.Android ? lodConfigsLocalVR : lodConfigsLocal, mainAvatar, meshRenderersList);
            Debug.Log("Avatars Loaded! Gender->" + bodyType);
            if (onAvatarLoadedCallback != null)
                onAvatarLoadedCallback(mainAvatar);

            if (useDefaultAvatar) //Se l'avatar non viene trovato lo si comunica all'utente e si carica quello di default
            {
                // Not awaited; the notice hides itself ten seconds later.
                SendNoAvatarMessage();
            }
        }

        /// <summary>
        /// Stores the address under the AvatarUrl key and also sends it to the server.
        /// </summary>
        public static void SetNewAvatarURL(string url)
        {
            PlayerPrefs.SetString(PLAYER_PREF_AVATAR_URL, url); // We save the new link locally

            // We save the link in the server
            NetworkCommunication.SaveAvatarURL(url);
        }

        /// <summary>
        /// Returns false with a null code when the stored address is missing or empty. Otherwise it
        /// returns the address and sends it to the server again on every such check.
        /// </summary>
        public static bool IsAvatarLinked(out string avatarCode)
        {
            //Check if there is an avatar URL saved
            if (!PlayerPrefs.HasKey(PLAYER_PREF_AVATAR_URL) || string.IsNullOrEmpty(PlayerPrefs.GetString(PLAYER_PREF_AVATAR_URL)))
            {
                avatarCode = null;
                return false;
            }

            avatarCode = PlayerPrefs.GetString(PLAYER_PREF_AVATAR_URL);

            // We save the link in the server
            NetworkCommunication.SaveAvatarURL(avatarCode);

            return true;

        }

        /// <summary>
        /// Adds a component of the original's runtime type, not T, and copies only public fields
        /// through reflection. Properties are left at their defaults for the caller to set.
        /// </summary>
        static T CopyComponent<T>(T original, GameObject destination) where T : Component
        {
            System.Type type = original.GetType();
            Component copy = destination.AddComponent(type);
            var fields = type.GetFields();
            foreach (var field in fields)
            {
                field.SetValue(copy, field.GetValue(original));
            }
            return copy as T;
        }

        /// <summary>
        /// True when any keyword is a substring of compareString; an empty keyword array gives
        /// false.
        /// </summary>
        internal static bool contains(String compareString, String[] keywords)
        {
            bool contains = false;
            foreach (String keyword in keywords)
            {
                if (compareString.Contains(keyword))
                {
                    contains = true;
                }
            }
            return contains;
        }


        /// <summary>
        /// Shows a notice in the hint bar that a default avatar was loaded, then hides it after ten
        /// seconds.
        /// </summary>
        private static async Task SendNoAvatarMessage()
        {
            InteractionManager.interactionText.text = "È stato caricato un avatar predefinito perchè non siamo riusciti a trovare il tuo avatar. Ti invitiamo a ricrearlo tornando al menù principale";
            InteractionManager.ShowHintBar();
            await Task.Delay(10000);

            InteractionManager.HideHintBar();
        }


        private const string LOD_MESH_SUFFIX = "_LOD";
        private static LODGroup lodGroup = null;

        /// <summary>
        /// Enables one renderer per config and gives LOD i the threshold 1.05 − (i+1)/n. With three
        /// configs this is 0.717, 0.383 and 0.05, and the last is then set to 0 so the lowest level
        /// stays shown at any size. meshRenderersList needs as many entries as lodConfigs.
        /// </summary>
        static void AddLodGroup(AvatarConfig[] lodConfigs, GameObject mainAvatar, List<SkinnedMeshRenderer> meshRenderersList)
        {
            lodGroup = mainAvatar.AddComponent<LODGroup>();


            LOD[] lodList = new LOD[lodConfigs.Length];
            for (int i = 0; i < lodConfigs.Length; i++)
            {
                meshRenderersList[i].enabled = true;
                lodList[i] = new LOD(1.05f - (i + 1f) / lodConfigs.Length, new Renderer[] { meshRenderersList[i] });
            }
            lodList[lodConfigs.Length - 1].screenRelativeTransitionHeight = 0;


            lodGroup.SetLODs(lodList);
            lodGroup.RecalculateBounds();
        }

        /// <summary>
        /// Records the root's pose, then every descendant depth first, and returns them as gzipped
        /// UTF-8 JSON. The avatar must have a parent, since paths stop there.
        /// </summary>
        public static byte[] CalculateArmatureDataJson(Transform mainAvatarTrans)
        {
            byte[] Zip(string str)
            {
                var bytes = Encoding.UTF8.GetBytes(str);

                using (var msi = new MemoryStream(bytes))
                using (var mso = new MemoryStream())
                {
                    // The GZipStream is closed before ToArray so its last block and footer reach
                    // the output.
                    using (var gs = new GZipStream(mso, CompressionMode.Compress))
                    {
                        msi.CopyTo(gs);
                    }

                    return mso.ToArray();
                }
            }

            List<AvatarArmatureTransformData> armatureTransformDatasList = new List<AvatarArmatureTransformData>();

            void addTransformToArray(Transform trans)
            {
                foreach (Transform child in trans)
                {
                    armatureTransformDatasList.Add(new AvatarArmatureTransformData(
                        GetGameObjectPath(child.gameObject), 
                        child.localPosition, 
                        child.localRotation));

                    if (child.childCount > 0)
                        addTransformToArray(child);
                }
            }

            // Climbs until it meets an ancestor named like the avatar's parent. With parent
            // Holder, bone Hips gives "/Avatar/Armature/Hips", and the leading slash is then
            // dropped. The stop goes by name, so an ancestor sharing that name ends the path
            // early.
            string GetGameObjectPath(GameObject obj)
            {
                string path = "/" + obj.name;
                while (obj.transform.parent != null && obj.transform.parent.name != mainAvatarTrans.parent.name)
                {
                    obj = obj.transform.parent.gameObject;
                    path = "/" + obj.name + path;
                }
                path = path.Remove(0, 1);
                return path;
            }

            armatureTransformDatasList.Add(new AvatarArmatureTransformData(
                        mainAvatarTrans.name,
                        mainAvatarTrans.localPosition,
                        mainAvatarTrans.localRotation));

            addTransformToArray(mainAvatarTrans);

            return Zip(JsonUtility.ToJson(new AvatarArmatureTransformDataArray(armatureTransformDatasList.ToArray())));
        }

        /// <summary>
        /// Decompresses, parses and resolves each path with Find under avatarTrans.parent. The
        /// root's bare name finds the avatar itself, and entries whose path is not found are
        /// skipped.
        /// </summary>
        public static void ApplyArmatureDataJson(byte[] dataJson, Transform avatarTrans)
        {
            string Unzip(byte[] bytes)
            {
                using (var msi = new MemoryStream(bytes))
                using (var mso = new MemoryStream())
                {
                    using (var gs = new GZipStream(msi, CompressionMode.Decompress))
                    {
                        gs.CopyTo(mso);
                    }

                    return Encoding.UTF8.GetString(mso.ToArray());
                }
            }

            AvatarArmatureTransformDataArray armatureTransformDatasJson = JsonUtility.FromJson<AvatarArmatureTransformDataArray>(Unzip(dataJson));
            
            var parent = avatarTrans.parent;

            foreach (var item in armatureTransformDatasJson._armatureTransformDatas)
            {
                var bone = parent.Find(item._path);
                if (bone)
                {
                    bone.localPosition = item._localPosition;
                    bone.localRotation = item._localRotation;
                }

            }
        }
    }
}
