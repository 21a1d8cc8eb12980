/*
 * Runs a wall turret on top of the series-shooting machine. It starts hidden in StateInitial until
 * the player comes within a random distance, then plays Show and turns to startAngle. Once the
 * animator reaches Idle, it moves to the seeing or not-seeing state. The not-seeing state sweeps
 * between two angle limits, faster while alarmed after a hit, and hands over to the seeing state
 * when the player is spotted. Freezing halves rotation speeds, and the replacement parameter
 * methods read and write the sweep settings and, for moving turrets, two path points.
 */
using UnityEngine;
using System;

public class WallTurretShootingMachine : SeriesShootingMachine, IOnChangeIsFrozen {
    [Header("Patrolling")]
    public float[] angleLimits;
    public float startAngle;
    protected bool isAlarmed = false;
    private float alarmedTimeNow = 0;
    public float alarmedTime = 2;
    public SpriteRenderer alarmLight;
    private Color alarmLightColorBase;
    public Direction wallSideDirection;
    private Collider2D damageCollider2D;
    public bool isFlippingAroundY = true;
    public int rotationSpeed = 20;
    public int alarmedRotationSpeed = 60;
    protected float actualDemandedAngle = 0;
    protected float lastRotationAngle = 0;
    private int actualRotationSpeed;
    private int actualAlarmedRotationSpeed;

    public int minShowPlayerDistance = 10;
    public int maxShowPlayerDistance = 25;

    /// <summary>
    /// Integer Range includes the minimum and excludes the maximum, so with the defaults the value
    /// is 10 to 24. It is drawn anew on every read.
    /// </summary>
    private int showDistance { 
        get {
            return UnityEngine.Random.Range(minShowPlayerDistance, maxShowPlayerDistance);
        }
    }

    protected override void Start() {
        AddState(new StateInitial(this));
        initialState = typeof(StateInitial);

        base.Start();

        alwaysFlipsToPlayer = false;
        flipsToPlayer = false;

        // The constructor reads angleLimits[0], so angleLimits must be filled in before Start.
        AddState(new StateIdleNotSeeing(this));
        notSeeingState = typeof(StateIdleNotSeeing);
        
        alarmLightColorBase = alarmLight.color;
        damageCollider2D = GetComponent<Collider2D>();
        // The damage collider stays off while the turret is hidden. StateInitial enables it once
        // the show animation reaches Idle.
        if (damageCollider2D)
            damageCollider2D.enabled = false;
        toRotationDirection = wallSideDirection;

        actualRotationSpeed = rotationSpeed;
        actualAlarmedRotationSpeed = alarmedRotationSpeed;
        this.GetComponent<InvisibleObject>().isHidden = true;
    }

    public override void Update () {
        base.Update();

        if (isAlarmed) {
            // A hit while already alarmed does not restart this count, so the red light lasts
            // alarmedTime from the first hit of a run.
            alarmedTimeNow += Time.deltaTime;
            if (alarmedTimeNow > alarmedTime) {
                alarmedTimeNow = 0;
                isAlarmed = false;
                alarmLight.color = alarmLightColorBase;
            }
        }
    }

    public void FirearmRotation(float directionAngle, int rotationSpeed) {
        // The target is kept in the inherited targetRotation, which StateIdleNotSeeing compares
        // with the current angles to detect a sweep end.
        targetRotation = Quaternion.AngleAxis(directionAngle, Vector3.forward);
        FirearmRotation(targetRotation, rotationSpeed, false);
    }

