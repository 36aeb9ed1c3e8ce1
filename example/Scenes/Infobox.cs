// The host's part: the hub's infoboxes (trigger areas with their interaction hint), the content of
// the in-game menu's infobox panel, the keyboard/gamepad hint manager, and the HUD's tooltip.
using DanielLochner.Assets.SimpleScrollSnap;
using MetaversePack.Runtime;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using static Example.Kit;

namespace Example
{
    public static partial class Scenes
    {
        static partial void HubInfobox(Transform hud)
        {
            // An empty ButtonHint array leaves the manager with no hints.
            Obj<ButtonHintManager>("ButtonHintManager", hud).Set("buttonHints", new ButtonHint[0]);

            // The panel lies under the menu, where InfoboxTrigger looks for its loader.
            Transform panel = hud.Find("InfoboxPanel");
            // Passing false keeps the panel's local layout instead of its world position when it
            // moves under Menu.
            panel.SetParent(hud.Find("Menu"), false);
            var title = Label("Title", panel);
            Transform text = Obj("Text", panel).transform;
            var description = Label("Description", text);
            GameObject gallery = Obj("Gallery", text);
            // The gallery is 400 by 300, and its Content child becomes the scroll snap's content.
            gallery.AddComponent<RectTransform>().sizeDelta = new Vector2(400, 300);
            var content = Obj("Content", gallery.transform).AddComponent<RectTransform>();
            // The video player and a RawImage share the Video object, inside a VideoArea built
            // with false.
            var video = Obj<VideoPlayer>("Video", Obj("VideoArea", panel, false).transform);
            video.gameObject.AddComponent<RawImage>();
            // The image prefab is a root with an Image child, handed to the loader as imagePrefab.
            GameObject image = Engine.NewPrefab("InfoboxImage");
            Obj<Image>("Image", image.transform);
            var loader = panel.gameObject.AddComponent<InfoboxLoader>()
                .Set("videoPlayer", video).Set("scrollPanel", gallery.AddComponent<SimpleScrollSnap>().Set("content", content));
            loader.title = title;
            loader.description = description;
            loader.imagePrefab = image;
            loader.closeButton = Button("Close", panel);

            // The three boxes stand at x -8, four units apart along z. The second lists four image
            // names. The video box has empty text and text URL and gets its videoUrl on the
            // returned data.
            Infobox("InfoboxHub", new Vector3(-8, 0, 4), InfoboxData.BoxType.Info, "http://127.0.0.1/files/infobox/hub.json",
                "Hub", "Benvenuto nell'Hub.");
            Infobox("InfoboxSedi", new Vector3(-8, 0, 0), InfoboxData.BoxType.Info, "http://127.0.0.1/files/infobox/sedi.json",
                "Le sedi ITS", "Dal menu, alla voce Sedi, si raggiungono le sedi ITS.", "Sede1", "Sede2", "Sede3", "Sede4");
            Infobox("InfoboxVideo", new Vector3(-8, 0, -4), InfoboxData.BoxType.Video, "",
                "Il metaverso in un video", "").videoUrl = "http://127.0.0.1/files/video/hub.mp4";
        }

        // An infobox area: its data asset, the trigger and the world-space hint shown while inside.
        static InfoboxData Infobox(string name, Vector3 position, InfoboxData.BoxType type, string textUrl,
            string title, string description, params string[] images)
        {
            var data = ScriptableObject.CreateInstance<InfoboxData>().Set("description", description);
            data.boxType = type;
            data.textUrl = textUrl;
            data.title = title;
            // Each image name becomes a sprite through Sprite, in the same order.
            data.descriptionImages = System.Array.ConvertAll(images, Sprite);

            var area = Obj<BoxCollider>(name);
            area.transform.position = position;
            // A centre at y 1 with height 2 makes the box span from its position's ground level up
            // to 2 units.
            area.center = new Vector3(0, 1, 0);
            area.size = new Vector3(2, 2, 2);
            area.isTrigger = true;
            GameObject interaction = Obj("InteractionPanel", area.transform);
            interaction.AddComponent<Canvas>();
            // The hint shows E for keyboard, and its gamepad X label starts inactive.
            var hint = Group("Hint", interaction.transform);
            hint.gameObject.AddComponent<Image>();
            Label("Keyboard", hint.transform, "E");
            Label("Gamepad", hint.transform, "X").gameObject.SetActive(false);
            // Each area carries its own InfoboxLoader that holds only its hint group, separate
            // from the loader on the menu panel.
            area.gameObject.AddComponent<InfoboxLoader>().Set("<hintButtonCG>k__BackingField", hint);
            // The interaction panel goes to the trigger as buttonInteractionPanel, together with
            // the infobox data.
            area.gameObject.AddComponent<InfoboxTrigger>().Set("buttonInteractionPanel", interaction).infoboxData = data;
            return data;
        }

        /// <summary>The HUD's hint bar and tooltip (every room); the root canvas spans the screen.</summary>
        static void Hints(Transform hud)
        {
            // The tutorial panel's "OpenHint"/"CloseHint" animations show and hide the hint bar.
            Transform tutorial = hud.Find("Menu/AllMenu/Tutorial");
            // The bar starts at alpha 0 and not interactable; only the two animator triggers below
            // change both.
            var bar = Group("HintBar", tutorial, alpha: 0);
            bar.interactable = false;
            // The existing InteractionText moves into the bar and keeps its local layout.
            hud.Find("InteractionText").SetParent(bar.transform, false);
            var animator = tutorial.GetComponent<Animator>();
            // Firing OpenHint on the tutorial's animator shows and enables the bar, and CloseHint
            // reverses both.
            animator.BindTrigger("OpenHint", () => { bar.alpha = 1; bar.interactable = true; });
            animator.BindTrigger("CloseHint", () => { bar.alpha = 0; bar.interactable = false; });
            // Beside the coach hint, the button that takes a student to the coach.
            Button("TeleportToCoach", bar.transform, hud.GetComponentInChildren<TutorWarning>(true).TeleportToTutor);

            var canvas = (RectTransform)hud;
            // Anchors from 0 to 1 with a zero size delta stretch the HUD rect over the whole
            // screen.
            canvas.anchorMin = Vector2.zero;
            canvas.anchorMax = Vector2.one;
            canvas.sizeDelta = Vector2.zero;
            var tooltip = Group("Tooltip", hud);
            tooltip.gameObject.AddComponent<RectTransform>();
            var background = Obj<Image>("Background", tooltip.transform).gameObject.AddComponent<RectTransform>();
            // The tooltip text sits 8 right and 4 up inside its background.
            Label("Text", background).gameObject.AddComponent<RectTransform>().anchoredPosition = new Vector2(8, 4);
            tooltip.gameObject.AddComponent<TooltipScreenSpaceUI>();
        }
    }
}
