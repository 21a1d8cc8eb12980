/*
 * Runs a boss that hovers after the player and cycles through a short pause, a twin-firearm shot
 * timed to the left hand's animation, and a melee attack that dashes straight down. Update also
 * watches health: below 30% it plays the circle's destroy animation, and half a second later it
 * activates a shield that keeps turning with the player's bearing. rageFactor, healthFactor and
 * the danger factor from the base machine set the pause length, bullet speed and bullet count.
 */
using UnityEngine;

public class W01BossMain01 : MainBossStateMachine, IOnDamage
{
	public Firearm leftFirearm;
	public Firearm rightFirearm;
	public Animator headAnimator;
	public Animator shieldAnimator;
	public Animator circleAnimator;
	public Animator handLeft;
	public Animator handRight;
	public ParticleSystem handLeftParticles;
	public ParticleSystem handRightParticles;
	public Ammo ammoPrefab;

	/// <summary>
	/// circleDestroyed and shieldCreated only ever go from false to true here, so the low-health
	/// sequence runs once.
	/// </summary>
	private bool circleDestroyed;
	private bool shieldCreated;
	/// <summary>
	/// Counts down from 0.5 seconds after the circle breaks.
	/// </summary>
	private float shieldCreateTimer;

	protected override void Start()
	{
		AddState(new StateInactive(this));
		AddState(new StateShooting(this));
		AddState(new StateMelee(this));

		base.Start();

		animator.SetTrigger("Show");
	}

	void ToggleParticles(bool value)
	{
		if (!value)
		{
			handLeftParticles.Stop(true);
			handRightParticles.Stop(true);
		}
		else
		{
			handLeftParticles.Play(true);
			handRightParticles.Play(true);
		}
	}

	public override void Update()
	{
		base.Update();

		if (damageableObject.getHealthPercentage() < 0.3f && !circleDestroyed)
		{
			circleDestroyed = true;
			circleAnimator.SetTrigger("Destroy");
			shieldCreateTimer = 0.5f;
		}

		if (circleDestroyed && !shieldCreated)
		{
			shieldCreateTimer -= Time.deltaTime;
			if (shieldCreateTimer < 0)
			{
				shieldCreated = true;
				shieldAnimator.transform.parent.gameObject.SetActive(true);
			}
		}
		if (shieldCreated)
		{
			// code for rotation before player
			Vector3 normal = transform.position - player.transform.position;
			// Angle of the vector from the player to the boss, in degrees, plus 90; RotateTowards
			// turns the shield's parent toward it by at most 6 degrees per second.
			Quaternion rot = Quaternion.AngleAxis((Mathf.Atan2(normal.y, normal.x)) * Mathf.Rad2Deg + 90f, Vector3.forward);

			shieldAnimator.transform.parent.rotation = Quaternion.RotateTowards(shieldAnimator.transform.parent.rotation, rot, Time.deltaTime * 6);
		}
	}

	/// <summary>
	/// Moves sideways toward the player's position 0.2 seconds ago, with speed growing as the
	/// square root of the gap, and up or down at a fixed rate toward a height above the player's
	/// averaged position. Example: a 16-unit gap at speed 5 gives 4 * 5 = 20 units per second
	/// sideways, while the vertical speed is always 5.
	/// </summary>
	void FollowPlayer(float speed)
	{
		Vector3 playerPosition = playerPositionHistory.GetPosition(0.2f);
		float xDifference = Mathf.Sign(playerPosition.x - transform.position.x);

		// Averages the positions now, 2.5 seconds ago and 5 seconds ago, so the target height
		// follows the player's jumps only slowly.
		Vector3 averagePlayerPositionHistory =
			(playerPositionHistory.GetPosition(0) + playerPositionHistory.GetPosition(2.5f) + playerPositionHistory.GetPosition(5)) / 3f;
		// The hover offset depends on the build's trailer flag.
		averagePlayerPositionHistory += new Vector3(0, GameData.FindInstance().BuildVersion.isTrailerBuild ? 12 : 16, 0);
		float yDifference = Mathf.Sign(averagePlayerPositionHistory.y - transform.position.y);

		transform.position += new Vector3(xDifference * Mathf.Sqrt(Mathf.Abs(playerPosition.x - transform.position.x)), yDifference * 1, 0) * Time.deltaTime * speed;
	}

