// Stand-in for Frostweep's Google Cloud Text-To-Speech: synthesis returns, on the next frame,
// LINEAR16 WAV audio (base64) whose length follows the text (0.06 s a character at rate 1);
// SSML is read as XML, so malformed markup fails.
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using FrostweepGames.Plugins.GoogleCloud.TextToSpeech.Enumerators;
using StandIns;
using UnityEngine;

namespace FrostweepGames.Plugins.GoogleCloud.TextToSpeech.Enumerators
{
    /// <summary>Voice gender.</summary>
    public enum SsmlVoiceGender
    {
        /// <summary>Unspecified.</summary>
        SSML_VOICE_GENDER_UNSPECIFIED,
        /// <summary>Male.</summary>
        MALE,
        /// <summary>Female.</summary>
        FEMALE,
        /// <summary>Neutral.</summary>
        NEUTRAL
    }

    /// <summary>Audio encodings.</summary>
    public enum AudioEncoding
    {
        /// <summary>16-bit PCM in a WAV container.</summary>
        LINEAR16
    }
}

namespace FrostweepGames.Plugins.GoogleCloud.TextToSpeech
{
    /// <summary>A voice of the service.</summary>
    public class Voice
    {
        /// <summary>Languages it speaks.</summary>
        public string[] languageCodes;
        /// <summary>Voice name.</summary>
        public string name;
        /// <summary>Gender.</summary>
        public SsmlVoiceGender ssmlGender;
        /// <summary>Its natural sample rate (0: the service default).</summary>
        public int naturalSampleRateHertz;
    }

    /// <summary>The voice asked for in a request.</summary>
    public class VoiceConfig
    {
        /// <summary>Gender.</summary>
        public SsmlVoiceGender gender;
        /// <summary>Language.</summary>
        public string languageCode;
        /// <summary>Voice name.</summary>
        public string name;
    }

    /// <summary>Reply of a synthesis.</summary>
    public class PostSynthesizeResponse
    {
        /// <summary>Base64 audio.</summary>
        public string audioContent;
    }

    /// <summary>Text-to-speech requests; results come as events.</summary>
    public class GCTextToSpeech : MonoBehaviour
    {
        private const int DefaultSampleRate = 16000;
        private const double SecondsPerCharacter = 0.06;
        private long lastRequestId;

        /// <summary>The component that woke last.</summary>
        public static GCTextToSpeech Instance { get; private set; }

        /// <summary>A synthesis succeeded (response, request id).</summary>
        public event Action<PostSynthesizeResponse, long> SynthesizeSuccessEvent;
        /// <summary>A synthesis failed (error, request id).</summary>
        public event Action<string, long> SynthesizeFailedEvent;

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

        /// <summary>Synthesizes content (SSML tags are not spoken, malformed SSML fails); the result is raised next frame. Returns the request id.</summary>
        public long Synthesize(string content, VoiceConfig voice, bool ssml = false, double pitch = 0, double speakingRate = 1, int sampleRateHertz = 0)
        {
            long id = ++lastRequestId;
            string spoken = content ?? "";
            try
            {
                spoken = ssml ? XElement.Parse(spoken).Value : spoken;
            }
            catch (XmlException)
            {
                spoken = "";
            }
            PluginFrames.Next(() =>
            {
                if (this == null)
                {
                    return;
                }
                if (string.IsNullOrWhiteSpace(spoken) || voice == null)
                {
                    SynthesizeFailedEvent?.Invoke("Nothing to synthesize", id);
                    return;
                }
                int rate = sampleRateHertz > 0 ? sampleRateHertz : DefaultSampleRate;
                int samples = (int)(spoken.Length * SecondsPerCharacter / (speakingRate > 0 ? speakingRate : 1) * rate);
                SynthesizeSuccessEvent?.Invoke(new PostSynthesizeResponse { audioContent = Convert.ToBase64String(Wav(samples, rate)) }, id);
            });
            return id;
        }

        /// <summary>Decodes base64 WAV (LINEAR16) audio into a mono clip.</summary>
        public AudioClip GetAudioClipFromBase64(string value, AudioEncoding audioEncoding)
        {
            byte[] bytes = Convert.FromBase64String(value);
            bool wav = bytes.Length >= 44 && Encoding.ASCII.GetString(bytes, 0, 4) == "RIFF";
            int rate = wav ? BitConverter.ToInt32(bytes, 24) : DefaultSampleRate;
            int offset = wav ? 44 : 0;
            var data = new float[Math.Max(1, (bytes.Length - offset) / 2)];
            for (int i = 0; i < (bytes.Length - offset) / 2; i++)
            {
                data[i] = BitConverter.ToInt16(bytes, offset + i * 2) / 32768f;
            }
            var clip = AudioClip.Create("speech", data.Length, 1, rate, false);
            clip.SetData(data, 0);
            return clip;
        }

        /// <summary>A silent mono 16-bit WAV of that many samples.</summary>
        private static byte[] Wav(int samples, int rate)
        {
            var stream = new MemoryStream();
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write(Encoding.ASCII.GetBytes("RIFF"));
                writer.Write(36 + samples * 2);
                writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                writer.Write(16);
                writer.Write((short)1);
                writer.Write((short)1);
                writer.Write(rate);
                writer.Write(rate * 2);
                writer.Write((short)2);
                writer.Write((short)16);
                writer.Write(Encoding.ASCII.GetBytes("data"));
                writer.Write(samples * 2);
                writer.Write(new byte[samples * 2]);
            }
            return stream.ToArray();
        }
    }
}
