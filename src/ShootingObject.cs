/*
 * Enemy shooter logic: each frame it checks whether the player is in its view box, raycasts for
 * line of sight, and counts down a fire timer that fires the attached Firearm on reaching zero.
 * SearchPlayer decides seePlayer and aimPoint, and CalculateShootingDirection turns aimPoint into
 * the firearm's direction. Update drives the timer, facing, head and firearm rotation, series fire
 * and the alwaysShoot coroutines. Initialize must run before Update because it caches the player
 * points and the firearm that the other methods read.
 */
using UnityEngine;

[RequireComponent(typeof(FlippableObject))]
public class ShootingObject : MonoBehaviour, IOnDamage, IAnimationEventListener, IDisableOnFreeze
{
    #region constants
    public bool lookingAtPlayer = true;
    public int xViewDistance = 45;
    public int yViewDistance = 30;
    /// <summary>
    /// Scale factor for ActualViewDistance, recomputed every frame in Update from inventory
    /// modifier 79.
    /// </summary>
    private float viewDistanceModifier = 1;
    public float timeToFire = 2;
    public float meleeDistance = 1;
    public float reactionTimeFirst = 1;
    public float reactionTimeSecond = 0.5f;
    private GameObject player;
    private Transform playerCenterPoint;
    private Transform playerTop;
    private Transform playerBottom;
    public Animator anim;
    private bool seePlayer;             //Проверка попал ли луч в игрока
    /// <summary>
    /// Becomes true at the first sighting and is never reset; it switches reactionTime to the
    /// second value and picks which "see" effect plays.
    /// </summary>
    private bool seePlayerFirst;
    public float ActualViewDistance
    {
        get
        {
            // The diagonal of the view box times the modifier: with 45 and 30 that is about 54.08,
            // or about 43.27 when the modifier is 0.8.
            return new Vector2(xViewDistance, yViewDistance).magnitude * viewDistanceModifier;
        }
    }

    /// <summary>
    /// Floor below which the fire timer only keeps running while the player is tracked; it starts
    /// from reactionTimeFirst and becomes reactionTimeSecond after the first sighting, both
    /// jittered in Initialize.
    /// </summary>
    private float reactionTime;//первый выстрел
    public float randomReactionTime;
    public ParticleSystem fxSee_01;
    public ParticleSystem fxSee_02;
    public Transform particleSeePoint;
    /// <summary>
    /// A shot fires when this reaches zero; it is then reset to timeToFire, or to
    /// timeBetweenBullets inside a series.
    /// </summary>
    public float timeToFireNow;            //текущее время для стрельбы
    #endregion
    [HideInInspector]
    public FlippableObject flippableObject;

    public int rightLimit = 360;
    public int leftLimit = -360;

    public bool isFlippable = true;

    private HealthBar healthBar;

    public bool isThinking=false;
    public Transform thinkCloud;

    private Transform enemyGraphics;                //записываем ссылку на графику противника - чтобы потом отражать, если надо

    public Transform enemyHead;

    public Firearm firearm;                                 //конкретное оружие, которое использует этот Enemy
    public LayerMask whatToHit;                             // определяем, кто и что может получать урон (слои)

    public Transform shootMarker;                           //мишень, куда надо "хлопнуть"

    public bool isFirearmRotatable=true;                    //можно ли вертеть пушкой

    public bool alwaysLookAtPlayer = false;                 //всегда ли смотрит в сторону игрока?

    public bool closeAttack = false;                  //тот, кто может стрелять еще и вблизи
	public Transform secondFiringPoint;

    public bool isShootingEventDriven = false;              //только ли когда срабатывает событие стреляет

    public bool alwaysShoot = false;
    /// <summary>
    /// Keeps the inspector value so Update can turn alwaysShoot off and back on as the inventory
    /// modifier changes.
    /// </summary>
    private bool initialAlwaysShootValue = false;

    [HideInInspector]
    public bool hasBeenStarted = false;

    public bool canShoot = true;                    //false - отключает стрельбу объекта

    /// <summary>
    /// Once set, Update keeps counting down, aiming and flipping after sight is lost, until a shot
    /// outside a series, or the last shot of a series, clears it.
    /// </summary>
    private bool fireOnceAfterNoticingPlayer = false;

