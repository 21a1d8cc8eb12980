using UnityEngine;

/// <summary>
/// The auto shooter of the drone and turret powers: it aims its firearm at the nearest living
/// enemy in range and in sight, fires on a timer and removes itself when the power's duration
/// is over.
/// </summary>
public class TargetEnemies : MonoBehaviour
{
    public float range = 20f;
    public float timeBetweenShots = 0.5f;

    private Firearm firearm;
    private float lifeTime;
    private float timeToShoot;

    void Start()
    {
        firearm = GetComponentInChildren<Firearm>();
        GameData gameData = GameData.FindInstance();
        PlatformerCharacter2D player = gameData.sessionData.player;
        // The drone takes its duration and damage from the drone power, the turret from the
        // turret power; a damage of 0 keeps the firearm's own.
        int damage = 0;
        if (GetComponent<FlyingDrone>())
        {
            lifeTime = player.GetComponent<AutoDronePower>().duration;
            damage = player.GetComponent<AutoDronePower>().droneDamage;
        }
        else
        {
            lifeTime = player.GetComponent<AutoTurretPower>().duration;
            damage = player.GetComponent<AutoTurretPower>().turretDamage;
        }
        if (damage > 0)
        {
            firearm.SetDamage(damage);
        }
        // Modifier 31 adds a percentage to the duration, as for the other powers.
        lifeTime *= 1 + gameData.sessionData.inventory.modifiers[31] * 0.01f;
    }

    void Update()
    {
        lifeTime -= Time.deltaTime;
        if (lifeTime <= 0)
        {
            DestroyAutoShooter();
            return;
        }

        timeToShoot -= Time.deltaTime;
        DamageableObjectEnemy target = FindTarget();
        if (target && timeToShoot <= 0)
        {
            firearm.shootingDirection = target.transform.position - firearm.firePoint.position;
            firearm.InitShoot();
            timeToShoot = timeBetweenShots;
        }
    }

    /// <summary>
    /// The nearest living enemy within range with no wall (layer mask 1) in between, or null.
    /// </summary>
    DamageableObjectEnemy FindTarget()
    {
        DamageableObjectEnemy target = null;
        float bestDistance = range;
        foreach (DamageableObjectEnemy enemy in CommonTools.FindObjectsOfTypeInScene<DamageableObjectEnemy>(false))
        {
            float distance = (enemy.transform.position - firearm.firePoint.position).magnitude;
            if (!enemy.isDead && distance < bestDistance && !CommonTools.RaycastFromTo(firearm.firePoint.position, enemy.transform.position, 1).collider)
            {
                bestDistance = distance;
                target = enemy;
            }
        }
        return target;
    }

    public void DestroyAutoShooter()
    {
        Destroy(gameObject);
    }
}
