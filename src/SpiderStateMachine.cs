using UnityEngine;
using System.Linq;

/// <summary>
/// A spider uses StateWandering, StateJumping and StateLanding to move around.
/// 
/// StateWandering means the spider is walking along the level paths. It checks whether it should jump towards the player.
/// If so, it prepares the jump velocity, and switches to StateJumping. Else it just keeps walking around.
/// 
/// When in StateJumping, the spider waits for the jump animation to start. After it, launches and switches to StateLanding.
/// 
/// When in StateLanding, the spider is in the air until it collides with a path, then it switches back to StateWandering.
/// </summary>
public class SpiderStateMachine : StateMachineComponent, IDisableOnFreeze, IOnDamage
{
	public float attackPlayerDistance = 25.0f;
	public float walkingSpeed = 5.0f;

	public bool isBlockedByDamage = true; // should spider stop and change the direction after player attack

	private Transform playerCenterPoint;
	private FlippableObject flippableObject;
	private Rigidbody2D rigidbody;
	public Animator animator;

	private float initialGravity;

	private Vector3 moveDirection;

	public Collider2D collider;

	private Vector3 jumpVelocity;

	public Transform bottomPoint;

	private SpiderPaths spiderPaths;

	private Collision2D awaitingCollision;

	public bool neverAttackPlayer;

	[HideInInspector]
	public float distanceToVertex;
	[HideInInspector]
	public float distanceFromVertex;


	protected override void Start()
	{
		playerCenterPoint = PlatformerCharacter2D.FindPlayerCenterPoint();
		flippableObject = GetComponent<FlippableObject>();
		rigidbody = GetComponent<Rigidbody2D>();

		// Each State constructor already registers itself with the machine, so these calls add
		// every state a second time. Only the first entry of a type is ever found, so
		// StateLanding, at index 0, is the state the machine starts in.
		AddState(new StateLanding(this));
		AddState(new StateJumping(this));
		AddState(new StateWandering(this));

		initialGravity = rigidbody.gravityScale;

		spiderPaths = CommonTools.FindObjectOfTypeInScene<SpiderPaths>();
		if (!spiderPaths)
		{
			spiderPaths = new GameObject("SpiderPaths").AddComponent<SpiderPaths>();
			spiderPaths.GeneratePaths();
		}

		// Initial fall
		float minDistance = float.PositiveInfinity;
		// Down is kept as the fallback. If none of the four rays hits anything, minDistance stays
		// infinite and the shift below is unusable.
		Direction quadrant = Direction.Down;

		// Check which axis spider is closest to
		for (int i = 0; i < 4; i++)
		{
			Vector2 directionVector = ((Direction) i).DirectionToVector3().ToVector2();
			// Rays are cast along the four axes out to 100 units, against layer mask 1 only.
			var raycastHit = Physics2D.Raycast(transform.position, directionVector, 100.0f, 1);
			float distance = (raycastHit.point - transform.position.ToVector2()).magnitude;

			if (raycastHit.transform && distance < minDistance)
			{
				quadrant = (Direction) i;
				minDistance = distance;
			}
		}

		Vector3 fallDirection = quadrant.DirectionToVector3();

		// This snaps the spider straight onto the closest surface, then gives it a push of 10
		// units per second into that surface so the landing collision fires.
		transform.position += fallDirection*minDistance;
		rigidbody.velocity = (fallDirection * 10.0f).ToVector2();

		// set stop time for doubled spiders
		if ((transform.position - playerCenterPoint.position).magnitude < 15)
		{
			FindStateByType<StateWandering>().stopMovingTime = 1.0f;
		}

		base.Start();
	}

	public override void Update()
	{
		// Workaround for bug with first collider
		if (awaitingCollision != null)
		{
			OnCollisionEnter2D(awaitingCollision);
			awaitingCollision = null;
		}

		base.Update();
	}

	public bool CanAttackPlayer()
	{
		float distance = (playerCenterPoint.position - transform.position).magnitude;
		// Each point of the modifier shortens the vision range by 1%. For example, a value of 20
		// turns 25 units into 20, and a value of 100 or more means the spider never sees the
		// player.
		float distanceMultiplier = 1.0f - GameData.FindInstance().sessionData.inventory.modifiers[(int)Inventory.Modifier.LESS_ENEMIES_VISION_DISTANCE]*0.01f;

		if (distance < attackPlayerDistance*distanceMultiplier)
		{
			// The player counts as visible only when nothing on layer 1 lies between the spider
			// and the player's centre.
			var raycastHit = CommonTools.RaycastFromTo(transform.position.ToVector2(), playerCenterPoint.transform.position.ToVector2(), 1);
			if (raycastHit.transform == null)
			{
				return true;
			}
			else
			{
				return false;
			}
		}
		else
		{
			return false;
		}
	}

