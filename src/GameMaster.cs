/*
 * Keeps one persistent game controller that survives scene loads and is reachable through the
 * static gm field. It ties together player death, session reporting, pausing and the choice of
 * starting room. Awake caches sibling components and scene objects, then either loads a random
 * starting room when running in CommonElements or sets up the player's name and hash. KillPlayer
 * runs the death sequence, stores progress, schedules the game-over panel through RestartGame and
 * sends a session report, which ReportSession builds as parallel name and value lists and
 * ReportEvent posts to analyticsAddress. UnPause restores the time scale that Pause saved, so the
 * two are meant to be called as a pair.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using System;
using System.Net;
using System.Collections.Specialized;
using UnityEngine.SceneManagement;

public class GameMaster : MonoBehaviour 
{
    /// <summary>
    /// Set in Awake to the instance that persists across scenes; other classes reach the controller
    /// through it, and KillPlayer reads its own fields through it as well.
    /// </summary>
    public static GameMaster gm;
    public static bool loadingAllLevels = true;

    #region Public fields
    [HideInInspector]
    public float enemiesGlobalShootingFrequency
    {
        // Inverse of the difficulty: a difficulty of 2.0 gives a frequency of 0.5, and the default
        // 1.0 gives 1.0.
        get { return 1.0f / enemiesGlobalShootingDifficulty; }
    }
    public Transform actualCheckpoint;
    public ParticleSystem fxSpawnPlayer;
    public string currentSceneName;
    public string playerName = "Player";
    /// <summary>
    /// Filled in Awake from the machine name, except on the CommonElements path, and sent instead
    /// of playerName when stats are shared anonymously.
    /// </summary>
    public string playerHash = string.Empty;
    public float enemiesGlobalShootingDifficulty = 1.0f;
    public float enemiesGlobalHealth = 1.0f;
    public float enemiesGlobalDamage = 1.0f;
    public GameObject polynavPrefab;
    public string analyticsAddress = "http://analytics.example/_analytics/event.php5";
    #endregion
    #region Private variables
    internal MusicManager musicManager = null;
    public PlatformerCharacter2D character;
    private Animator animPlayer;
    public static CameraController mainCamera;
    private TimeManager timeManager;
    public ComboSystem comboSystem;

    /// <summary>
    /// These three are read from the current checkpoint by GetDataFromCheckpoint.
    /// </summary>
    private Transform spawnPoint;
    private Transform cameraPoint;
    private float fov;

    private List<UnityEngine.Object> pausedObjects = new List<UnityEngine.Object>();

    [HideInInspector]
    public GuiCamera guiCamera = null;
    public InGameUI inGameUi = null;

    private Transform uiRoot;

    #endregion
    #region Awake and Initialization
    void Awake ()
    {
        // Marks the object as persistent first, so the cached references and the static gm survive
        // the scene load that LoadInitialLevel triggers.
        DontDestroyOnLoad(gameObject);
        gm = this;

        musicManager = GetComponent<MusicManager>();
        // Each of these lookups assumes the tagged or named object exists; a missing one makes the
        // GetComponent call throw.
        mainCamera = GameObject.FindWithTag("MainCamera").GetComponent<CameraController>();
        timeManager = transform.GetComponent<TimeManager>();
        comboSystem = GetComponent<ComboSystem>();
        guiCamera = GameObject.Find("GuiCamera").GetComponent<GuiCamera>();
        character = UnityEngine.Object.FindObjectOfType<PlatformerCharacter2D>();

        // When the game starts from CommonElements, this picks and loads a starting room. The
        // identity setup in the else branch does not run on that path; the online requests start on both.
        if (Application.loadedLevelName.Equals("CommonElements"))
        {
            LoadInitialLevel();
        }
        else
        {
            // If no World instance is registered, the World in the scene is found and its Awake is
            // called directly, ahead of Unity's own call.
            if (!World.FindInstance())
            {
                FindObjectOfType<World>().Awake();
            }
            // Concatenates the machine name with itself and keeps the string hash as text, giving
            // an identifier that does not contain the name itself.
            playerHash = (System.Environment.MachineName + System.Environment.MachineName).GetHashCode().ToString();
            if (SteamManager.Initialized)
            {
                playerName = Steamworks.SteamFriends.GetPersonaName();
            }
            else
            {
                // Without an initialized SteamManager, the hash doubles as the display name.
                playerName = playerHash;
                //If there's no Steam connection and it's a Steam build, then close the game, because it will lost all progress...
                if (GameData.FindInstance().GetComponent<BuildVersion>().isStandaloneBuild == false)
                {
                    Application.Quit();
                }
            }
            // Expo builds replace whichever name was chosen above with a random one.
            if (GameData.FindInstance().GetComponent<BuildVersion>().isExpoBuild)
            {
                RandomizeName();
            }
            Debug.Log(playerName);
        }
        OnlineRequestsModule onlineRequestsModule = new OnlineRequestsModule();
    }

    public void RandomizeName()
    {
        string[] s = { "Alpha", "Beta", "Gamma", "Delta", "Epsilon", "Zeta", "Theta", "Iota", "Kappa", "Lambda", "Sigma", "Tau", "Omega" };
        // Two random entries, which may be the same, followed by a number from 0 to 999, because
        // the integer Range excludes its upper bound; for example SigmaTau417.
        playerName = s[UnityEngine.Random.Range(0, s.Length)] + s[UnityEngine.Random.Range(0, s.Length)] + UnityEngine.Random.Range(0, 1000);
    }

    /// <summary>
    /// Starts the level configuration, finding the in-game UI and setting up the world.
    /// </summary>
    public void LevelStart()
    {
        // Requires an object named UI with an InGameUI below it; KillPlayer and GameOptions later
        // read inGameUi.
        inGameUi = GameObject.Find("UI").GetComponentInChildren<InGameUI>();
        World.FindInstance().SetupLevel();
        currentSceneName = Application.loadedLevelName;
        Debug.Log("Entering level " + currentSceneName);
    }

    #endregion

    /// <summary>
    /// Runs the death sequence for the given player body, while the effects, stats and UI go
    /// through the character cached in Awake and the shared session data; it ends by storing
    /// progress, then sending the session report and the player stats.
    /// </summary>
    public void KillPlayer(PlatformerCharacter2D player)
    {
        gm.musicManager.bossFightStatus = MusicManager.BossFightStatus.None;
        // Counted before ReportSession, so the reported total deaths already include this death.
        GameData.FindInstance().heroStats.statsValues[ (int) HeroStats.StatsNames.PlayerDeaths]++;
        mainCamera.GetComponent<CameraShake>().DoShake(0.3f);
        gm.inGameUi.GuiShake(2.0f);
        gm.comboSystem.ResetCombo();
        character.fxPlayerDead.Play();
        character.PlayAudioDeath();
        gm.animPlayer = GameData.FindInstance().sessionData.player.Animator;
        gm.animPlayer.SetBool("Dead", true);
        gm.timeManager.SetDamageTime(0.5f, 10.0f);
        // Launches the body upward with velocity 9000 × fixedDeltaTime × LegacyForceMultiplier ÷
        // mass; with a 0.02 s step, a multiplier of 1 and a mass of 1 that is 180 units per
        // second, and a heavier body rises more slowly.
        player.GetComponent<Rigidbody2D>().velocity = new Vector2(0, 9000f) * Time.fixedDeltaTime * TimeManager.LegacyForceMultiplier / player.GetComponent<Rigidbody2D>().mass;
        // The collider is disabled after the launch, so the body no longer collides with the
        // level.
        player.GetComponent<Collider2D>().enabled = false;
        character.isInControl = false;
        character.isDashing = false;
        character.isDead = true;

        // Spawns the death explosion only when the inventory holds at least one
        // OnPlayerDeadExplosion modifier.
        if (GameData.FindInstance().sessionData.inventory.modifiers[(int)Inventory.Modifier.OnPlayerDeadExplosion] > 0)
        {
            Instantiate(PrefabReference.GetInstance().GetPrefab("PlayerExplosionPrefab"), player.transform.position, Quaternion.identity);
        }

        character.GetComponent<PlayerWeaponController>().isShooting = false;
        gm.animPlayer.SetBool("Crouch", false);
        // Sets the DashAdd child's material to fully transparent white; the child must exist or
        // this throws.
        player.transform.FindChild("DashAdd").GetComponent<Renderer>().material.color = new Color(1, 1, 1, 0);
        // Started on gm so the coroutine runs on the persistent controller; the game-over panel
        // appears one second later.
        gm.StartCoroutine(gm.RestartGame());
        GameData.FindInstance().Store();
        ReportSession("PlayerDied");
        GameData.FindInstance().ReportPlayerStats();
    }

    /// <summary>
    /// Reports the session statistics as an event.
    /// </summary>
    public void ReportSession(string source)
    {
        //Add session...
        List<string> names = new List<string>();
        List<object> values = new List<object>();

        // Names and values are added in matching pairs, and ReportEvent joins them by index, so
        // both lists must keep the same length and order.
        names.Add("Level"); values.Add(Application.loadedLevelName);
        names.Add("Total time"); values.Add((int)GameData.FindInstance().totalGameTime);
        names.Add("Session time"); values.Add((int)GameData.FindInstance().sessionData.sessionTime);
        names.Add("Total deaths"); values.Add(GameData.FindInstance().heroStats.statsValues[(int)HeroStats.StatsNames.PlayerDeaths]);
        names.Add("Total skill points used"); values.Add(GameData.FindInstance().heroStats.statsValues[(int)HeroStats.StatsNames.SkillPointsSpent]);
        names.Add("Skill points used"); values.Add(GameData.FindInstance().sessionData.heroStats.statsValues[(int)HeroStats.StatsNames.SkillPointsSpent]);
        names.Add("Ink items"); values.Add(GameData.FindInstance().sessionData.heroStats.statsValues[(int)HeroStats.StatsNames.InkItems]);
        names.Add("Levels visited"); values.Add(GameData.FindInstance().sessionData.heroStats.statsValues[(int)HeroStats.StatsNames.LevelsVisited]);
        // Assumes the character has a recorded killer; its source is sent as text.
        names.Add("Killer"); values.Add(character.killer.source.ToString());
        names.Add("Hero Level"); values.Add(GameData.FindInstance().playerHeroLevel);
        names.Add("Level increase"); values.Add(GameData.FindInstance().CalculateLevelsGain());
        names.Add("Ink collected"); values.Add(GameData.FindInstance().sessionData.heroStats.statsValues[(int)HeroStats.StatsNames.InkCollected]);
        names.Add("Ink dropped"); values.Add(GameData.FindInstance().sessionData.heroStats.statsValues[(int)HeroStats.StatsNames.CurrentInk]);
        names.Add("Pages completed"); values.Add(GameData.FindInstance().sessionData.heroStats.statsValues[(int)HeroStats.StatsNames.Stories]);
        names.Add("Grenades used"); values.Add(GameData.FindInstance().sessionData.heroStats.statsValues[(int)HeroStats.StatsNames.GrenadesUsed]);
        names.Add("Superpower used"); values.Add(GameData.FindInstance().sessionData.heroStats.statsValues[(int)HeroStats.StatsNames.SuperpowerUsed]);
        names.Add("Max combo"); values.Add(GameData.FindInstance().sessionData.heroStats.statsValues[(int)HeroStats.StatsNames.MaxCombo]);
        names.Add("Damage dealt"); values.Add(GameData.FindInstance().sessionData.heroStats.statsValues[(int)HeroStats.StatsNames.DamageDealt]);
        // Rates divide session counters by session seconds: 1200 damage in a 60-second session
        // reports 20 DPS.
        names.Add("DPS"); values.Add(GameData.FindInstance().sessionData.heroStats.statsValues[(int)HeroStats.StatsNames.DamageDealt]/GameData.FindInstance().sessionData.sessionTime);
        names.Add("Enemies killed"); values.Add(GameData.FindInstance().sessionData.heroStats.statsValues[(int)HeroStats.StatsNames.EnemiesKilled]);
        names.Add("Bosses killed"); values.Add(GameData.FindInstance().sessionData.heroStats.statsValues[(int)HeroStats.StatsNames.BossesKilled]);
        names.Add("Dashes per s"); values.Add(GameData.FindInstance().sessionData.heroStats.statsValues[(int)HeroStats.StatsNames.DashesUsed] / GameData.FindInstance().sessionData.sessionTime);
        names.Add("Stomps per s"); values.Add(GameData.FindInstance().sessionData.heroStats.statsValues[(int)HeroStats.StatsNames.StompsUsed] / GameData.FindInstance().sessionData.sessionTime);
        // Scaled to a per-minute rate: 30 stomp kills over 600 seconds report 30 / 600 × 60 = 3.
        names.Add("Stomp kills per m"); values.Add(GameData.FindInstance().sessionData.heroStats.statsValues[(int)HeroStats.StatsNames.StompKills] / GameData.FindInstance().sessionData.sessionTime * 60f);
        names.Add("Area skipped"); values.Add(GameData.FindInstance().sessionData.heroStats.statsValues[(int)HeroStats.StatsNames.AreaSkipped]);
        names.Add("Health orbs regen"); values.Add(GameData.FindInstance().sessionData.heroStats.statsValues[(int)HeroStats.StatsNames.HealthOrbsRegen]);
        names.Add("Items absorbed"); values.Add(GameData.FindInstance().sessionData.heroStats.statsValues[(int)HeroStats.StatsNames.ItemsAbsorbed]);
        names.Add("Combo breaks damage"); values.Add(GameData.FindInstance().sessionData.heroStats.statsValues[(int)HeroStats.StatsNames.ComboBreakDamage]);
        names.Add("Combo breaks timeout"); values.Add(GameData.FindInstance().sessionData.heroStats.statsValues[(int)HeroStats.StatsNames.ComboBreakTimeout]);
        names.Add("Player health"); values.Add(GameData.FindInstance().sessionData.GetActualPlayerHP());
        names.Add("Max health"); values.Add(GameData.FindInstance().sessionData.GetMaxPlayerHP());
        names.Add("Is using pad"); values.Add(GameOptions.FindInstance().isUsingPad);
        // Average updates per real second since startup; the added second keeps the divisor above
        // zero at launch, so 6000 updates at 99 s report 60.
        names.Add("FPS"); values.Add(GameData.FindInstance().UpdateCounter / (Time.realtimeSinceStartup + 1.0f));

        Dictionary<string, object> namesAndValues = new Dictionary<string, object>();
        for (int i = 0; i < Math.Min(10, names.Count); i++)
        {
            namesAndValues[names[i]] = values[i];
        }

        ReportEvent(source, names, values);
    }

    /// <summary>
    /// Reports the event to the webserver.
    /// </summary>
    /// <param name="eventName">Name of the event.</param>
    /// <param name="values">Values.</param>

    public void ReportEvent(string eventName, List<string> names, List<object> values)
    {

        // Nothing is sent, and no WebClient is created, when the player opted out of stat sharing.
        if (GameData.FindInstance().statsSharingFlag == GameData.StatsSharingFlag.NotSharing)
        {
            return;
        }
        using (WebClient client = new WebClient())
        {
            try
            {
                NameValueCollection postData = new NameValueCollection();
                // Anonymous sharing sends the machine hash; any other sharing setting sends the
                // display name.
                postData["username"] = GameData.FindInstance().statsSharingFlag == GameData.StatsSharingFlag.SharingAnonymous || GameData.FindInstance().statsSharingFlag == GameData.StatsSharingFlag.NotSharing ? playerHash : playerName;
                // The build name is tagged with #S when SteamManager is initialized and with #P
                // otherwise.
                postData["version"] = GameData.FindInstance().GetComponent<BuildVersion>().buildName + (SteamManager.Initialized ? "#S" : "#P");
                postData["eventname"] = eventName;
                string valuesString = string.Empty;
                // Flattens the pairs into name;value;name;value with no trailing separator: names
                // Level and FPS with values Room and 60 give Level;Room;FPS;60. The loop follows
                // values.Count, so names needs at least as many entries.
                for (int i = 0; i < values.Count; i++)
                {
                    valuesString += names[i] + ';';
                    valuesString += values[i];
                    if (i != values.Count - 1)
                    {
                        valuesString += ';';
                    }
                }
                postData["parameters"] = valuesString;
                // The upload is only started and the method returns without waiting; exceptions
                // raised while setting it up are caught and dropped, so reporting failures do not
                // reach the caller.
                client.UploadValuesAsync(new Uri(analyticsAddress), "POST", postData);
            }
            catch (Exception)
            {
            }
        }
    }
    #region Checkpoint methods
    /// <summary>
    /// Gets the camera fov and the spawn and camera points from the current checkpoint to apply when the player respawns.
    /// </summary>
    private void GetDataFromCheckpoint()
    {
        // Needs a Checkpoint component on actualCheckpoint and children named spawnPoint and
        // cameraPoint; FindChild gives null for a missing child.
        gm.fov = gm.actualCheckpoint.gameObject.GetComponent<Checkpoint>().cameraFov;

        gm.spawnPoint = gm.actualCheckpoint.FindChild("spawnPoint");
        gm.cameraPoint = gm.actualCheckpoint.FindChild("cameraPoint");
    }
    #endregion

    /// <summary>
    /// Shows the game over panel after a short delay.
    /// </summary>
    public IEnumerator RestartGame()
    {
        // WaitForSeconds counts scaled time, so a lowered Time.timeScale stretches this delay and
        // a zero scale holds it.
        yield return new WaitForSeconds(1.0f);
        // Searches the hierarchy under the object named UI for the GameOverPanel and activates it.
        CommonTools.GetComponentInHierarchy<GameOverPanel>(GameObject.Find("UI").transform).gameObject.SetActive(true);
    }
    private float tempTimeScale;
    #region Pause and Resume
    public void Pause(GameObject notPausedGameObject)
    {

        // The TimeManager is disabled first so its updates stop, then the current scale is saved
        // for UnPause before it is frozen at zero.
        timeManager.enabled = false;
        tempTimeScale = Time.timeScale;

        // The player loses control and its velocity is zeroed, so it does not resume its old
        // motion after unpausing.
        GameData.FindInstance().sessionData.player.isInControl = false;
        GameData.FindInstance().sessionData.player.thisRigidbody.velocity = Vector2.zero;
        Time.timeScale = 0.0f;
    }

    public void UnPause()
    {
        // Skipped outside play mode and when no player exists, which leaves the time scale and the
        // TimeManager as they are.
        if (!Application.isPlaying)
        {
            return;
        }
        if (GameData.FindInstance() == null || GameData.FindInstance().sessionData == null || GameData.FindInstance().sessionData.player == null)
        {
            return;
        }
        GameData.FindInstance().sessionData.player.isInControl = true;
        // Restores the scale saved by Pause; a saved zero, as when Pause runs twice in a row,
        // falls back to 1 so the game is not left frozen.
        Time.timeScale = tempTimeScale != 0.0f ? tempTimeScale : 1.0f;
        timeManager.enabled = true;
    }
    #endregion
    /// <summary>
    /// The tutorial always starts in one fixed room; otherwise one of five starting rooms for world
    /// 0 or 1 is drawn at random.
    /// </summary>
    public static string ChooseInitialLevel()
    {
        if (World.FindInstance().isTutorial)
        {
            return "W01_Room_11_00_02";
        }
        List<string> rooms = new List<string>();
        if (World.FindInstance().worldIndex == 0)
        {
            rooms.Add("W01_Room_11_00_01");
            rooms.Add("W01_Room_11_00_02");
            rooms.Add("W01_Room_11_00_03");
            rooms.Add("W01_Room_11_00_04");
            rooms.Add("W01_Room_11_00_05");
        }

        if (World.FindInstance().worldIndex == 1)
        {
            rooms.Add("W02_Room_11_00_01");
            rooms.Add("W02_Room_11_00_02");
            rooms.Add("W02_Room_11_00_03");
            rooms.Add("W02_Room_11_00_04");
            rooms.Add("W02_Room_11_00_05");
        }

        // The integer Range excludes its upper bound, so indices 0 to 4 are drawn; for any other
        // world index the list is empty and indexing it throws.
        return rooms[UnityEngine.Random.Range(0, rooms.Count)];
    }

    public static void LoadInitialLevel()
    {
        // The chosen name is stored in WorldGenerator before loading; Single mode replaces the
        // open scenes, and this controller survives through DontDestroyOnLoad.
        WorldGenerator.initialLevel = ChooseInitialLevel();
        SceneManager.LoadScene(WorldGenerator.initialLevel, LoadSceneMode.Single);
    }
}