    public override bool SearchPlayer() {
        // Acid turrets cast three rays: one along the barrel (from secondFirePoint to firePoint)
        // and two more turned by minus and plus half of firearm.angle. With the barrel at 0° and
        // an angle of 40, the rays go at −20°, 0° and 20°. Other turrets cast the barrel ray
        // alone.
        if (((DamageableObjectEnemy)GetComponent<DamageableObjectEnemy>()).damageInfo.source == DamageSource.W02AcidWallTurret || 
            ((DamageableObjectEnemy)GetComponent<DamageableObjectEnemy>()).damageInfo.source == DamageSource.W02AcidWallTurretRight || 
            ((DamageableObjectEnemy)GetComponent<DamageableObjectEnemy>()).damageInfo.source == DamageSource.W02AcidWallTurretLeft ||
            ((DamageableObjectEnemy)GetComponent<DamageableObjectEnemy>()).damageInfo.source == DamageSource.W02AcidWallTurretMoving) {
            for (int i = -1; i < 2; i++) {
                Vector3 perpendicular = Vector3.Cross(firearm.firePoint.position - secondFirePoint.position, new Vector3(0, 0, 1)).normalized; //wektor idze do gory pod katem prostym do wektora patrzacego na przeciwnika
                Vector3 angleStartDirectionVector = firearm.firePoint.position - secondFirePoint.position;

                float turretRotationAngle = (Mathf.Atan2(angleStartDirectionVector.y, angleStartDirectionVector.x) * Mathf.Rad2Deg) + ((firearm.angle / 2) * i); //rotacja turretu
                Vector3 shiftedFirearmDirection = Quaternion.AngleAxis(turretRotationAngle, Vector3.forward) * Vector3.right; //wektor przesuniety o angle z poprzedniego obiektu

                RaycastHit2D hit2D = Physics2D.Raycast(firearm.firePoint.position, shiftedFirearmDirection, viewDistance, whatToHit);
                // A ray counts only when the first collider it meets within viewDistance on the
                // whatToHit layers is the player's own object.
                if (hit2D.collider != null && hit2D.collider.gameObject == player.gameObject) {
                    playerSeenTransform = player.playerCenter;
                    return true;
                }
            }
        }
        else {
            RaycastHit2D hit2D = Physics2D.Raycast(firearm.firePoint.position, firearm.firePoint.position - secondFirePoint.position, viewDistance, whatToHit);
            if (hit2D.collider != null && hit2D.collider.gameObject == player.gameObject) { 
                playerSeenTransform = player.playerCenter;
                return true;
            }
        }
        
        return false;
    }

    public override void OnDamage() {
        base.OnDamage();
        isAlarmed = true;
        alarmLight.color = Color.red;
    }

    //Funkcje do zapisu i wczytania armaty
    public float[] GetReplacementParameters(DamageSource source) {
        if(DamageInfo.IsMovingTurret(source)) {

            PathDefinition path = ((Transform)(this.transform.parent.parent.parent)).GetComponentInChildren<PathDefinition>();
            return new float[3 + 4] {startAngle, angleLimits[0], angleLimits[1], path.Points[0].position.x, path.Points[0].position.y, path.Points[1].position.x, path.Points[1].position.y };
        }
        return new float[3] { startAngle, angleLimits[0], angleLimits[1] };
    }

    public void SetReplacementParameters(float[] replacementParameters, DamageSource source) {
        angleLimits[0] = replacementParameters[1];
        // The firearm limits take truncated values, so 45.7 becomes 45. A moving-turret source
        // reads seven entries, so the array must have been made for that kind of turret.
        upFirearmLimit = (int)replacementParameters[1];
        angleLimits[1] = replacementParameters[2];
        downFirearmLimit = (int)replacementParameters[2];
        startAngle = replacementParameters[0];
        if(DamageInfo.IsMovingTurret(source)) {
            PathDefinition path = ((Transform)(this.transform.parent.parent.parent)).GetComponentInChildren<PathDefinition>();
            path.Points[0].position = new Vector3(replacementParameters[3], replacementParameters[4]);
            path.Points[1].position = new Vector3(replacementParameters[5], replacementParameters[6]);
        }

    }


