/*
 * At start, mirrors the object horizontally with even odds when flipX is set, then scales it
 * uniformly by a random factor between minScale and maxScale.
 */
using UnityEngine;

public class RandomModification : MonoBehaviour {
    public bool flipX;
    public float minScale = 0.8f;
    public float maxScale = 1f;
	// Use this for initialization
	void Start () {
        if (flipX)
            transform.localScale = new Vector3(transform.localScale.x * (Random.Range(0, 2) == 0? -1 : 1), transform.localScale.y, transform.localScale.z);
	    transform.localScale *= Random.Range(minScale, maxScale);
    }
}
