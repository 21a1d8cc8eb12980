/*
 * Keeps an enemy hidden behind a door until the player comes within a random distance, then opens
 * the door and releases the enemy. That state is saved and restored through PersistentObject, so
 * an emptied door comes back open.
 */
using UnityEngine;

public class W02Door : MonoBehaviour, PersistentObject.IPersistentStatus{

	public Animator animator;

	public GameObject enemyInside;
	public int minTriggerDistance = 10;
	public int maxTriggerDistance = 10;

	private int triggerDistance;

	PlatformerCharacter2D player;

	bool isAlreadyOut = false;

	// Use this for initialization
	void Start () {
        // The saved status is applied first, so the isAlreadyOut check below can jump straight to
        // the opened door.
        this.GetComponent<PersistentObject>().ApplyStatus(this.GetComponent<PersistentObject>().GetStatus());
        player = GameData.FindInstance().sessionData.player;
        if (this.GetComponentInChildren<DamageableObjectEnemy>(true))
			enemyInside = this.GetComponentInChildren<DamageableObjectEnemy>(true).gameObject;

		if (isAlreadyOut){
			animator.CrossFade("Opened", 0);
			if (enemyInside)
				DestroyImmediate(enemyInside);
		}

		// Unity's integer Random.Range excludes the maximum unless both bounds are equal; with the
		// defaults of 10 and 10 it returns 10.
		triggerDistance = Random.Range(minTriggerDistance, maxTriggerDistance);
}
	
	// Update is called once per frame
	void Update () {

		if ((transform.position - player.playerCenter.position).magnitude < triggerDistance && enemyInside && !isAlreadyOut){

			isAlreadyOut = true;

			animator.SetTrigger("Open");
			enemyInside.transform.parent = null;
			enemyInside.AddComponent<ExitDoorAnimation>();
			enemyInside.SetActive(true);
		}
	}

	public void ApplyStatus(PersistentObject.Status status) {

		if (!status.enemyInside)
			enemyInside = null;

		isAlreadyOut = !status.enemyInside;
	}
	
	public void GetStatus(ref PersistentObject.Status status) {
		
		// While the enemy is still referenced, it is saved as still inside; the open door stays open.
		status.enemyInside = enemyInside || !isAlreadyOut;
	}
}
