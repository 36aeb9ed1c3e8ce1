/*
 * Prefills the nickname field from PlayerPrefs on Awake. When the field is submitted, it sets
 * PhotonNetwork.NickName, stores the name unless tutorAccess is set, then calls ConnectToMaster on
 * the scene's LoginMenu.
 */
using Photon.Pun;
using UnityEngine;
using TMPro;

namespace MetaversePack.Runtime
{
    public class PlayerNickManager : MonoBehaviour
    {
        //PUBLIC
        public TMP_InputField nicknameField;

        [SerializeField]
        private UnityEngine.UI.Button continueButton;

        //Serve per non salvare il nickname del Tutor nelle preferenze del player
        [SerializeField]
        private bool tutorAccess = false;

        //INTERNAL
        private const string PLAYER_PREFS_NICKNAME_KEY = "PlayerName";

        #region MonoBehaviour

        private void Awake()
        {
            SetUpInputField();
            CheckEmptyInputField();
        }

        private void Start()
        {
            // Submitting the field, for example with Enter, runs OnSubmit.
            nicknameField.onSubmit.AddListener(OnSubmit);
        }

        #endregion

        #region EventListeners
        public void OnSubmit(string value)
        {
            // Saves first, so PhotonNetwork.NickName is set before ConnectToMaster starts
            // connecting.
            SavePlayerNickname();
            FindObjectOfType<LoginMenu>().ConnectToMaster();
        }
        #endregion


        private void SetUpInputField()
        {
            if (PlayerPrefs.HasKey(PLAYER_PREFS_NICKNAME_KEY))
            {
                string defaultName = PlayerPrefs.GetString(PLAYER_PREFS_NICKNAME_KEY);
                nicknameField.text = defaultName;
                CheckEmptyInputField();
            }
        }

        public void CheckEmptyInputField()
        {
        }

        public virtual void SavePlayerNickname()
        {
            string nickname = nicknameField.text;
            PhotonNetwork.NickName = nickname;
            // A tutor's nickname is sent to Photon but not stored, so the previously saved name
            // stays.
            if (tutorAccess == false)
            {
                PlayerPrefs.SetString(PLAYER_PREFS_NICKNAME_KEY, nickname);
            }
        }
    }
}
