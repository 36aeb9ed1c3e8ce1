/*
 * Declares serializable data classes shaped like a chat completion reply. The reply has an id, a
 * creation time, choices that each carry a whole message or a streamed delta, and token usage
 * counts.
 */
using UnityEngine;

namespace ChatGptNpc
{
    [System.Serializable]
    public class ChatGptResponse
    {
        public string id;
        /// <summary>
        /// The leading underscore is there because object is a C# keyword.
        /// </summary>
        public string _object;
        public double created;

        public ChatGptResponseChoice[] choices;
        public ChatGptResponseUsage usage;
    }

    [System.Serializable]
    public class ChatGptResponseChoice
    {
        public int index;
        public PayloadMessage message;
        public PayloadMessage delta;
        public string finish_reason;
    }

    [System.Serializable]
    public class ChatGptResponseUsage
    {
        public int prompt_tokens;
        public int completion_tokens;
        public int total_tokens;
    }
}