	private void RotateTowardsMoveDirection(float rotationSpeed)
	{
		// The x component is mirrored by the facing sign, and the angle is negated when facing
		// left, so the rotation is applied to the sprite as if it were unflipped.
		float rotation = Mathf.Atan2(moveDirection.y, moveDirection.x*flippableObject.GetDirectionSign());
		if (!flippableObject.facingRight)
		{
			rotation = -rotation;
		}
		Quaternion targetRotation = Quaternion.AngleAxis(rotation*Mathf.Rad2Deg, Vector3.forward);

		// The lerp factor is scaled by 60 times deltaTime, so at 60 fps each frame moves a
		// fraction equal to rotationSpeed (0.2) of the remaining angle. A factor above 1 is
		// clamped.
		transform.rotation = Quaternion.Lerp(
			transform.rotation,
			targetRotation,
			rotationSpeed*60.0f*Time.deltaTime);
	}

	/// <summary>
	/// Predicts where the spider is going to land when jumping with the given velocity.
	/// </summary>
	/// <returns>The landing point.</returns>
	/// <param name="initialPosition">Initial position (usually, this.transform.position)</param>
	/// <param name="velocity">cached velocity</param>
	private RaycastHit2D PredictJump(Vector3 initialPosition, Vector3 velocity)
	{
		Vector3 trajectoryStep = initialPosition;
		const float timeStep = 0.1f;
		RaycastHit2D raycastHit;

		// The loop has no step limit and only ends once a ray segment hits something on layer 1.
		do
		{
			Vector3 previousStep = trajectoryStep;
			trajectoryStep += velocity * timeStep;
			// This applies the same gravity as Rigidbody2D, using the spider's original
			// gravityScale rather than the current one, which is zero while walking.
			velocity += new Vector3(0.0f, initialGravity, 0.0f) * Physics2D.gravity.y * timeStep;

			raycastHit = CommonTools.RaycastFromTo(previousStep.ToVector2(), trajectoryStep.ToVector2(), 1);
			Debug.DrawLine(previousStep, trajectoryStep);
		}
		while (!raycastHit.transform);

		return raycastHit;
	}

	/// <summary>
	/// Delegates collision to states
	/// </summary>
	/// <param name="collision">The actual collision</param>
	void OnCollisionEnter2D(Collision2D collision)
	{
		if (CurrentState is StateLanding)
		{
			(CurrentState as StateLanding).OnCollision(collision);
		}
		else
		{
			awaitingCollision = collision;
		}
	}

	/// <summary>
	/// Wandering spider part
	/// </summary>
	public class StateWandering : State<SpiderStateMachine>
	{
		// How much time we should not do turns after start to not change direction twice
		private float disableTurnsTime;

		private float jumpRandomlyAfter;

		public int targetPathVertex;
		public SpiderPaths.SpiderPath currentPath;

		private Vector3 previousPosition;

		private float checkIsStuckTime;
		private float checkIsStuckDistanceTraveled;

		private float canAttackPlayerTime;

		private World world;

		public float stopMovingTime;

		public StateWandering(StateMachineComponent machine) : base(machine)
		{
			world = World.FindInstance();
		}

		public override void Update()
		{
			base.Update();

			stopMovingTime -= Time.deltaTime;
			// For the first second in this state, the spider moves even while stopMovingTime is
			// still counting down.
			if (stopMovingTime < 0 || machine.TimeInActiveState < 1)
				MoveForward();
		}

		/// <summary>
		/// If spider nears any of level entrances, turns back
		/// </summary>
		private void TurnIfNearingEntrance()
		{
			for (int i = 0; i < world.currentLevel.description.entrancesPositions.Count; i++)
			{
				// if nearing and going to an entrance
				if ((world.currentLevel.description.entrancesPositions[i].ToVector3()-machine.transform.position).magnitude < 9
					&& Vector3.Dot(machine.moveDirection, ((Direction) world.currentLevel.description.entrancesDirections[i]).DirectionToVector3()) > 0.3f
					&& !world.currentLevel.areEntrancesDisabled[i])
				{
					// and there are no walls between, turn
					var raycastHit = CommonTools.RaycastFromTo(machine.transform.position.ToVector2(), world.currentLevel.description.entrancesPositions[i].ToVector3().ToVector2(), 1);
					if (!raycastHit.collider)
					{
						Turn();
					}
				}
			}
		}

