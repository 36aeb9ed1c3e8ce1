/*
 * Shares the owner's camera rotation with other clients over Photon and eases each remote copy
 * toward the last rotation received.
 */
using Photon.Pun;
using UnityEngine;

public class PlayerHeadCamRot : MonoBehaviourPun
{
    private Quaternion lastSent = Quaternion.identity;
    private float rotationTolerance = 7;

    public Quaternion punCameraRotation;

    // Transform
    private Transform cameraTransform;

    private void Start()
    {
        cameraTransform = Camera.main.transform;
    }

    private void Update()
    {
        if (photonView.IsMine)
        {
            // An RPC goes out only after the camera has turned more than 7 degrees from the last
            // sent rotation, which limits traffic.
            if (Quaternion.Angle(cameraTransform.rotation, lastSent) > rotationTolerance)
            {
                photonView.RPC("UpdateHeadRotation", RpcTarget.Others, cameraTransform.rotation);
                lastSent = cameraTransform.rotation;
            }
        }
        else
        {
            if (Quaternion.Angle(transform.rotation, punCameraRotation) > 0)
            {
                // Each frame covers 20% of the remaining rotation.
                transform.rotation = Quaternion.Lerp(transform.rotation, punCameraRotation, 0.2f);
            }
        }
    }

    [PunRPC]
    private void UpdateHeadRotation(Quaternion rotation) => punCameraRotation = rotation;
}