    /// <summary>
    /// With hasDelay this is reset to one second while the enemy faces the player and counts down
    /// while it doesn't; the flip happens at zero, so the first turn can come after 0.5 s and later
    /// turns after 1 s.
    /// </summary>
    public float rotationDelay = 0.5f;                 //задержка между развернущимся флипом и выстрелом с небольшим разворотом

    public bool hasDelay = false;

    private bool isInitialized = false;

    #region series
    /// Настройки выстрелов сериями
    /// 
    /// Если выстрел сериями, то после такого выстрела будет делаться пауза в N секунд (она есть в enemy, hase и других скриптах с указанием тут timeToFire)
    /// Если отключена постоянная прицельная стрельба (aimingDuringSeries = false), то в то время, пока идет серия, стрельба ведется туда, куда был совершен самый первый выстрел серии. И после того как идет пауза, целиться будут снова
    /// timeBetweenBullets - пауза между пулями в серии

    [Header("Series")]
    public bool shootingSeries = false;
    public bool aimingDuringSeries = false;
    /// <summary>
    /// Index of the next bullet in the current series; zero means a series is about to start.
    /// </summary>
    private int iShoot = 0;
    public int bulletsInSeries = 1;
    public float timeBetweenBullets = 0f;
    #endregion


    public float shootDelayOnDamage = 0.2f;//задержка выстрела после получения урона

    #region Targeting Vars
    public Transform aimPoint;              //Цель прицеливания
    #endregion

    public bool SeePlayer
    {
        get
        {
            return seePlayer;
        }
    }

    public void Initialize()
    {
        // The guard makes repeated calls no-ops, so callers may initialize before Start without
        // re-randomizing values or scaling timeToFire twice.
        if (!isInitialized)
        {
            initialAlwaysShootValue = alwaysShoot;
            isInitialized = true;
            player = GameData.FindInstance().sessionData.player.gameObject;
            playerCenterPoint = player.transform.FindChild("Player_CenterPoint");
            playerTop = player.transform.FindChild("Player_TopPoint");
            playerBottom = player.transform.FindChild("Player_BottomPoint");
            firearm = CommonTools.GetComponentInHierarchy<Firearm>(transform);
            // The jitter is centered: with randomReactionTime 0.4, each reaction time moves by up
            // to ±0.2 s.
            reactionTime = reactionTimeFirst + UnityEngine.Random.Range(-randomReactionTime / 2, randomReactionTime / 2);
            reactionTimeSecond = reactionTimeSecond + UnityEngine.Random.Range(-randomReactionTime / 2, randomReactionTime / 2);

            // The global frequency factor scales the pause between shots; for example, 2 s times
            // 0.5 gives 1 s.
            timeToFire *= GameMaster.gm.enemiesGlobalShootingFrequency;

            // A random start in the range from 0 up to timeToFire spreads the first shots of
            // several enemies apart.
            timeToFireNow = (Random.Range(0, timeToFire));

            healthBar = CommonTools.GetComponentInHierarchy<HealthBar>(transform);

			flippableObject = GetComponent<FlippableObject>();

            if (whatToHit == 0)
            {
                // An unset mask falls back to the Default and Player layers, so rays can stop on
                // either layer.
                whatToHit = 1 << LayerMask.NameToLayer("Default") | 1 << LayerMask.NameToLayer("Player");
            }
        }
    }

    void Start()
    {
        Initialize();
    }

