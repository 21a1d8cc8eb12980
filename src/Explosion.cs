/*
 * Resolves a blast from a game object. ExplosionEffect gathers live enemies and the player inside
 * a circle, skips those blocked by geometry beyond an inner core, and deals distance-scaled
 * damage, knockback and optional fire or freeze. OnDestroyCustom drives everything: it lets
 * session modifiers switch the elemental flags for player weapons, calls ExplosionEffect, spawns
 * the particle, counts kills for multi-kill stats, achievements, combo time, collectibles and
 * healing, then launches cluster fragments and shrapnel. Start scales enemy damage and, with
 * destroyOnStart, explodes at once; otherwise nothing explodes unless doExplode is set before
 * OnDestroyCustom runs.
 */
using UnityEngine;
using UnityEngine.Serialization;
using System;
using System.Collections.Generic;

public class Explosion : MonoBehaviour, IOnDestroy
{
    GameData gameData;

    /// <summary>
    /// Replaced by each blast with every target ExplosionEffect found, including targets later
    /// skipped behind walls; the kill count and the multi-kill collectible spawning read it.
    /// </summary>
    [HideInInspector]
    public List<MonoBehaviour> hitObjects = new List<MonoBehaviour>();
    /// <summary>
    /// The overlap search widens this by modifier 15 percent, but the player distance check and the
    /// damage falloff use the unwidened value.
    /// </summary>
    public float radius;
    public LayerMask collisionLayerMask;
    /// <summary>
    /// Read as the base for every hit; enemy-sourced explosions scale it once in Start.
    /// </summary>
    public int damage;
    public GameObject createdParticle;
    public bool destroyOnStart;  // missiles explode on start
    /// <summary>
    /// Distinct dead, non-spawn enemies counted in OnDestroyCustom, plus one for enemy death
    /// explosions.
    /// </summary>
    int killedEnemies;

	public DamageInfo damageInfo;
	/// <summary>
	/// This enemy is always hit at full strength regardless of distance, and takes double damage
	/// when doubleDamage is also set.
	/// </summary>
	[HideInInspector] public DamageableObjectEnemy directlyHitEnemy = null;
    /// <summary>
    /// OnDestroyCustom only adjusts the elemental flags unless this is true.
    /// </summary>
    public bool doExplode = false;
	[HideInInspector] public bool isCritical = false;
	/// <summary>
	/// When true, targets behind a wall still take damage; otherwise a wall shields only targets
	/// outside alwaysEffectiveRadius times radius.
	/// </summary>
	public bool ignoreWalls = false;

	//explosion special effects
	public float alwaysEffectiveRadius = 0.5f;

    public Sprite uiImage;

    /// <summary>
    /// Adds one to any nonzero kill count, so a single victim already counts as a multi-kill.
    /// </summary>
    public bool enemyUponDeathExplosion;

    public SoundTrigger explosionSound;

    [Header("Type Of Grenade")]
    public bool lifedrain;
    public bool cluster;
    public bool incendiary;
    public bool freezing;
    public bool shrapnel;

    [Header("Life Drain")]
    public int hpDrainedPercent;

	// cluster vars
	[Header("Cluster")]
	public GameObject fragment;
	/// <summary>
	/// When true the fragment count is drawn from minAmountOfFragments to maxAmountOFFramgents
	/// inclusive, via the +1 on the exclusive upper bound; otherwise the maximum is used.
	/// </summary>
	public bool randomAmountOfFragmemts;
	public int minAmountOfFragments = 0;
	/// <summary>
	/// Values serialized under the name amountOfFragments load into this field.
	/// </summary>
	[FormerlySerializedAs("amountOfFragments")]
	public int maxAmountOFFramgents;
	/// <summary>
	/// Direction whose ground hit lies nearest the blast centre; cluster fragments fan around it
	/// and are offset along it.
	/// </summary>
	[HideInInspector] public Vector2 explosionNormal;
	[Tooltip("smaller particles for cluster explosions")]
	public GameObject clusterParticle;
	[HideInInspector] public bool doubleDamage = false;
	/// <summary>
	/// Replaces the ground search result with straight up.
	/// </summary>
	public bool alwaysSpawnFromGround = false;
	public bool changeClusterGravity = true;
	public int minClusterSpeed = 5;
	public int maxClusterSpeed = 10;

