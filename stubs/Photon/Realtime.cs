// Stand-in for Photon Realtime's types: client state, codes, players, rooms, room options, auth values, app settings.
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;

namespace Photon.Realtime
{
    /// <summary>The client's connection state.</summary>
    public enum ClientState
    {
        /// <summary>Never connected.</summary>
        PeerCreated,
        /// <summary>Custom authentication in progress.</summary>
        Authenticating,
        /// <summary>On the way to the master server.</summary>
        ConnectingToMasterServer,
        /// <summary>On the master server: matchmaking is possible.</summary>
        ConnectedToMasterServer,
        /// <summary>Entering a room.</summary>
        Joining,
        /// <summary>In a room.</summary>
        Joined,
        /// <summary>Leaving a room.</summary>
        Leaving,
        /// <summary>Disconnect under way.</summary>
        Disconnecting,
        /// <summary>Not connected.</summary>
        Disconnected
    }

    /// <summary>Why the client got disconnected.</summary>
    public enum DisconnectCause
    {
        /// <summary>No disconnect.</summary>
        None,
        /// <summary>The server's address could not be resolved.</summary>
        DnsExceptionOnConnect,
        /// <summary>The server stopped answering.</summary>
        ServerTimeout,
        /// <summary>This client stopped answering.</summary>
        ClientTimeout,
        /// <summary>The connection broke.</summary>
        Exception,
        /// <summary>The connection could not be made.</summary>
        ExceptionOnConnect,
        /// <summary>Custom authentication refused the user.</summary>
        CustomAuthenticationFailed,
        /// <summary>Disconnect() was called.</summary>
        DisconnectByClientLogic
    }

    /// <summary>The kind of server the client talks to.</summary>
    public enum ServerConnection
    {
        /// <summary>Matchmaking server.</summary>
        MasterServer,
        /// <summary>Room server.</summary>
        GameServer,
        /// <summary>Authentication server.</summary>
        NameServer
    }

    /// <summary>Operation return codes.</summary>
    public static class ErrorCode
    {
        /// <summary>Success.</summary>
        public const int Ok = 0;
        /// <summary>The operation is not allowed now (or not configured).</summary>
        public const int InvalidOperation = -2;
        /// <summary>The web service could not be reached.</summary>
        public const int ExternalHttpCallFailed = 32744;
        /// <summary>Too many WebRPCs.</summary>
        public const int HttpLimitReached = 32745;
        /// <summary>Rejoin: this user is no longer in the room.</summary>
        public const int JoinFailedWithRejoinerNotFound = 32748;
        /// <summary>This user is already in the room.</summary>
        public const int JoinFailedPeerAlreadyJoined = 32750;
        /// <summary>No room with that name.</summary>
        public const int GameDoesNotExist = 32758;
        /// <summary>The room is closed.</summary>
        public const int GameClosed = 32764;
    }

    /// <summary>Keys of an OperationResponse's parameters.</summary>
    public static class ParameterCode
    {
        /// <summary>WebRPC: the result code from the web service.</summary>
        public const byte WebRpcReturnCode = 207;
        /// <summary>WebRPC: the message from the web service.</summary>
        public const byte WebRpcReturnMessage = 206;
        /// <summary>WebRPC: the reply's Data.</summary>
        public const byte WebRpcParameters = 208;
        /// <summary>WebRPC: the method name (path) called.</summary>
        public const byte UriPath = 209;
    }

    /// <summary>A WebRPC reply read from its OperationResponse.</summary>
    public class WebRpcResponse
    {
        /// <summary>The method name as called.</summary>
        public string Name { get; }
        /// <summary>The web service's ResultCode, -1 when it sent none.</summary>
        public int ResultCode { get; }
        /// <summary>The web service's Message.</summary>
        public string Message { get; }
        /// <summary>The web service's Data.</summary>
        public Dictionary<string, object> Parameters { get; }

        /// <summary>Reads the WebRPC values of response.</summary>
        public WebRpcResponse(OperationResponse response)
        {
            Name = response[ParameterCode.UriPath] as string;
            ResultCode = response[ParameterCode.WebRpcReturnCode] is int code ? code : -1;
            Message = response[ParameterCode.WebRpcReturnMessage] as string;
            Parameters = response[ParameterCode.WebRpcParameters] as Dictionary<string, object>;
        }
    }

    /// <summary>A player in a room (or the local client before joining).</summary>
    public class Player
    {
        internal int actor, lastView;
        internal bool isLocal;

