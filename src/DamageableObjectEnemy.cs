/*
 * Extends the shared damage base for enemies. On each hit it shoves a grounded enemy sideways, or
 * builds up a decaying knockback velocity on a flying one, and then passes the damage to the base
 * class. On death it records kill statistics and rolls inventory-driven bonuses. Start must run
 * first, because it measures the collider to size the wall and ground probes that Hit casts. Kill
 * calls the base Kill in the middle, so super-power and air-kill stats are counted before it and
 * the explosion, onomatopoeia, ink and healing effects come after it.
 */
using System.Collections;
using SmartLocalization;
using UnityEngine;
using UnityEngine.UI;

public class DamageableObjectEnemy : DamageableObjectBase, IOnChangeIsFrozen
{
  public enum Tier { Tier1, Tier2, Tier3 }

  public GameObject OnomaGenerator;
  public Transform OnomaTransform;

  public Tier tier;
  /// <summary>
  /// Also forms the localization key for a boss's name, "BossFight.Name." followed by this value.
  /// </summary>
  public string enemyName;
  public int randomizationBonusChance;
  /// <summary>
  /// Divides the ground knockback distance in Hit but multiplies the flying knockback impulse, so a
  /// larger value slides grounded enemies less and pushes flying ones harder.
  /// </summary>
  public float massKnockbackModifier = 1;

  public bool canPlayerBounce = true;
  public bool canPlayerStomp = true;
  public bool isImmovable;
  public bool hasAnimatorBounceStompState;

  [HideInInspector]
  public bool killedWithSuperPower;

  public Animator shieldAnimator;

  public Vector3 initialPosition;

  /// <summary>
  /// Probe lengths used by Hit; they stay at zero when the object has neither a box nor a circle
  /// collider.
  /// </summary>
  private float onHitWallCheckDistance;
  private float onHitGroundCheckDistance;

  protected override void Start()
  {
    base.Start();

    initialPosition = transform.position;

    if (GetComponent<BoxCollider2D>())
    {
      onHitWallCheckDistance = GetComponent<BoxCollider2D>().size.x/2;
      onHitGroundCheckDistance = GetComponent<BoxCollider2D>().size.y/2 + GetComponent<BoxCollider2D>().offset.y;
    }

    // A circle collider, when present, overrides the box values and uses its radius for both
    // probes.
    if (GetComponent<CircleCollider2D>())
    {
      onHitGroundCheckDistance = onHitWallCheckDistance = GetComponent<CircleCollider2D>().radius;
    }

    if(isBoss)
    {
      // set boss name
      healthBar.transform.FindInHierarchy("Name").GetComponent<Text>().text = LanguageManager.Instance.GetTextValue("BossFight.Name." + enemyName);
    }
  }

