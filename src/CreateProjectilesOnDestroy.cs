/*
 * When destroyed and not frozen, spawns numCreatedProjectiles projectiles through GameplayTools
 * and gives each one the destruction velocity, a small random offset and the object's damage info.
 */
using System.Collections.Generic;
using UnityEngine;

public class CreateProjectilesOnDestroy : MonoBehaviour, IOnDestroy
{

	public int numCreatedProjectiles = 8;
	public GameObject createdProjectile;
	public float ammoSpeed;
	public Transform createPoint;
	public bool inheritBulletForce;
	public float damageVelocityFactor;

	public void OnDestroyCustom()
	{

		DamageableObjectBase damageableObject = GetComponent<DamageableObjectBase>();

		// Requires a DamageableObjectBase on this object; frozen objects spawn nothing.
		if (damageableObject.isFrozen)
		{
			return;
		}

		List<Rigidbody2D> creted = GameplayTools.CreateProjectiles(createdProjectile,
			createPoint,
			numCreatedProjectiles,
			0f,
			360f,
			ammoSpeed,
			ammoSpeed);

		foreach (Rigidbody2D c in creted)
		{
			c.velocity += damageableObject.destructionVelocity.ToVector2() * damageVelocityFactor;
			// The offset lies within a radius of 2 units.
			c.transform.position += Random.insideUnitCircle.ToVector3() * 2;
			c.GetComponent<Ammo>().damageInfo = damageableObject.damageInfo;
		}
	}
}
