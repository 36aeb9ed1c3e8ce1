/*
 * Keeps one Photon connection manager alive across scenes and routes its traffic. WebRpcCall
 * stamps each request with the next requestId and the database prefix, and can queue a callback
 * for it. OnWebRpcResponse matches the reply's requestId, invokes the queued method by reflection,
 * and counts failures in errorCount, disconnecting once that passes maxErrorCount.
 * DisconnectFromServer stores a message in the static errorText before disconnecting.
 * OnDisconnected then either shows that message on the login screen in scene 0 or keeps it while
 * sending the client back to scene 0. Room flow runs through static state: CreateOrJoinRoom
 * records activeSceneName, OnJoinedRoom loads it for the first player, and ExitRoom and LoadLevel
 * set leaveRoom so that OnLeftRoom returns to MainMenu.
 */
#region
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.SceneManagement;
using ExitGames.Client.Photon;
using MetaversePack.Runtime;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Object = UnityEngine.Object;
#endregion

namespace MetaversePack.Runtime {
    /// <summary>
    /// Order 10 runs this script's Awake, OnEnable and Update after those of scripts at the default
    /// order 0 in the same scene.
    /// </summary>
    [DefaultExecutionOrder(10)]
    public class ConnectionStabilizer : MonoBehaviourPunCallbacks {
        /// <summary>
        /// Number of counted failures tolerated. The disconnect happens on the error that makes
        /// errorCount exceed it, which is the 11th with the default of 10.
        /// </summary>
        [SerializeField]
        private int maxErrorCount = 10;
        public static int userID;
        /// <summary>
        /// Reset by a reply with ResultCode 0, and raised by the error branches of OnWebRpcResponse
        /// and WebRpcCall.
        /// </summary>
        private int errorCount;

        [SerializeField]
        private bool showDebugMessages;
        public bool sendTrackingInfo = true;
        public static RedirectRoomInfo redirectToLevel;
        public static RedirectRoomInfo lastLevelInfo;
        /// <summary>
        /// Carries a message across a disconnect. DisconnectFromServer sets it, and so does
        /// OnDisconnected outside scene 0; in scene 0 it is shown and cleared on a client-side
        /// disconnect.
        /// </summary>
        public static string errorText = "";
        public static bool quitApplication;
        /// <summary>
        /// Set by ExitRoom and LoadLevel. OnLeftRoom loads MainMenu only while it is true.
        /// </summary>
        public static bool leaveRoom;

        /// <summary>
        /// Indica se il player che sta entrando nella stanza ha accesso di tutor o meno
        /// </summary>
        public static bool tutorAccess = false;

        /// <summary>
        /// Other players in the current room, without the local player. It is refreshed on join and
        /// whenever someone enters or leaves.
        /// </summary>
        public static Photon.Realtime.Player[] playerList;
        public static string activeSceneName;
        /// <summary>
        /// Disabled by DisconnectFromServer and ExitRoom. ExitRoom has no guard, so it needs this
        /// set.
        /// </summary>
        public static Player player;

        /// <summary>
        /// Set only by the first instance's Awake. appPrefix reads through it, so WebRpcCall and
        /// ConnectToMaster need that Awake to have run.
        /// </summary>
        public static ConnectionStabilizer Instance { get; private set; }

        /// <summary>
        /// Indica il prefisso del database relativo a questa build, inviato con ogni richiesta al server
        /// </summary>
        public static string appPrefix => Instance._databasePrefix;

        /// <summary>
        /// Pending callbacks keyed by requestId. An entry is removed when a sqlexecute reply with
        /// its id arrives.
        /// </summary>
        public static List<WebRpcCallbackQueue> WebRpcRequestCallbackQueue = new List<WebRpcCallbackQueue>();
        /// <summary>
        /// Next request id. It advances after every call, so each reply matches only its own
        /// request.
        /// </summary>
        private static int webrpcRequestIndex = 0;

        [SerializeField]
        private string _databasePrefix = "vis_";
        public static List<InfoSede> SediList;

