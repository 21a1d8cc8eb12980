using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Collections;
using SmartLocalization;


public class World : MonoBehaviour
{
	private WorldGenerator worldGenerator;
	[HideInInspector]
	public List<LevelDescription> levelDescriptions = new List<LevelDescription>();
	[HideInInspector]
	public WorldMap worldMap;
	public Level[,] levelsGrid;
	public Level currentLevel;
	private bool hasChangedLevel;
	public bool placeAtClosestEntrance;
	public int worldIndex;
	public int worldSubIndex;
	public bool isTutorial;

	public static string LevelDescriptionsResourceName = "levelDescriptions";
	public static char LevelDescriptionSeparatorCharacter = '*';
	private static World instance;

	// Time passed since the player was placed in a level
	[HideInInspector]
	public float levelTimer;

	[HideInInspector]
	public Vector2 enteredEntranceWorldPosition = new Vector2(-100, 0);
	public Vector2 loadLevelOverride = new Vector2(-1, -1);

	// Size of the level grid
	public int worldWidth = 4;
	public int worldHeight = 6;

	public Scene? recentlyLoadedScene;
	List<Scene> recentlyLoadedScenes = new List<Scene>();
	[HideInInspector]
	public Level currentlyLoadedLevel;

	// Used to preload levels
	[HideInInspector]
	public static bool additiveElementsLoaded = false;
	internal bool needToLoadLevels = true;

	[HideInInspector]
	public LevelColorReplacements levelColorReplacements;

	private bool goingToNextWorld = false;
	[HideInInspector]
	public bool cheatedLevel;
	[HideInInspector]
	public DamageSource cheatedChosenBoss;
	internal bool isDoneLoading;
	public List<string> backgroundLoadingLevels;


	/// <summary>
	/// Find existing instance of World in game. I'd rather add it to the gameobject tree instead of
	/// loading it from memory.
	/// </summary>
	public static World FindInstance()
	{
		if (instance == null)
		{
			instance = FindObjectOfType<World>();
		}

		return instance;
	}


	public void Awake()
    {
		// The persistent-elements scene only starts the first level. The World there is not kept
		// alive and builds no world.
		if (Application.loadedLevelName.Equals("PersistentElements"))
		{
			GameMaster.LoadInitialLevel();
			return;
		}

		currentlyLoadedLevel = null;

		DontDestroyOnLoad(gameObject);

		// Only the last loaded scene is kept, for DeactivateLoadedScene to pick up.
		SceneManager.sceneLoaded += SceneManagerOnSceneLoaded;

		byte[] levelDescriptionFile;
		levelDescriptions = ReadLevelDescriptions(out levelDescriptionFile);

		if (!Application.loadedLevelName.Equals("MainMenu"))
		{
			CreateNewWorld();
		}
    }


	private void SceneManagerOnSceneLoaded(Scene arg0, LoadSceneMode loadSceneMode)
	{
		Debug.Log("OnSceneLoaded " + arg0.name);
		recentlyLoadedScene = arg0;
	}


	/// <summary>
	/// Procedurally generate a new world. Happens at the start of the game
	/// and when going to the next world
	/// </summary>
	public void CreateNewWorld()
	{
		loadLevelOverride = new Vector2(-1, -1);

		// The world tracks which level you are in
		currentLevel = null;

		// Procedurally generate levels in a matrix
		worldGenerator = new WorldGenerator(this);
		worldGenerator.Generate();

		// The map contains all neighbours
		if (!worldMap)
		{
			worldMap = FindObjectOfType<WorldMap>();
		}

		worldMap.Generate(this);
	}


