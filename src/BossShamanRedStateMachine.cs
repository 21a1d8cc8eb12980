/*
 * Runs a stationary shaman boss that is marked invulnerable while any totem found at Start stands.
 * Once all totems are gone, it loops between a short idle pause and a three-bullet shot aimed at
 * the player. Start registers the shield state before the others, then triggers the boss and
 * shield Show animations and collects the totems. Every frame the boss flips and turns its head
 * toward the player.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;
using System;

public class BossShamanRedStateMachine : BossStateMachine {
    public Firearm firearm;

    List<ShamansTotem> totems;

    FlippableObject flippableObject;

    List<Transform> teleportPoints = new List<Transform>();

    protected override void Start() {
        AddState(new StateShielded(this));
        AddState(new StateInactive(this));
        AddState(new StateShooting(this));

        base.Start();

        animator.SetTrigger("Show");
        damageableObject.shieldAnimator.SetTrigger("Show");
        damageableObject.isInvulnerable = true;
        // Object.FindObjectsOfType returns only active objects, so totems inactive at this moment
        // are never tracked.
        totems = new List<ShamansTotem>(FindObjectsOfType<ShamansTotem>());

        flippableObject = GetComponentInChildren<FlippableObject>();
    }

    public override void Update() {
        base.Update();
        flippableObject.FlipToPlayer();
        ShootingObject.HeadRotation(head.transform, player.transform);
    }

    class StateInactive : State<BossShamanRedStateMachine> {
        int shootingTimer = 4;

        public StateInactive(BossShamanRedStateMachine machine) : base(machine) { }

        public override void OnEnter(State previousState) {
            base.OnEnter(previousState);
            shootingTimer = UnityEngine.Random.Range(2, 4);
        }

        public override void OnLeave(State nextState) {
            base.OnLeave(nextState);
        }

        public override void Update() {
            base.Update();

            // Pause of 0.3 s plus up to 0.3 s more. For example, healthFactor 0.5 and rageFactor 0
            // give 0.3 + 0.15 = 0.45 s.
            if (machine.TimeInActiveState > 0.3f + 0.3f * (1 - machine.healthFactor) * (1 - machine.rageFactor)) {
                Shift(typeof(StateShooting));
            }
        }
    }

    class StateShooting : State<BossShamanRedStateMachine> {
        float shootingSpeed;
        int numBullets;

        public StateShooting(BossShamanRedStateMachine machine) : base(machine) { }

        public override void OnEnter(State previousState) {
            machine.firearm.shootingDirection = machine.player.playerCenter.position - machine.firearm.firePoint.position;
            shootingSpeed = (1 - machine.rageFactor) * 0.5f + 0.2f + 0.5f * (1 - machine.healthFactor);
            // Example: shootingSpeed 0.7 gives minSpeed (int)(11 + 2.86) = 13. The timing isn't
            // divided here, so the shot fires at 0.45 s and idle resumes at 0.8 s. Frozen doubles
            // it to 1.4, giving 0.8 s and 1.5 s.
            machine.firearm.minSpeed = (int)(11 + 2 / shootingSpeed);
            machine.firearm.maxSpeed = machine.firearm.minSpeed;
            numBullets = 1;
            machine.firearm.numberOfBullets = 3;

            if (machine.damageableObject.isFrozen) {
                shootingSpeed *= 2f;
            }
            if (shootingSpeed < 0.25f) {
                shootingSpeed = 0.25f;
            }

            base.OnEnter(previousState);
        }

        public override void OnLeave(State nextState) {
            base.OnLeave(nextState);
        }


        public override void Update() {
            base.Update();

            // Re-aimed every frame, so the three bullets go toward where the player is at the
            // moment of firing.
            machine.firearm.shootingDirection = machine.player.playerCenter.position - machine.firearm.firePoint.position;

            if (AfterOnce(0.5f * shootingSpeed + 0.1f)) {
                machine.firearm.InitShoot();
                machine.animator.SetTrigger("Attack");
            }

            if (AfterOnce(1f * shootingSpeed + 0.1f)) {
                Shift(typeof(StateInactive));
            }
        }
    }

    class StateShielded : State<BossShamanRedStateMachine> {
        float shieldDestoyDelay;
        bool isNotShielded;

        public StateShielded(BossShamanRedStateMachine machine) : base(machine) { }

        /// <summary>
        /// Runs on any exit from the shield state. It disables the first CheckPlayerTrigger in the
        /// boss's children and makes the boss damageable.
        /// </summary>
        public override void OnLeave(State nextState) {
            base.OnLeave(nextState);
            machine.GetComponentInChildren<CheckPlayerTrigger>().enabled = false;
            machine.damageableObject.isInvulnerable = false;
        }

        public override void Update() {
            base.Update();

            var isAlive = false;
            // lifeTime stays 0 while shielded. A totem keeps the shield only if its object still
            // exists and its DamageableObjectBase isn't dead. An empty list drops the shield on
            // the first update.
            machine.lifeTime = 0;

            foreach (var totem in machine.totems) {
                if (totem && !totem.GetComponent<DamageableObjectBase>().isDead) {
                    isAlive = true;
                }
            }

            if (!isAlive) {
                // The delay starts at 0 and goes negative at once, so the shield object is hidden
                // in the same frame its Dead trigger is set.
                shieldDestoyDelay -= Time.deltaTime;
                if (!isNotShielded) {
                    machine.damageableObject.shieldAnimator.SetTrigger("Dead");
                    isNotShielded = true;
                }
                if (shieldDestoyDelay <= 0) {
                    machine.damageableObject.shieldAnimator.gameObject.SetActive(false);
                }
                machine.animator.SetTrigger("Action");
                Shift(typeof(StateInactive));
            }
        }
    }

}
