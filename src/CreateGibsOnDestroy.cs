/*
 * Spawns one gib per configured entry when the object is destroyed, each at its own transform and
 * thrown with random torque and velocity. Start caches the DamageableObjectBase, and
 * OnDestroyCustom uses it to pick burning or frozen prefab variants and to add the destruction
 * velocity. A HitKnockback on the same object adds a quarter of its external hit velocity.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// CreateGibsOnDestroyThis object with a predefined configuration of gibs having random velocity and rotation
/// </summary>
public class CreateGibsOnDestroy : MonoBehaviour, IOnDestroy
{
	/// <summary>
	/// One gib spawn: prefab lists indexed by appearance, the spawn transform, force and torque
	/// ranges, and the share of destruction velocity to inherit.
	/// </summary>
	[System.Serializable]
	public class CreatedGib
	{
		public List<Rigidbody2D> gibsPrefabs;
		public List<Rigidbody2D> frozenGibsPrefabs;
		public List<Rigidbody2D> burningGibsPrefabs;
		public Transform gibsTransform;
		public Vector2 minimumForce;
		public Vector2 maximumForce;
		public float minimumTorque;
		public float maximumTorque;
		public float incomingDamageVelocityFactor;
	}

	public List<CreatedGib> createdGibs;

	private DamageableObjectBase damageableObject;

	// Use this for initialization
	void Start ()
	{
		damageableObject = GetComponent<DamageableObjectBase>();
	}
	
	// Update is called once per frame
	void Update ()
	{

	}

	public void OnDestroyCustom()
	{
		for (int i = 0; i < createdGibs.Count; i++)
		{
			CreatedGib gibData = createdGibs[i];

			Rigidbody2D gibsPrefab = null;

			// Stays 0 when there is no ChooseAppearance or it reports -1; gibsPrefabs must have an
			// entry at the chosen index.
			int chosenAppearance = 0;

			if (gibData.gibsTransform.GetComponent<ChooseAppearance>())
			{

				int chosen = gibData.gibsTransform.GetComponent<ChooseAppearance>().chosenAppearance;
				if (chosen != -1)
				{
					chosenAppearance = gibData.gibsTransform.GetComponent<ChooseAppearance>().chosenAppearance;
				}
			}
			gibsPrefab = gibData.gibsPrefabs[chosenAppearance];

			if (damageableObject)
			{
				// A variant replaces the normal prefab only if its list reaches this index and the
				// slot is filled; frozen is checked after burning, so it wins when both apply.
				if (damageableObject.isBurning && chosenAppearance < gibData.burningGibsPrefabs.Count &&
				    gibData.burningGibsPrefabs[chosenAppearance])
				{
					gibsPrefab = gibData.burningGibsPrefabs[chosenAppearance];
				}

				if (damageableObject.isFrozen && chosenAppearance < gibData.frozenGibsPrefabs.Count && gibData.frozenGibsPrefabs[chosenAppearance])
				{
					gibsPrefab = gibData.frozenGibsPrefabs[chosenAppearance];
				}
			}

			Rigidbody2D gibsInstance = (Rigidbody2D)(Instantiate(gibsPrefab, gibData.gibsTransform.position, gibData.gibsTransform.rotation));
			// A negative x scale on the source makes the sign -1, which mirrors the gib's x scale,
			// its torque and its horizontal velocity.
			float direction = Mathf.Sign(gibData.gibsTransform.lossyScale.x);
			gibsInstance.transform.localScale = new Vector3(gibsInstance.transform.localScale.x *direction, gibsInstance.transform.localScale.y, gibsInstance.transform.localScale.z);

			gibsInstance.AddTorque(Random.Range(gibData.minimumTorque, gibData.maximumTorque) * direction);

			// The random force becomes a velocity as if it were applied for one fixed step: force
			// times fixedDeltaTime times the legacy multiplier, divided by mass, so heavier gibs
			// fly slower.
			Vector3 velocity = new Vector3(Random.Range(gibData.minimumForce.x, gibData.maximumForce.x) * direction,
				Random.Range(gibData.minimumForce.y, gibData.maximumForce.y), 0.0f)*
				Time.fixedDeltaTime*TimeManager.LegacyForceMultiplier/gibsInstance.mass;
			gibsInstance.velocity = velocity;

			if (damageableObject)
			{
				gibsInstance.velocity += damageableObject.destructionVelocity.ToVector2()*gibData.incomingDamageVelocityFactor;
			}

			HitKnockback hitKnockback = GetComponent<HitKnockback>();
			if (hitKnockback)
			{
				gibsInstance.velocity += hitKnockback.externalHitVelocity*0.25f;
			}

		}

	}
}
