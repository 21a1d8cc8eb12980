/*
 * When re-enabled, applies a stored velocity, if one is set, to this object's Rigidbody2D.
 */
using UnityEngine;

public class StoreVelocityOnDisable : MonoBehaviour
{
    [HideInInspector] public Vector2? velocity;

    void OnEnable()
    {
        if (velocity != null)
        {
            GetComponent<Rigidbody2D>().velocity = (Vector2)velocity;
        }
    }

    void OnDisable()
    {

    }
}