		private void TurnIfNearingPlayer()
		{
			// if nearing and going towards the player, turns back
			var difference = machine.playerCenterPoint.position - machine.transform.position;
			if (difference.magnitude < 9 && Vector3.Dot(machine.moveDirection, difference.normalized) > 0.3f)
			{
				Turn();
			}
		}

		private void Turn()
		{
			machine.flippableObject.SetFacingRight(!machine.flippableObject.facingRight);
			// Reversing the direction here lets the entrance and player checks see the new heading
			// within the same frame.
			machine.moveDirection = machine.moveDirection.MultiplyEachCoordinate(new Vector3(-1, -1, -1));
			// Once facing has flipped, the neighbour picked in the walking direction is the vertex
			// the spider just came from.
			targetPathVertex = GetNeighbourVertex(false);
		}

		public override void OnEnter(State previousState)
		{
			base.OnEnter(previousState);

			disableTurnsTime = 0;
			jumpRandomlyAfter = UnityEngine.Random.Range(5, 15);
			// The box collider is switched off and the body made kinematic while walking, so the
			// spider follows the path exactly. StateLanding switches the collider back on.
			machine.GetComponent<BoxCollider2D>().enabled = false;
			previousPosition = machine.transform.position;
			machine.rigidbody.isKinematic = true;

			if (Random.Range(0, 2) > 0)
			{
				Turn();
			}
		}

		private void DetectGround()
		{
			
		}

		public bool IsWalkingTowardsIncrementingPathNumbers()
		{
			bool isGoingRight = machine.flippableObject.facingRight;

			// Inner paths are wound the opposite way from outer ones, so facing right on an inner
			// path walks towards lower vertex indices.
			if (currentPath.isInside)
			{
				isGoingRight = !isGoingRight;
			}

			return isGoingRight;
		}

		private void MoveForward()
		{
			// Trick to avoid checking if currentPath == null all the time
			if (currentPath == null)
			{
				Shift(typeof (StateLanding));
				return;
			}

			machine.rigidbody.gravityScale = 0.0f;
			if (CommonTools.HasParameter(machine.animator, "Move"))
			{
				machine.animator.SetBool("Move", true);
			}

			TurnIfNearingEntrance();
			// Turning away from the player only happens during the first 1.5 seconds of the level
			// timer.
			if (World.FindInstance().levelTimer < 1.5f)
			{
				TurnIfNearingPlayer();
			}

			int	sourceVertex = GetNeighbourVertex(true);
			machine.distanceToVertex =
				(machine.transform.position - currentPath.vertices[targetPathVertex].ToVector3()).sqrMagnitude;
			machine.distanceFromVertex =
				(machine.transform.position - currentPath.vertices[sourceVertex].ToVector3()).sqrMagnitude;

			// If we missed the path corner somehow
			if ((machine.transform.position - currentPath.vertices[sourceVertex].ToVector3()).sqrMagnitude > 
				(currentPath.vertices[targetPathVertex].ToVector3() - currentPath.vertices[sourceVertex].ToVector3()).sqrMagnitude ||
				currentPath.vertices[targetPathVertex].ToVector3() == machine.transform.position)
			{
				// Snap to this corner and use the next one as a target
				machine.transform.position = currentPath.vertices[targetPathVertex].ToVector3();
				targetPathVertex = GetNeighbourVertex(false);
			}

			var previousRotation = machine.transform.rotation;

			machine.RotateTowardsMoveDirection(0.2f);
			
			machine.moveDirection =
				(currentPath.vertices[targetPathVertex].ToVector3() - machine.transform.position).normalized;
			machine.rigidbody.velocity = machine.moveDirection*machine.walkingSpeed;

			float jumpDistance = 40.0f;
			Vector3 jumpHeight = new Vector3(0.0f, 15.0f, 0.0f); // just some value i liked, nothing more

			// Check if the player is visible.
			bool canAttackPlayer = !machine.neverAttackPlayer && machine.CanAttackPlayer();
			if (canAttackPlayer && World.FindInstance().CanEnemiesAttack())
			{
				canAttackPlayerTime += UnityEngine.Time.deltaTime;
			}
			else
			{
				canAttackPlayerTime = 0.0f;
			}
			
			// The player must stay visible for more than 0.4 seconds in a row before the spider
			// attacks.
			if (canAttackPlayerTime > 0.4f
			&& machine.TimeInActiveState > 0.2f) // to avoid false horizontal jumps on entering bonus levels
			{
				// Jump towards player
				Vector3 jumpForce = (machine.playerCenterPoint.position - machine.transform.position).normalized*jumpDistance + jumpHeight;
				var landingHit = GameplayTools.PredictCollisionOnDirection(machine.bottomPoint.position, jumpForce, machine.initialGravity, 1);
				// The spider only jumps when the predicted landing point is farther away than the
				// player, meaning nothing blocks the arc before it reaches the player.
				if ((landingHit.point.ToVector3() - machine.transform.position).sqrMagnitude >
				    (machine.playerCenterPoint.position - machine.transform.position).sqrMagnitude)
				{
					machine.jumpVelocity = jumpForce;
					Shift(typeof (StateJumping));
				}
			}
			else if (machine.TimeInActiveState > jumpRandomlyAfter && !machine.neverAttackPlayer)
			{
				// Jump in a random direction
				Vector3 jumpForce = Quaternion.AngleAxis(UnityEngine.Random.Range(30, 150)*machine.flippableObject.GetDirectionSign(), Vector3.forward)
				                    *machine.moveDirection*jumpDistance + jumpHeight;

				var raycastHit = GameplayTools.PredictCollisionOnDirection(machine.bottomPoint.position, jumpForce, machine.initialGravity, 1);
				// The random jump is taken only when the predicted hit surface faces against the
				// jump, so it lands on a surface rather than grazing it.
				if (Vector2.Dot(raycastHit.normal, jumpForce.ToVector2()) < 0)
				{
					machine.jumpVelocity = jumpForce;
					Shift(typeof (StateJumping));
				}
			}

			previousPosition = machine.transform.position;
		}

