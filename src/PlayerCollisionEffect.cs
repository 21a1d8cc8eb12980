/*
 * While the player is dashing, each contact with an "Enemy" trigger makes two separate percentage
 * rolls against inventory modifiers. One roll ignites the enemy and the other freezes it, so both
 * can happen on a single contact.
 */
using UnityEngine;

public class PlayerCollisionEffect : MonoBehaviour {
	private PlatformerCharacter2D player;
	// Use this for initialization
	void Start () {
		player = GameData.FindInstance().sessionData.player;
	}

	// Update is called once per frame
	void Update ()
	{
	}
	
	void OnTriggerEnter2D(Collider2D col)
	{
		if (col.tag == "Enemy" && player.GetComponent<PlatformerCharacter2D>().isDashing) {
			// `Random.Range(0, 100)` with ints returns 0 to 99, so a modifier of m passes in m of
			// 100 cases: 25 passes on rolls 0 to 24. A value of 0 never passes and 100 or more
			// always does.
			if (GameData.FindInstance ().sessionData.inventory.modifiers [44] > Random.Range (0, 100)) {
				col.gameObject.GetComponentInParent<DamageableObjectEnemy> ().Ignite (12, 2.1f, new DamageInfo (){source = DamageSource.Player, type = DamageType.Burning});
				col.gameObject.GetComponentInParent<DamageableObjectBase>().toBurnTimer = 0.1f;
			}
			if(GameData.FindInstance().sessionData.inventory.modifiers[47] > Random.Range(0,100))
            {
                col.gameObject.GetComponentInParent<DamageableObjectBase>().SetIsFrozen(true);
            }
		}
	}
}
