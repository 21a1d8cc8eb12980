/*
 * Holds the player's persistent progress on one object that survives scene loads: upgrade levels,
 * customization, challenges, achievements, tutorial flags, hero stats, ink and hero level. Most of
 * it sits in lists indexed by enum values. Start loads this state from PlayerPrefs first and then
 * from the storage module, whose values win when its data has an "Ink" key. Store writes the same
 * keys back to both places. Update counts play time only after recent input while the window has
 * focus, and awards achievements whose conditions are met. Other methods derive critical stats,
 * session records posted to leaderboards, and hero level gains from ink.
 */
using System.Collections.Generic;
using UnityEngine;
using SmartLocalization;
using System.Threading;
using System;
using UnityEngine.SceneManagement;

public class GameData : MonoBehaviour
{
    /// <summary>
    /// Set only by FindInstance. PlayerParameter.GetUpgradeCost reads this field directly, so
    /// FindInstance must have run before any upgrade cost is asked for.
    /// </summary>
    private static GameData instance;

    /// <summary>
    /// Lifetime stats, created in Awake and filled by both loaders; sessionData.heroStats is the
    /// current session's counterpart that several methods below compare against.
    /// </summary>
    public HeroStats heroStats;

    /// <summary>
    /// Loaded from saved data. When it is still zero after loading, CheckInitializeHeroLevel
    /// rebuilds it from the bought upgrades. It also indexes heroLevelCostList.
    /// </summary>
    public int playerHeroLevel;
    /// <summary>
    /// Saved and loaded under "ActualSkillPoints" and zeroed by the reset branch in Update.
    /// </summary>
    public int actualSkillPointCounter;

    /// <summary>
    /// Ink required for each hero level, indexed by the current level, read by CheckLevelUp and
    /// CalculateLevelsGain.
    /// </summary>
    public List<int> heroLevelCostList;

    /// <summary>
    /// Looks the component up on every access rather than caching it.
    /// </summary>
    public BuildVersion BuildVersion { get { return GetComponent<BuildVersion>(); } }

    [HideInInspector]
    public enum StatsSharingFlag
    {
        NotSet,
        SharingWithName,
        SharingAnonymous,
        NotSharing
    }

    public enum TypeOfSkillUpgrade
    {
        Percent,
        Numerical,
        Text,
        None
    }

    /// <summary>
    /// One upgradable skill. Only value, the number of upgrades bought, is saved and loaded, under
    /// the parameter's name. The cost and range fields come from the inspector entry at the same
    /// list index.
    /// </summary>
    [Serializable]
    public class PlayerParameter
    {
        public string name;
        public int value;
        public int baseUpgradeCost;
        public float percentIncreasePerUpgrade;
        public int maxValue;
        public int startValue;
        int actualCost;

        public int CostPercentIncreastePerUpgrade = 2;
        public int firstLevelSkillPointCost = 1;
        public int costUpgradeValue = 1;
        public int costUpgradeFrequency = 1;

        public TypeOfSkillUpgrade typeOfSkillUpgrade;

        public int GetCurrentUpgradeCost()
        {
            return GetUpgradeCost(value);
        }

        /// <summary>
        /// Cost rises by costUpgradeValue after every costUpgradeFrequency levels, using integer
        /// division. With first cost 1, frequency 2 and step 1, levels 0, 1, 2, 3 cost 1, 1, 2, 2.
        /// With the defaults of 1 the cost is level + 1.
        /// </summary>
        public int GetUpgradeCost(int fromLevel)
        {
            int result = firstLevelSkillPointCost + (fromLevel / costUpgradeFrequency) * costUpgradeValue;

            // Expo builds charge 1 for every level, whatever the inspector values are.
            if (instance.BuildVersion.isExpoBuild)
                result = 1;

            return result;
        }

        /// <summary>
        /// Linear multiplier: value 3 with 10 percent per upgrade gives 1.3, or 1.4 when
        /// getForNextLevel previews the next upgrade.
        /// </summary>
        public float GetModifier(bool getForNextLevel = false)
        {
            return 1f + (value + (getForNextLevel ? 1 : 0)) * (percentIncreasePerUpgrade / 100f);
        }

        /// <summary>
        /// True once value has reached or passed maxValue, so a maxValue of 0 reports the parameter
        /// as maxed from the start.
        /// </summary>
        public bool CheckMaxValue()
        {
            if (value < maxValue)
            {
                return false;
            }
            else
            {
                return true;
            }
        }
    }

    /// <summary>
    /// Only isUnlocked and isCompleted are persisted, keyed by name; the remaining fields come from
    /// the inspector.
    /// </summary>
    [Serializable]
    public class Challenge
    {
        public string name;
        public bool isUnlocked;
        public bool isCompleted;
        public int requiredValue;
        public bool isSessionBased;
        public bool hadBeenCompletedThisSession;

        public HeroStats.StatsNames relatedStat;
        public DamageSource relatedEnemy;

        /// <summary>
        /// A challenge counts only while it is unlocked and not yet completed.
        /// </summary>
        public bool CanBeCompleted { get { return isUnlocked && !isCompleted; } }

        public Texture2D image;
    }

    /// <summary>
    /// Values give challenge list positions and names. The trailing NumChallenges sizes the list,
    /// so new members go before it.
    /// </summary>
    public enum ChallengeType
    {
        None,
        KillSundews,
        KillBosses,
        SniperRifleKills,
        ShotgunKills,
        BazookaKills,

        NumChallenges
    }

    [Serializable]
    public class Achievement
    {
        public string name;
        public bool canReceive;
        public bool conditionMet;
        public bool awarded;
        public bool isSessionBased;
        public int requiredValue;
        public HeroStats.StatsNames relatedStat;

        /// <summary>
        /// Every achievement except BackFromDead starts receivable. BackFromDead starts with
        /// canReceive false, so UpdateAchievements skips it until canReceive is set.
        /// </summary>
        public Achievement(AchievementName name)
        {
            this.name = name.ToString();

            if (name != AchievementName.BackFromDead)
            {
                canReceive = true;
            }
        }
    }

