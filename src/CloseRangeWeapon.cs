/*
 * Switches an enemy between ranged shooting and a melee hitbox while it sees the player. Beyond
 * closeAttackDistance, shooting is allowed and the hitbox is hidden. Within that distance,
 * shooting stops and the hitbox cycles on for closeAttackTime seconds, then off for
 * betweenAttacksPause seconds.
 */
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
public class CloseRangeWeapon : MonoBehaviour {

	public Collider2D damageCollider2D;
	private PlatformerCharacter2D player;
	public GameObject coliderInUsage;
	public ShootingObject shootingObject;
	public int closeAttackDistance;
	public float closeAttackTime = 1f;
	private float actualCloseAttackTime = 0f;
	public float betweenAttacksPause = 0.5f;
	private float actualBetweenAttacksPauseTime = 0f;
	private bool canCloseAttack = true;
	
	// Use this for initialization
	void Start () {
		player = GameData.FindInstance().sessionData.player;
		// Shooting stays off until Update finds the player outside melee range.
		shootingObject.canShoot = false;
	}
	
	// Update is called once per frame
	void Update () {
		if(shootingObject.SeePlayer){
			if((player.playerCenter.position-transform.position).magnitude > closeAttackDistance){
					shootingObject.canShoot = true;
					CloseAttack(false);
			}else{
				shootingObject.canShoot = false;
				if(canCloseAttack){
					CloseAttack(true);
					actualCloseAttackTime += Time.deltaTime;
					// With the defaults, the hitbox is on for 1 s, then off for 0.5 s. Both timers
					// advance only while the player is in range, so leaving mid-cycle keeps their
					// progress.
					if(actualCloseAttackTime >= closeAttackTime){
						canCloseAttack = false;
						actualBetweenAttacksPauseTime = 0f;
					}
				}else{
					CloseAttack(false);
					actualBetweenAttacksPauseTime += Time.deltaTime;
					if(actualBetweenAttacksPauseTime >= betweenAttacksPause){
						actualCloseAttackTime = 0f;
						canCloseAttack = true;
					}
				}
			}
		}else{
			CloseAttack(false);
		}
	}
	
	void CloseAttack(bool active){	
		damageCollider2D.enabled = active;
		coliderInUsage.SetActive(active);
	}
}
