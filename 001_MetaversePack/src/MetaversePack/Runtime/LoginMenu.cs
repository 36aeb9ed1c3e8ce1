/*
 * Drives the login menu. It validates email and nickname, fetches Photon app settings and the list
 * of sedi from a server, checks that the target Addressables scene exists and is already
 * downloaded, then connects through ConnectionStabilizer. OnConnectedToMaster either rejoins a
 * pending redirect level or loads the hub, and JoinRoom waits for the master server before
 * creating or joining the room. When a download is needed, PrepareLevel stores the target in
 * ConnectionStabilizer.redirectToLevel and hands the UI to AddressablesDownloadVisualHelper. State
 * is shared through static ConnectionStabilizer fields (redirectToLevel, leaveRoom, lastLevelInfo,
 * SediList, errorText), the screen is changed with SwitchLoginScreen, and messages are shown with
 * the SetErrorText coroutine.
 */
using System;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.Networking;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using System.Text.RegularExpressions;
using UnityEngine.SceneManagement;
using System.Threading.Tasks;
using UnityEngine.ResourceManagement.ResourceProviders;
using Newtonsoft.Json;
using UnityEngine.UI;

namespace MetaversePack.Runtime
{
    public class LoginMenu : MonoBehaviourPunCallbacks
    {
        /// <summary>
        /// Set in Awake, so it points at the most recently awakened LoginMenu.
        /// </summary>
        public static LoginMenu Instance { get; private set; }


        //NEW
        public const string APP_DATA_POST_TOKEN = "Bearer <APP_DATA_POST_TOKEN>";
        /// <summary>
        /// Filled by ConnectToMaster on each attempt and passed to
        /// ConnectionStabilizer.ConnectToMaster. A null value stops the attempt with an error.
        /// </summary>
        private static AppSettings appSettings;

        //PUBLIC
        [SerializeField]
        protected Image loading;
        [SerializeField]
        protected GameObject accessPanel;
        [SerializeField]
        protected GameObject connectingPanel;
        [SerializeField]
        protected GameObject redirectPanel;
        [SerializeField]
        protected GameObject stageSelectorPanel;
        [Tooltip("Pannello del title che si vede solo nelle schermate Connecting, Redirect e Stage Selector"), Space]
        [SerializeField]
        protected GameObject titlePanel;
        /// <summary>
        /// SetErrorText writes the same message to every label. Each label is expected to have a
        /// CanvasGroup above it that contains a Button.
        /// </summary>
        [SerializeField]
        protected TMP_Text[] errorText;
        [SerializeField]
        protected TMP_InputField email;
        [SerializeField]
        protected TMP_InputField nicknameInputField;
        [SerializeField]
        protected Button continueButton;
        [SerializeField]
        protected Button editAvatarButton;
        [SerializeField]
        protected TMP_Text infoNomeSede;
        [SerializeField]
        protected TMP_Text infoIndirizzoSede;

        /// <summary>
        /// The fallback destination. It is used when no redirectToLevel is pending and after every
        /// ordinary login.
        /// </summary>
        [Header("Hub")]
        [SerializeField]
        protected InfoSede hubWorldInfoSede;

        ////INTERNAL
        protected float timeoutClock;
        protected bool startTimer;

        /// <summary>
        /// Written only after every check in ConnectToMaster has passed, and read back in Start to
        /// prefill the email field.
        /// </summary>
        protected const string PLAYER_PREFS_EMAIL_KEY = "PlayerEmail";

        #region MonoBehaviour

        private void Awake()
        {
            // Assigned in Awake so Instance is already set when Start methods run.
            Instance = this;
        }

