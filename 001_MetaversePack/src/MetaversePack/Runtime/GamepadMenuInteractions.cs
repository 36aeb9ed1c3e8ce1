/*
 * Lets a gamepad drive the system mouse cursor and a chosen UI scrollbar. Each input action's
 * started event starts a per-frame coroutine, performed updates the stick value that coroutine
 * reads, and canceled stops it. The two coroutine enumerators are created once in Start and
 * reused, so stopping and restarting resumes the same loop with its local state. The cursor path
 * warps the real mouse to a position kept in a static field, speeding up while the stick is held;
 * it is skipped in gameplay scenes while the local player has controls enabled. Scrolling moves
 * the static activeScrollbar along its own axis.
 */
#region

using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

#endregion

namespace MetaversePack.Runtime {
    public class GamepadMenuInteractions : MonoBehaviour {
        
        private GameInputActions inputActions;
        private Vector2 gamepadPointerMovement;
        /// <summary>
        /// Static so that IsMouseOverGameWindow can read it. It is kept in screen pixels and
        /// clamped to the window on each move.
        /// </summary>
        private static Vector2 currentMousePosition;
        private IEnumerator moveCursorCoroutine;
        
        private Vector2 scrollValue;
        private IEnumerator moveScrollbarCoroutine;
        /// <summary>
        /// Edges count as inside: a position exactly at (Screen.width, Screen.height) is still over
        /// the window.
        /// </summary>
        public static bool IsMouseOverGameWindow =>
            !(0f > currentMousePosition.x || 0f > currentMousePosition.y ||
              Screen.width < currentMousePosition.x || Screen.height < currentMousePosition.y);

        private bool isPlayerInScene;
        public static Scrollbar activeScrollbar;
        
        
        private void Awake() {
            // Created here because OnEnable, which runs after Awake, subscribes to it.
            inputActions = new GameInputActions();
        }

        private void Start() {
            currentMousePosition = Mouse.current.position.ReadValue();

            moveCursorCoroutine = MoveGamepadPointer();
            moveScrollbarCoroutine = MoveScrollbar();

            // Build indices 0 and 1 are the scenes without a Player. In any other scene the cursor
            // checks Player.localPlayerInstance.
            isPlayerInScene = SceneManager.GetActiveScene().buildIndex is not(0 or 1);
        }

        public void OnEnable() {
            inputActions.Enable();
            inputActions.UI.GamepadPointer.started += OnGamepadCursorStartMove;
            inputActions.UI.GamepadPointer.performed += OnGamepadCursorMove;
            inputActions.UI.GamepadPointer.canceled += OnGamepadCursorStopMove;
            
            inputActions.UI.GamepadScrollbar.started += OnScrollWheelStart; 
            inputActions.UI.GamepadScrollbar.performed += OnScrollWheelMove; 
            inputActions.UI.GamepadScrollbar.canceled += OnScrollWheelStop;
        }
        
        public void OnDisable() {
            inputActions.UI.GamepadPointer.started -= OnGamepadCursorStartMove;
            inputActions.UI.GamepadPointer.performed -= OnGamepadCursorMove;
            inputActions.UI.GamepadPointer.canceled -= OnGamepadCursorStopMove;
            
            inputActions.UI.GamepadScrollbar.started -= OnScrollWheelStart; 
            inputActions.UI.GamepadScrollbar.performed -= OnScrollWheelMove; 
            inputActions.UI.GamepadScrollbar.canceled -= OnScrollWheelStop;
            
            inputActions.Disable();
        }

        private void OnDestroy() {
            // Clears the shared statics so they do not outlive this component.
            currentMousePosition = Vector2.zero;
            activeScrollbar = null;
        }

