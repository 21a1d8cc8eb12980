/*
 * Drives a sniper enemy through four states: a first patrol that waits a reaction time after
 * spotting the player, an aiming state with a laser sight, a one-shot shooting state, and a patrol
 * state for when the player is out of sight. The two patrol states sweep the firearm back and
 * forth around its current angle through the shared actualDemandedAngle and
 * anglePatrolingDifference fields. actualTimeToFire is set by the not-seeing and shooting states
 * just before they shift into aiming, so the wait before a shot differs between reacquiring the
 * player and firing again.
 */
using UnityEngine;

public class SniperShootingMachine : ShootingStateMachine
{
	public EnemyLaserSight laserSight;
	private Direction whereIsWall;
	private DependentObjectSpawnerOnStart spawnerOnStart;
	/// <summary>
	/// Target z angle in degrees for the patrol sweep; set when a patrol state is entered and moved
	/// by PatrolAngle.
	/// </summary>
	private float actualDemandedAngle;
	/// <summary>
	/// Sweep step in degrees; its sign flips each time a target is reached, so the gun swings
	/// alternately up and down by this amount.
	/// </summary>
	private float anglePatrolingDifference = 10f;
	/// <summary>
	/// Seconds of lag when reading the player's position history for aiming, so the gun follows
	/// where the player was slightly earlier.
	/// </summary>
	public float playerPositionDelay = 0.2f;

	protected override void Start()
	{
		// Called directly so ground alignment is done before the states are set up and before the
		// wall flip below.
		GetComponent<AlignWithGround>().Update();
		
		AddState(new StateInitial(this));
		initialState = typeof(StateInitial);
		
		base.Start();
		
		// ==== STATES =============================
		AddState(new StateIdleSeeing(this));
		AddState(new StateIdleNotSeeing(this));
		AddState(new StateShooting(this));
		// =========================================

		shootingState = typeof(StateShooting);
		seeingState = typeof(StateIdleSeeing);
		notSeeingState = typeof(StateIdleNotSeeing);

		// The laser starts hidden; StateIdleSeeing shows it halfway through the fire wait.
		laserSight.GraphicVisibility(false);
		spawnerOnStart = GetComponent<DependentObjectSpawnerOnStart>();
		spawnerOnStart.enabled = true;
		
		spawnerOnStart.Spawn();
		
		GameplayTools.FlipFromWallAtStart(transform, flippableObject, 6);
		// After the flip away from a wall at spawn, the sniper does not turn toward the player on
		// its own.
		alwaysFlipsToPlayer = false;
	}

	/// <summary>
	/// Builds a rotation about the z axis from an angle in degrees and passes it to the quaternion
	/// overload; targetRotation keeps the requested rotation.
	/// </summary>
	public void FirearmRotation(float directionAngle, int rotationSpeed)
	{
		targetRotation = Quaternion.AngleAxis(directionAngle, Vector3.forward);

		FirearmRotation(targetRotation, rotationSpeed, false);
	}

	/// <summary>
	/// Rotates the firearm toward actualDemandedAngle at speed 4 and, once the rounded local z
	/// angle matches it, sets a new target one step the other way. Example: at 30 with step 10 the
	/// target is 40; on reaching 40 the step becomes -10 and the target 30; on reaching 30 the step
	/// becomes 10 and the target 40 again.
	/// </summary>
	private void PatrolAngle()
	{
		// Keeps an upward target within the 0 to 360 range that localEulerAngles reports.
		if (actualDemandedAngle > 360)
		{
			actualDemandedAngle -= 360;
		}
		FirearmRotation(actualDemandedAngle, 4);

		// The second test matches a negative target: a target of -10 is reached when z reads 350.
		// Only one of the two blocks can act in a frame, because each one moves the target away
		// from the current angle.
		if (Mathf.RoundToInt(firearm.transform.localEulerAngles.z) == actualDemandedAngle || Mathf.RoundToInt(firearm.transform.localEulerAngles.z) == actualDemandedAngle + 360)
		{
			if (anglePatrolingDifference > 0)
			{
				anglePatrolingDifference = -anglePatrolingDifference;
				actualDemandedAngle = Mathf.RoundToInt(firearm.transform.localEulerAngles.z) + anglePatrolingDifference;
			}
		}
		if (Mathf.RoundToInt(firearm.transform.localEulerAngles.z) == actualDemandedAngle || Mathf.RoundToInt(firearm.transform.localEulerAngles.z) == actualDemandedAngle + 360)
		{
			if (anglePatrolingDifference < 0)
			{
				anglePatrolingDifference = Mathf.Abs(anglePatrolingDifference);
				actualDemandedAngle = Mathf.RoundToInt(firearm.transform.localEulerAngles.z) + anglePatrolingDifference;
			}
		}
	}

	/// <summary>
	/// Flips toward the player, then aims at the player's position from playerPositionDelay seconds
	/// ago; aiming is skipped on a frame when a flip happened. The head tracks the player's seen
	/// transform while the sniper is looking at the player.
	/// </summary>
	public override void RotateToPlayerDirection()
	{
		FlipToPlayer();

		if (isFirearmRotatable && flippedThisFrame == false)
			FirearmRotation(player.GetComponent<PositionHistory>().GetPosition(playerPositionDelay), firearmRotationSpeed);

		if (isLookingAtPlayer)
			HeadRotation(playerSeenTransform.position, upHeadLimit, downHeadLimit);
	}

	/// <summary>
	/// Patrols until the player has been seen without a break for reactionTimeFirst seconds; losing
	/// sight resets the timer to zero. Once the world allows attacks, it either fires at once or
	/// goes to aiming, depending on fireOnceAfterNoticingPlayer.
	/// </summary>
	public class StateInitial : State<SniperShootingMachine>
	{
		float seeingPlayerTime = 0;