	/// <summary>
	/// Read all level descriptions: size, position, available entrances
	/// </summary>
	/// <returns>The level descriptions.</returns>
	public static List<LevelDescription> ReadLevelDescriptions(out byte[] loadedDescriptionsFile)
	{
		List<LevelDescription> levels = new List<LevelDescription>();
		loadedDescriptionsFile = null;

		// Load the file that has all level descriptions
		try
		{
			TextAsset descriptionFile = Resources.Load("levelDescriptions") as TextAsset;
			Stream stream = new MemoryStream(descriptionFile.bytes);
			loadedDescriptionsFile = descriptionFile.bytes;
			StreamReader file = new StreamReader(stream);

			// Read level by level
			string line;
			while ((line = file.ReadLine()) != null)
			{
				try
				{
					LevelDescription description = new LevelDescription();

					int sectorIndex = 0;

					// Split a line up into sections separated by specific character
					string[] sections = line.Split(LevelDescriptionSeparatorCharacter);

					description.name = sections[sectorIndex++];

					// Get the center
					description.center = CommonTools.ParseVector2(sections[sectorIndex++], sections[sectorIndex++]);

					// Get the level size
					description.size = CommonTools.ParseVector2(sections[sectorIndex++], sections[sectorIndex++]);

					// Get the amount of packages
					description.numPackages = int.Parse(sections[sectorIndex++],
					                                    System.Globalization.CultureInfo.InvariantCulture);

					description.hasWarningSign = int.Parse(sections[sectorIndex++],
					                                       System.Globalization.CultureInfo.InvariantCulture);

					// Take number of entrances
					int numEntrances = int.Parse(sections[sectorIndex++],
					                             System.Globalization.CultureInfo.InvariantCulture);

					// For each entrance add position and direction
					for (int i = 0; i < numEntrances; i++)
					{
						// Get the main side
						description.entrancesDirections.Add(
							(LevelEntrance.Direction)Enum.Parse(typeof(LevelEntrance.Direction), sections[sectorIndex++]));

						// Get the local position of the entrance
						Vector2 position = new Vector2();
						position = CommonTools.ParseVector2(sections[sectorIndex++], sections[sectorIndex++]);
						
						description.entrancesPositions.Add(position);
					}

					// Add bosses
					int numBosses = int.Parse(sections[sectorIndex++],
					                          System.Globalization.CultureInfo.InvariantCulture);

					for (int i = 0; i < numBosses; i++)
					{
						description.bosses.Add((DamageSource)Enum.Parse(typeof(DamageSource), sections[sectorIndex++]));
					}

					levels.Add(description);
				}
				catch(Exception ex)
				{
					Debug.LogError(ex);
				}
			}
			file.Close();
			stream.Close();
		}
		catch(Exception ex)
		{
			Debug.LogError(ex);
		}

		return levels;
	}

	/// <summary>
	/// Do stuff when a new level has loaded
	/// </summary>
	public void SetupLevel()
	{
		if(!Application.loadedLevelName.Contains("Room"))
		{
			Debug.Log ("!Application.loadedLevelName.Contains(\"Room\")");
			return;
		}
		
		// Place the player at the appropriate location depending on where he came from
		PlacePlayer();

		if (isTutorial)
		{
			Tutorial[] tutorials = CommonTools.FindObjectsOfTypeInScene<Tutorial>(false);
			foreach (Tutorial tutorial in tutorials)
			{
				tutorial.CheckMovePlayerHere();
			}
		}

		// Make the level's space the max size
		GameMaster.mainCamera.CalculateBounds();

		// Calculate how many kills are needed for the combo
		GameMaster.gm.comboSystem.ExtendedTimer();

		// Process entrances only if we need to
		if (!currentLevel.wasSetup || !GameMaster.loadingAllLevels)
		{
			// Change door graphics depending on if they are connected

			//We need to make sure to process  level entrances for each unprocessed level exactly once when chilren of level is active
			currentLevel.ProcessEntrances();

			// Also restore enemies here
			currentLevel.RestoreSceneState();

			// Set the blockades to be unlocked (destroyed) if they were destroyed
			currentLevel.ProcessBlockades();


			// Give special status to the level. Like if all packages are collected
			currentLevel.ApplyStatus();
		}
		
		// Marked after setup, so in preload mode entrances, state, blockades and status are
		// applied only on the first visit.
		currentLevel.wasSetup = true; 
	}


