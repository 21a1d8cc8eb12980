/*
 * Drives a single projectile from spawn to destruction. Awake and Start work out who owns it,
 * scale enemy damage, roll critical status and record the launch point. Update reshapes its speed
 * by distance flown and expires it, while the trigger and collision handlers resolve hits on
 * enemies, walls, armor, the player and other projectiles. Many effects read numbered entries of
 * the session inventory's modifiers array, and every ending goes through DestroyMe. hitDamage,
 * isCritical, isPiercing and the kill and collision counters change during flight, so later hits
 * see the effects of earlier ones.
 */
using System.Collections.Generic;
using UnityEngine;

public class Ammo : MonoBehaviour, ICollisionReceiver
{
    public int hitDamage = 10;

    public ParticleSystem fxAmmoHit;

    public ParticleSystem fxAmmoHitEnemy;

    public ParticleSystem fxAmmoHitGrass;

    public ParticleSystem fxAmmoHitRock;

    public float maxSpeed;

    /// <summary>
    /// Seconds left before the projectile expires; Update counts it down and, once below zero,
    /// spawns the generic hit effect and destroys the projectile.
    /// </summary>
    public float LifeTime = 1f;

    /// <summary>
    /// Wall contacts allowed before destruction; Start overwrites it from inventory modifier 46
    /// when isRicocheting is set.
    /// </summary>
    public int maxNumCollisions = 1;

    private PlatformerCharacter2D player;

    private int numCollisions;

    /// <summary>
    /// Set by Grass or Rock triggers and spawned as an extra effect when a Collision-tagged contact
    /// is processed; a DoorBlocker trigger clears it.
    /// </summary>
    private ParticleSystem particleTriggeredOnDestruction;

    private Rigidbody2D rigidbody2D;

    /// <summary>
    /// Counts down in Update; wall contacts are only processed while it is at or below zero, and
    /// each processed contact resets it to 0.05 s so one surface touched through several colliders
    /// counts once.
    /// </summary>
    private float collisionCooldown;

    /// <summary>
    /// Targets already struck, so a piercing projectile damages each enemy at most once; DestroyMe
    /// treats an empty list as a shot that hit nothing.
    /// </summary>
    private List<DamageableObjectBase> hitEnemies = new List<DamageableObjectBase>();

    public bool makeTrap;

    public GameObject Trap;

    public bool canCritical;

    [HideInInspector]
    public int overchargingCriticalChance;

    [HideInInspector]
    public int afterEffectCriticalChance;

    private bool isCritical;

    [HideInInspector]
    public bool isPiercing;

    private GameData gameData;

    [HideInInspector]
    public bool overcharged;

    public bool afterEffect;

    public bool igniteTarget;

    /// <summary>
    /// Set by DestroyMe and checked by the wall-contact path so a projectile already being
    /// destroyed is not destroyed again there.
    /// </summary>
    private bool isBeingDestroyed;

    public bool colorableParticles;

    private ParticleSystem instantiatedParticles;

    /// <summary>
    /// Kills made by this projectile across all its hits; more than one counts as a multi-kill here
    /// and in DestroyMe.
    /// </summary>
    private int killedEnemies;

    public bool dontDealDamageOnHit;

    public bool isDestroyable;

    public bool isRicocheting;

    public DamageInfo damageInfo;

    [HideInInspector]
    public int clipSize;

    private bool isPlayerAmmo;

    [Header("DependingOnDistance")]
    public bool isSlowingDown;

    public float slowFactor = 0.1f;

    public bool isAccelerating;

    public float accelerationFactor = 0.1f;

    public bool reduceDamageOverDistance;

    public float damageReductionFactor;

    [Header("CreateProjectablesInOppositeDirection")]
    public GameObject createdProjectiles;

    public int minAmmountOfAdditionalProjectiles;

    public int maxAmmountOfAdditionalProjectiles;

    public float minSpeedOfAdditionalProjectiles;

    public float maxSpeedOfAdditionalProjectiles;

    public float angleRandomizationOfAdditionalProjectiles;

    public int basicAngle = 60;

    private Vector3 startPosition;