		public StateInitial(StateMachineComponent machine) : base(machine) { }

		public override void OnEnter(StateMachineComponent.State previousState)
		{
			// Patrol starts one step above the firearm's current angle.
			machine.actualDemandedAngle = Mathf.RoundToInt(machine.firearm.transform.localEulerAngles.z) + machine.anglePatrolingDifference;
		}

		public override void Update()
		{
			if (machine.SeePlayer)
			{
				seeingPlayerTime += Time.deltaTime;
				machine.RotateToPlayerDirection();
			}
			else
			{
				seeingPlayerTime = 0;
				machine.PatrolAngle();
			}
			if (World.FindInstance().CanEnemiesAttack() && seeingPlayerTime >= machine.reactionTimeFirst)
			{
				Shift(machine.fireOnceAfterNoticingPlayer ? machine.shootingState : machine.seeingState);
			}
		}
	}

	/// <summary>
	/// Aims at the player. The laser appears after half of actualTimeToFire in this state. A shot
	/// needs the full time, the laser hitting the player, and the firearm's euler angles exactly
	/// equal to targetRotation's, unless the firearm cannot rotate. Close range hands over to
	/// closeAttackState; losing sight hides the laser and goes to not-seeing.
	/// </summary>
	public class StateIdleSeeing : State<SniperShootingMachine>
	{
		public StateIdleSeeing(StateMachineComponent machine) : base(machine) { }

		public override void OnEnter(StateMachineComponent.State previousState)
		{
			// Which spotting effect plays depends on the previous state: one after the initial
			// state, another after the not-seeing state.
			if (machine.fxSee_02 && previousState is StateInitial)
				Instantiate(machine.fxSee_02, machine.particleSeePoint.position, machine.particleSeePoint.rotation);

			if (machine.fxSee_01 && previousState is StateIdleNotSeeing)
				Instantiate(machine.fxSee_01, machine.particleSeePoint.position, machine.particleSeePoint.rotation);
		}

		public override void Update()
		{
			// Example: with actualTimeToFire at 2, the laser shows after 1 second and a shot can
			// come after 2.
			if (machine.TimeInActiveState >= machine.actualTimeToFire / 2f)
			{
				machine.laserSight.GraphicVisibility(true);
			}
			if (machine.SeePlayer && !machine.PlayerInCloseRange())
			{
				machine.RotateToPlayerDirection();
				if (machine.TimeInActiveState >= machine.actualTimeToFire && machine.laserSight.hitsPlayer)
				{
					if (machine.targetRotation.eulerAngles == machine.firearm.transform.localRotation.eulerAngles || !machine.isFirearmRotatable)
					{
						Shift(machine.shootingState);
					}
				}
			}

			else if (machine.PlayerInCloseRange())
			{
				Shift(machine.closeAttackState);
			}

			else
			{
				Shift(machine.notSeeingState);
				machine.laserSight.GraphicVisibility(false);
			}
		}
	}

	/// <summary>
	/// Fires once on its first Update, then waits until the firearm's shoot flag is false before
	/// going back to aiming or to not-seeing. hasAlreadyShot is reset in OnEnter, so each entry
	/// fires exactly once.
	/// </summary>
	public class StateShooting : State<SniperShootingMachine>
	{
		public bool hasAlreadyShot;

		public StateShooting(StateMachineComponent machine) : base(machine) { }

		public override void OnEnter(StateMachineComponent.State previousState)
		{
			hasAlreadyShot = false;
			if (machine.fxSee_02 && previousState is StateInitial)
				Instantiate(machine.fxSee_02, machine.particleSeePoint.position, machine.particleSeePoint.rotation);
		}

		public override void Update()
		{
			if (!hasAlreadyShot)
			{
				// Aims along the line from secondFirePoint through firePoint, which is the
				// barrel's own direction and not the player's position.
				machine.SetShootingDirection(machine.firearm.firePoint.position - machine.secondFirePoint.position);
				Shoot();
				hasAlreadyShot = true;
			}

			if (!machine.firearm.shoot)
			{
				if (machine.SeePlayer)
				{
					Shift(machine.seeingState);
					// The next aim waits the normal TimeToFire instead of the reaction time.
					machine.actualTimeToFire = machine.TimeToFire;
					machine.laserSight.GraphicVisibility(false);
				}
				else
				{
					Shift(machine.notSeeingState);
					machine.laserSight.GraphicVisibility(false);
				}
			}
		}

		public void Shoot()
		{
			Debug.DrawLine(machine.firearm.firePoint.position, (machine.firearm.firePoint.position - machine.secondFirePoint.position) * 100, Color.red);
			// The animation trigger and the firearm shot start in the same frame.
			machine.animator.SetTrigger("Shoot");
			machine.firearm.InitShoot();
		}
	}

	/// <summary>
	/// Patrols around the current angle. When the player comes back into sight, it sets the fire
	/// wait to reactionTime and goes to aiming.
	/// </summary>
	public class StateIdleNotSeeing : State<SniperShootingMachine>
	{
		public StateIdleNotSeeing(StateMachineComponent machine) : base(machine) { }

		public override void OnEnter(StateMachineComponent.State previousState)
		{
			machine.actualDemandedAngle = Mathf.RoundToInt(machine.firearm.transform.localEulerAngles.z) + machine.anglePatrolingDifference;
		}

		public override void Update()
		{
			if (machine.SeePlayer)
			{
				machine.actualTimeToFire = machine.reactionTime;
				Shift(machine.seeingState);
			}
			else
			{
				machine.PatrolAngle();
			}
		}
	}
}
