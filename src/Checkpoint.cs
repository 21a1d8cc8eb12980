using UnityEngine;

/// <summary>
/// A respawn checkpoint; GameMaster takes the camera field of view from it along with its
/// "spawnPoint" and "cameraPoint" children.
/// </summary>
public class Checkpoint : MonoBehaviour {

    public float cameraFov = 60f;
}
