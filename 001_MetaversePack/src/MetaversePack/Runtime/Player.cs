/*
 * Drives one networked avatar. On the owning client it reads input, moves a CharacterController
 * with smoothed horizontal motion, gravity and a short grounded grace period, steers the camera
 * and broadcasts microphone state. On other clients it only loads the owner's avatar and mirrors
 * their mic icon. Awake creates the input actions that OnEnable subscribes to, and Start wires the
 * managers and loads the avatar, so that order must hold. Mic state moves through VoiceManager's
 * static callbacks locally and through NetworkCommunication and the RPCs below for everyone else,
 * and a forced lock overrides the on/off switch.
 */
using Cinemachine;
using Photon.Pun;
using Photon.Voice.Unity;
using ReadyPlayerMe.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.XR;

namespace MetaversePack.Runtime
{
    [RequireComponent(typeof(CharacterController))]
    public class Player : MonoBehaviourPun
    {
        // PARAMETERS

        [SerializeField]
        private float playerSpeed = 2.0f;
        [SerializeField]
        private float jumpHeight = 5.0f;
        /// <summary>
        /// Read once from Physics.gravity when the component is created. With the default of -9.81
        /// this is the downward acceleration that MovePlayer applies.
        /// </summary>
        private float gravityValue = Physics.gravity.y;
        /// <summary>
        /// Added to playerSpeed while Run reads exactly 1, so with the defaults running moves at 5
        /// units per second instead of 2.
        /// </summary>
        private float runSpeedIncrement = 3.0f;

        // EVENTS

        public static Action<Player> OnMainPlayerLoaded;

        //CONSTANTS

        private const string PLAYER_PREFS_FIRSTUSE = "FirstUse";

        //COMPONENTS

        public Transform cameraOffsetTransform;
        protected CharacterController playerController;
        /// <summary>
        /// Created per instance in Awake. Only the owning client enables it and hooks its handlers
        /// in OnEnable.
        /// </summary>
        public GameInputActions inputActions;

        //PLAYER STATUS

        public bool controlsEnabled { get; private set; } = true;

        //MOVEMENT

        private Vector2 gamepadPointerMovement;

        //INPUT

        public static float cameraSensitivity = 5.0f;
        /// <summary>
        /// These view settings are static, so every Player shares them. A smoothness of 0.3 means
        /// the camera turns 30% of the remaining angle toward its target each frame.
        /// </summary>
        public static float rotationSmoothness = 0.3f;
        public static bool invertControlsX = false;
        public static bool invertControlsY = false;

        //GRAVITY

        private Vector3 playerGravity = Vector3.zero;

        //MOVEMENT

        private Vector3 playerVelocity = Vector3.zero;
        private bool groundedPlayer;
        /// <summary>
        /// Holds the latest Move value. It is set to zero on cancel or while controls are off.
        /// </summary>
        private Vector2 inputPlayerMovement;
        private Vector2 inputPlayerRotation;

        //VIEW MOVEMENT

        private float yaw = 0.0f;
        /// <summary>
        /// Camera pitch in degrees, which RotatePlayer keeps within 0..60 or 280..360. Yaw is never
        /// wrapped.
        /// </summary>
        private float pitch = 0.0f;

        //ACTIONS TRIGGERS

        private bool jumpTrigger = false;

        //JUMP HELPER

        private float lastGroundedTime = 0f;
        public float groundedTimeMax = 0.1f; //0.1f = 100 ms

        //MANAGERS

        private ChatManager chatManager;
        private Recorder voiceManagerRecorder;

        //AVATAR

        [SerializeField]
        private GameObject templateAvatar;
        /// <summary>
        /// Set once the avatar finishes loading. The armature RPC applies its data to this
        /// transform, so it is null until then.
        /// </summary>
        private Transform mainAvatarTrans;

        //MICROPHONE

        public enum MicrophoneStates
        {
            Mute,
            Unmute,
            Lock
        }

        //MOBILE INPUT

        [Tooltip("Per dispositivi mobili")]
        [SerializeField]
        private LayerMask movementLayerMask;

        //CAMERA

        private Transform cameraTransform;

        //ANIMATOR

        private Animator playerAnimator;
        private AvatarAnimatorManager _avatarAnimatorManager;

        //OTHERS

