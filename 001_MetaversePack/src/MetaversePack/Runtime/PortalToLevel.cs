using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MetaversePack.Runtime
{
    /// <summary>
    /// Se il player interagiscce con questo oggetto, si setta il livello a cui vuole connettersi,
    /// Se si trova già in un livello viene portato al livello corretto.
    /// Può anche aprire il menu di selezione delle meta classroom.
    /// </summary>
    public class PortalToLevel : MonoBehaviour
    {
        [SerializeField] private InfoSede levelInfoSede;
        [SerializeField] private Sprite levelLogoSprite;
        [SerializeField] private bool metaClassroom;
        
        [Header("Campi")]
        [SerializeField] private TMP_Text levelTitleText;
        [SerializeField] private Image levelLogoImage;

        /// <summary>
        /// Classroom portals keep the title and logo fields as they are set in the scene. Only
        /// level portals fill them from the level data.
        /// </summary>
        private void Start()
        {
            if (metaClassroom)
                return;
            levelTitleText.text = levelInfoSede.nomeSede;
            levelLogoImage.sprite = levelLogoSprite;
        }

        /// <summary>
        /// This fires for any collider in the trigger. Only the avatar owned by this client acts,
        /// so other players passing through start nothing here.
        /// </summary>
        private void OnTriggerEnter(Collider other)
        {
            //Controllo se l'avatar che ha toccato il portale è quello del player
            if (other.GetComponent<PhotonView>()?.IsMine != true)
                return;
            TriggerMenu();
        }

        /// <summary>
        /// This is public so UI or other scripts can fire the portal without a collision. It takes
        /// the same path as touching the portal.
        /// </summary>
        public void TriggerMenu()
        {
            if (metaClassroom)
                OpenMetaClassMenu();
            else
                LoadLevel();
        }

        private void OpenMetaClassMenu()
        {
            //Attivo la canvas delle MC
            InGameMenu.OnMenuEnter?.Invoke();
            InGameMenu.instance.OpenMetaClassroom();
        }

        private void LoadLevel()
        {
            // The leave flag and the target level must both be set before ExitRoom. The stabilizer
            // reads them after leaving to know where to go next.
            ConnectionStabilizer.leaveRoom = true;
            ConnectionStabilizer.redirectToLevel = new RedirectRoomInfo(levelInfoSede.bundleName, levelInfoSede);
            //Esco dalla stanza
            ConnectionStabilizer.ExitRoom();
        }
    }
}
