/*
 * Controls one doorway between adjacent levels. It decides whether the doorway is open or sealed,
 * decorates it with lights and a boss marker, and checks each frame whether the player is leaving
 * through it. CheckIfDisabled finds this entrance's index by matching its position against the
 * level description's entrancesPositions. It then reads the level's areEntrancesDisabled flag at
 * that index, or the test overrides, to either seal it and queue its vertices for removal or
 * switch the linked objects to their open state. Start caches the player and its Rigidbody2D,
 * which Update depends on. Leaving takes two qualifying frames: one arms the world's
 * willGoToNextLevel flag, and a later one clears it and loads the next level.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using SmartLocalization;

public class LevelEntrance : MonoBehaviour
{
	/// <summary>
	/// The numeric order Up, Right, Down, Left matters because Start uses it to index
	/// entranceLights. NumDirections and None are not real directions: OppositeDirection maps them
	/// to None, and DirectionToVector throws for them.
	/// </summary>
	public enum Direction { Up, Right, Down, Left, NumDirections, None }
	public Direction direction;
	/// <summary>
	/// These vertex indices are appended to the current level's removal lists when the entrance
	/// closes. In some open cases they also go on the collider removal list.
	/// </summary>
	public List<int> EntranceVerts;
	public List<int> EntranceBackgroundVerts;
	/// <summary>
	/// Forces the entrance closed and takes precedence over testOpen.
	/// </summary>
	public bool testClosed;
	/// <summary>
	/// Keeps the entrance open even when the level marks it disabled, unless testClosed is set.
	/// </summary>
	public bool testOpen;
	/// <summary>
	/// These objects are activated when the entrance is closed and deactivated when it is open.
	/// </summary>
	public List<GameObject> DisableIfActive;
	/// <summary>
	/// These objects are deactivated when the entrance is closed and activated when it is open.
	/// </summary>
	public List<GameObject> DisableIfInactive;
	/// <summary>
	/// Indexed by direction + 4 * worldSubIndex, so sub-indices 0 to 2 need 12 entries. For
	/// example, Left in sub-index 2 uses 3 + 8 = 11.
	/// </summary>
	public List<GameObject> entranceLights;
	[HideInInspector]
	public bool isDisabled;
	PlatformerCharacter2D player;
	Rigidbody2D playerRigidbody;
	public int numWasUsed;
	[HideInInspector]
	public bool leftFromThis;

	public static Direction OppositeDirection(Direction direction)
	{
		switch(direction)
		{
			case Direction.Up:
				return Direction.Down;
			case Direction.Down:
				return Direction.Up;
			case Direction.Left:
				return Direction.Right;
			case Direction.Right:
				return Direction.Left;
		}
		return Direction.None;
	}

	void CloseEntrance()
	{
		// Destroy(this) removes only this component, so Update stops running for a sealed entrance
		// while its GameObject and linked objects stay.
		World.FindInstance().currentLevel.removedEntranceVerts.AddRange(EntranceVerts);
		World.FindInstance().currentLevel.removedEntranceBackgroundVerts.AddRange(EntranceBackgroundVerts);
		isDisabled = true;
		Destroy(this);
	}

	public void CheckIfDisabled()
	{
		int entranceId;
		Level level = World.FindInstance().currentLevel;
		// A linear search using Vector2 ==, which tolerates only tiny float error. The transform
		// must sit at the position stored in the description.
		for (entranceId = 0; entranceId < level.description.entrancesPositions.Count; entranceId++)
		{
			if (transform.position.ToVector2() == level.description.entrancesPositions[entranceId])
				break;
		}
		// The loop only finishes at Count when no stored position matched.
		if (entranceId == level.description.entrancesPositions.Count)
			throw new System.Exception("Entrance not found!");
		if (testClosed || (level.areEntrancesDisabled[entranceId] && !testOpen))
		{
			CloseEntrance();
			for (int i = 0; i < DisableIfInactive.Count; i++)
				DisableIfInactive[i].SetActive(false);
			for (int i = 0; i < DisableIfActive.Count; i++)
				DisableIfActive[i].SetActive(true);
		}
		else
		{
			for (int i = 0; i < DisableIfActive.Count; i++)
				DisableIfActive[i].SetActive(false);
			for (int i = 0; i < DisableIfInactive.Count; i++)
				DisableIfInactive[i].SetActive(true);
			// && binds tighter than ||, so this reads: HasBoss, or (tutorial step is Map and the
			// level is not the editor starting level). When true, the open doorway's vertices are
			// still removed from the collider.
			if (World.FindInstance().currentLevel.HasBoss ||
			    GameData.FindInstance().currentTutorialStep == TutorialUI.LinearTutorialStep.Map &&
			    !World.FindInstance().currentLevel.isEditorStartingLevel)
				World.FindInstance().currentLevel.removedColliderVerts.AddRange(EntranceVerts);
		}
		if (testClosed)
			Debug.Log("Forcing closed " + name);
		if (testOpen)
			Debug.Log("Forcing open " + name);
	}

	// Use this for initialization
	void Start()
	{
		player = GameObject.FindWithTag("Player").GetComponent<PlatformerCharacter2D>();
		playerRigidbody = player.GetComponent<Rigidbody2D>();
		// Only sub-indices 0, 1 and 2 get entrance lights.
		if (World.FindInstance().worldSubIndex < 3)
		{
			int index = (int)direction + 4 * World.FindInstance().worldSubIndex;
			GameObject entranceLight = Instantiate(entranceLights[index], transform.position, entranceLights[index].transform.rotation) as GameObject;
			entranceLight.transform.SetParent(transform);
			if (World.FindInstance().currentLevel.getBorders().x == 1 && direction == Direction.Right)
			{
				string prefabToLoad = "LevelEntrance_Light_NextPage_01";
				// Sub-index 1 uses the _02 prefab; sub-indices 0 and 2 use _01.
				if (World.FindInstance().worldSubIndex == 1)
					prefabToLoad = "LevelEntrance_Light_NextPage_02";
				Instantiate(PrefabReference.GetInstance().GetPrefab(prefabToLoad), transform.position, Quaternion.identity);
			}
		}
		// Only entries at this entrance's position are handled. Each one finds the level at the
		// target grid cell.
		for (int i = 0; i < World.FindInstance().currentLevel.description.entrancesPositions.Count; i++)
		{
			if (transform.position.ToVector2() != World.FindInstance().currentLevel.description.entrancesPositions[i])
				continue;
			Level destinationLevel = World.FindInstance().GetLevelFromGridPosition(
				World.FindInstance().currentLevel.GetEntranceTargetGridPosition(i));
			// A boss marker is considered when there is no level at the target and the sub-index
			// is 2, or when the target level has a boss.
			if ((destinationLevel == null && World.FindInstance().worldSubIndex == 2) ||
			    (destinationLevel != null && destinationLevel.HasBoss))
			{ // if going to boss
				// No marker appears until the Defeated_Boss modifier count is above zero.
				if (GameData.FindInstance().sessionData.inventory.modifiers[(int)Inventory.Modifier.Defeated_Boss] <= 0)
					continue;
				string markerPrefab = "Prefabs/UI/BossMarker_01";
				GameObject signMarker = Instantiate(PrefabReference.GetInstance().GetPrefab(markerPrefab), transform.position, Quaternion.identity) as GameObject;
				CommonTools.FindInHierarchy(signMarker.transform, "Arrows").rotation = DirectionToRotation(direction);
				// Shifts the marker 2 units against the entrance direction. For example, an Up
				// entrance moves it to y - 2. Right falls to the default case.
				switch (direction)
				{
					case Direction.Up:
						signMarker.transform.position += new Vector3(0f, -2f, 0f);
						break;
					case Direction.Down:
						signMarker.transform.position += new Vector3(0f, 2f, 0f);
						break;
					case Direction.Left:
						signMarker.transform.position += new Vector3(2f, 0f, 0f);
						break;
					default:
						signMarker.transform.position += new Vector3(-2f, 0f, 0f);
						break;
				}
			}
		}
	}

	// Update is called once per frame
	void Update()
	{
		// Flags the player being past the doorway and still moving outward. For Right, that means
		// more than 2 units right while moving or dashing right; for Up, above y - 1.5 while
		// rising with jump held; for Down, below the entrance while falling.
		bool walkInTheWrongDirection = false;
		switch (direction)
		{
			case Direction.Right:
				if (player.transform.position.x > transform.position.x + 2f)
				{
					if (player.movementInput > 0f || player.dashDirection > 0)
						walkInTheWrongDirection = true;
				}
				break;
			case Direction.Left:
				if (player.transform.position.x < transform.position.x - 2f)
				{
					if (player.movementInput < 0f || player.dashDirection < 0)
						walkInTheWrongDirection = true;
				}
				break;
			case Direction.Up:
				if (player.transform.position.y > transform.position.y - 1.5f)
				{
					if (playerRigidbody.velocity.y > 0f && player.jumpInput)
						walkInTheWrongDirection = true;
				}
				break;
			case Direction.Down:
				if (player.transform.position.y < transform.position.y)
				{
					if (playerRigidbody.velocity.y < 0f)
						walkInTheWrongDirection = true;
				}
				break;
		}
		if (walkInTheWrongDirection && !player.isDead)
		{
			// Requires the player within 15 units and time not stopped (timeScale 0).
			if ((player.transform.position - transform.position).magnitude < 15 && Time.timeScale != 0f)
			{
				// The first qualifying frame only sets the flags. A later qualifying frame, with
				// the flag still set, performs the transition.
				if (World.FindInstance().worldMap.willGoToNextLevel)
				{
					World.FindInstance().worldMap.willGoToNextLevel = false;
					// Velocity and any dash are cleared before the level load so the player does
					// not carry momentum into it.
					player.thisRigidbody.velocity = Vector2.zero;
					if (player.isDashing)
					{
						player.StopDash();
						player.dashAnimator.CrossFade("Hidden", 0f);
					}
					// The World here is looked up through the GameObject named WorldManager,
					// passing this entrance to LoadNextLevel.
					GameObject.Find("WorldManager").GetComponent<World>().LoadNextLevel(this);
				}
				else
				{
					World.FindInstance().worldMap.willGoToNextLevel = true;
					World.FindInstance().needToLoadLevels = true;
				}
			}
		}
	}

	void OnDrawGizmos()
	{
		// Draws an editor icon named Arrow_ plus the direction, such as Arrow_Up. NumDirections
		// and None draw nothing.
		if (direction == Direction.Left || direction == Direction.Right)
		{
			Gizmos.DrawIcon(transform.position, "Arrow_" + direction.ToString(), true);
		}
		else if (direction == Direction.Up || direction == Direction.Down)
		{
			Gizmos.DrawIcon(transform.position, "Arrow_" + direction.ToString(), true);
		}
	}

	/// <summary>
	/// Returns a Z rotation: Right 0°, Up 90°, Left 180°, Down 270°. Any other value also gives 0°.
	/// </summary>
	Quaternion DirectionToRotation(Direction localDirection)
	{
		switch (localDirection)
		{
			case Direction.Up:
				return Quaternion.Euler(0f, 0f, 90f);
			case Direction.Down:
				return Quaternion.Euler(0f, 0f, 270f);
			case Direction.Left:
				return Quaternion.Euler(0f, 0f, 180f);
			default:
				return Quaternion.Euler(0f, 0f, 0f);
		}
	}

	public static Vector2 DirectionToVector(Direction direction)
	{
		switch (direction)
		{
			case Direction.Up:
				return new Vector2(0, 1f);
			case Direction.Down:
				return new Vector2(0, -1f);
			case Direction.Left:
				return new Vector2(-1f, 0);
			case Direction.Right:
				return new Vector2(1f, 0);
		}
		// Reached only for NumDirections or None.
		throw new Exception("Incorrect direction");
	}
}