        protected virtual void Awake()
        {
            // Created here rather than in Start because OnEnable, which runs between Awake and
            // Start, subscribes to these actions.
            inputActions = new GameInputActions();

            if (photonView.IsMine)
            {
                // Only the owning instance registers its PhotonView with NetworkCommunication and
                // becomes the static local player.
                NetworkCommunication.SetPhotonView(photonView);
                localPlayerInstance = this;
            }
        }
        protected virtual void Start()
        {
            _avatarAnimatorManager = GetComponent<AvatarAnimatorManager>();
            // Must be found before the forceMicMuteState assignment below, because on the owning
            // client the setter checks TransmitEnabled on this recorder.
            voiceManagerRecorder = GameObject.FindObjectOfType<Recorder>();

            // Assigned through the property, so on the owning client this also raises
            // OnMicLockUnLock and sends the lock state to others.
            forceMicMuteState = NetworkCommunication.GetLocalClientMicLockSwitch(photonView.Owner.UserId);
            playerAnimator = GetComponentInChildren<Animator>();

            if (photonView.IsMine)
            {
                // Camera.main is expected to be the camera that PlayerSpawner parented under this
                // player in its Awake.
                cameraTransform = Camera.main.transform;

                chatManager = GameObject.FindObjectOfType<ChatManager>();
                playerController = GetComponent<CharacterController>();

                // Seeding yaw and pitch from the current rotations keeps the first RotatePlayer
                // frame from snapping the view.
                yaw = transform.rotation.eulerAngles.y;
                pitch = cameraTransform.rotation.eulerAngles.x;

                // Overwrites the static default of 5 for every Player before InGameMenu loads the
                // player settings.
                cameraSensitivity = 15;

                ToggleControls(true);

                InGameMenu.instance.LoadPlayerSettings();

                // Once the key is stored, the tutorial no longer opens by itself on this device.
                if (!PlayerPrefs.HasKey(PLAYER_PREFS_FIRSTUSE))
                {
                    PlayerPrefs.SetInt(PLAYER_PREFS_FIRSTUSE, 1);
                    InGameMenu.OnTutorialPanelEnter?.Invoke();
                }

                // Reapplies the saved mic switch before the room-wide mute is read. If that mute
                // then applies, the setter turns transmission back off.
                SetMicrophoneNetwork(NetworkCommunication.GetLocalClientMicSwitch());

                if (!forceMicMuteState)
                    forceMicMuteState = NetworkCommunication.GetAllRoomMute();

                LoadAvatar();

                //imposto il nome del player
                gameObject.name = "MainPlayer";

                OnMainPlayerLoaded?.Invoke(this);
            }
            else
            {
                //imposto il nome del player
                GetComponentInChildren<PlayerUIManager>().OnPlayerMicSwitch?.Invoke(NetworkCommunication.GetClientMicSwitch(photonView.Owner));
                // Remote copies load the avatar from the owner's URL, while the owning client
                // passes null.
                LoadAvatar(NetworkCommunication.GetAvatarURL(photonView.Owner));
                gameObject.name = "RemotePlayer";
            }
        }
        protected virtual void OnEnable()
        {
            if (photonView.IsMine)
            {
                inputActions.Enable();

                inputActions.Player.Jump.performed += OnPlayerJump;
                inputActions.Player.OpenTutorial.performed += OnTutorialPanelSwitch;
                inputActions.Player.CloseChatOpenMenu.performed += OnChatCloseOpenMenu;
                inputActions.Player.VoiceEnableDisableSpeaker.performed += OnSpeakerSwitch;
                inputActions.Player.Interaction.performed += OnTriggerInteraction;

                inputActions.Player.Move.performed += OnPlayerMove;
                inputActions.Player.Move.canceled += OnPlayerStopMove;

                VoiceManager.OnRecTransmitChange += SetMicOnOffValue;
                VoiceManager.OnMicLockUnLock += SetLocalMicLockInfo;
            }
            else
            {
                // Remote copies mirror mic state from the nameplate's callback, which
                // UpdateSpeakerSwitch raises.
                GetComponentInChildren<PlayerUIManager>().OnPlayerMicSwitch += SetMicOnOffValue;
            }
        }
        protected virtual void OnDisable()
        {
            if (photonView.IsMine)
            {
                inputActions.Player.Jump.performed -= OnPlayerJump;
                inputActions.Player.OpenTutorial.performed -= OnTutorialPanelSwitch;
                inputActions.Player.CloseChatOpenMenu.performed -= OnChatCloseOpenMenu;
                inputActions.Player.VoiceEnableDisableSpeaker.performed -= OnSpeakerSwitch;
                inputActions.Player.Interaction.performed -= OnTriggerInteraction;

                inputActions.Player.Move.performed -= OnPlayerMove;
                inputActions.Player.Move.canceled -= OnPlayerStopMove;

                VoiceManager.OnRecTransmitChange -= SetMicOnOffValue;
                VoiceManager.OnMicLockUnLock -= SetLocalMicLockInfo;

                // Disabled only after the handlers are removed, the reverse of OnEnable.
                inputActions.Disable();
            }
            else
            {
                GetComponentInChildren<PlayerUIManager>().OnPlayerMicSwitch -= SetMicOnOffValue;
            }
        }
        private void OnControllerColliderHit(ControllerColliderHit hit)
        {
            // Acts only while moving upward. A hit whose normal gives a yaw of exactly 180 degrees
            // relative to up cancels the rising speed and ends the jump early.
            if (playerGravity.y <= 0)
                return;

            if (Quaternion.FromToRotation(Vector3.up, hit.normal).eulerAngles.y == 180)
                playerGravity.y = 0;
        }
        private void Update()
        {
            if (photonView.IsMine)
            {
                // MovePlayer runs before GroundControl, so IsGrounded inside MovePlayer reflects
                // the previous frame's ground state.
                MovePlayer();
                GroundControl();

                if (controlsEnabled)
                    RotatePlayer();
            }
        }
        private void OnDestroy()
        {
            // Only the owning client removes the networked object for everyone.
            if (!photonView.IsMine)
                return;

            localPlayerInstance = null;

            PhotonNetwork.Destroy(gameObject);
        }

