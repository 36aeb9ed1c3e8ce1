/*
 * Keeps the list of rooms the local player created. The list is merged from the player's Photon
 * custom properties and a PlayerPrefs cache, and both stores are rewritten together whenever it
 * changes. A newly created room is added only when its name is all digits. The class also reloads
 * whiteboard paint history for the active scene from a web RPC reply, and offers a helper that
 * quotes values for SQL text.
 */
using ExitGames.Client.Photon;
using MetaversePack.Runtime;
using Newtonsoft.Json;
using Photon.Pun;
using Photon.Realtime;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class ConnectionStabilizer_ZallaTra : ConnectionStabilizer
{
    public static string PLAYER_PREFS_OWN_CLASSROOMS { get; private set; } = "OwnClassrooms";

    public static List<MetaclassScenarioInfo> MetaclassScenarioList;

    /// <summary>
    /// Doubles each single quote so the value can sit inside a single-quoted SQL literal, e.g.
    /// O'Neil becomes O''Neil; a null value stays null.
    /// </summary>
    public static string EscapeSqlValue(string value)
    {
        return value?.Replace("'", "''");
    }

    protected override void GetBrushFromSedeResponse(WebRpcResponse webRpcResponse)
    {
        // Replies for another RPC name or another scene are ignored.
        if (webRpcResponse.Name.ToLower() == "getbrushesfromsede" && webRpcResponse.Parameters["sede"].ToString() == activeSceneName)
        {
            if (webRpcResponse.Parameters.TryGetValue("data", out object data) && data != null)
            {
                // Wraps the raw data as the history field of a JSON object, e.g. [a,b] becomes
                // {"history":[a,b]}.
                string wholeResponse = "{\"history\":" + webRpcResponse.Parameters["data"]?.ToString() + "}";
                FindObjectOfType<Painting>().LoadLocalHistory(wholeResponse);
            } 
        }
    }

    public override void OnCreatedRoom()
    {
        base.OnCreatedRoom();
        // Only all-digit room names, the classroom shortcodes, are recorded as own rooms.
        if (Int32.TryParse(PhotonNetwork.CurrentRoom.Name, out _))
        {
            var actualList = GetOwnRoomsList();
            actualList.Add(PhotonNetwork.CurrentRoom.Name);

            UpdateOwnRoomsList(actualList);
        }
    }

    /// <summary>
    /// Photon entries come first, then cached ones, and Distinct drops repeats that appear in both
    /// stores.
    /// </summary>
    public static List<string> GetOwnRoomsList()
    {
        List<string> ownRoomsList = new List<string>();

        #region IMPORTANT DATA PROVIDED BY PHOTON

        if (PhotonNetwork.LocalPlayer.CustomProperties.ContainsKey(PLAYER_PREFS_OWN_CLASSROOMS))
        {
            ownRoomsList.AddRange((string[])PhotonNetwork.LocalPlayer.CustomProperties[PLAYER_PREFS_OWN_CLASSROOMS]);
        }

        #endregion 

        #region CACHE LOCAL 

        if (PlayerPrefs.HasKey(PLAYER_PREFS_OWN_CLASSROOMS))
        {
            // Splitting on ';' reverses the join in UpdateOwnRoomsList; an empty stored string
            // gives one empty entry.
            ownRoomsList.AddRange(PlayerPrefs.GetString(PLAYER_PREFS_OWN_CLASSROOMS).Split(';'));
        }

        #endregion

        return ownRoomsList.Distinct().ToList();
    }

    public static void UpdateOwnRoomsList(List<string> roomList)
    {
        string stringList = string.Join(";", roomList);

        #region IMPORTANT DATA PROVIDED BY PHOTON

        // Stored as a string array, which is the form GetOwnRoomsList casts back.
        PhotonNetwork.LocalPlayer.SetCustomProperties(new Hashtable() { { PLAYER_PREFS_OWN_CLASSROOMS, roomList.ToArray() } });

        #endregion

        #region CACHE LOCAL 

        PlayerPrefs.SetString(PLAYER_PREFS_OWN_CLASSROOMS, stringList);

        #endregion 
    }
}