    /// <summary>
    /// One flag per contextual tutorial step, indexed by step value. OnValidate pads it to the step
    /// count, and the loaders read each flag under a "CTS." key.
    /// </summary>
    public List<bool> contextualTutorialsStatus = new List<bool>();

    [Serializable]
    public class PlayerCustomizable
    {
        public string name;
        public int value;
        public int numElements;
    }

    [Serializable]
    public class PlayerCustomColors
    {
        public string name;
        public int value;
        public int numElements;
    }

    /// <summary>
    /// Position gives the achievements list index and name; NumAchievements must stay last because
    /// OnValidate sizes the list with it.
    /// </summary>
    public enum AchievementName
    {
        KillBossWithCombo,
        KillBossInShortTime,
        FinishPageWithFullHp,
        AwesomeCombo,
        DealtDamage,
        KillNumberOfMiniBosses,
        PerformedMultiKills,
        MultiKillMaster,
        Pacifist,
        HappyPacifist,
        Inker,
        SessionInk,
        TLDR,
        Grenadier,
        KillAllMiniBosses,
        FlawlessVicories,
        FlawlessVicoriesInRow,
        PlumberStyle,
        Addicted,
        AirKiller,
        FullLoadad,
        BackFromDead,
        BarrelMultiKill,
        CivPerfectionist,
        SoleSurvivor,
        SoleSurvivorII,
        Speedrunner,

        NumAchievements
    }

    public List<Challenge> challenges;
    public List<Achievement> achievements;

    public List<PlayerParameter> playerParameters = new List<PlayerParameter>();
    public List<PlayerCustomizable> playerCustomizables = new List<PlayerCustomizable>();
    public List<PlayerCustomColors> playerCustomColors = new List<PlayerCustomColors>();
    /// <summary>
    /// Position in this enum is the index into playerParameters, and its name is the save key.
    /// Inserting a member mid-enum makes OnValidate rename existing inspector entries from that
    /// point on, which shifts their costs onto other skills. Renaming a member leaves its saved
    /// value under the old key, so the value loads as 0. NumParameters must stay last.
    /// </summary>
    public enum PlayerParameterType
    {
        ReloadSpeed,
        HealthPoints,
        CriticalChance,
        InkPickupRange,
        CriticalDamage,
        ComboTime,
        InkLifeTime,
        HealthDropChance,
        SeeHidden,
        ComboCriticalChance,
        ComboReloadSpeed,
        ComboShield,
        Teleport,
        ComboShieldTime,

        StompComboTime,
        DetectBosses,

        UnlockSniperRifle,
        UnlockShotgun,
        UnlockIncendiaryGranade,
        GrenadesCapacity,
        GrenadesBonusInk,
        GrenadesComboTime,
        GranadesOnNextWorld,
        GranadesOnPackage,
        ComboGrenades,
        SuperGrenade,
        ArmorDurability,
        PotionsDrinker,
        ComboRegen,
        SuperPowerCooldown,
        SuperPowerBonusInk,
        SuperPowerAfterEffect,
        SuperPowerBonusHealth,
        GranadesDropFromEnemies,
        UnlockBazooka,
        MultiKillComboTime,
        SuperPowerUsages,
        ComboShieldInkRange,
        ComboShieldGrenadePower,
        ArmorRepairOnNewPage,
        SuperPowerShield,

        NumParameters
    }
    
    /// <summary>
    /// Same positional rule as the other enums: the index into playerCustomizables and the "HC."
    /// key suffix.
    /// </summary>
    public enum PlayerCustomizableType
    {
        Hair,
        Beard,
        Warpaint,
        HeadAdd,
        Gender,
        Weapon,
        Grenade,
        SuperPower,
        
        NumCustomizables
    }

    public List<ColorListWrapper> colorsLists = new List<ColorListWrapper>();

    /// <summary>
    /// Index into playerCustomColors and the "HCC." key suffix; NumColors sizes the list.
    /// </summary>
    public enum PlayerColorType
    {
        Skin,
        Hair,
        Warpaint,

        NumColors
    }

    /// <summary>
    /// Saved as its int value under "InfoShareFlag"; missing data loads as 0, which is NotSet.
    /// </summary>
    public StatsSharingFlag statsSharingFlag;

    /// <summary>
    /// Inspector-settable switch that Update acts on. Start clears it after loading, so a true
    /// value saved in the scene cannot wipe freshly loaded data on the first frame.
    /// </summary>
    public bool resetValues = false;
    
    /// <summary>
    /// Currency compared against heroLevelCostList. Storage data counts as usable only when it
    /// contains the "Ink" key.
    /// </summary>
    public int ink;
    public bool wasTutorial;

    /// <summary>
    /// Last frame's mouse position; any difference counts as activity.
    /// </summary>
    private Vector3 previousMousePosition;

    /// <summary>
    /// Seconds of assumed activity left. Input refills it to 5, and while idle it keeps falling
    /// below zero, which the expo idle check measures.
    /// </summary>
    private float activityCooldown = 0;
    
    public int UpdateCounter = 0;

    /// <summary>
    /// Updated by OnApplicationFocus; play time stops accumulating while this is false.
    /// </summary>
    private bool hasFocus = true;

    [HideInInspector]
    public int expoChosenItem; // Expo

    /// <summary>
    /// Loaded from "ContextualTutorialStep2", which GetTutorialStoredValue only ever writes as 0 or
    /// 2.
    /// </summary>
    public TutorialUI.LinearTutorialStep currentTutorialStep;

    /// <summary>
    /// Per-run data. Start begins a new session on it, and the critical and record calculations
    /// read its player, inventory, health and session time.
    /// </summary>
    public SessionData sessionData;

    /// <summary>
    /// Accumulated active play time in seconds, saved cast to float.
    /// </summary>
    public double totalGameTime;

    [HideInInspector]
    public List<PlayerParameterType> ParametersUpgradedThisSession = new List<PlayerParameterType>();


