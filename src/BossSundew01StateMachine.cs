/*
 * Drives a boss through a repeating cycle of three states: an idle pause, an aimed shot from the
 * head firearm, and a seed shot from a second firearm. healthFactor and rageFactor from the base
 * class scale the pacing. Start adds the states before base.Start, and the base class updates the
 * active state. The idle state counts entries in shootingTimer, so several head shots come before
 * each seed shot, and the count is then refilled at random. Each frame the boss also sets or
 * clears the AttackClose trigger by distance to the player, and when destroyed it clears spawned
 * objects and finishes off any enemies still alive.
 */
using UnityEngine;

public class BossSundew01StateMachine : BossStateMachine
{
    public Firearm headFirearm;

    public GameObject rootsPrefab;

    public Firearm seedsFirearm;

    protected override void Start()
    {
        AddState(new StateInactive(this));
        AddState(new StateShooting(this));
        AddState(new StateShooting2(this));
        base.Start();
    }

    public override void Update()
    {
        base.Update();
        // Within 5 units the trigger is set every frame. Beyond that it is reset, so a trigger
        // left set while the player was close cannot fire once the player has moved away.
        if ((player.transform.position - base.transform.position).magnitude < 5f)
        {
            animator.SetTrigger("AttackClose");
        }
        else
        {
            animator.ResetTrigger("AttackClose");
        }
    }

    private void OnDestroy()
    {
        // If a gib base object exists, it takes the rotation of Base_01, a child of this object's
        // parent.
        GameObject gameObject = GameObject.Find("BossSundew_Gib_Base");
        if ((bool)(Object)gameObject)
        {
            gameObject.transform.rotation = base.transform.parent.FindChild("Base_01").rotation;
        }
        SpawnObjectOnCollision[] array = Object.FindObjectsOfType<SpawnObjectOnCollision>();
        foreach (SpawnObjectOnCollision spawnObjectOnCollision in array)
        {
            Object.Destroy(spawnObjectOnCollision.gameObject);
        }
        // Enemies still alive are destroyed at once if the player is already dead, and otherwise
        // go through Kill with a zero vector.
        DamageableObjectEnemy[] array2 = Object.FindObjectsOfType<DamageableObjectEnemy>();
        foreach (DamageableObjectEnemy damageableObjectEnemy in array2)
        {
            if (!damageableObjectEnemy.isDead)
            {
                if (player.isDead)
                {
                    Object.DestroyImmediate(damageableObjectEnemy.gameObject);
                }
                else
                {
                    damageableObjectEnemy.Kill(Vector3.zero);
                }
            }
        }
    }

    /// <summary>
    /// Pause between attacks that shortens as healthFactor and rageFactor rise, then picks the next
    /// attack.
    /// </summary>
    private class StateInactive : StateMachineComponent.State<BossSundew01StateMachine>
    {
        /// <summary>
        /// Entries not coming from StateShooting2 count this down from 4 to 3, 2 and 1, and each of
        /// those picks StateShooting. The entry that reaches 0 picks StateShooting2.
        /// </summary>
        private int shootingTimer = 4;

        public StateInactive(BossSundew01StateMachine machine)
            : base(machine)
        {
        }

        public override void OnEnter(StateMachineComponent.State previousState)
        {
            base.OnEnter(previousState);
            if (previousState is StateShooting2)
            {
                // The int overload of Random.Range excludes 4, so this is 2 or 3. A value of 2
                // gives two head shots before the next seed shot (2 → 1 → 0), and 3 gives three.
                shootingTimer = Random.Range(2, 4);
            }
            else
            {
                shootingTimer--;
            }
        }

        public override void Update()
        {
            base.Update();
            // Example: healthFactor 0.5 and rageFactor 0 give 0.1 + 0.3·0.5·1 = 0.25 s. Either
            // factor at 1 leaves 0.1 s.
            if (machine.TimeInActiveState > 0.1f + 0.3f * (1f - machine.healthFactor) * (1f - machine.rageFactor))
            {
                if (shootingTimer > 0)
                {
                    Shift(typeof(StateShooting));
                }
                else
                {
                    Shift(typeof(StateShooting2));
                }
            }
        }
    }

    /// <summary>
    /// Aimed head-firearm attack. All of its timings count from entry through AfterOnce.
    /// </summary>
    private class StateShooting : StateMachineComponent.State<BossSundew01StateMachine>
    {
        private float shootingSpeed;

