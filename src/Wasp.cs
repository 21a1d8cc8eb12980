using UnityEngine;

/// <summary>
/// Empty marker component; WaspNest counts these in the scene.
/// </summary>
public class Wasp : MonoBehaviour {
    

    // Use this for initialization
    void Start() {
    }

    // Update is called once per frame
    void Update() {
    }
}