	/// <summary>
	/// Find an entrance to place the player at
	/// </summary>
	public void PlacePlayer()
	{
		// If this is a tutorial, we don't have to place the player at all
		// The Tutorial script will do that for us
		if(isTutorial)
		{
			return;
		}


		// Find the player in the level
		PlatformerCharacter2D player = GameData.FindInstance().sessionData.player;
		
		// Find all entrances in the level
		LevelEntrance[] entrances = CommonTools.FindObjectsOfTypeInScene<LevelEntrance>(false);
		
		// Stop the player
		player.GetComponent<Rigidbody2D>().velocity = new Vector2(0f, 0f);

		// Find closest entrance
		LevelEntrance bestEntrance = null;
		
		if (entrances != null && placeAtClosestEntrance)
		{
			float minDistance = float.PositiveInfinity;
			
			// Find the entrance that is closest to the one the player entered from last
			for (int i = 0; i < entrances.Length; i++)
			{
				LevelEntrance entrance = entrances[i];

				// The distance is measured in world space by adding the level offset to the
				// entrance's local position. That puts it in the same space as
				// enteredEntranceWorldPosition.
				float distanceFromPrevEntrance 
					= (enteredEntranceWorldPosition - 
					   (CommonTools.ToVector2(entrance.transform.position) + currentLevel.position)).magnitude;

				int idx = 0;
				for (int j = 0; j < currentLevel.description.entrancesPositions.Count; j++)
				{
					if (currentLevel.description.entrancesPositions[j] == CommonTools.ToVector2(entrance.transform.position))
					{
						idx = j;
					}
				}

				// idx stays 0 when no description position matches the entrance, so such an
				// entrance falls back to the disabled flag of entrance 0.
				if (distanceFromPrevEntrance < minDistance &&
					currentLevel.areEntrancesDisabled[idx] == false &&
				    !entrance.testClosed)
				{
					// Save entrance as the current best candidate
					bestEntrance = entrance;
					minDistance = distanceFromPrevEntrance;
				}
			}
			
			// Place the player at the entrance that is closest to the one the player entered from last
			if (bestEntrance)
			{
				player.transform.position = bestEntrance.transform.position;
				
				// Move the player a bit away from the entrance inside the level
				if(bestEntrance.direction == LevelEntrance.Direction.Down)
				{
					player.GetComponent<Rigidbody2D>().velocity = new Vector2(0f, 35f);

					player.stopAtOneWayPlatform = true;
					player.jumpCountNow = 1;

					RaycastHit2D hit = Physics2D.Raycast(player.transform.position,
					                                     Vector2.up,
					                                     100f,
					                                     1 << LayerMask.NameToLayer("CollisionOneWay"));

					if (hit.transform)
					{
						player.transform.position = hit.point + new Vector2(0, -5f);
					}
				}

				if (bestEntrance.direction == LevelEntrance.Direction.Left ||
				    bestEntrance.direction == LevelEntrance.Direction.Right)
				{
					player.alignWithGround = true;
				}
			}

			// Place the drone
			if(player.GetComponent<AutoDronePower>() && player.GetComponent<AutoDronePower>().autoDroneGameObject)
			{
				GameObject drone = player.GetComponent<AutoDronePower>().autoDroneGameObject;
				drone.transform.position = drone.GetComponent<FlyingDrone>().targetTransform.position;
			}
		}
		else
		{
			// This fallback position is used when no spawn point object exists.
			// PlacePlayerAtSpawnPoint only moves the player if "SpawnPoint_01" is found.
			player.transform.position = new Vector3(10f, -5f, 0f);
			PlacePlayerAtSpawnPoint();
		}

		if (bestEntrance != null)
		{
			// Mark the entrance as used, if it has been passed multiple times we want to change levels
			bestEntrance.numWasUsed++;

			// Remove any danger close to the entrance
			RemoveDanger(player.transform.position, bestEntrance);
		}

		// Only the next placement can go to the spawn point. After any placement, closest-entrance
		// placement is turned back on.
		placeAtClosestEntrance = true;
	}


