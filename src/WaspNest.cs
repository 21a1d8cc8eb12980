/*
 * Runs a nest boss through a pause and two attacks. On entering the pause, it counts the Wasp
 * objects in the scene. With none left it shoots bullets after a short wait; while wasps remain,
 * it shoots only after being hit. Crossing 90%, 50% or 25% health sends it to a second attack that
 * launches wasps from the next set of fire points. OnDamage raises recentlyHit, and leaving the
 * bullet state lowers it.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class WaspNest : BossStateMachine, IOnDamage {
    public Firearm bulletsFirearm;
    public List<Firearm> waspFirearms;
    public List<GameObject> waspsAmmoList;
    public List<FirepointsListWrapper> firePointsList;
    private bool recentlyHit = false;
    public int waspCounter = 0;

    [Serializable]
    public class FirepointsListWrapper {
        public List<Transform> list;
    }

	protected override void Start () {
	    AddState(new StateInactive(this));
        AddState(new StateShooting(this));
        AddState(new StateShooting2(this));

        base.Start();
	}

    private class StateInactive : State<WaspNest> {
        private float lastHealthPercentage;
        private int shootingTimer = 4;
        public StateInactive(StateMachineComponent machine) : base(machine) { }

        public override void OnEnter(State previousState) {
            base.OnEnter(previousState);
            // Wasps are counted only on entering the pause, so wasps that die during it do not
            // change which rule applies.
            machine.waspCounter = CommonTools.FindObjectsOfTypeInScene<Wasp>(false).Length;
        }

        public override void Update() {
            base.Update();

            if ((machine.waspCounter == 0 && machine.TimeInActiveState > 0.3f + 0.3f * (1f - machine.healthFactor) * (1f - machine.rageFactor)) ||
                (machine.waspCounter != 0 && machine.recentlyHit == true)) {
                Shift(typeof(StateShooting));
            }

            // Each check compares against last frame's health, so each threshold fires once.
            // lastHealthPercentage starts at 0, so the first frame cannot trigger any.
            if (lastHealthPercentage > 0.9 && machine.damageableObject.getHealthPercentage() <= 0.9) {
                Shift(typeof(StateShooting2));
            }

            if (lastHealthPercentage > 0.5 && machine.damageableObject.getHealthPercentage() <= 0.5) {
                Shift(typeof(StateShooting2));
            }

            if (lastHealthPercentage > 0.25 && machine.damageableObject.getHealthPercentage() <= 0.25) {
                Shift(typeof(StateShooting2));
            }

            lastHealthPercentage = machine.damageableObject.getHealthPercentage();
        }


    }

    private class StateShooting : State<WaspNest> {
        private float shootingSpeed;
        private int numBullets;

        public StateShooting(WaspNest machine) : base(machine) { }

        public override void OnEnter(State previousState) {
            // With rageFactor 0 and healthFactor 1 this is 0.7. That gives a bullet speed of
            // (int)(7 + 4 / 0.7) = 12 to 15, a timing value of 0.28 after the division, and
            // round(0 + 8 + 4) = 12 bullets, capped at 14.
            shootingSpeed = (1f - machine.rageFactor) * 0.5f + 0.2f + 0.5f*(1f - machine.healthFactor);
            machine.bulletsFirearm.minSpeed = (int)(7f + 4f / shootingSpeed);
            machine.bulletsFirearm.maxSpeed = machine.bulletsFirearm.minSpeed + 3;
            shootingSpeed /= 2.5f;
            numBullets = 1;
            machine.bulletsFirearm.numberOfBullets = Mathf.RoundToInt(machine.rageFactor + machine.healthFactor * 8 + 4);
            machine.bulletsFirearm.maxNumberOfBullets = machine.bulletsFirearm.numberOfBullets + 2;
            if (machine.damageableObject.isFrozen)
                shootingSpeed *= 2;
            if (shootingSpeed < 0.25f)
                shootingSpeed = 0.25f;
            base.OnEnter(previousState);
        }

        public override void OnLeave(State nextState) {
            base.OnLeave(nextState);
            machine.recentlyHit = false;
        }

        public override void Update() {
            base.Update();

            for (int i = 0; i < numBullets; i++) {
                if (AfterOnce(0.5f * i * shootingSpeed + 0.1f)) {
                    machine.bulletsFirearm.InitShoot();
                    machine.animator.SetTrigger("Attack_01");
                }
            }

            // With one bullet and the 0.28 from above, the shot comes at 0.1 s and the state ends
            // at 0.5 × 4 × 0.28 + 0.1 = 0.66 s.
            if (AfterOnce(0.5f * (numBullets + 3) * shootingSpeed + 0.1f))
                Shift(typeof(StateInactive));
        }
    }
    private class StateShooting2 : State<WaspNest> {
        private float shootingSpeed;
        /// <summary>
        /// The state object is created once in Start, so shootCount persists and each visit uses
        /// the next firePointsList entry. The list needs one entry per visit.
        /// </summary>
        public int shootCount = 0;
        public StateShooting2(StateMachineComponent machine) : base(machine) { }

        public override void OnEnter(State previousState) {
            shootingSpeed = (1f - machine.rageFactor) * 0.5f + 0.2f + 0.5f*(1f - machine.healthFactor);
            if (machine.damageableObject.isFrozen)
                shootingSpeed *= 2;
            base.OnEnter(previousState);
        }

        public override void Update() {
            base.Update();
            // With shootingSpeed 0.7, the attack trigger comes at 0.35 s, the wasps leave at 0.45
            // s and the state ends at 0.8 s.
            if (AfterOnce(0.5f * shootingSpeed)) {
                machine.animator.SetTrigger("Attack");
            }

            if (AfterOnce(0.5f * shootingSpeed + 0.1f)) {
                int counter = 0;
                // The i-th fire point of the set uses the i-th wasp firearm, so waspFirearms needs
                // as many entries as the largest set. Each shot aims away from the nest's position
                // with a random ammo prefab.
                foreach(Transform tr in machine.firePointsList[shootCount].list) { 
                    machine.waspFirearms[counter].firePoint = tr;
                    machine.waspFirearms[counter].shootingDirection = machine.waspFirearms[counter].firePoint.position - machine.transform.position;
                    machine.waspFirearms[counter].ammo = machine.waspsAmmoList[UnityEngine.Random.Range(0, machine.waspsAmmoList.Count)];
                    machine.waspFirearms[counter].shootCountdown = 0;
                    machine.waspFirearms[counter].InitShoot();
                    counter++;
                }
                shootCount++;
            }

            if (AfterOnce(1f * shootingSpeed + 0.1f)) {
                Shift(typeof(StateInactive));
            }
        }
    }

    public void OnDamage() {
        recentlyHit = true;
    }
}
