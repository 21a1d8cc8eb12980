/*
 * Runs a railed boss with two turrets that turn toward the player every frame and a four-state
 * attack loop. An idle state counts down a counter and then picks one of three attacks: a minigun
 * burst, a rocket volley from the main turret's cannons, or a railgun shot. Each attack returns to
 * idle when it ends. The attack states work directly on the machine's fields: firearm speeds, the
 * isShooting flag, and mainTurretRotationSpeed, which the railgun state slows while it runs.
 */
using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;
using System;

public class BossRail02StateMachine : BossStateMachine {
	public GameObject mainTurret;
	public float mainTurretRotationSpeed = 40.0f;
	/// <summary>
	/// StateShooting2 indexes this array in step with rocketsFirearm, so it needs at least as many
	/// entries as there are Firearms under mainTurret, in the same order.
	/// </summary>
	public Animator[] rocketCannonsAnimators;

	public GameObject minigunTurret;
	public float minigunTurretRotationSpeed = 100.0f;
	Firearm minigunFirearm;
	public Animator minigunAnimator;

	/// <summary>
	/// All Firearms under mainTurret, in hierarchy order, fired together by StateShooting2.
	/// </summary>
	Firearm[] rocketsFirearm;

	bool isShooting = false;

	public Railgun[] railGuns;


	protected override void Start() {
		minigunFirearm = minigunTurret.GetComponentInChildren<Firearm>();
		rocketsFirearm = mainTurret.GetComponentsInChildren<Firearm>();

        AddState(new StateInactive(this));
        AddState(new StateShooting(this));
        AddState(new StateShooting2(this));
		AddState(new StateShooting3(this));

        base.Start();
	}


	public override void Update() {
		base.Update();
		TurretToPlayerRotation(mainTurret, mainTurretRotationSpeed);
		TurretToPlayerRotation(minigunTurret, minigunTurretRotationSpeed);
	}

	/// <summary>
	/// Turns a turret toward the player by at most rotationSpeed degrees per second. The direction
	/// is measured from the boss root, not the turret, and flattened to the XY plane. Adding 180°
	/// points the turret's local −X axis at the player: a player straight to the right gives angle
	/// 0 and a 180° target. At 40°/s and 60 fps the turret moves about 0.67° per frame. The result
	/// is written as a local rotation, so it matches the world angle only while the parent is
	/// unrotated.
	/// </summary>
	void TurretToPlayerRotation(GameObject turret, float rotationSpeed) {
		Quaternion originRotation = turret.transform.localRotation;
		Vector3 direction = (player.playerCenter.position - transform.position).normalized;
		direction.z = 0;
		float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
		Quaternion targetRotation = Quaternion.AngleAxis(angle + 180.0F, Vector3.forward);
		turret.transform.localRotation = Quaternion.RotateTowards(originRotation, targetRotation, Time.deltaTime * rotationSpeed);
	}

    class StateInactive : State<BossRail02StateMachine> {
        int shootingTimer = 4;

        public StateInactive(BossRail02StateMachine machine) : base(machine) { }

        /// <summary>
        /// After a rocket volley the counter resets to 2 or 3, because Range's int upper bound is
        /// exclusive. After any other attack it counts down, so minigun bursts repeat until it
        /// reaches 0. After a railgun shot it keeps falling below 0, so special attacks continue
        /// until a rocket volley resets it.
        /// </summary>
        public override void OnEnter(State previousState) {
            base.OnEnter(previousState);
            if (previousState is StateShooting2) {
                shootingTimer = UnityEngine.Random.Range(2, 4);
            } else {
                shootingTimer--;
            }
        }


        public override void Update() {
            base.Update();

            // Idle pause of 0.1 s plus up to 0.3 s. For example, healthFactor 0.5 and rageFactor 0
            // give 0.1 + 0.3 × 0.5 × 1 = 0.25 s; either factor at 1 leaves 0.1 s.
            if (machine.TimeInActiveState > 0.1f + 0.3f * (1 - machine.healthFactor) * (1 - machine.rageFactor)) {
                if (shootingTimer > 0)
                    Shift(typeof(StateShooting));
                else if (UnityEngine.Random.Range(0, 2) > 0) {
                    Shift(typeof(StateShooting2));
                } else {
                    Shift(typeof(StateShooting3));
                }
            }
        }
    }

    class StateShooting : State<BossRail02StateMachine> {
        float shootingSpeed;
        int numBullets;
        int numberOfBulletsInSerie;

