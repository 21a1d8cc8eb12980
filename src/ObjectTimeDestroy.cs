/*
 * Destroys its object after lifeTime seconds, or after a random time within lifeTime ±
 * randomLifeTime. Child sprites can fade out during the last fadeTime seconds.
 */
using UnityEngine;

public class ObjectTimeDestroy : MonoBehaviour {
	private float life;
	public float lifeTime = 1.0f;
	public float fadeTime = 0.3f;
	public bool withFade;

	public bool randomLife;
	public float randomLifeTime = 1.0f;

	// Use this for initialization
	void Start () {
		if (randomLife) {
			life = Random.Range (lifeTime - randomLifeTime, lifeTime + randomLifeTime);
		} else {
			life = lifeTime;
		}
	}
	
	// Update is called once per frame
	void Update () {
		life -= Time.deltaTime;
		if (life <= 0) {
			Destroy (gameObject);
		}
		// Alpha is remaining life times 3, so 0.2 seconds left gives 0.6.
		if (withFade && life <= fadeTime) {
			foreach (SpriteRenderer spr in gameObject.GetComponentsInChildren<SpriteRenderer> ())
				spr.color = new Color (1, 1, 1, life * 3);
		}
	}
}
