// The host's part: the "MetaClass_Default" scene (build index 3), a classroom, as the scene file
// lays it out: the room parts, the class header, the classroom screen, the coach's record controls
// with the scenario list, and the coach panel with student cards. Also the coach panel that every
// room's menu holds (coach cards and the coach hint).
using MetaversePack.Runtime;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Example.Kit;

namespace Example
{
    public static partial class Scenes
    {
        static void MetaClassDefault()
        {
            Transform hud = Room();
            Transform header = Obj("ClassHeader", hud).transform;
            Obj<MetaClassManager>("MetaClassManager").Set("classNameText", Label("ClassName", header))
                .Set("shortCodeTextList", new TMP_Text[] { Label("ShortCode", header) });

            // The classroom screen and its fullscreen view, where the stream player shows the coach's desktop.
            Obj<FfmpegProcessRecorder>("Recorder").Set("serverIp", "127.0.0.1");
            Obj<SrsPlayerServerInherit>("StreamPlayer").Set("<serverIp>k__BackingField", "127.0.0.1");
            var screen = Obj<MeshRenderer>("Screen");
            screen.gameObject.AddComponent<SrsTextureDecoder>().Set("<meshRenderer>k__BackingField", screen);
            CanvasGroup fullScreen = Group("FullScreen", hud, true, 0);
            var view = Obj<RawImage>("View", fullScreen.transform);
            Group("Offline", view.transform);
            view.gameObject.AddComponent<SrsTextureDecoder>().Set("<rawImage>k__BackingField", view);

            // The record controls (hidden for students) and the scenario list they open.
            CanvasGroup controls = Group("ScreenRecordControls", hud);
            var window = Obj<Animator>("RecWindow", controls.transform);
            Transform w = window.transform;
            CanvasGroup windowGroup = w.gameObject.AddComponent<CanvasGroup>();
            CanvasGroup scenarios = Group("Scenarios", hud, true, 0);
            scenarios.interactable = scenarios.blocksRaycasts = false;
            var record = controls.gameObject.AddComponent<ScreenRecordControls>();
            record.animator = window;
            Button("OpenScenarios", w, record.OpenCloseClassroomSkinsMenu);
            record.Set("startRecPanel", Obj("StartRec", w)).Set("stopRecPanel", Obj("StopRec", w, false))
                .Set("startRecAudioPanel", Obj("StartAudio", w)).Set("stopRecAudioPanel", Obj("StopAudio", w, false))
                .Set("sceneMonitorImage", Obj<Image>("SceneMonitor", w)).Set("sceneMonitorText", Label("SceneMonitorText", w))
                .Set("sceneMonitorOnIcon", Sprite("MonitorOn")).Set("sceneMonitorOffIcon", Sprite("MonitorOff"))
                .Set("monitorDropdown", Obj<TMP_Dropdown>("Monitors", w)).Set("fullScreenCG", fullScreen)
                .Set("fullScreenButtonImage", Obj<Image>("FullScreenButton", w))
                .Set("goToFullScreenIcon", Sprite("FullScreenOn")).Set("reduceFullScreenIcon", Sprite("FullScreenOff"))
                .Set("scenarioMenuCG", scenarios).Set("scenarioContentTransform", Obj("List", scenarios.transform).transform)
                .Set("scenarioCardPrefab", ScenarioCardPrefab()).Set("screenRecOptionCG", windowGroup);
            StreamingControls(record, w);

            // In a classroom the coach panel lists the students, and the coach mutes them one by one or all.
            var coach = hud.GetComponentInChildren<MenuTutorSelection>();
            var muteAll = Button("MuteAll", coach.transform, coach.MuteAllStudentsButton);
            coach.Set("tutorCardPrefab", StudentCardPrefab()).Set("muteUnmuteAllButton", muteAll.gameObject)
                .Set("muteLockUnlockImage", muteAll.gameObject.AddComponent<Image>())
                .Set("muteLockUnlockText", Label("MuteAllText", muteAll.transform))
                .Set("muteLockSprite", Sprite("MuteLock")).Set("muteUnlockSprite", Sprite("MuteUnlock"));
            ClassroomBoard(hud);
        }

        /// <summary>The coach panel of a room's menu: coach cards, the empty-list text and the coach hint.</summary>
        static void CoachPanel(Transform panel)
        {
            panel.gameObject.AddComponent<MenuTutorSelection>().Set("tutorCardPrefab", TutorCardPrefab())
                .Set("tutorListParent", Obj("List", panel).transform)
                .Set("noTutorOnlineText", Label("NoCoach", panel, "Nessun coach online").gameObject);
            Group("TutorWarning", panel).gameObject.AddComponent<TutorWarning>();
        }

        static GameObject TutorCardPrefab()
        {
            GameObject card = Engine.NewPrefab("TutorCard");
            var tutor = card.AddComponent<TutorCard>().Set("tutorNameText", Label("Name", card.transform));
            card.AddComponent<Button>().onClick.AddPersistentListener(tutor, nameof(TutorCard.BeginTeleport));
            return card;
        }

        static GameObject StudentCardPrefab()
        {
            GameObject card = Engine.NewPrefab("StudentCard");
            var student = card.AddComponent<MetaClassStudenteCard>().Set("micStateImage", Obj<Image>("Mic", card.transform))
                .Set("studenteNameText", Label("Name", card.transform)).Set("micLockSprite", Sprite("MicLock"))
                .Set("micMuteSprite", Sprite("MicOff")).Set("micUnmuteSprite", Sprite("MicOn"));
            card.AddComponent<Button>().onClick.AddPersistentListener(student, nameof(MetaClassStudenteCard.MuteUnmutePlayerAction));
            return card;
        }

        static GameObject ScenarioCardPrefab()
        {
            GameObject card = Engine.NewPrefab("ScenarioCard");
            var scenario = card.AddComponent<MetaclassScenarioCard>().Set("previewImage", Obj<Image>("Preview", card.transform))
                .Set("scenarioNameText", Label("Name", card.transform));
            card.AddComponent<Button>().onClick.AddPersistentListener(scenario, nameof(MetaclassScenarioCard.SetThisScenario));
            return card;
        }
    }
}
