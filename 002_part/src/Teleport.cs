using MetaversePack.Runtime;
using Photon.Pun;
using System.Collections;
using UnityEngine;

/// <summary>
/// Script que teletransporta al jugador a una posición designada
/// </summary>
public class Teleport : MonoBehaviour
{
    [SerializeField] protected Transform teleportPoint;
    [SerializeField] protected CanvasGroup teleportTextCG;

    protected virtual void OnTriggerEnter(Collider other)
    {
        // Only the local player's avatar gets the hint and the interaction; colliders without a
        // PhotonView are ignored.
        if (other.GetComponent<PhotonView>()?.IsMine == true)
        {
            InteractionManager.interactionText.text = "Premi il tasto d'interazione per usare le scale";
            InteractionManager.ShowHintBar();
            InteractionManager.ActivateInteraction += BeginTeleport;
        }
    }

    /// <summary>
    /// Evento cuando el trigger deja de estar en contacto con un gameObject.
    /// </summary>
    /// <param name="other">GameObject con el que hizo contacto</param>
    protected virtual void OnTriggerExit(Collider other)
    {
        if (other.GetComponent<PhotonView>()?.IsMine == true)
        {
            InteractionManager.HideHintBar();
            InteractionManager.ActivateInteraction -= BeginTeleport;
        }
    }

    /// <summary>
    /// Inicia el teletransportamiento a una posición.
    /// </summary>
    public void BeginTeleport()
    {
        InGameMenu.OnLoadingPanelEnter?.Invoke();
        StartCoroutine(TeleportToPoint());
        // The text shows at once and hides 3.8 s later, plus however long the player takes to
        // land.
        teleportTextCG.alpha = 1;
    }

    /// <summary>
    /// Coroutina que hace el teletransportamiento.
    /// </summary>
    /// <returns></returns>
    private IEnumerator TeleportToPoint()
    {
        yield return new WaitForSeconds(0.8f);
        Transform playerTransform = Player_ZallaTra.localPlayerInstance.transform;
        // Controls are cut only after 0.8 s. The move then waits frame by frame until the player
        // is grounded, with no time limit.
        Player_ZallaTra.localPlayerInstance.ToggleControls(false);
        yield return new WaitForEndOfFrame();

        while (!Player_ZallaTra.localPlayerInstance.IsGrounded())
        {
            yield return null;
        }

        playerTransform.position = teleportPoint.position;
        Camera.main.transform.rotation = teleportPoint.rotation;

        yield return new WaitForSeconds(0.5f);
        InGameMenu.OnLoadingPanelExit?.Invoke();

        // Controls return 0.5 s after the move, right after the loading panel is told to close.
        Player_ZallaTra.localPlayerInstance.ToggleControls(true);

        yield return new WaitForSeconds(2.5f);
        teleportTextCG.alpha = 0;
    }
}