	public override void OnKill()
	{
		EndWorldPanel.bossNumber = 0;
		base.OnKill();
		animator.SetTrigger("Dead");
		headAnimator.SetTrigger("Dead");
		handLeft.SetTrigger("Dead");
		handRight.SetTrigger("Dead");
		handLeftParticles.gameObject.SetActive(false);
		handRightParticles.gameObject.SetActive(false);
	}

	public void OnDamage()
	{
		// Integer Random.Range excludes its maximum, so HitType is 0 or 1.
		var rand = Random.Range(0, 2);
		headAnimator.SetTrigger("Hit");
		headAnimator.SetInteger("HitType", rand);
		circleAnimator.SetTrigger("Hit");
	}

	/// <summary>
	/// Pause between attacks while following the player. It lasts 0.3 seconds plus an extra 0.3 *
	/// (1 - healthFactor) * (1 - rageFactor); for example, both factors at 0 give 0.6 seconds, and
	/// healthFactor 0.5 with rageFactor 0 gives 0.45. After a shot, a coin flip chooses melee or
	/// another shot; after melee it always shoots.
	/// </summary>
	class StateInactive : State<W01BossMain01>
	{
		State previousState;

		public StateInactive(W01BossMain01 machine) : base(machine) { }

		public override void OnEnter(State previousState)
		{
			// Kept so that Update can pick melee only right after a shot, which prevents two melee
			// attacks in a row.
			this.previousState = previousState;
			base.OnEnter(previousState);
			machine.ToggleParticles(false);
		}

		public override void OnLeave(State nextState)
		{
			base.OnLeave(nextState);
		}

		public override void Update()
		{
			base.Update();

			machine.FollowPlayer(5f);
			if (machine.TimeInActiveState > 0.3f + 0.3f * (1f - machine.healthFactor) * (1f - machine.rageFactor))
			{
				if (previousState is StateShooting && Random.Range(0, 2) == 1)
				{
					Shift(typeof(StateMelee));
				}
				else
				{
					Shift(typeof(StateShooting));
				}
			}
		}
	}

	/// <summary>
	/// Sets both firearms from the current factors, fires both once when the left hand's Attack_01
	/// clip passes 70%, and returns to the pause state when that hand reaches Idle.
	/// </summary>
	class StateShooting : State<W01BossMain01>
	{
		float shootingSpeed;
		int numBullets;
		bool hasShot;
		bool hasCreatedBullets;
		System.Collections.Generic.List<Vector2> bulletsVelocities = new System.Collections.Generic.List<Vector2>();

		public StateShooting(W01BossMain01 machine) : base(machine) { }

		public override void OnEnter(State previousState)
		{
			hasShot = false;
			hasCreatedBullets = false;

			// Example: rageFactor 0 and healthFactor 1 give 0.7, so minSpeed becomes (int)((38 + 4
			// / 0.7) * 0.8) = (int)34.97 = 34.
			shootingSpeed = (1f - machine.rageFactor) * 0.5f + 0.2f + 0.5f * (1f - machine.healthFactor);
			machine.leftFirearm.minSpeed = machine.rightFirearm.minSpeed = (int)((38f + 4f / shootingSpeed) * 0.8f);
			machine.leftFirearm.maxSpeed = machine.rightFirearm.maxSpeed = machine.rightFirearm.minSpeed;
			// Example: a danger factor of 0.5 gives 1 + round(1.2) = 2 bullets per gun, an angle
			// of 10 and a spread of 10; a single bullet gets angle 0 and spread 0.
			machine.leftFirearm.numberOfBullets = 1 + Mathf.RoundToInt(machine.GetDangerFactor() * 2.4f);
			machine.rightFirearm.numberOfBullets = 1 + Mathf.RoundToInt(machine.GetDangerFactor() * 2.4f);
			machine.leftFirearm.angle = 10 * (machine.leftFirearm.numberOfBullets - 1);
			machine.rightFirearm.angle = 10 * (machine.rightFirearm.numberOfBullets - 1);
			machine.leftFirearm.actualSpread = machine.leftFirearm.numberOfBullets > 1 ? 10 : 0;
			machine.rightFirearm.actualSpread = machine.rightFirearm.numberOfBullets > 1 ? 10 : 0;

			if (machine.damageableObject.isFrozen)
			{
				shootingSpeed = shootingSpeed * 2;
			}
			if (shootingSpeed < 0.25f)
			{
				shootingSpeed = 0.25f;
			}

			machine.animator.SetTrigger("Attack_01");
			machine.headAnimator.SetTrigger("Attack_01");
			machine.handLeft.SetTrigger("Attack_01");
			machine.handRight.SetTrigger("Attack_01");

			machine.ToggleParticles(true);
			machine.handLeftParticles.gameObject.SetActive(true);
			machine.handRightParticles.gameObject.SetActive(true);

			bulletsVelocities.Clear();

			base.OnEnter(previousState);
		}

