/*
 * Drives the app through scripted input commands to check voice chat. Pressing the mic key should
 * change the Recorder's transmit flag, the HUD icon, the local "MicSwitch" player property and the
 * speaker-switch RPC together. A remote force-mute lock should override the key, and the settings
 * menu should pick the capture device. Each test first calls EnterHub, and the property helpers
 * look up their objects on every read, so each assert sees the state after the latest command.
 */
using Example;
using MetaversePack.Runtime;
using Photon.Pun;
using Photon.Voice.Unity;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class VoiceTests : AppTest
    {
        /// <summary>
        /// The Recorder is searched for on each access rather than cached.
        /// </summary>
        Recorder Recorder => Object.FindObjectOfType<Recorder>();
        static string HudIcon => ConsolePlayer.Find("HUD/Mic").GetComponent<Image>().sprite.name;
        /// <summary>
        /// The property comes back as a boxed object, so the asserts compare it with boxed true and
        /// false.
        /// </summary>
        static object MicSwitch => PhotonNetwork.LocalPlayer.CustomProperties["MicSwitch"];

        /// <summary>
        /// Logs in, waits for the bundle download panel, starts the download, waits for the main
        /// player, then adds a remote player to send RPCs to and receive them from. Each Until is
        /// asserted, so a timeout fails the test at that step.
        /// </summary>
        void EnterHub()
        {
            Do("type Email mario.rossi@scuola.it", "type Nickname Mario", "click Continue");
            Assert.True(Until(() => ConsolePlayer.Find("BundleDownload").activeInHierarchy));
            Do("click StartDownload");
            Assert.True(Until(() => GameObject.Find("MainPlayer") != null));
            Do("remote join Luigi");
        }

        [Fact]
        public void MicKeyTogglesTransmitPropertyAndIcons_SettingsPickTheDevice()
        {
            EnterHub();
            Assert.False(Recorder.TransmitEnabled);
            Assert.Equal("MicOff", HudIcon);

            // Cleared so that the Contains checks below only see RPCs sent by the key presses.
            PhotonHost.SentRpcs.Clear();
            Do("key m");
            Assert.True(Recorder.TransmitEnabled);
            Assert.Equal(true, MicSwitch);
            Assert.Equal("MicOn", HudIcon);
            Assert.Contains("UpdateSpeakerSwitch Others True", PhotonHost.SentRpcs);

            Do("key m");
            Assert.False(Recorder.TransmitEnabled);
            Assert.Equal(false, MicSwitch);
            Assert.Equal("MicOff", HudIcon);
            Assert.Contains("UpdateSpeakerSwitch Others False", PhotonHost.SentRpcs);

            // The remote nameplate icon follows only the remote player's RPC, not the local toggle
            // made above.
            Assert.False(ConsolePlayer.Find("RemotePlayer/Nameplate/MicOn").activeSelf);
            Do("remote rpc Luigi UpdateSpeakerSwitch true");
            Assert.True(ConsolePlayer.Find("RemotePlayer/Nameplate/MicOn").activeSelf);

            // Option 1 in the Microphones list is the second device, and both the saved preference
            // and the Recorder's live device must switch to it.
            Do("key escape", "click OpenSettings", "select Microphones 1");
            Assert.Equal("Microfono 2", PlayerPrefs.GetString(VoiceManager.PLAYER_PREFS_MIC_DEVICE));
            Assert.Equal("Microfono 2", Recorder.MicrophoneDevice.Name);
        }

        [Fact]
        public void LockReceivedByRpcForcesMute()
        {
            EnterHub();
            Do("key m");
            Assert.True(Recorder.TransmitEnabled);

            // Cleared so that the Contains below shows the lock itself sent the off switch.
            PhotonHost.SentRpcs.Clear();
            Do("remote rpc Luigi@MainPlayer ReceiveForceMuteUnmute true");
            Assert.False(Recorder.TransmitEnabled);
            Assert.Equal("MicOff", HudIcon);
            Assert.True(ConsolePlayer.Find("HUD/Mic/MicLock").activeSelf);
            Assert.Equal(Player.MicrophoneStates.Lock, GameObject.Find("MainPlayer").GetComponent<Player>().micState);
            Assert.Contains("UpdateSpeakerSwitch Others False", PhotonHost.SentRpcs);

            // While locked, the mic key leaves transmission off.
            Do("key m");
            Assert.False(Recorder.TransmitEnabled);

            // Lifting the lock does not turn transmission back on by itself, and another key press
            // is needed.
            Do("remote rpc Luigi@MainPlayer ReceiveForceMuteUnmute false", "key m");
            Assert.False(ConsolePlayer.Find("HUD/Mic/MicLock").activeSelf);
            Assert.True(Recorder.TransmitEnabled);
        }
    }
}