        private void Awake() {
            // Keeps a single instance: a copy arriving with a later scene destroys itself, while
            // the first one survives scene loads and becomes Instance.
            if (FindObjectsOfType<ConnectionStabilizer>().Length > 1) {
                Destroy(gameObject);
            } else {
                DontDestroyOnLoad(gameObject);
                Instance = this;

                // Lets the master client's PhotonNetwork.LoadLevel carry the other clients in the
                // room to the same scene.
                PhotonNetwork.AutomaticallySyncScene = true;
                SediList = new List<InfoSede>();
            }
        }

        public override void OnEnable() {
            base.OnEnable();

            PhotonNetwork.AddCallbackTarget(this);
        }

        public override void OnDisable() {
            base.OnDisable();

            PhotonNetwork.RemoveCallbackTarget(this);
        }

        public override void OnWebRpcResponse(OperationResponse response) {
            if (showDebugMessages)
                Debug.LogFormat("WebRPC operation response {0}", response.ToStringFull());

            WebRpcResponse webRpcResponse = new WebRpcResponse(response);
            switch (response.ReturnCode) {
                case ErrorCode.Ok:
                    webRpcResponse = new WebRpcResponse(response);
                    if (showDebugMessages)
                        Debug.LogFormat("Parsed WebRPC response {0}", response.ToStringFull());
                    // Branches on the web server's ResultCode. 0 is the only code that resets
                    // errorCount and dispatches callbacks.
                    switch (webRpcResponse.ResultCode) {
                        case 0:
                            errorCount = 0;
                            // Method names are compared lower-cased, so "DeleteUserRow" and
                            // "deleteuserrow" both end the connection here.
                            if (webRpcResponse.Name.ToLower() == "deleteuserrow")
                                PhotonNetwork.Disconnect();
                            if (webRpcResponse.Name.ToLower() == "sqlexecute") {
                                WebRpcCallbackQueue callbackQueue = null;
                                // Takes the first queued entry whose requestId equals the reply's.
                                // The unboxing cast needs the reply's requestId to be a boxed int.
                                foreach (var cq in WebRpcRequestCallbackQueue.Where(callbackQueue =>
                                                 callbackQueue.requestId == (int) webRpcResponse
                                                     .Parameters["requestId"])) {
                                    callbackQueue = cq;
                                    break;
                                }

                                // With no queued entry the method returns here, so
                                // GetBrushFromSedeResponse is not called for that reply.
                                if (callbackQueue == null) return;
                                // Resolved by name on the target's runtime type at each reply, and
                                // GetMethod(string) sees public methods only. Example: a call
                                // queued with id 7 and "OnRows" gets OnRows(parameters) when the
                                // reply with requestId 7 arrives, and then the entry is dropped.
                                MethodInfo method = callbackQueue.methodObject.GetType()
                                    .GetMethod(callbackQueue.methodName);
                                if (method != null) {
                                    method.Invoke(callbackQueue.methodObject,
                                        new object[] {webRpcResponse.Parameters});
                                }

                                WebRpcRequestCallbackQueue.Remove(callbackQueue);
                            }

                            // Reached by every ResultCode 0 reply that got past the sqlexecute
                            // branch.
                            GetBrushFromSedeResponse(webRpcResponse);

                            break;
                        case 2:
                            errorCount++;
                            if (errorCount > maxErrorCount)
                                DisconnectFromServer(webRpcResponse.Message);
                            break;
                        case 3:
                            errorCount++;
                            if (errorCount > maxErrorCount)
                                DisconnectFromServer(webRpcResponse.Message);
                            break;
                        case 4:
                            // Before counting the error, sends a RefreshState call with the
                            // URL-escaped nickname, which is empty when null. That call takes its
                            // own requestId.
                            WebRpcCall("RefreshState?username=" + Uri.EscapeDataString(PhotonNetwork.NickName ?? ""));
                            errorCount++;
                            if (errorCount > maxErrorCount)
                                DisconnectFromServer(webRpcResponse.Message);
                            break;
                        // Logged as a reply without a ResultCode and counted like the other
                        // failures, but it disconnects with no message.
                        case -1:
                            if (showDebugMessages)
                                Debug.LogErrorFormat(
                                    "Web server did not return ResultCode for WebRPC method=\"{0}\", Message={1}",
                                    webRpcResponse.Name, webRpcResponse.Message);
                            errorCount++;
                            if (errorCount > maxErrorCount)
                                DisconnectFromServer();
                            break;
                        // Neither counted nor reset.
                        case 1:
                            break;
                    }

                    break;
                // This case disconnects and reloads scene 0 at once, without consulting
                // errorCount.
                case ErrorCode.InvalidOperation:
                    if (PhotonNetwork.Server == ServerConnection.NameServer) {
                        if (showDebugMessages)
                            Debug.LogErrorFormat("WebRPC not supported on NameServer. {0}", response.DebugMessage);
                    }
                    else {
                        if (showDebugMessages)
                            Debug.LogErrorFormat("WebRPC not properly configured or not configured at all. {0}",
                                response.DebugMessage);
                    }

                    DisconnectFromServer();
                    SceneManager.LoadScene(0);
                    break;
                // Covers return codes not listed here. This case and the two below count toward
                // maxErrorCount and reload scene 0 once it is exceeded.
                default:
                    if (showDebugMessages)
                        Debug.LogErrorFormat("Unexpected error, {0} {1}", response.ReturnCode, response.DebugMessage);
                    errorCount++;
                    if (errorCount > maxErrorCount) {
                        DisconnectFromServer();
                        SceneManager.LoadScene(0);
                    }

                    break;

                case ErrorCode.HttpLimitReached:
                    if (showDebugMessages)
                        Debug.LogErrorFormat("WebRPCs rate limit exceeded: {0}", response.DebugMessage);
                    errorCount++;
                    if (errorCount > maxErrorCount) {
                        DisconnectFromServer();
                        SceneManager.LoadScene(0);
                    }

                    break;
                case ErrorCode.ExternalHttpCallFailed:
                    if (showDebugMessages)
                        Debug.LogErrorFormat("WebRPC call failed as request could not be sent to the server. {0}",
                            response.DebugMessage);
                    errorCount++;
                    if (errorCount > maxErrorCount) {
                        DisconnectFromServer();
                        SceneManager.LoadScene(0);
                    }

                    break;
            }
        }

