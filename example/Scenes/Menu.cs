// The host's part: the HUD's in-game menu (InGameMenu_ZallaTra) with its pages, as the scene lays
// it out. Each page's Animator stands in for its animation: the "Open/Close" trigger runs the
// AnimatorFunctions call that the animation's event makes.
using System;
using MetaversePack.Runtime;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Example.Kit;

namespace Example
{
    public static partial class Scenes
    {
        /// <summary>
        /// Builds the in-game menu under hud: page buttons are wired to the InGameMenu_ZallaTra
        /// methods they call, and then one Set chain hands every built object to the menu by field
        /// name before the component is returned.
        /// </summary>
        static InGameMenu_ZallaTra Menu(Transform hud)
        {
            GameObject root = Obj("Menu", hud);
            var menu = root.AddComponent<InGameMenu_ZallaTra>();
            // AllMenu is the common parent of every page. Its CanvasGroup is read back at the end
            // and passed in as allMenuCG.
            Transform all = Group("AllMenu", root.transform).transform;

            // MainMenu is the only page with separate open and close triggers. Settings, Venues
            // and Classroom each share a single "Open/Close" trigger that toggles on the page's
            // Opened bool (see Page).
            var main = Page("MainMenu", all, "OpenMenu", "CloseMenu");
            var settings = Page("Settings", all, "Open/Close");
            var venues = Page("Venues", all, "Open/Close");
            var classroom = Page("Classroom", all, "Open/Close");
            // Tutorial and TutorPanel are plain Animators, not Pages, so they get no Window child
            // and no trigger bindings.
            var tutorial = Obj<Animator>("Tutorial", all);
            var tutor = Obj<Animator>("TutorPanel", all);

            Button("OpenSettings", main.transform, menu.OpenSettings);
            Button("OpenVenues", main.transform, menu.OpenLevelSelector);
            Button("OpenClassroom", main.transform, menu.OpenMetaClassroom);
            // The menu closes, then the tutorial opens (the tutorial does not open over the menu).
            Button("OpenTutorial", main.transform, menu.MenuCloseAction).onClick.AddListener(menu.TutorialPanelOpen);
            Button("ReturnMainMenu", main.transform, menu.ReturnMainMenu);
            Button("ReturnLevelSelector", main.transform, menu.ReturnLevelSelector);
            Button("Quit", main.transform, menu.QuitApplication);
            Button("CloseMenu", main.transform, menu.MenuCloseAction);
            // CloseTutorial hangs under the tutorial panel, not the main page, so it closes the
            // panel from inside it.
            Button("CloseTutorial", tutorial.transform, menu.TutorialPanelClose);

            // Page creates the "SettingsWindow" child before anything else is added to the page,
            // so child 0 is always that window. The Scrollbar added below becomes child 1.
            Transform window = settings.transform.GetChild(0);
            // Each on/off setting is a pair of buttons passing a fixed bool. The matching On/Off
            // images are built later by Options under the same window and handed over in the Set
            // chain.
            Button("InvertXOn", window, () => menu.SwitchInvertedControlsX(true));
            Button("InvertXOff", window, () => menu.SwitchInvertedControlsX(false));
            Button("InvertYOn", window, () => menu.SwitchInvertedControlsY(true));
            Button("InvertYOff", window, () => menu.SwitchInvertedControlsY(false));
            Button("HUDOn", window, () => menu.SwitchShowHUDButton(true));
            Button("HUDOff", window, () => menu.SwitchShowHUDButton(false));
            var sensitivity = Obj<Slider>("Sensitivity", window);
            // Sensitivity runs from 1 to 30. Each move of the slider passes its new float to
            // ChangeCameraSensibility.
            sensitivity.minValue = 1;
            sensitivity.maxValue = 30;
            sensitivity.onValueChanged.AddListener(menu.ChangeCameraSensibility);
            var smoothness = Obj<Slider>("Smoothness", window);
            // The lower bound of 0.05 keeps the smoothness handed to ChangeCameraSmoothness above
            // zero.
            smoothness.minValue = 0.05f;
            smoothness.maxValue = 1;
            smoothness.onValueChanged.AddListener(menu.ChangeCameraSmoothness);
            var microphones = Obj<TMP_Dropdown>("Microphones", window);
            // The caption label lets the closed dropdown show the chosen entry. onValueChanged
            // passes the selected option's index to ChangeMicrophoneUsed.
            microphones.captionText = Label("Caption", microphones.transform);
            microphones.onValueChanged.AddListener(menu.ChangeMicrophoneUsed);
            Obj<Scrollbar>("Scrollbar", settings.transform);

            Transform venuesWindow = venues.transform.GetChild(0);
            // The List object is the container the menu receives as sediListContentTransform,
            // alongside the card prefab from SedeCardPrefab.
            Transform venueList = Obj("List", venuesWindow).transform;
            Obj<Scrollbar>("Scrollbar", venues.transform);

            Transform classWindow = classroom.transform.GetChild(0);
            var joinError = Label("JoinError", classWindow);
            var shortcode = Field("Shortcode", classWindow);
            // Join and Create pass a fixed empty string. The shortcode, class name and teacher
            // code fields reach the menu separately through the Set chain below.
            var join = Button("Join", classWindow, () => menu.JoinMetaClassroomAction(""));
            Button("OpenCreation", classWindow, menu.OpenMetaclassroomCreation);
            var nameError = Label("CreateError", classWindow);
            var className = Field("ClassName", classWindow);
            var teacherCode = Field("TeacherCode", classWindow);
            var create = Button("Create", classWindow, () => menu.CreateMetaClassroomAction(""));
            Button("BackToMain", classWindow, menu.BackToMainMetaclassroom);
            // OpenCoachPanel sits directly under AllMenu rather than inside a page's window.
            Button("OpenCoachPanel", all, menu.TutorPanelOpen);
            Button("CloseCoachPanel", tutor.transform, menu.TutorPanelClose);
            CoachPanel(tutor.transform);

            // The loading image is parented to hud beside the menu, not under it, and is given to
            // the menu as loadingPanelImage.
            var loading = Obj<Image>("Loading", hud);
            Label("LoadingText", loading.transform, "Caricamento...");

            // The Options calls here create their On/Off images at this point, after the settings
            // buttons. The two AnimationClips are new empty clips that carry only a name.
            menu.Set("mainMenuAnimator", main).Set("settingsMainMenuAnimator", settings)
                .Set("sediMainMenuAnimator", venues).Set("classroomMainMenuAnimator", classroom)
                .Set("tutorialPanelAnimator", tutorial).Set("tutorPanelAnimator", tutor)
                .Set("allMenuCG", all.GetComponent<CanvasGroup>())
                .Set("whiteboardOptionsCG", Group("WhiteboardOptions", hud))
                .Set("infoboxPanelCG", Group("InfoboxPanel", hud))
                .Set("voiceIconCG", Group("VoiceIcon", hud))
                .Set("sediListContentTransform", venueList).Set("sedeCardPrefab", SedeCardPrefab())
                .Set("loadingPanelImage", loading)
                .Set("viewMode", Options("ViewMode", window)).Set("invertControlsX", Options("InvertX", window))
                .Set("invertControlsY", Options("InvertY", window)).Set("mobileControlSelection", Options("Mobile", window))
                .Set("showHUD", Options("HUD", window)).Set("cameraRotationMode", Options("CameraRotation", window))
                .Set("cameraSensitivitySlider", sensitivity).Set("cameraSmoothnessSlider", smoothness)
                .Set("microphoneList", microphones)
                .Set("windowOpenClip", new AnimationClip { name = "WindowOpen" })
                .Set("windowCloseClip", new AnimationClip { name = "WindowClose" })
                .Set("metaClassroomJoinErrorText", joinError).Set("metaClassroomInputShortcode", shortcode)
                .Set("metaClassroomJoinButton", join).Set("metaClassroomInputNameClassError", nameError)
                .Set("metaClassroomInputNameClass", className).Set("metaClassroomInputTeacherCode", teacherCode)
                .Set("metaClassroomCreateClassButton", create);
            return menu;
        }

