/*
 * Shooting variant: ShootingObject stays disabled along with flying movement until activation. It
 * is initialized when the flying state is entered. In that state, each frame the enemy backs away
 * when the player is within 10 units and keeps aiming its arm and facing at the player.
 */
using UnityEngine;

public class FlyingSkeletonShooting : FlyingSkeletonMachine
{
    private ShootingObject shootingObject;

    protected override void Start()
    {
        base.Start();
        shootingObject = gameObject.GetComponent<ShootingObject>();
        // Called after base.Start and the component lookup, so shootingObject is set before this
        // override uses it.
        LifeFunctions(false);
        AddState(new StateFlying(this));
        nextState = typeof(StateFlying);
    }

    /// <summary>
    /// Extends the base toggle so shooting starts and stops together with movement.
    /// </summary>
    public override void LifeFunctions(bool active)
    {
        base.LifeFunctions(active);
        shootingObject.enabled = active;
    }

    public class StateFlying : State<FlyingSkeletonMachine>
    {
        private readonly FlyingSkeletonShooting flyingSkeletonMachine;

        public StateFlying(StateMachineComponent machine) : base(machine)
        {
            flyingSkeletonMachine = (FlyingSkeletonShooting) machine;
        }

        public override void OnEnter(State previousState)
        {
            flyingSkeletonMachine.LifeFunctions(true);
            flyingSkeletonMachine.shootingObject.Initialize();
            machine.animator.SetTrigger("Show");
        }

        public override void Update()
        {
            base.Update();

            if (GameplayTools.CheckPlayerInRange(machine.transform, 10, machine.player))
            {
                // Drifts away with a larger vertical share than the melee variant.
                machine.StepBack(0.04f, 0.02f);
            }

            flyingSkeletonMachine.shootingObject.CalculateShootingDirection();
            flyingSkeletonMachine.shootingObject.FireArmRotation();
            flyingSkeletonMachine.shootingObject.flippableObject.FlipToPlayer();
        }
    }
}