		private int GetNeighbourVertex(bool getPrevious)
		{
			// The step is +1 when moving towards higher indices and -1 when asking for the
			// previous vertex. Both ends wrap around, because paths are closed loops.
			int mult = ((IsWalkingTowardsIncrementingPathNumbers() ^ getPrevious) ? 1 : -1);
			int value = targetPathVertex + mult;
			if (value >= currentPath.vertices.Count)
				value = 0;
			if (value < 0)
				value = currentPath.vertices.Count - 1;
			return value;
		}
	}



	/// <summary>
	/// Jumping spider part
	/// </summary>
	public class StateJumping : State<SpiderStateMachine>
	{
		public StateJumping(StateMachineComponent machine) : base(machine)
		{
		}

		public override void OnEnter(State previousState)
		{
			base.OnEnter(previousState);

			machine.rigidbody.velocity = Vector2.zero;
			machine.animator.SetBool("Move", false);
			machine.moveDirection = Vector3.zero;
			machine.rigidbody.isKinematic = false;

		}

		public override void Update()
		{
			base.Update();

			Vector3 velocity = machine.jumpVelocity;
			// The predicted collision is not used here.
			GameplayTools.PredictCollisionOnDirection(machine.bottomPoint.position, velocity, machine.initialGravity, 1);

			machine.animator.SetBool("Jump", true);

			// The launch is held back until the animator actually reaches its "Jump" state, so
			// takeoff lines up with the animation.
			if (machine.animator.GetCurrentAnimatorStateInfo(0).IsName("Jump"))
			{
				machine.rigidbody.gravityScale = machine.initialGravity;
				machine.rigidbody.velocity = velocity.ToVector2();
				Shift(typeof (StateLanding));
			}
		}
	}

	public class StateLanding : State<SpiderStateMachine>
	{
		private bool isFirstLanding; // Skip some stuff when being on ground initially

		public StateLanding(StateMachineComponent machine) : base(machine)
		{
		}

		public override void OnEnter(State previousState)
		{
			base.OnEnter(previousState);

			// previousState is null only when the machine enters its very first state, which is
			// the spawn fall.
			isFirstLanding = previousState == null;

			machine.GetComponent<BoxCollider2D>().enabled = true;
		}

		public override void Update()
		{
			base.Update();

			machine.animator.SetBool("Jump", (machine.rigidbody.velocity.y >= 0));
			machine.animator.SetBool("Fall", (machine.rigidbody.velocity.y < 0));

			machine.flippableObject.SetFacingRight(machine.rigidbody.velocity.x > 0);
			
			machine.moveDirection = machine.rigidbody.velocity.normalized;

			if (!isFirstLanding)
			{
				machine.RotateTowardsMoveDirection(0.2f);
			}

			// A body that has stopped in mid-air is kicked upward at 35 units per second so that
			// it collides again.
			if (machine.rigidbody.velocity == Vector2.zero)
			{
				machine.rigidbody.velocity = new Vector2(0.0f, 35.0f);
				Debug.Log("Bouncing a static spider");
			}
		}

