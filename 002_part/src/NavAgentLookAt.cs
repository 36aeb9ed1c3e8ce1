using UnityEngine;

/// <summary>
/// Turns the character's head toward lookAtTargetPosition through the Animator's look-at IK.
/// </summary>
[RequireComponent(typeof(Animator))]
public class NavAgentLookAt : MonoBehaviour
{
    /// <summary>
    /// World point to look at; LocomotionSimpleAgent sets it every frame.
    /// </summary>
    public Vector3 lookAtTargetPosition;
    [SerializeField] float lookAtCoolTime = 0.2f;

    Animator animator;
    Vector3 lookAtPosition;

    void Start()
    {
        animator = GetComponent<Animator>();
        lookAtTargetPosition = transform.position + transform.forward;
        lookAtPosition = lookAtTargetPosition;
    }

    void OnAnimatorIK(int layerIndex)
    {
        lookAtPosition = Vector3.Lerp(lookAtPosition, lookAtTargetPosition, Time.deltaTime / lookAtCoolTime);
        animator.SetLookAtWeight(1f);
        animator.SetLookAtPosition(lookAtPosition);
    }
}
