/*
 * Runs a sundew that fires spreads of projectiles every two seconds and snaps at a player standing
 * inside its close trigger. After one second in the active state, the state starts the ShootRound
 * loop once, guarded by hasBeenStarted. Each close snap starts DealDamageAfter, which checks after
 * a short delay whether the player is still inside the trigger.
 */
using System.Collections;
using UnityEngine;

public class SundewShooting : SundewStateMachine
{
    public CheckPlayerTrigger checkPlayerTrigger;
    public GameObject createdProjectile;

    //The angles the ammo can shoot with
    public float arcStart;
    public float arcEnd;
    public float ammoSpeed;

    [HideInInspector]
    public bool hasBeenStarted = false;

    public int minProjectiles;
    public int maxProjectiles;
    public Transform FirePoint;
    public int attackDamage = 10;

    private DamageableObjectBase damageableObject;

    public override void Start()
    {
        base.Start();
        AddState(new StateActive(this));
        nextState = typeof(StateActive);
        damageableObject = GetComponent<DamageableObjectBase>();
    }

    // picks a random number in the given interval
    public int RandomProjectiles(int minProj, int maxProj)
    {
        // Unity's integer Random.Range excludes the upper bound, so 2 and 5 give 2, 3 or 4
        // projectiles.
        int numberOfProjectiles = UnityEngine.Random.Range(minProj, maxProj);
        return numberOfProjectiles;
    }

    private IEnumerator ShootRound()
    {
        hasBeenStarted = true;
        while (true) {
            // Each two-second tick skips firing while the close attack plays, before one second in
            // the active state, or while the plant is frozen.
            if (!headAnimator.GetCurrentAnimatorStateInfo(0).IsName("AttackClose") && TimeInActiveState > 1f && !damageableObject.isFrozen) {
                headAnimator.SetTrigger("Attack");

                GameplayTools.CreateProjectiles(createdProjectile, FirePoint, RandomProjectiles(minProjectiles, maxProjectiles), arcStart, arcEnd, ammoSpeed, ammoSpeed);
            }
            yield return new WaitForSeconds(2f);
        }

    }

    IEnumerator DealDamageAfter(float time) {
        yield return new WaitForSeconds(time);
        // Damage lands only if the player is still in the trigger when the delay ends, with an
        // upward knockback of 10.
        if (checkPlayerTrigger.playerInside) {
            GameData.FindInstance().sessionData.player.DamagePlayer(attackDamage, new Vector3(0, 10, 0), new DamageInfo {source = DamageSource.Sundew02});
        }
        yield return new WaitForSeconds(0.3f);
    }

    public class StateActive : State<SundewStateMachine>
    {
        public StateActive(StateMachineComponent machine) : base(machine) {}

        float timeNotAttacking = 0f;

        public override void OnEnter(State previousState)
        {
            base.OnEnter(previousState);
            machine.damageCollider.enabled = true;
        }

        public override void Update ()
        {
            base.Update();
            machine.invisibleObject.isHidden = false;
            if (machine.TimeInActiveState > 0.3f) {
                machine.hitCollider.enabled = true;
            }

            if (machine.TimeInActiveState > 1f && !((SundewShooting) machine).hasBeenStarted)
            {
                machine.StartCoroutine(((SundewShooting)machine).ShootRound());
            }

            bool canAttack = ((SundewShooting) machine).checkPlayerTrigger.playerInside;
            if (canAttack && machine.TimeInActiveState > 0.6f)
            {
                // A new snap is allowed only from a settled Idle head, not mid-transition, so it
                // cannot retrigger every frame.
                if (machine.headAnimator.GetCurrentAnimatorStateInfo(0).IsName("Idle") && ! machine.headAnimator.IsInTransition(0))
                {
                    machine.headAnimator.SetTrigger("AttackClose");
                    machine.StartCoroutine(((SundewShooting)machine).DealDamageAfter(0.15f));
                }
            }
            else {
                machine.headAnimator.SetBool("AttackClose", false);
            }
        }
    }
}
