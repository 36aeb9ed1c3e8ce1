// Stand-in for Photon Voice's DeviceInfo, Recorder and Speaker: plain state, nothing is captured or played.
using UnityEngine;

namespace Photon.Voice
{
    /// <summary>An audio input device.</summary>
    public struct DeviceInfo
    {
        /// <summary>The device named name.</summary>
        public DeviceInfo(string name)
        {
            Name = name;
        }

        /// <summary>The device's name.</summary>
        public string Name { get; }
    }
}

namespace Photon.Voice.Unity
{
    /// <summary>Records the microphone and transmits it while TransmitEnabled.</summary>
    public class Recorder : MonoBehaviour
    {
        private DeviceInfo? device;

        /// <summary>Whether recorded audio goes to the room.</summary>
        public bool TransmitEnabled { get; set; }

        /// <summary>Whether the microphone is being recorded.</summary>
        public bool IsRecording { get; private set; }

        /// <summary>The microphone used (by default the system's first one).</summary>
        public DeviceInfo MicrophoneDevice
        {
            get => device ?? new DeviceInfo(Microphone.devices.Length > 0 ? Microphone.devices[0] : "Default");
            set => device = value;
        }

        /// <summary>Starts recording.</summary>
        public void StartRecording() => IsRecording = true;

        /// <summary>Stops recording.</summary>
        public void StopRecording() => IsRecording = false;

        /// <summary>Restarts recording (to apply a new device) if it is recording or force is set.</summary>
        public void RestartRecording(bool force = false)
        {
            if (IsRecording || force)
            {
                StopRecording();
                StartRecording();
            }
        }
    }

    /// <summary>Plays a remote player's voice (through the AudioSource beside it).</summary>
    public class Speaker : MonoBehaviour
    {
    }
}