        protected virtual void Start()
        {
            // Shows any message left in ConnectionStabilizer.errorText, then clears it so the same
            // message is not shown twice.
            StartCoroutine(SetErrorText(ConnectionStabilizer.errorText.Trim()));
            ConnectionStabilizer.errorText = "";

            //Email settings
            if (PlayerPrefs.HasKey(PLAYER_PREFS_EMAIL_KEY))
            {
                email.text = PlayerPrefs.GetString(PLAYER_PREFS_EMAIL_KEY);
            }

            //Starting state
            if (ConnectionStabilizer.leaveRoom && !PhotonNetwork.IsConnected)
            {
                //Connect
                ConnectToMaster();
            }
            else if (ConnectionStabilizer.redirectToLevel == null && PhotonNetwork.IsConnected)
            {
                // Already connected with no redirect pending, so the stage selector is shown
                // directly.
                SwitchLoginScreen(LoginScreen.StageSelector);
            }
            else if (ConnectionStabilizer.redirectToLevel == null)
            {
                //Start the animation of the login graphics
                loading.CrossFadeAlpha(0, 0.5f, true);
                // Reached only when not connected, no redirect is pending and the reconnect branch
                // was not taken. The loading overlay fades and stops catching raycasts. In the
                // other cases it stays until SwitchLoginScreen(Access) does the same.
                loading.raycastTarget = false;
            }

            //Cursor settings
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            
            // Asks the server for a start-up message. The reply can show a notice or the
            // update-required message.
            StartCoroutine(GetStartInfoMessage());
        }
        #endregion

        /// <summary>
        /// Called by Photon, and directly by ConnectToMaster when the client is already on the
        /// master server. If leaveRoom is set with a redirect pending, it rejoins that level after
        /// the bundle checks. Otherwise it sets a default avatar if none is linked and loads the
        /// hub.
        /// </summary>
        public override async void OnConnectedToMaster()
        {
            //Reset error popup
            StartCoroutine(SetErrorText(""));

            // The connection has arrived, so the timeout is stopped before any await.
            startTimer = false;
            timeoutClock = 0;
            if (ConnectionStabilizer.leaveRoom && ConnectionStabilizer.redirectToLevel != null)
            {
                // rejoin last level
                RedirectRoomInfo redirectRoomInfo = ConnectionStabilizer.redirectToLevel != null ? ConnectionStabilizer.redirectToLevel : new RedirectRoomInfo(hubWorldInfoSede.bundleName, hubWorldInfoSede);
                // Checks that the scene key exists in the Addressables catalog before attempting
                // to join.
                var bundleExist = await AddressablesUtility.AddressableResourceExists(redirectRoomInfo.infoSede.bundleName, typeof(SceneInstance));
                if (!bundleExist)
                {
                    // When an earlier level is known, the error text becomes clickable and calls
                    // PrepareLevel with it.
                    if (ConnectionStabilizer.lastLevelInfo != null)
                    {
                        SwitchLoginScreen(LoginScreen.Access);
                        StartCoroutine(SetErrorText("Si è verificato un errore con il caricamento della scena.\nClicca qui per tornare nell'ultima stanza", () =>
                        {
                            PrepareLevel(ConnectionStabilizer.lastLevelInfo);
                        }));
                    }
                    else
                    {
                        SwitchLoginScreen(LoginScreen.Access);
                        StartCoroutine(SetErrorText("Si è verificato un errore con il caricamento della scena."));
                    }
                    // Stays on the access screen, with leaveRoom and redirectToLevel left
                    // unchanged.
                    return;
                }
                var requireDownload = await this.CheckBundleRequiresDownload(redirectRoomInfo);
                if (requireDownload)
                {
                    // If the form still validates, ConnectToMaster reaches the same download check
                    // and calls PrepareLevel for this redirect.
                    PhotonNetwork.Disconnect();
                    this.ConnectToMaster();
                    return;
                }
                // Cleared before LoadLevel, so a later connection takes the ordinary hub path in
                // the else branch.
                ConnectionStabilizer.leaveRoom = false;
                this.LoadLevel(ConnectionStabilizer.redirectToLevel);
            }
            else
            {
                string url;
                // With no linked avatar, the default avatar URL is stored before entering the hub.
                var avatarLinked = AvatarLoaderUtility.IsAvatarLinked(out url);
                if (!avatarLinked)
                    AvatarLoaderUtility.SetNewAvatarURL(AvatarLoaderUtility.defaultAvatarUrl);

                ConnectionStabilizer.leaveRoom = false;

                RedirectRoomInfo redirectRoomInfo = new RedirectRoomInfo(hubWorldInfoSede.bundleName, hubWorldInfoSede);

                LoadLevel(redirectRoomInfo);
            }
        }

