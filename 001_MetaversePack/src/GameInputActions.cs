using UnityEngine.InputSystem;

// Key bindings of the project's input actions:
//   Player/Move                       W A S D, arrow keys, gamepad left stick
//   Player/Rotate                     mouse delta, gamepad right stick
//   Player/Run                        left Shift, gamepad left stick press
//   Player/Jump                       Space, gamepad south button
//   Player/Interaction                E, gamepad west button
//   Player/OpenTutorial               T, gamepad select
//   Player/OpenCoach                  C, gamepad north button
//   Player/CloseChatOpenMenu          Escape, gamepad start
//   Player/VoiceEnableDisableSpeaker  M, gamepad left shoulder
//   Player/UIInteraction1             F, gamepad right shoulder
//   UI/GamepadPointer                 gamepad left stick
//   UI/GamepadScrollbar               gamepad right stick
//   UI/Click                          mouse left button, gamepad south button

/// <summary>
/// The project's input actions, as generated from its input asset: the Player and UI maps.
/// </summary>
public class GameInputActions
{
    /// <summary>The Player map.</summary>
    public PlayerActions Player { get; } = new PlayerActions();

    /// <summary>The UI map.</summary>
    public UIActions UI { get; } = new UIActions();

    /// <summary>Enables both maps.</summary>
    public void Enable()
    {
        Player.Enable();
        UI.Enable();
    }

    /// <summary>Disables both maps.</summary>
    public void Disable()
    {
        Player.Disable();
        UI.Disable();
    }

    private static InputAction Button(InputActionMap map, string name, string key, string gamepad)
    {
        return map.AddAction(name, InputActionType.Button, "<Keyboard>/" + key).AddBinding("<Gamepad>/" + gamepad);
    }

    /// <summary>
    /// Movement, look and the player's shortcuts.
    /// </summary>
    public class PlayerActions
    {
        private readonly InputActionMap map = new InputActionMap("Player");

        internal PlayerActions()
        {
            Move = map.AddAction("Move", InputActionType.Value, "<Gamepad>/leftStick", expectedControlLayout: "Vector2");
            Move.AddCompositeBinding("2DVector").With("Up", "<Keyboard>/w").With("Down", "<Keyboard>/s")
                .With("Left", "<Keyboard>/a").With("Right", "<Keyboard>/d");
            Move.AddCompositeBinding("2DVector").With("Up", "<Keyboard>/upArrow").With("Down", "<Keyboard>/downArrow")
                .With("Left", "<Keyboard>/leftArrow").With("Right", "<Keyboard>/rightArrow");
            Rotate = map.AddAction("Rotate", InputActionType.Value, "<Mouse>/delta", expectedControlLayout: "Vector2")
                .AddBinding("<Gamepad>/rightStick");
            Run = Button(map, "Run", "leftShift", "leftStickPress");
            Jump = Button(map, "Jump", "space", "buttonSouth");
            Interaction = Button(map, "Interaction", "e", "buttonWest");
            OpenTutorial = Button(map, "OpenTutorial", "t", "select");
            OpenCoach = Button(map, "OpenCoach", "c", "buttonNorth");
            CloseChatOpenMenu = Button(map, "CloseChatOpenMenu", "escape", "start");
            VoiceEnableDisableSpeaker = Button(map, "VoiceEnableDisableSpeaker", "m", "leftShoulder");
            UIInteraction1 = Button(map, "UIInteraction1", "f", "rightShoulder");
        }

        /// <summary>Walk direction (Vector2).</summary>
        public InputAction Move { get; }
        /// <summary>Look delta (Vector2).</summary>
        public InputAction Rotate { get; }
        /// <summary>Run while held (float).</summary>
        public InputAction Run { get; }
        /// <summary>Jump.</summary>
        public InputAction Jump { get; }
        /// <summary>Interact with what is near.</summary>
        public InputAction Interaction { get; }
        /// <summary>Open or close the tutorial panel.</summary>
        public InputAction OpenTutorial { get; }
        /// <summary>Open or close the coach (tutor) panel.</summary>
        public InputAction OpenCoach { get; }
        /// <summary>Close the chat or open the menu.</summary>
        public InputAction CloseChatOpenMenu { get; }
        /// <summary>Switch the microphone on or off.</summary>
        public InputAction VoiceEnableDisableSpeaker { get; }
        /// <summary>Switch the stream fullscreen.</summary>
        public InputAction UIInteraction1 { get; }

        /// <summary>Enables the map.</summary>
        public void Enable()
        {
            map.Enable();
        }

        /// <summary>Disables the map.</summary>
        public void Disable()
        {
            map.Disable();
        }
    }

    /// <summary>
    /// Gamepad pointer, scrollbar and click for the menus.
    /// </summary>
    public class UIActions
    {
        private readonly InputActionMap map = new InputActionMap("UI");

        internal UIActions()
        {
            GamepadPointer = map.AddAction("GamepadPointer", InputActionType.Value, "<Gamepad>/leftStick", expectedControlLayout: "Vector2");
            GamepadScrollbar = map.AddAction("GamepadScrollbar", InputActionType.Value, "<Gamepad>/rightStick", expectedControlLayout: "Vector2");
            Click = map.AddAction("Click", InputActionType.Button, "<Mouse>/leftButton").AddBinding("<Gamepad>/buttonSouth");
        }

        /// <summary>Moves the cursor (Vector2).</summary>
        public InputAction GamepadPointer { get; }
        /// <summary>Scrolls the active scrollbar (Vector2).</summary>
        public InputAction GamepadScrollbar { get; }
        /// <summary>Click (float).</summary>
        public InputAction Click { get; }

        /// <summary>Enables the map.</summary>
        public void Enable()
        {
            map.Enable();
        }

        /// <summary>Disables the map.</summary>
        public void Disable()
        {
            map.Disable();
        }
    }
}