        private int numBullets;

        public StateShooting(BossSundew01StateMachine machine)
            : base(machine)
        {
        }

        public override void OnEnter(StateMachineComponent.State previousState)
        {
            machine.headFirearm.shootingDirection = machine.player.playerCenter.position - machine.headFirearm.firePoint.position;
            // Example with rageFactor 0 and healthFactor 1: shootingSpeed = 0.5 + 0.2 + 0 = 0.7,
            // so minSpeed = (int)(12 + 5.71) = 17. The division below then leaves shootingSpeed at
            // 0.28.
            shootingSpeed = (1f - machine.rageFactor) * 0.5f + 0.2f + 0.5f * (1f - machine.healthFactor);
            machine.headFirearm.minSpeed = (int)(12f + 4f / shootingSpeed);
            machine.headFirearm.maxSpeed = machine.headFirearm.minSpeed;
            shootingSpeed /= 2.5f;
            numBullets = 1;
            // The state itself fires once, since numBullets is 1. This value goes to the firearm's
            // numberOfBullets, for example RoundToInt(0 + 8 + 8) = 16 with the factors above.
            machine.headFirearm.numberOfBullets = Mathf.RoundToInt(machine.rageFactor + machine.healthFactor * 8f + 8f);
            // Freezing doubles the interval, which slows the attack. The 0.25 floor is applied
            // after the doubling.
            if (machine.damageableObject.isFrozen)
            {
                shootingSpeed *= 2f;
            }
            if (shootingSpeed < 0.25f)
            {
                shootingSpeed = 0.25f;
            }
            base.OnEnter(previousState);
        }

        public override void OnLeave(StateMachineComponent.State nextState)
        {
            base.OnLeave(nextState);
        }

        public override void Update()
        {
            base.Update();
            // Re-aimed every frame, so the shot follows the player's current centre.
            machine.headFirearm.shootingDirection = machine.player.playerCenter.position - machine.headFirearm.firePoint.position;
            for (int i = 0; i < numBullets; i++)
            {
                // Shot i fires once at 0.1 + 0.5·i·shootingSpeed seconds after entry. With
                // numBullets at 1, only i = 0 fires, at 0.1 s.
                if (AfterOnce(0.5f * i * shootingSpeed + 0.1f))
                {
                    machine.headFirearm.InitShoot();
                    machine.animator.SetTrigger("Attack_01");
                }
            }
            // With shootingSpeed 0.28 the state ends at 0.1 + 0.5·4·0.28 = 0.66 s.
            if (AfterOnce(0.5f * (numBullets + 3) * shootingSpeed + 0.1f))
            {
                Shift(typeof(StateInactive));
            }
        }
    }

    /// <summary>
    /// Single seed shot: animation first, the shot 0.1 s later, then back to idle.
    /// </summary>
    private class StateShooting2 : StateMachineComponent.State<BossSundew01StateMachine>
    {
        private float shootingSpeed;

        public StateShooting2(BossSundew01StateMachine machine)
            : base(machine)
        {
        }

        public override void OnEnter(StateMachineComponent.State previousState)
        {
            // Uses the same formula as StateShooting but without the division or the floor.
            // Example: rageFactor 0 and healthFactor 1 give 0.7, so Attack_01 fires at 0.35 s, the
            // seed at 0.45 s, and the state exits at 0.8 s.
            shootingSpeed = (1f - machine.rageFactor) * 0.5f + 0.2f + 0.5f * (1f - machine.healthFactor);
            if (machine.damageableObject.isFrozen)
            {
                shootingSpeed *= 2f;
            }
            machine.seedsFirearm.minSpeed = 15;
            machine.seedsFirearm.maxSpeed = 20;
            base.OnEnter(previousState);
        }

        public override void Update()
        {
            base.Update();
            // The aim is normalized and reduced to a Vector2 each frame.
            machine.seedsFirearm.shootingDirection = CommonTools.ToVector2((machine.player.playerCenter.position - machine.seedsFirearm.firePoint.position).normalized);
            if (AfterOnce(0.5f * shootingSpeed))
            {
                machine.animator.SetTrigger("Attack_01");
            }
            if (AfterOnce(0.5f * shootingSpeed + 0.1f))
            {
                machine.seedsFirearm.InitShoot();
            }
            if (AfterOnce(1f * shootingSpeed + 0.1f))
            {
                Shift(typeof(StateInactive));
            }
        }
    }
}
