// The scenes of the game as the start paths load them. Unity's scene files are not here, so each scene
// name is registered with the engine stand-in together with a builder of the objects and inspector
// references that the game's code on those paths reads; nothing more. Shared by the start and the tests.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Scenes
{
	/// <summary>Where GameMaster.analyticsAddress points: this machine, never the game's own server.</summary>
	public static string AnalyticsAddress = "http://127.0.0.1:8765/_analytics/event.php5";

	/// <summary>The rooms of src/Resources/levelDescriptions (the scenes in the build).</summary>
	public static List<string> RoomNames = new List<string>();

	static readonly Dictionary<string, LevelDescription> descriptions = new Dictionary<string, LevelDescription>();

	/// <summary>
	/// Clears the game's statics that outlive StandIn.Reset and that the start paths read, as a fresh
	/// process has them.
	/// </summary>
	public static void ResetGameStatics()
	{
		CommonElementsLoader.wasPersistentElementsLoaded = false;
		SetStatic(typeof(CommonElementsLoader), "previouslyLoadedWorld", -1);
		World.additiveElementsLoaded = false;
		SetStatic(typeof(World).Assembly.GetType("WorldGenerator"), "initialLevel", null);
		CameraController.cameraDistance = CameraController.baseCameraDistance;
	}

	/// <summary>
	/// Registers every scene the start paths load: "MainMenu", "CommonElements", "PersistentElements",
	/// "UIElements" and one scene per room of levelDescriptions.
	/// </summary>
	public static void RegisterAll()
	{
		RoomNames.Clear();
		descriptions.Clear();
		foreach (LevelDescription description in World.ReadLevelDescriptions(out byte[] _))
		{
			RoomNames.Add(description.name);
			descriptions[description.name] = description;
		}

		StandIn.RegisterScene("MainMenu", () => new GameObject("CommonElements").AddComponent<CommonElementsLoader>());
		StandIn.RegisterScene("CommonElements", () => new GameObject("CommonElements").AddComponent<CommonElementsLoader>());
		StandIn.RegisterScene("PersistentElements", BuildPersistentElements);
		StandIn.RegisterScene("UIElements", BuildUIElements);
		StandIn.RegisterScene("AdditionalW01", () => BuildWorldPrefabReference("W01"));
		StandIn.RegisterScene("AdditionalW02", () => BuildWorldPrefabReference("W02"));
		foreach (string room in RoomNames)
		{
			string name = room;
			StandIn.RegisterScene(name, () => BuildRoom(name));
		}
	}

	// ---- PersistentElements: the GM object, the world and its map, cameras, the player -------------

	public static void BuildPersistentElements()
	{
		GameObject gmObject = new GameObject("GM");
		gmObject.tag = "GM";

		BuildVersion buildVersion = gmObject.AddComponent<BuildVersion>();
		buildVersion.buildName = "Steam";
		buildVersion.isStandaloneBuild = false;
		buildVersion.scenesInBuild = new List<string>(RoomNames);

		GameData gameData = gmObject.AddComponent<GameData>();
		gameData.challenges = new List<GameData.Challenge>();
		gameData.achievements = new List<GameData.Achievement>();
		Validate(gameData);
		// Unlocks and switches (read as value > 0) have one level, the other skills three (ComboRegen
		// divides by 4 - value). A hero level is a skill point spent: its ink cost rises by 100 a level.
		string[] switches = { "SeeHidden", "DetectBosses", "GranadesOnNextWorld", "GranadesOnPackage", "ComboGrenades",
			"SuperGrenade", "GranadesDropFromEnemies", "MultiKillComboTime" };
		gameData.heroLevelCostList = new List<int> { 100 };
		foreach (GameData.PlayerParameter parameter in gameData.playerParameters)
		{
			parameter.maxValue = parameter.name.StartsWith("Unlock") || Array.IndexOf(switches, parameter.name) >= 0 ? 1 : 3;
			for (int i = 0; i < parameter.maxValue; i++)
			{
				for (int point = 0; point <= i; point++) gameData.heroLevelCostList.Add(100 * (gameData.heroLevelCostList.Count + 1));
			}
		}
		// The achievements whose requiredValue the code reads: combo, seconds, kills.
		gameData.achievements[(int)GameData.AchievementName.KillBossWithCombo].requiredValue = 50;
		gameData.achievements[(int)GameData.AchievementName.KillBossInShortTime].requiredValue = 60;
		gameData.achievements[(int)GameData.AchievementName.AwesomeCombo].requiredValue = 100;
		gameData.achievements[(int)GameData.AchievementName.MultiKillMaster].requiredValue = 5;
		gameData.achievements[(int)GameData.AchievementName.BarrelMultiKill].requiredValue = 3;
		gameData.colorsLists = new List<ColorListWrapper>();
		for (int i = 0; i < (int)GameData.PlayerColorType.NumColors; i++)
		{
			gameData.colorsLists.Add(new ColorListWrapper { list = new List<Color> { Color.white } });
		}

		Inventory inventory = gmObject.AddComponent<Inventory>();
		SessionData sessionData = gmObject.AddComponent<SessionData>();
		sessionData.inventory = inventory;
		gameData.sessionData = sessionData;

		gmObject.AddComponent<GameOptions>();
		gmObject.AddComponent<AudioSource>();
		gmObject.AddComponent<AudioSource>();
		MusicManager music = gmObject.AddComponent<MusicManager>();
		// One clip per combo level, one per boss-fight stage.
		music.clips = new List<AudioClip> { Silent("Music"), Silent("Combo1"), Silent("Combo2"), Silent("Combo3"), Silent("Combo4") };
		music.bossFightClips = new List<AudioClip> { Silent("Boss1"), Silent("Boss2"), Silent("Boss3") };
		music.menuClips = new List<AudioClip> { Silent("MenuMusic") };
		gmObject.AddComponent<TimeManager>();
		gmObject.AddComponent<ComboSystem>();
		GameMaster gameMaster = gmObject.AddComponent<GameMaster>();
		gameMaster.analyticsAddress = AnalyticsAddress;
		GameObject polynav = StandIn.NewPrefab("PolyNav");
		polynav.layer = LayerMask.NameToLayer("Ignore Raycast");
		polynav.AddComponent<PolygonCollider2D>();
		polynav.AddComponent<PolyNav2D>();
		gameMaster.polynavPrefab = polynav;

		World world = new GameObject("WorldManager").AddComponent<World>();
		world.backgroundLoadingLevels = new List<string>();
		// Unity's serializer fills a field of a [Serializable] class with an empty instance.
		world.currentLevel = (Level)RuntimeHelpers.GetUninitializedObject(typeof(Level));
		BuildWorldMap();

		BuildPrefabReference();

		GameObject mainCamera = new GameObject("Main Camera");
		mainCamera.tag = "MainCamera";
		mainCamera.AddComponent<Camera>();
		// It follows the player with no dead zone (Margin 0).
		mainCamera.AddComponent<CameraController>().Smoothing = new Vector2(4f, 4f);
		mainCamera.AddComponent<CameraShake>();
		new GameObject("Camera_Vinete").transform.SetParent(mainCamera.transform);

		GameObject guiCameraObject = new GameObject("GuiCamera");
		guiCameraObject.AddComponent<DontDestroyOnLoadScript>();
		GuiCamera guiCamera = guiCameraObject.AddComponent<GuiCamera>();
		guiCamera.bloodAnimator = guiCameraObject.AddComponent<Animator>();
		GameObject superPowerFrame = Child(guiCameraObject, "SuperPower");
		SuperPowerUI superPowerUi = superPowerFrame.AddComponent<SuperPowerUI>();
		superPowerUi.anim = superPowerFrame.AddComponent<Animator>();
		superPowerUi.targetGraphic = superPowerFrame.AddComponent<SpriteRenderer>();
		superPowerUi.colorables = new ChooseColor[0];
		foreach (PlatformerCharacter2D.Powers power in Enum.GetValues(typeof(PlatformerCharacter2D.Powers)))
		{
			superPowerUi.superPowerApperances.Add(new SuperPowerUI.SuperPowerApperance { powerType = power });
		}
		guiCamera.superPowerUi = superPowerUi;

		PlatformerCharacter2D player = BuildPlayer();
		sessionData.player = player;
		player.teleportParticleSystem = StandIn.NewPrefab("TeleportParticle").AddComponent<ParticleSystem>();
		BuildCrosshair(player);
	}

	static void BuildWorldMap()
	{
		GameObject canvasObject = new GameObject("MapCanvas");
		Canvas canvas = canvasObject.AddComponent<Canvas>();
		canvas.enabled = false;
		GameObject mapObject = Child(canvasObject, "WorldMap");
		WorldMap map = mapObject.AddComponent<WorldMap>();
		map.canvas = canvas;
		Child(mapObject, "Tiles");
		Child(mapObject, "Entrances");
		map.packagesGroup = Child(mapObject, "Packages");
		map.bossesGroup = Child(mapObject, "Bosses");
		map.backgroundImage = Child(canvasObject, "Background").AddComponent<Image>();
		map.inGameMap = Child(canvasObject, "InGameMap");
		map.inGameMap.AddComponent<Animator>();
		map.mapTiles = Sprites(16);
		map.mapTilesFilled = Sprites(16);
		map.entrancesSprites = Sprites(2);
		map.openEntrancesColors = new List<Color> { Color.white, Color.white, Color.white };
		map.closedEntrancesColors = new List<Color> { Color.black, Color.black, Color.black };
		Child(canvasObject, "Tutorial");
		GameObject fastTravelTutorial = Child(canvasObject, "Tutorial_FastTravel");
		fastTravelTutorial.AddComponent<Text>();
		fastTravelTutorial.AddComponent<SmartLocalization.Editor.LocalizedText>();
		GameObject usages = Child(canvasObject, "TeleportUsages");
		map.teleportUsages = Add<Text>(usages, "Count");
		map.teleportTitleText = Add<Text>(usages, "Title");
		map.teleportUsagesFieldText = Add<Text>(usages, "Field");
	}

	static void BuildPrefabReference()
	{
		GameObject referenceObject = new GameObject("PrefabReference");
		PrefabReference reference = referenceObject.AddComponent<PrefabReference>();
		reference.prefabs = new List<GameObject>();

		GameObject playerIcon = StandIn.NewPrefab("Player");
		playerIcon.AddComponent<Image>();
		reference.prefabs.Add(playerIcon);

		GameObject tile = StandIn.NewPrefab("MapTile");
		tile.AddComponent<Image>();
		tile.AddComponent<MapTile>();
		reference.prefabs.Add(tile);

		GameObject entrance = StandIn.NewPrefab("Entrance");
		entrance.AddComponent<Image>();
		StandIn.NewPrefab("Arrow", entrance.transform).AddComponent<Image>();
		reference.prefabs.Add(entrance);

		foreach (string icon in new[] { "Icon_Package", "Icon_Shop", "Icon_Boss" })
		{
			reference.prefabs.Add(StandIn.NewPrefab(icon));
		}

		GameObject blood = StandIn.NewPrefab("BloodDebris_02");
		blood.AddComponent<Rigidbody2D>();
		BloodDebris bloodDebris = blood.AddComponent<BloodDebris>();
		bloodDebris.bloodStainPrefab = StandIn.NewPrefab("BloodStain");
		bloodDebris.bloodStainPrefab.AddComponent<SpriteRenderer>();
		bloodDebris.stainSprites = Sprites(3).ToArray();
		reference.prefabs.Add(blood);

		reference.audioSourcePrefab = StandIn.NewPrefab("AudioSource");
		reference.audioSourcePrefab.AddComponent<AudioSource>();

		GameObject bar = StandIn.NewPrefab("EnemyHealthBar");
		HealthBar healthBar = bar.AddComponent<HealthBar>();
		healthBar.canvasGroup = bar.AddComponent<CanvasGroup>();
		healthBar.fill = StandIn.NewPrefab("Fill", bar.transform).AddComponent<Image>();
		reference.prefabs.Add(bar);

		GameObject consumables = StandIn.NewPrefab("ConsumablesPrefab");
		SpawnConsumablesOnDestroy spawner = consumables.AddComponent<SpawnConsumablesOnDestroy>();
		spawner.consumablesPrefabs = new List<GameObject> { Consumable("Potion") };
		spawner.grenadesConsumable = Consumable("GrenadeConsumable");
		reference.prefabs.Add(consumables);

		GameObject cloud = StandIn.NewPrefab("TextCloud");
		cloud.AddComponent<TextCloud>();
		StandIn.NewPrefab("Text", cloud.transform).AddComponent<Text>();
		reference.prefabs.Add(cloud);

		GameObject travel = StandIn.NewPrefab("FastTravel_Btn");
		travel.AddComponent<FastTravelButton>().button = StandIn.NewPrefab("Button", travel.transform).AddComponent<Button>();
		reference.prefabs.Add(travel);

		reference.prefabs.Add(Sound("TriggerUIClick").gameObject);
		reference.prefabs.Add(Sound("TriggerUISelect").gameObject);
		foreach (string name in new[] { "F2D_DeckBorder", "SuperPower_Active", "Package_Small", "Package_Show", "Enemy_Fire_Start",
			"Enemy_Fire_End", "Enemy_Frozen_Start", "Enemy_Frozen_End", "LevelEntrance_Light_NextPage_01", "LevelEntrance_Light_NextPage_02" })
		{
			reference.prefabs.Add(StandIn.NewPrefab(name));
		}

		referenceObject.AddComponent<ColorManager>().availableColorsList = new List<ColorManager.ColorInstance>();
	}

	// A potion or grenade that an enemy drops.
	static GameObject Consumable(string name)
	{
		GameObject consumable = StandIn.NewPrefab(name);
		consumable.AddComponent<Rigidbody2D>();
		consumable.AddComponent<CircleCollider2D>();
		consumable.AddComponent<Consumable>();
		StandIn.NewPrefab("Sprite", consumable.transform).AddComponent<SpriteRenderer>();
		return consumable;
	}

	// The world's additive scene ("AdditionalW01", "AdditionalW02"): its WorldPrefabReference with the
	// player's move, dash and stomp effects, the shots' hit effects and the world's own prefabs.
	static void BuildWorldPrefabReference(string world)
	{
		WorldPrefabReference reference = new GameObject(world + "PrefabReference").AddComponent<WorldPrefabReference>();
		reference.prefabs = new List<GameObject>();
		reference.playerMoveEffectPrefab = StandIn.NewPrefab(world + "_FxPlayerMove");
		reference.playerMoveEffectPrefab.AddComponent<ParticleSystem>();
		reference.playerGroundDashEffectPrefab = StandIn.NewPrefab(world + "_FxGroundDash");
		reference.playerGroundDashEffectPrefab.AddComponent<ParticleSystem>();
		reference.playerStompDebrisEffectPrefab = StandIn.NewPrefab(world + "_StompDebris");
		reference.playerStompDebrisEffectPrefab.AddComponent<Rigidbody2D>();
		reference.playerHitGroundParticleSystem = StandIn.NewPrefab(world + "_HitGround").AddComponent<ParticleSystem>();
		reference.playerHitWallParticleSystem = StandIn.NewPrefab(world + "_HitWall").AddComponent<ParticleSystem>();
	}

	// ---- The player and the children it finds by name ------------------------------------------------

	static PlatformerCharacter2D BuildPlayer()
	{
		GameObject go = new GameObject("Player");
		go.tag = "Player";
		go.layer = LayerMask.NameToLayer("Player");
		go.AddComponent<Rigidbody2D>();
		go.AddComponent<BoxCollider2D>().size = new Vector2(1f, 3f);

		foreach (string point in new[] { "GroundCheck_01", "GroundCheck_02", "GroundCheck_03", "CeilingCheck",
			"Player_CenterPoint", "Player_TopPoint", "Player_BottomPoint" })
		{
			Child(go, point);
		}
		foreach (string shape in new[] { "DashAdd", "StompAdd", "Player_Shadow", "ReloadBar_01", "ReloadBar_02" })
		{
			Child(go, shape).AddComponent<SpriteRenderer>();
		}
		Child(go, "Dash").AddComponent<Animator>();
		Child(go, "Stomp").AddComponent<Animator>();
		Child(go, "RenderTextureCamera").AddComponent<Camera>();
		GameObject bloodOnFace = Child(go, "BloodOnFace");

		GameObject graphics = Child(go, "Graphics");
		graphics.AddComponent<Animator>();
		GameObject head = Child(graphics, "Head");
		head.AddComponent<HeadRotation>();
		Animator headAnimator = head.AddComponent<Animator>();
		foreach (string part in new[] { "Hair", "Hair_L", "Hair_S", "Beard", "Beard_L", "Beard_S", "HeadAdd", "HeadAdd_Light", "Paint" })
		{
			GameObject partObject = Child(head, part);
			partObject.AddComponent<SpriteRenderer>();
			partObject.AddComponent<ChooseAppearance>().sprites = Sprites(1);
		}
		foreach (string part in new[] { "Hair", "Beard", "Paint" })
		{
			head.transform.Find(part).gameObject.AddComponent<ChooseColor>();
		}
		foreach (string part in new[] { "Eyebrow_01", "Eyebrow_02", "Base", "Neck_01", "Ear_01", "Hand_01", "Hand_02" })
		{
			GameObject partObject = Child(head, part);
			partObject.AddComponent<SpriteRenderer>();
			partObject.AddComponent<ChooseColor>();
		}
		foreach (string part in new[] { "Hat_Front", "Hat_Back", "Body_01", "Arm_01", "Arm_02", "Glow_01", "ShoulderArmor_01",
			"Shoe_02", "Shoe_01_Side", "Shoe_01_Front" })
		{
			Child(graphics, part).AddComponent<SpriteRenderer>();
		}
		Firearm firearm = BuildFirearm("Firearm");
		GameObject weapon = UnityEngine.Object.Instantiate(firearm.gameObject);
		weapon.name = "Firearm";
		weapon.transform.SetParent(graphics.transform, false);

		PlatformerCharacter2D character = go.AddComponent<PlatformerCharacter2D>();
		character.fxPlayerDead = Child(go, "FxPlayerDead").AddComponent<ParticleSystem>();
		character.fxPlayerMove = Child(go, "FxPlayerMove").AddComponent<ParticleSystem>();
		character.fxGroundDash = Child(go, "FxGroundDash").AddComponent<ParticleSystem>();
		character.fxStompLand = Child(go, "FxStompLand").AddComponent<ParticleSystem>();
		character.bloodOnFace = bloodOnFace;
		character.headAnimator = headAnimator;
		character.defaultFirearm = new[] { firearm.gameObject };
		character.defaultGrenades = new[] { BuildGrenade() };
		character.superPowers = new List<SuperPower>();
		character.superPowerIcons = Sprites(Enum.GetValues(typeof(PlatformerCharacter2D.Powers)).Length);
		character.basicSuperPowersPrefabs = new List<GameObject>();
		foreach (PlatformerCharacter2D.Powers power in Enum.GetValues(typeof(PlatformerCharacter2D.Powers)))
		{
			if (power == PlatformerCharacter2D.Powers.Granades) continue;
			GameObject item = StandIn.NewPrefab(power.ToString() + "Item");
			item.AddComponent<InventoryItem>();
			ItemInfo info = item.AddComponent<ItemInfo>();
			info.itemType = ItemInfo.ItemType.SuperPower;
			info.properties = new List<ItemInfo.Property>();
			item.AddComponent<SuperPowerParameters>().power = power;
			character.basicSuperPowersPrefabs.Add(item);
		}

		go.AddComponent<Platformer2DUserControl>();
		PlayerWeaponController weaponController = go.AddComponent<PlayerWeaponController>();
		weaponController.firearm = weapon.GetComponent<Firearm>();
		weaponController.headAnimator = headAnimator;
		return character;
	}

	static Firearm BuildFirearm(string name)
	{
		GameObject weapon = StandIn.NewPrefab(name);
		Firearm firearm = weapon.AddComponent<Firearm>();
		foreach (string point in new[] { "FirePoint", "FirePoint_02", "ShellPoint", "SpreadPoint", "CameraPoint" })
		{
			StandIn.NewPrefab(point, weapon.transform);
		}
		StandIn.NewPrefab("Graphics", weapon.transform).AddComponent<Animator>();
		StandIn.NewPrefab("Gun_01", weapon.transform).AddComponent<SpriteRenderer>();
		StandIn.NewPrefab("Hand_02", weapon.transform).AddComponent<SpriteRenderer>();
		return firearm;
	}

	static GameObject BuildGrenade()
	{
		GameObject grenade = StandIn.NewPrefab("Grenade");
		grenade.AddComponent<Explosion>();
		return grenade;
	}

	static void BuildCrosshair(PlatformerCharacter2D player)
	{
		GameObject go = new GameObject("Crosshair");
		GameObject uiCanvas = Child(go, "UICanvas");
		Child(uiCanvas, "AmmoBar").AddComponent<Image>();
		foreach (string part in new[] { "Croshair_Recoil_01a", "Croshair_Recoil_02a", "Croshair_Recoil_03a", "Croshair_Recoil_04a" })
		{
			Child(go, part).AddComponent<SpriteRenderer>();
		}
		Child(go, "Crosshair_AmmoBar_Warning").AddComponent<Animator>();
		Crosshair crosshair = go.AddComponent<Crosshair>();
		crosshair.player = player;
		crosshair.crosshairBase = Child(go, "Crosshair_Base");
		crosshair.reloadGraphic = Child(go, "Crosshair_Reload");
	}

	// ---- UIElements: the "UI" root with the menu, the in-game interface and the game-over panel ------

	public static void BuildUIElements()
	{
		GameObject eventSystem = new GameObject("EventSystem");
		eventSystem.AddComponent<EventSystem>();
		eventSystem.AddComponent<MyControllerManager>();
		eventSystem.AddComponent<DontDestroyOnLoadScript>();

		GameObject ui = new GameObject("UI");
		ui.AddComponent<Canvas>();
		ui.AddComponent<UIRoot>();

		UIButtons sideButtons = Child(ui, "SideButtons").AddComponent<UIButtons>();
		sideButtons.LeftButtons = new List<GameObject> { SideButton(sideButtons.gameObject, "Left_0") };
		sideButtons.RightButtons = new List<GameObject>
		{
			SideButton(sideButtons.gameObject, "Right_0"), SideButton(sideButtons.gameObject, "Right_1")
		};
		sideButtons.possibleImages = Sprites(3);
		sideButtons.keyboardPossibleImages = Sprites(3);

		GameObject menuObject = Child(ui, "MainMenu");
		MainMenu menu = menuObject.AddComponent<MainMenu>();
		menu.buttons = sideButtons;
		menu.backgroundImage01 = Child(menuObject, "Background_01").AddComponent<Image>();
		menu.backgroundImage02 = Child(menuObject, "Background_02").AddComponent<Image>();
		menu.comicAddons = Child(menuObject, "ComicAddons");
		Child(menu.comicAddons, "Text").AddComponent<Text>();
		menu.skillPoints = Child(Child(menuObject, "Score"), "SkillPoints").AddComponent<Text>();
		menu.attractMode = Child(menuObject, "AttractMode");

		GameObject mainPanelObject = Child(menuObject, "MainPanel");
		mainPanelObject.AddComponent<CanvasGroup>();
		MainPanel mainPanel = mainPanelObject.AddComponent<MainPanel>();
		mainPanel.mainMenu = menu;
		mainPanel.buttonsName = new List<string>();
		mainPanel.versionName = Child(mainPanelObject, "Version").AddComponent<Text>();
		mainPanel.buttons = new List<GameObject>();
		foreach (string button in new[] { "Play", "Options", "Controls", "Leaderboards", "Credits", "Quit" })
		{
			GameObject buttonObject = Child(mainPanelObject, button);
			buttonObject.AddComponent<Button>();
			buttonObject.AddComponent<Animator>();
			Child(buttonObject, "Text").AddComponent<Text>();
			mainPanel.buttons.Add(buttonObject);
		}

		GameObject shareObject = Child(menuObject, "ShareInfoPopUP");
		shareObject.SetActive(false);
		ShareInfoPopUP share = shareObject.AddComponent<ShareInfoPopUP>();
		share.mainMenu = menu;
		share.buttons = sideButtons;
		share.welcomeMsgTop = Child(shareObject, "WelcomeTop").AddComponent<Text>();
		share.welcomeMsgBottom = Child(shareObject, "WelcomeBottom").AddComponent<Text>();
		share.questionMsg = Child(shareObject, "Question").AddComponent<Text>();
		share.yesWithNameText = Child(shareObject, "YesWithName").AddComponent<Text>();
		share.yesAnonymousText = Child(shareObject, "YesAnonymous").AddComponent<Text>();
		share.noDontShareText = Child(shareObject, "NoDontShare").AddComponent<Text>();

		BuildInGameUI(ui);

		GameObject gameOver = Child(ui, "GameOverPanel");
		gameOver.SetActive(false);
		gameOver.AddComponent<GameOverPanel>();
	}

	static void BuildInGameUI(GameObject ui)
	{
		GameObject go = Child(ui, "InGameUI");
		go.AddComponent<CanvasGroup>();
		InGameUI inGameUi = go.AddComponent<InGameUI>();

		inGameUi.comboGui = Child(go, "Combo");
		Child(inGameUi.comboGui, "Base").AddComponent<Animator>();
		Child(inGameUi.comboGui, "comboCount").AddComponent<Text>();
		Child(inGameUi.comboGui, "x").AddComponent<Text>();
		Child(inGameUi.comboGui, "comboBar").AddComponent<Image>();
		inGameUi.comboBreak = Child(go, "ComboBreak");
		Child(inGameUi.comboBreak, "comboCount").AddComponent<Text>();
		Child(inGameUi.comboBreak, "comboGrade_01").AddComponent<Text>();
		inGameUi.potionInterfaceGameObjects = new List<GameObject>();
		inGameUi.armorShield = Child(go, "ArmorShield");
		Child(inGameUi.armorShield, "ArmorCount").AddComponent<Text>();
		inGameUi.bossHealthBar = Child(go, "BossHealthBar");

		GameObject healthBarObject = Child(go, "HealthBar");
		HealthBar healthBar = healthBarObject.AddComponent<HealthBar>();
		healthBar.canvasGroup = healthBarObject.AddComponent<CanvasGroup>();
		healthBar.fill = Child(healthBarObject, "Fill").AddComponent<Image>();
		inGameUi.healthBar = healthBar;

		GameObject inkBox = Child(go, "InkBox");
		inkBox.AddComponent<CanvasGroup>();
		GameObject score = Child(inkBox, "Score");
		inGameUi.scoreText = Child(score, "ScoreText").AddComponent<Text>();
		Child(inkBox, "CurrentInk").SetActive(false);

		GameObject grenades = Child(go, "Grenades");
		grenades.AddComponent<Animator>();
		inGameUi.grenadesCooldown = Child(grenades, "Cooldown").AddComponent<Image>();
		inGameUi.grenadesCount = Child(grenades, "Count").AddComponent<Text>();
		inGameUi.grenadeIcon = Child(grenades, "Icon").AddComponent<Image>();
		inGameUi.grenadeHintText = Child(grenades, "Hint").AddComponent<Text>();

		GameObject superPower = Child(go, "SuperPower");
		superPower.AddComponent<Animator>();
		inGameUi.superPowerCooldown = Child(superPower, "Cooldown").AddComponent<Image>();
		inGameUi.superPowerCount = Child(superPower, "Count").AddComponent<Text>();
		inGameUi.superPowerTypeIcon = Child(superPower, "Icon").AddComponent<Image>();
		inGameUi.superPowerHintText = Child(superPower, "Hint").AddComponent<Text>();
		inGameUi.superPowerAdd = Child(superPower, "Add");
		inGameUi.superPowerAdd.AddComponent<Animator>();

		inGameUi.multiKillUi = Child(go, "MultiKill");
		Child(inGameUi.multiKillUi, "Popup").AddComponent<Animator>();
		GameObject fps = Child(go, "FPS");
		inGameUi.fpsText = Child(Child(fps, "Box"), "FpsText").AddComponent<Text>();

		inGameUi.bossVictoryGui = Child(go, "BossVictory");
		Child(inGameUi.bossVictoryGui, "Text").AddComponent<Text>();
		inGameUi.openNextPageCutscene = Child(go, "OpenNextPageCutscene");
		inGameUi.openNextPageCutscene.SetActive(false);
		inGameUi.openNextPageCutscene.AddComponent<Animator>();
	}

	// A side button: its label, and its key icon with the key's text.
	static GameObject SideButton(GameObject parent, string name)
	{
		GameObject button = Child(parent, name);
		button.AddComponent<Button>();
		Child(button, "Label").AddComponent<Text>();
		GameObject icon = Child(button, "Icon");
		icon.AddComponent<Image>();
		Child(icon, "Key").AddComponent<Text>();
		return button;
	}

	// ---- Rooms ---------------------------------------------------------------------------------------

	/// <summary>
	/// A room scene: the activator that hides it while it loads in the background, its loader, the
	/// spawn point, the camera borders and the outline of its blockades, sized from its description.
	/// </summary>
	public static void BuildRoom(string name)
	{
		Vector2 size = descriptions[name].size;

		new GameObject("ObjectActivator").AddComponent<ObjectActivator>();
		new GameObject("CommonElements").AddComponent<CommonElementsLoader>();

		new GameObject("SpawnPoint_01").transform.position = new Vector3(size.x / 2f, 2f, 0f);

		BoxCollider2D borders = new GameObject("CameraBorders").AddComponent<BoxCollider2D>();
		borders.gameObject.layer = LayerMask.NameToLayer("Ignore Raycast");
		borders.isTrigger = true;
		borders.offset = size / 2f;
		borders.size = size;

		GameObject blockades = new GameObject("F2d_Blockades");
		Ferr2D_Path path = blockades.AddComponent<Ferr2D_Path>();
		path.pathVerts = new List<Vector2> { new Vector2(0, 0), new Vector2(0, size.y), size, new Vector2(size.x, 0) };
		blockades.AddComponent<Ferr2DT_PathTerrain>();
		// The main boss page's background, hidden by the loader.
		if (name.StartsWith("W01_Room_21_MainBoss")) new GameObject("W01_Background_FERR_01");
	}

	// ---- Helpers -------------------------------------------------------------------------------------

	static GameObject Child(GameObject parent, string name)
	{
		GameObject child = new GameObject(name);
		child.transform.SetParent(parent.transform, false);
		return child;
	}

	static T Add<T>(GameObject parent, string name) where T : Component
	{
		return Child(parent, name).AddComponent<T>();
	}

	// A sound the game plays: a SoundTrigger prefab with one silent clip.
	public static SoundTrigger Sound(string name)
	{
		SoundTrigger trigger = StandIn.NewPrefab(name).AddComponent<SoundTrigger>();
		trigger.effects.Add(Silent(name));
		return trigger;
	}

	static AudioClip Silent(string name)
	{
		return AudioClip.Create(name, 44100, 1, 44100, false);
	}

	static List<Sprite> Sprites(int count)
	{
		List<Sprite> sprites = new List<Sprite>();
		for (int i = 0; i < count; i++)
		{
			sprites.Add(Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero));
		}
		return sprites;
	}

	// The inspector's serialized lists are the ones OnValidate keeps in line with the enums.
	static void Validate(MonoBehaviour component)
	{
		component.GetType().GetMethod("OnValidate", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
			.Invoke(component, null);
	}

	static void SetStatic(Type type, string field, object value)
	{
		type.GetField(field, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).SetValue(null, value);
	}
}