    void SearchPlayer()
    {
        var wasSeeingPlayer = seePlayer;
        // Sight starts as true, and the checks below only clear it or confirm it; beyond the view
        // radius it is cleared outright.
        seePlayer = true;
        aimPoint = playerCenterPoint;
        // The radius test uses the player's root position, while the rays aim at the child points.
        if ((player.transform.position - transform.position).magnitude > ActualViewDistance)
            seePlayer = false;

        else
        {
            // There are two passes, first from the firing point (or secondFiringPoint), then from
            // the head. Each pass can overwrite the result, so when the head's chest ray hits
            // something else, the head pass decides.
            for (int i = 0; i < 2; i++)
            {
                // Firearms that shoot through walls cast no ray, and the player counts as seen
                // anywhere within the view radius.
                if (firearm.fireThroughWalls)
                {
                    break;
                }
                var preFabLocationOrigin = secondFiringPoint ? secondFiringPoint.position : firearm.firePoint.position;
                if (i == 1)
                {
                    preFabLocationOrigin = enemyHead.position;
                }
                //смотрим на грудь
                RaycastHit2D hitInfo = Physics2D.Raycast(preFabLocationOrigin, playerCenterPoint.position - preFabLocationOrigin, ActualViewDistance, whatToHit.value);

                // A ray that hits nothing leaves seePlayer unchanged; only a hit on a collider
                // without PlatformerCharacter2D blocks sight.
                if (hitInfo.collider != null && hitInfo.collider.GetComponent<PlatformerCharacter2D>() == null)
                    seePlayer = false;

                // The fallback order is head, then feet, and aimPoint follows whichever point was
                // visible, so the shot targets an exposed part of the player.
                if (!seePlayer)
                {
                    //смотрим на голову
                    RaycastHit2D hitInfoTop = Physics2D.Raycast(preFabLocationOrigin, playerTop.position - preFabLocationOrigin, ActualViewDistance, whatToHit.value);
                    if (hitInfoTop.collider != null && hitInfoTop.collider.GetComponent<PlatformerCharacter2D>() != null)
                    {
                        seePlayer = true;
                        aimPoint = playerTop;
                    }
                    if (!seePlayer)
                    {
                        //смотрим на ноги
                        RaycastHit2D hitInfoBottom = Physics2D.Raycast(preFabLocationOrigin, playerBottom.position - preFabLocationOrigin, ActualViewDistance, whatToHit.value);
                        if (hitInfoBottom.collider != null && hitInfoBottom.collider.GetComponent<PlatformerCharacter2D>() != null)
                        {
                            seePlayer = true;
                            aimPoint = playerBottom;
                        }
                    }
                }
            }
        }
        if (seePlayer || alwaysShoot)
        {
            if (!isShootingEventDriven)
            {
                // && binds before ||: when aim is frozen during series, the direction is only
                // taken for the first bullet of a series after the firearm's countdown has gone
                // below zero, so later bullets follow the first one.
                if (aimingDuringSeries || !shootingSeries || iShoot == 0 && firearm.shootCountdown < 0)
                {
                    CalculateShootingDirection();
                }
            }
        }

        if (seePlayer && wasSeeingPlayer != seePlayer && !fireOnceAfterNoticingPlayer)
        {
            // On a new sighting the timer is raised to at least reactionTime, giving the player
            // that much warning before the shot.
            timeToFireNow = Mathf.Max(reactionTime, timeToFireNow);
            // At the first sighting seePlayerFirst is still false here, so this branch only serves
            // later re-sightings, with fxSee_02.
            if (seePlayerFirst)
            {
                if (fxSee_02)
                {
                    Instantiate(fxSee_02, particleSeePoint.position, particleSeePoint.rotation);
                }
                firearm.fxShoot.Play();
                fireOnceAfterNoticingPlayer = true;
            }
        }
        // First sighting: plays fxSee_01, switches to the second reaction time for later
        // sightings, and commits to one shot.
        if (!seePlayerFirst && seePlayer)
        {
            seePlayerFirst = true;
            reactionTime = reactionTimeSecond;

            if (fxSee_01)
            {
                Instantiate(fxSee_01, particleSeePoint.position, particleSeePoint.rotation);
            }
            firearm.fxShoot.Play();
            fireOnceAfterNoticingPlayer = true;
        }
    }

    public void CalculateShootingDirection()
    {
        // The direction is an unnormalized vector from the firing point. The visible aimPoint is
        // used unless the firearm fires through walls, in which case it aims at the chest.
        Vector3 preFabLocationOrigin = secondFiringPoint ? secondFiringPoint.position : firearm.firePoint.position;
        if (!firearm.fireThroughWalls)
        {
            if (aimPoint != null)
            {
                firearm.shootingDirection = aimPoint.position - preFabLocationOrigin;
            }
            else
            {
                firearm.shootingDirection = playerCenterPoint.position - preFabLocationOrigin;
            }
        }
        else
        {
            firearm.shootingDirection = playerCenterPoint.position - preFabLocationOrigin;
        }
    }