        public override void OnCustomAuthenticationFailed(string debugMessage)
        {
            /*Cannot login*/
            SwitchLoginScreen(LoginScreen.Access);
            // debugMessage "1" is the update-required case. Any other text is shown unchanged in
            // the error labels.
            if (debugMessage == "1")
            {
                string link = "";
                ApplicationStoreLinks store = Resources.Load<ApplicationStoreLinks>("ApplicationStoreLinks");

                if (string.IsNullOrEmpty(link))
                {
                    StartCoroutine(SetErrorText("Aggiorna l'applicazione all'ultima versione per accedere"));
                }
                else
                {
                    StartCoroutine(SetErrorText("L'applicazione non è aggiornata. Premi qui per aggiornarla", () =>
                    {
                        Application.OpenURL(link);
                    }));
                }
            }
            else
            {
                StartCoroutine(SetErrorText(debugMessage));
            }
            startTimer = false;
            timeoutClock = 0;
        }

        public override void OnJoinedRoom()
        {
            // Joining a room ends the timeout.
            startTimer = false;
            timeoutClock = 0;
        }

        #region Methods

        /// <summary>
        /// Called from Start, from OnConnectedToMaster and from PlayerNickManager.OnSubmit. The
        /// order is: validate email and nickname, lock the three controls, fetch app settings and
        /// sedi, check the bundle exists, check whether it needs a download, save the email, switch
        /// to Connecting, then connect. The validation failures return before the controls are
        /// locked; every later exit unlocks them again.
        /// </summary>
        public virtual async void ConnectToMaster()
        {
            if (email.text == "" || !Regex.Match(email.text, @"([a-zA-Z0-9]{1,20})[@]([a-zA-Z0-9]{2,20})[.]([a-zA-Z0-9]{2,10})").Success)
            {
                this.StartCoroutine(SetErrorText("Inserisci una email valida prima di proseguire"));
                return;
            }

            //Check nickname field
            string name = nicknameInputField.text;
            if (name == "")
            {
                this.StartCoroutine(SetErrorText("Inserisci un nickname valido prima di proseguire"));
                return;
            }
            // The comparison is upper-cased, so "watcher" or "WaTcHeR" are refused as well.
            if (name.ToUpper() == "WATCHER")
            {
                this.StartCoroutine(SetErrorText("Il nickname \"Watcher\" non è utilizzabile"));
                return;
            }

            //Inattivo durante il caricamento
            nicknameInputField.interactable = false;
            editAvatarButton.interactable = false;
            continueButton.interactable = false;


            try
            {
                // Fetched on every attempt. A connection error yields the local
                // PhotonServerSettings values, while a reply that does not report success yields
                // null.
                appSettings = await GetPhotonAppSettings();
                if (appSettings == null)
                {
                    nicknameInputField.interactable = true;
                    editAvatarButton.interactable = true;
                    continueButton.interactable = true;
                    this.StartCoroutine(SetErrorText("Non è possibile raggiungere il server, riprova più tardi"));
                    return;
                }

                // Sedi are fetched only while ConnectionStabilizer.SediList is null or empty.
                // After that the stored list is reused.
                if (ConnectionStabilizer.SediList == null || ConnectionStabilizer.SediList.Count == 0)
                {
                    ConnectionStabilizer.SediList = await GetSediFromServer();
                }
            }
            catch (Exception e)
            {
                // An exception from either request, such as unparsable JSON, is logged and the
                // controls are unlocked.
                Debug.LogError(e);
                nicknameInputField.interactable = true;
                editAvatarButton.interactable = true;
                continueButton.interactable = true;
                this.StartCoroutine(SetErrorText("Si è verificato un errore, riprova più tardi"));
                return;
            }

            // CONTROLLO CHE IL BUNDLE E LE SUE DIPENDENZE ESISTANO SU CATALOGO ADDRESSABLE
            RedirectRoomInfo redirectRoomInfo = ConnectionStabilizer.redirectToLevel != null ? ConnectionStabilizer.redirectToLevel : new RedirectRoomInfo(hubWorldInfoSede.bundleName, hubWorldInfoSede);
            // The target is the pending redirect if there is one, otherwise the hub. Its scene
            // must exist in the Addressables catalog.
            var bundleExist = await AddressablesUtility.AddressableResourceExists(redirectRoomInfo.infoSede.bundleName, typeof(SceneInstance));
            if (!bundleExist)
            {
                if (ConnectionStabilizer.lastLevelInfo != null)
                {
                    SwitchLoginScreen(LoginScreen.Access);
                    StartCoroutine(SetErrorText("Si è verificato un errore con il caricamento della scena.\nClicca qui per tornare nell'ultima stanza", () =>
                    {
                        PrepareLevel(ConnectionStabilizer.lastLevelInfo);
                    }));
                }
                else
                {
                    SwitchLoginScreen(LoginScreen.Access);
                    StartCoroutine(SetErrorText("Si è verificato un errore con il caricamento della scena."));
                }
                nicknameInputField.interactable = true;
                editAvatarButton.interactable = true;
                continueButton.interactable = true;
                return;
            }
            var requireDownload = await this.CheckBundleRequiresDownload(redirectRoomInfo);
            if (requireDownload)
            {
                // The bundle is not cached yet. PrepareLevel records it as redirectToLevel and
                // shows the download screen, and no connection is started here.
                this.PrepareLevel(redirectRoomInfo);
                nicknameInputField.interactable = true;
                editAvatarButton.interactable = true;
                continueButton.interactable = true;
                this.StartCoroutine(SetErrorText(""));
                return;
            }

            // PROCEDO A COLLEGAMENTO
            PlayerPrefs.SetString(PLAYER_PREFS_EMAIL_KEY, email.text);

            this.SwitchLoginScreen(LoginScreen.Connecting);

            nicknameInputField.interactable = true;
            editAvatarButton.interactable = true;
            continueButton.interactable = true;
            this.StartCoroutine(SetErrorText(""));

            // Already on the master server (e.g. back from a room), no new connection calls
            // OnConnectedToMaster, so it runs here.
            if (PhotonNetwork.NetworkClientState == ClientState.ConnectedToMasterServer)
                OnConnectedToMaster();
            else
                ConnectionStabilizer.ConnectToMaster(email.text, appSettings);

            //Activate timer
            startTimer = true;
            return;
        }

