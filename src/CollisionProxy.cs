/*
 * Forwards 2D collision and trigger-enter events from this object to an assigned receiver through
 * ICollisionReceiver. It also logs the names of colliding objects.
 */
using UnityEngine;

public class CollisionProxy : MonoBehaviour {
	
	public MonoBehaviour receiver;
	
	public void OnCollisionEnter2D(Collision2D col) {
		if(receiver) {
			Debug.Log(col.transform.gameObject.name);
			(receiver as ICollisionReceiver).OnCollisionEnter2D(col);
		}
	}
	
	public void OnTriggerEnter2D(Collider2D col) {		
		if(receiver) {
			(receiver as ICollisionReceiver).OnTriggerEnter2D(col);
		}
	}
	
}
