/*
 * Fills a selection card from an InfoSede asset and loads that destination's scene on request.
 * Cards set up in the inspector initialise in Start, while cards made at runtime call
 * Init(InfoSede), which stores the asset and then runs the same fill.
 */
using Photon.Pun;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;

namespace MetaversePack.Runtime
{
    //colonna carte
    public class SedeCardLoader : MonoBehaviour
    {

        [Header("Info Card")]
        [SerializeField]
        protected InfoSede infoSede;

        [Header("Componenti Card")]
        [SerializeField]
        protected Image sedePreviewImage;
        [SerializeField]
        protected Image logoImage;
        [SerializeField]
        protected TMP_Text nomeSedeText;

        // Start is called before the first frame update
        void Start()
        {
            if (infoSede)
            {
                Init();
            }
        }

        public void Init(InfoSede _infoSede)
        {
            this.infoSede = _infoSede;

            Init();
        }

        /// <summary>
        /// The button is disabled when the current Photon room name equals nomeSede, so this needs
        /// an active room.
        /// </summary>
        private void Init()
        {
            sedePreviewImage.sprite = infoSede.thumbnail;
            logoImage.sprite = infoSede.logo;
            nomeSedeText.text = infoSede.nomeSede;

            //disabilito bottone se è la sede attuale
            GetComponentInChildren<Button>().interactable = PhotonNetwork.CurrentRoom.Name != infoSede.nomeSede;
        }


        public void LoadLevel()
        {
            // Compares the active scene name with bundleName, so requesting the scene that is
            // already open does nothing.
            if (SceneManager.GetActiveScene().name != infoSede.bundleName)
            {
                ConnectionStabilizer.LoadLevel(new RedirectRoomInfo(infoSede.bundleName, infoSede));
            }
        }
    }
}