        // A menu page: an Animator with a "Window" child; its open/close trigger toggles "Opened"
        // through AnimatorFunctions, as the page's animation events do.
        static Animator Page(string name, Transform parent, string toggleTrigger, string closeTrigger = null)
        {
            // The page object carries the Animator, and its first child is the "<name>Window"
            // RectTransform that callers reach with GetChild(0).
            var animator = Obj<Animator>(name, parent);
            Obj(name + "Window", animator.transform).AddComponent<RectTransform>();
            var functions = animator.gameObject.AddComponent<AnimatorFunctions>();
            // With no close trigger, the one trigger toggles. Opened is read each time the trigger
            // fires, so a closed page (Opened false) calls SetAnimatorStateOpen and an open one
            // calls SetAnimatorStateClose.
            if (closeTrigger == null)
            {
                animator.BindTrigger(toggleTrigger, () =>
                {
                    if (animator.GetBool("Opened")) functions.SetAnimatorStateClose();
                    else functions.SetAnimatorStateOpen();
                });
            }
            else
            {
                // With two triggers, each always calls the same state, so firing "OpenMenu" on an
                // already open main menu calls SetAnimatorStateOpen again.
                animator.BindTrigger(toggleTrigger, functions.SetAnimatorStateOpen);
                animator.BindTrigger(closeTrigger, functions.SetAnimatorStateClose);
            }
            return animator;
        }

        /// <summary>
        /// Builds two images named from the prefix, so "InvertX" gives InvertXOn as selection1 and
        /// InvertXOff as selection2.
        /// </summary>
        static TwoOptionsSelection Options(string name, Transform parent)
        {
            return new TwoOptionsSelection
            {
                selection1 = Obj<Image>(name + "On", parent),
                selection2 = Obj<Image>(name + "Off", parent)
            };
        }

        static GameObject SedeCardPrefab()
        {
            GameObject card = Engine.NewPrefab("SedeCard");
            var preview = Obj<Image>("Preview", card.transform);
            var logo = Obj<Image>("Logo", card.transform);
            var title = Label("Name", card.transform);
            var loader = card.AddComponent<SedeCardLoader>()
                .Set("sedePreviewImage", preview).Set("logoImage", logo).Set("nomeSedeText", title);
            // The listener is persistent, so it is serialized with the prefab, and each card Unity
            // clones from it calls LoadLevel on its own SedeCardLoader. A runtime listener would
            // not be copied by Instantiate.
            Button("Go", card.transform).onClick.AddPersistentListener(loader, nameof(SedeCardLoader.LoadLevel));
            return card;
        }
    }
}
