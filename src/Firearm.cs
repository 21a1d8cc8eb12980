using UnityEngine;

/// <summary>
/// A gun of the player, of an enemy or of a super power. A shot is asked for by setting shoot
/// (the player's controller, every frame the trigger is held) or by InitShoot (enemies); it leaves
/// as soon as the fire-rate countdown allows and clears shoot. The player's clip, reload, spread and
/// acceleration are counted by PlayerWeaponController; enemy guns have no clip.
/// </summary>
public class Firearm : MonoBehaviour {

    public GameObject ammo;
    public Transform firePoint;
    public ParticleSystem fxShoot;
    public Animator firearmAnimator;
    [HideInInspector]
    public SoundTrigger soundReload;

    public WeaponType weaponType;
    public bool isPlayerWeapon;
    public bool rapidfire;
    public bool fireThroughWalls;
    public bool hasExplodingAmmo;
    public bool isPiercing;

    [Header("Damage")]
    public int damage = 10;
    [HideInInspector]
    public float overchargingModifier = 1f;
    [HideInInspector]
    public float overchargingCritcal;
    [HideInInspector]
    public bool afterEffect;

    [Header("Bullets")]
    public int numberOfBullets = 1;
    // Above numberOfBullets, a shot fires a random count up to this one.
    public int maxNumberOfBullets;
    public int minSpeed = 20;
    public int maxSpeed = 20;
    // Fan of a multi-bullet shot in degrees, split evenly between the bullets.
    public float angle;
    public float angleSpread;
    [HideInInspector]
    public Vector3 shootingDirection = Vector3.right;

    [Header("Rate and clip")]
    // Shots per second; 0 leaves the rate to whoever calls InitShoot.
    public float fireRate;
    [HideInInspector]
    public float shootCountdown;
    public int gunClipSize = 10;
    [HideInInspector]
    public int actualClipSize;
    public float reloadTime = 1f;
    [HideInInspector]
    public float actualReloadTime;
    [HideInInspector]
    public bool isReloading;
    public float accelerationTime;
    [HideInInspector]
    public float actualAccelerationTime;
    [HideInInspector]
    public bool isAccelerating;
    [HideInInspector]
    public bool shoot;
    [HideInInspector]
    public bool didFireLastFrame;

    [Header("Spread and recoil")]
    // Player spread is an offset of the aim point; on a multi-bullet shot it is also a random
    // deviation of each bullet, in degrees.
    [HideInInspector]
    public float actualSpread;
    public float SpreadUp = 0.5f;
    public float SpreadDown = 1f;
    public float MaxSpread = 1f;
    [HideInInspector]
    public float upDeflactionAngle;
    public float upDeflactionSpeed;
    public float maxUpDeflaction;
    public float recoil;
    public float cameraShake = 0.1f;
    public float guiShake = 1f;

    /// <summary>
    /// The same countdown as shootCountdown: 0 lets the next shot leave at once.
    /// </summary>
    public float timeToFire {
        get { return shootCountdown; }
        set { shootCountdown = value; }
    }

    void Awake() {
        actualClipSize = gunClipSize;
        actualAccelerationTime = accelerationTime;
    }

    void Update() {
        didFireLastFrame = false;
        shootCountdown -= Time.deltaTime;
        if (shoot) {
            TryToFire();
        }
    }

    public void InitShoot() {
        shoot = true;
        TryToFire();
    }

    void TryToFire() {
        if (shootCountdown > 0) {
            return;
        }
        if (isPlayerWeapon) {
            if (isReloading || actualClipSize <= 0) {
                return;
            }
            actualClipSize--;
        }
        Fire();
        shoot = false;
        didFireLastFrame = true;
        shootCountdown = fireRate > 0 ? 1f / fireRate : 0f;
    }

    void Fire() {
        int bullets = maxNumberOfBullets > numberOfBullets ? Random.Range(numberOfBullets, maxNumberOfBullets + 1) : numberOfBullets;
        float aimAngle = Mathf.Atan2(shootingDirection.y, shootingDirection.x) * Mathf.Rad2Deg;
        for (int i = 0; i < bullets; i++) {
            float bulletAngle = aimAngle;
            if (bullets > 1) {
                // Example: 3 bullets over 20 degrees leave at -10, 0 and +10 around the aim.
                bulletAngle += -angle / 2f + angle * i / (bullets - 1) + Random.Range(-actualSpread / 2f, actualSpread / 2f);
            }
            Vector3 direction = Quaternion.AngleAxis(bulletAngle, Vector3.forward) * Vector3.right;
            GameObject bullet = Instantiate(ammo, firePoint.position, Quaternion.Euler(0f, 0f, bulletAngle));
            Rigidbody2D body = bullet.GetComponent<Rigidbody2D>();
            if (body) {
                body.velocity = CalculateSingleBulletVelocity(direction, Random.Range((float)minSpeed, maxSpeed));
            }
            Ammo bulletAmmo = bullet.GetComponent<Ammo>();
            if (bulletAmmo) {
                SetUpAmmo(bulletAmmo);
            }
        }
        if (fxShoot) {
            fxShoot.Play();
        }
    }

