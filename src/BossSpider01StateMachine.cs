/*
 * Drives a melee spider boss through a loop of rest, chase and bite: StateInactive waits a delay
 * that shortens as the health and rage factors rise, StateFollowing steers the PolyNav agent
 * toward the player until it is within attack distance, and StateAttacking enables contact damage
 * on the body collider briefly before returning to StateInactive. Update recomputes a shared
 * danger value each frame from the base class's factors. StateFollowing reads that value to scale
 * movement, walk animation and turning speed.
 */
using UnityEngine;

public class BossSpider01StateMachine : BossStateMachine {
    // Component
    PolyNavAgent agent;
    Firearm firearm;
    float initialMaxSpeed;

    // Public
    public Animator headAnimator;
    public CheckPlayerTrigger damageCollider;
    public CheckPlayerTrigger headDamageCollider;
    
    // Private
    float attackDistance = 5.5f;
    /// <summary>
    /// Recomputed each Update as healthFactor plus rageFactor, halved while the boss is frozen;
    /// StateFollowing reads it every frame.
    /// </summary>
    float danger;

    protected override void Start() {
        // Add states
        AddState(new StateInactive(this));
        AddState(new StateFollowing(this));
        AddState(new StateShooting(this));
        AddState(new StateAttacking(this));

        // Components
        agent = GetComponent<PolyNavAgent>();
        agent.closerPointOnInvalid = true;
        // Cached baseline for StateFollowing, which sets maxSpeed to this plus danger times 8 and
        // derives the animation speed from the ratio between the two.
        initialMaxSpeed = agent.maxSpeed;

        firearm = GetComponentInChildren<Firearm>();

        // Base after
        base.Start();
    }

    public override void Update() {
        base.Update();

        // Calculate danger
        danger = 1f * healthFactor + rageFactor;
        if (damageableObject.isFrozen) {
            danger /= 2f;
        }

        // Headdamage
        if (damageCollider.enabled) {
            // While the body collider is enabled, the head collider's cooldown is raised to at
            // least the body's, so the head's cooldown is not shorter than the body's.
            headDamageCollider.damageCooldown = Mathf.Max(damageCollider.damageCooldown, headDamageCollider.damageCooldown);
        }
    }

    class StateInactive : State<BossSpider01StateMachine> {
        int shootingTimer = 4;

        public StateInactive(BossSpider01StateMachine machine) : base(machine) { }

        public override void OnEnter(State previousState) {
            base.OnEnter(previousState);

            if (previousState is StateShooting) {
                shootingTimer = Random.Range(2, 4);
            }
            else {
                shootingTimer--;
            }
        }

        public override void Update() {
            base.Update();

            // The rest lasts 0.3 s plus up to 0.7 s, scaled by how far both factors are from 1;
            // for example healthFactor 0.5 and rageFactor 0 give 0.3 + 0.7 × 0.5 = 0.65 s.
            if (machine.TimeInActiveState > 0.3f + 0.7f * (1f - machine.healthFactor) * (1f - machine.rageFactor)) {
                Shift(typeof(StateFollowing));
            }
        }
    }

    class StateFollowing : State<BossSpider01StateMachine> {

        public StateFollowing(BossSpider01StateMachine machine) : base(machine) { }
        
        public override void OnEnter(State previousState) {
            base.OnEnter(previousState);

            // Set animator
            machine.animator.SetBool("Move", true);
            machine.headAnimator.SetBool("Move", true);

            // Contact damage is off while chasing; StateAttacking turns it on.
            machine.damageCollider.dealDamage = false;
        }

        public override void OnLeave(State nextState) {
            base.OnLeave(nextState);

            // Set animator
            machine.animator.SetBool("Move", false);
            machine.headAnimator.SetBool("Move", false);

            // Restores the normal animation speed that Update scaled up while moving.
            machine.animator.speed = 1f;
        }

        public override void Update() {
            base.Update();

            // Speed
            machine.agent.maxSpeed = machine.initialMaxSpeed + machine.danger * 8f;

            // With danger 0.5 and an initial speed of 4, maxSpeed becomes 4 + 4 = 8, and the
            // animation speed is (8 / 4 − 1) / 2 + 1 = 1.5, so the walk cycle speeds up half as
            // fast as the movement.
            machine.animator.speed = (machine.agent.maxSpeed / machine.initialMaxSpeed - 1f) / 2 + 1;

            // Rotate speed
            machine.agent.rotateSpeed = 160f + machine.danger * 120f;

            // Move
            machine.agent.SetDestination(machine.player.playerCenter.position.ToVector2());

            // Attack
            if ((machine.transform.position.ToVector2() - machine.agent.primeGoal).magnitude < machine.attackDistance) {
                // Distance is measured against agent.primeGoal, the goal set by SetDestination
                // just above, rather than against the player's transform.
                Shift(typeof(StateAttacking));
            }
        }
    }

    class StateAttacking : State<BossSpider01StateMachine> {

        public StateAttacking(BossSpider01StateMachine machine) : base(machine) { }

        public override void OnEnter(State previousState) {
            // Animator
            machine.animator.SetTrigger("AttackClose");
            // The damage window opens together with the AttackClose trigger.
            machine.damageCollider.dealDamage = true;

            base.OnEnter(previousState);
        }

        public override void OnLeave(State nextState) {
            base.OnLeave(nextState);

            machine.damageCollider.dealDamage = false;
        }

        public override void Update() {
            base.Update();

            // Damage is switched off 0.25 s into the attack, and the state returns to
            // StateInactive at 0.5 s; OnLeave also clears damage whenever the state is left.
            if (AfterOnce(0.25f)) {
                machine.damageCollider.dealDamage = false;
            }

            if (AfterOnce(0.5f)) {
                Shift(typeof(StateInactive));
            }
        }
    }

    class StateShooting : State<BossSpider01StateMachine> {

        /// <summary>
        /// Defines no behaviour beyond the base State; StateInactive.OnEnter checks for this type
        /// when choosing how to set its timer.
        /// </summary>
        public StateShooting(BossSpider01StateMachine machine) : base(machine) { }
    }


}
