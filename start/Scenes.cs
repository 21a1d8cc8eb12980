// The scenes of the game as the start paths load them. Unity's scene files are not here, so each scene
// name is registered with the engine stand-in together with a builder of the objects and inspector
// references that the game's code on those paths reads; nothing more. Shared by the start and the tests.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Events;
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
		// The flag goes back to false, so the next CommonElementsLoader to wake finds the
		// persistent elements not yet loaded and loads them again.
		CommonElementsLoader.wasPersistentElementsLoaded = false;
		// The field is set through reflection, which finds it whether it is public or not.
		// GetField returns null when no static of that name exists, and SetStatic then throws
		// instead of skipping it.
		SetStatic(typeof(CommonElementsLoader), "previouslyLoadedWorld", -1);
		World.additiveElementsLoaded = false;
		// WorldGenerator is looked up by its name in World's assembly. If that assembly holds no
		// such type, GetType returns null and SetStatic throws.
		SetStatic(typeof(World).Assembly.GetType("WorldGenerator"), "initialLevel", null);
		// The camera distance goes back to its base value, so a zoom left over from an earlier run
		// does not carry into the next one.
		CameraController.cameraDistance = CameraController.baseCameraDistance;
		// Clearing the singleton's instance means the next start path finds no module from an
		// earlier run.
		SetStatic(typeof(OnlineRequestsModule), "instance", null);
	}

	/// <summary>
	/// Registers every scene the start paths load: "MainMenu", "CommonElements", "PersistentElements",
	/// "UIElements" and one scene per room of levelDescriptions.
	/// </summary>
	public static void RegisterAll()
	{
		// Both collections are emptied first, so calling RegisterAll again replaces the rooms
		// instead of adding them a second time.
		RoomNames.Clear();
		// BuildRoom and the boss cheat panel read this dictionary when a scene loads, not at
		// registration, so they see whatever the latest RegisterAll left in it.
		descriptions.Clear();
		// ReadLevelDescriptions also hands back a byte array through its out parameter; it is
		// discarded here.
		foreach (LevelDescription description in World.ReadLevelDescriptions(out byte[] _))
		{
			// RoomNames keeps the order of the descriptions. That order becomes the build's scene
			// list (BuildPersistentElements) and the order of a boss's scenes (BuildCheatPanels).
			RoomNames.Add(description.name);
			// The indexer overwrites, so if two descriptions share a name the dictionary keeps the
			// later one while RoomNames lists the name twice.
			descriptions[description.name] = description;
		}

		// Loading "MainMenu" builds nothing but a CommonElementsLoader on an object named
		// "CommonElements"; the menu itself comes from the UIElements scene.
		StandIn.RegisterScene("MainMenu", () => new GameObject("CommonElements").AddComponent<CommonElementsLoader>());
		// This is the same builder as for "MainMenu", so both scene names give one loader object.
		StandIn.RegisterScene("CommonElements", () => new GameObject("CommonElements").AddComponent<CommonElementsLoader>());
		// These two builders are passed as method groups and run each time their scene is loaded.
		StandIn.RegisterScene("PersistentElements", BuildPersistentElements);
		StandIn.RegisterScene("UIElements", BuildUIElements);
		// The two world scenes share one builder. Only the world prefix changes, which names the
		// effect prefabs and adds the spider bot for "W02".
		StandIn.RegisterScene("AdditionalW01", () => BuildWorldPrefabReference("W01"));
		StandIn.RegisterScene("AdditionalW02", () => BuildWorldPrefabReference("W02"));
		// Each room registers under its own description name, so the name the game loads must
		// match a levelDescriptions entry exactly.
		foreach (string room in RoomNames)
		{
			// Each lambda captures its own local. BuildRoom(name) therefore runs with that room's
			// name later, when the scene is loaded, and not during registration.
			string name = room;
			// BuildRoom looks the size up in descriptions at load time. A room name that is no
			// longer in the dictionary throws KeyNotFoundException then.
			StandIn.RegisterScene(name, () => BuildRoom(name));
		}
	}

	// ---- PersistentElements: the GM object, the world and its map, cameras, the player -------------

	public static void BuildPersistentElements()
	{
		// The game object that carries the game-wide components (data, session, options, music,
		// time, combo, GameMaster).
		GameObject gmObject = new GameObject("GM");
		// It is tagged "GM", the tag this object is given for the components that look it up.
		gmObject.tag = "GM";

		// The build is flagged as not standalone, under the build name "Steam".
		BuildVersion buildVersion = gmObject.AddComponent<BuildVersion>();
		buildVersion.buildName = "Steam";
		buildVersion.isStandaloneBuild = false;
		// The scene list is a copy of RoomNames taken now. A later RegisterAll changes RoomNames
		// but not this list.
		buildVersion.scenesInBuild = new List<string>(RoomNames);

		// GameData's lists are built on the component after it is added. The order below matters:
		// the lists are set to empty, OnValidate fills them, then entries are changed by index.
		GameData gameData = gmObject.AddComponent<GameData>();
		// Both lists start empty so that Validate's OnValidate can fill them with one entry per
		// enum value.
		gameData.challenges = new List<GameData.Challenge>();
		// Achievements are indexed by AchievementName further down, so this list must be filled by
		// Validate before those lines run.
		gameData.achievements = new List<GameData.Achievement>();
		// OnValidate is called through reflection, as the editor would call it, to size the
		// serialized lists to their enums.
		Validate(gameData);
		// Each challenge counts the stat its name says over the hero's lifetime (None counts nothing).
		string[] challengeStats = { "SundewsKilled", "BossesKilled", "SniperRifleKills", "ShotgunKills", "BazookaKills" };
		// The values pair with challengeStats by position: SundewsKilled 10, BossesKilled 3, then
		// 10 kills for each of the three guns.
		int[] challengeValues = { 10, 3, 10, 10, 10 };
		// Index i + 1 skips challenge 0, so i = 0 configures challenges[1] with SundewsKilled and
		// 10, and i = 4 configures challenges[5] with BazookaKills and 10.
		for (int i = 0; i < challengeStats.Length; i++)
		{
			// Enum.Parse<T> throws ArgumentException if a name here is not a StatsNames member, so
			// a renamed stat fails at scene load.
			gameData.challenges[i + 1].relatedStat = Enum.Parse<HeroStats.StatsNames>(challengeStats[i]);
			// The required value is the count of that stat the challenge waits for.
			gameData.challenges[i + 1].requiredValue = challengeValues[i];
		}
		// Unlocks and switches (read as value > 0) have one level, the other skills three (ComboRegen
		// divides by 4 - value). A hero level is a skill point spent: its ink cost rises by 100 a level.
		string[] switches = { "SeeHidden", "DetectBosses", "GranadesOnNextWorld", "GranadesOnPackage", "ComboGrenades",
			"SuperGrenade", "GranadesDropFromEnemies", "MultiKillComboTime" };
		// What a level of each graded skill adds: the percent of the modifiers read through GetModifier and of the
		// chances the code counts a level; one for the counts (shields, uses, grenades, potions, seconds, armor).
		Dictionary<string, float> perLevel = new Dictionary<string, float>
		{
			{ "ReloadSpeed", 20 }, { "HealthPoints", 20 }, { "CriticalChance", 5 }, { "InkPickupRange", 25 }, { "CriticalDamage", 10 },
			{ "ComboTime", 20 }, { "InkLifeTime", 25 }, { "HealthDropChance", 10 }, { "ComboCriticalChance", 3 }, { "ComboReloadSpeed", 10 },
			{ "ComboShield", 1 }, { "Teleport", 1 }, { "ComboShieldTime", 25 }, { "StompComboTime", 50 }, { "GrenadesCapacity", 1 },
			{ "GrenadesBonusInk", 10 }, { "GrenadesComboTime", 50 }, { "ArmorDurability", 50 }, { "PotionsDrinker", 1 }, { "ComboRegen", 1 },
			{ "SuperPowerCooldown", 5 }, { "SuperPowerBonusInk", 25 }, { "SuperPowerAfterEffect", 10 }, { "SuperPowerBonusHealth", 4 },
			{ "SuperPowerUsages", 1 }, { "ComboShieldInkRange", 5 }, { "ComboShieldGrenadePower", 10 }, { "ArmorRepairOnNewPage", 1 },
			{ "SuperPowerShield", 1 }
		};
		// The cost list starts with one entry, 100, and grows by one entry per step of the loops
		// below.
		gameData.heroLevelCostList = new List<int> { 100 };
		// This pass sets each parameter's level cap, its per-level increase and its display type,
		// and extends the cost list.
		foreach (GameData.PlayerParameter parameter in gameData.playerParameters)
		{
			// A name starting with "Unlock" or listed in switches gets one level; every other
			// parameter gets three. For example, "UnlockShotgun" gets 1 and "ReloadSpeed" gets 3.
			parameter.maxValue = parameter.name.StartsWith("Unlock") || Array.IndexOf(switches, parameter.name) >= 0 ? 1 : 3;
			// TryGetValue writes straight into the field. A name missing from perLevel gets 0, the
			// default for a float, which does not match the Text test below.
			perLevel.TryGetValue(parameter.name, out parameter.percentIncreasePerUpgrade);
			// A count shows its level in its own words (ComboRegen's as the seconds left), not as a percent.
			if (parameter.percentIncreasePerUpgrade == 1) parameter.typeOfSkillUpgrade = GameData.TypeOfSkillUpgrade.Text;
			// For a parameter with maxValue levels, level i adds i + 1 costs. A one-level
			// parameter adds 1 entry; a three-level one adds 1 + 2 + 3 = 6.
			for (int i = 0; i < parameter.maxValue; i++)
			{
				// Each new entry is 100 times the list's new length, so the list reads 100, 200,
				// 300 and so on. With one entry (100) in the list, the next added is 100 × 2 =
				// 200.
				for (int point = 0; point <= i; point++) gameData.heroLevelCostList.Add(100 * (gameData.heroLevelCostList.Count + 1));
			}
		}
		// The achievements whose requiredValue the code reads: combo, seconds, kills.
		gameData.achievements[(int)GameData.AchievementName.KillBossWithCombo].requiredValue = 50;
		// Each requiredValue is written by casting the achievement's enum value to a list index,
		// which relies on Validate having made the list as long as the enum.
		gameData.achievements[(int)GameData.AchievementName.KillBossInShortTime].requiredValue = 60;
		// The values are set only on the achievements named here; every other achievement keeps
		// whatever OnValidate gave it.
		gameData.achievements[(int)GameData.AchievementName.AwesomeCombo].requiredValue = 100;
		gameData.achievements[(int)GameData.AchievementName.MultiKillMaster].requiredValue = 5;
		gameData.achievements[(int)GameData.AchievementName.BarrelMultiKill].requiredValue = 3;
		// One colour list per player colour type: the loop runs up to the NumColors value, so that
		// sentinel gets no list.
		gameData.colorsLists = new List<ColorListWrapper>();
		// Each list offers the same two colours, white and red.
		for (int i = 0; i < (int)GameData.PlayerColorType.NumColors; i++)
		{
			gameData.colorsLists.Add(new ColorListWrapper { list = new List<Color> { Color.white, Color.red } });
		}
		// Two looks of each part that the customisation shows (hair, beard, warpaint, head add, gender) and two colours each.
		for (int i = 0; i < 5; i++)
		{
			// The first five customisable parts each get two looks, which matches the two sprites
			// every head part's ChooseAppearance gets in BuildPlayer.
			gameData.playerCustomizables[i].numElements = 2;
		}
		// Every custom colour entry also offers two choices, the two colours of its colorsLists
		// list.
		foreach (GameData.PlayerCustomColors color in gameData.playerCustomColors)
		{
			color.numElements = 2;
		}

		// Inventory and SessionData sit on the GM object beside GameData.
		Inventory inventory = gmObject.AddComponent<Inventory>();
		SessionData sessionData = gmObject.AddComponent<SessionData>();
		// The session knows the inventory, and GameData knows the session, so code that holds
		// GameData can reach both.
		sessionData.inventory = inventory;
		// The player is added to the session later, at the end of BuildPersistentElements, once
		// BuildPlayer has made it.
		gameData.sessionData = sessionData;

		// Options and two audio sources are added to the GM object; the sources are not assigned
		// to any field here.
		gmObject.AddComponent<GameOptions>();
		gmObject.AddComponent<AudioSource>();
		gmObject.AddComponent<AudioSource>();
		// Every clip the music manager holds is a silent one-second clip named for its role.
		MusicManager music = gmObject.AddComponent<MusicManager>();
		// One clip per combo level, one per boss-fight stage.
		music.clips = new List<AudioClip> { Silent("Music"), Silent("Combo1"), Silent("Combo2"), Silent("Combo3"), Silent("Combo4") };
		// Three boss-fight clips and a single menu clip, all silent.
		music.bossFightClips = new List<AudioClip> { Silent("Boss1"), Silent("Boss2"), Silent("Boss3") };
		music.menuClips = new List<AudioClip> { Silent("MenuMusic") };
		// Time and combo systems join the GM object before GameMaster is added.
		gmObject.AddComponent<TimeManager>();
		gmObject.AddComponent<ComboSystem>();
		// GameMaster is the last component added to the GM object, after the data, session and
		// systems it sits beside.
		GameMaster gameMaster = gmObject.AddComponent<GameMaster>();
		// The address string is copied into the field now. Changing Scenes.AnalyticsAddress
		// afterwards only reaches GameMasters built later.
		gameMaster.analyticsAddress = AnalyticsAddress;
		// The navigation prefab is put on the "Ignore Raycast" layer, with a polygon collider and
		// a PolyNav2D.
		GameObject polynav = StandIn.NewPrefab("PolyNav");
		polynav.layer = LayerMask.NameToLayer("Ignore Raycast");
		polynav.AddComponent<PolygonCollider2D>();
		polynav.AddComponent<PolyNav2D>();
		// GameMaster keeps the prefab to make copies from; this object is not part of the loaded
		// scene's own content.
		gameMaster.polynavPrefab = polynav;

		// The world manager starts with no levels loading in the background.
		World world = new GameObject("WorldManager").AddComponent<World>();
		world.backgroundLoadingLevels = new List<string>();
		// Unity's serializer fills a field of a [Serializable] class with an empty instance.
		world.currentLevel = (Level)RuntimeHelpers.GetUninitializedObject(typeof(Level));
		// The map is built right after the world, on its own canvas object.
		BuildWorldMap();

		// The prefab reference object is built next; its prefabs are referenced from this scene.
		BuildPrefabReference();

		// The main camera is tagged "MainCamera", so Camera.main finds it.
		GameObject mainCamera = new GameObject("Main Camera");
		mainCamera.tag = "MainCamera";
		mainCamera.AddComponent<Camera>();
		// It follows the player with no dead zone (Margin 0).
		mainCamera.AddComponent<CameraController>().Smoothing = new Vector2(4f, 4f);
		// Shake and the vignette child sit on the camera that CameraController moves.
		mainCamera.AddComponent<CameraShake>();
		// "Camera_Vinete" has no components; it is only a child found by its name.
		new GameObject("Camera_Vinete").transform.SetParent(mainCamera.transform);

		// The GUI camera carries DontDestroyOnLoadScript and the blood animator that GuiCamera
		// drives.
		GameObject guiCameraObject = new GameObject("GuiCamera");
		guiCameraObject.AddComponent<DontDestroyOnLoadScript>();
		GuiCamera guiCamera = guiCameraObject.AddComponent<GuiCamera>();
		guiCamera.bloodAnimator = guiCameraObject.AddComponent<Animator>();
		// The super-power frame is a child of the GUI camera, with its own animator and sprite
		// renderer.
		GameObject superPowerFrame = Child(guiCameraObject, "SuperPower");
		SuperPowerUI superPowerUi = superPowerFrame.AddComponent<SuperPowerUI>();
		superPowerUi.anim = superPowerFrame.AddComponent<Animator>();
		superPowerUi.targetGraphic = superPowerFrame.AddComponent<SpriteRenderer>();
		// The frame colours nothing: its colorables array is empty.
		superPowerUi.colorables = new ChooseColor[0];
		// One appearance per Powers value, each with its own silent sound trigger named after the
		// power plus "Sound", such as "IceBlastSound".
		foreach (PlatformerCharacter2D.Powers power in Enum.GetValues(typeof(PlatformerCharacter2D.Powers)))
		{
			superPowerUi.superPowerApperances.Add(new SuperPowerUI.SuperPowerApperance { powerType = power, superPowerSoundTrigger = Sound(power + "Sound") });
		}
		// GuiCamera holds the frame's SuperPowerUI, which was built before this assignment.
		guiCamera.superPowerUi = superPowerUi;

		// The player is built last, once the session exists, so the session can take it at once.
		PlatformerCharacter2D player = BuildPlayer();
		// SessionData.player is the hero built here.
		sessionData.player = player;
		player.teleportParticleSystem = StandIn.NewPrefab("TeleportParticle").AddComponent<ParticleSystem>();
		// The crosshair gets the player in its player field, so it is built after the player.
		BuildCrosshair(player);
	}

	static void BuildWorldMap()
	{
		// The world map lives on its own canvas, which starts disabled.
		GameObject canvasObject = new GameObject("MapCanvas");
		Canvas canvas = canvasObject.AddComponent<Canvas>();
		canvas.enabled = false;
		// WorldMap gets the canvas it was built under.
		GameObject mapObject = Child(canvasObject, "WorldMap");
		WorldMap map = mapObject.AddComponent<WorldMap>();
		map.canvas = canvas;
		// The "Tiles" and "Entrances" children are not stored in fields, so they exist only as
		// children named that way.
		Child(mapObject, "Tiles");
		Child(mapObject, "Entrances");
		// Package and boss icons go under their own groups.
		map.packagesGroup = Child(mapObject, "Packages");
		map.bossesGroup = Child(mapObject, "Bosses");
		// The background image and the in-game map are children of the canvas, beside the map.
		map.backgroundImage = Child(canvasObject, "Background").AddComponent<Image>();
		map.inGameMap = Child(canvasObject, "InGameMap");
		map.inGameMap.AddComponent<Animator>();
		// Each tile sprite comes in an empty and a filled form, the same count for both lists.
		map.mapTiles = Sprites(16);
		map.mapTilesFilled = Sprites(16);
		// Entrances have two sprites. Open entrances are white and closed ones black, three
		// colours in each list.
		map.entrancesSprites = Sprites(2);
		map.openEntrancesColors = new List<Color> { Color.white, Color.white, Color.white };
		map.closedEntrancesColors = new List<Color> { Color.black, Color.black, Color.black };
		// "Tutorial" is an empty child found by its name.
		Child(canvasObject, "Tutorial");
		GameObject fastTravelTutorial = Child(canvasObject, "Tutorial_FastTravel");
		fastTravelTutorial.AddComponent<Text>();
		// The fast-travel hint is a localized Text that reads its string by the key
		// "Tutorial.FastTravel".
		fastTravelTutorial.AddComponent<SmartLocalization.Editor.LocalizedText>().localizedKey = "Tutorial.FastTravel";
		GameObject usages = Child(canvasObject, "TeleportUsages");
		// The teleport panel has three Text children: count, title and field.
		map.teleportUsages = Add<Text>(usages, "Count");
		map.teleportTitleText = Add<Text>(usages, "Title");
		map.teleportUsagesFieldText = Add<Text>(usages, "Field");
	}

	static void BuildPrefabReference()
	{
		// This object carries PrefabReference and ColorManager for the prefabs and colours.
		GameObject referenceObject = new GameObject("PrefabReference");
		PrefabReference reference = referenceObject.AddComponent<PrefabReference>();
		// Every prefab below goes into this one list, in the order it is added.
		reference.prefabs = new List<GameObject>();

		// The player's map icon is an Image prefab named "Player".
		GameObject playerIcon = StandIn.NewPrefab("Player");
		playerIcon.AddComponent<Image>();
		reference.prefabs.Add(playerIcon);

		// A map tile prefab pairs an Image with MapTile.
		GameObject tile = StandIn.NewPrefab("MapTile");
		tile.AddComponent<Image>();
		tile.AddComponent<MapTile>();
		reference.prefabs.Add(tile);

		// An entrance icon with an "Arrow" image as its child.
		GameObject entrance = StandIn.NewPrefab("Entrance");
		entrance.AddComponent<Image>();
		StandIn.NewPrefab("Arrow", entrance.transform).AddComponent<Image>();
		reference.prefabs.Add(entrance);

		// The three map icons. Only the boss icon has an animator; it is added in the unnumbered
		// line below.
		foreach (string icon in new[] { "Icon_Package", "Icon_Shop", "Icon_Boss" })
		{
			GameObject iconPrefab = StandIn.NewPrefab(icon);
			// A killed boss's icon plays "Killed".
			if (icon == "Icon_Boss") iconPrefab.AddComponent<Animator>();
			reference.prefabs.Add(iconPrefab);
		}

		// Blood debris is a physics body that leaves a stain prefab behind, with three stain
		// sprites.
		GameObject blood = StandIn.NewPrefab("BloodDebris_02");
		blood.AddComponent<Rigidbody2D>();
		BloodDebris bloodDebris = blood.AddComponent<BloodDebris>();
		bloodDebris.bloodStainPrefab = StandIn.NewPrefab("BloodStain");
		bloodDebris.bloodStainPrefab.AddComponent<SpriteRenderer>();
		// Sprites returns a list; ToArray fits the array field.
		bloodDebris.stainSprites = Sprites(3).ToArray();
		reference.prefabs.Add(blood);

		// The audio source prefab is kept in its own field rather than in the list.
		reference.audioSourcePrefab = StandIn.NewPrefab("AudioSource");
		reference.audioSourcePrefab.AddComponent<AudioSource>();

		// The enemy health bar's HealthBar fades through a CanvasGroup and fills an Image named
		// "Fill".
		GameObject bar = StandIn.NewPrefab("EnemyHealthBar");
		HealthBar healthBar = bar.AddComponent<HealthBar>();
		healthBar.canvasGroup = bar.AddComponent<CanvasGroup>();
		healthBar.fill = StandIn.NewPrefab("Fill", bar.transform).AddComponent<Image>();
		reference.prefabs.Add(bar);

		// The consumables spawner drops either a potion or a grenade.
		GameObject consumables = StandIn.NewPrefab("ConsumablesPrefab");
		SpawnConsumablesOnDestroy spawner = consumables.AddComponent<SpawnConsumablesOnDestroy>();
		// The only listed consumable is the potion, which heals 25.
		spawner.consumablesPrefabs = new List<GameObject> { Consumable("Potion") };
		spawner.consumablesPrefabs[0].GetComponent<Consumable>().healingAmount = 25;
		spawner.grenadesConsumable = Consumable("GrenadeConsumable");
		// The grenade consumable's type is set to Grenade. The potion keeps the type its
		// Consumable component starts with.
		spawner.grenadesConsumable.GetComponent<Consumable>().typeOfConsumable = global::Consumable.ConsumableType.Grenade;
		reference.prefabs.Add(consumables);

		// The text cloud prefab holds a Text child named "Text".
		GameObject cloud = StandIn.NewPrefab("TextCloud");
		cloud.AddComponent<TextCloud>();
		StandIn.NewPrefab("Text", cloud.transform).AddComponent<Text>();
		reference.prefabs.Add(cloud);

		GameObject travel = StandIn.NewPrefab("FastTravel_Btn");
		// The fast-travel button prefab holds its Button on a child named "Button".
		travel.AddComponent<FastTravelButton>().button = StandIn.NewPrefab("Button", travel.transform).AddComponent<Button>();
		reference.prefabs.Add(travel);

		// The two UI click and select sounds are added as their SoundTrigger's game objects.
		reference.prefabs.Add(Sound("TriggerUIClick").gameObject);
		reference.prefabs.Add(Sound("TriggerUISelect").gameObject);
		// A drone with a physics body.
		GameObject drone = StandIn.NewPrefab("Drone");
		drone.AddComponent<Rigidbody2D>();
		drone.AddComponent<FlyingDrone>();
		reference.prefabs.Add(drone);
		// "TurretPack" is added as the object that holds its Rigidbody2D.
		reference.prefabs.Add(StandIn.NewPrefab("TurretPack").AddComponent<Rigidbody2D>().gameObject);
		// Prefabs with no components, present under their names.
		foreach (string name in new[] { "F2D_DeckBorder", "SuperPower_Active", "Package_Small", "Package_Show", "Enemy_Fire_Start",
			"Enemy_Fire_End", "Enemy_Frozen_Start", "Enemy_Frozen_End", "LevelEntrance_Light_NextPage_01", "LevelEntrance_Light_NextPage_02" })
		{
			// Each is an empty prefab named as listed.
			reference.prefabs.Add(StandIn.NewPrefab(name));
		}

		// The walls that close a boss room's entrances (RoomClosing), one per direction.
		foreach (string direction in new[] { "Up", "Right", "Down", "Left" })
		{
			// Each blocker is named "DoorBlocker_" plus its direction, such as "DoorBlocker_Up".
			GameObject blocker = StandIn.NewPrefab("DoorBlocker_" + direction);
			// The wall animates in and hides with particles.
			blocker.AddComponent<Animator>();
			blocker.AddComponent<BlockadeWall>().hideParticles = StandIn.NewPrefab("BlockadeHide").AddComponent<ParticleSystem>();
			// Its "Wall" collider starts disabled.
			StandIn.NewPrefab("Wall", blocker.transform).AddComponent<BoxCollider2D>().enabled = false;
			// All four blockers are added to the list.
			reference.prefabs.Add(blocker);
		}

		// The named colours that room pieces ask for (ChooseColor and its kin): one colour per page, sub-index 0-3.
		referenceObject.AddComponent<ColorManager>().availableColorsList = new List<ColorManager.ColorInstance> {
			new ColorManager.ColorInstance { colorKeyName = "Background", pageColorsList = new List<Color> {
				new Color(0.95f, 0.9f, 0.75f), new Color(0.75f, 0.85f, 0.95f), new Color(0.9f, 0.75f, 0.7f), new Color(0.6f, 0.55f, 0.7f) } },
			new ColorManager.ColorInstance { colorKeyName = "Terrain", pageColorsList = new List<Color> {
				new Color(0.4f, 0.3f, 0.2f), new Color(0.25f, 0.35f, 0.45f), new Color(0.45f, 0.25f, 0.2f), new Color(0.2f, 0.15f, 0.3f) } },
		};
	}

	// A potion or grenade that an enemy drops.
	static GameObject Consumable(string name)
	{
		// A pickup is a physics body with a circle collider.
		GameObject consumable = StandIn.NewPrefab(name);
		consumable.AddComponent<Rigidbody2D>();
		consumable.AddComponent<CircleCollider2D>();
		// Consumable is read back after this call to set healing or type.
		consumable.AddComponent<Consumable>();
		// Its sprite renderer sits on a child named "Sprite".
		StandIn.NewPrefab("Sprite", consumable.transform).AddComponent<SpriteRenderer>();
		// The caller adds the result to the spawner's lists.
		return consumable;
	}

	// The world's additive scene ("AdditionalW01", "AdditionalW02"): its WorldPrefabReference with the
	// player's move, dash and stomp effects, the shots' hit effects and the world's own prefabs.
	static void BuildWorldPrefabReference(string world)
	{
		// The reference object is named after the world, such as "W01PrefabReference".
		WorldPrefabReference reference = new GameObject(world + "PrefabReference").AddComponent<WorldPrefabReference>();
		// Its prefab list starts empty; only "W02" adds to it.
		reference.prefabs = new List<GameObject>();
		// Each effect prefab is named with the world prefix, for example "W02_FxPlayerMove".
		reference.playerMoveEffectPrefab = StandIn.NewPrefab(world + "_FxPlayerMove");
		reference.playerMoveEffectPrefab.AddComponent<ParticleSystem>();
		reference.playerGroundDashEffectPrefab = StandIn.NewPrefab(world + "_FxGroundDash");
		reference.playerGroundDashEffectPrefab.AddComponent<ParticleSystem>();
		// The stomp debris is a physics body that ObjectTimeDestroy removes after a while.
		reference.playerStompDebrisEffectPrefab = StandIn.NewPrefab(world + "_StompDebris");
		reference.playerStompDebrisEffectPrefab.AddComponent<Rigidbody2D>();
		reference.playerStompDebrisEffectPrefab.AddComponent<ObjectTimeDestroy>();
		// The hit effects on ground and wall are particle systems held directly in their fields.
		reference.playerHitGroundParticleSystem = StandIn.NewPrefab(world + "_HitGround").AddComponent<ParticleSystem>();
		reference.playerHitWallParticleSystem = StandIn.NewPrefab(world + "_HitWall").AddComponent<ParticleSystem>();
		// The world string is compared exactly, so only "W02" gets the spider bot.
		if (world == "W02")
		{
			// The bot goes into the W02 list.
			reference.prefabs.Add(SpiderBot());
		}
	}

	// The spider bot a W02SpiderDoor drops: a shooting spider that walks the ground it lands on.
	static GameObject SpiderBot()
	{
		// The bot is put on the "Enemy" layer.
		GameObject bot = StandIn.NewPrefab("W02_SpiderBot_01");
		bot.layer = LayerMask.NameToLayer("Enemy");
		// A box-bodied physics object that can flip.
		bot.AddComponent<Rigidbody2D>();
		bot.AddComponent<BoxCollider2D>();
		bot.AddComponent<FlippableObject>();
		// Its gun has a fire point and a shoot effect as children.
		Firearm gun = StandIn.NewPrefab("Firearm", bot.transform).AddComponent<Firearm>();
		gun.firePoint = StandIn.NewPrefab("FirePoint", gun.transform).transform;
		gun.fxShoot = StandIn.NewPrefab("ShootFx", gun.transform).AddComponent<ParticleSystem>();
		// ShootingObject aims from the "Head" child and owns the animator.
		ShootingObject shooter = bot.AddComponent<ShootingObject>();
		shooter.enemyHead = StandIn.NewPrefab("Head", bot.transform).transform;
		shooter.anim = bot.AddComponent<Animator>();
		// The state machine shares the shooter's animator.
		bot.AddComponent<SpiderStateMachine>().animator = shooter.anim;
		// The action control drives a separate body animator on the "Body" child.
		bot.AddComponent<SpiderActionControl>().bodyAnimator = StandIn.NewPrefab("Body", bot.transform).AddComponent<Animator>();
		// The bot goes back to BuildWorldPrefabReference, which adds it to the W02 list.
		return bot;
	}

	// ---- The player and the children it finds by name ------------------------------------------------

	static PlatformerCharacter2D BuildPlayer()
	{
		// The hero object is named "Player_02", tagged "Player" and put on the "Player" layer.
		GameObject go = new GameObject("Player_02");
		go.tag = "Player";
		go.layer = LayerMask.NameToLayer("Player");
		// A Rigidbody2D gives the hero physics.
		go.AddComponent<Rigidbody2D>();
		// The player's place is at its feet (AlignWithGround puts it on the ground): the body is 3 high above it.
		BoxCollider2D box = go.AddComponent<BoxCollider2D>();
		// A 1 × 3 box with offset (0, 1.5) spans y 0 to 3 above the object's position.
		box.size = new Vector2(1f, 3f);
		// Without this offset the box would be centred on the feet and reach below the ground.
		box.offset = new Vector2(0f, 1.5f);

		// The points line up with x and y by index; all three arrays have nine entries.
		string[] points = { "GroundCheck_01", "GroundCheck_02", "GroundCheck_03", "CeilingCheck",
			"Player_CenterPoint", "Player_TopPoint", "Player_BottomPoint", "DronePosition", "HitNumberPoint" };
		// The three ground checks sit at x −0.4, 0 and 0.4, inside the box's half-width of 0.5.
		float[] x = { -0.4f, 0f, 0.4f, 0f, 0f, 0f, 0f, -1f, 0f };
		// The ceiling check sits at y 3, the top of the box, and the centre point at y 1.5. For
		// example, points[3] "CeilingCheck" lands at (0, 3, 0).
		float[] y = { 0f, 0f, 0f, 3f, 1.5f, 3f, 0f, 3f, 3f };
		for (int i = 0; i < points.Length; i++)
		{
			// Child keeps local coordinates, so the local position is relative to the player.
			Child(go, points[i]).transform.localPosition = new Vector3(x[i], y[i], 0f);
		}
		// Plain sprite parts found by name.
		foreach (string shape in new[] { "DashAdd", "StompAdd", "Player_Shadow", "ReloadBar_01", "ReloadBar_02" })
		{
			Child(go, shape).AddComponent<SpriteRenderer>();
		}
		// The dash and stomp animations have their own animators.
		Child(go, "Dash").AddComponent<Animator>();
		Child(go, "Stomp").AddComponent<Animator>();
		// BloodOnFace is kept in a local because PlatformerCharacter2D, which takes it, is added
		// further down.
		GameObject bloodOnFace = Child(go, "BloodOnFace");

		// Graphics carries the body animator; Head has its own rotation and animator.
		GameObject graphics = Child(go, "Graphics");
		graphics.AddComponent<Animator>();
		GameObject head = Child(graphics, "Head");
		head.AddComponent<HeadRotation>();
		// This animator is handed to both the character and the weapon controller below.
		Animator headAnimator = head.AddComponent<Animator>();
		// Each head part gets a renderer and a two-sprite ChooseAppearance, which matches
		// numElements 2.
		foreach (string part in new[] { "Hair", "Hair_L", "Hair_S", "Beard", "Beard_L", "Beard_S", "HeadAdd", "HeadAdd_Light", "Paint" })
		{
			// Child returns the new object, which gets both components.
			GameObject partObject = Child(head, part);
			partObject.AddComponent<SpriteRenderer>();
			partObject.AddComponent<ChooseAppearance>().sprites = Sprites(2);
		}
		// Hair, beard and paint can also be coloured. Find looks up the children made above, so a
		// renamed part would return null and throw.
		foreach (string part in new[] { "Hair", "Beard", "Paint" })
		{
			// ChooseColor is added beside the ChooseAppearance already on these parts.
			head.transform.Find(part).gameObject.AddComponent<ChooseColor>();
		}
		// The colourable parts of the head that have no appearance choice.
		foreach (string part in new[] { "Eyebrow_01", "Eyebrow_02", "Base", "Neck_01", "Ear_01", "Hand_01", "Hand_02" })
		{
			GameObject partObject = Child(head, part);
			partObject.AddComponent<SpriteRenderer>();
			partObject.AddComponent<ChooseColor>();
		}
		// The eyes exist only as named children.
		Child(head, "Eye_01");
		Child(head, "Eye_02");
		// The body's sprite parts sit directly under Graphics.
		foreach (string part in new[] { "Hat_Front", "Hat_Back", "Body_01", "Arm_01", "Arm_02", "Glow_01", "ShoulderArmor_01",
			"Shoe_02", "Shoe_01_Side", "Shoe_01_Front" })
		{
			Child(graphics, part).AddComponent<SpriteRenderer>();
		}
		// What a puppet of the graphics (CreatePuppet, PuppetDecapitation) finds, with its camera, off until then.
		foreach (string part in new[] { "LaserSight", "Body", "Arm_01_All", "Shoe_01", "Hat" })
		{
			// These children stay empty.
			Child(graphics, part);
		}
		// The render camera is switched off until a puppet needs it.
		Child(graphics, "RenderTextureCamera").AddComponent<Camera>().gameObject.SetActive(false);
		// The revolver template: damage 10, one bullet, a clip of 10, speed 20.
		Firearm firearm = BuildFirearm("Firearm", WeaponType.Revolver, 10, 1, 10, 20);
		// The hero holds a copy of the template, while defaultFirearm keeps the template itself at
		// index 0.
		GameObject weapon = UnityEngine.Object.Instantiate(firearm.gameObject);
		// Instantiate names the copy with "(Clone)", so the name is set back to "Firearm".
		weapon.name = "Firearm";
		// False for worldPositionStays keeps the copy's local values under Graphics.
		weapon.transform.SetParent(graphics.transform, false);
		// The gun sits at y 1.5, the body's centre.
		weapon.transform.localPosition = new Vector3(0f, 1.5f, 0f);

		// The character component comes after all the children it finds by name.
		PlatformerCharacter2D character = go.AddComponent<PlatformerCharacter2D>();
		// whatIsGround is private, so it is set through reflection. The mask sets one bit per
		// layer: bit 0 for Default and the bit of CollisionOneWay.
		typeof(PlatformerCharacter2D).GetField("whatIsGround", BindingFlags.Instance | BindingFlags.NonPublic)
			.SetValue(character, (LayerMask)(1 << LayerMask.NameToLayer("Default") | 1 << LayerMask.NameToLayer("CollisionOneWay")));
		// GetFields() lists the public fields, and every one of type SoundTrigger gets a silent
		// trigger named after the field.
		foreach (FieldInfo field in typeof(PlatformerCharacter2D).GetFields())
		{
			if (field.FieldType == typeof(SoundTrigger))
			{
				// A new SoundTrigger prefab is made for each such field.
				field.SetValue(character, Sound(field.Name));
			}
		}
		// One hit-number prefab serves both the health hits and the armour hits.
		character.hitNumber = character.armorHitNumber = BuildHitNumber();
		// The point is found by its name among the children made above.
		character.hitNumberPoint = go.transform.Find("HitNumberPoint");
		character.grenadePickupText = StandIn.NewPrefab("GrenadePickupText").transform;
		character.grenadeFullText = StandIn.NewPrefab("GrenadeFullText").transform;
		// These effects are children of the player, while fxPlayerLand is a separate prefab.
		character.fxPlayerDead = Child(go, "FxPlayerDead").AddComponent<ParticleSystem>();
		character.fxPlayerMove = Child(go, "FxPlayerMove").AddComponent<ParticleSystem>();
		character.fxGroundDash = Child(go, "FxGroundDash").AddComponent<ParticleSystem>();
		character.fxStompLand = Child(go, "FxStompLand").AddComponent<ParticleSystem>();
		character.fxPlayerLand = StandIn.NewPrefab("FxPlayerLand").AddComponent<ParticleSystem>();
		// Four fields point at one particle system: the landing effect.
		character.multipleJumpParticleSystem = character.resurrectionParticleSystem = character.nextShieldChargeParticles = character.fxPlayerLand;
		// Cloud texts rise from the same point as hit numbers.
		character.cloudTextTransform = character.hitNumberPoint;
		// Stomp debris is a separate prefab removed by ObjectTimeDestroy.
		character.stompDebris = StandIn.NewPrefab("StompDebris").AddComponent<Rigidbody2D>();
		character.stompDebris.gameObject.AddComponent<ObjectTimeDestroy>();
		// The shield starts inactive.
		GameObject shield = Child(go, "SuperPowerShield");
		shield.SetActive(false);
		// Its SuperPowerShield holds the circle collider added next.
		character.superPowerShield = shield.AddComponent<SuperPowerShield>();
		character.superPowerShield.circleCollider = shield.AddComponent<CircleCollider2D>();
		// The two locals kept above are now assigned.
		character.bloodOnFace = bloodOnFace;
		character.headAnimator = headAnimator;
		// The guns and grenade that skills unlock, in the loadout's order: shotgun, sniper rifle, bazooka; incendiary.
		// The shotgun fires five pellets over 20 degrees; the sniper rifle's shot is fast and pierces; the
		// bazooka's single round is slow and blasts the enemies around where it strikes.
		Firearm shotgun = BuildFirearm("Shotgun", WeaponType.Shotgun, 6, 5, 6, 20);
		// The shotgun spreads its pellets over this angle.
		shotgun.angle = 20f;
		// Sniper rifle: damage 40, one bullet, a clip of 4, speed 40.
		Firearm sniperRifle = BuildFirearm("SniperRifle", WeaponType.SniperRifle, 40, 1, 4, 40);
		// Its shots pass through what they hit.
		sniperRifle.isPiercing = true;
		// Bazooka: damage 50, one bullet, a clip of 1, the slowest speed at 12.
		Firearm bazooka = BuildFirearm("Bazooka", WeaponType.Bazooka, 50, 1, 1, 12);
		// The blast is added to the bazooka's ammo prefab.
		bazooka.hasExplodingAmmo = true;
		Explosion blast = bazooka.ammo.AddComponent<Explosion>();
		// The damage is recorded as a player explosion from the bazooka.
		blast.damageInfo = new DamageInfo { source = DamageSource.Player, weaponType = WeaponType.Bazooka, type = DamageType.Explosion };
		blast.doExplode = true;
		// Radius 3 and damage 30, hitting only the "Enemy" layer, so unlike the grenade the blast
		// does not hurt the player.
		blast.radius = 3f;
		blast.damage = 30;
		blast.collisionLayerMask = 1 << LayerMask.NameToLayer("Enemy");
		// The array's order is the loadout's: the revolver template, then shotgun, sniper rifle
		// and bazooka.
		character.defaultFirearm = new[] { firearm.gameObject, shotgun.gameObject, sniperRifle.gameObject, bazooka.gameObject };
		// Two grenade types, built by BuildGrenade.
		character.defaultGrenades = new[] { BuildGrenade("Grenade"), BuildGrenade("IncendiaryGrenade") };
		// The hero starts with no super powers.
		character.superPowers = new List<SuperPower>();
		// One icon for each Powers value.
		character.superPowerIcons = Sprites(Enum.GetValues(typeof(PlatformerCharacter2D.Powers)).Length);
		// This list is filled by the loop below.
		character.basicSuperPowersPrefabs = new List<GameObject>();
		// The basic powers, named after the power they give, last as long as each power's own default (None
		// stands for IceBlast).
		float[] durations = { 5f, 5f, 10f, 6f, 5f, 15f };
		// Every Powers value except Granades gets an item.
		foreach (PlatformerCharacter2D.Powers power in Enum.GetValues(typeof(PlatformerCharacter2D.Powers)))
		{
			// Granades is skipped, but its slot in durations stays, because the array is indexed
			// by the enum value.
			if (power == PlatformerCharacter2D.Powers.Granades) continue;
			GameObject item = StandIn.NewPrefab(power.ToString() + "Item");
			item.AddComponent<InventoryItem>();
			// None is labelled with IceBlast's name.
			Item(item, (power == PlatformerCharacter2D.Powers.None ? PlatformerCharacter2D.Powers.IceBlast : power).ToString(), ItemInfo.ItemType.SuperPower);
			SuperPowerParameters parameters = item.AddComponent<SuperPowerParameters>();
			parameters.power = power;
			// durations[(int)power] requires one entry for every Powers value in enum order. There
			// are six entries, so for example the value 2 gets 10 seconds.
			parameters.duration = durations[(int)power];
			character.basicSuperPowersPrefabs.Add(item);
		}

		// Input, position history and debris on death.
		go.AddComponent<Platformer2DUserControl>();
		go.AddComponent<PositionHistory>();
		// The blood debris body is made as its own prefab.
		go.AddComponent<CreateDebrisOnDestroy>().bloodDebris = StandIn.NewPrefab("PlayerBloodDebris").AddComponent<Rigidbody2D>();
		PlayerWeaponController weaponController = go.AddComponent<PlayerWeaponController>();
		// The weapon controller uses the copy under Graphics, not the template.
		weaponController.firearm = weapon.GetComponent<Firearm>();
		weaponController.headAnimator = headAnimator;
		// The laser sight's end point is a child of the player, made here.
		weaponController.laserSightEnd = Child(go, "LaserSightEnd").transform;
		// Two silent sounds for reloading and for an empty clip.
		weaponController.soundReload = Sound("SoundReload");
		weaponController.soundEmptyClip = Sound("SoundEmptyClip");
		return character;
	}

	// A gun of a kind: its shot and the points along its barrel, which lies along the gun's -x (the gun
	// itself turns to the aim, by π more while the graphics are not mirrored; the camera looks at the gun).
	static Firearm BuildFirearm(string name, WeaponType type, int damage, int bullets, int clip, int speed)
	{
		// The gun prefab is made fresh for each call, so each gun has its own.
		GameObject weapon = StandIn.NewPrefab(name);
		Firearm firearm = weapon.AddComponent<Firearm>();
		firearm.weaponType = type;
		firearm.damage = damage;
		firearm.numberOfBullets = bullets;
		firearm.gunClipSize = clip;
		// Minimum and maximum speed are equal, so every shot flies at the one given speed.
		firearm.minSpeed = firearm.maxSpeed = speed;
		weapon.AddComponent<ArmRotation>();
		// The points lie along −x. FirePoint is at −1, FirePoint_02 and SpreadPoint at −6,
		// ShellPoint at −0.5, and CameraPoint at the origin.
		string[] points = { "ShellPoint", "FirePoint", "FirePoint_02", "SpreadPoint", "CameraPoint" };
		float[] x = { -0.5f, -1f, -6f, -6f, 0f };
		for (int i = 0; i < points.Length; i++)
		{
			// Each point is a child at its x, on the barrel's line.
			StandIn.NewPrefab(points[i], weapon.transform).transform.localPosition = new Vector3(x[i], 0f, 0f);
		}
		// firePoint is found by its name among those children.
		firearm.firePoint = weapon.transform.Find("FirePoint");
		// The gun's animator, sprite and hand sit on children.
		StandIn.NewPrefab("Graphics", weapon.transform).AddComponent<Animator>();
		StandIn.NewPrefab("Gun_01", weapon.transform).AddComponent<SpriteRenderer>();
		StandIn.NewPrefab("Hand_02", weapon.transform).AddComponent<SpriteRenderer>();

		// The shot is a separate prefab named after the gun plus "Ammo", on the "Ammo" layer.
		GameObject ammo = StandIn.NewPrefab(name + "Ammo");
		ammo.layer = LayerMask.NameToLayer("Ammo");
		ammo.AddComponent<Rigidbody2D>();
		// The trigger collider lets the shot detect hits without pushing what it touches.
		ammo.AddComponent<CircleCollider2D>().isTrigger = true;
		Ammo shot = ammo.AddComponent<Ammo>();
		// The hit effects for walls and for enemies.
		shot.fxAmmoHit = StandIn.NewPrefab("AmmoHit").AddComponent<ParticleSystem>();
		shot.fxAmmoHitEnemy = StandIn.NewPrefab("AmmoHitEnemy").AddComponent<ParticleSystem>();
		// The Firearm keeps the ammo prefab.
		firearm.ammo = ammo;
		// The item name is the type's enum name, such as "Shotgun".
		Item(weapon, type.ToString(), ItemInfo.ItemType.Firearm);
		return firearm;
	}

	// A grenade: thrown as a shot of the player's that explodes where it ends; the incendiary one sets alight.
	static GameObject BuildGrenade(string name)
	{
		// The grenade prefab carries its own Ammo and Explosion.
		GameObject grenade = StandIn.NewPrefab(name);
		grenade.AddComponent<Rigidbody2D>();
		grenade.AddComponent<CircleCollider2D>().isTrigger = true;
		// The damage info marks the grenade as a player explosion.
		DamageInfo damageInfo = new DamageInfo { source = DamageSource.Player, weaponType = WeaponType.Grenade, type = DamageType.Explosion };
		Ammo ammo = grenade.AddComponent<Ammo>();
		ammo.damageInfo = damageInfo;
		ammo.fxAmmoHit = StandIn.NewPrefab("GrenadeHit").AddComponent<ParticleSystem>();
		Explosion explosion = grenade.AddComponent<Explosion>();
		explosion.damageInfo = damageInfo;
		// Radius 4 and damage 50, hitting the "Enemy" and "Player" layers.
		explosion.radius = 4f;
		explosion.damage = 50;
		explosion.collisionLayerMask = 1 << LayerMask.NameToLayer("Enemy") | 1 << LayerMask.NameToLayer("Player");
		// Only the prefab named "IncendiaryGrenade" sets things alight.
		explosion.incendiary = name == "IncendiaryGrenade";
		// The burn settings are written on both grenades; the name test above decides incendiary.
		explosion.burningDamage = 5;
		explosion.burningDuration = 3f;
		// Each grenade is an item of type Grenade.
		Item(grenade, name, ItemInfo.ItemType.Grenade);
		return grenade;
	}

	static void BuildCrosshair(PlatformerCharacter2D player)
	{
		// The crosshair object is built fresh, not as a prefab.
		GameObject go = new GameObject("Crosshair");
		GameObject uiCanvas = Child(go, "UICanvas");
		// The ammo bar image sits on a UI canvas.
		Child(uiCanvas, "AmmoBar").AddComponent<Image>();
		// Eight recoil sprites, numbered 01 to 04 in an a and a b set.
		foreach (string part in new[] { "01a", "02a", "03a", "04a", "01b", "02b", "03b", "04b" })
		{
			Child(go, "Croshair_Recoil_" + part).AddComponent<SpriteRenderer>();
		}
		// The warning animator for the ammo bar.
		Child(go, "Crosshair_AmmoBar_Warning").AddComponent<Animator>();
		Crosshair crosshair = go.AddComponent<Crosshair>();
		// The crosshair holds the player it follows.
		crosshair.player = player;
		// Its base holds three sprite pieces.
		crosshair.crosshairBase = Child(go, "Crosshair_Base");
		foreach (string part in new[] { "Crosshair_Base_01", "Crosshair_Base_02", "Crosshair_Base_03" })
		{
			Child(crosshair.crosshairBase, part).AddComponent<SpriteRenderer>();
		}
		// The reload graphic sits under the crosshair.
		crosshair.reloadGraphic = Child(go, "Crosshair_Reload");
	}

	// The number that rises from the player when hit: three copies of its text and a background.
	static Transform BuildHitNumber()
	{
		// The hit number is sized 1 and lives 1 second.
		HitNumber number = StandIn.NewPrefab("PlayerHitNumber").AddComponent<HitNumber>();
		number.size = 1f;
		number.lifeTime = 1f;
		// Its canvas holds three Text copies.
		GameObject canvas = StandIn.NewPrefab("Canvas", number.transform);
		foreach (string text in new[] { "Text", "Text2", "Text3" })
		{
			StandIn.NewPrefab(text, canvas.transform).AddComponent<Text>();
		}
		// A background with no components.
		StandIn.NewPrefab("Player_HitNumber_Bgr", number.transform);
		// The transform is returned because the character's fields take a Transform.
		return number.transform;
	}

	// What the loadout and packages show of a weapon, grenade or power.
	static void Item(GameObject prefab, string name, ItemInfo.ItemType type)
	{
		// Every item gets ItemInfo with its name, its type and an empty property list.
		ItemInfo info = prefab.AddComponent<ItemInfo>();
		info.nameOfItem = name;
		info.itemType = type;
		// Properties can be added later, as the cheat items do with armour.
		info.properties = new List<ItemInfo.Property>();
	}

	// ---- UIElements: the "UI" root with the menu, the in-game interface and the game-over panel ------

	public static void BuildUIElements()
	{
		// An event system with a standalone input module and the controller manager, kept across
		// loads.
		GameObject eventSystem = new GameObject("EventSystem");
		eventSystem.AddComponent<EventSystem>();
		eventSystem.AddComponent<StandaloneInputModule>();
		eventSystem.AddComponent<MyControllerManager>();
		eventSystem.AddComponent<DontDestroyOnLoadScript>();

		// The "UI" root canvas holds every panel built below.
		GameObject ui = new GameObject("UI");
		ui.AddComponent<Canvas>();
		ui.AddComponent<UIRoot>();

		// Side buttons: two on the left and two on the right, with five key images each for pad
		// and keyboard.
		UIButtons sideButtons = Child(ui, "SideButtons").AddComponent<UIButtons>();
		sideButtons.LeftButtons = new List<GameObject>
		{
			SideButton(sideButtons.gameObject, "Left_0"), SideButton(sideButtons.gameObject, "Left_1")
		};
		sideButtons.RightButtons = new List<GameObject>
		{
			SideButton(sideButtons.gameObject, "Right_0"), SideButton(sideButtons.gameObject, "Right_1")
		};
		// There is one image set for the pad and one for the keyboard.
		sideButtons.possibleImages = Sprites(5);
		sideButtons.keyboardPossibleImages = Sprites(5);

		// The main menu keeps the side buttons in its buttons field.
		GameObject menuObject = Child(ui, "MainMenu");
		MainMenu menu = menuObject.AddComponent<MainMenu>();
		menu.buttons = sideButtons;
		menu.backgroundImage01 = Child(menuObject, "Background_01").AddComponent<Image>();
		menu.backgroundImage02 = Child(menuObject, "Background_02").AddComponent<Image>();
		menu.comicAddons = Child(menuObject, "ComicAddons");
		Child(menu.comicAddons, "Text").AddComponent<Text>();
		// The skill points Text sits under "Score".
		menu.skillPoints = Child(Child(menuObject, "Score"), "SkillPoints").AddComponent<Text>();
		menu.attractMode = Child(menuObject, "AttractMode");
		// Attract mode starts hidden.
		menu.attractMode.SetActive(false);
		// Its "PressKey" Text is a child of the attract-mode object.
		menu.attractMode.AddComponent<AttractMode>().pressKeyText = Add<Text>(menu.attractMode, "PressKey");

		// The main panel fades through a CanvasGroup.
		GameObject mainPanelObject = Child(menuObject, "MainPanel");
		mainPanelObject.AddComponent<CanvasGroup>();
		MainPanel mainPanel = mainPanelObject.AddComponent<MainPanel>();
		mainPanel.mainMenu = menu;
		// buttonsName starts empty.
		mainPanel.buttonsName = new List<string>();
		mainPanel.versionName = Child(mainPanelObject, "Version").AddComponent<Text>();
		// Six buttons, each named for its action; "Leaderboards" gets a null click, so TextButton
		// wires nothing to it.
		mainPanel.buttons = new List<GameObject>
		{
			TextButton(mainPanelObject, "Play", mainPanel.PlayButton), TextButton(mainPanelObject, "Options", mainPanel.OptionsButton),
			TextButton(mainPanelObject, "Controls", mainPanel.ControlsButton), TextButton(mainPanelObject, "Leaderboards", null),
			TextButton(mainPanelObject, "Credits", mainPanel.CreditsButton), TextButton(mainPanelObject, "Quit", mainPanel.QuitButton)
		};

		GameObject shareObject = Child(menuObject, "ShareInfoPopUP");
		// The share pop-up starts hidden.
		shareObject.SetActive(false);
		ShareInfoPopUP share = shareObject.AddComponent<ShareInfoPopUP>();
		share.mainMenu = menu;
		share.buttons = sideButtons;
		// The welcome texts and the question are Text children.
		share.welcomeMsgTop = Child(shareObject, "WelcomeTop").AddComponent<Text>();
		share.welcomeMsgBottom = Child(shareObject, "WelcomeBottom").AddComponent<Text>();
		share.questionMsg = Child(shareObject, "Question").AddComponent<Text>();
		// Each answer passes its flag, cast to int, to both the click and the selection.
		share.yesWithNameText = ShareAnswer(share, "YesWithName", GameData.StatsSharingFlag.SharingWithName);
		share.yesAnonymousText = ShareAnswer(share, "YesAnonymous", GameData.StatsSharingFlag.SharingAnonymous);
		share.noDontShareText = ShareAnswer(share, "NoDontShare", GameData.StatsSharingFlag.NotSharing);

		// The expo's hero question: the developed hero (answer 1) or a clean one (answer 2).
		PlayerSaveInfoPopUP saveInfo = Panel<PlayerSaveInfoPopUP>(ui, "PlayerSaveInfoPopUP");
		// The first answer picks the developed hero and the second a clean one.
		saveInfo.developedCharacter = Answer(saveInfo.gameObject, "DevelopedCharacter", saveInfo.StartWithUpgradedCharacter, () => saveInfo.OnSelectChosenButton(1));
		saveInfo.cleanCharacter = Answer(saveInfo.gameObject, "CleanCharacter", saveInfo.StartWithCleanCharacter, () => saveInfo.OnSelectChosenButton(2));
		// Texts runs after the two answers are set, so it skips them and creates only the
		// still-empty Text fields.
		Texts(saveInfo);
		// The pop-up keeps the menu and the side buttons.
		saveInfo.mainMenu = menu;
		saveInfo.buttons = sideButtons;

		// The order matters: the menu panels need the menu, and BuildScreens needs the in-game UI
		// returned by BuildInGameUI.
		BuildMenuPanels(menu);
		BuildCheatPanels(ui, menu);
		InGameUI inGameUi = BuildInGameUI(ui);
		BuildScreens(ui, sideButtons, inGameUi);
		// The game-over panel and the cheat items panel come after the screens.
		BuildGameOverPanel(ui);
		BuildCheatItemsPanel(ui);
	}

	static InGameUI BuildInGameUI(GameObject ui)
	{
		// The in-game UI fades as a whole and can shake.
		GameObject go = Child(ui, "InGameUI");
		go.AddComponent<CanvasGroup>();
		go.AddComponent<CameraShake>();
		InGameUI inGameUi = go.AddComponent<InGameUI>();

		// Combo, combo best and combo break each have a CanvasGroup and Text children.
		inGameUi.comboGui = Child(go, "Combo");
		inGameUi.comboGui.AddComponent<CanvasGroup>();
		Child(inGameUi.comboGui, "Base").AddComponent<Animator>();
		Child(inGameUi.comboGui, "comboCount").AddComponent<Text>();
		Child(inGameUi.comboGui, "x").AddComponent<Text>();
		Child(inGameUi.comboGui, "comboBar").AddComponent<Image>();
		inGameUi.comboBest = Child(go, "ComboBest");
		inGameUi.comboBest.AddComponent<CanvasGroup>();
		inGameUi.comboBest.AddComponent<Animator>();
		Child(inGameUi.comboBest, "Text").AddComponent<Text>();
		inGameUi.comboBreak = Child(go, "ComboBreak");
		inGameUi.comboBreak.AddComponent<CanvasGroup>();
		inGameUi.comboBreak.AddComponent<Animator>();
		Child(inGameUi.comboBreak, "comboCount").AddComponent<Text>();
		Child(inGameUi.comboBreak, "comboGrade_01").AddComponent<Text>();
		// The potions group holds one potion animator.
		GameObject potions = Child(go, "Potions");
		potions.AddComponent<CanvasGroup>();
		GameObject potion = Child(potions, "Potion_01");
		potion.AddComponent<Animator>();
		inGameUi.potionInterfaceGameObjects = new List<GameObject> { potion };
		// The item cutscene starts inactive.
		inGameUi.itemUseCutscene = Child(go, "ItemUseCutscene");
		inGameUi.itemUseCutscene.SetActive(false);
		// It plays while the game is paused, and resumes it.
		inGameUi.itemUseCutscene.AddComponent<Animator>().updateMode = AnimatorUpdateMode.UnscaledTime;
		// DisableAfterAnimation sits beside the unscaled animator.
		inGameUi.itemUseCutscene.AddComponent<DisableAfterAnimation>();
		// The armour shield shows its count in a Text.
		inGameUi.armorShield = Child(go, "ArmorShield");
		inGameUi.armorShield.AddComponent<Animator>();
		Child(inGameUi.armorShield, "ArmorCount").AddComponent<Text>();

		// The boss health bar fades through a CanvasGroup and fills an image named "Fill".
		inGameUi.bossHealthBar = Child(go, "BossHealthBar");
		HealthBar bossBar = inGameUi.bossHealthBar.AddComponent<HealthBar>();
		bossBar.canvasGroup = inGameUi.bossHealthBar.AddComponent<CanvasGroup>();
		bossBar.fill = Child(inGameUi.bossHealthBar, "Fill").AddComponent<Image>();
		Child(inGameUi.bossHealthBar, "Frame").AddComponent<Animator>();
		Child(inGameUi.bossHealthBar, "Name").AddComponent<Text>();

		// The hero's health bar shakes on its own.
		GameObject healthBarObject = Child(go, "HealthBar");
		HealthBar healthBar = healthBarObject.AddComponent<HealthBar>();
		healthBar.canvasGroup = healthBarObject.AddComponent<CanvasGroup>();
		healthBarObject.AddComponent<CameraShake>();
		healthBar.fill = Child(healthBarObject, "Fill").AddComponent<Image>();
		inGameUi.healthBar = healthBar;

		// The ink box holds the score Text and a hidden current-ink panel.
		GameObject inkBox = Child(go, "InkBox");
		inkBox.AddComponent<CanvasGroup>();
		inkBox.AddComponent<CameraShake>();
		GameObject score = Child(inkBox, "Score");
		inGameUi.scoreText = Child(score, "ScoreText").AddComponent<Text>();
		GameObject currentInk = Child(inkBox, "CurrentInk");
		// The current-ink panel starts inactive.
		currentInk.SetActive(false);
		currentInk.AddComponent<Animator>();
		Child(currentInk, "Ink").AddComponent<Text>();

		// The grenade panel holds its cooldown, count, icon, hint and "Add" animation.
		GameObject grenades = Child(go, "Grenades");
		grenades.AddComponent<Animator>();
		inGameUi.grenadesCooldown = Child(grenades, "Cooldown").AddComponent<Image>();
		inGameUi.grenadesCount = Child(grenades, "Count").AddComponent<Text>();
		inGameUi.grenadeIcon = Child(grenades, "Icon").AddComponent<Image>();
		inGameUi.grenadeHintText = Child(grenades, "Hint").AddComponent<Text>();
		inGameUi.grenadeAdd = Child(grenades, "Add");
		inGameUi.grenadeAdd.AddComponent<Animator>();
		// Three combo-shield animators are added in order as ComboShield_0 to ComboShield_2.
		for (int i = 0; i < 3; i++)
		{
			inGameUi.comboShieldsList.Add(Child(go, "ComboShield_" + i).AddComponent<Animator>().gameObject);
		}

		// The super-power panel mirrors the grenade panel, plus a pop-up.
		GameObject superPower = Child(go, "SuperPower");
		superPower.AddComponent<Animator>();
		inGameUi.superPowerCooldown = Child(superPower, "Cooldown").AddComponent<Image>();
		inGameUi.superPowerCount = Child(superPower, "Count").AddComponent<Text>();
		inGameUi.superPowerTypeIcon = Child(superPower, "Icon").AddComponent<Image>();
		inGameUi.superPowerHintText = Child(superPower, "Hint").AddComponent<Text>();
		inGameUi.superPowerAdd = Child(superPower, "Add");
		inGameUi.superPowerAdd.AddComponent<Animator>();
		inGameUi.superPowerGuiPopUp = Child(superPower, "PopUp");
		// The pop-up holds a Text and an animator child.
		Add<Text>(inGameUi.superPowerGuiPopUp, "Text");
		Add<Animator>(inGameUi.superPowerGuiPopUp, "Anim");

		// The multi-kill pop-up and its count.
		inGameUi.multiKillUi = Child(go, "MultiKill");
		Child(inGameUi.multiKillUi, "Popup").AddComponent<Animator>();
		Child(inGameUi.multiKillUi, "MultiKillCount").AddComponent<Text>();
		// The FPS Text is nested under FPS/Box.
		GameObject fps = Child(go, "FPS");
		inGameUi.fpsText = Child(Child(fps, "Box"), "FpsText").AddComponent<Text>();

		// The boss victory panel fades and animates its Text.
		inGameUi.bossVictoryGui = Child(go, "BossVictory");
		inGameUi.bossVictoryGui.AddComponent<CanvasGroup>();
		inGameUi.bossVictoryGui.AddComponent<Animator>();
		Child(inGameUi.bossVictoryGui, "Text").AddComponent<Text>();
		// The legends panel fades and animates its title and text.
		inGameUi.legendsGui = Child(go, "Legends");
		inGameUi.legendsGui.AddComponent<CanvasGroup>();
		inGameUi.legendsGui.AddComponent<Animator>();
		Child(inGameUi.legendsGui, "Title").AddComponent<Text>();
		Child(inGameUi.legendsGui, "Txt").AddComponent<Text>();
		// The page cutscene starts inactive.
		inGameUi.openNextPageCutscene = Child(go, "OpenNextPageCutscene");
		inGameUi.openNextPageCutscene.SetActive(false);
		// The page cutscene plays while the game is paused.
		inGameUi.openNextPageCutscene.AddComponent<Animator>().updateMode = AnimatorUpdateMode.UnscaledTime;
		// DisableAfterAnimation sits beside the unscaled animator.
		inGameUi.openNextPageCutscene.AddComponent<DisableAfterAnimation>();
		// The InGameUI is returned so that BuildScreens can assign its end-of-world cutscene.
		return inGameUi;
	}

	// An answer of the share question.
	static Text ShareAnswer(ShareInfoPopUP share, string name, GameData.StatsSharingFlag answer)
	{
		// The flag's int value goes to both the click and the selection handler.
		return Answer(share.gameObject, name, () => share.ClickShareStatsButton((int)answer), () => share.OnSelectChosenButton((int)answer));
	}

	// An answer of a question, its label on it: a click answers; selected (or pointed at), the side Select answers it.
	static Text Answer(GameObject question, string name, Action click, Action select)
	{
		// The button gets its click, and its EventTrigger gets the selection handler.
		GameObject button = TextButton(question, name, click);
		// Selected fires on both Select and PointerEnter.
		Selected(button, select);
		// The true argument lets inactive objects be found too. The button has no Text of its own,
		// so the result is its "Text" label.
		return button.GetComponentInChildren<Text>(true);
	}

	// A side button: its label, its key icon with the key's text, and its charges text (hidden).
	static GameObject SideButton(GameObject parent, string name)
	{
		// A side button has a label, an icon with a key and hidden extra info.
		GameObject button = Child(parent, name);
		button.AddComponent<Button>();
		Child(button, "Label").AddComponent<Text>();
		GameObject icon = Child(button, "Icon");
		icon.AddComponent<Image>();
		Child(icon, "Key").AddComponent<Text>();
		GameObject additionalInfo = Child(button, "AdditionalInfo");
		// The extra info starts hidden.
		additionalInfo.SetActive(false);
		Child(additionalInfo, "Text").AddComponent<Text>();
		return button;
	}

	// The menu's panels under MainMenu (the comic pick beside it), each hidden until the menu shows it.
	static void BuildMenuPanels(MainMenu menu)
	{
		// Every panel below is a hidden child of the menu object unless another parent is given.
		GameObject menuObject = menu.gameObject;

		// The pause menu's buttons are named after the methods they call.
		PauseMenuPanel pause = Panel<PauseMenuPanel>(menuObject, "PauseMenuPanel");
		pause.mainMenu = menu;
		pause.buttonsName = new List<string>();
		pause.buttons = new List<GameObject>();
		foreach (Action click in new Action[] { pause.Continue, pause.StatsButton, pause.OptionsButton, pause.ControlsButton, pause.QuitButton })
		{
			// Method.Name gives the handler's name, so the Continue handler gives a button named
			// "Continue".
			pause.buttons.Add(TextButton(pause.gameObject, click.Method.Name, click));
		}

		// Options gets its own audio source and test clip.
		OptionsPanel options = Panel<OptionsPanel>(menuObject, "OptionsPanel");
		options.gameObject.AddComponent<AudioSource>();
		options.mainMenu = menu;
		options.testAudioClip = Silent("TestSound");
		// The quality Text is set before Texts runs, so Texts skips it. It sits under its button,
		// which is where Row(Text) looks.
		options.graphicQualityText = Add<Text>(TextButton(options.gameObject, "graphicQualityButton", null), "graphicQualityText");
		// Texts creates each remaining ...ButtonText label under its own button.
		Texts(options);
		// This reads the music volume label that Texts just made, so it must come after that call.
		Child(options.musicVolumeButtonText.transform.parent.gameObject, "TempText").SetActive(false);
		// There are no content fragments.
		options.contentFragments = new GameObject[0];
		// The list's order matters: index 0 is sound and index 1 is music.
		options.voulmeSliders = new List<Slider> { Add<Slider>(options.gameObject, "SoundSlider"), Add<Slider>(options.gameObject, "MusicSlider") };
		// Both sliders range up to 10.
		options.voulmeSliders[0].maxValue = options.voulmeSliders[1].maxValue = 10f;
		// The listeners ignore the new value and pass the slider itself.
		options.voulmeSliders[0].onValueChanged.AddListener(v => options.ChangeVolume(options.voulmeSliders[0]));
		options.voulmeSliders[1].onValueChanged.AddListener(v => options.ChangeMusicVolume(options.voulmeSliders[1]));
		// The hit-number toggle is read by OptionRows.
		options.hitNumberToggle = Add<Toggle>(options.gameObject, "HitNumberToggle");
		// OptionRows needs the sliders, the toggle and the labels from Texts, so it runs after
		// them.
		OptionRows(options);
		// The crosshair choices: three sprites and three colours.
		options.chosenColor = Add<Image>(options.gameObject, "ChosenColor");
		options.crosshairImage = Add<Image>(options.gameObject, "CrosshairImage");
		options.possibleCrosshairs = Sprites(3);
		options.possibleCrosshairColors = new List<Color> { Color.white, Color.red, Color.blue };
		options.supportedLanguages = new List<SmartLocalization.SmartCultureInfo>();
		// The confirm panel is a hidden child of options.
		ConfirmPanel confirm = Panel<ConfirmPanel>(options.gameObject, "ConfirmPanel");
		confirm.optionsPanel = options;
		confirm.questionText = Add<Text>(confirm.gameObject, "Question");
		// "Yes" has no click wired here; "No" goes back.
		confirm.yesButton = TextButton(confirm.gameObject, "Yes", null).GetComponent<Button>();
		confirm.noButton = TextButton(confirm.gameObject, "No", confirm.Back).GetComponent<Button>();
		options.confirmPanel = confirm;

		QuitPanel quit = Panel<QuitPanel>(menuObject, "QuitPanel");
		quit.mainMenu = menu;
		// Quit's "Yes" button is kept in a field; "No" is only wired.
		quit.yesButton = TextButton(quit.gameObject, "Yes", quit.YesButton).GetComponent<Button>();
		TextButton(quit.gameObject, "No", quit.NoButton);
		Texts(quit);

		// Texts returns its panel, so mainMenu is set in the same statement.
		Texts(Panel<CreditsPanel>(menuObject, "CreditsPanel")).mainMenu = menu;
		// Controls needs only the menu.
		Panel<ControlsPanel>(menuObject, "ControlsPanel").mainMenu = menu;

		// The intro has an animator and a CanvasGroup.
		IntroPanel intro = Panel<IntroPanel>(menuObject, "IntroPanel");
		intro.mainMenu = menu;
		intro.animator = intro.gameObject.AddComponent<Animator>();
		// The intro plays to its "Start" page (Skip cuts it short); Continue there plays "End" itself.
		intro.animator.runtimeAnimatorController = Controller("Intro > Start: exit", "Intro > Start: Skip");
		// The CanvasGroup is added after the controller.
		intro.gameObject.AddComponent<CanvasGroup>();

		// The desk's Texts fields are filled in the same statement.
		DeskPanel desk = Texts(Panel<DeskPanel>(menuObject, "DeskPanel"));
		desk.mainMenu = menu;
		desk.anim = desk.gameObject.AddComponent<Animator>();
		// Desk_Comics is listed first, so it is the default state; Hide leaves either page for
		// Desk_Hidden.
		desk.anim.runtimeAnimatorController = Controller("Desk_Comics > Desk_Handbook: Handbook", "Desk_Handbook > Desk_Comics: Comics",
			"Desk_Comics > Desk_Hidden: Hide", "Desk_Handbook > Desk_Hidden: Hide");
		// The handbook's visibility is a CanvasGroup on the desk.
		desk.handbookVisibility = desk.gameObject.AddComponent<CanvasGroup>();
		// One comic, unlocked.
		desk.comicsList = new List<DeskPanel.Comic>
		{
			new DeskPanel.Comic { comicGraphicGameObject = Child(desk.gameObject, "Comic_01"), isUnlocked = true }
		};
		// Two arrows, each with a Text.
		desk.arrows = new[] { Child(desk.gameObject, "Arrow_Left"), Child(desk.gameObject, "Arrow_Right") };
		foreach (GameObject arrow in desk.arrows)
		{
			Child(arrow, "Text").AddComponent<Text>();
		}
		// The "Comics" button starts the game.
		TextButton(desk.gameObject, "Comics", desk.StartGameButton);
		// "HandBook" gets no click here; HandbookPage wires it further down.
		GameObject handbookButton = TextButton(desk.gameObject, "HandBook", null);

		// Beside the menu: its start coroutine outlives the menu.
		PlayGamePanel playGame = Panel<PlayGamePanel>(menuObject.transform.parent.gameObject, "PlayGamePanel");
		// The play panel keeps the menu and the desk.
		playGame.mainMenu = menu;
		playGame.deskPanel = desk;
		// Hidden is the default state; Start leads to Next or to Back, and Back returns to Hidden
		// when its clip ends.
		playGame.anim = playGame.gameObject.AddComponent<Animator>();
		playGame.anim.runtimeAnimatorController = Controller("Hidden > Start: Start", "Start > Next: Next", "Start > Back: Back", "Back > Hidden: exit");
		// One story Text and no comic appearances.
		playGame.storyTexts = new List<Text> { Add<Text>(playGame.gameObject, "StoryText_0") };
		playGame.comicBookAppearances = new List<ChooseAppearance>();

		// The handbook is a hidden panel of the menu with an animator.
		HandbookPanel handbook = Panel<HandbookPanel>(menuObject, "HandbookPanel");
		handbook.anim = handbook.gameObject.AddComponent<Animator>();
		// UpgradeHero is made with Add, not Panel, so it is not hidden itself; the handbook panel
		// above it is.
		UpgradeHeroUI upgrade = Texts(Add<UpgradeHeroUI>(handbook.gameObject, "UpgradeHero"));
		upgrade.mainMenu = menu;
		// One skill page, named "Basic".
		GameObject skillPage = Child(upgrade.gameObject, "Basic");
		upgrade.skillPages = new List<GameObject> { skillPage };
		// One box a skill, named after its parameter; a challenge's lock beside them.
		GameObject line = StandIn.NewPrefab("ProgressBarLine");
		// Incrementing an enum steps through the values from 0 up to, but not including, the
		// NumParameters sentinel.
		for (GameData.PlayerParameterType type = 0; type < GameData.PlayerParameterType.NumParameters; type++)
		{
			// Each box is named by the enum value, which matches the skillNeeds keys and the names
			// that unlockedBy searches for.
			GameObject skillBox = Child(skillPage, type.ToString());
			skillBox.AddComponent<Button>();
			skillBox.AddComponent<Animator>();
			foreach (string part in new[] { "Icon", "Border", "ColorBgr" })
			{
				Add<Image>(skillBox, part);
			}
			// The box's SkillboxButton is tied to its parameter.
			SkillboxButton skill = skillBox.AddComponent<SkillboxButton>();
			skill.buttonParameter = type;
			skill.requirements = new List<SkillboxButton.UnlockRequirement>();
			// When the parameter is listed in skillNeeds, it requires level 1 of the named
			// parameter. skillNeeds is a static initialised before any method runs, even though it
			// is declared further down.
			if (skillNeeds.TryGetValue(type.ToString(), out string needed))
			{
				// Enum.Parse throws if the needed name is not a PlayerParameterType member.
				skill.requirements.Add(new SkillboxButton.UnlockRequirement { requiredParameter = Enum.Parse<GameData.PlayerParameterType>(needed), requiredValue = 1 });
			}
			// Progress text, bar, maxed background and four border sprites. All boxes share one
			// line prefab.
			skill.progessText = Add<Text>(skillBox, "Progress");
			skill.progressBar = Add<Image>(Child(skillBox, "Bar"), "Fill");
			skill.maxedBgrGameObject = Child(skillBox, "Maxed");
			skill.progresBarLinePrefab = line;
			skill.bordersList = Sprites(4);
		}
		// The first child is the first enum value's box, because the challenge locks are added
		// after every box.
		handbook.firstSkillButton = skillPage.transform.GetChild(0).gameObject;
		// One lock a challenge, opened by buying its skill: a gun's kills by the gun, the bosses by Boss sense, the
		// sundews (plants that start hidden) by See hidden.
		string[] unlockedBy = { "SeeHidden", "DetectBosses", "UnlockSniperRifle", "UnlockShotgun", "UnlockBazooka" };
		// The loop starts at KillSundews and stops before the NumChallenges sentinel.
		for (GameData.ChallengeType type = GameData.ChallengeType.KillSundews; type < GameData.ChallengeType.NumChallenges; type++)
		{
			// Each lock is named "ChallengeLock_" plus the challenge type.
			ChallengeLockButton challengeLock = Add<ChallengeLockButton>(skillPage, "ChallengeLock_" + type);
			challengeLock.lockImage = Add<Image>(challengeLock.gameObject, "LockImage");
			challengeLock.relatedChallengeType = type;
			// Index (int)type − 1 means KillSundews, value 1, reads index 0, "SeeHidden". Find
			// needs a box of that name to exist.
			challengeLock.unlockButton = skillPage.transform.Find(unlockedBy[(int)type - 1]).gameObject;
			challengeLock.gameObject.AddComponent<Button>();
			// Selecting a lock shows its challenge's description.
			Selected(challengeLock.gameObject, challengeLock.ChallengeDescription);
		}

		// Customisation is a hidden panel of the handbook.
		CustomizeHeroUI customize = Panel<CustomizeHeroUI>(handbook.gameObject, "CustomizeHero");
		customize.mainMenu = menu;
		// Randomize has a button whose label is kept in a field.
		customize.randomizeButton = Add<Text>(TextButton(customize.gameObject, "Randomize", customize.Randomize), "RandomizeText");
		Texts(customize);
		// A row a part (Left steps back) and a row a colour.
		for (int i = 0; i < 5; i++)
		{
			// The copy in part gives each lambda its own index.
			int part = i;
			// Left calls ChangeCustomizableBack, and the click and Right call ChangeCustomizable.
			GameObject row = Row(customize.gameObject, "Part_" + i, () => customize.ChangeCustomizableBack(part), () => customize.ChangeCustomizable(part));
			// Each row holds the part's name and its number.
			customize.Customizeables.Add(Add<Text>(row, "Customizeable_" + i));
			customize.Numbers.Add(Add<Text>(row, "Number_" + i));
		}
		for (int i = 0; i < 3; i++)
		{
			// Both directions of a colour row call ChangeColor(color).
			int color = i;
			GameObject row = Row(customize.gameObject, "Colour_" + i, () => customize.ChangeColor(color), () => customize.ChangeColor(color));
			// Each row holds the colour's name and its box.
			customize.Colors.Add(Add<Text>(row, "Color_" + i));
			customize.ColorBoxes.Add(Add<Image>(row, "ColorBox_" + i));
		}
		// The loadout is another hidden panel of the handbook.
		LoadoutPanel loadout = Texts(Panel<LoadoutPanel>(handbook.gameObject, "LoadoutPanel"));
		loadout.mainMenu = menu;
		// Row passes left as ChangeWeapon(true), and uses ChangeWeapon(false) for both Right and
		// the click.
		Row(loadout.gameObject, "Weapon", () => loadout.ChangeWeapon(true), () => loadout.ChangeWeapon(false));
		Row(loadout.gameObject, "Grenade", () => loadout.ChangeGrenade(true), () => loadout.ChangeGrenade(false));
		Row(loadout.gameObject, "SuperPower", () => loadout.ChangeSuperPower(true), () => loadout.ChangeSuperPower(false));

		// The desk's buttons open the handbook on its skills, loadout or customisation page (each page takes
		// the focus from the desk; the handbook's Cancel closes it and hands the focus back).
		GameObject[] handbookPages = { upgrade.gameObject, loadout.gameObject, customize.gameObject };
		// The three desk buttons share the page list, so each click hides the other two pages.
		HandbookPage(handbookButton, upgrade.gameObject, desk, upgrade, handbookPages);
		// "Loadout" and "CustomizeHero" buttons are made here for the purpose.
		HandbookPage(TextButton(desk.gameObject, "Loadout", null), loadout.gameObject, desk, upgrade, handbookPages);
		// Each opens its page through desk.OpenHandbook.
		HandbookPage(TextButton(desk.gameObject, "CustomizeHero", null), customize.gameObject, desk, upgrade, handbookPages);
		// The skill page's tab; a skill box clicked buys a level, a skill box selected shows its description
		// (a challenge lock too).
		for (int i = 0; i < upgrade.skillPages.Count; i++)
		{
			// The copy in page gives each tab's lambda its own index.
			int page = i;
			// The tab is named after its page, as in "Tab_Basic".
			TextButton(upgrade.gameObject, "Tab_" + upgrade.skillPages[i].name, () => upgrade.activeSkillPage(page));
		}
		// The true argument finds boxes even under an inactive parent.
		foreach (SkillboxButton skill in skillPage.GetComponentsInChildren<SkillboxButton>(true))
		{
			// A click buys a level; selecting the box shows its description.
			skill.GetComponent<Button>().onClick.AddListener(skill.UpgradeParameter);
			Selected(skill.gameObject, skill.ShowDesription);
		}

		// The stats panel has eight stat texts and seven item slots.
		StatsPanel stats = Texts(Panel<StatsPanel>(menuObject, "StatsPanel"));
		stats.mainMenu = menu;
		stats.statsText = new List<Text>();
		for (int i = 0; i < 8; i++)
		{
			stats.statsText.Add(Add<Text>(stats.gameObject, "Stat_" + i));
		}
		// The wear slots have no item icon; the firearm and grenade slots get one.
		stats.helmet = StatsSlot(stats.gameObject, "Helmet", false);
		stats.body = StatsSlot(stats.gameObject, "Body", false);
		stats.shoulder = StatsSlot(stats.gameObject, "Shoulder", false);
		stats.glove = StatsSlot(stats.gameObject, "Glove", false);
		stats.shoes = StatsSlot(stats.gameObject, "Shoes", false);
		stats.firearm = StatsSlot(stats.gameObject, "Firearm", true);
		stats.grenades = StatsSlot(stats.gameObject, "Grenades", true);
		// The four tabs share a ToggleGroup.
		stats.toggleGroup = stats.gameObject.AddComponent<ToggleGroup>();
		stats.pages = new List<GameObject>();
		stats.toggleTabs = new List<Toggle>();
		for (int i = 0; i < 4; i++)
		{
			// The copy in page gives each listener its own index.
			int page = i;
			stats.pages.Add(Child(stats.gameObject, "Page_" + i));
			Toggle tab = Add<Toggle>(stats.gameObject, "Tab_" + i);
			tab.group = stats.toggleGroup;
			// The listener ignores the new value, so it runs on both on and off.
			tab.onValueChanged.AddListener(on => stats.activePage(page));
			stats.toggleTabs.Add(tab);
		}
		// "Stats" is a child whose object the panel holds.
		stats.stats = Child(stats.gameObject, "Stats");
		// Two backpack icons; selecting one shows its item.
		stats.inventoryItemIcons = new List<ItemIcon> { Icon(stats.gameObject, "Backpack_0"), Icon(stats.gameObject, "Backpack_1") };
		for (int i = 0; i < stats.inventoryItemIcons.Count; i++)
		{
			int slot = i;
			// slot keeps each icon's index.
			Selected(stats.inventoryItemIcons[i].gameObject, () => stats.ShowBackpackItemInfo(slot));
		}
		// The backpack info is an ItemUI.
		stats.backpackItemInfo = ItemPanel(stats.gameObject, "BackpackInfo");
		stats.challengesListGrid = Child(stats.gameObject, "ChallengesGrid");
		// A challenge row prefab with its texts, bar and completion mark.
		stats.challengesListButtonPrefab = StandIn.NewPrefab("ChallengeListButton");
		ChallengeListButton challengeRow = stats.challengesListButtonPrefab.AddComponent<ChallengeListButton>();
		challengeRow.nameText = StandIn.NewPrefab("Name", challengeRow.transform).AddComponent<Text>();
		challengeRow.descriptionText = StandIn.NewPrefab("Description", challengeRow.transform).AddComponent<Text>();
		challengeRow.rewardText = StandIn.NewPrefab("Reward", challengeRow.transform).AddComponent<Text>();
		challengeRow.progresText = StandIn.NewPrefab("Progress", challengeRow.transform).AddComponent<Text>();
		// The fill image sits under a "Bar" child.
		challengeRow.progresBarImage = StandIn.NewPrefab("Fill", StandIn.NewPrefab("Bar", challengeRow.transform).transform).AddComponent<Image>();
		challengeRow.completeMarkerImage = StandIn.NewPrefab("Completed", challengeRow.transform).AddComponent<Image>();
		// The panel's list of challenge rows starts empty.
		stats.challengeListButtonsList = new List<ChallengeListButton>();
		// The panel's two arrows are children.
		stats.arrowL = Child(stats.gameObject, "ArrowL");
		stats.arrowR = Child(stats.gameObject, "ArrowR");
	}

	// The options' rows: a click (Submit) and Left/Right on "HorizontalMenu" while the row is selected
	// (LeftRightButtonInput); the volume rows apply their slider's step, the toggles' rows turn their toggle.
	static void OptionRows(OptionsPanel options)
	{
		// The sliders come out of the list by the order OptionRows' caller gave them.
		Slider sound = options.voulmeSliders[0], music = options.voulmeSliders[1];
		Toggle hitNumbers = options.hitNumberToggle;
		// The fullscreen toggle sits on the fullscreen button, the parent of its label, and starts
		// on.
		Toggle fullscreen = Add<Toggle>(options.fullscreenButtonText.transform.parent.gameObject, "FullscreenToggle");
		fullscreen.isOn = true;
		// The listener ignores the new value.
		fullscreen.onValueChanged.AddListener(on => options.ToggleFullScreen());
		// The click and Right go to the plus handlers, and Left to minus.
		Row(options.resolutionButtonText, options.PlusResolutionOnClick, options.MinusResolutionButton, options.PlusResolutionButton);
		// One delegate serves both the click and Right.
		Action nextQuality = () => options.ChangeQualityLevel(false);
		// ChangeQualityLevel(true) steps left and false steps right.
		Row(options.graphicQualityText, nextQuality, () => options.ChangeQualityLevel(true), nextQuality);
		// The click flips the toggle; Left sets it false and Right sets it true.
		Row(options.fullscreenButtonText, () => options.ChangeToggleStateWithButton(fullscreen),
			() => options.FalseToggle(fullscreen), () => options.TrueToggle(fullscreen));
		// Each step changes the slider, then calls SliderClick as the click does.
		Row(options.soundVolumeButtonText, options.SliderClick,
			() => { options.MinusSliderValue(sound); options.SliderClick(); }, () => { options.PlusSliderValue(sound); options.SliderClick(); });
		// The music row does the same with its slider and SliderMusicClick.
		Row(options.musicVolumeButtonText, options.SliderMusicClick,
			() => { options.MinusSliderValue(music); options.SliderMusicClick(); }, () => { options.PlusSliderValue(music); options.SliderMusicClick(); });
		// The click and Right go to the next language.
		Row(options.languageButtonText, options.NextLanguage, options.PreviousLanguage, options.NextLanguage);
		// One delegate flips damage numbers and then the toggle.
		Action damageNumbers = () => { options.ToogleDamageNumbers(); options.ChangeToggleStateWithButton(hitNumbers); };
		// The row's three actions all run that delegate.
		Row(options.damageNumberButtonText, damageNumbers, damageNumbers, damageNumbers);
		// The click and Right step forward, and Left steps back.
		Row(options.crosshairTypeButtonText, options.NextCrosshair, options.PreviousCrosshair, options.NextCrosshair);
		Row(options.crosshairSizeButtonText, options.NextCrosshairSize, options.PreviousCrosshairSize, options.NextCrosshairSize);
		Row(options.crosshairColorButtonText, options.NextCrosshairColor, options.PreviousCrosshairColor, options.NextCrosshairColor);
		// The share flag steps the same way.
		Row(options.shareInformationButtonText, options.NextShareInfoFlag, options.PreviousShareInfoFlag, options.NextShareInfoFlag);
		// With left null, only the click is wired and no LeftRightButtonInput is added.
		Row(options.resetProgressButtonText, options.OnButtonClickResetPlayer, null, null);
		Row(options.resetTutorialButtonText, options.OnbuttonClickResetTutorial, null, null);
	}

	// A menu row (the button its label sits on): its click, and its Left/Right where it has them.
	static void Row(Text label, Action click, Action left, Action right)
	{
		// The label's parent must hold a Button, as TextButton and Texts' ...ButtonText labels
		// have.
		Row(label.transform.parent.gameObject, click, left, right);
	}

	static void Row(GameObject row, Action click, Action left, Action right)
	{
		// The row must already carry a Button.
		row.GetComponent<Button>().onClick.AddListener(click.Invoke);
		// When left is null, the row has no Left or Right handling.
		if (left == null) return;
		// LeftRightButtonInput gets two new UnityEvents.
		LeftRightButtonInput input = row.AddComponent<LeftRightButtonInput>();
		input.onPressLeft = new UnityEvent();
		// The events call the left and right actions.
		input.onPressLeft.AddListener(left.Invoke);
		input.onPressRight = new UnityEvent();
		input.onPressRight.AddListener(right.Invoke);
	}

	// What each skill box needs bought first (a level): the earlier skill its name and effect build on (grenade
	// drops: the potion drops they share); the skills the expo build's developed hero gets (PlayerSaveInfoPopUP)
	// hold their requirements among them. The first skill of each branch (reload, health, criticals, ink, teleport,
	// fire grenade, grenades, armor, power) needs none.
	static readonly Dictionary<string, string> skillNeeds = new Dictionary<string, string>
	{
		{ "CriticalDamage", "CriticalChance" }, { "ComboTime", "ReloadSpeed" }, { "InkLifeTime", "InkPickupRange" },
		{ "HealthDropChance", "HealthPoints" }, { "SeeHidden", "InkPickupRange" }, { "ComboCriticalChance", "CriticalChance" },
		{ "ComboReloadSpeed", "ComboTime" }, { "ComboShield", "ComboTime" }, { "ComboShieldTime", "ComboShield" },
		{ "StompComboTime", "ComboTime" }, { "DetectBosses", "SeeHidden" }, { "UnlockSniperRifle", "ReloadSpeed" },
		{ "UnlockShotgun", "UnlockSniperRifle" }, { "GrenadesBonusInk", "GrenadesCapacity" }, { "GrenadesComboTime", "GrenadesCapacity" },
		{ "GranadesOnNextWorld", "GrenadesCapacity" }, { "GranadesOnPackage", "GranadesOnNextWorld" }, { "ComboGrenades", "GrenadesComboTime" },
		{ "SuperGrenade", "UnlockIncendiaryGranade" }, { "PotionsDrinker", "HealthDropChance" }, { "ComboRegen", "ComboTime" },
		{ "SuperPowerBonusInk", "SuperPowerCooldown" }, { "SuperPowerAfterEffect", "SuperPowerCooldown" },
		{ "SuperPowerBonusHealth", "SuperPowerCooldown" }, { "GranadesDropFromEnemies", "PotionsDrinker" }, { "UnlockBazooka", "UnlockShotgun" },
		{ "MultiKillComboTime", "ComboTime" }, { "SuperPowerUsages", "SuperPowerCooldown" }, { "ComboShieldInkRange", "ComboShield" },
		{ "ComboShieldGrenadePower", "ComboShield" }, { "ArmorRepairOnNewPage", "ArmorDurability" }, { "SuperPowerShield", "SuperPowerUsages" }
	};

	// The developer's cheat panels under UI and its keys beside them.
	static void BuildCheatPanels(GameObject ui, MainMenu menu)
	{
		// The cheats panel's buttons are named after their handler methods.
		CheatsPanel cheats = Panel<CheatsPanel>(ui, "CheatsPanel");
		cheats.mainMenu = menu;
		cheats.buttons = new List<GameObject>();
		foreach (Action click in new Action[] { cheats.AddSkillPoint, cheats.MakePlayerImmortal, cheats.SkipTutorial, cheats.AddInk, cheats.CheatItems, cheats.NextPage })
		{
			// Method.Name names each button.
			cheats.buttons.Add(TextButton(cheats.gameObject, click.Method.Name, click));
		}

		CheatsBossPanel bosses = Panel<CheatsBossPanel>(ui, "CheatsBossPanel");
		// The boss element prefab has an image and a button.
		bosses.bossLayoutElementPrefab = StandIn.NewPrefab("BossLayoutElement");
		StandIn.NewPrefab("Image", bosses.bossLayoutElementPrefab.transform).AddComponent<Image>();
		StandIn.NewPrefab("Button", bosses.bossLayoutElementPrefab.transform).AddComponent<Button>();
		// The grid holds the listed bosses.
		bosses.listsGrid = Child(bosses.gameObject, "Grid").transform;
		bosses.bossElements = new List<CheatsBossPanel.BossElement>();
		// OnValidate fills bossElements with an entry per boss.
		Validate(bosses);
		// Each element gets a one-sprite image and the rooms of its boss.
		foreach (CheatsBossPanel.BossElement boss in bosses.bossElements)
		{
			boss.bossSprite = Sprites(1)[0];
			// FindAll keeps RoomNames' order. Every room has a description because RegisterAll
			// fills both together.
			boss.scenesNames = RoomNames.FindAll(room => descriptions[room].bosses.Contains(boss.bossSource)).ToArray();
		}

		// DeveloperTools is found by name in GameMaster's assembly and added by Type.
		new GameObject("DeveloperTools").AddComponent(typeof(GameMaster).Assembly.GetType("DeveloperTools"));
	}

	// The screens under UI: package, golden package, shop, end of world, thanks, tutorial, boss windows.
	static void BuildScreens(GameObject ui, UIButtons sideButtons, InGameUI inGameUi)
	{
		// The package screen has two layouts, Var1 and Var2.
		PackageUI package = Panel<PackageUI>(ui, "PackageUI");
		Child(package.gameObject, "Tutorial");
		Add<Text>(package.gameObject, "TitleText");
		package.var1MainBox = Child(package.gameObject, "Var1MainBox");
		package.var1picOfContent = Icon(package.var1MainBox, "PicOfContent", false);
		package.var1TxtInfo = Child(package.gameObject, "Var1TxtInfo");
		// Var1's text panel.
		ItemPanel(package.var1TxtInfo, "Panel_01");
		package.originInfo = Child(package.gameObject, "OriginInfo");
		package.issueNumberOriginText = Add<Text>(package.originInfo, "IssueNumber");
		package.issueTitleOriginText = Add<Text>(package.originInfo, "IssueTitle");
		package.var2MainBox = Child(package.gameObject, "Var2MainBox");
		package.var2picOfContentNew = Icon(package.var2MainBox, "PicOfContentNew", false);
		package.var2picOfContentCurrent = Icon(package.var2MainBox, "PicOfContentCurrent", false);
		package.var2TxtInfo = Child(package.gameObject, "Var2TxtInfo");
		// Var2 has two text panels, one for the new item and one for the current one.
		ItemPanel(package.var2TxtInfo, "Panel_01");
		ItemPanel(package.var2TxtInfo, "Panel_02");
		package.acceptButton = TextButton(package.gameObject, "Accept", package.doAccept);
		package.absorbButton = TextButton(package.gameObject, "Absorb", package.doChooseInk);
		package.changeButton = TextButton(package.gameObject, "Change", package.ChangeContent);
		package.foundText = Add<Text>(package.gameObject, "FoundText");

		// The golden package offers two items.
		GoldenPackageUI golden = Panel<GoldenPackageUI>(ui, "GoldenPackageUI");
		golden.itemsInterfacePictures = new[] { Icon(golden.gameObject, "Item_0"), Icon(golden.gameObject, "Item_1") };
		// An item's icon selected (or pointed at) shows its description and is the one Accept takes; the shop's too.
		for (int i = 0; i < 2; i++)
		{
			// item keeps each icon's index.
			int item = i;
			Selected(golden.itemsInterfacePictures[i].gameObject, () => golden.ShowDesription(item));
		}
		// Var1 has one description, Var2 two.
		golden.var1Description = ItemPanel(Child(golden.gameObject, "Var1"), "Description").gameObject;
		GameObject goldenVar2 = Child(golden.gameObject, "Var2");
		golden.var2Description_1 = ItemPanel(goldenVar2, "Description_1").gameObject;
		golden.var2Description_2 = ItemPanel(goldenVar2, "Description_2").gameObject;
		// The title and the accept and absorb buttons.
		golden.titleText = Add<Text>(golden.gameObject, "TitleText");
		golden.acceptButton = TextButton(golden.gameObject, "Accept", golden.doAccept);
		golden.absorbButton = TextButton(golden.gameObject, "Absorb", golden.doChooseInk);

		// The shop has three slots, and the arrays are sized to match.
		ShopUI shop = Panel<ShopUI>(ui, "ShopUI");
		Child(shop.gameObject, "Tutorial");
		shop.buttons = sideButtons;
		// The prices start empty.
		shop.itemsPrice = new List<int>();
		shop.itemsInterfacePictures = new ItemIcon[3];
		shop.sold = new GameObject[3];
		shop.itemsPriceText = new Text[3];
		// Each slot has an icon, a hidden "Sold" mark and a price text.
		for (int i = 0; i < 3; i++)
		{
			GameObject slot = Child(shop.gameObject, "Slot_" + i);
			shop.itemsInterfacePictures[i] = Icon(slot, "Icon");
			// item keeps each slot's index.
			int item = i;
			Selected(shop.itemsInterfacePictures[i].gameObject, () => shop.ShowDesription(item));
			shop.sold[i] = Child(slot, "Sold");
			// "Sold" starts hidden.
			shop.sold[i].SetActive(false);
			// The price Text sits under a CanvasGroup child named "Price".
			shop.itemsPriceText[i] = Add<Text>(Add<CanvasGroup>(slot, "Price").gameObject, "Text");
		}
		// The description layouts mirror the golden package's.
		shop.var1Destription = ItemPanel(Child(shop.gameObject, "Var1"), "Description").gameObject;
		GameObject shopVar2 = Child(shop.gameObject, "Var2");
		shop.var2Destription_1 = ItemPanel(shopVar2, "Description_1").gameObject;
		shop.var2Destription_2 = ItemPanel(shopVar2, "Description_2").gameObject;
		// The ink master Text.
		shop.inkMasterText = Add<Text>(shop.gameObject, "InkMasterText");

		// The end-of-world panel animates in unscaled time.
		EndWorldPanel endWorld = Texts(Panel<EndWorldPanel>(ui, "EndWorldPanel"));
		endWorld.animator = endWorld.gameObject.AddComponent<Animator>();
		endWorld.animator.updateMode = AnimatorUpdateMode.UnscaledTime;
		// Hidden is the default state; the comic steps forward through Next_01 and Next_02, then
		// hides.
		endWorld.animator.runtimeAnimatorController = Controller("Hidden > Ending: Show", "Ending > NextComic: Next_01",
			"NextComic > NextComic02: Next_02", "NextComic02 > Hide: Hide", "Hide > Hidden: exit");
		// It shares the side buttons.
		endWorld.buttons = sideButtons;
		endWorld.endingStoryTexts = new List<Text>();
		endWorld.newComicStoryTexts = new List<Text>();
		// Each appearance is an Image with nine sprites.
		endWorld.bossAppearance = ImageAppearance(endWorld.gameObject, "Boss");
		endWorld.theEndAppearance = ImageAppearance(endWorld.gameObject, "TheEnd");
		endWorld.enemyPanelAppearance = ImageAppearance(endWorld.gameObject, "EnemyPanel");
		// InGameUI holds this panel as its end-of-world cutscene.
		inGameUi.endWorldCutscene = endWorld.gameObject;

		// A hidden thanks panel.
		Panel<ThankYouForPlayingPanel>(ui, "ThankYouForPlayingPanel");

		// The tutorial canvas has an animator, a title and two text panels.
		TutorialUI tutorial = Panel<TutorialUI>(ui, "TutorialUI");
		GameObject tutorialCanvas = Child(tutorial.gameObject, "Canvas");
		tutorialCanvas.AddComponent<Animator>();
		Child(tutorialCanvas, "TutorialInfo");
		Add<Text>(tutorialCanvas, "Title");
		Add<Text>(Child(tutorialCanvas, "TextPanel_01"), "Text_01");
		GameObject textPanel02 = Child(tutorialCanvas, "TextPanel_02");
		Add<Text>(textPanel02, "Text_01");
		Add<Text>(textPanel02, "Text_02");
		GameObject video = Child(tutorialCanvas, "Video");
		// The video is a RawImage showing a MovieTexture.
		video.AddComponent<RawImage>().texture = new MovieTexture();
		video.AddComponent<MovieController>();
		// The "Done" animator sits on the canvas.
		tutorial.doneAnimator = Add<Animator>(tutorialCanvas, "Done");

		// The plain boss window is not kept in a local.
		BossWindow<BossUI>(ui, "BossFight", sideButtons);
		// The main boss window adds story text and the hero's name.
		MainBossUI mainBoss = BossWindow<MainBossUI>(ui, "Cutscene_BossFight", sideButtons);
		mainBoss.storyTexts = new List<Text> { Add<Text>(mainBoss.gameObject, "StoryText_1") };
		mainBoss.heroName = Add<Text>(mainBoss.gameObject, "HeroName");
		// It shows and hides while the game is paused.
		Animator mainBossAnimator = mainBoss.GetComponent<Animator>();
		// The unscaled animator set here goes with the existing comment.
		mainBossAnimator.updateMode = AnimatorUpdateMode.UnscaledTime;
		// Hidden is the default state; Show, Hide, then back to Hidden.
		mainBossAnimator.runtimeAnimatorController = Controller("Hidden > Show: Show", "Show > Hide: Hide", "Hide > Hidden: exit");

		// The package window caches its title in Start and then hides itself; the tutorial stays active and hides its canvas.
		package.gameObject.SetActive(true);
		// Panel hid both of these. They are activated last, after all their children exist.
		tutorial.gameObject.SetActive(true);
	}

	static void BuildGameOverPanel(GameObject ui)
	{
		// Texts fills the game-over panel's Text fields, including its ...ButtonText labels on
		// their buttons.
		GameOverPanel gameOver = Texts(Panel<GameOverPanel>(ui, "GameOverPanel"));
		gameOver.gameObject.AddComponent<Animator>();
		Child(gameOver.gameObject, "Tutorial");
		// Five stats, each with a personal-best marker.
		gameOver.statsTextList = new List<Text>();
		gameOver.personalBestList = new List<GameObject>();
		for (int i = 0; i < 5; i++)
		{
			gameOver.statsTextList.Add(Add<Text>(gameOver.gameObject, "Stat_" + i));
			gameOver.personalBestList.Add(Add<Text>(gameOver.gameObject, "PersonalBest_" + i).gameObject);
		}
		// The buttons are the parents of the labels Texts made, so Texts must run first.
		gameOver.playButton = gameOver.playButtonText.transform.parent.GetComponent<Button>();
		// Play, upgrade and quit are each wired.
		gameOver.playButton.onClick.AddListener(gameOver.PlayAgain);
		gameOver.upgradeButtonText.transform.parent.GetComponent<Button>().onClick.AddListener(gameOver.UpgradeHero);
		gameOver.quitButton = gameOver.quitButtonText.transform.parent.GetComponent<Button>();
		gameOver.quitButton.onClick.AddListener(gameOver.QuitToMenu);
		gameOver.enemyPic = Add<Image>(gameOver.gameObject, "EnemyPic");
		// The enemy images list starts empty.
		gameOver.possibleEnemiesImages = new List<GameOverPanel.EnemyImageInfo>();
		// The hero level bar is an Image.
		gameOver.heroLevelProgressBar = Add<Image>(gameOver.gameObject, "HeroLevelProgressBar");
	}

	// The developers' item spawner (an expo build's Scroll Lock): a list of its package's items per type.
	static void BuildCheatItemsPanel(GameObject ui)
	{
		// The panel's lists go into a "Lists" grid.
		CheatItemsPanel cheat = Panel<CheatItemsPanel>(ui, "CheatItemsPanel");
		cheat.scrolledListsGrid = Child(cheat.gameObject, "Lists").transform;
		// The list prefab holds a "Grid" child.
		cheat.scrolledItemsListPrefab = StandIn.NewPrefab("ScrolledItemsList");
		StandIn.NewPrefab("Grid", cheat.scrolledItemsListPrefab.transform);
		// The item's template lies in a hidden holder of the panel: its stored Deselect call reaches the panel,
		// each copy's with the copy's own button.
		GameObject templates = Child(cheat.gameObject, "Templates");
		// The holder is inactive, so the template never shows.
		templates.SetActive(false);
		// The template item is a child of that holder.
		cheat.itemOnListPrefab = Child(templates, "ItemOnList");
		EventTrigger.Entry deselect = new EventTrigger.Entry { eventID = EventTriggerType.Deselect };
		// A persistent listener is stored with the template and copied with it; a runtime
		// AddListener would not be copied.
		UnityEditor.Events.UnityEventTools.AddObjectPersistentListener(deselect.callback, cheat.OnButtonDeselect, cheat.itemOnListPrefab.AddComponent<Button>());
		// The entry is added to the template's EventTrigger.
		cheat.itemOnListPrefab.AddComponent<EventTrigger>().triggers.Add(deselect);
		cheat.itemOnListPrefab.AddComponent<Image>();
		// The package prefab has a collider, animated graphics and a canvas.
		cheat.packagePrefab = StandIn.NewPrefab("Package");
		cheat.packagePrefab.AddComponent<BoxCollider2D>();
		StandIn.NewPrefab("Graphics", cheat.packagePrefab.transform).AddComponent<Animator>();
		GameObject canvas = StandIn.NewPrefab("Canvas", cheat.packagePrefab.transform);
		canvas.AddComponent<Canvas>();
		canvas.AddComponent<Image>();
		canvas.AddComponent<Text>();
		// Its items: one list per kind of wear, each piece with its armour.
		Package package = cheat.packagePrefab.AddComponent<Package>();
		// One item for each of the five kinds of wear.
		foreach (ItemInfo.ItemType type in new[] { ItemInfo.ItemType.Helmet, ItemInfo.ItemType.Body, ItemInfo.ItemType.Gloves, ItemInfo.ItemType.Shoes, ItemInfo.ItemType.Shoulder })
		{
			GameObject item = StandIn.NewPrefab(type.ToString());
			item.AddComponent<InventoryItem>();
			// Each item is named after its type.
			Item(item, type.ToString(), type);
			ItemInfo info = item.GetComponent<ItemInfo>();
			info.interfaceImage = Sprites(1)[0];
			// Each piece gives 5 armour.
			info.properties.Add(new ItemInfo.Property { modifier = Inventory.Modifier.Armor, modifierValue = 5f });
			package.storedItemsByType.Add(new ListGameObjectWrapper { list = new List<GameObject> { item } });
		}
		// The info panel starts hidden.
		cheat.textInfoGameObject = ItemPanel(cheat.gameObject, "TextInfo").gameObject;
		cheat.textInfoGameObject.SetActive(false);
	}

	// A hidden panel of the UI.
	static T Panel<T>(GameObject parent, string name) where T : Component
	{
		// The panel is hidden before its component is added, so the component starts on an
		// inactive object.
		GameObject panel = Child(parent, name);
		panel.SetActive(false);
		// The component is returned so callers can set its fields.
		return panel.AddComponent<T>();
	}

	// A label for each public Text field of a panel; a "...ButtonText" label sits on its button.
	static T Texts<T>(T panel) where T : Component
	{
		// Only public instance fields are read.
		foreach (FieldInfo field in typeof(T).GetFields(BindingFlags.Public | BindingFlags.Instance))
		{
			// Fields that are not Text, or that are already set, are skipped.
			if (field.FieldType != typeof(Text) || field.GetValue(panel) != null) continue;
			// Replace removes every "Text", so "playButtonText" names the button "playButton". The
			// label, named after the field, sits inside it beside TextButton's own "Text" child.
			GameObject parent = field.Name.EndsWith("ButtonText") ? TextButton(panel.gameObject, field.Name.Replace("Text", string.Empty), null) : panel.gameObject;
			// The field gets the new label.
			field.SetValue(panel, Add<Text>(parent, field.Name));
		}
		// The panel is returned so calls can chain.
		return panel;
	}

	// A menu button with its animator and its "Text" label, its click wired.
	static GameObject TextButton(GameObject parent, string name, Action click)
	{
		// A menu button has a Button, an Animator and a "Text" child.
		GameObject button = Child(parent, name);
		Button component = button.AddComponent<Button>();
		button.AddComponent<Animator>();
		// A null click leaves the button unwired.
		if (click != null)
		{
			component.onClick.AddListener(click.Invoke);
		}
		Child(button, "Text").AddComponent<Text>();
		return button;
	}

	// A row of a menu panel: "HorizontalMenu" steps it left or right while it is selected, a click steps it on.
	static GameObject Row(GameObject parent, string name, Action left, Action right)
	{
		// A row made here gets its Button first.
		GameObject row = Child(parent, name);
		row.AddComponent<Button>();
		// The click and Right both get right.
		Row(row, right, left, right);
		return row;
	}

	// What the object's selection or the pointer entering it shows (its EventTrigger's entries).
	static void Selected(GameObject target, Action show)
	{
		// A new EventTrigger is added on each call.
		EventTrigger trigger = target.AddComponent<EventTrigger>();
		foreach (EventTriggerType type in new[] { EventTriggerType.Select, EventTriggerType.PointerEnter })
		{
			EventTrigger.Entry entry = new EventTrigger.Entry { eventID = type };
			// The event data is ignored.
			entry.callback.AddListener(data => show());
			trigger.triggers.Add(entry);
		}
	}

	// A desk button that opens the handbook on one of its pages: the skill page's description and side
	// buttons cleared, the other pages hidden, this one shown.
	static void HandbookPage(GameObject button, GameObject shown, DeskPanel desk, UpgradeHeroUI upgrade, GameObject[] pages)
	{
		// Listeners run in the order added: hide the description, hide the other pages, show this
		// one, open the handbook.
		Button.ButtonClickedEvent click = button.GetComponent<Button>().onClick;
		click.AddListener(upgrade.HideDescription);
		foreach (GameObject page in pages)
		{
			// Each lambda captures its own page.
			if (page != shown) click.AddListener(() => page.SetActive(false));
		}
		click.AddListener(() => shown.SetActive(true));
		click.AddListener(desk.OpenHandbook);
	}

	// An item's picture; a selectable one is a button (the package window's are not, so it highlights Accept).
	static ItemIcon Icon(GameObject parent, string name, bool selectable = true)
	{
		// Only a selectable icon gets a Button.
		GameObject go = Child(parent, name);
		if (selectable) go.AddComponent<Button>();
		ItemIcon icon = go.AddComponent<ItemIcon>();
		// The icon has a picture, two modifier images, a count, and damage and armour values with
		// up and down arrows.
		icon.itemPicture = go.AddComponent<Image>();
		icon.icons = new[] { Add<Image>(go, "Modifier_01"), Add<Image>(go, "Modifier_02") };
		icon.itemCount = Add<Text>(go, "Count");
		icon.displayedDMGValue = Add<Text>(Child(go, "DmgBox"), "Dmg");
		icon.arrowDMGUp = Child(Child(go, "DmgUpBox"), "Up");
		icon.arrowDMGDown = Child(Child(go, "DmgDownBox"), "Down");
		icon.displayedArmorValue = Add<Text>(Child(go, "ArmorBox"), "Armor");
		icon.arrowArmorUp = Child(Child(go, "ArmorUpBox"), "Up");
		icon.arrowArmorDown = Child(Child(go, "ArmorDownBox"), "Down");
		// The icon is returned to its caller.
		return icon;
	}

	static ItemUI ItemPanel(GameObject parent, string name)
	{
		// The panel is an ItemUI child.
		ItemUI panel = Add<ItemUI>(parent, name);
		panel.gameObject.AddComponent<RectTransform>();
		// ItemUI's name field gets the "Name" Text.
		panel.name = Add<Text>(panel.gameObject, "Name");
		// Each panel gets its own name and value prefabs.
		panel.pNamePrefab = StandIn.NewPrefab("PropertyName");
		panel.pNamePrefab.AddComponent<Text>();
		panel.pValuePrefab = StandIn.NewPrefab("PropertyValue");
		panel.pValuePrefab.AddComponent<Text>();
		return panel;
	}

	static ItemUI StatsSlot(GameObject parent, string name, bool icon)
	{
		// A stats slot is an item panel with a background and a line.
		ItemUI slot = ItemPanel(parent, name);
		slot.background = Add<Image>(slot.gameObject, "Background");
		slot.line = Add<Image>(slot.gameObject, "Line");
		if (icon)
		{
			// The icon's modifier images are empty.
			slot.gameObject.AddComponent<ItemIcon>().icons = new Image[0];
		}
		return slot;
	}

	static ChooseAppearance ImageAppearance(GameObject parent, string name)
	{
		// The Image's ChooseAppearance shows images, from nine sprites.
		ChooseAppearance appearance = Add<Image>(parent, name).gameObject.AddComponent<ChooseAppearance>();
		appearance.isImage = true;
		appearance.sprites = Sprites(9);
		return appearance;
	}

	static T BossWindow<T>(GameObject ui, string name, UIButtons sideButtons) where T : BossUI
	{
		// T is constrained to BossUI, so MainBossUI gets these base fields too.
		T window = Panel<T>(ui, name);
		window.gameObject.AddComponent<Animator>();
		window.buttons = sideButtons;
		window.windowTitle = new List<Text>();
		// Boss image, name, comment and win and lose stats.
		window.bossImage = Add<Image>(window.gameObject, "BossImage");
		window.bossName = Add<Text>(window.gameObject, "BossName");
		window.comicCommentText = Add<Text>(window.gameObject, "ComicComment");
		window.playerWinStat = Add<Text>(window.gameObject, "WinStat");
		window.playerLoseStat = Add<Text>(window.gameObject, "LoseStat");
		// The window is returned.
		return window;
	}

	// ---- Rooms ---------------------------------------------------------------------------------------

	/// <summary>
	/// A room scene: the activator that hides it while it loads in the background, its loader, the
	/// spawn point and its floor, the camera borders and the outline of its blockades, sized from its description;
	/// a backdrop, and in a page's first room the comic's text.
	/// </summary>
	public static void BuildRoom(string name)
	{
		// An unknown room name throws KeyNotFoundException.
		Vector2 size = descriptions[name].size;

		// The activator and loader are made first.
		new GameObject("ObjectActivator").AddComponent<ObjectActivator>();
		new GameObject("CommonElements").AddComponent<CommonElementsLoader>();

		// For size (40, 20), the spawn point is at (20, 2, 0).
		new GameObject("SpawnPoint_01").transform.position = new Vector3(size.x / 2f, 2f, 0f);
		// The floor the spawn point stands on.
		BoxCollider2D floor = new GameObject("Floor").AddComponent<BoxCollider2D>();
		// The floor spans y 0 to 2 and x 18 to 22 for that size, so the spawn point stands on its
		// top.
		floor.offset = new Vector2(size.x / 2f, 1f);
		floor.size = new Vector2(4f, 2f);

		// The borders are a trigger on "Ignore Raycast".
		BoxCollider2D borders = new GameObject("CameraBorders").AddComponent<BoxCollider2D>();
		borders.gameObject.layer = LayerMask.NameToLayer("Ignore Raycast");
		borders.isTrigger = true;
		// The offset of size / 2 makes the box cover (0, 0) to size.
		borders.offset = size / 2f;
		borders.size = size;

		// The blockades outline the room.
		GameObject blockades = new GameObject("F2d_Blockades");
		Ferr2D_Path path = blockades.AddComponent<Ferr2D_Path>();
		// The four corners run clockwise from the origin.
		path.pathVerts = new List<Vector2> { new Vector2(0, 0), new Vector2(0, size.y), size, new Vector2(size.x, 0) };
		// The terrain is built from the path.
		blockades.AddComponent<Ferr2DT_PathTerrain>();
		// The room's backdrop and its terrain take the page's named colours.
		ChooseColor backdrop = new GameObject("Backdrop").AddComponent<SpriteRenderer>().gameObject.AddComponent<ChooseColor>();
		// The terrain takes its colour by name.
		ChooseColor terrain = blockades.AddComponent<ChooseFerrColor>();
		(backdrop.isWorldColorable, backdrop.colorName, terrain.isWorldColorable, terrain.colorName) = (true, "Background", true, "Terrain");
		// A page's first room holds the comic's text (hidden past the first page; the tutorial's map step puts the room's door closing on it).
		if (name.Contains("_Room_11_00")) new GameObject("Comic_Text");
		// The main boss page's background, hidden by the loader.
		if (name.StartsWith("W01_Room_21_MainBoss")) new GameObject("W01_Background_FERR_01");
	}

	// ---- Helpers -------------------------------------------------------------------------------------

	static GameObject Child(GameObject parent, string name)
	{
		// The child is named and parented here.
		GameObject child = new GameObject(name);
		// False keeps the child's local position at zero.
		child.transform.SetParent(parent.transform, false);
		return child;
	}

	static T Add<T>(GameObject parent, string name) where T : Component
	{
		// Add makes a named child and adds the component.
		return Child(parent, name).AddComponent<T>();
	}

	// A sound the game plays: a SoundTrigger prefab with one silent clip.
	public static SoundTrigger Sound(string name)
	{
		// The trigger's prefab is named after the sound.
		SoundTrigger trigger = StandIn.NewPrefab(name).AddComponent<SoundTrigger>();
		// It plays one silent clip.
		trigger.effects.Add(Silent(name));
		return trigger;
	}

	static AudioClip Silent(string name)
	{
		// 44100 samples at 44100 Hz in one channel make one second of mono audio, not streamed.
		return AudioClip.Create(name, 44100, 1, 44100, false);
	}

	static List<Sprite> Sprites(int count)
	{
		// A count of 0 returns an empty list.
		List<Sprite> sprites = new List<Sprite>();
		for (int i = 0; i < count; i++)
		{
			// Each sprite has its own 1 × 1 texture, with its pivot at zero.
			sprites.Add(Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero));
		}
		return sprites;
	}

	// A UI animator's controller from its transitions, "From > To: Condition" each: the condition is a trigger
	// or bool that must be set, or "exit" for the end of From's clip. The first From is the default state.
	static RuntimeAnimatorController Controller(params string[] transitions)
	{
		// An empty list of transitions returns null.
		RuntimeAnimatorController controller = null;
		foreach (string transition in transitions)
		{
			// Splitting on '>' and ':' gives from, to and condition. "Intro > Start: exit" gives
			// Intro, Start and exit.
			string[] parts = transition.Split('>', ':');
			// A string without both separators throws IndexOutOfRangeException.
			string from = parts[0].Trim(), condition = parts[2].Trim();
			// The first transition's from becomes the default state.
			controller = controller ?? new RuntimeAnimatorController(from);
			// "exit" gives a null condition and exit time 1; any other condition gives −1.
			controller.AddTransition(from, parts[1].Trim(), condition == "exit" ? null : condition, 1f, condition == "exit" ? 1f : -1f);
		}
		return controller;
	}

	// The inspector's serialized lists are the ones OnValidate keeps in line with the enums.
	static void Validate(MonoBehaviour component)
	{
		// OnValidate is found whether it is public or not; if it is missing, the call throws.
		component.GetType().GetMethod("OnValidate", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
			.Invoke(component, null);
	}

	static void SetStatic(Type type, string field, object value)
	{
		// The static is found whether it is public or not.
		type.GetField(field, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).SetValue(null, value);
	}
}
