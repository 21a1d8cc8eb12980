/*
 * Drives a flying enemy's flamethrower attack from its animator state each frame. Outside Shoot
 * and ShootWarning, it counts down a cooldown and sets the Shoot bool when the player is in range
 * and visible from the nozzle. Late in ShootWarning it switches the flame object on. During Shoot
 * it keeps firing for attackTime and backs away from a close player. On every frame it faces the
 * player, turns head and arm toward them, and mirrors the fire particles to the facing side.
 */
using UnityEngine;

public class JetpackerMelee : MonoBehaviour
{
    public Animator animator;

    public int attackDistance = 6;

    public float attackTime = 2f;

    private FlyingObject flyingObject;

    public Transform head;

    public Transform arm;

    public GameObject flameThrowerGameObject;

    private bool toInCloseRange;

    private PlatformerCharacter2D player;

    public ParticleSystem fireParticleSystem;

    private float timeToAttack;

    private void Start()
    {
        flyingObject = GetComponent<FlyingObject>();
        player = GameData.FindInstance().sessionData.player;
    }

    public void Update()
    {
        // The state is read once, so every branch below sees the same state this frame.
        AnimatorStateInfo animatorStateInfo = animator.GetCurrentAnimatorStateInfo(0);
        // When not yet facing the player, the attack is cancelled and the flame switched off
        // before turning around.
        if (!flyingObject.flippableObject.isFlippedToPlayer())
        {
            animator.SetBool("Shoot", false);
            flameThrowerGameObject.SetActive(false);
        }
        flyingObject.flippableObject.FlipToPlayer();
        // The particles' x velocity max is set to 30 when facing right and −30 when facing left.
        ParticleSystem.VelocityOverLifetimeModule velocityOverLifetime = fireParticleSystem.velocityOverLifetime;
        ParticleSystem.MinMaxCurve minMaxCurve = new ParticleSystem.MinMaxCurve();
        minMaxCurve.constantMax = 30f;
        FlipParticles(velocityOverLifetime, minMaxCurve, new ParticleSystem.MinMaxCurve
        {
            constantMax = -30f
        });
        ShootingObject.HeadRotation(head, player.transform);
        FireArmRotation();
        if (!animatorStateInfo.IsName("Shoot") && !animatorStateInfo.IsName("ShootWarning"))
        {
            timeToAttack -= Time.deltaTime;
            // The range here is 1.5 × attackDistance, for example 9 with the default 6. A ray on
            // layer mask 1 must hit nothing between the nozzle and the player's centre, and the
            // 0.3 s cooldown must have run out.
            if (GameplayTools.CheckPlayerInRange(base.transform, (int)((float)attackDistance * 1.5f), player) && (!CommonTools.RaycastFromTo(flameThrowerGameObject.transform.position, player.playerCenter.position, 1).collider && timeToAttack < 0f))
            {
                Attack();
            }
        }
        else if (animatorStateInfo.IsName("Shoot"))
        {
            // attackTime counts down in place and is reset to 2 only when the flame stops. Shoot
            // therefore lasts at least 2 s, and then until the player is outside attackDistance.
            attackTime -= Time.deltaTime;
            if (attackTime < 0f && !GameplayTools.CheckPlayerInRange(base.transform, attackDistance, player))
            {
                attackTime = 2f;
                animator.SetBool("Shoot", false);
                EnableFire(false);
            }
            // Within 10 units the enemy drifts away from the player, more horizontally than
            // vertically.
            if (GameplayTools.CheckPlayerInRange(base.transform, 10, player))
            {
                StepBack(0.12f, 0.02f);
            }
        }
        else if (animatorStateInfo.IsName("ShootWarning") && (double)animatorStateInfo.normalizedTime > 0.8)
        {
            // The flame starts once the warning clip passes 80% of its length.
            EnableFire(true);
        }
    }

    private void Attack()
    {
        timeToAttack = 0.3f;
        if (!animator.GetBool("Shoot"))
        {
            animator.SetBool("Shoot", true);
        }
    }

    private void EnableFire(bool active)
    {
        // Only acts when the flamethrower is not already in the asked state.
        if (flameThrowerGameObject.activeInHierarchy != active)
        {
            flameThrowerGameObject.SetActive(active);
        }
    }

    public void StepBack(float xMultiply, float yMultiply)
    {
        // The step is scaled by deltaTime·60, so it matches 0.12 and 0.02 units per frame at 60
        // fps. For example, a player straight to the right moves the enemy 0.12 units left per
        // such frame.
        base.transform.position += new Vector3((-(player.GetComponent<Collider2D>().bounds.center - base.transform.position).normalized).x * xMultiply, (-(player.GetComponent<Collider2D>().bounds.center - base.transform.position).normalized).y * yMultiply) * Time.deltaTime * 60f;
    }

    public void FireArmRotation()
    {
        Vector3 vector = player.transform.localPosition - flameThrowerGameObject.transform.position;
        vector.z = 0f;
        // 57.29578 converts radians to degrees. The angle is negated when facing right and offset
        // by −180° when facing left, to suit the flipped arm.
        float num = Mathf.Atan2(vector.y, vector.x) * 57.29578f;
        Quaternion quaternion = ((!flyingObject.flippableObject.facingRight) ? Quaternion.AngleAxis(num - 180f, Vector3.forward) : Quaternion.AngleAxis(0f - num, Vector3.forward));
        // The arm turns at most 60°/s while the flame is active and 300°/s otherwise, so the aim
        // lags while firing.
        arm.transform.localRotation = Quaternion.RotateTowards(arm.transform.localRotation, quaternion, flameThrowerGameObject.activeInHierarchy ? (60f * Time.deltaTime) : (300f * Time.deltaTime));
    }

    public void FlipParticles(ParticleSystem.VelocityOverLifetimeModule fireVelocity, ParticleSystem.MinMaxCurve rateLeft, ParticleSystem.MinMaxCurve rateRight)
    {
        fireVelocity.x = ((!flyingObject.flippableObject.facingRight) ? rateRight : rateLeft);
    }
}
