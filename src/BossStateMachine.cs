/*
 * Base component for bosses. On Start it finds the player and its own components, shows the boss
 * UI panel and adds RoomClosing if absent. It hides the reward package, first attaching the boss's
 * item if this boss type has never been beaten, then places the player and records the start time.
 * Each Update advances a lifetime, derives rageFactor from elapsed time and healthFactor from lost
 * health, and keeps the music stage in step with health; subclass states read both factors to
 * shorten pauses and speed up attacks. OnDestroyCustom closes the fight by recording the flawless
 * result and stats, checking two achievements, reactivating the package later and showing the
 * victory UI.
 */
using UnityEngine;

public class BossStateMachine : StateMachineComponent, IOnDestroy
{
    protected Animator animator;
    /// <summary>
    /// Degrees per second passed to RotateTowards in HeadRotation and HeadRotationToStartPosition.
    /// </summary>
    public int headRotatationSpeed = 100;
    [HideInInspector]
    public DamageableObjectEnemy damageableObject;
    public GameObject head;
    protected PlatformerCharacter2D player;

    // These are in seconds
    public float maxRageTimer = 60f;
    /// <summary>
    /// Seconds the fight has run; while health stays above 90% it is held at 1 s or less, so rage
    /// builds only once the boss has been hurt.
    /// </summary>
    protected float lifeTime;

    /// <summary>
    /// Ranges from 0 to 0.7 (0 to 0.5 in expo builds) before the trailer and challenge multipliers,
    /// and reaches its cap after maxRageTimer seconds.
    /// </summary>
    protected float rageFactor;
    /// <summary>
    /// Lost health fraction times the same cap as rageFactor.
    /// </summary>
    internal float healthFactor;
    public Sprite interfaceImage;
    [HideInInspector]
    public Package package;
    /// <summary>
    /// Makes PlacePlayer act once, whether it is first called from Start or from the first Update.
    /// </summary>
    private bool playerPositionSet;
    protected bool isMainBoss;
    public GameObject associatedItem;
    private double bossFightStartTime;
    public bool flawlessVictory;

    [HideInInspector]
    public bool hasBeenChallenged;

    [HideInInspector]
    public GameObject bossUI;
    /// <summary>
    /// The player's dead flag from the previous frame; the music stage updates only if the player
    /// was alive then as well.
    /// </summary>
    private bool wasPlayerDead;

	// Use this for initialization
	protected override void Start () {
        base.Start();

        player = GameData.FindInstance().sessionData.player;
        animator = GetComponentInChildren<Animator>();

        damageableObject = GetComponent<DamageableObjectEnemy>();
        damageableObject.initialHealth = damageableObject.Health;

        // Boss UI
        if (!isMainBoss) {
            bossUI = UIRoot.Get.transform.FindChild("BossFight").gameObject;
        }
        else {
            bossUI = UIRoot.Get.transform.FindChild("Cutscene_BossFight").gameObject;
        }
        bossUI.GetComponentInChildren<Animator>(true).enabled = true;
        bossUI.SetActive(true);
        bossUI.GetComponent<BossUI>().DisplayBoss(
            damageableObject.damageInfo,
            interfaceImage,
            damageableObject.enemyName
        );

        // For now, all of them are "closeable"
        if (!GetComponent<RoomClosing>()) {
            gameObject.AddComponent<RoomClosing>();
        }

        // Add package reference
        package = CommonTools.FindObjectOfTypeInScene<Package>();
        // When the scene has a package, it is hidden for the fight. If winCount for this boss's
        // damage source is zero and an item is assigned, an inactive copy of that item is parented
        // under the package first.
        if (package) {
			// If destroyed for the first time drop item
			if (GameData.FindInstance().heroStats.winCount[(int)damageableObject.damageInfo.source] == 0 && associatedItem) {
 				GameObject droppedItem = (GameObject)Instantiate(associatedItem);
				droppedItem.transform.SetParent(package.transform);
				droppedItem.SetActive(false);
			}

            // Deactivate package
            package.gameObject.SetActive(false);
        }

        PlacePlayer();

        // OnDestroyCustom compares against this start time for the fast-kill achievement.
        bossFightStartTime = GameData.FindInstance().totalGameTime;

        CameraController.cameraDistance = 10;
    }

	// Update is called once per frame
	public override void Update () {
        base.Update();

        // Enable player placement
        if (lifeTime == 0) {
            // True only on the first Update, because lifeTime is incremented right after this
            // check.
            PlacePlayer();
        }

        // Calculate rage
        lifeTime += Time.deltaTime;
        // With maxRageTimer 60, after 30 s rageFactor is 0.5 × 0.7 = 0.35 (0.25 in an expo build),
        // and it stays capped at 0.7 from 60 s on.
        rageFactor = Mathf.Clamp01(lifeTime/maxRageTimer) * (0.7f - (GameData.FindInstance().BuildVersion.isExpoBuild ? 0.2f : 0f));

        // If over 90%, 
        if (damageableObject.getHealthPercentage() > 0.9f) {
            // Above 90% health, rage is zeroed and lifeTime is clamped to 1 s, so the rage clock
            // effectively starts once health first drops to 90%.
            rageFactor = 0f;
            lifeTime = Mathf.Min(lifeTime, 1f);
        }
        // Example: 40% health left gives 0.6 × 0.7 = 0.42.
        healthFactor = (1f - damageableObject.getHealthPercentage()) * (0.7f - (GameData.FindInstance().BuildVersion.isExpoBuild ? 0.2f : 0f));

        if (GameData.FindInstance().BuildVersion.isTrailerBuild) {
            // Trailer builds scale both factors by 1.8, raising each cap to 1.26.
            rageFactor *= 1.8f;
            healthFactor *= 1.8f;
        }

        if(hasBeenChallenged)
        {
            // The challenge modifiers from BossUI apply after all other scaling.
            rageFactor *= bossUI.GetComponent<BossUI>().challengeRageFactorModifier;
            healthFactor *= bossUI.GetComponent<BossUI>().challengeHealthFactorModifier;
        }

		// The stage changes only while the game is unpaused, the boss has health and the player is
		// alive this frame and was alive last frame; it is Stage1 at 40% health or more and Stage2
		// below that.
		if(Time.timeScale != 0 && damageableObject.Health > 0 && !GameData.FindInstance().sessionData.player.isDead && wasPlayerDead == false)
			GameMaster.gm.musicManager.bossFightStatus = (damageableObject.getHealthPercentage() >= 0.40f)?MusicManager.BossFightStatus.Stage1:MusicManager.BossFightStatus.Stage2;
        wasPlayerDead = GameData.FindInstance().sessionData.player.isDead;

    }

