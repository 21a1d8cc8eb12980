/*
 * Drives a boss through three states: a short inactive pause, a staff shot and a melee wave, with
 * the pause choosing what comes next. Each frame it also turns the head toward the player within
 * angle limits. Once getHealthPercentage drops below 0.6, it drops lightning bolts near the player
 * on a timer that shortens as the danger factor grows. Each attack state sets an animator trigger
 * on entry and acts once the clip passes a normalized time. It returns to the pause when the
 * animator is back in Idle.
 */
using UnityEngine;

public class W01BossMain03 : MainBossStateMachine, IOnDamage {
    public Animator[] voltegeAnimators;
    public Firearm staffFirearm;
    public GameObject lightingBoltPrefab;
    public Transform boltStartPosition;
    private bool isVoltageActive = false;
    private float strikeTime = 0f;
    public float timeBetweenStrikes = 2f;
    public GameObject bossWave;
    public float shieldFallTime = 0.5f;
    public float leftAngleGap = -30f;
    public float rightAngleGap = 30f;


    protected override void Start() {
        AddState(new StateInactive(this));
        AddState(new StateShooting(this));
        AddState(new StateMelee(this));

        base.Start();
    }

    public override void Update() {
        base.Update();

        //przechylanie uchwytu tak zeby sie smiesznie kierowal do gracza
        HeadRotation();

        if (damageableObject.getHealthPercentage() < 0.6) {
            if (!isVoltageActive) {
                foreach (Animator a in voltegeAnimators) {
                    a.SetTrigger("Show");
                }
                // The flag is cleared after every strike below, so the voltage animators get Show
                // again on the frame after each bolt.
                isVoltageActive = true;
            }

            strikeTime += Time.deltaTime;

            // The danger bonus is capped at 0.9 s. With the default 2 s and a danger factor of
            // 0.4, the interval is 2 − 0.6 = 1.4 s. From a factor of 0.6 up, it stays at 1.1 s.
            if (strikeTime > timeBetweenStrikes - Mathf.Clamp(GetDangerFactor() * 1.5f, 0, 0.9f)) {
                isVoltageActive = false;
                CreateLightingBoltOnRandomPostion();
                strikeTime = 0f;
            }
        }
    }

    protected void CreateLightingBoltOnRandomPostion() {
        //strike wypada koo balli plus minus jakis offset
        Vector3 newPos = new Vector3(player.transform.position.x + UnityEngine.Random.Range(-1.0f, 1.0f), boltStartPosition.position.y, 0);
        GameObject bolt = GameObject.Instantiate(lightingBoltPrefab, newPos, Quaternion.identity) as GameObject;
        bolt.GetComponentInChildren<Animator>().SetTrigger("Show");
    }

    public override void HeadRotation() {
        Vector3 positionToPlayer = GameData.FindInstance().sessionData.player.transform.position - head.transform.position;
        float angle = Mathf.Atan2(positionToPlayer.y, positionToPlayer.x);
        angle = Mathf.Rad2Deg * angle;
        // Atan2 gives the player's direction in degrees, from −180 to 180. With the default gaps,
        // directions between −60 and 90 turn the head toward 30°, and those above 90 or below −120
        // turn it toward −30°. Only the band between is followed, using angle + 90: a player
        // straight below (−90°) gives 0°, and one at −70° gives 20°.
        if ( (angle > (-90) + rightAngleGap) && angle < 90) {
            head.transform.rotation = Quaternion.RotateTowards(head.transform.rotation, Quaternion.AngleAxis(rightAngleGap, Vector3.forward), headRotatationSpeed * Time.deltaTime);
        }
        else if ( (angle > 90) || (angle < ((-90) + leftAngleGap))){
            head.transform.rotation = Quaternion.RotateTowards(head.transform.rotation, Quaternion.AngleAxis(leftAngleGap, Vector3.forward), headRotatationSpeed * Time.deltaTime);
        }
        else {
            head.transform.rotation = Quaternion.RotateTowards(head.transform.rotation, Quaternion.AngleAxis(angle + 90f, Vector3.forward), headRotatationSpeed * Time.deltaTime);
        }
    }

    public void OnDamage() {
    }

    public override void OnKill() {
        EndWorldPanel.bossNumber = 2;
        base.OnKill();
    }

    private class StateInactive : State<W01BossMain03> {
        private State previousState;

        public StateInactive(W01BossMain03 machine) : base(machine) { }