        /// <summary>
        /// invia una chiamata WebRPC al server e registra l'eventuale callback da eseguire alla risposta
        /// </summary>
        public void WebRpcCall(string methodName, Dictionary<string, object> parameters = null,
            bool sendAuthCookieIfAny = true, string successCallbackFuncName = null, object successCallbackObject = null) {
            if (string.IsNullOrEmpty(methodName)) {
                if (showDebugMessages)
                    Debug.LogError("WebRpc method name must not be null nor empty");
                errorCount++;
                if (errorCount > maxErrorCount) {
                    DisconnectFromServer();
                    SceneManager.LoadScene(0);
                }

                return;
            }

            // The caller's dictionary is changed in place. Dictionary.Add throws ArgumentException
            // if it already holds requestId or prefix.
            if (parameters != null) {
                parameters.Add("requestId", webrpcRequestIndex);
                parameters.Add("prefix", appPrefix);
            }
            else {
                parameters = new Dictionary<string, object> {
                    {"requestId", webrpcRequestIndex},
                    {"prefix", appPrefix}
                };
            }

            // PhotonNetwork.WebRpc returns false when the request cannot be sent, and that counts
            // as an error. The callback below is queued and the index advanced either way.
            if (!PhotonNetwork.WebRpc(methodName, parameters, sendAuthCookieIfAny)) {
                if (showDebugMessages) {
                    Debug.LogErrorFormat(
                        "Error sending WebRPC \"{0}\" (\"{1}\") request, check the previous error logs for more details",
                        methodName, parameters);
                }

                errorCount++;
                if (errorCount > maxErrorCount) {
                    DisconnectFromServer();
                    SceneManager.LoadScene(0);
                }
            }

            // Both the object and the method name are needed; without them the reply only goes
            // through OnWebRpcResponse's generic path.
            if (successCallbackObject != null && successCallbackFuncName != null) {
                WebRpcRequestCallbackQueue.Add(new WebRpcCallbackQueue(webrpcRequestIndex, successCallbackFuncName,
                    successCallbackObject));
            }

            try {
                webrpcRequestIndex++;
            }
            catch (Exception err) {
                webrpcRequestIndex = 0;
            }
        }