    [Header("Shrapnel")]
    public GameObject shrapnelGameObject;
    public int amountOfProjectiles;
    public Color shrapnelColor;
    public float shrapnelAngleStart;
    /// <summary>
    /// With start 0 and this default, the angle range passed for shrapnel spans a full turn.
    /// </summary>
    public float shrapnelAngleEnd = (360);
    public int minShrapnelSpeed = 30;
    public int maxShrapnelSpeed = 30;
    /// <summary>
    /// Multiplies each shrapnel piece's scale, so 0.5 halves it.
    /// </summary>
    public float shapnelScaleModifier = 0.5f;

    [Header("Incendiary")]
    public float burningDuration;
    public int burningDamage;
    public GameObject burningParticles;

    [Header("Freezing")]
    public float freezingDuration;
    public GameObject freezingParticles;

    // Use this for initialization
    void Start ()
    {
        // Non-player explosions are multiplied by the global enemy factor and rounded, e.g. damage
        // 10 at 1.5 becomes 15.
        if (damageInfo.source != DamageSource.Player)
        {
            damage = Mathf.RoundToInt(damage * GameMaster.gm.enemiesGlobalDamage);
        }
        gameData = GameData.FindInstance();
        if (destroyOnStart == true)
        {
            doExplode = true;
            OnDestroyCustom();
        }
    }