	private void Update()
	{
		// Background loading waits until levelTimer has counted past zero, so nothing is queued
		// during the frame that reset it on entering a level.
		if (currentlyLoadedLevel == null && GameMaster.loadingAllLevels && levelsGrid != null && levelTimer > 0f)
		{
			if (needToLoadLevels)
			{
				bool started = false;

				// Start loading a level
				for (int k = 1; k < worldWidth + worldHeight - 1; k++)
				{
					for (int i = 0; i < k+1; i++)
					{
						int x = k - i;
						int y = worldHeight - 1 - i;

						// With i running to k, x and y step off the grid at both ends of long
						// diagonals, so those cells are skipped rather than indexed.
						if (x >= worldWidth || y < 0)
						{
							continue;
						}

						Level level = levelsGrid[x, y];
						if (level != null && level.loadedScene == null)
						{
							level.StartLoading();
							currentlyLoadedLevel = level;
							isDoneLoading = false;
							started = true;

							break;
						}
					}

					if (started)
					{
						break;
					}

					// This line runs only after a whole diagonal found nothing to start. Because
					// it sits inside the k loop, a later diagonal that still starts a load clears
					// the flag again.
					isDoneLoading = true;
				}
			}
		}

		levelTimer += Time.deltaTime;

		if (goingToNextWorld)
		{
			if (GameMaster.gm.inGameUi.openNextPageCutscene.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f)
			{
				GoToNextWorld();
				OnEnterLevel();

				goingToNextWorld = false;
				StartCoroutine(EnableDisableAfterAnimation());
				needToLoadLevels = true;
			}
		}
	}


	/// <summary>
	/// Wait for a second, trigger the lock animation and wait for it to finish
	/// Then re-enable the closing animation
	/// </summary>
	IEnumerator EnableDisableAfterAnimation()
	{
		//Wait for a second
		yield return new WaitForSecondsRealtime(1f);

		// Make the lock animation play
		GameMaster.gm.inGameUi.openNextPageCutscene.GetComponent<Animator>().SetTrigger("Ready");

		yield return new WaitForSecondsRealtime(0.1f);

		//Now enable the closing animation for use
		((DisableAfterAnimation)GameMaster.gm.inGameUi.openNextPageCutscene.GetComponent<DisableAfterAnimation>()).enabled = true;
	}

	/// <summary>
	/// Try to load the level that the last entrance led to
	/// This increments the position and loads the level at the position
	/// </summary>
	public void LoadNextLevel(LevelEntrance enteredEntrance)
	{
		if (enteredEntrance.numWasUsed == 0)
		{
			currentLevel.canFastTravel = true;
		}

		currentLevel.numTimesWasLeft++;

		// Find the entrance that was used
		for (int i = 0; i < currentLevel.description.entrancesPositions.Count; i++)
		{
			if (CommonTools.ToVector2(enteredEntrance.transform.position) == currentLevel.description.entrancesPositions[i])
			{
				// We started loading the next level when we entered the map screen
				Level targetLevel = GetLevelFromGridPosition(currentLevel.GetEntranceTargetGridPosition(i));

				if (targetLevel != null)
				{
					// The whole transition is refused while the target scene has not been
					// preloaded yet, or while loading is unfinished in the editor. Because of &&
					// and || precedence, the editor check applies even when loadingAllLevels is
					// off.
					if (targetLevel.loadedScene == null && GameMaster.loadingAllLevels || Application.isEditor && !isDoneLoading)
					{
						Debug.Log ("Returning");
						return;
					}
				}

				// This is set before the null-target branch, so it is also set when the exit leads
				// off the grid to the next page.
				enteredEntrance.leftFromThis = true;				//remember that we entered this door to test if it needs return trigger

				// Find out what type of scene we need to load next
				if (targetLevel == null)
				{
					// Rooms whose names start with "W00_" leave worldSubIndex unchanged and only
					// move the tutorial on to the map step.
					if (!currentLevel.description.name.StartsWith("W00_"))
					{
						worldSubIndex++;
					}
					else
					{
						GameData.FindInstance().currentTutorialStep = TutorialUI.LinearTutorialStep.Map;
					}
					InitGoToNextWorld();
					break;
				}

				if (!targetLevel.wasVisited)
				{
					OnFirstVisitLevel();
				}

				// Remember the exact enter position so we can try to place the player here
				currentLevel.FindMatchingEntrance(i, targetLevel, out enteredEntranceWorldPosition);

				// Possibly override this setting with a targeted jump
				if (loadLevelOverride.x != -1)
				{
					targetLevel = levelsGrid[(int)loadLevelOverride.x, (int)loadLevelOverride.y];
					loadLevelOverride = new Vector2(-1, -1);
				}

				LoadLevel(targetLevel);
				OnEnterLevel();
				break;
			}
		}
	}