    /// <summary>
    /// Launch speed read in Start; the distance-based slow-down and acceleration rebuild speed from
    /// this value, not from the current speed.
    /// </summary>
    private float initialVelocityMagnitude;

    private bool isAutoHelper;

    /// <summary>
    /// Straight-line distance from startPosition, refreshed each Update and used by the
    /// distance-dependent damage, critical and pierce rules.
    /// </summary>
    private float flyingDistance;

    private bool isPlayerExplosive;

    /// <summary>
    /// True for player-side shots: objects on the Ammo layer, player grenades, and drone or turret
    /// shots.
    /// </summary>
    [HideInInspector]
    public bool isPlayers;

    private void Awake()
    {
        // damageInfo is read here, so its source and weapon type must already be set on the
        // prefab.
        gameData = GameData.FindInstance();
        player = gameData.sessionData.player;
        rigidbody2D = GetComponent<Rigidbody2D>();
        // Player ammo is recognised by the Ammo layer alone; player grenades are detected
        // separately from damageInfo.
        isPlayerAmmo = base.gameObject.layer == LayerMask.NameToLayer("Ammo");
        isPlayerExplosive = (damageInfo.source == DamageSource.Player && damageInfo.weaponType == WeaponType.Grenade);
    }

    private void Start()
    {
        // Enemy damage is scaled by the global enemy factor and rounded, e.g. 10 with a factor of
        // 1.5 becomes 15; player shots keep their value.
        if (damageInfo.source != DamageSource.Player)
        {
            hitDamage = Mathf.RoundToInt(hitDamage * GameMaster.gm.enemiesGlobalDamage);
        }

        isAutoHelper = (damageInfo.weaponType == WeaponType.Drone || damageInfo.weaponType == WeaponType.Turret);
        // Enemy shots not fired by a boss or a fire trap become destroyable by other projectiles
        // while inventory modifier 87 is positive.
        if (!isPlayerAmmo && !isAutoHelper && gameData.sessionData.inventory.modifiers[87] > 0f && !DamageInfo.IsBossSource(damageInfo.source) && damageInfo.source != DamageSource.FireTrap)
        {
            isDestroyable = true;
            Debug.Log(damageInfo.source);
        }

        // Player-side shots swap in the shared player ground and wall hit effects from
        // WorldPrefabReference.
        if (isPlayerAmmo || isPlayerExplosive)
        {
            fxAmmoHitGrass = WorldPrefabReference.GetInstance().playerHitGroundParticleSystem;
            fxAmmoHitRock = WorldPrefabReference.GetInstance().playerHitWallParticleSystem;
        }

        if (isRicocheting)
        {
            // The ricochet count comes straight from modifier 46, truncated to int; with 0, the
            // first wall contact destroys the projectile.
            maxNumCollisions = (int)gameData.sessionData.inventory.modifiers[46];
        }

        // Critical status is rolled once per projectile. A 0-99 roll below base chance plus
        // afterEffectCriticalChance is a critical, e.g. 10 + 5 crits on rolls 0-14 (15%).
        // Otherwise an overcharged shot checks the same roll against overchargingCriticalChance.
        if (canCritical)
        {
            int random = UnityEngine.Random.Range(0, 100);
            isCritical = false;
            if (random < gameData.CalculateBaseCriticalChance() + afterEffectCriticalChance)
            {
                isCritical = true;
            }
            else if (overcharged && random < overchargingCriticalChance)
            {
                isCritical = true;
            }
        }

        // Recorded in Start, so a velocity assigned right after instantiation is included;
        // flyingDistance and the trap placement are measured from this point.
        startPosition = transform.position;
        initialVelocityMagnitude = rigidbody2D.velocity.magnitude;

        isPlayers = isPlayerAmmo || isPlayerExplosive || isAutoHelper;
    }

