/*
 * Runs a second boss that alternates short pauses with single shots from its jaw firearm. Below
 * 30% health it becomes invulnerable and enters a regeneration phase: crystals appear and
 * auto-heal, each starts shooting once its animation reaches CrashIdle, and the phase ends when
 * every crystal reference is null. On the first pause after regeneration, the pendant's
 * auto-shooting is started after a delay.
 */
using System.Collections;
using UnityEngine;

public class W01BossMain02 : MainBossStateMachine, IOnDamage
{
	public Animator headAnimator;
	public Animator pendantAnimator;
	public Animator[] handsAnimators;
	public ParticleSystem[] handsParticles;
	public Firearm jawFirearm;
	public Ammo ammoPrefab;
	public GameObject pendantGameObject;
	public GameObject[] crystalsGameObjects;

	/// <summary>
	/// Becomes true only when all crystals are gone, which also keeps the low-health check from
	/// entering regeneration again.
	/// </summary>
	bool crystalsDestroyed;

	protected override void Start()
	{
		AddState(new StateInactive(this));
		AddState(new StateShooting(this));
		AddState(new StateRegenerating(this));

		base.Start();

		animator.SetTrigger("Show");

		ToggleParticles(false);
	}

	/// <summary>
	/// Shows or hides each hand's particle object, and always hides its first child.
	/// </summary>
	void ToggleParticles(bool value)
	{
		foreach(var p in handsParticles)
		{
			p.gameObject.SetActive(value);
			p.transform.GetChild(0).gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Waits 1 second, plays the pendant's destroy animation, then enables its auto-shooting after
	/// another 0.5 seconds.
	/// </summary>
	IEnumerator DelayedPendantShooting()
	{
		yield return new WaitForSeconds(1f);
		pendantAnimator.SetTrigger("Destroy");
		yield return new WaitForSeconds(0.5f);
		pendantGameObject.GetComponent<AutoShootingCoroutine>().enabled = true;
	}

	public override void OnKill()
	{
		EndWorldPanel.bossNumber = 1;
		base.OnKill();
		animator.SetTrigger("Dead");
		headAnimator.SetTrigger("Dead");
		foreach(var a in handsAnimators)
		{
			a.SetTrigger("Dead");
		}
		ToggleParticles(false);
	}

	public void OnDamage()
	{
		var rand = Random.Range(0, 2);
	}

	class StateInactive : State<W01BossMain02>
	{
		State previousState;
		/// <summary>
		/// Flag on this state instance so that the pendant coroutine is started only once.
		/// </summary>
		bool isPendantActive;

		public StateInactive(W01BossMain02 machine) : base(machine) { }

		public override void OnEnter(State previousState)
		{
			this.previousState = previousState;
			base.OnEnter(previousState);
		}

		public override void OnLeave(State nextState)
		{
			base.OnLeave(nextState);
		}

		public override void Update()
		{
			base.Update();

			machine.HeadRotation();

			// Only the first pause after regeneration starts the pendant; the enabled check and
			// isPendantActive both block a second start.
			if (previousState is StateRegenerating && !machine.pendantGameObject.GetComponent<AutoShootingCoroutine>().enabled && !isPendantActive)
			{
				machine.StartCoroutine(machine.DelayedPendantShooting());
				isPendantActive = true;
			}

			// Invulnerability is set here and cleared in StateRegenerating.OnLeave.
			if (machine.damageableObject.getHealthPercentage() < 0.3 && !machine.crystalsDestroyed)
			{
				machine.damageableObject.isInvulnerable = true;
				Shift(typeof(StateRegenerating));
			}

			// Same pause formula as the first boss: for example, healthFactor 0.5 and rageFactor 0
			// give 0.3 + 0.3 * 0.5 = 0.45 seconds.
			if (machine.TimeInActiveState > 0.3f + 0.3f * (1f - machine.healthFactor) * (1f - machine.rageFactor))
			{
				Shift(typeof(StateShooting));
			}
		}
	}

	/// <summary>
	/// Sets the jaw bullet speed and count as the first boss does, fires once when the head is in
	/// Attack_02 and the body clip passes 60%, and returns to the pause state when the head reaches
	/// Idle.
	/// </summary>
	class StateShooting : State<W01BossMain02>
	{
		float shootingSpeed;
		bool hasShot;

		public StateShooting(W01BossMain02 machine) : base(machine) { }

		public override void OnEnter(State previousState)
		{
			hasShot = false;
			shootingSpeed = (1f - machine.rageFactor) * 0.5f + 0.2f + 0.5f * (1f - machine.healthFactor);
			machine.jawFirearm.minSpeed = (int)((38f + 4f / shootingSpeed) * 0.8f);
			machine.jawFirearm.maxSpeed = machine.jawFirearm.minSpeed;
			machine.jawFirearm.numberOfBullets = 1 + Mathf.RoundToInt(machine.GetDangerFactor() * 2.4f);

			if (machine.damageableObject.isFrozen)
			{
				shootingSpeed = shootingSpeed * 2;
			}
			if (shootingSpeed < 0.25f)
			{
				shootingSpeed = 0.25f;
			}

			machine.animator.SetTrigger("Attack_01");
			machine.headAnimator.SetTrigger("Attack_02");

			base.OnEnter(previousState);
		}

		public override void Update()
		{
			base.Update();

			machine.HeadRotation();

			machine.jawFirearm.shootingDirection = machine.playerPositionHistory.GetPosition(60 / 1000f) - machine.jawFirearm.firePoint.position;

			if (machine.headAnimator.GetCurrentAnimatorStateInfo(0).IsName("Attack_02"))
			{
				// The timing reads the body animator's clip, while the state check uses the head
				// animator.
				if (machine.animator.GetCurrentAnimatorStateInfo(0).normalizedTime > 0.6f && !hasShot)
				{
					hasShot = true;
					machine.jawFirearm.InitShoot();
				}
			}

			if (hasShot)
			{
				if (machine.headAnimator.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
				{
					Shift(typeof(StateInactive));
				}
			}
		}
	}

	/// <summary>
	/// Shows every crystal with auto-healing on, sets the Regen flags, shows the hand particles and
	/// disables the boss's own collider; OnLeave turns the collider back on, clears invulnerability
	/// and resets the Regen flags on the body and head.
	/// </summary>
	class StateRegenerating : State<W01BossMain02>
	{

		public StateRegenerating(W01BossMain02 machine) : base(machine) { }

		public override void OnEnter(State previousState)
		{
			foreach (var l in machine.crystalsGameObjects)
			{
				l.SetActive(true);
				l.GetComponent<AutoHealingDamagableObjectCoroutine>().enabled = true;
				l.GetComponentInChildren<Animator>().SetTrigger("Show");

			}
			foreach (var l in machine.handsAnimators)
			{
				l.SetBool("Regen", true);
			}
			machine.animator.SetBool("Regen", true);
			machine.headAnimator.SetBool("Regen", true);
			machine.ToggleParticles(true);


			machine.GetComponent<Collider2D>().enabled = false;

		}

		public override void OnLeave(State nextState)
		{
			machine.ToggleParticles(false);
			machine.damageableObject.isInvulnerable = false;
			machine.GetComponent<Collider2D>().enabled = true;
			machine.animator.SetBool("Regen", false);
			machine.headAnimator.SetBool("Regen", false);
		}

		public override void Update()
		{
			base.Update();

			// ------ HEAD MOVEMENT ------
			machine.HeadRotationToStartPosition();
			// ---------------------------

			int arrayIterator = 0;
			// Crystals and hands share indices: when crystal i has been destroyed, hand i leaves
			// Regen and its particles are hidden. handsAnimators and handsParticles must be at
			// least as long as crystalsGameObjects.
			foreach(var l in machine.crystalsGameObjects)
			{
				if(l != null)
				{
					// The enabled check means CrystalShooting runs only once for each crystal.
					if (l.GetComponentInChildren<Animator>().GetCurrentAnimatorStateInfo(0).IsName("CrashIdle") && !l.GetComponent<AutoShootingCoroutine>().enabled)
					{
						CrystalShooting(l);
					}
				}
				else
				{
					if (!machine.handsAnimators[arrayIterator].GetCurrentAnimatorStateInfo(0).IsName("Idle"))
					{
						machine.handsAnimators[arrayIterator].SetBool("Regen", false);
						machine.handsParticles[arrayIterator].gameObject.SetActive(false);
						machine.handsParticles[arrayIterator].transform.GetChild(0).gameObject.SetActive(false);
					}
				}

				arrayIterator += 1;
			}

			// Stops at the first surviving crystal with the flag false; it becomes true only if
			// every entry is null, and an empty array leaves it unchanged.
			foreach (var l in machine.crystalsGameObjects)
			{
				if (l != null)
				{
					machine.crystalsDestroyed = false;
					break;
				}
				else
					machine.crystalsDestroyed = true;
			}

			if (machine.crystalsDestroyed)
			{
				Shift(typeof(StateInactive));
			}
		}

		void CrystalShooting(GameObject crystal)
		{
			crystal.GetComponent<AutoShootingCoroutine>().enabled = true;
		}
	}
}
