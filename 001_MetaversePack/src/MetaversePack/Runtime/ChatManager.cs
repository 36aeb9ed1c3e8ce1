/*
 * Runs a Photon Chat client on a channel named after the active scene. It connects on the first
 * Update, then services the client every frame so its callbacks below fire. Typed text is
 * published to the channel, or sent privately to the player named in a /private or /p command. The
 * static OnChatEnter and OnChatExit events drive input focus and the open and close animation, and
 * OpenChat and CloseChat also toggle player controls. Incoming text is escaped before it is
 * appended to the log, and each message raises an unread counter.
 */
using Photon.Chat;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace MetaversePack.Runtime
{
    public class ChatManager : MonoBehaviour, IChatClientListener
    {
        private string chatRoomName;
        [SerializeField] private TMP_Text chatLog;
        [SerializeField] private TMP_InputField inputChatField;
        [SerializeField] private GameObject OpenChatButton, CloseChatButton;
        /// <summary>
        /// Starting at -1 means the first message received leaves it at zero, which shows as blank.
        /// </summary>
        private int unreadMessageCounter = -1;
        [SerializeField] private TMP_Text unreadMessagesCounterText;
        private Animator animator;
        private ChatClient chatClient;
        public static string userID;
        private bool connected = false;
        public static System.Action OnChatEnter, OnChatExit;
        public static bool isOpen;
        private Player player;
        /// <summary>
        /// The Photon user id becomes the chat user id, which private messages later address.
        /// </summary>
        private void Start()
        {
            chatClient = new ChatClient(this, ExitGames.Client.Photon.ConnectionProtocol.Udp)
            {
                ChatRegion = "EU"
            };
            chatRoomName = SceneManager.GetActiveScene().name;
            userID = PhotonNetwork.LocalPlayer.UserId;
            animator = GetComponent<Animator>();
            player = Camera.main.transform.gameObject.GetComponentInParent<Player>();
        }


        /// <summary>
        /// connected is set as soon as Connect is called, so Connect is not repeated each frame.
        /// OnDisconnected clears it, and the next frame reconnects.
        /// </summary>
        void Update()
        {
            if (!connected)
            {
                chatClient.Connect(PhotonNetwork.PhotonServerSettings.AppSettings.AppIdChat, Application.version, new Photon.Chat.AuthenticationValues(userID ?? ""));
                connected = true;
                return;
            }

            chatClient.Service();
        }

        private void OnApplicationQuit()
        {
            connected = false;
            chatClient.Disconnect();
        }

        private void OnEnable()
        {
            OnChatEnter += FocusMessageInputField;
            OnChatEnter += _OpenChat;

            OnChatExit += UnfocusMessageInputField;
            OnChatExit += _CloseChat;
        }

        private void OnDisable()
        {
            OnChatEnter -= FocusMessageInputField;
            OnChatEnter -= _OpenChat;

            OnChatExit -= UnfocusMessageInputField;
            OnChatExit -= _CloseChat;
        }

        /// <summary>
        /// A non-empty argument replaces the field's text. Anything that is not a private command
        /// is published to the scene channel with the nickname prefixed.
        /// </summary>
        public void SendMessageChat(string messageToSend = "")
        {
            if (messageToSend != "")
                inputChatField.text = messageToSend;

            inputChatField.text = inputChatField.text.Trim();

            if (inputChatField.text == "")
            {
                return;
            }

            if (inputChatField.text.StartsWith("/private ") || inputChatField.text.StartsWith("/p "))
            {
                string[] args;
                string targetPlayer;
                string sentMessage;

                if (inputChatField.text.StartsWith("/private "))
                {
                    // For "/p Bob hi there", the split gives "/p" and "Bob", and the message
                    // starts after 2 + 3 + 2 = 7 characters, giving "hi there". Text shorter than
                    // that is dropped.
                    args = inputChatField.text.Split(" ");
                    targetPlayer = args[1];
                    if (inputChatField.text.Length < args[0].Length + targetPlayer.Length + 2)
                        return;
                    sentMessage = inputChatField.text.Substring(args[0].Length + targetPlayer.Length + 2);
                }
                else
                {
                    args = inputChatField.text.Split(" ");
                    targetPlayer = args[1];
                    if (inputChatField.text.Length < args[0].Length + targetPlayer.Length + 2)
                        return;
                    sentMessage = inputChatField.text.Substring(args[0].Length + targetPlayer.Length + 2);
                }

                bool playerFound = false;
                // The nickname is matched against the owners of other players' PhotonViews and
                // swapped for that owner's user id, since the chat client addresses users by id.
                foreach (PhotonView servPlayer in FindObjectsOfType<PhotonView>())
                {
                    if (!servPlayer.IsMine)
                    {
                        if (servPlayer.Owner?.NickName == targetPlayer)
                        {
                            targetPlayer = servPlayer.Owner.UserId;
                            playerFound = true;
                            break;
                        }
                    }
                }

                if (playerFound)
                    chatClient.SendPrivateMessage(targetPlayer, PhotonNetwork.NickName + ": " + sentMessage);
                else
                    chatLog.text += "\n" + "<color=#EA2B1F>"+ targetPlayer + " was not found on the server" + "</color>";
            }
            else
            {
                chatClient.PublishMessage(chatRoomName, PhotonNetwork.NickName + ": " + inputChatField.text);
            }

            // Clearing and refocusing lets the user type the next line straight away.
            inputChatField.text = "";
            FocusMessageInputField();
        }
        private void FocusMessageInputField()
        {
            inputChatField.Select();
            inputChatField.ActivateInputField();
            isOpen = true;
        }

        private void UnfocusMessageInputField()
        {
            inputChatField.DeactivateInputField();
            isOpen = false;
        }

        public void DisconnectChat()
        {
            chatClient.Disconnect();
        }

        void _OpenChat() {
            OpenChatButton.SetActive(false);
            CloseChatButton.SetActive(true);
            animator.SetTrigger("ChatOpen");
        }
        void _CloseChat() {
            OpenChatButton.SetActive(true);
            CloseChatButton.SetActive(false);
            animator.SetTrigger("ChatClose");
        }
        /// <summary>
        /// Back to zero while the chat is open; zero or less shows blank.
        /// </summary>
        private void ChangeUnreadMessageCounter()
        {
            if (isOpen)
                unreadMessageCounter = 0;

            if (unreadMessageCounter <= 0)
                unreadMessagesCounterText.text = "";
            else
                unreadMessagesCounterText.text = unreadMessageCounter.ToString();
        }

        /// <summary>
        /// Raising OnChatEnter sets isOpen through FocusMessageInputField, so the refresh below
        /// blanks the badge.
        /// </summary>
        public void OpenChat()
        {
            player.ToggleControls(false);
            OnChatEnter();
            unreadMessageCounter = 0;
            ChangeUnreadMessageCounter();
        }

        public void CloseChat()
        {
            player.ToggleControls(true);
            OnChatExit();
        }

        /// <summary>
        /// Acts only when Enter or keypad Enter went down this frame and the field holds non-blank
        /// text.
        /// </summary>
        public void OnSubmit()
        {
            if (Keyboard.current.enterKey.wasPressedThisFrame || Keyboard.current.numpadEnterKey.wasPressedThisFrame)
            {
                if (inputChatField.text.Trim() != "")
                    SendMessageChat();
            }
        }

        #region photon override void

        public void DebugReturn(ExitGames.Client.Photon.DebugLevel level, string message)
        {
        }

        public void OnChatStateChange(ChatState state)
        {
        }

        public void OnConnected()
        {
            connected = true; 
            // PublishSubscribers makes the server report joins and leaves, which drive
            // OnUserSubscribed and OnUserUnsubscribed.
            chatClient.Subscribe(chatRoomName, 0,0, new Photon.Chat.ChannelCreationOptions { PublishSubscribers = true});
        }

        public void OnDisconnected()
        {
            connected = false;
        }

        public void OnGetMessages(string channelName, string[] senders, object[] messages)
        {
            // Senders are not shown, because messages from SendMessageChat already carry the
            // nickname.
            for (int i = 0; i < senders.Length; i++)
            {
                chatLog.text += $"\n{EscapeRichText(messages[i])}";
                unreadMessageCounter += 1;
                ChangeUnreadMessageCounter();
            }
        }

        public void OnPrivateMessage(string sender, object message, string channelName)
        {
            chatLog.text += $"\n" + "<color=#76b041>(Private)" + EscapeRichText(message) + "</color>";
            unreadMessageCounter += 1;
            ChangeUnreadMessageCounter();
        }

        public void OnStatusUpdate(string user, int status, bool gotMessage, object message)
        {
        }

        /// <summary>
        /// Announces the join and snapshots the other players so that a later leave can be named.
        /// </summary>
        public void OnSubscribed(string[] channels, bool[] results)
        {
            chatClient.PublishMessage(chatRoomName, PhotonNetwork.NickName + " joined the server");
            ConnectionStabilizer.playerList = PhotonNetwork.PlayerListOthers;
        }

        public void OnUnsubscribed(string[] channels)
        {
        }

        public void OnUserSubscribed(string channel, string user)
        {
            ConnectionStabilizer.playerList = PhotonNetwork.PlayerListOthers;
        }

        /// <summary>
        /// Looks the user id up in the last snapshot; if it is missing, the line has an empty name.
        /// </summary>
        public void OnUserUnsubscribed(string channel, string user)
        {
            string personDisconnected = "";

            foreach (var item in ConnectionStabilizer.playerList)
            {
                if (item.UserId == user)
                {
                    personDisconnected = item.NickName;
                    break;
                }
            }

            chatLog.text += "\n" + EscapeRichText(personDisconnected) + " left the server";
        }

        /// <summary>
        /// Wraps every '&lt;' in noparse so TextMeshPro shows it literally; a null message becomes
        /// an empty string.
        /// </summary>
        private static string EscapeRichText(object text)
        {
            return $"{text}".Replace("<", "<noparse><</noparse>");
        }

        #endregion
    }
}
