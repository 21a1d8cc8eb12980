/*
 * Runs a sundew that aims a tongue at a point 3 units above the player and picks a long, medium or
 * short strike by distance. The active state rotates the head while the green head is Idle. It
 * starts TongueShot when a raycast sees the player. hasBeenStarted allows one shot per two
 * seconds. OnDamage raises the Hit flag, and the next shot clears it. The damage collider and
 * flipping depend on whether the green head is in an attack animation.
 */
using System.Collections;
using UnityEngine;

public class SundewTongueAttack : SundewStateMachine, IOnDamage
{

    public float longAttack;
    public float mediumAttack;
    [HideInInspector]
    public bool hasBeenStarted = false;

    public override void Start()
    {
        base.Start();
        AddState(new StateActive(this));
        nextState = typeof(StateActive);
        // TargetRotation adds this offset, so the head aims 3 units above the player's center.
        targetOffset = new Vector3(0, 3, 0);
    }

    public override bool CanAttackPlayer()
    {
        bool playerSeen = base.CanAttackPlayer();
        if (!playerSeen) {
            return false;
        }
        // Same 81-degree cone as the melee plant for left/right-locked plants.
        if (isLockedDirection && Mathf.Abs(TargetRotation()) > 81f * Mathf.Deg2Rad) {
            return false;
        }
        return true;
    }

    public override void Update()
    {
        base.Update();
        if (!isLockedDirection) {
            if (greenHeadAnimator.GetCurrentAnimatorStateInfo(0).IsName("Hidden") || greenHeadAnimator.GetCurrentAnimatorStateInfo(0).IsName("Show") || greenHeadAnimator.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
            {
                flippableObject.FlipToPlayer();
            }
        }
    }

    IEnumerator TongueShot()
    {
        hasBeenStarted = true;
        greenHeadAnimator.SetBool("Hit", false);

        // The distance is measured from enemyHead. With longAttack 8 and mediumAttack 4, a
        // distance of 9 gives Long, 6 gives Medium and 2 gives Short.
        if (CalcPlayerDistance() > longAttack)
        {
            greenHeadAnimator.SetTrigger("Attack_Long");
        }
        else if (CalcPlayerDistance() > mediumAttack && CalcPlayerDistance() < longAttack)
        {
            greenHeadAnimator.SetTrigger("Attack_Medium");
        }
        else if (CalcPlayerDistance() < mediumAttack)
        {
            greenHeadAnimator.SetTrigger("Attack_Short");
        }

        yield return new WaitForSeconds(2f);
        // Clearing the flag after two seconds lets the active state start the next shot.
        hasBeenStarted = false;
    }

    public void OnDamage() {
        greenHeadAnimator.SetBool("Hit", true);
        //Wenn Pflanze angegriffen wird, animation abbrechen 

    }

    public class StateActive : State<SundewStateMachine>
    {
        public StateActive(StateMachineComponent machine) : base(machine) { }

        float directionLockTimeLeft = 0f;
        float timeNotAttacking = 0f;

        public override void Update()
        {
            base.Update();
            if (machine.TimeInActiveState > 0.3f) {
                machine.hitCollider.enabled = true;
            }

            directionLockTimeLeft -= Time.deltaTime;
            machine.invisibleObject.isHidden = false;

            if (machine.greenHeadAnimator.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
            {
                if (!machine.isLockedDirection)
                {
                    if (machine.greenHeadAnimator.GetCurrentAnimatorStateInfo(0).IsName("Hidden") || machine.greenHeadAnimator.GetCurrentAnimatorStateInfo(0).IsName("Show") || machine.greenHeadAnimator.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
                    {
                        machine.flippableObject.FlipToPlayer();
                    }
                }
                float targetRotation = machine.TargetRotation();

                bool canAttack = machine.CanAttackPlayer();

                Vector3 angle;
                float angleZ;
                machine.rotatedTransform.transform.rotation.ToAngleAxis(out angleZ, out angle);
                // When angle.z is infinite, the sign step is skipped and angleZ stays as
                // ToAngleAxis returned it.
                if (!float.IsInfinity(angle.z))
                {
                    angleZ *= angle.z;
                }
                    
                machine.rotatedTransform.transform.rotation = Quaternion.AngleAxis(
                    Mathf.MoveTowardsAngle(angleZ, targetRotation * Mathf.Rad2Deg, Time.deltaTime * 360f),
                    new Vector3(0f, 0f, 1f));


                // The shot needs a direct ray hit on a Player-tagged collider within viewDistance,
                // at least one second out of hiding, and a true CanAttackPlayer.
                if (((SundewTongueAttack)machine).IsSeeingPlayer() && machine.CalcPlayerDistance() < machine.viewDistance && machine.TimeInActiveState > 1f)
                {
                    if (canAttack)
                    {
                        if (!((SundewTongueAttack)machine).hasBeenStarted)
                        {
                            machine.StartCoroutine(((SundewTongueAttack)machine).TongueShot());
                        }
                    }
                }
            }
            // Knockback is refreshed every frame from the aim vector, scaled to 15.
            machine.damageCollider.GetComponent<DealDamageOnContact>().damageVelocity = machine.directionVector * 15f;

            // Outside Hidden, Show and Idle, a free-turning plant enables its damage collider and
            // freezes its facing. A locked plant always has the collider on and never flips. Only
            // StateHidden switches the collider off again.
            if (!machine.isLockedDirection)
            {
                if (machine.greenHeadAnimator.GetCurrentAnimatorStateInfo(0).IsName("Hidden") || machine.greenHeadAnimator.GetCurrentAnimatorStateInfo(0).IsName("Show") || machine.greenHeadAnimator.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
                {
                    machine.flippableObject.enabled = true;
                }
                else
                {
                    machine.damageCollider.enabled = true;
                    machine.flippableObject.enabled = false;
                }
            }
            else
            {
                machine.damageCollider.enabled = true;
                machine.flippableObject.enabled = false;
            }
        }
    }
}