        public void QuitApplication()
        {
            Application.Quit();
        }

        public void BackToLogin()
        {
            // Clears the nickname and tutor flag but keeps the Photon connection, unlike
            // DisconnectAndLogin.
            nicknameInputField.text = "";
            ConnectionStabilizer.tutorAccess = false;
            SwitchLoginScreen(LoginScreen.Access);
        }

        public void DisconnectAndLogin()
        {
            ConnectionStabilizer.tutorAccess = false;
            SwitchLoginScreen(LoginScreen.Access);
            StartCoroutine(SetErrorText(""));
            PhotonNetwork.Disconnect();
        }
        
        public void LoadAvatarCustomizationLevel()  //Attached to button
        {
            // Loads the scene at build index 1.
            SceneManager.LoadScene(1);
        }

        /// <summary>
        /// Returns true when Addressables reports data still to download for the bundle, and false
        /// when it is already cached.
        /// </summary>
        public async Task<bool> CheckBundleRequiresDownload(RedirectRoomInfo redirectRoomInfo)
        {
            var downloadSizeInfo = await AddressablesUtility.IsDownloadRequired(redirectRoomInfo.infoSede.bundleName);
            if (downloadSizeInfo.DownloadRequired)
                return true;
            else
                return false;
        }

        public void PrepareLevel(InfoSede infoSede)
        {
            // Wraps an InfoSede in a RedirectRoomInfo with PlayerTtl 5000 and EmptyRoomTtl 6000,
            // which Photon reads as milliseconds.
            PrepareLevel(new RedirectRoomInfo(infoSede.bundleName, infoSede, new RoomOptions() { PlayerTtl = 5000, EmptyRoomTtl = 6000 }));
        }

