/*
 * Adds tutor access to the login menu. Entering the tutor code as a nickname switches to a tutor
 * screen and sets ConnectionStabilizer.tutorAccess; a failed custom authentication returns to that
 * screen, and a disconnect clears the flag. On reaching the master server, a web RPC checks which
 * of the remembered own rooms still exist in the room list, and the stored list is rewritten to
 * only those.
 */
using MetaversePack.Runtime;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using System.Linq;
using System.Reflection;
using UnityEngine.UI;
using Photon.Realtime;

public class LoginMenu_ZallaTra : LoginMenu
{
    [SerializeField] protected GameObject tutorPanel;

    [Header("TutorAccess")]
    [SerializeField] private TMPro.TMP_InputField nicknameTeacherInputField;
    [SerializeField] private UnityEngine.UI.Button continueTeacherButton;
    [SerializeField] private UnityEngine.UI.Button editAvatarTeacherButton;
    [SerializeField] private UnityEngine.UI.Button  backTeacherButton;
    /// <summary>
    /// Compared against the nickname field on connect; PlayerNickManager_ZallaTra also refuses to
    /// save it as a nickname.
    /// </summary>
    public static string TUTOR_CODE = "TUTOR_CODE_PLACEHOLDER";

    public override void OnCustomAuthenticationFailed(string debugMessage)
    {
        base.OnCustomAuthenticationFailed(debugMessage);

        if (ConnectionStabilizer.tutorAccess)
        {
            SwitchLoginScreen(LoginScreen_ZallaTra.Tutor);
        }
    }

    public override void ConnectToMaster()
    {
        // The first submit of the code only switches screens and sets the flag; the next submit
        // connects.
        if (nicknameInputField.text == TUTOR_CODE && !ConnectionStabilizer.tutorAccess)
        {
            SwitchLoginScreen(LoginScreen_ZallaTra.Tutor);
            ConnectionStabilizer.tutorAccess = true;
            StartCoroutine(SetErrorText(""));
        }
        else
        {
            // The tutor controls are locked only while base.ConnectToMaster runs and are unlocked
            // as soon as it returns.
            nicknameTeacherInputField.interactable = false;
            editAvatarTeacherButton.interactable = false;
            continueTeacherButton.interactable = false;
            backTeacherButton.interactable = false;
            
            base.ConnectToMaster();

            nicknameTeacherInputField.interactable = true;
            editAvatarTeacherButton.interactable = true;
            continueTeacherButton.interactable = true;
            backTeacherButton.interactable = true;
        }
    }

    public override void OnConnectedToMaster()
    {
        //Metodo che gestisce el stanze create da teacher
        // Sent first: base may start joining at once, and the join leaves the master server.
        AssignOwnedRoomsToCustomProperties();
        base.OnConnectedToMaster();
    }

    public override void OnDisconnected(DisconnectCause cause)
    {
        base.OnDisconnected(cause);

        ConnectionStabilizer.tutorAccess = false;
    }

    public override void SwitchLoginScreen(LoginScreen loginScreen)
    {
        base.SwitchLoginScreen(loginScreen);

        if (loginScreen == LoginScreen_ZallaTra.Tutor)
        {
            // The tutor screen hides every other login panel.
            this.accessPanel.SetActive(false);
            this.connectingPanel.SetActive(false);
            this.redirectPanel.SetActive(false);
            this.stageSelectorPanel.SetActive(false);
            tutorPanel.SetActive(true);
            this.titlePanel.SetActive(false);
        }
        else
        {
            tutorPanel.SetActive(false);
        }
    }

    public void AssignOwnedRoomsToCustomProperties(Dictionary<string, object> parameters = null)
    {
        if (parameters == null)
        {
            // Each name is escaped and single-quoted for the IN list, e.g. rooms 12 and 34 become
            // '12','34'.
            var roomsToCheck = ConnectionStabilizer_ZallaTra.GetOwnRoomsList().Select(value => $"'{ConnectionStabilizer_ZallaTra.EscapeSqlValue(value)}'");

            string stringRooms = string.Join(",", roomsToCheck);
            
            MethodBase theMethod = MethodBase.GetCurrentMethod();
            ConnectionStabilizer.Instance.WebRpcCall("Sqlexecute", new Dictionary<string, object>
            {
                { "sqlQuery", $"SELECT name FROM {ConnectionStabilizer.appPrefix}roomList WHERE name in ({stringRooms});" },
            }, true, theMethod.Name, this);
        }
        else
        {
            object[] result = (object[])parameters["result"];
            try
            {
                // A false first result means none of the rooms exist, so the stored list is
                // emptied; a non-bool result makes the cast throw, and the catch moves on to the
                // dictionary path.
                if (!(bool)result[0])
                {
                    ConnectionStabilizer_ZallaTra.UpdateOwnRoomsList(new List<string>());
                    return;
                }
            }
            catch { }

            // Only the rooms that still exist remain in the stored list.
            ConnectionStabilizer_ZallaTra.UpdateOwnRoomsList(((Dictionary<string, object>)result[0]).Select((KeyValuePair<string, object> pair) =>
            {
                return pair.Value.ToString();
            }).Distinct().ToList());
        }
    }
}
