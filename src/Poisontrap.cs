/*
 * A timed poison trap. Touching the player removes it at once and deals `hitDamage` with an upward
 * push. Otherwise it counts `lifeTime` down and then plays its destroy effect, removing itself 0.3
 * s later.
 */
using UnityEngine;
using System.Collections;

public class Poisontrap : MonoBehaviour {
	public ParticleSystem fxEffect;
	public ParticleSystem fxDestroy;
	private PlatformerCharacter2D player;
	public DamageInfo damageInfo;

	private bool isDead = false;
	public float lifeTime = 3f;
	public int hitDamage = 50;

	
	void Awake () {
		player = GameData.FindInstance().sessionData.player;
		fxEffect.Play ();
	}
	

	void Update () {
		// `isDead` is set when `TrapEnd` starts, so the end coroutine is started only once even
		// though `lifeTime` stays at or below 0.
		if (isDead) {
			return;
		}
		lifeTime -= Time.deltaTime;
		if (lifeTime <= 0) {
			StartCoroutine (TrapEnd ());
		}
	}

	void OnTriggerEnter2D(Collider2D col){
		if (col.tag == "Player") {
			if(fxEffect)
				fxEffect.Stop ();
			Instantiate (fxDestroy, transform.position, transform.rotation);
			// Unity delays `Destroy` until the end of the frame, so the damage call on the next
			// line still runs.
			Destroy (gameObject);
			player.DamagePlayer (hitDamage, Vector3.up, damageInfo);
		}
	}

	IEnumerator TrapEnd() {
		isDead = true;
		if(fxDestroy)
			fxEffect.Stop ();
		Instantiate (fxDestroy, transform.position, transform.rotation);
		yield return new WaitForSeconds (0.3f);
		Destroy(gameObject);
	}
}