    public void OnChangeIsFrozen(bool isFrozen) {
        if (isFrozen) {
            // Integer division rounds down, so an odd speed such as 61 becomes 30. Moving turrets
            // get a path speed of 3 while frozen and 5 after, whatever it was before.
            actualAlarmedRotationSpeed = alarmedRotationSpeed / 2;
            actualRotationSpeed = rotationSpeed / 2;
            if (DamageInfo.IsMovingTurret(GetComponent<DamageableObjectEnemy>().damageInfo.source)) {
                GetComponentInParent<FollowPath>().Speed = 3;
            }
        }
        else {
            actualAlarmedRotationSpeed = alarmedRotationSpeed;
            actualRotationSpeed = rotationSpeed;
            if (DamageInfo.IsMovingTurret(GetComponent<DamageableObjectEnemy>().damageInfo.source)) {
                GetComponentInParent<FollowPath>().Speed = 5;
            }
        }
    }


    public class StateInitial : State<WallTurretShootingMachine> {
        bool isActivated = false;
        public StateInitial(WallTurretShootingMachine machine) : base(machine) {
            
        }

        public override void Update() {
            base.Update();

            // Because the distance is redrawn every frame, the trigger range varies between the
            // two limits. isActivated keeps the startAngle rotation, which is applied relative to
            // the current one, from happening more than once.
            if ((machine.player.playerCenter.position - machine.transform.position).magnitude <= machine.showDistance && machine.TimeInActiveState > machine.reactionTimeFirst && !isActivated) {
                machine.animator.SetTrigger("Show");
                machine.GetComponent<InvisibleObject>().isHidden = false;
                machine.transform.Rotate(Vector3.forward, machine.startAngle);
                isActivated = true;
            }

            if (machine.animator.GetCurrentAnimatorStateInfo(0).IsName("Idle")) {
                Shift(machine.SeePlayer ? machine.seeingState : machine.notSeeingState);
                if (machine.damageCollider2D)
                    machine.damageCollider2D.enabled = true;
            }
        }
    }

    public class StateIdleNotSeeing : State<WallTurretShootingMachine> {
        public StateIdleNotSeeing(WallTurretShootingMachine machine) : base(machine) {
            machine.actualDemandedAngle = machine.angleLimits[0];
        }

        public override void Update() {
            base.Update();

            if (machine.isAlarmed == false) {
                machine.FirearmRotation(machine.actualDemandedAngle, machine.actualRotationSpeed);
            }
            else {
                machine.FirearmRotation(machine.actualDemandedAngle, machine.actualAlarmedRotationSpeed);
            }

            // When the z angle crosses 90° between frames, the y scale is negated to mirror the
            // turret.
            if ((machine.transform.rotation.eulerAngles.z >= 90 && machine.lastRotationAngle < 90) || (machine.transform.rotation.eulerAngles.z <= 90 && machine.lastRotationAngle > 90)) {
                if (machine.isFlippingAroundY)
                    machine.transform.localScale = new Vector3(machine.transform.localScale.x, -machine.transform.localScale.y, machine.transform.localScale.z);
            }

            // The sweep turns back only when the local angles equal the target's exactly; it then
            // toggles between angleLimits[0] and angleLimits[1].
            if (machine.targetRotation.eulerAngles == machine.transform.localEulerAngles)
                machine.actualDemandedAngle = machine.actualDemandedAngle == machine.angleLimits[0] ? machine.angleLimits[1] : machine.angleLimits[0];
            machine.lastRotationAngle = machine.transform.localEulerAngles.z;

            if (machine.SeePlayer == true) {
                machine.angleToReturn = machine.lastRotationAngle;
                machine.isSideTower = !machine.isFlippingAroundY;
                Shift(machine.seeingState);
                // If more than TimeToFire has passed since the last shot, the shorter reactionTime
                // is used. For example, TimeToFire 1.5 with 3 s since the last shot gives
                // reactionTime; otherwise the full TimeToFire applies.
                machine.actualTimeToFire = machine.TimeToFire < machine.timeSinceLastShooting ? machine.reactionTime : machine.TimeToFire;
            }
        }
    }
}