        private void OnGamepadCursorStartMove(InputAction.CallbackContext context) {
            // In a gameplay scene the stick belongs to the player while its controls are on, so
            // the cursor is left alone.
            if (!IsMouseOverGameWindow || !Application.isFocused || (isPlayerInScene && Player.localPlayerInstance.controlsEnabled)) return;
            
            gamepadPointerMovement = context.ReadValue<Vector2>();
            // Starts from the real mouse position, clamped, so gamepad motion continues from
            // wherever the mouse left the cursor.
            currentMousePosition = Mouse.current.position.ReadValue();
            currentMousePosition.x = Mathf.Clamp(currentMousePosition.x, 0, Screen.width);
            currentMousePosition.y = Mathf.Clamp(currentMousePosition.y, 0, Screen.height);

            StartCoroutine(moveCursorCoroutine);
        }

        private void OnGamepadCursorMove(InputAction.CallbackContext context) {
            if (!IsMouseOverGameWindow || !Application.isFocused) {
                // Leaving the window or losing focus mid-move stops the cursor as if the stick
                // were released.
                OnGamepadCursorStopMove(context);
                return;
            }

            gamepadPointerMovement = context.ReadValue<Vector2>();
        }

        private void OnGamepadCursorStopMove(InputAction.CallbackContext context) {
            gamepadPointerMovement = Vector2.zero;
            // Pauses the shared enumerator; the next StartCoroutine resumes it where it yielded.
            StopCoroutine(moveCursorCoroutine);
        }
        
        
        
        private void OnScrollWheelStart(InputAction.CallbackContext context) {
            // With no activeScrollbar there is nothing to scroll, so the input is ignored.
            if (!IsMouseOverGameWindow || !Application.isFocused || activeScrollbar == null) return;
            
            scrollValue = context.ReadValue<Vector2>();
            StartCoroutine(moveScrollbarCoroutine);
        }
        
        private void OnScrollWheelMove(InputAction.CallbackContext context) {
            if (!IsMouseOverGameWindow || !Application.isFocused || activeScrollbar == null) {
                OnScrollWheelStop(context);
                return;
            }
            
            scrollValue = context.ReadValue<Vector2>();
        }
        
        private void OnScrollWheelStop(InputAction.CallbackContext context) {
            scrollValue = Vector2.zero;
            StopCoroutine(moveScrollbarCoroutine);
        }

        private IEnumerator MoveGamepadPointer() {
            // Speed factor in pixels per second per unit of stick. It grows on each moving frame
            // and goes back to 30 after a frame with no input.
            float movementMultiplier = 30f;
            while (true) {
                if (gamepadPointerMovement != Vector2.zero) {
                    
                    currentMousePosition += gamepadPointerMovement * (movementMultiplier * Time.deltaTime);
                    currentMousePosition.x = Mathf.Clamp(currentMousePosition.x, 0, Screen.width);
                    currentMousePosition.y = Mathf.Clamp(currentMousePosition.y, 0, Screen.height);
                    
                    Mouse.current.WarpCursorPosition(currentMousePosition);
                    // Raised to the power 1.1 + deltaTime and capped at 1000. At 60 fps (dt ≈
                    // 0.0167) it runs 30 → about 44 → 69 → 113 → 195 → 360 → 715 → 1000, so full
                    // speed arrives after about seven frames.
                    movementMultiplier = Mathf.Clamp(Mathf.Pow(movementMultiplier, 1.1f+Time.deltaTime), 0, 1000);
                } else {
                    movementMultiplier = 30f;
                }
                
                yield return null;
            }
        }
        
        private IEnumerator MoveScrollbar() {
            while (true) {
                if (scrollValue != Vector2.zero) {
                    // Horizontal scrollbars use the stick's x and vertical ones its y. A full
                    // deflection moves value by 1 per second, and Scrollbar keeps value between 0
                    // and 1.
                    activeScrollbar.value += ((activeScrollbar.direction is Scrollbar.Direction.LeftToRight
                        or Scrollbar.Direction.RightToLeft)
                        ? scrollValue.x
                        : scrollValue.y) * Time.deltaTime;
                }

                yield return null;
            }
        }
    }
}
