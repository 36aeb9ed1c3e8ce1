/*
 * On the locally owned networked object, entering a trigger tagged AIRoom during a tour starts
 * that room's description and locks the agent's gaze on this transform. Leaving the trigger stops
 * the reply and releases the gaze.
 */
using UnityEngine;
using Photon.Pun;

public class AIRoomsActor : MonoBehaviour
{
    private void Start()
    {
        // Removes only this component, not the GameObject, when there is no PhotonView or another
        // client owns it, so only the local copy fires room prompts.
        if (!TryGetComponent(typeof(PhotonView), out Component pun) || !((PhotonView)pun).IsMine)
        {
            Destroy(this);
        }            
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("AIRoom") && AIRoomsManager.Instance.tourActive)
        {
            AIRoomsManager.Instance.FireRoomPromptIfExists(other);
            LocomotionSimpleAgent.Instance.SetLockForLooking(transform);
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("AIRoom") && AIRoomsManager.Instance.tourActive)
        {
            AIRoomsManager.Instance.StopReply();
            LocomotionSimpleAgent.Instance.ReleaseLockForLooking();
        }
    }
}
