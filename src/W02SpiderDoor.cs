/*
 * Shows a hidden door when the player passes beneath it, then spawns a single spider bot from it.
 */
using UnityEngine;

public class W02SpiderDoor : MonoBehaviour {

	private Animator animator;
	public LayerMask layerMask;
	public Transform spawnTransform;

	private WorldPrefabReference prefabReference;

	private PlatformerCharacter2D player;
	private bool alreadyOut;
	// Use this for initialization
	void Start () {
		animator = GetComponentInChildren<Animator>();
		prefabReference = WorldPrefabReference.GetInstance();
		player = GameData.FindInstance().sessionData.player;
		GetComponent<InvisibleObject>().isHidden = true;
	}
	
	// Update is called once per frame
	void Update () {
		// Casts 100 units straight down on layerMask; only a hit on the player's own object starts
		// the Show animation.
		RaycastHit2D hit = Physics2D.Raycast(transform.position, Vector2.down, 100, layerMask);
		Debug.DrawLine(transform.position, transform.position + Vector3.down * 100);
		if (hit.collider != null){
			if (hit.collider.gameObject == player.gameObject){
				if (!alreadyOut
				&& animator.GetCurrentAnimatorStateInfo(0).IsName("Hidden")){
					animator.SetTrigger("Show");
				}
			}
		}

		// Spawning waits until the animator reaches Idle, which comes after the opening animation.
		// alreadyOut limits the door to one spider and also unhides it.
		if (animator.GetCurrentAnimatorStateInfo(0).IsName("Idle") && !alreadyOut) {
			GameObject spider = GameObject.Instantiate(prefabReference.GetPrefab("W02_SpiderBot_01"), spawnTransform.position, Quaternion.identity);
			spider.GetComponent<SpiderStateMachine>().enabled = false;
			spider.GetComponent<SpiderActionControl>().StartCoroutine(spider.GetComponent<SpiderActionControl>().CloseWhenFalling());
			alreadyOut = true;
			GetComponent<InvisibleObject>().isHidden = false;
		}
	}
}
