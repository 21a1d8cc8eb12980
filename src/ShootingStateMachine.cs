/*
 * Drives a ranged enemy through five states (initial, idle seeing, idle not seeing, shooting and
 * close attack) that are registered in Start and advanced by the base Update. Each state reads the
 * enclosing component's fields and helpers. It checks sight with SearchPlayer, aims the head and
 * firearm with the HeadRotation and FirearmRotation overloads, and counts down actualTimeToFire
 * before moving to shooting. Sight range shrinks each frame through viewDistanceModifier.
 * playerSeenTransform and targetRotation are set by the sight and aiming helpers and read later by
 * the states.
 */
using System;
using UnityEngine;

public class ShootingStateMachine : StateMachineComponent, IDisableOnFreeze, IOnDamage
{
    public Animator animator;

    /// <summary>
    /// Last rotation the firearm was sent toward; StateIdleSeeing only fires once the firearm's
    /// local z angle equals this value exactly, unless the firearm is not rotatable.
    /// </summary>
    protected Quaternion targetRotation;
    public FlippableObject flippableObject;

    public LayerMask whatToHit;

    protected PlatformerCharacter2D player;
    private Transform firePoint;
    public Transform secondFirePoint;
    /// <summary>
    /// Seconds accumulated toward the next close attack trigger; reset on entering StateCloseAttack
    /// and after each trigger.
    /// </summary>
    protected float actualToCloseAttackTime; //close attack
    [Header("Close Attack")]
    public bool hasAttackClose = true;
    public float closeDamage = 10f;  //close attack
    public float closeAttackFeedbackModifier = 20; //close attack
    public float closeAttackTime = 0.5f; //close attack

    [Header("")]
    public Transform enemyHead;
    public bool isAlwaysLookingAtPlayer;
    public int downHeadLimit = 360;
    public int upHeadLimit = 360;
    public bool isLookingAtPlayer;

    [Header("")]
    public Firearm firearm;
    public bool isAlwaysFirearmRotatable;
    public bool isFirearmRotatable;
    public int upFirearmLimit = 90;
    public int downFirearmLimit = 90;
    public int firearmRotationSpeed = 360;
    public Transform playerSeenTransform;

    [Header("")]
    public int xViewDistance;
    public int yViewDistance;
    /// <summary>
    /// Scale applied to every view and close range; recomputed each Update, so 1 means unmodified.
    /// </summary>
    private float viewDistanceModifier = 1;

    [Header("")]
    public bool fireOnceAfterNoticingPlayer;
    public float reactionTimeFirst = 1;
    public float reactionTime = 0.5f;
    public float timeToFire = 2;
    public float delayOnDamage = 0.1f;

    public ParticleSystem fxSee_01;
    public ParticleSystem fxSee_02;
    public Transform particleSeePoint;

    protected bool flipsToPlayer = true;
    protected bool alwaysFlipsToPlayer = true;
    /// <summary>
    /// Stays true or false from the last time the flip branch in FlipToPlayer actually ran, and is
    /// not reset on frames where that branch is skipped.
    /// </summary>
    protected bool flippedThisFrame = false;

    //STATES
    protected Type initialState;
    protected Type shootingState;
    protected Type seeingState;
    protected Type notSeeingState;
    protected Type closeAttackState;

    /// <summary>
    /// Seconds StateIdleSeeing must spend in the state before shooting; set to reactionTime when
    /// the player is reacquired, to TimeToFire after a shot, and raised by OnDamage.
    /// </summary>
    public float actualTimeToFire;
    protected Direction toRotationDirection;
    /// <summary>
    /// Offset that moves the limits so the up limit becomes zero in the Down branch of
    /// FirearmRotation; once it is nonzero the shift is not applied again.
    /// </summary>
    private int tempAngleDiff;

    internal bool SeePlayer
    {
        // Runs the full raycast search on every read, up to nine raycasts, and updates
        // playerSeenTransform as a side effect.
        get { return SearchPlayer(); }
    }

