/*
 * Performs a melee hit while the player is within closeAttackDistance of the ShootingObject. It
 * flags closeAttack on that object and fires AttackClose every attackTime seconds. Damage lands
 * once per swing, after the swing animation is past its halfway point.
 */
using UnityEngine;

public class EnemyCloseAttack : MonoBehaviour
{
    public ShootingObject shootingObject;

    public Animator animator;

    public float damage = 10f;

    public float attackFeedbackModifier = 20f;

    public float attackTime = 0.5f;

    public int closeAttackDistance = 5;

    protected float actualToAttackTime;

    private bool alreadyAttacked;

    private void Start()
    {
    }

    private void Update()
    {
        if (shootingObject.IsPlayerInCloseRange(closeAttackDistance))
        {
            shootingObject.closeAttack = true;
            // Time only builds while the player is in range. Leaving range does not reset it, so a
            // later approach resumes from the stored value.
            actualToAttackTime += Time.deltaTime;
            if (actualToAttackTime >= attackTime)
            {
                animator.SetTrigger("AttackClose");
                alreadyAttacked = false;
                actualToAttackTime = 0f;
            }
            // alreadyAttacked is cleared when a swing starts and set here, so each trigger deals
            // damage once. Range is checked again at the moment of impact. Knockback is the
            // direction from this object to the player times attackFeedbackModifier.
            if (animator.GetCurrentAnimatorStateInfo(0).IsName("AttackClose") && (double)animator.GetCurrentAnimatorStateInfo(0).normalizedTime > 0.5 && !alreadyAttacked && shootingObject.IsPlayerInCloseRange(closeAttackDistance))
            {
                alreadyAttacked = true;
                GameData.FindInstance().sessionData.player.DamagePlayer((int)damage, (GameData.FindInstance().sessionData.player.playerCenter.position - base.transform.position).normalized * attackFeedbackModifier, GetComponent<DamageableObjectEnemy>().damageInfo);
            }
        }
        else
        {
            shootingObject.closeAttack = false;
        }
    }
}
