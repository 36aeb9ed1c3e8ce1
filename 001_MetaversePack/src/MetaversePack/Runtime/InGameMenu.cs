/*
 * Drives the in-game menu UI. Other code invokes the static Action hooks, and OnEnable subscribes
 * private handlers that open and close the main menu, settings, level list, classroom panel, hint,
 * tutorial, infobox and loading overlay through Animator triggers and CanvasGroup toggles. Most
 * open paths call CloseAllPanels first so that sibling panels are shut, and static flags such as
 * isMenuOpen and dontOpenMenu decide whether a handler acts. Start sizes the window animation
 * clips for the current aspect ratio, and a coroutine then polls the screen size and raises
 * OnResolutionChange to redo that sizing. Settings handlers write static fields on Player and
 * persist them in PlayerPrefs, and LoadPlayerSettings reads them back.
 */
using System;
using System.Collections;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace MetaversePack.Runtime
{
    public class InGameMenu : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake. isInfoboxPanelOpen dereferences it, so reading that property before any
        /// instance has woken throws a NullReferenceException.
        /// </summary>
        public static InGameMenu instance { get; private set; }
        // Static actions from buttons in room and other
        public static Action OnMenuEnter;
        public static Action OnMenuExit;
        public static Action OnHintPanelEnter;
        public static Action OnHintPanelExit;
        public static Action OnTutorialPanelEnter;
        public static Action OnTutorialPanelExit;
        public static Action OnLoadingPanelEnter;
        public static Action OnLoadingPanelExit;
        public static Action<bool> OnSwitchHUD;
        /// <summary>
        /// Carries the content to show and the trigger that raised it. InfoboxPanelOpen passes both
        /// to InfoboxLoader.LoadInfobox.
        /// </summary>
        public static Action<InfoboxData, InfoboxTrigger> OnInfoboxPanelEnter;
        public static Action OnInfoboxPanelExit;

        //Static variable that show is the menu is open for inputs
        public static bool dontOpenMenu;
        /// <summary>
        /// Set true at the end of MenuOpen and false in MenuClose. The hint and tutorial open
        /// handlers return early while it is true, and CloseAllPanels with CloseAll raises
        /// OnMenuExit only while it is true.
        /// </summary>
        public static bool isMenuOpen { get; private set; }
        public static bool isHintPanelOpen { get; private set; }
        public static bool isTutorialPanelOpen { get; private set; }
        /// <summary>
        /// Reads the loader's own flag, which InfoboxPanelOpen and InfoboxPanelClose keep in step
        /// with the canvas group.
        /// </summary>
        public static bool isInfoboxPanelOpen => instance.infoboxLoader.isOpen;

        /// <summary>
        /// Raised by CheckScreenResolutionForChange with the new width and height.
        /// UpdateSizeComponent subscribes to it in OnEnable.
        /// </summary>
        public static event Action<Vector2> OnResolutionChange;
        /// <summary>
        /// Seconds between resolution checks. It is read on each loop pass, so a change takes
        /// effect after the current wait.
        /// </summary>
        public static float CheckDelay = 0.5f;
        /// <summary>
        /// Cleared in OnDestroy to end this menu's resolution polling loop.
        /// </summary>
        bool isAlive = true;

        // Menu Animators
        [Header("Animators")]
        [SerializeField]
        protected Animator mainMenuAnimator;
        /// <summary>
        /// The settings, sedi and classroom animators share one protocol. An "Opened" bool is read
        /// to decide whether to fire the "Open/Close" toggle trigger, so the trigger fires only
        /// when the panel's state must change. FixedUpdate also reads this one to refresh
        /// microphones only while settings is open.
        /// </summary>
        [SerializeField]
        protected Animator settingsMainMenuAnimator;
        /// <summary>
        /// Opening this panel also points gamepad scrolling at its child Scrollbar.
        /// </summary>
        [SerializeField]
        protected Animator sediMainMenuAnimator;
        [SerializeField]
        protected Animator classroomMainMenuAnimator;
        /// <summary>
        /// Hosts both the hint and the tutorial. It uses the triggers OpenHint, CloseHint,
        /// OpenTutorial and CloseTutorial, plus the bools HintOpen and TutorialOpen.
        /// SetTutorialPanelStates sets those bools after a delay, so they lag the triggers by about
        /// half a second.
        /// </summary>
        [SerializeField]
        protected Animator tutorialPanelAnimator;

        //Canova groups to disabilitate interactions beyond a menu level
        [Header("Canvas Groups")]
        [SerializeField]
        protected CanvasGroup allMenuCG;
        [SerializeField]
        protected CanvasGroup whiteboardOptionsCG;
        /// <summary>
        /// Awake hides this group and takes the InfoboxLoader from the same GameObject, so that
        /// component is expected there.
        /// </summary>
        [SerializeField]
        CanvasGroup infoboxPanelCG;
        /// <summary>
        /// Shown and hidden together with allMenuCG by SwitchShowHUD.
        /// </summary>
        [SerializeField]
        CanvasGroup voiceIconCG;

        //Lists to populate menu contents
        [Header("Menu Items")]
        [SerializeField]
        Transform sediListContentTransform;
        /// <summary>
        /// LoadListSedi instantiates this once per sede. If the card has a SedeCardLoader, it is
        /// initialised with that sede.
        /// </summary>
        [SerializeField]
        GameObject sedeCardPrefab;

        //Other important stuff
        [Header("Other")]
        [SerializeField]
        Image loadingPanelImage;

        //SETTINGS STUFF
        [SerializeField]
        TwoOptionsSelection viewMode;
        /// <summary>
        /// Each TwoOptionsSelection holds two indicator images. The handlers enable selection1 for
        /// true and selection2 for false, so exactly one of them shows.
        /// </summary>
        [SerializeField]
        TwoOptionsSelection invertControlsX;
        [SerializeField]
        TwoOptionsSelection invertControlsY;
        [SerializeField]
        TwoOptionsSelection mobileControlSelection;
        [SerializeField]
        TwoOptionsSelection showHUD;

        //VR STUFF
        [Header("VR")]
        [SerializeField]
        private TwoOptionsSelection cameraRotationMode;

        [Space]
        [SerializeField]
        Slider cameraSensitivitySlider;
        /// <summary>
        /// This slider is mirrored. The stored smoothness is minValue + maxValue − slider value, so
        /// with min 0 and max 1 a slider at 0.8 stores 0.2.
        /// </summary>
        [SerializeField]
        Slider cameraSmoothnessSlider;
        /// <summary>
        /// Options are rebuilt from Microphone.devices in the same order. The selected index
        /// therefore maps straight into that array, which ChangeMicrophoneUsed relies on.
        /// </summary>
        [SerializeField]
        TMP_Dropdown microphoneList;
        /// <summary>
        /// UpdateSizeComponent rewrites the "Window" height curve of both clips at runtime to match
        /// the screen aspect.
        /// </summary>
        [SerializeField]
        AnimationClip windowOpenClip;
        [SerializeField]
        AnimationClip windowCloseClip;

        /// <summary>
        /// PlayerPrefs keys for the persisted settings. The microphone key is the one defined on
        /// VoiceManager.
        /// </summary>
        readonly string PLAYER_PREFS_INVERT_CONTROLS_X = "InvertControlsX";
        readonly string PLAYER_PREFS_INVERT_CONTROLS_Y = "InvertControlsY";
        readonly string PLAYER_PREFS_CAMERA_SENSITIVITY = "CameraSensitivity";
        readonly string PLAYER_PREFS_CAMERA_SMOOTHNESS = "CameraSmoothness";
        readonly string PLAYER_PREFS_CONTROLS_MOBILE = "ControlsMobile";
        readonly string PLAYER_PREFS_VIEW_MODE = "ViewMode";
        /// <summary>
        /// Static, so the last seen resolution is shared by every instance and survives scene
        /// changes.
        /// </summary>
        static Vector2 currentResolution;
        InfoboxLoader infoboxLoader;
        protected Player player;
        /// <summary>
        /// Snapshot of device names that FixedUpdate compares with SequenceEqual. A change in
        /// either names or order triggers a rebuild.
        /// </summary>
        string[] lastMicDevices;
        Animator loadingVrAnimator;
        /// <summary>
        /// Tells CloseAllPanels which panel is being opened so it is left alone. Only CloseAll also
        /// closes the main menu. None matches no check, so it shuts every submenu but keeps the
        /// main menu.
        /// </summary>
        protected enum OpenFromEnum
        {
            CloseAll,
            SediITS,
            MetaClass,
            Settings,
            None
        }

        /// <summary>
        /// Static flags outlive the object, so each new menu resets them before the scene uses
        /// them.
        /// </summary>
        protected virtual void Awake()
        {
            isMenuOpen = false;
            isHintPanelOpen = false;
            isTutorialPanelOpen = false;
            SetActiveMenuCanvasGroup(infoboxPanelCG, false);
            infoboxLoader = infoboxPanelCG.GetComponent<InfoboxLoader>();
            instance = this;
        }
        /// <summary>
        /// The windows are sized once for the current resolution before polling starts, and the
        /// lists are filled. Raising OnLoadingPanelExit then fades the loading overlay, and this
        /// instance receives it because OnEnable has already subscribed.
        /// </summary>
        protected void Start()
        {
            UpdateSizeComponent(new Vector2(Screen.width, Screen.height));
            StartCoroutine(CheckScreenResolutionForChange());

            UpdateMicrophoneList();

            LoadListSedi(); // Carico i dati relativi alle sedi disponibili

            OnLoadingPanelExit?.Invoke();
        }

        /// <summary>
        /// Rebuilds the dropdown and picks the selection in this order: the device name saved in
        /// PlayerPrefs if it still exists, otherwise the previous index clamped to the new range.
        /// For example, index 3 with only two devices left becomes 1.
        /// </summary>
        private void UpdateMicrophoneList() 
        {
            // Read before ClearOptions, which drops the current options.
            var microphoneValue = microphoneList.value;
            microphoneList.ClearOptions();
            var microphoneData = new System.Collections.Generic.List<TMP_Dropdown.OptionData>();
            
            foreach (var item in Microphone.devices)
            {
                microphoneData.Add(new TMP_Dropdown.OptionData(item));
            }

            microphoneList.AddOptions(microphoneData);
            if (PlayerPrefs.HasKey(VoiceManager.PLAYER_PREFS_MIC_DEVICE))
            {
                int index = microphoneList.options.FindIndex((data) => 
                    data.text == PlayerPrefs.GetString(VoiceManager.PLAYER_PREFS_MIC_DEVICE));

                if (index != -1)
                {
                    microphoneList.SetValueWithoutNotify(index);
                } else
                {
                    microphoneList.SetValueWithoutNotify(Mathf.Clamp(microphoneValue, 0, microphoneList.options.Count - 1));
                }
            } else
            {
                // Without a saved name this assigns through the value property, which notifies
                // dropdown listeners, unlike the SetValueWithoutNotify calls above.
                microphoneList.value = Mathf.Clamp(microphoneValue, 0, microphoneList.options.Count - 1);
            }

            // Compares by device name so VoiceManager is switched only on a real change. The
            // Length check skips this when no microphone exists.
            if (Microphone.devices.Length > 0 && VoiceManager.GetMicrophone() != Microphone.devices[microphoneList.value])
            {
                VoiceManager.SetMicrophone(new Photon.Voice.DeviceInfo(Microphone.devices[microphoneList.value]));
            }

            lastMicDevices = Microphone.devices;
        }

        /// <summary>
        /// The actions are static, so every enabled instance receives every invocation. OnDisable
        /// must remove exactly these handlers or a disabled menu would still react.
        /// </summary>
        protected virtual void OnEnable()
        {
            OnMenuEnter += MenuOpen;
            OnMenuExit += MenuClose;
            OnInfoboxPanelEnter += InfoboxPanelOpen;
            OnInfoboxPanelExit += InfoboxPanelClose;
            OnResolutionChange += UpdateSizeComponent;
            OnHintPanelEnter += _HintPanelOpen;
            OnHintPanelExit += _HintPanelClose;
            OnTutorialPanelEnter += _TutorialPanelOpen;
            OnTutorialPanelExit += _TutorialPanelClose;
            OnLoadingPanelEnter += _LoadingPanelOpen;
            OnLoadingPanelExit += _LoadingPanelClose;
            OnSwitchHUD += SwitchShowHUD;
        }

        protected virtual void OnDisable()
        {
            OnMenuEnter -= MenuOpen;
            OnMenuExit -= MenuClose;
            OnInfoboxPanelEnter -= InfoboxPanelOpen;
            OnInfoboxPanelExit -= InfoboxPanelClose;
            OnResolutionChange -= UpdateSizeComponent;
            OnHintPanelEnter -= _HintPanelOpen;
            OnHintPanelExit -= _HintPanelClose;
            OnTutorialPanelEnter -= _TutorialPanelOpen;
            OnTutorialPanelExit -= _TutorialPanelClose;
            OnLoadingPanelEnter -= _LoadingPanelOpen;
            OnLoadingPanelExit -= _LoadingPanelClose;
            OnSwitchHUD -= SwitchShowHUD;
        }

        /// <summary>
        /// Polls the device list only while the settings panel reports Opened, so the dropdown
        /// follows plugged or unplugged microphones while it can be seen.
        /// </summary>
        void FixedUpdate()
        {
            if (settingsMainMenuAnimator.GetBool("Opened") && 
                !lastMicDevices.SequenceEqual(Microphone.devices))
            {
                UpdateMicrophoneList();
            }
        }

        /// <summary>
        /// Clearing isAlive ends the resolution coroutine at its next check. dontOpenMenu is reset
        /// because, as a static, it would otherwise block the next scene's menu.
        /// </summary>
        void OnDestroy()
        {
            isAlive = false;
            dontOpenMenu = false;
        }

        /// <summary>
        /// Goes through the static action so that every subscriber reacts, not just this object.
        /// </summary>
        public void MenuOpenAction()
        {
            OnMenuEnter?.Invoke();
        }

        public void MenuCloseAction()
        {
            OnMenuExit?.Invoke();
        }

        /// <summary>
        /// If the menu is already open, CloseAllPanels with CloseAll first raises OnMenuExit, so a
        /// reopen runs a full close and then opens again. The HUD is forced visible first because
        /// hiding it also closes the menu.
        /// </summary>
        private void MenuOpen()
        {
            if (dontOpenMenu) return;

            // The local player is fetched on first use rather than in Awake.
            if (!player)
            {
                player = Player.localPlayerInstance;
            }

            OnSwitchHUD?.Invoke(true);
            CloseAllPanels(OpenFromEnum.CloseAll);

            player.ToggleControls(false);

            mainMenuAnimator.SetTrigger("OpenMenu");
            isMenuOpen = true;
        }

        /// <summary>
        /// isMenuOpen is cleared before CloseAllPanels runs. Otherwise CloseAll would raise
        /// OnMenuExit again and recurse into this method.
        /// </summary>
        private void MenuClose()
        {
            if (!player)
            {
                player = Player.localPlayerInstance;
            }

            player.ToggleControls(true);

            isMenuOpen = false;
            CloseAllPanels(OpenFromEnum.CloseAll);

            mainMenuAnimator.SetTrigger("CloseMenu");
        }

        /// <summary>
        /// Passing Settings keeps this panel out of the sweep. The Opened check stops a second
        /// click from toggling it shut. The scrollbar is set after CloseAllPanels because that call
        /// clears it.
        /// </summary>
        public void OpenSettings()
        {
            CloseAllPanels(OpenFromEnum.Settings);
            if (!settingsMainMenuAnimator.GetBool("Opened"))
            {
                settingsMainMenuAnimator.SetTrigger("Open/Close");
                GamepadMenuInteractions.activeScrollbar = 
                    settingsMainMenuAnimator.GetComponentInChildren<Scrollbar>();
            }
        }

        public void OpenLevelSelector()
        {
            CloseAllPanels(OpenFromEnum.SediITS);
            if (!sediMainMenuAnimator.GetBool("Opened"))
            { 
                sediMainMenuAnimator.SetTrigger("Open/Close");
                GamepadMenuInteractions.activeScrollbar =
                    sediMainMenuAnimator.GetComponentInChildren<Scrollbar>();
            }
        }

        public void OpenMetaClassroom()
        {
            CloseAllPanels(OpenFromEnum.MetaClass);
            if (!classroomMainMenuAnimator.GetBool("Opened"))
                classroomMainMenuAnimator.SetTrigger("Open/Close");
        }

        /// <summary>
        /// Does not close other panels. It loads the content before the group becomes visible and
        /// does nothing while dontOpenMenu is set.
        /// </summary>
        private void InfoboxPanelOpen(InfoboxData infoboxData, InfoboxTrigger infoboxTrigger)
        {
            if (dontOpenMenu) return;

            infoboxLoader.LoadInfobox(infoboxData, infoboxTrigger);
            SetActiveMenuCanvasGroup(infoboxPanelCG, true);
            infoboxLoader.isOpen = true;
        }

        /// <summary>
        /// Public so that a close button can call it directly, as well as through
        /// OnInfoboxPanelExit.
        /// </summary>
        public void InfoboxPanelClose()
        {
            infoboxLoader.isOpen = false;
            // Closing by key stops a video as the close button does.
            infoboxLoader.StopVideo();
            SetActiveMenuCanvasGroup(infoboxPanelCG, false);
        }


        /// <summary>
        /// Ignored while the main menu is open. If a hint is already showing, CloseAllPanels raises
        /// OnHintPanelExit first, so the hint closes and reopens. The flag is set at once, while
        /// the animation waits in StartHintOpen.
        /// </summary>
        private void _HintPanelOpen()
        {
            if (isMenuOpen || dontOpenMenu) return;

            if (!player)
            {
                player = Player.localPlayerInstance;
            }

            CloseAllPanels(OpenFromEnum.CloseAll);
            isHintPanelOpen = true;
            StartCoroutine(StartHintOpen());
        }

        private void _HintPanelClose()
        {
            if (!player)
            {
                player = Player.localPlayerInstance;
            }

            // The HintOpen bool follows half a second after the CloseHint trigger.
            isHintPanelOpen = false;
            tutorialPanelAnimator.SetTrigger("CloseHint");
            StartCoroutine(SetTutorialPanelStates("HintOpen", false, .5f));
        }

        /// <summary>
        /// Passes tutorialOpen = true so that an open hint is not closed. An already open tutorial
        /// is still closed by the TutorialOpen check in CloseAllPanels.
        /// </summary>
        void _TutorialPanelOpen()
        {
            if (isMenuOpen || dontOpenMenu) return;

            if (!player)
            {
                player = Player.localPlayerInstance;
            }

            CloseAllPanels(OpenFromEnum.CloseAll, true);

            player.ToggleControls(false);
            
            tutorialPanelAnimator.SetTrigger("OpenTutorial");
            StartCoroutine(SetTutorialPanelStates("TutorialOpen", true, .5f));
            isTutorialPanelOpen = true;
        }

        /// <summary>
        /// Restores player control before the close animation, and the TutorialOpen bool is cleared
        /// half a second later.
        /// </summary>
        void _TutorialPanelClose()
        {
            if (!player)
            {
                player = Player.localPlayerInstance;
            }

            player.ToggleControls(true);



            tutorialPanelAnimator.SetTrigger("CloseTutorial");
            StartCoroutine(SetTutorialPanelStates("TutorialOpen", false, .5f));
            isTutorialPanelOpen = false;
        }

        public void TutorialPanelOpen()
        {
            OnTutorialPanelEnter?.Invoke();
        }

        public void TutorialPanelClose()
        {
            OnTutorialPanelExit?.Invoke();
        }

        /// <summary>
        /// Fades the image and its first text child in over 0.2 s in scaled time. Turning
        /// raycastTarget on lets the image block clicks on the UI underneath.
        /// </summary>
        private void _LoadingPanelOpen()
        {
            loadingPanelImage.CrossFadeAlpha(1f, .2f, false);
            loadingPanelImage.GetComponentInChildren<TMP_Text>().CrossFadeAlpha(1f, .2f, false);
            loadingPanelImage.raycastTarget = true;
        }

        /// <summary>
        /// Fades out in unscaled time, and the text disappears in 0.1 s, before the image. Clicks
        /// pass through again immediately.
        /// </summary>
        private void _LoadingPanelClose()
        {
            loadingPanelImage.CrossFadeAlpha(0f, .2f, true);
            loadingPanelImage.GetComponentInChildren<TMP_Text>().CrossFadeAlpha(0f, .1f, true);
            loadingPanelImage.raycastTarget = false;
        }

        /// <summary>
        /// Unlike SetActiveMenuCanvasGroup this allows a partial alpha. Raycast blocking follows
        /// the interactable flag.
        /// </summary>
        public void SetMainCanvasGroup(float alpha, bool interactable)
        {
            allMenuCG.alpha = alpha;
            allMenuCG.interactable = interactable;
            allMenuCG.blocksRaycasts = interactable;
        }

        /// <summary>
        /// Does nothing when the active scene's name already equals the bundle name. Otherwise it
        /// hands a RedirectRoomInfo for that sede to ConnectionStabilizer.
        /// </summary>
        public void LoadLevel(InfoSede hubworldInfoSede) 
        {
            if(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == hubworldInfoSede.bundleName) {
                return;
            }
            ConnectionStabilizer.LoadLevel(new RedirectRoomInfo(hubworldInfoSede.bundleName, hubworldInfoSede));
        }

        public virtual void ReturnMainMenu()
        {
            ConnectionStabilizer.Instance.DisconnectFromServer(""); //Disconnetti dalla stanza
        }

        /// <summary>
        /// Acts only when the build index is above 1 or is -1, which Unity reports for scenes not
        /// listed in Build Settings. Indices 0 and 1 do nothing.
        /// </summary>
        public virtual void ReturnLevelSelector()
        {
            int currentScene = UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex;
            if (currentScene > 1 || currentScene == -1)
            {
                ConnectionStabilizer.leaveRoom = true;
                ConnectionStabilizer.ExitRoom();
            }
        }

        /// <summary>
        /// The quit flag is set before disconnecting so that it is already true while the
        /// disconnect runs.
        /// </summary>
        public void QuitApplication()
        {
            ConnectionStabilizer.quitApplication = true; //Chiudi applicazione

            FindObjectOfType<ConnectionStabilizer>().DisconnectFromServer(""); //Disconnetti dalla stanza
        }

        /// <summary>
        /// Writes the static Player setting, updates the indicators and stores 1 or 0.
        /// SwitchInvertedControlsY below follows the same pattern.
        /// </summary>
        public void SwitchInvertedControlsX(bool enable)
        {
            Player.invertControlsX = enable;
            invertControlsX.selection1.enabled = enable;
            invertControlsX.selection2.enabled = !enable;

            PlayerPrefs.SetInt(PLAYER_PREFS_INVERT_CONTROLS_X, enable ? 1 : 0);
        }

        public void SwitchInvertedControlsY(bool enable)
        {
            Player.invertControlsY = enable;
            invertControlsY.selection1.enabled = enable;
            invertControlsY.selection2.enabled = !enable;

            PlayerPrefs.SetInt(PLAYER_PREFS_INVERT_CONTROLS_Y, enable ? 1 : 0);
        }

        public void ChangeCameraSensibility(float value)
        {
            Player.cameraSensitivity = value;

            PlayerPrefs.SetFloat(PLAYER_PREFS_CAMERA_SENSITIVITY, value);
        }

        public void SwitchStandardMobileControls(bool standard)
        {
        }

        /// <summary>
        /// Routes through OnSwitchHUD so the indicators and canvas groups of every subscriber
        /// update.
        /// </summary>
        public void SwitchShowHUDButton(bool show)
        {
            OnSwitchHUD?.Invoke(show);
        }

        public void ChangeCameraSmoothness(float value)
        {
            // Mirrors the slider back into smoothness. With min 0.1 and max 1, a slider at 0.8
            // gives 0.1 + 1 − 0.8 = 0.3.
            value = cameraSmoothnessSlider.minValue + cameraSmoothnessSlider.maxValue - value;

            Player.rotationSmoothness = value;

            PlayerPrefs.SetFloat(PLAYER_PREFS_CAMERA_SMOOTHNESS, value);
        }

        /// <summary>
        /// Takes the dropdown index as a position in Microphone.devices. If a device vanished since
        /// the list was built, the out-of-range index is swallowed and the microphone stays
        /// unchanged.
        /// </summary>
        public void ChangeMicrophoneUsed(int value)
        {
            try
            {
                VoiceManager.SetMicrophone(new Photon.Voice.DeviceInfo(Microphone.devices[value]));
            } catch(IndexOutOfRangeException) { }
        }

        int cameraUiUseIndex = -1;

        /// <summary>
        /// Hiding the HUD also raises OnMenuExit, so the menu never stays open while the HUD is
        /// hidden.
        /// </summary>
        private void SwitchShowHUD(bool show)
        {
            showHUD.selection1.enabled = show;
            showHUD.selection2.enabled = !show;

            if (show)
            {
                SetActiveMenuCanvasGroup(allMenuCG, true);
                SetActiveMenuCanvasGroup(voiceIconCG, true);
            }
            else
            {
                SetActiveMenuCanvasGroup(allMenuCG, false);
                SetActiveMenuCanvasGroup(voiceIconCG, false);
                OnMenuExit?.Invoke();
            }
        }


        public void ChangeCameraRotationMode(bool fluidMovement)
        {
        }

        protected void SetActiveMenuCanvasGroup(CanvasGroup cv, bool on)
        {
            cv.alpha = on ? 1 : 0;
            cv.interactable = on;
            cv.blocksRaycasts = on;
        }

        /// <summary>
        /// When no key is saved, the defaults are no inversion, sensitivity 15 and smoothness 0.3.
        /// The Switch calls store the bools again. The sliders are set from the statics, and
        /// smoothness uses the same mirror as ChangeCameraSmoothness: min 0.1, max 1 and smoothness
        /// 0.3 place the slider at 0.8.
        /// </summary>
        public void LoadPlayerSettings()
        {
            bool controlsX = false;
            if (PlayerPrefs.HasKey(PLAYER_PREFS_INVERT_CONTROLS_X))
                controlsX = PlayerPrefs.GetInt(PLAYER_PREFS_INVERT_CONTROLS_X) == 1;

            SwitchInvertedControlsX(controlsX);

            bool controlsY = false;
            if (PlayerPrefs.HasKey(PLAYER_PREFS_INVERT_CONTROLS_Y))
                controlsY = PlayerPrefs.GetInt(PLAYER_PREFS_INVERT_CONTROLS_Y) == 1;

            SwitchInvertedControlsY(controlsY);

            if (PlayerPrefs.HasKey(PLAYER_PREFS_CAMERA_SENSITIVITY))
                Player.cameraSensitivity = PlayerPrefs.GetFloat(PLAYER_PREFS_CAMERA_SENSITIVITY);
            else Player.cameraSensitivity = 15f;

            if (PlayerPrefs.HasKey(PLAYER_PREFS_CAMERA_SMOOTHNESS))
                Player.rotationSmoothness = PlayerPrefs.GetFloat(PLAYER_PREFS_CAMERA_SMOOTHNESS);
            else Player.rotationSmoothness = 0.3f;
            
            OnSwitchHUD?.Invoke(true);

            cameraSensitivitySlider.value = Player.cameraSensitivity;
            cameraSmoothnessSlider.value = 
                cameraSmoothnessSlider.minValue + 
                cameraSmoothnessSlider.maxValue - 
                Player.rotationSmoothness;
        }

        /// <summary>
        /// Destroy removes objects only at the end of the frame, so iterating the children while
        /// destroying them does not skip any. The new cards are named after nomeSede.
        /// </summary>
        private void LoadListSedi()
        {
            foreach (Transform child in sediListContentTransform)
            {
                try
                {
                    Destroy(child.gameObject);
                }
                catch { }

            }

            foreach (InfoSede sede in ConnectionStabilizer.SediList)
            {
                GameObject card = Instantiate(sedeCardPrefab, sediListContentTransform);
                card.name = sede.nomeSede;
                if (card.TryGetComponent(typeof(SedeCardLoader), out var loader))
                {
                    (loader as SedeCardLoader).Init(sede);
                }
            }

        }

        IEnumerator SetMenuPanelOpen(bool enable, Animator animator)
        {
            yield return new WaitForSeconds(.5f);
            animator.SetBool("Opened", enable);
        }

        /// <summary>
        /// WaitForSeconds counts scaled time, so the bool changes after the triggered animation has
        /// had time to play.
        /// </summary>
        IEnumerator SetTutorialPanelStates(string variable, bool state, float seconds = .5f)
        {
            yield return new WaitForSeconds(seconds);
            tutorialPanelAnimator.SetBool(variable, state);
        }

        /// <summary>
        /// Starts a timer and make sure that the hint appears after it.
        /// </summary>
        IEnumerator StartHintOpen()
        {
            // Waits for the frame to end so the animator has taken the triggers fired by
            // CloseAllPanels.
            yield return new WaitForEndOfFrame();

            // normalizedTime reaches 1 when the current state finishes its first cycle, so
            // OpenHint fires only after that state has played through.
            while (tutorialPanelAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1f)
            {
                yield return null;
            }

            tutorialPanelAnimator.SetTrigger("OpenHint");
            StartCoroutine(SetTutorialPanelStates("HintOpen", true, 0.5f));
        }

        /// <summary>
        /// Execute method to CloseAll. Must be called after all open operations to make sure that no other panel is open together with the 
        /// element that should be open.
        /// </summary>
        // Esseguila funzione per chiudere tutto, deve essere messa dopo ogni apertura, farlo alla fine,
        // evita che si continuino ad aprire panel sbagliati
        protected virtual void CloseAllPanels(OpenFromEnum openFrom, bool tutorialOpen = false)
        {
            // Cleared so that only the panel opened after this call claims gamepad scrolling.
            GamepadMenuInteractions.activeScrollbar = null;

            if (openFrom == OpenFromEnum.CloseAll && isMenuOpen)
            {
                OnMenuExit?.Invoke();
            }

            // The tutorial is closed whenever its bool is set, including when a tutorial is being
            // opened.
            if (tutorialPanelAnimator.GetBool("TutorialOpen"))
            {
                OnTutorialPanelExit?.Invoke();
            }

            // _HintPanelClose sets HintOpen to false after 0.5 s. This sets it back to true after
            // 0.6 s, so the bool ends up true.
            if (!tutorialOpen && isHintPanelOpen)
            {
                OnHintPanelExit?.Invoke();
                //Attendi che lo stato dell'animazione del tutorial torni in idle.
                StartCoroutine(SetTutorialPanelStates("HintOpen", true, .6f));
            }


            // Each submenu is toggled shut only if it reports Opened and is not the panel being
            // opened. The null checks let a menu lack any of these three.
            if (settingsMainMenuAnimator && openFrom != OpenFromEnum.Settings && 
                settingsMainMenuAnimator.GetBool("Opened"))
            {
                settingsMainMenuAnimator.SetTrigger("Open/Close");
            }

            if (sediMainMenuAnimator && openFrom != OpenFromEnum.SediITS && 
                sediMainMenuAnimator.GetBool("Opened"))
            {
                sediMainMenuAnimator.SetTrigger("Open/Close");

            }

            if (classroomMainMenuAnimator && openFrom != OpenFromEnum.MetaClass && 
                classroomMainMenuAnimator.GetBool("Opened"))
            {
                classroomMainMenuAnimator.SetTrigger("Open/Close");
            }

            // HintOpen changes only after a delay, so it can still be true here even when a hint
            // was closed earlier in this same call. OpenHint is then fired again.
            if (tutorialPanelAnimator.GetBool("HintOpen"))
            {
                tutorialPanelAnimator.SetTrigger("OpenHint");
            }
        }
        /// <summary>
        /// Start has already sized the windows for the current resolution, so the event fires only
        /// on a real change, checked every CheckDelay seconds until OnDestroy clears isAlive.
        /// </summary>
        IEnumerator CheckScreenResolutionForChange()
        {
		    currentResolution = new Vector2(Screen.width, Screen.height);

            while (isAlive)
            {
                if (currentResolution.x != Screen.width || currentResolution.y != Screen.height)
                {
                    currentResolution = new Vector2(Screen.width, Screen.height);
                    OnResolutionChange?.Invoke(currentResolution);
                }

                yield return new WaitForSeconds(CheckDelay);
            }
        }

        /// <summary>
        /// The height simplifies to 735.16 × (aspect / 1.7777778) − 1470.32. At 16:9 that gives
        /// −735.16, and at 4:3 (ratio 0.75 of 16:9) about −918.95.
        /// </summary>
        void UpdateSizeComponent(Vector2 resolution)
        {
            float ConvertSecondToDecimal(float seconds)
            {
                // Scales by 100/60, so 0.15 becomes 0.25 and 0.35 becomes about 0.583.
                return seconds * 100f / 60f;
            }

            float CalculateNewSize()
            {
                return ((-735.16f * (resolution.x / resolution.y) / 1.7777778f - -735.16f) * -1) + -735.16f;
            }

            var newSize = CalculateNewSize();
            var newKeys = new Keyframe[] {
                new Keyframe(0, newSize),
                new Keyframe(ConvertSecondToDecimal(0.15f), newSize),
                new Keyframe(ConvertSecondToDecimal(0.35f), 0),
            };

            var mainCurve = new AnimationCurve(newKeys);
            windowOpenClip.SetCurve("Window", typeof(RectTransform), "m_SizeDelta.y", mainCurve);

            // Keyframe is a struct, so these edits change the array elements in place. The open
            // curve was built from the earlier values, which leaves it unchanged.
            newKeys[0].value = 0;
            newKeys[1].time = windowCloseClip.length - newKeys[1].time;
            newKeys[2].value = newSize;
            mainCurve = new AnimationCurve(newKeys);
            windowCloseClip.SetCurve("Window", typeof(RectTransform), "m_SizeDelta.y", mainCurve);

            // Closed panels take the new height immediately. Open ones are left to their
            // animation, and each window is expected to be child 0 of its animator.
            if (settingsMainMenuAnimator && !settingsMainMenuAnimator.GetBool("Opened"))
            {
                var settingsRt = settingsMainMenuAnimator.transform.GetChild(0).GetComponent<RectTransform>();
                settingsRt.sizeDelta = new Vector2(0f, newSize);
            }

            if (sediMainMenuAnimator && !sediMainMenuAnimator.GetBool("Opened"))
            {
                var sediRt = sediMainMenuAnimator.transform.GetChild(0).GetComponent<RectTransform>();
                sediRt.sizeDelta = new Vector2(0f, newSize);
            }

            if (classroomMainMenuAnimator && !classroomMainMenuAnimator.GetBool("Opened"))
            {
                var metaRt = classroomMainMenuAnimator.transform.GetChild(0).GetComponent<RectTransform>();
                metaRt.sizeDelta = new Vector2(0f, newSize);
            }
        }
    }

    /// <summary>
    /// Serializable so that the image pair can be assigned in the inspector.
    /// </summary>
    [System.Serializable]
    public class TwoOptionsSelection
    {
        public Image selection1;
        public Image selection2;
    }
}
