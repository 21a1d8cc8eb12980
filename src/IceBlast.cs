using UnityEngine;

/// <summary>
/// Instant power: a blast, then a freeze wave that freezes every living enemy within radius for
/// the power's duration. World cancels a pending wave by name when the level changes.
/// </summary>
public class IceBlast : SuperPower
{
    public float radius = 15f;
    /// <summary>
    /// Time between the blast and the wave.
    /// </summary>
    public float freezeWaveDelay = 0.3f;

    protected override void Start()
    {
        base.Start();
        powerType = PowerType.Instant;
    }

    protected override void ApplyPower()
    {
        base.ApplyPower();
        guiFrameAnimator.ResetTrigger("Warning");
        guiFrameAnimator.SetTrigger("Blast");
        Invoke("FreezeWave", freezeWaveDelay);
    }

    void FreezeWave()
    {
        // Modifier 31 adds a percentage to the duration, as for the other powers: 5 seconds with
        // 20 give 6.
        float time = duration * (1 + GameData.FindInstance().sessionData.inventory.modifiers[31] * 0.01f);
        foreach (DamageableObjectEnemy enemy in CommonTools.FindObjectsOfTypeInScene<DamageableObjectEnemy>(false))
        {
            if (!enemy.isDead && (enemy.transform.position - transform.position).magnitude < radius)
            {
                // Freezing with the IceBlast power marks kills of the frozen enemy as super
                // power kills.
                enemy.SetIsFrozen(true, time, PlatformerCharacter2D.Powers.IceBlast);
                enemy.RecalculateElementalTimers();
            }
        }
        EndPower();
    }
}
