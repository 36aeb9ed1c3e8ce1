// Stand-in for Frostweep's Google Cloud Streaming Speech Recognition: a component that, while
// recognition runs, turns what the host's part "says" (GCStreamingSpeechRecognition.Say, the
// console's `say`) into interim and final results.
using System;
using System.Threading.Tasks;
using FrostweepGames.Plugins.GoogleCloud.StreamingSpeechRecognition.Enumerators;
using Google.Cloud.Speech.V1;
using StandIns;
using UnityEngine;

namespace FrostweepGames.Plugins.GoogleCloud.StreamingSpeechRecognition.Enumerators
{
    /// <summary>Recognition languages.</summary>
    public enum LanguageCode
    {
        /// <summary>English (US).</summary>
        en_US,
        /// <summary>Italian.</summary>
        it_IT
    }
}

namespace FrostweepGames.Plugins.GoogleCloud.StreamingSpeechRecognition
{
    /// <summary>Settings of one recognition stream.</summary>
    public class RecognitionSettings
    {
        /// <summary>Spoken language.</summary>
        public LanguageCode languageCode = LanguageCode.en_US;
        /// <summary>Hint phrases.</summary>
        public SpeechContext[] speechContexts = new SpeechContext[0];
    }

    /// <summary>The plug-in's configuration.</summary>
    public class Config
    {
        /// <summary>Settings used by StartStreamingRecognition.</summary>
        public RecognitionSettings recognitionSettings = new RecognitionSettings();
    }

    /// <summary>Streams the microphone to speech recognition and raises the results.</summary>
    public class GCStreamingSpeechRecognition : MonoBehaviour
    {
        private bool recognizing;

        /// <summary>The component that woke last.</summary>
        public static GCStreamingSpeechRecognition Instance { get; private set; }

        /// <summary>Configuration.</summary>
        public Config config = new Config();

        /// <summary>The chosen microphone (empty until set).</summary>
        public string microphoneDevice { get; private set; } = "";

        /// <summary>Recognition started.</summary>
        public event Action StreamingRecognitionStartedEvent;
        /// <summary>Recognition ended.</summary>
        public event Action StreamingRecognitionEndedEvent;
        /// <summary>Recognition could not start.</summary>
        public event Action<string> StreamingRecognitionFailedEvent;
        /// <summary>A partial transcript.</summary>
        public event Action<SpeechRecognitionAlternative> InterimResultDetectedEvent;
        /// <summary>The final transcript of an utterance.</summary>
        public event Action<SpeechRecognitionAlternative> FinalResultDetectedEvent;

        private void Awake()
        {
            Instance = this;
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        /// <summary>Asks for microphone access (granted on desktop).</summary>
        public void RequestMicrophonePermission()
        {
        }

        /// <summary>The microphones present.</summary>
        public string[] GetMicrophoneDevices() => Microphone.devices;

        /// <summary>Chooses the microphone.</summary>
        public void SetMicrophoneDevice(string device)
        {
            microphoneDevice = device;
        }

        /// <summary>Starts listening on the chosen microphone; fails when it is not present.</summary>
        public void StartStreamingRecognition(RecognitionSettings settings)
        {
            if (recognizing)
            {
                return;
            }
            if (Array.IndexOf(Microphone.devices, microphoneDevice) < 0)
            {
                StreamingRecognitionFailedEvent?.Invoke($"Microphone device not found: '{microphoneDevice}'");
                return;
            }
            recognizing = true;
            StreamingRecognitionStartedEvent?.Invoke();
        }

        /// <summary>Stops listening; yieldable.</summary>
        public Task StopStreamingRecognition()
        {
            if (recognizing)
            {
                recognizing = false;
                StreamingRecognitionEndedEvent?.Invoke();
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Host API (the console's `say`): speech into the microphone. While recognition runs, the
        /// transcript is an interim result now and the final result next frame; returns false when
        /// nothing is listening.
        /// </summary>
        public static bool Say(string transcript)
        {
            var recognition = Instance;
            if (recognition == null || !recognition.recognizing)
            {
                return false;
            }
            recognition.InterimResultDetectedEvent?.Invoke(new SpeechRecognitionAlternative { Transcript = transcript });
            PluginFrames.Next(() =>
            {
                if (recognition != null)
                {
                    recognition.FinalResultDetectedEvent?.Invoke(new SpeechRecognitionAlternative { Transcript = transcript });
                }
            });
            return true;
        }
    }
}
