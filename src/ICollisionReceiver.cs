/*
 * Mirrors the signatures of Unity's 2D collision-enter and trigger-enter messages for
 * implementers.
 */
using UnityEngine;

public interface ICollisionReceiver {
    void OnCollisionEnter2D(Collision2D col);
    void OnTriggerEnter2D(Collider2D col);
}
