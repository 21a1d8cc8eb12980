/*
 * Draws and drives the in-game world map: it builds tile, entrance, package and boss icons on a UI
 * canvas from the World's level grid, then restyles them from each level's visited state. Generate
 * must run first, because it allocates the per-cell arrays and the entrance list that LevelStart,
 * Update, RevealMap and the fast travel methods all read. Update opens the map while ShowMap is
 * held, pausing the game. From the open map a player with teleport charges can enter fast travel
 * mode, which puts a button on each eligible entrance and links neighbouring buttons for
 * directional navigation. Confirming a button calls DoTeleport, which loads the chosen level and
 * spends a charge.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using UnityEngine.Rendering;

using UnityEngine.EventSystems;

using SmartLocalization;

public class WorldMap : MonoBehaviour {
	/// <summary>
	/// Passed as an int to SetSideButton to choose the icon shown beside a side button.
	/// </summary>
	enum SideButtonIndex { A, B, RB }
	public List<Sprite> mapTiles;
	/// <summary>
	/// Indexed with the same tile index as mapTiles, so each tile shape has an outline and a filled
	/// variant.
	/// </summary>
	public List<Sprite> mapTilesFilled;
	public List<Sprite> entrancesSprites;
	/// <summary>
	/// One tile object per world grid cell, indexed [x, y]; a cell stays null when no level covers
	/// it.
	/// </summary>
	private GameObject[,] mapTilesImagesGrid;
	/// <summary>
	/// A multi-cell level's icon is stored only in the first of its cells that Generate visits; the
	/// other cells stay null.
	/// </summary>
	private GameObject[,] packagesGameObjects;
	private GameObject[,] bossesGameObjects;
	private Transform entrancesGroup;
	private Transform tilesGroup;
	private Image playerIcon;
	private UIButtons buttons;
	private List<EntranceImage> entrancesImages;
	public Canvas canvas;
	public Image backgroundImage;
	public GameObject inGameMap;
	public GameObject packagesGroup;
	public GameObject bossesGroup;
	public bool willGoToNextLevel = false;

	private World world;
	/// <summary>
	/// Pixels per world grid cell on the map canvas; tile, entrance, icon and player positions are
	/// all grid coordinates multiplied by these.
	/// </summary>
	private const int tileSizeX = 64;
	private const int tileSizeY = 64;

	/// <summary>
	/// True while the player is choosing a fast travel destination; Update then handles confirm and
	/// cancel input instead of the show and hide input.
	/// </summary>
	private bool fastTravel = false;

	public Text teleportUsages;
	public Text teleportTitleText;
	public Text teleportUsagesFieldText;

	/// <summary>
	/// Arrows hidden by DeactivateArrows, so that ActivateArrows shows only those again.
	/// </summary>
	private List<GameObject> arrowsList = new List<GameObject>();
	private bool isDevModeMapRevealed = false;

	/// <summary>
	/// Indexed by world.worldSubIndex; the code reads it only for sub-indices 0 to 2 and uses the
	/// background colour for higher ones.
	/// </summary>
	public List<Color> openEntrancesColors;
	public List<Color> closedEntrancesColors;

	/// <summary>
	/// Set through DoTeleport's out parameter; the next Update sees it and leaves fast travel mode.
	/// </summary>
	[HideInInspector]
	public bool loadedLevel = false;

	/// <summary>
	/// In any scene but "PersistentElements", the map canvas is kept alive across scene loads.
	/// </summary>
	void Awake() {
		if (Application.loadedLevelName.Equals("PersistentElements")) {
			return;
		}

		DontDestroyOnLoad(canvas.gameObject);
	}

	void Start() {
		// The true argument lets the search find the side buttons component even while it is
		// inactive.
		buttons = UIRoot.Get.transform.GetComponentInChildren<UIButtons>(true);
	}

	/// <summary>
	/// Refreshes every map element from the current visited flags; it returns early when the world
	/// grid is not built yet.
	/// </summary>
	public void LevelStart() {
		if (world.levelsGrid == null) {
			return;
		}

		for (int x = 0; x < world.worldWidth; ++x) {
			for (int y = 0; y < world.worldHeight; ++y) {
				if (mapTilesImagesGrid[x, y]) {
					// Visited levels get the filled sprite and unvisited ones the outline, both
					// picked with the tile index PlaceTiles stored on the MapTile.
					mapTilesImagesGrid[x, y].GetComponent<Image>().overrideSprite = world.levelsGrid[x, y].wasVisited ? mapTilesFilled[mapTilesImagesGrid[x, y].GetComponent<MapTile>().imageIndex] : mapTiles[mapTilesImagesGrid[x, y].GetComponent<MapTile>().imageIndex];
					// A level whose isReachable is 0 is drawn filled even when it was never
					// visited.
					if (world.levelsGrid[x, y].isReachable == 0) {
						mapTilesImagesGrid[x, y].GetComponent<Image>().overrideSprite = mapTilesFilled[mapTilesImagesGrid[x, y].GetComponent<MapTile>().imageIndex];
					}
				}
				if (packagesGameObjects[x, y]) {
					packagesGameObjects[x, y].SetActive(world.levelsGrid[x, y].wasVisited);
				}
                if (bossesGameObjects[x, y]) {
                    bossesGameObjects[x, y].SetActive(world.levelsGrid[x, y].wasVisited);
                }
			}
		}
		// An entrance shows once either of its two levels was visited, and isOpened keeps this for
		// RevealMap.
		foreach (EntranceImage entrance in entrancesImages) {
			if (entrance.toLevel != null) {
				// A fully transparent colour hides an entrance whose levels are both unvisited.
				entrance.image.color = (entrance.fromLevel.wasVisited || entrance.toLevel.wasVisited) ? (world.worldSubIndex < 3 ? openEntrancesColors[world.worldSubIndex] : backgroundImage.color) : new Color(1f, 1f, 1f, 0f);
				entrance.isOpened = entrance.fromLevel.wasVisited || entrance.toLevel.wasVisited;
				Transform arrow = entrance.image.transform.GetChild(0);
				// The arrow shows only when exactly one side was visited. Right entrances use 0°
				// when fromLevel is the visited side and 180° when it is toLevel; Up entrances use
				// 90° and 270° the same way.
				if (!(entrance.fromLevel.wasVisited ^ entrance.toLevel.wasVisited)) {
					arrow.gameObject.SetActive(false);
				} else {
					arrow.gameObject.SetActive(true);
					float angle = 0f;
					if (entrance.direction == LevelEntrance.Direction.Right) {
						if (entrance.fromLevel.wasVisited) {
							angle = 0f;
						} else {
							angle = 180f;
						}
					} else {
						if (entrance.fromLevel.wasVisited) {
							angle = 90f;
						} else {
							angle = 270f;
						}
					}
					arrow.gameObject.transform.localRotation = Quaternion.AngleAxis(angle, Vector3.forward);
				}
			} else {
				// An entrance that leads to no level keeps its image hidden and shows only its
				// arrow, which gets a sprite from the loaded texture and appears once fromLevel
				// was visited.
				Transform arrow = entrance.image.transform.GetChild(0);
				Texture2D tex = Resources.Load("Textures/Map_Icon_EntraceArow_02") as Texture2D;
				arrow.gameObject.GetComponentInChildren<Image>(true).overrideSprite = Sprite.Create(tex, new Rect(0.0f, 0.0f, tex.width, tex.height), new Vector2(0, 0));
				entrance.image.enabled = false;
				arrow.gameObject.SetActive(entrance.fromLevel.wasVisited);
			}
		}

		// Moves the current level's package icon from the level centre to the real Package
		// object's position; only the cell at the level's gridPosition is checked, which is where
		// Generate stored the icon.
		if (world.currentLevel.wasVisited && world.currentLevel.hasPackage
			&& CommonTools.FindObjectOfTypeInScene<Package>()) {
			for (int x = 0; x < world.worldWidth; ++x) {
				for (int y = 0; y < world.worldHeight; ++y) {
					if (packagesGameObjects[x, y] != null && x == world.currentLevel.gridPosition.x && y == world.currentLevel.gridPosition.y) {
						var singlePackage = CommonTools.FindObjectOfTypeInScene<Package>();
						Vector3 pos = TransformToCanvasPosition(singlePackage.transform);
						packagesGameObjects[x, y].GetComponent<RectTransform>().anchoredPosition = pos;
					}
				}
			}
		}

		// The RevealMap modifier counts as owned when its inventory count is above zero.
		if(GameData.FindInstance().sessionData.inventory.modifiers[(int)Inventory.Modifier.RevealMap] > 0) {
			RevealMap();
		}
	}

	void Update() {
		if (canvas) {
			// Normal mode. The map is shown while ShowMap is held and hidden as soon as it is
			// released.
			if (!fastTravel) {
				bool fastTravelCounterGreaterThanZero = GameData.FindInstance().sessionData.player.teleportUsagesCounter > 0;

				// The map does not open while a menu, game over, package, shop or boss panel
				// exists under the UI root, while the next page cutscene is active, in boss
				// levels, or in the tutorial.
				if (Input.GetButtonDown("ShowMap")
					&& !UIRoot.Get.transform.GetComponentInChildren<MainMenu>()
					&& !UIRoot.Get.transform.GetComponentInChildren<GameOverPanel>()
					&& !UIRoot.Get.transform.GetComponentInChildren<PackageUI>()
					&& !UIRoot.Get.transform.GetComponentInChildren<ShopUI>()
					&& !UIRoot.Get.transform.GetComponentInChildren<BossUI>()
					&& !GameMaster.gm.inGameUi.openNextPageCutscene.activeInHierarchy
					&& !world.currentLevel.isMainBossLevel 
					&& !world.currentLevel.HasBoss
					&& !World.FindInstance().isTutorial) {
					transform.parent.FindChild("Tutorial_FastTravel").gameObject.SetActive(false);
					
					inGameMap.SetActive(true);
					inGameMap.GetComponent<Animator>().SetBool("Show", true);
					inGameMap.GetComponent<Animator>().SetBool("Hide", false);
					canvas.enabled = true;

					GameplayTools.InGameUI(false);
					GameMaster.gm.Pause(GameObject.Find("UI"));
					
					// The fast travel hint and its charge count appear only when at least one
					// teleport is left.
					if (fastTravelCounterGreaterThanZero) {
					    buttons.SetSideButton(buttons.RightButtons[0], "FastTravel", (int)SideButtonIndex.RB, "Q");
                        buttons.ActivateAdditionalTextWithCharges(buttons.RightButtons[0], GameData.FindInstance().sessionData.player.teleportUsagesCounter);
					}
				}
				// Runs in the frame the button is released, so the map stays open only while the
				// button is held.
				if (!Input.GetButton("ShowMap") && canvas.isActiveAndEnabled) {
					HideMap();
					if (!Application.loadedLevelName.Equals("MainMenu")) {
						GameplayTools.InGameUI(true);
					}
				}
				// Keyboard players enter fast travel with SuperPower2 and pad players with
				// MenuAdditionalAction; both need the map open and a charge left.
				if ((!GameOptions.FindInstance().isUsingPad && Input.GetButtonDown("SuperPower2")) || 
					(GameOptions.FindInstance().isUsingPad && Input.GetButtonDown("MenuAdditionalAction"))) {
					if (canvas.isActiveAndEnabled && fastTravelCounterGreaterThanZero) {
						fastTravel = true;
						loadedLevel = false;
						Cursor.visible = true;
						CreateFastTravelButtons();
						DeactivateArrows();
						// The hint shows only while the flag at index 9 is false, and DoTeleport
						// sets it true, so the hint stops after the first teleport.
						transform.parent.FindChild("Tutorial_FastTravel").gameObject.SetActive(!GameData.FindInstance().contextualTutorialsStatus[9]);
						if (!GameData.FindInstance().contextualTutorialsStatus[9]) {
							transform.parent.FindChild("Tutorial_FastTravel").GetComponentInChildren<SmartLocalization.Editor.LocalizedText>().localizedKey = GameOptions.FindInstance().isUsingPad ? "Tutorial.FastTravel.Pad" : "Tutorial.FastTravel";
							transform.parent.FindChild("Tutorial_FastTravel").GetComponentInChildren<Text>().text = LanguageManager.Instance.GetTextValue(GameOptions.FindInstance().isUsingPad ? "Tutorial.FastTravel.Pad" : "Tutorial.FastTravel");
						}
					}
				}
			} else {
				// Fast travel mode. The show and hide checks above are skipped, so the map stays
				// open while a destination is chosen.
				if ((!GameOptions.FindInstance().isUsingPad && Input.GetButtonDown("SuperPower2")) || 
					(GameOptions.FindInstance().isUsingPad && Input.GetButtonDown("Submit"))) {
					GameObject selectedfastTravelButton = MyControllerManager.Get.GetComponent<EventSystem>().currentSelectedGameObject;
					if (selectedfastTravelButton) {
						// The selected object is the Button, and its parent holds the
						// FastTravelButton with the entrance index and direction.
						DoTeleport(selectedfastTravelButton.transform.parent.GetComponent<FastTravelButton>(), out loadedLevel);
						HideMap();
					}
				}
				// Cancel, or a finished teleport, removes the buttons and restores the side
				// buttons, cursor and arrows hidden on entry.
				if (Input.GetButtonDown("Cancel") || loadedLevel) {
					ClearFastTravelButtons();
					loadedLevel = false;
					fastTravel = false;
					buttons.DeactivateAllButtons();
					Cursor.visible = false;
					ActivateArrows();
				}
			}
			
			// Each frame the map is shown, the player icon follows the Player tagged object,
			// clamped inside the current level's cells.
			if (canvas.enabled) {
				playerIcon.rectTransform.anchoredPosition = TransformToCanvasPosition(GameObject.FindWithTag("Player").transform);
			}
		}

		// Icons react to world changes: a collected package's icon is destroyed, and a defeated
		// boss's icon plays its Killed animation.
		if (world && world.levelsGrid != null) {
			for (int x = 0; x < world.worldWidth; ++x) {
				for (int y = 0; y < world.worldHeight; ++y) {
					if (world.levelsGrid[x, y] == null) {
						continue;
					}
					if (world.levelsGrid[x, y].packagePlacedOnMap && !world.levelsGrid[x, y].hasPackage) {
						Destroy(packagesGameObjects[x, y]);
					}
					if (world.levelsGrid[x, y].bossPlacedOnMap && !world.levelsGrid[x, y].HasBoss) {
						bossesGameObjects[x, y].GetComponentInChildren<Animator>().SetTrigger("Killed");
						// Clearing the flag makes the Killed trigger fire only once per boss icon.
						world.levelsGrid[x, y].bossPlacedOnMap = false;
					}
				}
			}
		}
	}

	/// <summary>
	/// Teleports the player through the entrance of the chosen button; done is always set true,
	/// which lets Update leave fast travel mode.
	/// </summary>
	public void DoTeleport(FastTravelButton selectedfastTravelButton, out bool done) {
		PlatformerCharacter2D player = GameData.FindInstance().sessionData.player;

		// Clearing velocity, the one-way platform stop flag and the jump count keeps motion from
		// the old level out of the new one.
		player.GetComponent<Rigidbody2D>().velocity = new Vector2(0, 0);
		player.stopAtOneWayPlatform = false;
		player.jumpCountNow = 0;

		// Instantiate Particle System for teleport
		ParticleSystem teleportParticle = Instantiate(player.teleportParticleSystem);
		teleportParticle.transform.SetParent(player.transform);
		teleportParticle.transform.localPosition = new Vector3(0, 0);

		EntranceImage selectedEntranceImage = entrancesImages[selectedfastTravelButton.index];
		Level targetLevel = null;
		// Left and Down buttons lead to the entrance's fromLevel, Right and Up buttons to its
		// toLevel, so the direction that CreateFastTravelButtons assigns decides the destination.
		switch (selectedfastTravelButton.direction) {
		case LevelEntrance.Direction.Left:
			targetLevel = selectedEntranceImage.fromLevel;
			break;
		case LevelEntrance.Direction.Right:
			targetLevel = selectedEntranceImage.toLevel;
			break;
		case LevelEntrance.Direction.Up:
			targetLevel = selectedEntranceImage.toLevel;
			break;
		case LevelEntrance.Direction.Down:
			targetLevel = selectedEntranceImage.fromLevel;
			break;
		}
		Vector2 newPlayerPositionInTargetLevel;

		// In fromLevel the arrival point is that level's position plus the entrance's own offset;
		// in toLevel, FindMatchingEntrance works out the spot on the other side.
		if (targetLevel == selectedEntranceImage.fromLevel) {
			newPlayerPositionInTargetLevel = targetLevel.position + (Vector2)targetLevel.description.entrancesPositions[selectedEntranceImage.entranceIndex];
		} else {
			selectedEntranceImage.fromLevel.FindMatchingEntrance(selectedEntranceImage.entranceIndex, targetLevel, out newPlayerPositionInTargetLevel);
		}

		// A charge is spent only after the destination is set.
		GameData.FindInstance().sessionData.player.teleportUsagesCounter--;
        HeroStats.IncrementStat(HeroStats.StatsNames.TeleportsUsed, 1);
        
        // The arrival position is stored on the world before LoadLevel is called.
        world.enteredEntranceWorldPosition = newPlayerPositionInTargetLevel;
		world.LoadLevel(targetLevel);

		// Marks the fast travel tutorial at index 9 as seen.
		GameData.FindInstance().contextualTutorialsStatus[9] = true;

		done = true;
	}
	
	/// <summary>
	/// Closes the map by flipping the animator flags, unpauses the game and hides the canvas.
	/// </summary>
	void HideMap () {
		inGameMap.GetComponent<Animator>().SetBool("Show", false);
		inGameMap.GetComponent<Animator>().SetBool("Hide", true);
		
		GameplayTools.InGameUI(true);
		GameMaster.gm.UnPause();
		canvas.enabled = false;

		// The side buttons are left alone in the main menu scene.
		if (!Application.loadedLevelName.Equals("MainMenu")) {
			buttons.DeactivateAllButtons();	
		}
	}

	/// <summary>
	/// Converts a scene transform into map pixels: it adds the current level's world position,
	/// divides by the level segment size to get grid units, clamps into the level's cells, then
	/// multiplies by 64. Example: for a level at gridPosition (2, 1) with gridSize (1, 1), an x of
	/// 3.5 units clamps to 2.9 and gives 185.6 pixels.
	/// </summary>
	private Vector3 TransformToCanvasPosition(Transform objectTransform) {
		Vector3 position = new Vector3(world.currentLevel.position.x, world.currentLevel.position.y, 0.0f) + objectTransform.position;
		Vector3 positionRelativeToMap = new Vector3(position.x / LevelDescription.LevelSegmentSize.x, position.y / LevelDescription.LevelSegmentSize.y, 0.0f);
		const float marginalOffset = 0.1f;
		// The 0.1 margin keeps the icon at least a tenth of a cell inside the current level's
		// edge.
		positionRelativeToMap.x = Mathf.Clamp(positionRelativeToMap.x, world.currentLevel.gridPosition.x + marginalOffset, world.currentLevel.gridPosition.x +world.currentLevel.gridSize.x - marginalOffset);
		positionRelativeToMap.y = Mathf.Clamp(positionRelativeToMap.y, world.currentLevel.gridPosition.y + marginalOffset, world.currentLevel.gridPosition.y + world.currentLevel.gridSize.y - marginalOffset);

		return CommonTools.MultiplyEachCoordinate(positionRelativeToMap, new Vector3(tileSizeX, tileSizeY, 0));
	}

	/// <summary>
	/// Rebuilds the whole map from a world; call it before LevelStart, RevealMap or fast travel,
	/// which all read the arrays and list made here.
	/// </summary>
	public void Generate(World world) {
		// The arrays are sized from the World singleton but later indexed with levelsGrid bounds,
		// so both must have the same width and height.
		mapTilesImagesGrid = new GameObject[World.FindInstance().worldWidth, World.FindInstance().worldHeight];
		packagesGameObjects = new GameObject[World.FindInstance().worldWidth, World.FindInstance().worldHeight];
		bossesGameObjects = new GameObject[World.FindInstance().worldWidth, World.FindInstance().worldHeight];
		entrancesImages = new List<EntranceImage>();

		tilesGroup = transform.FindChild("Tiles");
		entrancesGroup = transform.FindChild("Entrances");

		this.world = world;

		CommonTools.DestroyAllChildren(tilesGroup);
		CommonTools.DestroyAllChildren(entrancesGroup);
		CommonTools.DestroyAllChildren(packagesGroup.transform);
		CommonTools.DestroyAllChildren(bossesGroup.transform);
		// A level can cover several grid cells, so it appears several times in levelsGrid;
		// resetting its placed flags lets each Place method draw the level once on this pass.
		foreach (Level clearedLevel in world.levelsGrid) {
			if (clearedLevel != null) {
				clearedLevel.haveEntrancesBeenPlacedOnMap = false;
				clearedLevel.packagePlacedOnMap = false;
				clearedLevel.bossPlacedOnMap = false;
			}
		}

		// x is the outer loop, so a multi-cell level's entrances, package and boss are placed at
		// its lowest-x, then lowest-y cell.
		for (int levelX = 0; levelX < world.levelsGrid.GetLength(0); ++levelX) {
			for (int levelY = 0; levelY < world.levelsGrid.GetLength(1); ++levelY) {
				PlaceTiles(levelX, levelY);
				PlaceEntrances(world.levelsGrid[levelX, levelY]);
				PlacePackages(world.levelsGrid[levelX, levelY], levelX, levelY);
				PlaceBosses(world.levelsGrid[levelX, levelY], levelX, levelY);
			}
		}

		// Add player icon (player)
		if (playerIcon == null) {
			// The player icon is made only once and survives later calls to Generate.
			playerIcon = Instantiate(PrefabReference.GetInstance().GetPrefab("Player"), new Vector3(0, 0, 0), Quaternion.identity).GetComponent<Image>();
			playerIcon.transform.SetParent(transform, false);
		}

		// In dev mode, the reveal is applied again to the rebuilt map.
		if(isDevModeMapRevealed)
		{
			RevealMap();
		}
	}

	/// <summary>
	/// Picks one of 16 tile sprites from the cell's position inside its level's rounded size, so a
	/// multi-cell level is drawn as one framed shape.
	/// </summary>
	private void PlaceTiles(int levelX, int levelY) {
		int tileIndex = 0;

		Level level = world.levelsGrid[levelX, levelY];
		if (level == null) {
			return;
		}		

		Vector2 levelSize = level.description.RoundedSize();
		Vector2 levelRelativeGridPosition = new Vector2(levelX, levelY) - level.gridPosition;

		// One-cell levels use 9. Horizontal strips use 13, 14 and 15 for the left end, middle and
		// right end. Vertical strips use 10, 11 and 12 from bottom to top. Larger levels use 6 to
		// 8 for the bottom row, 0 to 2 for the top row and 3 to 5 for the rows between. Example: a
		// 3 by 1 level at gridPosition (4, 2) gives cell x 6 a relative x of 2 = 3 - 1, so index
		// 15.
		if (levelSize == new Vector2(1, 1)) {
			tileIndex = 9;
		} else if (levelSize.y == 1) {
			if (levelRelativeGridPosition.x == 0) {
				tileIndex = 13;
			} else if (levelRelativeGridPosition.x == levelSize.x - 1) {
				tileIndex = 15;
			} else {
				tileIndex = 14;
			}
		} else if (levelSize.x == 1) {
			if (levelRelativeGridPosition.y == 0) {
				tileIndex = 10;
			} else if (levelRelativeGridPosition.y == levelSize.y - 1) {
				tileIndex = 12;
			} else {
				tileIndex = 11;
			}
		} else {
			if (levelRelativeGridPosition.x == 0 && levelRelativeGridPosition.y == 0) {
				tileIndex = 6;
			} else if (levelRelativeGridPosition.x == levelSize.x - 1 && levelRelativeGridPosition.y == 0) {
				tileIndex = 8;
			} else if (levelRelativeGridPosition.y == 0) {
				tileIndex = 7;
			} else if (levelRelativeGridPosition.x == 0 && levelRelativeGridPosition.y == levelSize.y - 1) {
				tileIndex = 0;
			} else if (levelRelativeGridPosition.x == levelSize.x - 1 && levelRelativeGridPosition.y == levelSize.y - 1) {
				tileIndex = 2;
			} else if (levelRelativeGridPosition.y == levelSize.y - 1) {
				tileIndex = 1;
			} else if (levelRelativeGridPosition.x == 0) {
				tileIndex = 3;
			} else if (levelRelativeGridPosition.x == levelSize.x - 1) {
				tileIndex = 5;
			} else {
				tileIndex = 4;
			}
		}
		
		// The tile is placed at the cell's pixel origin (64 per cell) and keeps its index so
		// LevelStart can swap in the matching filled sprite.
		GameObject mapTile = Instantiate(PrefabReference.GetInstance().GetPrefab("MapTile"), new Vector3(tileSizeX * levelX, tileSizeY * levelY), Quaternion.identity);
		mapTile.transform.SetParent(tilesGroup.transform, false);
		mapTile.GetComponent<Image>().sprite = mapTiles[tileIndex];
		mapTile.GetComponent<MapTile>().SetImageIndex(tileIndex);

		mapTilesImagesGrid[levelX, levelY] = mapTile;
	}

	/// <summary>
	/// Adds one map image per drawable entrance of a level, recording both levels it joins.
	/// </summary>
	private void PlaceEntrances(Level level) {
		if (level == null) {
			return;
		}
		
		// The flag keeps a multi-cell level from adding its entrances once for every cell it
		// covers.
		if (!level.haveEntrancesBeenPlacedOnMap) {
			level.haveEntrancesBeenPlacedOnMap = true;
			for (int entranceInLevelIndex = 0; entranceInLevelIndex < level.description.entrancesPositions.Count; ++entranceInLevelIndex) {
				LevelEntrance.Direction entranceDirection = level.description.entrancesDirections[entranceInLevelIndex];
				// Only Right and Up entrances are drawn, so a connection between neighbours gets a
				// single image from the level on its left or lower side; disabled entrances are
				// skipped.
				if (entranceDirection == LevelEntrance.Direction.Down || entranceDirection == LevelEntrance.Direction.Left || level.areEntrancesDisabled[entranceInLevelIndex]) {
					continue;
				}

				Vector3 globalGridEntrancePosition = CommonTools.MultiplyEachCoordinate(CommonTools.ToVector3(level.entrancesCastOntoGridPositions[entranceInLevelIndex]), new Vector3(tileSizeX, tileSizeY, 0));
				GameObject entrance = Instantiate(PrefabReference.GetInstance().GetPrefab("Entrance"), globalGridEntrancePosition, Quaternion.identity);
				entrance.transform.SetParent(entrancesGroup.transform, false);
				entrance.GetComponent<Image>().sprite = (entranceDirection == LevelEntrance.Direction.Right ? entrancesSprites[0] : entrancesSprites[1]);

				EntranceImage entranceImage = new EntranceImage();
				entranceImage.image = entrance.GetComponent<Image>();
				entranceImage.direction = entranceDirection;
				entranceImage.fromLevel = level;
				// toLevel stays null when the entrance's target cell has no level; LevelStart and
				// the fast travel code handle that case separately.
				entranceImage.toLevel = World.FindInstance().GetLevelFromGridPosition(level.GetEntranceTargetGridPosition(entranceInLevelIndex));
				entranceImage.entranceIndex = entranceInLevelIndex;
				entrancesImages.Add(entranceImage);
			}
		}	
	}

	/// <summary>
	/// Adds a hidden package or shop icon at the centre of a level's cells; LevelStart or RevealMap
	/// later shows it.
	/// </summary>
	private void PlacePackages(Level level, int levelX, int levelY) {
		if (level == null) {
			return;
		}
		
		if (level.hasPackage && !level.packagePlacedOnMap) {
			// Example: gridPosition (2, 3) with gridSize (2, 1) gives 64 × 3 = 192 for x and 64 ×
			// 3.5 = 224 for y.
			Vector2 levelPosition = new Vector2(tileSizeX * (level.gridPosition.x + level.gridSize.x / 2.0f), tileSizeX * (level.gridPosition.y + level.gridSize.y / 2.0f));
			GameObject package = Instantiate(level.hasShop ? PrefabReference.GetInstance().GetPrefab("Icon_Shop") : PrefabReference.GetInstance().GetPrefab("Icon_Package"), levelPosition, Quaternion.identity);
			package.transform.SetParent(packagesGroup.transform, false);

			level.packagePlacedOnMap = true;
			packagesGameObjects[levelX, levelY] = package;
			packagesGameObjects[levelX, levelY].SetActive(false);
		}	
	}

	private void PlaceBosses(Level level, int levelX, int levelY) {
		if (level == null) {
			return;
		}

        // Any level whose description lists at least one boss gets one boss icon, whatever the
        // count, placed the same way as packages.
        if (level.description.bosses.Count > 0 && !level.bossPlacedOnMap) {
			Vector2 levelPosition = new Vector2(tileSizeX * (level.gridPosition.x + level.gridSize.x / 2.0f), tileSizeX * (level.gridPosition.y + level.gridSize.y / 2.0f));
			GameObject boss = Instantiate(PrefabReference.GetInstance().GetPrefab("Icon_Boss"), levelPosition, Quaternion.identity);
			boss.transform.SetParent(bossesGroup.transform, false);

			level.bossPlacedOnMap = true;
			bossesGameObjects[levelX, levelY] = boss;
			bossesGameObjects[levelX, levelY].SetActive(false);
		}
	}

	/// <summary>
	/// Shows every package and boss icon and tints entrances that are not yet open with the closed
	/// colour. It leaves tiles and opened entrances unchanged.
	/// </summary>
	public void RevealMap() {

		for (int x = 0; x < world.worldWidth; ++x) {
			for (int y = 0; y < world.worldHeight; ++y) { 
				if (packagesGameObjects[x, y]) {
					packagesGameObjects[x, y].SetActive(true);
				}
				if (bossesGameObjects[x, y]) {
					bossesGameObjects[x, y].SetActive(true);
				}
			}
		}

		foreach (EntranceImage entrance in entrancesImages) {
			if (entrance.toLevel != null && !entrance.isOpened) {
				entrance.image.color = (world.worldSubIndex < 3 ? closedEntrancesColors[world.worldSubIndex] : backgroundImage.color);
			}
		}
	}

	/// <summary>
	/// Enters fast travel mode: it shows the charge panel, relabels the side buttons for keyboard
	/// or pad, and adds a destination button to each eligible entrance.
	/// </summary>
	public void CreateFastTravelButtons() {
		teleportUsages.transform.parent.gameObject.SetActive(true);
		teleportTitleText.text = LanguageManager.Instance.GetTextValue("WorldMap.FastTravelTitle");
		teleportUsagesFieldText.text = LanguageManager.Instance.GetTextValue("WorldMap.UsagesFieldText");
		RefreshFastTravelCounter();
		buttons.DeactivateAdditionalText(buttons.RightButtons[0]);
		if (!GameOptions.FindInstance().isUsingPad) {
			buttons.SetSideButton(buttons.RightButtons[1], "Confirm", (int)SideButtonIndex.RB, "Q");
			buttons.SetSideButton(buttons.RightButtons[0], "Direction", (int)SideButtonIndex.A);
		} else {
			buttons.SetSideButton(buttons.RightButtons[0], "Confirm", (int)SideButtonIndex.A);
			buttons.SetSideButton(buttons.RightButtons[1], "Direction", (int)SideButtonIndex.RB);
		}
		
		buttons.SetSideButton(buttons.LeftButtons[0], "Back", (int)SideButtonIndex.B);

		// index counts every entrance, including skipped ones, so it always equals the entrance's
		// position in entrancesImages, which DoTeleport uses to look it up.
		int index = 0;
		foreach (EntranceImage entrance in entrancesImages) {
			if (entrance.toLevel != null) {
				// A connection gets a button when either level allows fast travel or dev mode
				// reveal is on; entrances with no target level never get one.
				if (entrance.fromLevel.canFastTravel || entrance.toLevel.canFastTravel || isDevModeMapRevealed) {
					if (!entrance.tpButtonsCreated) {
						entrance.tpButtonsCreated = true;
						GameObject maptpBtn = Instantiate(PrefabReference.GetInstance().GetPrefab("FastTravel_Btn"), entrance.image.transform.position, entrance.image.transform.rotation);
						maptpBtn.transform.SetParent(entrance.image.transform);
						maptpBtn.transform.localScale = new Vector3(1, 1, 0);
						// The button's direction starts as the entrance's. When fromLevel was
						// visited, it turns to Left or Down, which makes DoTeleport target
						// fromLevel.
						LevelEntrance.Direction btnDir = entrance.direction;
						// Correction for visited level entrances
						if (entrance.fromLevel.wasVisited && entrance.direction == LevelEntrance.Direction.Right) {
							btnDir = LevelEntrance.Direction.Left;
						}
						if (entrance.fromLevel.wasVisited && entrance.direction == LevelEntrance.Direction.Up) {
							btnDir = LevelEntrance.Direction.Down;
						}
						// Setting rotation
						float angle = 0.0f;
						// Up buttons turn -90°, Down buttons 90°, and Left and Right keep 0°.
						if (btnDir == LevelEntrance.Direction.Up) {
							angle = -90.0f;
						} else if (btnDir == LevelEntrance.Direction.Down) {
							angle = 90.0f;
						}
						maptpBtn.transform.rotation = Quaternion.AngleAxis(angle, Vector3.forward);

						// Extra horizontal flipping
						if (btnDir == LevelEntrance.Direction.Right) {
							// Right is shown by mirroring the unrotated button through a negative
							// x scale.
							maptpBtn.transform.localScale = new Vector3(-1, 1, 1);
						}

						maptpBtn.GetComponent<FastTravelButton>().direction = btnDir;
						
						// The button holds its entrance index and direction, which DoTeleport
						// reads after it is confirmed.
						maptpBtn.GetComponent<FastTravelButton>().index = index;
					}
				}
			}
			index++;
		}
		
		//add button navigation
		
		//assigning relevant buttons to both side of buttons
		foreach (EntranceImage entrance in entrancesImages) {
			// For each button, finds the nearest other button in each of four directions, used for
			// pad and arrow navigation. This takes n² comparisons.
			if (entrance.tpButtonsCreated) {
				FastTravelButton tempbtn = entrance.image.transform.GetComponentInChildren<FastTravelButton>();
				foreach (EntranceImage entranceImage in entrancesImages) {
					if (entranceImage == entrance) {
						continue;
					}
					if (entranceImage.tpButtonsCreated) {
						FastTravelButton tempbtn2 = entranceImage.image.transform.GetComponentInChildren<FastTravelButton>();
						Vector3 difference = tempbtn2.transform.position - tempbtn.transform.position;
						// Atan2 measures the angle counterclockwise from +x; negative results are
						// moved into [0, 2π).
						float direction = Mathf.Atan2(difference.y, difference.x);
						if (direction < 0f) {
							direction += 2 * Mathf.PI;
						}
						float modifier = 0.1f;
						// Each direction covers 90° widened by 4.5° on both sides, so sectors
						// overlap. Example: a neighbour at offset (1, 1) lies at π/4 and counts as
						// both right and up.
						if (direction < (1 + modifier) * Mathf.PI / 4f || direction >= (7 - modifier) * Mathf.PI / 4f) {
							if (tempbtn.closestNeighbourRight) {
								// A closer candidate replaces the stored neighbour, so after the
								// loop each slot holds the nearest button in its sector.
								if (difference.magnitude < (tempbtn.transform.position - tempbtn.closestNeighbourRight.transform.position).magnitude) {
									tempbtn.closestNeighbourRight = tempbtn2.button;
								}
							} else {
								tempbtn.closestNeighbourRight = tempbtn2.button;
							}
						}
						if (direction < (3 + modifier) * Mathf.PI / 4f && direction >= (1 - modifier) * Mathf.PI / 4f) {
							if (tempbtn.closestNeighbourUp) {
								if (difference.magnitude < (tempbtn.transform.position - tempbtn.closestNeighbourUp.transform.position).magnitude) {
									tempbtn.closestNeighbourUp = tempbtn2.button;
								}
							} else {
								tempbtn.closestNeighbourUp = tempbtn2.button;
							}
						}
						if (direction < (5 + modifier) * Mathf.PI / 4f && direction >= (3 - modifier) * Mathf.PI / 4f) {
							if (tempbtn.closestNeighbourLeft) {
								if (difference.magnitude < (tempbtn.transform.position - tempbtn.closestNeighbourLeft.transform.position).magnitude) {
									tempbtn.closestNeighbourLeft = tempbtn2.button;
								}
							} else {
								tempbtn.closestNeighbourLeft = tempbtn2.button;
							}
						}
						if (direction < (7 + modifier) * Mathf.PI / 4f && direction >= (5 - modifier) * Mathf.PI / 4f) {
							if (tempbtn.closestNeighbourDown) {
								if (difference.magnitude < (tempbtn.transform.position - tempbtn.closestNeighbourDown.transform.position).magnitude) {
									tempbtn.closestNeighbourDown = tempbtn2.button;
								}
							} else {
								tempbtn.closestNeighbourDown = tempbtn2.button;
							}
						}
					}
				}
			}
		}

		// Selects a first button so the pad has a focus right away.
		GameplayTools.HighlightFirstButton(this.gameObject);
	}

	/// <summary>
	/// Removes each entrance's button and resets its flag, so the next CreateFastTravelButtons
	/// rebuilds them; it also hides the charge panel.
	/// </summary>
	public void ClearFastTravelButtons() {
		foreach (EntranceImage entrance in entrancesImages) {
			if (entrance.image.GetComponentInChildren<FastTravelButton>()) {
				Destroy(entrance.image.GetComponentInChildren<FastTravelButton>().gameObject);
			}
			entrance.tpButtonsCreated = false;
		}
		teleportUsages.transform.parent.gameObject.SetActive(false);
	}

	/// <summary>
	/// Shows only the arrows DeactivateArrows recorded; destroyed ones are skipped.
	/// </summary>
	public void ActivateArrows() {
		foreach (GameObject go in arrowsList) {
			if (go) {
				go.SetActive(true);
			}
		}
	}

	/// <summary>
	/// Hides the arrows that are visible and records them, so that leaving fast travel brings back
	/// only those.
	/// </summary>
	public void DeactivateArrows(){
		foreach (EntranceImage entranceImage in entrancesImages) {
			if (entranceImage.image.transform.GetChild(0).gameObject.activeInHierarchy) {
				entranceImage.image.transform.GetChild(0).gameObject.SetActive(false);
				arrowsList.Add(entranceImage.image.transform.GetChild(0).gameObject);
			}
		}
	}

	/// <summary>
	/// Reveals the map, makes every connection eligible for fast travel, and sets the charges to
	/// 999.
	/// </summary>
	public void DevModeRevealMap() {
		isDevModeMapRevealed = true;
		RevealMap();
		GameData.FindInstance().sessionData.player.teleportUsagesCounter = 999;
	}

	/// <summary>
	/// Shows the current teleport charge count in the fast travel panel.
	/// </summary>
	public void RefreshFastTravelCounter() {
		teleportUsages.text = GameData.FindInstance().sessionData.player.teleportUsagesCounter.ToString();
	}

	/// <summary>
	/// Map record for one drawn entrance: its image, the two levels it joins (toLevel may be null),
	/// the entrance index inside fromLevel, and the state set by LevelStart and the fast travel
	/// code.
	/// </summary>
	private class EntranceImage {
		public Image image;
		public Level fromLevel;
		public Level toLevel;
		public LevelEntrance.Direction direction;
		public bool isOpened = false;
		public bool tpButtonsCreated = false;
		public int entranceIndex;
	}
}
