/*
 * Spawns the local player over the network at this object's position, places the main camera under
 * it at its camera offset, and then wires the player into other scene managers. Awake does the
 * spawn and camera move so that Player.Start, which caches Camera.main, finds the camera already
 * attached. Respawn later teleports the player back here behind a loading panel.
 */
using Cinemachine;
using Photon.Pun;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

namespace MetaversePack.Runtime
{
    public class PlayerSpawner : MonoBehaviour
    {
        [SerializeField]
        protected string playerPrefabPrefix;

        protected GameObject playerObj;
        protected Player player;

        [Header("Oculus")]
        [SerializeField]
        private InputActionAsset inputActionAsset;
        [SerializeField]
        private GameObject leftControllerPrefab;
        [SerializeField]
        private GameObject rightControllerPrefab;
        [SerializeField]
        private GameObject locomotionPrefab;

        protected virtual void Awake()
        {
            //instanzio il giocatore
            playerObj = PhotonNetwork.Instantiate(playerPrefabPrefix + " Me", transform.position, transform.rotation, 0);
            // The prefab is looked up by name with the suffix " Me", and instantiating it runs
            // Player.Awake straight away.
            player = playerObj.GetComponentInChildren<Player>();

            // Builds a tagged camera with an AudioListener when the scene has none, so the code
            // below always has a Camera.main.
            if(Camera.main == null)
            {
                var cam = new GameObject("MainCamera");
                cam.tag = "MainCamera";
                cam.AddComponent<Camera>();
                cam.AddComponent<AudioListener>();
            }

            //spostamento main camera
            Transform cameraTransform = Camera.main.transform;
            cameraTransform.SetParent(player.transform);
            cameraTransform.position = player.cameraOffsetTransform.position;
            cameraTransform.rotation = player.cameraOffsetTransform.rotation;
        }
        protected virtual void Start()
        {
            //eliminazione UI del proprio player
            try
            {
                // Removes the local player's own nameplate. Exceptions, such as a missing
                // PlayerUIManager child, are swallowed so that Start carries on.
                ConnectionStabilizer.player = playerObj.GetComponent<Player>();
                Destroy(player.gameObject.GetComponentInChildren<PlayerUIManager>().gameObject);
            }
            catch { };

            //passo riferimento alla scena della voice manager ui
            FindObjectOfType<VoiceUIManager>().player = player;

            // Reports entry into the room through a web RPC, passing the user id and the active
            // scene name as query parameters.
            if (ConnectionStabilizer.Instance.sendTrackingInfo)
                SendTrackingInfo();
        }

        void SetLayerRecursively(GameObject obj, int newLayer)
        {
            // Works depth-first: it sets the layer on this object, then on every descendant.
            obj.layer = newLayer;

            foreach (Transform child in obj.transform)
            {
                SetLayerRecursively(child.gameObject, newLayer);
            }
        }

        private void SendTrackingInfo()
        {
            string queryString = $"EnterNewRoom?userid={ConnectionStabilizer.userID}&sede={SceneManager.GetActiveScene().name}";

            ConnectionStabilizer.Instance.WebRpcCall(queryString, null, true, null, null);
        }

        public void Respawn()
        {
            InGameMenu.OnLoadingPanelEnter?.Invoke();
            StartCoroutine(TeleportToPoint());
        }

        IEnumerator TeleportToPoint()
        {
            // Waits 0.8 s after the loading panel is raised before moving the player.
            yield return new WaitForSeconds(0.8f);

            //ho avato problemi con controllato che usava controller + navmesh, non classica AD
            Transform t = playerObj.transform;

            // Controls go off before the move and return 0.1 s later in ReEnableControls. The
            // loading panel closes straight after the move, without waiting for the re-enable.
            player.ToggleControls(false);

            t.position = transform.position;
            t.rotation = transform.rotation;

            StartCoroutine(ReEnableControls());

            InGameMenu.OnLoadingPanelExit?.Invoke();
        }

        IEnumerator ReEnableControls()
        {
            yield return new WaitForSeconds(0.1f);
            player.ToggleControls(true);
        }
    }
}
