using UnityEngine;

public class GameParameters : MonoBehaviour {

	// Use this for initialization
	void Awake () {
        // Keeps this object alive when scenes change.
        DontDestroyOnLoad(gameObject);
	}

    void Start()
    {

    }
	
	// Update is called once per frame
	void Update () {

	}
}
