/*
 * Feeds an avatar's Animator from its movement and from a head reference transform, and sends the
 * head rotation over Photon. LoadAnimator waits frame by frame for a child Animator and then for
 * the head reference: the main camera for the owned avatar, or a FakeCamera object for a remote
 * one. Update and FixedUpdate do nothing until both exist. Update samples displacement at
 * intervals to estimate velocity. FixedUpdate turns that into local speed parameters, rotates the
 * body toward the head when moving forward, and for the owned avatar sends the head rotation on a
 * timer.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using UnityEngine.InputSystem;

namespace MetaversePack.Runtime
{
    public class AvatarAnimatorManager : MonoBehaviour
    {
        private Animator animator;
        private Vector3 lastPosition;
        private Transform head;
        private Transform cameraTrans;
        private Transform animatorTrans;
        private Player player;
        private PhotonView photonView;

        /// <summary>
        /// Seconds between head-rotation sends from the owned avatar, about 12.5 sends per second.
        /// </summary>
        private float maxTimerSend = 0.08f;

        private float timerSend;
        /// <summary>
        /// Seconds between the velocity samples taken in Update.
        /// </summary>
        private float timer = 0.07f;
        private float clock;
        private Vector3 velocity;

        private float movement;

        void Start()
        {
            // LoadAnimator runs at once up to its first yield, and its loop always yields before
            // it reads photonView, so photonView is assigned below in time.
            StartCoroutine(LoadAnimator());
            lastPosition = transform.position;
            player = GetComponent<Player>();
            photonView = GetComponent<PhotonView>();
        }

        private void OnEnable()
        {
            // Player is fetched here directly because OnEnable runs before Start assigns the
            // player field.
            GetComponent<Player>().inputActions.Player.Jump.performed += OnPlayerJump;
        }

        private void OnDisable()
        {
            GetComponent<Player>().inputActions.Player.Jump.performed -= OnPlayerJump;
        }

        private void Update()
        {
            if (!cameraTrans || !animatorTrans)
                return;

            movement = 0;

            clock += Time.deltaTime;

            if (clock > timer)
            {
                // Displacement over the sample window is divided by a fixed 0.015 instead of the
                // elapsed time. For example, moving 0.1 units gives a velocity of about 6.67 and a
                // Movement of 6.67/24 ≈ 0.28.
                velocity = (transform.position - lastPosition) / 0.015f;
                movement = velocity.magnitude / 24;
                lastPosition = transform.position;
                clock = 0;
            }
            else
            {
                // Between samples Movement keeps using the last velocity, so the parameter holds
                // steady.
                movement = velocity.magnitude / 24;
            }
        }

        void FixedUpdate()
        {
            if (!cameraTrans || !animatorTrans)
                return;

            // Projects velocity onto the animator's forward and right axes and reads their local
            // components, which gives signed forward and sideways speed.
            float velZ = animatorTrans.InverseTransformDirection(Vector3.Project(velocity, animatorTrans.forward)).z;
            float velX = animatorTrans.InverseTransformDirection(Vector3.Project(velocity, animatorTrans.right)).x;
            // Remote avatars blend 7.5% toward the new speed on each step, which smooths the jumpy
            // positions that arrive over the network. The parameters hold half the speed, so they
            // are doubled back before blending.
            if (!photonView.IsMine)
            {
                velZ = Mathf.Lerp(animator.GetFloat("SpeedY") * 2, velZ, .075f);
                velX = Mathf.Lerp(animator.GetFloat("SpeedX") * 2, velX, .075f);
            }
            animator.SetFloat("SpeedX", velX * 0.5f);
            animator.SetFloat("SpeedY", velZ * 0.5f);
            animator.SetFloat("Movement", movement);

            // Only forward speed above 0.75 turns the body toward the head's yaw, 15% of the way
            // on each step; when the local rotations already match, the yaw is set directly.
            if (velZ > 0.75f)
            {
                if (animatorTrans.localRotation != cameraTrans.localRotation)
                {
                    animatorTrans.localRotation = Quaternion.Slerp(animatorTrans.localRotation,
                        Quaternion.Euler(0, cameraTrans.localRotation.eulerAngles.y, 0), 0.15f);
                }
                else
                {
                    animatorTrans.localRotation = Quaternion.Euler(0, cameraTrans.localRotation.eulerAngles.y, 0);
                }
            }

            // HeadBodyDelta is the signed yaw angle, in degrees, from the flattened head forward
            // to the body forward; doubling the vector does not change the angle.
            Vector3 modCamera = cameraTrans.forward;
            modCamera.y = 0;
            modCamera = modCamera * 2;
            var deltaAngle = Vector3.SignedAngle(modCamera, animatorTrans.forward, Vector3.up);
            animator.SetFloat("HeadBodyDelta", deltaAngle);

            animator.SetBool("Grounded", player.IsGrounded());

            if (photonView.IsMine)
            {
                // Inside FixedUpdate, Time.deltaTime returns the fixed step, so the timer advances
                // by one step per physics tick.
                timerSend += Time.deltaTime;
                if (timerSend > maxTimerSend)
                {
                    timerSend = 0;
                    NetworkCommunication.SendArmatureState(
                        cameraTrans.rotation,
                        photonView);
                }
            }
        }

        public void SetHeadRotation(Quaternion rotation)
        {
            if (!cameraTrans)
                return;

            cameraTrans.rotation = rotation;
        }

        /// <summary>
        /// Scales horizontal look input by ±60, the camera sensitivity and 0.015. An x of 1 with
        /// sensitivity 1 gives a TurnAngle of 0.9, or -0.9 when the controls are inverted.
        /// </summary>
        void OnRotatePlayer(InputAction.CallbackContext context)
        {
            float angle = context.ReadValue<Vector2>().x *
                          (Player.invertControlsX ? -60 : 60) *
                          Player.cameraSensitivity * 0.015f;

            animator.SetFloat("TurnAngle", angle);
        }

        void ResetTurnAngle(InputAction.CallbackContext context)
        {
            animator.SetFloat("TurnAngle", 0);
        }

        void OnPlayerJump(InputAction.CallbackContext context)
        {
            animator.SetTrigger("Jump");
            NetworkCommunication.SendAnimatorTrigger("Jump");
        }

        public IEnumerator LoadAnimator()
        {
            while (!animator)
            {
                animator = GetComponentInChildren<Animator>();
                yield return null;
            }
            animatorTrans = animator.transform;

            if (photonView.IsMine)
            {
                while (!cameraTrans)
                {
                    cameraTrans = Camera.main ? Camera.main.transform : null;
                    yield return null;
                }
            }
            else
            {
                while (!cameraTrans)
                {
                    // A remote avatar looks for a child named FakeCamera under the Animator's
                    // parent, and retries each frame until it exists.
                    cameraTrans = animatorTrans.parent.Find("FakeCamera");
                    yield return null;
                }
            }
        }
    }
}