    protected float viewDistance
    {
        // Length of the box diagonal, used as the raycast length; for example x 10 and y 5 with
        // modifier 1 give about 11.18.
        get { return new Vector2(xViewDistance, yViewDistance).magnitude * viewDistanceModifier; }
    }

    private float actualXViewDistance
    {
        get { return xViewDistance * viewDistanceModifier; }
    }

    private float actualYViewDistance
    {
        get { return yViewDistance*viewDistanceModifier; }
    }

    public float TimeToFire
    {
        // Scaled by the global enemy frequency, so a frequency of 0.5 with timeToFire 2 gives a 1
        // second interval.
        get { return timeToFire * GameMaster.gm.enemiesGlobalShootingFrequency; }
    }


    protected override void Start()
    {
        if (!flippableObject)
        {
            flippableObject = GetComponent<FlippableObject>();
        }

        // The component must have a firearm assigned, because its fire point is read here without
        // a null check.
        firePoint = firearm.firePoint;		// SETS THE FIREPOINT DIRECTLY FROM THE FIREARM TO AVOID THE NEED OF A SECOND POINT

        // A mask of 0 hits nothing, so it falls back to the Default and Player layers; Default
        // geometry then blocks sight.
        if (whatToHit == 0)
        {
            whatToHit = (1 << LayerMask.NameToLayer("Default")) | (1 << LayerMask.NameToLayer("Player"));
        }

        player = GameData.FindInstance().sessionData.player;

        // Each state is registered once, and its type is stored so that states can shift to it by
        // field instead of naming the class.
        AddState(new StateInitial(this));
        AddState(new StateIdleSeeing(this));
        AddState(new StateIdleNotSeeing(this));
        AddState(new StateShooting(this));
        AddState(new StateCloseAttack(this));

        initialState = typeof(StateInitial);
        shootingState = typeof(StateShooting);
        seeingState = typeof(StateIdleSeeing);
        notSeeingState = typeof(StateIdleNotSeeing);
        closeAttackState = typeof(StateCloseAttack);

        base.Start();
        // The always flags force the per-state flags on after base.Start, so the later rotation
        // checks only need the per-state flags.
        if (isAlwaysLookingAtPlayer) { isLookingAtPlayer = true; }
        if (isAlwaysFirearmRotatable) { isFirearmRotatable = true; }

        
    }

    public override void Update()
    {
        base.Update();
        // Each unit of that inventory modifier removes one percent of range; a value of 20 gives
        // 0.8, and 100 or more gives zero or negative range.
        viewDistanceModifier = 1 - GameData.FindInstance().sessionData.inventory.modifiers[79]*0.01f;
    }

    public virtual void RotateToPlayerDirection()
    {
        // Flipping happens first so flippedThisFrame is current; the firearm is not rotated on the
        // frame of a flip.
        FlipToPlayer();

        if (isFirearmRotatable && !flippedThisFrame)
        {
            FirearmRotation(playerSeenTransform.position, firearmRotationSpeed);
        }

        if (isLookingAtPlayer)
        {
            HeadRotation(playerSeenTransform.position, upHeadLimit, downHeadLimit);
        }
    }

    /// <summary>
    /// Bails out early with the cheap box test, then casts from each present origin to each present
    /// target point. The first ray whose first hit is the player object wins, so origin order
    /// (head, fire point, second fire point) and target order (center, top, bottom) set priority.
    /// </summary>
    public virtual bool SearchPlayer()
    {
        Transform[] origins = { enemyHead, firePoint, secondFirePoint };
        Transform[] targets = { player.playerCenter, player.playerTop, player.playerBottom };

        if (!PlayerInViewDistance()) { return false; }

        foreach (Transform origin in origins)
        {
            if (origin)
            {
                foreach (Transform target in targets)
                {
                    if (target)
                    {
                        // The ray stops at the first collider on whatToHit, so any Default layer
                        // collider in front of the player makes this ray fail.
                        RaycastHit2D collision = Physics2D.Raycast(origin.position, target.position - origin.position, viewDistance, whatToHit);

                        if (collision.collider != null && collision.collider.gameObject == player.gameObject)
                        {
                            // Remembered so the aiming helpers and StateIdleNotSeeing keep
                            // pointing at the last point that was actually visible.
                            playerSeenTransform = target;
                            return true;
                        }
                    }
                }
            }
        }

        return false;
    }

