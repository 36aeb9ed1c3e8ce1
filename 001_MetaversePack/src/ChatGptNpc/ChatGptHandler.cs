using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Photon.Pun;
using NormelorUtility;
using Debug = UnityEngine.Debug;
using UnityEngine;
using UnityEngine.Networking;

namespace ChatGptNpc
{
    public class ChatGptHandler : MonoBehaviour
    {
        public static ChatGptHandler Instance;
        
        [SerializeField] bool writePayloadToFile;
        [ReadOnly] public ChatGptContextInfo CurrentContextInfo { get; private set; }
        public event Action<string> onResponseSuccess; 
        public event Action<string> onResponseError;
        public event Action onResponseEnd;
        
        private IEnumerator sendWebRequest;
        private PayloadPackage currentPackage;
        private ChatGptConfig config;
        private Dictionary<string, string> customSystemInfos;

        private void Awake()
        {
            // The last handler to wake up becomes Instance.
            Instance = this;
            config = Resources.Load<ChatGptConfig>("ChatBotConfig");
            if (CurrentContextInfo == null)
            {
                var cxInfo = Resources.Load<ChatGptContextInfo>("DefaultContext");
                if (cxInfo)
                {
                    CurrentContextInfo = cxInfo;
                }
                else
                {
                    Debug.LogError("ChatGptHandler initialization failed. No payload found.");
                    enabled = false;
                }
            }
            // Keyed by keyword; all values are joined after the system message on the next payload
            // build.
            customSystemInfos = new Dictionary<string, string>();
        }

        /// <summary>
        /// Entry point per inviare le richieste al sito.
        /// </summary>
        /// <param name="messageToSend">Messaggio dell'utente.</param>
        /// <param name="clearCache">Se true, va a resettare payloadPackage in cache per rileggerlo.</param>
        /// <param name="customPayloadUrl">Se non nullo, va a leggere il payload da questo url.</param>
        public void SendQuestion(string messageToSend, bool clearCache = false, string customPayloadUrl = null, string customSystemInfo = null)
        {
            //Aggiungo eventuali custom system info allegati alla fine del payload.
            string customSystemInfos = string.Join("\n", this.customSystemInfos.Values);
            if (string.IsNullOrEmpty(customSystemInfo))
            {
                customSystemInfo = customSystemInfos;
            }
            else
            {
                // Values are joined with newlines; when the dictionary is empty this leaves a
                // trailing "\n".
                customSystemInfo += "\n" + customSystemInfos;
            }
            
            sendWebRequest = SendWebRequest(messageToSend, clearCache, customPayloadUrl, customSystemInfo);
            StartCoroutine(sendWebRequest);
        }

        public void StopAnswer()
        {
            try
            {
                // Before any question the enumerator is null, so these calls throw and the catch
                // turns that into a no-op; onResponseEnd then does not fire. A stopped coroutine
                // never runs its finally, so disposing the enumerator runs it and ends the request.
                StopCoroutine(sendWebRequest);
                ((IDisposable)sendWebRequest).Dispose();
                onResponseEnd?.Invoke();
            }
            catch (NullReferenceException)
            {
            }
        }

        public void ClearPayloadCache()
        {
            currentPackage = null;
        }

        public void AddNewSystemInfo(string keyword, string content)
        {
            // A repeated keyword appends its content on a new line instead of replacing it.
            if (customSystemInfos.ContainsKey(keyword))
            {
                //Viene messo a capo dopo l'ultimo contenuto.
                customSystemInfos[keyword] += "\n"+content;
                return;
            }
            customSystemInfos.Add(keyword, content);
        }
        
        public void RemoveSystemInfo(string keyword)
        {
            customSystemInfos.Remove(keyword);
        }

        private PayloadPackage PreparePayload()
        {
            // Copies the asset's messages, so the edits to the system message stay off the asset.
            return new PayloadPackage("gpt-4o-mini", CurrentContextInfo.localPayload.messages.Select(message => new PayloadMessage(message.roleMessage, message.content)).ToArray(), config);
        }