        /// <summary>
        /// Records the scene name, queries the download size, shows the download screen with the
        /// sede name and stores the target as redirectToLevel. On mobile data it first asks for
        /// confirmation, showing the size in megabytes: 25000000 bytes / 1000 / 1000 gives 25. On
        /// other networks it starts downloading at once.
        /// </summary>
        public async void PrepareLevel(RedirectRoomInfo redirectRoomInfo)
        {
            ConnectionStabilizer.activeSceneName = redirectRoomInfo.sceneName;
            var sizeInfo = await AddressablesUtility.IsDownloadRequired(redirectRoomInfo.infoSede.bundleName);

            SwitchLoginScreen(LoginScreen.BundleDownload);
            AddressablesDownloadVisualHelper.Instance.SetDownloadBundleTitle(redirectRoomInfo.infoSede.nomeSede);
            // Stored so the reconnect paths in OnConnectedToMaster and ConnectToMaster target this
            // level afterwards.
            ConnectionStabilizer.redirectToLevel = redirectRoomInfo;

            if (Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork)
            {
                AddressablesDownloadVisualHelper.Instance.ShowDownloadDataCarrierNetworkRequest(sizeInfo.DownloadSize / 1000f / 1000f);
            }
            else
            {
                AddressablesDownloadVisualHelper.Instance.StartDownload();
            }
        }

        public void LoadLevel(RedirectRoomInfo redirectRoomInfo)
        {
            // Consumes the pending redirect. The argument is already held, so clearing the static
            // field here does not affect this load.
            ConnectionStabilizer.redirectToLevel = null;
            infoNomeSede.text = redirectRoomInfo.infoSede.nomeSede;
            infoIndirizzoSede.text = redirectRoomInfo.infoSede.indirizzoSede;

            SwitchLoginScreen(LoginScreen.Redirect);
            StartCoroutine(this.JoinRoom(redirectRoomInfo));
        }

        /// <summary>
        /// Polls once per frame until the client is on the master server, then asks
        /// ConnectionStabilizer to create or join the room and starts the timeout.
        /// </summary>
        IEnumerator JoinRoom(RedirectRoomInfo redirectRoomInfo)
        {
            //Wait for PhotonNetwork to be connected to the master server
            while (PhotonNetwork.NetworkClientState != ClientState.ConnectedToMasterServer)
            {
                yield return null;
            }

            ConnectionStabilizer.CreateOrJoinRoom(redirectRoomInfo);
            startTimer = true;
            yield break;
        }

        //Reset the interaction value of level select buttons
        public void BackToLevelSelection()
        {
            // GetComponentsInChildren is called without includeInactive, so only buttons on active
            // objects are re-enabled.
            var btns = stageSelectorPanel.GetComponentsInChildren<Button>();
            foreach (var item in btns)
            {
                item.interactable = true;
            }
        }

