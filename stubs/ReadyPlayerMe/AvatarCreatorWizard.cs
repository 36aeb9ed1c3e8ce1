// Stand-in for Ready Player Me's Avatar Creator Wizard sample (ReadyPlayerMe.Samples.AvatarCreatorWizard):
// the state machine's AvatarSaved event and the delete-avatar confirmation panel.
using System;
using UnityEngine;
using UnityEngine.Events;

namespace ReadyPlayerMe.Samples.AvatarCreatorWizard
{
    /// <summary>The avatar creator flow; raises AvatarSaved when the user saves an avatar.</summary>
    public class AvatarCreatorStateMachine : MonoBehaviour
    {
        /// <summary>Raised with the saved avatar's id.</summary>
        public event Action<string> AvatarSaved;

        /// <summary>Host API: the user saves the avatar being edited, with that id.</summary>
        public void SaveAvatar(string avatarId)
        {
            AvatarSaved?.Invoke(avatarId);
        }
    }

    /// <summary>Confirmation panel for deleting an avatar; its buttons call Confirm and Cancel.</summary>
    public class UIDeleteAvatarElement : MonoBehaviour
    {
        private string avatarId;

        /// <summary>Raised with the avatar id when the user cancels.</summary>
        public UnityEvent<string> onCancel = new UnityEvent<string>();
        /// <summary>Raised with the avatar id once deleted.</summary>
        public UnityEvent<string> onConfirm = new UnityEvent<string>();
        /// <summary>Raised with the avatar id when deleting is impossible.</summary>
        public UnityEvent<string> onError = new UnityEvent<string>();

        /// <summary>The avatar this panel deletes.</summary>
        public void SetAvatarId(string id)
        {
            avatarId = id;
        }

        /// <summary>Delete button (the host's scene wires it): confirms, or errors without an id.</summary>
        public void Confirm()
        {
            (string.IsNullOrEmpty(avatarId) ? onError : onConfirm).Invoke(avatarId);
        }

        /// <summary>Cancel button (the host's scene wires it).</summary>
        public void Cancel()
        {
            onCancel.Invoke(avatarId);
        }
    }
}
