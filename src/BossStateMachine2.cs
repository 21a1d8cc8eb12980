/*
 * Base for bosses built from configurable shooting states. StateInactive rests, then picks
 * StateShooting or StateShooting2, both StateShootingTemplate instances whose firearms, aim type,
 * firing pattern and counts come from public fields. The template aims every listed firearm on
 * entry and each frame, fires numBullets volleys spaced by a danger-scaled interval, then shifts
 * back to StateInactive. canShoot gates both leaving StateInactive and staying in a shooting
 * state. FirearmToPlayerRotation is a helper that turns a firearm object toward the player.
 */
using UnityEngine;
using System.Collections.Generic;

public class BossStateMachine2 : BossStateMachine {
    /// <summary>
    /// When false, StateInactive stays put and a running shooting state shifts to StateInactive on
    /// its next Update.
    /// </summary>
    protected bool canShoot = true;
    
    protected override void Start() {
        base.Start();
    }

    public override void Update () {
        base.Update();
    }

    protected void FirearmToPlayerRotation(GameObject firearmGameObject, float rotationSpeed) {
        Quaternion oldRotation = firearmGameObject.transform.localRotation;
        // The direction is measured from the boss's transform rather than the firearm's, and z is
        // dropped so only the 2D angle counts.
        Vector3 toPlayerVector = (player.playerCenter.position - transform.position).normalized;
        toPlayerVector.z = 0;
        float angle = Mathf.Atan2(toPlayerVector.y, toPlayerVector.x);
        angle *= Mathf.Rad2Deg;

        // The target is the boss-to-player angle plus 180°, so a player straight to the right
        // gives 180°; the turn is limited to rotationSpeed degrees per second.
        Quaternion wantedRotation = Quaternion.AngleAxis(angle + 180f, Vector3.forward);

        firearmGameObject.transform.localRotation = Quaternion.RotateTowards(oldRotation, wantedRotation, Time.deltaTime * rotationSpeed);
    }

    protected class StateInactive : State<BossStateMachine2> {
        int shootingTimer = 4;

        public StateInactive(BossStateMachine2 machine) : base (machine) { }

        public override void OnEnter(State previousState) {
            base.OnEnter(previousState);

            if (previousState is StateShooting2) {
                // Gives 1 to 3, which is the number of StateShooting runs before StateShooting2
                // comes again; the initial 4, decremented on first entry, gives three.
                shootingTimer = Random.Range(1, 4);
            }
            else {
                shootingTimer--;
            }
        }

        public override void Update() {
            base.Update();

            // Example: health 0.3 and rage 0.2 give a rest of 0.268 s, and the state waits longer
            // while canShoot is false.
            if (machine.TimeInActiveState > 0.1f + 0.3f * (1f - machine.healthFactor) * (1f - machine.rageFactor) && machine.canShoot) {
                if (shootingTimer > 0) {
                    Shift(typeof(StateShooting));
                }
                else {
                    Shift(typeof(StateShooting2));
                }
            }
        }
    }

    /// <summary>
    /// Separate types let Shift target each pattern and let StateInactive tell which one it came
    /// from.
    /// </summary>
    protected class StateShooting : StateShootingTemplate {
        public StateShooting(BossStateMachine2 machine) : base(machine) { }
    }

    protected class StateShooting2 : StateShootingTemplate {
        public StateShooting2(BossStateMachine2 machine) : base(machine) { }
    }

    protected class StateShootingTemplate : State<BossStateMachine2> {
        private float shootingSpeed;
        private int numBullets;

        public StateShootingTemplate(BossStateMachine2 machine) : base(machine) { }

        /// <summary>
        /// Each firearm's speed is minSpeed + 4 / shootingSpeed, truncated, with the maximum equal
        /// to the minimum.
        /// </summary>
        public int minSpeed;
        /// <summary>
        /// The number of volleys per run, copied into numBullets.
        /// </summary>
        public int minNumBulletsInRow;
        /// <summary>
        /// Each shot's bullet count is 1 + round(danger × this value); danger 0.8 with modifier 2.5
        /// gives 3 bullets over a 20° angle at 10° spread.
        /// </summary>
        public float bulletsCountModifier;
        
        public AimType aimType;
        public enum AimType { ToPlayer, InFrontOfSelf }
        public ShootingType shootingType;
        public enum ShootingType { AllFirearms, SingleFirearmSequence, ChoosenNthFirearms }

        public List<Firearm> firearms = new List<Firearm>();
        /// <summary>
        /// Used by InFrontOfSelf and paired with firearms by index; the shot points from the second
        /// point through the fire point.
        /// </summary>
        public List<Transform> secondFirePoints = new List<Transform>();
        public bool randomFirstInSequence;
        /// <summary>
        /// Kept between runs so SingleFirearmSequence continues with the next firearm instead of
        /// restarting.
        /// </summary>
        public Firearm lastFirearmInSequence;
        int ifirearm;
        /// <summary>
        /// Used by ChoosenNthFirearms, whose step is firearms.Count / (this + round(danger / 1.5)).
        /// </summary>
        public int numberOfActiveFirearmsInSerie;