    void PlacePlayer() {
        if (!playerPositionSet) {
            World.FindInstance().PlacePlayerAtSpawnPoint();
            playerPositionSet = true;
        }
    }

    /// <summary>
    /// Normally from 0 to 1.4; the trailer multiplier raises the maximum to 2.52 before challenge
    /// modifiers.
    /// </summary>
    public float GetDangerFactor() {
        return rageFactor + healthFactor;
    }

    /// <summary>
    /// Common function used by bosses to rotate their head.
    /// Used in Update(), unless otherwise overwritten.
    /// </summary>
    public virtual void HeadRotation() {
        Vector3 toPlayer = GameData.FindInstance().sessionData.player.transform.position - head.transform.position;
        float za = Mathf.Atan2(toPlayer.y, toPlayer.x);
        za *= Mathf.Rad2Deg;
        // za is in degrees from −180 to 180. Between −50° and 90° the head eases toward a fixed
        // 40°, and above 90° or below −125° toward −35°. Only in the remaining band does it follow
        // the player at za + 90°.
        if (za > -50f && za < 40 + 50) {
            head.transform.rotation = Quaternion.RotateTowards(head.transform.rotation, Quaternion.AngleAxis(40 + 0, Vector3.forward), headRotatationSpeed * Time.deltaTime);
        }
        else if (za > 40 + 50 || za < -125f) {
            head.transform.rotation = Quaternion.RotateTowards(head.transform.rotation, Quaternion.AngleAxis(-35, Vector3.forward), headRotatationSpeed * Time.deltaTime);
        }
        else {
            head.transform.rotation = Quaternion.RotateTowards(head.transform.rotation, Quaternion.AngleAxis(za + 90, Vector3.forward), headRotatationSpeed * Time.deltaTime);
        }
    }

    public virtual void HeadRotationToStartPosition() {
        // Eases back to no rotation at the same turn rate.
        head.transform.rotation = Quaternion.RotateTowards(head.transform.rotation, Quaternion.identity, headRotatationSpeed * Time.deltaTime);
    }

    public virtual void OnDestroyCustom()
    {
        // Stage3 music and camera distance 6 replace the values set during the fight.
        GameMaster.gm.musicManager.bossFightStatus = MusicManager.BossFightStatus.Stage3;

        CameraController.cameraDistance = 6;

        // playerHitOnBossLevel decides flawlessness and is cleared afterwards so the next boss
        // level starts unhit.
        if(!player.playerHitOnBossLevel)
        {
            flawlessVictory = true;
            HeroStats.IncrementStat(HeroStats.StatsNames.FlawlessVictories, 1);
        }
        else
        {
            flawlessVictory = false;
            player.playerHitOnBossLevel = false;
        }

        // World
        World.FindInstance().currentLevel.chosenBoss = DamageSource.NotSet;

        // Stats
        HeroStats.IncrementStat(HeroStats.StatsNames.BossesKilled, 1);
        

        // achievements[0] is met when the current combo exceeds its required value, and
        // achievements[1] when the fight took less than its required value in totalGameTime units.
        if (GameMaster.gm.comboSystem.actualCombo > GameData.FindInstance().achievements[0].requiredValue)
        {
            GameData.FindInstance().achievements[0].conditionMet = true;
        }

        if (GameData.FindInstance().totalGameTime - bossFightStartTime < GameData.FindInstance().achievements[1].requiredValue)
        {
            GameData.FindInstance().achievements[1].conditionMet = true;
        }

        // The package becomes a golden reward and is reactivated 2 s later by an ObjectActivator
        // with autoDestroy set, while the combo system is paused.
        if (package) {
            package.isShop = false;
            package.isGolden = true;
            package.SetProperGraphics();
            package.flawlessVictory = flawlessVictory;

            GameObject packageActivatorObject = new GameObject("PackageActivator");
            ObjectActivator packageActivator = packageActivatorObject.AddComponent<ObjectActivator>();
            packageActivator.activatedObject = package.gameObject;
            packageActivator.delay = 2f;
            packageActivator.autoDestroy = true;

            GameMaster.gm.comboSystem.isPaused = true;
        }

        // Main boss levels show a delayed victory UI; other levels show the boss victory UI at
        // once, with the flawless and challenge flags.
        if(World.FindInstance().currentLevel.isMainBossLevel)
            // Displays victory after disappearing
            GameMaster.gm.inGameUi.StartCoroutine(GameMaster.gm.inGameUi.DelayedVictoryUI(2f, gameObject));
        else
            GameplayTools.DisplayBossVictoryUI(gameObject, flawlessVictory, hasBeenChallenged);
    }

    void OnDestroy() {
    }
     

}