        private IEnumerator SendWebRequest(string messageToSend, bool clearCache = false, string customPayloadUrl = null, string customSystemInfo = null)
        {
            string jsonPackage = "";
            
            //Svuoto il currentPackage se richiesto.
            if (clearCache)
            {
                ClearPayloadCache();
            }
            
            //Recupero payload package se non in cache.
            if (currentPackage == null)
            {
                // Tries the custom URL, then the context URL, then the local messages. On failure
                // the URL is cleared and the loop tries the next source.
                while (true)
                {
                    //se mancano le url per leggere il payload allora lo carico dal context info.
                    if (string.IsNullOrEmpty(CurrentContextInfo.urlPayload) && string.IsNullOrEmpty(customPayloadUrl))
                    {
                        currentPackage = PreparePayload();
                        break;
                    }

                    using UnityWebRequest payloadRequest = string.IsNullOrEmpty(customPayloadUrl) ? UnityWebRequest.Get(CurrentContextInfo.urlPayload) : UnityWebRequest.Get(customPayloadUrl);
                    yield return payloadRequest.Send();

                    if (payloadRequest.result == UnityWebRequest.Result.Success)
                    {
                        jsonPackage = payloadRequest.downloadHandler.text;
                        currentPackage = JsonConvert.DeserializeObject<PayloadPackage>(jsonPackage);
                        break;
                    }
                    //se fallisce l'url del payload loro manda il payloadPackage locale.
                    if (!string.IsNullOrEmpty(customPayloadUrl))
                    {
                        customPayloadUrl = null;
                        continue;
                    }
                    
                    // Clearing changes the shared asset, so later requests skip that URL too.
                    CurrentContextInfo.urlPayload = null;
                }

                #region Manipulate Payload
                //Aggiunta informazioni di sistema esterne, viene applicato solo al content del sistema.
                
                var systemInfo = currentPackage.messages.FirstOrDefault(message => message.roleMessage == PayloadMessage.RoleType.system);
                if (systemInfo != null)
                {
                    if (!string.IsNullOrEmpty(customSystemInfo))
                    {
                        systemInfo.content += "\n" + customSystemInfo;
                    }

                    //Info di sistema fra le pipette vengono sostituite automaticamente.
                    foreach (var varKeyword in CurrentContextInfo.Variables)
                    {
                        if (systemInfo.content.Contains(varKeyword))
                        {
                            switch (varKeyword)
                            {
                                case "{username}":
                                    systemInfo.content = systemInfo.content.Replace(varKeyword, PhotonNetwork.NickName);
                                    break;
                            }
                        }
                    }
                }
                #endregion
            }
            
            // The history limit counts every message, the system message included.
            currentPackage.AddMessage(new PayloadMessage(PayloadMessage.RoleType.user, messageToSend), CurrentContextInfo.maxPayloadMessageHistory);
            jsonPackage = JsonConvert.SerializeObject(currentPackage, new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
                MissingMemberHandling = MissingMemberHandling.Error,
                Culture = CultureInfo.InvariantCulture
            }) + " ";  
            var body = Encoding.UTF8.GetBytes(jsonPackage);
            
            // Put attaches the raw body; the method is then changed to POST.
            UnityWebRequest request = UnityWebRequest.Put("https://api.openai.com/v1/chat/completions", body);
            try
            {
                request.method = "POST";
                request.SetRequestHeader("Content-Type", "application/json");
                request.SetRequestHeader("Authorization", "Bearer "+config.authKey);
                request.SetRequestHeader("OpenAI-Organization", config.companyKey);
            
                var sendRequest = request.SendWebRequest();

                //Se usiamo lo stream leggiamo la risposta con il parsing dello stream.
                if (currentPackage.stream)
                {
                    var botReply = "";
                    int i = 0;
                    bool chunkCompleted = false;
                    ChatGptResponse chunkCompleteResponse = null;
                    while (!chunkCompleted && request.error == null)
                    {
                        // Rereads the whole growing response each frame; i marks how many events
                        // were already handled.
                        string[] data = request.downloadHandler.text.Split("data:", StringSplitOptions.RemoveEmptyEntries);
                        while (i < data.Length && request.error == null)
                        {
                            if (string.IsNullOrEmpty(data[i]))
                            {
                                i++;
                                yield return null;
                            }
                            try
                            {
                                chunkCompleteResponse = JsonConvert.DeserializeObject<ChatGptResponse>(data[i]);
                                // A null parse or a chunk with no finish_reason falls to the next
                                // line; a chunk that cannot be read (yet) throws and leaves i
                                // unchanged, and the response is read again on the next frame. Any
                                // finish reason (stop, length...) ends the reply.
                                if (chunkCompleteResponse != null && chunkCompleteResponse.choices[0].finish_reason != null)
                                {
                                    chunkCompleted = true;
                                    break;
                                }
                                var chunk = chunkCompleteResponse.choices[0].delta.content;
                                i++;
                                botReply += chunk;
                                onResponseSuccess?.Invoke(chunk);
                            }
                            catch (Exception)
                            {
                                break;
                            }
                            yield return null;
                        }
                        yield return null;
                    }
                    // The closing newline flushes the last phrase into the speech queue; a failed
                    // request ends in the error branch below instead.
                    if (chunkCompleted)
                    {
                        onResponseSuccess?.Invoke("\n");

                        currentPackage?.AddMessage(new PayloadMessage(PayloadMessage.RoleType.assistant, botReply), CurrentContextInfo.maxPayloadMessageHistory);
                        onResponseEnd?.Invoke();

                        //Invoke response action if necessary.
                        var action = CurrentContextInfo.ResponseActions.FirstOrDefault(responseAction => responseAction.keyword == botReply);
                        action?.eventAction?.Invoke();
                    }
                    // The last chunk may be read before the request has finished.
                    yield return sendRequest;
                }
                else
                {
                    while (!sendRequest.isDone)
                    { 
                        yield return null;  
                    }
                }
                
                //Eseguo le azioni solo se la richiesta è finita con successo.
                if (request.result != UnityWebRequest.Result.Success)
                {
                    onResponseError?.Invoke(request.downloadHandler.text);
                    onResponseEnd?.Invoke();
                    Debug.LogError(request.downloadHandler.text);
                }
                else if (currentPackage?.stream == false)
                {
                    var response = JsonConvert.DeserializeObject<ChatGptResponse>(request.downloadHandler.text);
                    
                    //Response may be empty or null, meaning something has gone wrong.
                    if (response.choices.Length > 0)
                    {
                        currentPackage?.AddMessage(new PayloadMessage(PayloadMessage.RoleType.assistant, response.choices[0].message.content), CurrentContextInfo.maxPayloadMessageHistory);
                        // As in the stream: the plain reply, then the newline that flushes it to speech.
                        onResponseSuccess?.Invoke(response.choices[0].message.content);
                        onResponseSuccess?.Invoke("\n");
                        onResponseEnd?.Invoke();
                        
                        //Invoke response action if necessary.
                        var action = CurrentContextInfo.ResponseActions.FirstOrDefault(responseAction => responseAction.keyword == response.choices[0].message.content);
                        action?.eventAction?.Invoke();
                    }
                    else
                    {
                        onResponseSuccess?.Invoke("Mi dispiace, non posso rispondere a questa domanda");
                    }
                }
			}
            finally
            {
                request.Dispose();
            }
        }

