/*
 * Moves a humanoid NPC with a NavMeshAgent that only plans the path. The agent does not move the
 * transform; Update turns its next position into local velocities for the Animator, and
 * OnAnimatorMove places and turns the character. canMove gates outside steering:
 * SetNewAgentPosition is ignored after LockOnPosition or BackToHome until UnlockMovement is
 * called. A look-at lock decides where the head and idle turning aim. Other scripts reach the
 * component through the static Instance, which the latest Awake sets.
 */
using System.Threading.Tasks;
using UnityEngine;

[RequireComponent(typeof(UnityEngine.AI.NavMeshAgent))]
[RequireComponent(typeof(Animator))]
public class LocomotionSimpleAgent : MonoBehaviour
{
    public static LocomotionSimpleAgent Instance;

    UnityEngine.AI.NavMeshAgent agent;
    Animator anim;
    Vector2 smoothDeltaPosition = Vector2.zero;
    Vector2 velocity = Vector2.zero;
    NavAgentLookAt navAgentLookAt;

    /// <summary>
    /// Agent stopping distance captured in Start; LockOnPosition sets it to 0 and UnlockMovement
    /// restores it.
    /// </summary>
    float stoppingDistance;

    [Tooltip("Character will stay still while is trying to rotate")]
    [SerializeField] private float noMoveTurnRotationThreshold = 20f;

    Transform lookAtTransform;

    bool canMove;

    Transform homeForwardAvatarTransform;
    Vector3 homePosition;

    void Awake()
    {
        Instance = this;
    }

    // Start is called before the first frame update
    void Start()
    {
        anim = GetComponent<Animator>();
        agent = GetComponent<UnityEngine.AI.NavMeshAgent>();
        navAgentLookAt = GetComponent<NavAgentLookAt>();
        // Position and rotation are applied in OnAnimatorMove instead of by the agent.
        agent.updatePosition = false;
        agent.updateRotation = false;

        stoppingDistance = agent.stoppingDistance;

        homePosition = transform.position;

        BackToHome();
    }
    
    private void OnDisable()
    {
        anim.SetFloat("HeadBodyDelta", 0);
    }

    /// <summary>
    /// When locked and within 0.05 m of the target, the agent is halted. Inside stoppingDistance +
    /// radius + 2 m, any speed above half is eased 10% per step toward half speed: stopping
    /// distance 1 and radius 0.5 give a 3.5 m zone, and speed 4 is eased toward 2. Farther out,
    /// velocity is eased toward the desired velocity.
    /// </summary>
    void FixedUpdate()
    {
        // Stop if destination reached
        if (!canMove && agent.remainingDistance < 0.05f)
        {
            agent.velocity = Vector3.zero;
            return;
        }
        
        // Speed lerp
        if (agent.remainingDistance < agent.stoppingDistance + agent.radius + 2f)
        {
            if (agent.velocity.magnitude > agent.speed / 2f)
            {
                agent.velocity = Vector3.Lerp(agent.velocity, Vector3.ClampMagnitude(agent.velocity, agent.speed / 2f), 0.1f);
                return;
            }
        }
        else
        {
            agent.velocity = Vector3.Lerp(agent.velocity, agent.desiredVelocity, 0.1f);
        }
    }

    // Update is called once per frame
    void Update()
    {
        Vector3 worldDeltaPosition = agent.nextPosition - transform.position;
        float deltaX = Vector3.Dot(transform.right, worldDeltaPosition);
        float deltaY = Vector3.Dot(transform.forward, worldDeltaPosition);
        Vector2 deltaPosition = new Vector2(deltaX, deltaY);
        
        // The smoothing factor is deltaTime/0.15 capped at 1, about 0.11 at 60 fps; the guard
        // below avoids dividing by a near-zero deltaTime.
        float smooth = Mathf.Min(1.0f, Time.deltaTime / 0.15f);
        smoothDeltaPosition = Vector2.Lerp(smoothDeltaPosition, deltaPosition, smooth);
           
        // Provide delta if enough time has passed since update
        if (Time.deltaTime > 1e-5f)
        {
            velocity = smoothDeltaPosition / Time.deltaTime;
        }
        
        anim.SetFloat("Movement", agent.velocity.magnitude / agent.speed);
        anim.SetFloat("SpeedX", Mathf.Abs(velocity.x));
        anim.SetFloat("SpeedY", Mathf.Abs(velocity.y));

        if (lookAtTransform == null)
        {
            navAgentLookAt.lookAtTargetPosition = agent.steeringTarget + transform.forward;
        }
        else
        {
            navAgentLookAt.lookAtTargetPosition = lookAtTransform.position;
        }


        // While walking, the head-body offset is zero; when standing, HeadBodyDelta gets the
        // signed yaw from the character's forward to the look target.
        if (velocity.magnitude > 0.1f)
        {
            anim.SetFloat("HeadBodyDelta", 0);
            return;
        }

        Vector3 direction;
        if (lookAtTransform == null)
        {
            direction = agent.steeringTarget + transform.forward - transform.position;
        }
        else
        {
            direction = lookAtTransform.position - transform.position;
        }

        float angle = Vector3.SignedAngle(direction.normalized, anim.transform.forward, Vector3.up);

        anim.SetFloat("HeadBodyDelta", angle);
    }

    /// <summary>
    /// While moving, turns 20% per call toward the travel direction; while standing, takes the
    /// animator's root rotation. The position always follows the agent.
    /// </summary>
    void OnAnimatorMove()
    {
        if (velocity.magnitude > 0.1f)
        {
            Vector3 newForward = (agent.nextPosition - transform.position).normalized;

            if (newForward != Vector3.zero)
            {
                transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(newForward), 0.2f);
            }
        }
        else
        {
            transform.rotation = anim.rootRotation;
        }
        transform.position = agent.nextPosition;
    }

    public void SetNewAgentPosition(Vector3 position)
    {
        if (!canMove)
            return;
        agent.destination = position;
    }

    /// <summary>
    /// Locks movement at once; 100 ms later, the continuation sets a zero stopping distance and the
    /// destination.
    /// </summary>
    public async void LockOnPosition(Vector3 position)
    {
        canMove = false;
        await Task.Delay(100);
        agent.stoppingDistance = 0;
        agent.destination = position;
    }

    public void UnlockMovement()
    {
        agent.stoppingDistance = stoppingDistance;
        canMove = true;
    }

    public void SetLockForLooking(Transform lookAtTransform)
    {
        this.lookAtTransform = lookAtTransform;
    }

    public void ReleaseLockForLooking()
    {
        lookAtTransform = null;
    }

    /// <summary>
    /// Walks to the position recorded in Start and looks at a marker one unit ahead of where the
    /// character first stood. The marker is created once, so the NPC ends up facing its starting
    /// direction.
    /// </summary>
    public void BackToHome()
    {
        LockOnPosition(homePosition);

        if (!homeForwardAvatarTransform)
        {
            // Instantiate new forward
            homeForwardAvatarTransform = new GameObject("Avatar forward").transform;
            homeForwardAvatarTransform.SetParent(transform.parent);

            homeForwardAvatarTransform.position = transform.position + transform.forward;
            homeForwardAvatarTransform.rotation =
                Quaternion.LookRotation(homeForwardAvatarTransform.position - transform.position);
        }
        
        SetLockForLooking(homeForwardAvatarTransform);
    }
}
