using UnityEngine;

/// <summary>
/// Common base for the plant enemies: starts hidden and changes to the subclass's active state
/// given in nextState.
/// </summary>
public class SundewStateMachine : StateMachineComponent, IDisableOnFreeze, IOnDestroy
{
    //The center of the player
    [HideInInspector]
    public Transform playerCenterPoint;

    //The Animator from the head leaning toward the player
    public Animator headAnimator;
    //The parent Gameobject of headAnimator
    public Animator baseAnimator;
    //The base green plant with its head on top
    public Animator greenHeadAnimator;

    public FlippableObject flippableObject;
    public Transform rotatedTransform;
    public Collider2D damageCollider;

    //This object is to check whether the plant has received damage from the player
    public Collider2D hitCollider;

    //The distance from the players center point to the plant
    public float playerDistance;

    public ParticleSystem particleOnShow;

    //Defines how far the plant has to be away from the player so that it reacts
    public float reactionThreshold = 12;
    public float timeIdleUntilHides = 0.75f;
    public float viewDistance = 10;

    public bool isLockedDirection = false;
    public Direction direction;

    //Is used to change
    protected System.Type nextState;

    //The head of the enemy, used for raycasting to see weither the player is visible or not
    public Transform enemyHead;
    private GameObject player;

    //Used to determine what raycast will hit
    public LayerMask whatToHit;

    //The players center point is refered to this Vector3
    protected Vector3 targetOffset;

    //Used to retrieve the direction in which the plant should look
    [HideInInspector]
    public Vector3 directionVector;

    //A collider that is applied if the plant is standing on roots and the player attacks them. The plant will then hide immediatly
    public Collider2D rootsCollider;
    public bool rootsRecentlyAttacked = false;

    [HideInInspector]
    public InvisibleObject invisibleObject;

    public virtual void Start()
    {
        playerCenterPoint = CommonTools.FindInHierarchy(GameObject.FindGameObjectWithTag("Player").transform, "Player_CenterPoint");
        AddState(new StateHidden(this));
        hitCollider = GetComponent<Collider2D>();
        // Left or Right limits the head's turn angle; any other direction allows free flipping.
        isLockedDirection = direction == Direction.Left || direction == Direction.Right;
        invisibleObject = GetComponent<InvisibleObject>();
        if (rootsCollider) {
            rootsCollider.enabled = false;
        }
    }

    public virtual bool CanAttackPlayer()
    {
        // plant head: the center of the head is slightly farther away in the direction it leans. That is where the transform parent is.
        // We add a bit more if it's only going left/right:
        Vector3 plantHeadOffset = CommonTools.DirectionToVector3(direction) * 3f;
        if (isLockedDirection) {
            plantHeadOffset /= 3f;
        }
        playerDistance = (playerCenterPoint.position - (baseAnimator.transform.position + plantHeadOffset)).magnitude;

        // Modifier 79 shortens the reaction range by that percentage, e.g. 25 gives 0.75 times the
        // threshold.
        float hungerModifier = 1f - GameData.FindInstance().sessionData.inventory.modifiers[79] * 0.01f;

        if (playerDistance < reactionThreshold * hungerModifier)
        {
            // Attacks only when no collider on layer 1 lies between the head and the player.
            RaycastHit2D hit = CommonTools.RaycastFromTo(baseAnimator.transform.position + plantHeadOffset, playerCenterPoint.transform.position, (LayerMask) 1);
            if (hit.transform == null) {
                return true;
            }
            return false;
        }
        return false;
    }

    protected internal float TargetRotation()
    {

        // Aim point is the player center plus targetOffset, measured from one unit along the
        // plant's direction.
        directionVector = playerCenterPoint.transform.position + targetOffset - (rotatedTransform.transform.position + CommonTools.DirectionToVector3(direction));
        directionVector.Normalize();

        float targetRotation = Mathf.Atan2(directionVector.y, directionVector.x);

        // A left-facing plant is mirrored, so the angle is shifted by pi; the result is kept above
        // -pi.
        if (!flippableObject.facingRight && targetRotation != 0) {
            targetRotation -= Mathf.PI;
        }

        if (targetRotation < -Mathf.PI) {
            targetRotation += Mathf.PI * 2f;
        }

        return targetRotation;
    }

    protected internal bool IsSeeingPlayer()
    {

        Vector3 plantHead = enemyHead.position;
        RaycastHit2D hit = Physics2D.Raycast(plantHead, playerCenterPoint.position - plantHead, viewDistance, whatToHit);

        if (hit.collider != null) {
            if (hit.collider.tag == "Player") {
                return true;
            }
            return false;
        }
        return false;
    }

    protected internal float CalcPlayerDistance()
    {
        float distance = (playerCenterPoint.position - enemyHead.position).magnitude;
        return distance;
    }

    public class StateHidden : State<SundewStateMachine>
    {
        public StateHidden(StateMachineComponent machine) : base(machine)
        {

        }
        public override void Update()
        {
            machine.invisibleObject.isHidden = true;
            base.Update();
            //Disables the hit and attackcollider after the transition to prevent the plant from attacking the player if the player is behind it
            if (machine.TimeInActiveState > 0.5f) {
                machine.hitCollider.enabled = machine.damageCollider.enabled = false;
            }

            //Checks if the player is near enough and whether other cooldowns are active (attacks)
            if ((machine.CanAttackPlayer() && World.FindInstance().CanEnemiesAttack()) || machine.rootsRecentlyAttacked)
            {
                if (machine.rootsCollider) {
                    machine.rootsCollider.enabled = false;
                    machine.rootsRecentlyAttacked = false;
                }
                machine.headAnimator.SetTrigger("Show");
                machine.baseAnimator.SetTrigger("Show");
                machine.greenHeadAnimator.SetTrigger("Show");

                // ParticleSystem passed in, so Instantiate returns the particle copy at the plant
                // base.
                GameObject.Instantiate(machine.particleOnShow, machine.baseAnimator.transform.position, machine.baseAnimator.transform.rotation);

                Shift(machine.nextState);
            }
        }
    }

    public void OnDestroyCustom()
    {
        HeroStats.IncrementStat(HeroStats.StatsNames.SundewsKilled, 1);
    }
}
