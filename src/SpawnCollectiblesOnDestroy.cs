/*
 * Turns a destroyed object into ink pickups and possibly health pickups. It first works out an ink
 * total, either from combo and inventory bonuses or from a fixed custom amount. It splits the
 * total into bubbles of uneven size and spawns one collectible per bubble, sized by world, then
 * adds each bubble's ink to both the global and the session hero stats. Start must run before
 * OnDestroyCustom, because it builds the scale table and caches the combo system and boss flags.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class SpawnCollectiblesOnDestroy : MonoBehaviour, IOnDestroy   
{
    private ComboSystem comboSystem;

    public Transform colleciblesTransform;

    public GameObject spawnedCollectible;
    public GameObject healthCollectible;

    public bool isCustomInkDrop;
    [HideInInspector]
    public int externalInkAmmount;
    public bool isPackage;

    private float comboFactor;
    private int inkToDrop;
    private int inkBubbleNumber;
    public float multipler = 1.0f;
    public float extraLifeTime = 0.1f;
    public int enemyBaseInk = 30;
    public int minNumSpawned = 3;
    public int maxNumSpawned = 6;
    private bool isBoss;
    private bool isMainBoss;

    /// <summary>
    /// One [min, max] scale clamp per world index, so worldIndex must be 0, 1 or 2.
    /// </summary>
    public List<List<float>> scaleByWorldIndex;

    private void Start()
    {
        scaleByWorldIndex = new List<List<float>>();
        scaleByWorldIndex.Add(new List<float>() { 1f, 1.85f });
        scaleByWorldIndex.Add(new List<float>() { 1.3f, 2.15f });
        scaleByWorldIndex.Add(new List<float>() { 1.5f, 2.3f });

        comboSystem = GameObject.FindWithTag("GM").GetComponent<ComboSystem>();
        isBoss = GetComponent<BossStateMachine>() != null;
        isMainBoss = GetComponent<MainBossStateMachine>() != null;
        // Packages always take the custom path and drop their own packageValue.
        if (isPackage)
        {
            isCustomInkDrop = true;
        }
    }

    public void OnDestroyCustom()
    {
        var player = GameData.FindInstance().sessionData.player;

        if (!isCustomInkDrop)
        {
            // Combo 1 gives 0, combo 3 gives 0.5, and combo 5 or more is capped at 1.
            comboFactor = Mathf.Min(1f, (comboSystem.actualCombo - 1) / 4f);
            var stompModifier = 0.01f * (GetComponent<DamageableObjectBase>().lastDamageInfo.type == DamageType.Stomp ? (int)GameData.FindInstance().sessionData.inventory.modifiers[(int)Inventory.Modifier.InkDropStomp] : 0);
            // The bonus grows with missing health: modifier 20 at 40% health gives 20 * 60 / 100 /
            // 100 = 0.12.
            var healthModifier = GameData.FindInstance().sessionData.inventory.modifiers[(int)Inventory.Modifier.InkDropHealth] * (100f - GameData.FindInstance().sessionData.GetHealthPercent()) / 100f / 100f;
            var comboModifier = GameData.FindInstance().sessionData.inventory.modifiers[(int)Inventory.Modifier.InkDropStreak] * comboSystem.enemyDeathCounter * 0.01f;
            var critModifier = (GetComponent<DamageableObjectBase>().lastDamageInfo.isCritical ? GameData.FindInstance().sessionData.inventory.modifiers[(int)Inventory.Modifier.InkDropCrit] * 0.01f : 0f);
            var luckModifier = GameData.FindInstance().sessionData.inventory.modifiers[(int)Inventory.Modifier.InkDropLuck] * 0.01f;
            var statusEffectModifier = ((GetComponent<DamageableObjectBase>().isBurning || GetComponent<DamageableObjectBase>().isFrozen) ? GameData.FindInstance().sessionData.inventory.modifiers[(int)Inventory.Modifier.InkDropStatus] * 0.01f : 0f);
            var superComboModifier = (GetComponent<DamageableObjectEnemy>().killedWithSuperPower ? GameData.FindInstance().playerParameters[(int)GameData.PlayerParameterType.SuperPowerBonusInk].value * 0.25f : 0f);
            var grenadeModifier = (GetComponent<DamageableObjectBase>().lastDamageInfo.weaponType == WeaponType.Grenade ? GameData.FindInstance().playerParameters[(int)GameData.PlayerParameterType.GrenadesBonusInk].value * 0.1f : 0f);

            // Combo and the summed bonuses multiply. With base 30, comboFactor 1 and bonuses
            // totalling 0.12, the result is 30 * 2.5 * 1.12 = 84, and the int cast truncates.
            inkToDrop = (int)(enemyBaseInk * (1f + comboFactor * 1.5f) * (1f + stompModifier + healthModifier + comboModifier + critModifier + luckModifier + statusEffectModifier + superComboModifier + grenadeModifier));

            // The cast truncates, so a luck bonus under 1.0 keeps minNumSpawned bubbles, and only
            // 1.0 or more doubles it.
            inkBubbleNumber = minNumSpawned * (int)(1f + luckModifier);
            
        }
        else
        {
            // Custom drops get no combo bonus, which also disables the combo health roll further
            // down.
            comboFactor = 0;
            inkToDrop = (isPackage ? GetComponent<Package>().packageValue : externalInkAmmount);
            inkBubbleNumber = minNumSpawned;
        }

        var newInkAmountList = new List<int>();
        for(int i = 0; i < inkBubbleNumber; i++)
        {
            // Splits evenly and gives the remainder to the first entries; 10 over 3 bubbles gives
            // 4, 3, 3.
            newInkAmountList.Add(inkToDrop / inkBubbleNumber + (i < (inkToDrop % inkBubbleNumber) ? 1 : 0));
        }

        // Each entry takes a random part of the previous entry, wrapping to the last entry for i =
        // 0. Amounts become uneven while the total stays the same, and an empty previous entry
        // gives 0 because Range(0, 0) returns 0.
        for(int i = 0; i < newInkAmountList.Count; i++)
        {
            int previousIndex = (i > 0 ? i - 1 : newInkAmountList.Count - 1);
            int randomInt = UnityEngine.Random.Range(0, newInkAmountList[previousIndex]);
            newInkAmountList[i] += randomInt;
            newInkAmountList[previousIndex] -= randomInt;
        }

        for (int i = 0; i < inkBubbleNumber; i++)
        {
            // Bubble size grows with the square root of its ink relative to enemyBaseInk, is
            // clamped to the world's range, and then shrinks by 0.75. For example, 30 of 30 in
            // world 0 gives sqrt(2.5) ≈ 1.58, then 1.58 * 0.75 ≈ 1.19.
            float scale = Mathf.Clamp(Mathf.Sqrt((newInkAmountList[i] / ((float)enemyBaseInk)) * 2.5f), scaleByWorldIndex[World.FindInstance().worldIndex][0], scaleByWorldIndex[World.FindInstance().worldIndex][1]) * 0.75f;

            if (isBoss)
            {
                // Boss bubbles have a floor of 1.2 in world 0 and 1.54 in world 2.
                scale = Mathf.Max(scale, 1.2f + 0.17f * World.FindInstance().worldIndex);
            }

            Collectible collectible = InstantiateCollectible(spawnedCollectible);
            collectible.SetInkAmmount(newInkAmountList[i], scale);
            // Bubbles expire in a staggered order; with 3 bubbles they get +0, +2 and +4 on top of
            // extraLifeTime.
            collectible.extraLifeTime = extraLifeTime + (6 * ((float)i / inkBubbleNumber));
            
            if (isMainBoss)
            {
                collectible.autoCollection = true;
                collectible.timeToAutoCollection = UnityEngine.Random.Range(2.3f, 2.5f);
            }

            // Runs after the main-boss block, so custom drops override its auto-collection timing
            // and are collected as soon as they become collectable.
            if (isCustomInkDrop)
            {
                collectible.timeToEnableCollection = UnityEngine.Random.Range(0.5f, 0.8f);
                collectible.autoCollection = true;
                collectible.timeToAutoCollection = 0;
            }

            // Ink is credited when the bubble spawns, not when it is picked up.
            GameData.FindInstance().heroStats.statsValues[(int)HeroStats.StatsNames.CurrentInk] += newInkAmountList[i];
            GameData.FindInstance().sessionData.heroStats.statsValues[(int)HeroStats.StatsNames.CurrentInk] += newInkAmountList[i];
        }
        
        if (!isCustomInkDrop)
        {   
            var superComboHealthBonus = GetComponent<DamageableObjectEnemy>().killedWithSuperPower ? GameData.FindInstance().GetPlayerParameter(GameData.PlayerParameterType.SuperPowerBonusHealth).value * 4 : 0;
            // A percent chance: the parameter contributes 10 per level, and the inventory part
            // only adds while health is below 50%.
            var comboHealthChance = GameData.FindInstance().GetPlayerParameter(GameData.PlayerParameterType.HealthDropChance).value * 10 + GameData.FindInstance().sessionData.inventory.modifiers[(int)Inventory.Modifier.HealthDropChance] * Mathf.Max(0f, (50f - GameData.FindInstance().sessionData.GetHealthPercent()) / 50f) + superComboHealthBonus;
            var stompHealthChance = GetComponent<DamageableObjectBase>().lastDamageInfo.type == DamageType.Stomp ? (int)GameData.FindInstance().sessionData.inventory.modifiers[(int)Inventory.Modifier.StompHealthDrop] + GameData.FindInstance().sessionData.inventory.modifiers[(int)Inventory.Modifier.HealthDropChance] * (100f - GameData.FindInstance().sessionData.GetHealthPercent()) / 100f : 0f;
            
            // Rolls use the int Range, giving 0–99 against a percent chance. The combo path needs
            // comboFactor ≥ 0.5 (combo 3 or more), and the stomp roll only happens if the first
            // check fails. At most one health pickup comes from here.
            if ((comboFactor >= 0.5f && UnityEngine.Random.Range(0, 100) < comboHealthChance)
                || UnityEngine.Random.Range(0, 100) < stompHealthChance)
            {
                InstantiateCollectible(healthCollectible);
            }    
        }

        // Applies to every kill, including custom drops, and is separate from the chance-based
        // drop above.
        if (GameData.FindInstance().sessionData.inventory.modifiers[(int)Inventory.Modifier.ExtraHealthOnKill] > 0)
        {
            InstantiateCollectible(healthCollectible).SetHealthAmmount((int)GameData.FindInstance().sessionData.inventory.modifiers[(int)Inventory.Modifier.ExtraHealthOnKill], 0.6f);
        }
    }

    public Collectible InstantiateCollectible(GameObject prefab)
    {
		GameObject instance;
        if (colleciblesTransform == null)
        {
            // Without a spawn transform, pickups scatter up to 0.2 sideways and 0 to 0.4 above
            // this object.
            instance = Instantiate(prefab, transform.position + new Vector3(UnityEngine.Random.Range(-0.2f, 0.2f), UnityEngine.Random.Range(0, 0.4f)), Quaternion.identity) as GameObject;      
        }
        else
        {
            instance = Instantiate(prefab, colleciblesTransform.position, Quaternion.identity) as GameObject;            
        }
		return instance.GetComponent<Collectible>();
    }
}