    void Shoot()
    {
        if (!aimPoint)
        {
            Debug.Log(name);
            Debug.Log(transform.parent.name);
            Debug.Log(transform.parent.parent.name);
            Debug.DrawLine(firearm.firePoint.position, (aimPoint.position - firearm.firePoint.position) * 100, Color.red);
        }

        anim.SetTrigger("Shoot");
        // Direct shooters fire now; event-driven ones only aim and trigger animations, and the
        // bullet leaves in ReceiveEvent when the "Shoot" animation event arrives.
        if (!isShootingEventDriven)
        {
            firearm.InitShoot();
        }
        else
        {
            CalculateShootingDirection();
            if (firearm.firearmAnimator)
                firearm.firearmAnimator.SetTrigger("Attack");
        }
    }


    // Update is called once per frame
    void Update()
    {
        var distanceToPlayerY = System.Math.Abs(playerCenterPoint.position.y - transform.position.y);
        var isDashing = player.GetComponent<PlatformerCharacter2D>().isDashing;
        var isStomping = player.GetComponent<PlatformerCharacter2D>().isStomping;


        // Modifier 79 is read as a percentage: a value of 20 gives a factor of 0.8.
        viewDistanceModifier = 1-GameData.FindInstance().sessionData.inventory.modifiers[79] * 0.01f;


        // Enemies set to always shoot stop doing so while the modifier is at least 1, and resume
        // when it returns to zero.
        if (initialAlwaysShootValue)
            alwaysShoot = GameData.FindInstance().sessionData.inventory.modifiers[79] >= 1 ? false : true;


        // SearchPlayer runs only inside the view box and while the world allows attacks; otherwise
        // seePlayer keeps its last value.
        if (IsPlayerInDistance() && World.FindInstance().CanEnemiesAttack())
        {
            SearchPlayer();
        }

        // Untracked enemies only count down to reactionTime and wait there; the final reactionTime
        // seconds run only while the player is seen or a shot is committed.
        if (timeToFireNow > reactionTime)
            timeToFireNow -= Time.deltaTime;

        if ((seePlayer && IsPlayerInDistance()) || fireOnceAfterNoticingPlayer)
        {


            if (timeToFireNow <= reactionTime)
                timeToFireNow -= Time.deltaTime;

            if (shootMarker)
            {
                // The marker shrinks and fades in as the shot nears: with timeToFire 2 and 0.5 s
                // left, its scale is 0.5 and its alpha 0.75.
                var shootFactor = timeToFireNow / timeToFire;
                shootMarker.localScale = new Vector3(2 * shootFactor, 2 * shootFactor, 2 * shootFactor);
                shootMarker.GetComponent<Renderer>().material.color = new Color(1,1,1,1 - shootFactor);
            }
        }
        else
        {
            if (shootMarker)
                shootMarker.GetComponent<Renderer>().material.color = new Color(1, 0, 0, 0);
        }

        if (seePlayer || alwaysLookAtPlayer || fireOnceAfterNoticingPlayer)
        {
            // An extra gate on the offsets from the firing point to the player; outside it the
            // firearm returns to idle instead of aiming.
            if ((playerCenterPoint.position - firearm.firePoint.position).x < xViewDistance && (playerCenterPoint.position - firearm.firePoint.position).y < yViewDistance)
            {


                if (!hasDelay)
                {
                    if (!fireOnceAfterNoticingPlayer || SeePlayer)
                    {
                        // No flip while the Shoot state is playing or being entered, so a turn
                        // doesn't break into a shot.
                        if (!anim.IsInTransition(0) || !anim.GetNextAnimatorStateInfo(0).IsName("Shoot"))
                        {
                            if (!anim.GetCurrentAnimatorStateInfo(0).IsName("Shoot"))
                            {
                                if (aimingDuringSeries || !shootingSeries || iShoot == 0 && firearm.shootCountdown < 0)
                                    FlipToPlayer();
                            }
                        }
                    }
                    if (lookingAtPlayer)
                        HeadRotation(enemyHead, playerCenterPoint, leftLimit, rightLimit);
                }
                else
                {

                    if (flippableObject.isFlippedToPlayer())
                    {
                        rotationDelay = 1f;
                        if (lookingAtPlayer)
                            HeadRotation(enemyHead, playerCenterPoint, leftLimit, rightLimit);
                    }
                    else
                    {
                        rotationDelay -= Time.deltaTime;
                        if (rotationDelay <= 0f)
                        {
                            FlipToPlayer();
                            if (lookingAtPlayer)
                                HeadRotation(enemyHead, playerCenterPoint, leftLimit, rightLimit);
                        }
                    }
                }
                if (isFirearmRotatable)
                {
                    // The same series rule as in SearchPlayer: with frozen aim, the firearm only
                    // rotates before the first bullet of a series.
                    if (aimingDuringSeries || !shootingSeries || iShoot == 0 && firearm.shootCountdown < 0)
                        FireArmRotation();
                }
            }
            else
            {

                if (isFirearmRotatable)
                {
                    if (!shootingSeries || iShoot == 0 && firearm.shootCountdown < 0)
                        ReturnToIdlePostion();
                }

            }
        }
        else
        {
            if (isFirearmRotatable)
            {
                if (!shootingSeries || iShoot == 0 && firearm.shootCountdown < 0)
                    ReturnToIdlePostion();
            }
        }

        if (!alwaysShoot)
        {
            // closeAttack shooters never fire on this timer, and canShoot false suppresses the
            // shot while the timer keeps its value.
            if (timeToFireNow <= 0 && canShoot&&!closeAttack)
            {
                Shoot();
                timeToFireNow = timeToFire;
                // Series example: with bulletsInSeries 3, timeBetweenBullets 0.2 and timeToFire 2,
                // the first two shots are followed by 0.2 s gaps; the third sets the 2 s pause and
                // resets iShoot to 0.
                if (shootingSeries)
                {
                    if (iShoot < bulletsInSeries - 1)
                    {
                        timeToFireNow = timeBetweenBullets;
                        iShoot++;
                    }
                    else
                    {
                        timeToFireNow = timeToFire;
                        iShoot = 0;
                        fireOnceAfterNoticingPlayer = false;
                    }
                }
                else
                {
                    fireOnceAfterNoticingPlayer = false;
                }
            }
        }
        else
        {
            //когда alwaysShoot, то никаких задержек нет - просто срабатывает анимация,
            //которую ты настраиваешь как можно чаще
            if (isShootingEventDriven)
            {
                if (!hasBeenStarted)
                    StartCoroutine(Shooting(timeToFire));

            }
            else
            {
                if (!hasBeenStarted)
                    StartCoroutine(AutoShooting(timeToFire));
            }
        }
    }


