/*
 * Holds the OpenAI credentials and request options as an asset. ChatGptHandler loads it from
 * Resources by the name "ChatBotConfig", and the PayloadPackage constructor copies these options
 * into locally built payloads only; a payload downloaded from a URL keeps the values in its JSON.
 */
using UnityEngine;

namespace ChatGptNpc
{
    [CreateAssetMenu(fileName = "ChatBotConfig", menuName = "ChatGPT NPC/Config", order = 0)]
    public class ChatGptConfig : ScriptableObject
    {
        /// <summary>
        /// Sent as a Bearer token in the Authorization header; companyKey goes in
        /// OpenAI-Organization.
        /// </summary>
        [Tooltip("La api key rilasciata nel pannello di controllo di OpenAI (Authorization)")] public string authKey;
        [Tooltip("ID di riconoscimento dell'azienda, è possibile recuperarlo nel pannello di controllo di OpenAI (OpenAI-Organization)")] public string companyKey;
        
        [Header("Payload Options")]
        [Tooltip("What sampling temperature to use, between 0 and 2. Higher values like 0.8 will make the output more random, while lower values like 0.2 will make it more focused and deterministic."), Range(0f, 2f)] public float temperature;
        /// <summary>
        /// Also selects the handler's chunk-by-chunk parsing path.
        /// </summary>
        [Tooltip("If set, partial message deltas will be sent, like in ChatGPT.")] public bool stream;
        [Tooltip("Number between -2.0 and 2.0. Positive values penalize new tokens based on whether they appear in the text so far, increasing the model's likelihood to talk about new topics.")] [Range(-2f, 2f)] public float presencePenalty;
        [Tooltip("Number between -2.0 and 2.0. Positive values penalize new tokens based on their existing frequency in the text so far, decreasing the model's likelihood to repeat the same line verbatim.")] [Range(-2f, 2f)] public float frequencyPenalty;
        /// <summary>
        /// Sent as max_tokens.
        /// </summary>
        [Tooltip("The maximum number of tokens to generate in the chat completion."), Range(1f, 2048f)] public int maxTokens = 256;
    }
}
