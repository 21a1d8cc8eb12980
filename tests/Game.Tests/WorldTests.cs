using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// The generated world: pages, rooms and their entrances, page changes, the map and fast travel, from
// the room start; rooms here also hold their entrances and two persistent crates.
public class WorldTests : StandInTest
{
	World world;
	PlatformerCharacter2D player;

	public override void Dispose()
	{
		GameMaster.loadingAllLevels = true;
		base.Dispose();
	}

	// ---- Builders ----------------------------------------------------------------------------------

	// The room start; with entrances, each room scene gets what the room holds as it loads.
	void Start(bool entrances = false)
	{
		Console.SetOut(log);
		Program.Begin(true, dataPath);
		if (entrances)
		{
			SceneManager.sceneLoaded += (scene, mode) => {
				LevelDescription room = World.FindInstance().levelDescriptions.Find(d => d.name == scene.name);
				Scene active = SceneManager.GetActiveScene();
				SceneManager.SetActiveScene(scene);
				if (room != null) BuildRoom(room);
				SceneManager.SetActiveScene(active);
			};
		}
		Program.Run(31);
		world = World.FindInstance();
		player = GameData.FindInstance().sessionData.player;
	}

	// Rooms also hold a spot with two variants, the second holding a package; or walls beside their doorways.
	bool packageSpots, doorways;

	void BuildRoom(LevelDescription room)
	{
		List<GameObject> lights = Enumerable.Range(0, 12).Select(i => StandIn.NewPrefab("EntranceLight_" + i)).ToList();
		for (int i = 0; i < room.entrancesPositions.Count; i++)
		{
			GameObject go = new GameObject("LevelEntrance_" + room.entrancesDirections[i]);
			go.transform.position = room.entrancesPositions[i];
			LevelEntrance entrance = go.AddComponent<LevelEntrance>();
			entrance.direction = room.entrancesDirections[i];
			entrance.EntranceVerts = new List<int>();
			entrance.EntranceBackgroundVerts = new List<int>();
			// The wall that closes the passage.
			entrance.DisableIfActive = new List<GameObject> { Child(go, "Wall") };
			entrance.DisableIfInactive = new List<GameObject>();
			entrance.entranceLights = lights;
			if (doorways) Doorway(room.entrancesPositions[i], -LevelEntrance.DirectionToVector(entrance.direction));
		}
		if (packageSpots)
		{
			GameObject spot = new GameObject("PackageSpot");
			spot.AddComponent<PersistentObject>().SceneUniqueObjectID = 3;
			ChooseVariant variant = spot.AddComponent<ChooseVariant>();
			variant.variants = new List<GameObject> { Inactive(spot, "Empty"), Inactive(spot, "WithPackage") };
			Child(variant.variants[1], "Package").AddComponent<Package>();
		}
		for (int id = 1; id <= 2; id++)
		{
			new GameObject("Crate_" + id).AddComponent<PersistentObject>().SceneUniqueObjectID = id;
		}
	}

	// Beside a doorway a jamb, and further along that side a wall: a door blocker fits where the jamb ends.
	static void Doorway(Vector2 position, Vector2 inward)
	{
		Vector2 side = new Vector2(-inward.y, inward.x), across = new Vector2(Mathf.Abs(side.x), Mathf.Abs(side.y)), along = new Vector2(1f, 1f) - across;
		BoxCollider2D jamb = new GameObject("Jamb").AddComponent<BoxCollider2D>(), wall = new GameObject("SideWall").AddComponent<BoxCollider2D>();
		(jamb.offset, jamb.size) = (position + inward * 1.5f + side * 2.5f, along * 3f + across);
		(wall.offset, wall.size) = (position + side * 10f, along * 200f + across);
	}

	static GameObject Child(GameObject parent, string name)
	{
		GameObject child = new GameObject(name);
		child.transform.SetParent(parent.transform, false);
		return child;
	}

	static GameObject Inactive(GameObject parent, string name)
	{
		GameObject child = Child(parent, name);
		child.SetActive(false);
		return child;
	}

	// Generates the page again after drawing seed numbers, as a later page would.
	void Generate(string initialLevel, int page, int seed)
	{
		for (int i = 0; i < seed; i++) UnityEngine.Random.Range(0, 1000);
		typeof(World).Assembly.GetType("WorldGenerator").GetField("initialLevel").SetValue(null, initialLevel);
		world.worldSubIndex = page;
		world.CreateNewWorld();
	}

