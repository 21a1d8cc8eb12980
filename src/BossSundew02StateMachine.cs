/*
 * Runs a boss through an idle pause, an aimed multi-shot burst from the head firearm, and a seed
 * shot from a second firearm. Timings and projectile speeds are scaled by healthFactor and
 * rageFactor. Start adds the states to the base machine, which updates the active one, and the
 * idle state picks the next attack through a countdown that favours head bursts. The first idle
 * entry, which has no previous state, waits an extra 1.1 s. The AttackClose trigger is only driven
 * when the animator defines it, and destruction clears spawned objects and finishes off enemies
 * still alive.
 */
using UnityEngine;

public class BossSundew02StateMachine : BossStateMachine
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
        // HasParameter skips setting or resetting the trigger on animators that lack AttackClose.
        if (CommonTools.HasParameter(animator, "AttackClose"))
        {
            if ((player.transform.position - base.transform.position).magnitude < 5f)
            {
                animator.SetTrigger("AttackClose");
            }
            else
            {
                animator.ResetTrigger("AttackClose");
            }
        }
    }

    private void OnDestroy()
    {
        GameObject gameObject = GameObject.Find("BossSundew_Gib_Base");
        if ((bool)(Object)gameObject)
        {
            // Aligns an existing gib base with the parent's Base_01 child.
            gameObject.transform.rotation = base.transform.parent.FindChild("Base_01").rotation;
        }
        SpawnObjectOnCollision[] array = Object.FindObjectsOfType<SpawnObjectOnCollision>();
        foreach (SpawnObjectOnCollision spawnObjectOnCollision in array)
        {
            Object.Destroy(spawnObjectOnCollision.gameObject);
        }
        // While the player is dead, remaining enemies are destroyed outright instead of being
        // killed.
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

    private class StateInactive : StateMachineComponent.State<BossSundew02StateMachine>
    {
        /// <summary>
        /// 1.1 s on the very first entry, when previousState is null, and 0 on every later entry.
        /// It is recomputed on each entry.
        /// </summary>
        private float initialDelay;

        /// <summary>
        /// Entries count this down to 3, 2 and 1, each picking StateShooting, and at 0
        /// StateShooting2 is picked. After a seed shot it restarts at 2 or 3, because the int
        /// Random.Range excludes 4.
        /// </summary>
        private int shootingTimer = 4;

        public StateInactive(BossSundew02StateMachine machine)
            : base(machine)
        {
        }

        public override void OnEnter(StateMachineComponent.State previousState)
        {
            initialDelay = previousState == null ? 1.1f : 0f;
            base.OnEnter(previousState);
            if (previousState is StateShooting2)
            {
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
            // Example with healthFactor 1 and rageFactor 0: the first entry waits 0.1 + 0 + 1.1 =
            // 1.2 s, and later entries wait 0.1 s.
            if (machine.TimeInActiveState > 0.1f + 0.3f * (1f - machine.healthFactor) * (1f - machine.rageFactor) + initialDelay)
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

    private class StateShooting : StateMachineComponent.State<BossSundew02StateMachine>
    {
        private float shootingSpeed;

        private int numBullets;

        public StateShooting(BossSundew02StateMachine machine)
            : base(machine)
        {
        }

        public override void OnEnter(StateMachineComponent.State previousState)
        {
            machine.headFirearm.shootingDirection = machine.player.playerCenter.position - machine.headFirearm.firePoint.position;
            // Example with rageFactor 0 and healthFactor 1: shootingSpeed 0.7, minSpeed = (int)(8
            // + 11.43) = 19 and maxSpeed 23. shootingSpeed then halves to 0.35, and numBullets =
            // RoundToInt(0 + 2 + 3) = 5.
            shootingSpeed = (1f - machine.rageFactor) * 0.5f + 0.2f + 0.5f * (1f - machine.healthFactor);
            machine.headFirearm.minSpeed = (int)(8f + 8f / shootingSpeed);
            machine.headFirearm.maxSpeed = machine.headFirearm.minSpeed + 4;
            shootingSpeed /= 2f;
            numBullets = Mathf.RoundToInt(machine.rageFactor + machine.healthFactor * 2f + 3f);
            if (machine.damageableObject.isFrozen)
            {
                shootingSpeed *= 2f;
            }
            // The floor is applied after the freeze doubling, so the gap between shots never drops
            // below 0.125 s.
            if (shootingSpeed < 0.25f)
            {
                shootingSpeed = 0.25f;
            }
            base.OnEnter(previousState);
        }

        public override void Update()
        {
            base.Update();
            machine.headFirearm.shootingDirection = machine.player.playerCenter.position - machine.headFirearm.firePoint.position;
            for (int i = 0; i < numBullets; i++)
            {
                // With shootingSpeed 0.35 and 5 bullets, shots fire at 0.1, 0.275, 0.45, 0.625 and
                // 0.8 s. Each one also sets Attack_01.
                if (AfterOnce(0.5f * i * shootingSpeed + 0.1f))
                {
                    machine.headFirearm.InitShoot();
                    machine.animator.SetTrigger("Attack_01");
                }
            }
            // In the example the state ends at 0.1 + 0.5·6·0.35 = 1.15 s, two shot intervals after
            // the last shot.
            if (AfterOnce(0.5f * (numBullets + 1) * shootingSpeed + 0.1f))
            {
                Shift(typeof(StateInactive));
            }
        }
    }

    private class StateShooting2 : StateMachineComponent.State<BossSundew02StateMachine>
    {
        private float shootingSpeed;

        public StateShooting2(BossSundew02StateMachine machine)
            : base(machine)
        {
        }

        public override void OnEnter(StateMachineComponent.State previousState)
        {
            // This weighting differs from StateShooting. With rageFactor 0 and healthFactor 1 it
            // gives 0.5 + 0.6 + 0 = 1.1, so Attack_02 fires at 0.55 s, the seed at 0.65 s, and the
            // state exits at 1.6 s.
            shootingSpeed = (1f - machine.rageFactor) * 0.5f + 0.6f + 0.2f * (1f - machine.healthFactor);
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
            // The seed aim is normalized to a unit Vector2 toward the player's centre.
            machine.seedsFirearm.shootingDirection = CommonTools.ToVector2((machine.player.playerCenter.position - machine.seedsFirearm.firePoint.position).normalized);
            if (AfterOnce(0.5f * shootingSpeed))
            {
                machine.animator.SetTrigger("Attack_02");
            }
            if (AfterOnce(0.5f * shootingSpeed + 0.1f))
            {
                machine.seedsFirearm.InitShoot();
            }
            if (AfterOnce(1f * shootingSpeed + 0.5f))
            {
                Shift(typeof(StateInactive));
            }
        }
    }
}
