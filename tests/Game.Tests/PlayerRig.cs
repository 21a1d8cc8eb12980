using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Xunit;
using Powers = PlatformerCharacter2D.Powers;

// Kept for LootTests and ProgressTests until they begin at the start (StartRoom); the tests of the
// player and its powers use RoomRig (PlayerTests.cs), the start's own objects.
// The player in a room: the persistent objects and the player prefab with the references the
// player's code reads, started as CommonElementsLoader.Start starts a level. The World is made in
// the main menu (where it generates no world) and kept; the camera does not follow (its LevelStart
// needs a set-up room). Errors the stand-in logs from messages are collected in log.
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
    public readonly StringWriter log = new StringWriter();
    readonly List<GameObject> roots = new List<GameObject>();

    public const string Room = "W01_Room_Test";

    static GameObject Go(string name, Transform parent = null, bool prefab = false)
    {
        GameObject go = prefab ? StandIn.NewPrefab(name, parent) : new GameObject(name);
        if (!prefab && parent != null) go.transform.SetParent(parent, false);
        return go;
    }

    static T Add<T>(string name, Transform parent, bool prefab = false) where T : Component { return Go(name, parent, prefab).AddComponent<T>(); }
    static Animator Anim(string name, Transform parent) { return Add<Animator>(name, parent); }
    static Text Label(string name, Transform parent) { return Add<Text>(name, parent); }
    static ParticleSystem Fx(string name) { return Add<ParticleSystem>(name, null, true); }

    static SoundTrigger Sound(Transform parent)
    {
        SoundTrigger sound = Add<SoundTrigger>("Sound", parent);
        sound.effects.Add(AudioClip.Create("clip", 100, 1, 1000, false));
        return sound;
    }

    static Transform HitNumberPrefab(string name)
    {
        GameObject prefab = Go(name, null, true);
        Transform canvas = Go("Canvas", prefab.transform, true).transform;
        foreach (string t in new[] { "Text", "Text2", "Text3" }) Add<Text>(t, canvas, true);
        Go("Player_HitNumber_Bgr", prefab.transform, true);
        prefab.AddComponent<HitNumber>().size = 1f;
        return prefab.transform;
    }

    static GameObject FirearmPrefab(WeaponType type)
    {
        GameObject gun = Go(type.ToString(), null, true);
        Firearm firearm = gun.AddComponent<Firearm>();
        firearm.weaponType = type;
        foreach (string point in new[] { "FirePoint", "FirePoint_02", "ShellPoint", "SpreadPoint", "CameraPoint" }) Go(point, gun.transform, true);
        gun.transform.Find("FirePoint_02").localPosition = new Vector3(1f, 0f, 0f);
        Add<SpriteRenderer>("Gun_01", gun.transform, true);
        Add<SpriteRenderer>("Hand_02", gun.transform, true).gameObject.AddComponent<ChooseColor>();
        Add<Animator>("Animated", gun.transform, true);
        return gun;
    }

    static GameObject PowerItemPrefab(Powers power)
    {
        GameObject item = Go("Power_" + power, null, true);
        ItemInfo info = item.AddComponent<ItemInfo>();
        info.itemType = ItemInfo.ItemType.SuperPower;
        info.properties = new List<ItemInfo.Property>();
        item.AddComponent<InventoryItem>();
        SuperPowerParameters parameters = item.AddComponent<SuperPowerParameters>();
        parameters.power = power == Powers.None ? Powers.IceBlast : power;
        parameters.duration = new[] { 5f, 5f, 10f, 6f, 5f, 15f, 0f }[(int)power];
        return item;
    }

    GameObject Root(string name, string tag = null)
    {
        GameObject go = Go(name);
        if (tag != null) go.tag = tag;
        go.SetActive(false);
        roots.Add(go);
        return go;
    }

    public static PlayerRig Build(Action<PlayerRig> beforeStart = null)
    {
        PlayerRig rig = new PlayerRig();
        rig.Create(beforeStart);
        return rig;
    }

    void Create(Action<PlayerRig> beforeStart)
    {
        Console.SetOut(log);
        StandIn.RegisterScene("MainMenu", () => { });
        StandIn.RegisterScene(Room, () => {
            GameObject ground = new GameObject("Ground");
            ground.layer = LayerMask.NameToLayer("Ground");
            ground.transform.position = new Vector3(0f, -1f, 0f);
            ground.AddComponent<BoxCollider2D>().size = new Vector2(100f, 2f);
        });
        SceneManager.LoadScene("MainMenu");
        StandIn.RunFrames(1);
        world = Add<World>("WorldManager", null);
        SceneManager.LoadScene(Room);
        StandIn.RunFrames(1);

        GameObject gd = Root("GameData");
        gd.AddComponent<BuildVersion>().isStandaloneBuild = true;
        gameData = gd.AddComponent<GameData>();
        gameData.challenges = new List<GameData.Challenge>();
        gameData.achievements = new List<GameData.Achievement>();
        gameData.heroLevelCostList = new List<int> { 100, 200, 300 };
        typeof(GameData).GetMethod("OnValidate", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(gameData, null);
        for (int i = 0; i < 3; i++) gameData.colorsLists.Add(new ColorListWrapper { list = new List<Color> { Color.white, Color.red } });
        session = Root("SessionData").AddComponent<SessionData>();
        session.inventory = Add<Inventory>("Inventory", session.transform);
        gameData.sessionData = session;
        Root("GameOptions").AddComponent<GameOptions>();

        PrefabReference prefabs = Root("PrefabReference").AddComponent<PrefabReference>();
        prefabs.prefabs = new List<GameObject>();
        prefabs.audioSourcePrefab = Add<AudioSource>("AudioSource", null, true).gameObject;
        foreach (string name in new[] { "SuperPower_Active", "Drone", "TurretPack" }) prefabs.prefabs.Add(Add<Rigidbody2D>(name, null, true).gameObject);
        prefabs.prefabs[1].AddComponent<FlyingDrone>();
        foreach (string name in new[] { "Enemy_Frozen_Start", "Enemy_Frozen_End", "Enemy_Fire_Start", "Enemy_Fire_End" }) prefabs.prefabs.Add(Go(name, null, true));
        HealthBar enemyBar = Add<CanvasGroup>("EnemyHealthBar", null, true).gameObject.AddComponent<HealthBar>();
        enemyBar.fill = Add<Image>("Fill", enemyBar.transform, true);
        prefabs.prefabs.Add(enemyBar.gameObject);
        TextCloud cloud = Add<TextCloud>("TextCloud", null, true);
        Add<Text>("Text", cloud.transform, true);
        prefabs.prefabs.Add(cloud.gameObject);

        GameObject cam = Root("Main Camera", "MainCamera");
        cam.AddComponent<Camera>();
        cam.AddComponent<CameraShake>();
        cam.AddComponent<CameraController>().enabled = false;
        guiCamera = Add<GuiCamera>("GuiCamera", cam.transform);
        guiCamera.bloodAnimator = Anim("Blood", guiCamera.transform);
        SuperPowerUI powerUi = guiCamera.superPowerUi = Add<SuperPowerUI>("SuperPowerUI", guiCamera.transform);
        powerUi.anim = powerUi.gameObject.AddComponent<Animator>();
        powerUi.targetGraphic = Add<SpriteRenderer>("Graphic", powerUi.transform);
        powerUi.colorables = new ChooseColor[0];
        foreach (Powers power in Enum.GetValues(typeof(Powers)))
            powerUi.superPowerApperances.Add(new SuperPowerUI.SuperPowerApperance { powerType = power, superPowerSoundTrigger = Sound(powerUi.transform) });

        BuildPlayer(Root("Player_02", "Player"), Root("Crosshair"));
        session.player = player;

        GameObject gmObject = Root("GM", "GM");
        gm = gmObject.AddComponent<GameMaster>();
        gm.analyticsAddress = Scenes.AnalyticsAddress;
        timeManager = gmObject.AddComponent<TimeManager>();
        combo = gmObject.AddComponent<ComboSystem>();
        gmObject.AddComponent<AudioSource>();
        gmObject.AddComponent<AudioSource>();
        MusicManager music = gmObject.AddComponent<MusicManager>();
        music.clips = new List<AudioClip> { AudioClip.Create("music", 1000, 1, 1000, false) };
        music.bossFightClips = music.menuClips = music.clips;

        BuildUI(Root("UI"));
        Canvas map = Root("MapCanvas").AddComponent<Canvas>();
        map.enabled = false;
        world.worldMap = map.gameObject.AddComponent<WorldMap>();
        world.worldMap.canvas = map;
        world.currentLevel = new Level(new LevelDescription { name = Room, size = new Vector2(35, 27) }, Vector2.zero, Vector2.zero);

        foreach (GameObject go in roots) go.SetActive(true);
        gm.inGameUi = ui;
        beforeStart?.Invoke(this);
        player.LevelStart();
        control.LevelStart();
        player.GetComponent<PlayerWeaponController>().LevelStart();
        StandIn.RunFrames(2);
        AssertNoErrors();
    }

    void BuildPlayer(GameObject p, GameObject crosshairObject)
    {
        p.layer = LayerMask.NameToLayer("Player");
        body = p.AddComponent<Rigidbody2D>();
        body.gravityScale = 3f;
        BoxCollider2D box = p.AddComponent<BoxCollider2D>();
        box.size = new Vector2(1f, 3f);
        box.offset = new Vector2(0f, 1.5f);
        Transform t = p.transform;
        Animator graphics = Anim("Graphics", t);
        Animator head = Anim("Head", graphics.transform);
        head.gameObject.AddComponent<HeadRotation>();
        foreach (string part in new[] { "Hat_Front", "Hat_Back", "Body_01", "Arm_01", "Arm_02", "Glow_01", "ShoulderArmor_01", "Shoe_02", "Shoe_01_Side", "Shoe_01_Front" })
            Add<SpriteRenderer>(part, graphics.transform);
        foreach (string part in new[] { "Hair", "Hair_L", "Hair_S", "Beard", "Beard_L", "Beard_S", "HeadAdd", "HeadAdd_Light", "Paint", "Eyebrow_01", "Eyebrow_02", "Base", "Neck_01", "Ear_01", "Hand_01" }) {
            GameObject go = Add<SpriteRenderer>(part, head.transform).gameObject;
            go.AddComponent<ChooseAppearance>().sprites = new List<Sprite> { null, null };
            go.AddComponent<ChooseColor>();
        }
        Add<Camera>("RenderTextureCamera", t);
        float[] y = { 0f, 0f, 0f, 3f, 1.5f, 3f, 0f, 2f };
        float[] x = { 0f, -0.4f, 0.4f, 0f, 0f, 0f, 0f, -1f };
        string[] points = { "GroundCheck_01", "GroundCheck_02", "GroundCheck_03", "CeilingCheck", "Player_CenterPoint", "Player_TopPoint", "Player_BottomPoint", "DronePosition" };
        for (int i = 0; i < points.Length; i++) Go(points[i], t).transform.localPosition = new Vector3(x[i], y[i], 0f);
        foreach (string r in new[] { "DashAdd", "StompAdd", "Player_Shadow", "ReloadBar_01", "ReloadBar_02" }) Add<SpriteRenderer>(r, t);
        Anim("Dash", t);
        Anim("Stomp", t);

        player = p.AddComponent<PlatformerCharacter2D>();
        control = p.AddComponent<Platformer2DUserControl>();
        PlayerWeaponController weapons = p.AddComponent<PlayerWeaponController>();
        CreateDebrisOnDestroy debris = p.AddComponent<CreateDebrisOnDestroy>();
        debris.bloodDebris = debris.bloodDebrisBurning = debris.bloodDebrisFrozen = Add<Rigidbody2D>("BloodDebris", null, true);

        typeof(PlatformerCharacter2D).GetField("whatIsGround", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(player, (LayerMask)(1 << LayerMask.NameToLayer("Ground")));
        player.superPowers = new List<SuperPower>();
        player.savedInventoryItems = new List<GameObject>();
        player.defaultFirearm = new[] { FirearmPrefab(WeaponType.SMG), FirearmPrefab(WeaponType.Shotgun), FirearmPrefab(WeaponType.SniperRifle), FirearmPrefab(WeaponType.Bazooka) };
        player.defaultGrenades = new GameObject[2];
        for (int i = 0; i < 2; i++) {
            player.defaultGrenades[i] = Add<Explosion>("Grenade" + i, null, true).gameObject;
            player.defaultGrenades[i].AddComponent<Rigidbody2D>();
        }
        player.basicSuperPowersPrefabs = new List<GameObject>();
        player.superPowerIcons = new List<Sprite>();
        for (Powers power = Powers.None; power <= Powers.Granades; power++) {
            player.basicSuperPowersPrefabs.Add(PowerItemPrefab(power));
            player.superPowerIcons.Add(null);
        }
        player.multipleJumpParticleSystem = Fx("MultiJump");
        player.fxStompLand = Add<ParticleSystem>("StompLand", t);
        player.stompDebris = Add<Rigidbody2D>("StompDebris", null, true);
        player.stompDebris.gameObject.AddComponent<ObjectTimeDestroy>();
        player.fxPlayerDead = Add<ParticleSystem>("Dead", t);
        player.fxPlayerMove = Add<ParticleSystem>("Move", t);
        player.fxGroundDash = Add<ParticleSystem>("GroundDash", t);
        player.fxPlayerLand = player.resurrectionParticleSystem = player.teleportParticleSystem = player.nextShieldChargeParticles = Fx("Effect");
        player.soundDie = player.soundHit = player.soundFootsteps = player.soundDash = player.soundLand = player.soundLandStomp = player.soundJump = Sound(t);
        player.soundGrenadeThrow = player.soundNewCharge = player.soundNewGrenade = player.soundCantUse = Sound(t);
        player.hitNumber = HitNumberPrefab("HitNumber");
        player.armorHitNumber = HitNumberPrefab("ArmorHitNumber");
        player.potionPickupText = player.grenadePickupText = player.grenadeFullText = HitNumberPrefab("PickupText");
        player.hitNumberPoint = Go("HitNumberPoint", t).transform;
        player.cloudTextTransform = Go("CloudText", t).transform;
        player.headAnimator = weapons.headAnimator = head;
        player.bloodOnFace = Go("BloodOnFace", t);
        GameObject shield = Go("SuperPowerShield", t);
        shield.SetActive(false);
        player.superPowerShield = shield.AddComponent<SuperPowerShield>();
        player.superPowerShield.circleCollider = shield.AddComponent<CircleCollider2D>();

        GameObject gun = (GameObject)UnityEngine.Object.Instantiate(player.defaultFirearm[0]);
        gun.transform.SetParent(graphics.transform, false);
        weapons.firearm = gun.GetComponent<Firearm>();
        weapons.soundReload = weapons.soundEmptyClip = Sound(t);

        Crosshair crosshair = crosshairObject.AddComponent<Crosshair>();
        crosshair.player = player;
        crosshair.crosshairBase = Go("Base", crosshairObject.transform);
        crosshair.reloadGraphic = Go("Reload", crosshairObject.transform);
        Add<Image>("AmmoBar", Go("UICanvas", crosshairObject.transform).transform);
        foreach (string part in new[] { "01a", "02a", "03a", "04a" }) Add<SpriteRenderer>("Croshair_Recoil_" + part, crosshairObject.transform);
        Anim("Crosshair_AmmoBar_Warning", crosshairObject.transform);
        // The crosshair is to the right, so the player faces right.
        crosshairObject.transform.position = new Vector3(5f, 1f, 0f);
    }

    void BuildUI(GameObject root)
    {
        uiRoot = root;
        root.AddComponent<DontDestroyOnLoadScript>();
        root.AddComponent<Canvas>();
        root.AddComponent<UIRoot>();
        ui = Add<InGameUI>("InGameUI", root.transform);
        ui.gameObject.AddComponent<CameraShake>();
        ui.gameObject.AddComponent<CanvasGroup>();
        Transform h = ui.transform;
        GameObject G(string name) => Go(name, h);
        ui.comboGui = G("ComboGui");
        Label("comboText", ui.comboGui.transform);
        Go("x", ui.comboGui.transform);
        Anim("Base", ui.comboGui.transform);
        Add<Image>("comboBar", h);
        ui.comboBreak = Anim("ComboBreak", h).gameObject;
        Label("comboCount", ui.comboBreak.transform);
        Label("comboGrade_01", ui.comboBreak.transform);
        ui.comboBest = Anim("ComboBest", h).gameObject;
        Label("Text", ui.comboBest.transform);
        ui.potionInterfaceGameObjects = new List<GameObject>();
        ui.armorShield = Anim("ArmorShield", h).gameObject;
        Label("Count", ui.armorShield.transform);
        ui.bossHealthBar = G("BossHealthBar");
        GameObject bar = G("HealthBar");
        bar.AddComponent<CameraShake>();
        bar.AddComponent<CanvasGroup>();
        ui.healthBar = bar.AddComponent<HealthBar>();
        ui.healthBar.fill = Add<Image>("Fill", bar.transform);
        GameObject upper = G("Upper");
        upper.AddComponent<CameraShake>();
        upper.AddComponent<CanvasGroup>();
        ui.scoreText = Label("ScoreText", Go("Score", upper.transform).transform);
        Animator currentInk = Anim("CurrentInk", upper.transform);
        Label("Text", currentInk.transform);
        currentInk.gameObject.SetActive(false);
        ui.multiKillUi = G("MultiKill");
        Anim("Anim", ui.multiKillUi.transform);
        ui.grenadeHintText = Label("GrenadeHint", h);
        ui.superPowerHintText = Label("PowerHint", h);
        ui.fpsText = Label("Fps", Go("FpsB", G("FpsA").transform).transform);
        ui.bossVictoryGui = G("Victory");
        Label("Text", ui.bossVictoryGui.transform);
        ui.openNextPageCutscene = G("NextPage");
        ui.itemUseCutscene = G("ItemUse");
        ui.endWorldCutscene = G("EndWorld");
        foreach (GameObject cutscene in new[] { ui.openNextPageCutscene, ui.itemUseCutscene, ui.endWorldCutscene }) cutscene.SetActive(false);
        ui.legendsGui = G("Legends");
        Animator power = Anim("Power", h);
        ui.superPowerCooldown = Add<Image>("Cooldown", power.transform);
        ui.superPowerCount = Label("Count", power.transform);
        ui.superPowerTypeIcon = Add<Image>("Icon", power.transform);
        ui.superPowerAdd = Anim("Add", h).gameObject;
        ui.superPowerGuiPopUp = G("PopUp");
        Label("Text", ui.superPowerGuiPopUp.transform);
        Anim("Anim", ui.superPowerGuiPopUp.transform);
        Animator grenades = Anim("Grenades", h);
        ui.grenadesCooldown = Add<Image>("Cooldown", grenades.transform);
        ui.grenadesCount = Label("Count", grenades.transform);
        ui.grenadeIcon = Add<Image>("Icon", grenades.transform);
        ui.grenadeAdd = Anim("GrenadeAdd", h).gameObject;
    }

    // An enemy of the room with its bounce collider (the trigger the player touches from above).
    public DamageableObjectEnemy Enemy(Vector3 position)
    {
        GameObject go = new GameObject("Enemy");
        go.SetActive(false);
        go.tag = "Enemy";
        go.transform.position = position;
        go.AddComponent<Rigidbody2D>().isKinematic = true;
        go.AddComponent<BoxCollider2D>();
        DamageableObjectEnemy enemy = go.AddComponent<DamageableObjectEnemy>();
        enemy.fxOnHit = enemy.fxOnDeath = enemy.burningParticles = Fx("EnemyFx");
        enemy.hitNumber = HitNumberPrefab("EnemyHitNumber");
        enemy.hitNumberPoint = Go("HitNumberPoint", go.transform).transform;
        enemy.animator = Anim("Graphics", go.transform);
        enemy.soundDeath = enemy.soundPain = enemy.soundImpact = Sound(go.transform);
        enemy.damageInfo.source = DamageSource.Saw;
        enemy.randomizeInitialAnimationTime = false;
        enemy.isImmovable = true;
        GameObject bounce = Go("BounceCollider", go.transform);
        bounce.tag = "EnemyBounceCollider";
        bounce.AddComponent<BoxCollider2D>().isTrigger = true;
        go.SetActive(true);
        return enemy;
    }

    public void AssertNoErrors()
    {
        string text = log.ToString();
        Assert.True(!text.Contains("Error:"), text);
    }
}
