/*
 * Draws a laser from the equipped firearm along the aim each frame and cuts it at the nearest hit
 * of three parallel 2D rays, or at 400 units. The aim comes from a point created in Start one unit
 * to the right of this object's parent. The sprite shows only while the player component is
 * enabled.
 */
using UnityEngine;

public class LaserSight : MonoBehaviour {
	private PlatformerCharacter2D player;
	private PlayerWeaponController playerWeaponController;
	private GameObject directionPoint;

	// Use this for initialization
	void Start () {
		player = GameData.FindInstance().sessionData.player;
		playerWeaponController = player.GetComponent<PlayerWeaponController>();
		directionPoint = new GameObject("DirectionPoint");
		directionPoint.transform.SetParent(transform.parent, false);
		// As a sibling at local (1,0,0), the point's world position minus the fire point follows
		// the parent's rotation.
		directionPoint.transform.localPosition = Vector3.right;
	}

	// Update is called once per frame
	private void Update () {
		GetComponent<SpriteRenderer>().enabled = player.enabled;

		float maxLaserDistance = 400;
		
		// Layer 0 plus the Enemy layer.
		int collideWithLayers = 1|1<<LayerMask.NameToLayer("Enemy");;
		Vector3 dirLength = (directionPoint.transform.position - playerWeaponController.firearm.firePoint.transform.position);
		// The cross product with the z axis gives the perpendicular within the 2D plane, so the
		// two side rays run 0.18 either side of the centre ray.
		Vector3 direction = Vector3.Cross (dirLength, new Vector3 (0, 0, 1)).normalized;
		Vector3 startVector = playerWeaponController.firearm.firePoint.transform.position;
		Vector3 endVector = startVector + dirLength.normalized * maxLaserDistance;
		RaycastHit2D hitSight = CommonTools.RaycastFromTo ((Vector2)(startVector - direction * 0.18f), (Vector2)(endVector - direction * 0.18f), 
		                                                     collideWithLayers);
		RaycastHit2D hitSight2 = CommonTools.RaycastFromTo ((Vector2)(startVector + direction * 0.18f), (Vector2)(endVector + direction * 0.18f), 
		                                                     collideWithLayers);
		RaycastHit2D hitSight3 = CommonTools.RaycastFromTo ((Vector2)(startVector), (Vector2)endVector, collideWithLayers);
			
		if (hitSight2.collider || hitSight.collider || hitSight3.collider) {
			// A ray that misses has distance 0, so it counts as the full laser length here.
			float dist1 = hitSight.collider ? hitSight.distance : maxLaserDistance;
			float dist2 = hitSight2.collider ? hitSight2.distance : maxLaserDistance;
			float dist3 = hitSight3.collider ? hitSight3.distance : maxLaserDistance;
			// Hits at 120 and 95 with one miss give 95; when nothing is hit, the end marker keeps
			// its last place.
			maxLaserDistance = Mathf.Min(dist1, Mathf.Min(dist2, dist3));
			playerWeaponController.laserSightEnd.position = transform.position + dirLength.normalized * maxLaserDistance; 
		}
		if(transform.parent.parent.parent) {
			// Dividing by the ancestor's scale keeps the length in world units: a distance of 95
			// under a scale of -2 gives 47.5.
			transform.localScale = new Vector3(maxLaserDistance/Mathf.Abs(transform.parent.parent.parent.localScale.x), transform.localScale.y, transform.localScale.z); 
		}
	}
}
