/*
 * Exercises the in-game chat from the hub: sending messages, private messages and the unread
 * counter, using Photon chat both through the app's UI and through extra users. EnterHub walks
 * through login and the bundle download, then waits for the join line in the chat log, so chat is
 * connected before anything is typed. Remote users are driven with remote commands. The Inbox
 * class connects its own ChatClient under a given user id, to see which private messages actually
 * reach that user.
 */
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Photon.Chat;
using Photon.Pun;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class ChatTests : AppTest
    {
        void EnterHub()
        {
            Do("type Email mario.rossi@scuola.it", "type Nickname Mario", "click Continue");
            Assert.True(Until(() => Example.ConsolePlayer.Find("BundleDownload").activeInHierarchy));
            Do("click StartDownload");
            // The null-conditional and the comparison with true keep the poll waiting while the
            // chat log object does not exist yet.
            Assert.True(Until(() => Text("ChatLog")?.Contains("Mario joined the server") == true));
        }

        [Fact]
        public void SendingAMessageShowsItInTheLog()
        {
            EnterHub();
            Do("click OpenChat");
            // Opening the chat frees the cursor so the input can be used, and closing it must lock
            // the cursor again.
            Assert.Equal(CursorLockMode.None, Cursor.lockState);
            Do("type ChatInput ciao a tutti", "submit ChatInput");
            Assert.EndsWith("\nMario: ciao a tutti", Text("ChatLog"));
            // Submitting a message also clears the input field.
            Assert.Equal("", Example.ConsolePlayer.Find("ChatInput").GetComponent<TMPro.TMP_InputField>().text);
            Do("click CloseChat");
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        }

        [Fact]
        public void PrivateMessageReachesOnlyItsTarget()
        {
            // Luigi's hub room, so we are not its master client, with a room-owned object in it.
            PhotonHost.CreateRoom("Luigi", "Hub", null, "HubWorld");
            EnterHub();
            new GameObject("Door").AddComponent<PhotonView>();
            // Both remote users join, but only one is the target, so the other's inbox must stay
            // empty.
            Do("remote join Luigi", "remote join Anna");
            var luigi = new Inbox("Luigi");
            var anna = new Inbox("Anna");
            // The /p prefix takes the next word as the target and the rest as the text, and the
            // target receives the text prefixed with the sender's nickname.
            Do("click OpenChat", "type ChatInput /p Luigi a dopo", "submit ChatInput");
            Assert.Equal(new[] { "Mario: a dopo" }, luigi.Received());
            Assert.Empty(anna.Received());
            Assert.EndsWith("(Private)Mario: a dopo</color>", Text("ChatLog"));

            // Others whisper to our Photon UserId.
            luigi.Client.SendPrivateMessage(PhotonNetwork.LocalPlayer.UserId, "Luigi: ok");
            // The short wait gives the app's chat client time to receive the whisper.
            Do("wait 0.1");
            Assert.EndsWith("(Private)Luigi: ok</color>", Text("ChatLog"));

            // A target who never joined gets a not-found line in the log instead of a message.
            Do("type ChatInput /p Carlo ciao", "submit ChatInput");
            Assert.EndsWith("Carlo was not found on the server</color>", Text("ChatLog"));
        }

        [Fact]
        public void RemoteMessagesCountAsUnreadWhileClosed()
        {
            EnterHub();
            Do("remote join Luigi", "remote chat Luigi ciao Mario");
            Assert.EndsWith("\nLuigi joined the server\nLuigi: ciao Mario", Text("ChatLog"));
            // The chat is closed, so both the join line and the message count: 2.
            Assert.Equal("2", Text("Unread"));

            Do("click OpenChat", "remote chat Luigi ci sei?", "click CloseChat");
            // Opening the chat resets the counter, and a message that arrives while it is open is
            // not counted, so the counter is empty after closing.
            Assert.Equal("", Text("Unread"));
            Do("remote chat Luigi a dopo", "remote leave Luigi");
            Assert.EndsWith("\nLuigi: a dopo\nLuigi left the server", Text("ChatLog"));
            // Two new lines reach the log after closing, but the counter shows 1.
            Assert.Equal("1", Text("Unread"));
        }

        /// <summary>A remote user's chat client, keeping the private messages it gets.</summary>
        class Inbox : IChatClientListener
        {
            /// <summary>
            /// Public so a test can send private messages as this user.
            /// </summary>
            public readonly ChatClient Client;
            readonly List<string> got = new List<string>();

            public Inbox(string userId)
            {
                Client = new ChatClient(this);
                // Connects with the given user id as its identity, which is the address that
                // private messages are sent to.
                Client.Connect("", "", new AuthenticationValues(userId));
            }

            public List<string> Received()
            {
                // Service processes pending incoming events, which is what calls OnPrivateMessage;
                // without it the list would not change.
                Client.Service();
                return got;
            }

            /// <summary>
            /// Only the message text is kept, not the sender.
            /// </summary>
            public void OnPrivateMessage(string sender, object message, string channelName) => got.Add($"{message}");
            /// <summary>
            /// The remaining callbacks are required by the listener interface and ignore their
            /// events.
            /// </summary>
            public void DebugReturn(DebugLevel level, string message) { }
            public void OnChatStateChange(ChatState state) { }
            public void OnConnected() { }
            public void OnDisconnected() { }
            public void OnGetMessages(string channelName, string[] senders, object[] messages) { }
            public void OnStatusUpdate(string user, int status, bool gotMessage, object message) { }
            public void OnSubscribed(string[] channels, bool[] results) { }
            public void OnUnsubscribed(string[] channels) { }
            public void OnUserSubscribed(string channel, string user) { }
            public void OnUserUnsubscribed(string channel, string user) { }
        }
    }
}