        public override void OnDisconnected(DisconnectCause cause) {
            // In scene 0 the error is shown on the login menu at once. Any other scene stores it
            // in errorText instead.
            void SetError(string error) {
                if (SceneManager.GetActiveScene().buildIndex == 0) {
                    StartCoroutine(LoginMenu.Instance.SetErrorText(error));
                    LoginMenu.Instance.SwitchLoginScreen(LoginScreen.Access);
                }
                else {
                    errorText = error;
                }
            }

            switch (cause) {
                case DisconnectCause.DnsExceptionOnConnect:
                    SetError(
                        "Non è possibile raggiungere il server. (Probabilmente la connessione a internet è assente)");
                    break;
                case DisconnectCause.ServerTimeout:
                    SetError("Il server non è al momento disponibile, ti invitiamo a riprovare più tardi");
                    break;
                // Returns straight away, skipping the quit check and the reload to scene 0, so the
                // client stays in its scene while it reconnects. ExceptionOnConnect below also
                // reconnects but falls through to them.
                case DisconnectCause.ClientTimeout:
                    PhotonNetwork.ReconnectAndRejoin();
                    return;
                case DisconnectCause.Exception:
                    SetError("Non è possibile raggiungere il server.");
                    break;
                case DisconnectCause.ExceptionOnConnect:
                    PhotonNetwork.ReconnectAndRejoin();
                    break;
                // Sets no message, but the quit and scene handling below still run.
                case DisconnectCause.CustomAuthenticationFailed:
                    break;
                case DisconnectCause.DisconnectByClientLogic:
                    // In scene 0 no scene load follows to show what DisconnectFromServer left (a
                    // failed join), so it is shown here.
                    if (errorText != "" && SceneManager.GetActiveScene().buildIndex == 0) {
                        SetError(errorText);
                        errorText = "";
                    }
                    break;
                default:
                    SetError($"Errore indefinito. ({cause})");
                    break;
            }

            // quitApplication turns any disconnect that reaches this point into an application
            // exit.
            if (quitApplication) Application.Quit();
            int buildIndex = SceneManager.GetActiveScene().buildIndex;
            // -1 is the build index of a scene not in the build settings. Any scene other than 0
            // sends the client back to scene 0.
            if (buildIndex > 0 || buildIndex == -1)
                SceneManager.LoadScene(0);
        }

        public override void OnJoinedRoom() {
            base.OnJoinedRoom();
            // Only the first player loads the scene; later joiners follow the master client
            // through AutomaticallySyncScene.
            if (PhotonNetwork.CurrentRoom.PlayerCount == 1) PhotonNetwork.LoadLevel(activeSceneName);
            playerList = PhotonNetwork.PlayerListOthers;
        }

        public override void OnJoinRoomFailed(short returnCode, string message) {
            base.OnJoinRoomFailed(returnCode, message);
            switch (returnCode) {
                // Retries with a fresh join, using the InfoSede asset at
                // Resources/InfoSede/<activeSceneName> and default room options. If there is no
                // such asset, it disconnects with a timeout message.
                case ErrorCode.JoinFailedWithRejoinerNotFound:
                    InfoSede sede = Resources.Load<InfoSede>("InfoSede/" + activeSceneName);
                    if (sede)
                        CreateOrJoinRoom(new RedirectRoomInfo(activeSceneName, sede));
                    else
                        DisconnectFromServer("Connessione scaduta");
                    break;
                case ErrorCode.JoinFailedPeerAlreadyJoined:
                    DisconnectFromServer("Si è verificato un errore sconosciuto, riprova");
                    break;
                default:
                    DisconnectFromServer("Si è verificato un errore sconosciuto, riprova");
                    break;
            }

            Debug.LogError(message + $"\n return code: {returnCode}");
        }

        public override void OnLeftRoom() {
            if (leaveRoom)
                SceneManager.LoadScene("MainMenu");
        }

        public override void OnPlayerEnteredRoom(Photon.Realtime.Player newPlayer) {
            base.OnPlayerEnteredRoom(newPlayer);
            playerList = PhotonNetwork.PlayerListOthers;
        }

        public override void OnPlayerLeftRoom(Photon.Realtime.Player otherPlayer) {
            base.OnPlayerLeftRoom(otherPlayer);
            playerList = PhotonNetwork.PlayerListOthers;
        }

        public override void OnCustomAuthenticationResponse(Dictionary<string, object> data) {
            base.OnCustomAuthenticationResponse(data);

            // Needs the auth service to return UserId as an integer string. A missing key or a
            // non-numeric value throws here.
            userID = int.Parse(data["UserId"].ToString());
        }

