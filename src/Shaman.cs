/*
 * Runs a shielded boss encounter. When the player comes within the ShootingObject's view distance,
 * the shaman, its shield and all ShamansTotem objects found at start appear, and RoomClosing is
 * enabled. While any totem is alive, the shaman's body and damage colliders stay off. Once all are
 * dead, the shield breaks and hides after half a second. The shaman then fires its firearm at most
 * once per timeToShoot seconds while the player is within shootingRange. A player standing in the
 * damage trigger is hit after attackCloseTime if still inside.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Shaman : MonoBehaviour {
    public Collider2D shamanCollider;
    public Collider2D topCollider;

    public GameObject shield;
    public CheckPlayerTrigger damageCollider2D;


    public Animator	shieldAnimator;
    public Animator shamanAnimator;
    bool isNotShielded = false;

    public float attackCloseTime = 0.5f;
    public int attackCloseDMG = 10;

    ShootingObject shootingObject;
    List<ShamansTotem> totems = new List<ShamansTotem> ();
    RoomClosing roomClosing;

    /// <summary>
    /// Counts down only while all totems are dead; at 0 the shield hides and shooting may begin.
    /// </summary>
    float shieldDestoyDelay = 0.5f;

    public float shootingRange = 20;

    public float timeToShoot = 2;

    bool hasAppeared = false;
    GameObject player;
    Transform playerCenterPoint;

    bool hasBeenStarted = false;
    bool hasAttacked = false;

    public DamageInfo damageInfo;
    // Use this for initialization
    void Start () {
        shootingObject = GetComponent<ShootingObject> ();
        roomClosing = GetComponent<RoomClosing> ();

        roomClosing.enabled = false;

        shield.SetActive (false);

        damageCollider2D.enabled = false;
        topCollider.enabled = false;

        player = GameObject.FindGameObjectWithTag("Player");
        playerCenterPoint = player.transform.FindChild("Player_CenterPoint");
        // Totems are gathered once here, so totems created later are not tracked.
        foreach (ShamansTotem totem in FindObjectsOfType<ShamansTotem> ()) {
            if (totem)
                totems.Add (totem);
        }
    }

    // Update is called once per frame
    void Update () {

        float distance = System.Math.Abs (Vector3.Distance (playerCenterPoint.position, this.transform.position));

        if (shootingObject.ActualViewDistance > distance && !hasAppeared) {
            shield.SetActive (true);

            roomClosing.enabled = true;

            shamanAnimator.SetTrigger ("Show");
            shieldAnimator.SetTrigger ("Show");

            foreach (ShamansTotem totem in totems) {
                totem.totemsAnimator.SetTrigger ("Show");
                Instantiate (totem.totemShowParticleSystem, totem.transform.position, Quaternion.identity);
                totem.hasAppeared = true;
                totem.idleParticleSystem.Play ();
            }
			hasAppeared = true;
			topCollider.enabled = true;
		}
			
		// True while any totem is still alive. An empty totem list leaves it false, so the shaman
		// is unshielded from the first frame.
		bool totemsAreDead = false;
		foreach (ShamansTotem totem in totems) {
			if (!totem.GetComponent<DamageableObjectBase>().isDead) {
				totemsAreDead = true;
			}
		}

		if (totemsAreDead) {
			shamanCollider.enabled = false;
			damageCollider2D.enabled = false;
		} else {
		
			shieldDestoyDelay -= Time.deltaTime;

			if (!isNotShielded) {
				shieldAnimator.SetTrigger ("Dead");
				isNotShielded = true;
			}

			damageCollider2D.enabled = true;
			shamanCollider.enabled = true;
		        topCollider.enabled = true;

			if (shieldDestoyDelay <= 0) {
				shield.SetActive (false);
			}

			// Action is triggered on every frame spent in this branch.
			shamanAnimator.SetTrigger ("Action");

			// hasBeenStarted stays true for timeToShoot seconds, so shots start at most once per
			// that interval.
			if (!hasBeenStarted && shieldDestoyDelay <= 0 && distance <= shootingRange) {
				StartCoroutine (CircleShooting (timeToShoot));
			}
		}

		// hasAttacked blocks new attacks until the pending strike resolves. The player takes
		// damage, with a push of (0,10,0), only if still inside when the wait ends.
		if (damageCollider2D.playerInside && !hasAttacked) {
			shamanAnimator.SetTrigger ("AttackClose");
			StartCoroutine (AttackClose (attackCloseTime));
		}


    }

    public IEnumerator CircleShooting(float timeToShoot)
    {
        hasBeenStarted = true;
        shootingObject.firearm.InitShoot();
        yield return new WaitForSeconds(timeToShoot);
        hasBeenStarted = false;
    }

    IEnumerator AttackClose(float time) {
        hasAttacked = true;
        yield return new WaitForSeconds(time);
        if (damageCollider2D.playerInside) {
            GameData.FindInstance().sessionData.player.DamagePlayer(attackCloseDMG, new Vector3(0, 10, 0), damageInfo);
        }
        hasAttacked = false;
    }
}
