/*
 * A prefab lookup by name. `GetInstance` searches the scene for a `PrefabReference` that is not a
 * `WorldPrefabReference` and keeps the last match found. If none exists it returns null and
 * searches again on the next call. `Awake` keeps the object alive across scene loads.
 */
using UnityEngine;
using System.Collections.Generic;

public class PrefabReference : MonoBehaviour {
    public List<GameObject> prefabs;
    static PrefabReference instance;
    public GameObject audioSourcePrefab;

    public static PrefabReference GetInstance()
    {
        if (instance == null)
        {
            PrefabReference[] insts = GameObject.FindObjectsOfType<PrefabReference>();
            foreach (PrefabReference i in insts)
            {
                if (!(i is WorldPrefabReference))
                {
                    instance = i;
                }
            }
        }
        return instance;
    }

	void Awake () {
        DontDestroyOnLoad(gameObject);
	}

    public GameObject GetPrefab(string name) {
        foreach (var prefab in prefabs) {
            // The match is exact and case-sensitive; with duplicate names, the first prefab in the
            // list wins.
            if (name.Equals(prefab.name)) { 
                return prefab;
            }
        }
        Debug.LogWarning("Prefab " +name+ " not found!");
        return null;
    }

	void Start () {

	} 
	void Update () {
	
	}
}