    /// <summary>
    /// Lazy lookup of the scene's GameData. A destroyed instance compares false under Unity's
    /// object equality, so a fresh one is searched for after the old one is destroyed.
    /// </summary>
    public static GameData FindInstance()
    {
        if (!instance)
        {
            instance = FindObjectOfType<GameData>();
        }
        return instance;
    }

    /// <summary>
    /// Direct index by enum value, relying on OnValidate having padded the list in enum order; the
    /// two getters below follow the same rule.
    /// </summary>
    public PlayerParameter GetPlayerParameter(PlayerParameterType parameterType)
    {
        return playerParameters[(int)parameterType];
    }

    public PlayerCustomizable GetPlayerCustomizable(PlayerCustomizableType customizableType)
    {
        return playerCustomizables[(int)customizableType];
    }

    public PlayerCustomColors GetPlayerCustomColor(PlayerColorType colorType)
    {
        return playerCustomColors[(int)colorType];
    }

    // Use this for initialization
    void Awake ()
    {
        // Keeps this object across scene loads; DestroyEverythingAndLoadMainMenu destroys it by
        // name so the main menu can create a fresh one.
        DontDestroyOnLoad(gameObject);

        // Picks a language from the OS language, with English as the fallback. A language saved in
        // PlayerPrefs then overrides it, and Start's loaders may change it again.
        if (Application.systemLanguage == SystemLanguage.Polish)
        {
            LanguageManager.Instance.ChangeLanguage("pl");
        }
        else if (Application.systemLanguage == SystemLanguage.ChineseSimplified || Application.systemLanguage == SystemLanguage.Chinese || Application.systemLanguage == SystemLanguage.ChineseTraditional)
        {
            LanguageManager.Instance.ChangeLanguage("zh-CHS");
        }
        else if (Application.systemLanguage == SystemLanguage.French)
        {
            LanguageManager.Instance.ChangeLanguage("fr");
        }
        else if (Application.systemLanguage == SystemLanguage.German)
        {
            LanguageManager.Instance.ChangeLanguage("de");
        }
        else if (Application.systemLanguage == SystemLanguage.Spanish)
        {
            LanguageManager.Instance.ChangeLanguage("es");
        }
        else if (Application.systemLanguage == SystemLanguage.Russian)
        {
            LanguageManager.Instance.ChangeLanguage("ru");
        }
        else
        {
             LanguageManager.Instance.ChangeLanguage("en");
        }

        if (PlayerPrefs.HasKey("Language"))
        {
            string temp = PlayerPrefs.GetString("Language");
            Debug.Log("#1 language = " + temp);
            LanguageManager.Instance.ChangeLanguage(temp);
        }

        DontDestroyOnLoad(SmartLocalization.LanguageManager.Instance);

        // The stats must exist before Start, because both loaders write into their lists and only
        // touch as many entries as Initialize created.
        heroStats = new HeroStats();
        heroStats.Initialize();

        // The instance is not kept here; LoadFromStorageModule and Store reach storage through
        // StorageModule.Get.
        new StorageModule();
    }

    /// <summary>
    /// Editor-time sizing: pads each list to its enum count and renames entries by position, so
    /// list indices and save keys match the enums. It never trims extra entries. It also expects
    /// challenges and achievements to already be non-null lists.
    /// </summary>
    void OnValidate()
    {
        while (playerParameters.Count < (int)PlayerParameterType.NumParameters)
        {
            playerParameters.Add(new PlayerParameter());
        }
        for (int i = 0; i < playerParameters.Count; i++)
        {            
            PlayerParameter temp = playerParameters[i];
            temp.name = ((PlayerParameterType)i).ToString();
        }

        while (playerCustomizables.Count < (int)PlayerCustomizableType.NumCustomizables)
        {
            playerCustomizables.Add(new PlayerCustomizable());
        }
        for (int i = 0; i < playerCustomizables.Count; i++)
        {
            PlayerCustomizable temp = playerCustomizables[i];
            temp.name = ((PlayerCustomizableType)i).ToString();
        }

        while (challenges.Count < (int)ChallengeType.NumChallenges)
        {
            challenges.Add(new Challenge());
        }

        while (achievements.Count < (int)AchievementName.NumAchievements)
        {
            // Each new achievement is built from the enum value equal to its index, so name and
            // position agree and BackFromDead gets canReceive false.
            achievements.Add(new Achievement((AchievementName)achievements.Count));
        }

        for (int i = 0; i < challenges.Count; i++)
        {
            Challenge temp = challenges[i];
            temp.name = ((ChallengeType)i).ToString();
        }

        while (playerCustomColors.Count < (int)PlayerColorType.NumColors)
        {
            playerCustomColors.Add(new PlayerCustomColors());
        }
        for (int i = 0; i < playerCustomColors.Count; i++)
        {
            PlayerCustomColors temp = playerCustomColors[i];
            temp.name = ((PlayerColorType)i).ToString();
        }

        while (contextualTutorialsStatus.Count < (int)TutorialUI.ContextualTutorialStep.NumSteps)
        {
            contextualTutorialsStatus.Add(false);
        }
    }

	// Use this for initialization
	void Start ()
    {
        // Loads PlayerPrefs first and storage second. Storage values overwrite the prefs values
        // only when storage holds an "Ink" key; otherwise the prefs values stand.
        sessionData.newSession();

        LoadFromPlayerPrefs();
        LoadFromStorageModule();

        // In expo builds the save-info popup's SetDefaultSkillsValues runs after loading, on top
        // of the loaded state.
        if (BuildVersion.isExpoBuild)
        {
            PlayerSaveInfoPopUP saveinfoPopUp = UIRoot.Get.GetComponentInChildren<PlayerSaveInfoPopUP>(true);
            saveinfoPopUp.SetDefaultSkillsValues();
        }
        
        resetValues = false;
    }

