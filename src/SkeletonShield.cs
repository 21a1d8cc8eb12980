/*
 * Drives a shielded skeleton that alternates between a shielded state, read from the shield
 * Animator being in "Idle", and an unshielded shooting state. While shielded, the shield collider
 * is on, shooting is off, and a player inside checkPlayerTrigger is struck. After more than 2
 * seconds shielded, the shield drops if the ShootingObject sees the player within range. While
 * unshielded, the collider is off, the firearm eases toward its aim during Attack, and the shield
 * rises again after 0.8 seconds.
 */
using UnityEngine;
using System.Collections;

public class SkeletonShield : MonoBehaviour, IOnDamage, IDisableOnFreeze
{
    public Animator animator;
    public Transform shield;
    public Animator shieldAnimator;
    public Animator firearmAnimator;

    public ShootingObject shootingObject;
    public CheckPlayerTrigger checkPlayerTrigger;

    public int attackDamage = 10;

    bool hasStartedAttack;

    PlatformerCharacter2D player;

    float shieldedTime;
    float unshieldedTime;

    bool wasFlipped;

    #region IOnDamage implementation

    public void OnDamage()
    {
        // With shieldedTime at 2, the next shielded frame passes the 2-second check at once. With
        // unshieldedTime at 0.5, a lowered shield rises after another 0.3 seconds.
        shieldedTime = 2.0f;
        unshieldedTime = 0.5f;
        shootingObject.canShoot = false;
    }

    #endregion

    // Use this for initialization
    void Start()
    {
        player = GameData.FindInstance().sessionData.player;
    }

    IEnumerator DealDamageAfter(float time)
    {
        // Damage lands 0.15 seconds after the attack trigger, and only if the player is still
        // inside the trigger then.
        yield return new WaitForSeconds(time);

        if (checkPlayerTrigger.playerInside)
        {
            Vector3 direction = (player.transform.position - transform.position).normalized;
            // Knockback keeps only the horizontal part of the direction from the skeleton to the
            // player, scaled by 50.
            player.DamagePlayer(attackDamage, new Vector3(direction.x, 0, 0) * 50, new DamageInfo(){ source = DamageSource.SkeletonElite}, 1.5f);
        }

        // Clearing the flag after the delay keeps at most one close attack pending at a time.
        hasStartedAttack = false;
    }

    // Update is called once per frame
    void Update()
    {
        if (shieldAnimator.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
        {
            shieldedTime += Time.deltaTime;

            shield.GetComponent<Collider2D>().enabled = true;
            shootingObject.canShoot = false;
            shootingObject.firearm.shoot = false;

            if (checkPlayerTrigger.playerInside && !hasStartedAttack && !player.isDead)
            {
                animator.SetTrigger("AttackClose");
                StartCoroutine(DealDamageAfter(0.15f));
                hasStartedAttack = true;
            }

            if (shieldedTime > 2.0f && shootingObject.SeePlayer && shootingObject.IsPlayerInDistance())
            {
                shieldAnimator.SetBool("Shield", false);
                unshieldedTime = 0;
                shootingObject.canShoot = true;
                shootingObject.flippableObject.FlipToPlayer();
                shootingObject.firearm.timeToFire = 0;
            }
        }
        else
        {
            unshieldedTime += Time.deltaTime;

            shield.GetComponent<Collider2D>().enabled = false;

            AnimatorStateInfo firearmCurrentState = firearmAnimator.GetCurrentAnimatorStateInfo(0);
            float lerpValue = 1.0f;
            // The aim weight rises over the first half of Attack and falls over its last quarter:
            // normalizedTime 0.25 gives 0.5, 0.6 gives 1, and 0.875 gives 0.5. Outside Attack the
            // firearm returns to the identity rotation.
            if (firearmCurrentState.IsName("Attack"))
            {
                if (firearmCurrentState.normalizedTime < 0.5f)
                {
                    lerpValue = firearmCurrentState.normalizedTime / 0.5f;
                }
                else if (firearmCurrentState.normalizedTime > 0.75f)
                {
                    lerpValue = 1.0f - (firearmCurrentState.normalizedTime - 0.75f) / 0.25f;
                }
            }
            else
            {
                lerpValue = 0.0f;
            }
            shootingObject.firearm.transform.rotation = Quaternion.Lerp(Quaternion.identity, shootingObject.GetTargetFirearmRotation(), lerpValue);


            if (unshieldedTime > 0.8f)
            {
                shieldAnimator.SetBool("Shield", true);
                shieldedTime = 0;
            }
        }

        wasFlipped = GetComponent<FlippableObject>().facingRight;
    }
}
