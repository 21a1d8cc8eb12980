using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The items the player carries in this run and the modifiers they add up to. modifiers is indexed
/// by Modifier; RecalculateModifiers rebuilds it from the properties of the equipped items.
/// </summary>
public class Inventory : MonoBehaviour
{
    /// <summary>
    /// Slots of modifiers. Several slots are read only by number in the code and have no name
    /// here: 5, 12-15, 17, 19, 28, 29, 31, 32, 34, 35, 39, 44, 47, 55, 59, 63-65, 67-69, 72, 73,
    /// 75, 76, 78, 80, 81 and 87-92 (see their comments at the callers).
    /// </summary>
    public enum Modifier
    {
        Armor = 0,
        ArmorDamage = 1,
        BonusHealth = 2,
        Teleport = 3,
        SafeItems = 4,
        IgniteBullet = 6,
        FreezingBullet = 7,
        FreeItemInShop = 8,
        ShopPrice = 9,
        RerollableShop = 10,
        DashReloadTime = 11,
        EnemyExplosionChance = 16,
        EnhancedClipSize = 18,
        EnhancedDamage = 20,
        EnhancedFireRate = 21,
        EnhancedReloadingSpeed = 22,
        ExtraGrenade = 23,
        ExtraPotion = 24,
        ExtraHealthOnKill = 25,
        HealthDropChance = 26,
        PiercingBullets = 27,
        InkDropStreak = 30,
        StompHealthDrop = 33,
        MultiKillBonusInk = 36,
        MultiKillHealer = 37,
        InkDropCrit = 38,
        InkDropHealth = 40,
        InkDropLuck = 41,
        InkDropStatus = 42,
        InkDropStomp = 43,
        ComboKillHP = 45,
        RichochetBullets = 46,
        FirearmKillHP = 48,
        PermanentInk = 49,
        StompKonstakten = 50,
        IncreaseHealth = 51,
        LevelUpGrenades = 52,
        RepairGrenadesOnNewLevel = 53,
        RevealMap = 54,
        EnemyCritChancePctAdd = 56,
        EnemyCritDamagePct = 57,
        LowHealthCritAdd = 58,
        LowHealthCritDamagePct = 60,
        OnPlayerDeadExplosion = 61,
        Defeated_Boss = 62,
        LESS_ENEMIES_VISION_DISTANCE = 79,

        NumModifiers = 93
    }

    public List<float> modifiers = new List<float>(new float[(int)Modifier.NumModifiers]);

    public List<InventoryItem> inventoryItems = new List<InventoryItem>();

    /// <summary>
    /// The equipped item of a type: the player's firearm and grenade are held by the player, the
    /// other types by this inventory. Null when none is equipped.
    /// </summary>
    public GameObject GetItemByType(ItemInfo.ItemType type)
    {
        PlatformerCharacter2D player = GameData.FindInstance().sessionData.player;
        if (type == ItemInfo.ItemType.Firearm)
        {
            Firearm firearm = player.GetComponent<PlayerWeaponController>().firearm;
            return firearm ? firearm.gameObject : null;
        }
        if (type == ItemInfo.ItemType.Grenade)
        {
            Granades granades = player.GetComponent<Granades>();
            return granades ? granades.usedGranade : null;
        }
        InventoryItem item = GetInventoryItemByType(type);
        return item ? item.gameObject : null;
    }

    public InventoryItem GetInventoryItemByType(ItemInfo.ItemType type)
    {
        foreach (InventoryItem item in inventoryItems)
        {
            if (item.GetComponent<ItemInfo>().itemType == type)
            {
                return item;
            }
        }
        return null;
    }

    public GameObject GetItemByProperty(Modifier modifier)
    {
        foreach (InventoryItem item in inventoryItems)
        {
            if (item.GetComponent<ItemInfo>().GetProperty(modifier) != null)
            {
                return item.gameObject;
            }
        }
        return null;
    }

    public List<GameObject> GetItemsByProperty(Modifier modifier)
    {
        List<GameObject> items = new List<GameObject>();
        foreach (InventoryItem item in inventoryItems)
        {
            if (item.GetComponent<ItemInfo>().GetProperty(modifier) != null)
            {
                items.Add(item.gameObject);
            }
        }
        return items;
    }

    /// <summary>
    /// The value a rolled firearm trait gets (Package.AddRandomProperties). Chances are in percent;
    /// ricochet is a number of wall bounces; the multi-kill ink bonus is an on/off flag.
    /// </summary>
    public static float GetDefaultValueForItem(Modifier modifier)
    {
        switch (modifier)
        {
            case Modifier.IgniteBullet:
                return 20;
            case Modifier.FreezingBullet:
                return 20;
            case Modifier.EnemyExplosionChance:
                return 30;
            case Modifier.PiercingBullets:
                return 30;
            case Modifier.RichochetBullets:
                return 3;
            case Modifier.MultiKillBonusInk:
                return 1;
            case Modifier.MultiKillHealer:
                return 30;
            default:
                return 0;
        }
    }

    /// <summary>
    /// Sums the properties of every equipped item: the inventory items, the player's firearm and
    /// grenade.
    /// </summary>
    public void RecalculateModifiers()
    {
        modifiers = new List<float>(new float[(int)Modifier.NumModifiers]);

        List<GameObject> equipped = new List<GameObject>();
        foreach (InventoryItem item in inventoryItems)
        {
            equipped.Add(item.gameObject);
        }
        equipped.Add(GetItemByType(ItemInfo.ItemType.Firearm));
        equipped.Add(GetItemByType(ItemInfo.ItemType.Grenade));

        foreach (GameObject item in equipped)
        {
            if (item && item.GetComponent<ItemInfo>())
            {
                foreach (ItemInfo.Property property in item.GetComponent<ItemInfo>().properties)
                {
                    modifiers[(int)property.modifier] += property.modifierValue;
                }
            }
        }
    }

    /// <summary>
    /// Removes and destroys the held items of the same type as item, so one of each type is kept.
    /// Items of type Other stack and are never removed here.
    /// </summary>
    public void RemoveDouble(InventoryItem item)
    {
        ItemInfo.ItemType type = item.GetComponent<ItemInfo>().itemType;
        if (type == ItemInfo.ItemType.Other)
        {
            return;
        }
        for (int i = inventoryItems.Count - 1; i >= 0; i--)
        {
            if (inventoryItems[i] != item && inventoryItems[i].GetComponent<ItemInfo>().itemType == type)
            {
                Destroy(inventoryItems[i].gameObject);
                inventoryItems.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Takes back up to points of wear (ArmorDamage) from the held items, in list order; without
    /// an argument all wear is repaired.
    /// </summary>
    public void RepairArmor(int points = int.MaxValue)
    {
        foreach (InventoryItem item in inventoryItems)
        {
            ItemInfo.Property armorDamage = item.GetComponent<ItemInfo>().GetProperty(Modifier.ArmorDamage);
            if (armorDamage != null && points > 0)
            {
                int repaired = Mathf.Min((int)armorDamage.modifierValue, points);
                armorDamage.modifierValue -= repaired;
                points -= repaired;
            }
        }
        RecalculateModifiers();
    }

    /// <summary>
    /// Destroys every held item and zeroes the modifiers; callers recalculate once the player's
    /// firearm and grenade are set again.
    /// </summary>
    public void Clear()
    {
        foreach (InventoryItem item in inventoryItems)
        {
            Destroy(item.gameObject);
        }
        inventoryItems.Clear();
        modifiers = new List<float>(new float[(int)Modifier.NumModifiers]);
    }
}