    public void LoadFromStorageModule()
    {
        // Requests a load, then blocks the main thread, polling every 10 ms. It gives up after
        // 1000 polls, about ten seconds, and uses whatever StorageData holds at that point.
        StorageModule.Get.LoadData(true);
        int safety = 0;
        while (StorageModule.Get.IsWorking && safety++ < 1000)
        {
            Thread.Sleep(10);
        }

        StorageData data = StorageModule.Get.StorageData;

        // Without an "Ink" key the storage data is treated as empty, leaving the PlayerPrefs
        // values in place, including the level rebuild and ink display already done there.
        if(!data.HasKey("Ink"))
            return;

        // Each read uses the same key as Store and defaults to 0 or false, so entries missing from
        // older saves load as zero.
        foreach (PlayerParameter parameter in playerParameters)
        {
            parameter.value = data.GetIntValue(parameter.name, 0);
        }

        for (int i = 0; i < heroStats.statsValues.Count; i++)
        {
            heroStats.statsValues[i] = data.GetIntValue("HS." + (HeroStats.StatsNames)i, 0);
        }

        for (int i = 0; i < heroStats.winCount.Count; i++)
        {
            heroStats.winCount[i] = data.GetIntValue("HSW." + (DamageSource)i, 0);
        }

        for (int i = 0; i < heroStats.lossCount.Count; i++)
        {
            heroStats.lossCount[i] = data.GetIntValue("HSL." + (DamageSource)i, 0);
        }

        foreach (PlayerCustomizable custom in playerCustomizables)
        {
            custom.value = data.GetIntValue("HC." + custom.name, 0);
        }

        foreach (PlayerCustomColors color in playerCustomColors)
        {
            color.value = data.GetIntValue("HCC." + color.name, 0);
        }

        foreach (Challenge temp in challenges)
        {
            temp.isUnlocked = data.GetBoolValue("CH.UL." + temp.name, false);
            temp.isCompleted = data.GetBoolValue("CH.CP." + temp.name, false);
        }

        for (int i = 0; i < contextualTutorialsStatus.Count; i++)
        {
            contextualTutorialsStatus[i] = data.GetBoolValue("CTS." + (TutorialUI.ContextualTutorialStep)i, false);
        }

        if (data.HasKey("Language"))
        {
            string temp = data.GetStringValue("Language", "en");
            LanguageManager.Instance.ChangeLanguage(temp);
        }

        // Crosshair settings apply only when a crosshair type was saved; size and colours then
        // default to an empty string and 0.
        if (data.HasKey("CrosshairType"))
        {
            GameOptions.FindInstance().SetCrosshairType(data.GetIntValue("CrosshairType", 0),
                                                        data.GetStringValue("CrosshairSize", ""),
                                                        data.GetFloatValue("CrosshairColorR", 0),
                                                        data.GetFloatValue("CrosshairColorG", 0),
                                                        data.GetFloatValue("CrosshairColorB", 0));
        }

        // Volumes are read from PlayerPrefs in this loader as well, defaulting to 0.5.
        GameOptions.FindInstance().userSoundModifier = PlayerPrefs.GetFloat("SoundVolume", 0.5f);
        GameMaster.gm.musicManager.userMusicVolume = PlayerPrefs.GetFloat("MusicVolume", 0.5f);

        ink = data.GetIntValue("Ink", 0);
        // Only 0 or 2 is ever saved here, so an unfinished linear tutorial reloads at step 0.
        currentTutorialStep = (TutorialUI.LinearTutorialStep)data.GetIntValue("ContextualTutorialStep2", 0);

        totalGameTime = data.GetFloatValue("TotalGameTime", 0);

        // Visual quality is restored only from storage, defaulting to 1.
        GameOptions.FindInstance().visualQuality = data.GetIntValue("VisualQuality", 1);

        FindInstance().statsSharingFlag = (StatsSharingFlag)data.GetIntValue("InfoShareFlag", 0);

        playerHeroLevel = data.GetIntValue("HeroLevel", 0);

        actualSkillPointCounter = data.GetIntValue("ActualSkillPoints", 0);

        // Must run after the parameter values and level are loaded, since it derives a zero level
        // from them.
        CheckInitializeHeroLevel();

        GameMaster.gm.inGameUi.CopyInkAmount();
    }

    /// <summary>
    /// Uses the same keys and order as LoadFromStorageModule. PlayerPrefs.GetInt returns 0 for a
    /// missing key, and booleans are stored as 1 or 0, so anything other than 1 reads as false.
    /// </summary>
    void LoadFromPlayerPrefs ()
    {
        foreach (PlayerParameter parameter in playerParameters)
        {
            parameter.value = PlayerPrefs.GetInt(parameter.name);
        }

        for (int i = 0; i < heroStats.statsValues.Count; i++)
        {
            heroStats.statsValues[i] = PlayerPrefs.GetInt("HS." + (HeroStats.StatsNames)i);
        }

        for (int i = 0; i < heroStats.winCount.Count; i++)
        {
            heroStats.winCount[i] = PlayerPrefs.GetInt("HSW." + (DamageSource)i);
        }

        for (int i = 0; i < heroStats.lossCount.Count; i++)
        {
            heroStats.lossCount[i] = PlayerPrefs.GetInt("HSL." + (DamageSource)i);
        }

        foreach (PlayerCustomizable custom in playerCustomizables)
        {
            custom.value = PlayerPrefs.GetInt("HC." + custom.name);
        }

        foreach (PlayerCustomColors color in playerCustomColors)
        {
            color.value = PlayerPrefs.GetInt("HCC." + color.name);
        }

        foreach (Challenge temp in challenges)
        {
            temp.isUnlocked = (PlayerPrefs.GetInt("CH.UL." + temp.name) == 1);
            temp.isCompleted = (PlayerPrefs.GetInt("CH.CP." + temp.name) == 1);
        }

        for (int i = 0; i < contextualTutorialsStatus.Count; i++)
        {
            contextualTutorialsStatus[i] = (PlayerPrefs.GetInt("CTS." + (TutorialUI.ContextualTutorialStep)i) == 1);
        }

        if (PlayerPrefs.HasKey("Language"))
        {
            string temp = PlayerPrefs.GetString("Language");
            LanguageManager.Instance.ChangeLanguage(temp);
        }

        if (PlayerPrefs.HasKey("CrosshairType"))
        {
            GameOptions.FindInstance().SetCrosshairType(PlayerPrefs.GetInt("CrosshairType"),
                                                        PlayerPrefs.GetString("CrosshairSize"),
                                                        PlayerPrefs.GetFloat("CrosshairColorR"),
                                                        PlayerPrefs.GetFloat("CrosshairColorG"),
                                                        PlayerPrefs.GetFloat("CrosshairColorB"));
        }

        GameOptions.FindInstance().userSoundModifier = PlayerPrefs.GetFloat("SoundVolume", 0.5f);
        GameMaster.gm.musicManager.userMusicVolume = PlayerPrefs.GetFloat("MusicVolume", 0.5f);

        FindInstance().statsSharingFlag = (StatsSharingFlag)PlayerPrefs.GetInt("InfoShareFlag", 0);

        ink = PlayerPrefs.GetInt("Ink");
        currentTutorialStep = (TutorialUI.LinearTutorialStep)PlayerPrefs.GetInt("ContextualTutorialStep2");

        totalGameTime = PlayerPrefs.GetFloat("TotalGameTime");

        playerHeroLevel = PlayerPrefs.GetInt("HeroLevel");

        actualSkillPointCounter = PlayerPrefs.GetInt("ActualSkillPoints");

        CheckInitializeHeroLevel();
        GameMaster.gm.inGameUi.CopyInkAmount();
    }

