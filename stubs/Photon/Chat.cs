// Stand-in for Photon Chat: ChatClient against an in-process chat server (channels, subscribers, private messages),
// delivering to its listener on Service(); ChatHost plays the remote users (host-only).
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using UnityEngine;

namespace Photon.Chat
{
    /// <summary>The chat client's connection state.</summary>
    public enum ChatState
    {
        /// <summary>Never connected.</summary>
        Uninitialized,
        /// <summary>Connected: subscribing and sending are possible.</summary>
        ConnectedToFrontEnd,
        /// <summary>Not connected.</summary>
        Disconnected
    }

    /// <summary>The user the chat client connects as.</summary>
    public class AuthenticationValues
    {
        /// <summary>Values for userId (empty: the server assigns one).</summary>
        public AuthenticationValues(string userId)
        {
            UserId = userId;
        }

        /// <summary>The user id.</summary>
        public string UserId { get; set; }
    }

    /// <summary>Options a channel gets from its first subscriber.</summary>
    public class ChannelCreationOptions
    {
        /// <summary>Subscribers hear of others subscribing and leaving.</summary>
        public bool PublishSubscribers { get; set; }
    }

    /// <summary>What a ChatClient reports to (the app implements it).</summary>
    public interface IChatClientListener
    {
        /// <summary>Library log line.</summary>
        void DebugReturn(DebugLevel level, string message);
        /// <summary>The state changed.</summary>
        void OnChatStateChange(ChatState state);
        /// <summary>Connected.</summary>
        void OnConnected();
        /// <summary>Disconnected.</summary>
        void OnDisconnected();
        /// <summary>Channel messages arrived.</summary>
        void OnGetMessages(string channelName, string[] senders, object[] messages);
        /// <summary>A private message arrived (also the copy of one we sent).</summary>
        void OnPrivateMessage(string sender, object message, string channelName);
        /// <summary>A friend's status changed.</summary>
        void OnStatusUpdate(string user, int status, bool gotMessage, object message);
        /// <summary>Subscribe finished.</summary>
        void OnSubscribed(string[] channels, bool[] results);
        /// <summary>Unsubscribe finished.</summary>
        void OnUnsubscribed(string[] channels);
        /// <summary>Another user subscribed to a channel (PublishSubscribers).</summary>
        void OnUserSubscribed(string channel, string user);
        /// <summary>Another user left a channel (PublishSubscribers).</summary>
        void OnUserUnsubscribed(string channel, string user);
    }

    /// <summary>A Photon Chat client; what the server sends waits until Service().</summary>
    public class ChatClient
    {
        private readonly IChatClientListener listener;
        internal readonly List<Action<IChatClientListener>> queue = new List<Action<IChatClientListener>>();
        private ChatState state = ChatState.Uninitialized;
        private string userId;

        /// <summary>A client reporting to listener.</summary>
        public ChatClient(IChatClientListener listener, ConnectionProtocol protocol = ConnectionProtocol.Udp)
        {
            this.listener = listener;
        }

        /// <summary>The chat region.</summary>
        public string ChatRegion { get; set; } = "EU";

        /// <summary>Connects as authValues.UserId (a new id when empty); OnConnected follows on Service().</summary>
        public bool Connect(string appId, string appVersion, AuthenticationValues authValues)
        {
            if (state == ChatState.ConnectedToFrontEnd)
            {
                return false;
            }
            userId = string.IsNullOrEmpty(authValues?.UserId) ? Guid.NewGuid().ToString() : authValues.UserId;
            state = ChatState.ConnectedToFrontEnd;
            ChatServer.Connect(userId, this);
            queue.Add(l => l.OnChatStateChange(ChatState.ConnectedToFrontEnd));
            queue.Add(l => l.OnConnected());
            return true;
        }

        /// <summary>Delivers everything pending to the listener.</summary>
        public void Service()
        {
            var now = queue.ToArray();
            queue.Clear();
            foreach (var call in now)
            {
                call(listener);
            }
        }

        /// <summary>Leaves every channel and disconnects; OnDisconnected follows on Service().</summary>
        public void Disconnect()
        {
            if (state != ChatState.ConnectedToFrontEnd)
            {
                return;
            }
            ChatServer.Disconnect(userId, this);
            state = ChatState.Disconnected;
            queue.Add(l => l.OnChatStateChange(ChatState.Disconnected));
            queue.Add(l => l.OnDisconnected());
        }

