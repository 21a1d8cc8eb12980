/*
 * Moves the object along a circle of the given radius around the center every frame. It can also
 * rotate the object about Z so it faces the center.
 */
using UnityEngine;

public class CircularMovement : MonoBehaviour {

	public float moveSpeed = 4.0f;
	public float radius = 5.0f;
	public Transform center;
	public float startAngle = 0.0f;
	public bool isLooakAt = false;
	
	void Update(){
		// The angle is in radians, so the default speed of 4 makes about 0.64 turns per second.
		startAngle += moveSpeed*Time.deltaTime;
		float x = Mathf.Cos (startAngle) * radius+center.transform.position.x;
		float y = Mathf.Sin (startAngle) * radius+center.transform.position.y;
		gameObject.transform.position = new Vector2(x, y );
		if(isLooakAt){
			float lookLocalScale = 1.0f;
			float angle = Mathf.Atan2((center.position.y-transform.position.y)*lookLocalScale , (center.position.x-transform.position.x)*lookLocalScale)*Mathf.Rad2Deg;
			transform.rotation = Quaternion.Euler(0,0,angle);
		}
	}
}