		public void OnCollision(Collision2D collision)
		{
			if (collision != null)
			{
				// Check if the spider lands on surface on which it is moving
                if (Vector2.Dot(collision.contacts[0].normal, machine.rigidbody.velocity) > 0 && (machine.rigidbody.velocity != new Vector2(0,0)))
                {
                    return;
				}

				Collider2D collider = collision.collider;
				// Only colliders that SpiderPaths has built a path for can be landed on. The
				// spider stays in StateLanding for any other hit.
				if (!machine.spiderPaths.paths.ContainsKey(collision.collider))
					return;
				SpiderPaths.SpiderPath spiderPath = machine.spiderPaths.paths[collider];

				// Find closest segment
				float ClosestMagnitude = float.PositiveInfinity;
				Vector3 ClosestCollidingPoint = Vector3.zero;

				int closestVertexIndex = 0;

				for (int i = 0; i < spiderPath.vertices.Count; i++)
				{
					/* vertex and segment */
					Vector3 vertex = spiderPath.vertices[i].ToVector3();
					Vector3 nextVertex = spiderPath.vertices[(i + 1)%spiderPath.vertices.Count].ToVector3();
					Vector3 segment = nextVertex - vertex;

					float magnitude;
					Vector3 CollidingPoint;

					// The spider is projected onto the line through each segment. If the
					// projection falls outside the segment, the nearer endpoint is used instead.
					// On a tie, the first segment found wins.
					Vector3 projection = Vector3.Project(machine.transform.position - vertex, segment) + vertex;


					if ((projection - vertex).sqrMagnitude < segment.sqrMagnitude
					&& (projection - nextVertex).sqrMagnitude < segment.sqrMagnitude)
					{
						magnitude = (projection - machine.transform.position).magnitude;
						CollidingPoint = projection;
					}
					else
					{
						if ((vertex - projection).sqrMagnitude < (nextVertex - projection).sqrMagnitude)
						{
							magnitude = (vertex - machine.transform.position).magnitude;
							CollidingPoint = vertex;
						}
						else
						{
							magnitude = (nextVertex - machine.transform.position).magnitude;
							CollidingPoint = nextVertex;
						}
					}

					/* If magnitude between spider and "CollidingPoint" is smaller than ClosestMagnitude, then set ClosestMagnitude to value of magnitude. */
					if (magnitude < ClosestMagnitude)
					{
						ClosestMagnitude = magnitude;
						ClosestCollidingPoint = CollidingPoint;

						
						closestVertexIndex = i;
						
					}
				}

				machine.transform.position = ClosestCollidingPoint;

				machine.FindStateByType<StateWandering>().currentPath = spiderPath;
				// The target is whichever end of the closest segment lies in the current walking
				// direction.
				machine.FindStateByType<StateWandering>().targetPathVertex =
					machine.FindStateByType<StateWandering>().IsWalkingTowardsIncrementingPathNumbers()
						? (closestVertexIndex + 1)%spiderPath.vertices.Count
						: closestVertexIndex;
			}
			else
			{
				// This branch is reached only when the call receives a null collision. It still
				// switches back to wandering, but no path is assigned, so MoveForward will
				// immediately send the spider back to landing.
				machine.moveDirection = Vector3.zero;
			}

			machine.Shift(typeof (StateWandering));

			if (CommonTools.HasParameter(machine.animator, "Jump"))
			{
				machine.animator.SetBool("Jump", false);
			}
			if (CommonTools.HasParameter(machine.animator, "Fall"))
			{
				machine.animator.SetBool("Fall", false);
			}



		}
	}

	public void OnDamage()
	{
		if (isBlockedByDamage)
		{
			FindStateByType<StateWandering>().stopMovingTime = 0.5f; // Freeze for a while if spider was damaged
			// A gravityScale of zero means the spider is walking, so only a walking spider is
			// stopped in place. A spider in the air keeps its momentum.
			if (rigidbody.gravityScale == 0.0f)
			{
				rigidbody.velocity = Vector2.zero;
			}
			animator.SetBool("Jump", false);
			animator.SetBool("Move", false);
		}
	}
}
