/*
 * Builds the room layout of a world: a grid of cells in which each placed room (a Level) covers
 * one or more cells, chosen at random from scene descriptions and checked against the grid edges
 * and its neighbours. Generate is the entry point and picks one of three layouts: a tutorial
 * strip, a two-cell main boss world, or a 6×4 grid. For the tutorial and 6×4 layouts it then
 * places the starting room at the left edge, adds exit and boss rooms, and fills the free cells in
 * rounds. Rounds stop once a reachability search from the current room reaches every cell, or
 * after 100 rounds. CreateLevel closes entrances at random, CanLevelBePlaced and
 * AlignsWithNeighbor accept or reject rooms, AddLevelToWorld writes them into the grid, and
 * TestReachability with TryOpenLevel reopens matching entrance pairs to link rooms it could not
 * reach. All of these read and write the World given to the constructor, and packages and shops
 * are spread over the finished grid last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

internal class WorldGenerator
{
	private World world;

	public WorldGenerator(World world)
    {
		this.world = world;
	}

    /// <summary>
    /// Read once when the type is first initialised and later overwritten by GenerateMainBossWorld;
    /// being static, it carries over between generator instances.
    /// </summary>
    public static string initialLevel = Application.loadedLevelName;
    private static bool isFirstGeneration = false;
    private int neededBosses;
    private bool isMainBoss;
    /// <summary>
    /// Incremented before each search and never reset, so marks left by earlier searches are always
    /// lower than the current ID and rooms need no clearing pass.
    /// </summary>
    private int reachabilitySearchID;
    /// <summary>
    /// Candidate rooms for filling, rebuilt on each non-boss Generate call; its count also sets the
    /// alignment mode in AlignsWithNeighbor.
    /// </summary>
    private readonly List<LevelDescription> currentWorldLevels = new List<LevelDescription>();

	public void Generate()
	{
        // Every fourth sub-index is a main boss world: sub-indices 3, 7 and 11 all leave remainder
        // 3.
        isMainBoss = world.worldSubIndex % 4 == 3;

        // Unlike the main boss path, the tutorial path falls through to the shared steps below
        // after its fixed rooms are placed.
        if (initialLevel == "W00_Room_01_02_01")
        {
            GenerateTutorial();
        }
        else if (isMainBoss)
        {
            GenerateMainBossWorld();
            return;
        }
        else
        {
            world.isTutorial = false;
            world.worldWidth = 6;
            world.worldHeight = 4;
			CreateGrid();
        }

        if (world.cheatedLevel)
        {
            GenerateCheatBossWorld(initialLevel, world.cheatedChosenBoss);
        }

        world.placeAtClosestEntrance = false;

        if (initialLevel == null)
        {
            initialLevel = Application.loadedLevelName;
        }

        // The scene prefix sets the world index; any other prefix leaves it unchanged.
        if (initialLevel.StartsWith("W01")) world.worldIndex = 0;
        if (initialLevel.StartsWith("W02")) world.worldIndex = 1;

        currentWorldLevels.Clear();

        // Candidates exclude names ending in "_", tutorial scenes, the "_Room_11_00" scenes and
        // scenes not in the build, and must match the current world's prefix.
        foreach (LevelDescription desc in world.levelDescriptions)
        {
            if (desc.name.EndsWith("_")) continue;
            if (desc.name.StartsWith("W00_")) continue;
            if (desc.name.Contains("_Room_11_00")) continue;

            if (!GameData.FindInstance().BuildVersion.scenesInBuild.Contains(desc.name)) continue;

            if (world.worldIndex == 0 && desc.name.StartsWith("W01"))
                currentWorldLevels.Add(desc);

            if (world.worldIndex == 1 && desc.name.StartsWith("W02"))
                currentWorldLevels.Add(desc);
        }

        LevelDescription levelDescription = FindDescription(initialLevel);
        // The starting room sits in column 0 with its top at the top of the grid; for example,
        // with worldHeight 4, a room 1 cell tall goes to row 3 and a room 2 cells tall to row 2.
        Vector2 worldPosition = new Vector2(0, Mathf.Round(world.worldHeight - levelDescription.RoundedSize().y));
        // In the cheat path, the room already placed by GenerateCheatBossWorld is reused as the
        // starting room.
        Level level = world.cheatedLevel ? world.currentLevel : CreateLevel(levelDescription, worldPosition);

        // GeneratePackages also skips rooms with this flag, so the starting room never gets a
        // package.
        if (!isMainBoss && !world.cheatedLevel)
            level.forceNoEnemies = true;
        AddLevelToWorld(level);

        if (isFirstGeneration)
        {
            level.isEditorStartingLevel = true;
            isFirstGeneration = false;
            if (level.description.bosses.Count > 0)
            {
                level.chosenBoss = level.description.bosses[UnityEngine.Random.Range(0, level.description.bosses.Count)];
            }
        }

        // Entrances of the current room whose target lies past the grid bounds are closed, so
        // neither placement nor the reachability search follows them off the grid.
        for (int k = 0; k < world.currentLevel.description.entrancesDirections.Count; k++)
        {
            Vector2 entrancePosition = world.currentLevel.GetEntranceTargetGridPosition(k);
            if (entrancePosition.x < 0 || entrancePosition.y < 0 ||
                entrancePosition.x > world.worldWidth || entrancePosition.y > world.worldHeight)
            {
                world.currentLevel.areEntrancesDisabled[k] = true;
            }
        }

        // Upper limit on fill rounds; once it is reached, the last layout is kept even if
        // TestReachability failed.
        int safety = 100;

        // Only sub-index 2 gets an exit room.
        if (world.worldSubIndex == 2)
            GenerateExitLevel();

        if (!world.isTutorial && !isMainBoss)
        {
            // Sub-index n asks for n boss rooms: 0 gives none, 1 gives one and 2 gives two.
            neededBosses = world.worldSubIndex;
            GenerateBosses();
        }

        // Snapshot taken after the fixed rooms are placed and used to undo a failed round;
        // Array.Clone is shallow, so the same Level objects are shared.
        Level[,] fixedLevels = (Level[,])world.levelsGrid.Clone();
        bool success;
        int attempts = 0;

        do
        {
            success = true;
        
            // Scatter pass: 1000 single tries at random cells in even columns only, for example
            // columns 0, 2 or 4 when the width is 6.
            for (int i = 0; i < 1000; i++)
            {
                GenerateLevel(UnityEngine.Random.Range(0, world.worldWidth / 2) * 2, UnityEngine.Random.Range(0, world.worldHeight), 1);
            }

            // The sweep then visits every cell in order with up to 50000 tries each, so a cell
            // stays empty only when no candidate fits there.
            for (int ix = 0; ix < world.worldWidth; ix++)
            {
                for (int iy = 0; iy < world.worldHeight; iy++)
                {
                    GenerateLevel(ix, iy, 50000);
                }
            }

            success = TestReachability();
            // After 100 rounds success is forced, so the loop always ends; the attempts counter is
            // incremented only here.
            success |= (++attempts >= safety);

            if (success == false)
            {
                Debug.Log("Destroying the world...");
                for (int ix = 0; ix < world.worldWidth; ix++)
                {
                    for (int iy = 0; iy < world.worldHeight; iy++)
                    {
                        // Only cells that held a room before the first round (starting, exit and
                        // boss rooms) are kept, so they stay at their fixed positions for the next round.
                        if (world.levelsGrid[ix, iy] != world.currentLevel)
                            world.levelsGrid[ix, iy] = fixedLevels[ix, iy];
                    }
                }
            }

        } while (!success);

        // Sets the entered entrance position to a point far left of the grid, at x = -100.
        world.enteredEntranceWorldPosition = new Vector2(-100, 0);

        // Packages are placed only once the grid is final, since a failed round replaces the rooms
        // that would carry the flags.
        GeneratePackages();
    }

    /// <summary>
    /// Places one room with a warning sign against the right edge, drawing candidates at random up
    /// to 1000 times until CanLevelBePlaced accepts one.
    /// </summary>
    private void GenerateExitLevel()
    {
        int safety = 0;

        while (safety < 1000)
        {
            safety++;
            List<LevelDescription> exitLevels = new List<LevelDescription>();

            foreach (LevelDescription desc in currentWorldLevels)
            {
                if (desc.hasWarningSign > 0 && !desc.name.EndsWith("_"))
                    exitLevels.Add(desc);
            }

            // An empty candidate list ends the search at once, because retrying cannot produce a
            // candidate.
            if (exitLevels.Count == 0)
            {
                Debug.LogWarning("Unable to generate exit level");
                break;
            }

            LevelDescription levelDescription = exitLevels[UnityEngine.Random.Range(0, exitLevels.Count)];
            // The column is the width minus the room width and the row is the room height minus
            // one; on a 6-wide grid a 1×1 room goes to (5,0), where CanLevelBePlaced requires a
            // right entrance leading to (6.5, 0.5).
            Level level = CreateLevel(levelDescription,
                    new Vector2(world.worldWidth - levelDescription.RoundedSize().x, levelDescription.RoundedSize().y - 1));

            if (CanLevelBePlaced(level))
            {
                AddLevelToWorld(level);
                break;
            }
        }
        if (safety == 1000)
        {
            Debug.LogError("Unable to generate exit level 1000");
        }
    }

    /// <summary>
    /// Builds a 2×1 grid holding only a main boss room, or the cheat room when a cheat level is
    /// set; no fill, reachability or package steps run for this layout.
    /// </summary>
    private void GenerateMainBossWorld()
    {
        world.isTutorial = false;
        world.worldWidth = 2;
        world.worldHeight = 1;
        CreateGrid();
        isFirstGeneration = false;
        if (world.cheatedLevel)
        {
            GenerateCheatBossWorld(initialLevel, world.cheatedChosenBoss);
            return;
        }

        List<int> valueList = new List<int>();
        valueList.Add(0);
        valueList.Add(0);
        valueList.Add(0);

        // Entries 26 + i of the win and loss counts are read for boss i, and a boss never fought
        // (no win and no loss) is marked first.
        for (int i = 0; i < valueList.Count; ++i)
        {
            int index = 26 + i;
            if (GameData.FindInstance().heroStats.winCount[index] == 0 && GameData.FindInstance().heroStats.lossCount[index] == 0)
            {
                valueList[i] = 1;
            }
        }
        // If every boss has been fought, the fallback marks the bosses that have never been
        // beaten.
        if (valueList[0] == 0 && valueList[1] == 0 && valueList[2] == 0)
        {
            for (int i = 0; i < valueList.Count; ++i)
            {
                int index = 26 + i;
                if (GameData.FindInstance().heroStats.winCount[index] == 0)
                {
                    valueList[i] = 1;
                }
            }
        }
        if (valueList[0] == 0 && valueList[1] == 0 && valueList[2] == 0)
        {
            //last resort:  choose at random
            for (int i = 0; i < valueList.Count; ++i)
            {
                valueList[i] = 1;
            }
        }

        // The picked list index plus one is the boss number; for example, index 1 gives 2, which
        // is used both in the scene name and in GetMainBossDamageSource.
        int chosenBossLevel = GameplayTools.ChooseFromOddsTable(valueList) + 1;

        // Overwrites the static starting scene name; for world index 0 and boss 2 the name built
        // is "W01_Room_21_MainBoss_02_".
        initialLevel = "W0" + (world.worldIndex + 1) + "_Room_21_MainBoss_0" + chosenBossLevel + "_";
        // Clearing the current room lets CreateLevel make this boss room the current one.
        world.currentLevel = null;
        Level level = CreateLevel(FindDescription(initialLevel), new Vector2(0, 0));
        AddLevelToWorld(level);
        level.isMainBossLevel = true;
        level.chosenBoss = DamageInfo.GetMainBossDamageSource(world.worldIndex + 1, chosenBossLevel);

        neededBosses = 0;
    }

    /// <summary>
    /// Places the named room at cell (0,0) with the given boss and sets the needed boss count to
    /// zero; the grid must already exist, since AddLevelToWorld writes into it.
    /// </summary>
    public void GenerateCheatBossWorld(string levelName, DamageSource bossSource)
    {
        Level level = CreateLevel(FindDescription(levelName), new Vector2(0, 0));
        AddLevelToWorld(level);
        level.chosenBoss = bossSource;

        neededBosses = 0;
    }

    /// <summary>
    /// Sized from world.worldWidth and world.worldHeight, so those must be set before the call; any
    /// earlier grid and its rooms are dropped.
    /// </summary>
    private void CreateGrid()
    {
		world.levelsGrid = new Level[world.worldWidth, world.worldHeight];
    }

    /// <summary>
    /// The tutorial is an 18×1 strip of eight fixed rooms, each with all entrances opened so that
    /// none of the random closures made by CreateLevel remain.
    /// </summary>
    private void GenerateTutorial()
	{
        GameData.FindInstance().wasTutorial = true;

        world.isTutorial = true;
        world.worldWidth = 18;
        world.worldHeight = 1;
		CreateGrid();
        isFirstGeneration = false;

        Level level1 = CreateLevel(FindDescription("W00_Room_01_02_02"), new Vector2(3, 0)); level1.OpenAllEntrances();
        AddLevelToWorld(level1);

        Level level2 = CreateLevel(FindDescription("W00_Room_01_02_03"), new Vector2(4, 0)); level2.OpenAllEntrances();
        AddLevelToWorld(level2);

        Level level3 = CreateLevel(FindDescription("W00_Room_01_02_04"), new Vector2(6, 0)); level3.OpenAllEntrances();
        AddLevelToWorld(level3);

        Level level4 = CreateLevel(FindDescription("W00_Room_01_02_05"), new Vector2(8, 0)); level4.OpenAllEntrances();
        AddLevelToWorld(level4);

        Level level5 = CreateLevel(FindDescription("W00_Room_01_02_07"), new Vector2(11, 0)); level5.OpenAllEntrances();
        AddLevelToWorld(level5);

        Level level6 = CreateLevel(FindDescription("W00_Room_01_02_09"), new Vector2(14, 0)); level6.OpenAllEntrances();
        AddLevelToWorld(level6);

        Level level7 = CreateLevel(FindDescription("W00_Room_01_02_08"), new Vector2(15, 0)); level7.OpenAllEntrances();
        AddLevelToWorld(level7);

        Level level8 = CreateLevel(FindDescription("W00_Room_01_02_06"), new Vector2(16, 0)); level8.OpenAllEntrances();
        AddLevelToWorld(level8);

        // Clearing the current room lets the starting room created later in Generate become
        // current, instead of the first tutorial room.
        world.currentLevel = null;
    }

    /// <summary>
    /// Each pass rebuilds the boss pool for the world and drops bosses already generated this
    /// session. Removal stops once one entry remains, so the pool never drops below one and a boss
    /// can repeat.
    /// </summary>
    private void GenerateBosses()
    {
        while (neededBosses > 0)
        {
            List<DamageSource> bosses = new List<DamageSource>();
            if (world.worldIndex == 0)
            {
                bosses.Add(DamageSource.BossShamanBlue);
                bosses.Add(DamageSource.BossShamanRed);
                bosses.Add(DamageSource.BossShamanGreen);

                bosses.Add(DamageSource.BossSundew01);
                bosses.Add(DamageSource.BossSundew02);

                bosses.Add(DamageSource.BossSpider01);
                bosses.Add(DamageSource.BossSpider02);
                bosses.Add(DamageSource.BossSpider03);
            }
            else
            {
                bosses.Add(DamageSource.W02BossHeli01);
            }

            foreach (DamageSource source in GameData.FindInstance().sessionData.generatedBosses)
            {
                if (bosses.Count > 1)
                    bosses.Remove(source);
            }
            if (bosses.Count > 0)
            {
                GenerateBoss(bosses[UnityEngine.Random.Range(0, bosses.Count)]);
            }
            else
            {
                Debug.Log("Unable to generate new boss");
                neededBosses = 0;
                break;
            }
        }
    }

    /// <summary>
    /// Makes up to 999 tries, since the pre-increment stops the loop at 1000. Each try picks a
    /// random room from all descriptions listing this boss, not only this world's candidates, and
    /// places it at a random cell. On success the boss is recorded in session data so later
    /// GenerateBosses passes leave it out.
    /// </summary>
    private void GenerateBoss(DamageSource chosenBoss)
    {
        int safety = 0;

        while (++safety < 1000)
        {
            List<LevelDescription> bossLevels = new List<LevelDescription>();

            foreach (LevelDescription desc in world.levelDescriptions)
            {
                if (desc.bosses.Contains(chosenBoss))
                    bossLevels.Add(desc);
            }

            if (bossLevels.Count == 0)
            {
                Debug.LogWarning("Unable to generate boss " + chosenBoss);
                break;
            }

            Level level = CreateLevel(bossLevels[UnityEngine.Random.Range(0, bossLevels.Count)],
                    new Vector2(UnityEngine.Random.Range(0, world.worldWidth), UnityEngine.Random.Range(0, world.worldHeight)));

            // As in the other placement paths, descriptions whose name ends in "_" are rejected.
            if (!level.description.name.EndsWith("_") && CanLevelBePlaced(level))
            {
                AddLevelToWorld(level);
                level.chosenBoss = chosenBoss;
                GameData.FindInstance().sessionData.generatedBosses.Add(chosenBoss);
                break;
            }
        }
        // Each call uses up one needed boss, placed or not, so GenerateBosses always ends.
        neededBosses--;
    }

	/// <summary>
	/// Fills one cell by anchoring random candidates at it until the cell is covered or maxAttempts
	/// tries are used; every rejected pick counts as a try.
	/// </summary>
	private void GenerateLevel(int iX, int iY, int maxAttempts)
	{
		int attemptsTotal = 0;
        while (world.levelsGrid[iX, iY] == null && attemptsTotal < maxAttempts)
		{
            attemptsTotal++;

			Level level = null;
            level = CreateLevel(currentWorldLevels[UnityEngine.Random.Range(0, currentWorldLevels.Count)],
                        new Vector2(iX, iY));

			// Boss rooms are placed only by GenerateBoss.
			if (level.description.bosses.Count > 0)
				continue;

            // Random.Range(0, 100) returns 0 to 99 and only 0 to 4 pass, so rooms with these name
            // parts are kept in about 5 of 100 picks.
            if (level.description.name.Contains("Room_11") && UnityEngine.Random.Range(0, 100) > 4)
                continue;

            if (level.description.name.Contains("Room_12") && UnityEngine.Random.Range(0, 100) > 4)
                continue;

            if (level.description.name.Contains("Room_21") && UnityEngine.Random.Range(0, 100) > 4)
                continue;

            if (!level.description.name.EndsWith("_") && CanLevelBePlaced(level))
            {
                AddLevelToWorld(level);
            }
        }

        // Single-try calls from the scatter pass never log.
        if (attemptsTotal == maxAttempts && maxAttempts > 1)
        {
            Debug.Log("Unable to generate room " + iX + "/" + iY);
        }
	}

    /// <summary>
    /// Accepts a room only if its footprint is free, its open entrances respect the grid edges, and
    /// every edge lines up with the neighbouring rooms.
    /// </summary>
    private bool CanLevelBePlaced(Level level)
    {
        int xSizeR = (int)level.description.RoundedSize().x;
        int ySizeR = (int)level.description.RoundedSize().y;

        int xGridPosR = Mathf.RoundToInt(level.gridPosition.x);
        int yGridPosR = Mathf.RoundToInt(level.gridPosition.y);

        // Starting at the anchor, the footprint reaches right and up and must stay inside the grid
        // on empty cells; for example, a 2×1 room at (5,0) on a 6-wide grid needs column 6 and
        // fails.
        for (int ix = xGridPosR; ix < xGridPosR + xSizeR; ix++)
        {
            for (int iy = yGridPosR; iy < yGridPosR + ySizeR; iy++)
            {
                if (ix >= world.worldWidth || iy >= world.worldHeight ||
                        world.levelsGrid[ix, iy] != null)
                {
                    return false;
                }
            }
        }

        bool rightEntrance = false;

        // Closed entrances are ignored here, so a room can still be placed with a closed entrance
        // facing any edge.
        for (int k = 0; k < level.description.entrancesDirections.Count; k++)
        {
            if (!level.areEntrancesDisabled[k])
            {
                LevelEntrance.Direction direction = level.description.entrancesDirections[k];

                if (direction == LevelEntrance.Direction.Left && xGridPosR == 0)
                {
                    return false; //can't place a level with an exit in the left screen corner
                }
                if (direction == LevelEntrance.Direction.Down && yGridPosR == 0)
                {
                    return false; //can't place a level with an entrance in the bottom screen corner
                }

                if (direction == LevelEntrance.Direction.Right && xGridPosR + xSizeR == world.worldWidth)
                {
                    // A right entrance on the right edge is allowed only if it leads to the
                    // half-cell point just past the bottom row, for example (6.5, 0.5) for a room
                    // ending at column 6.
                    if (level.GetEntranceTargetGridPosition(k) == (new Vector2(xGridPosR + xSizeR + 0.5f, 0.5f)))
                    {
                        rightEntrance = true;
                    }
                    else
                        return false; //can't place a level with an entrance in the right screen corner
                }

                if (direction == LevelEntrance.Direction.Up && yGridPosR + ySizeR == world.worldHeight)
                {
                    return false; //can't place a level with an entrance in the top screen corner
                }
            }
        }

        // Together with the check above, any room placed through this method at the bottom-right
        // cell has that right exit.
        if (xGridPosR + xSizeR == world.worldWidth && yGridPosR == 0 && !rightEntrance)
            return false; //level must have an exit in the bottom-right corner

        // Checks the cells just above and just below each column of the room; neighbours outside
        // the grid are skipped.
        for (int i = xGridPosR; i < xGridPosR + xSizeR; i++)
        {
            int end = yGridPosR + ySizeR;
            if (end < world.worldHeight && !AlignsWithNeighbor(level, i, end))
            {
                return false; //all horizontal edges of the level must be aligned to all horizontal edges of neighbor levels
            }
            int start = yGridPosR - 1;
            if (start >= 0 && !AlignsWithNeighbor(level, i, start))
            {
                return false; //all horizontal edges of the level must be aligned to all horizontal edges of neighbor levels
            }
        }

        // Does the same for the cells just right and just left of each row of the room.
        for (int j = yGridPosR; j < yGridPosR + ySizeR; j++)
        {
            int end = xGridPosR + xSizeR;
            if (end < world.worldWidth && !AlignsWithNeighbor(level, end, j))
            {
                return false; //all vertical edges of the level must be aligned to all vertical edges of neighbor levels
            }
            int start = xGridPosR - 1;
            if (start >= 0 && !AlignsWithNeighbor(level, start, j))
            {
                return false; //all vertical edges of the level must be aligned to all vertical edges of neighbor levels
            }
        }

        return true;
    }

    /// <summary>
    /// An empty neighbour always passes; otherwise AlignsWith must hold both ways, and its flag is
    /// true when there are more than 10 candidate descriptions.
    /// </summary>
    private bool AlignsWithNeighbor(Level level, int gridX, int gridY)
    {
        bool doNotExpectEntranceAlignment = currentWorldLevels.Count > 10;

        return world.levelsGrid[gridX, gridY] == null ||
                (world.levelsGrid[gridX, gridY].AlignsWith(level, doNotExpectEntranceAlignment) &&
                level.AlignsWith(world.levelsGrid[gridX, gridY], doNotExpectEntranceAlignment));
    }

    /// <summary>
    /// Builds the world position as cell × LevelSegmentSize plus half the description size minus
    /// its center; for example, cell (2,1) gives (2·segment x, 1·segment y) plus that offset. The
    /// first room created while the world has no current room becomes current. Each entrance is
    /// then closed at even odds, since Range(0, 2) returns 0 or 1.
    /// </summary>
    private Level CreateLevel(LevelDescription levelDescription, Vector2 gridPosition)
    {
        Level level = new Level(levelDescription, new Vector2(
                gridPosition.x * LevelDescription.LevelSegmentSize.x,
                gridPosition.y * LevelDescription.LevelSegmentSize.y) +
                levelDescription.size / 2 - levelDescription.center, gridPosition);

        if (world.currentLevel == null)
            world.currentLevel = level;

        level.areEntrancesDisabled = new List<bool>();

        for (int i = 0; i < levelDescription.entrancesPositions.Count; i++)
        {
            level.areEntrancesDisabled.Add(UnityEngine.Random.Range(0, 2) == 1);
        }

        return level;
    }

    /// <summary>
    /// Writes the room into every cell of its rounded footprint without bounds checks, so the room
    /// must fit; a 2×2 room at (1,1) fills (1,1), (2,1), (1,2) and (2,2).
    /// </summary>
    private void AddLevelToWorld(Level level)
    {
        for (int ix = Mathf.RoundToInt(level.gridPosition.x);
                ix < Mathf.RoundToInt(level.gridPosition.x + level.description.RoundedSize().x); ix++)
        {
            for (int iy = Mathf.RoundToInt(level.gridPosition.y);
                    iy < Mathf.RoundToInt(level.gridPosition.y + level.description.RoundedSize().y); iy++)
            {
                world.levelsGrid[ix, iy] = level;
            }
        }
    }

    /// <summary>
    /// Looks up the description by exact name in a linear search; if none matches, it logs and
    /// throws ArgumentOutOfRangeException, which ends Generate.
    /// </summary>
    private LevelDescription FindDescription(string name)
    {
        foreach (LevelDescription desc in world.levelDescriptions)
        {
            if (name.Equals(desc.name))
                return desc;
        }

        Debug.Log("You need to resave current scene.");
        throw new ArgumentOutOfRangeException();
    }

    /// <summary>
    /// Runs a breadth-first search from the current room over open entrances and tags reached rooms
    /// with a new search ID. It returns false at once if any cell is empty. If some room is
    /// unreached, TryOpenLevel opens one entrance pair and the search restarts, until all rooms are
    /// reached or no pair can be opened.
    /// </summary>
    public bool TestReachability()
    {
        string unreachable = string.Empty;
       
		bool success;
		bool tryOpenLevel;
        do
        {
            reachabilitySearchID++;

			world.currentLevel.isReachable = reachabilitySearchID;

			List<Level> levelsToCheck = new List<Level>();
			levelsToCheck.Add(world.currentLevel);

			while (levelsToCheck.Count > 0)
			{
				// Taking rooms from the front makes the search breadth-first, and marking before
				// queuing keeps each room in the queue at most once per search.
				Level level = levelsToCheck.First<Level>();
				levelsToCheck.RemoveAt(0);
				for (int k = 0; k < level.areEntrancesDisabled.Count; k++)
				{
					if (!level.areEntrancesDisabled[k])
					{
						// Each step follows an open entrance of the reached room to whatever room
						// covers its target cell.
						Level targetLevel = world.GetLevelFromGridPosition(level.GetEntranceTargetGridPosition(k));
						if (targetLevel != null && targetLevel.isReachable < reachabilitySearchID)
						{
							targetLevel.isReachable = reachabilitySearchID;
							levelsToCheck.Add(targetLevel);
						}
					}
				}
			}

			for (int ix = 0; ix < world.worldWidth; ix++)
			{
				for (int iy = 0; iy < world.worldHeight; iy++)
				{
					if (world.levelsGrid[ix, iy] == null)
					{
						return false;
					}       
				}
			}

			success = true;

			for (int ix = 0; ix < world.worldWidth; ix++)
			{
				for (int iy = 0; iy < world.worldHeight; iy++)
				{
					// Stops at the first unreached room and keeps its name for the log.
					if (world.levelsGrid[ix, iy].isReachable < reachabilitySearchID)
					{
						unreachable = world.levelsGrid[ix, iy].description.name;
					    success = false;
						break;
					}
				}
				if (!success)
					break;
			}

			// Also called after a success, when no room is unreached, so it opens nothing then.
			tryOpenLevel = TryOpenLevel(reachabilitySearchID);

        } while (!success && tryOpenLevel);

		if (!success)
		{
			Debug.Log("Unable to reach level " + unreachable);
		}
			
        return success;
    }

    /// <summary>
    /// Collects unreached rooms with any entrance, open or closed, that targets a reached room. A
    /// room is added once per such entrance, so a room with two of them is twice as likely to be
    /// picked. Returns true once one entrance pair is opened.
    /// </summary>
    private bool TryOpenLevel(int reachabilitySearchID)
    {
        List<Level> reachableLevels = new List<Level>();
        for (int i = 0; i < world.worldWidth; i++)
        {
            for (int j = 0; j < world.worldHeight; j++)
            {
                Level level = world.levelsGrid[i,j];
                if (level.isReachable < reachabilitySearchID)
                {
                    for (int k = 0; k < level.areEntrancesDisabled.Count; k++)
                    {
                        Level targetLevel = world.GetLevelFromGridPosition(level.GetEntranceTargetGridPosition(k));
                        if (targetLevel != null && targetLevel.isReachable == reachabilitySearchID)
                        {
                            reachableLevels.Add(level);
                        }
                    }
                }
            }
        }

        bool modified = false;
        while (reachableLevels.Count > 0 && !modified)
        {
            int iRandom = UnityEngine.Random.Range(0, reachableLevels.Count);
            Level level = reachableLevels[iRandom];
            reachableLevels.RemoveAt(iRandom);
            for (int i = 0; i < level.areEntrancesDisabled.Count; i++)
            {
                // Looks up the target by world position here, while candidates above were found by
                // grid position.
                Level targetLevel = world.GetLevelFromWorldPosition(level.GetEntranceTargetWorldPosition(i));
                if (targetLevel != null && targetLevel.isReachable == reachabilitySearchID)
                {
                    Vector2 gridposition = level.entrancesCastOntoGridPositions[i];
                    for (int j = 0; j < targetLevel.entrancesCastOntoGridPositions.Count; j++)
                    {
                        // The pair must meet within 0.1 of the same cast-onto-grid point, and the
                        // target side must still be closed; both sides are then opened.
                        if ((targetLevel.entrancesCastOntoGridPositions[j] - gridposition).magnitude < 0.1f &&
                            targetLevel.areEntrancesDisabled[j])
                        {
                            level.areEntrancesDisabled[i] = false;
                            targetLevel.areEntrancesDisabled[j] = false;
                            modified = true;
                            break;
                        }
                    }
                }
                if (modified)
                {
                    break;
                }
            }
        }

        return modified;
    }

    /// <summary>
    /// Places 3 + sub-index + 0 or 1 packages, so sub-index 2 gives 5 or 6 and the tutorial none. A
    /// single shop is added for non-tutorial worlds past sub-index 0 and goes with the first
    /// package placed.
    /// </summary>
    private void GeneratePackages()
    {
        int packages = (world.isTutorial ? 0 : 3 + world.worldSubIndex + UnityEngine.Random.Range(0, 2));

        int shops = (!world.isTutorial && world.worldSubIndex != 0 ? 1 : 0);

        int attempts = 0;
        while (packages > 0 && attempts < 10000)
        {
            attempts++;
            // Picks random cells up to 10000 times; a room covering several cells can be reached
            // through any of them, and hasPackage prevents a second package. If the attempts run
            // out, fewer packages are placed.
            Level level = world.levelsGrid[UnityEngine.Random.Range(0, world.worldWidth),
                                             UnityEngine.Random.Range(0, world.worldHeight)];
            if (level == null)
                continue;

            if (level.forceNoEnemies)
                continue;

            if (level.hasPackage)
                continue;

            if (level.description.bosses.Count > 0)
                continue;

            if (level.description.numPackages == 0)
                continue;

            level.hasPackage = true;
            if (shops > 0)
            {
                level.hasShop = true;
                shops--;
            }
            packages--;
        }
    }
}
