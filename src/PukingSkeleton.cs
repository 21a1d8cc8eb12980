/*
 * Each frame, turns the explode-on-contact behaviour on only while the shooting component sees the
 * player or an explosion is already under way; otherwise it stays off.
 */
using UnityEngine;

public class PukingSkeleton: MonoBehaviour, IDisableOnFreeze
{
    private ShootingObject shootingObject;
    private ExplodeOnPlayerContact explodeOnPlayerContact;

    private void Start()
    {
        shootingObject = GetComponent<ShootingObject>();
        explodeOnPlayerContact = GetComponent<ExplodeOnPlayerContact>();
	}
	
    private void Update()
    {
        explodeOnPlayerContact.enabled = shootingObject.SeePlayer || explodeOnPlayerContact.GoingToBlow;
    }
}