        /// <summary>
        /// Switch ai file di context rapido.
        /// </summary>
        /// <param name="newContextInfo"></param>
        public void SwitchContextInfo(ChatGptContextInfo newContextInfo)
        {
            CurrentContextInfo = newContextInfo;
        }
    }

    /// <summary>
    /// Struttura json di chat gpt per accedere alle risposte.
    /// </summary>
    [Serializable]
    public class PayloadPackage
    {
        //Id del modello GPT da usare.
        public string model;
        //Contenuto della conversazione.
        public PayloadMessage[] messages;
        public float temperature;
        //if true, risponde con stream json formatter.
        public bool stream;
        //Numero di token da usare per la risposta
        public int max_tokens;
        public float presence_penalty;
        public float frequency_penalty;

        public PayloadPackage() { }

        public PayloadPackage(string model, PayloadMessage[] messages, bool stream = false)
        {
            this.model = model;
            this.messages = messages;
            this.stream = stream;
        }
        
        public PayloadPackage(string model, PayloadMessage[] messages, ChatGptConfig config)
        {
            this.model = model;
            this.messages = messages;
            this.stream = config.stream;
            this.temperature = config.temperature;
            this.max_tokens = config.maxTokens;
            this.presence_penalty = config.presencePenalty;
            this.frequency_penalty = config.frequencyPenalty;
        }
        
        public void AddMessage(PayloadMessage message, int maxMessageHistory = Int32.MaxValue)
        {
            // Keeps the newest maxMessageHistory messages: with 5 messages and a limit of 4, the
            // first one is removed, or the second when the first is the system message.
            var list = this.messages.ToList();
            list.Add(message);
            if (list.Count > maxMessageHistory)
            {
                int first = list[0].roleMessage == PayloadMessage.RoleType.system ? 1 : 0;
                list.RemoveRange(first, list.Count - maxMessageHistory);
            }
            messages = list.ToArray();
        }
    }

    [Serializable]
    public class PayloadMessage
    {
        public enum RoleType { system, user, assistant, };
        
        private string name;
        //viene nascosto la stringa del ruolo.
        [HideInInspector] public string role;
        public RoleType roleMessage;
        [TextArea(7, 7)] public string content;

        public PayloadMessage(RoleType roleMessage, string content)
        {
            this.roleMessage = roleMessage;
            this.content = content;
            RefreshRoles();
        }
        public void RefreshRoles()
        {
            // The name string is what the API reads, so this must run after roleMessage changes.
            role = Enum.GetName(typeof(RoleType), roleMessage);
            name = role;
        }
    }
}
