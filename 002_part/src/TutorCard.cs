/*
 * Shows a coach's nickname and moves the local player next to that coach. LoadInfo must run first
 * so tutorTransform is set. BeginTeleport raises the loading panel and waits, then picks a free
 * spot beside the coach and turns off controls. It then moves the player, turns the camera toward
 * the coach, and closes the tutor and loading panels.
 */
using System.Collections;
using MetaversePack.Runtime;
using UnityEngine;

public class TutorCard : MonoBehaviour
{
    protected int levelIndex;
    protected string nickname;
    protected Transform tutorTransform;

    [SerializeField] protected TMPro.TMP_Text tutorNameText;

    public void LoadInfo(string _nickname, Transform _tutorTransform)
    {
        nickname = _nickname;
        tutorTransform = _tutorTransform;
        tutorNameText.text = _nickname;
    }

    public void BeginTeleport()
    {
        InGameMenu.OnLoadingPanelEnter?.Invoke();
        StartCoroutine(TeleportToPoint());
    }
    IEnumerator TeleportToPoint()
    {
        yield return new WaitForSeconds(0.8f);
        Transform cameraTrans = Camera.main.transform;
        //Trova posizione di teletrasporto
        Vector3 finalPos;
        // Tries forward, right, left and back, one unit each. The first direction whose 1-unit ray
        // hits nothing wins, and if all four are blocked the coach's own position is used.
        if (!Physics.Raycast(tutorTransform.position, tutorTransform.forward, 1f)) finalPos = tutorTransform.position + tutorTransform.forward;
        else if (!Physics.Raycast(tutorTransform.position, tutorTransform.right, 1f)) finalPos = tutorTransform.position + tutorTransform.right;
        else if (!Physics.Raycast(tutorTransform.position, -tutorTransform.right, 1f)) finalPos = tutorTransform.position - tutorTransform.right;
        else if (!Physics.Raycast(tutorTransform.position, -tutorTransform.forward, 1f)) finalPos = tutorTransform.position - tutorTransform.forward;
        else finalPos = tutorTransform.position;

        Transform playerTransform = Player_ZallaTra.localPlayerInstance.transform;

        //Teletrasporto
        Player_ZallaTra.localPlayerInstance.ToggleControls(false);
        yield return new WaitForSeconds(0.2f);
        playerTransform.position = finalPos;
        // Aims at the coach at the camera's own height, so the camera only turns sideways.
        cameraTrans.LookAt(new Vector3(tutorTransform.position.x, cameraTrans.position.y, tutorTransform.position.z));
        
        //Attendere un po'
        StartCoroutine(ActivateControls());
    }
    IEnumerator ActivateControls()
    {
        yield return new WaitForSeconds(0.2f);
        InGameMenu_ZallaTra.OnTutorPanelExit?.Invoke();
        InGameMenu.OnLoadingPanelExit?.Invoke();
    }
}