    public void SetShootingDirection(Vector2 aimPoint)
    {
        // Direction runs from the cached fire point toward the aim point, not normalized.
        firearm.shootingDirection = aimPoint.ToVector3() - firePoint.position;
    }

    public void SetShootingDirection(Vector3 direction)
    {
        firearm.shootingDirection = direction;
    }

    public void FlipToPlayer()
    {
        // With alwaysFlipsToPlayer set, SeePlayer is never evaluated here, which avoids another
        // raycast search.
        if (flipsToPlayer && (alwaysFlipsToPlayer || SeePlayer))
        {
            flippedThisFrame = false;
            bool wasFacingRight = flippableObject.facingRight;
            flippableObject.FlipToPlayer();
            if (wasFacingRight != flippableObject.facingRight)
            {
                flippedThisFrame = true;
            }
        }
    }

    /// <summary>
    /// Axis-aligned box test: the horizontal and vertical checks each pass if any one of the three
    /// player points is inside, and they may be satisfied by different points.
    /// </summary>
    public bool PlayerInViewDistance()
    {
        return (
            (Math.Abs((player.playerCenter.position - transform.position).x) <= actualXViewDistance
            || Math.Abs((player.playerTop.position - transform.position).x) <= actualXViewDistance
            || Math.Abs((player.playerBottom.position - transform.position).x) <= actualXViewDistance)
            &&
            (Math.Abs((player.playerCenter.position - transform.position).y) <= actualYViewDistance
            || Math.Abs((player.playerTop.position - transform.position).y) <= actualYViewDistance
            || Math.Abs((player.playerBottom.position - transform.position).y) <= actualYViewDistance)
            );
    }

    public bool PlayerInCloseRange()
    {
        if (!player)
        {
            player = GameData.FindInstance().sessionData.player;
        }
        // Fixed radius of 5 units around this transform, shrunk by the same modifier as the view
        // box.
        return (player.playerCenter.position - transform.position).magnitude <= 5 * viewDistanceModifier;
    }

    public void FirearmRotation (Transform point, int rotationSpeed)
    {
        FirearmRotation(point.position, rotationSpeed);
    }

    public void FirearmRotation (Vector2 position, int rotationSpeed)
    {
        FirearmRotation(position, rotationSpeed, 0);
    }