    /// <summary>
    /// Snapshots all persisted state into a fresh StorageData and hands it to the storage module
    /// unless this is an expo build. It then mirrors the state to PlayerPrefs, which also returns
    /// early on expo builds, so expo builds write nothing.
    /// </summary>
    public void Store()
    {
        StorageData data = new StorageData();
        
        foreach (PlayerParameter parameter in playerParameters)
        {
            data.StoreValue(parameter.name, parameter.value);
        }

        for (int i = 0; i < heroStats.statsValues.Count; i++)
        {
            data.StoreValue("HS." + (HeroStats.StatsNames)i, heroStats.statsValues[i]);
        }

        for (int i = 0; i < heroStats.winCount.Count; i++)
        {
            data.StoreValue("HSW." + (DamageSource)i, heroStats.winCount[i]);
        }

        for (int i = 0; i < heroStats.lossCount.Count; i++)
        {
            data.StoreValue("HSL." + (DamageSource)i, heroStats.lossCount[i]);
        }

        foreach (PlayerCustomizable custom in playerCustomizables)
        {
            data.StoreValue("HC." + custom.name, custom.value);
        }

        foreach (PlayerCustomColors color in playerCustomColors)
        {
            data.StoreValue("HCC." + color.name, color.value);
        }

        foreach (Challenge temp in challenges)
        {
            data.StoreValue("CH.UL." + temp.name, temp.isUnlocked);
            data.StoreValue("CH.CP." + temp.name, temp.isCompleted);
        }

        for (int i = 0; i < contextualTutorialsStatus.Count; i++)
        {
            data.StoreValue("CTS." + (TutorialUI.ContextualTutorialStep)i, contextualTutorialsStatus[i]);
        }
        
        // Saves the currently loaded culture code, so a language chosen at runtime replaces the
        // OS-based choice from Awake on the next launch.
        data.StoreValue("Language", LanguageManager.Instance.CurrentlyLoadedCulture.languageCode);

        data.StoreValue("CrosshairType", GameOptions.FindInstance().GetCrosshairTypeAsNumber());
        data.StoreValue("CrosshairSize", GameOptions.FindInstance().GetCrosshairSize());
        data.StoreValue("CrosshairColorR", GameOptions.FindInstance().GetCrosshairColor().r);
        data.StoreValue("CrosshairColorG", GameOptions.FindInstance().GetCrosshairColor().g);
        data.StoreValue("CrosshairColorB", GameOptions.FindInstance().GetCrosshairColor().b);
        data.StoreValue("SoundVolume", GameOptions.FindInstance().userSoundModifier);
        data.StoreValue("MusicVolume", GameMaster.gm.musicManager.userMusicVolume);

        data.StoreValue("Ink", ink);
        // Only completion of the linear tutorial is saved, not the step reached.
        data.StoreValue("ContextualTutorialStep2", GetTutorialStoredValue());

        data.StoreValue("TotalGameTime", (float)totalGameTime);
        data.StoreValue("DayOfTheYear", DateTime.Today.DayOfYear);


        // Expo
        data.StoreValue("VisualQuality", GameOptions.FindInstance().visualQuality);
        data.StoreValue("InfoShareFlag", (int)FindInstance().statsSharingFlag);

        data.StoreValue("HeroLevel", FindInstance().playerHeroLevel);
        data.StoreValue("ActualSkillPoints", FindInstance().actualSkillPointCounter);

        if (!GetComponent<BuildVersion>().isExpoBuild)
        {
            StorageModule.Get.SaveData(data, false);
        }
        StoreToPlayerPrefs();
    }

    /// <summary>
    /// Returns 2 once the linear tutorial has reached NumSteps and 0 otherwise, so partial progress
    /// is not kept.
    /// </summary>
    int GetTutorialStoredValue()
    {
        return currentTutorialStep == TutorialUI.LinearTutorialStep.NumSteps ? 2 : 0;
    }