        /// <summary>The player's name.</summary>
        public string NickName { get; internal set; }
        /// <summary>The player's user id (others' only if the room publishes it).</summary>
        public string UserId { get; internal set; }
        /// <summary>The player's custom properties.</summary>
        public Hashtable CustomProperties { get; } = new Hashtable();

        /// <summary>Merges props into the player's properties (null removes a key).</summary>
        public bool SetCustomProperties(Hashtable propertiesToSet)
        {
            CustomProperties.Merge(propertiesToSet);
            return true;
        }
    }

    /// <summary>A room of the in-process cloud.</summary>
    public class Room
    {
        internal readonly SortedDictionary<int, Player> players = new SortedDictionary<int, Player>();
        internal readonly List<Photon.Pun.BufferedRpc> buffered = new List<Photon.Pun.BufferedRpc>();
        internal RoomOptions options;
        internal int master, nextActor = 1;
        internal string level;
        internal float emptySince;

        internal Room(string name, RoomOptions options)
        {
            Name = name;
            this.options = options ?? new RoomOptions();
            if (this.options.CustomRoomProperties != null)
            {
                CustomProperties.Merge(this.options.CustomRoomProperties);
            }
        }

        /// <summary>The room's name.</summary>
        public string Name { get; }
        /// <summary>Players in the room.</summary>
        public int PlayerCount => players.Count;
        /// <summary>The room's custom properties.</summary>
        public Hashtable CustomProperties { get; } = new Hashtable();
        /// <summary>Others may join (set by the host's part to close a room).</summary>
        public bool IsOpen { get => options.IsOpen; set => options.IsOpen = value; }

        /// <summary>Merges props into the room's properties (null removes a key); with expectedProperties, only
        /// while each of those keys still holds that value (else nothing changes and false is returned).</summary>
        public bool SetCustomProperties(Hashtable propertiesToSet, Hashtable expectedProperties = null)
        {
            foreach (var expected in expectedProperties ?? new Hashtable())
            {
                if (!Equals(CustomProperties[expected.Key], expected.Value))
                {
                    return false;
                }
            }
            CustomProperties.Merge(propertiesToSet);
            return true;
        }
    }

    /// <summary>Options of a room created by JoinOrCreateRoom.</summary>
    public class RoomOptions
    {
        /// <summary>Others may join.</summary>
        public bool IsOpen = true;
        /// <summary>Listed in the lobby.</summary>
        public bool IsVisible = true;
        /// <summary>Players see each other's UserId.</summary>
        public bool PublishUserId;
        /// <summary>Milliseconds an empty room is kept.</summary>
        public int EmptyRoomTtl;
        /// <summary>Milliseconds a dropped player may rejoin (-1: forever).</summary>
        public int PlayerTtl;
        /// <summary>Initial room properties.</summary>
        public Hashtable CustomRoomProperties;
        /// <summary>Property names shown in the lobby.</summary>
        public string[] CustomRoomPropertiesForLobby;
    }

    /// <summary>A lobby (only the default one exists).</summary>
    public class TypedLobby
    {
        /// <summary>The default lobby.</summary>
        public static readonly TypedLobby Default = new TypedLobby();
    }

    /// <summary>Kinds of authentication.</summary>
    public enum CustomAuthenticationType : byte
    {
        /// <summary>The app's own web service decides.</summary>
        Custom = 0,
        /// <summary>No authentication.</summary>
        None = 255
    }

    /// <summary>What the client sends to the custom authentication service.</summary>
    public class AuthenticationValues
    {
        /// <summary>The kind of authentication.</summary>
        public CustomAuthenticationType AuthType { get; set; } = CustomAuthenticationType.None;

        // The parameters as a query string, as Photon forwards them.
        internal string AuthGetParameters { get; set; } = "";

        /// <summary>Adds a parameter for the authentication service.</summary>
        public void AddAuthParameter(string key, string value)
        {
            string amp = AuthGetParameters.Length == 0 ? "" : "&";
            AuthGetParameters += amp + Uri.EscapeDataString(key) + "=" + Uri.EscapeDataString(value ?? "");
        }
    }

    /// <summary>The app's Photon ids (serialized in the PhotonServerSettings asset).</summary>
    [Serializable]
    public class AppSettings
    {
        /// <summary>PUN / Realtime app id.</summary>
        public string AppIdRealtime;
        /// <summary>Chat app id.</summary>
        public string AppIdChat;
        /// <summary>Voice app id.</summary>
        public string AppIdVoice;
    }
}