        //HELLPERS

        private void MovePlayer()
        {
            //I input vanno cmq gestiti su android?! infatti non li blocco
            if (!controlsEnabled && IsGrounded())
                return;

            // With controls off, the player still moves while airborne so a jump or fall can
            // finish; only a grounded, disabled player is frozen. Frame time is capped at 0.1 s,
            // so a 0.25 s hitch moves the player as if 0.1 s had passed, which limits the distance
            // covered in one step.
            float elapsedTime = Time.deltaTime > 0.1f ? 0.1f : Time.deltaTime;

            groundedPlayer = playerController.isGrounded;
            // Only a downward speed is cleared on landing. An upward speed from a jump in progress
            // is kept.
            if (groundedPlayer && playerGravity.y < 0)
                playerGravity.y = 0f;

            Vector3 move = new Vector3(inputPlayerMovement.x, 0, inputPlayerMovement.y);
            // Camera forward and right are flattened but not renormalised, so when the camera is
            // pitched, its forward axis contributes less horizontal speed.
            move = (cameraTransform.forward * move.z + cameraTransform.right * move.x);
            move.y = 0f;

            // The result is a distance for this frame. For example, 2 units/s times 1/60 s gives
            // about 0.033 units, or about 0.083 while running.
            move *= elapsedTime * (playerSpeed + (inputActions.Player.Run.ReadValue<float>() == 1 ? runSpeedIncrement : 0));

            // This smoothing does not depend on frame rate: 0.5^(dt*15) halves the remaining gap
            // every 1/15 s. At 60 fps the factor is about 0.16, so the velocity covers about 16%
            // of the way to its target each frame.
            float lerpModifier = 1f - Mathf.Pow(0.5f, elapsedTime * 15);
            playerVelocity = Vector3.Lerp(playerVelocity, move, lerpModifier);
            playerController.Move(playerVelocity);

            if (jumpTrigger)
            {
                // Adds an upward speed of sqrt(jumpHeight * g). With 5 and 9.81 that is about 7.0
                // units/s, and it is applied only once because the trigger is then cleared.
                playerGravity.y += Mathf.Sqrt(jumpHeight * -gravityValue);
                jumpTrigger = false;
            }

            // playerGravity accumulates in units per second and is then scaled by the frame time
            // for the second Move call.
            playerGravity.y += gravityValue * elapsedTime;
            playerController.Move(playerGravity * elapsedTime);
        }
        private void RotatePlayer()
        {
            // Rotate is read every frame as a per-frame delta and scaled by cameraSensitivity. Y
            // is inverted unless invertControlsY is set.
            Vector2 rotation = inputActions.Player.Rotate.ReadValue<Vector2>();

            //calcola la nuova rotazione dal singolo frame
            float xRotation = rotation.x * cameraSensitivity * (invertControlsX ? -1 : 1);
            float yRotation = rotation.y * cameraSensitivity * (invertControlsY ? 1 : -1);

            //sommo la rotazione di quest'ultimo frame con quella passata
            yaw += xRotation;
            pitch += yRotation;

            //check up/down camera range
            if (pitch > 360)
                pitch -= 360;

            // A negative pitch wraps around, so -5 becomes 355 and the range checks below work on
            // a single 0..360 scale.
            if (pitch < 0)
                pitch = 360 + pitch;

            // Values in (60,180] become 60 and values in [180,280) become 280, so the camera tilts
            // at most 60 degrees down and 80 up. For example, a pitch of 350 with a -75 step gives
            // 275, which is clamped to 280.
            if (pitch > 60 && pitch <= 180)
                pitch = 60;
            else if (pitch < 280 && pitch >= 180)
                pitch = 280;

            // rotazione
            cameraTransform.localRotation = Quaternion.Slerp(cameraTransform.localRotation, Quaternion.Euler(pitch, yaw, 0.0f), rotationSmoothness);
        }