        public override void OnEnter(State previousState) {
            this.previousState = previousState;
            base.OnEnter(previousState);
        }

        public override void OnLeave(State nextState) {
            base.OnLeave(nextState);
        }

        public override void Update() {
            base.Update();


            // The wait grows from 0.3 s as healthFactor and rageFactor fall. With both at 0.5 it
            // is 0.3 + 0.3 × 0.5 × 0.5 = 0.375 s.
            if (machine.TimeInActiveState > 0.3f + 0.3f * (1f - machine.healthFactor) * (1f - machine.rageFactor)) {
                // Melee can follow only a shooting turn, and then at even odds, since Range(0, 2)
                // returns 0 or 1. Any other previous state, including none, leads to shooting, so
                // two melee turns never come in a row.
                if (previousState is StateShooting && UnityEngine.Random.Range(0, 2) == 1) {
                    Shift(typeof(StateMelee));
                } else {
                    Shift(typeof(StateShooting));
                }
            }
        }

    }

    private class StateMelee : State<W01BossMain03> {
        private State previousState;
        private bool hasAttacked;

        public StateMelee(W01BossMain03 machine) : base(machine) {  }

        public override void OnEnter(State previousState) {
            this.previousState = previousState;

            base.OnEnter(previousState);
            machine.animator.SetTrigger("Attack_02");
        }

        public override void OnLeave(State nextState) {
            base.OnLeave(nextState);
            // Clearing the flag on leave lets the next visit fire the wave again.
            hasAttacked = false;
        }

        public override void Update () {
        	base.Update();

            if(machine.animator.GetCurrentAnimatorStateInfo(0).IsName("Attack_02")) {
                // The wave fires once, when Attack_02 passes shieldFallTime of its length (half,
                // with the default 0.5).
                if(machine.animator.GetCurrentAnimatorStateInfo(0).normalizedTime > machine.shieldFallTime && !hasAttacked) {
                    hasAttacked = true;
                    machine.bossWave.GetComponent<Animator>().SetTrigger("Shoot");
                }
            }
                
            if (hasAttacked && machine.animator.GetCurrentAnimatorStateInfo(0).IsName("Idle")) {
                Shift(typeof(W01BossMain03.StateInactive));
            }
        }
    }

    private class StateShooting : State<W01BossMain03> {
        private float shootingSpeed;
        private bool hasShot;

        public StateShooting(W01BossMain03 machine) : base(machine) { }

        public override void OnEnter(State previousState) {
            hasShot = false;
            // With rageFactor 0 and healthFactor 1 this is 0.7, giving a bullet speed of (int)((19
            // + 4 / 0.7) × 0.8) + 20 = 39. The speed is taken from the value before the frozen
            // doubling and the 0.25 floor below.
            shootingSpeed = (1f - machine.rageFactor) * 0.5f + 0.2f + 0.5f * (1f - machine.healthFactor);
            machine.staffFirearm.minSpeed = (int)((19f + (4f / (shootingSpeed))) * 0.8f) + 20;
            machine.staffFirearm.maxSpeed = machine.staffFirearm.minSpeed;
            // A danger factor of 0 gives one bullet, and 1 gives 1 + round(2.4) = 3.
            machine.staffFirearm.numberOfBullets = 1 + Mathf.RoundToInt(machine.GetDangerFactor() * 2.4f);
            if (machine.damageableObject.isFrozen)
                shootingSpeed *= 2;
            if (shootingSpeed < 0.25f)
                shootingSpeed = 0.25f;
            machine.animator.SetTrigger("Attack_01");

            base.OnEnter(previousState);
        }

        public override void Update() {
            base.Update();

            // The aim is refreshed every frame, toward the position playerPositionHistory returns
            // for 0.06 rather than the player's current one.
            machine.staffFirearm.shootingDirection = machine.playerPositionHistory.GetPosition(0.06f) - machine.staffFirearm.firePoint.position;

            if(machine.animator.GetCurrentAnimatorStateInfo(0).IsName("Attack_01")) {
                // Fires once, at 70% through Attack_01. hasShot is reset only in OnEnter.
                if(machine.animator.GetCurrentAnimatorStateInfo(0).normalizedTime > 0.7f && !hasShot) {
                    hasShot = true;
                    machine.staffFirearm.InitShoot();
                }
            }

            if (hasShot && machine.animator.GetCurrentAnimatorStateInfo(0).IsName("Idle")) {
                Shift(typeof(W01BossMain03.StateInactive));
            }

        }
    }
}
