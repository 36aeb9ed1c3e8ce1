// Stand-in for PUN's PhotonNetwork and ServerSettings: the client of an in-process Photon cloud. Custom auth, WebRPCs
// and the GameCreate webhook go over HTTP to the stand-in web service; callbacks run on the frame loop (Engine.FrameStart).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using ExitGames.Client.Photon;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

namespace Photon.Pun
{
    /// <summary>The PhotonServerSettings asset (Resources/PhotonServerSettings).</summary>
    public class ServerSettings : ScriptableObject
    {
        /// <summary>The app's Photon ids.</summary>
        public AppSettings AppSettings = new AppSettings();

        /// <summary>Stand-in only: the web service Photon calls for auth, WebRPCs and webhooks (Photon's dashboard
        /// setting); WEB_BASE_URL overrides its scheme, host and port.</summary>
        public string WebServiceUrl = "http://127.0.0.1:5080";
    }

    /// <summary>The PUN client: connection, rooms, instantiation, WebRPC and callback targets.</summary>
    public static class PhotonNetwork
    {
        internal static readonly Dictionary<string, Room> rooms = new Dictionary<string, Room>();
        internal static readonly Dictionary<int, PhotonView> views = new Dictionary<int, PhotonView>();
        private static readonly List<MonoBehaviourPunCallbacks> targets = new List<MonoBehaviourPunCallbacks>();
        private static readonly List<(int due, Action act)> pending = new List<(int, Action)>();
        private static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        private static ConcurrentQueue<Action> inbox = new ConcurrentQueue<Action>();
        private static ClientState state;
        private static Player local;
        private static Room room, rejoinRoom;
        private static int frame, epoch, rejoinActor;
        private static float rejoinUntil;
        private static ServerSettings settings;

        static PhotonNetwork()
        {
            Clear();
            Engine.FrameStart += Dispatch;
            Engine.ResetHooks += Clear;
        }

        /// <summary>Non-master clients load the level the master client loads.</summary>
        public static bool AutomaticallySyncScene { get; set; }

        /// <summary>What ConnectUsingSettings sends to custom authentication.</summary>
        public static AuthenticationValues AuthValues { get; set; }

        /// <summary>The connection state.</summary>
        public static ClientState NetworkClientState => state;

        /// <summary>True from connecting until disconnected.</summary>
        public static bool IsConnected => state != ClientState.PeerCreated && state != ClientState.Disconnected;

        /// <summary>The kind of server currently used.</summary>
        public static ServerConnection Server => state == ClientState.Authenticating ? ServerConnection.NameServer
            : state == ClientState.Joining || state == ClientState.Joined || state == ClientState.Leaving ? ServerConnection.GameServer
            : ServerConnection.MasterServer;

        /// <summary>This client's player (exists before connecting).</summary>
        public static Player LocalPlayer => local;

        /// <summary>The local player's name.</summary>
        public static string NickName
        {
            get => local.NickName;
            set => local.NickName = value;
        }

        /// <summary>The room this client is in, or null.</summary>
        public static Room CurrentRoom => room;

        /// <summary>The other players in the room, by actor number.</summary>
        public static Player[] PlayerListOthers => room == null ? new Player[0] : room.players.Values.Where(p => !p.isLocal).ToArray();

        /// <summary>The PhotonServerSettings asset.</summary>
        public static ServerSettings PhotonServerSettings
        {
            get
            {
                if (settings == null)
                {
                    settings = Resources.Load<ServerSettings>("PhotonServerSettings");
                    if (settings == null)
                    {
                        settings = ScriptableObject.CreateInstance<ServerSettings>();
                    }
                }
                return settings;
            }
        }

        internal static bool IsMasterClient => room != null && room.master == local.actor;

        internal static Player MasterClient => room != null && room.players.TryGetValue(room.master, out var m) ? m : null;

        /// <summary>Registers a MonoBehaviourPunCallbacks for callbacks (once, however often it is added).</summary>
        public static void AddCallbackTarget(object target)
        {
            if (target is MonoBehaviourPunCallbacks t && !targets.Exists(x => ReferenceEquals(x, t)))
            {
                targets.Add(t);
            }
        }

        /// <summary>Unregisters a callback target.</summary>
        public static void RemoveCallbackTarget(object target) => targets.RemoveAll(x => ReferenceEquals(x, target));