        public void ToggleControls(bool enable)
        {
            // While an interaction is active, a request to enable controls becomes a disable, and
            // the gamepad stick drives the mouse cursor instead.
            if (enable && InteractionManager.interactionActive)
            {
                enable = false;
                inputActions.UI.GamepadPointer.started += OnGamepadCursorStartMove;
                inputActions.UI.GamepadPointer.performed += OnGamepadCursorMove;
                inputActions.UI.GamepadPointer.canceled += OnGamepadCursorMove;
            }
            else if (enable)
            {
                // Re-reads yaw and pitch from the camera so that view control resumes from
                // wherever the camera ended up.
                yaw = cameraTransform.localRotation.eulerAngles.y;
                pitch = cameraTransform.localRotation.eulerAngles.x;
                inputActions.UI.GamepadPointer.started -= OnGamepadCursorStartMove;
                inputActions.UI.GamepadPointer.performed -= OnGamepadCursorMove;
                inputActions.UI.GamepadPointer.canceled -= OnGamepadCursorMove;
                Cursor.lockState = CursorLockMode.Locked;
                Cursor.visible = false;
            }
            else
            {
                // Disabling controls frees and shows the cursor.
                Cursor.lockState = CursorLockMode.None;
                Cursor.visible = true;
            }

            // Stored last, so the value reflects any override made above.
            controlsEnabled = enable;
        }

        //AVATAR

        private void LoadAvatar(string remoteUrl = null)
        {
            // SetAvatarTransform runs from the loader's callback with the same URL, and that URL
            // tells it whether this is a remote copy.
            AvatarLoaderUtility.LoadLodAvatar(templateAvatar, remoteUrl, (avatar) =>
            {
                SetAvatarTransform(remoteUrl, avatar);
            }, false, 0);
        }

        private void SetAvatarTransform(string remoteUrl, GameObject avatar)
        {
            try
            {
                // The fixed offset and identity rotation place the model relative to the player
                // root.
                avatar.transform.SetParent(transform);
                avatar.transform.localPosition = new Vector3(0f, 0.049f, 0f);
                avatar.transform.localRotation = Quaternion.identity;

                mainAvatarTrans = avatar.transform;

                if (remoteUrl != null)
                {
                    // Remote copies only: the FakeCamera child moves under the player to the
                    // camera offset. If that child is missing, this throws and ends in the catch
                    // block.
                    var fakeCamera = mainAvatarTrans.Find("FakeCamera");
                    fakeCamera.SetParent(transform);
                    fakeCamera.position = cameraOffsetTransform.position;
                    fakeCamera.rotation = cameraOffsetTransform.rotation;

                    // Adds eye animation and a voice handler that reads from the Speaker's
                    // AudioSource. It then removes the AudioSource on the avatar object itself, so
                    // the Speaker's source is the one in use.
                    avatar.AddComponent<EyeAnimationHandler>();
                    var voiceHandler = avatar.AddComponent<VoiceHandler>();

                    voiceHandler.AudioProvider = AudioProviderType.AudioClip;
                    voiceHandler.AudioSource = GetComponentInChildren<Speaker>().GetComponent<AudioSource>();
                    Destroy(voiceHandler.GetComponent<AudioSource>());
                }

                StartCoroutine(_avatarAnimatorManager.LoadAnimator());
            }
            catch (Exception ex)
            {
                // Any failure is logged and the partly configured avatar is destroyed.
                Debug.LogError(ex);
                Destroy(avatar);
            }
        }

        //MICROPHONE

        private void SetMicOnOffValue(bool state)
        {
            // Mirrors the transmit state. VoiceManager.OnRecTransmitChange feeds it for the owner,
            // and the nameplate callback feeds it for remote copies.
            micOnOffState = state;
        }

