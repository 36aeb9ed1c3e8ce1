/*
 * Rotates the transform in avatarTrans around its vertical axis when the pointer is dragged across
 * this UI area. Pointer down starts a drag, each move sets a target rotation from the horizontal
 * pointer delta, pointer up ends the drag, and FixedUpdate eases toward the target.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

/// <summary>
/// Script che gestisce la rotazione dell'avatar nell'editor di personalizzazione
/// </summary>
public class AvatarCreatorRotationArea : MonoBehaviour, IPointerDownHandler, IPointerMoveHandler, IPointerUpHandler
{
    [SerializeField] private float speed;
    public static AvatarCreatorRotationArea Instance { get; private set; }

    [HideInInspector]
    public Transform avatarTrans;

    private Quaternion lastRotation;
    private bool rotate;

    private void Awake()
    {
        Instance = this;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (!avatarTrans)
        {
            return;
        }
        rotate = true;
    }

    public void OnPointerMove(PointerEventData eventData)
    {
        if (!avatarTrans || !rotate)
        {
            return;
        }
        var dir = Pointer.current.delta.ReadValue().x;
        // The target is built from the current rotation, not the last target. With a delta x of 10
        // and speed 1, this gives -0.8 degrees of yaw.
        lastRotation = avatarTrans.rotation * Quaternion.Euler(0, dir * speed * -.08f, 0);
    }

    private void FixedUpdate()
    {
        if (avatarTrans && Quaternion.Angle(avatarTrans.rotation, lastRotation) > 0.05f)
        {
            avatarTrans.rotation = Quaternion.Lerp(avatarTrans.rotation, lastRotation, .2f);
        }
    }


    public void OnPointerUp(PointerEventData eventData)
    {
        rotate = false;
    }


}
