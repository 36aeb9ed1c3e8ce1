// The host's part: the "MainMenu" scene (build index 0), the login screen, built as the scene
// file lays it out.
using MetaversePack.Runtime;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static Example.Kit;

namespace Example
{
    public static partial class Scenes
    {
        static void MainMenu()
        {
            // These three objects carry only their own component and have no links to the UI
            // below.
            Obj<ConnectionStabilizer_ZallaTra>("ConnectionStabilizer");
            Obj<EventSystem>("EventSystem");
            Obj<Exit>("Exit");

            Transform canvas = Obj<Canvas>("Canvas").transform;
            Image loading = Obj<Image>("Loading", canvas);
            GameObject title = Obj("Title", canvas, false);
            Label("TitleText", title.transform, "Metaverso");

            GameObject access = Obj("Access", canvas);
            var email = Field("Email", access.transform);
            var nickname = Field("Nickname", access.transform);
            var continueButton = Button("Continue", access.transform);
            var editAvatar = Button("EditAvatar", access.transform);
            var quit = Button("Quit", access.transform);
            // The login takes an array of error labels; here it holds only the popup's label.
            var errors = new TMPro.TMP_Text[] { ErrorPopup(canvas) };

            GameObject connecting = Obj("Connecting", canvas, false);
            Label("ConnectingText", connecting.transform, "Connessione in corso...");
            GameObject redirect = Obj("Redirect", canvas, false);
            var nomeSede = Label("NomeSede", redirect.transform);
            var indirizzoSede = Label("IndirizzoSede", redirect.transform);
            GameObject stageSelector = Obj("StageSelector", canvas, false);
            var disconnect = Button("Disconnect", stageSelector.transform);

            GameObject tutor = Obj("Tutor", canvas, false);
            var teacherNickname = Field("TeacherNickname", tutor.transform);
            var teacherContinue = Button("TeacherContinue", tutor.transform);
            var teacherEditAvatar = Button("TeacherEditAvatar", tutor.transform);
            var teacherBack = Button("TeacherBack", tutor.transform);

            GameObject download = Obj("BundleDownload", canvas, false);
            var downloadTitle = Label("Title", download.transform);
            GameObject avviso = Obj("Avviso", download.transform);
            var avvisoTitle = Label("AvvisoTitle", avviso.transform);
            var avvisoDescription = Label("AvvisoDescription", avviso.transform);
            var startDownload = Button("StartDownload", avviso.transform);
            // Only StartDownload gets a caption child, with the text "Procedi".
            Label("Text", startDownload.transform, "Procedi");
            var cancelDownload = Button("CancelDownload", avviso.transform);
            // The progression panel holds the slider and the percentage label that are handed to
            // the download helper.
            GameObject progression = Obj("Progression", download.transform, false);
            var slider = Obj<Slider>("Slider", progression.transform);
            var progressText = Label("Percentage", progression.transform);

            GameObject menu = Obj("LoginMenu");
            // Every panel, field and button is handed to the login by field name, together with
            // the hub's InfoSede asset loaded from Resources.
            var login = menu.AddComponent<LoginMenu_ZallaTra>()
                .Set("loading", loading).Set("accessPanel", access).Set("connectingPanel", connecting)
                .Set("redirectPanel", redirect).Set("stageSelectorPanel", stageSelector).Set("titlePanel", title)
                .Set("errorText", errors).Set("email", email).Set("nicknameInputField", nickname)
                .Set("continueButton", continueButton).Set("editAvatarButton", editAvatar)
                .Set("infoNomeSede", nomeSede).Set("infoIndirizzoSede", indirizzoSede)
                .Set("hubWorldInfoSede", Resources.Load<InfoSede>("InfoSede/HubWorld"))
                .Set("tutorPanel", tutor).Set("nicknameTeacherInputField", teacherNickname)
                .Set("continueTeacherButton", teacherContinue).Set("editAvatarTeacherButton", teacherEditAvatar)
                .Set("backTeacherButton", teacherBack);
            // The student nick manager lives on the menu object itself. The teacher one is a child
            // object with tutorAccess set to true and its own field and button.
            var nickManager = menu.AddComponent<PlayerNickManager_ZallaTra>().Set("continueButton", continueButton);
            nickManager.nicknameField = nickname;
            var teacherNickManager = Obj<PlayerNickManager_ZallaTra>("TeacherNickManager", menu.transform)
                .Set("continueButton", teacherContinue).Set("tutorAccess", true);
            teacherNickManager.nicknameField = teacherNickname;
            // The download helper's percentage text carries a %p token in its text.
            menu.AddComponent<AddressablesDownloadVisualHelper>()
                .Set("bundleDownloadPanel", download).Set("avvisoDownloadPanel", avviso)
                .Set("downloadProgressionPanel", progression).Set("bundleDownloadTitleText", downloadTitle)
                .Set("avvisoDownloadTitleText", avvisoTitle).Set("avvisoDownloadDescriptionText", avvisoDescription)
                .Set("startDownloadButton", startDownload).Set("cancelDownloadButton", cancelDownload)
                .Set("downloadProgressionSlider", slider).Set("downloadProgressionText", progressText)
                .Set("downloadPercentageText", "Download in corso %p");

            // Listeners run in the order they were added, so the nickname is saved before
            // ConnectToMaster. The teacher's Continue button repeats this with the teacher nick
            // manager.
            continueButton.onClick.AddListener(nickManager.SavePlayerNickname);
            continueButton.onClick.AddListener(login.ConnectToMaster);
            editAvatar.onClick.AddListener(login.LoadAvatarCustomizationLevel);
            quit.onClick.AddListener(login.QuitApplication);
            disconnect.onClick.AddListener(login.DisconnectAndLogin);
            teacherContinue.onClick.AddListener(teacherNickManager.SavePlayerNickname);
            teacherContinue.onClick.AddListener(login.ConnectToMaster);
            // Both edit-avatar buttons lead to the same LoadAvatarCustomizationLevel.
            teacherEditAvatar.onClick.AddListener(login.LoadAvatarCustomizationLevel);
            teacherBack.onClick.AddListener(login.BackToLogin);
        }

        // The error popup: a CanvasGroup with a Button, and the label the login writes to.
        static TMPro.TMP_Text ErrorPopup(Transform canvas)
        {
            // The popup group starts at alpha 0, and its Button sits on the group's own object
            // rather than on a child.
            CanvasGroup popup = Group("ErrorPopup", canvas, true, 0);
            popup.gameObject.AddComponent<Button>();
            return Label("ErrorText", popup.transform);
        }
    }
}
