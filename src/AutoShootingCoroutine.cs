/*
 * Fires bursts of projectiles from shootingPoint on a fixed cycle: either a full ring at a random
 * rotation, or a cone aimed at the player's center. Update starts a burst whenever autoStart is on
 * and none is running. Each coroutine sets hasBeenStarted before its first yield and clears it
 * after timeToShoot seconds, so only one burst starts per cycle.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AutoShootingCoroutine : MonoBehaviour
{
    public bool autoStart;
    public Animator shooterAnimator;
    public Transform shootingPoint;
    public ParticleSystem shootingParticleSystem;
    private GameObject player;
    private Transform playerCenterPoint;

    public bool hasBeenStarted;
    public bool isAiming;
    public GameObject ammo;
    public float timeToShoot = 2f;
    public int numProjectiles;
    public int minSpeed = 16;
    public int maxSpeed = 20;
    public float angleRandom = 30;
    /// <summary>
    /// Overwritten by every aimed burst with a new random value, so an inspector value only stands
    /// until the first such burst.
    /// </summary>
    public float angle = 60;
    public DamageInfo damageInfo;

    // Use this for initialization
    void Start()
    {
        playerCenterPoint = PlatformerCharacter2D.FindPlayerCenterPoint();
    }

    // Update is called once per frame
    void Update()
    {
        if (autoStart && !hasBeenStarted)
        {
            if (!isAiming)
            {
                StartCoroutine(CircleShooting());
            }
            else
            {
                StartCoroutine(CircleShooting(playerCenterPoint.position - shootingPoint.position));
            }
        }
    }

    public IEnumerator CircleShooting()
    {
        hasBeenStarted = true;
        // Rotates the whole ring; with angleRandom 30 and a roll of 12, the projectiles spread
        // from 12 to 372 degrees.
        var angle = Random.Range(-angleRandom, angleRandom);
        List<Rigidbody2D> projectiles = GameplayTools.CreateProjectiles(ammo, shootingPoint, numProjectiles, 0 + angle, 360 + angle, minSpeed, maxSpeed);
        foreach (var projectile in projectiles)
        {
            // Each projectile takes this shooter's damage source.
            projectile.GetComponent<Ammo>().damageInfo.source = damageInfo.source;
        }
        Instantiate(shootingParticleSystem, shootingPoint.position, Quaternion.identity);
        // The trigger is only set when the animator has a Shoot parameter.
        if (CommonTools.HasParameter(shooterAnimator, "Shoot"))
        {
            shooterAnimator.SetTrigger("Shoot");
        }
        yield return new WaitForSeconds(timeToShoot);
        hasBeenStarted = false;
    }

    public IEnumerator CircleShooting(Vector3 direction)
    {
        hasBeenStarted = true;
        float directionAngle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
        angle = Random.Range(-angleRandom, angleRandom);
        // The cone is centred on the aim angle, e.g. a player straight above gives 90, and a roll
        // of 20 spans 80 to 100; a negative roll swaps the two bounds.
        List<Rigidbody2D> bullets = GameplayTools.CreateProjectiles(ammo, shootingPoint, numProjectiles, directionAngle - angle / 2, directionAngle + angle / 2, minSpeed, maxSpeed);
        foreach (var bullet in bullets)
        {
            bullet.GetComponent<Ammo>().damageInfo.source = damageInfo.source;
        }
        Instantiate(shootingParticleSystem, shootingPoint.position, Quaternion.identity);
        yield return new WaitForSeconds(timeToShoot);
        hasBeenStarted = false;

    }
}
