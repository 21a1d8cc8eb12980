using UnityEngine;

public class Reposition : MonoBehaviour {
    public Vector3 offset;
	// Use this for initialization
	void Start () {
        // Applied once at start, in world space, regardless of the object's rotation.
        transform.position += offset;		
	}
}