        /// <summary>Authenticates against the web service, then connects to the master server.</summary>
        public static bool ConnectUsingSettings(AppSettings appSettings, bool startInOfflineMode = false)
        {
            if (IsConnected)
            {
                Debug.LogWarning($"ConnectUsingSettings() failed. Can only connect while disconnected. Current state: {state}");
                return false;
            }
            if (string.IsNullOrEmpty(appSettings?.AppIdRealtime))
            {
                Debug.LogError("ConnectUsingSettings() failed: the AppSettings have no AppIdRealtime.");
                return false;
            }
            // startInOfflineMode is ignored here. In PUN, passing true switches to offline mode
            // instead of connecting.
            rejoinRoom = null;
            Authenticate(ToMaster);
            return true;
        }

        /// <summary>After an unexpected disconnect: authenticates again and returns to the last room.</summary>
        public static bool ReconnectAndRejoin()
        {
            if (state != ClientState.Disconnected || rejoinRoom == null)
            {
                Debug.LogWarning("ReconnectAndRejoin() failed: the client was not disconnected from a room.");
                return false;
            }
            Room r = rejoinRoom;
            int actor = rejoinActor;
            float until = rejoinUntil;
            rejoinRoom = null;
            Authenticate(() => Rejoin(r, actor, until));
            return true;
        }

        /// <summary>Leaves any room and disconnects; OnDisconnected(DisconnectByClientLogic) follows.</summary>
        public static void Disconnect()
        {
            if (!IsConnected)
            {
                return;
            }
            epoch++;
            LeaveOnDrop();
            state = ClientState.Disconnecting;
            Schedule(() =>
            {
                state = ClientState.Disconnected;
                Fire(t => t.OnDisconnected(DisconnectCause.DisconnectByClientLogic));
            });
        }

        /// <summary>Nothing to flush: everything travels in process.</summary>
        public static void SendAllOutgoingCommands()
        {
        }

        /// <summary>Joins the named room, creating it with roomOptions when it does not exist.</summary>
        public static bool JoinOrCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby, string[] expectedUsers = null)
        {
            if (state != ClientState.ConnectedToMasterServer)
            {
                Debug.LogError($"JoinOrCreateRoom failed. Client is not on the master server or not ready (state {state}).");
                return false;
            }
            // typedLobby and expectedUsers are ignored here. In PUN, the lobby decides where the
            // room is listed, and expectedUsers reserves slots for those UserIds.
            state = ClientState.Joining;
            Schedule(() =>
            {
                Room r = Find(roomName);
                if (r == null)
                {
                    rooms[roomName] = r = new Room(roomName, roomOptions);
                    Enter(r, 0, true);
                }
                else if (!r.options.IsOpen)
                {
                    state = ClientState.ConnectedToMasterServer;
                    Fire(t => t.OnJoinRoomFailed(ErrorCode.GameClosed, "Game closed"));
                }
                else
                {
                    Enter(r, 0, false);
                }
            });
            return true;
        }

        /// <summary>Leaves the room: OnLeftRoom, then OnConnectedToMaster once back on the master server.</summary>
        public static bool LeaveRoom(bool becomeInactive = true)
        {
            if (state != ClientState.Joined)
            {
                Debug.LogWarning($"PhotonNetwork.LeaveRoom() failed: not in a room (state {state}).");
                return false;
            }
            state = ClientState.Leaving;
            Schedule(() =>
            {
                // becomeInactive is ignored: the player always leaves for good, with no rejoin
                // slot kept. In PUN, true with a non-zero PlayerTtl leaves the player inactive and
                // able to rejoin.
                rejoinRoom = null;
                RemoveLocal();
                foreach (var v in views.Values.ToArray())
                {
                    if (v != null)
                    {
                        UnityEngine.Object.Destroy(v.gameObject);
                    }
                }
                views.Clear();
                state = ClientState.ConnectingToMasterServer;
                Fire(t => t.OnLeftRoom());
                Schedule(ToMaster, 2);
            });
            return true;
        }

        /// <summary>Loads a scene; the master client's choice is kept in the room for AutomaticallySyncScene.</summary>
        public static void LoadLevel(string levelName)
        {
            if (IsMasterClient && AutomaticallySyncScene)
            {
                room.level = levelName;
            }
            SceneManager.LoadScene(levelName);
        }