        /// <summary>
        /// Waits for the end of the frame, then writes the message to every label. An empty message
        /// sets the CanvasGroup alpha to 0. With no buttonAction, the group ignores clicks and its
        /// button listeners are removed. With an action, the group takes clicks and the button runs
        /// only that action.
        /// </summary>
        public IEnumerator SetErrorText(string error, Action buttonAction = null)
        {
            yield return new WaitForEndOfFrame();

            foreach (var label in errorText)
            {
                label.text = error;
                // Failures from a missing CanvasGroup or Button are swallowed per label. The label
                // text is already set, and the remaining labels are still processed.
                try
                {
                    var canvasGr = label.GetComponentInParent<CanvasGroup>();
                    canvasGr.alpha = string.IsNullOrEmpty(error) ? 0 : 1;

                    if (buttonAction == null)
                    {
                        canvasGr.blocksRaycasts = false;
                        canvasGr.GetComponentInChildren<Button>().onClick.RemoveAllListeners();
                        continue;
                    }
                    canvasGr.blocksRaycasts = true;
                    // The previous action is replaced, so a click runs only the latest one.
                    canvasGr.GetComponentInChildren<Button>().onClick.RemoveAllListeners();
                    canvasGr.GetComponentInChildren<Button>().onClick.AddListener(() => buttonAction());
                    canvasGr.blocksRaycasts = buttonAction != null;
                }
                catch{ }
            }

            yield break;
        }

        /// <summary>
        /// Each listed state activates exactly one of the four panels. The title shows for
        /// Connecting, Redirect and BundleDownload, and the download view shows only for
        /// BundleDownload. An unlisted instance changes nothing.
        /// </summary>
        public virtual void SwitchLoginScreen(LoginScreen loginScreen)
        {
            if (loginScreen == LoginScreen.Access)
            {
                accessPanel.SetActive(true);
                connectingPanel.SetActive(false);
                redirectPanel.SetActive(false);
                stageSelectorPanel.SetActive(false);
                titlePanel.SetActive(false);

                // Only the Access screen fades the loading overlay and stops it catching raycasts.
                loading.CrossFadeAlpha(0, 0.5f, true);
                loading.raycastTarget = false;
                AddressablesDownloadVisualHelper.Instance.HideBundleDownload();
            }
            else if (loginScreen == LoginScreen.Connecting)
            {
                accessPanel.SetActive(false);
                connectingPanel.SetActive(true);
                redirectPanel.SetActive(false);
                stageSelectorPanel.SetActive(false);
                titlePanel.SetActive(true);
                AddressablesDownloadVisualHelper.Instance.HideBundleDownload();
            }
            else if (loginScreen == LoginScreen.Redirect)
            {
                accessPanel.SetActive(false);
                connectingPanel.SetActive(false);
                redirectPanel.SetActive(true);
                stageSelectorPanel.SetActive(false);
                titlePanel.SetActive(true);
                AddressablesDownloadVisualHelper.Instance.HideBundleDownload();
            }
            else if (loginScreen == LoginScreen.StageSelector)
            {
                accessPanel.SetActive(false);
                connectingPanel.SetActive(false);
                redirectPanel.SetActive(false);
                stageSelectorPanel.SetActive(true);
                titlePanel.SetActive(false);
                AddressablesDownloadVisualHelper.Instance.HideBundleDownload();
            }
            else if (loginScreen == LoginScreen.BundleDownload)
            {
                accessPanel.SetActive(false);
                connectingPanel.SetActive(false);
                redirectPanel.SetActive(false);
                stageSelectorPanel.SetActive(false);
                titlePanel.SetActive(true);
                AddressablesDownloadVisualHelper.Instance.ShowBundleDownload();
            }
        }