  public override void Hit(int damage, Vector3 velocity, DamageInfo attackerDamageInfo, Vector3 lasthitposition)
  {
    if (GetComponent<ExplosiveBarrel>())
    {
      // The barrel push comes before the damage check, so even a zero-damage hit shoves the barrel
      // at the hit point.
      Vector2 velocityVector = velocity.normalized*GetComponent<ExplosiveBarrel>().pushForceModifier;
      GetComponent<Rigidbody2D>().AddForceAtPosition(velocityVector, lasthitposition, ForceMode2D.Impulse);
    }

    // Non-positive damage returns here, skipping both knockback and the base damage handling.
    if (damage <= 0)
    {
      return;
    }

    if (!isImmovable)
    {
      float direction = velocity.x > 0 ? 1 : -1;
      // Share of the hit that is horizontal, with vertical speed weighted at a tenth. For velocity
      // (10, 20): (10 - 2) / 22.36 ≈ 0.36, so with massKnockbackModifier 1 the slide is 0.5 × 0.36
      // ≈ 0.18 units. A zero velocity divides by 1 instead of by zero.
      float velocityProportion = (Mathf.Abs(velocity.x) - Mathf.Abs(velocity.y/10))/(velocity.magnitude != 0 ? velocity.magnitude : 1);

      float knockbackMagnitude = 0.5f * velocityProportion / massKnockbackModifier;

      // The ray points along the horizontal hit direction, spans half the collider width, and uses
      // layer mask 1, which is only layer 0. Any hit here cancels all knockback.
      RaycastHit2D hitWall = Physics2D.Raycast(transform.position, new Vector2((knockbackMagnitude + onHitWallCheckDistance) * direction, 0).normalized, onHitWallCheckDistance, 1);
      if (!hitWall.collider)
      {
        if (GetComponent<FlyingObject>())
        {
          FlyingObject fo = GetComponent<FlyingObject>();

          // An ice hit hands the flyer to physics: its agent and FlyingObject script stop and the
          // body turns dynamic until EnableFlyingObject restores them.
          if (attackerDamageInfo.elementalType == ElementalType.Ice)
          {
            fo.agent.enabled = false;
            fo.enabled = false;
            thisRigidbody.isKinematic = false;
            StartCoroutine(EnableFlyingObject(fo));
          }

          // Hits within 0.25 s of the previous one keep a cubically shrinking part of the earlier
          // knockback. At 0.125 s the factor is 0.5³ = 0.125; after 0.25 s the old knockback is
          // dropped.
          if (fo.hitKnockback.timeSinceWasHit < 0.25f)
          {
            fo.hitKnockback.externalHitVelocity *= (1 - fo.hitKnockback.timeSinceWasHit/0.25f)*
                                                   (1 - fo.hitKnockback.timeSinceWasHit/0.25f)*
                                                   (1 - fo.hitKnockback.timeSinceWasHit/0.25f);
          }
          else
          {
            fo.hitKnockback.externalHitVelocity = Vector2.zero;
          }

          // The new impulse scales with the share of starting health dealt: 10 damage to a
          // 100-health enemy with modifier 1 adds 0.1 × 50 = 5 along the hit direction.
          fo.hitKnockback.externalHitVelocity += damage/(float) initialHealth*
                                                 massKnockbackModifier*
                                                 velocity.normalized.ToVector2()*50;
          fo.hitKnockback.timeSinceWasHit = 0;
        }

        // Casts downward from the spot the enemy would land on, so the slide happens only if
        // ground lies under that spot within the probe length plus 0.5 units.
        if (Physics2D.Raycast(transform.position + new Vector2((knockbackMagnitude + onHitWallCheckDistance)*direction, 0).ToVector3(), Vector2.down, onHitGroundCheckDistance + 0.5f, 1).collider)
        {
          Vector2 newPosition = new Vector2(transform.position.x + direction*knockbackMagnitude, transform.position.y);
          // Kinematic or missing bodies are moved by setting the transform directly; dynamic ones
          // go through MovePosition.
          if (thisRigidbody == null || thisRigidbody.isKinematic)
          {
            transform.position = newPosition;
          }
          else
          {
            thisRigidbody.MovePosition(newPosition);
          }
        }
      }
    }

    // Runs for every positive-damage hit, whether or not any knockback was applied.
    base.Hit(damage, velocity, attackerDamageInfo, lasthitposition);
  }

  /// <summary>
  /// Waits for two end-of-frame points, then gives the flyer back to its agent. If it died
  /// meanwhile, it stays under physics.
  /// </summary>
  private IEnumerator EnableFlyingObject(FlyingObject flyingObject)
  {
    yield return new WaitForEndOfFrame();
    yield return new WaitForEndOfFrame();
    if (!isDead)
    {
      flyingObject.agent.enabled = true;
      flyingObject.enabled = true;
      thisRigidbody.isKinematic = true;
    }
  }