        public StateShooting(BossRail02StateMachine machine) : base(machine) { }

        public override void OnEnter(State previousState) {
            machine.minigunFirearm.shootingDirection = machine.player.playerCenter.position - machine.minigunFirearm.firePoint.position;
            // Example: rageFactor 0 and healthFactor 1 give 0.5 + 0.2 + 0 = 0.7, so minSpeed =
            // (int)(20 + 4 / 0.7) = 25; both factors at 1 give 0.2 and speed 40. Min and max are
            // set equal, so the whole burst has one speed. The aim is fixed here, at the player's
            // centre when the burst starts.
            shootingSpeed = (1 - machine.rageFactor) * 0.5f + 0.2f + 0.5f * (1 - machine.healthFactor);
            machine.minigunFirearm.minSpeed = (int)(20 + 4 / shootingSpeed);
            machine.minigunFirearm.maxSpeed = machine.minigunFirearm.minSpeed;
            shootingSpeed /= 2.5f;
            // Burst size: rageFactor 0 with healthFactor 1 rounds to 6 bullets, and both at 0 give
            // 3.
            numBullets = Mathf.RoundToInt(machine.rageFactor + machine.healthFactor * 3.0f + 3);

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
            // Bullet i is fired at i × 0.1 s into the state. With 6 bullets the shots fall at 0 to
            // 0.5 s, and idle resumes at 0.7 s.
            for (int i = 0; i < numBullets; i++) {
                if (AfterOnce(i * 0.1f)) {
                    machine.isShooting = true;
                    machine.minigunFirearm.InitShoot();
                    machine.minigunAnimator.SetTrigger("Shoot");
                }
            }

            if (AfterOnce((numBullets + 1) * 0.1f)) {
                Shift(typeof(StateInactive));
                machine.isShooting = false;
            }
        }
    }

    class StateShooting2 : State<BossRail02StateMachine> {
        float shootingSpeed;

        public StateShooting2(BossRail02StateMachine machine) : base(machine) { }

        public override void OnEnter(State previousState) {
            shootingSpeed = (1 - machine.rageFactor) * 0.5f + 0.2f + 0.5f * (1 - machine.healthFactor);
            if (machine.damageableObject.isFrozen) {
                shootingSpeed *= 2f;
            }

            foreach (var firearm in machine.rocketsFirearm) {
                firearm.minSpeed = 25;
                firearm.maxSpeed = 30;
            }

            base.OnEnter(previousState);
        }

        public override void Update() {
            base.Update();

            var i = 0;

            // Each rocket is aimed along its own barrel, from the firearm's transform to its fire
            // point. This is redone every frame because the main turret keeps turning.
            foreach (var firearm in machine.rocketsFirearm) {
                firearm.shootingDirection = (firearm.firePoint.position - firearm.transform.position).normalized;
            }

            // Example: shootingSpeed 0.7 fires at 0.45 s and returns to idle at 0.8 s. Frozen
            // doubles it to 1.4, giving 0.8 s and 1.5 s.
            if (AfterOnce(0.5f * shootingSpeed + 0.1f)) {
                var j = 0;
                foreach (var firearm in machine.rocketsFirearm) {
                    firearm.InitShoot();
                    machine.rocketCannonsAnimators[j].SetTrigger("Shoot");
                    j++;
                    Debug.DrawRay(firearm.firePoint.position, firearm.shootingDirection * 100, Color.cyan, 2);
                }
            }

            if (AfterOnce(1f * shootingSpeed + 0.1f)) {
                Shift(typeof(StateInactive));
            }
        }
    }

    class StateShooting3 : State<BossRail02StateMachine> {

        public StateShooting3(StateMachineComponent machine) : base(machine) { }

        public override void OnEnter(State previousState) {
            // Every railgun starts at once, and the main turret slows to a quarter of its turn
            // rate, for example from 40 to 10°/s. OnLeave multiplies it back. Only the first
            // railgun's isShooting decides when the state ends.
            foreach (var r in machine.railGuns) {
                r.InitShoot();
            }
            machine.mainTurretRotationSpeed /= 4;
        }

        public override void Update() {
            base.Update();
            if (!machine.railGuns[0].isShooting) {
                Shift(typeof(StateInactive));
            }
        }

        public override void OnLeave(State nextState) {
            base.OnLeave(nextState);
            machine.mainTurretRotationSpeed *= 4;
        }
    }
}