	IEnumerable<Level> Rooms()
	{
		return world.levelsGrid.Cast<Level>().Distinct();
	}

	LevelEntrance Entrance(LevelEntrance.Direction direction)
	{
		return CommonTools.FindObjectsOfTypeInScene<LevelEntrance>(false).First(e => e.direction == direction);
	}

	// The player runs out through the current room's open entrance on that side.
	void Walk(LevelEntrance.Direction direction)
	{
		Vector3 outward = LevelEntrance.DirectionToVector(direction);
		player.transform.position = Entrance(direction).transform.position + outward * 3f;
		Input.SetAxis("Horizontal", outward.x);
		StandIn.RunFrames(3);
		Input.SetAxis("Horizontal", 0f);
	}

	// Every room is reached from the current one through open entrances; every open entrance that
	// leads into the grid meets an open entrance of the neighbour, facing back.
	void AssertConnected()
	{
		foreach (Level level in world.levelsGrid) Assert.NotNull(level);
		HashSet<Level> reached = new HashSet<Level> { world.currentLevel };
		Queue<Level> queue = new Queue<Level>(reached);
		while (queue.Count > 0)
		{
			Level level = queue.Dequeue();
			for (int k = 0; k < level.areEntrancesDisabled.Count; k++)
			{
				Level target = world.GetLevelFromGridPosition(level.GetEntranceTargetGridPosition(k));
				if (level.areEntrancesDisabled[k] || target == null) continue;
				Assert.True(level.FindMatchingEntrance(k, target, out Vector2 _), level.description.name + " entrance " + k);
				if (reached.Add(target)) queue.Enqueue(target);
			}
		}
		Assert.Equal(Rooms().Count(), reached.Count);
	}

	// ---- World generation --------------------------------------------------------------------------

	[Theory]
	[InlineData("W01_Room_11_00_01", 0)]
	[InlineData("W01_Room_11_00_04", 2)]
	[InlineData("W02_Room_11_00_02", 1)]
	[InlineData("W02_Room_11_00_05", 2)]
	public void GeneratedPageIsConnectedWithExitPackagesShopAndBosses(string start, int page)
	{
		Start();
		for (int seed = 1; seed <= 3; seed++)
		{
			Generate(start, page, seed * 13);

			Assert.Equal(new[] { 6, 4 }, new[] { world.worldWidth, world.worldHeight });
			Assert.Equal(start.StartsWith("W02") ? 1 : 0, world.worldIndex);
			Assert.Same(world.levelsGrid[0, 3], world.currentLevel);
			Assert.Equal(start, world.currentLevel.description.name);
			Assert.True(world.currentLevel.forceNoEnemies);
			AssertConnected();
			// The way on: the bottom-right room opens right, out of the grid; on the third page it
			// is a room with the warning sign.
			Level exit = world.levelsGrid[5, 0];
			Assert.Contains(Enumerable.Range(0, exit.areEntrancesDisabled.Count),
				k => !exit.areEntrancesDisabled[k] && exit.GetEntranceTargetGridPosition(k) == new Vector2(6.5f, 0.5f));
			Assert.True(page != 2 || exit.description.hasWarningSign > 0);

			List<Level> packages = Rooms().Where(l => l.hasPackage).ToList();
			Assert.InRange(packages.Count, 3 + page, 4 + page);
			Assert.All(packages, l => Assert.True(l.description.numPackages > 0 && l.description.bosses.Count == 0 && !l.forceNoEnemies));
			Assert.Equal(page > 0 ? 1 : 0, Rooms().Count(l => l.hasShop));
			Assert.All(Rooms().Where(l => l.hasShop), l => Assert.True(l.hasPackage));
			List<Level> bosses = Rooms().Where(l => l.HasBoss).ToList();
			Assert.Equal(page, bosses.Count);
			Assert.All(bosses, l => Assert.Contains(l.chosenBoss, l.description.bosses));
		}
	}

	[Fact]
	public void TutorialPageIsFixedLineOfRoomsWithoutPackages()
	{
		Start();
		Generate("W00_Room_01_02_01", 0, 0);

		Assert.True(world.isTutorial);
		Assert.True(GameData.FindInstance().wasTutorial);
		Assert.Equal(new[] { 18, 1 }, new[] { world.worldWidth, world.worldHeight });
		Assert.Equal("01 01 01 02 03 03 04 04 05 05 05 07 07 07 09 08 06 06".Split(' '),
			Enumerable.Range(0, 18).Select(x => world.levelsGrid[x, 0].description.name.Substring(15)));
		Assert.Same(world.levelsGrid[0, 0], world.currentLevel);
		AssertConnected();
		Assert.DoesNotContain(Rooms(), l => l.hasPackage || l.HasBoss);
	}

