/*
 * Extends the in-game menu with a whiteboard tools panel, a tutor panel and the flows that create
 * or join a meta classroom. The panels open and close through static Action events, which every
 * enabled menu subscribes to, so any code can raise them. Create and join each run in two passes.
 * Called with no parameters, they check the input fields, lock the controls, start a five-second
 * timeout and send an SQL web RPC that carries the method's name and this instance. Called with a
 * parameters dictionary, they read the reply from its "result" array and, on success, set a
 * redirect target and leave the current room.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MetaversePack.Runtime;
using Photon.Pun;
using Photon.Realtime;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class InGameMenu_ZallaTra : InGameMenu
{
    /// <summary>
    /// Room property keys; both are also published to the lobby listing by the create and join
    /// flows.
    /// </summary>
    public static string CUSTOM_ROOM_PROP_CLASSROOM_NAME { get; private set; } = "ClassroomName";
    public static string CUSTOM_ROOM_PROP_SCENE_NAME { get; private set; } = "SceneName";

    /// <summary>
    /// PlayerPrefs key for the teacher code, saved after a successful creation.
    /// </summary>
    public static string PLAYER_PREF_TEACHER_CODE { get; private set; } = "TeacherCodeClassroom";

    /// <summary>
    /// Static, so raising one reaches the handlers of every enabled menu instance.
    /// </summary>
    public static Action OnWhiteboardEnter;
    public static Action OnWhiteboardExit;
    public static Action OnTutorPanelEnter;
    public static Action OnTutorPanelExit;

    [Header("Inherit ZallaTra")]

    [Header("Animator")]
    [SerializeField] private Animator tutorPanelAnimator;

    [Header("Classroom")]
    [SerializeField] private TMP_Text metaClassroomJoinErrorText;
    [SerializeField] private TMP_InputField metaClassroomInputShortcode = null;
    [SerializeField] private Button metaClassroomJoinButton;

    [Header("Classroom PC")]
    [SerializeField] private TMP_Text metaClassroomInputNameClassError;
    [SerializeField] private TMP_InputField metaClassroomInputNameClass = null;
    [SerializeField] private TMP_InputField metaClassroomInputTeacherCode = null;
    [SerializeField] private Button metaClassroomCreateClassButton;

    /// <summary>
    /// Filled from PlayerPrefs in Start, or from the teacher code field while that field is
    /// visible.
    /// </summary>
    private string teacherCode = null;

    /// <summary>
    /// True between _TutorPanelOpen and _TutorPanelClose; CloseAllPanels uses it to close the tutor
    /// panel first.
    /// </summary>
    public static bool isTutorPanelOpen { get; private set; }

    protected override void Awake()
    {
        isTutorPanelOpen = false;

        base.Awake();

        // The whiteboard panel starts hidden and is shown only through OnWhiteboardEnter.
        SetActiveMenuCanvasGroup(whiteboardOptionsCG, false);
    }

    protected void Start()
    {
        base.Start();

        // With a saved code, the field is filled and hidden so the teacher is not asked again;
        // CreateMetaClassroom then keeps the saved value.
        if (PlayerPrefs.HasKey(PLAYER_PREF_TEACHER_CODE))
        {
            teacherCode = PlayerPrefs.GetString(PLAYER_PREF_TEACHER_CODE);
            metaClassroomInputTeacherCode.text = teacherCode;
            metaClassroomInputTeacherCode.gameObject.SetActive(false);
        }
    }

    #region UI to Action event Connector
    protected override void OnEnable()
    {
        base.OnEnable();
        OnWhiteboardEnter += _WhiteBoardMenuOpen;
        OnWhiteboardExit += _WhiteBoardMenuClose;

        OnTutorPanelEnter += _TutorPanelOpen;
        OnTutorPanelExit += _TutorPanelClose;

        // Pressing submit in the shortcode field starts a join, and pressing it in the teacher
        // code field starts a creation.
        metaClassroomInputShortcode.onSubmit.AddListener(JoinMetaClassroomAction);
        metaClassroomInputTeacherCode.onSubmit.AddListener(CreateMetaClassroomAction);
    }

    
    protected override void OnDisable()
    {
        base.OnDisable();
        // Each subscription is removed again, so a disabled menu stops reacting and re-enabling
        // does not add the handlers twice.
        OnWhiteboardEnter -= _WhiteBoardMenuOpen;
        OnWhiteboardExit -= _WhiteBoardMenuClose;

        OnTutorPanelEnter -= _TutorPanelOpen;
        OnTutorPanelExit -= _TutorPanelClose;

        metaClassroomInputShortcode.onSubmit.RemoveListener(JoinMetaClassroomAction);
        metaClassroomInputTeacherCode.onSubmit.RemoveListener(CreateMetaClassroomAction);
    }

    protected virtual void _WhiteBoardMenuOpen()
    {
        // Hides the other menus while the whiteboard tools are shown; _WhiteBoardMenuClose shows
        // them again.
        mainMenuAnimator.gameObject.SetActive(false);
        tutorialPanelAnimator.gameObject.SetActive(false);
        tutorPanelAnimator.gameObject.SetActive(false);

        WhiteboardColorSelector colorSelector = whiteboardOptionsCG.GetComponentInChildren<WhiteboardColorSelector>();
        // Moves the color selection marker back to the default color every time the panel opens.
        colorSelector.colorSelectorPos.transform.position = colorSelector.defaultColor.transform.position;

        SetActiveMenuCanvasGroup(whiteboardOptionsCG, true);
    }

    protected virtual void _WhiteBoardMenuClose()
    {
        mainMenuAnimator.gameObject.SetActive(true);
        tutorialPanelAnimator.gameObject.SetActive(true);
        tutorPanelAnimator.gameObject.SetActive(true);

        SetActiveMenuCanvasGroup(whiteboardOptionsCG, false);
    }

    public void WhiteBoardMenuClose()
    {
        OnWhiteboardExit?.Invoke();
    }
    #endregion

    #region TutorManager Logic

    private void _TutorPanelOpen()
    {
        // Nothing happens while the main menu is open.
        if (InGameMenu.isMenuOpen)
            return;

        // The player reference may still be unset, so the local player instance is used.
        if (!player)
        {
            player = Player_ZallaTra.localPlayerInstance;
        }

        // Runs before isTutorPanelOpen is set, so if the panel is already open the override first
        // raises the exit event and closes it.
        CloseAllPanels(OpenFromEnum.None);
        // Player controls stay off until _TutorPanelClose turns them back on.
        player.ToggleControls(false);
        tutorPanelAnimator.SetTrigger("Open");

        isTutorPanelOpen = true;

        // Gamepad scrolling drives the tutor panel's scrollbar until the close clears it.
        GamepadMenuInteractions.activeScrollbar = tutorPanelAnimator.GetComponentInChildren<Scrollbar>();
    }

    private void _TutorPanelClose()
    {
        if (!player)
        {
            player = Player_ZallaTra.localPlayerInstance;
        }

        player.ToggleControls(true);
        tutorPanelAnimator.SetTrigger("Close");

        isTutorPanelOpen = false;

        GamepadMenuInteractions.activeScrollbar = null;
    }

    public void TutorPanelOpen()
    {
        OnTutorPanelEnter?.Invoke();
    }

    public void TutorPanelClose()
    {
        OnTutorPanelExit?.Invoke();
    }

    #endregion TutorManagerLogic

    public void OpenMetaclassroomCreation()
    {
        classroomMainMenuAnimator.SetTrigger("OpenClassCreation");
    }

    public void BackToMainMetaclassroom()
    {
        classroomMainMenuAnimator.SetTrigger("BackToMain");
    }

    public void CreateMetaClassroomAction(string value)
    {
        CreateMetaClassroom();
    }

    public void CreateMetaClassroom(Dictionary<string, object> parameters = null)
    {
        // Returns a random number from 0 to 9998 whose four-digit form is not in the list.
        // Example: with "0000" and "0001" excluded, the index is drawn from 0 to 9996 over a range
        // that starts at 2.
        int GenerateShortcode(List<object> shortcodeToExclude)
        {
            IEnumerable<int> range = Enumerable.Range(0, 9999).Where(n => !shortcodeToExclude.Contains(n.ToString().PadLeft(4, '0')));
            System.Random rnd = new System.Random();

            // A list of 9999 or more entries leaves no free code, and -1 is returned.
            if (9999 - shortcodeToExclude.Count <= 0)
            {
                return -1;
            }

            // The upper bound of Next is exclusive, so the index stays within the count of free
            // numbers.
            int index = rnd.Next(0, 9999 - shortcodeToExclude.Count);

            return range.ElementAt(index);
        }

        if (parameters == null)
        {
            // The field is read only while it is visible; when hidden, the code loaded from
            // PlayerPrefs is used.
            if (metaClassroomInputTeacherCode.gameObject.activeSelf)
            {
                teacherCode = metaClassroomInputTeacherCode.text.Trim();
            }

            // The class name is checked before the teacher code, and a missing code makes its
            // field visible again.
            if (string.IsNullOrEmpty(metaClassroomInputNameClass.text))
            {
                metaClassroomInputNameClassError.text = "Per procedere è necessario inserire il nome del corso";
                return;
            }
            else if (string.IsNullOrEmpty(teacherCode))
            {
                metaClassroomInputNameClassError.text = "Per procedere è necessario inserire il codice docente";
                metaClassroomInputTeacherCode.gameObject.SetActive(true);
                return;
            }

            // The controls stay locked until the reply arrives or StopWaitErrorCreate unlocks
            // them.
            metaClassroomInputNameClass.interactable = false;
            metaClassroomInputTeacherCode.interactable = false;
            metaClassroomCreateClassButton.interactable = false;

            metaClassroomInputTeacherCode.text = metaClassroomInputTeacherCode.text.Trim();

            StartCoroutine(StopWaitErrorCreate());

            MethodBase theMethod = MethodBase.GetCurrentMethod();
            // Two statements run in one call: the first returns all room names, which are the
            // shortcodes already taken, and the second returns a row only if the teacher code
            // exists. Their results arrive as result[0] and result[1]. The code is passed through
            // the bound @code parameter.
            ConnectionStabilizer.Instance.WebRpcCall("Sqlexecute", new Dictionary<string, object>
            {
                { "sqlQuery",  $"SELECT name FROM {ConnectionStabilizer.appPrefix}roomList; " +
                                $"SELECT 1 FROM {ConnectionStabilizer.appPrefix}teacherCode WHERE {ConnectionStabilizer.appPrefix}teacherCode.code = @code;"
                },
                { "parameters", new Dictionary<string, object> { { "@code", teacherCode } } },
            }, true, theMethod.Name, this);
        }
        else
        {
            // The reply holds one entry per statement of the query sent above.
            object[] result = (object[])parameters["result"];
            // With no rooms yet, the first statement's result is false: no codes are taken.
            var listShortcodes = result[0] is false ? new Dictionary<string, object>() : (Dictionary<string, object>)result[0];

            // A false second result means the teacher code was not found, so the controls unlock
            // and the code field is shown for another try.
            if (result[1] is bool && !(bool)result[1])
            {
                metaClassroomInputNameClass.interactable = true;
                metaClassroomInputTeacherCode.gameObject.SetActive(true);
                metaClassroomInputTeacherCode.interactable = true;
                metaClassroomCreateClassButton.interactable = true;
                metaClassroomInputNameClassError.text = "Il codice insegnante inserito non è valido";
                return;
            }

            // The field was trimmed before the call; when it was hidden it still holds the code
            // loaded in Start.
            PlayerPrefs.SetString(PLAYER_PREF_TEACHER_CODE, metaClassroomInputTeacherCode.text);

            // The values of the returned rows are the taken shortcodes; duplicates are removed
            // before counting them.
            int shortcode = GenerateShortcode(listShortcodes.Select((KeyValuePair<string, object> pair) =>
            {
                return pair.Value;
            }).Distinct().ToList());

            // Pads to four digits, e.g. 42 becomes "0042", matching the form GenerateShortcode
            // excludes.
            var shortcodeString = shortcode.ToString().PadLeft(4, '0');

            var classname = metaClassroomInputNameClass.text;

            // The room is kept for 300000 ms, which is five minutes, after the last player leaves.
            var roomOptions = new RoomOptions()
            {
                PublishUserId = true,
                IsOpen = true,
                IsVisible = true,
                EmptyRoomTtl = 60000 * 5,
                CustomRoomProperties = new Hashtable()
            };
            roomOptions.CustomRoomProperties.Add(CUSTOM_ROOM_PROP_CLASSROOM_NAME, classname);
            roomOptions.CustomRoomProperties.Add(CUSTOM_ROOM_PROP_SCENE_NAME, "MetaClass_Default"); 
            // These two properties are visible in the lobby room list, not only inside the room.
            roomOptions.CustomRoomPropertiesForLobby = new string[] { CUSTOM_ROOM_PROP_CLASSROOM_NAME, CUSTOM_ROOM_PROP_SCENE_NAME };

            var infoSede = ScriptableObject.CreateInstance<InfoSede>();
            infoSede.Init("MetaClass_Default", shortcodeString, metaClassroomInputNameClass.text, null, null);
            // The redirect target and the leaveRoom flag are set before ExitRoom, so they are
            // already in place when the exit runs.
            ConnectionStabilizer.redirectToLevel = new RedirectRoomInfo("MetaClass_Default", infoSede, roomOptions);
            ConnectionStabilizer.leaveRoom = true;
            ConnectionStabilizer.ExitRoom();
        }
    }

    public void JoinMetaClassroomAction(string value)
    {
        JoinMetaClassroom();
    }

    public void JoinMetaClassroom(Dictionary<string, object> parameters = null)
    {
        if (parameters == null)
        {
            var shortcode = metaClassroomInputShortcode.text;

            // Joining the room you are already in is refused before any request is sent.
            if (shortcode == PhotonNetwork.CurrentRoom.Name)
            {
                metaClassroomJoinErrorText.text = "Lo shortcode inserito corrisponde alla Meta Class in cui sei attualmente presente";
                return;
            }

            if (string.IsNullOrEmpty(shortcode))
            {
                metaClassroomJoinErrorText.text = "Per procedere è necessario inserire il codice della classroom";
                return;
            }

            MethodBase theMethod = MethodBase.GetCurrentMethod();
            // Looks up a single room by its shortcode through the bound @name parameter.
            ConnectionStabilizer.Instance.WebRpcCall("Sqlexecute", new Dictionary<string, object>
            {
                { "sqlQuery",   $"SELECT name, className, activeScene FROM {ConnectionStabilizer.appPrefix}roomList WHERE " +
                                "name = @name LIMIT 1;"
                },
                { "parameters", new Dictionary<string, object> { { "@name", shortcode } } },
            }, true, theMethod.Name, this);

            // Locked after sending; the reply or StopWaitErrorJoin unlocks them.
            metaClassroomInputShortcode.interactable = false;
            metaClassroomJoinButton.interactable = false;

            StartCoroutine(StopWaitErrorJoin());
        }
        else
        {
            object[] result = (object[])parameters["result"];
            Dictionary<string, object> infoRoom;
            try
            {
                // When the first result is not a dictionary, such as false for no rows, the cast
                // throws and the room counts as not found.
                infoRoom = (Dictionary<string, object>)result[0];
            }
            catch
            {
                infoRoom = new Dictionary<string, object>();
            }

            if (infoRoom.Count > 0)
            {
                // A missing or empty activeScene falls back to MetaClass_Default.
                if (!infoRoom.TryGetValue("activeScene", out object outValue) || string.IsNullOrEmpty(outValue.ToString()))
                {
                    infoRoom["activeScene"] = "MetaClass_Default";
                }

                var infoSede = ScriptableObject.CreateInstance<InfoSede>();
                // The scene, shortcode and class name come from the row found.
                infoSede.Init(infoRoom["activeScene"].ToString(), infoRoom["name"].ToString(), infoRoom["className"].ToString(), null, null);

                var roomOptions = new RoomOptions()
                {
                    PublishUserId = true,
                    IsOpen = true,
                    IsVisible = true,
                    EmptyRoomTtl = 60000 * 5,
                    CustomRoomProperties = new Hashtable()
                };
                roomOptions.CustomRoomProperties.Add(CUSTOM_ROOM_PROP_CLASSROOM_NAME, infoRoom["className"].ToString());
                roomOptions.CustomRoomProperties.Add(CUSTOM_ROOM_PROP_SCENE_NAME, infoRoom["activeScene"]);
                roomOptions.CustomRoomPropertiesForLobby = new string[] { CUSTOM_ROOM_PROP_CLASSROOM_NAME, InGameMenu_ZallaTra.CUSTOM_ROOM_PROP_SCENE_NAME };


                ConnectionStabilizer.redirectToLevel = new RedirectRoomInfo(infoRoom["activeScene"].ToString(), infoSede, roomOptions);
                ConnectionStabilizer.leaveRoom = true;
                ConnectionStabilizer.ExitRoom();
            }
            else
            {
                metaClassroomInputShortcode.interactable = true;
                metaClassroomJoinButton.interactable = true;
                metaClassroomJoinErrorText.text = "Lo shortcode inserito non corrisponde a nessuna meta classroom";
            }
        }
    }

    private IEnumerator StopWaitErrorCreate()
    {
        yield return new WaitForSeconds(5.0f);
        // The error is shown only if the controls are still locked; a reply that unlocked them
        // leaves the message untouched.
        if (!metaClassroomInputNameClass.interactable || !metaClassroomCreateClassButton.interactable)
        {
            metaClassroomInputNameClass.interactable = true;
            metaClassroomInputTeacherCode.interactable = true;
            metaClassroomCreateClassButton.interactable = true;

            metaClassroomInputNameClassError.text = "La richiesta sta impiegando troppo tempo per essere elaborata, ti invitiamo a riprovare";
        }
    }

    private IEnumerator StopWaitErrorJoin()
    {
        yield return new WaitForSeconds(5.0f);
        // Same rule as StopWaitErrorCreate, applied to the join controls.
        if (!metaClassroomInputShortcode.interactable || !metaClassroomJoinButton.interactable)
        {
            metaClassroomInputShortcode.interactable = true;
            metaClassroomJoinButton.interactable = true;

            metaClassroomJoinErrorText.text = "La richiesta sta impiegando troppo tempo per essere elaborata, ti invitiamo a riprovare";
        }
    }

    protected override void CloseAllPanels(OpenFromEnum openFrom, bool tutorialOpen = false)
    {
        // The tutor panel is closed through its event first, which turns player controls back on,
        // before the base closes the other panels.
        if (isTutorPanelOpen)
        {
            OnTutorPanelExit?.Invoke();
        }

        base.CloseAllPanels(openFrom, tutorialOpen);
    }
}
