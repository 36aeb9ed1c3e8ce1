using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem.Users;
using UnityEngine.InputSystem.LowLevel;
using UnityEngine.InputSystem;

/// <summary>
/// Swaps every registered hint between keyboard and gamepad artwork according to the device last
/// used.
/// </summary>
public class ButtonHintManager : MonoBehaviour
{
    public static ButtonHintManager instance { get; private set; }

    private InputUser user;
    private GameInputActions inputActions;

    [SerializeField] private ButtonHint[] buttonHints;

    private enum ControlScheme { Keyboard, Gamepad}

    private bool gamePadStickMove;

    private void Awake()
    {
        inputActions = new GameInputActions();
        user = InputUser.CreateUserWithoutPairedDevices();
        // This is a global counter in the Input System; it is balanced by the decrement in
        // OnDestroy.
        InputUser.listenForUnpairedDeviceActivity++;
        instance = this;
        
    }
    
    private void OnEnable()
    {
        inputActions.Enable();
        inputActions.UI.GamepadPointer.performed += OnGamepadStickMove;
        inputActions.UI.GamepadPointer.canceled += OnGamepadStickMove;

        InputUser.onUnpairedDeviceUsed += OnChangeDeviceUsed;
    }

    private void OnDisable()
    {
        inputActions.UI.GamepadPointer.performed -= OnGamepadStickMove;
        inputActions.UI.GamepadPointer.canceled -= OnGamepadStickMove;
        inputActions.Disable();
        InputUser.onUnpairedDeviceUsed -= OnChangeDeviceUsed;
    }

    /// <summary>
    /// Assign the correct name to each ButtonHint (from list on inspector)
    /// </summary>
    private void OnValidate()
    {
        foreach (ButtonHint hint in buttonHints)
        {
            if (hint.keyboardButtonHintScheme.hint)
            {
                // Assumes the hint sits two levels below the object whose name labels the entry.
                hint.name = hint.keyboardButtonHintScheme.hint.transform.parent.parent.name;
            }
            
        }
    }

    /// <summary>
    /// Handles the pairing process of a device and updates the button hint images accordingly
    /// </summary>
    /// <param name="ctrl"></param>
    /// <param name="eventPtr"></param>
    private void OnChangeDeviceUsed(InputControl ctrl, InputEventPtr eventPtr)
    {
        // Unpairing first makes the next input from this same device raise the unpaired-device
        // event again, so every device switch is seen.
        user.UnpairDevices();
        switch (ctrl.device)
        {
            case Gamepad _:
                foreach (ButtonHint hint in buttonHints)
                {
                    hint.keyboardButtonHintScheme.Disable();
                    hint.gamepadButtonHintScheme.Activate();
                }
                break;

            case Keyboard _:
                foreach (ButtonHint hint in buttonHints)
                {
                    hint.keyboardButtonHintScheme.Activate();
                    hint.gamepadButtonHintScheme.Disable();
                }
                break;

                case Mouse _:
                // Mouse movement is ignored while the gamepad stick is held, so a stick-driven
                // pointer does not flip the hints back to keyboard.
                if(!gamePadStickMove)
                {
                    foreach (ButtonHint hint in buttonHints)
                    {
                        hint.keyboardButtonHintScheme.Activate();
                        hint.gamepadButtonHintScheme.Disable();
                    }
                }
                break;
        }

        InputUser.PerformPairingWithDevice(ctrl.device, user);
    }

    private void OnDestroy()
    {
        InputUser.listenForUnpairedDeviceActivity--;
        user.UnpairDevicesAndRemoveUser();
    }

    private void OnGamepadStickMove(InputAction.CallbackContext context)
    {
        // Goes false once the stick returns exactly to zero.
        gamePadStickMove = context.ReadValue<Vector2>() != Vector2.zero;
    }

    /// <summary>
    /// Makes a new ButtonHint object while taking the target button to create the scheme from and adding it to the list of ButtonHints in this manager
    /// </summary>
    /// <param name="hintButton"></param>
    public void SubscribeToEvent(GameObject hintButton)
    {
        // Arrays have fixed length, so the list is rebuilt with the new entry appended.
        List<ButtonHint> newHintsList = buttonHints.ToList();
        newHintsList.Add(new ButtonHint()
        {
            keyboardButtonHintScheme = new ButtonHintScheme()
            {
                background = hintButton.GetComponent<Image>(),
                hint = hintButton.transform.GetChild(0).gameObject
            },
            gamepadButtonHintScheme = new ButtonHintScheme()
            {
                hint = hintButton.transform.GetChild(1).gameObject
            }
        });

        buttonHints = newHintsList.ToArray();
    }
}

/// <summary>
/// The base type for ButtonHints, containing a seperate scheme for the keyboard and for the gamepad
/// </summary>
[System.Serializable]
public class ButtonHint
{
    [HideInInspector] public string name;
    public ButtonHintScheme keyboardButtonHintScheme;
    public ButtonHintScheme gamepadButtonHintScheme;
}

/// <summary>
/// The base type for a hint scheme. A hint scheme is one of the control schemes (keyboard/gamepad) and contains an image as a background and a prefab as the content of the hint
/// </summary>
[System.Serializable]
public class ButtonHintScheme
{
    public Image background;
    public GameObject hint;

    public void Activate()
    {
        if (background)
        {
            background.enabled = true;
        }
        hint.SetActive(true);
    }

    public void Disable()
    {
        if (background)
        {
            background.enabled = false;
        }
        hint.SetActive(false);
    }
}
