// Stand-in for the Photon cloud's server side, as a host-only API (not part of PUN): the example and the tests play
// the remote players and the room's server with it.
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Photon.Pun
{
    /// <summary>Host-only: remote players and rooms of the in-process cloud. Callbacks follow on the next frame.</summary>
    public static class PhotonHost
    {
        /// <summary>RPCs this client sent to others, as "method target args" (also printed as `rpc: ...`).</summary>
        public static readonly List<string> SentRpcs = new List<string>();

        /// <summary>A remote player enters the current room (OnPlayerEnteredRoom).</summary>
        public static Player Join(string nick, string userId = null)
        {
            var r = Current();
            var p = Add(r, nick, userId);
            PhotonNetwork.Schedule(() => PhotonNetwork.Fire(t => t.OnPlayerEnteredRoom(p)));
            return p;
        }

        /// <summary>A remote player (joining if needed) instantiates their avatar: a copy that is not ours, with the
        /// RPCs they buffered for it replayed.</summary>
        public static GameObject Spawn(string nick, string prefabName, Vector3 pos)
        {
            var r = Current();
            var p = r.players.Values.FirstOrDefault(x => !x.isLocal && x.NickName == nick) ?? Join(nick);
            var go = PhotonNetwork.Spawn(prefabName, pos, Quaternion.identity, p);
            var view = go == null ? null : go.GetComponent<PhotonView>();
            if (view != null)
            {
                foreach (var b in r.buffered.Where(b => b.actor == p.actor && b.view == 0).ToList())
                {
                    view.Run(b.method, b.args, p);
                }
            }
            return go;
        }

        /// <summary>An RPC from the remote player's avatar: runs on our copy of it.</summary>
        public static void Rpc(string nick, string method, params object[] args)
        {
            var p = Find(nick);
            var view = Avatar(p);
            if (view == null)
            {
                Debug.LogWarning($"{nick} has no avatar here; RPC {method} not delivered.");
                return;
            }
            view.Run(method, args ?? new object[0], p);
        }

        /// <summary>An RPC the remote player sends on another view (as a coach's lock on our avatar): runs on our copy of it.</summary>
        public static void RpcOn(string nick, PhotonView view, string method, params object[] args) => view.Run(method, args ?? new object[0], Find(nick));

        /// <summary>The remote player sets their custom properties (joining with them if not in the room yet).</summary>
        public static void SetProps(string nick, Hashtable props) => (Current().players.Values.FirstOrDefault(p => !p.isLocal && p.NickName == nick) ?? Join(nick)).SetCustomProperties(props);

        /// <summary>The remote player leaves: their objects go, OnPlayerLeftRoom, the master switches if it was them.</summary>
        public static void Leave(string nick)
        {
            var p = Find(nick);
            foreach (var v in PhotonNetwork.views.Values.Where(v => v != null && v.Owner == p).ToList())
            {
                PhotonNetwork.views.Remove(v.ViewID);
                UnityEngine.Object.Destroy(v.gameObject);
            }
            PhotonNetwork.Remove(Current(), p);
            PhotonNetwork.Schedule(() => PhotonNetwork.Fire(t => t.OnPlayerLeftRoom(p)));
        }

        /// <summary>Our connection drops with cause (OnDisconnected); a rejoin slot is kept for the room's PlayerTtl.</summary>
        public static void Drop(DisconnectCause cause)
        {
            if (PhotonNetwork.IsConnected)
            {
                PhotonNetwork.Lost(cause);
            }
        }

        /// <summary>A remote player creates a room (and is its master client), optionally with a loaded level.</summary>
        public static Room CreateRoom(string nick, string roomName, Hashtable props = null, string level = null)
        {
            var r = new Room(roomName, new RoomOptions { PublishUserId = true, CustomRoomProperties = props }) { level = level };
            PhotonNetwork.rooms[roomName] = r;
            r.master = Add(r, nick, null).actor;
            return r;
        }

        private static Room Current() => PhotonNetwork.CurrentRoom ?? throw new InvalidOperationException("The local client is in no room.");

        private static Player Find(string nick) => Current().players.Values.FirstOrDefault(p => !p.isLocal && p.NickName == nick)
            ?? throw new ArgumentException($"No remote player \"{nick}\" in the room.");

        private static Player Add(Room r, string nick, string userId)
        {
            var p = new Player { NickName = nick, UserId = r.options.PublishUserId ? userId ?? nick : null, actor = r.nextActor++ };
            r.players[p.actor] = p;
            return p;
        }

        private static PhotonView Avatar(Player p) => PhotonNetwork.views.Values.Where(v => v != null && v.Owner == p).OrderBy(v => v.ViewID).FirstOrDefault();
    }
}
