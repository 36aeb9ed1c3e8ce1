// Stand-in for Ready Player Me's avatar loading (ReadyPlayerMe.Core): AvatarObjectLoader and
// AvatarLoader fetch the .glb through UnityWebRequest (HTTP, or a file URI), read the GLB's node
// tree with Newtonsoft and build a GameObject hierarchy named after the nodes; a failure gets a
// FailureType from the HTTP status (404: MetadataDownloadError, whose message says "Not Found").
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using StandIns;
using UnityEngine;
using UnityEngine.Networking;

namespace ReadyPlayerMe.Core
{
    /// <summary>Why a load failed.</summary>
    public enum FailureType
    {
        /// <summary>Not a URL and not a valid short code.</summary>
        ShortCodeError,
        /// <summary>The avatar does not exist (HTTP 404).</summary>
        MetadataDownloadError,
        /// <summary>Any other download failure.</summary>
        ModelDownloadError,
        /// <summary>The file is not a readable GLB.</summary>
        ModelImportError
    }

    /// <summary>Body type of an avatar.</summary>
    public enum BodyType
    {
        /// <summary>Unknown.</summary>
        None,
        /// <summary>Legs included.</summary>
        FullBody,
        /// <summary>Upper body only.</summary>
        HalfBody
    }

    /// <summary>Load settings asset (mesh LOD, textures); this stand-in loads the file as it is.</summary>
    public class AvatarConfig : ScriptableObject
    {
    }

    /// <summary>What is known about a loaded avatar.</summary>
    public class AvatarMetadata
    {
        /// <summary>FullBody when the skeleton has legs, else HalfBody.</summary>
        public BodyType BodyType;
    }

    /// <summary>Arguments of a completed load.</summary>
    public class CompletionEventArgs : EventArgs
    {
        /// <summary>The avatar's root object.</summary>
        public GameObject Avatar;
        /// <summary>The URL it was loaded from.</summary>
        public string Url;
        /// <summary>Its metadata.</summary>
        public AvatarMetadata Metadata;
    }

    /// <summary>Arguments of a failed load.</summary>
    public class FailureEventArgs : EventArgs
    {
        /// <summary>The failure kind.</summary>
        public FailureType Type;
        /// <summary>What went wrong (with the HTTP reason, e.g. "Not Found").</summary>
        public string Message;
        /// <summary>The URL or short code asked for.</summary>
        public string Url;
    }

    /// <summary>Loads an avatar from a .glb URL or a six-character short code; results arrive on the frame loop.</summary>
    public class AvatarObjectLoader
    {
        private readonly bool useEyeAnimations;

        /// <summary>Raised with the built avatar.</summary>
        public event EventHandler<CompletionEventArgs> OnCompleted;

        /// <summary>Raised when the avatar cannot be loaded.</summary>
        public event EventHandler<FailureEventArgs> OnFailed;

        /// <summary>A loader; useEyeAnimations adds an EyeAnimationHandler to loaded avatars.</summary>
        public AvatarObjectLoader(bool useEyeAnimations = true)
        {
            this.useEyeAnimations = useEyeAnimations;
        }

        /// <summary>Loads a .glb URL or a short code (https://models.readyplayer.me/&lt;code&gt;.glb); failures are logged as warnings.</summary>
        public void LoadAvatar(string url)
        {
            Load(url, null, false);
        }

        /// <summary>Starts the load through UnityWebRequest (HTTP, or a file URI for a local path).</summary>
        protected void Load(string url, Transform parent, bool silent)
        {
            string source = url?.Trim() ?? "";
            if (Regex.IsMatch(source, "^[A-Za-z0-9]{6}$"))
            {
                source = $"https://models.readyplayer.me/{source}.glb";
            }
            else if (Path.IsPathRooted(source))
            {
                source = new Uri(source).AbsoluteUri;
            }
            if (!Regex.IsMatch(source, "^(https?|file)://"))
            {
                PluginFrames.Next(() => Fail(url, FailureType.ShortCodeError, $"Invalid avatar URL or short code: {url}", silent));
                return;
            }
            var request = UnityWebRequest.Get(source);
            request.SendWebRequest();
            PluginFrames.Add(() =>
            {
                if (!request.isDone)
                {
                    return false;
                }
                if (request.result == UnityWebRequest.Result.Success)
                {
                    Finish(url, request.downloadHandler.data, parent, silent);
                }
                else
                {
                    var type = request.responseCode == 404 ? FailureType.MetadataDownloadError : FailureType.ModelDownloadError;
                    Fail(url, type, $"Failed to download {source}: {request.error}", silent);
                }
                request.Dispose();
                return true;
            });
        }