    /// <summary>
    /// Writes the same keys as Store, turning booleans into 1 or 0 to match LoadFromPlayerPrefs.
    /// </summary>
    public void StoreToPlayerPrefs()
    {
        if (GetComponent<BuildVersion>().isExpoBuild)
            return;

        foreach (PlayerParameter parameter in playerParameters)
        {
            PlayerPrefs.SetInt(parameter.name, parameter.value);
        }

        for (int i = 0; i < heroStats.statsValues.Count; i++)
        {
            PlayerPrefs.SetInt("HS." + (HeroStats.StatsNames)i, heroStats.statsValues[i]);
        }

        for (int i = 0; i < heroStats.winCount.Count; i++)
        {
            PlayerPrefs.SetInt("HSW." + (DamageSource)i, heroStats.winCount[i]);
        }

        for (int i = 0; i < heroStats.lossCount.Count; i++)
        {
            PlayerPrefs.SetInt("HSL." + (DamageSource)i, heroStats.lossCount[i]);
        }

        foreach (PlayerCustomizable custom in playerCustomizables)
        {
            PlayerPrefs.SetInt("HC." + custom.name, custom.value);
        }

        foreach (PlayerCustomColors color in playerCustomColors)
        {
            PlayerPrefs.SetInt("HCC." + color.name, color.value);
        }

        foreach (Challenge temp in challenges)
        {
            PlayerPrefs.SetInt("CH.UL." + temp.name, temp.isUnlocked ? 1 : 0);
            PlayerPrefs.SetInt("CH.CP." + temp.name, temp.isCompleted ? 1 : 0);
        }

        for (int i = 0; i < contextualTutorialsStatus.Count; i++)
        {
            PlayerPrefs.SetInt("CTS." + (TutorialUI.ContextualTutorialStep)i, contextualTutorialsStatus[i] ? 1 : 0);
        }

        PlayerPrefs.SetString("Language", LanguageManager.Instance.CurrentlyLoadedCulture.languageCode);

        PlayerPrefs.SetInt("CrosshairType", GameOptions.FindInstance().GetCrosshairTypeAsNumber());
        PlayerPrefs.SetString("CrosshairSize", GameOptions.FindInstance().GetCrosshairSize());
        PlayerPrefs.SetFloat("CrosshairColorR", GameOptions.FindInstance().GetCrosshairColor().r);
        PlayerPrefs.SetFloat("CrosshairColorG", GameOptions.FindInstance().GetCrosshairColor().g);
        PlayerPrefs.SetFloat("CrosshairColorB", GameOptions.FindInstance().GetCrosshairColor().b);
        PlayerPrefs.SetFloat("SoundVolume", GameOptions.FindInstance().userSoundModifier);
        PlayerPrefs.SetFloat("MusicVolume", GameMaster.gm.musicManager.userMusicVolume);

        PlayerPrefs.SetInt("Ink", ink);
        PlayerPrefs.SetInt("ContextualTutorialStep2", GetTutorialStoredValue());

        PlayerPrefs.SetFloat("TotalGameTime", (float)totalGameTime);
        PlayerPrefs.SetInt("DayOfTheYear", DateTime.Today.DayOfYear);


        // Expo
        PlayerPrefs.SetInt("VisualQuality", GameOptions.FindInstance().visualQuality);
        PlayerPrefs.SetInt("InfoShareFlag", (int)FindInstance().statsSharingFlag);

        PlayerPrefs.SetInt("HeroLevel", FindInstance().playerHeroLevel);
        PlayerPrefs.SetInt("ActualSkillPoints", FindInstance().actualSkillPointCounter);

        // Flushes prefs to disk now instead of waiting for the application to quit.
        PlayerPrefs.Save();
    }

    void Update ()
    {
        UpdateCounter++;

        // Clears upgrades, challenges, hero stats, level, skill points and ink in memory.
        // Customization, colours and tutorial flags stay, and nothing is saved until the next
        // Store.
        if (resetValues)
        {
            foreach (PlayerParameter parameter in playerParameters)
            {
                parameter.value = 0;
            }
            foreach (Challenge chal in challenges)
            {
                chal.isCompleted = false;
                chal.isUnlocked = false;
            }
            for (int i = 0; i < heroStats.statsValues.Count; i++)
            {
                heroStats.statsValues[i] = 0;
            }

            for (int i = 0; i < heroStats.winCount.Count; i++)
            {
                heroStats.winCount[i] = 0;
            }

            for (int i = 0; i < heroStats.lossCount.Count; i++)
            {
                heroStats.lossCount[i] = 0;
            }

            playerHeroLevel = 0;
            actualSkillPointCounter = 0;

            ink = 0;
            resetValues = false;
        }

        // Any key, any mouse movement since the last frame, or any horizontal axis input counts as
        // activity and refills five seconds of play-time credit.
        bool hasActivity = Input.anyKey || Input.mousePosition != previousMousePosition || Input.GetAxis("Horizontal") != 0;
        if (hasActivity)
            activityCooldown = 5f;

        activityCooldown -= Time.deltaTime;

        // While time is paused, deltaTime is 0, so unscaled time drains the cooldown instead and
        // idle detection keeps running.
        if(Time.deltaTime == 0)
            activityCooldown -= Time.unscaledDeltaTime;

        // Play time uses scaled deltaTime, so paused time adds nothing. The implicit bool check on
        // sessionData skips a missing or destroyed session.
        if (activityCooldown >= 0 && hasFocus)
        {
            totalGameTime += Time.deltaTime;
            if (sessionData)
                sessionData.sessionTime += Time.deltaTime;
        }


        // Perform attract mode
        if (GetComponent<BuildVersion>().isExpoBuild && activityCooldown < -55f)
        {
            // Reached in expo builds once the cooldown is below -55, that is 5 seconds of credit
            // plus 55 idle seconds, about a minute without input.
            MainMenu menu = UIRoot.Get.transform.GetComponentInChildren<MainMenu>();

            // The reload is skipped while the main menu is already showing its attract mode panel.
            if (menu == null || menu.actualPanel != MainMenu.Panel.AttractMode)
            {
                // Adds a second so the check does not request another reload on the frames before
                // the scene change takes effect.
                activityCooldown += 1f;

                DestroyEverythingAndLoadMainMenu();
            }
        }

        // Stored after the activity check so the next frame compares against this frame's
        // position.
        previousMousePosition = Input.mousePosition;

        UpdateAchievements();
    }