        private void SetMicrophoneNetwork(bool state)
        {
            if (!forceMicMuteState)
            {
                // Requests are ignored while the mic is locked and in scenes with build index 0 or
                // 1. An index of -1, which Unity reports for scenes outside the build list, is
                // allowed.
                int sceneIndex = SceneManager.GetActiveScene().buildIndex;

                if (sceneIndex > 1 || sceneIndex == -1)
                {
                    VoiceManager.OnRecTransmitChange?.Invoke(state);
                    NetworkCommunication.SendSpeakerSwitch(state, photonView);
                }
            }
        }

        public MicrophoneStates micState
        {
            get
            {
                // A lock outranks the on/off switch: a locked mic reports Lock even when
                // micOnOffState is true.
                if (forceMicMuteState)
                    return MicrophoneStates.Lock;

                if (micOnOffState == false)
                    return MicrophoneStates.Mute;
                else
                    return MicrophoneStates.Unmute;
            }
        }

        //data la complessità di quest'ultimo, invio a tutti lo stato di mio microfono
        //acceso/spento (info in micOnOffState) quando cambia, in modo che ognuno tenga
        //aggiornato lo stato locale del mio microfono, così da poterlo visualizzare
        private bool micOnOffState;

        //indica lo stato del microfono attivato dall'host
        //true indica che il microfono è forzatamente spento
        private bool _forceMicMuteState = false;

        public bool forceMicMuteState
        {
            get { return _forceMicMuteState; }
            set
            {
                // Every client stores the value. Only the owner also raises OnMicLockUnLock, which
                // SetLocalMicLockInfo saves and VoiceUIManager shows, and sends the value to
                // others.
                _forceMicMuteState = value;
                if (photonView.IsMine)
                {
                    VoiceManager.OnMicLockUnLock?.Invoke(value);
                    NetworkCommunication.SendForceMuteUnmute(value, photonView);
                    // Locking while transmitting also stops local transmission and tells others
                    // the mic is off. Unlocking leaves the mic off.
                    if (value && voiceManagerRecorder.TransmitEnabled)
                    {
                        VoiceManager.OnRecTransmitChange?.Invoke(false);
                        NetworkCommunication.SendSpeakerSwitch(false, photonView);
                    }
                }
            }
        }

        private void SetLocalMicLockInfo(bool value)
        {
            NetworkCommunication.SetLocalClientMicLockSwitch(value);
        }

        //INPUT

        //GAMEPAD

        private void OnGamepadCursorStartMove(InputAction.CallbackContext context)
        {
            // The started event begins one coroutine that moves the cursor. The performed and
            // canceled events only update the vector that coroutine reads, and a cancel reads
            // zero, which ends the loop.
            gamepadPointerMovement = context.ReadValue<Vector2>();
            StartCoroutine(MoveGamepadPointer());
        }
        private void OnGamepadCursorMove(InputAction.CallbackContext context)
        {
            gamepadPointerMovement = context.ReadValue<Vector2>();
        }
        private IEnumerator MoveGamepadPointer()
        {
            while (gamepadPointerMovement != Vector2.zero)
            {
                // Adds the stick vector to the mouse position once per frame, so cursor speed is
                // measured in pixels per frame.
                UnityEngine.InputSystem.Mouse.current.WarpCursorPosition(UnityEngine.InputSystem.Mouse.current.position.ReadValue() + gamepadPointerMovement);
                yield return null;
            }
        }

        //ACTIONS INPUT

        public void OnPlayerJump(InputAction.CallbackContext context)
        {
            if (controlsEnabled && IsGrounded())
            {
                // Only sets a flag; the next MovePlayer call applies the impulse. Thanks to the
                // grace period in IsGrounded, a jump still works just after leaving an edge.
                jumpTrigger = true;
            }
        }

        private void OnPlayerStopMove(InputAction.CallbackContext context)
        {
            inputPlayerMovement = Vector2.zero;
        }
        private void OnPlayerMove(InputAction.CallbackContext context)
        {
            if (controlsEnabled)
            {
                // Input that arrives while controls are off is recorded as zero.
                inputPlayerMovement = context.ReadValue<Vector2>();
            }
            else
            {
                inputPlayerMovement = Vector2.zero;
            }
        }

