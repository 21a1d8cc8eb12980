/*
 * Runs a caster boss that alternates aimed shots with, every few cycles, a hide-and-reappear move
 * to a teleport point near the player. The teleport is driven by the animator: it reads which clip
 * is playing and how far along it is. From that it toggles the hit collider, moves the boss while
 * hidden and finishes when the Idle clip returns. Outside teleporting the boss flips to face the
 * player each frame, and its head always tracks the player.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;
using System;

public class BossShamanBlueStateMachine : BossStateMachine {
    public Firearm firearm;

    /// <summary>
    /// Filled in Start from siblings whose names contain "TeleportPoint_". Teleporting indexes this
    /// list, so at least one such sibling must exist.
    /// </summary>
    List<Transform> teleportPoints = new List<Transform>();

    protected override void Start() {
        AddState(new StateInactive(this));
        AddState(new StateShooting(this));
        AddState(new StateTeleporting(this));

        base.Start();

        for (var i = 0; i < transform.parent.childCount; i++) {
            if (transform.parent.GetChild(i).gameObject.name.Contains("TeleportPoint_")) {
                teleportPoints.Add(transform.parent.GetChild(i).transform);
            }
        }
    }


    public override void Update() {
        base.Update();
        // While teleporting, facing is left to that state, which flips once after moving.
        if (!(CurrentState is StateTeleporting))
            GetComponent<FlippableObject>().FlipToPlayer();
        ShootingObject.HeadRotation(head.transform, player.transform);
    }

    class StateInactive : State<BossShamanBlueStateMachine> {
        int shootingTimer = 4;

        public StateInactive(BossShamanBlueStateMachine machine) : base(machine) { }

        /// <summary>
        /// Counts idle visits down from 4. After a teleport it resets to 2 or 3, so the boss shoots
        /// that many times before teleporting again.
        /// </summary>
        public override void OnEnter(State previousState) {
            base.OnEnter(previousState);
            if (previousState is StateTeleporting) {
                shootingTimer = UnityEngine.Random.Range(2, 4);
            } else {
                shootingTimer--;
            }
        }

        public override void Update() {
            base.Update();

            if (machine.TimeInActiveState > 0.1f + 0.3f * (1 - machine.healthFactor) * (1 - machine.rageFactor)) {
                if (shootingTimer > 0)
                    Shift(typeof(StateShooting));
                else
                    Shift(typeof(StateTeleporting));
            }
        }
    }

    class StateShooting : State<BossShamanBlueStateMachine> {
        float shootingSpeed;
        int numBullets;

        public StateShooting(BossShamanBlueStateMachine machine) : base(machine) { }

        public override void OnEnter(State previousState) {
            machine.firearm.shootingDirection = machine.player.playerCenter.position - machine.firearm.firePoint.position;
            shootingSpeed = (1 - machine.rageFactor) * 0.5f + 0.2f + 0.5f * (1 - machine.healthFactor);
            // Example: shootingSpeed 0.7 gives minSpeed (int)(14 + 2.86) = 16. Divided by 2.5 it
            // becomes 0.28, so the shot fires at 0.24 s and idle resumes at 0.38 s. Small results
            // are raised to 0.25: 0.2 / 2.5 = 0.08 becomes 0.25.
            machine.firearm.minSpeed = (int)(14 + 2 / shootingSpeed);
            machine.firearm.maxSpeed = machine.firearm.minSpeed;
            shootingSpeed /= 2.5f;
            numBullets = 1;
            // Bullets per shot: rageFactor 0 with healthFactor 1 gives 13, and rageFactor 1 with
            // healthFactor 0 gives 9.
            machine.firearm.numberOfBullets = Mathf.RoundToInt(machine.rageFactor + machine.healthFactor * 5.0f + 8);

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

            // Re-aimed every frame, so the shot heads to where the player is when it fires.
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

    class StateTeleporting : State<BossShamanBlueStateMachine> {
        float shootingSpeed;
        bool hasHidden;

        public StateTeleporting(BossShamanBlueStateMachine machine) : base(machine) { }

        public override void OnEnter(State previousState) {
            machine.animator.SetTrigger("Hide");
            base.OnEnter(previousState);
            // The hide and show clips speed up as GetDangerFactor grows. OnLeave restores speed 1
            // and re-enables the collider.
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

            // The collider goes off past halfway through Hide and comes back after 40% of Show, so
            // it is disabled while the boss is out of sight.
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
            // hasHidden limits this block to one frame. It triggers Show and moves the boss to the
            // point nearest the player among those more than 1 unit from its current spot; if none
            // qualifies, it uses index 0. The AfterOnce check is reached only on that frame, so it
            // disables the collider only if 0.5 s of the state have passed by then.
            if (machine.animator.GetCurrentAnimatorStateInfo(0).IsName("Hidden")&&!hasHidden) {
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
            // Requiring hasHidden keeps the state from ending on an Idle clip still playing when
            // it starts.
            if (machine.animator.GetCurrentAnimatorStateInfo(0).IsName("Idle") && hasHidden) {
                Shift(typeof(StateInactive));
            }
        }
    }
}
