/*
 * Spawns moving platform prefabs along this path and sets each platform's speed, sign and danger
 * flag. Start reads the persisted sequence and direction choices, then works out the move type and
 * direction and may reverse the points. It then parses the chosen danger string. Two-way paths are
 * prefilled with evenly spaced platforms and then get a new one at the start every pauseTime;
 * other paths get a single platform. Spawned platforms take successive flags from the danger
 * sequence, wrapping at its end. GetStatus writes the choices back so they stay the same when
 * restored.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MovingPlatformPathDefinition : PathDefinition, PersistentObject.IPersistentStatus {
	/// <summary>
	/// The numeric values matter: Random is resolved by casting chosenMovingDirection, which is 1
	/// or 2 (Forward or Backward).
	/// </summary>
	public enum MovingDirection {
		TwoWay = 0,
		Forward = 1,
		Backward = 2,
		Random = 3
	}

	public MovingDirection moveDirection;
	public GameObject movingObjectPrefab;

	public List<string> possibleSequencesList = new List<string> ();
	public float pauseTime = 2f;
	public int platformSpeed = 10;

	private List<bool> dangerSequence;
	private int platformNumber = 0;

	private Direction direction;

	/// <summary>
	/// -1 means no choice made yet; ApplyStatus replaces it with a random one.
	/// </summary>
	private int chosenSequenceIndex = -1;
	private int chosenMovingDirection = -1;

	public void ApplyStatus(PersistentObject.Status status) {
		chosenSequenceIndex = status.chosenSequence;
		if (chosenSequenceIndex == -1) {
			chosenSequenceIndex = UnityEngine.Random.Range (0, possibleSequencesList.Count);
		}
		chosenMovingDirection = status.chosenDirection;
		if (chosenMovingDirection == -1) {
			// The integer Range excludes its upper bound, so this yields only 1 or 2.
			chosenMovingDirection = UnityEngine.Random.Range (1, 3);
		}
	}

	void Start() {
		// Start needs chosenSequenceIndex and chosenMovingDirection already set from the persisted
		// status before the lines below read them.
		GetComponent<PersistentObject>().ApplyStatus(GetComponent<PersistentObject>().GetStatus());

		// Only TwoWay moves in both directions; Forward, Backward and Random all travel one way.
		if (moveDirection == MovingDirection.TwoWay)
			moveType = MoveType.TwoDirection;
		else {
			moveType = MoveType.OneDirection;
		}

		if (moveDirection == MovingDirection.Random) {
			moveDirection = (MovingDirection)chosenMovingDirection;
		}

		// Reversing the point array makes Backward travel from the last point to the first.
		if (moveDirection == MovingDirection.Backward) {
			List<Transform> points = new List<Transform> ();
			for (int i = Points.Length - 1; i >= 0; --i)
				points.Add (Points [i]);
			Points = points.ToArray ();
		}

		dangerSequence = ReadSequence (possibleSequencesList [chosenSequenceIndex]);

		// The larger axis difference between the first two points decides the sign direction.
		// Example: (0,0) to (3,10) has |3| < |10| and a rising y, giving Up.
		if (Math.Abs (Points [1].position.x - Points [0].position.x) > Math.Abs (Points [1].position.y - Points [0].position.y))
			direction = Points [1].position.x > Points [0].position.x ? Direction.Right : Direction.Left;
		else {
			direction = Points [1].position.y > Points [0].position.y ? Direction.Up : Direction.Down;
		}

		// Prefill spacing is speed times pause, which matches the gap the repeating spawns leave.
		// Example: speed 10 and pause 2 give a spacing of 20. Over a distance of 65, platforms
		// appear at 20, 40 and 60 from Points[0]. The one at 0 comes from InvokeRepeating, which
		// fires immediately.
		if (moveType == MoveType.TwoDirection) {
			float x = (float)platformSpeed * pauseTime;
			float currentDistance = x;
			float distance = (Points [0].transform.position - Points [1].transform.position).magnitude;

			while (currentDistance < distance) {				
				if (currentDistance >= 0.0f) {
					InstantiatePlatform (Points [0].position + CommonTools.DirectionToVector3 (direction) * currentDistance);
				}
				currentDistance += x;
			}									

			// The string-based call resolves to the parameterless InstantiatePlatform, which
			// spawns at the first point.
			this.InvokeRepeating ("InstantiatePlatform", 0, pauseTime);
		} else {
			InstantiatePlatform ();
		}			
	}

	public void GetStatus(ref PersistentObject.Status status) {
		status.chosenDirection = chosenMovingDirection;
		status.chosenSequence = chosenSequenceIndex;
	}

	void Update() {
	}

	/// <summary>
	/// Setting min and max speed equal makes the platform move at a constant speed. Platforms
	/// spawned away from Points[0], such as the prefilled ones, are marked as having an initial
	/// position.
	/// </summary>
	void InstantiatePlatform(Vector3 spawnPosition) {
		GameObject go = Instantiate (movingObjectPrefab, spawnPosition, Quaternion.identity);
		go.transform.SetParent (this.transform, true);
		go.GetComponent<FollowPath> ().Path = this;
		go.GetComponent<FollowPath> ().minimumSpeed = platformSpeed;
		go.GetComponent<FollowPath> ().maximumSpeed = platformSpeed;
		if (spawnPosition != Points[0].position) {
			go.GetComponent<FollowPath>().hasInitialPosition = true;
		}

		MovingPlatform obstacle = go.GetComponent<MovingPlatform> ();
		// Flags cycle through the sequence. Example: "101" makes platforms dangerous, safe,
		// dangerous, then dangerous again as the cycle repeats.
		obstacle.isDangerous = dangerSequence [platformNumber];
		if (moveType == MoveType.TwoDirection) {
			obstacle.isDestroyingOnPathEnd = true;
		}
		obstacle.SetSignApperance (direction, moveType);

		++platformNumber;
		if (platformNumber >= dangerSequence.Count)
			platformNumber = 0;
	}

	void InstantiatePlatform() {
		InstantiatePlatform (Points [0].position);
	}

	/// <summary>
	/// Only '1' and '0' produce entries; all other characters are skipped, so "1-0 1" gives true,
	/// false, true.
	/// </summary>
	private List<bool> ReadSequence(string sequence) {		
		List<bool> result = new List<bool> ();

		foreach (char c in sequence) {
			if (c == '1')
				result.Add (true);
			if (c == '0')
				result.Add (false);
		}
		return result;
	}
}
