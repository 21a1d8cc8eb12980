/*
 * Defines DamageInfo, which describes a single hit (source, damage type, weapon, element, active
 * super power, critical flag) and has static helpers that sort damage sources into groups.
 * DamageableObjectBase is a component that holds an object's health, applies hits and drives
 * burning and freezing, and handles death. Start scales health, picks a world-space or shared boss
 * health bar, and caches components. Update moves the bar, counts down the freeze, ice-blast and
 * burn timers, and applies burn ticks through Hit. Hit reduces health, shows feedback and calls
 * Kill at zero or below. Kill awards combo and power charge and then calls DestroyMe, either at
 * once or after the Dead animation finishes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public struct DamageInfo
{
    public DamageSource source;
    public DamageType type;
    public WeaponType weaponType;
    public ElementalType elementalType;
    public PlatformerCharacter2D.Powers activeSuperPower;
    public bool isCritical;

    /// <summary>
    /// True for all twelve wall-turret sources: the plain, acid and rocket kinds, each in its
    /// centre, left, right and moving forms.
    /// </summary>
    public static bool IsWallTurret(DamageSource source)
    {
        return (source == DamageSource.W02WallTurret || source == DamageSource.W02WallTurretLeft || source == DamageSource.W02WallTurretRight
            || source == DamageSource.W02AcidWallTurret || source == DamageSource.W02AcidWallTurretLeft || source == DamageSource.W02AcidWallTurretRight
            || source == DamageSource.W02RocketWallTurret || source == DamageSource.W02RocketWallTurretLeft || source == DamageSource.W02RocketWallTurretRight
            || source == DamageSource.W02RocketWallTurretMoving || source == DamageSource.W02AcidWallTurretMoving || source == DamageSource.W02WallTurretMoving);
    }

    /// <summary>
    /// Only the three moving wall-turret variants; each of them also passes IsWallTurret.
    /// </summary>
    public static bool IsMovingTurret(DamageSource source)
    {
        return (source == DamageSource.W02RocketWallTurretMoving || source == DamageSource.W02AcidWallTurretMoving || source == DamageSource.W02WallTurretMoving);
    }

    public static bool IsPlayerFirearm(WeaponType weapon)
    {
        return (weapon == WeaponType.Bazooka || weapon == WeaponType.Revolver || weapon == WeaponType.SMG || weapon == WeaponType.Shotgun || weapon == WeaponType.SniperRifle);
    }

    /// <summary>
    /// Covers the eight shaman, spider and sundew entries, the three W01 main bosses and the W02
    /// helicopter.
    /// </summary>
    public static bool IsBossSource(DamageSource source)
    {
        return ((source == DamageSource.BossShamanBlue || source == DamageSource.BossShamanGreen || source == DamageSource.BossShamanRed || source == DamageSource.BossSpider01 ||
            source == DamageSource.BossSpider02 || source == DamageSource.BossSpider03 || source == DamageSource.BossSundew01 || source == DamageSource.BossSundew02
            || source == DamageSource.W01BossMain01 || source == DamageSource.W01BossMain02 || source == DamageSource.W01BossMain03 || source == DamageSource.W02BossHeli01));
    }

    /// <summary>
    /// Same as IsBossSource without the three W01 main bosses, which leaves the nine entries
    /// counted by numberOfMiniBosses.
    /// </summary>
    public static bool IsMiniBossSource(DamageSource source)
    {
        return ((source == DamageSource.BossShamanBlue || source == DamageSource.BossShamanGreen || source == DamageSource.BossShamanRed || source == DamageSource.BossSpider01 ||
            source == DamageSource.BossSpider02 || source == DamageSource.BossSpider03 || source == DamageSource.BossSundew01 || source == DamageSource.BossSundew02) || source == DamageSource.W02BossHeli01);
    }

    public static bool IsW02Boss(DamageSource source)
    {
        return (source == DamageSource.W02BossHeli01);
    }

    public static bool IsWorld02Enemy(DamageSource source)
    {
        return source == DamageSource.W02Soldier01 || source == DamageSource.W02HeavyGunner || source == DamageSource.W02AcidSolider ||
            source == DamageSource.W02Officer01 || source == DamageSource.W02RocketSoldier || source == DamageSource.W02SoldierJetpacker01;
    }

    /// <summary>
    /// Every wall-turret source from IsWallTurret plus the tank and the spider bot. SetIsFrozen
    /// uses this to keep animators and freeze-disabled behaviours running on machines.
    /// </summary>
    public static bool IsMachine(DamageSource source)
    {
        return (source == DamageSource.W02WallTurret || source == DamageSource.W02WallTurretLeft || source == DamageSource.W02WallTurretRight 
            || source == DamageSource.W02AcidWallTurret || source == DamageSource.W02AcidWallTurretLeft || source == DamageSource.W02AcidWallTurretRight
            || source == DamageSource.W02RocketWallTurret || source == DamageSource.W02RocketWallTurretLeft || source == DamageSource.W02RocketWallTurretRight
            || source == DamageSource.W02RocketWallTurretMoving || source == DamageSource.W02AcidWallTurretMoving || source == DamageSource.W02WallTurretMoving
            || source == DamageSource.W02Tank || source == DamageSource.W02SpiderBot);
    }

    public static bool IsTrap(DamageSource source)
    {
        return (source == DamageSource.FireTrap || source == DamageSource.W02AcidTrap || source == DamageSource.W02FireTrap);
    }

    public static bool IsPassiveObject(DamageSource source)
    {
        return (source == DamageSource.W02GrenadeBox || source == DamageSource.W02ExplosiveBarrel 
            || source == DamageSource.W02ExplosiveBarrelAcid || source == DamageSource.PassiveBarrier);
    }

    /// <summary>
    /// Equals the number of sources that IsMiniBossSource accepts.
    /// </summary>
    public static int numberOfMiniBosses = 9;

    /// <summary>
    /// Builds the enum name from its digits, so world 1 and boss 2 give "W01BossMain02". A name
    /// with no matching member makes Enum.Parse throw. Two-digit values produce names like "W010…".
    /// </summary>
    public static DamageSource GetMainBossDamageSource(int world, int numberOfBoss)
    {
        return ((DamageSource)System.Enum.Parse(typeof(DamageSource), "W0" + world + "BossMain0" + numberOfBoss));
    }
}

[RequireComponent(typeof(AudioSource))]
public class DamageableObjectBase : MonoBehaviour
{
    public ParticleSystem fxOnHit;
    public ParticleSystem fxOnDeath;
    public Transform onDeathParticlePoint;
    /// <summary>
    /// Base health before Start multiplies it by the global enemy health factor.
    /// </summary>
    public int Health = 100;
    [HideInInspector]
    public HealthBar healthBar;
    public Animator animator;
    public bool hasDeadAnimation;
    public Animator headAnimator;
    public bool randomizeInitialAnimationTime = true;
    [HideInInspector]
    public Vector3 destructionVelocity;
    public float destructionDelay = 0.1f;
    /// <summary>
    /// Renderers listed here keep their colour during the red hit flash.
    /// </summary>
    public List<SpriteRenderer> spriteRendererNoHitList = new List<SpriteRenderer>();
    public SoundTrigger soundImpact;
    public SoundTrigger soundPain;
    public SoundTrigger soundDeath;
    public bool notDisplayHealth;

    public Transform hitNumber;
    public Transform hitNumberPoint;

    public GameObject objectDestroyedOnDestruction;
    public bool destroyOnDeadAnimationEnd;

    /// <summary>
    /// Describes this object itself. Its source decides machine handling in SetIsFrozen, and its
    /// activeSuperPower is timed by iceBlastTimer.
    /// </summary>
    public DamageInfo damageInfo;

    [HideInInspector]
    public bool isBurning;
    [HideInInspector]
    public int burningDamage;
    /// <summary>
    /// Counts down to the next burn tick, which happens every 0.5 s while burning.
    /// </summary>
    public float toBurnTimer = 0.5f;
    [HideInInspector]
    public float burningTimer = 2f;
    [HideInInspector]
    public float burningDuration = 2f;
    [HideInInspector]
    public bool isFrozen;
    [HideInInspector]
    public float freezeTimer;
    [HideInInspector]
    public float iceBlastTimer;

    [HideInInspector]
    public List<IOnDestroy> RegisteredIOnDestroyCustoms = new List<IOnDestroy>();
    [HideInInspector]
    public List<IOnDamage> RegisteredIOnDamages = new List<IOnDamage>();

    protected ComboSystem comboSystem;
    protected GameObject mainCamera;
    protected CameraShake cameraShake;
    protected GameObject healthBarPrefab;
    protected Vector3 healthBarOffset;
    [HideInInspector]
    public int initialHealth;
    /// <summary>
    /// Objects with this flag count no damage stat, give no combo or power charge, and spawn no
    /// consumables.
    /// </summary>
    public bool isSpawn;
    [HideInInspector]
    public DamageInfo lastDamageInfo;

    protected ParticleSystem burningParticlesInstance;
    public ParticleSystem burningParticles;

    protected List<SpriteRenderer> spriteRenderersInChildren = new List<SpriteRenderer>();

    [HideInInspector]
    public bool isDead;
    [HideInInspector]
    public bool isBoss;
    public Transform bossHealthTransform;

    protected virtual void Start()
    {
        // Example: 100 base health with a factor of 1.5 gives 150. Bar values and percentages are
        // relative to this scaled amount.
        Health = Mathf.RoundToInt(Health * GameMaster.gm.enemiesGlobalHealth);
        // A Unity object converts to bool, so isBoss is true exactly when a BossStateMachine
        // component is present.
        isBoss = GetComponent<BossStateMachine>();
        mainCamera = GameObject.FindWithTag("MainCamera");
        cameraShake = mainCamera.GetComponent<CameraShake>();
        comboSystem = GameObject.FindWithTag("GM").GetComponent<ComboSystem>();

        spriteRenderersInChildren.AddRange(GetComponentsInChildren<SpriteRenderer>());

        healthBarPrefab = PrefabReference.GetInstance().GetPrefab("EnemyHealthBar");
        // Bosses share the single in-game UI bar. Every other object gets its own instance placed
        // in the world.
        GameObject hp = isBoss ? GameMaster.gm.inGameUi.bossHealthBar : Instantiate(healthBarPrefab, transform.position, transform.rotation);
        healthBar = hp.GetComponent<HealthBar>();
        if (isBoss)
        {
            healthBar.gameObject.SetActive(true);
            healthBar.GetComponentInChildren<Animator>().SetBool("Visible", true);
            healthBar.isHiding = false;
        }
        healthBar = hp.GetComponent<HealthBar>();
        initialHealth = Health;
        healthBar.UpdateHealth(Health, initialHealth);
        if (!isBoss)
        {
            // Non-boss bars start fully transparent.
            healthBar.canvasGroup.alpha = 0;
        }

        if (randomizeInitialAnimationTime)
        {
            // Spreads identical enemies across different animation phases. This needs animator to
            // be assigned.
            animator.ForceStateNormalizedTime(Random.Range(0f, 1f));
        }

        // Handlers are collected once here. IOnDestroy or IOnDamage components added later are not
        // called, except the consumables spawner that Kill registers.
        RegisteredIOnDestroyCustoms.AddRange(GetComponents<IOnDestroy>());
        RegisteredIOnDamages.AddRange(GetComponents<IOnDamage>());
        
        // Fixed offset from the object's origin to hitNumberPoint. Update uses it to keep a
        // non-boss bar following the object.
        healthBarOffset = hitNumberPoint.transform.position - gameObject.transform.position;
        // One burning effect per object, parented so it moves along and kept inactive until a burn
        // starts.
        burningParticlesInstance = Instantiate(burningParticles, onDeathParticlePoint ? onDeathParticlePoint.position : transform.position, Quaternion.identity);
        burningParticlesInstance.transform.SetParent(this.transform);
        burningParticlesInstance.gameObject.SetActive(false);

        thisRigidbody = GetComponent<Rigidbody2D>();
    }
    protected virtual void Update()
    {
        if (healthBar != null)
        {
            if (!isBoss)
            {
                healthBar.transform.position = gameObject.transform.position + healthBarOffset;
            }
            else if (!isDead && getHealthPercentage() > 0.2f)
            {
                if (healthBar.GetComponentInChildren<Animator>() != null)
                {
                    if (healthBar.GetComponentInChildren<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Warning"))
                    {
                        healthBar.GetComponentInChildren<Animator>().SetBool("Warning", false);
                    }
                }
            }
        }

        // The ice-blast marker lasts iceBlastTimer seconds and then falls back to None.
        if (damageInfo.activeSuperPower == PlatformerCharacter2D.Powers.IceBlast)
        {
            iceBlastTimer -= Time.deltaTime;
            if (iceBlastTimer <= 0)
            {
                damageInfo.activeSuperPower = PlatformerCharacter2D.Powers.None;
            }
        }

        if (isFrozen)
        {
            freezeTimer -= Time.deltaTime;
            // When the freeze expires, the object is thawed and the end effect plays at the death
            // point, or at the origin if there is none.
            if (freezeTimer <= 0)
            {
                SetIsFrozen(false);
                Instantiate(PrefabReference.GetInstance().GetPrefab("Enemy_Frozen_End"), onDeathParticlePoint ? onDeathParticlePoint.position : transform.position, transform.rotation);
            }
        }
        if (isBurning)
        {
            burningTimer -= Time.deltaTime;
            toBurnTimer -= Time.deltaTime;
            if (toBurnTimer <= 0)
            {
                burningParticlesInstance.gameObject.SetActive(true);
                // Random.Range here is the float version, and the cast truncates. With
                // burningDamage 5 the range is 3.0 to 7.0, which gives 3 to 6, and 7 only at the
                // exact upper bound. burningDamageSource has type Burning, so the hit number is
                // drawn orange.
                Hit((int)Random.Range((burningDamage - 2), (burningDamage + 2)), new Vector3(0, 0, 0), burningDamageSource, transform.position);
                toBurnTimer = 0.5f;
            }
            // A burn also ends on death. burningTimer is reset here so it holds a full duration
            // again.
            if (burningTimer <= 0 || isDead)
            {
                isBurning = false;
                burningTimer = burningDuration;
                burningParticlesInstance.gameObject.SetActive(false);
                Instantiate(PrefabReference.GetInstance().GetPrefab("Enemy_Fire_End"), onDeathParticlePoint ? onDeathParticlePoint.position : transform.position, transform.rotation);
            }
        }
        else if (burningParticlesInstance)
        {
            burningParticlesInstance.gameObject.SetActive(false);
        }

        // Used when DestroyMe was deferred in Kill. The object is destroyed once the Dead state
        // has played to the end, and the flag is cleared so this happens only once.
        if (isDead && destroyOnDeadAnimationEnd)
        {
            if (animator.GetCurrentAnimatorStateInfo(0).IsName("Dead"))
            {
                if (animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1)
                {
                    DestroyMe();
                    destroyOnDeadAnimationEnd = false;
                }
            }
        }
    }
    /// <summary>
    /// Damage description reused for every burn tick. Ignite sets it with its type forced to
    /// Burning.
    /// </summary>
    private DamageInfo burningDamageSource;
    public virtual void Hit(int damage, Vector3 velocity, DamageInfo attackerDamageInfo, Vector3 lasthitposition)
    {
        // Invulnerable or already dead objects ignore hits entirely, including sound, combo
        // refresh and stats.
        if (isInvulnerable)
        {
            return;
        }
        if (isDead)
        {
            return;
        }
        soundImpact.Play(transform);
        if (soundPain)
        {
            soundPain.Play(transform, true);
        }
        comboSystem.RefreshCombo();
        if (attackerDamageInfo.isCritical)
        {
            // The critical multiplier is applied before the stat and health updates, so both use
            // the boosted value.
            damage = Mathf.RoundToInt(GameData.FindInstance().CalculateBaseCriticalDamage() * damage);
        }
        if (!isSpawn)
        {
            // Only damage the object actually absorbs is counted. Example: 30 health hit for 50
            // adds 30.
            HeroStats.IncrementStat(HeroStats.StatsNames.DamageDealt, System.Math.Min(Health, damage));
        }
        // Health can go below zero. Later code only tests whether it is at or below zero.
        Health -= damage;

        if (GameOptions.FindInstance().toogleHitNumber && !notDisplayHealth)
        {
            // Bosses show numbers at hitNumberPoint because their bar is screen UI. Other objects
            // use the bar's world position.
            Transform hit = Instantiate(hitNumber, isBoss ? hitNumberPoint.position : healthBar.transform.position, Quaternion.identity);
            hit.GetComponent<HitNumber>().txt = damage.ToString();
            if (attackerDamageInfo.isCritical)
            {
                hit.GetComponent<HitNumber>().color = new Color(1, 0, 0, 1);
                hit.GetComponent<HitNumber>().size = 0.8f;
            }
            if (attackerDamageInfo.type == DamageType.Burning)
            {
                // This check comes after the critical one, so a critical burn keeps the larger
                // size but takes the orange colour.
                hit.GetComponent<HitNumber>().color = new Color(0.96f, 0.62f, 0.01f, 1);
            }
            hit.GetComponent<HitNumber>().UpdateTxt();
        }

        // The effect is placed 1.5 units from the hit point along the hit direction. A zero
        // velocity, as burn ticks use, puts it at the hit point.
        Vector3 particlePosition = lasthitposition + velocity.normalized * 1.5f;
        ParticleSystem particles = Instantiate(fxOnHit, particlePosition, Quaternion.identity);
        // Rotates the particles to follow the hit direction, offset by 60 degrees.
        particles.startRotation = Mathf.Atan2(velocity.x, velocity.y) - Mathf.PI / 3f;

        // Stored before Kill, which passes this info to the combo system and the power charges.
        SetLastDamageType(attackerDamageInfo);

        if (Health <= 0)
        {
            // Kill may call DestroyMe and destroy a non-boss bar. Unity's Destroy runs after the
            // current update, so the UpdateHealth call below still reaches it.
            Kill(velocity);
        }
        if (!notDisplayHealth)
        {
            healthBar.UpdateHealth(Health, initialHealth);
        }

        if (isBoss)
        {
            healthBar.GetComponentInChildren<Animator>().SetTrigger("Update");
            // Example: 30 of 150 health is exactly 0.2, which turns the warning on.
            if (getHealthPercentage() <= 0.2f && !isDead)
            {
                healthBar.GetComponentInChildren<Animator>().SetBool("Warning", true);
            }
            else if (getHealthPercentage() > 0.2f)
            {
                healthBar.GetComponentInChildren<Animator>().SetBool("Warning", false);
            }
        }

        // The integer Random.Range excludes its maximum, so HitType is 1 or 2.
        animator.SetInteger("HitType", Random.Range(1, 3));
        animator.SetTrigger("Hit");

        if (headAnimator && CommonTools.HasParameter(headAnimator, "Hit"))
        {
            headAnimator.SetInteger("HitType", Random.Range(1, 3));
            headAnimator.SetTrigger("Hit");
        }

        if (GetComponent<CreateDebrisOnDestroy>())
        {
            // Passes the size of the latest hit to debris creation.
            GetComponent<CreateDebrisOnDestroy>().lastHitDamage = damage;
        }

        StartCoroutine(hitFlash());

        foreach (IOnDamage x in RegisteredIOnDamages)
        {
            x.OnDamage();
        }
    }

    public bool isInvulnerable;

    /// <summary>
    /// Kill does not check isDead itself, so the caller has to prevent repeat calls, as Hit does
    /// with its early return.
    /// </summary>
    public virtual void Kill(Vector3 velocity)
    {
        isDead = true;
        destructionVelocity = velocity;

        if (!isSpawn)
        {
            if (!comboSystem.comboDisabled)
            {
                comboSystem.AddHit(lastDamageInfo);
            }
        }
        if (!isSpawn)
        {
            // Each equipped super power gains charge from the killing hit. The grenade power does
            // so only when inventory modifier 29 is above zero.
            foreach (SuperPower power in GameData.FindInstance().sessionData.player.superPowers)
            {
                if (power is Granades)
                {
                    if (GameData.FindInstance().sessionData.inventory.modifiers[29] > 0)
                    {
                        power.AddCharge(lastDamageInfo);
                    }
                }
                else
                {
                    power.AddCharge(lastDamageInfo);
                }
            }
        }
        soundDeath.Play(transform);

       
        if (!isSpawn && !isBoss)
        {
            SpawnCollectiblesOnDestroy cd = GetComponent<SpawnCollectiblesOnDestroy>();
            if (cd)
            {
                // The consumables prefab is created as a child and registered before DestroyMe
                // runs, so its OnDestroyCustom is called during destruction.
                GameObject t = Instantiate(PrefabReference.GetInstance().GetPrefab("ConsumablesPrefab"), transform, false);
                RegisteredIOnDestroyCustoms.Add(t.GetComponent<SpawnConsumablesOnDestroy>());
            }
        }

        // When destroyOnDeadAnimationEnd is set, Update calls DestroyMe after the Dead animation
        // ends.
        if (!destroyOnDeadAnimationEnd)
        {
            DestroyMe();
        }

        PersistentObject po = GetComponent<PersistentObject>();
        if (po)
        {
            // Marks the object as destroyed for its PersistentObject component.
            po.isDestroyed = true;
        }

        // Kill handlers are searched in children at this point, not taken from a cached list.
        var objs = GetComponentsInChildren<IOnKill>();
        foreach (var iok in objs)
        {
            iok.OnKill();
        }

        HeroStats.DecrementStat(HeroStats.StatsNames.ExecutionAfter);
    }
    void DestroyMe()
    {
        // With no death point, the effect is placed one unit above the object's origin.
        if (onDeathParticlePoint)
        {
            Instantiate(fxOnDeath, onDeathParticlePoint.position, transform.rotation);
        }
        else
        {
            Instantiate(fxOnDeath, new Vector2(transform.position.x, transform.position.y + 1), transform.rotation);
        }
        fxOnDeath.Play();
        // Sets the Dead trigger that Update watches when destruction is deferred.
        if (hasDeadAnimation)
        {
            animator.SetTrigger("Dead");
        }

        foreach (IOnDestroy x in RegisteredIOnDestroyCustoms)
        {
            x.OnDestroyCustom();
        }

        // When a separate object is assigned, only that object is destroyed after the delay, not
        // this one.
        if (objectDestroyedOnDestruction)
        {
            Destroy(objectDestroyedOnDestruction, destructionDelay);
        }
        else
        {
            Destroy(gameObject, destructionDelay);
        }
        // Non-boss bars are destroyed with their object. The shared boss bar is only hidden and
        // has its warning cleared, so it can be reused.
        if (!isBoss)
        {
            if (healthBar)
            {
                Destroy(healthBar.gameObject);
            }
        }
        else
        {
            healthBar.GetComponentInChildren<Animator>().SetBool("Warning", false);
            healthBar.GetComponentInChildren<Animator>().SetBool("Visible", false);
        }
    }

    public bool canBeExecutedNow;

    /// <summary>
    /// Tints all sprite renderers pink for 0.05 s and then sets them back to plain white.
    /// </summary>
    IEnumerator hitFlash()
    {
        SetColor(new Color(1.0f, 0.5f, 0.5f, 1.0f));
        yield return new WaitForSeconds(.05f);
        SetColor(new Color(1.0f, 1.0f, 1.0f, 1.0f));
    }

    public void SetColor(Color actualColor)
    {
        foreach (SpriteRenderer sp in spriteRenderersInChildren)
        {
            if (sp && !spriteRendererNoHitList.Contains(sp))
            {
                // Setting material.color gives each renderer its own material instance.
                sp.material.color = actualColor;
            }
        }
    }

    /// <summary>
    /// Halves the time scale briefly. WaitForSeconds uses scaled time, so this lasts about 0.1 s in
    /// real time.
    /// </summary>
    IEnumerator timeFreeze()
    {
        Time.timeScale = 0.5f;
        yield return new WaitForSeconds(.05f);
        Time.timeScale = 1f;
    }

    /// <summary>
    /// Float division. Example: 30 of 150 gives 0.2, and health below zero gives a negative result.
    /// </summary>
    public float getHealthPercentage()
    {
        return (float)Health / initialHealth;
    }

    public void SetLastDamageType(DamageInfo damageInfo)
    {
        lastDamageInfo = damageInfo;
    }

    /// <summary>
    /// Fire immunity and invulnerability block ignition. Re-igniting while already burning resets
    /// the timer, damage and duration and skips the start effect. Ignition also thaws a frozen
    /// object.
    /// </summary>
    public void Ignite(int damage, float duration, DamageInfo damageInfo)
    {
        if (!isImmuneToFire && !isInvulnerable)
        {
            damageInfo.type = DamageType.Burning;
            burningDamageSource = damageInfo;

            if (!isBurning)
                Instantiate(PrefabReference.GetInstance().GetPrefab("Enemy_Fire_Start"), transform.position, transform.rotation);

            isBurning = true;
            burningDuration = duration;
            burningTimer = burningDuration;
            burningDamage = damage;
            burningParticlesInstance.gameObject.SetActive(true);

            if (isFrozen)
            {
                SetIsFrozen(false);
            }
        }
    }

    /// <summary>
    /// Default burn of 5 damage per tick for 2.1 s, which is about four ticks at 0.5 s each.
    /// </summary>
    public void Ignite(DamageInfo damageInfo)
    {
        Ignite(5, 2.1f, damageInfo);
    }

    public bool isImmuneToFire;
    public bool isImmuneToCold;

    /// <summary>
    /// Both short overloads reset activeSuperPower to None, which ends any running ice-blast
    /// marker.
    /// </summary>
    public void SetIsFrozen(bool value)
    {
        SetIsFrozen(value, 2f, PlatformerCharacter2D.Powers.None);
    }

    public void SetIsFrozen(bool value, float duration)
    {
        SetIsFrozen(value, duration, PlatformerCharacter2D.Powers.None);
    }

    public void SetIsFrozen(bool value, float duration, PlatformerCharacter2D.Powers power)
    {
        // Immunity and invulnerability block freezing only. A thaw request is always carried out.
        if ((!isImmuneToCold && !isInvulnerable) || !value)
        {
            if (value && !isFrozen)
            {
                Instantiate(PrefabReference.GetInstance().GetPrefab("Enemy_Frozen_Start"), transform.position, transform.rotation);
            }

            isFrozen = value;
            // The longer duration wins. If 1.5 s remain and a 1 s freeze arrives, the timer stays
            // at 1.5. A thaw keeps any positive leftover, which the next freeze compares against.
            freezeTimer = Mathf.Max(value ? duration : 0f, freezeTimer);
            damageInfo.activeSuperPower = power;

            if (power == PlatformerCharacter2D.Powers.IceBlast)
            {
                iceBlastTimer = duration;
            }

            if (!isBoss)
            {
                // Machines keep their behaviours and animators running. For other objects,
                // behaviours and animators are turned off while frozen, but the main animator
                // stays on for a dead object that has a death animation.
                if (!DamageInfo.IsMachine(damageInfo.source))
                {
                    IDisableOnFreeze[] idofs = transform.GetComponentsInChildren<IDisableOnFreeze>();
                    foreach (var idof in idofs)
                    {
                        (idof as MonoBehaviour).enabled = !isFrozen;
                    }
                    animator.enabled = (!isFrozen) || (isDead && hasDeadAnimation);
                    if (headAnimator)
                    {
                        headAnimator.enabled = !isFrozen;
                    }
                    foreach (Animator anim in GetComponentsInChildren<Animator>())
                    {
                        if (anim != animator)
                        {
                            anim.enabled = !isFrozen;
                        }
                    }
                }
                List<IOnChangeIsFrozen> onChangeIsFrozens = new List<IOnChangeIsFrozen>();
                // The true argument includes inactive children. Machines also notify handlers on
                // their parents.
                onChangeIsFrozens.AddRange(transform.GetComponentsInChildren<IOnChangeIsFrozen>(true));

                if (DamageInfo.IsMachine(damageInfo.source))
                {
                    onChangeIsFrozens.AddRange(transform.GetComponentsInParent<IOnChangeIsFrozen>());
                }

                foreach (var onChangeIsFrozen in onChangeIsFrozens)
                {
                    onChangeIsFrozen.OnChangeIsFrozen(isFrozen);
                }
            }
            // Child objects tagged "Ice" are shown only while frozen. Inactive children are
            // included so they can be turned back on.
            Transform[] ice = gameObject.GetComponentsInChildren<Transform>(true);
            foreach (Transform child in ice)
            {
                if (child.gameObject.tag == "Ice")
                {
                    child.gameObject.SetActive(isFrozen);
                }
            }
            // Freezing stops a burn and halts the 2D body.
            if (value)
            {
                isBurning = false;
                if (thisRigidbody)
                {
                    thisRigidbody.velocity = Vector2.zero;
                }
            }
            // Clears a pending Hit trigger so it does not play after the state change.
            animator.ResetTrigger("Hit");
        }
    }

    /// <summary>
    /// Scales the remaining freeze time and the stored burn duration by the percentage in inventory
    /// modifier 59. A later Ignite overwrites burningDuration.
    /// </summary>
    public void RecalculateElementalTimers()
    {
        freezeTimer = freezeTimer * (1 + GameData.FindInstance().sessionData.inventory.modifiers[59] / 100);
        burningDuration = burningDuration * (1 + GameData.FindInstance().sessionData.inventory.modifiers[59] / 100);
    }

    /// <summary>
    /// Set in Start and used only to stop motion when the object freezes.
    /// </summary>
    protected Rigidbody2D thisRigidbody;
}