    /// <summary>
    /// Rotates the firearm by the angle between the directions from this transform to fromPosition
    /// and to toPosition, keeping it within the up and down limits. When the current or predicted
    /// angle would leave the allowed band, it instead turns toward the nearer limit at speed 100
    /// through the Quaternion overload.
    /// </summary>
    public void FirearmRotation(Vector2 fromPosition, Vector2 toPosition, float returnToAngle)
    {
        float rotationRad = -Mathf.Atan2((fromPosition - transform.position.ToVector2()).y, (fromPosition - transform.position.ToVector2()).x) * Mathf.Rad2Deg
                            + Mathf.Atan2((toPosition - transform.position.ToVector2()).y, (toPosition - transform.position.ToVector2()).x) * Mathf.Rad2Deg;
        float actualRotation = firearm.transform.rotation.eulerAngles.z;
        float predictedRotation = rotationRad + actualRotation;
        if (toRotationDirection != Direction.Down)
        {
            if (toRotationDirection == Direction.Right)
            {
                // Facing right mirrors the rotation, so the same world-space angle change turns
                // the firearm the other way.
                rotationRad = -rotationRad;
            }
            if (((actualRotation > upFirearmLimit && actualRotation < 0) || (actualRotation > upFirearmLimit + 360 && actualRotation < 360)
                    || (actualRotation > 0 && actualRotation < downFirearmLimit))
                && ((predictedRotation > upFirearmLimit && predictedRotation < 0) || (predictedRotation > upFirearmLimit + 360 && predictedRotation < 360)
                    || (predictedRotation > 0 && predictedRotation < downFirearmLimit)))
            {
                firearm.transform.rotation *= Quaternion.Euler(0, 0, rotationRad);
            }
            else if ((actualRotation > downFirearmLimit && actualRotation < 180) || (predictedRotation > downFirearmLimit && predictedRotation < 180))
            {
                targetRotation = Quaternion.AngleAxis(downFirearmLimit, Vector3.forward);
                FirearmRotation(targetRotation, 100, false);
            }
            else if ((actualRotation >= 180 && actualRotation < 360 + upFirearmLimit) || (predictedRotation >= 180 && predictedRotation < 360 + upFirearmLimit))
            {
                targetRotation = Quaternion.AngleAxis(upFirearmLimit + 360, Vector3.forward);
                FirearmRotation(targetRotation, 100, false);
            }
        }
        else
        {
            // The limits are reordered so up is no larger than down; this writes to the serialized
            // fields and persists.
            if (upFirearmLimit > downFirearmLimit)
            {
                int interchange = downFirearmLimit;
                downFirearmLimit = upFirearmLimit;
                upFirearmLimit = interchange;
            }
            // Shifts the range to start at zero: up 30 and down 120 become up 0 and down 90, with
            // tempAngleDiff 30.
            if (upFirearmLimit != 0 && tempAngleDiff == 0)
            {
                tempAngleDiff = upFirearmLimit;
                downFirearmLimit -= upFirearmLimit;
                upFirearmLimit = 0;
            }
            // With a span under 180, the angles are shifted into the same zero-based frame as the
            // limits.
            if (downFirearmLimit - upFirearmLimit < 180)
            {
                actualRotation -= tempAngleDiff;
                if (actualRotation > 360)
                {
                    actualRotation -= 360;
                }
                predictedRotation -= tempAngleDiff;
                if (predictedRotation > 360)
                {
                    predictedRotation -= 360;
                }
            }
            // Angle opposite the middle of the band; with up 0 and down 90 it is 225, and it
            // decides on which side of the band an angle outside it lies.
            int limitAverage = (upFirearmLimit + downFirearmLimit) / 2 + 180;
            if ((actualRotation <= upFirearmLimit && actualRotation > limitAverage && actualRotation > 0) || (predictedRotation <= upFirearmLimit && predictedRotation > limitAverage && predictedRotation > 0)
                    || (actualRotation <= upFirearmLimit && actualRotation < limitAverage && actualRotation < 0) || (predictedRotation <= upFirearmLimit && predictedRotation < limitAverage && predictedRotation < 0))
            {
                // Clamped at the up side; tempAngleDiff converts back to the unshifted frame.
                targetRotation = Quaternion.AngleAxis(tempAngleDiff, Vector3.forward);
                FirearmRotation(targetRotation, 100, false);
            }
            else 
                if ((actualRotation >= downFirearmLimit && actualRotation > limitAverage && actualRotation > 0) || (predictedRotation >= downFirearmLimit && predictedRotation > limitAverage && predictedRotation > 0)
                    || (actualRotation >= downFirearmLimit && actualRotation < limitAverage && actualRotation < 0) || (predictedRotation >= downFirearmLimit && predictedRotation < limitAverage && predictedRotation < 0))
            {
                targetRotation = Quaternion.AngleAxis(downFirearmLimit + tempAngleDiff, Vector3.forward);
                FirearmRotation(targetRotation, 100, false);
            } else if (actualRotation > upFirearmLimit && actualRotation < downFirearmLimit
                       && predictedRotation > upFirearmLimit && predictedRotation < downFirearmLimit)
            {
                firearm.transform.rotation *= Quaternion.Euler(0, 0, rotationRad);
            }
        }
    }

