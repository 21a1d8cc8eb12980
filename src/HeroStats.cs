using System;
using System.Collections.Generic;

/// <summary>
/// Counters of the hero. GameData holds the lifetime copy and SessionData the copy of the current
/// run; the static helpers change the copies that GameData.FindInstance reaches.
/// </summary>
public class HeroStats
{
    /// <summary>
    /// Indexes statsValues. The numbers matter where the code indexes by literal: 1 is
    /// EnemiesKilled, 3 CurrentInk, 7 InkItems, 19 SuperPowerCharges, 40 HandbookVersion,
    /// 46 FlawlessVictories and 49 ComboHits. Saves use the names, so only the count follows the
    /// enum.
    /// </summary>
    public enum StatsNames
    {
        PlayerDeaths,
        EnemiesKilled,
        DamageDealt,
        CurrentInk,
        InkCollected,
        LevelsVisited,
        Stories,
        InkItems,
        ItemsAbsorbed,
        MaxCombo,
        SkillPointsSpent,
        BossesKilled,
        SuperpowerUsed,
        GrenadesUsed,
        DashesUsed,
        StompsUsed,
        StompKills,
        AreaSkipped,
        HealthOrbsRegen,
        SuperPowerCharges,
        ComboBreakDamage,
        ComboBreakTimeout,
        Health,
        HealthPoints,
        InkSpent,
        CriticalChancePercent,
        CriticalChanceDamage,
        MaxCarriedGrenades,
        DamageTaken,
        GotDamagedCounter,
        MaxEnemiesKilled,
        MaxInkCollected,
        DPS_MAX,
        MultiKills,
        KillsWithGrenades,
        AirKills,
        SuperPowerKills,
        SniperRifleKills,
        ShotgunKills,
        SmgKills,
        HandbookVersion,
        BazookaKills,
        SundewsKilled,
        TeleportsUsed,
        ExecutionAfter,
        ActivePotions,
        FlawlessVictories,
        PotionDropAfter,
        GrenadesDropAfter,
        ComboHits
    }

    public List<int> statsValues;
    public List<int> winCount;
    public List<int> lossCount;

    public void Initialize()
    {
        statsValues = new List<int>();
        for (int i = 0; i < Enum.GetValues(typeof(StatsNames)).Length; i++)
        {
            statsValues.Add(0);
        }

        // Indexed by (int)DamageSource.
        winCount = new List<int>();
        lossCount = new List<int>();
        for (int i = 0; i < (int)DamageSource.NumElements; i++)
        {
            winCount.Add(0);
            lossCount.Add(0);
        }
    }

    /// <summary>
    /// Adds to the lifetime and the session copy. With setValue the value replaces both instead.
    /// </summary>
    public static void IncrementStat(StatsNames stat, int value = 1, bool setValue = false)
    {
        foreach (HeroStats stats in BothStats())
        {
            stats.statsValues[(int)stat] = setValue ? value : stats.statsValues[(int)stat] + value;
        }

        // A challenge on this stat is completed once its copy (session or lifetime) reaches the
        // required value, and the in-game UI announces it.
        GameData gameData = GameData.FindInstance();
        foreach (GameData.Challenge challenge in gameData.challenges)
        {
            HeroStats counted = challenge.isSessionBased ? gameData.sessionData.heroStats : gameData.heroStats;
            if (challenge.relatedStat == stat && challenge.CanBeCompleted && counted.statsValues[(int)stat] >= challenge.requiredValue)
            {
                challenge.isCompleted = true;
                challenge.hadBeenCompletedThisSession = true;
                GameMaster.gm.inGameUi.StartCoroutine(GameMaster.gm.inGameUi.ChallengeComplete(challenge));
            }
        }
    }

    /// <summary>
    /// Counts down in the session copy only (drop countdowns, active potions).
    /// </summary>
    public static void DecrementStat(StatsNames stat)
    {
        GameData.FindInstance().sessionData.heroStats.statsValues[(int)stat]--;
    }

    /// <summary>
    /// Zeroes the session copy only, e.g. the air kills of one jump; the lifetime total stays.
    /// </summary>
    public static void CleanStatValue(StatsNames stat)
    {
        GameData.FindInstance().sessionData.heroStats.statsValues[(int)stat] = 0;
    }

    public static void IncrementWinStat(DamageSource source)
    {
        foreach (HeroStats stats in BothStats())
        {
            stats.winCount[(int)source]++;
        }
    }

    public static void IncrementLossStat(DamageSource source)
    {
        foreach (HeroStats stats in BothStats())
        {
            stats.lossCount[(int)source]++;
        }
    }

    static HeroStats[] BothStats()
    {
        GameData gameData = GameData.FindInstance();
        return new HeroStats[] { gameData.heroStats, gameData.sessionData.heroStats };
    }

    public void CalculateMaxCombo(int combo)
    {
        if (combo > statsValues[(int)StatsNames.MaxCombo])
        {
            statsValues[(int)StatsNames.MaxCombo] = combo;
        }
    }

    public int GetMaxCombo()
    {
        return statsValues[(int)StatsNames.MaxCombo];
    }

    public int GetEnemiesKilles()
    {
        return statsValues[(int)StatsNames.EnemiesKilled];
    }

    public int GetInkCollected()
    {
        return statsValues[(int)StatsNames.InkCollected];
    }

    /// <summary>
    /// Ink dropped (counted when it spawns) that was not collected.
    /// </summary>
    public int GetCalculatedVanishedInk()
    {
        return statsValues[(int)StatsNames.CurrentInk] - statsValues[(int)StatsNames.InkCollected];
    }

    // The getters below first let GameData and SessionData write the current value into the stats.

    public int GetActualHealth()
    {
        GameData.FindInstance().sessionData.GetActualPlayerHP();
        return statsValues[(int)StatsNames.Health];
    }

    public int GetHealth()
    {
        GameData.FindInstance().SetMaxHPInHeroStats();
        return statsValues[(int)StatsNames.HealthPoints];
    }

    public int GetBaseCritical()
    {
        GameData.FindInstance().CalculateBaseCriticalChance();
        return statsValues[(int)StatsNames.CriticalChancePercent];
    }

    public int GetCritcalDamage()
    {
        GameData.FindInstance().CalculateBaseCriticalDamage();
        return statsValues[(int)StatsNames.CriticalChanceDamage];
    }

    public int GetMaxCarriedGrenades()
    {
        GameData.FindInstance().GetCarriedGranades();
        return statsValues[(int)StatsNames.MaxCarriedGrenades];
    }
}
