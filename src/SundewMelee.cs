/*
 * Runs a melee sundew that comes out of hiding, turns its head toward the player and lunges. Start
 * adds the active state and sets it as the state the plant enters after hiding. While the head
 * animator is in Idle, the active state turns the head toward a target angle. It starts an attack
 * once the head is within five degrees of that angle and timeToAttack has run out. Damage,
 * entering the state and any non-Idle frame reset timeToAttack to half a second. If the player
 * stays out of reach with the head at rest, the plant hides again.
 */
using UnityEngine;

public class SundewMelee : SundewStateMachine, IOnDamage
{
    public override void Start()
    {
        base.Start();
        AddState(new StateActive(this));
        nextState = typeof(StateActive);
    }

    public override bool CanAttackPlayer() {
        bool playerSeen = base.CanAttackPlayer();
        if (!playerSeen) {
            return false;
        }
        // A plant locked to left or right ignores targets more than 81 degrees (about 1.41
        // radians) from its resting angle.
        if (isLockedDirection && Mathf.Abs(TargetRotation()) > 81f * Mathf.Deg2Rad) {
            return false;
        }
        return true;
    }

    public override void Update()
    {
        base.Update();
        // Flipping is skipped while the damage collider is on, so the plant keeps facing the same
        // way during a lunge.
        if (!isLockedDirection && !damageCollider.enabled) {
            flippableObject.FlipToPlayer();
        }
    }

    public void OnDamage() {
        // The active state counts this down and attacks only at zero, so each hit delays the next
        // lunge by half a second.
        timeToAttack = 0.5f;
    }

    private float timeToAttack = 0f;

    public class StateActive : State<SundewStateMachine> {

        public StateActive(StateMachineComponent machine) : base(machine) {}

        float directionLockTimeLeft = 0f;
        float timeNotAttacking = 0f;

        public override void OnEnter(State previousState)
        {
            base.OnEnter(previousState);
            timeNotAttacking = 0f;
            machine.headAnimator.SetBool("Hide", false);
            ((SundewMelee) machine).timeToAttack = 0.5f;
            machine.invisibleObject.isHidden = false;
        }

        public override void Update ()
        {
            base.Update();
            machine.invisibleObject.isHidden = false;
            if (machine.TimeInActiveState > 0.3f) {
                machine.hitCollider.enabled = true;
            }

            directionLockTimeLeft -= Time.deltaTime;
            ((SundewMelee) machine).timeToAttack -= Time.deltaTime;

            if (machine.headAnimator.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
            {
                if (!machine.isLockedDirection)
                {
                    machine.flippableObject.FlipToPlayer();
                }
                float targetRotation = machine.TargetRotation();

                bool canAttack = machine.CanAttackPlayer();
                // When the player is unreachable or closer than 3 units, the head aims back at 0.
                // This happens only after the 0.4-second lock from the last attack has expired.
                if (!canAttack || machine.playerDistance < 3f) {
                    if (directionLockTimeLeft < 0f) {
                        targetRotation = 0;
                    }
                }

                Vector3 angle;
                float angleZ;
                // ToAngleAxis gives a non-negative angle plus an axis. For a pure z rotation, axis
                // z is +1 or -1, so 30 degrees about (0,0,-1) becomes a signed -30.
                machine.rotatedTransform.transform.rotation.ToAngleAxis(out angleZ, out angle);
                angleZ *= angle.z;

                // At most 360 degrees per second. At 60 fps that is 6 degrees a frame, so a
                // 90-degree turn takes 15 frames.
                machine.rotatedTransform.transform.rotation = Quaternion.AngleAxis(
                    Mathf.MoveTowardsAngle(angleZ, targetRotation * Mathf.Rad2Deg, Time.deltaTime * 360f),
                    new Vector3(0f, 0f, 1f));

                if (canAttack && machine.headAnimator.GetCurrentAnimatorStateInfo(0).IsName("Idle")
                    && Mathf.Abs (Mathf.DeltaAngle(angleZ, targetRotation * Mathf.Rad2Deg)) < 5f
                    && ((SundewMelee) machine).timeToAttack <= 0f)
                {
                    machine.damageCollider.GetComponent<CheckPlayerTrigger>().damageVelocity = machine.directionVector *15f;

                    if (directionLockTimeLeft <= 0) {
                        directionLockTimeLeft = 0.4f;
                    }

                    // The collider is switched on only on the frame a new attack starts.
                    if (!machine.headAnimator.GetBool("AttackClose") && !machine.headAnimator.GetBool("Attack")) {
                        machine.damageCollider.enabled = true;
                    }

                    // Only a Left-facing plant within 3 units uses the close attack, which is why
                    // the else branch clears AttackClose only for Left.
                    if (machine.playerDistance < 3f && machine.direction == Direction.Left) {
                        machine.headAnimator.SetBool("AttackClose", true);
                    } else {
                        machine.headAnimator.SetBool("Attack", true);
                    }
                } else {
                    machine.headAnimator.SetBool("Attack", false);
                    if (machine.direction == Direction.Left) {
                        machine.headAnimator.SetBool("AttackClose", false);
                    }
                }

                // Hiding requires an angle of exactly zero and more than timeIdleUntilHides
                // seconds of this, then sets Hide, enables the roots collider and shifts to
                // StateHidden.
                if (!canAttack && angleZ == 0)
                {
                    timeNotAttacking += Time.deltaTime;
                    if (timeNotAttacking > machine.timeIdleUntilHides)
                    {
                        machine.headAnimator.SetBool("Hide", true);
                        if (machine.rootsCollider) {
                            machine.rootsCollider.enabled = true;
                        }
                        Shift(typeof(SundewStateMachine.StateHidden));
                    }
                }
                else
                {
                    machine.headAnimator.SetBool("Hide", false);
                    timeNotAttacking = 0f;
                }
            }
            else
            {
                ((SundewMelee) machine).timeToAttack = 0.5f;
                // During Attack or AttackClose the damage collider is left as it is; in any other
                // non-Idle state it is switched off.
                if (machine.headAnimator.GetCurrentAnimatorStateInfo(0).IsName("Attack") || machine.headAnimator.GetCurrentAnimatorStateInfo(0).IsName("AttackClose")) {
                } else {
                    machine.damageCollider.enabled = false;
                }
            }
        }
    }
}
