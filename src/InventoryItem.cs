using UnityEngine;

/// <summary>
/// Marks an item that the Inventory holds (wearables, "Other" items, super powers). Its
/// ItemInfo properties count in Inventory.RecalculateModifiers.
/// </summary>
public class InventoryItem : MonoBehaviour
{
    /// <summary>
    /// Called once the item is in Inventory.inventoryItems. The item is kept under the inventory,
    /// which lives through scene loads; a super power item also gives the player its power.
    /// </summary>
    public void Assign()
    {
        SessionData sessionData = GameData.FindInstance().sessionData;
        transform.SetParent(sessionData.inventory.transform);

        SuperPowerParameters powerParameters = GetComponent<SuperPowerParameters>();
        if (powerParameters)
        {
            PlatformerCharacter2D player = sessionData.player;
            // SetSuperPower only replaces the first power in the list, so the replaced component
            // is removed here.
            if (player.superPowers.Count > 0)
            {
                Destroy(player.superPowers[0]);
            }
            player.power = powerParameters.power;
            player.SetSuperPower(powerParameters.power);
            SuperPower superPower = player.superPowers[0];
            // A picked-up power keeps its item's values; its Start resets only a power not picked up.
            superPower.isPickedUp = true;
            superPower.duration = powerParameters.duration;
            superPower.numRequiredCharges = powerParameters.requiredCharges;
            if (superPower is BulletTime bulletTime)
            {
                bulletTime.bulletTimeValue = powerParameters.timeModifier;
            }
            if (superPower is Overcharge overcharge)
            {
                overcharge.overchargeMultiply = powerParameters.rageWeaponSpeedModifier;
                overcharge.overchargeCritical = powerParameters.rageCriticalModifier;
            }
            if (superPower is IceBlast iceBlast)
            {
                iceBlast.radius = powerParameters.radius;
            }
            if (superPower is AutoTurretPower turret)
            {
                turret.turretDamage = powerParameters.turretDamage;
            }
            if (superPower is AutoDronePower drone)
            {
                drone.droneDamage = powerParameters.droneDamage;
            }
        }
    }
}
