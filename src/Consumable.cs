using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A potion, repair kit or grenade pickup. It is used up when it becomes active (taken from a
/// package) or when the player touches it after it was dropped by a killed enemy.
/// </summary>
public class Consumable : MonoBehaviour
{
    public enum ConsumableType
    {
        Potion,
        Healer,
        RepairKit,
        Grenade
    }

    /// <summary>
    /// A bonus added to an inventory modifier when the potion is used.
    /// </summary>
    [System.Serializable]
    public class ConsumableProperty
    {
        public Inventory.Modifier bonusModifier;
        public float bonusModifierValue;
    }

    public ConsumableType typeOfConsumable;
    /// <summary>
    /// Enemies drop only potions whose tier is at most the potion level of the player.
    /// </summary>
    public int tier;
    public int healingAmount;
    public int numberOfGrenades = 1;
    public List<ConsumableProperty> properties = new List<ConsumableProperty>();

    [HideInInspector]
    public bool isActive;
    [HideInInspector]
    public bool canBeCollected;

    void Update()
    {
        if (isActive)
        {
            Consume();
        }
    }

    void OnTriggerEnter2D(Collider2D col)
    {
        if (canBeCollected && col.tag == "Player")
        {
            Consume();
        }
    }

    void Consume()
    {
        SessionData sessionData = GameData.FindInstance().sessionData;
        switch (typeOfConsumable)
        {
            case ConsumableType.Potion:
            case ConsumableType.Healer:
                if (GetHealingAmount() > 0)
                {
                    sessionData.AddHP(GetHealingAmount());
                }
                break;
            case ConsumableType.RepairKit:
                sessionData.inventory.RepairArmor();
                break;
            case ConsumableType.Grenade:
                sessionData.player.GetComponent<Granades>().AddGrenades(numberOfGrenades);
                break;
        }
        foreach (ConsumableProperty property in properties)
        {
            sessionData.inventory.modifiers[(int)property.bonusModifier] += property.bonusModifierValue;
        }
        // A dropped potion no longer counts toward the three that may lie around at once.
        if (canBeCollected && typeOfConsumable != ConsumableType.Grenade)
        {
            HeroStats.DecrementStat(HeroStats.StatsNames.ActivePotions);
        }
        isActive = false;
        canBeCollected = false;
        Destroy(gameObject);
    }

    public int GetHealingAmount()
    {
        return healingAmount;
    }

    public List<ConsumableProperty> GetProperties()
    {
        return properties;
    }
}