  /// <summary>
  /// Counts as a super-power kill when the first super power is active, a drone or turret dealt the
  /// last hit, or the enemy is frozen while IceBlast is the active power. Because &amp;&amp; binds
  /// tighter than ||, the last case needs both conditions. Spawned enemies are flagged but not
  /// counted in the stat.
  /// </summary>
  public override void Kill(Vector3 velocity)
  {
    // Check if it was killed with superpower
    if (GameData.FindInstance().sessionData.player.superPowers[0].isActive ||
        lastDamageInfo.weaponType == WeaponType.Drone ||
        lastDamageInfo.weaponType == WeaponType.Turret ||
        isFrozen && damageInfo.activeSuperPower == PlatformerCharacter2D.Powers.IceBlast)
    {
      killedWithSuperPower = true;
      if (!isSpawn)
      {
        HeroStats.IncrementStat(HeroStats.StatsNames.SuperPowerKills);
      }
    }

    // Air kills are counted for spawned enemies too, unlike the rewards further down.
    if (!GameData.FindInstance().sessionData.player.isGroundedNow())
    {
      HeroStats.IncrementStat(HeroStats.StatsNames.AirKills);
    }

    base.Kill(velocity);

    cameraShake.DoShake(0.5f);

    // Explosion on enemy death chance
    if (lastDamageInfo.type == DamageType.Bullet || 
        (lastDamageInfo.type == DamageType.Explosion && lastDamageInfo.weaponType == WeaponType.Bazooka))
    {
      // The modifier acts as a percentage against a roll from 0 to 99: a value of 25 explodes on
      // rolls 0–24, a quarter of the time. Only bullet kills and bazooka explosion kills qualify.
      if (GameData.FindInstance().sessionData.inventory.modifiers[(int) Inventory.Modifier.EnemyExplosionChance] >
        UnityEngine.Random.Range(0, 100))
      {
        var explosion = Instantiate(PrefabReference.GetInstance().GetPrefab("ExplosionPrefab"), transform.position,
          Quaternion.identity) as GameObject;
        explosion.GetComponent<Explosion>().damageInfo.type = lastDamageInfo.type;
      }
    }

    // Explosion on stomp chance
    if (lastDamageInfo.type == DamageType.Stomp &&
      GameData.FindInstance().sessionData.inventory.modifiers[(int) Inventory.Modifier.StompKonstakten] >
        UnityEngine.Random.Range(0, 100))
    {
      // Uses the same percentage roll for stomp kills and tags the blast as stomp damage.
      var explosion = Instantiate(PrefabReference.GetInstance().GetPrefab("ExplosionPrefab"), transform.position,
        Quaternion.identity) as GameObject;
      explosion.GetComponent<Explosion>().damageInfo.type = DamageType.Stomp;
    }

    // spawn onomatopoeia
    if (OnomaGenerator)
    {
      // spawn with a chance of two in six
      int random = UnityEngine.Random.Range(0, 6);
      if (random > 3)
      {
        if (OnomaTransform)
        {
          Instantiate(OnomaGenerator, OnomaTransform.position, transform.rotation);
        }
        else
        {
          // Without OnomaTransform the effect appears one unit above the enemy's pivot.
          Instantiate(OnomaGenerator, new Vector2(transform.position.x, transform.position.y + 1f), transform.rotation);
        }
      }
    }

    // The rewards and weapon stats below skip enemies flagged as spawned.
    if (!isSpawn)
    {
      // Permanent ink
      if (GameData.FindInstance().sessionData.inventory.modifiers[(int) Inventory.Modifier.PermanentInk] > 0)
      {
        // Integer Range excludes its upper bound, so each kill consumes 1 to 4 ink.
        GameData.FindInstance().sessionData.player.ConsumeInk(UnityEngine.Random.Range(1, 5));
      }

      // hp after fire killing
      if (GameData.FindInstance().sessionData.inventory.modifiers[(int) Inventory.Modifier.FirearmKillHP] > 0 &&
          DamageInfo.IsPlayerFirearm(lastDamageInfo.weaponType))
      {
        GameData.FindInstance().sessionData.AddHP((int) GameData.FindInstance().sessionData.inventory.
          modifiers[(int) Inventory.Modifier.FirearmKillHP]);
      }

      // hp after combo killing
      if (GameData.FindInstance().sessionData.inventory.modifiers[(int) Inventory.Modifier.ComboKillHP] > 0)
      {
        // Healing grows with the current combo: a modifier of 2 at combo 3 restores 6 HP.
        GameData.FindInstance().sessionData.AddHP((int) GameData.FindInstance().sessionData.inventory.
          modifiers[(int) Inventory.Modifier.ComboKillHP] * comboSystem.actualCombo);
      }

      HeroStats.IncrementWinStat(damageInfo.source);
      if (lastDamageInfo.weaponType == WeaponType.SniperRifle) HeroStats.IncrementStat(HeroStats.StatsNames.SniperRifleKills);
      if (lastDamageInfo.weaponType == WeaponType.Shotgun) HeroStats.IncrementStat(HeroStats.StatsNames.ShotgunKills);
      if (lastDamageInfo.weaponType == WeaponType.SMG) HeroStats.IncrementStat(HeroStats.StatsNames.SmgKills);
      if (lastDamageInfo.weaponType == WeaponType.Bazooka) HeroStats.IncrementStat(HeroStats.StatsNames.BazookaKills);
    }
  }

  /// <summary>
  /// Spider-sourced enemies can be bounced on and stomped only while frozen; other enemies keep
  /// their settings.
  /// </summary>
  public void OnChangeIsFrozen(bool isFrozen)
  {
    if (damageInfo.source == DamageSource.Spider)
    {
      canPlayerBounce = isFrozen;
      canPlayerStomp = isFrozen;
    }
  }
}
