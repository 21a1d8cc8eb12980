/*
 * Base state machine for a skeleton enemy that waits hidden until one of two things happens.
 * Either the player comes within viewDistance after a short random delay, or the enemy is damaged.
 * It then shifts to the state type stored in nextState, which subclasses register and assign.
 * LifeFunctions toggles flying movement and its particles, and StepBack pushes the enemy away from
 * the player's collider centre.
 */
using UnityEngine;


public class FlyingSkeletonMachine : StateMachineComponent, IDisableOnFreeze
{
    public int viewDistance;

    public Animator animator;

    public Collider2D topCollider2D;

    internal protected PlatformerCharacter2D player;

    internal protected DamageableObjectEnemy damageableObjectEnemy;

    internal protected FlyingObject flyingObject;

    internal protected Collider2D thisCollider2D;

    public GameObject flyingParticles;

    public System.Type nextState;

    public ParticleSystem particleOnShow;

    protected override void Start()
    {
        AddState(new StateHidden(this));

        player = GameData.FindInstance().sessionData.player;
        damageableObjectEnemy = GetComponent<DamageableObjectEnemy>();
        flyingObject = GetComponent<FlyingObject>();
        thisCollider2D = GetComponent<Collider2D>();
        base.Start();
        topCollider2D.enabled = true;
        thisCollider2D.enabled = true;
        // Random delay of 1 to 1.5 seconds that the hidden state must last, via TimeInActiveState,
        // before sight alone activates the enemy.
        delayTime = Random.Range(1, 1.5f);
    }


    private float delayTime;

    public bool CheckIfShouldActivate(int range)
    {
        // Any lost health activates the enemy at once, ignoring range and delay.
        return GameplayTools.CheckPlayerInRange(transform, range, player) && TimeInActiveState > delayTime 
            || damageableObjectEnemy.getHealthPercentage() < 1;
    }

    public virtual void LifeFunctions(bool active)
    {
        flyingObject.enabled = active;
        if (flyingParticles)
        {
            flyingParticles.SetActive(active);
        }
    }

    public void StepBack(float xMultiply, float yMultiply)
    {
        // Moves along the unit direction from the player's collider centre to this object, scaled
        // per axis. Multiplying by deltaTime*60 makes each multiplier the distance per frame at 60
        // frames per second.
        transform.position += new Vector3((-(player.GetComponent<Collider2D>().bounds.center - transform.position).normalized).x * xMultiply,
                (-(player.GetComponent<Collider2D>().bounds.center - transform.position).normalized).y * yMultiply) * Time.deltaTime*60;
    }

    public class StateHidden : State<FlyingSkeletonMachine>
    {
        public StateHidden(StateMachineComponent machine) : base(machine) {}

        public override void Update()
        {
            base.Update();

            if (machine.CheckIfShouldActivate(machine.viewDistance))
            {
                Shift(machine.nextState);
            }
        }
    }
}
