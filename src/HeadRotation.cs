using UnityEngine;

/// <summary>
/// The player's head; a level starts with it looking straight ahead.
/// </summary>
public class HeadRotation : MonoBehaviour {

    public void LevelStart() {
        transform.localRotation = Quaternion.identity;
    }
}
