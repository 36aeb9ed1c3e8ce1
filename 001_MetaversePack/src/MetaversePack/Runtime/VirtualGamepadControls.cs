/*
 * Turns touches on a mobile screen into movement and look input. A finger that lands on the left
 * half becomes the movement finger: a joystick appears under it, the knob follows the finger
 * within a capped radius, and the scaled offset goes out through OnVirtualGamepadMove. A finger on
 * the right half becomes the view finger, and each of its moves goes out as a pixel delta through
 * OnVirtualGamepadView. Lifting a finger frees its slot, and lifting the movement finger also
 * hides the joystick and sends zero. Touch callbacks are hooked only while the component is
 * enabled, which the static Enable and Disable switch through the one stored instance.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem.EnhancedTouch;
using Touch = UnityEngine.InputSystem.EnhancedTouch.Touch;

namespace MetaversePack.Runtime
{
    public class VirtualGamepadControls : MonoBehaviour
    {
        [SerializeField] private FloatingJoystick joystick;
        [HeaderAttribute("Questo gameobject viene eliminato automaticamente se non si è su  un dispositivo mobile ")]
        [SerializeField] private Vector2 joystickSize = new Vector2(300, 300);

        /// <summary>
        /// Receives the knob offset divided by the joystick background radius, or zero when the
        /// movement finger lifts.
        /// </summary>
        public static Action<Vector2> OnVirtualGamepadMove;
        /// <summary>
        /// Receives the screen-pixel change since the previous view-finger move.
        /// </summary>
        public static Action<Vector2> OnVirtualGamepadView;

        private Finger movementFinger;
        private Vector2 movementAmount;

        private Finger viewFinger;
        private Vector2 viewDelta;
        private Vector2 viewStartPosition;

        private static VirtualGamepadControls instance;
        

        /// <summary>
        /// Destroy only takes effect at the end of the frame, so the setup below still runs on
        /// non-mobile platforms.
        /// </summary>
        private void Awake()
        {
            //Eliminiamo i componenti
            if (!Application.isMobilePlatform)
                Destroy(gameObject);

            // Filled at runtime because the field is hidden in the Inspector, and HandleFingerMove
            // measures the knob from this parent.
            joystick.knobParentRectTransform = joystick.knob.transform.parent.GetComponent<RectTransform>();

            joystick.gameObject.SetActive(false);

            instance = this;
        }

        private void OnEnable()
        {
            // Enhanced touch support has to be on before the Touch finger events fire.
            EnhancedTouchSupport.Enable();
            
            Touch.onFingerDown += HandleFingerDown;
            Touch.onFingerUp += HandleFingerUp;
            Touch.onFingerMove += HandleFingerMove;            
        }

        private void OnDisable()
        {
            Touch.onFingerDown -= HandleFingerDown;
            Touch.onFingerUp -= HandleFingerUp;
            Touch.onFingerMove -= HandleFingerMove;

            EnhancedTouchSupport.Disable();
        }

        private void HandleFingerMove(Finger movedFinger)
        {
            if (movedFinger == movementFinger)
            {
                // With the default 300 px width, the knob may travel 250 px while the radius used
                // for scaling is 150 px. A finger 400 px away is clamped to 250 px, so the
                // movement vector has a length of about 1.67.
                var knobMaxMovementRadius = joystickSize.x / 1.2f;
                var bgRadius = joystickSize.x / 2;

                Vector2 knobPosition;
                Vector2 knobOffset = ScreenPointToAnchoredPosition(movedFinger.currentTouch.screenPosition, joystick.knobParentRectTransform);
                if (Vector2.Distance(knobOffset, joystick.knobParentRectTransform.anchoredPosition) > knobMaxMovementRadius)
                {
                    knobPosition = (knobOffset - joystick.knobParentRectTransform.anchoredPosition).normalized * knobMaxMovementRadius;
                }
                else
                {
                    knobPosition = knobOffset - joystick.knobParentRectTransform.anchoredPosition;
                }

                joystick.knob.anchoredPosition = knobPosition;

                // Compute movement amount
                movementAmount = knobPosition / bgRadius;
                OnVirtualGamepadMove?.Invoke(movementAmount);
            }
            else if (viewFinger == movedFinger)
            {
                if (movedFinger.screenPosition != viewStartPosition)
                {
                    // The start point moves to the current position, so each event reports only
                    // the movement since the last one. For example, x going from 100 to 130 sends
                    // 30.
                    viewDelta = movedFinger.screenPosition - viewStartPosition;
                    viewStartPosition = movedFinger.screenPosition;

                    OnVirtualGamepadView?.Invoke(viewDelta);
                }
            }
        }

        private void HandleFingerUp(Finger lostFinger)
        {
            if (lostFinger == movementFinger)
            {
                movementFinger = null;
                joystick.knob.anchoredPosition = Vector2.zero;
                joystick.gameObject.SetActive(false);
                movementAmount = Vector2.zero;
                // Sending zero lets listeners stop moving once the stick is released.
                OnVirtualGamepadMove?.Invoke(movementAmount);
            }
            else if (viewFinger == lostFinger)
            {
                viewFinger = null;
                viewDelta = Vector2.zero;
            }
        }

        private void HandleFingerDown(Finger touchedFinger)
        {
            // Blocks only new touches. A finger that is already tracked keeps moving and releasing
            // as normal.
            if (!Player.localPlayerInstance.controlsEnabled)
                return;
            
            // Only one finger per half is tracked, and any extra finger on a half that is already
            // taken is ignored.
            if (movementFinger == null && touchedFinger.screenPosition.x <= Screen.width / 2f)
            {
                movementFinger = touchedFinger;
                movementAmount = Vector2.zero;
                joystick.gameObject.SetActive(true);
                joystick.virtualJoystickBorderRectTransform.sizeDelta = joystickSize;
                joystick.virtualJoystickBorderRectTransform.position = ClampStartPosition(touchedFinger.screenPosition);
            }

            else if (viewFinger == null && touchedFinger.screenPosition.x > Screen.width / 2f)
            {
                viewFinger = touchedFinger;
                viewStartPosition = touchedFinger.screenPosition;
                viewDelta = Vector2.zero;
            }

            Vector2 ClampStartPosition(Vector2 startPosition)
            {
                // Keeps the whole joystick on screen. With a 300x300 joystick on a 1080 px tall
                // screen, a touch at (50, 1000) places it at (150, 930). The right edge needs no
                // clamp because only left-half touches reach here.
                if (startPosition.x < joystickSize.x / 2)
                    startPosition.x = joystickSize.x / 2;

                if (startPosition.y < joystickSize.y / 2)
                    startPosition.y = joystickSize.y / 2;
                else if (startPosition.y > Screen.height - joystickSize.y / 2)
                    startPosition.y = Screen.height - joystickSize.y / 2;

                return startPosition;
            }
        }

        private Vector2 ScreenPointToAnchoredPosition(Vector2 point, RectTransform rectParent)
        {
            Vector2 localPoint = Vector2.zero;
            // A null camera is what a Screen Space Overlay canvas expects.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(rectParent, point, null, out localPoint);
            return localPoint;
        }

        /// <summary>
        /// Toggling enabled runs OnEnable or OnDisable, which subscribes or unsubscribes the touch
        /// handlers. The stored instance comes from Awake.
        /// </summary>
        public static void Enable()
        {
            instance.enabled = true;
        }
        
        public static void Disable()
        {
            instance.enabled = false;
        }
    }

    [Serializable]
    public class FloatingJoystick
    {
        [HideInInspector] public RectTransform knobParentRectTransform;
        public RectTransform virtualJoystickBorderRectTransform;
        public RectTransform knob;
        /// <summary>
        /// Showing or hiding this object shows or hides the whole joystick by its border.
        /// </summary>
        public GameObject gameObject => virtualJoystickBorderRectTransform.gameObject;
    }
}