	// Main bosses 1 to 3 keep their wins and losses at 26 to 28: one never fought is chosen first,
	// then one never beaten.
	[Theory]
	[InlineData(new[] { 26 }, new[] { 27 }, 3)]
	[InlineData(new[] { 26, 28 }, new[] { 27, 28 }, 2)]
	public void MainBossPageHoldsBossNotFoughtOrNotBeaten(int[] wins, int[] losses, int expected)
	{
		Start();
		HeroStats stats = GameData.FindInstance().heroStats;
		foreach (int i in wins) stats.winCount[i] = 1;
		foreach (int i in losses) stats.lossCount[i] = 1;
		Generate("W01_Room_11_00_01", 3, 0);

		Assert.Equal(new[] { 2, 1 }, new[] { world.worldWidth, world.worldHeight });
		Assert.Same(world.levelsGrid[0, 0], world.levelsGrid[1, 0]);
		Assert.Same(world.levelsGrid[0, 0], world.currentLevel);
		Assert.Equal("W01_Room_21_MainBoss_0" + expected + "_", world.currentLevel.description.name);
		Assert.True(world.currentLevel.isMainBossLevel);
		Assert.Equal("W01BossMain0" + expected, world.currentLevel.chosenBoss.ToString());
		Assert.False(world.currentLevel.hasPackage);
	}

	// ---- Rooms and entrances ----------------------------------------------------------------------

	[Fact]
	public void WalkingOutOfRoomEntersNeighbourAtFacingEntrance()
	{
		Start(true);
		Level first = world.currentLevel;
		Level next = world.levelsGrid[1, 3];
		int k = first.description.entrancesDirections.IndexOf(LevelEntrance.Direction.Right);
		first.FindMatchingEntrance(k, next, out Vector2 facing);

		Walk(LevelEntrance.Direction.Right);

		Assert.Same(next, world.currentLevel);
		Assert.Equal(next.description.name, GameMaster.gm.currentSceneName);
		Assert.Equal(next.description.name, SceneManager.GetActiveScene().name);
		Assert.Equal(facing - next.position, (Vector2)player.transform.position);
		Assert.True(next.wasVisited && first.canFastTravel);
		Assert.Equal(1, first.numTimesWasLeft);
		Assert.Equal(1, GameData.FindInstance().sessionData.heroStats.statsValues[(int)HeroStats.StatsNames.LevelsVisited]);
		Assert.DoesNotContain("Error", log.ToString());
	}

	[Fact]
	public void EntrancesOpenOrCloseAsGenerated()
	{
		Start(true);
		Level first = world.currentLevel;
		// Each entrance of the room: a closed one shows its wall and loses its script.
		foreach (LevelEntrance.Direction direction in first.description.entrancesDirections)
		{
			bool disabled = first.areEntrancesDisabled[first.description.entrancesDirections.IndexOf(direction)];
			GameObject go = GameObject.Find("LevelEntrance_" + direction);
			Assert.Equal(disabled, go.transform.Find("Wall").gameObject.activeSelf);
			Assert.Equal(disabled, go.GetComponent<LevelEntrance>() == null);
		}
		// The way right is the only way on from the top-left corner but down.
		Assert.Contains(false, first.areEntrancesDisabled);
	}

	[Fact]
	public void PlayerStartsAtSpawnPointOfFirstRoom()
	{
		Start(true);
		Assert.Equal(GameObject.Find("SpawnPoint_01").transform.position, player.transform.position);
		Assert.True(world.placeAtClosestEntrance);
	}

	// What was destroyed in a room stays destroyed when the player comes back: the preloaded scene
	// is kept, or (without preloading) the reloaded room gets its stored state back.
	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void ComingBackKeepsDestroyedObjectsDestroyed(bool preload)
	{
		GameMaster.loadingAllLevels = preload;
		Start(true);
		UnityEngine.Object.DestroyImmediate(GameObject.Find("Crate_1"));

		Walk(LevelEntrance.Direction.Right);
		Walk(LevelEntrance.Direction.Left);

		Assert.Same(world.levelsGrid[0, 3], world.currentLevel);
		Assert.Equal(world.currentLevel.description.name, SceneManager.GetActiveScene().name);
		List<string> crates = CommonTools.FindObjectsOfTypeInScene<PersistentObject>(false).Select(c => c.name).ToList();
		Assert.Equal(new[] { "Crate_2" }, crates);
	}

