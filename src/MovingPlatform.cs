/*
 * Runs one platform that may spawn either a random enemy or a danger object, shows a sign sprite
 * picked from inspector entries, and carries the player while standing on it. Update decides each
 * frame whether the player is mounted, using the trigger check and a downward raycast. While
 * mounted, FixedUpdate moves the player by the platform's own displacement. The collider stays a
 * trigger, which blocks nothing, until mounting makes it solid; unmounting turns it back into a
 * trigger.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(FollowPath))]
public class MovingPlatform : MonoBehaviour {

	/// <summary>
	/// One inspector entry pairing a direction and move type with the sprite to show for that pair.
	/// </summary>
	[System.Serializable]
	public class SignAppearance {
		public Direction direction;
		public PathDefinition.MoveType moveType;
		public Sprite signSprite;
	}

	public bool isDangerous;
	public bool isDestroyingOnPathEnd;

	public List<SignAppearance> signAppearances = new List<SignAppearance> ();
	public List<GameObject> dangerType;

	public List<GameObject> enemyType;
	bool hasActiveEnemy;

	public SpriteRenderer sign;
	public CheckPlayerTrigger checkPlayerTrigger;

	Vector3 lastFramePosition;
	Vector3 movementVector3;

	PlatformerCharacter2D player;
	bool isPlayerMounted;

	void Start() {
		// One enemy slot is drawn at random. If that slot holds an object, it is activated and
		// isDangerous is cleared, so the danger object below is not also shown.
		if (enemyType.Count > 0) {
			int index = Random.Range (0, enemyType.Count);
			if (enemyType [index] != null && !hasActiveEnemy) {
				enemyType [index].SetActive (true);
				hasActiveEnemy = true;
				isDangerous = false;
			}
		}

		// The danger object is picked by the world's sub-index, so dangerType needs an entry at
		// that index whenever isDangerous is set.
		if (isDangerous && dangerType [World.FindInstance ().worldSubIndex] != null) {
			dangerType [World.FindInstance ().worldSubIndex].SetActive (true);
		}

		player = GameData.FindInstance ().sessionData.player;
        GetComponent<Collider2D>().isTrigger = true;	
	}

	void Update() {
		// Mounting needs all three: player inside the trigger, grounded, and with no parent
		// transform. The raycast goes 110 units down from the player and only checks the
		// CollisionOneWay layer. It mounts only when the first hit is this platform, so another
		// one-way platform in between prevents mounting.
		if (checkPlayerTrigger.playerInside && player.isOnGround && player.transform.parent == false) {
			RaycastHit2D hit = Physics2D.Raycast (CommonTools.ToVector2 (player.transform.position), Vector2.down, 110f, 1 << LayerMask.NameToLayer ("CollisionOneWay"));
			if (hit.transform == transform) {
				MountPlayer ();
			}
		} else {
			// Any failed condition unmounts, which is harmless when not mounted.
			UnMountPlayer ();
		}
	}

	void FixedUpdate() {
		if (isPlayerMounted) {
			// The displacement since the last physics step is applied to the player. Example: the
			// platform moved from x=5.0 to x=5.2, so the player shifts 0.2. lastFramePosition is
			// updated even when unmounted, so the first mounted step uses only one step's
			// movement.
			movementVector3 = transform.position - lastFramePosition;
			player.thisRigidbody.transform.Translate (movementVector3);
		}
		lastFramePosition = transform.position;
	}

	/// <summary>
	/// Uses the first entry matching both direction and move type; if none match, the sprite is
	/// left unchanged.
	/// </summary>
	public void SetSignApperance(Direction direction, PathDefinition.MoveType moveType) {
		foreach (SignAppearance signAppearance in signAppearances) {
			if (signAppearance.moveType == moveType && signAppearance.direction == direction) {
				sign.sprite = signAppearance.signSprite;
				break;
			}
		}
	}

	/// <summary>
	/// Overload that ignores direction and matches on move type alone.
	/// </summary>
	public void SetSignApperance(PathDefinition.MoveType moveType) {
		foreach (SignAppearance signAppearance in signAppearances) {
			if (signAppearance.moveType == moveType) {
				sign.sprite = signAppearance.signSprite;
				break;
			}
		}
	}

	void MountPlayer() {
		if (isPlayerMounted) {
			return;
		}
		isPlayerMounted = true;		
		GetComponent<Collider2D>().isTrigger = false;
	}

	void UnMountPlayer() {
		GetComponent<Collider2D>().isTrigger = true;
		isPlayerMounted = false;
	}
}
