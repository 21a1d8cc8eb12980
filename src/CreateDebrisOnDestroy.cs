/*
 * Spawns blood debris as Rigidbody2D copies with random upward velocity and scale, both on
 * destruction and on damage. OnDestroyCustom and OnDamage both feed CreateDebris, which reads a
 * DamageableObjectBase on the same object, when there is one, for the spawn point and for burning
 * or frozen state that picks each piece's prefab.
 */
using UnityEngine;

/// <summary>
/// CreateDebrisOnDestroyThis object with a predefined configuration of debris having random velocity and rotation
/// </summary>
public class CreateDebrisOnDestroy : MonoBehaviour, IOnDestroy, IOnDamage
{
	public int bloodDebrisCount = 10;
	public int burningDebrisCount = 3;
	public int frozenDebrisCount = 3;

	public Rigidbody2D bloodDebris;
	public Rigidbody2D bloodDebrisBurning;
	public Rigidbody2D bloodDebrisFrozen;

	public int bloodDebrisOnHit = 1;
	/// <summary>
	/// Read by OnDamage to choose how many pieces a hit spawns; this class only reads it.
	/// </summary>
	[HideInInspector]
	public int lastHitDamage;

	public void OnDestroyCustom()
	{
		CreateDebris(bloodDebrisCount);
	}

	public void CreateDebris(int count)
	{
		CreateDebris(count, 1);
	}

	public void CreateDebris(int count, int velocityMultiplier)
	{
		DamageableObjectBase damageableObject = GetComponent<DamageableObjectBase>();

		for (int i = 0; i < count; i++)
		{
			Rigidbody2D bd = bloodDebris;
			Vector3 debrisPosition = new Vector3(transform.position.x, transform.position.y + 1f, transform.position.z);

			if (damageableObject)
			{
				if (damageableObject.onDeathParticlePoint)
				{
					debrisPosition = damageableObject.onDeathParticlePoint.position;
				}
				
				// The burning and frozen swaps compare against bloodDebrisCount, not count: with
				// 10 and 3, indices 7 to 9 switch, so a 2-piece hit (indices 0 and 1) stays plain.
				// Frozen is tested second, so it wins when both flags are set.
				if (damageableObject.isBurning  && i >= bloodDebrisCount-burningDebrisCount)
				{
					bd = bloodDebrisBurning;
					
				}

				if (damageableObject.isFrozen && i >= bloodDebrisCount-frozenDebrisCount)
				{
					bd = bloodDebrisFrozen;
					
				}

			}
			
			Rigidbody2D debrisIns;
			debrisIns = Instantiate(bd, debrisPosition, transform.rotation) as Rigidbody2D;
			// Integer Random.Range excludes its max, so with multiplier 1 x is -12..11, y is 8..31
			// and scale is 2..4.
			float randX = Random.Range(-12 * velocityMultiplier, 12 * velocityMultiplier);
			float randY = Random.Range(+8 * velocityMultiplier, +32 * velocityMultiplier);
			float randScale = Random.Range(2, 5);
			debrisIns.transform.localScale = new Vector3(randScale, randScale, randScale);
			debrisIns.velocity = new Vector2(randX, randY);
		}

	}


	public void OnDamage()
	{
		int count = 0;

		// Damage up to 6 gives 1x bloodDebrisOnHit, 7 to 14 gives 2x, 15 to 25 gives 3x and above
		// gives 4x, so damage 20 with the default of 1 spawns 3 pieces.
		if (lastHitDamage <= 6)
		{
			count = bloodDebrisOnHit;
		}
		else if (lastHitDamage <= 14)
		{
			count = bloodDebrisOnHit*2;
		}
		else if (lastHitDamage <= 25)
		{
			count = bloodDebrisOnHit*3;
		}
		else
		{
			count = bloodDebrisOnHit*4;
		}

		CreateDebris(count);
	
	}
}