    /// <summary>
    /// Aims at a world position measured from secondFirePoint. The angle is normalized to the range
    /// 0 to 360 and clamped per facing side, then sent to the Quaternion overload.
    /// </summary>
    public void FirearmRotation(Vector2 position, int rotationSpeed, int angleShift)
    {
        Vector3 rotationVector = position.ToVector3() - secondFirePoint.position;
        rotationVector = rotationVector.normalized;
        float rotationDegree = Mathf.Atan2(rotationVector.y, rotationVector.x) * Mathf.Rad2Deg;
        rotationDegree += rotationDegree < 0 ? 360 : 0;
        rotationDegree -= rotationDegree >= 360 ? 360 : 0;
        // These offsets make the clamp bounds equal the limits themselves: facing right, the upper
        // bound is 90 minus this value, which is upFirearmLimit.
        int upRotationLimitCalc = 90 - upFirearmLimit;
        int downRotationLimitCalc = 90 - downFirearmLimit;
        if (!flippableObject.facingRight)
        {
            // Facing left, angles in the lower half are clamped to 180 through 180 plus the down
            // limit, for example 200 with down 90 stays 200 and becomes a 20 degree local
            // rotation; upper half angles are clamped by the up limit.
            rotationDegree = rotationDegree > 180 ? Mathf.Clamp(rotationDegree, 180, 270 - downRotationLimitCalc) : 360 - Mathf.Clamp(-(rotationDegree - 360), 180, 270 - upRotationLimitCalc);
            targetRotation = Quaternion.AngleAxis(rotationDegree - 180, Vector3.forward);
        }
        else
        {
            // Facing right, angles below 90 plus angleShift are clamped to 0 through the up limit,
            // for example 30 with up 90 gives -30 as a local z rotation; other angles are kept
            // within the down limit below 360.
            rotationDegree = rotationDegree < 90 + angleShift ? Mathf.Clamp(rotationDegree, 0, 90 - upRotationLimitCalc) : 360 - Mathf.Clamp(-(rotationDegree - 360), 0, 90 - downRotationLimitCalc);
            targetRotation = Quaternion.AngleAxis(-rotationDegree, Vector3.forward);
        }
        FirearmRotation(targetRotation, rotationSpeed, false);
    }

    public void FirearmRotation(Quaternion rotationQuaternion, int rotationSpeed, bool inverse = false)
    {
        if (inverse)
        {
            rotationQuaternion = Quaternion.Inverse(rotationQuaternion);
        }
        // Step per frame in degrees is rotationSpeed times about 1.745 times deltaTime; speed 100
        // at 60 frames per second turns about 2.9 degrees.
        firearm.transform.localRotation = Quaternion.RotateTowards(firearm.transform.localRotation, rotationQuaternion,
            rotationSpeed * Mathf.Deg2Rad * Time.deltaTime * 100);
    }

    public void HeadRotation(Transform point)
    {
        // Limits of 360 up and down are wide enough that the clamp never applies.
        HeadRotation(point, 360, 360);
    }

    public void HeadRotation(Transform target, int upLimit, int downLimit)
    {
        HeadRotation(enemyHead, target.position, upLimit, downLimit);
    }

    public void HeadRotation(Vector2 target, int upLimit, int downLimit)
    {
        HeadRotation(enemyHead, target, upLimit, downLimit);
    }

    /// <summary>
    /// Turns the head by half the angle to the target, mirrored into the front half-plane, then
    /// clamps it; exactly 90, -90 or 180 degrees match no branch and leave the head unchanged.
    /// </summary>
    public void HeadRotation(Transform head, Vector2 targetPosition, int upRotationLimit, int downRotationLimit)
    {
        Vector3 direction = (targetPosition).ToVector3() - head.position;
        direction.z = 0;
        float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
        if (angle > -90 && angle < 90)
        {
            // Target ahead: 60 degrees gives 30, then the clamp bounds it to minus the up limit
            // through the down limit.
            head.rotation = Quaternion.AngleAxis(Mathf.Clamp(angle / 2, -upRotationLimit, downRotationLimit), Vector3.forward);
        }
        else if (angle > 90 && angle < 180)
        {
            // Target up and behind: 120 degrees gives 60 - 90 = -30.
            head.rotation = Quaternion.AngleAxis(Mathf.Clamp(angle / 2 - 90, -upRotationLimit, downRotationLimit), Vector3.forward);
        }
        else if (angle > -180 && angle < -90)
        {
            // Target down and behind: -120 degrees gives -60 + 90 = 30.
            head.rotation = Quaternion.AngleAxis(Mathf.Clamp(angle / 2 + 90, -upRotationLimit, downRotationLimit), Vector3.forward);
        }
    }

