/*
 * Hurts the player when their collider enters this trigger. Damage is scaled once in Start by the
 * global enemy multiplier, so 10 × 1.5 rounds to 15.
 */
using UnityEngine;

public class DealDamageOnContact : MonoBehaviour, IDisableOnFreeze
{
  public bool blockAfterDamage;

  [HideInInspector]
  public Vector2 damageVelocity;

  [HideInInspector]
  public Collider2D damageCollider2D;

  public DamageInfo damageInfo;

  [HideInInspector]
  public bool hitPlayer;

  public int attackDamage = 10;

  private void Start()
  {
    damageCollider2D = GetComponent<Collider2D>();
    attackDamage = Mathf.RoundToInt(attackDamage*GameMaster.gm.enemiesGlobalDamage);
  }

  private void OnTriggerEnter2D(Collider2D col)
  {
    // Cleared on every trigger entry, even when the component is disabled, so it reports only the
    // latest contact.
    hitPlayer = false;

    if (!enabled)
    {
      return;
    }

    switch (col.gameObject.tag)
    {
      case "Player":

        //Damage hp
        col.GetComponent<PlatformerCharacter2D>().DamagePlayer(attackDamage, damageVelocity, damageInfo);
        hitPlayer = true;

        // If blocked after damage
        if (blockAfterDamage)
        {
          // Disabling the collider stops all later trigger hits from this object.
          damageCollider2D.enabled = false;
        }

        break;
    }
  }
}
