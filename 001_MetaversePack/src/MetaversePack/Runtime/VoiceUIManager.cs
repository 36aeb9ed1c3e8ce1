/*
 * Shows the local microphone state on the HUD. The mic sprite follows
 * VoiceManager.OnRecTransmitChange and the lock icon follows OnMicLockUnLock, and both are
 * subscribed only while this component is enabled.
 */
using Photon.Voice.Unity;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace MetaversePack.Runtime
{
    public class VoiceUIManager : MonoBehaviour
    {
        [Header("Microphone")]
        [SerializeField]
        private Image micImage;
        [SerializeField]
        private Sprite micOnSprite;
        [SerializeField]
        private Sprite micOffSprite;

        [Header("Lock Mic")]
        [SerializeField]
        private GameObject micLockImage;

        private Recorder voiceManagerRecorder;
        /// <summary>
        /// Assigned by PlayerSpawner in its Start rather than in the inspector.
        /// </summary>
        [HideInInspector]
        public Player player;

        IEnumerator fadeMicIconCoroutine;

        private void OnEnable()
        {
            VoiceManager.OnRecTransmitChange += micUISwitch;
            VoiceManager.OnMicLockUnLock += LockUnlockChangeIcon;
        }

        private void OnDisable()
        {
            VoiceManager.OnRecTransmitChange -= micUISwitch;
            VoiceManager.OnMicLockUnLock -= LockUnlockChangeIcon;
        }

        void Start()
        {
            
        }

        /// <summary>
        /// Receives every transmit change, including the forced switch-off when a lock is applied.
        /// </summary>
        protected virtual void micUISwitch(bool state)
        {
            if (state)
                micImage.sprite = micOnSprite;
            else
                micImage.sprite = micOffSprite;
        }

        private void LockUnlockChangeIcon(bool state)
        {
            // Driven by the owning Player's forceMicMuteState setter, so the icon follows the
            // local lock state.
            micLockImage.SetActive(state);
        }

        public void SwitchSpeakerSwitch()
        {
            
        }
    }
}