        public override void OnEnter(State previousState) {
            // Falls back to the session player when the machine's reference is still empty.
            if (!machine.player) {
                machine.player = GameData.FindInstance().sessionData.player;
            }
            int i = 0;
            foreach (Firearm firearm in firearms) {
                if (aimType == AimType.ToPlayer) {
                    firearm.shootingDirection = machine.player.playerCenter.position - firearm.firePoint.position;
                }
                else {
                    firearm.shootingDirection = firearm.firePoint.position - secondFirePoints[i].position;
                }
                // The same value is recomputed for every firearm. With rage 0.2 and health 0.3 it
                // is 0.95, so bullets get minSpeed + 4 (4.2 truncated), and the interval base then
                // becomes 0.38.
                shootingSpeed = (1f - machine.rageFactor) * 0.5f + 0.2f + 0.5f * (1f - machine.healthFactor);
                firearm.minSpeed = (int)(minSpeed + 4f / shootingSpeed);
                firearm.maxSpeed = firearm.minSpeed;
                shootingSpeed /= 2.5f;
                numBullets = minNumBulletsInRow;
                firearm.numberOfBullets = 1 + Mathf.RoundToInt(machine.GetDangerFactor() * bulletsCountModifier);
                firearm.angle = 10 * (firearm.numberOfBullets - 1);
                firearm.actualSpread = (firearm.numberOfBullets > 1) ? 10 : 0;
                i++;
            }

            // Freezing doubles the interval after the division, then a 0.25 floor applies; with an
            // empty list, shootingSpeed and numBullets keep their previous values (zero at first).
            if (machine.damageableObject && machine.damageableObject.isFrozen) {
                shootingSpeed *= 2f;
            }

            if (shootingSpeed < 0.25f) {
                shootingSpeed = 0.25f;
            }

            // The sequence starts at a random index, or else at the one after
            // lastFirearmInSequence, wrapping to 0 after the last firearm or when none is recorded
            // or found.
            if (randomFirstInSequence) {
                ifirearm = UnityEngine.Random.Range(0, firearms.Count);
            }
            else {
                ifirearm = (lastFirearmInSequence && firearms.IndexOf(lastFirearmInSequence) != firearms.Count - 1) ? 
                    firearms.IndexOf(lastFirearmInSequence) + 1 : 
                    0;
            }

            base.OnEnter(previousState);
        }

        public override void OnLeave(State nextState) {
            base.OnLeave(nextState);
        }

        public override void Update() {
            base.Update();

            if (!machine.canShoot) {
                Shift(typeof(StateInactive));
            }

            int i = 0;
            foreach (Firearm firearm in firearms) {
                if (aimType == AimType.ToPlayer) {
                    firearm.shootingDirection = machine.player.playerCenter.position - firearm.firePoint.position;
                }
                else {
                    firearm.shootingDirection = firearm.firePoint.position - secondFirePoints[i].position;
                }
                i++;
            }

            for (int i2 = 0; i2 < numBullets; i2++) {
                // Volley i2 fires at 0.5·i2·shootingSpeed + 0.1 s; with 0.38 and 3 volleys that is
                // 0.1, 0.29 and 0.48 s.
                if (AfterOnce(0.5f * i2 * shootingSpeed + 0.1f)) {
                    if (shootingType == ShootingType.AllFirearms) {
                        foreach (Firearm firearm in firearms) {
                            firearm.InitShoot();
                        }
                    }
                    else if (shootingType == ShootingType.SingleFirearmSequence) {
                        // One firearm fires per volley, and the index advances with the same wrap
                        // rule as in OnEnter.
                        firearms[ifirearm].InitShoot();
                        lastFirearmInSequence = firearms[ifirearm];
                        ifirearm = (lastFirearmInSequence && firearms.IndexOf(lastFirearmInSequence) != firearms.Count - 1) ? 
                            firearms.IndexOf(lastFirearmInSequence) + 1 : 
                            0;
                    }
                    else if (shootingType == ShootingType.ChoosenNthFirearms) {
                        // Integer step, with a random start below it. For example 12 firearms, 3
                        // active and danger 0.8 (rounding to 1) give a step of 3 and a start from
                        // 0 to 2, so four firearms fire.
                        int nthFirearmIndex = UnityEngine.Random.Range(0, firearms.Count / (numberOfActiveFirearmsInSerie + Mathf.RoundToInt(machine.GetDangerFactor() / 1.5f)));
                        while (nthFirearmIndex < firearms.Count) {
                            Debug.Log(nthFirearmIndex);
                            firearms[nthFirearmIndex].InitShoot();
                            // Max with 1 keeps the loop advancing when the integer step is 0, in
                            // which case every firearm from index 0 fires.
                            nthFirearmIndex += Mathf.Max(1, firearms.Count / (numberOfActiveFirearmsInSerie + Mathf.RoundToInt(machine.GetDangerFactor() / 1.5f)));
                        }
                    }
                }
            }

            // The run ends three intervals after the last volley slot; with 3 volleys and 0.38
            // that is 0.5 × 6 × 0.38 + 0.1 = 1.24 s.
            if (AfterOnce(0.5f * (numBullets + 3) * shootingSpeed + 0.1f)) {
                Shift(typeof(StateInactive));
            }
        }
    }
}
