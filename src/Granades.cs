using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The grenade power in the second power slot. Each use throws a copy of usedGranade from the
/// fire point along the aim; the copy explodes through its own Ammo and Explosion. The uses are
/// the grenades carried, up to MaxUsages (3 plus the capacity parameter).
/// </summary>
public class Granades : SuperPower
{
    /// <summary>
    /// The grenade thrown: a default grenade prefab, or the grenade item taken from a package and
    /// kept inactive under the player.
    /// </summary>
    [HideInInspector]
    public GameObject usedGranade;
    /// <summary>
    /// Damage of the grenade taken from a package; 0 keeps the damage of usedGranade itself.
    /// </summary>
    [HideInInspector]
    public int granadeDamage;
    /// <summary>
    /// Set by the combo every 10 hits with the super grenade parameter; the next throw deals
    /// double damage and clears it.
    /// </summary>
    [HideInInspector]
    public bool superGrenadeActive;

    public float initialVelocity = 30f;

    private PlatformerCharacter2D player;
    private PlayerWeaponController playerWeaponController;
    private List<GameObject> thrownGranades = new List<GameObject>();

    public int maxNumberOfGranades {
        get { return MaxUsages; }
    }

    void Awake()
    {
        player = GetComponent<PlatformerCharacter2D>();
        playerWeaponController = GetComponent<PlayerWeaponController>();
        // The base class skips its UI setup for grenades, so the grenade slot brings its own
        // sounds.
        soundSuperPowerStart = player.soundGrenadeThrow;
        soundNewCharge = player.soundNewGrenade;
    }

    protected override void Start()
    {
        base.Start();
        powerType = PowerType.Instant;
        // A new grenade component (every player reset) starts with a full stack.
        AvailableUsages = MaxUsages;
        if (camera)
        {
            guiAnimator = inGameUi.grenadesCooldown.transform.parent.GetComponent<Animator>();
        }
    }

    protected override void Update()
    {
        base.Update();
        if (camera)
        {
            inGameUi.grenadesCount.text = AvailableUsages.ToString();
            inGameUi.grenadesCooldown.fillAmount = Mathf.Clamp01((float)AvailableUsages / MaxUsages);
            if (usedGranade)
            {
                inGameUi.grenadeIcon.sprite = usedGranade.GetComponent<Explosion>().uiImage;
            }
        }
    }

    protected override void ApplyPower()
    {
        base.ApplyPower();
        Throw();
    }

    void Throw()
    {
        GameObject granade = (GameObject)Instantiate(usedGranade, playerWeaponController.firePoint.position, Quaternion.identity);
        Explosion explosion = granade.GetComponent<Explosion>();
        // The held grenade never explodes; the thrown copy does when its Ammo is destroyed.
        explosion.doExplode = true;
        if (granadeDamage > 0)
        {
            explosion.SetDamage(granadeDamage);
        }
        if (superGrenadeActive)
        {
            explosion.SetDamage(explosion.GetDamage() * 2);
            superGrenadeActive = false;
        }
        granade.SetActive(true);
        // The velocity is set before the Ammo's Start, which reads it.
        granade.GetComponent<Rigidbody2D>().velocity = CalculateVelocity();
        thrownGranades.Add(granade);
        HeroStats.IncrementStat(HeroStats.StatsNames.GrenadesUsed, 1);

        // The power is instant, so it ends as soon as the grenade is thrown.
        EndPower();
    }

    Vector2 CalculateVelocity()
    {
        // Thrown along the gun, from firePoint toward firePoint_02, at initialVelocity.
        return (playerWeaponController.firePoint_02.position - playerWeaponController.firePoint.position).normalized * initialVelocity;
    }

    /// <summary>
    /// Removes the grenades still flying, so none goes off in a level left behind.
    /// </summary>
    public void CancelSimulation()
    {
        foreach (GameObject granade in thrownGranades)
        {
            if (granade)
            {
                Destroy(granade);
            }
        }
        thrownGranades.Clear();
    }

    /// <summary>
    /// Adds grenades up to the maximum; a full stack only shows the "full" text.
    /// </summary>
    public void AddGrenades(int amount)
    {
        if (AvailableUsages >= MaxUsages)
        {
            Instantiate(player.grenadeFullText, player.hitNumberPoint.position, Quaternion.identity);
            return;
        }
        AvailableUsages = Mathf.Min(AvailableUsages + amount, MaxUsages);
        soundNewCharge.Play(transform);
        Instantiate(player.grenadePickupText, player.hitNumberPoint.position, Quaternion.identity);
        if (AvailableUsages >= MaxUsages)
        {
            inGameUi.grenadeAdd.GetComponent<Animator>().SetTrigger("Full");
        }
    }

    /// <summary>
    /// Refills the stack to the maximum.
    /// </summary>
    public void RestackGrenades()
    {
        AvailableUsages = MaxUsages;
    }

    public int GetMaxCarriedGrenades()
    {
        return MaxUsages;
    }

    /// <summary>
    /// Developer cheat: 100 more grenades, past the maximum.
    /// </summary>
    public void CheatGrenades()
    {
        AvailableUsages += 100;
    }
}
