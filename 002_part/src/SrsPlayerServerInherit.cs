/*
 * Extends SrsPlayer with a static instance, a play URL built from the configured server address
 * and the room name, and switching between a live stream and an offline screen. Awake builds the
 * URL and starts streaming if the room's streaming-active property is already set. Start then
 * locates the decoders, the default screen renderer and the fullscreen offline CanvasGroup.
 * SetStreamingOn waits for serverInitialized before resuming webRtcUpdate or rebuilding the
 * server, while SetStreamingOff stops it and restores the offline look.
 */
using System.Collections;
using System.Linq;
using Photon.Pun;
using NormelorUtility;
using UnityEngine;

public class SrsPlayerServerInherit : SrsPlayer
{
    public static SrsPlayerServerInherit instance;

    [field: Header("Server URL")]
    [field: SerializeField] public string serverIp { get; private set; } = "192.168.0.107";

    protected override void Awake()
    {
        // The first instance wins; later ones still run but leave the static pointing at the
        // first.
        if (instance == null)
        {
            instance = this;
        }

        base.Awake();
        // The stream name is the app prefix followed by the room name, so each room plays its own
        // stream; this needs a joined room.
        url = "http://" + serverIp + ":1985/rtc/v1/whip-play/?app=live&stream=" + MetaversePack.Runtime.ConnectionStabilizer.appPrefix +
              PhotonNetwork.CurrentRoom.Name;

        if (NetworkCommunication_ZallaTra.GetRoomMetaclassStreamingActive())
        {
            SetStreamingOn();
        }
    }

    private SrsTextureDecoder[] streamDecoders;

    [HideInInspector] public Material defaultScreenMaterial;
    public MeshRenderer defaultScreenMeshRenderer {get; private set;}
    private CanvasGroup defaultFullscreenOfflineCG;

    void Start()
    {
        streamDecoders = FindObjectsOfType<SrsTextureDecoder>();
        // Takes the first decoder with a mesh renderer and the first with a RawImage, whose first
        // child holds the offline CanvasGroup. ToArray()[0] throws when no such decoder exists.
        defaultScreenMeshRenderer = streamDecoders.Where(decoder => decoder.meshRenderer).ToArray()[0].meshRenderer;
        defaultFullscreenOfflineCG = streamDecoders.Where(decoder => decoder.rawImage).ToArray()[0].transform.GetChild(0).GetComponent<CanvasGroup>();
    }

    public void EndServer()
    {
        serverInitialized = false;
        pc?.Close();
        pc?.Dispose();
        pc = null;

        if (webRtcUpdate != null)
        {
            StopCoroutine(webRtcUpdate);
            webRtcUpdate = null;
        }
    }

    public void StopStreaming()
    {
        if (webRtcUpdate != null)
        {
            StopCoroutine(webRtcUpdate);
        }
    }

    [ReadOnly] public bool streamingOn;

    public void RestartStreaming()
    {
        if (serverInitialized)
        {
            if (webRtcUpdate != null)
            {
                // Every decoder's texture is cleared before the existing coroutine resumes, so no
                // earlier texture stays applied.
                foreach (var decoder in streamDecoders)
                {
                    decoder.ApplyTextureToObject(null);
                }
                
                StartCoroutine(webRtcUpdate);
                return;
            }

            // Without a stored coroutine, the connection is torn down and built again.
            EndServer();
            StartServer();
        }
    }

    public void SetStreamingOn()
    {
        // Calls made while streaming is already on are ignored.
        if (streamingOn) return;

        StartCoroutine(StartWhenServerReady());

        IEnumerator StartWhenServerReady()
        {
            while (!serverInitialized)
            {
                yield return null;
            }

            RestartStreaming();
            // Set only after the restart, and the offline overlay is hidden at the same point.
            streamingOn = true;

            defaultFullscreenOfflineCG.alpha = 0f;
        }
    }

    public void SetStreamingOff()
    {
        StopStreaming();
        // StopStreaming leaves webRtcUpdate assigned, so a later RestartStreaming resumes that
        // coroutine instead of rebuilding the server.
        defaultScreenMeshRenderer.material = defaultScreenMaterial;
        defaultFullscreenOfflineCG.alpha = 1f;
        streamingOn = false;
    }
}