        // mi assicuro che appSettings siano sempre aggiornati prima di connetterci
        private static async Task<AppSettings> GetPhotonAppSettings()
        {
            // A single trailing underscore is removed from the prefix: "abc_" becomes "abc".
            string appName = ConnectionStabilizer.appPrefix;
            if (appName.EndsWith("_"))
            {
                appName = appName.Substring(0, appName.Length - 1);
            }
            Dictionary<string, object> _bodyMessage = new Dictionary<string, object> {
                {"appName", appName}
            };
            var jsonMessage = JsonConvert.SerializeObject(_bodyMessage);
            // Put is used to attach the JSON as a raw body, and the method is then switched to
            // POST.
            using var request = UnityWebRequest.Put("https://www.appserver.example/serverSettings.php", jsonMessage);
            request.method = "POST";
            request.SetRequestHeader("Authorization", APP_DATA_POST_TOKEN);

            var resultAsync = request.SendWebRequest();
            // Yields until the request finishes instead of blocking the frame.
            while (!resultAsync.isDone)
                await Task.Yield();

            // The local PhotonServerSettings asset supplies the defaults. On a connection error it
            // is returned unchanged; on success its two app IDs are overwritten from the reply.
            AppSettings defaultSettings = Resources.Load<ServerSettings>("PhotonServerSettings").AppSettings;

            // Only ConnectionError falls back here. Other failures go on to parse the body.
            if (request.result == UnityWebRequest.Result.ConnectionError)
            {
                Debug.LogError("POST App settings photon failed: " + request.error);
                return defaultSettings;
            }

            var serverReply = request.downloadHandler.text;
            Dictionary<string, object> results = JsonConvert.DeserializeObject<Dictionary<string, object>>(serverReply);
            object resultCodeObj;
            object resultMessage;
            // Success requires ResultCode parsing to 0 and a Data entry. Data is parsed again from
            // its text form and must contain appId and voiceAppId.
            if (results.TryGetValue("ResultCode", out resultCodeObj) && int.TryParse(resultCodeObj.ToString(), out int resultCode) && resultCode == 0 && results.TryGetValue("Data", out resultMessage))
            {
                Dictionary<string, object> msgData = JsonConvert.DeserializeObject<Dictionary<string, object>>(resultMessage.ToString());
                defaultSettings.AppIdRealtime = msgData["appId"].ToString();
                defaultSettings.AppIdVoice = msgData["voiceAppId"].ToString();
                return defaultSettings;
            }
            else if (results.TryGetValue("Message", out resultMessage))
            {
                Debug.LogError(resultMessage);
            }
            // Any non-success reply returns null, which ConnectToMaster reports as the server
            // being unreachable.
            return null;
        }

