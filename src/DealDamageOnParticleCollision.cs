/*
 * Damages the player when this particle system's particles hit them, at most once per
 * timeBetweenDamage seconds, and pushes them away from the emitter.
 */
using UnityEngine;

public class DealDamageOnParticleCollision : MonoBehaviour
{
  private ParticleSystem partSys;
  public int attackDamage = 10;
  public DamageInfo damageInfo;
  public float timeBetweenDamage = 0.6f;

  private float actualTimeBetweenDamage;
  private bool hitPlayer;

  private void Start()
  {
    partSys = GetComponent<ParticleSystem>();
    attackDamage = Mathf.RoundToInt(attackDamage * GameMaster.gm.enemiesGlobalDamage);
  }

  private void Update()
  {
    // The cooldown counts down every frame; a hit needs it below zero and then resets it.
    actualTimeBetweenDamage -= Time.deltaTime;
  }

  private void OnParticleCollision(GameObject gameObject)
  {
    hitPlayer = false;

    if (gameObject.tag == "Player" && actualTimeBetweenDamage < 0)
    {
      actualTimeBetweenDamage = timeBetweenDamage;
      // Pushes along the direction from the emitter to the player's center, scaled by the
      // velocity-limit multiplier.
      gameObject.GetComponent<PlatformerCharacter2D>().DamagePlayer(attackDamage, (gameObject.GetComponent<PlatformerCharacter2D>().playerCenter.position-partSys.transform.position).normalized*partSys.limitVelocityOverLifetime.limitMultiplier, damageInfo);
      hitPlayer = true;
    }
  }
}
