/*
 * Super power that launches a turret pack from the player's fire point. Start loads the prefab and
 * sets a default duration when the power was not picked up. ApplyPower removes any existing auto
 * shooter, fires the GUI blast animation and calls Throw. Throw spawns the pack, gives it a
 * velocity and ends the power at once.
 */
using UnityEngine;

public class AutoTurretPower : SuperPower
{
	PlayerWeaponController playerWeaponController;

	public float initialVelocity = 50;
	public GameObject autoTurretPrefab;
	GameObject autoTurretPack;
	[HideInInspector]
	public int turretDamage = 5;

	protected override void Start()
	{
		base.Start();
		if(!isPickedUp)
			duration = 5;
		playerWeaponController = GetComponent<PlayerWeaponController>();
        autoTurretPrefab = PrefabReference.GetInstance().GetPrefab("TurretPack");
        powerType = PowerType.Instant;
	}

	public override void UsePower()
	{
		// While an earlier pack still exists, both UsePower and ApplyPower return early, so a new
		// pack is never thrown over a live one.
		if(autoTurretPack)
			return;
		base.UsePower();
	}

	protected override void ApplyPower()
	{
		if(autoTurretPack)
			return;
		base.ApplyPower();
        if (CommonTools.FindObjectOfTypeInScene<TargetEnemies>())
            CommonTools.FindObjectOfTypeInScene<TargetEnemies>().DestroyAutoShooter();
        
        guiFrameAnimator.ResetTrigger("Warning");
        guiFrameAnimator.SetTrigger("Blast");
        Throw();
    }
		
	void Throw()
	{
		if(autoTurretPrefab)
		{
			autoTurretPack = (GameObject)Instantiate(autoTurretPrefab, playerWeaponController.firePoint.position, Quaternion.identity);
			autoTurretPack.GetComponent<Rigidbody2D>().velocity = (Vector2)CalculateVelocity();
		}

		EndPower();
	}

	Vector3 CalculateVelocity()
	{
		Vector3 v1;
		
		// The direction runs from firePoint toward firePoint_02 and is scaled to initialVelocity,
		// so the default gives a speed of 50 along that line.
		v1 = (playerWeaponController.firePoint_02.position - playerWeaponController.firePoint.position).normalized * initialVelocity;
		
		return v1;
	}
}