        public void OnChatOpen(InputAction.CallbackContext context)
        {
            // Disables controls first so the cursor is freed before the chat opens. Nothing
            // happens if the chat is already open or controls are off.
            if (!ChatManager.isOpen && controlsEnabled)
            {
                ToggleControls(false);
                ChatManager.OnChatEnter?.Invoke();
            }
        }
        public void OnTutorialPanelSwitch(InputAction.CallbackContext context)
        {
            if (InGameMenu.isTutorialPanelOpen)
            {
                InGameMenu.OnTutorialPanelExit?.Invoke();
            }
            else
            {
                InGameMenu.OnTutorialPanelEnter?.Invoke();
            }
        }

        public virtual void OnChatCloseOpenMenu(InputAction.CallbackContext context)
        {
            if (InGameMenu.isMenuOpen)
                InGameMenu.OnMenuExit?.Invoke();
            else
                InGameMenu.OnMenuEnter?.Invoke();
        }

        public void OnChatSend(InputAction.CallbackContext context)
        {

        }

        public void OnSpeakerSwitch(InputAction.CallbackContext context)
        {
            // Flips the mic relative to the recorder's actual transmit state, still subject to the
            // lock and scene checks in SetMicrophoneNetwork.
            if (context.performed)
                SetMicrophoneNetwork(!voiceManagerRecorder.TransmitEnabled);
        }
        protected virtual void OnTriggerInteraction(InputAction.CallbackContext context)
        {
            // Interactions are blocked while the in-game menu is open.
            if (photonView.IsMine && !InGameMenu.isMenuOpen)
                InteractionManager.ButtonPressed();
        }
        [PunRPC]
        protected virtual void UpdateSpeakerSwitch(bool state)
        {
            // On the owner, this applies the state to its own recorder through VoiceManager. On a
            // remote copy, it updates the nameplate icon and, through the subscribed
            // SetMicOnOffValue, micOnOffState.
            if (photonView.IsMine)
                VoiceManager.OnRecTransmitChange?.Invoke(state);
            else
                GetComponentInChildren<PlayerUIManager>().OnPlayerMicSwitch?.Invoke(state);
        }
        [PunRPC]
        protected virtual void ReceiveStreamData(byte[] bytes, PhotonMessageInfo info)
        {

        }
        [PunRPC]
        public virtual void SendOculusUserID(string id, bool oculusUser, PhotonMessageInfo info)
        {
        }
        /// <summary>
        /// Applies received armature data to the loaded avatar. mainAvatarTrans is still null if
        /// the data arrives before loading finishes.
        /// </summary>
        [PunRPC]
        public void ReceiveAvatarArmatureData(Byte[] data)
        {
            //armature
            AvatarLoaderUtility.ApplyArmatureDataJson(data, mainAvatarTrans);
        }
        [PunRPC]
        public void ReceiveArmatureState(Quaternion headRotation, PhotonMessageInfo info)
        {
            _avatarAnimatorManager.SetHeadRotation(headRotation);
        }
        [PunRPC]
        public void ReceiveAnimatorTrigger(string triggerName)
        {
            playerAnimator.SetTrigger(triggerName);
        }
        [PunRPC]
        public void ReceiveForceMuteUnmute(bool state)
        {
            // Goes through the property, so on the owning client the lock is re-announced to
            // others and transmission stops when locking.
            forceMicMuteState = state;
        }

        //HELPER PER CONTROLLARE SE IL PLAYER E' A TERRA

        public bool IsGrounded()
        {
            // Stays true until airborne time reaches groundedTimeMax. With 0.1, a player who
            // walked off a ledge 0.05 s ago can still jump, but at 0.1 s they cannot.
            return !(lastGroundedTime >= groundedTimeMax);
        }

        private void GroundControl()
        {
            if (playerController.isGrounded)
            {
                // Resets on ground contact; otherwise it adds the raw frame time, which has no 0.1
                // s cap here, unlike MovePlayer.
                lastGroundedTime = 0;
            }
            else
            {
                //coyote effect
                lastGroundedTime += Time.deltaTime;
            }
        }

        //VIEW MODES

        private enum ViewModes
        {
            fps,
            tps
        }

        public static Player localPlayerInstance
        {
            get
            {
                // Falls back to the Player above the main camera, which PlayerSpawner parents
                // under the local player. GetComponentInParent returns null when no Player is
                // found.
                if (_localPlayerInstance != null)
                {
                    return _localPlayerInstance;
                }
                return Camera.main.GetComponentInParent<Player>();
            }
            private set { _localPlayerInstance = value; }
        }

        private static Player _localPlayerInstance;
    }
}
