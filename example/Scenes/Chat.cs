// The host's part: the HUD's text chat (ChatManager) with its log, input and buttons.
using MetaversePack.Runtime;
using UnityEngine;
using static Example.Kit;

namespace Example
{
    public static partial class Scenes
    {
        static void Chat(Transform hud)
        {
            GameObject chat = Obj("Chat", hud);
            var log = Label("ChatLog", chat.transform);
            var input = Field("ChatInput", chat.transform);
            var open = Button("OpenChat", chat.transform);
            var close = Button("CloseChat", chat.transform);
            // The unread counter is a child of the open button rather than of the chat panel.
            var unread = Label("Unread", open.transform);
            chat.AddComponent<Animator>();
            // The manager's fields are filled by name, and each Set returns the manager so the
            // calls chain.
            var manager = chat.AddComponent<ChatManager>().Set("chatLog", log).Set("inputChatField", input)
                .Set("OpenChatButton", open.gameObject).Set("CloseChatButton", close.gameObject)
                .Set("unreadMessagesCounterText", unread);
            open.onClick.AddListener(manager.OpenChat);
            close.onClick.AddListener(manager.CloseChat);
            // The lambda drops the submitted string, since OnSubmit takes no argument.
            input.onSubmit.AddListener(_ => manager.OnSubmit());
        }
    }
}
