/*
 * Hint panel that starts transparent and non-interactive. After the tutorial panel first closes,
 * it scans once for a player flagged as coach. If it finds one, it remembers that transform and
 * shows a hint bar for 7 seconds. TeleportToTutor later moves the player that owns the main camera
 * onto the remembered coach.
 */
using System.Collections;
using MetaversePack.Runtime;
using UnityEngine;
public class TutorWarning : MonoBehaviour
{
    private bool firstFrame = true;
    private CanvasGroup tutorPanelWarningCG;
    private Transform tutorTransform;
    void Start()
    {
        tutorPanelWarningCG = GetComponent<CanvasGroup>();

        //Lo setti come trasparente
        tutorPanelWarningCG.alpha = 0;
        tutorPanelWarningCG.interactable = false;
        tutorPanelWarningCG.blocksRaycasts = false;
    }

    void Update()
    {
        // The flag is cleared on the first frame the tutorial panel is closed. The scan therefore
        // runs once, even if no coach is found.
        if (!InGameMenu.isTutorialPanelOpen && firstFrame)
        {
            firstFrame = false;
            Player_ZallaTra[] players = FindObjectsOfType<Player_ZallaTra>();
            foreach(Player_ZallaTra player in players)
            {
                if (player.isTutor)
                {
                    tutorTransform = player.transform;
                    InteractionManager.interactionText.text = "In sede sono presenti dei coach. Apri il menu dei coach per visualizzarli.";
                    InteractionManager.ShowHintBar();
                    StartCoroutine(CloseWarning());
                    return;
                }
            }
        }
    }
    IEnumerator CloseWarning()
    {
        yield return new WaitForSeconds(7);
        InteractionManager.HideHintBar();
    }
    public void TeleportToTutor()
    {
        // Set only when a coach was present on the first frame, and gone once the coach leaves.
        if (!tutorTransform)
        {
            return;
        }
        // Starts another 7-second timer that hides the hint bar.
        StartCoroutine(CloseWarning());

        Camera.main.GetComponentInParent<MetaversePack.Runtime.Player>().transform.position = tutorTransform.position;
    }

}