	public void InitGoToNextWorld()
	{
		// With worldSubIndex at 3 there is no page cutscene. World 0 goes straight on; other
		// worlds end the run and return to the main menu.
		if (worldSubIndex != 3)
		{
			// Pause the game
			GameMaster.gm.Pause(GameObject.Find("UI"));

			// Start the cutscene
			((DisableAfterAnimation)GameMaster.gm.inGameUi.openNextPageCutscene.GetComponent<DisableAfterAnimation>()).enabled = false;
			GameMaster.gm.inGameUi.NextPageCutscene();

			// Update polls the cutscene animator and calls GoToNextWorld once its normalizedTime
			// reaches 1.
			goingToNextWorld = true;
		}
		else
		{
			if (worldIndex == 0)
			{
				GoToNextWorld();
				OnEnterLevel();

				GameObject.Find("UI").transform.FindChild("Cutscene_BossFight").gameObject.SetActive(true);
				GameObject.Find("UI").transform.FindChild("Cutscene_BossFight").gameObject.GetComponentInChildren<Animator>().enabled = false;
			}
			else
			{
				// Clean the whole game, destroy leftovers (scene objects)
				GameplayTools.CleanGame();

				GameData.FindInstance().sessionData.player.ResetPlayer();

				SceneManager.LoadScene("MainMenu");

				var panel = UIRoot.Get.transform.GetComponentInChildren<MainMenu>(true);
				panel.gameObject.SetActive(true);
				panel.GoToMainMenu();

				UIRoot.Get.GetComponentInChildren<ThankYouForPlayingPanel>(true).gameObject.SetActive(true);
			}
		}
	}


	/// <summary>
	/// When loading into a new level, do some stuff. This is done after
	/// screen fades and is the last part of the loading process
	/// </summary>
	private void OnEnterLevel()
	{
		GameMaster.gm.musicManager.bossFightStatus = MusicManager.BossFightStatus.None;

		CameraController.cameraDistance = 6;

		// Time in level gives the player some grace perio without
		// foes attacking
		levelTimer = 0f;

		// Hide the map
		worldMap.inGameMap.GetComponent<Animator>().SetBool("Show", false);		
		worldMap.inGameMap.GetComponent<Animator>().SetBool("Hide", true);
		
		GameData.FindInstance().sessionData.player.isNearBarrel = false;
		GameData.FindInstance().sessionData.player.isNearPackage = false;
		
		// Cancel any grenade throw animation activity
		if (GameData.FindInstance().sessionData.player.GetComponent<Granades>())
		{
			GameData.FindInstance().sessionData.player.GetComponent<Granades>().CancelSimulation(); 
		}
		
		// Cancel any iceblast animation activity
		if (GameData.FindInstance().sessionData.player.GetComponent<IceBlast>())
		{
			GameData.FindInstance().sessionData.player.GetComponent<IceBlast>().CancelInvoke("FreezeWave");
		}
	}


	/// <summary>
	/// Load a level in the game
	/// </summary>
	/// <param name="nextLevel">The level to switch to</param>
	public void LoadLevel(Level nextLevel)
	{
		currentLevel.StoreSceneState();

		if (GameMaster.loadingAllLevels)
		{
			// In preload mode, scenes are switched by toggling root objects instead of loading a
			// scene. Both the old and the new level must already have loadedScene set.
			foreach(GameObject root in currentLevel.loadedScene.Value.GetRootGameObjects())
			{
				root.SetActive(false);
			}

			currentLevel = nextLevel;
			hasChangedLevel = true;


			// Turn this scene back on
			SceneManager.SetActiveScene(currentLevel.loadedScene.Value);
			foreach(GameObject root in currentLevel.loadedScene.Value.GetRootGameObjects())
			{
				root.SetActive(true);
			}

			// Make the resource loader check for resources
			CommonTools.FindObjectOfTypeInScene<CommonElementsLoader>().Start();

			// Position the player at the door, and update camera position
			GameMaster.mainCamera.GoToTargetPosition();
			GameMaster.mainCamera.Update();
		}
		else
		{
			// Change the current level info and load that scene
			currentLevel = nextLevel;
			hasChangedLevel = true;

			SceneManager.LoadScene(nextLevel.description.name);
		}
	}