        /// <summary>Subscribes to channel (created with creationOptions if new), with up to messagesFromHistory old messages.</summary>
        public bool Subscribe(string channel, int lastMsgId = 0, int messagesFromHistory = -1, ChannelCreationOptions creationOptions = null)
        {
            if (state != ChatState.ConnectedToFrontEnd)
            {
                return false;
            }
            var ch = ChatServer.Channel(channel, creationOptions?.PublishSubscribers ?? false);
            ChatServer.Join(ch, channel, userId);
            queue.Add(l => l.OnSubscribed(new[] { channel }, new[] { true }));
            var old = ch.history.Skip(messagesFromHistory < 0 ? 0 : Math.Max(0, ch.history.Count - messagesFromHistory)).ToList();
            if (old.Count > 0)
            {
                queue.Add(l => l.OnGetMessages(channel, old.Select(m => m.sender).ToArray(), old.Select(m => m.message).ToArray()));
            }
            return true;
        }

        /// <summary>Sends message to every subscriber of channel (which we must be subscribed to).</summary>
        public bool PublishMessage(string channelName, object message)
        {
            if (state != ChatState.ConnectedToFrontEnd || !ChatServer.channels.TryGetValue(channelName, out var ch) || !ch.users.Contains(userId))
            {
                return false;
            }
            ChatServer.Publish(channelName, userId, message);
            return true;
        }

        /// <summary>Sends message to the user target (printed as `chat: private <target> <message>`); we get a copy too. Channel name "sender:target".</summary>
        public bool SendPrivateMessage(string target, object message)
        {
            if (state != ChatState.ConnectedToFrontEnd || string.IsNullOrEmpty(target))
            {
                return false;
            }
            string channel = userId + ":" + target;
            Console.Out.WriteLine($"chat: private {target} {message}");
            ChatServer.Deliver(target, l => l.OnPrivateMessage(userId, message, channel));
            if (target != userId)
            {
                queue.Add(l => l.OnPrivateMessage(userId, message, channel));
            }
            return true;
        }
    }

    // The in-process chat server: channels with subscribers and history, connected clients by user id.
    internal static class ChatServer
    {
        internal class Chan
        {
            internal readonly List<string> users = new List<string>();
            internal readonly List<(string sender, object message)> history = new List<(string, object)>();
            internal bool publishSubscribers;
        }

        internal static readonly Dictionary<string, Chan> channels = new Dictionary<string, Chan>();
        private static readonly Dictionary<string, ChatClient> clients = new Dictionary<string, ChatClient>();

        static ChatServer()
        {
            Engine.ResetHooks += () =>
            {
                channels.Clear();
                clients.Clear();
            };
        }

        internal static void Connect(string userId, ChatClient client) => clients[userId] = client;

        internal static void Disconnect(string userId, ChatClient client)
        {
            foreach (var c in channels.Where(c => c.Value.users.Contains(userId)).ToList())
            {
                Leave(c.Value, c.Key, userId);
            }
            if (clients.TryGetValue(userId, out var now) && now == client)
            {
                clients.Remove(userId);
            }
        }

        internal static Chan Channel(string name, bool publishSubscribers)
        {
            if (!channels.TryGetValue(name, out var ch))
            {
                channels[name] = ch = new Chan { publishSubscribers = publishSubscribers };
            }
            return ch;
        }

        internal static void Join(Chan ch, string name, string userId)
        {
            if (ch.users.Contains(userId))
            {
                return;
            }
            ch.users.Add(userId);
            Notify(ch, userId, l => l.OnUserSubscribed(name, userId));
        }

        internal static void Leave(Chan ch, string name, string userId)
        {
            if (ch.users.Remove(userId))
            {
                Notify(ch, userId, l => l.OnUserUnsubscribed(name, userId));
            }
        }

        internal static void Publish(string channel, string sender, object message)
        {
            var ch = channels[channel];
            ch.history.Add((sender, message));
            foreach (var u in ch.users)
            {
                Deliver(u, l => l.OnGetMessages(channel, new[] { sender }, new[] { message }));
            }
        }

        internal static void Deliver(string userId, Action<IChatClientListener> call)
        {
            if (clients.TryGetValue(userId, out var c))
            {
                c.queue.Add(call);
            }
        }

        private static void Notify(Chan ch, string userId, Action<IChatClientListener> call)
        {
            if (ch.publishSubscribers)
            {
                foreach (var u in ch.users.Where(u => u != userId))
                {
                    Deliver(u, call);
                }
            }
        }
    }

    /// <summary>Host-only: remote chat users (they run the same app, so the channels they create publish subscribers).</summary>
    public static class ChatHost
    {
        /// <summary>userId posts message to channel (subscribing first if needed).</summary>
        public static void Publish(string userId, string channel, string message)
        {
            Subscribe(userId, channel);
            ChatServer.Publish(channel, userId, message);
        }

        /// <summary>userId subscribes to channel.</summary>
        public static void Subscribe(string userId, string channel) => ChatServer.Join(ChatServer.Channel(channel, true), channel, userId);

        /// <summary>userId leaves channel.</summary>
        public static void Unsubscribe(string userId, string channel)
        {
            if (ChatServer.channels.TryGetValue(channel, out var ch))
            {
                ChatServer.Leave(ch, channel, userId);
            }
        }
    }
}