        /// <summary>Makes player the room's master client.</summary>
        public static bool SetMasterClient(Player masterClientPlayer)
        {
            if (room == null || masterClientPlayer == null || !room.players.ContainsValue(masterClientPlayer))
            {
                return false;
            }
            // The switch is immediate and no OnMasterClientSwitched follows. In PUN, the change
            // goes through the server and that callback fires on every client.
            room.master = masterClientPlayer.actor;
            return true;
        }

        /// <summary>Clones the Resources prefab; its PhotonViews get ids and the local player as owner.</summary>
        public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group = 0)
        {
            if (room == null)
            {
                Debug.LogError($"Failed to Instantiate prefab: {prefabName}. Client should be in a room. Current state: {state}");
                return null;
            }
            // group is ignored, and the clone exists only in this process's scene. PUN also
            // instantiates the object on the room's other clients.
            return Spawn(prefabName, position, rotation, local);
        }

        /// <summary>Destroys a networked object of this client.</summary>
        public static void Destroy(GameObject targetGo)
        {
            if (targetGo == null)
            {
                return;
            }
            var own = targetGo.GetComponentsInChildren<PhotonView>(true);
            if (own.Length > 0 && !own[0].IsMine && !IsMasterClient)
            {
                Debug.LogError($"Failed to 'network-remove' GameObject {targetGo.name}: not owner nor master client.");
                return;
            }
            foreach (var v in own)
            {
                views.Remove(v.ViewID);
                room?.buffered.RemoveAll(b => b.view != 0 && b.view == v.ViewID);
            }
            UnityEngine.Object.Destroy(targetGo);
        }

        /// <summary>Calls a WebRPC on the web service; the reply goes to OnWebRpcResponse.</summary>
        public static bool WebRpc(string name, object parameters, bool sendAuthCookie = false)
        {
            if (state != ClientState.ConnectedToMasterServer && state != ClientState.Joined)
            {
                Debug.LogError($"WebRpc() failed: not connected to the master or game server (state {state}).");
                return false;
            }
            if (string.IsNullOrEmpty(name))
            {
                Debug.LogError("WebRpc() failed: no method name.");
                return false;
            }
            // sendAuthCookie is ignored here. In PUN, true forwards the custom-auth cookie to the
            // web service with the call.
            Console.Out.WriteLine("webrpc: " + name);
            int e = epoch;
            var body = new StringContent(JsonConvert.SerializeObject(parameters), Encoding.UTF8, "application/json");
            Post("/photon/webrpc/" + name, body, (status, text, error) =>
            {
                if (e != epoch)
                {
                    return;
                }
                var resp = new OperationResponse { OperationCode = 219 };
                resp[ParameterCode.UriPath] = name;
                if (error != null || status >= 300 || !(Parse(text) is JObject reply))
                {
                    resp.ReturnCode = (short)ErrorCode.ExternalHttpCallFailed;
                    resp.DebugMessage = error?.Message ?? $"HTTP {status}: {text}";
                }
                else
                {
                    if (int.TryParse(reply["ResultCode"]?.ToString(), out int rc))
                    {
                        resp[ParameterCode.WebRpcReturnCode] = rc;
                    }
                    resp[ParameterCode.WebRpcReturnMessage] = (string)reply["Message"];
                    resp[ParameterCode.WebRpcParameters] = ToPhoton(reply["Data"]);
                }
                Fire(t => t.OnWebRpcResponse(resp));
            });
            return true;
        }

        // ---- the in-process cloud ----

        // Custom auth (POST /photon/auth?<auth parameters>), then `then` on the next frame.
        private static void Authenticate(Action then)
        {
            state = ClientState.Authenticating;
            int e = epoch;
            if (AuthValues == null || AuthValues.AuthType != CustomAuthenticationType.Custom)
            {
                local.UserId ??= Guid.NewGuid().ToString();
                Schedule(then);
                return;
            }
            Post("/photon/auth?" + AuthValues.AuthGetParameters, null, (status, text, error) =>
            {
                if (e != epoch)
                {
                    return;
                }
                if (error != null)
                {
                    Lost(DisconnectCause.ExceptionOnConnect);
                    return;
                }
                var reply = Parse(text) as JObject;
                if (status >= 300 || reply == null || reply["ResultCode"]?.ToString() != "1")
                {
                    string message = (string)reply?["Message"] ?? $"Custom authentication failed (HTTP {status}).";
                    state = ClientState.Disconnected;
                    Fire(t => t.OnCustomAuthenticationFailed(message));
                    Lost(DisconnectCause.CustomAuthenticationFailed);
                    return;
                }
                local.UserId = (string)reply["UserId"] ?? local.UserId ?? Guid.NewGuid().ToString();
                if (reply["Nickname"] != null)
                {
                    local.NickName = (string)reply["Nickname"];
                }
                state = ClientState.ConnectingToMasterServer;
                if (reply["Data"] is JObject data)
                {
                    var dict = (Dictionary<string, object>)ToPhoton(data);
                    Fire(t => t.OnCustomAuthenticationResponse(dict));
                }
                Schedule(then);
            });
        }

        private static void ToMaster()
        {
            state = ClientState.ConnectedToMasterServer;
            Fire(t => t.OnConnectedToMaster());
        }

        // Back into r with the old actor number while its PlayerTtl lasts; else OnJoinRoomFailed and back to the master.
        private static void Rejoin(Room r, int actor, float until)
        {
            bool exists = Find(r.Name) == r;
            if (exists && Time.time <= until)
            {
                Enter(r, actor, false);
                return;
            }
            state = ClientState.ConnectingToMasterServer;
            if (exists)
            {
                Fire(t => t.OnJoinRoomFailed(ErrorCode.JoinFailedWithRejoinerNotFound, "Found no inactive UserId in the room to rejoin"));
            }
            else
            {
                Fire(t => t.OnJoinRoomFailed(ErrorCode.GameDoesNotExist, "Game does not exist"));
            }
            Schedule(ToMaster);
        }

        // Puts the local player into r, then OnCreatedRoom/OnJoinedRoom; a joiner then follows the master's level.
        private static void Enter(Room r, int actor, bool created)
        {
            if (actor == 0)
            {
                actor = r.nextActor++;
                local.lastView = 0;
            }
            local.actor = actor;
            r.players[local.actor] = local;
            if (!r.players.ContainsKey(r.master))
            {
                r.master = local.actor;
            }
            room = r;
            state = ClientState.Joined;
            if (created)
            {
                var props = new JObject();
                foreach (var p in r.CustomProperties)
                {
                    props[p.Key.ToString()] = Fmt.Of(p.Value);
                }
                var hook = new JObject { ["GameId"] = r.Name, ["UserId"] = local.UserId, ["NickName"] = local.NickName, ["Type"] = "Create", ["Properties"] = props };
                Post("/photon/webhooks/GameCreate", new StringContent(hook.ToString(Formatting.None), Encoding.UTF8, "application/json"), null);
                Fire(t => t.OnCreatedRoom());
            }
            Fire(t => t.OnJoinedRoom());
            if (!created && AutomaticallySyncScene && !IsMasterClient && r.level != null && r.level != SceneManager.GetActiveScene().name)
            {
                SceneManager.LoadScene(r.level);
            }
        }

        // The room named name, unless it is empty past its EmptyRoomTtl (then it is gone).
        internal static Room Find(string name)
        {
            if (rooms.TryGetValue(name, out var r) && r.players.Count == 0 && Time.time - r.emptySince >= r.options.EmptyRoomTtl / 1000f)
            {
                rooms.Remove(name);
                r = null;
            }
            return r;
        }

        // Takes p out of r: their buffered RPCs go, the lowest actor becomes master if needed.
        internal static void Remove(Room r, Player p)
        {
            r.players.Remove(p.actor);
            r.buffered.RemoveAll(b => b.actor == p.actor);
            if (r.master == p.actor)
            {
                r.master = r.players.Count > 0 ? r.players.Keys.First() : 0;
            }
            if (r.players.Count == 0)
            {
                r.emptySince = Time.time;
            }
        }

        private static void RemoveLocal()
        {
            if (room != null)
            {
                Remove(room, local);
                room = null;
            }
        }

        // Leaves the room without OnLeftRoom, keeping a rejoin slot for the room's PlayerTtl.
        private static void LeaveOnDrop()
        {
            if (room == null)
            {
                return;
            }
            int ttl = room.options.PlayerTtl;
            rejoinRoom = room;
            rejoinActor = local.actor;
            rejoinUntil = ttl < 0 ? float.MaxValue : ttl == 0 ? -1f : Time.time + ttl / 1000f;
            RemoveLocal();
        }

        // The connection is lost with cause: OnDisconnected on the next frame.
        internal static void Lost(DisconnectCause cause)
        {
            epoch++;
            LeaveOnDrop();
            state = ClientState.Disconnected;
            Schedule(() => Fire(t => t.OnDisconnected(cause)));
        }

        // Clones a Resources prefab for owner, with its PhotonViews set up before Awake (the prefab is cloned inactive).
        internal static GameObject Spawn(string prefabName, Vector3 position, Quaternion rotation, Player owner)
        {
            var prefab = Resources.Load<GameObject>(prefabName);
            if (prefab == null)
            {
                Debug.LogError($"Failed to Instantiate prefab: {prefabName}. Verify the prefab is in a Resources folder.");
                return null;
            }
            bool active = prefab.activeSelf;
            prefab.SetActive(false);
            var go = UnityEngine.Object.Instantiate(prefab, position, rotation);
            prefab.SetActive(active);
            foreach (var v in go.GetComponentsInChildren<PhotonView>(true))
            {
                v.ViewID = owner.actor * 1000 + ++owner.lastView;
                v.Owner = owner;
                views[v.ViewID] = v;
            }
            go.SetActive(active);
            return go;
        }

        // Runs act on the next frame(s), unless the connection was dropped or reset meanwhile.
        internal static void Schedule(Action act, int frames = 1)
        {
            int e = epoch;
            pending.Add((frame + frames, () =>
            {
                if (e == epoch)
                {
                    act();
                }
            }));
        }

        // Calls every registered target that is still registered and alive.
        internal static void Fire(Action<MonoBehaviourPunCallbacks> call)
        {
            foreach (var t in targets.ToArray())
            {
                if (t == null || !targets.Exists(x => ReferenceEquals(x, t)))
                {
                    continue;
                }
                try
                {
                    call(t);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        private static void Dispatch()
        {
            frame++;
            while (inbox.TryDequeue(out var reply))
            {
                Run(reply);
            }
            var due = pending.Where(p => p.due <= frame).ToList();
            pending.RemoveAll(p => p.due <= frame);
            foreach (var p in due)
            {
                Run(p.act);
            }
        }

        private static void Run(Action act)
        {
            try
            {
                act();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        // POSTs to the web service (Engine IO around it); done runs on the frame loop.
        private static void Post(string path, HttpContent body, Action<int, string, Exception> done)
        {
            string url = WebBase.Rewrite(PhotonServerSettings.WebServiceUrl.TrimEnd('/') + path);
            var queue = inbox;
            Engine.BeginIO();
            Task.Run(async () =>
            {
                int status = 0;
                string text = null;
                Exception error = null;
                try
                {
                    using var res = await http.PostAsync(url, body ?? new StringContent("")).ConfigureAwait(false);
                    status = (int)res.StatusCode;
                    text = await res.Content.ReadAsStringAsync().ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    error = e;
                }
                if (done != null)
                {
                    queue.Enqueue(() => done(status, text, error));
                }
                Engine.EndIO();
            });
        }

        private static JToken Parse(string text)
        {
            try
            {
                using var reader = new JsonTextReader(new StringReader(text ?? "")) { DateParseHandling = DateParseHandling.None };
                return JToken.ReadFrom(reader);
            }
            catch (Exception)
            {
                return null;
            }
        }

        // JSON to Photon's types: Dictionary<string, object>, object[], int (long if larger), double, bool, string.
        private static object ToPhoton(JToken t) => t switch
        {
            JObject o => o.Properties().ToDictionary(p => p.Name, p => ToPhoton(p.Value)),
            JArray a => a.Select(ToPhoton).ToArray(),
            JValue v when v.Type == JTokenType.Integer => v.Value is long l && l >= int.MinValue && l <= int.MaxValue ? (int)l : v.Value,
            JValue v when v.Type == JTokenType.Float => Convert.ToDouble(v.Value),
            JValue v => v.Value,
            _ => null
        };

        private static void Clear()
        {
            epoch++;
            state = ClientState.PeerCreated;
            local = new Player { isLocal = true };
            room = rejoinRoom = null;
            rooms.Clear();
            views.Clear();
            targets.Clear();
            pending.Clear();
            inbox = new ConcurrentQueue<Action>();
            settings = null;
            AuthValues = null;
            AutomaticallySyncScene = false;
            PhotonHost.SentRpcs.Clear();
        }
    }
}