    public virtual void OnDamage()
    {
        // Each hit delays the next shot while the delay is under twice the interval; with
        // TimeToFire 2 and delay 0.1 it stops growing just under 4.1.
        if (actualTimeToFire < TimeToFire*2)
        {
            actualTimeToFire += delayOnDamage;
        }
    }

    public float DirectionToAngle(Vector3 direction)
    {
        direction = direction.normalized;
        return Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
    }

    #region STATES

    public class StateInitial : State<ShootingStateMachine>
    {
        /// <summary>
        /// Continuous time the player has been visible; any frame without sight resets it.
        /// </summary>
        private float seeingPlayerTime;
        
        public StateInitial(StateMachineComponent machine) : base(machine) { }

        public override void Update()
        {
            if (machine.SeePlayer)
            {
                seeingPlayerTime += Time.deltaTime;
                machine.RotateToPlayerDirection();
            }
            else
            {
                seeingPlayerTime = 0;
            }
            // The reaction time must pass with uninterrupted sight and with world permission; at
            // 60 frames per second, reactionTimeFirst 1 needs about 60 visible frames.
            if (World.FindInstance().CanEnemiesAttack() && seeingPlayerTime >= machine.reactionTimeFirst)
            {
                machine.flippableObject.FlipToPlayer();
                // A forced flip is made before leaving, so the first shot or aiming state starts
                // facing the player.
                Shift(machine.fireOnceAfterNoticingPlayer ? machine.shootingState : machine.seeingState);
            }
        }
    }

    public class StateIdleSeeing : State<ShootingStateMachine>
    {
        public StateIdleSeeing(StateMachineComponent machine) : base(machine) { }

        public override void OnEnter(State previousState)
        {
            // The particle chosen depends on the previous state: fxSee_02 for first notice and
            // fxSee_01 for reacquiring the player.
            if (machine.fxSee_02 && previousState is StateInitial)
            {
                Instantiate(machine.fxSee_02, machine.particleSeePoint.position, machine.particleSeePoint.rotation);
            }
            if (machine.fxSee_01 && previousState is StateIdleNotSeeing)
            {
                Instantiate(machine.fxSee_01, machine.particleSeePoint.position, machine.particleSeePoint.rotation);
            }
        }

        public override void Update()
        {
            // With close attacks enabled, a player inside close range skips ranged aiming even
            // when visible.
            if (machine.SeePlayer && !(machine.hasAttackClose && machine.PlayerInCloseRange()))
            {
                machine.RotateToPlayerDirection();
                if (machine.TimeInActiveState >= machine.actualTimeToFire)
                {
                    // Shooting waits until the firearm has reached its last target angle,
                    // otherwise the shot could leave mid-turn.
                    if (machine.targetRotation.eulerAngles.z == machine.firearm.transform.localRotation.eulerAngles.z || !machine.isFirearmRotatable)
                    {
                        Shift(machine.shootingState);
                    }
                }
            }
            else if (machine.PlayerInCloseRange() && machine.hasAttackClose)
            {
                Shift(machine.closeAttackState);
            }
            else
            {
                Shift(machine.notSeeingState);
            }
        }
    }

    public class StateIdleNotSeeing : State<ShootingStateMachine>
    {
        public StateIdleNotSeeing(StateMachineComponent machine) : base(machine) { }

        public override void Update()
        {
            if (machine.SeePlayer)
            {
                // The shorter reactionTime, not TimeToFire, is used for the first shot after the
                // player is found again.
                machine.actualTimeToFire = machine.reactionTime;
                Shift(machine.seeingState);
            }
            else
            {
                machine.FlipToPlayer();
                if (machine.isAlwaysFirearmRotatable && !machine.flippedThisFrame)
                {
                    // Keeps tracking the last seen point even without sight, and skips this on the
                    // frame of a flip.
                    machine.FirearmRotation(machine.playerSeenTransform, machine.firearmRotationSpeed);
                }
                if (machine.isAlwaysLookingAtPlayer)
                {
                    machine.HeadRotation(machine.playerSeenTransform.position, machine.upHeadLimit, machine.downHeadLimit);
                }
            }
        }
    }