    public bool IsPlayerInDistance()
    {
        // This is an axis-aligned box around the object's own position, not a circle: with the
        // defaults, a player 40 across and 25 up is inside, while one 46 across is not.
        var distanceToPlayerX = System.Math.Abs((playerCenterPoint.position - transform.position).x);
        var distanceToPlayerY = System.Math.Abs((playerCenterPoint.position - transform.position).y);

        return distanceToPlayerX <= xViewDistance && distanceToPlayerY <= yViewDistance;
    }

    public bool IsPlayerInCloseRange(int closeRange)
    {
        // Straight-line distance from the firearm, unlike the box in IsPlayerInDistance.
        var distance = (playerCenterPoint.position - firearm.transform.position).magnitude;
        return distance <= closeRange;
    }

    private void FlipToPlayer()
    {        
        if (isFlippable)
        {
            var enemyX = transform.position.x;
            var playerX = playerCenterPoint.position.x;
            var distanceX = enemyX - playerX;
            // Faces right only when the player's center is to the right; equal x faces left.
            flippableObject.SetFacingRight(distanceX < 0);
        }
    }

    public static void HeadRotation(Transform head, Transform target)
    {
        HeadRotation(head, target, -360, 360);
    }

    /// <summary>
    /// The head turns by half the target angle, mapped per quadrant and clamped: a target at 45° or
    /// 135° gives -22.5°, and one at -135° gives 22.5°. Angles of exactly ±90° or 180° match no
    /// branch and leave the head as it was.
    /// </summary>
    public static void HeadRotation(Transform head, Transform target, int leftAngleGap, int rightAngleGap)
    {
        //-90 idk why
        Vector3 difference = target.position - head.position;
        difference.z = 0f;
        float rotationZ = Mathf.Atan2(difference.y, difference.x) * Mathf.Rad2Deg;
        if (rotationZ > -90 && rotationZ < 90)
        {
            head.localRotation = Quaternion.AngleAxis(Mathf.Clamp(-rotationZ / 2f, leftAngleGap, rightAngleGap), Vector3.forward);
        }
        else if (rotationZ > 90 && rotationZ < 180)
        {
            head.localRotation = Quaternion.AngleAxis(Mathf.Clamp(rotationZ / 2f - 90, leftAngleGap, rightAngleGap), Vector3.forward);
        }
        else if (rotationZ > -180 && rotationZ < -90)
        {
            head.localRotation = Quaternion.AngleAxis(Mathf.Clamp(rotationZ / 2f + 90, leftAngleGap, rightAngleGap), Vector3.forward);
        }
    }
    
