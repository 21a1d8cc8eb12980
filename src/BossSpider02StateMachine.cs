/*
 * Runs a spider boss that alternates between rests, dashes toward the spot where the player stood
 * and aimed three-shot bursts. StateInactive counts shootingTimer down on each entry that does not
 * come from StateShooting. It dashes while the counter is above zero and shoots once it reaches
 * zero, after which a shooting run resets the counter to 2 or 3. StateDashing fixes its
 * destination at entry and returns to StateInactive once within 3 units of it. StateShooting
 * nearly stops the agent so it turns toward the player, then fires. Speeds and timings scale with
 * the base class's rage and health factors and slow while the boss is frozen.
 */
using UnityEngine;

public class BossSpider02StateMachine : BossStateMachine {
    // Component
    PolyNavAgent agent;
    Firearm firearm;
    float initialMaxSpeed;

    // Public
    public Animator headAnimator;
    
    protected override void Start() {
        // Add states
        AddState(new StateInactive(this));
        AddState(new StateDashing(this));
        AddState(new StateShooting(this));
        
        // Components
        agent = GetComponent<PolyNavAgent>();
        agent.closerPointOnInvalid = true;
        // Cached baseline for StateDashing's speed and animation-speed ratio.
        initialMaxSpeed = agent.maxSpeed;

        firearm = GetComponentInChildren<Firearm>();



        // Base after
        base.Start();
    }

    class StateInactive : State<BossSpider02StateMachine> {
        int shootingTimer = 4;

        public StateInactive(BossSpider02StateMachine machine) : base (machine) { }

        public override void OnEnter(State previousState) {
            base.OnEnter(previousState);

            if (previousState is StateShooting) {
                // Integer Random.Range excludes the upper bound, so the counter resets to 2 or 3,
                // and that many dashes follow before the next shooting run; the starting value 4
                // is decremented to 3 on the first entry, giving three dashes.
                shootingTimer = Random.Range(2, 4);
            }
            else {
                shootingTimer--;
            }
        }

        public override void Update() {
            base.Update();

            // Example: healthFactor 0.5 and rageFactor 0 give a rest of 0.3 + 0.7 × 0.5 = 0.65 s
            // before the next action.
            if (machine.TimeInActiveState > 0.3f + 0.7f * (1f - machine.healthFactor) * (1f - machine.rageFactor)) {
                if (shootingTimer > 0) {
                    Shift(typeof(StateDashing));
                }
                else {
                    Shift(typeof(StateShooting));
                }
            }
        }
    }

    class StateDashing : State<BossSpider02StateMachine> {
        public StateDashing(BossSpider02StateMachine machine) : base(machine) { }

        public override void OnEnter(State previousState) {
            // Base
            base.OnEnter(previousState);

            // Set speed
            machine.agent.maxSpeed = machine.initialMaxSpeed * (0.6f + 0.4f * machine.GetDangerFactor());
            // Dash speed runs from 60% of the original at danger 0 to 100% at danger 1; danger 0.5
            // gives 0.8 × initial, and freezing cuts that to about 0.53 ×.
            if (machine.damageableObject.isFrozen) {
                machine.agent.maxSpeed *= 2f/3f;
            }

            // Set destination
            machine.agent.SetDestination(machine.player.playerCenter.position.ToVector2());

            // Animator
            machine.animator.SetBool("Move", true);
            machine.headAnimator.SetBool("Move", true);

            // Animation speed matches the speed ratio, so a 0.8 × dash plays the walk at 0.8
            // speed.
            machine.animator.speed = machine.agent.maxSpeed / machine.initialMaxSpeed;
        }

        public override void OnLeave(State nextState) {
            base.OnLeave(nextState);

            // Animator
            machine.animator.SetBool("Move", false);
            machine.headAnimator.SetBool("Move", false);

            machine.animator.speed = 1f;
        }

        public override void Update() {
            base.Update();

            // The destination stays at the player's position taken on entry, so the dash ends
            // within 3 units of that spot even if the player has moved.
            if ((machine.transform.position.ToVector2() - machine.agent.primeGoal).magnitude < 3f) {
                Shift(typeof(StateInactive));
            }
        }
    }

    class StateShooting : State<BossSpider02StateMachine> {
        float shootingSpeed;

        public StateShooting(BossSpider02StateMachine machine) : base(machine) { }

        public override void OnEnter(State previousState) {
            // Aim
            machine.agent.SetDestination(machine.player.playerCenter.position);
            machine.firearm.shootingDirection = machine.player.playerCenter.position - machine.firearm.firePoint.position;
            // At this speed the agent barely advances but still turns toward its destination,
            // which drives the Rotate animation in Update.
            machine.agent.maxSpeed = 0.1f;


            // shootingSpeed acts as a time scale: 1.2 when both factors are zero, smaller as they
            // grow. For example rage 0.2 and health 0.3 give 0.4 + 0.2 + 0.35 = 0.95. Freezing
            // doubles it, which stretches the burst.
            shootingSpeed = (1f - machine.rageFactor) * 0.5f + 0.2f + 0.5f * (1f - machine.healthFactor);
            if (machine.damageableObject.isFrozen) {
                shootingSpeed *= 2f;
            }
            // Bullet speed rises as shootingSpeed falls: at 0.95, 16 + 4 / 0.95 ≈ 20.2 is
            // truncated to 20, with a maximum of 24.
            machine.firearm.minSpeed = (int)(16f + 4f / shootingSpeed);
            machine.firearm.maxSpeed = machine.firearm.minSpeed + 4;

            base.OnEnter(previousState);
        }

        public override void OnLeave(State nextState) {
            base.OnLeave(nextState);
            // Clears the Rotate flag that Update sets every frame.
            machine.animator.SetBool("Rotate", false);
        }

        public override void Update() {
            base.Update();

            // Continue
            if ((machine.agent.primeGoal - machine.player.playerCenter.position.ToVector2()).magnitude > 1f) {
                // The destination is refreshed only when the player is more than 1 unit from the
                // current goal.
                machine.agent.SetDestination(machine.player.playerCenter.position);
            }
            // Aim
            machine.firearm.shootingDirection = machine.player.playerCenter.position - machine.firearm.firePoint.position;
            // The Rotate animation plays while the agent has not finished turning.
            machine.animator.SetBool("Rotate", !machine.agent.targetRotationReached);

            // Shoot
            if (AfterOnce(0.5f * shootingSpeed + 0.1f) || AfterOnce(1f * shootingSpeed + 0.1f) || AfterOnce(1.5f * shootingSpeed + 0.1f)) {
                // Shots come at 0.5, 1.0 and 1.5 × shootingSpeed plus 0.1 s, and the exit comes at
                // 2 × shootingSpeed + 0.1. With 0.95 these are about 0.58, 1.05, 1.53 and 2.0 s.
                machine.firearm.InitShoot();

                machine.headAnimator.SetTrigger("Shoot");
            }

            // Exit
            if (AfterOnce(2f * shootingSpeed + 0.1f)) {
                Shift(typeof(StateInactive));
            }
        }
    }
}
