/*
 * Builds the room start for player tests and drives the hero through input and frames. PlayerRig
 * redirects Console into its log, saves prefs, starts the program and, when the "UIElements" scene
 * loads, gathers the start's components before their Start so that beforeStart can change them.
 * Tests then set Input axes and buttons, step StandIn.RunFrames, and read velocity, stats,
 * modifiers and health from the session. Because physics is not simulated, airborne and landing
 * states are made by moving the body directly. Most tests end with AssertNoErrors, which fails on
 * any "Error:" in the log; the last tests use StartRoom without the rig.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Xunit;
using Powers = PlatformerCharacter2D.Powers;

// The player in the start's first room (the room start, as StartRoom): the rig finds the start's
// objects. beforeStart runs once they are made, before their Start. Saved prefs and the system
// language set before Build hold for the start. Errors the stand-in logs are collected in log.
public class PlayerRig
{
    public GameData gameData;
    public SessionData session;
    public GameMaster gm;
    public TimeManager timeManager;
    public ComboSystem combo;
    public World world;
    public InGameUI ui;
    public GuiCamera guiCamera;
    public PlatformerCharacter2D player;
    public Platformer2DUserControl control;
    public Rigidbody2D body;
    public GameObject uiRoot;
    // Where the start placed the player: on the room's floor.
    public Vector3 spawn;
    /// <summary>
    /// Console output is redirected here from the start of Build, so every message logged during
    /// startup is captured.
    /// </summary>
    public readonly StringWriter log = new GameLog();

    public static PlayerRig Build(Action<PlayerRig> beforeStart = null)
    {
        PlayerRig rig = new PlayerRig();
        Console.SetOut(rig.log);
        // The language is read before Begin and written back after it, so a language the test set
        // before Build still holds for the start.
        SystemLanguage language = StandIn.SystemLanguage;
        // Saved before Begin, so prefs a test set beforehand, such as HealthPoints or
        // HC.SuperPower, are available when the start reads them.
        PlayerPrefs.Save();
        Program.Begin(true, StandIn.PersistentDataPath);
        StandIn.SystemLanguage = language;
        // Registered after Begin. It fires when the UIElements scene loads, once the start's
        // objects exist but before their Start runs; Find comes first so beforeStart can use the
        // rig's fields.
        SceneManager.sceneLoaded += (scene, mode) => { if (scene.name == "UIElements") { rig.Find(); beforeStart?.Invoke(rig); } };
        Program.Run(5);
        // Read after the five frames, once the start has placed the player on the floor.
        rig.spawn = rig.player.transform.position;
        rig.AssertNoErrors();
        return rig;
    }

    void Find()
    {
        gameData = GameData.FindInstance();
        session = gameData.sessionData;
        player = session.player;
        control = player.GetComponent<Platformer2DUserControl>();
        body = player.GetComponent<Rigidbody2D>();
        // GameMaster lives on the same object as GameData, and TimeManager and ComboSystem on the
        // GameMaster's object.
        gm = gameData.GetComponent<GameMaster>();
        timeManager = gm.GetComponent<TimeManager>();
        combo = gm.GetComponent<ComboSystem>();
        world = World.FindInstance();
        uiRoot = UIRoot.Get.gameObject;
        // true includes inactive children, so the UI is found even while hidden.
        ui = uiRoot.GetComponentInChildren<InGameUI>(true);
        guiCamera = UnityEngine.Object.FindObjectOfType<GuiCamera>();
    }

    // An enemy of the room with its bounce collider (the trigger the player touches from above).
    public DamageableObjectEnemy Enemy(Vector3 position)
    {
        GameObject go = new GameObject("Enemy");
        // The object stays inactive until every component and field is set, so none of them runs
        // with missing references once it is activated at the end.
        go.SetActive(false);
        go.tag = "Enemy";
        go.transform.position = position;
        go.AddComponent<Rigidbody2D>().isKinematic = true;
        go.AddComponent<BoxCollider2D>();
        DamageableObjectEnemy enemy = go.AddComponent<DamageableObjectEnemy>();
        // Hit, death and burning effects all share one particle prefab, and the hit numbers borrow
        // the player's.
        enemy.fxOnHit = enemy.fxOnDeath = enemy.burningParticles = StandIn.NewPrefab("EnemyFx").AddComponent<ParticleSystem>();
        enemy.hitNumber = player.hitNumber;
        enemy.hitNumberPoint = go.transform;
        enemy.animator = new GameObject("Graphics").AddComponent<Animator>();
        enemy.animator.transform.SetParent(go.transform, false);
        enemy.soundDeath = enemy.soundPain = enemy.soundImpact = Scenes.Sound("EnemySound");
        enemy.damageInfo.source = DamageSource.Saw;
        enemy.randomizeInitialAnimationTime = false;
        enemy.isImmovable = true;
        GameObject bounce = new GameObject("BounceCollider");
        bounce.transform.SetParent(go.transform, false);
        bounce.tag = "EnemyBounceCollider";
        bounce.AddComponent<BoxCollider2D>().isTrigger = true;
        go.SetActive(true);
        return enemy;
    }

    public void AssertNoErrors()
    {
        string text = log.ToString();
        // The whole log becomes the failure message, so the offending error is shown.
        Assert.True(!text.Contains("Error:"), text);
    }
}

public class PlayerTests : StandInTest
{
    PlayerRig rig;
    PlatformerCharacter2D Player => rig.player;
    Vector2 Velocity => rig.body.velocity;
    int Stat(HeroStats.StatsNames stat) => rig.session.heroStats.statsValues[(int)stat];
    /// <summary>
    /// Tests index this list both by Inventory.Modifier and by raw numbers.
    /// </summary>
    List<float> Modifiers => rig.session.inventory.modifiers;

    void Build(Action<PlayerRig> beforeStart = null) { rig = PlayerRig.Build(beforeStart); }

    // Physics is not simulated: the test moves the body where a jump or fall would have taken it.
    void Airborne(float vy = 0f)
    {
        // 10 units above the spawn point; the 15 frames let the ground checks see the player off
        // the floor.
        Player.transform.position = rig.spawn + new Vector3(0f, 10f, 0f);
        rig.body.velocity = new Vector2(0f, vy);
        StandIn.RunFrames(15);
    }

    /// <summary>
    /// The button is held for exactly one frame, so a single press is registered.
    /// </summary>
    void Press(string button) { Input.SetButton(button, true); StandIn.RunFrames(1); Input.SetButton(button, false); }

    // --- Movement ---

    [Theory]
    [InlineData(1f, 0f, 10f)]
    [InlineData(-1f, 0f, -10f)]
    [InlineData(1f, -1f, 3.6f)]
    public void RunAndCrouchSetTheHorizontalVelocity(float h, float v, float vx)
    {
        Build();
        Input.SetAxis("Horizontal", h);
        Input.SetAxis("Vertical", v);
        StandIn.RunFrames(3);
        // Running gives 10 in either direction. Crouching while running gives 3.6, which is 36% of
        // that.
        Assert.Equal(vx, Velocity.x, 3);
        // The collider is 3 high when standing and 2 when crouched.
        Assert.Equal(v < 0 ? 2f : 3f, Player.GetComponent<BoxCollider2D>().size.y, 3);
        rig.AssertNoErrors();
    }

    [Fact]
    public void JumpFromTheGroundLiftsTheBody()
    {
        Build();
        Press("Jump");
        // 400 × 1.05 × 0.02 = 8.4 upward speed after a jump from the ground.
        Assert.Equal(400f * 1.05f * 0.02f, Velocity.y, 3);
        Assert.Equal(1, Player.jumpCountNow);
        rig.AssertNoErrors();
    }

    [Theory]
    [InlineData(0f, false)]
    [InlineData(1f, true)]
    public void AirJumpsComeFromTheExtraJumpModifier(float extraJumps, bool jumps)
    {
        Build();
        // Index 17 is the extra-jump count. With 1, a press in the air gives the same 8.4 as a
        // ground jump; with 0 the fall speed of -5 is kept.
        Modifiers[17] = extraJumps;
        Airborne(-5f);
        Assert.False(Player.isOnGround);
        Press("Jump");
        Assert.Equal(jumps ? 8.4f : -5f, Velocity.y, 3);
        Assert.Equal(jumps ? 2 : 1, Player.jumpCountNow);
    }

    [Fact]
    public void ReleasingJumpInTheAirHalvesTheRiseTwiceAtMost()
    {
        Build();
        Airborne(16f);
        for (int i = 0; i < 3; i++) {
            Press("Jump");
            StandIn.RunFrames(1);
        }
        // 16 halves to 8, then to 4; the third release leaves it at 4.
        Assert.Equal(4f, Velocity.y, 3);
        rig.AssertNoErrors();
    }

    [Fact]
    public void CrouchingOnAOneWayPlatformDropsThrough()
    {
        Build();
        GameObject platform = new GameObject("OneWay");
        platform.layer = LayerMask.NameToLayer("CollisionOneWay");
        platform.transform.position = new Vector3(200f, -0.5f, 0f);
        // The platform spans y -0.8 to -0.2, so the player at y 0 stands on it.
        platform.AddComponent<BoxCollider2D>().size = new Vector2(10f, 0.6f);
        Player.transform.position = new Vector3(200f, 0f, 0f);
        StandIn.RunFrames(3);
        Assert.True(Player.isOnOneWayCollision);
        Input.SetAxis("Vertical", -1f);
        StandIn.RunFrames(2);
        Assert.Equal(new Vector2(0f, -15f), Velocity);
        // The drop moves the body down by 0.3 and makes the Player layer ignore one-way
        // collisions.
        Assert.Equal(-0.3f, Player.transform.position.y, 3);
        Assert.True(Physics2D.GetIgnoreLayerCollision(LayerMask.NameToLayer("Player"), LayerMask.NameToLayer("CollisionOneWay")));
        rig.AssertNoErrors();
    }

    [Fact]
    public void DashRunsFlatForItsTimeAndIsCounted()
    {
        Build();
        Input.SetAxis("Horizontal", -1f);
        Input.SetButton("Fire2", true);
        StandIn.RunFrames(1);
        Assert.True(Player.isDashing);
        // A dash moves at 30, three times the run speed of 10, with no vertical speed.
        Assert.Equal(new Vector2(-30f, 0f), Velocity);
        Assert.Equal(1, Stat(HeroStats.StatsNames.DashesUsed));
        StandIn.RunFrames(1);
        // Gravity stays off for the whole dash.
        Assert.Equal(0f, rig.body.gravityScale);
        Input.SetButton("Fire2", false);
        StandIn.RunFrames(2);
        Assert.False(Player.isDashing);
        rig.AssertNoErrors();
    }

    [Theory]
    [InlineData(0f, false)]
    [InlineData(1f, true)]
    public void AirDashesAreLimitedByTheDashReloadModifier(float reload, bool second)
    {
        Build();
        // With a reload time of 0 a second air dash is refused; with 1 it is allowed and counted.
        Modifiers[(int)Inventory.Modifier.DashReloadTime] = reload;
        Airborne();
        Press("Fire2");
        StandIn.RunFrames(10);
        Assert.False(Player.isDashing);
        Press("Fire2");
        Assert.Equal(second, Player.isDashing);
        Assert.Equal(second ? 2 : 1, Stat(HeroStats.StatsNames.DashesUsed));
    }

    [Fact]
    public void StompFallsStraightAndEndsOnLanding()
    {
        Build();
        Airborne();
        Input.SetAxis("Vertical", -1f);
        StandIn.RunFrames(1);
        Assert.True(Player.isStomping);
        // The stomp drops straight down at 50.
        Assert.Equal(new Vector2(0f, -50f), Velocity);
        Assert.Equal(1, Stat(HeroStats.StatsNames.StompsUsed));
        Player.transform.position = rig.spawn;
        StandIn.RunFrames(3);
        Assert.False(Player.isStomping);
        // Landing leaves 10 timed-destroy objects in the scene.
        Assert.Equal(10, UnityEngine.Object.FindObjectsOfType<ObjectTimeDestroy>().Length);
        rig.AssertNoErrors();
    }

    [Fact]
    public void OutsideRoomsThePlayerIsFrozen()
    {
        Build();
        // Loading a non-room scene disables the player and its control and turns its gravity off.
        SceneManager.LoadScene("MainMenu");
        StandIn.RunFrames(2);
        Assert.False(Player.enabled);
        Assert.False(rig.control.enabled);
        Assert.Equal(0f, rig.body.gravityScale);
        rig.AssertNoErrors();
    }

    // --- Damage, armour, death and revive ---

    static readonly DamageInfo Shot = new DamageInfo { source = DamageSource.Saw, type = DamageType.Normal };

    InventoryItem GiveItem(Inventory.Modifier modifier, float value)
    {
        GameObject item = new GameObject("Armour");
        ItemInfo info = item.AddComponent<ItemInfo>();
        info.itemType = ItemInfo.ItemType.Body;
        info.properties = new List<ItemInfo.Property> { new ItemInfo.Property { modifier = modifier, modifierValue = value } };
        InventoryItem inventoryItem = item.AddComponent<InventoryItem>();
        rig.session.inventory.inventoryItems.Add(inventoryItem);
        inventoryItem.Assign();
        rig.session.inventory.RecalculateModifiers();
        return inventoryItem;
    }

    int Health => rig.session.playerData.Health;

    [Theory]
    [InlineData(20, 5, 0, 15)]
    [InlineData(3, 5, 0, 1)]
    [InlineData(20, 0, 50, 10)]
    public void DamageIsCutByArmourWithAFloorOfOneAndByPercentModifiers(int damage, int armour, float cut, int taken)
    {
        Build();
        if (armour > 0) GiveItem(Inventory.Modifier.Armor, armour);
        Modifiers[5] = cut;
        int before = Health;
        // Expected damage per case: 20 - 5 armour = 15; 3 - 5 = -2, raised to the floor of 1; 20
        // with modifier 5 at 50 = 10.
        Player.DamagePlayer(damage, new Vector3(-8f, 10f, 0f), Shot);
        Assert.Equal(before - taken, Health);
        // The hit direction (-8, 10) leaves the body moving at (-8, 2).
        Assert.Equal(new Vector2(-8f, 2f), Velocity);
        StandIn.RunFrames(1);
        // One frame after a hit, time runs at half speed.
        Assert.Equal(0.5f, Time.timeScale);
        rig.AssertNoErrors();
    }

    [Fact]
    public void AHitBreaksTheComboAndAThirdQuickHitIsRefused()
    {
        Build();
        rig.combo.actualCombo = 5;
        int before = Health;
        // Three hits in the same frame: two land for 20 damage, and the third is refused. The
        // combo falls from 5 to 0, and the break is counted once.
        for (int i = 0; i < 3; i++) Player.DamagePlayer(10, Vector3.zero, Shot);
        Assert.Equal(before - 20, Health);
        Assert.Equal(0, rig.combo.actualCombo);
        Assert.Equal(1, Stat(HeroStats.StatsNames.ComboBreakDamage));
    }

    [Fact]
    public void AComboShieldSoaksUpAWholeHit()
    {
        Build();
        // One shield charge absorbs all 50 damage and is used up.
        Player.comboShieldCounter = 1;
        int before = Health;
        Player.DamagePlayer(50, Vector3.zero, Shot);
        Assert.Equal(before, Health);
        Assert.Equal(0, Player.comboShieldCounter);
        rig.AssertNoErrors();
    }

    [Fact]
    public void BlockedDamageWearsTheArmourOfItems()
    {
        Build();
        InventoryItem item = GiveItem(Inventory.Modifier.Armor, 10);
        Player.DamagePlayer(30, Vector3.zero, Shot);
        // 30 damage against 10 armour puts 1 wear on the item's ArmorDamage and lowers the total
        // armour from 10 to 9.
        Assert.Equal(1f, item.GetComponent<ItemInfo>().GetProperty(Inventory.Modifier.ArmorDamage).modifierValue);
        Assert.Equal(9, rig.session.GetArmor());
        rig.AssertNoErrors();
    }

    [Fact]
    public void ALethalHitKillsThePlayerAndOpensGameOverAfterASecond()
    {
        Build();
        // Sharing is turned off so the death does not try to post analytics.
        rig.gameData.statsSharingFlag = GameData.StatsSharingFlag.NotSharing;
        GameObject panel = rig.uiRoot.GetComponentInChildren<GameOverPanel>(true).gameObject;
        Player.DamagePlayer(Health + 10, Vector3.zero, Shot);
        Assert.True(Player.isDead);
        Assert.False(Player.isInControl);
        Assert.False(Player.GetComponent<Collider2D>().enabled);
        // 9000 × 0.02 = 180 upward speed on death.
        Assert.Equal(9000f * 0.02f, Velocity.y, 3);
        // The death is counted in the lifetime stats of GameData, and the loss is recorded under
        // the hit's source.
        Assert.Equal(1, rig.gameData.heroStats.statsValues[(int)HeroStats.StatsNames.PlayerDeaths]);
        Assert.Equal(1, rig.gameData.heroStats.lossCount[(int)Shot.source]);
        Assert.True(PlayerPrefs.HasKey("HeroLevel"));
        rig.AssertNoErrors();
        // After 30 frames (0.5 s at 60 per second) the panel is still shut; by 120 frames it is
        // open.
        StandIn.RunFrames(30);
        Assert.False(panel.activeSelf);
        StandIn.RunFrames(90);
        Assert.True(panel.activeSelf);
    }

    [Fact]
    public void TheReviveModifierBringsThePlayerBackOnce()
    {
        Build();
        // Index 35 set to 50 revives the player at half of the maximum health, then drops to 0 so
        // it cannot be used again.
        Modifiers[35] = 50;
        int max = rig.session.playerData.MaxHealth;
        Player.DamagePlayer(Health + 10, Vector3.zero, Shot);
        Assert.False(Player.isDead);
        Assert.Equal(max / 2, Health);
        Assert.Equal(0f, Modifiers[35]);
        Assert.True(rig.ui.itemUseCutscene.activeSelf);
        Assert.Equal(0f, Time.timeScale);
        // The cutscene plays on unscaled time, resumes the game and hides.
        StandIn.RunFrames(90);
        Assert.Equal(1f, Time.timeScale);
        Assert.True(Player.isInControl);
        Assert.False(rig.ui.itemUseCutscene.activeSelf);
        rig.AssertNoErrors();
    }

    [Fact]
    public void MaxHealthComesFromTheHealthParameter()
    {
        // A saved HealthPoints of 2 gives 140 both as the maximum and as the starting health.
        PlayerPrefs.SetInt("HealthPoints", 2);
        Build();
        Assert.Equal(140, rig.session.GetMaxPlayerHP());
        Assert.Equal(140, rig.session.GetActualPlayerHP());
    }

    [Fact]
    public void EachOfTheFourDeathCommentsCanBeSaid()
    {
        Build();
        rig.gameData.statsSharingFlag = GameData.StatsSharingFlag.NotSharing;
        var said = new HashSet<string>();
        // 30 deaths give each of the four comments a chance to appear; the cloud is removed each
        // time so Find picks up the new one.
        for (int i = 0; i < 30; i++) {
            Player.DamagePlayer(Health + 10, Vector3.zero, Shot);
            said.Add(GameObject.Find("TextCloud(Clone)").GetComponentInChildren<Text>().text);
            UnityEngine.Object.Destroy(GameObject.Find("TextCloud(Clone)"));
            Player.ResetPlayer();
            rig.gm.StopAllCoroutines(); // no game over between the deaths
            StandIn.RunFrames(10);
        }
        Assert.Equal(new[] { "DeadTxt1", "DeadTxt2", "DeadTxt3", "DeadTxt4" }, new SortedSet<string>(said));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void LandingOnAnEnemyBouncesAndAStompKillsIt(bool stomp)
    {
        Build();
        DamageableObjectEnemy enemy = rig.Enemy(rig.spawn + new Vector3(0f, 8f, 0f));
        // The power's use is spent first, so the charge a stomp kill adds shows up in
        // chargingCounter.
        Press("SuperPower1");
        Airborne();
        if (stomp) Input.SetAxis("Vertical", -1f);
        StandIn.RunFrames(1);
        // The trigger message is sent directly because no physics runs to deliver it.
        Player.SendMessage("OnTriggerEnter2D", enemy.transform.Find("BounceCollider").GetComponent<Collider2D>());
        // A bounce sets the upward speed to 30, ends any stomp and resets the jump count to 1.
        // Only a stomp kills the enemy and counts as a stomp kill.
        Assert.Equal(30f, Velocity.y);
        Assert.False(Player.isStomping);
        Assert.Equal(stomp, enemy.isDead);
        Assert.Equal(stomp ? 1 : 0, Stat(HeroStats.StatsNames.StompKills));
        Assert.Equal(stomp ? 1 : 0, Player.superPowers[0].chargingCounter);
        Assert.Equal(1, Player.jumpCountNow);
        rig.AssertNoErrors();
    }

    // --- The start's player (start/Scenes.cs) in its first room ---

    [Fact]
    public void TheStartsPlayerStandsOnTheGround()
    {
        // Uses StandInTest's own room start and log instead of PlayerRig.
        StartRoom();
        PlatformerCharacter2D player = GameData.FindInstance().sessionData.player;
        Assert.True(player.isOnGround);
        int health = GameData.FindInstance().sessionData.playerData.Health;
        player.DamagePlayer(10, Vector3.zero, Shot);
        Assert.True(GameData.FindInstance().sessionData.playerData.Health < health);
        AssertNoErrors();
    }

    // A picked-up OverCharge item of 12 s and weapon speed 1.5 gives a power that keeps both.
    [Fact]
    public void APickedUpPowerKeepsItsItemsValues()
    {
        StartRoom();
        GameObject item = new GameObject("OverChargeItem");
        item.AddComponent<ItemInfo>().properties = new List<ItemInfo.Property>();
        SuperPowerParameters parameters = item.AddComponent<SuperPowerParameters>();
        (parameters.power, parameters.duration, parameters.rageWeaponSpeedModifier) = (Powers.OverCharge, 12f, 1.5f);
        GameData.FindInstance().sessionData.inventory.inventoryItems.Add(item.AddComponent<InventoryItem>());
        // Assign is called after the item is added to the inventory; the two frames let the player
        // take up the Overcharge power.
        item.GetComponent<InventoryItem>().Assign();
        StandIn.RunFrames(2);
        Overcharge power = GameData.FindInstance().sessionData.player.GetComponent<Overcharge>();
        Assert.Equal((12f, 1.5f), (power.duration, power.overchargeMultiply));
        AssertNoErrors();
    }

    // A barrel whose fuse has run out explodes once: one combo hit, not one each frame until it is gone.
    [Fact]
    public void ABarrelWhoseFuseRanOutExplodesOnce()
    {
        StartRoom();
        GameObject go = new GameObject("Barrel");
        go.SetActive(false);
        go.AddComponent<BoxCollider2D>();
        go.AddComponent<DamageableObjectEnemy>();
        ExplosiveBarrel barrel = go.AddComponent<ExplosiveBarrel>();
        // A negative timeToBlow means the fuse has already run out when the barrel becomes active.
        barrel.timeToBlow = -1f;
        barrel.directionArrow = barrel.barrelContour = new GameObject("Arrow");
        barrel.particles = new GameObject("Fire").AddComponent<ParticleSystem>();
        barrel.checkPlayerTriggerInKickRegion = new GameObject("Kick").AddComponent<CheckPlayerTrigger>();
        go.SetActive(true);
        StandIn.RunFrames(20);
        // Over 20 frames exactly one combo hit is expected.
        Assert.Equal(1, GameMaster.gm.comboSystem.actualCombo);
    }
}
