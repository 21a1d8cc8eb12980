/*
 * Drives a shooting enemy that, while it cannot see the player, may fire at a random wall point
 * from which a straight line reaches the player. StateIdleNotSeeing keeps the weapon and head
 * turned toward the player and counts down, then asks CalculateWallShotDirection for a usable
 * direction. A non-zero result is stored in wallShootingDirection, and the machine shifts to
 * StateWallShooting. That state turns the firearm toward the stored direction and fires once. It
 * then waits for the firearm to finish and shifts back, re-entering the idle state with its round
 * counter intact.
 */
using UnityEngine;

[RequireComponent(typeof(ShootingObject))]
public class AlternativeWallFiring : ShootingStateMachine
{
    protected System.Type wallShootingState;
    /// <summary>
    /// Written by the idle state before it shifts and read by StateWallShooting; zero means no
    /// usable shot was found.
    /// </summary>
    protected Vector2 wallShootingDirection;

    protected override void Start()
    {
        base.Start();

        AddState(new StateIdleNotSeeing(this));
        // StateWallShooting returns through notSeeingState, so pointing it at this idle state
        // closes the loop between the two states.
        notSeeingState = typeof(StateIdleNotSeeing);

        AddState(new StateWallShooting(this));
        wallShootingState = typeof(StateWallShooting);
    }

    public Vector2 CalculateWallShotDirection()
    {
        Vector2 shootingDirection = new Vector2();

        // Integer Random.Range excludes its maximum, so x is -10..9 and y is 0..9, and the probe
        // never points down; times 7, a roll of (3, 5) becomes (21, 35).
        Vector2 direction = new Vector2(Random.Range(-10, 10), Random.Range(0, 10));
        direction *= 7;

        int layers = 1 << 0 | 1 << LayerMask.NameToLayer("Player");    // walls + player

        // Mask 1 is layer 0 alone, so this ray finds the wall point; the second ray also stops on
        // the player, so hitting the player means a clear line from that wall point.
        var hitPoint = CommonTools.RaycastFromTo(firearm.firePoint.position, CommonTools.ToVector2(firearm.firePoint.position) + direction, 1);

        var got_hit = CommonTools.RaycastFromTo(hitPoint.point, GameData.FindInstance().sessionData.player.playerCenter.position, layers);
        
        if (got_hit.transform && got_hit.transform.gameObject == GameData.FindInstance().sessionData.player.gameObject)
        {
            shootingDirection = hitPoint.point - CommonTools.ToVector2(firearm.firePoint.position);

            // Rejects shots behind the facing side, vertical ones, and level or downward ones; the
            // zero return makes the idle state retry next frame.
            if ((flippableObject.facingRight && shootingDirection.x < 0) ||
                (!flippableObject.facingRight && shootingDirection.x > 0) ||
                (shootingDirection.x == 0) ||
                (shootingDirection.y <= 0)
                )
            {
                return Vector2.zero;
            }
            
            Debug.DrawLine(firearm.firePoint.position, firearm.shootingDirection * 100, Color.red);
        }

        return shootingDirection;
    }
    public class StateIdleNotSeeing : StateMachineComponent.State<AlternativeWallFiring>
    {
        /// <summary>
        /// Reset only when entered from StateIdleSeeing, so it survives the round trips through
        /// StateWallShooting.
        /// </summary>
        private int shootRounds;
        private float timeToWallShoot = 2f;

        public StateIdleNotSeeing(StateMachineComponent machine) : base(machine)
        {
        }

        public override void OnEnter(StateMachineComponent.State previousState)
        {
            base.OnEnter(previousState);

            timeToWallShoot = 2f;

            if (previousState is StateIdleSeeing)
            {
                // Yields 0, 1 or 2 wall shots each time sight of the player is lost.
                shootRounds = Random.Range(0, 3);
            }
        }

        public override void Update()
        {
            base.Update();

            if (machine.SeePlayer)
            {
                machine.actualTimeToFire = machine.reactionTime;
                Shift(machine.seeingState);
            }
            else
            {
                machine.FlipToPlayer();

                if (machine.isAlwaysFirearmRotatable && !machine.flippedThisFrame)
                {
                    machine.FirearmRotation(machine.playerSeenTransform, machine.firearmRotationSpeed);
                }

                if (machine.isAlwaysLookingAtPlayer)
                {
                    machine.HeadRotation(machine.playerSeenTransform.position, machine.upHeadLimit,
                        machine.downHeadLimit);
                }

                if (shootRounds > 0)
                {
                    timeToWallShoot -= Time.deltaTime;
                    // The timer is not reset here, so a direction is sought every frame until one
                    // works; re-entry after the shot restores the 2 s gap.
                    if (timeToWallShoot < 0)
                    {
                        machine.wallShootingDirection = machine.CalculateWallShotDirection();
                        if (machine.wallShootingDirection != Vector2.zero)
                        {
                            Shift(machine.wallShootingState);
                            shootRounds--;
                        }
                    }
                }
            }
        }
    }

    public class StateWallShooting : StateMachineComponent.State<AlternativeWallFiring>
    {
        protected bool hasAlreadyShot;

        public StateWallShooting(StateMachineComponent machine) : base(machine)
        {
        }

        public override void OnEnter(StateMachineComponent.State previousState)
        {
            base.OnEnter(previousState);

            hasAlreadyShot = false;
        }

        public override void Update()
        {
            base.Update();

            machine.FirearmRotation(CommonTools.ToVector2(machine.secondFirePoint.position) + machine.wallShootingDirection, machine.firearmRotationSpeed);

            // Fires once the firearm reaches the target rotation, then stays until the firearm's
            // shoot flag clears before leaving.
            if (machine.targetRotation == machine.firearm.transform.rotation && !hasAlreadyShot)
            {
                machine.SetShootingDirection((Vector3)machine.wallShootingDirection);
                Shoot();
                hasAlreadyShot = true;
            }

            if (!machine.firearm.shoot && hasAlreadyShot)
            {
                Shift(machine.notSeeingState);
            }
        }

        public override void OnLeave(StateMachineComponent.State nextState)
        {
            base.OnLeave(nextState);
            machine.FirearmRotation(Vector2.zero, machine.firearmRotationSpeed);
        }

        public void Shoot()
        {
            Debug.DrawLine(machine.firearm.firePoint.position,
                (machine.firearm.firePoint.position - machine.secondFirePoint.position) * 100, Color.red);
            machine.animator.SetTrigger("Shoot");
            machine.firearm.InitShoot();

        }
    }
}