	/// <summary>
	/// Do stuff when the first visit level
	/// </summary>
	private void OnFirstVisitLevel()
	{
		Granades grenadeSystem = GameData.FindInstance().sessionData.player.GetComponent<Granades>();

		if (GameData.FindInstance().sessionData.inventory.modifiers[(int)Inventory.Modifier.RepairGrenadesOnNewLevel] > 0)
		{
			grenadeSystem.AddGrenades((int)GameData.FindInstance().sessionData.inventory.modifiers[(int)Inventory.Modifier.RepairGrenadesOnNewLevel]);
		}

		// Update stats
		HeroStats.IncrementStat(HeroStats.StatsNames.LevelsVisited, 1);
	}


	/// <summary>
	/// When we enter a new world page, we have the oppurtunity to change
	/// some values and achievements status
	/// </summary>
	public void GoToNextWorld()
	{
		levelTimer = 0f;

		GameData.FindInstance().wasTutorial = false;

		if (this.worldSubIndex > 0)
		{
			// We left the tutorial part of the game
			GameData.FindInstance().currentTutorialStep = TutorialUI.LinearTutorialStep.NumSteps;
			additiveElementsLoaded = false;
		}

		if (GameData.FindInstance().currentTutorialStep != TutorialUI.LinearTutorialStep.Initial)
			GameData.FindInstance().wasTutorial = true;

		if (GameData.FindInstance().wasTutorial)
		{
			WorldGenerator.initialLevel = GameMaster.ChooseInitialLevel();
		}
		else
		{
			WorldGenerator.initialLevel = "W00_Room_01_02_01";
		}
			
		OnGoToNextWorld();
		CreateNewWorld();

		SceneManager.LoadScene(WorldGenerator.initialLevel, LoadSceneMode.Single);

		// Reveal map if player bought it in a shop
		if (GameData.FindInstance().sessionData.inventory.modifiers[(int)Inventory.Modifier.RevealMap] > 0)
		{
			worldMap.RevealMap();
		}
	}