    private void Update()
    {
        flyingDistance = (transform.position - startPosition).magnitude;
        // Past one unit, slow-down sets speed to 0.5·v0²/(distance·slowFactor)·deltaTime, so speed
        // falls as distance grows: with v0 20, slowFactor 0.1 and deltaTime 0.02, speed is 20 at
        // distance 2 and 10 at distance 4.
        if (isSlowingDown && flyingDistance > 1f)
        {
            rigidbody2D.velocity = rigidbody2D.velocity.normalized * (0.5f * initialVelocityMagnitude * initialVelocityMagnitude / (flyingDistance * slowFactor) * Time.deltaTime);
        }

        // Acceleration starts from the same base but multiplies by distance·accelerationFactor:
        // with v0 20, factor 0.1 and deltaTime 0.02, speed is 0.8 at distance 2 and 1.6 at
        // distance 4.
        if (isAccelerating && flyingDistance > 1f)
        {
            rigidbody2D.velocity = rigidbody2D.velocity.normalized * (0.5f * initialVelocityMagnitude * initialVelocityMagnitude * (flyingDistance * accelerationFactor) * Time.deltaTime);
        }

        // The cap runs after both shapers, so maxSpeed also bounds their result; a value of 0
        // disables it.
        if (maxSpeed > 0f && rigidbody2D.velocity.magnitude > maxSpeed)
        {
            rigidbody2D.velocity = rigidbody2D.velocity.normalized * maxSpeed;
        }

        collisionCooldown -= Time.deltaTime;
        LifeTime -= Time.deltaTime;
        if (LifeTime < 0f)
        {
            instantiatedParticles = Object.Instantiate(fxAmmoHit, base.transform.position, base.transform.rotation);
            SetParticlesColor(instantiatedParticles);
            DestroyMe();
        }
    }