        private void Finish(string url, byte[] glb, Transform parent, bool silent)
        {
            GameObject avatar;
            BodyType bodyType;
            try
            {
                avatar = GlbBuilder.Build(Path.GetFileNameWithoutExtension(new Uri(new Uri("file:///"), url).AbsolutePath), glb, out bodyType);
            }
            catch (Exception e) when (e is InvalidDataException || e is Newtonsoft.Json.JsonException || e is ArgumentException)
            {
                Fail(url, FailureType.ModelImportError, $"Failed to import {url}: {e.Message}", silent);
                return;
            }
            if (parent != null)
            {
                avatar.transform.SetParent(parent, false);
            }
            if (useEyeAnimations)
            {
                avatar.AddComponent<EyeAnimationHandler>();
            }
            OnCompleted?.Invoke(this, new CompletionEventArgs { Avatar = avatar, Url = url, Metadata = new AvatarMetadata { BodyType = bodyType } });
        }

        private void Fail(string url, FailureType type, string message, bool silent)
        {
            if (!silent)
            {
                Debug.LogWarning($"Avatar load failed ({type}): {message}");
            }
            OnFailed?.Invoke(this, new FailureEventArgs { Type = type, Message = message, Url = url });
        }
    }

    /// <summary>The loader the LOD utility uses: a config per load, and a silent variant for bundled files.</summary>
    public class AvatarLoader : AvatarObjectLoader
    {
        /// <summary>A loader without eye animations.</summary>
        public AvatarLoader() : base(false)
        {
        }

        /// <summary>Loads url under parent (may be null); failures are logged.</summary>
        public void LoadAvatar(string url, Transform parent, AvatarConfig config)
        {
            Load(url, parent, false);
        }

        /// <summary>As LoadAvatar, without logging failures.</summary>
        public void SilentLoadAvatar(string url, Transform parent, AvatarConfig config)
        {
            Load(url, parent, true);
        }
    }

    /// <summary>Builds a GameObject tree from a GLB's JSON chunk: nodes, translation/rotation/scale, skinned meshes.</summary>
    internal static class GlbBuilder
    {
        public static GameObject Build(string name, byte[] glb, out BodyType bodyType)
        {
            if (glb == null || glb.Length < 20 || Encoding.ASCII.GetString(glb, 0, 4) != "glTF" || Encoding.ASCII.GetString(glb, 16, 4) != "JSON")
            {
                throw new InvalidDataException("not a GLB file");
            }
            var json = JObject.Parse(Encoding.UTF8.GetString(glb, 20, BitConverter.ToInt32(glb, 12)));
            var nodes = json["nodes"] as JArray ?? new JArray();
            var objects = nodes.Select((n, i) => new GameObject((string)n["name"] ?? "Node" + i)).ToArray();
            var root = new GameObject(name);
            for (int i = 0; i < nodes.Count; i++)
            {
                foreach (var child in nodes[i]["children"] ?? new JArray())
                {
                    objects[(int)child].transform.SetParent(objects[i].transform, false);
                }
            }
            var sceneRoots = json["scenes"]?[(int?)json["scene"] ?? 0]?["nodes"]?.Select(n => (int)n);
            foreach (int i in sceneRoots ?? Enumerable.Range(0, nodes.Count).Where(i => objects[i].transform.parent == null))
            {
                objects[i].transform.SetParent(root.transform, false);
            }
            for (int i = 0; i < nodes.Count; i++)
            {
                var node = nodes[i];
                var t = objects[i].transform;
                if (node["translation"] is JArray p)
                {
                    t.localPosition = new Vector3((float)p[0], (float)p[1], (float)p[2]);
                }
                if (node["rotation"] is JArray r)
                {
                    t.localRotation = new Quaternion((float)r[0], (float)r[1], (float)r[2], (float)r[3]);
                }
                if (node["scale"] is JArray s)
                {
                    t.localScale = new Vector3((float)s[0], (float)s[1], (float)s[2]);
                }
                if (node["mesh"] != null)
                {
                    var renderer = objects[i].AddComponent<SkinnedMeshRenderer>();
                    renderer.sharedMesh = new Mesh { name = (string)json["meshes"]?[(int)node["mesh"]]?["name"] ?? objects[i].name };
                    var skin = node["skin"] != null ? json["skins"]?[(int)node["skin"]] : null;
                    if (skin != null)
                    {
                        renderer.bones = skin["joints"].Select(j => objects[(int)j].transform).ToArray();
                        renderer.rootBone = skin["skeleton"] != null ? objects[(int)skin["skeleton"]].transform : renderer.bones.FirstOrDefault();
                    }
                }
            }
            bodyType = objects.Any(o => o.name.Contains("LeftUpLeg") || o.name.Contains("LeftFoot")) ? BodyType.FullBody : BodyType.HalfBody;
            return root;
        }
    }
}
