/*
 * Switches the attached Rigidbody2D to gravityScale on every 2D collision it enters, and leaves it
 * at that value.
 */
using UnityEngine;

public class SetGravityOnCollision : MonoBehaviour {
    public float gravityScale = 7;

    public void OnCollisionEnter2D(Collision2D col)
    {
        GetComponent<Rigidbody2D>().gravityScale = gravityScale;
    }
}