    public void OnDestroyCustom()
    {
        // Fetched again here so this method does not rely on Start having run.
        gameData = GameData.FindInstance();

		// Only player explosions that are neither grenades nor stomps take elemental flags from
		// modifiers. Later checks override earlier ones: modifier 81 leaves freezing only,
		// modifier 80 leaves fire only, so with both set the blast is incendiary.
		if (damageInfo.weaponType != WeaponType.Grenade && damageInfo.type != DamageType.Stomp && damageInfo.source == DamageSource.Player)
		{
			if (gameData.sessionData.inventory.modifiers [6] > 0)
			{
				incendiary = true;
			}
			if (gameData.sessionData.inventory.modifiers [7] > 0)
			{
				freezing = true;
			}
			if (gameData.sessionData.inventory.modifiers [81] > 0)
			{
				incendiary = false;
				freezing = true;
			}
			if (gameData.sessionData.inventory.modifiers [80] > 0)
			{
				freezing = false;
				incendiary = true;
			}
		}

        if (doExplode == true)
        {
            // Set before ExplosionEffect so every hit reports an explosion regardless of the
            // incoming type.
            damageInfo.type = DamageType.Explosion;

            hitObjects = ExplosionEffect(transform, radius, damage, collisionLayerMask, damageInfo);

            // The element overrides createdParticle, freezing winning when both flags are set, and
            // cluster blasts spawn clusterParticle instead; the copy takes two thirds of this
            // object's x and y scale.
            if (createdParticle || clusterParticle)
            {
                //czasteczki kleruja sie elementalem

                if (incendiary)
                {
                    createdParticle = burningParticles;
                }
                if (freezing)
                {
                    createdParticle = freezingParticles;
                }

                //czasteczki kluczowe
                GameObject _createdParticle = Instantiate(cluster? clusterParticle : createdParticle, transform.position, Quaternion.identity) as GameObject;
                _createdParticle.transform.localScale = new Vector3(transform.localScale.x / 1.5f, transform.localScale.y / 1.5f);
            }

            //hard coded kills count for balance
            List<DamageableObjectEnemy> killListEnemies = new List<DamageableObjectEnemy>();

            // The isDead check counts enemies that died during this blast, since ExplosionEffect
            // only collects living enemies; killListEnemies keeps any enemy from being counted
            // twice.
            foreach (MonoBehaviour hit in hitObjects)
            {
                if(hit.GetComponent<DamageableObjectEnemy>())
                {
                    DamageableObjectEnemy damageableObjectEnemy = hit.GetComponent<DamageableObjectEnemy>();
                    SpawnCollectiblesOnDestroy spawnCollectiblesOnDestroy = damageableObjectEnemy.gameObject.GetComponent<SpawnCollectiblesOnDestroy>();
                    if(damageableObjectEnemy.isDead && !killListEnemies.Contains(damageableObjectEnemy) && !damageableObjectEnemy.isSpawn)
                    {
                        killedEnemies++;
                        killListEnemies.Add(damageableObjectEnemy);
                        if(lifedrain)
                        {
                            spawnCollectiblesOnDestroy.InstantiateCollectible(spawnCollectiblesOnDestroy.healthCollectible);
                        }
                    }
                }
            }

            // Example: an enemy death explosion that kills one enemy reaches a count of 2.
            if (enemyUponDeathExplosion && killedEnemies >= 1)
            {
                killedEnemies = killedEnemies + 1;
            }

            // A multi-kill needs two or more counted kills. With three, MultiKills rises by one,
            // achievements 7 and 22 are tested against 3, and player parameter 35 extends combo
            // time by 3 × 0.2 = 0.6.
            if (killedEnemies > 1 || (enemyUponDeathExplosion && killedEnemies >= 1))
            {
                Debug.Log("Multi kill = " + killedEnemies);

                HeroStats.IncrementStat(HeroStats.StatsNames.MultiKills, 1);

                if(killedEnemies >= gameData.achievements[7].requiredValue)
                {
                    gameData.achievements[7].conditionMet = true;
                }
                // Achievement 22 also needs the blast to come from a barrel the player pushed,
                // read from the ExplosiveBarrel on this same object.
                if(killedEnemies >= gameData.achievements[22].requiredValue && damageInfo.source == DamageSource.W02ExplosiveBarrel && GetComponent<ExplosiveBarrel>().isPushed)
                {
                    gameData.achievements[22].conditionMet = true;
                }

                if (gameData.playerParameters[35].value > 0)
                {
                    GameMaster.gm.comboSystem.StartCoroutine(GameMaster.gm.comboSystem.MultikillExtendedComboTime(killedEnemies*0.2f));
                }

                // Runs once per counted kill, passing the first killedEnemies entries of
                // hitObjects to the collectible spawner. With modifier 76 set, grenade multi-kills
                // heal that amount per kill, e.g. 3 kills at modifier 5 heal 15.
                for (int i = 0; i < killedEnemies; i++)
                {
                    if (hitObjects.Count > i)
                    {
                        GameplayTools.MultiKillSpawnCollectibles(hitObjects[i].GetComponent<SpawnCollectiblesOnDestroy>(), killedEnemies, damageInfo);
                    }

                    if (gameData.sessionData.inventory.modifiers[76] > 0 && damageInfo.weaponType == WeaponType.Grenade)
                    {
                        gameData.sessionData.AddHP((int)gameData.sessionData.inventory.modifiers[76]);
                    }
                }
            }

            // Unlike the multi-kill block, single grenade kills count here too.
            if (killedEnemies > 0 && damageInfo.weaponType == WeaponType.Grenade)
            {
                HeroStats.IncrementStat(HeroStats.StatsNames.KillsWithGrenades, killedEnemies);
            }

			//generate fragments
			if (cluster == true)
			{
				// Mask value 1 restricts the ground rays to layer 0.
				int LayerMaskForClusterRays = 1;
				float bestDistance = Mathf.Infinity;
				Vector3 centerOfExplosion = transform.position;
				Vector2 bestDirection = Vector2.zero;
				// Eight rays at 45° steps each start 2 units out and cast back through the centre
				// for 10 units; the direction whose hit is nearest the centre wins. With ground
				// 0.5 below, the upward ray starts 2 above, travels down and meets the ground 0.5
				// from the centre, so fragments fly away from the surface.
				for (int i = 0; i < 8; i++)
				{
					//cast rays to find ground
					Quaternion rayRot = Quaternion.AngleAxis(i * 45, Vector3.forward);
					Vector2 rayDirection = (Vector2)(rayRot * new Vector2(1,0));
					RaycastHit2D hit = Physics2D.Raycast(centerOfExplosion.ToVector2() + (rayDirection.normalized * 2),-rayDirection.normalized, 10, LayerMaskForClusterRays);
					if (hit.transform != null)
					{
						float dist = (hit.point - centerOfExplosion.ToVector2()).magnitude;
						if (dist < bestDistance)
						{
							bestDistance = dist;
							bestDirection = rayDirection;
						}
					}
				}

				// If no ray hits, bestDirection stays zero, Atan2(0, 0) gives angle 0, and
				// fragments fan around +x with no offset.
				explosionNormal = alwaysSpawnFromGround? Vector2.up: bestDirection;

                float angle = Mathf.Atan2(explosionNormal.y, explosionNormal.x) * Mathf.Rad2Deg;
				// Fragments spread over 130° centred on the normal, e.g. straight up (90°) gives
				// 25° to 155°.
				List<Rigidbody2D> clusterFragments = GameplayTools.CreateProjectiles(fragment, centerOfExplosion, randomAmountOfFragmemts? UnityEngine.Random.Range(minAmountOfFragments, maxAmountOFFramgents + 1) : maxAmountOFFramgents,
                                                                                     angle - 65f, angle + 65f, minClusterSpeed, maxClusterSpeed, 0f, !changeClusterGravity);
				
				foreach (Rigidbody2D fragment in clusterFragments)
				{
					// Each fragment spins and is moved 1.2 units along the normal, away from the
					// found surface.
					fragment.AddTorque(540);
					fragment.transform.localPosition += new Vector3(explosionNormal.x, explosionNormal.y) * 1.2f;
				}
			}

            if(shrapnel)
            {
                // Each piece is shrunk and recoloured, including a child named Light if present,
                // marked as grenade damage, limited to one collision, and given the blast's
                // element, fire overriding ice when both are set.
                List<Rigidbody2D> shrapnelFragments = GameplayTools.CreateProjectiles(shrapnelGameObject, transform, amountOfProjectiles,shrapnelAngleStart, shrapnelAngleEnd, minShrapnelSpeed, maxShrapnelSpeed);

                foreach (Rigidbody2D fragment in shrapnelFragments)
                {
                    fragment.transform.localScale = fragment.transform.localScale * shapnelScaleModifier;
                    fragment.GetComponent<SpriteRenderer>().color = shrapnelColor;
                    if(CommonTools.FindInHierarchy(fragment.gameObject.transform,"Light") != null)
                    {
                        CommonTools.FindInHierarchy(fragment.gameObject.transform, "Light").GetComponent<SpriteRenderer>().color = shrapnelColor;
                    }
                    fragment.GetComponent<Ammo>().damageInfo.weaponType = WeaponType.Grenade;
                    fragment.GetComponent<Ammo>().maxNumCollisions = 1;
                    
                    if (freezing)
                    {
                        fragment.GetComponent<Ammo>().damageInfo.elementalType = ElementalType.Ice;
                    }
                    if(incendiary)
                    {
                        fragment.GetComponent<Ammo>().damageInfo.elementalType = ElementalType.Fire;
                    }
                }
            }
        }
    }
    /// <summary>
    /// Plays the sound, damages targets, shakes the UI by player distance, and returns every
    /// collected target, including those a wall later shields.
    /// </summary>
    List<MonoBehaviour> ExplosionEffect(Transform explosive, float radius, int damage, LayerMask collisionLayerMask, DamageInfo damageInfo)
    {
		if (explosionSound)
		{
			explosionSound.Play(transform);
		}

        Collider2D[] overlapingCircleArray;

        List<MonoBehaviour> detectedHittables = new List<MonoBehaviour>();

        // Example: radius 4 with modifier 15 at 25 searches a radius of 5.
        overlapingCircleArray = Physics2D.OverlapCircleAll(explosive.position, radius + radius * 0.01f * GameData.FindInstance().sessionData.inventory.modifiers[15], collisionLayerMask);

        // Modifier 14 raises damage by that percent, truncated, for this blast only (the field
        // keeps its value).
        damage += (int)(damage * 0.01f * GameData.FindInstance().sessionData.inventory.modifiers[14]);

        foreach (Collider2D item in overlapingCircleArray)
        {
			// A hit collider named Graphics_Base sets rootsRecentlyAttacked on the
			// SundewStateMachine under its parent's Head_01.
			if (item.name == "Graphics_Base") {
				CommonTools.FindInHierarchy(item.transform.parent, "Head_01").GetComponent<SundewStateMachine>().rootsRecentlyAttacked = true;//przechwytujemy autodestrukcje bomby nad ziemia
			}


            //  find damageable objects, that are not dead
            if(item.GetComponent<DamageableObjectEnemy>() && !item.GetComponent<DamageableObjectEnemy>().isDead)
            {
                DamageableObjectEnemy currDamageableObject = item.GetComponent<DamageableObjectEnemy>();
                // An enemy with several colliders in the circle is added once.
                if(!detectedHittables.Contains(currDamageableObject))
                    detectedHittables.Add(currDamageableObject);
            }

            //  find player (player cannot be killed when not dead)
            if (item.GetComponent<PlatformerCharacter2D>() && !item.GetComponent<PlatformerCharacter2D>().isDead)
            {
                // The player must also lie within the unwidened radius, measured to its transform.
                if ((item.transform.position - explosive.position).magnitude < radius)
                {
                    detectedHittables.Add(item.GetComponent<PlatformerCharacter2D>());
                }
            }
        }

        // apply damage with proper dependency
        foreach (MonoBehaviour hittable in detectedHittables)
        {
            Vector3 begin = explosive.position;
            // The player is aimed at through its centre transform and other targets through their
            // collider centre; both ends are then pulled one unit toward each other before the
            // wall ray is cast on mask 1.
            Vector3 end = hittable.GetComponent<PlatformerCharacter2D>() ? gameData.sessionData.player.playerCenter.position : hittable.GetComponent<Collider2D>().bounds.center;

            DamageableObjectBase hittableDamageableObject = hittable.GetComponent<DamageableObjectBase>();
            if(hittableDamageableObject && hittableDamageableObject.GetComponent<Collider2D>())
                end = hittableDamageableObject.GetComponent<Collider2D>().bounds.center;

            begin = begin + (end - begin).normalized;
            end = end + (begin - end).normalized;

            RaycastHit2D hit = Physics2D.Raycast(begin, end - begin, (end - begin).magnitude, 1);

			Debug.DrawLine(begin, end, Color.red, 1);

            if (hittable)
            {
				// Distance here is to the target's transform: with radius 6 and
				// alwaysEffectiveRadius 0.5, a wall shields only targets 3 or more units away.
				if (ignoreWalls == false && hit.collider)
				{
					if ((explosive.position - hittable.transform.position).magnitude >= radius * alwaysEffectiveRadius)
					{
				
						continue;
					} 
				}

                // Ignition and freezing are rolled per target from modifiers 6 and 59 or 7,
                // combined with whether the weapon is a bazooka; a bazooka always ignites with
                // modifier 80 and always freezes with modifier 81. Elemental timers are
                // recalculated for each such target whatever the roll gives.
                if (incendiary && hittableDamageableObject)
                {
                    if (damageInfo.weaponType != WeaponType.Bazooka ^ (gameData.sessionData.inventory.modifiers[6] * (1 + (gameData.sessionData.inventory.modifiers[59] / 100)) > UnityEngine.Random.Range(0, 100))
                        || (damageInfo.weaponType == WeaponType.Bazooka && gameData.sessionData.inventory.modifiers[80] > 0))
                    {
                        hittable.GetComponent<DamageableObjectEnemy>().Ignite(burningDamage, burningDuration, damageInfo);
                    }
                    hittable.GetComponent<DamageableObjectEnemy>().RecalculateElementalTimers();
                }

                if (freezing && hittableDamageableObject)
                {
                    if (damageInfo.weaponType != WeaponType.Bazooka ^ (gameData.sessionData.inventory.modifiers[7] > 0 && UnityEngine.Random.Range(0, 100) < gameData.sessionData.inventory.modifiers[7] / 10)
                        || (damageInfo.weaponType == WeaponType.Bazooka && GameData.FindInstance().sessionData.inventory.modifiers[81] > 0))
                    {
                        hittable.GetComponent<DamageableObjectEnemy>().SetIsFrozen(true, freezingDuration);
                    }
                    hittable.GetComponent<DamageableObjectEnemy>().RecalculateElementalTimers();
                }




                // Strength falls linearly from 1 at the centre to 0 at the radius, by collider
                // centre: radius 4 and distance 2 give 0.5.
                float explosiveStrength = Mathf.Clamp(1f - (explosive.position - hittable.GetComponent<Collider2D>().bounds.center).magnitude / radius, 0f, 1f);
                if (directlyHitEnemy && hittableDamageableObject == directlyHitEnemy)
                    explosiveStrength = 1;

                // Falloff is quadratic plus 0.2, capped at 1: strength 0.5 gives 1 − 0.25 + 0.2 =
                // 0.95 of damage, strength 0 still gives 0.2, and any strength above about 0.55
                // deals full damage.
                float totalDamage = damage * Mathf.Min(1f,1f - (1 - explosiveStrength) * (1 - explosiveStrength) + 0.2f); // lekkie zwieksznie mozliwosci skakania

                if (directlyHitEnemy && hittableDamageableObject == directlyHitEnemy && doubleDamage)
                    totalDamage *= 2;
                
                if (hittableDamageableObject)
                {
                    

                    // For a lethal hit, burning or frozen is set on targets that are not immune or
                    // invulnerable, so the flags are already in place when Hit runs.
                    if (totalDamage >= hittableDamageableObject.Health)
                    {
                        if (incendiary && hittableDamageableObject.isImmuneToFire == false && hittableDamageableObject.isInvulnerable == false)
                        {
                            hittableDamageableObject.isBurning = true;
                        }
                        if (freezing && hittableDamageableObject.isImmuneToCold == false && hittableDamageableObject.isInvulnerable == false)
                        {
                            hittableDamageableObject.isFrozen = true;
                        }
                    }

                    // Knockback speed ranges from 50 at the edge to 150 at the centre.
                    Vector3 attackVelocity =
                        (hittable.GetComponent<Collider2D>().bounds.center - explosive.position).normalized * (explosiveStrength * 100 + 50);
                    // Only full-strength hits carry the critical flag, in a new DamageInfo that
                    // copies source, type and weapon and leaves other fields at their defaults;
                    // full-strength hits report the blast centre as the hit point.
                    if(isCritical && explosiveStrength == 1)
                    {
                        hittableDamageableObject.Hit((int)totalDamage, attackVelocity, new DamageInfo { source = damageInfo.source, type = damageInfo.type, weaponType = damageInfo.weaponType, isCritical = isCritical },
                                                     explosiveStrength == 1 ? explosive.position : hittable.transform.position);
                    }
                    else
                    {
                        hittableDamageableObject.Hit((int)totalDamage, attackVelocity, damageInfo, explosiveStrength == 1 ? explosive.position : hittable.transform.position);
                    }
                }

                if (hittable.gameObject.GetComponent<PlatformerCharacter2D>())
                {
					// The player takes a quarter of the computed damage, e.g. 40 becomes 10, with
					// knockback up to 100 scaled by strength.
					hittable.GetComponent<PlatformerCharacter2D>().DamagePlayer((int)(totalDamage / 4), (hittable.transform.position - explosive.position).normalized * explosiveStrength * 100f, damageInfo);
                }
            }
        }
        // Shake fades linearly with player distance: 0 units gives 6, 15 gives 3, 30 or more none.
        if((gameData.sessionData.player.transform.position - transform.position).magnitude < 30)
        GameMaster.gm.inGameUi.GuiShake(Mathf.Clamp01(1 - (gameData.sessionData.player.transform.position - transform.position).magnitude / 30) * 6);
        return detectedHittables;
    }

    public int GetDamage()
    {
        return damage;
    }

    public void SetDamage(int newDamage)
    {
        damage = newDamage;
    }
}
