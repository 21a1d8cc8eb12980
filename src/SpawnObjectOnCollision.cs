/*
 * Spawns a prefab at this object's position when a trigger tagged Collision enters, or one tagged
 * Player if that option is on. With autoDestroy it first calls OnDestroyCustom on each
 * IDetachOnDestroy in its children, then destroys itself.
 */
using UnityEngine;

public class SpawnObjectOnCollision : MonoBehaviour {

	public GameObject spawnedObjectPrefab;

	public bool autoDestroy = false;

	/// <summary>
	/// Holds the latest spawned instance; each new hit replaces it.
	/// </summary>
	public GameObject spawnedGameObject;

	public bool spawnOnPlayerColision = false;

	public void OnTriggerEnter2D(Collider2D col) {
		if (col.tag == "Collision" || (spawnOnPlayerColision == true && col.tag == "Player")) {
			spawnedGameObject = Instantiate(spawnedObjectPrefab, transform.position, Quaternion.identity) as GameObject;

			if (autoDestroy) {
				var components = GetComponentsInChildren<IDetachOnDestroy> ();
				foreach(IDetachOnDestroy detach in components)
				{
					detach.OnDestroyCustom();
				}

				Destroy (gameObject);
			}
		}
	}

}