	[Fact]
	public void RoomWithShopGetsItsPackageSpotAsShop()
	{
		packageSpots = true;
		Start(true);
		Level next = world.levelsGrid[1, 3];
		next.hasPackage = next.hasShop = true;
		Walk(LevelEntrance.Direction.Right);

		Package package = CommonTools.FindObjectOfTypeInScene<Package>();
		Assert.Equal("WithPackage", package.transform.parent.name);
		Assert.True(package.isShop);
		Assert.False(GameObject.Find("PackageSpot").transform.Find("Empty").gameObject.activeSelf);
	}

	// ---- Page end and next page or world ----------------------------------------------------------

	// A new game on a fresh save starts in the tutorial world. Walking out of its last room leads to the
	// first page, whose first room closes its doors and shows the map step's panel (its Comic_Text is
	// looked for in the frame the page changes too, before that room is there: one error logged). Holding
	// ShowMap opens the doors, hides the panel and ends the linear tutorial, saved.
	[Fact]
	public void LeavingTheTutorialShowsTheMapStepAndShowMapEndsIt()
	{
		doorways = true;
		Start(true);
		GameplayTools.StartNewGame(0);
		StandIn.RunFrames(30);
		for (int room = 0; room < 9; room++) Walk(LevelEntrance.Direction.Right);
		Assert.Equal(TutorialUI.LinearTutorialStep.Map, GameData.FindInstance().currentTutorialStep);
		StandIn.RunFrames(150);
		TutorialUI tutorial = UIRoot.Get.GetComponentInChildren<TutorialUI>();
		Assert.False(world.isTutorial);
		Assert.True(tutorial.canvas.activeSelf);
		BlockadeWall[] doors = CommonTools.FindObjectsOfTypeInScene<BlockadeWall>(false);
		Assert.NotEmpty(doors);

		Input.SetButton("ShowMap", true);
		StandIn.RunFrames(1);
		Assert.All(doors, door => Assert.True(door.GetComponent<Animator>().GetBool("Hide")));
		Assert.False(tutorial.doneAnimator.GetBool("Visible"));
		Assert.Equal(TutorialUI.LinearTutorialStep.NumSteps, GameData.FindInstance().currentTutorialStep);
		Assert.Equal((int)TutorialUI.LinearTutorialStep.NumSteps, PlayerPrefs.GetInt("ContextualTutorialStep2"));
	}

	// The player stands in the page's bottom-right room and walks out through its right exit.
	void LeavePage(int page, int worldIndex = 0)
	{
		world.worldSubIndex = page;
		world.LoadLevel(world.levelsGrid[5, 0]);
		StandIn.RunFrames(2);
		world.worldIndex = worldIndex;
		Walk(LevelEntrance.Direction.Right);
	}

	bool Achieved(GameData.AchievementName name)
	{
		return GameData.FindInstance().achievements[(int)name].conditionMet;
	}

	[Fact]
	public void LeavingPageThroughExitOpensNextPage()
	{
		Start(true);
		SessionData session = GameData.FindInstance().sessionData;
		Level[,] oldGrid = world.levelsGrid;
		player.teleportUsagesCounter = 0;

		LeavePage(0);
		GameObject cutscene = GameMaster.gm.inGameUi.openNextPageCutscene;
		Assert.Equal(1, world.worldSubIndex);
		Assert.Equal(0f, Time.timeScale);
		Assert.True(cutscene.activeSelf);
		// The cutscene's animation (its default state) runs to its end, on unscaled time; a second
		// later the closing part unpauses the game.
		StandIn.RunFrames(150);

		Assert.NotSame(oldGrid, world.levelsGrid);
		Assert.StartsWith("W01_Room_11_00_0", world.currentLevel.description.name);
		Assert.Equal(world.currentLevel.description.name, SceneManager.GetActiveScene().name);
		Assert.Single(Rooms(), l => l.hasShop);
		Assert.Single(Rooms(), l => l.HasBoss);
		Assert.Equal(GameData.FindInstance().playerParameters[(int)GameData.PlayerParameterType.Teleport].value, player.teleportUsagesCounter);
		Assert.Equal(1, session.heroStats.statsValues[(int)HeroStats.StatsNames.Stories]);
		Assert.True(GameObject.Find("UI").transform.GetComponentInHierarchy<ShopUI>().needsNewItems);
		Assert.Equal(1f, Time.timeScale);
		Assert.False(cutscene.activeSelf);
	}