	private static void OnGoToNextWorld()
	{
		if(GameData.FindInstance().currentTutorialStep == TutorialUI.LinearTutorialStep.Map || 
           World.FindInstance().worldSubIndex != 0 && World.FindInstance().worldSubIndex != 3)
		{
			// Collect stats from the level
			// Did the player go through the whole level without taking damage
			if (GameData.FindInstance ().sessionData.heroStats.statsValues [(int)HeroStats.StatsNames.DamageTaken] <= 0 &&
				World.FindInstance().worldSubIndex != 0)
			{
				if (GameData.FindInstance().sessionData.GetHealthPercent() >= 100.0f)
				{
					GameData.FindInstance().achievements[(int)GameData.AchievementName.CivPerfectionist].conditionMet = true;
				}
				
				if (GameData.FindInstance ().sessionData.heroStats.statsValues [(int)HeroStats.StatsNames.GotDamagedCounter] == 0)
				{
					GameData.FindInstance().achievements[(int)GameData.AchievementName.SoleSurvivor].conditionMet = true;
				}
				
				if (GameData.FindInstance ().sessionData.heroStats.statsValues [(int)HeroStats.StatsNames.GotDamagedCounter] == 0 &&
				    GameData.FindInstance().sessionData.GetHealthPercent() >= 100.0f)
				{
					GameData.FindInstance().achievements[(int)GameData.AchievementName.SoleSurvivorII].conditionMet = true;
				}

				Debug.Log (GameData.FindInstance ().totalGameTime - GameData.FindInstance ().sessionData.pageStartTime);

				// Check if player has speedrunned the page in under 30 seconds
				if (GameData.FindInstance().totalGameTime - GameData.FindInstance().sessionData.pageStartTime < 30)
				{
					GameData.FindInstance().achievements[(int)GameData.AchievementName.Speedrunner].conditionMet = true;
				}
			}

			// Count the areas the player did not visit on this page
			for (int x = 0; x < World.FindInstance().worldWidth; x++)
			{
				for (int y = 0; y < World.FindInstance().worldHeight; y++)
				{
					Level level = World.FindInstance().levelsGrid[x, y];
					if (level != null && !level.wasVisited)
					{
						HeroStats.IncrementStat(HeroStats.StatsNames.AreaSkipped, 1);
					}
				}
			}

			GameMaster.gm.ReportSession("PageCompleted");
		}

		// The page timer restarts here on every page change, including ones that skip the stats
		// block above.
		GameData.FindInstance().sessionData.pageStartTime = GameData.FindInstance().totalGameTime;
		Debug.Log (GameData.FindInstance ().sessionData.pageStartTime);

		// Reset some values for this level
		GameData.FindInstance().sessionData.player.teleportUsagesCounter = GameData.FindInstance().playerParameters[(int)GameData.PlayerParameterType.Teleport].value +
			(int)GameData.FindInstance().sessionData.inventory.modifiers[(int)Inventory.Modifier.Teleport];
		GameMaster.gm.comboSystem.RefreshCombo();

		// Level up grenades on leveling
		if (GameData.FindInstance().sessionData.inventory.modifiers[(int)Inventory.Modifier.LevelUpGrenades] > UnityEngine.Random.Range(0,100))
		{
			GameData.FindInstance().sessionData.player.GetComponent<Granades>().RestackGrenades();
		}

		// Explosive materials upgrade from tech tree
		// +3 Grenades per level
		if (GameData.FindInstance().playerParameters[(int)GameData.PlayerParameterType.GranadesOnNextWorld].value > 0)
		{
			GameData.FindInstance().sessionData.player.GetComponent<Granades>().AddGrenades(3);
		}

		// Add health from inventory modifiers
		GameData.FindInstance().sessionData.AddHP((int)GameData.FindInstance().sessionData.inventory.modifiers[(int)Inventory.Modifier.IncreaseHealth]);

		// Not healing turn upgrade from tree: repair armor per level
		if (GameData.FindInstance().playerParameters[(int)GameData.PlayerParameterType.ArmorRepairOnNewPage].value > 0)
		{
			GameData.FindInstance().sessionData.inventory.RepairArmor (
				GameData.FindInstance().playerParameters[(int)GameData.PlayerParameterType.ArmorRepairOnNewPage].value);
		}

		if (World.FindInstance().worldSubIndex != 0)
		{
			GameData.FindInstance().heroStats.statsValues[(int)HeroStats.StatsNames.Stories]++;
			GameData.FindInstance().sessionData.heroStats.statsValues[(int)HeroStats.StatsNames.Stories]++;
		}

		var shopUi = GameObject.Find("UI").transform.GetComponentInHierarchy<ShopUI>();
		shopUi.needsNewItems = true;
		
		// Reset some stats counts if there are any
		GameData.FindInstance().sessionData.heroStats.statsValues [(int)HeroStats.StatsNames.GotDamagedCounter] = 0;
	}


	public Level GetLevelFromGridPosition(Vector2 gridPosition)
	{
		int x = Mathf.FloorToInt(gridPosition.x);
		int y = Mathf.FloorToInt(gridPosition.y);

		if (x >= 0 && y >= 0 && x < worldWidth && y < worldHeight)
		{
			return levelsGrid[x, y];
		}

		return null;
	}
	
	
	
	public Level GetLevelFromWorldPosition(Vector2 worldPosition)
	{
		// This converts world units to grid cells by segment size. Negative positions floor below
		// 0 and return null.
		int x = Mathf.FloorToInt(worldPosition.x / LevelDescription.LevelSegmentSize.x);
		int y = Mathf.FloorToInt(worldPosition.y / LevelDescription.LevelSegmentSize.y);
		
		if (x >= 0 && y >= 0 && x < worldWidth && y < worldHeight)
		{
			return levelsGrid[x, y];
		}
		
		return null;
	}    

	/// <summary>
	/// Enemies hold off for the first second after levelTimer resets when entering a level or page.
	/// </summary>
	public bool CanEnemiesAttack()
	{
		return levelTimer > 1f;
	}

	private void OnGUI()
	{ 
	}