    /// <summary>
    /// The tag checks run one after another rather than as exclusive branches, so a surface effect
    /// picked here is used by the Collision-tagged handling of this trigger or a later one.
    /// </summary>
    public void OnTriggerEnter2D(Collider2D col)
    {
        if (col.tag == "Grass")
        {
            particleTriggeredOnDestruction = fxAmmoHitGrass;
        }

        if (col.tag == "Rock")
        {
            particleTriggeredOnDestruction = fxAmmoHitRock;
        }

        if (col.tag == "DoorBlocker")
        {
            particleTriggeredOnDestruction = null;
        }

        // Armor consumes the projectile without dealing damage and notifies the armor's
        // NotDamageableObject; the method then goes on with the later checks.
        if (col.tag == "Armor")
        {
            instantiatedParticles = Object.Instantiate(fxAmmoHit, base.transform.position, base.transform.rotation);
            SetParticlesColor(instantiatedParticles);
            DestroyMe();
            col.gameObject.GetComponent<NotDamageableObject>().Hit();
        }

        // Colliders with InteractWithAmmo absorb the shot: the SundewStateMachine under the
        // parent's Head_01 child is flagged, and the method returns without damage or destruction.
        if ((bool)col.GetComponent<InteractWithAmmo>())
        {
            var userLeafRoot = CommonTools.FindInHierarchy(col.transform.parent, "Head_01").GetComponent<SundewStateMachine>();
            if ((bool)userLeafRoot)
            {
                userLeafRoot.rootsRecentlyAttacked = true;
            }

            return;
        }

        // Damage info handed to targets, with isCritical taken from this projectile's current
        // state.
        var currentDamageInfo = damageInfo;
        currentDamageInfo.isCritical = isCritical;
        // Enemies, and enemy projectiles that carry a DamageableObjectEnemy, take the full hit
        // path.
        if (col.tag == "Enemy" || (col.tag == "EnemyAmmo" && (bool)col.GetComponent<DamageableObjectEnemy>()))
        {
            bool isBackCollider = false;
            // Close-range critical: when modifier 90 exceeds the distance flown, a non-critical
            // shot becomes critical, e.g. a value of 5 with 3 units flown.
            if (!isCritical && gameData.sessionData.inventory.modifiers[90] > 0f && gameData.sessionData.inventory.modifiers[90] > flyingDistance)
            {
                isCritical = true;
                currentDamageInfo.isCritical = isCritical;
            }

            DamageableObjectBase hitObject = col.gameObject.GetComponent<DamageableObjectBase>();
            // A hit on TankBackCollider takes the damage component from the collider's parents and
            // marks a back hit, which doubles damage and sets the bazooka explosion's
            // double-damage flag.
            if (col.name == "TankBackCollider")
            {
                hitObject = col.transform.gameObject.GetComponentInParent<DamageableObjectBase>();
                isBackCollider = true;
            }

            bool enemyAlreadyHit = false;
            foreach (DamageableObjectBase item in hitEnemies)
            {
                if (item && hitObject == item)
                {
                    enemyAlreadyHit = true;
                }
            }

            if (!enemyAlreadyHit)
            {
                // Bazooka shots that have an Explosion hand it the directly hit enemy, the
                // back-hit flag and the critical flag before any damage is applied.
                if ((bool)base.GetComponent<Explosion>() && damageInfo.weaponType == WeaponType.Bazooka)
                {
                    if ((bool)hitObject)
                    {
                        base.GetComponent<Explosion>().directlyHitEnemy = hitObject.GetComponent<DamageableObjectEnemy>();
                        base.GetComponent<Explosion>().doubleDamage = isBackCollider;
                    }

                    base.GetComponent<Explosion>().isCritical = isCritical;
                }

                // hitDamage is doubled in place and halved again after a live target is hit, e.g.
                // 15 becomes 30 for this hit, then 15 again.
                if (isBackCollider)
                {
                    hitDamage *= 2;
                }

                if ((bool)hitObject && !hitObject.isDead)
                {
                    if (!dontDealDamageOnHit)
                    {
                        // Firearm falloff: damage becomes
                        // hitDamage·10/(distance·damageReductionFactor) when that is smaller,
                        // never below 1, e.g. 10 at 20 units with factor 1 gives 5. The field
                        // itself is overwritten, so later pierced hits start from the reduced
                        // value.
                        if (DamageInfo.IsPlayerFirearm(damageInfo.weaponType) && flyingDistance > 1f && reduceDamageOverDistance)
                        {
                            int damageByDistance = (int)((float)hitDamage * (1f / flyingDistance) * 10f / damageReductionFactor);
                            hitDamage = Mathf.Min(hitDamage, damageByDistance);
                            if (hitDamage < 1)
                            {
                                hitDamage = 1;
                            }
                        }

                        if (hitDamage > 0)
                        {
                            hitObject.Hit(hitDamage, base.GetComponent<Rigidbody2D>().velocity, currentDamageInfo, base.transform.position);
                        }
                    }
                    else
                    {
                        // Shots flagged dontDealDamageOnHit still report the impact, with zero
                        // damage, velocity, damage info and position.
                        hitObject.Hit(0, base.GetComponent<Rigidbody2D>().velocity, currentDamageInfo, base.transform.position);
                    }

                    if (isBackCollider)
                    {
                        hitDamage /= 2;
                        isBackCollider = false;
                    }

                    // Ignite roll: modifier 6, scaled up by modifier 59 percent, must exceed a
                    // 0-99 roll, e.g. 10 with 50 gives 15 (15%); igniteTarget forces the ignite.
                    // Drone, turret and grenade shots never ignite here.
                    int randomChanceToIgnite = Random.Range(0, 100);
                    if (GameData.FindInstance().sessionData.inventory.modifiers[6] * (1f + GameData.FindInstance().sessionData.inventory.modifiers[59] / 100f) > randomChanceToIgnite || igniteTarget)
                    {
                        if (!isAutoHelper && damageInfo.weaponType != WeaponType.Grenade)
                        {
                            hitObject.Ignite(damageInfo);
                            hitObject.RecalculateElementalTimers();
                        }
                    }

                    // A hit freezes when health is below (modifier 7 + modifier 59)/100 or a 0-99
                    // roll is below modifier 7/10, e.g. 20 and 10 freeze under 30% health or on a
                    // 2% roll; bosses freeze only below 25% health.
                    if (gameData.sessionData.inventory.modifiers[7] > 0f)
                    {
                        float freezeThreshold = gameData.sessionData.inventory.modifiers[7] / 100f + GameData.FindInstance().sessionData.inventory.modifiers[59] / 100f;
                        if (hitObject.getHealthPercentage() < freezeThreshold || Random.Range(0, 100) < gameData.sessionData.inventory.modifiers[7] / 10f)
                        {
                            if (!isAutoHelper && damageInfo.weaponType != WeaponType.Grenade && (!hitObject.isBoss || hitObject.getHealthPercentage() < 0.25f))
                            {
                                hitObject.SetIsFrozen(value: true);
                                hitObject.RecalculateElementalTimers();
                            }
                        }
                    }

                    // Guaranteed elements: modifier 80 ignites and modifier 81 freezes on every
                    // direct hit from non-helper, non-grenade shots, and fire or ice grenades
                    // always apply their element.
                    if (GameData.FindInstance().sessionData.inventory.modifiers[80] > 0f && !isAutoHelper && damageInfo.weaponType != WeaponType.Grenade || damageInfo.weaponType == WeaponType.Grenade && damageInfo.elementalType == ElementalType.Fire)
                    {
                        hitObject.Ignite(damageInfo);
                        hitObject.RecalculateElementalTimers();
                    }

                    if (GameData.FindInstance().sessionData.inventory.modifiers[81] > 0f && !isAutoHelper && damageInfo.weaponType != WeaponType.Grenade || damageInfo.weaponType == WeaponType.Grenade && damageInfo.elementalType == ElementalType.Ice)
                    {
                        hitObject.SetIsFrozen(value: true);
                        hitObject.RecalculateElementalTimers();
                    }

                    // Kills are checked after all effects, and spawned enemies (isSpawn) don't
                    // count. From the second kill on, each kill records a multi-kill and spawns
                    // extra collectibles; when player parameter 35 is positive it also extends
                    // combo time by 0.2 per kill so far, e.g. 0.4 at two kills.
                    if (hitObject.isDead && !hitObject.isSpawn)
                    {
                        killedEnemies++;
                        if (killedEnemies > 1)
                        {
                            HeroStats.IncrementStat(HeroStats.StatsNames.MultiKills, 1);
                            if (gameData.playerParameters[35].value > 0)
                            {
                                GameMaster.gm.comboSystem.StartCoroutine(GameMaster.gm.comboSystem.MultikillExtendedComboTime((float)killedEnemies * 0.2f));
                            }

                            SpawnCollectiblesOnDestroy component = col.GetComponent<SpawnCollectiblesOnDestroy>();
                            GameplayTools.MultiKillSpawnCollectibles(component, killedEnemies, currentDamageInfo);
                        }
                    }
                }
            }

            // Runs for every enemy contact, already hit or not: hit effect, record the target,
            // then decide whether the shot continues.
            instantiatedParticles = Object.Instantiate(fxAmmoHit, base.transform.position, base.transform.rotation);
            SetParticlesColor(instantiatedParticles);
            hitEnemies.Add(hitObject);
            // Piercing is granted when modifier 89 exceeds the distance flown, or by a modifier-27
            // percent roll for non-explosive, non-helper, non-grenade shots; once set, it stays
            // for the rest of the flight.
            if (!isPiercing && gameData.sessionData.inventory.modifiers[89] > 0f && gameData.sessionData.inventory.modifiers[89] > flyingDistance)
            {
                isPiercing = true;
            }

            if (!(bool)base.gameObject.GetComponent<Explosion>() && Random.Range(0, 100) < GameData.FindInstance().sessionData.inventory.modifiers[27] && !isAutoHelper && damageInfo.weaponType != WeaponType.Grenade)
            {
                isPiercing = true;
            }

            if (!isPiercing)
            {
                DestroyMe();
            }
        }

        if (collisionCooldown <= 0f && col.tag == "Collision")
        {
            // Spawns a fan of extra projectiles 1.5 units back from the wall, aimed opposite to
            // travel within ±basicAngle/2. A shot moving right gives 180°, so the fan spans 150°
            // to 210° with the default 60; the count range includes the max.
            if ((bool)createdProjectiles)
            {
                float angle = Mathf.Atan2(0f - rigidbody2D.velocity.normalized.y, 0f - rigidbody2D.velocity.normalized.x) * 57.29578f;
                Vector3 center = CommonTools.ToVector2(base.transform.position) - rigidbody2D.velocity.normalized * 1.5f;
                GameplayTools.CreateProjectiles(createdProjectiles, center, Random.Range(minAmmountOfAdditionalProjectiles, maxAmmountOfAdditionalProjectiles + 1), angle - basicAngle / 2, angle + basicAngle / 2, minSpeedOfAdditionalProjectiles, maxSpeedOfAdditionalProjectiles, angleRandomizationOfAdditionalProjectiles, true);
            }

            if (makeTrap)
            {
                // The trap is placed one unit back toward the launch point, off the wall surface;
                // poison traps inherit this projectile's damage info.
                GameObject gameObject = Object.Instantiate(Trap, base.transform.position - (base.transform.position - startPosition).normalized, base.transform.rotation);
                if ((bool)gameObject.GetComponent<Poisontrap>())
                {
                    gameObject.GetComponent<Poisontrap>().damageInfo = damageInfo;
                }
            }

            instantiatedParticles = Object.Instantiate(fxAmmoHit, base.transform.position, base.transform.rotation);
            SetParticlesColor(instantiatedParticles);
            if ((bool)particleTriggeredOnDestruction)
            {
                Object.Instantiate(particleTriggeredOnDestruction, base.transform.position, base.transform.rotation);
            }

            // Ricochet raycasts from one unit behind the projectile, along its velocity on layer
            // mask 1, to get the surface normal. Near head-on hits (|cos| ≥ 0.95, within about 18°
            // of the normal) end ricocheting by jumping the counter to the max. Other hits reflect
            // the velocity, turn the sprite to match and rebind its Animator.
            numCollisions++;
            if (numCollisions < maxNumCollisions && isRicocheting && gameData.sessionData.inventory.modifiers[46] > 0f && damageInfo.weaponType != WeaponType.Grenade)
            {
                RaycastHit2D raycastHit2D = Physics2D.Raycast(CommonTools.ToVector2(base.transform.position) - rigidbody2D.velocity.normalized, rigidbody2D.velocity, rigidbody2D.velocity.magnitude, 1);
                if (Mathf.Abs(Vector2.Dot(rigidbody2D.velocity.normalized, raycastHit2D.normal)) < 0.95f)
                {
                    rigidbody2D.velocity = Vector2.Reflect(rigidbody2D.velocity, raycastHit2D.normal);
                    float z = Mathf.Atan2(rigidbody2D.velocity.y, rigidbody2D.velocity.x) * 57.29578f;
                    base.transform.eulerAngles = new Vector3(0f, 0f, z);
                    Animator componentInChildren = GetComponentInChildren<Animator>();
                    if ((bool)componentInChildren)
                    {
                        componentInChildren.Rebind();
                    }
                }
                else
                {
                    numCollisions = maxNumCollisions;
                }
            }

            // With modifier 88, a shot that has bounced at least once becomes critical for its
            // later hits.
            if (numCollisions >= 1 && GameData.FindInstance().sessionData.inventory.modifiers[88] > 0f)
            {
                isCritical = true;
            }

            if (numCollisions >= maxNumCollisions && !isBeingDestroyed)
            {
                DestroyMe();
            }

            // The cooldown is reset after every processed wall contact, including the one that
            // destroys the projectile.
            collisionCooldown = 0.05f;
        }

        // Touching the player spawns both the enemy-hit and the generic effect, destroys the shot,
        // then damages the player unless dontDealDamageOnHit is set.
        if (col.tag == "Player")
        {
            instantiatedParticles = Object.Instantiate(fxAmmoHitEnemy, base.transform.position, base.transform.rotation);
            SetParticlesColor(instantiatedParticles);
            instantiatedParticles = Object.Instantiate(fxAmmoHit, base.transform.position, base.transform.rotation);
            SetParticlesColor(instantiatedParticles);
            DestroyMe();
            if (!dontDealDamageOnHit)
            {
                player.DamagePlayer(hitDamage, base.GetComponent<Rigidbody2D>().velocity, damageInfo);
            }
        }

        // A projectile touching a destroyable enemy projectile destroys that one and spawns its
        // hit effect; this projectile carries on.
        if (col.tag == "EnemyAmmo" && col.GetComponent<Ammo>().isDestroyable)
        {
            Ammo component2 = col.GetComponent<Ammo>();
            Object.Instantiate(component2.fxAmmoHit, col.transform.position, Quaternion.identity);
            component2.DestroyMe();
        }
    }