    /// <summary>
    /// Destroys the persistent objects by name and clears the loader flag so the main menu scene
    /// loads them again. Destroy and LoadScene only take effect later, so the ResetPlayer call
    /// afterwards still reaches this GameData and its session.
    /// </summary>
    public static void DestroyEverythingAndLoadMainMenu()
    {
        DestroyIfExists("EventSystem");
        DestroyIfExists("UI");
        DestroyIfExists("W01PrefabReference");
        DestroyIfExists("Main Camera");
        DestroyIfExists("Player_02");
        DestroyIfExists("GamePreferences");
        DestroyIfExists("GM");
        DestroyIfExists("Crosshair");
        DestroyIfExists("MapCanvas");
        DestroyIfExists("DeveloperTools");
        DestroyIfExists("WorldManager");
        DestroyIfExists("GameData");
        DestroyIfExists("LanguageManager");
        DestroyIfExists("PrefabReference");
        DestroyIfExists("SessionData");
        DestroyIfExists("GameOptions");
        CommonElementsLoader.wasPersistentElementsLoaded = false;

        SceneManager.LoadScene("MainMenu", LoadSceneMode.Single);
        FindInstance().sessionData.player.ResetPlayer();
    }

    /// <summary>
    /// GameObject.Find only returns active objects, so an inactive object with the name is left in
    /// place.
    /// </summary>
    static void DestroyIfExists(string name)
    {
        var obj = GameObject.Find(name);
        if (obj)
            Destroy(obj);
    }

    /// <summary>
    /// Runs every frame and awards each achievement at most once per run. The awarded flag is set
    /// before the unlock request and is not saved by Store.
    /// </summary>
    void UpdateAchievements()
    {
        foreach (Achievement achieve in achievements)
        {
            if ((!achieve.awarded) && achieve.canReceive && achieve.conditionMet)
            {
                achieve.awarded = true;
                UnlockAchievementRequest.UnlockAchievement(achieve.name);
                Debug.Log("Awarded achievement " + achieve.name);
            }
        }
    }

    void OnApplicationFocus(bool focusStatus)
    {
        hasFocus = focusStatus;
    }

    /// <summary>
    /// Copies the session's maximum HP into the lifetime stats slot.
    /// </summary>
    public void SetMaxHPInHeroStats()
    {
        heroStats.statsValues[(int)HeroStats.StatsNames.HealthPoints] = sessionData.GetMaxPlayerHP();
    }
    public int CalculateBaseCriticalChance()
    {
        // Worked example: CriticalChance 2 gives 10. Modifiers 0 and 20 at 50% health add 0 and
        // 10, giving 20. ComboCriticalChance 1 with comboShieldCounter 2 adds 6, for 26. Only the
        // first three terms sit inside the int cast.
        int temp = (int)(GetPlayerParameter(PlayerParameterType.CriticalChance).value * 5 + sessionData.inventory.modifiers[(int)Inventory.Modifier.EnemyCritChancePctAdd] +
                    sessionData.inventory.modifiers[(int)Inventory.Modifier.LowHealthCritAdd]*(100 - GameData.FindInstance().sessionData.GetHealthPercent())/100f) +
                          GetPlayerParameter(PlayerParameterType.ComboCriticalChance).value * 3 * sessionData.player.comboShieldCounter;

        // The same value goes into both the lifetime and the session stat blocks.
        heroStats.statsValues[(int)HeroStats.StatsNames.CriticalChancePercent] = temp;
        sessionData.heroStats.statsValues[(int)HeroStats.StatsNames.CriticalChancePercent] = temp;
        return temp;
    }

    public float CalculateBaseCriticalDamage()
    {
        // Base multiplier 2 plus 0.1 per CriticalDamage level plus percent modifiers.
        // CriticalDamage 5, EnemyCritDamagePct 20 and LowHealthCritDamagePct 40 at 50% health give
        // 2 + 0.5 + 0.2 + 0.2, about 2.9.
        float temp = 2 + GetPlayerParameter(PlayerParameterType.CriticalDamage).value * 0.1f +
                    sessionData.inventory.modifiers[(int)Inventory.Modifier.EnemyCritDamagePct] * 0.01f + 
                    sessionData.inventory.modifiers[(int)Inventory.Modifier.LowHealthCritDamagePct] * (100 - GameData.FindInstance().sessionData.GetHealthPercent()) / 100f / 100f;
        // Stored as hundredths, truncated to int, so a 2.9 multiplier shows as about 290.
        heroStats.statsValues[(int)HeroStats.StatsNames.CriticalChanceDamage] = (int)(temp * 100);
        sessionData.heroStats.statsValues[(int)HeroStats.StatsNames.CriticalChanceDamage] = (int)(temp * 100);
        return temp;
    }

    /// <summary>
    /// Returns nothing; it copies the player's grenade capacity from its Granades component into
    /// both stat blocks.
    /// </summary>
    public void GetCarriedGranades()
    {
        heroStats.statsValues[(int)HeroStats.StatsNames.MaxCarriedGrenades] = GameData.FindInstance().sessionData.player.GetComponent<Granades>().GetMaxCarriedGrenades();
        sessionData.heroStats.statsValues[(int)HeroStats.StatsNames.MaxCarriedGrenades] = GameData.FindInstance().sessionData.player.GetComponent<Granades>().GetMaxCarriedGrenades();
    }

    /// <summary>
    /// Sends one PlayerStats event holding each parameter level by name. For each damage source
    /// whose name contains "Boss", it adds a "wins-losses" string such as "3-1".
    /// </summary>
    public void ReportPlayerStats()
    {
        List<string> labels = new List<string>();
        List<object> values = new List<object>();

        foreach (PlayerParameter parameter in playerParameters)
        {
            labels.Add(parameter.name);
            values.Add(parameter.value);
        }

        for (int i = 0; i < heroStats.winCount.Count; i++)
        {
            if (((DamageSource)i).ToString().Contains("Boss"))
            {
                labels.Add(((DamageSource)i).ToString());
                values.Add(heroStats.winCount[i] + "-" + heroStats.lossCount[i]);
            }
        }

        GameMaster.gm.ReportEvent("PlayerStats", labels, values);
    }
    