	public void PlacePlayerAtSpawnPoint()
	{
		GameObject spawnPoint = GameObject.Find("SpawnPoint_01");
		if (spawnPoint)
		{
			PlatformerCharacter2D player = GameData.FindInstance().sessionData.player;
			player.transform.position = spawnPoint.transform.position;
			player.alignWithGround = true;
		}
	}

	public void DeactivateLoadedScene(string sceneName)
	{
		// This needs both a scene reported by sceneLoaded and a level that Update started loading.
		// Clearing both afterwards lets Update start the next load.
		currentlyLoadedLevel.loadedScene = recentlyLoadedScene.Value;

		// Root objects that are already inactive are destroyed. Everything else is only
		// deactivated, so the scene stays loaded but hidden until LoadLevel turns it on.
		foreach (GameObject gameObj in recentlyLoadedScene.Value.GetRootGameObjects())
		{
			if (gameObj.activeSelf == false)
			{
				Destroy(gameObj);
			}
			
			gameObj.SetActive(false);
		}

		recentlyLoadedScene = null;
		currentlyLoadedLevel = null;
	}

	internal void Clean()
	{
		levelsGrid = null;
		recentlyLoadedScene = null;
		currentlyLoadedLevel = null;
	}

	private void RemoveDanger(Vector3 playerPostion, LevelEntrance entrance)
	{
		// Cleanup only happens when re-entering a room that was left at least once, through an
		// entrance used at most once. numWasUsed has already been incremented in PlacePlayer, so 1
		// means this is its first use.
		if (FindInstance().currentLevel.numTimesWasLeft > 0 && entrance.numWasUsed <= 1)
		{
			// Remove any dangerous projectiles
			float cleanRadius = 10f;

			Ammo[] ammos = CommonTools.FindObjectsOfTypeInScene<Ammo>(false);
			foreach (Ammo ammo in ammos)
			{
				if (ammo)
				{
					// Trap projectiles are kept. Player projectiles are removed anywhere in the
					// scene by the next check, whatever their distance.
					if ((ammo.transform.position - playerPostion).magnitude < cleanRadius && !DamageInfo.IsTrap(ammo.damageInfo.source))
					{
						DestroyImmediate(ammo.gameObject);
					}
				}
				
				// ammo is checked again because the block above may already have destroyed this
				// object.
				if (ammo && ammo.isPlayers)
				{
					DestroyImmediate(ammo.gameObject);
				}
			}

			// Remove enemies or make sure they are in their original state
			DamageableObjectEnemy[] enemies = CommonTools.FindObjectsOfTypeInScene<DamageableObjectEnemy>(false);
			foreach (DamageableObjectEnemy enemy in enemies)
			{
				if (!enemy)
					continue;

				// Flying and spider enemies near the player are respawned fresh at their initial
				// position. All other enemies, near or far, are reset in place below.
				if ((enemy.transform.position - playerPostion).magnitude < cleanRadius)
				{
					if(RestoreMovingEnemyInOriginalState(enemy))
					{
						continue;
					}
				}

				Debug.Log (enemy.gameObject.name);
				
				// Set them to original health and remove their colors
				enemy.Health = enemy.initialHealth;
				enemy.SetIsFrozen (false);
				enemy.isBurning = false;
				enemy.healthBar.canvasGroup.alpha = 0f;
				enemy.healthBar.healthBarTimer = 15f;

				foreach (AddBloodOnDamage add in enemy.GetComponentsInChildren<AddBloodOnDamage>())
				{
					add.HideBlood();
				}

				enemy.SetColor(new Color(1f, 1f, 1f, 1f));
			}
		}
	}

	private bool RestoreMovingEnemyInOriginalState(DamageableObjectEnemy enemy)
	{
		// Returns true only when the enemy was replaced. The caller must then skip it, because it
		// has been destroyed immediately.
		if (enemy.GetComponent<FlyingObject>() || enemy.GetComponent<SpiderStateMachine>())
		{
			Instantiate(Level.GetReplacementForIndex(enemy.damageInfo.source), enemy.initialPosition,
			            Quaternion.identity);

			DestroyImmediate(enemy.healthBar.gameObject);
			DestroyImmediate(enemy.gameObject);

			return true;
		}

		return false;
	}
}
