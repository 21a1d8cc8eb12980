/*
 * Runs a caster boss that is marked invulnerable behind a shield until every totem found at Start
 * is destroyed or dead. After that it alternates aimed shots with a hide-and-reappear teleport
 * near the player. Start registers the shield state before the others, finds the totems, and
 * triggers the boss and shield Show animations. The shield state then drops the shield and hands
 * over to idle with an extra 2 s pause. The teleport follows the animator's clip and progress, and
 * ends when the Active clip plays after hiding.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;
using System;

public class BossShamanGreenStateMachine : BossStateMachine {
    public Firearm firearm;

    /// <summary>
    /// A totem whose object is destroyed or whose DamageableObjectBase is dead no longer holds up
    /// the shield.
    /// </summary>
    List<ShamansTotem> totems;

    /// <summary>
    /// Filled in Start from siblings named with "TeleportPoint_". Teleporting indexes it, so at
    /// least one must exist.
    /// </summary>
    List<Transform> teleportPoints = new List<Transform>();

    protected override void Start() {
        AddState(new StateShielded(this));
        AddState(new StateInactive(this));
        AddState(new StateShooting(this));
        AddState(new StateTeleporting(this));

        base.Start();

        totems = new List<ShamansTotem>(CommonTools.FindObjectsOfTypeInScene<ShamansTotem>(false));

        animator.SetTrigger("Show");
        damageableObject.shieldAnimator.SetTrigger("Show");
        damageableObject.isInvulnerable = true;

        for (var i = 0; i < transform.parent.childCount; i++) {
            if (transform.parent.GetChild(i).gameObject.name.Contains("TeleportPoint_")) {
                teleportPoints.Add(transform.parent.GetChild(i).transform);
            }
        }
    }

    public override void Update() {
        base.Update();
        if (!(CurrentState is StateTeleporting))
            GetComponent<FlippableObject>().FlipToPlayer();
        ShootingObject.HeadRotation(head.transform, player.transform);
    }

    class StateInactive : State<BossShamanGreenStateMachine> {
        int shootingTimer = 4;
        /// <summary>
        /// Extra delay added to the idle pause. The shield state sets it to 2 for the first idle
        /// after the shield falls, and OnLeave clears it, so later pauses use the plain formula.
        /// </summary>
        public float waitTime;

        public StateInactive(BossShamanGreenStateMachine machine) : base(machine) { }

        public override void OnEnter(State previousState) {
            base.OnEnter(previousState);

            // Shoots until the counter reaches 0, then teleports. Each teleport resets it to 2 or
            // 3 shots.
            if (previousState is StateTeleporting) {
                shootingTimer = UnityEngine.Random.Range(2, 4);
            } else {
                shootingTimer--;
            }
        }

        public override void OnLeave(State nextState) {
            base.OnLeave(nextState);
            waitTime = 0;
        }

        public override void Update() {
            base.Update();

            if (machine.TimeInActiveState > waitTime + 0.1f + 0.3f * (1 - machine.healthFactor) * (1 - machine.rageFactor)) {
                if (shootingTimer > 0)
                    Shift(typeof(StateShooting));
                else
                    Shift(typeof(StateTeleporting));
            }
        }
    }

    class StateShooting : State<BossShamanGreenStateMachine> {
        float shootingSpeed;
        int numBullets;

        public StateShooting(BossShamanGreenStateMachine machine) : base(machine) { }

        public override void OnEnter(State previousState) {
            
            machine.firearm.shootingDirection = machine.player.playerCenter.position - machine.firearm.firePoint.position;
            shootingSpeed = (1 - machine.rageFactor) * 0.5f + 0.2f + 0.5f * (1 - machine.healthFactor);
            // Example: shootingSpeed 0.7 gives minSpeed (int)(10 + 2.86) = 12. Divided by 1.5 it
            // becomes about 0.47, so the shot fires at about 0.33 s and idle resumes at about 0.57
            // s. Frozen doubles the timing, and values under 0.25 are raised to 0.25.
            machine.firearm.minSpeed = (int)(10 + 2 / shootingSpeed);
            machine.firearm.maxSpeed = machine.firearm.minSpeed;
            shootingSpeed /= 1.5f;
            numBullets = 1;
            // rageFactor 0 with healthFactor 1 gives 13 bullets per shot, and both at 0 give 8.
            machine.firearm.numberOfBullets = Mathf.RoundToInt(machine.rageFactor + machine.healthFactor * 5.0f + 8);

            if (machine.damageableObject.isFrozen) {
                shootingSpeed *= 2f;
            }
            if (shootingSpeed < 0.25f) {
                shootingSpeed = 0.25f;
            }

            base.OnEnter(previousState);
        }

        public override void Update() {
            base.Update();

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

    class StateTeleporting : State<BossShamanGreenStateMachine> {
        float shootingSpeed;
        bool hasHidden;

        public StateTeleporting(BossShamanGreenStateMachine machine) : base(machine) { }

        public override void OnEnter(State previousState) {
            machine.animator.SetTrigger("Hide");
            base.OnEnter(previousState);
            // The clips speed up as GetDangerFactor grows. OnLeave restores speed 1 and re-enables
            // the collider, whichever state comes next.
            machine.animator.speed = 1 + machine.GetDangerFactor() / 4;
            hasHidden = false;
        }

        public override void OnLeave(State nextState) {
            base.OnLeave(nextState);
            machine.damageableObject.GetComponent<Collider2D>().enabled = true;
            machine.animator.speed = 1;
        }

        public override void Update() {
            base.Update();

            // The collider goes off past halfway through Hide and back on after 40% of Show.
            if (machine.animator.GetCurrentAnimatorStateInfo(0).IsName("Hide")) {
                if (machine.animator.GetCurrentAnimatorStateInfo(0).normalizedTime > 0.5f) {
                    machine.damageableObject.GetComponent<Collider2D>().enabled = false;
                }
            }
            if (machine.animator.GetCurrentAnimatorStateInfo(0).IsName("Show")) {
                if (machine.animator.GetCurrentAnimatorStateInfo(0).normalizedTime > 0.4f) {
                    machine.damageableObject.GetComponent<Collider2D>().enabled = true;
                }
            }
            // Runs on one frame only, guarded by hasHidden. It triggers Show, then jumps to the
            // point nearest the player among those more than 1 unit away from the boss, or to
            // index 0 if none qualifies. The AfterOnce here is checked only on that frame.
            if (machine.animator.GetCurrentAnimatorStateInfo(0).IsName("Hidden") && !hasHidden) {
                hasHidden = true;
                machine.animator.SetTrigger("Show");

                if (AfterOnce(0.5f)) {
                    machine.damageableObject.GetComponent<Collider2D>().enabled = false;
                }

                var minDist = Mathf.Infinity;
                var minDistIdx = 0;

                for (var i = 0; i < machine.teleportPoints.Count; i++) {
                    var playerDist = (machine.teleportPoints[i].position - machine.player.playerCenter.position).magnitude;
                    if ((machine.transform.position - machine.teleportPoints[i].position).magnitude > 1f && playerDist < minDist) {
                        minDist = playerDist;
                        minDistIdx = i;
                    }
                }
                machine.transform.position = machine.teleportPoints[minDistIdx].position;

                machine.GetComponent<FlippableObject>().FlipToPlayer();
            }
            // Requiring hasHidden keeps an Active clip already playing on entry from ending the
            // state early.
            if (machine.animator.GetCurrentAnimatorStateInfo(0).IsName("Active") && hasHidden) {
                Shift(typeof(StateInactive));
            }
        }
    }

    class StateShielded : State<BossShamanGreenStateMachine> {
        float shieldDestoyDelay;
        bool isNotShielded;

        public StateShielded(BossShamanGreenStateMachine machine) : base(machine) { }

        /// <summary>
        /// Leaving the shield state, whatever comes next, disables the first CheckPlayerTrigger
        /// under the boss and lifts invulnerability.
        /// </summary>
        public override void OnLeave(State nextState) {
            base.OnLeave(nextState);
            machine.GetComponentInChildren<CheckPlayerTrigger>().enabled = false;
            machine.damageableObject.isInvulnerable = false;
        }

        public override void Update() {
            base.Update();

            // lifeTime is held at 0 while shielded. A totem counts as alive only if its object
            // still exists, by Unity's null check, and it isn't dead. An empty list counts as none
            // alive, so the shield drops on the first update.
            var isAlive = false;
            machine.lifeTime = 0;

            foreach (var totem in machine.totems) {
                if (totem && !totem.GetComponent<DamageableObjectBase>().isDead) {
                    isAlive = true;
                }
            }

            if (!isAlive) {
                // shieldDestoyDelay has no starting value here, so it begins at 0 and goes
                // negative on the first pass. The shield object is therefore hidden in the same
                // frame its Dead trigger is set.
                shieldDestoyDelay -= Time.deltaTime;
                if (!isNotShielded) {
                    machine.damageableObject.shieldAnimator.SetTrigger("Dead");
                    isNotShielded = true;
                }
                if (shieldDestoyDelay <= 0) {
                    machine.damageableObject.shieldAnimator.gameObject.SetActive(false);
                }
                machine.animator.SetTrigger("Action");
                // Setting waitTime before the shift makes the next idle pause 2 s longer.
                machine.FindStateByType<StateInactive>().waitTime = 2;
                Shift(typeof(StateInactive));
            }
        }
    }
}
