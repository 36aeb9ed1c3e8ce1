/*
 * Labels a player's name tag: tutors get a " (Coach)" suffix, the tutor image and a fixed accent
 * colour on the name, while everyone else gets the base setup with the tutor image hidden.
 */
using Photon.Pun;
using Photon.Realtime;
using ReadyPlayerMe.Core;
using UnityEngine;
using UnityEngine.UI;

public class PlayerUIManager_ZallaTra : MetaversePack.Runtime.PlayerUIManager
{
    [SerializeField] protected GameObject tutorImage;

    protected override void Start()
    {
        if (GetComponentInParent<Player_ZallaTra>().isTutor)
        {
            nicknameText.text = GetComponentInParent<PhotonView>().Controller.NickName + " (Coach)";
            tutorImage.SetActive(true);

            if (ColorUtility.TryParseHtmlString("#F7931E", out Color color))
            {
                nicknameText.color = color;
            }
            
            // Returning here means base.Start never runs for tutors, so any base setup they need
            // must be done above.
            return; // Tutor specific settings should be set above
        }
        
        base.Start();
        tutorImage.SetActive(false);
        // Tourist specific settings should be set below
    }
}
