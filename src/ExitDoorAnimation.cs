using UnityEngine;

public class ExitDoorAnimation : MonoBehaviour {
    // Use this for initialization
    void Start () {
        // A zero-length crossfade skips straight into the Door state, avoiding the long opening
        // animation.
        GetComponentInChildren<Animator>().CrossFade("Door", 0f, 0); //pierwszy cross fade zeby wyciac jego dluga animacje poczatkowa
    }
	
	// Update is called once per frame
	void Update () {
	}
}
