/*
 * When the world sub-index is nonzero, Start swaps this object for the prefab at that index,
 * keeping its position, rotation and parent.
 */
using UnityEngine;

public class WorldPrefabReplacement : MonoBehaviour {
    public GameObject[] replacementGameObjects = null;

    private void Start() {
        if (World.FindInstance().worldSubIndex != 0) {
            ReplaceBaseObject();
        }
    }

    private void ReplaceBaseObject() {
        int index = World.FindInstance().worldSubIndex;

        // A null slot keeps the base object; for example, with sub-index 2, slot 2 is spawned and
        // this object is destroyed.
        if (replacementGameObjects[index] == null) {
            return;
        }

        GameObject newObj = Instantiate(replacementGameObjects[index], transform.position, transform.rotation) as GameObject;
        newObj.transform.SetParent(transform.parent);
        Destroy(gameObject);
    }

    void Update () {
		
	}
}