    /// <summary>
    /// смотрим на игрока
    /// </summary>
    public void FireArmRotation()
    {
        var desired = GetTargetFirearmRotation();
        // Turns at most 360° per second, so a half turn takes at least half a second.
        firearm.transform.localRotation = Quaternion.RotateTowards(
          firearm.transform.localRotation,
          desired,
          360f * Time.deltaTime);



    }

    public Quaternion GetTargetFirearmRotation()
    {
        // The angle is measured from the object's position, not from the firing point.
        Vector3 diff = playerCenterPoint.position - transform.position;
        diff.z = 0f;
        var rotationZ = Mathf.Atan2(diff.y, diff.x) * Mathf.Rad2Deg;
        if (!SeePlayer && alwaysLookAtPlayer)
        {
            // Blind tracking is clamped to a cone: ±30° when facing right, 150° to 210° when
            // facing left, with negative angles first shifted by 360 (-170 becomes 190).
            rotationZ = flippableObject.facingRight ?
                            Mathf.Clamp(rotationZ, -30, 30)
                            : Mathf.Clamp(rotationZ > 0 ? rotationZ : 360 + rotationZ, 150, 210);
        }
        Quaternion q;
        if (!flippableObject.facingRight)
        {

            // When facing left, the angle is taken from the leftward direction, so 190° becomes
            // 10°.
            q = Quaternion.AngleAxis(rotationZ - 180, Vector3.forward);
        }
        else
        {
            var rotation = Quaternion.AngleAxis(rotationZ, Vector3.forward);
            // This branch also sets the firearm's world rotation directly, as well as returning
            // it.
            firearm.transform.rotation = rotation;
            q = rotation;
        }
        return q;
    }

    /// <summary>
    /// возвращать фиреарм в первоначальное положение
    /// </summary>
    public void ReturnToIdlePostion() //выравнивание фиреарма по направлению взгляда игрока
    {
        // At 60 fps the factor is about 1.7, which Slerp clamps to 1, so the firearm snaps back;
        // the head eases back about a sixth of the way per frame.
        firearm.transform.localRotation = Quaternion.Slerp(firearm.transform.localRotation, Quaternion.identity, Time.deltaTime * 100);
        if (!alwaysLookAtPlayer)
            enemyHead.transform.localRotation = Quaternion.Slerp(enemyHead.transform.localRotation, Quaternion.identity, Time.deltaTime * 10);
    }

    public void OnDamage()
    {
        // Each hit adds the delay, so rapid hits can keep postponing the shot.
        timeToFireNow += shootDelayOnDamage;
    }

    public void ReceiveEvent(string eventName)
    {
        if (eventName == "Shoot")
        {
            firearm.InitShoot();
        }
    }

    /// <summary>
    /// One cycle lasts timeToFire: the animation trigger comes after reactionTime, and the lock is
    /// held for the rest.
    /// </summary>
    System.Collections.IEnumerator Shooting(float timeToFire)
    {
        hasBeenStarted = true;
        yield return new WaitForSeconds(reactionTime);
        anim.SetTrigger("Shoot");
        yield return new WaitForSeconds(timeToFire - reactionTime);
        hasBeenStarted = false;
    }

    /// <summary>
    /// Fires at once, then holds the lock for timeToFire.
    /// </summary>
    System.Collections.IEnumerator AutoShooting(float timeToFire)
    {
        hasBeenStarted = true;
        firearm.InitShoot();
        yield return new WaitForSeconds(timeToFire);
        hasBeenStarted = false;
    }
}
