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
            player.superPowers[0].duration = powerParameters.duration;
            player.superPowers[0].numRequiredCharges = powerParameters.requiredCharges;
        }
    }
}
