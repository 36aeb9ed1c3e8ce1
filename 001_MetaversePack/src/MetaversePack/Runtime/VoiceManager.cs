/*
 * Wraps the scene's voice Recorder behind static callbacks. OnRecTransmitChange switches
 * transmission and recording together, and SetMicrophone changes the device, saves the choice in
 * PlayerPrefs and raises MicrophoneUsed. The static instance is set in Awake, so SetMicrophone and
 * GetMicrophone need a VoiceManager that has already awoken.
 */
using System;
using System.Linq;
using Photon.Voice;
using Photon.Voice.Unity;
using UnityEngine;

namespace MetaversePack.Runtime
{
    /// <summary>
    /// Order 50 makes its callbacks run after those of scripts at the default order 0 in the same
    /// phase.
    /// </summary>
    [DefaultExecutionOrder(50)]
    public class VoiceManager : MonoBehaviour
    {
        //LOCAL
        public const string PLAYER_PREFS_MIC_DEVICE = "MicDeviceName";

        private static VoiceManager instance;

        public static event Action<string> MicrophoneUsed;

        public static Action<bool> OnRecTransmitChange;
        public static Action<bool> OnMicLockUnLock;

        private Recorder _recorder;
        private void Awake()
        {
            // The last VoiceManager to wake owns the static instance.
            instance = this;
            _recorder = GetComponent<Recorder>();
        }
        private void Start()
        {
            // Restores the saved device only if it is still listed in Microphone.devices.
            // Otherwise it reports the Recorder's current device.
            if (PlayerPrefs.HasKey(PLAYER_PREFS_MIC_DEVICE) && Microphone.devices.ToList().Exists(device => device == PlayerPrefs.GetString(PLAYER_PREFS_MIC_DEVICE)))
                SetMicrophone(new DeviceInfo(PlayerPrefs.GetString(PLAYER_PREFS_MIC_DEVICE)));
            else
                MicrophoneUsed?.Invoke(_recorder.MicrophoneDevice.Name);

            // Every session starts with transmission and recording off.
            OnRecTransmitChange?.Invoke(false);
        }
        private void OnEnable()
        {
            OnRecTransmitChange += SwitchTransmitMicrophone;
        }

        private void OnDisable()
        {
            OnRecTransmitChange -= SwitchTransmitMicrophone;
        }

        private void SwitchTransmitMicrophone(bool enable)
        {
            _recorder.TransmitEnabled = enable;
            if (enable)
                _recorder.StartRecording();
            else
                _recorder.StopRecording();
        }

        public static void SetMicrophone(DeviceInfo mic)
        {
            instance._recorder.MicrophoneDevice = mic;
            instance._recorder.RestartRecording(false);

            PlayerPrefs.SetString(PLAYER_PREFS_MIC_DEVICE, mic.Name);

            MicrophoneUsed?.Invoke(mic.Name);
        }

        public static string GetMicrophone()
        {
            return instance._recorder.MicrophoneDevice.Name;
        }
    }
}
