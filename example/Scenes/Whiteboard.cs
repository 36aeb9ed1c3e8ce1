// The host's part: a classroom's whiteboard (Painting) with its colour panel in the HUD's whiteboard
// options, the projector whose button switches the background (ProjectorBGSwitch), and the stairs
// to the upper floor (Teleport), as the scene lays them out.
using UnityEngine;
using UnityEngine.UI;
using static Example.Kit;

namespace Example
{
    public static partial class Scenes
    {
        static void ClassroomBoard(Transform hud)
        {
            Obj<ButtonHintManager>("ButtonHintManager", hud).Set("buttonHints", new ButtonHint[0]);

            // The board: the area in front of it, its surface on layer "Drawboard", and the camera
            // that faces it, the main one while drawing.
            var board = TriggerArea("Whiteboard", new Vector3(0, 0, 6));
            var surface = Obj<BoxCollider>("Surface", board.transform);
            surface.gameObject.layer = LayerMask.NameToLayer("Drawboard");
            surface.transform.localPosition = new Vector3(0, 1.5f, 3);
            surface.size = new Vector3(4, 2, 0.1f);
            var camera = Obj<Camera>("WhiteboardCamera", board.transform);
            camera.transform.localPosition = new Vector3(0, 1.5f, 0);
            camera.gameObject.tag = "MainCamera";
            camera.enabled = false;
            GameObject brush = Engine.NewPrefab("Brush");
            brush.AddComponent<LineRenderer>().startWidth = 0.02f;
            var painting = board.gameObject.AddComponent<Painting>()
                .Set("w_camera", camera).Set("meshTransform", Obj("Strokes", board.transform).transform)
                .Set("hintButtonCG", AreaHint(board.transform));
            painting.brush = brush;
            painting.drawLayer = LayerMask.GetMask("Drawboard");

            // The colour panel, the erase button's warning and the exit, in the menu's whiteboard options.
            Transform options = hud.Find("WhiteboardOptions");
            var selector = Obj<WhiteboardColorSelector>("Colors", options);
            GameObject warning = Obj("ClearAllWarning", options);
            Button("ConfirmClearAll", warning.transform, selector.ClearAll).onClick.AddListener(selector.CloseClearAllWarning);
            Button("CancelClearAll", warning.transform, selector.CloseClearAllWarning);
            Button("CloseWhiteboard", options, hud.GetComponentInChildren<InGameMenu_ZallaTra>().WhiteBoardMenuClose);
            GameObject colorButton = Engine.NewPrefab("ColorButton");
            colorButton.AddComponent<Image>();
            colorButton.AddComponent<Button>();
            GameObject erase = Engine.NewPrefab("EraseButton");
            erase.AddComponent<Button>();
            WhiteboardColor BrushColor(Color color, bool isDefault)
            {
                var c = ScriptableObject.CreateInstance<WhiteboardColor>();
                c.brushColor = color;
                c.defaultColor = isDefault;
                return c;
            }
            selector.Set("whiteboardColors", new[] { BrushColor(new Color(1, 0, 0), false), BrushColor(new Color(0, 0, 0), true), BrushColor(new Color(0, 0, 1), false) })
                .Set("colorButton", colorButton).Set("eraseButton", erase).Set("warningSquare", warning)
                .colorSelectorPos = Obj<RectTransform>("SelectedColor", options);

            // The projector: its button's "ButtonPress" animation locks the button, switches the
            // background and unlocks it (animation events).
            var projector = TriggerArea("Projector", new Vector3(6, 0, 6));
            var screen = Obj<MeshRenderer>("ProjectorScreen", projector.transform);
            var press = projector.gameObject.AddComponent<Animator>();
            foreach (string e in new[] { "SetButtonInteractableOff", "SwitchBackground", "SetButtonInteractableOn" })
                press.BindTrigger("ButtonPress", () => projector.SendMessage(e));
            projector.gameObject.AddComponent<ProjectorBGSwitch>().Set("projectorMesh", new[] { screen })
                .Set("backgroundImages", System.Array.ConvertAll(new[] { "Logo", "Mappa", "Lavagna" }, n => new Texture2D(1, 1) { name = n }))
                .Set("hintButtonCG", AreaHint(projector.transform));

            // The stairs lead to the upper floor.
            var upper = Obj<BoxCollider>("UpperFloor");
            upper.transform.position = new Vector3(-6, 2.5f, -10);
            upper.size = new Vector3(6, 1, 6);
            var stairs = TriggerArea("Stairs", new Vector3(-6, 0, 6));
            var top = Obj("StairsTop", stairs.transform).transform;
            top.position = new Vector3(-6, 3, -10);
            var text = Group("StairsText", hud, alpha: 0);
            Label("Text", text.transform, "Piano superiore");
            stairs.gameObject.AddComponent<Teleport>().Set("teleportPoint", top).Set("teleportTextCG", text);
        }

        // A trigger area the player walks into.
        static BoxCollider TriggerArea(string name, Vector3 position)
        {
            var area = Obj<BoxCollider>(name);
            area.transform.position = position;
            area.center = new Vector3(0, 1, 0);
            area.size = new Vector3(3, 2, 2);
            area.isTrigger = true;
            return area;
        }

        // The world-space key hint of an area (keyboard and gamepad artwork).
        static CanvasGroup AreaHint(Transform area)
        {
            var hint = Group("Hint", Obj<Canvas>("Canvas", area).transform);
            hint.gameObject.AddComponent<Image>();
            Label("Keyboard", hint.transform, "E");
            Label("Gamepad", hint.transform, "X").gameObject.SetActive(false);
            return hint;
        }
    }
}