		public override void Update()
		{
			base.Update();

			machine.FollowPlayer(5f);

			// Both guns aim at the player's position 60 ms ago, recomputed each frame until the
			// shot.
			machine.leftFirearm.shootingDirection = machine.playerPositionHistory.GetPosition(60 / 1000f) - machine.leftFirearm.firePoint.position;
			machine.rightFirearm.shootingDirection = machine.playerPositionHistory.GetPosition(60 / 1000f) - machine.rightFirearm.firePoint.position;
			Debug.DrawRay(machine.leftFirearm.firePoint.position, machine.playerPositionHistory.GetPosition(60 / 1000f) - machine.leftFirearm.firePoint.position, Color.blue, 1.5f);
			Debug.DrawRay(machine.rightFirearm.firePoint.position, machine.playerPositionHistory.GetPosition(60 / 1000f) - machine.rightFirearm.firePoint.position, Color.red, 1.5f);

			if (machine.handLeft.GetCurrentAnimatorStateInfo(0).IsName("Attack_01"))
			{
				// hasShot keeps later frames of the same clip from firing again.
				if (machine.handLeft.GetCurrentAnimatorStateInfo(0).normalizedTime > 0.7f && !hasShot)
				{
					hasShot = true;
					machine.leftFirearm.InitShoot();
					machine.rightFirearm.InitShoot();
				}
			}

			if (hasShot)
			{
				// Checked only after the shot, so the Idle state shown before Attack_01 starts
				// cannot end the attack early.
				if (machine.handLeft.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
				{
					Shift(typeof(StateInactive));
				}
			}
		}
	}

	/// <summary>
	/// Follows the player at double speed until within 2 units sideways, then starts the Attack_03
	/// animations. After 15% of the body clip it dashes down 15 units at 37.5 units per second,
	/// climbs back at the same speed, and returns to the pause state once it is above its starting
	/// height.
	/// </summary>
	class StateMelee : State<W01BossMain01>
	{
		bool attackStarted;
		float basePosition;
		bool isDashing;
		bool isReturning;

		public StateMelee(W01BossMain01 machine) : base(machine) { }

		public override void OnEnter(State previousState)
		{
			attackStarted = false;
			isDashing = false;
			isReturning = false;

			base.OnEnter(previousState);
		}

		public override void OnLeave(State nextState)
		{
			// Snaps y to the height recorded at dash start, which removes any overshoot from the
			// climb; z is forced to 0.
			machine.transform.position = new Vector3(machine.transform.position.x, basePosition, 0);

			base.OnLeave(nextState);
		}

		public override void Update()
		{
			base.Update();

			if (Mathf.Abs(machine.playerPositionHistory.GetPosition(0.2f).x - machine.transform.position.x) < 2f
				&& !attackStarted)
			{
				machine.animator.SetTrigger("Attack_03");
				machine.headAnimator.SetTrigger("Attack_02");
				machine.handLeft.SetTrigger("Attack_03");
				machine.handRight.SetTrigger("Attack_03");
				attackStarted = true;

				// This height is overwritten when the dash actually begins.
				basePosition = machine.transform.position.y;
			}

			// Following stops during the dash and the climb, so only the vertical motion applies.
			if (!attackStarted || (!isDashing && !isReturning))
			{
				machine.FollowPlayer(10f);
			}

			if (attackStarted)
			{
				if (machine.animator.GetCurrentAnimatorStateInfo(0).IsName("Attack_03"))
				{
					if (machine.animator.GetCurrentAnimatorStateInfo(0).normalizedTime > 0.15f && !isReturning && !isDashing)
					{
						isDashing = true;

						basePosition = machine.transform.position.y;

						machine.ToggleParticles(true);
					}
				}

				machine.transform.position += new Vector3(0, isDashing ? -1 : isReturning ? 1 : 0, 0) * Time.deltaTime * 15 * (37.5f / 15f);

				// Example: a dash starting at y = 20 turns into a climb once y drops below 5.
				if (machine.transform.position.y < basePosition - 15)
				{
					isDashing = false;
					isReturning = true;
				}

				if (isReturning)
				{
					if (machine.transform.position.y > basePosition)
					{
						Shift(typeof(StateInactive));
					}
				}
			}
		}
	}
}