    /// <summary>
    /// Solid-contact counterpart of the trigger handler. Non-player contacts count toward
    /// maxNumCollisions with the same 0.05 s debounce and may drop a trap at the contact point;
    /// player contacts mirror the trigger's player path.
    /// </summary>
    public void OnCollisionEnter2D(Collision2D col)
    {
        if (collisionCooldown <= 0f && col.collider.tag != "Player")
        {
            instantiatedParticles = Object.Instantiate(fxAmmoHit, base.transform.position, base.transform.rotation);
            SetParticlesColor(instantiatedParticles);
            numCollisions++;
            if (numCollisions >= maxNumCollisions)
            {
                DestroyMe();
            }

            collisionCooldown = 0.05f;
            if (makeTrap)
            {
                GameObject gameObject = Object.Instantiate(Trap, base.transform.position, base.transform.rotation);
                if ((bool)gameObject.GetComponent<Poisontrap>())
                {
                    gameObject.GetComponent<Poisontrap>().damageInfo = damageInfo;
                }
            }
        }

        if (col.collider.tag == "Player")
        {
            instantiatedParticles = Object.Instantiate(fxAmmoHitEnemy, base.transform.position, base.transform.rotation);
            SetParticlesColor(instantiatedParticles);
            instantiatedParticles = Object.Instantiate(fxAmmoHit, base.transform.position, base.transform.rotation);
            SetParticlesColor(instantiatedParticles);
            DestroyMe();
            if (!dontDealDamageOnHit)
            {
                player.DamagePlayer(hitDamage, base.GetComponent<Rigidbody2D>().velocity, damageInfo);
            }
        }
    }