        //metodo per ottenere i dati di tutte le sedi e dei bundle correlati che sono disponibili
        private async Task<List<InfoSede>> GetSediFromServer()
        {
            // The body sends the full appPrefix, without the underscore trimming done in
            // GetPhotonAppSettings.
            Dictionary<string, object> _bodyMessage = new Dictionary<string, object> {
                {"prefix", ConnectionStabilizer.appPrefix }
            };
            var jsonMessage = JsonConvert.SerializeObject(_bodyMessage);
            using var request = UnityWebRequest.Put("https://www.appserver.example/connectionInfo.php/GetSedi", jsonMessage);
            request.method = "POST";
            request.SetRequestHeader("Authorization", APP_DATA_POST_TOKEN);

            var resultAsync = request.SendWebRequest();
            while (!resultAsync.isDone)
                await Task.Yield();

            // Local InfoSede assets are the fallback on a connection error, on an unsuccessful
            // reply and on a reply with no "sede" entries. The HubWorld asset's thumbnail is the
            // default image for remote entries.
            InfoSede[] localSediList = Resources.LoadAll<InfoSede>("InfoSede");
            Sprite defaultThumb = localSediList.FirstOrDefault(sede => sede.bundleName == "HubWorld")?.thumbnail;

            if (request.result == UnityWebRequest.Result.ConnectionError)
            {
                Debug.LogError("POST Gather info sedi failed: " + request.error);
                return localSediList.ToList();
            }

            var serverReply = request.downloadHandler.text;
            Dictionary<string, object> results = JsonConvert.DeserializeObject<Dictionary<string, object>>(serverReply);
            object resultCodeObj;
            object resultMessage;
            if (results.TryGetValue("ResultCode", out resultCodeObj) && int.TryParse(resultCodeObj.ToString(), out int resultCode) && resultCode == 0 && results.TryGetValue("Data", out resultMessage))
            {
                Dictionary<string, string>[] resultJson = JsonConvert.DeserializeObject<Dictionary<string, string>[]>(resultMessage.ToString());
                var sediList = new List<InfoSede>();
                // Only entries whose sceneType is "sede" become InfoSede instances. A missing
                // bundleName, nomeSede, indirizzoSede, thumbnail or logo key throws
                // KeyNotFoundException, which ConnectToMaster catches.
                foreach (Dictionary<string, string> sedeData in resultJson.Where(dictionary => dictionary.TryGetValue("sceneType", out string type) && type == "sede"))
                {
                    InfoSede newSede = ScriptableObject.CreateInstance<InfoSede>();
                    newSede.Init(sedeData["bundleName"], sedeData["nomeSede"], sedeData["indirizzoSede"]);
                    // Images load one after another. A failed or non-http thumbnail falls back to
                    // defaultThumb, while a failed logo stays null.
                    newSede.thumbnail = await SedeThumbnailsFromUrl(sedeData["thumbnail"]) ?? defaultThumb;
                    newSede.logo = await SedeThumbnailsFromUrl(sedeData["logo"]);
                    sediList.Add(newSede);
                }
                if(sediList.Count > 0)
                    return sediList;
                else
                    return localSediList.ToList();
            }
            else if (results.TryGetValue("Message", out resultMessage))
            {
                Debug.LogError(resultMessage);
            }
            return localSediList.ToList();
        }
        
        /// <summary>
        /// Returns null without any request unless the URL is absolute http or https. Otherwise it
        /// downloads the texture and wraps all of it in a sprite with a centred pivot at 100 pixels
        /// per unit. A failed download is logged and returns null.
        /// </summary>
        internal async static Task<Sprite> SedeThumbnailsFromUrl(string url)
        {
            if (!Uri.TryCreate(url, UriKind.Absolute, out var uriResult) ||
                !(uriResult.Scheme == Uri.UriSchemeHttp || uriResult.Scheme == Uri.UriSchemeHttps))
                return null;
            
            using UnityWebRequest uwr = UnityWebRequestTexture.GetTexture(url);
            uwr.SendWebRequest();
        
            while (!uwr.isDone)
                await Task.Yield();
        
            if (uwr.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError(uwr.error);
                return null;
            }
            
            Texture2D texture = DownloadHandlerTexture.GetContent(uwr);
            return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f), 100.0f);
        }

        /// <summary>
        /// Posts the prefix and app version as JSON. A failure is logged, but the body is still
        /// read. An empty body shows nothing. Code "1" goes through the update-required branch of
        /// OnCustomAuthenticationFailed, which also switches to Access. Any other reply shows its
        /// Data in the error labels.
        /// </summary>
        private IEnumerator GetStartInfoMessage()
        {
            string jsonToSend = JsonUtility.ToJson(new StartInfoMessageSendPayload() { prefix = ConnectionStabilizer.appPrefix, version = Application.version });
            using var request = UnityWebRequest.Put("https://appserver.example/getMessage.php", jsonToSend);
            request.SetRequestHeader("Content-Type", "application/json");
            request.method = "POST";
            request.SendWebRequest();

            while (!request.isDone)
                yield return null;

            if (request.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError(request.error);
            }

            string jsonResponse = request.downloadHandler.text;
            if (!string.IsNullOrEmpty(jsonResponse))
            {
                var msg = JsonUtility.FromJson<StartInfoMessagePayload>(jsonResponse);
                if (msg.Code == "1")
                    OnCustomAuthenticationFailed("1");
                else
                    StartCoroutine(SetErrorText(msg.Data));
            }
        }
        #endregion
    }
}
