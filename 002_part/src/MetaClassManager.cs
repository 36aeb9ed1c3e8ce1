/*
 * Runs in a classroom scene. It shows the class name and the shortcode, which is the Photon room
 * name. When the tutor's player loads, it records that player, gives the recorder the room code on
 * the tutor's own client, and starts the streaming server with the default screen material.
 * SetMetaclassScenario shows the loading fade, stores the new scene as the room's activeScene
 * through an SQL web RPC and then loads it with PhotonNetwork.LoadLevel.
 */
using System.Collections.Generic;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using TMPro;
using MetaversePack.Runtime;
using ExitGames.Client.Photon;

public class MetaClassManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so it refers to the most recently awakened instance.
    /// </summary>
    public static MetaClassManager Instance;

    [SerializeField] private TMP_Text[] shortCodeTextList;
    [SerializeField] private TMP_Text classNameText;

    [SerializeField] private Material defaultScreenMaterial;

    private static GameObject currentActiveScenario;
    public static Player_ZallaTra tutorPlayer;

    private void Awake()
    {
        Instance = this;
    }

    private void OnEnable()
    {
        Player_ZallaTra.OnMainPlayerLoaded += AttachPunStreamView;
    }

    private void OnDisable()
    {
        Player_ZallaTra.OnMainPlayerLoaded -= AttachPunStreamView;
    }

    private void Start()
    {
        // A missing property leaves classroomName null, and the text is set to null.
        PhotonNetwork.CurrentRoom.CustomProperties.TryGetValue(InGameMenu_ZallaTra.CUSTOM_ROOM_PROP_CLASSROOM_NAME, out object classroomName);

        classNameText.text = classroomName?.ToString();
        foreach (TMP_Text shortcodeText in shortCodeTextList)
        {
            shortcodeText.text = PhotonNetwork.CurrentRoom.Name;
        }
    }

    public void AttachPunStreamView(Player_ZallaTra player)
    {
        // Players who are not the tutor are ignored.
        if (!player.isTutor)
        {
            return;
        }
         
        tutorPlayer = player;

        // Clients where the tutor is remote add an AudioSource to this object.
        if (!tutorPlayer.photonView.IsMine)
        {
            gameObject.AddComponent<AudioSource>();
        }

        #region ffmpeg
        var ffmpegRecorder = FindObjectOfType<FfmpegProcessRecorder>();
        if (player.photonView.IsMine)
        {
            ffmpegRecorder.roomCode = PhotonNetwork.CurrentRoom.Name;
        }
        #endregion

        var srsPlayerServer = FindObjectOfType<SrsPlayerServerInherit>();
        srsPlayerServer.defaultScreenMaterial = defaultScreenMaterial;
        srsPlayerServer.StartServer();
    }

    public static void SetMetaclassScenario(string sceneName)
    {
        NetworkCommunication_ZallaTra.FadeInLoadingMetaclass(Player_ZallaTra.localPlayerInstance.photonView);

        #region update activeScene

        // Both values are escaped with EscapeSqlValue, and no reply handler is passed.
        ConnectionStabilizer.Instance.WebRpcCall("Sqlexecute", new Dictionary<string, object>
        {
            { "sqlQuery", $"UPDATE {ConnectionStabilizer.appPrefix}roomList SET activeScene = '{ConnectionStabilizer_ZallaTra.EscapeSqlValue(sceneName)}' WHERE name='{ConnectionStabilizer_ZallaTra.EscapeSqlValue(PhotonNetwork.CurrentRoom.Name)}';" },
        }, true, null, null);

        #endregion

        #region Load Scene

        PhotonNetwork.LoadLevel(sceneName);

        #endregion
    }

}
