/*
 * On `Awake`, spawns the assigned prefab at this object's position and rotation and makes it a
 * child, keeping that world placement.
 */
using UnityEngine;

public class PrefabInstantiator : MonoBehaviour {
    public GameObject prefab;

	void Awake ()
    {
        GameObject go = (GameObject) Instantiate(prefab, transform.position, transform.rotation);
        go.transform.SetParent(transform, true);
	}
}
