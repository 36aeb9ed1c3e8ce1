/*
 * Defines a Unity asset that holds a list of payload messages, and calls RefreshRoles on each
 * message whenever the asset is edited in the Inspector.
 */
using UnityEngine;

namespace ChatGptNpc
{
    [CreateAssetMenu(fileName = "Payload", menuName = "ChatGPT NPC/Payload", order = 1)]
    public class ChatGptPayload : ScriptableObject
    {
        public PayloadMessage[] messages;

        private void OnValidate()
        {
            foreach(PayloadMessage item in messages)
            {
                item.RefreshRoles();
            }
        }
    }
}