    /// <summary>
    /// Passes the gun's damage to a spawned bullet. A gun without damage of its own leaves the
    /// bullet's; only the player's guns mark their bullets as the player's.
    /// </summary>
    void SetUpAmmo(Ammo bulletAmmo) {
        if (damage > 0) {
            bulletAmmo.hitDamage = Mathf.RoundToInt(damage * overchargingModifier);
        }
        if (isPlayerWeapon) {
            bulletAmmo.damageInfo.source = DamageSource.Player;
        }
        if (weaponType != WeaponType.NotSet) {
            bulletAmmo.damageInfo.weaponType = weaponType;
        }
        bulletAmmo.clipSize = gunClipSize;
        bulletAmmo.isPiercing = isPiercing;
        bulletAmmo.overcharged = overchargingModifier > 1f || overchargingCritcal > 0;
        bulletAmmo.overchargingCriticalChance = (int)overchargingCritcal;
        bulletAmmo.afterEffect = afterEffect;
        if (afterEffect) {
            // The after effect adds the skill's percent to the critical chance, once learned.
            GameData.PlayerParameter afterEffectSkill = GameData.FindInstance().GetPlayerParameter(GameData.PlayerParameterType.SuperPowerAfterEffect);
            if (afterEffectSkill.value > 0) {
                bulletAmmo.afterEffectCriticalChance = (int)(afterEffectSkill.startValue + afterEffectSkill.percentIncreasePerUpgrade * afterEffectSkill.value);
            }
        }
    }

    public Vector2 CalculateSingleBulletVelocity(Vector3 direction, float speed) {
        return ((Vector2)direction).normalized * speed;
    }

    /// <summary>
    /// Advances the reload by one frame and returns how far it got, from 0 to 1; at 1 the clip is
    /// full. A negative actualReloadTime finishes the reload at once. The ReloadSpeed skill makes
    /// it faster, e.g. a modifier of 1.25 reloads a 1 s gun in 0.8 s.
    /// </summary>
    public float Reload() {
        if (actualReloadTime >= 0) {
            actualReloadTime += Time.deltaTime * GameData.FindInstance().GetPlayerParameter(GameData.PlayerParameterType.ReloadSpeed).GetModifier(false);
            if (actualReloadTime < reloadTime) {
                return actualReloadTime / reloadTime;
            }
        }
        actualReloadTime = 0;
        isReloading = false;
        actualClipSize = GetFinalClipSize();
        return 1f;
    }

    public void PlayReloadSound() {
        soundReload.Play(transform, true);
    }

    /// <summary>
    /// Modifier 34 adds a percent to the clip, e.g. 20 with 50 gives 30.
    /// </summary>
    public int GetFinalClipSize() {
        return gunClipSize + (int)(gunClipSize * 0.01f * GameData.FindInstance().sessionData.inventory.modifiers[34]);
    }

    public int GetDamage() {
        return damage;
    }

    public void SetDamage(int newDamage) {
        damage = newDamage;
    }

    /// <summary>
    /// Damage per second over a whole clip and its reload, e.g. 10 damage, 10 rounds at 5 a
    /// second and a 2 s reload give 100 / 4 = 25.
    /// </summary>
    public int GetDPS() {
        float firingTime = fireRate > 0 ? gunClipSize / fireRate : 0f;
        return Mathf.RoundToInt(damage * numberOfBullets * gunClipSize / (firingTime + reloadTime));
    }

    public float GetRecoil() {
        return recoil;
    }

    /// <summary>
    /// Sets the top speed and moves the lowest by the same amount.
    /// </summary>
    public void ChangeSpeed(int speed) {
        minSpeed += speed - maxSpeed;
        maxSpeed = speed;
    }

    public void ChangeReloadTime(float time) {
        reloadTime = time;
    }

    public void ChangeClipSize(int clipSize) {
        gunClipSize = clipSize;
        actualClipSize = clipSize;
    }
}
