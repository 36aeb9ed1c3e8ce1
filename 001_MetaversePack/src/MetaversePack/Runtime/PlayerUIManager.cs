/*
 * Floating nameplate for a player. It shows the owner's nickname and a mic icon that
 * OnPlayerMicSwitch toggles, and each frame it turns to face the main camera while staying
 * upright.
 */
using Photon.Pun;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MetaversePack.Runtime
{
    public class PlayerUIManager : MonoBehaviour
    {
        [SerializeField]
        protected TMP_Text nicknameText;
        [SerializeField]
        protected GameObject micOnImage;

        Player player;

        /// <summary>
        /// Instance delegate that Player also subscribes to and raises. This component adds its
        /// icon handler only while enabled.
        /// </summary>
        public Action<bool> OnPlayerMicSwitch;

        protected virtual void Start()
        {
            nicknameText.text = GetComponentInParent<PhotonView>().Controller.NickName;
        }
        private void OnEnable()
        {
            OnPlayerMicSwitch += PlayerUIMicSwitch;
        }

        private void OnDisable()
        {
            OnPlayerMicSwitch -= PlayerUIMicSwitch;
        }

        /// <summary>
        /// Runs after movement so it uses the camera's final rotation for the frame. Only the yaw
        /// is kept afterwards.
        /// </summary>
        private void LateUpdate()
        {
            //orient to Camera transform
            transform.LookAt(transform.position + Camera.main.transform.rotation * Vector3.forward, Camera.main.transform.rotation * Vector3.up);
            //with only Y, set rotation of UI same as player, to be always paralel
            transform.rotation = Quaternion.Euler(0, transform.rotation.eulerAngles.y, 0);
        }

        public void PlayerUIMicSwitch(bool state)
        {
            micOnImage.SetActive(state);
        }
    }
}
