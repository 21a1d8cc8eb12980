/*
 * Drives a flying enemy through a PolyNavAgent: each frame Update decides whether to chase the
 * player or fall back to idle behaviour, then sets the agent's destination and mass. A chase
 * starts when the player is inside a sight radius shrunk by an inventory modifier and in clear
 * view, after recent damage, or when forced. Once chasing, it continues past walls while the
 * player stays within the follow radius. Idle behaviour either returns to the start position or
 * wanders between random exploration points kept away from level entrances. Freezing can switch
 * the body to gravity so the object drops.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof (PolyNavAgent))]
public class FlyingObject : MonoBehaviour, IOnDamage, IDisableOnFreeze, IOnChangeIsFrozen
{
    public bool flipToMovementDirection = true;
    private Vector3 initialPosition;

    [HideInInspector] public PolyNavAgent agent;
    private PlatformerCharacter2D player;

    [HideInInspector] public FlippableObject flippableObject;

    public float seePlayerRadius = 30f;
    public float followPlayerRadius = 15f;
    public float minimumPlayerDistance = 3f;
    public float rotateToDirectionFactor;

    public int idleMass = 20;
    public int activeMass = 200;

    private Animator animator;
    private bool isFollowingPlayer;
    private List<Vector3> entrancesPositions = new List<Vector3>();

    public ParticleSystem particleOnSee;
    public Transform particleOnSeeTransform;

    /// <summary>
    /// Counts down in Update; while it is positive (OnDamage sets it to 7 seconds), the object
    /// chases the player regardless of distance or line of sight.
    /// </summary>
    private float damageTakenTime;

    public bool fallIfFrozen = true;

    public IdleBehaviourType idleBehaviourType;

    /// <summary>
    /// Wander target in Explore mode; reset to the current position when chasing stops or when it
    /// lands within 6 units of an entrance.
    /// </summary>
    private Vector3 explorationPoint;
    private Vector3 previousExplorationPoint;

    public enum IdleBehaviourType
    {
        ReturnToInitialPosition,
        Explore
    }

    private World world;

    private Rigidbody2D thisRigidbody;

    public bool alwaysGoToPlayer;

    /// <summary>
    /// Captured in Awake so Update only overrides alwaysGoToPlayer on objects that started with it
    /// set.
    /// </summary>
    private bool initalAlwaysGoToPlayerValue;

    internal HitKnockback hitKnockback;

    void Awake()
    {
        initalAlwaysGoToPlayerValue = alwaysGoToPlayer;
        flippableObject = GetComponent<FlippableObject>();
        animator = GetComponentInChildren<Animator>();
        thisRigidbody = GetComponent<Rigidbody2D>();
        agent = GetComponent<PolyNavAgent>();
        agent.closerPointOnInvalid = true;
        hitKnockback = gameObject.AddComponent<HitKnockback>();
    }


    void Start()
    {
        initialPosition = transform.position;

        player = GameData.FindInstance().sessionData.player;
        // Exploration starts from the spawn point, so the first random candidate lies 10 units
        // from it.
        previousExplorationPoint = explorationPoint = transform.position;
        world = World.FindInstance();
    }

    public void OnChangeIsFrozen(bool value)
    {
        // A frozen object with fallIfFrozen gets gravity and a dynamic body so it drops; any other
        // case restores a kinematic body with no gravity.
        if (value && fallIfFrozen)
        {
            thisRigidbody.gravityScale = 7f;
            thisRigidbody.isKinematic = false;
        }
        else
        {
            thisRigidbody.gravityScale = 0;
            thisRigidbody.isKinematic = true;
        }
    }


    void Update()
    {
        // When forced chasing was set initially, it is turned off while the inventory modifier at
        // index 79 is at least 1, and back on otherwise.
        if (initalAlwaysGoToPlayerValue)
        {
            alwaysGoToPlayer = GameData.FindInstance().sessionData.inventory.modifiers[79] >= 1
                                   ? false
                                   : true;
        }

        thisRigidbody.isKinematic = true;

        if (flippableObject)
        {
            // Only a non-zero horizontal direction flips the sprite, so vertical or stopped
            // movement keeps the last facing.
            if (agent.movingDirection.x != 0 && flipToMovementDirection)
            {
                flippableObject.SetFacingRight(agent.movingDirection.x >= 0);
            }
            RotateTowardsDirection(agent.movingDirection);
        }

        damageTakenTime -= Time.deltaTime;

        float distanceToPlayer = (player.transform.position - transform.position).magnitude;

        bool wasFollowingPlayer = isFollowingPlayer;
        // The sight radius shrinks by one percent per point of modifier 79; for example, 30 with a
        // value of 20 gives 30*(1-0.2) = 24 units.
        if (distanceToPlayer < seePlayerRadius*(1 - GameData.FindInstance().sessionData.inventory.modifiers[79]*.01f)
            || damageTakenTime > 0
            || alwaysGoToPlayer)
        {
            // Line-of-sight check from this object to the player; a hit transform means something
            // blocks the view.
            var hit = CommonTools.RaycastFromTo(transform.position, player.transform.position,
                                                1);
            // Chase if the view is clear, or if already chasing inside followPlayerRadius, or
            // after damage, or when forced; a blocked view alone never starts a chase.
            if (hit.transform == null || distanceToPlayer < followPlayerRadius && isFollowingPlayer
                || damageTakenTime > 0 || alwaysGoToPlayer)
            {
                // Hold position once within minimumPlayerDistance with a clear view; with a
                // blocked view it keeps pathing to the player even when close.
                if (distanceToPlayer > minimumPlayerDistance || hit.transform != null)
                {
                    agent.SetDestination(CommonTools.ToVector2(player.transform.position));
                }
                else
                {
                    agent.SetDestination(CommonTools.ToVector2(transform.position));
                }

                // The particle spawns only on the frame a chase starts.
                if (!isFollowingPlayer && particleOnSee)
                {
                    Instantiate(particleOnSee, particleOnSeeTransform.position, particleOnSeeTransform.rotation);
                }

                isFollowingPlayer = true;
            }
            else
            {
                IdleBehaviour();
                isFollowingPlayer = false;
            }
        }
        else
        {
            IdleBehaviour();
            isFollowingPlayer = false;
        }

        // When a chase ends, exploring resumes from the current spot instead of heading back to
        // the old exploration point.
        if (!isFollowingPlayer && wasFollowingPlayer)
        {
            explorationPoint = transform.position;
        }

        agent.mass = isFollowingPlayer ? activeMass : idleMass;
    }

    private void IdleBehaviour()
    {
        if (idleBehaviourType == IdleBehaviourType.ReturnToInitialPosition)
        {
            agent.SetDestination(CommonTools.ToVector2(initialPosition));
        }

        if (idleBehaviourType == IdleBehaviourType.Explore)
        {
            // Beyond 3 units it keeps heading to the point; if the agent's goal differs from the
            // point after SetDestination, the point is replaced. Within 3 units the point counts
            // as reached and a new one is chosen.
            if ((explorationPoint - transform.position).magnitude > 3f)
            {
                agent.SetDestination(CommonTools.ToVector2(explorationPoint));
                if (agent.primeGoal != CommonTools.ToVector2(explorationPoint))
                {
                    ChooseExplorationPoint();
                }
            }
            else
            {
                ChooseExplorationPoint();
            }
        }
    }

    private void ChooseExplorationPoint()
    {
        const float countDif = 10;
        // The random sample is normalized, so the candidate lies exactly 10 units from the current
        // exploration point.
        Vector3 candidatePosition = CommonTools.ToVector3(Random.insideUnitCircle).normalized*countDif + explorationPoint;
        RaycastHit2D raycastHit2D = CommonTools.RaycastFromTo(transform.position, candidatePosition,
                                                              1);
        // The candidate is accepted only if nothing blocks a ray from the object to it; otherwise
        // the old point stays and a new candidate is tried on a later call.
        if (!raycastHit2D.collider)
        {
            explorationPoint = candidatePosition;
        }

        // A point within 6 units of any entrance is reset to the current position, which
        // IdleBehaviour then sees as reached and replaces on the next frame.
        for (int i = 0; i < world.currentLevel.description.entrancesPositions.Count; i++)
        {
            if ((CommonTools.ToVector3(world.currentLevel.description.entrancesPositions[i]) - explorationPoint).magnitude < 6)
            {
                explorationPoint = transform.position;
            }
        }
    }

    public void RotateTowardsDirection(Vector2 direction)
    {
        // A zero direction normalizes to zero and Atan2 gives angle 0, so a stopped object is
        // drawn level.
        direction.Normalize();
        float targetAngle = Mathf.Atan2(direction.y, direction.x);
        // A left-facing sprite is mirrored, so the angle is shifted by pi; for example, moving
        // straight left (pi) becomes 0. An angle of exactly 0 is left unchanged.
        if (!flippableObject.facingRight)
        {
            if (targetAngle != 0)
            {
                targetAngle -= Mathf.PI;
            }
        }

        // Wraps the shifted angle back into range; for example, down-left at -3π/4 becomes -7π/4
        // and then π/4.
        if (targetAngle < -Mathf.PI)
        {
            targetAngle += 2f*Mathf.PI;
        }

        // Scales the tilt: 0 keeps the body upright and 1 turns it fully along the movement
        // direction.
        targetAngle *= rotateToDirectionFactor;

        animator.transform.rotation = Quaternion.AngleAxis(Mathf.Rad2Deg * targetAngle,
                                                                       new Vector3(0, 0, 1)); 
    }

    public void OnDamage()
    {
        damageTakenTime = 7;
    }
}
