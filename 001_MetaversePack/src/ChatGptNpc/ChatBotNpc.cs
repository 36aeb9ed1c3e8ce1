/*
 * Lets a player talk to an NPC by voice. Streaming speech recognition yields a transcript, which
 * is sent as a question to the ChatGptHandler on the same object. Its reply chunks arrive through
 * onResponseSuccess, are appended to totalText and cut into phrases, and the phrases go into
 * speechQueue. The PlaySpeechQueue coroutine sends one phrase at a time to text-to-speech and
 * plays the returned clip, so phrases never overlap. sendingSpeechRequest, speechRequestId and the
 * phrase-cutting fields are shared by these steps, and StopAnswer resets them before each new
 * recording.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security;
using System.Text.RegularExpressions;
using FrostweepGames.Plugins.GoogleCloud.StreamingSpeechRecognition;
using FrostweepGames.Plugins.GoogleCloud.TextToSpeech;
using FrostweepGames.Plugins.GoogleCloud.TextToSpeech.Enumerators;
using TMPro;
using UnityEngine;
using Google.Cloud.Speech.V1;
using Enum = System.Enum;

namespace ChatGptNpc
{
    /// <summary>
    /// Runs after default-order scripts so the singletons read in OnEnable have had their Awake;
    /// the required handler component is this object's own, and it is the one used.
    /// </summary>
    [RequireComponent(typeof(ChatGptHandler)), DefaultExecutionOrder(100)]
    public class ChatBotNpc : MonoBehaviour
    {
        /// <summary>
        /// If left unassigned, Start takes the AudioSource on this object, or adds one.
        /// </summary>
        [SerializeField] private AudioSource speechAudioSource;
        
        [Header("SpeechToText")]
        [SerializeField, TextArea(5, 5), Tooltip("Separe le parole con la virgola")] private string speechRecognitionContextWords;
        [SerializeField] private TMP_Text speechResultText;
        
        protected GCStreamingSpeechRecognition speechRecognition;
        /// <summary>
        /// Filled in Start and given to the recognizer on every StartRecording.
        /// </summary>
        private SpeechContext[] speechContext;
        
        [Header("ChatGpt")]
        [SerializeField] private TMP_Text totalText; 
        
        [Header("TextToSpeech")]
        [SerializeField] private SsmlVoiceGender ttsVoiceGender;
        [SerializeField] private string ttsLanguageCode;
        [SerializeField] private string ttsName;
        /// <summary>
        /// 0 turns the early cut off. It counts reply chunks received before the first clip plays,
        /// not real tokens.
        /// </summary>
        [SerializeField, Tooltip("Taglia le frasi se sono più lunghe di * token. Viene applicato solo alla prima frase."), Range(0, 40)] private int cutPhrases;
        [SerializeField, Range(0.25f, 4)] private float speakingRate = 1f;

        protected ChatGptHandler chatGptHandler;
        protected GCTextToSpeech textToSpeech;
        private FrostweepGames.Plugins.GoogleCloud.TextToSpeech.Voice currentVoice;
        
        /// <summary>
        /// Null until a reply arrives, when GetChatGptResult starts the queue; StopAnswer empties it.
        /// </summary>
        protected List<string> speechQueue;
        
        /// <summary>
        /// One enumerator, built in Start and started on the first reply; it then keeps polling for
        /// the life of the component.
        /// </summary>
        private IEnumerator playSpeechQueue;

        /// <summary>
        /// True from Synthesize until the matching clip or failure arrives, or until StopAnswer;
        /// while true, no phrase is dequeued.
        /// </summary>
        private bool sendingSpeechRequest;
        /// <summary>
        /// Id of the synthesis this NPC awaits; results of other requests are not played.
        /// </summary>
        private long speechRequestId;
        
        /// <summary>
        /// Offset in totalText.text where the next phrase not yet queued begins.
        /// </summary>
        private int lastPhraseIndex;
        private bool firstAudioPlayed;
        private int tokenCounter;
        
        /// <summary>
        /// Raised by PlaySpeechQueue when the queue is empty and no audio is playing; it fires
        /// again only after another phrase has been dequeued.
        /// </summary>
        public event Action SpeechQueueEmpty;

        #region Unity Functions

        protected virtual void Start()
        {
            // Only logs; the component stays enabled.
            if (!GCTextToSpeech.Instance || !GCStreamingSpeechRecognition.Instance)
            {
                Debug.LogError("Chat gpt bot: TextToSpeech or StreamingSpeechRecognition scripts not found");
            }
            var contextWords = speechRecognitionContextWords.Split(",", StringSplitOptions.RemoveEmptyEntries);
            speechContext = new SpeechContext[contextWords.Length];
            for (int i = 0; i < contextWords.Length; i++)
            {
                speechContext[i] = new SpeechContext();
                speechContext[i].Phrases.Add(contextWords[i]);
            }

            if (!speechAudioSource)
            {
                if (TryGetComponent(typeof(AudioSource), out Component audioSource))
                {
                    speechAudioSource = (AudioSource)audioSource;
                }
                else
                {
                    speechAudioSource = gameObject.AddComponent<AudioSource>();
                }
            }

            // Built once from the serialized fields, so later inspector changes to voice, language
            // or gender are not used.
            currentVoice = new FrostweepGames.Plugins.GoogleCloud.TextToSpeech.Voice
            {
                languageCodes = new[] { ttsLanguageCode },
                name = ttsName,
                ssmlGender = ttsVoiceGender
            };

            // Not started here; GetChatGptResult starts it when the first reply arrives.
            playSpeechQueue = PlaySpeechQueue();
        }

        /// <summary>
        /// Runs before Start, so the singletons must already exist, which
        /// DefaultExecutionOrder(100) provides.
        /// </summary>
        protected virtual void OnEnable()
        {
            speechRecognition = GCStreamingSpeechRecognition.Instance;
            chatGptHandler = GetComponent<ChatGptHandler>();
            textToSpeech = GCTextToSpeech.Instance;
            
            speechRecognition.StreamingRecognitionStartedEvent += SpeechRecognitionStarted;
            speechRecognition.StreamingRecognitionEndedEvent += SpeechRecognitionEnded;
            speechRecognition.StreamingRecognitionFailedEvent += SpeechRecognitionError;
            speechRecognition.FinalResultDetectedEvent += GetSpeechToTextResult;
            speechRecognition.InterimResultDetectedEvent += GetInterimSpeechResult;
            
            chatGptHandler.onResponseSuccess += GetChatGptResult;
            chatGptHandler.onResponseError += GetChatGptError;

            textToSpeech.SynthesizeSuccessEvent += GetVoiceResult;
            // A failed synthesis clears sendingSpeechRequest, so the queue goes on with the next phrase.
            textToSpeech.SynthesizeFailedEvent += (s, l) => { if (l == speechRequestId) sendingSpeechRequest = false; };
        }

        protected virtual void OnDisable()
        {
            speechRecognition.StreamingRecognitionStartedEvent -= SpeechRecognitionStarted;
            speechRecognition.StreamingRecognitionEndedEvent -= SpeechRecognitionEnded;
            speechRecognition.StreamingRecognitionFailedEvent -= SpeechRecognitionError;
            speechRecognition.FinalResultDetectedEvent -= GetSpeechToTextResult;
            speechRecognition.InterimResultDetectedEvent -= GetInterimSpeechResult;
            
            chatGptHandler.onResponseSuccess -= GetChatGptResult;
            chatGptHandler.onResponseError -= GetChatGptError;
            
            textToSpeech.SynthesizeSuccessEvent -= GetVoiceResult;
        }

        #endregion

        #region Public Functions

        /// <summary>
        /// Stops any answer in progress first, then forces Italian recognition with the context
        /// words before starting the stream.
        /// </summary>
        public void StartRecording()
        {
            StopAnswer();
            speechRecognition.config.recognitionSettings.languageCode = FrostweepGames.Plugins.GoogleCloud.StreamingSpeechRecognition.Enumerators.LanguageCode.it_IT;
            
            //Aggiunto riconoscimento su contenuto specifico della macchina.
            speechRecognition.config.recognitionSettings.speechContexts = speechContext;
            
            speechRecognition.RequestMicrophonePermission();

            // Picks the first microphone only when none is chosen and at least one exists.
            if (string.IsNullOrEmpty(speechRecognition.microphoneDevice) && speechRecognition.GetMicrophoneDevices().Length > 0)
                speechRecognition.SetMicrophoneDevice(speechRecognition.GetMicrophoneDevices()[0]);

            speechRecognition.StartStreamingRecognition(speechRecognition.config.recognitionSettings);
        }

        public void StopRecording()
        {
            StartCoroutine(StopRecordingRoutine());
        }
        #endregion

        #region Private Callback Functions

        protected virtual void SpeechRecognitionStarted()
        {
            
        }

        protected virtual void SpeechRecognitionEnded()
        {
            
        }

        private void Update()
        {
            
        }

        private void SpeechRecognitionError(string error)
        {
            
        }
        #endregion

        #region Private Functions

        private IEnumerator StopRecordingRoutine()
        {
            yield return speechRecognition.StopStreamingRecognition();
        }

        /// <summary>
        /// Interim transcripts overwrite the display live; the final one replaces them.
        /// </summary>
        private void GetInterimSpeechResult(SpeechRecognitionAlternative result)
        {
            if (speechResultText)
            {
                speechResultText.text = result.Transcript;
            }
        }

        /// <summary>
        /// Blank or whitespace-only finals are ignored and recording goes on. Otherwise the
        /// recording stops and the transcript becomes the question.
        /// </summary>
        private void GetSpeechToTextResult(SpeechRecognitionAlternative finalResult)
        {
            if (string.IsNullOrEmpty(finalResult.Transcript.Trim()))
            {
                return;
            }
            if (speechResultText)
            {
                speechResultText.text = finalResult.Transcript;
            }
            StartCoroutine(StopRecordingRoutine());
            chatGptHandler.SendQuestion(finalResult.Transcript);
        }

        /// <summary>
        /// Unlike StartRecording, this always switches to the first device.
        /// </summary>
        private void RefreshMicsButtonOnClickHandler()
        {
            speechRecognition.RequestMicrophonePermission();

            if (speechRecognition.GetMicrophoneDevices().Length > 0)
                speechRecognition.SetMicrophoneDevice(speechRecognition.GetMicrophoneDevices()[0]);

        }
        
        
        /// <summary>
        /// Called once per reply chunk. The phrase checks run before the chunk is appended to
        /// totalText, so a cut queues only earlier text. With "Ciao." shown, lastPhraseIndex 0 and
        /// chunk " Come", "Ciao." is queued, lastPhraseIndex becomes 5, and the display reads
        /// "Ciao. Come". For a chunk "bene. Tu", the whole chunk goes to the next phrase.
        /// </summary>
        private void GetChatGptResult(string result)
        {
            if (string.IsNullOrEmpty(result))
                return;

            // StopAnswer clears the list but never nulls it, so this branch runs only on the first
            // reply in the component's life.
            if (speechQueue == null)
            {
                //first response, reset audio stream
                StopCoroutine(playSpeechQueue);
                speechQueue = new List<string>();
                speechAudioSource.clip = null;
                StartCoroutine(playSpeechQueue);
            }
            
            if (!firstAudioPlayed)
            {
                // Counting stops once the first clip has played.
                tokenCounter++;
            }
            
            //split audio phrasing by new line, space or dot
            if (result.Contains("\n") || result.Contains(". ") || (result.StartsWith(" ") && totalText.text.EndsWith(".")))
            {
                var phrase = totalText.text.Substring(lastPhraseIndex);
                
                lastPhraseIndex += phrase.Length;
                AddTextToQueue(phrase);
            }
            //if we want to cut the first phrase to speed up time to speech.
            else if (!firstAudioPlayed && cutPhrases > 0 && tokenCounter > cutPhrases)
            {
                if (result.StartsWith(" ") || result.EndsWith(" "))
                {
                    var phrase = totalText.text.Substring(lastPhraseIndex);
                    
                    //aggiungo spazio alla fine se c'è.
                    if (result.EndsWith(" "))
                    {
                        phrase += result;
                    }
                    
                    lastPhraseIndex += phrase.Length;
                    AddTextToQueue(phrase);

                    // Lets a further cut happen after another cutPhrases chunks while no audio has
                    // played yet.
                    tokenCounter = 0;
                }
            }
            
            if (totalText)
            {
                totalText.text += result;
            }
        }

        private void AddTextToQueue(string text)
        {
            // Drops empty phrases, such as when two newline chunks arrive in a row.
            if (string.IsNullOrEmpty(text))
            {
                return;
            }
            speechQueue.Add(text);
        }

        private void GetChatGptError(string result)
        {
        }
        /// <summary>
        /// Wraps the phrase in an SSML speak element and marks a request as pending, which holds
        /// the queue.
        /// </summary>
        private void Synthesize(string text)
        {
            // "its" is read letter by letter; the match ignores case and word borders, so it also
            // fires inside longer words. The text is escaped first, so & < > stay text in the markup.
            text = $"<speak>{Regex.Replace(SecurityElement.Escape(text),"its", "<say-as interpret-as=\"verbatim\">its</say-as>", RegexOptions.IgnoreCase)}</speak>";
            sendingSpeechRequest = true;
            
            // The returned id is what GetVoiceResult and the failure handler compare against.
            speechRequestId = textToSpeech.Synthesize(text, new FrostweepGames.Plugins.GoogleCloud.TextToSpeech.VoiceConfig()
            {
                gender = currentVoice.ssmlGender,
                languageCode = currentVoice.languageCodes[0],
                name = currentVoice.name,
            }, true, 0, speakingRate, currentVoice.naturalSampleRateHertz);
        }

        private void GetVoiceResult(PostSynthesizeResponse response, long requestId)
        {
            // Results with any other id, such as requests dropped by StopAnswer, are ignored.
            if (requestId != speechRequestId)
                return;
            // Decodes the base64 LINEAR16 audio into a clip, replacing the previous one.
            speechAudioSource.clip = textToSpeech.GetAudioClipFromBase64(response.audioContent, AudioEncoding.LINEAR16);
            speechAudioSource.Play();
            sendingSpeechRequest = false;
            
            firstAudioPlayed = true;
        }
        
        /// <summary>
        /// Polls every half second and dequeues at most one phrase per pass, only when nothing is
        /// being synthesized or played, so phrases play in order. Text wrapped in square brackets
        /// is dequeued but not spoken.
        /// </summary>
        private IEnumerator PlaySpeechQueue()
        {
            bool queueEmpty = false;
            while (true)
            {
                if (!sendingSpeechRequest && !speechAudioSource.isPlaying && speechQueue.Count > 0)
                {
                    var text = speechQueue[0];
                    speechQueue.RemoveAt(0);
                    if (!text.StartsWith("[") || !text.EndsWith("]"))
                    {
                        Synthesize(text);
                    }
                    queueEmpty = false;
                }
                yield return new WaitForSeconds(.5f);
                // queueEmpty keeps SpeechQueueEmpty from firing on every poll; a dequeue re-arms
                // it.
                if (!queueEmpty)
                {
                    if (speechQueue.Count == 0)
                    {
                        if (!speechAudioSource.isPlaying)
                        {
                            queueEmpty = true;
                            SpeechQueueEmpty?.Invoke();
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Ends the handler's request and the current audio, then resets the phrase-cutting state
        /// and clears the displayed reply.
        /// </summary>
        public void StopAnswer()
        {
            chatGptHandler.StopAnswer();
            speechQueue?.Clear();
            speechAudioSource.Stop();
            // A synthesis still pending is dropped when its clip arrives.
            speechRequestId = 0;
            sendingSpeechRequest = false;
            
            // Lets the next reply be cut early again.
            firstAudioPlayed = false;
            tokenCounter = 0;
            totalText.text = "";
            lastPhraseIndex = 0;
        }
        #endregion
    }
}
