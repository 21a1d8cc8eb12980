/*
 * Runs a spider boss that fights only by shooting: a head firearm fires aimed bursts and a list of
 * hand firearms fires a scattered volley, with short rests in between. StateInactive decrements
 * shootingTimer on each entry that does not come from StateShooting2. It picks a head burst
 * (StateShooting) while the counter is above zero and a hand volley (StateShooting2) at zero, and
 * the volley resets the counter to 2 or 3. Whatever the state, Update turns the head toward the
 * player and sets or resets the close-attack trigger according to the player's distance. Burst
 * sizes, pauses and bullet speeds scale with the base class's rage and health factors and slow
 * while the boss is frozen.
 */
using UnityEngine;
using System.Collections.Generic;

public class BossSpider03StateMachine : BossStateMachine {
    // Public
    public Firearm headFirearm;
    public Animator headAnimator;
    public List<Firearm> handFirearms;

    protected override void Start() {
        // Add states
        AddState(new StateInactive(this));
        AddState(new StateShooting(this));
        AddState(new StateShooting2(this));

        // Base after
        base.Start();
    }

    public override void Update() {
        base.Update();

        Vector3 toPlayer = player.playerCenter.position - headAnimator.transform.position;
        toPlayer.Normalize();
        float za = Mathf.Atan2(toPlayer.y, toPlayer.x);
        
        // Shifting by 90° and halving turns the head half as far as the player's direction,
        // measured from straight down. Right gives 45°, up gives 90° and down gives 0°. Halved
        // angles above 90° wrap by −180°, so directly left gives −45°.
        za += Mathf.PI / 2f;
        za /= 2f;
        if (za > Mathf.PI / 2f) {
            za -= Mathf.PI;
        }

        headAnimator.transform.rotation = Quaternion.AngleAxis(za * Mathf.Rad2Deg, Vector3.forward);


        // Uses the player's transform rather than playerCenter; within 5 units AttackClose is set
        // every frame, and beyond that it is reset so an earlier trigger does not stay pending.
        if ((player.transform.position - transform.position).magnitude < 5f) {
            animator.SetTrigger("AttackClose");
        }
        else {
            animator.ResetTrigger("AttackClose");
        }
    }

    class StateInactive : State<BossSpider03StateMachine> {
        float initialDelay;
        int shootingTimer = 4;

        public StateInactive(BossSpider03StateMachine machine) : base(machine) { }

        public override void OnEnter(State previousState) {
            // The extra 0.7 s applies only to the first rest, when there is no previous state.
            initialDelay = (previousState == null) ? 0.7f : 0f;

            base.OnEnter(previousState);

            if (previousState is StateShooting2) {
                // Integer Random.Range gives 2 or 3, which is the number of head bursts before the
                // next hand volley.
                shootingTimer = Random.Range(2, 4);
            }
            else {
                shootingTimer--;
            }
        }

        public override void Update() {
            base.Update();

            // Example: health 0.3 and rage 0.2 give 0.1 + 0.3 × 0.7 × 0.8 = 0.268 s, plus
            // initialDelay on the first rest.
            if (machine.TimeInActiveState > 0.1f + 0.3f * (1f - machine.healthFactor) * (1f - machine.rageFactor) + initialDelay) {
                if (shootingTimer > 0) {
                    Shift(typeof(StateShooting));
                }
                else {
                    Shift(typeof(StateShooting2));
                }
            }
        }
    }

    class StateShooting : State<BossSpider03StateMachine> {
        float shootingSpeed;
        int numBullets;

        public StateShooting(BossSpider03StateMachine machine) : base(machine) { }

        public override void OnEnter(State previousState) {
            machine.headFirearm.shootingDirection = machine.player.playerCenter.position - machine.headFirearm.firePoint.position;
            shootingSpeed = (1f - machine.rageFactor) * 0.5f + 0.2f + 0.5f * (1f - machine.healthFactor);
            // Bullet speed is taken before shootingSpeed is divided: at 0.95, 8 + 8 / 0.95 ≈ 16.4
            // is truncated to 16, with a maximum of 20.
            machine.headFirearm.minSpeed = (int)(8f + 8f / shootingSpeed);
            machine.headFirearm.maxSpeed = machine.headFirearm.minSpeed + 4;
            // After this division the value is the burst's time step, for example 0.95 / 2.5 =
            // 0.38.
            shootingSpeed /= 2.5f;
            // Example: rage 0.2 and health 0.3 give round(0.2 + 0.9 + 3) = 4 shots.
            numBullets = Mathf.RoundToInt(machine.rageFactor + machine.healthFactor * 3f + 3);

            if (machine.damageableObject.isFrozen) {
                shootingSpeed *= 2f;
            }
            // The floor applies after the frozen doubling, so shots are never closer than 0.5 ×
            // 0.25 = 0.125 s apart.
            if (shootingSpeed < 0.25f) {
                shootingSpeed = 0.25f;
            }
            base.OnEnter(previousState);
        }

        public override void Update() {
            base.Update();

            machine.headFirearm.shootingDirection = machine.player.playerCenter.position - machine.headFirearm.firePoint.position;

            for (int i = 0; i < numBullets; i++) {
                // Shot i fires at 0.5·i·shootingSpeed + 0.1; with 0.38 and 4 shots that is 0.1,
                // 0.29, 0.48 and 0.67 s, and the state ends at 0.5 × 5 × 0.38 + 0.1 = 1.05 s.
                if (AfterOnce(0.5f * i * shootingSpeed + 0.1f)) {
                    machine.headFirearm.InitShoot();

                    machine.headAnimator.SetTrigger("Shoot");
                }
            }
            if (AfterOnce(0.5f * (numBullets + 1) * shootingSpeed + 0.1f)) {
                Shift(typeof(StateInactive));
            }
        }
    }

    class StateShooting2 : State<BossSpider03StateMachine> {
        float shootingSpeed;

        public StateShooting2(BossSpider03StateMachine machine) : base(machine) { }

        public override void OnEnter(State previousState) {

            shootingSpeed = (1f - machine.rageFactor) * 0.5f + 0.2f + 0.5f * (1f - machine.healthFactor);
            if (machine.damageableObject.isFrozen) {
                shootingSpeed *= 2f;
            }
            foreach (Firearm firearm in machine.handFirearms) {
                // A random unit vector plus three times the unit vector toward the player scatters
                // each hand's shot within about 19.5° of the player's direction.
                firearm.shootingDirection = (Random.insideUnitCircle.normalized + ((machine.player.playerCenter.position - firearm.firePoint.position).normalized).ToVector2() * 3);
                firearm.minSpeed = 4;
                firearm.maxSpeed = 5;
            }

            base.OnEnter(previousState);
        }

        public override void Update() {
            base.Update();

            if (AfterOnce(0.5f * shootingSpeed)) {
                // The Attack_02 animation starts at 0.5 × shootingSpeed, the hand volley follows
                // 0.1 s later, and the state ends at shootingSpeed + 0.1.
                machine.animator.SetTrigger("Attack_02");
            }

            if (AfterOnce(0.5f * shootingSpeed + 0.1f)) {
                foreach (Firearm firearm in machine.handFirearms) {
                    firearm.InitShoot();
                }
            }

            if (AfterOnce(1f * shootingSpeed + 0.1f)) {
                Shift(typeof(StateInactive));
            }
        }
    }
}
