// Stand-in for Unity's audio module: AudioSource (plays for its clip's length in game time),
// AudioClip (sample data), AudioListener and Microphone (device names from MIC_DEVICES).
using System;

namespace UnityEngine
{
    /// <summary>Audio sample data.</summary>
    public class AudioClip : Object
    {
        float[] data = new float[0];

        /// <summary>Sample frames per channel.</summary>
        public int samples { get; private set; }
        /// <summary>Number of channels.</summary>
        public int channels { get; private set; }
        /// <summary>Sample rate in Hz.</summary>
        public int frequency { get; private set; }
        /// <summary>Length in seconds.</summary>
        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        /// <summary>Creates an empty (silent) clip.</summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip
            {
                name = name,
                samples = lengthSamples,
                channels = channels,
                frequency = frequency,
                data = new float[Math.Max(0, lengthSamples * channels)],
            };

        /// <summary>Writes samples from an offset; false when out of range.</summary>
        public bool SetData(float[] values, int offsetSamples)
        {
            int start = offsetSamples * channels;
            if (values == null || start < 0 || start > data.Length)
            {
                return false;
            }
            Array.Copy(values, 0, data, start, Math.Min(values.Length, data.Length - start));
            return true;
        }
    }

    /// <summary>Plays a clip; isPlaying stays true for the clip's length in game time (or until Stop).</summary>
    public class AudioSource : Behaviour
    {
        bool playing;
        float startTime;

        /// <summary>The clip played by Play.</summary>
        public AudioClip clip { get; set; }
        /// <summary>0 = 2D, 1 = 3D.</summary>
        public float spatialBlend { get; set; }

        /// <summary>Whether the clip is playing now.</summary>
        public bool isPlaying =>
            playing && clip != null && isActiveAndEnabled && Time.time - startTime < clip.length;

        /// <summary>Plays the clip from the start.</summary>
        public void Play()
        {
            if (!isActiveAndEnabled)
            {
                Debug.LogWarning("Can not play a disabled audio source");
                return;
            }
            playing = true;
            startTime = Time.time;
        }

        /// <summary>Stops playback.</summary>
        public void Stop() => playing = false;

        void OnDisable() => playing = false;
    }

    /// <summary>Receives audio for the player (no state).</summary>
    public class AudioListener : Behaviour
    {
    }

    /// <summary>Microphone devices of this machine: the MIC_DEVICES environment variable (comma-separated).</summary>
    public static class Microphone
    {
        /// <summary>Names of the microphones.</summary>
        public static string[] devices
        {
            get
            {
                string env = Environment.GetEnvironmentVariable("MIC_DEVICES") ?? "Microfono 1,Microfono 2";
                return env.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            }
        }
    }
}