	// A page done without damage at full health in under 30 seconds earns the page achievements.
	[Theory]
	[InlineData(0, 0, 10f, true, true, true)]
	[InlineData(0, 1, 40f, true, false, false)]
	[InlineData(5, 1, 10f, false, false, false)]
	public void PageAchievementsFollowDamageAndTime(int damageTaken, int timesDamaged, float seconds, bool perfectionist, bool survivor, bool speedrunner)
	{
		Start(true);
		GameData data = GameData.FindInstance();
		data.sessionData.heroStats.statsValues[(int)HeroStats.StatsNames.DamageTaken] = damageTaken;
		data.sessionData.heroStats.statsValues[(int)HeroStats.StatsNames.GotDamagedCounter] = timesDamaged;
		data.sessionData.pageStartTime = data.totalGameTime - seconds;
		world.worldSubIndex = 1;

		world.GoToNextWorld();

		Assert.Equal(perfectionist, Achieved(GameData.AchievementName.CivPerfectionist));
		Assert.Equal(survivor, Achieved(GameData.AchievementName.SoleSurvivor));
		Assert.Equal(survivor && perfectionist, Achieved(GameData.AchievementName.SoleSurvivorII));
		Assert.Equal(speedrunner, Achieved(GameData.AchievementName.Speedrunner));
		Assert.Equal(0, data.sessionData.heroStats.statsValues[(int)HeroStats.StatsNames.GotDamagedCounter]);
	}

	[Fact]
	public void LastPageOfFirstWorldLeadsToMainBossPage()
	{
		Start(true);
		LeavePage(2);
		StandIn.RunFrames(2);

		Assert.Equal(3, world.worldSubIndex);
		Assert.True(world.currentLevel.isMainBossLevel);
		Assert.Equal(world.currentLevel.description.name, SceneManager.GetActiveScene().name);
		Assert.True(GameObject.Find("UI").transform.Find("Cutscene_BossFight").gameObject.activeSelf);
	}

	// The first room of world 2 (its loader asks for "AdditionalW02", there a frame later): the
	// player's effects change over to world 2's.
	[Fact]
	public void FirstRoomOfSecondWorldSwapsThePlayersEffects()
	{
		StartRoom(60);
		world = World.FindInstance();
		(world.worldIndex, world.worldSubIndex) = (1, 1);
		world.GoToNextWorld();
		StandIn.RunFrames(3);
		player = GameData.FindInstance().sessionData.player;
		Assert.StartsWith("W02_Room_11_00", SceneManager.GetActiveScene().name);
		Assert.StartsWith("W02_FxPlayerMove", player.fxPlayerMove.name);
		Assert.StartsWith("W02_FxGroundDash", player.fxGroundDash.name);
	}

	[Fact]
	public void LastPageOfSecondWorldEndsRunInMainMenu()
	{
		Start(true);
		LeavePage(2, 1);
		StandIn.RunFrames(2);

		Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
		Assert.Null(world.levelsGrid);
		Assert.True(Ui<ThankYouForPlayingPanel>().gameObject.activeSelf);
		Assert.True(Ui<MainMenu>().gameObject.activeSelf);
	}

	// ---- Map and fast travel ------------------------------------------------------------------------

	Transform MapGroup(string name)
	{
		return world.worldMap.transform.Find(name);
	}

	[Fact]
	public void MapDrawsTilesPassagesAndIconsOfGeneratedPage()
	{
		Start();
		Generate("W01_Room_11_00_01", 2, 0);
		StandIn.RunFrames(1);

		Assert.Equal(24, MapGroup("Tiles").childCount);
		int passages = Rooms().Sum(l => Enumerable.Range(0, l.areEntrancesDisabled.Count).Count(k => !l.areEntrancesDisabled[k]
			&& (l.description.entrancesDirections[k] == LevelEntrance.Direction.Right || l.description.entrancesDirections[k] == LevelEntrance.Direction.Up)));
		Assert.Equal(passages, MapGroup("Entrances").childCount);
		Transform packages = world.worldMap.packagesGroup.transform;
		Assert.Equal(Rooms().Count(l => l.hasPackage), packages.childCount);
		Assert.Single(packages.Cast<Transform>(), t => t.name.StartsWith("Icon_Shop"));
		Assert.Equal(Rooms().Count(l => l.description.bosses.Count > 0), world.worldMap.bossesGroup.transform.childCount);
		// The icons show once their room was visited, or all of them when the map is revealed.
		Assert.DoesNotContain(packages.Cast<Transform>(), t => t.gameObject.activeSelf);
		world.worldMap.RevealMap();
		Assert.All(packages.Cast<Transform>().Concat(world.worldMap.bossesGroup.transform.Cast<Transform>()), t => Assert.True(t.gameObject.activeSelf));
	}

