/*
 * Keeps per-run player state on an object that survives scene loads: health, HeroStats, item
 * generation weights, generated bosses and the ink at the run's start. Awake keeps it and starts a
 * session. newSession resets the stats. When the inventory has the SafeItems modifier, newSession
 * moves every item except the one granting SafeItems to the player instead of clearing the
 * inventory. The HP methods keep playerData, the HeroStats health entries and the health bar in
 * step.
 */
using UnityEngine;
using System.Collections.Generic;

public class SessionData : MonoBehaviour {
    public PlayerStats playerData;

    public HeroStats heroStats;

    public Inventory inventory;

    public PlatformerCharacter2D player;

    public List<int> ItemTypeGenerationChances;
    public List<int> ItemRarityGenerationChances;

    public float sessionTime;
    public double pageStartTime;

    public int sessionStartInk;

    public List<DamageSource> generatedBosses = new List<DamageSource> ();

    void Awake () {
        // DontDestroyOnLoad keeps this object, and the session it holds, across scene loads.
        GameObject.DontDestroyOnLoad (gameObject);

        newSession ();
    }

    public void newSession()
    {
        heroStats = new HeroStats();
        heroStats.Initialize();

        // Fresh stats start with MaxHealth 150 and Health 0.
        playerData = new PlayerStats();
        generatedBosses.Clear ();
        sessionTime = 1;
        ItemTypeGenerationChances = new List<int> ();
        // Ten item-type weights of 1, with index 6 raised to 7, so that type weighs 7 of a total
        // 16. The four rarity weights are all 1.
        for (int i = 0; i < 10; i++)
            ItemTypeGenerationChances.Add (1);
        ItemTypeGenerationChances[6] = 7;

        ItemRarityGenerationChances = new List<int>();
        for (int i = 0; i < 4; i++)
            ItemRarityGenerationChances.Add(1);


        // The empty check short-circuits before indexing modifiers. Otherwise the inventory is
        // cleared unless SafeItems is above zero.
        if (inventory.modifiers.Count == 0 || inventory.modifiers[(int)Inventory.Modifier.SafeItems] <= 0) {
            inventory.Clear();
        }

        // With SafeItems, the item granting it is removed and destroyed and armor is repaired.
        // Every remaining item then moves to player.savedInventoryItems, the list is emptied, and
        // the player is reset to default items.
        if (inventory.modifiers[(int)Inventory.Modifier.SafeItems] > 0) {
            player.saveItem = true;

            GameObject aux = inventory.GetItemByProperty(Inventory.Modifier.SafeItems);
            inventory.inventoryItems.Remove(aux.GetComponent<InventoryItem>());
            Destroy(aux);
            inventory.RepairArmor();

            foreach (InventoryItem inventoryItem in inventory.inventoryItems)
            {
                player.savedInventoryItems.Add(inventoryItem.gameObject);
            }
            inventory.inventoryItems.Clear();
            player.SetItemsToDefaults();
        }


        // Challenge completion flags count per session, so each new session clears them.
        foreach (GameData.Challenge challenge in GameData.FindInstance ().challenges) {
            challenge.hadBeenCompletedThisSession = false;
        }

        sessionStartInk = GameData.FindInstance().ink;
    }

    /// <summary>
    /// Health as a percentage, e.g. 75 of 150 gives 50. A MaxHealth of 0 yields a float infinity or
    /// NaN, not an exception.
    /// </summary>
    public float GetHealthPercent()
    {
        return ((float)playerData.Health / (float)playerData.MaxHealth) * 100;
    }

    public int GetMaxPlayerHP()
    {
        return playerData.MaxHealth;
    }

    /// <summary>
    /// Writes playerData.Health into HeroStats' Health entry before returning it, so this getter
    /// also syncs HeroStats.
    /// </summary>
    public int GetActualPlayerHP()
    {
        heroStats.statsValues[(int)HeroStats.StatsNames.Health] = playerData.Health;

        return heroStats.statsValues[(int)HeroStats.StatsNames.Health];
    }

    public void SetMaxHPInHeroStats()
    {
        // Stores max health in the HealthPoints entry, which is separate from the Health entry
        // that GetActualPlayerHP updates.
        heroStats.statsValues[(int)HeroStats.StatsNames.HealthPoints] = GetMaxPlayerHP();
    }

    public int GetArmor()
    {
        // Effective armor is Armor minus ArmorDamage, e.g. 5 − 2 = 3. GetTotalArmor ignores the
        // wear.
        return (int)inventory.modifiers[(int)Inventory.Modifier.Armor] - (int)inventory.modifiers[(int)Inventory.Modifier.ArmorDamage];
    }

    public int GetTotalArmor()
    {
        return (int)inventory.modifiers[(int)Inventory.Modifier.Armor];
    }

    /// <summary>
    /// Keeps the health ratio when max changes, e.g. 75/150 is 50%, and +50 gives max 200 and
    /// health 100. With 0 and no BonusHealth, max resets to the base parameter × 100 and health
    /// stays as it is.
    /// </summary>
    public void ModifyHP(int additionalHp)
    {
        float percent = GetHealthPercent();
        playerData.MaxHealth = GetMaxPlayerHP() + additionalHp;
        if (additionalHp == 0 && inventory.modifiers[(int)Inventory.Modifier.BonusHealth] <= 0)
            playerData.MaxHealth = Mathf.RoundToInt(GameData.FindInstance().GetPlayerParameter(GameData.PlayerParameterType.HealthPoints).GetModifier(false) * 100);
        // The cast truncates toward zero, e.g. 50% of 201 gives 100.
        playerData.Health = additionalHp != 0 ? (int)(playerData.MaxHealth * percent / 100f) : playerData.Health;
        if (GameMaster.gm.inGameUi)
            GameMaster.gm.inGameUi.healthBar.UpdateHealth(playerData.Health, playerData.MaxHealth);
    }

    /// <summary>
    /// Health is clamped to MaxHealth after adding, but the heal popup shows the full requested
    /// amount.
    /// </summary>
    public void AddHP(int hp) {
        playerData.Health += hp;
        if(playerData.MaxHealth < playerData.Health)
            playerData.Health = playerData.MaxHealth;
        GameMaster.gm.inGameUi.healthBar.UpdateHealth (playerData.Health, playerData.MaxHealth);
        player.StartCoroutine (player.ShowHealAmount (hp, false));
    }

    /// <summary>
    /// Health has no lower clamp and may go negative. The death check, with source NotSet, runs
    /// before the bar is updated.
    /// </summary>
    public void ReduceHP(int hp) {
        playerData.Health -= hp;
        player.CheckIfIsDead (new DamageInfo () { source = DamageSource.NotSet });
        GameMaster.gm.inGameUi.healthBar.UpdateHealth (playerData.Health, playerData.MaxHealth);
        player.GetComponent<CreateDebrisOnDestroy> ().OnDamage ();
    }

    [System.Serializable]
    public class PlayerStats {
        public int MaxHealth = 150;
        public int Health;
        public float healthBarTimer = 0.0f;
    }
}
