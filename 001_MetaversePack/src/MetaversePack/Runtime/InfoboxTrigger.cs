/*
 * Shows a hint and lets the local player open an infobox while standing in this trigger. When a
 * collider whose PhotonView is locally owned enters or leaves, the hint fades and OpenInfobox is
 * added to or removed from InteractionManager.ActivateInteraction. Opening passes the data to the
 * menu's InfoboxLoader and switches the subscription to CloseActiveInteraction. CloseInfobox
 * reverses these steps and gives control back to the player.
 */
using Photon.Pun;
using NormelorUtility;
using UnityEngine;

namespace MetaversePack.Runtime
{
    public class InfoboxTrigger : MonoBehaviour
    {

        public InfoboxData infoboxData;

        [SerializeField] private GameObject buttonInteractionPanel;

        private Player player;
        private CanvasGroup hintButtonCG;

        private void Awake()
        {
            // Needs an InfoboxLoader on the same GameObject, because the hint group is read from
            // it.
            hintButtonCG = GetComponent<InfoboxLoader>().hintButtonCG;
        }

        private void Start()
        {
            player = Camera.main.transform.root.gameObject.GetComponent<Player>();
            ButtonHintManager.instance.SubscribeToEvent(hintButtonCG.gameObject);
            Utility.FadeCanvasGroup(hintButtonCG, 0, 0.1f, this);
        }

        private void OnTriggerEnter(Collider other)
        {
            // A collider without a PhotonView yields null, which fails the == true test.
            if (other.GetComponent<PhotonView>()?.IsMine == true)
            {
                Utility.FadeCanvasGroup(hintButtonCG, 1, 0.2f, this);
                InteractionManager.ActivateInteraction += OpenInfobox;
            }
        }

        private void OnTriggerExit(Collider other)
        {
            if (other.GetComponent<PhotonView>()?.IsMine == true)
            {

                Utility.FadeCanvasGroup(hintButtonCG, 0, 0.2f, this);
                InteractionManager.ActivateInteraction -= OpenInfobox;
            }
        }

        public virtual void OpenInfobox()
        {

            InGameMenu.instance.GetComponentInChildren<InfoboxLoader>().infoboxData = infoboxData;

            player.ToggleControls(false);
            buttonInteractionPanel.SetActive(false);

            InGameMenu.OnInfoboxPanelEnter?.Invoke(infoboxData, this);

            // Unsubscribing keeps a second activation from reopening the infobox while it is
            // already open.
            InteractionManager.ActivateInteraction -= OpenInfobox;
            InteractionManager.CloseActiveInteraction += CloseInfobox;
            InteractionManager.interactionActive = true;
        }

        public virtual void CloseInfobox()
        {

            InGameMenu.OnInfoboxPanelExit?.Invoke();

            buttonInteractionPanel.SetActive(true);
            InteractionManager.ActivateInteraction += OpenInfobox;
            InteractionManager.CloseActiveInteraction -= CloseInfobox;
            InteractionManager.interactionActive = false;

            player.ToggleControls(true);
        }
    }

}
