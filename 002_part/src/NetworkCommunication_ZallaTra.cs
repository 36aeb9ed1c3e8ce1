/*
 * Reads and writes Photon room and player custom properties for monitor, streaming and
 * streaming-audio flags, and sends the secure RPCs that Player_ZallaTra receives for whiteboard,
 * projector, tutor, loading and stream events. Each setter builds a one-entry Hashtable keyed by
 * an entry of CUSTOM_PROPERTIES_KEYS_ZALLATRA and pushes it with SetCustomProperties, so other
 * keys on the room or player are left as they are. Getters read the locally cached properties and
 * dereference PhotonNetwork.CurrentRoom or LocalPlayer directly, so they need a joined room.
 */
using System.Linq;
using ExitGames.Client.Photon;
using MetaversePack.Runtime;
using Photon.Pun;
using ReadyPlayerMe.Core;
using UnityEngine;

/// <summary>
/// class extends original sdk Network communication
/// </summary>
public class NetworkCommunication_ZallaTra : NetworkCommunication
{
    /// <summary>
    /// Accessors below address keys by index: 1 is monitor active, 2 streaming active, 3 the
    /// per-player streaming monitor and 4 streaming audio. Reordering this array changes which
    /// property every accessor touches, and index 0 has no accessor here.
    /// </summary>
    public static readonly string[] CUSTOM_PROPERTIES_KEYS_ZALLATRA =
    {
        "MetaclassDefaultScenario", 
        "MetaclassMonitorActive",
        "MetaclassStreamingActive", 
        "MetaclassStreamingMonitor"
,        "MetaclassStreamingAudioActive"
    };

    public static void SetRoomMetaclassStreamingActive(bool state)
    {
        var currentRoom = PhotonNetwork.CurrentRoom;
            
        Hashtable customProperties = new Hashtable();
        customProperties.Add(CUSTOM_PROPERTIES_KEYS_ZALLATRA[2], state);

        currentRoom.SetCustomProperties(customProperties);
    }

    public static bool GetRoomMetaclassStreamingActive()
    {
        // An absent key yields false, so streaming counts as off until some client has set the
        // room property.
        return PhotonNetwork.CurrentRoom.CustomProperties.TryGetValue(CUSTOM_PROPERTIES_KEYS_ZALLATRA[2], out var result) && (bool)result;
    }

    public static void SetLocalClientMetaclassStreamingMonitor(int value)
    {
        var player = PhotonNetwork.LocalPlayer;
        
        Hashtable customProperties = new Hashtable();
        customProperties.Add(CUSTOM_PROPERTIES_KEYS_ZALLATRA[3], value);

        player.SetCustomProperties(customProperties);
    }    
    
    public static int GetLocalClientMetaclassStreamingMonitor()
    {
        var player = PhotonNetwork.LocalPlayer;

        // A local player who never set the key gets -1 as a sentinel instead of a monitor value.
        if (player.CustomProperties.TryGetValue(CUSTOM_PROPERTIES_KEYS_ZALLATRA[3], out var value))
        {
            return (int) value;
        }
        
        return -1;
    }    
    
    public static void SetRoomMetaclassStreamingAudioActive(bool state)
    {
        var currentRoom = PhotonNetwork.CurrentRoom;
            
        Hashtable customProperties = new Hashtable();
        customProperties.Add(CUSTOM_PROPERTIES_KEYS_ZALLATRA[4], state);

        currentRoom.SetCustomProperties(customProperties);
    }
    
    public static bool GetRoomMetaclassStreamingAudioActive()
    {
        return PhotonNetwork.CurrentRoom.CustomProperties.TryGetValue(CUSTOM_PROPERTIES_KEYS_ZALLATRA[4], out var result) && (bool)result;
    }

    public static void SetRoomMetaclassMonitorActive(bool state)
    {
        var currentRoom = PhotonNetwork.CurrentRoom;
            
        Hashtable customProperties = new Hashtable();
        customProperties.Add(CUSTOM_PROPERTIES_KEYS_ZALLATRA[1], state);

        currentRoom.SetCustomProperties(customProperties);
    }
    
    public static bool GetRoomMetaclassMonitorActive()
    {
        // Unlike the other room flags this one defaults to true: a missing key short-circuits the
        // || and reports the monitor as active, and only a stored false turns it off.
        return !PhotonNetwork.CurrentRoom.CustomProperties.TryGetValue(CUSTOM_PROPERTIES_KEYS_ZALLATRA[1], out var result) || (bool)result;
    }

    public static void SendBrush(string[] brush, string colorHEX, float brushWidth)
    {
        // RpcTarget.Others means the sender's own player object does not run ReceiveBrush.
        LocalPhotonView.RpcSecure("ReceiveBrush", RpcTarget.Others, true, brush, colorHEX, brushWidth);
    }
    
    public static void SendWhiteboardClear()
    {
        // RpcTarget.All includes the sender, so this client clears its whiteboard through the same
        // ReceiveWhiteboardClearAll path as everyone else.
        LocalPhotonView.RpcSecure("ReceiveWhiteboardClearAll", RpcTarget.All, true);
    }
    
    public static void SendTutorAccessData(PhotonView photonView)
    {
        // OthersBuffered keeps the call on the server, so players who join later also mark this
        // player as tutor; the sender has already set its own isTutor before calling.
        photonView.RpcSecure("ReceiveTutorAccessData", RpcTarget.OthersBuffered, true);
    }

    public static void SendProjectorBackgroundSwitch(int backgroundNum)
    {
        // Buffered, so a late joiner replays every switch in order and ends on the latest
        // background.
        LocalPhotonView.RpcSecure("ReceiveProjectorSwitchInput", RpcTarget.OthersBuffered, true, backgroundNum);
    }
    
    public static void SendMetaclassSceneMonitorActive(bool monitorActive, PhotonView photonView)
    {
        photonView.RpcSecure("ReceiveMetaclassSceneMonitorActive", RpcTarget.Others, true, monitorActive);
        // The RPC updates clients already in the room, while the room property keeps the state for
        // anyone who reads it later.
        SetRoomMetaclassMonitorActive(monitorActive);
    }

    public static void FadeInLoadingMetaclass(PhotonView photonView)
    {
        photonView.RpcSecure("ReceiveFadeInLoadingMetaclass", RpcTarget.All, true);
    }
    
    public static void SetMetaclassStartStream(PhotonView photonView)
    {
        // This and the neighbouring fade and end-stream calls use RpcTarget.All, so the sending
        // client runs the same handler as the others.
        photonView.RpcSecure("ReceiveMetaclassStartStream", RpcTarget.All, true);
    }

    public static void SetMetaclassEndStream(PhotonView photonView)
    {
        photonView.RpcSecure("ReceiveMetaclassEndStream", RpcTarget.All, true);
    }
}
