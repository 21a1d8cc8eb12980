using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Timed power-up: multiplies weapon damage and adds critical chance, then restores both after the
/// duration.
/// </summary>
public class Overcharge : SuperPower
{
    private bool hasBeenStarted;
    public float overchargeMultiply = 1.2f;
    public int overchargeCritical = 40;
    // Start is called before the first frame update
    protected override void Start()
    {
        base.Start();
        if(!isPickedUp)
        {
            // Default length of 10 for a power that has not been picked up.
            duration = 10;
        }
    }

    protected override void ApplyPower()
    {
        base.ApplyPower();
        guiFrameAnimator.ResetTrigger("Warning");
        guiFrameAnimator.SetBool("Visible", true);
        hasBeenStarted = false;

        // Modifier 31 adds a percentage to the duration, for example 50 turns 10 into 15.
        float time = duration * (1 + (GameData.FindInstance().sessionData.inventory.modifiers[31] * 0.01f));

        if (!hasBeenStarted)
        {
            StartCoroutine(Overcharging(time));
        }

    }

    IEnumerator Overcharging(float time)
    {
        PlayerWeaponController playerWeaponController = GameData.FindInstance().sessionData.player.GetComponent<PlayerWeaponController>();
        hasBeenStarted = true;
        // Modifier 32 adds a percentage to the multiplier and the critical bonus, for example 50
        // turns 1.2 into 1.8 and 40 into 60.
        playerWeaponController.firearm.overchargingModifier *= overchargeMultiply  + (overchargeMultiply * (GameData.FindInstance().sessionData.inventory.modifiers[32] * 0.01f));
        playerWeaponController.firearm.overchargingCritcal += overchargeCritical + (int)(overchargeCritical * GameData.FindInstance().sessionData.inventory.modifiers[32] * 0.01f);
        // The last 2 seconds are held back for the warning animation. The total wait is the time,
        // which already holds modifier 31.
        yield return new WaitForSeconds(time - 2);
        guiFrameAnimator.SetTrigger("Warning");
        yield return new WaitForSeconds(2);
        EndPower();
        // Resets to fixed neutral values instead of undoing this power's own change.
        playerWeaponController.firearm.overchargingModifier = 1;
        playerWeaponController.firearm.overchargingCritcal = 0;
    }
}
