/*
 * Each frame picks a jittered bullet velocity and lets the ShootingObject fire only if that
 * velocity's predicted path reaches the player. The firearm's base velocity gets a random integer
 * offset from -15 to 14 per axis and is then halved. GameplayTools predicts the ammo's path using
 * the ammo's diameter and gravity. A player hit more than 2 units from this object sets canShoot
 * and stores the velocity in toShootVelocity.
 */
using UnityEngine;

[RequireComponent (typeof(ShootingObject))]
public class RandomDirectionShooter : MonoBehaviour {
    ShootingObject shootingObject;
    Firearm firearm;

    [HideInInspector]
    public Vector2 toShootVelocity;

	// Use this for initialization
	void Start () {
        shootingObject = GetComponent<ShootingObject> ();
        firearm = shootingObject.firearm;
    }
	
	// Update is called once per frame
	void Update () {
        Vector2 finalVelocity = firearm.CalculateSingleBulletVelocity (firearm.shootingDirection, firearm.maxSpeed);
        finalVelocity += new Vector2 (UnityEngine.Random.Range (-15, 15), UnityEngine.Random.Range (-15, 15));
        finalVelocity *= 0.5f;

        // Mask of layer 0 plus the Player layer, so layer-0 colliders in the way stop the
        // prediction before the player.
        int whatToHit = 1 | 1 << LayerMask.NameToLayer ("Player");
        RaycastHit2D hit = GameplayTools.PredictCollisionOnDirection (firearm.firePoint.position, finalVelocity, new Vector3 (firearm.ammo.GetComponent<CircleCollider2D> ().radius * 2, 0, 0), firearm.ammo.GetComponent<Rigidbody2D> ().gravityScale, whatToHit);
        if (hit.transform && hit.transform.gameObject == GameData.FindInstance ().sessionData.player.gameObject && (hit.point - (Vector2)transform.position).magnitude > 2) {
            shootingObject.canShoot = true;
            toShootVelocity = finalVelocity;
        } else
            shootingObject.canShoot = false;
    }
}
