// The host's part: the smaller components placed in the hub (platform objects, gamepad cursor,
// billboard sign, decal, fire and extinguisher, downloaded exhibition, room content, orbit line,
// touch keyboard, virtual joystick, VR rig), and their addressable content.
using MetaversePack.Runtime;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.EventSystems;
using static Example.Kit;

namespace Example
{
    public static partial class Scenes
    {
        // Key of the prefab that AssetBundleDownload fetches in the hub.
        const string ExhibitionKey = "HubExhibition";

        static partial void HubComponents(Transform hud)
        {
            // Platform objects as saved in the scene; BuildTargets turns on the PC ones only.
            GameObject pc = Obj("PC Input", null, false);
            pc.tag = "Build PC";
            Obj<EventSystem>("EventSystem", pc.transform);
            // The on-screen keyboard opens while the chat field has focus (inspector-wired).
            var fix = Obj<WindowsTouchscreenFix>("TouchscreenFix", pc.transform);
            var chatInput = hud.Find("Chat/ChatInput").GetComponent<TMP_InputField>();
            chatInput.onSelect.AddPersistentListener(fix, "OnInputFieldSelect");
            chatInput.onDeselect.AddPersistentListener(fix, "OnInputFieldExit");
            GameObject mobile = Obj("Mobile Input");
            mobile.tag = "Build Mobile";
            Label("TouchHint", mobile.transform, "Tocca e trascina per muoverti");
            Obj<BuildTargets>("BuildTargets").buildTargetParents = new[] { pc, mobile, VrRig() };

            Obj<GamepadMenuInteractions>("GamepadMenuInteractions", hud);
            VirtualGamepad(hud);

            var sign = Obj<BillboardObject>("WelcomeSign");
            sign.transform.position = new Vector3(0, 2.5f, 8);
            Label("Text", sign.transform, "Benvenuti nell'Hub");
            Obj<DecalDestroyer>("Decal").transform.position = new Vector3(2, 0.01f, 3);

            var fire = Obj<ExtinguishableFire>("Campfire");
            fire.transform.position = new Vector3(6, 0.5f, 6);
            fire.gameObject.AddComponent<BoxCollider>();
            Obj<ParticleSystem>("Flames", fire.transform);
            var extinguisher = Obj<ParticleSystem>("Extinguisher");
            extinguisher.transform.position = new Vector3(4, 1, 4);
            extinguisher.gameObject.AddComponent<ParticleCollision>();

            Exhibition();
            Obj<AddressablesSceneInstanciate>("SceneContent");
            var orbit = Obj<LineRenderer>("Orbit");
            orbit.transform.position = new Vector3(0, 4, 0);
            // Nothing in the project calls OrbitRenderer: the scene holds the line it computes.
            new OrbitRenderer().CalculateEllipse(new SolarObject(), orbit);
        }

        // The exhibition downloaded on entering, with its loading panel and retry button.
        static void Exhibition()
        {
            var download = Obj<AssetBundleDownload>("Exhibition");
            download.transform.position = new Vector3(-6, 0, 6);
            Transform panel = Obj<Canvas>("Loading", download.transform).transform;
            panel.gameObject.AddComponent<CanvasGroup>();
            var retry = Button("Retry", panel, download.DownloadAssetBundle);
            Label("Text", retry.transform, "Riprova");
            download.Set("assetName", ExhibitionKey).Set("panelCanvasGroup", panel.GetComponent<CanvasGroup>())
                .Set("infoText", Label("Info", panel)).Set("buttonRetry", retry.gameObject);
        }

        // The touch joystick; the PC build removes it on Awake.
        static void VirtualGamepad(Transform hud)
        {
            var controls = Obj<VirtualGamepadControls>("VirtualGamepad", hud);
            var border = Obj<RectTransform>("Joystick", controls.transform);
            var knob = Obj<RectTransform>("Knob", border.transform);
            controls.Set("joystick", new FloatingJoystick { virtualJoystickBorderRectTransform = border, knob = knob });
        }

        // The VR rig: tracked head and hands, and the avatar that AvatarController maps onto them.
        static GameObject VrRig()
        {
            GameObject rig = Obj("VR Rig");
            rig.tag = "Build VR";
            var avatar = Obj<Animator>("VRAvatar", rig.transform);
            var controller = avatar.gameObject.AddComponent<AvatarController>();
            controller.head = Map("Head", new Vector3(0, 1.6f, 0));
            controller.leftHand = Map("LeftHand", new Vector3(-0.3f, 1.1f, 0.3f));
            controller.rightHand = Map("RightHand", new Vector3(0.3f, 1.1f, 0.3f));
            controller.ikHead = controller.head.ikTarget;
            controller.headBodyOffset = new Vector3(0, -1.6f, 0);
            controller.turnSmoothness = 10;
            return rig;

            MapTransforms Map(string name, Vector3 position)
            {
                Transform tracked = Obj(name, rig.transform).transform;
                tracked.localPosition = position;
                return new MapTransforms { vrTarget = tracked, ikTarget = Obj(name + "Target", rig.transform).transform };
            }
        }

        /// <summary>The hub's addressable prefabs: the exhibition and the room content.</summary>
        static void RegisterHubContent()
        {
            GameObject exhibition = Engine.NewPrefab("ExhibitionContent");
            Obj("Statue", exhibition.transform).transform.localPosition = new Vector3(0, 1, 0);
            Addressables.RegisterKey(ExhibitionKey, 5_000_000, exhibition);
            // The room's content ships in the venue bundle that the login downloads: no size of its own.
            GameObject content = Engine.NewPrefab("HubContent");
            Obj("Stage", content.transform).transform.localPosition = new Vector3(0, 0.25f, 12);
            Addressables.RegisterKey("Hub", 0, content);
            Addressables.RegisterKey("Hub ScriptAssets Runtime", 0, Engine.NewPrefab("HubScripts"));
        }
    }
}
