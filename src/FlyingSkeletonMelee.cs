/*
 * Melee variant: in its flying state it chases through FlyingObject until the player is close and
 * roughly level. It then stops pathing, faces the player and backs off slightly. An attack fires
 * when the player is within attackDistance and the cooldown has run out. The weapon collider turns
 * on partway into the Attack animation and off again once that animation ends.
 */
using UnityEngine;

public class FlyingSkeletonMelee : FlyingSkeletonMachine
{
    public int attackDistance = 6;

    public Transform head;

    public float timeToAttack = 4;

    /// <summary>
    /// Time left until the next attack; it starts at 1.5 seconds and Attack resets it to
    /// timeToAttack.
    /// </summary>
    private float timeToAttackNow = 1.5f;

    public Collider2D weaponCollider2D;

    /// <summary>
    /// Set when the player is within 6 units and within 1 unit vertically, and cleared when the
    /// horizontal gap exceeds 5; while set, pathfinding is switched off.
    /// </summary>
    private bool toInCloseRange;

    protected override void Start()
    {
        base.Start();
        weaponCollider2D.enabled = false;
        AddState(new StateFlying(this));
        nextState = typeof(StateFlying);
        LifeFunctions(false);
    }

    /// <summary>
    /// Raised by Attack so the weapon collider is enabled once per attack animation.
    /// </summary>
    private bool enableCollider;

    private void Attack()
    {
        animator.SetTrigger("Attack");
        timeToAttackNow = timeToAttack;
        enableCollider = true;
    }

    public class StateFlying : State<FlyingSkeletonMachine>
    {
        private readonly FlyingSkeletonMelee flyingSkeletonMachine;

        public StateFlying(StateMachineComponent machine) : base(machine)
        {
            flyingSkeletonMachine = (FlyingSkeletonMelee) machine;
        }

        public override void OnEnter(State previousState)
        {
            machine.LifeFunctions(true);
            machine.animator.SetTrigger("Show");
        }

        public override void Update()
        {
            base.Update();
            var animatorStateInfo = machine.animator.GetCurrentAnimatorStateInfo(0);
            // Flipping and movement-based facing run only in the Idle animation state, so Show and
            // Attack keep their current facing.
            flyingSkeletonMachine.flyingObject.flippableObject.enabled = animatorStateInfo.IsName("Idle");
            flyingSkeletonMachine.flyingObject.flipToMovementDirection = animatorStateInfo.IsName("Idle");
            if (!animatorStateInfo.IsName("Attack"))
            {
                ShootingObject.HeadRotation(flyingSkeletonMachine.head, machine.player.transform);

                // The flag is only re-evaluated within 6 units; outside that range it keeps its
                // previous value until the horizontal check below clears it.
                if (GameplayTools.CheckPlayerInRange(machine.transform, 6, machine.player))
                {
                    flyingSkeletonMachine.toInCloseRange = true;
                    if (Mathf.Abs(machine.player.GetComponent<Collider2D>().bounds.center.y - machine.transform.position.y) > 1f)
                    {
                        flyingSkeletonMachine.toInCloseRange = false;
                    }
                }
                if (GameplayTools.CheckPlayerInRange(machine.transform, 4, machine.player))
                {
                    // Inside 4 units the enemy drifts away from the player, mostly horizontally.
                    machine.StepBack(0.08f, 0.01f);
                }
                // The chained assignment enables or disables the agent and FlyingObject together.
                machine.flyingObject.agent.enabled =
                    machine.flyingObject.enabled = !flyingSkeletonMachine.toInCloseRange;
                if (!machine.flyingObject.enabled)
                {
                    machine.flyingObject.flippableObject.FlipToPlayer();
                    machine.flyingObject.agent.Stop();
                }

                // Clearing here takes effect on the next frame, since the agent and FlyingObject
                // were already set for this one.
                if (Mathf.Abs(machine.player.GetComponent<Collider2D>().bounds.center.x - machine.transform.position.x) > 5f)
                {
                    flyingSkeletonMachine.toInCloseRange = false;
                }

                // The cooldown only ticks while no attack fires, and not at all during the Attack
                // animation, because that branch is skipped.
                if (GameplayTools.CheckPlayerInRange(machine.transform, flyingSkeletonMachine.attackDistance, machine.player) &&
                    flyingSkeletonMachine.timeToAttackNow <= 0)
                {
                    flyingSkeletonMachine.Attack();
                }
                else
                {
                    flyingSkeletonMachine.timeToAttackNow -= Time.deltaTime;
                }
                // Outside the Attack animation the weapon collider is always off.
                flyingSkeletonMachine.weaponCollider2D.enabled = false;
            }
            else
            {
                // The collider turns on once the attack animation is 20% through, and only once
                // per Attack call.
                if (flyingSkeletonMachine.enableCollider && animatorStateInfo.normalizedTime > 0.2f)
                {
                    flyingSkeletonMachine.weaponCollider2D.enabled = true;
                    flyingSkeletonMachine.enableCollider = false;
                }
            }
        }
    }
}