    //CLOSE ATTACK
    public class StateCloseAttack : State<ShootingStateMachine>
    {

        /// <summary>
        /// Ensures damage is applied at most once per triggered animation; cleared whenever a new
        /// trigger is set.
        /// </summary>
        private bool alreadyAttacked;

        public StateCloseAttack(StateMachineComponent machine) : base(machine) { }

        public override void OnEnter(State previousState)
        {
            machine.actualToCloseAttackTime = 0;
        }

        public override void Update()
        {
            machine.FlipToPlayer();

            machine.actualToCloseAttackTime += Time.deltaTime;
            // Retriggers the animation every closeAttackTime seconds spent in this state, for
            // example every 0.5 seconds.
            if (machine.actualToCloseAttackTime >= machine.closeAttackTime)
            {
                machine.animator.SetTrigger("AttackClose");
                alreadyAttacked = false;
                machine.actualToCloseAttackTime = 0;
            }

            if (machine.animator.GetCurrentAnimatorStateInfo(0).IsName("AttackClose"))
            {
                // Damage lands past the animation's midpoint and only if the player is still
                // within close range at that moment.
                if (machine.animator.GetCurrentAnimatorStateInfo(0).normalizedTime > 0.5 && !alreadyAttacked)
                {
                    if (machine.PlayerInCloseRange())
                    {
                        alreadyAttacked = true;
                        // Damage is truncated to an integer, so 10.9 deals 10; the knockback
                        // points from the enemy to the player, scaled by the modifier.
                        machine.player.DamagePlayer((int)machine.closeDamage,
                            (machine.player.playerCenter.position - machine.transform.position).normalized
                            * machine.closeAttackFeedbackModifier,
                            machine.GetComponent<DamageableObjectEnemy>().damageInfo);
                    }
                }
            }

            if (machine.animator.GetCurrentAnimatorStateInfo(0).IsName("AttackClose"))
            {
                // Leaves to the seeing state near the end of the clip, which re-checks sight and
                // range from there.
                if (machine.animator.GetCurrentAnimatorStateInfo(0).normalizedTime > 0.9)
                {
                    Shift(machine.seeingState);
                }
            }
        }
    }

    public class StateShooting : State<ShootingStateMachine>
    {
        /// <summary>
        /// Makes sure the state fires once per entry; cleared in OnEnter.
        /// </summary>
        public bool hasAlreadyShot;

        public StateShooting(StateMachineComponent machine) : base(machine) { }

        public override void OnEnter(State previousState)
        {
            hasAlreadyShot = false;
            if (machine.fxSee_02 && previousState is StateInitial)
            {
                Instantiate(machine.fxSee_02, machine.particleSeePoint.position, machine.particleSeePoint.rotation);
            }
        }

        public override void Update()
        {
            if (!hasAlreadyShot)
            {
                // Aims along the barrel axis from secondFirePoint to the fire point, so the shot
                // follows the firearm's current rotation.
                machine.SetShootingDirection(machine.firearm.firePoint.position - machine.secondFirePoint.position);
                Shoot();
                hasAlreadyShot = true;
            }
            // Waits here until the firearm reports it has stopped shooting before choosing the
            // next state.
            if (!machine.firearm.shoot)
            {
                if (machine.SeePlayer)
                {
                    Shift(machine.seeingState);
                    // Sets the full interval for the next shot, which StateIdleSeeing measures
                    // from its own entry time.
                    machine.actualTimeToFire = machine.TimeToFire;
                }
                else
                {
                    Shift(machine.notSeeingState);
                }
            }
        }

        public void Shoot()
        {
            Debug.DrawLine(machine.firearm.firePoint.position, (machine.firearm.firePoint.position - machine.secondFirePoint.position) * 100, Color.red);
            machine.animator.SetTrigger("Shoot");
            // Sets the animation trigger first, then starts the firearm's shot, which sets the
            // shoot flag polled in Update.
            machine.firearm.InitShoot();
        }
    }

    
    #endregion
}