    /// <summary>
    /// Shared ending for every expiry and hit. The HP effects apply only to player firearm shots on
    /// the Ammo layer that are not drone or turret shots.
    /// </summary>
    public void DestroyMe()
    {
        // A shot that hit nothing costs modifier-72 HP.
        if (DamageInfo.IsPlayerFirearm(damageInfo.weaponType) && isPlayerAmmo && !isAutoHelper && gameData.sessionData.inventory.modifiers[72] > 0f && hitEnemies.Count <= 0)
        {
            gameData.sessionData.ReduceHP((int)gameData.sessionData.inventory.modifiers[72]);
        }

        // A multi-kill shot restores modifier-73 HP once per kill, e.g. 3 kills with a value of 5
        // restores 15.
        if (DamageInfo.IsPlayerFirearm(damageInfo.weaponType) && isPlayerAmmo && !isAutoHelper && gameData.sessionData.inventory.modifiers[73] > 0f && killedEnemies > 1)
        {
            for (int i = 0; i < killedEnemies; i++)
            {
                gameData.sessionData.AddHP((int)gameData.sessionData.inventory.modifiers[73]);
            }
        }

        // Listeners are notified before the object is destroyed: child IDetachOnDestroy components
        // first, then IOnDestroy components on this object.
        isBeingDestroyed = true;
        IDetachOnDestroy[] componentsInChildren = GetComponentsInChildren<IDetachOnDestroy>();
        foreach (IDetachOnDestroy obj in componentsInChildren)
        {
            obj.OnDestroyCustom();
        }

        IOnDestroy[] components = GetComponents<IOnDestroy>();
        foreach (IOnDestroy obj2 in components)
        {
            obj2.OnDestroyCustom();
        }

        Object.Destroy(base.gameObject);
    }

    public void SetPiercing(bool state)
    {
        isPiercing = state;
    }

    /// <summary>
    /// When colorableParticles is set, copies the sprite tint onto the given effect and its Sparks
    /// child; callers pass the spawned instance, not the prefab.
    /// </summary>
    public void SetParticlesColor(ParticleSystem particles)
    {
        if (colorableParticles)
        {
            particles.startColor = base.gameObject.GetComponent<SpriteRenderer>().color;
            if ((bool)CommonTools.FindInHierarchy(particles.transform, "Sparks"))
            {
                CommonTools.FindInHierarchy(particles.transform, "Sparks").GetComponent<ParticleSystem>().startColor = base.gameObject.GetComponent<SpriteRenderer>().color;
            }
        }
    }
}