        public void DisconnectFromServer(string message = "") {
            // player is static and may not be assigned yet, so any exception here is swallowed and
            // the disconnect still goes ahead.
            try {
                player.enabled = false;
            }
            catch (Exception e) {
            }

            // Stored before Disconnect, so that OnDisconnected, with cause
            // DisconnectByClientLogic, can show it in scene 0.
            errorText = message;
            PhotonNetwork.Disconnect();
        }

        public static void ExitRoom() {
            player.enabled = false;
            leaveRoom = true;
            PhotonNetwork.LeaveRoom();
        }

        /// <summary>
        /// Empty extension point for subclasses, called from OnWebRpcResponse for successful
        /// replies.
        /// </summary>
        protected virtual void GetBrushFromSedeResponse(WebRpcResponse webRpcResponse) {
        }

        public static void ConnectToMaster(string email, AppSettings appSettings) {
            // Does nothing while connected, so the auth values are not replaced mid-session.
            if (!PhotonNetwork.IsConnected) {
                PhotonNetwork.AuthValues = new AuthenticationValues();
                // Custom authentication sends the four parameters below. The prefix comes from
                // Instance, which must exist.
                PhotonNetwork.AuthValues.AuthType = CustomAuthenticationType.Custom;

                PhotonNetwork.AuthValues.AddAuthParameter("username", PhotonNetwork.NickName);
                PhotonNetwork.AuthValues.AddAuthParameter("email", email);
                PhotonNetwork.AuthValues.AddAuthParameter("prefix", appPrefix);
                PhotonNetwork.AuthValues.AddAuthParameter("version", Application.version);
                // false connects online rather than in offline mode.
                PhotonNetwork.ConnectUsingSettings(appSettings,false);
            }
        }

        public static void CreateOrJoinRoom(RedirectRoomInfo redirectRoomInfo) {
            // OnJoinedRoom loads activeSceneName and OnJoinRoomFailed retries with it;
            // lastLevelInfo keeps the whole request.
            activeSceneName = redirectRoomInfo.sceneName;
            lastLevelInfo = redirectRoomInfo;
            // The room name is the site's nomeSede, so players choosing the same InfoSede end up
            // in one room.
            PhotonNetwork.JoinOrCreateRoom(redirectRoomInfo.infoSede.nomeSede, redirectRoomInfo.roomOptions,
                TypedLobby.Default);
        }

        public static void LoadLevel(RedirectRoomInfo info) {
            // leaveRoom makes OnLeftRoom load MainMenu, and the target level is kept in
            // redirectToLevel.
            leaveRoom = true;
            redirectToLevel = info;
            ExitRoom();
        }
    }
    
    /// <summary>
    /// classe utilizzata per gestire il callback ad un metodo specifico al termine di una query al database
    /// </summary>
    [Serializable]
    public class WebRpcCallbackQueue {
        /// <summary>
        /// Matched against the requestId parameter of the reply.
        /// </summary>
        public int requestId;
        /// <summary>
        /// Name of a public method on methodObject's runtime type that takes the reply's Parameters
        /// as its one argument.
        /// </summary>
        public string methodName;
        public object methodObject;

        public WebRpcCallbackQueue(int id, string method, object obj) {
            requestId = id;
            methodName = method;
            methodObject = obj;
        }
    }

    [Serializable]
    public class RedirectRoomInfo {
        public string sceneName;
        public InfoSede infoSede;
        public RoomOptions roomOptions;

        public RedirectRoomInfo() {
        }

        public RedirectRoomInfo(string name, InfoSede info) {
            sceneName = name;
            infoSede = info;
            // Default options: the room is open and listed in the lobby, user IDs are visible to
            // others, and the room is kept for 10000 ms (10 s) after its last player leaves.
            roomOptions = new RoomOptions() {
                PublishUserId = true,
                IsOpen = true,
                IsVisible = true,
                EmptyRoomTtl = 10000
            };
        }

        /// <summary>
        /// Uses the caller's options unchanged.
        /// </summary>
        public RedirectRoomInfo(string name, InfoSede info, RoomOptions options) {
            sceneName = name;
            infoSede = info;
            roomOptions = options;
        }
    }
}
