/*
 * Drives a rail-gun beam attack frame by frame once InitShoot activates railGun and sets
 * isShooting. Update reads the state of the first Animator found under railGun. Near the end of
 * Warning it triggers the parent's Shoot, spawns muzzle particles once and enables the beam
 * collider. During Fire it spawns impact effects where the beam meets walls. When the damage
 * component reports a player hit, it pushes the player away from the beam line. On Hidden it
 * deactivates everything and resets for the next shot.
 */
using System.Collections.Generic;
using UnityEngine;

public class Railgun : MonoBehaviour {
    /// <summary>
    /// Impact effects spawned during the current Fire state. An empty list means none are spawned
    /// yet, so they are created once per shot; the list is cleared on Hidden.
    /// </summary>
    List<GameObject> wallCollisionParticles = new List<GameObject> ();
    DealDamageOnContact dealDamageOnContact;
    public GameObject railGun;
    public GameObject railGunParticlesPrefab;
    GameObject shootParticles;
    public Animator parentAnimator;
    public Transform railGunPivotTransform;
    public ParticleSystem laserHitParticleSystem;

    public bool isShooting = false;

    // Use this for initialization
    void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
        if (isShooting) {
            if (railGun.GetComponentInChildren<Animator> ().GetCurrentAnimatorStateInfo (0).IsName ("Warning")) {
                // Acts only in the last tenth of the Warning clip, when normalizedTime is 0.9 or
                // more.
                if (railGun.GetComponentInChildren<Animator> ().GetCurrentAnimatorStateInfo (0).normalizedTime >= 0.9f) {
                    if (!parentAnimator.GetCurrentAnimatorStateInfo (0).IsName ("Shooting")) {
                        // The trigger is skipped when the parent animator has no Shoot parameter.
                        if (CommonTools.HasParameter (parentAnimator, "Shoot"))
                            parentAnimator.SetTrigger ("Shoot");
                        // A null shootParticles works as a once-per-shot flag, which Hidden sets
                        // back to null.
                        if (shootParticles == null) {
                            shootParticles = Instantiate (railGunParticlesPrefab, railGunParticlesPrefab.transform.position, railGunParticlesPrefab.transform.rotation);
                            shootParticles.transform.SetParent (railGun.transform.parent);
                            shootParticles.SetActive (true);
                            shootParticles.GetComponent<ParticleSystemAutoDestroy> ().detachUponDestruction = true;
                            shootParticles.GetComponent<ParticleSystemAutoDestroy> ().autoDestructionDelay = 0.4f;
                            // Passing true also finds inactive children, so the collider is
                            // enabled even while its object is inactive; the Fire branch activates
                            // that object.
                            railGun.GetComponentInChildren<Collider2D> (true).enabled = true;
                        }
                    }
                }
            }

            if (railGun.GetComponentInChildren<Animator> ().GetCurrentAnimatorStateInfo (0).IsName ("Fire")) {
                railGun.GetComponentInChildren<Collider2D> (true).gameObject.SetActive (true);
                if (wallCollisionParticles.Count == 0) {
                    foreach (Vector3 hitPoint in GetWallCollisionPoints ()) {
                        wallCollisionParticles.Add ((Instantiate (laserHitParticleSystem, hitPoint, Quaternion.identity)).gameObject);
                    }
                }
            }

            if (dealDamageOnContact && dealDamageOnContact.hitPlayer) {
                // Cleared first so each reported hit is handled once.
                dealDamageOnContact.hitPlayer = false;
                // The epicenter is the player's center projected onto the beam line: pivot plus
                // the beam direction times the dot product of (player − pivot) with that
                // direction. E.g. pivot (0,0), gun (1,0) and player (5,3) give epicenter (5,0) and
                // a push of (0,40).
                Vector3 epicenter = railGunPivotTransform.transform.position + (railGun.transform.position - railGunPivotTransform.position).normalized * Vector3.Dot (GameData.FindInstance ().sessionData.player.playerCenter.position - railGunPivotTransform.position, (railGun.transform.position - railGunPivotTransform.position).normalized);
                dealDamageOnContact.damageVelocity = (Vector2)(GameData.FindInstance ().sessionData.player.playerCenter.position - epicenter).normalized * 40; 
                Instantiate (laserHitParticleSystem, epicenter, Quaternion.identity);
            }

            // Hidden ends the shot, and isShooting false stops this logic until InitShoot runs
            // again.
            if (railGun.GetComponentInChildren<Animator> ().GetCurrentAnimatorStateInfo (0).IsName ("Hidden")) {
                railGun.GetComponentInChildren<Collider2D> ().gameObject.SetActive (false);
                railGun.SetActive (false);
                shootParticles = null;
                wallCollisionParticles.Clear ();
                isShooting = false;
            }
        }
    }

    /// <summary>
    /// Collects both faces of each collider along the beam. One RaycastAll goes 100 units out from
    /// the pivot, and a second goes from the far end back toward the pivot, so entry and exit
    /// points are both found. Mask 1 limits the hits to layer 0.
    /// </summary>
    public List<Vector3> GetWallCollisionPoints () {
        List<Vector3> collisionPoints = new List<Vector3> ();

        Vector3 epicenter = railGunPivotTransform.position;
        Vector3 direction = (railGun.transform.position - railGunPivotTransform.position).normalized;
        float distance = 100;

        Vector3 startPoint = railGunPivotTransform.position + direction * distance;

        foreach (RaycastHit2D hit in Physics2D.RaycastAll (epicenter, direction, distance, 1)) {
            collisionPoints.Add (hit.point);
        }

        foreach (RaycastHit2D hit in Physics2D.RaycastAll (startPoint, -direction, distance, 1)) {
            collisionPoints.Add (hit.point);
        }

        return collisionPoints;
    }

    public void InitShoot () {
        railGun.SetActive (true);
        // Looked up with inactive children included; Update polls it for player hits.
        dealDamageOnContact = railGun.GetComponentInChildren<DealDamageOnContact> (true);
        isShooting = true;
    }
}
