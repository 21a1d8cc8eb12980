/*
 * At start, builds the rotation as the product of X, Y and Z axis rotations in that order. This
 * can differ from Quaternion.Euler with the same angles, which uses another axis order.
 */
using UnityEngine;

public class SetRotation : MonoBehaviour {
    public Vector3 rotation;
	// Use this for initialization
	void Start () {
        transform.rotation = Quaternion.AngleAxis (rotation.x, Vector3.right) * Quaternion.AngleAxis (rotation.y, Vector3.up) * Quaternion.AngleAxis (rotation.z, Vector3.forward);
    }
}
