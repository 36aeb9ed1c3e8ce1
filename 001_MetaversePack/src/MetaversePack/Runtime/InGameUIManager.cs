/*
 * Declares static open and close menu callbacks, a shared open flag and a shared player reference,
 * plus a serialized CanvasGroup and a camera index starting at -1.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System;
using Photon.Pun;

namespace MetaversePack.Runtime
{
    public class InGameUIManager : MonoBehaviour
    {
        public static Action OnOpenMenu;
        public static Action OnCloseMenu;

        public static bool isOpen = false;

        [SerializeField]
        private CanvasGroup canvasGroup;

        private Transform cameraTransform;
        public static Player player;
        int cameraUiUseIndex = -1;
    }
}
