/*
 * Runs a helicopter boss armed with a minigun and a set of rocket launchers. An inactive state
 * waits for a time shaped by health and rage. It then picks a minigun burst while its counter is
 * positive, or a rocket volley once the counter runs out, and both attack states return to it.
 * Between bursts, Update keeps turning the minigun toward the player. isShooting, set during a
 * burst, freezes that aim.
 */
using UnityEngine;

public class BossHeli01StateMachine : BossStateMachine
{
    public Firearm minigunFirearm;
    public Transform minigunSecondFirePoint;
    public float upFirearmLimit;
    public float downFirearmLimit;
    public Firearm[] rocketsFirearm;
    private bool isShooting;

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

        if(!isShooting)
            FirearmRotation(minigunFirearm, player.playerCenter.position - minigunFirearm.firePoint.position, 360.0f);
    }

    void OnDestroy()
    {

    }

    private void FirearmRotation(Firearm firearm, Vector3 direction, float rotationSpeed)
    {
        var playerRotation = firearm.transform.localRotation;
        direction.z = 0;
        float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
        // Maps the world angle into the gun's local range: below the horizontal, -90 (straight
        // down) gives 0 and -45 gives 45; at or above it, 0 gives 45 and 90 gives -45; the clamp
        // caps cases such as -135, from pointing left, at -45.
        angle = angle < 0 ? angle + 90 : 45 - angle;
        angle = Mathf.Clamp(angle, -45, 45);
        Quaternion toRotation = Quaternion.AngleAxis(angle, Vector3.forward);
        // Turns by at most rotationSpeed * deltaTime degrees per frame, e.g. 6 degrees at 360 and
        // 60 fps.
        firearm.transform.localRotation = Quaternion.RotateTowards(playerRotation, toRotation,
            Time.deltaTime * rotationSpeed);
    }

    private class StateInactive : StateMachineComponent.State<BossHeli01StateMachine>
    {
        /// <summary>
        /// Minigun bursts left before a rocket volley.
        /// </summary>
        private int shootingTimer = 4;

        public StateInactive(BossHeli01StateMachine machine) : base(machine)
        {
        }

        public override void OnEnter(StateMachineComponent.State previousState)
        {
            base.OnEnter(previousState);

            // Returning from rockets reloads 2 or 3 without counting down, and a reload of n gives
            // n bursts; every other entry counts down first, so from the initial 4 the fourth
            // entry reaches 0 and picks the rockets.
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

            // The pause is 0.1 s plus up to 0.3 s scaled by (1 - healthFactor) * (1 - rageFactor);
            // e.g. health 0.5 and rage 0 give 0.25 s.
            if (machine.TimeInActiveState > (0.1f + 0.3f * (1 - machine.healthFactor) * (1 - machine.rageFactor)))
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

    private class StateShooting : StateMachineComponent.State<BossHeli01StateMachine>
    {
        private float shootingSpeed;
        private int numBullets;
        public StateShooting(BossHeli01StateMachine machine) : base(machine)
        {
        }

        public override void OnEnter(StateMachineComponent.State previousState)
        {
            // The aim is taken once on entry, so the whole burst fires at where the player was
            // then.
            machine.minigunFirearm.shootingDirection = machine.player.playerCenter.position - machine.minigunFirearm.firePoint.position;

            shootingSpeed = (1 - machine.rageFactor) * 0.5f + 0.2f + 0.5f * (1 - machine.healthFactor);
            // Speed from the base formula, e.g. rage 0 and health 1 give 0.7, and 18 + 2/0.7
            // truncates to 20; min and max are equal, so every bullet flies at the same speed.
            machine.minigunFirearm.minSpeed = (int)(18 + 2 / shootingSpeed);
            machine.minigunFirearm.maxSpeed = machine.minigunFirearm.minSpeed;
            shootingSpeed /= 2.5f;

            // Rage 0 and health 1 give 6 bullets; rage 1 and health 0 give 4.
            numBullets = Mathf.RoundToInt(machine.rageFactor + machine.healthFactor * 3 + 3);
            if (machine.damageableObject.isFrozen)
            {
                shootingSpeed *= 2;
            }

            if (shootingSpeed < 0.25f) shootingSpeed = 0.25f;

            base.OnEnter(previousState);
        }

        public override void OnLeave(StateMachineComponent.State nextState)
        {
            base.OnLeave(nextState);
        }

        public override void Update()
        {
            base.Update();

            for (int i = 0; i < numBullets; ++i)
            {
                // Bullet i is due at i * 0.1 s, and every slot is checked each frame.
                if (AfterOnce(i * 0.1f))
                {
                    machine.isShooting = true;
                    machine.minigunFirearm.InitShoot();
                }
            }

            // One slot after the last bullet the burst ends, and minigun tracking resumes.
            if (AfterOnce((numBullets + 1) * 0.1f))
            {
                Shift(typeof(StateInactive));

                machine.isShooting = false;
            }
        }
    }

    private class StateShooting2 : StateMachineComponent.State<BossHeli01StateMachine>
    {
        private float shootingSpeed;

        public StateShooting2(BossHeli01StateMachine machine) : base(machine)
        {
        }

        public override void OnEnter(StateMachineComponent.State previousState)
        {
            // Same base formula as the minigun burst, doubled while frozen, and used here as the
            // volley's time scale.
            shootingSpeed = (1 - machine.rageFactor) * 0.5f + 0.2f + 0.5f * (1 - machine.healthFactor);
            if (machine.damageableObject.isFrozen)
            {
                shootingSpeed *= 2;
            }

            foreach (var firearm in machine.rocketsFirearm)
            {
                firearm.minSpeed = 1;
                firearm.maxSpeed = 3;
            }

            base.OnEnter(previousState);
        }

        public override void Update()
        {
            base.Update();

            foreach (var firearm in machine.rocketsFirearm)
            {
                // Rockets always point straight down, reset every frame.
                firearm.shootingDirection = Vector3.down;
            }

            // Timeline with shootingSpeed 0.7: the Shoot trigger at 0.35 s, rockets launch at 0.45
            // s, and the state returns to inactive at 0.8 s.
            if (AfterOnce(0.5f * shootingSpeed))
            {
                machine.animator.SetTrigger("Shoot");
            }

            if (AfterOnce(0.5f * shootingSpeed + 0.1f))
            {
                foreach (var firearm in machine.rocketsFirearm)
                {
                    firearm.InitShoot();
                }
            }

            if (AfterOnce(1f * shootingSpeed + 0.1f))
            {
                Shift(typeof(StateInactive));
            }
        }
    }
}
