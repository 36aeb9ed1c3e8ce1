// Stand-in for PUN's PhotonView, MonoBehaviourPun, MonoBehaviourPunCallbacks, RpcTarget, PunRPC and PhotonMessageInfo.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Pun
{
    /// <summary>Who receives an RPC.</summary>
    public enum RpcTarget
    {
        /// <summary>Everyone: runs here at once and goes to the others.</summary>
        All,
        /// <summary>Everyone else.</summary>
        Others,
        /// <summary>Everyone else, and kept in the room for later joiners.</summary>
        OthersBuffered
    }

    /// <summary>Marks a method that RPCs may call.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class PunRPC : Attribute
    {
    }

    /// <summary>Who sent an RPC, passed as an RPC method's optional last parameter.</summary>
    public struct PhotonMessageInfo
    {
        /// <summary>The sending player.</summary>
        public readonly Player Sender;
        /// <summary>The view the RPC was called on.</summary>
        public readonly PhotonView photonView;
        /// <summary>When it was sent (game seconds).</summary>
        public readonly double SentServerTime;

        internal PhotonMessageInfo(Player sender, PhotonView view)
        {
            Sender = sender;
            photonView = view;
            SentServerTime = Time.time;
        }
    }

    // An RPC kept in the room: sent by actor on a view (view 0: that actor's avatar, not spawned yet).
    internal class BufferedRpc
    {
        internal int actor, view;
        internal string method;
        internal object[] args;
    }

    /// <summary>A networked object's identity: id, owner and RPCs.</summary>
    public class PhotonView : MonoBehaviour
    {
        /// <summary>The network id (0 for a view that was not network-instantiated).</summary>
        public int ViewID { get; internal set; }
        /// <summary>The player who instantiated it (null for scene objects).</summary>
        public Player Owner { get; internal set; }
        /// <summary>Who controls it: the owner, else the master client.</summary>
        public Player Controller => Owner ?? PhotonNetwork.MasterClient;
        /// <summary>True when the local client controls it.</summary>
        public bool IsMine => Owner != null ? Owner.isLocal : PhotonNetwork.IsMasterClient;

        /// <summary>Calls methodName on the target clients' copies of this object.</summary>
        public void RPC(string methodName, RpcTarget target, params object[] parameters) => Send(methodName, target, parameters);

        /// <summary>As RPC (encryption is moot in process).</summary>
        public void RpcSecure(string methodName, RpcTarget target, bool encrypt, params object[] parameters) => Send(methodName, target, parameters);

        private void Send(string method, RpcTarget target, object[] args)
        {
            args ??= new object[0];
            Room room = PhotonNetwork.CurrentRoom;
            if (room == null)
            {
                Debug.LogWarning($"RPCs can only be sent in rooms. Call of \"{method}\" gets executed locally only, if at all.");
            }
            else
            {
                string line = $"{method} {target} {string.Join(" ", Array.ConvertAll(args, Fmt.Of))}".TrimEnd();
                PhotonHost.SentRpcs.Add(line);
                Console.Out.WriteLine("rpc: " + line);
                if (target == RpcTarget.OthersBuffered)
                {
                    room.buffered.Add(new BufferedRpc { actor = PhotonNetwork.LocalPlayer.actor, view = ViewID, method = method, args = args });
                }
            }
            if (target == RpcTarget.All)
            {
                Run(method, args, PhotonNetwork.LocalPlayer);
            }
        }

        // Runs the [PunRPC] methods named method on this GameObject's MonoBehaviours, converting arguments plainly.
        internal void Run(string method, object[] args, Player sender)
        {
            int found = 0;
            foreach (var mb in GetComponents<MonoBehaviour>())
            {
                var seen = new HashSet<MethodInfo>();
                for (var t = mb.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (m.Name != method || !m.IsDefined(typeof(PunRPC), true) || !seen.Add(m.GetBaseDefinition()))
                        {
                            continue;
                        }
                        var ps = m.GetParameters();
                        bool info = ps.Length == args.Length + 1 && ps[^1].ParameterType == typeof(PhotonMessageInfo);
                        if (ps.Length != args.Length && !info)
                        {
                            continue;
                        }
                        found++;
                        try
                        {
                            var call = new object[ps.Length];
                            for (int i = 0; i < args.Length; i++)
                            {
                                call[i] = Arg(args[i], ps[i].ParameterType);
                            }
                            if (info)
                            {
                                call[^1] = new PhotonMessageInfo(sender, this);
                            }
                            m.Invoke(mb, call);
                        }
                        catch (Exception e)
                        {
                            Debug.LogException(e is TargetInvocationException ? e.InnerException : e);
                        }
                    }
                }
            }
            if (found == 0)
            {
                Debug.LogError($"PhotonView with ID {ViewID} has no [PunRPC] method \"{method}\" taking {args.Length} argument(s).");
            }
        }

        private static object Arg(object a, Type t)
        {
            if (a == null || t.IsInstanceOfType(a))
            {
                return a;
            }
            if (t.IsEnum)
            {
                return a is string s ? Enum.Parse(t, s, true) : Enum.ToObject(t, a);
            }
            return Convert.ChangeType(a, t, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>A MonoBehaviour with a cached photonView.</summary>
    public class MonoBehaviourPun : MonoBehaviour
    {
        private PhotonView view;

        /// <summary>The PhotonView on this GameObject.</summary>
        public PhotonView photonView
        {
            get
            {
                if (view == null)
                {
                    view = GetComponent<PhotonView>();
                }
                return view;
            }
        }
    }

    /// <summary>A MonoBehaviourPun that receives PUN's callbacks while enabled.</summary>
    public class MonoBehaviourPunCallbacks : MonoBehaviourPun
    {
        /// <summary>Registers for callbacks.</summary>
        public virtual void OnEnable() => PhotonNetwork.AddCallbackTarget(this);

        /// <summary>Unregisters from callbacks.</summary>
        public virtual void OnDisable() => PhotonNetwork.RemoveCallbackTarget(this);

        /// <summary>Connected to the master server (matchmaking possible).</summary>
        public virtual void OnConnectedToMaster()
        {
        }

        /// <summary>Disconnected, with the cause.</summary>
        public virtual void OnDisconnected(DisconnectCause cause)
        {
        }

        /// <summary>Custom authentication succeeded; data is the service's Data.</summary>
        public virtual void OnCustomAuthenticationResponse(Dictionary<string, object> data)
        {
        }

        /// <summary>Custom authentication refused the user.</summary>
        public virtual void OnCustomAuthenticationFailed(string debugMessage)
        {
        }

        /// <summary>This client created the room it joins.</summary>
        public virtual void OnCreatedRoom()
        {
        }

        /// <summary>Entered a room.</summary>
        public virtual void OnJoinedRoom()
        {
        }

        /// <summary>Entering a room failed.</summary>
        public virtual void OnJoinRoomFailed(short returnCode, string message)
        {
        }

        /// <summary>Left the room.</summary>
        public virtual void OnLeftRoom()
        {
        }

        /// <summary>Another player entered the room.</summary>
        public virtual void OnPlayerEnteredRoom(Player newPlayer)
        {
        }

        /// <summary>Another player left the room.</summary>
        public virtual void OnPlayerLeftRoom(Player otherPlayer)
        {
        }

        /// <summary>A WebRPC reply arrived.</summary>
        public virtual void OnWebRpcResponse(OperationResponse response)
        {
        }
    }
}
