// The host's part: the "AvatarCustomization" scene (build index 1), where the user sets the avatar
// by ReadyPlayerMe short code or through the avatar creator, built as the scene file lays it out.
using ReadyPlayerMe.Samples.AvatarCreatorWizard;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static Example.Kit;

namespace Example
{
    public static partial class Scenes
    {
        /// <summary>The avatar in the creator's list of saved avatars (a .glb of the web service's data).</summary>
        public const string SavedAvatarId = "6512f0a1b2c3d4e5f6a7b8c9";

        static void AvatarCustomization()
        {
            Obj<EventSystem>("EventSystem");
            Transform canvas = Obj<Canvas>("Canvas").transform;

            // The short code form; the handler shows it at Start.
            var handler = Obj<CharacterCustomizationWebHandler>("CharacterCustomization", canvas);
            GameObject shortCodeUi = Obj("ShortCodeUI", handler.transform, false);
            var code = Field("AvatarCode", shortCodeUi.transform);
            var confirm = Button("Confirm", shortCodeUi.transform, () => handler.SetShortCode(code));
            Button("OpenEditor", shortCodeUi.transform, handler.OpenCharacterEditor);
            Button("UseDefault", shortCodeUi.transform, handler.UseDefaultAvatar);
            Button("Back", shortCodeUi.transform, handler.BackToMenu);
            CanvasGroup errorArea = Group("ErrorArea", shortCodeUi.transform, true, 0);
            Label("ErrorText", errorArea.transform);
            handler.Set("shortCodeUi", shortCodeUi).Set("errorArea", errorArea.gameObject)
                .Set("inputAvatarCode", code).Set("continueButton", confirm);

            // The avatar creator and its list of saved avatars.
            var creator = Obj<AvatarCreatorStateMachine>("AvatarCreator", canvas);
            Obj<AvatarCreatorPostAction>("AvatarCreatorPostAction").Set("avatarCreatorStateMachine", creator);
            // The creator sample (not in the product) hands its preview avatar to the drag area.
            Obj<AvatarCreatorRotationArea>("RotationArea", creator.transform).Set("speed", 10f).avatarTrans = Obj("AvatarPreview").transform;
            GameObject actions = AvatarActionsPrefab();
            Transform list = Obj("AvatarList", creator.transform).transform;
            Button cell = Button("Avatar_" + SavedAvatarId, list);
            // The creator sample's list (not in the product) opens the action panel for the cell's
            // avatar: select saves it, customize opens the editor.
            cell.onClick.AddListener(() => Object.Instantiate(actions, canvas).GetComponentInChildren<AvatarActionSelection>()
                .Init(SavedAvatarId, handler.OpenCharacterEditor, () => creator.SaveAvatar(SavedAvatarId), null, cell.gameObject));
        }

        // The avatar's action panel: select, customize, delete (with its confirmation) and cancel.
        static GameObject AvatarActionsPrefab()
        {
            GameObject confirmation = Engine.NewPrefab("DeleteConfirmation");
            Transform dialog = Obj("Dialog", confirmation.transform).transform;
            var element = dialog.gameObject.AddComponent<UIDeleteAvatarElement>();
            Button("ConfirmDelete", dialog).onClick.AddPersistentListener(element, nameof(element.Confirm));
            Button("CancelDelete", dialog).onClick.AddPersistentListener(element, nameof(element.Cancel));

            GameObject actions = Engine.NewPrefab("AvatarActions");
            Transform panel = Obj("ActionPanel", actions.transform).transform;
            var image = Obj<RawImage>("AvatarImage", panel);
            var select = Button("SelectAvatar", panel);
            var customize = Button("CustomizeAvatar", panel);
            var delete = Button("DeleteAvatar", panel);
            var cancel = Button("CancelActions", panel);
            panel.gameObject.AddComponent<AvatarActionSelection>()
                .Set("avatarImage", image).Set("deletePanel", confirmation).Set("selectButton", select)
                .Set("customizeButton", customize).Set("deleteButton", delete).Set("cancelButton", cancel);
            return actions;
        }
    }
}
