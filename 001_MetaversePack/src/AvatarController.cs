/*
 * Drives a VR avatar rig. In LateUpdate the body follows the head target and turns toward its
 * horizontal facing. Each MapTransforms then copies its tracked transform, with offsets, onto an
 * IK target. In the Animator's IK pass each foot is raycast downward; when the foot is at or below
 * the ground, it is pinned to the hit point and aligned with the surface normal.
 */
using UnityEngine;

public class AvatarController : MonoBehaviour
{ 
    public MapTransforms head;
    public MapTransforms leftHand;
    public MapTransforms rightHand;
    
    public float turnSmoothness;

    public Transform ikHead;
    public Vector3 headBodyOffset;

    [Header("Lower body")]
    [SerializeField][Range(0, 1)] float leftFootPositionWeight;
    [SerializeField][Range(0, 1)] float rightFootPositionWeight;
    [SerializeField][Range(0, 1)] float leftFootRotationWeight;
    [SerializeField][Range(0, 1)] float rightFootRotationWeight;
    [SerializeField] Vector3 footOffset;
    [SerializeField] Vector3 raycastLeftOffest;
    [SerializeField] Vector3 raycastRightOffest;
    
    private Animator animator;

    void Start()
    {
        animator = GetComponent<Animator>();

        // Start overwrites any Inspector values of these lower-body fields.
        leftFootPositionWeight = 1;
        rightFootPositionWeight = 1;
        leftFootRotationWeight = 0.82f;
        rightFootRotationWeight = 0.82f;
        footOffset = new Vector3(0, 0.135f, 0);
        raycastLeftOffest = new Vector3(0, 0.5f, 0);
        raycastRightOffest = new Vector3(0, 0.5f, 0);
    }

    void LateUpdate()
    {
        if(!ikHead)
            return;

        transform.position = ikHead.position + headBodyOffset;
        
        // Flattening the head's forward stops looking up or down from tilting the body. The Lerp
        // factor applies per frame: turnSmoothness 10 gives 0.15, closing 15% of the gap each
        // frame.
        transform.forward = Vector3.Lerp(
            transform.forward,
            Vector3.ProjectOnPlane(ikHead.forward, Vector3.up).normalized, 
            turnSmoothness*0.015f
        );

        head.VRMapping();
        leftHand.VRMapping();
        rightHand.VRMapping();
    }

    private void OnAnimatorIK(int layerIndex)
    {
        if(layerIndex > 0)
            return;

        Vector3 leftSourcePosition = animator.GetIKPosition(AvatarIKGoal.LeftFoot);
        Vector3 rightSourcePosition = animator.GetIKPosition(AvatarIKGoal.RightFoot);

        // By default the rays start 0.5 above the animated foot, so a foot already sunk into the
        // ground still hits the surface below it.
        bool hasLeftHit = Physics.Raycast(leftSourcePosition + raycastLeftOffest, Vector3.down, out RaycastHit leftHitInfo);
        bool hasRightHit = Physics.Raycast(rightSourcePosition + raycastRightOffest, Vector3.down, out RaycastHit rightHitInfo);

        // Pinning applies only when the animated foot is at or below ground plus footOffset.y. For
        // example, a hit at y 0 with offset 0.135 pins a foot at y 0.1 but not one at y 0.3.
        if(hasLeftHit && leftSourcePosition.y <= leftHitInfo.point.y + footOffset.y)
        {
            animator.SetIKPositionWeight(AvatarIKGoal.LeftFoot, leftFootPositionWeight);
            animator.SetIKPosition(AvatarIKGoal.LeftFoot, leftHitInfo.point + footOffset);

            // The foot points where the body faces while its up axis follows the slope.
            Quaternion footRotation = Quaternion.LookRotation(Vector3.ProjectOnPlane(transform.forward, leftHitInfo.normal), leftHitInfo.normal);

            animator.SetIKRotationWeight(AvatarIKGoal.LeftFoot, leftFootRotationWeight);
            animator.SetIKRotation(AvatarIKGoal.LeftFoot, footRotation);
        }
        else
        {
            animator.SetIKPositionWeight(AvatarIKGoal.LeftFoot, 0);
        }
        
        if(hasRightHit && rightSourcePosition.y <= rightHitInfo.point.y + footOffset.y)
        {
            animator.SetIKPositionWeight(AvatarIKGoal.RightFoot, rightFootPositionWeight);
            animator.SetIKPosition(AvatarIKGoal.RightFoot, rightHitInfo.point + footOffset);

            Quaternion footRotation = Quaternion.LookRotation(Vector3.ProjectOnPlane(transform.forward, rightHitInfo.normal), rightHitInfo.normal);

            animator.SetIKRotationWeight(AvatarIKGoal.RightFoot, rightFootRotationWeight);
            animator.SetIKRotation(AvatarIKGoal.RightFoot, footRotation);
        }
        else
        {
            animator.SetIKPositionWeight(AvatarIKGoal.RightFoot, 0);
        }
    }
}

/// <summary>
/// Pairs a tracked transform with the IK target it drives; the rotation offset is applied in the
/// tracked transform's local frame.
/// </summary>
[System.Serializable]
public class MapTransforms
{
    public Transform vrTarget;
    public Transform ikTarget;
    public Vector3 trackingPositionOffset;
    public Vector3 trackingRotationOffset;

    public void VRMapping()
    {
        ikTarget.position = vrTarget.TransformPoint(trackingPositionOffset);
        ikTarget.rotation = vrTarget.rotation * Quaternion.Euler(trackingRotationOffset);
    }
}