    /// <summary>
    /// Posts lifetime kill and ink totals to leaderboards. The four record checks then update
    /// session bests, and the first three post the records that improved.
    /// </summary>
    public void GetSessionStats()
    {
        OnlineRequestsModule.Get.AddRequest(new SetLeaderboardRequest("TotalEnemiesKilled", heroStats.statsValues[(int)HeroStats.StatsNames.EnemiesKilled], 0, 
                                                                        Steamworks.ELeaderboardDisplayType.k_ELeaderboardDisplayTypeNumeric, Steamworks.ELeaderboardSortMethod.k_ELeaderboardSortMethodDescending, false));
        OnlineRequestsModule.Get.AddRequest(new SetLeaderboardRequest("TotalInkCollected", heroStats.statsValues[(int)HeroStats.StatsNames.InkCollected], 0, 
                                                                        Steamworks.ELeaderboardDisplayType.k_ELeaderboardDisplayTypeNumeric, Steamworks.ELeaderboardSortMethod.k_ELeaderboardSortMethodDescending, false));
        BestEnemiesKilled();
        BestInkCollected();
        BestCombo();
        BestDPS();
    }

    /// <summary>
    /// Updates the saved maximum and posts a session leaderboard entry only when the session beat
    /// it strictly; a tie returns false. BestInkCollected follows the same pattern.
    /// </summary>
    public bool BestEnemiesKilled()
    {
        if (sessionData.heroStats.statsValues[(int)HeroStats.StatsNames.EnemiesKilled] > heroStats.statsValues[(int)HeroStats.StatsNames.MaxEnemiesKilled])
        {
            heroStats.statsValues[(int)HeroStats.StatsNames.MaxEnemiesKilled] = sessionData.heroStats.statsValues[(int)HeroStats.StatsNames.EnemiesKilled];
            OnlineRequestsModule.Get.AddRequest(new SetLeaderboardRequest("EnemiesKilledSession", sessionData.heroStats.statsValues[(int)HeroStats.StatsNames.EnemiesKilled], 0, 
                                                                            Steamworks.ELeaderboardDisplayType.k_ELeaderboardDisplayTypeNumeric, Steamworks.ELeaderboardSortMethod.k_ELeaderboardSortMethodDescending, false));
            return true;
        }

        return false;
    }

    public bool BestInkCollected()
    {
        if (sessionData.heroStats.statsValues[(int)HeroStats.StatsNames.InkCollected] > heroStats.statsValues[(int)HeroStats.StatsNames.MaxInkCollected])
        {
            heroStats.statsValues[(int)HeroStats.StatsNames.MaxInkCollected] = sessionData.heroStats.statsValues[(int)HeroStats.StatsNames.InkCollected];
            OnlineRequestsModule.Get.AddRequest(new SetLeaderboardRequest("InkPerSession", sessionData.heroStats.statsValues[(int)HeroStats.StatsNames.InkCollected], 0, 
                                                                            Steamworks.ELeaderboardDisplayType.k_ELeaderboardDisplayTypeNumeric, Steamworks.ELeaderboardSortMethod.k_ELeaderboardSortMethodDescending, false));
            return true;
        }

        return false;
    }

    public bool BestCombo()
    {
        // Same pattern, but the record is written through HeroStats.IncrementStat rather than
        // assigned directly.
        if (sessionData.heroStats.GetMaxCombo() > heroStats.statsValues[(int)HeroStats.StatsNames.MaxCombo])
        {
            HeroStats.IncrementStat(HeroStats.StatsNames.MaxCombo, sessionData.heroStats.GetMaxCombo(), true);
            OnlineRequestsModule.Get.AddRequest(new SetLeaderboardRequest("HighestCombo", sessionData.heroStats.GetMaxCombo(), 0, 
                                                                            Steamworks.ELeaderboardDisplayType.k_ELeaderboardDisplayTypeNumeric, Steamworks.ELeaderboardSortMethod.k_ELeaderboardSortMethodDescending, false));
            return true;
        }

        return false;
    }

    public bool BestDPS()
    {
        // Session damage per second: 1200 damage over 60 seconds gives 20, saved rounded. No
        // leaderboard entry is posted for it.
        float currentDPS = sessionData.heroStats.statsValues[(int)HeroStats.StatsNames.DamageDealt] / sessionData.sessionTime;
        if (currentDPS > heroStats.statsValues[(int)HeroStats.StatsNames.DPS_MAX])
        {
            heroStats.statsValues[(int)HeroStats.StatsNames.DPS_MAX] = Mathf.RoundToInt(currentDPS);
            return true;
        }

        return false;
    }

    public bool CheckLevelUp()
    {
        // True when the ink held covers the cost of the current level; no ink is spent here.
        return (ink >= heroLevelCostList[playerHeroLevel]);
    }

    public int CalculateLevelsGain()
    {
        int result = 0;

        // Walks the cost list from the current level, subtracting each cost from a copy of ink.
        // With 250 ink and costs 100 then 200, it gains 1 level with 150 left over.
        for(int inkCounter = ink; inkCounter >= heroLevelCostList[playerHeroLevel + result]; inkCounter -= heroLevelCostList[playerHeroLevel + result], result++);
        
        return result;
    }

    public void CheckInitializeHeroLevel()
    {
        // Only a zero level is rebuilt, as the sum of the upgrade costs each parameter paid from
        // level 0 up to its value. A parameter at 3 with default costs adds 1 + 2 + 3 = 6. A saved
        // non-zero level is kept as is.
        if (playerHeroLevel == 0)
        {
            foreach (PlayerParameter parameter in playerParameters)
            {
                for (int i = 0; i < parameter.value; i++)
                    playerHeroLevel += parameter.GetUpgradeCost(i);
            }
        }
    }
}