	[Fact]
	public void MapMarksVisitedRoomsAndFollowsPlayer()
	{
		Start(true);
		Walk(LevelEntrance.Direction.Right);
		WorldMap map = world.worldMap;
		Image Tile(int x, int y) => MapGroup("Tiles").Cast<Transform>().Select(t => t.GetComponent<Image>())
			.First(i => i.transform.localPosition == new Vector3(64 * x, 64 * y));

		Assert.Same(map.mapTilesFilled[9], Tile(0, 3).overrideSprite);
		Assert.Same(map.mapTilesFilled[9], Tile(1, 3).overrideSprite);
		Assert.Same(map.mapTiles[Tile(2, 3).GetComponent<MapTile>().imageIndex], Tile(2, 3).overrideSprite);
		// The passage walked through is open and has no arrow, both its rooms being visited.
		Image passage = MapGroup("Entrances").Cast<Transform>().Select(t => t.GetComponent<Image>())
			.First(i => i.transform.localPosition == new Vector3(64, 64 * 3.5f));
		Assert.Equal(map.openEntrancesColors[0], passage.color);
		Assert.False(passage.transform.GetChild(0).gameObject.activeSelf);

		Input.SetButton("ShowMap", true);
		StandIn.RunFrames(2);
		Assert.True(map.canvas.enabled);
		Vector2 icon = map.transform.Find("Player(Clone)").GetComponent<RectTransform>().anchoredPosition;
		Assert.InRange(icon.x, 64f, 128f);
		Assert.InRange(icon.y, 192f, 256f);
		Input.SetButton("ShowMap", false);
		StandIn.RunFrames(1);
		Assert.False(map.canvas.enabled);
	}

	[Fact]
	public void FastTravelSpendsChargeAndLoadsChosenRoom()
	{
		Start(true);
		Level first = world.currentLevel;
		Walk(LevelEntrance.Direction.Right);
		player.teleportUsagesCounter = 2;

		Input.SetButton("ShowMap", true);
		StandIn.RunFrames(1);
		Press("SuperPower2");
		// The passage walked through takes the player back to the room it came from.
		FastTravelButton back = UnityEngine.Object.FindObjectsOfType<FastTravelButton>()
			.First(b => b.transform.parent.localPosition == new Vector3(64, 64 * 3.5f));
		Assert.Equal(LevelEntrance.Direction.Left, back.direction);
		EventSystem.current.SetSelectedGameObject(back.button.gameObject);
		Input.SetButton("SuperPower2", true);
		StandIn.RunFrames(2);

		Assert.Same(first, world.currentLevel);
		Assert.Equal(first.description.name, SceneManager.GetActiveScene().name);
		Assert.Equal(1, player.teleportUsagesCounter);
		// At the entrance of that passage, set down on the ground.
		Assert.Equal(Entrance(LevelEntrance.Direction.Right).transform.position.x, player.transform.position.x);
		Assert.False(world.worldMap.canvas.enabled);
		Assert.Empty(UnityEngine.Object.FindObjectsOfType<FastTravelButton>());
	}

	[Fact]
	public void DevModeRevealMapShowsEverythingAndGivesCharges()
	{
		Start();
		Generate("W01_Room_11_00_01", 1, 0);
		StandIn.RunFrames(1);
		world.worldMap.DevModeRevealMap();

		Assert.Equal(999, player.teleportUsagesCounter);
		Assert.All(world.worldMap.packagesGroup.transform.Cast<Transform>(), t => Assert.True(t.gameObject.activeSelf));
		// Passages not yet opened take the page's closed colour (the way out of the page excepted).
		Assert.All(MapGroup("Entrances").Cast<Transform>().Where(t => t.localPosition.x < 64 * 6), t => Assert.Equal(world.worldMap.closedEntrancesColors[1], t.GetComponent<Image>().color));
	}
}
