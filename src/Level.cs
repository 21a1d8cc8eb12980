/*
 * Models one room placed on a grid-based world map. It tracks where the room's scene sits in world
 * and grid space, how its entrances line up with neighbouring rooms, and what state it keeps
 * between visits. Map generation calls AlignsWith and the entrance-matching methods, which work on
 * the grid and world positions the constructor builds. Once the scene is loaded, RestoreSceneState
 * picks variants, packages, bosses and enemy counts and indexes persistent objects, and
 * ProcessBlockades reshapes the terrain path, adds shadows and collision regions and replaces
 * enemies. StoreSceneState refreshes levelStatus from the live objects, and ApplyStatus pushes
 * that status onto live objects after a restore.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Ferr;
using SmartLocalization;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

/// <summary>
/// Serializable per-room state holding grid placement, entrance bookkeeping and the persistent
/// object status carried from one visit to the next.
/// </summary>
[System.Serializable]
public class Level
{
    /// <summary>
    /// One flag per entrance, indexed like the description's entrance lists. It starts empty, so it
    /// must be filled before AlignsWith or FindMatchingEntrance index it; a flagged entrance is
    /// skipped by both.
    /// </summary>
    public List<bool> areEntrancesDisabled = new List<bool>();
    public LevelDescription description;
    public Vector2 position;

    /// <summary>
    /// Entrance positions in grid units, built by CastEntranceOntoGrid. Side entrances sit on a
    /// whole-number column line with a half-step row; up and down entrances are the reverse.
    /// </summary>
    public List<Vector2> entrancesCastOntoGridPositions;
    /// <summary>
    /// Bottom-left cell of the room on the world grid. CastEntranceOntoGrid and AlignsWith compare
    /// against it, and getBorders tests it against zero.
    /// </summary>
    public Vector2 gridPosition;
    /// <summary>
    /// Room size in grid cells, taken from description.RoundedSize().
    /// </summary>
    public Vector2 gridSize;
    /// <summary>
    /// Indices into the main blockade path's vertices. ProcessBlockades sorts them and removes them
    /// from the highest index down.
    /// </summary>
    public List<int> removedEntranceVerts = new List<int>();
    /// <summary>
    /// Indices whose vertices ProcessBlockades marks as ignored for collision before the entrance
    /// vertices are removed; the list is cleared afterwards.
    /// </summary>
    public List<int> removedColliderVerts = new List<int>();
    /// <summary>
    /// Collider vertex positions consumed by RemoveBossLevelEntrances, matched by exact equality.
    /// </summary>
    public List<Vector2> removedColliderVertsPositions = new List<Vector2>();
    /// <summary>
    /// Same role as removedEntranceVerts, for the optional background path.
    /// </summary>
    public List<int> removedEntranceBackgroundVerts = new List<int>();
    /// <summary>
    /// Chosen variant index per chooser name; DevNextVariant writes into the current level's copy.
    /// </summary>
    public Dictionary<string, int> chosenVariants = new Dictionary<string, int>();
    /// <summary>
    /// Stored stains that CreateBloodStains recreates on every restore.
    /// </summary>
    public List<BloodDebris.BloodStain> BloodStainsStructs = new List<BloodDebris.BloodStain>();

    /// <summary>
    /// One record per considered enemy. ReplaceEnemies fills it on its first run and reuses it on
    /// later runs, so a room keeps the same replacements across visits.
    /// </summary>
    private List<ReplacedEnemy> replacedEnemies = new List<ReplacedEnemy>();

    /// <summary>
    /// Sets world bounds, grid size and grid position, casts each entrance onto the grid, derives a
    /// family number from the scene name and sets difficulty from the world sub-index.
    /// </summary>
    public Level(LevelDescription description, Vector2 position, Vector2 gridPosition)
    {
        this.description = description;
        this.position = position;
        // Centre is position plus the description's centre, in world units; EntranceLeadsToLevel
        // tests other rooms' entrance targets against this box.
        bounds = new Bounds((position + description.center), description.size);
        gridSize = description.RoundedSize();

        entrancesCastOntoGridPositions = new List<Vector2>();
        this.gridPosition = gridPosition;

        // gridSize and gridPosition are assigned before this loop because CastEntranceOntoGrid
        // compares entrance positions against the room's grid edges.
        for (var i = 0; i < description.entrancesDirections.Count; i++)
        {
            entrancesCastOntoGridPositions.Add(Vector2.zero);
            CastEntranceOntoGrid(i);
            // The array is rebuilt on each pass, so it ends sized to the entrance count with every
            // count at zero. With no entrances it stays null.
            numAttemptsToMatchEntrance = new int[entrancesCastOntoGridPositions.Count];
        }

        try
        {
            // Builds the family number from two two-digit fields near the end of the name. For a
            // name ending in "05_12_AB", the characters eight and five from the end give 5 * 100 +
            // 12 = 512. AlignsWith can refuse to join two rooms of the same family.
            levelFamily = int.Parse(description.name.Substring(description.name.Length - 8, 2)) * 100;
            levelFamily += int.Parse(description.name.Substring(description.name.Length - 5, 2));
        }
        catch (Exception)
        {
            // A name that is too short, or has non-digits at those spots, throws. The room then
            // gets a random family in [0, 10000000), which rarely collides with another room's.
            levelFamily = UnityEngine.Random.Range(0, 10000000);
        }
        
        // The random term spans an empty range and adds nothing, so difficulty is 0.3 per world
        // sub-index, e.g. 0.6 at sub-index 2.
        difficulty = UnityEngine.Random.Range(0f, 0f) + World.FindInstance().worldSubIndex * 0.3f;
    }

    /// <summary>
    /// A boss is present once chosenBoss holds anything other than DamageSource.NotSet.
    /// </summary>
    public bool HasBoss
    {
        get
        {
            return chosenBoss != DamageSource.NotSet;
        }
    }

    /// <summary>
    /// Failed pairing count per entrance; AlignsWith disables an entrance after more than 1000
    /// failures.
    /// </summary>
    public int[] numAttemptsToMatchEntrance;

    /// <summary>
    /// When AlignsWith is called with checkLevelFamily, two rooms with equal values are never
    /// aligned.
    /// </summary>
    public int levelFamily;

    public bool haveEntrancesBeenPlacedOnMap;

    /// <summary>
    /// Set by RestoreSceneState.
    /// </summary>
    public bool wasVisited;

    public int numTimesWasLeft;
    public int isReachable;

    public float difficulty;

    /// <summary>
    /// When set, RestoreSceneState skips the minimum-enemy regeneration loop.
    /// </summary>
    public bool forceNoEnemies;

    public bool isEditorStartingLevel;

    /// <summary>
    /// World-space box, set in the constructor.
    /// </summary>
    public Bounds bounds;


    /// <summary>
    /// Maps SceneUniqueObjectID to the live object. RestoreSceneState rebuilds it and
    /// StoreSceneState clears it; ApplyStatus and ReplaceEnemies need it to be set.
    /// </summary>
    private Dictionary<int, PersistentObject> persistentObjects;

    /// <summary>
    /// hasPackage triggers PlacePackages on a first visit; hasShop marks the found Package as a
    /// shop on every restore.
    /// </summary>
    public bool hasPackage;
    public bool hasShop;

    public bool packagePlacedOnMap;

    public bool bossPlacedOnMap;

    /// <summary>
    /// Damage source of the boss to activate. PlaceBoss keeps only boss objects whose damage source
    /// equals it.
    /// </summary>
    public DamageSource chosenBoss;

    public bool isMainBossLevel;

    public bool wasSetup;
    


    /// <summary>
    /// Handle returned by StartLoading's asynchronous additive scene load.
    /// </summary>
    [HideInInspector]
    public AsyncOperation loadingProgress;
    /// <summary>
    /// Read by StoreSceneState's all-levels branch, which needs it to hold a value.
    /// </summary>
    [HideInInspector]
    public Scene? loadedScene;

    public bool canFastTravel;

    /// <summary>
    /// Returns whether this room may sit next to other on the grid. Each enabled entrance that
    /// points into other must have an enabled, opposite entrance on other at the same grid spot. An
    /// entrance lying exactly on a grid line must also not be half-covered by other. Entrances
    /// pointing elsewhere pass the pairing test.
    /// </summary>
    public bool AlignsWith(Level other, bool checkLevelFamily)
    {
        // The same-family rejection happens before any entrance is checked, and only when
        // checkLevelFamily is true.
        if (levelFamily == other.levelFamily && checkLevelFamily)
        {
            return false;
        }

        for (var i = 0; i < description.entrancesPositions.Count; i++)
        {
            if (!areEntrancesDisabled[i])
            {
                // Reached when this entrance points into other but other has no enabled, opposite
                // entrance within 0.2 grid units.
                if (EntranceLeadsToLevel(i, other) && !FindMatchingEntrance(i, other))
                {
                    numAttemptsToMatchEntrance[i]++;
                    // After more than 1000 failed pairings the entrance is disabled for good, so
                    // later AlignsWith calls skip it and stop rejecting on its account.
                    if (numAttemptsToMatchEntrance[i] > 1000)
                    {
                        areEntrancesDisabled[i] = true;
                    }

                    return false;
                }
                else
                {
                    var entranceDirection = description.entrancesDirections[i];

                    // Continues unless the entrance sits exactly on a grid line along its
                    // opening's axis: a Left/Right entrance with a whole-number y, or an Up/Down
                    // entrance with a whole-number x. Cast side entrances usually have a half-step
                    // y, e.g. (3, 2.5), and skip the check below.
                    if ((entrancesCastOntoGridPositions[i].y
                                    != Mathf.Round(entrancesCastOntoGridPositions[i].y)
                                || (entranceDirection != LevelEntrance.Direction.Left
                                && entranceDirection
                                != LevelEntrance.Direction.Right))
                        && (entrancesCastOntoGridPositions[i].x
                                != Mathf.Round(entrancesCastOntoGridPositions[i].x)
                        || (entranceDirection != LevelEntrance.Direction.Up
                        && entranceDirection
                        != LevelEntrance.Direction.Down)))
                    {
                        //if the entrance leads to the other level but it's not on any of the borders then this level is a false positive
                        continue;
                    }

                    // Other room's grid rectangle; Bounds.Contains counts points on the border as
                    // inside.
                    var levelGridBounds = new Bounds(other.gridPosition + other.gridSize / 2, other.gridSize);
                    var offset1 = new Vector2(0, 0);
                    var offset2 = new Vector2(0, 0);
                    // The two offsets probe the cells on either side of the entrance's grid line,
                    // half a cell outward in the entrance direction. Any other direction leaves
                    // both offsets at zero.
                    switch (entranceDirection)
                    {
                        case LevelEntrance.Direction.Left:
                            offset1 = new Vector2(-0.5f, -0.5f);
                            offset2 = new Vector2(-0.5f, 0.5f);
                            break;
                        case LevelEntrance.Direction.Right:
                            offset1 = new Vector2(0.5f, -0.5f);
                            offset2 = new Vector2(0.5f, 0.5f);
                            break;
                        case LevelEntrance.Direction.Up:
                            offset1 = new Vector2(-0.5f, 0.5f);
                            offset2 = new Vector2(0.5f, 0.5f);
                            break;
                        case LevelEntrance.Direction.Down:
                            offset1 = new Vector2(-0.5f, -0.5f);
                            offset2 = new Vector2(0.5f, -0.5f);
                            break;
                    }
                    
                    

                    // Rejects when exactly one probe falls inside other. Example: a Left entrance
                    // at (3, 2) and other at grid (1, 2) with size (2, 1). The probes are (2.5,
                    // 1.5), outside, and (2.5, 2.5), inside, so the XOR is true and the method
                    // returns false.
                    if (levelGridBounds.Contains(entrancesCastOntoGridPositions[i] + offset1) ^
                        levelGridBounds.Contains(entrancesCastOntoGridPositions[i] + offset2))
                    {
                        return false;
                    }
                }
            }
        }

        

        // Reached only when no enabled entrance failed a test.
        return true;
    }

    /// <summary>
    /// Shorthand for the three-argument overload; it discards the found world position.
    /// </summary>
    private bool FindMatchingEntrance(int entranceIndex, Level otherLevel)
    {
        Vector2 vector2;
        return FindMatchingEntrance(entranceIndex, otherLevel, out vector2);
    }

    /// <summary>
    /// Point 5 world units outward from the entrance in its facing direction; any other direction
    /// leaves the entrance position unchanged. EntranceLeadsToLevel tests this point against
    /// another room's bounds.
    /// </summary>
    public Vector2 GetEntranceTargetWorldPosition(int entranceIndex)
    {
        var direction = description.entrancesDirections[entranceIndex];
        var worldPosLocal = position + description.entrancesPositions[entranceIndex];
        var outVector = worldPosLocal + (direction == LevelEntrance.Direction.Down
            ? new Vector2(0, -5)
            : direction == LevelEntrance.Direction.Up ? new Vector2(0, 5)
            : direction == LevelEntrance.Direction.Left ? new Vector2(-5, 0)
            : direction == LevelEntrance.Direction.Right ? new Vector2(5, 0) : new Vector2());
        return outVector;
    }

    /// <summary>
    /// Grid point half a cell outward from the cast entrance. For a Right entrance at (4, 1.5) this
    /// is (4.5, 1.5), the centre of the neighbouring cell.
    /// </summary>
    public Vector2 GetEntranceTargetGridPosition(int entranceIndex)
    {
        var direction = description.entrancesDirections[entranceIndex];
        var worldPosLocal = entrancesCastOntoGridPositions[entranceIndex];
        var outVector = worldPosLocal + (direction == LevelEntrance.Direction.Down
                                 ? new Vector2(0, -0.5f)
                                 : direction == LevelEntrance.Direction.Up ? new Vector2(0, 0.5f)
                                 : direction == LevelEntrance.Direction.Left ? new Vector2(-0.5f, 0)
                                 : direction == LevelEntrance.Direction.Right ? new Vector2(0.5f, 0) : new Vector2());
        return outVector;
    }

    /// <summary>
    /// Converts the entrance's world position to grid units by dividing by LevelSegmentSize. The
    /// axis across the opening snaps to a whole grid line and the axis along it to the nearest
    /// half. An entrance that lands on the room's own outer edge line is pulled half a cell inward,
    /// so it sits beside a cell of this room.
    /// </summary>
    private void CastEntranceOntoGrid(int entranceIndex)
    {
        var entranceDirection = description.entrancesDirections[entranceIndex];
        var worldPosLocal = position + description.entrancesPositions[entranceIndex];
        if (entranceDirection == LevelEntrance.Direction.Left || entranceDirection == LevelEntrance.Direction.Right)
        {
            // Side entrance: x becomes a whole number and y the nearest 0.5, e.g. y 2.9 gives
            // round(5.8) / 2 = 3.
            worldPosLocal = new Vector2(
                Mathf.Round(worldPosLocal.x / LevelDescription.LevelSegmentSize.x),
                Mathf.Round(worldPosLocal.y / LevelDescription.LevelSegmentSize.y * 2) / 2);
        }
        else
        {
            worldPosLocal = new Vector2(
                Mathf.Round(worldPosLocal.x / LevelDescription.LevelSegmentSize.x * 2) / 2,
                Mathf.Round(worldPosLocal.y / LevelDescription.LevelSegmentSize.y));
        }

        // Example: with gridPosition.y 3, a side entrance snapped to y 3 moves to 3.5, the middle
        // of the room's bottom row. The 0.01 tolerance absorbs float error.
        if (Math.Abs(worldPosLocal.y - gridPosition.y) < 0.01f)
        {
            if (entranceDirection == LevelEntrance.Direction.Left || entranceDirection == LevelEntrance.Direction.Right)
            {
                worldPosLocal += new Vector2(0, 0.5f);
            }
        }

        // Same correction for up/down entrances on the room's left column line.
        if (Math.Abs(worldPosLocal.x - gridPosition.x) < 0.01f)
        {
            if (entranceDirection == LevelEntrance.Direction.Up ||
                entranceDirection == LevelEntrance.Direction.Down)
            {
                worldPosLocal += new Vector2(0.5f, 0);
            }
        }

        // A side entrance on the room's top edge line moves down half a cell.
        if (Mathf.Abs(worldPosLocal.y - (gridPosition.y + gridSize.y)) < 0.01f)
        {
            if (entranceDirection == LevelEntrance.Direction.Left || entranceDirection == LevelEntrance.Direction.Right)
            {
                worldPosLocal -= new Vector2(0, 0.5f);
            }
        }

        // An up/down entrance on the room's right edge line moves left half a cell.
        if (Math.Abs(worldPosLocal.x - (gridPosition.x + gridSize.x)) < 0.01f)
        {
            if (entranceDirection == LevelEntrance.Direction.Up ||
                entranceDirection == LevelEntrance.Direction.Down)
            {
                worldPosLocal -= new Vector2(0.5f, 0);
            }
        }

        entrancesCastOntoGridPositions[entranceIndex] = worldPosLocal;
    }

    /// <summary>
    /// True when the point 5 units outside the entrance lies within otherLevel's world bounds,
    /// border included.
    /// </summary>
    public bool EntranceLeadsToLevel(int entranceIndex, Level otherLevel)
    {
        var worldPosLocal = GetEntranceTargetWorldPosition(entranceIndex);
        return otherLevel.bounds.Contains(worldPosLocal);
    }

    /// <summary>
    /// Searches otherLevel for an enabled entrance facing the opposite way whose cast grid position
    /// is within 0.2 of this entrance's. It only searches when this entrance points into
    /// otherLevel, and the first match in index order wins. On failure the out value is
    /// Vector2.zero.
    /// </summary>
    public bool FindMatchingEntrance(int entranceIndex, Level otherLevel, out Vector2 matchingEntranceWorldPosition)
    {
        var direction = description.entrancesDirections[entranceIndex];
        if (EntranceLeadsToLevel(entranceIndex, otherLevel))
        {
            for (var otherEntranceIndex = 0;
                 otherEntranceIndex < otherLevel.description.entrancesPositions.Count;
                 otherEntranceIndex++)
            {
                var otherLevelEntranceWorldPos = otherLevel.position +
                                                 otherLevel.description.entrancesPositions[otherEntranceIndex];

                if (otherLevel.areEntrancesDisabled[otherEntranceIndex])
                {
                    continue;
                }

                // Opposite directions pair up, so a Left entrance on one room can match a Right
                // entrance on its neighbour.
                if (direction == LevelEntrance.OppositeDirection(otherLevel.description.entrancesDirections[otherEntranceIndex]))
                {
                    // Matching entrances cast onto the same grid point; the 0.2 threshold absorbs
                    // rounding.
                    if ((entrancesCastOntoGridPositions[entranceIndex] - otherLevel.entrancesCastOntoGridPositions[otherEntranceIndex]).magnitude < 0.2f)
                    {
                        matchingEntranceWorldPosition = otherLevelEntranceWorldPos;
                        return true;
                    }
                }
            }
        }

        matchingEntranceWorldPosition = Vector2.zero;
        return false;
    }

    /// <summary>
    /// Builds the navigation map only in scenes whose loaded name contains "Room".
    /// </summary>
    public void LevelStart()
    {
        if (Application.loadedLevelName.Contains("Room"))
        {
            CreateAIMap();
        }
    }

    /// <summary>
    /// Prepares a freshly loaded scene. On a first visit, while levelStatus is still null, it
    /// places the package and boss and regenerates variants until enough enemies appear. On every
    /// visit it applies variants, snapshots or reuses object status, indexes persistent objects and
    /// recreates spikes and blood stains. It must run before ApplyStatus, StoreSceneState and
    /// ProcessBlockades, which read persistentObjects and levelStatus.
    /// </summary>
    public void RestoreSceneState()
    {
        // Enemy counts are forced only on a first visit, to a room not marked empty and without a
        // boss.
        var forceAlwaysEnemies = !forceNoEnemies && levelStatus == null && !HasBoss;
        
        // Comic_Text is hidden only when forcing is off and the world sub-index is above zero.
        if (!forceAlwaysEnemies && World.FindInstance().worldSubIndex > 0)
        {
            var comic = GameObject.Find("Comic_Text");
            if (comic)
            {
                comic.SetActive(false);
            }
        }
        
        
        // The base is 3 in every world, and a 20% roll lowers it to 2. It is then scaled by the
        // square root of the cell count and truncated. Example: a 2×2 room needs 3 * 2 = 6
        // enemies, or 4 after the roll.
        var minTotalEnemies = World.FindInstance().worldIndex == 0 ? 3 : 3;
        minTotalEnemies += UnityEngine.Random.Range(0, 100) < 20 ? -1 : 0;
        minTotalEnemies = (int)(minTotalEnemies * Mathf.Sqrt(gridSize.x * gridSize.y));

        if (GameData.FindInstance().BuildVersion.isTrailerBuild)
        {
            minTotalEnemies *= 2;
        }
        
        // Counts forced regeneration passes only; the count lowers the target and caps the
        // retries.
        var iterations = 0;
        //regenerate the scene until the level is forced to have enemies
        do
        {
            // On a first visit the package and boss are placed again on every regeneration pass,
            // after the previous pass's variants were reset.
            if (levelStatus == null && hasPackage)
            {
                PlacePackages();
            }

            if (levelStatus == null && HasBoss)
            {
                PlaceBoss();
            }

            // Each of the five passes re-queries the scene before applying, so choosers that an
            // earlier pass's choices brought into the search are applied too.
            for (var i = 0; i < 5; i++)
            {
                foreach (var variant in CommonTools.FindObjectsOfTypeInScene<ChooseVariant>(false))
                {
                    variant.SetAndApply();
                }
            }

            if (hasShop)
            {
                var package = CommonTools.FindObjectOfTypeInScene<Package>();
                if (package)
                {
                    package.isShop = true;
                }
            }

            if (forceAlwaysEnemies)
            {
                // After more than 50 passes it warns and stops forcing. A continue in a do-while
                // jumps to the condition, which is now false, so the loop ends with the current
                // scene.
                if (iterations > 50)
                {
                    Debug.LogWarning("Unable to force at least three enemies");
                    forceAlwaysEnemies = false;
                    continue;
                }

                // Spawned enemies do not count toward the minimum.
                var createdEnemies = CommonTools.FindObjectsOfTypeInScene<DamageableObjectEnemy>(false);
                var totalNumberOfGeneratedEnemies = 0;
                foreach (var createdEnemy in createdEnemies)
                {
                    if (!createdEnemy.isSpawn)
                    {
                        totalNumberOfGeneratedEnemies++;
                    }
                }

                // The target drops by one every 20 passes through integer division: with a target
                // of 6, pass 40 accepts 4.
                if (totalNumberOfGeneratedEnemies >= minTotalEnemies - iterations / 20)
                {
                    forceAlwaysEnemies = false;
                }
                else
                {
                    // Every chooser is reset so the next pass picks fresh variants.
                    foreach (var variant in CommonTools.FindObjectsOfTypeInScene<ChooseVariant>(false))
                    {
                        variant.Reset();
                    }
                }

                iterations++;
            }
        } while (forceAlwaysEnemies);

        wasVisited = true;

        // First visit only: a snapshot of every persistent object's status, which StoreSceneState
        // later refreshes in place.
        if (levelStatus == null)
        {
            levelStatus = new List<PersistentObject.Status>();
            foreach (var persistentObject in CommonTools.FindObjectsOfTypeInScene<PersistentObject>(false))
            {
                levelStatus.Add(persistentObject.GetStatus());
            }
        }

        // Rebuilt on every restore from the live objects; when an ID appears twice, the last
        // object found is kept.
        persistentObjects = new Dictionary<int, PersistentObject>();
        foreach (var persistentObject in CommonTools.FindObjectsOfTypeInScene<PersistentObject>(false))
        {
            persistentObjects[persistentObject.SceneUniqueObjectID] = persistentObject;
        }

        

        CreateSpikes();
        CreateBloodStains();
    }

    

    /// <summary>
    /// Recreates every stored stain from one shared prefab.
    /// </summary>
    private void CreateBloodStains()
    {
        var prefab = PrefabReference.GetInstance().GetPrefab("BloodDebris_02").GetComponent<BloodDebris>();
        foreach (var bloodStain in BloodStainsStructs)
        {
            BloodDebris.InstantiateBloodStain(prefab, bloodStain);
        }
    }

    /// <summary>
    /// Activates one randomly chosen boss object whose damage source matches chosenBoss, searching
    /// inactive objects too. A candidate that is still inactive after its variant chain is forced
    /// is dropped and another is tried. If none ends up active, an error is logged.
    /// </summary>
    private void PlaceBoss()
    {
        var bosses = CommonTools.FindObjectsOfTypeInactive<BossStateMachine>();
        var possibleBosses = new List<BossStateMachine>(bosses);
        // RemoveAt with i-- keeps the index on the item that slid into the removed slot.
        for (var i = 0; i < possibleBosses.Count; i++)
        {
            if (possibleBosses[i].GetComponent<DamageableObjectBase>().damageInfo.source != chosenBoss)
            {
                possibleBosses.RemoveAt(i);
                i--;
            }
        }

        while (possibleBosses.Count > 0)
        {
            var chosenObject = possibleBosses[UnityEngine.Random.Range(0, possibleBosses.Count)];

            // Only logs; a parent holding two or more bosses does not block the choice.
            if (chosenObject.transform.parent && chosenObject.transform.parent.GetComponentsInChildren<BossStateMachine>().Length >= 2)
            {
                Debug.Log("Multiple bosses in " + chosenObject.transform.parent.name);
            }

            ActivateObjectVariant(chosenObject);
            if (chosenObject.gameObject.activeInHierarchy)
            {
                break;
            }
            else
            {
                possibleBosses.Remove(chosenObject);
            }
        }

        if (possibleBosses.Count == 0)
        {
            Debug.LogError("No boss available in level " + Application.loadedLevelName);
        }
    }

    /// <summary>
    /// Forces every variant chooser between the object and the scene root to pick the branch that
    /// contains it. At each level the chooser comes from the parent itself or, if the parent has
    /// none, from any of the parent's children, and is told to select the current ancestor. Forcing
    /// the choosers need not make the object active, so callers check activeInHierarchy afterwards.
    /// </summary>
    private static void ActivateObjectVariant(MonoBehaviour chosenObject)
    {
        for (var current = chosenObject.transform; current.parent; current = current.parent)
        {
            int childStillsCount = current.parent.childCount;
            var stillChoseVariant = current.parent.GetComponent<ChooseVariant>();
            if (stillChoseVariant)
            {
                stillChoseVariant.CheckAutogenerateVariants();
                stillChoseVariant.SetVariant(current.gameObject);
                stillChoseVariant.Apply();
            }
            else
                for (var j = 0; j < childStillsCount; j++)
                {
                    // Sibling choosers, including one on current itself, are told to select
                    // current as their variant.
                    stillChoseVariant = current.parent.GetChild(j).GetComponent<ChooseVariant>();
                    if (stillChoseVariant)
                    {
                        stillChoseVariant.CheckAutogenerateVariants();
                        stillChoseVariant.SetVariant(current.gameObject);
                        stillChoseVariant.Apply();
                    }
                }
        }
    }


    /// <summary>
    /// Works like PlaceBoss for Package objects, with inactive objects included in the search and
    /// no type filter. On success it logs the package's ancestor names. If every candidate fails,
    /// an error is logged and the same random search runs once more over the full set, after the
    /// first round's forced variant changes.
    /// </summary>
    private void PlacePackages()
    {
        var packages = CommonTools.FindObjectsOfTypeInScene<Package>(true);
        var possiblePackages = new List<Package>(packages);
        while (possiblePackages.Count > 0)
        {
            var chosenPackage = possiblePackages[UnityEngine.Random.Range(0, possiblePackages.Count)];
            if (chosenPackage.transform.parent && chosenPackage.transform.parent.GetComponentsInChildren<Package>().Length >= 2)
            {
                Debug.Log("Multiple packages in " + chosenPackage.transform.parent.name);
            }

            ActivateObjectVariant(chosenPackage);
            if (chosenPackage.gameObject.activeInHierarchy)
            {
                // Logs the chain from the package up to the scene root.
                for (Transform current = chosenPackage.transform; current != null; current = current.parent)
                {
                    Debug.Log(current.name);
                    
                }
                break;
            }
            else
            {
                possiblePackages.Remove(chosenPackage);
            }
        }

        if (possiblePackages.Count == 0)
        {
            Debug.LogError("No package available in level " + Application.loadedLevelName);
            var possiblePackages2 = new List<Package>(packages);
            while (possiblePackages2.Count > 0)
            {
                var chosenPackage = possiblePackages2[UnityEngine.Random.Range(0, possiblePackages2.Count)];
                if (chosenPackage.transform.parent && chosenPackage.transform.parent.GetComponentsInChildren<Package>().Length >= 2)
                {
                    Debug.Log("Multiple packages in " + chosenPackage.transform.parent.name);
                }
                ActivateObjectVariant(chosenPackage);
                if (chosenPackage.gameObject.activeInHierarchy)
                {
                    break;
                }
                else
                {
                    possiblePackages2.Remove(chosenPackage);
                }
            }
        }
    }


    /// <summary>
    /// Refreshes levelStatus from the live objects. Missing or destroyed objects are marked
    /// destroyed, the rest are re-read, and replaced enemies whose spawned object is gone are
    /// marked dead. persistentObjects is then dropped, so RestoreSceneState must run again before
    /// ApplyStatus. While GameMaster.loadingAllLevels is set, it instead stores rigidbody
    /// velocities, destroys some root objects and disables animators in the loaded scene.
    /// </summary>
    public void StoreSceneState()
    {
        if (!GameMaster.loadingAllLevels)
        {
            if (levelStatus == null)
            {
                Debug.Log("levelStatus == null");
            }

            for (var i = 0; i < levelStatus.Count; i++)
            {
                var entry = levelStatus[i];
                // A destroyed Unity object compares equal to null, so both an unknown ID and a
                // destroyed object set isDestroyed.
                if (!persistentObjects.ContainsKey(entry.SceneUniqueObjectID) ||
                    persistentObjects[entry.SceneUniqueObjectID] == null)
                    entry.isDestroyed = true;
                else
                    entry = persistentObjects[entry.SceneUniqueObjectID].GetStatus();
                // Writing the entry back keeps the change whether Status is a value type or a
                // reference type.
                levelStatus[i] = entry;
            }

            foreach (var replacedEnemy in replacedEnemies)
            {
                // Dead means the spawned replacement was destroyed; ReplaceEnemies then removes
                // the original enemy without spawning it again.
                replacedEnemy.isDead = replacedEnemy.replacement == null;
            }

            persistentObjects = null;
        }
        else
        {
            // Each rigidbody's velocity is copied into a StoreVelocityOnDisable component, which
            // is added if missing.
            foreach (var rigidbody2D in CommonTools.FindObjectsOfTypeInScene<Rigidbody2D>(false))
            {
                var storeVelocityOnDisable = rigidbody2D.GetComponent<StoreVelocityOnDisable>();
                if (!storeVelocityOnDisable)
                {
                    storeVelocityOnDisable =
                        rigidbody2D.gameObject.AddComponent<StoreVelocityOnDisable>();
                }

                storeVelocityOnDisable.velocity = rigidbody2D.velocity;
            }

            // Inactive root objects and roots that carry a particle system are destroyed;
            // loadedScene must be set here.
            foreach (var go in loadedScene.Value.GetRootGameObjects())
            {
                if (!go.activeSelf || go.GetComponent<ParticleSystem>())
                {
                    UnityEngine.Object.Destroy(go);
                }
            }

            // Each animator gets an AnimatorKeeper if it lacks one and is disabled through it.
            foreach (var animator in CommonTools.FindObjectsOfTypeInScene<Animator>(false))
            {
                var keeper = animator.GetComponent<AnimatorKeeper>();
                if (!keeper)
                {
                    keeper = animator.gameObject.AddComponent<AnimatorKeeper>();
                }

                keeper.Disable();
            }
        }
    }

    /// <summary>
    /// Both lists are cleared before the entrances are checked, so vertex indices from an earlier
    /// pass are not reapplied by ProcessBlockades.
    /// </summary>
    public void ProcessEntrances()
    {
        removedEntranceVerts.Clear();
        removedEntranceBackgroundVerts.Clear();
        foreach (var levelEntrance in CommonTools.FindObjectsOfTypeInScene<LevelEntrance>(false))
        {
            levelEntrance.CheckIfDisabled();
        }
    }

    /// <summary>
    /// Applies geometry variants, then edits the main blockade path. It marks collider vertices as
    /// ignored, removes entrance vertices and merges runs of three collinear vertices. It repeats
    /// the removal and merge on the optional background path and generates shadows against it. It
    /// then recolours the room, adds terrain-type triggers and spawns the deck border, and replaces
    /// enemies unless the room's name starts with "W00_". RestoreSceneState must run first, because
    /// ReplaceEnemies edits levelStatus and persistentObjects.
    /// </summary>
    public void ProcessBlockades()
    {
        foreach (var blockade in CommonTools.FindObjectsOfTypeInScene<ChooseGeometryVariant>(false))
        {
            blockade.Apply();
        }

        foreach (var blockade in CommonTools.FindObjectsOfTypeInScene<ChooseGeometrySimple>(false))
        {
            blockade.Apply();
        }

        // Requires a scene object named F2d_Blockades that carries a Ferr2D_Path.
        var blocadesPath = GameObject.Find("F2d_Blockades").GetComponent<Ferr2D_Path>();
        var path = blocadesPath.pathVerts;

        // Sorted ascending so the removal loop below can walk from the highest index down.
        removedEntranceVerts.Sort();

        for (var i = 0; i < removedColliderVerts.Count; i++)
        {
            // Ignored vertices are stored by position before any removal, so later index shifts do
            // not change which vertices are ignored.
            blocadesPath.ignoredCollisionVerts.Add(blocadesPath.pathVerts[removedColliderVerts[i]]);
        }

        removedColliderVerts.Clear();

        // Removing the highest index first keeps the remaining indices valid. For [2, 5], removing
        // 5 and then 2 deletes the intended vertices; the other order would shift index 5 onto a
        // different vertex.
        for (var i = 0; i < removedEntranceVerts.Count; i++)
        {
            var index = removedEntranceVerts[removedEntranceVerts.Count - 1 - i];
            path.RemoveAt(index);
        }

        // Cyclic scan: if vertices i, i+1 and i+2 share an x or share a y, the middle one is
        // removed and i steps back to retest the same start. Example: (0,0), (1,0), (2,0) drops
        // (1,0). Triples that touch an ignored vertex are kept, so collision exceptions stay
        // anchored.
        for (var i = 0; i < path.Count; i++)
        {
            int pathPointsCount = path.Count;
            // && binds tighter than ||, so this reads as "all three x equal, or all three y
            // equal".
            if (path[i].x == path[(i + 1) % pathPointsCount].x && path[i].x == path[(i + 2) % pathPointsCount].x
                                                                || path[i].y == path[(i + 1) % pathPointsCount].y
                                                                && path[i].y == path[(i + 2) % pathPointsCount].y)
            {
                if (!blocadesPath.ignoredCollisionVerts.Contains(path[i])
                    && !blocadesPath.ignoredCollisionVerts.Contains(path[(i + 1) % pathPointsCount])
                    && !blocadesPath.ignoredCollisionVerts.Contains(path[(i + 2) % pathPointsCount]))
                {
                    path.RemoveAt((i + 1) % pathPointsCount);
                    i--;
                }
            }
        }

        // Rebuilds the path's dependants with the edge collider option turned off.
        blocadesPath.GetComponent<Ferr2DT_PathTerrain>().useEdgeCollider = false;
        blocadesPath.UpdateDependants(false);

        var backgroundPath = GameObject.Find("F2d_BlockadesBack_01");
        if (backgroundPath != null)
        {
            var blocadesBackPath = backgroundPath.GetComponent<Ferr2D_Path>();
            var backgroundPathVerts = blocadesBackPath.pathVerts;

            removedEntranceBackgroundVerts.Sort();
            for (var i = 0; i < removedEntranceBackgroundVerts.Count; i++)
            {
                var index = removedEntranceBackgroundVerts[removedEntranceBackgroundVerts.Count - 1 - i];
                backgroundPathVerts.RemoveAt(index);
            }

            // Same collinear merge as above, without the ignored-vertex guard.
            for (var i = 0; i < backgroundPathVerts.Count; i++)
            {
                if (backgroundPathVerts[i].x == backgroundPathVerts[(i + 1) % backgroundPathVerts.Count].x &&
                    backgroundPathVerts[i].x == backgroundPathVerts[(i + 2) % backgroundPathVerts.Count].x
                    || backgroundPathVerts[i].y == backgroundPathVerts[(i + 1) % backgroundPathVerts.Count].y &&
                    backgroundPathVerts[i].y == backgroundPathVerts[(i + 2) % backgroundPathVerts.Count].y)
                {
                    backgroundPathVerts.RemoveAt((i + 1) % backgroundPathVerts.Count);
                    i--;
                }
            }

            blocadesBackPath.UpdateDependants(false);

            var stopWatch = new Stopwatch();
            stopWatch.Start();

            // Each main or visible one-way blockade path casts shadows onto every background path;
            // this only happens when F2d_BlockadesBack_01 exists.
            var blockades = CommonTools.FindObjectsOfTypeInScene<Ferr2D_Path>(false);
            foreach (var blockade in blockades)
            {
                if ((blockade.name.Contains("F2d_Blockades") && !blockade.name.Contains("F2d_BlockadesBack"))
                    || (blockade.name.Contains("OneWay") &&
                        blockade.GetComponent<MeshRenderer>().enabled))
                {
                    var _backgroundPaths = CommonTools.FindObjectsOfTypeInScene<Ferr2D_Path>(false);
                    foreach (var _backgroundPath in _backgroundPaths)
                    {
                        if (_backgroundPath.name.Contains("F2d_BlockadesBack"))
                        {
                            GenerateShadows(blockade, _backgroundPath);
                        }
                    }
                }
            }
        }

        UpdateLevelColor();
        GenerateCollisionRegions();
        UnityEngine.Object.Instantiate(PrefabReference.GetInstance().GetPrefab("F2D_DeckBorder"));
        // Rooms whose description name starts with "W00_" keep their authored enemies.
        if (!description.name.StartsWith("W00_"))
        {
            ReplaceEnemies();
        }
    }

    /// <summary>
    /// Swaps materials on terrain paths by name when the world supplies colour replacements, and
    /// hides background decoration groups at visual quality 0. It also tints foreground sprites and
    /// sets the camera and map backgrounds from fixed RGB values chosen by world and sub-index.
    /// Combinations not listed leave the camera and map colours unchanged.
    /// </summary>
    public void UpdateLevelColor()
    {
        var levelColorReplacements = World.FindInstance().levelColorReplacements;
        var allBlockades = CommonTools.FindObjectsOfTypeInScene<Ferr2D_Path>(false);

        foreach (var currentBlockade in allBlockades)
        {
            // The material swaps need a replacement set; the decoration check below runs either
            // way.
            if (levelColorReplacements)
            {
                if (currentBlockade.name.Contains("F2d_BlockadesBack_"))
                {
                    currentBlockade.GetComponent<MeshRenderer>().materials = new Material[]
                    {
                        levelColorReplacements.backgroundFillMaterial,
                        levelColorReplacements.backgroundEdgeMaterial
                    };
                }

                if (currentBlockade.name.Contains("F2d_Foreground"))
                {
                    currentBlockade.GetComponent<MeshRenderer>().materials = new Material[]
                    {
                        levelColorReplacements.foregroundFillMaterial,
                        levelColorReplacements.foregroundEdgeMaterial
                    };
                }

                if (currentBlockade.name.Contains("F2d_Liana_"))
                {
                    currentBlockade.GetComponent<MeshRenderer>().materials = new Material[] {
                        levelColorReplacements.foregroundEdgeMaterial 
                   };
                }
                
                if (currentBlockade.name.Contains("F2d_Ruszt_"))
                {
                    currentBlockade.GetComponent<MeshRenderer>().materials = new Material[] {
                        levelColorReplacements.stagingEdgeMaterial 
                   };
                }
            }

            //remove background decoration at the lowest visual quality
            if (currentBlockade.transform.parent
                && currentBlockade.transform.parent.name.Contains("Background_FERR")
                && currentBlockade.gameObject.activeSelf
                && GameOptions.FindInstance().visualQuality == 0)
            {
                // Turns off every child of the decoration group, this path included. The
                // activeSelf check above stops later siblings from repeating the work.
                for (var i = 0; i < currentBlockade.transform.parent.childCount; i++)
                {
                    currentBlockade.transform.parent.GetChild(i).gameObject.SetActive(false);
                }
            }
        }

        var sprites = CommonTools.FindObjectsOfTypeInScene<SpriteRenderer>(false);
        foreach (var sprite in sprites)
        {
            // Sprites with this name get one of two values per sub-index: one at a z of exactly
            // -2, another at any other depth. Sub-indices outside 0 to 3 reset them to white.
            if (sprite.name.Contains("W01_Fore_"))
            {
                Color color = Color.white;
                if (World.FindInstance().worldSubIndex == 0)
                {
                    if (sprite.transform.position.z == -2.0f)
                    {
                        color = new Color(2 / 255.0f, 51 / 255.0f, 71 / 255.0f);
                    }
                    else
                    {
                        color = new Color(1 / 255.0f, 32 / 255.0f, 45 / 255.0f);
                    }
                }

                if (World.FindInstance().worldSubIndex == 1)
                {
                    if (sprite.transform.position.z == -2.0f)
                    {
                        color = new Color(56 / 255.0f, 48 / 255.0f, 1 / 255.0f);
                    }
                    else
                    {
                        color = new Color(36 / 255.0f, 31 / 255.0f, 1 / 255.0f);
                    }
                }

                // Sub-indices 2 and 3 share the same values.
                if (World.FindInstance().worldSubIndex == 2 || World.FindInstance().worldSubIndex == 3)
                {
                    if (sprite.transform.position.z == -2.0f)
                    {
                        color = new Color(2 / 255.0f, 71 / 255.0f, 62 / 255.0f);
                    }
                    else
                    {
                        color = new Color(0 / 255.0f, 45 / 255.0f, 39 / 255.0f);
                    }
                }

                sprite.color = color;
            }
        }

        // The camera colour is set only for worlds 0 and 1, sub-indices 0 to 2.
        var camera = GameMaster.mainCamera.GetComponent<Camera>();

        if (World.FindInstance().worldIndex == 0)
        {
            if (World.FindInstance().worldSubIndex == 0)
            {
                camera.backgroundColor =
                    new Color(14 / 255.0f, 22 / 255.0f, 40 / 255.0f);
            }

            if (World.FindInstance().worldSubIndex == 1)
            {
                camera.backgroundColor =
                    new Color(35 / 255.0f, 52 / 255.0f, 48 / 255.0f);
            }

            if (World.FindInstance().worldSubIndex == 2)
            {
                camera.backgroundColor =
                    new Color(10 / 255.0f, 37 / 255.0f, 44 / 255.0f);
            }
        }

        if (World.FindInstance().worldIndex == 1)
        {
            if (World.FindInstance().worldSubIndex == 0)
            {
                camera.backgroundColor =
                    new Color(8.0f / 255.0f, 14.0f / 255.0f, 15.0f / 255.0f);
            }

            if (World.FindInstance().worldSubIndex == 1)
            {
                camera.backgroundColor =
                    new Color(7.0f / 255.0f, 14.0f / 255.0f, 8.0f / 255.0f);
            }

            if (World.FindInstance().worldSubIndex == 2)
            {
                camera.backgroundColor =
                    new Color(12.0f / 255.0f, 5.0f / 255.0f, 2.0f / 255.0f);
            }
        }

        //set background image color for map ui
        if (World.FindInstance().worldIndex == 0)
        {
            // The map background uses the same three values in both worlds, matching world 0's
            // camera colours.
            if (World.FindInstance().worldSubIndex == 0)
            {
                World.FindInstance().worldMap.backgroundImage.color =
                    new Color(14 / 255.0f, 22 / 255.0f, 40 / 255.0f);
            }

            if (World.FindInstance().worldSubIndex == 1)
            {
                World.FindInstance().worldMap.backgroundImage.color =
                    new Color(35 / 255.0f, 52 / 255.0f, 48 / 255.0f);
            }

            if (World.FindInstance().worldSubIndex == 2)
            {
                World.FindInstance().worldMap.backgroundImage.color =
                    new Color(10 / 255.0f, 37 / 255.0f, 44 / 255.0f);
            }
        }

        if (World.FindInstance().worldIndex == 1)
        {
            if (World.FindInstance().worldSubIndex == 0)
            {
                World.FindInstance().worldMap.backgroundImage.color =
                    new Color(14 / 255.0f, 22 / 255.0f, 40 / 255.0f);
            }

            if (World.FindInstance().worldSubIndex == 1)
            {
                World.FindInstance().worldMap.backgroundImage.color =
                    new Color(35 / 255.0f, 52 / 255.0f, 48 / 255.0f);
            }

            if (World.FindInstance().worldSubIndex == 2)
            {
                World.FindInstance().worldMap.backgroundImage.color =
                    new Color(10 / 255.0f, 37 / 255.0f, 44 / 255.0f);
            }
        }
    }

    /// <summary>
    /// Deletes stored collider vertex positions from the first path of the main blockade's polygon
    /// collider. Each stored position removes one exactly equal vertex and is then consumed. The
    /// first position with no match stops the loop, and it and all later positions stay in the
    /// list.
    /// </summary>
    public void RemoveBossLevelEntrances()
    {
        //remove level entrances collider vertices
        if (removedColliderVertsPositions.Count > 0)
        {
            var blocadesPath = GameObject.Find("F2d_Blockades").GetComponent<Ferr2D_Path>();
            // Requires a PolygonCollider2D on the F2d_Blockades object.
            var colliderPath = blocadesPath.GetComponent<PolygonCollider2D>().GetPath(0);
            var colliderVerts = new List<Vector2>(colliderPath);
            while (removedColliderVertsPositions.Count > 0)
            {
                int i;
                var found = false;
                for (i = 0; i < colliderVerts.Count; i++)
                {
                    if (colliderVerts[i] == removedColliderVertsPositions[0])
                    {
                        found = true;
                        colliderVerts.RemoveAt(i);
                        removedColliderVertsPositions.RemoveAt(0);
                        break;
                    }
                }

                if (!found)
                {
                    break;
                }
            }

            blocadesPath.GetComponent<PolygonCollider2D>().SetPath(0, colliderVerts.ToArray());
        }
    }

    /// <summary>
    /// On the first run, picks a replacement type for each skeleton, elite skeleton, soldier, acid
    /// soldier and wall turret, and records it; later runs reuse the record by object ID. An enemy
    /// whose type changes, or any enemy inside a W02Door, is destroyed and respawned from a prefab
    /// under its parent. The new objects take over the original's ID range in levelStatus and
    /// persistentObjects. Records marked dead only remove the original.
    /// </summary>
    private void ReplaceEnemies()
    {
        // Existing records mean this room was processed on an earlier visit.
        var hasReplacedAlready = replacedEnemies.Count > 0;
        var replacementPool = new List<DamageSource>();
        var replacementOddsTable = new List<int>();
        // Weighted pools per world; world 0 adds entries as the sub-index grows. Example: world 0,
        // sub-index 0 has Skeleton01 130, Wasp01 60 and Spider 60, and drawing Skeleton01 for a
        // skeleton keeps the original.
        if (World.FindInstance().worldIndex == 0)
        {
            replacementPool.Add(DamageSource.Skeleton01);
            replacementOddsTable.Add(130);

            replacementPool.Add(DamageSource.Wasp01);
            replacementOddsTable.Add(60);

            if (World.FindInstance().worldSubIndex >= 1)
            {
                replacementPool.Add(DamageSource.Wasp04);
                replacementOddsTable.Add(60);
            }

            if (World.FindInstance().worldSubIndex >= 2)
            {
                replacementPool.Add(DamageSource.WaspElite);
                replacementOddsTable.Add(130);

                replacementPool.Add(DamageSource.SkeletonFlyingMelee);
                replacementOddsTable.Add(60);
                replacementPool.Add(DamageSource.SkeletonFlyingShooter);
                replacementOddsTable.Add(60);
            }

            replacementPool.Add(DamageSource.Spider);
            replacementOddsTable.Add(60);
        }

        if (World.FindInstance().worldIndex == 1)
        {
            replacementPool.Add(DamageSource.W02Soldier01);
            replacementOddsTable.Add(180);

            replacementPool.Add(DamageSource.W02SpiderBot);
            replacementOddsTable.Add(120);

            replacementPool.Add(DamageSource.W02SoldierGrenadier);
            replacementOddsTable.Add(60);

            replacementPool.Add(DamageSource.W02SoldierJetpacker01);
            replacementOddsTable.Add(120);

            replacementPool.Add(DamageSource.W02Officer01);
            replacementOddsTable.Add(30);

            replacementPool.Add(DamageSource.W02RocketSoldier);
            replacementOddsTable.Add(60);
        }

        // Enemies held inside doors are added too, with inactive children searched.
        var enemiesToProcess = new List<DamageableObjectEnemy>(CommonTools.FindObjectsOfTypeInScene<DamageableObjectEnemy>(false));

        foreach (var door in CommonTools.FindObjectsOfTypeInScene<W02Door>(false))
        {
            enemiesToProcess.Add(door.enemyInside.transform.GetComponentInChildren<DamageableObjectEnemy>(true));
        }

        foreach (var enemy in enemiesToProcess)
        {
            var isSkeleton =
                enemy.damageInfo.source == DamageSource.Skeleton01;
            var isElite = enemy.damageInfo.source == DamageSource.SkeletonElite;
            var isSundew = enemy.damageInfo.source == DamageSource.Sundew01;
            var isSoldierLarva = enemy.damageInfo.source == DamageSource.W02Soldier01;
            var isAcidSoldierLarva =
                enemy.damageInfo.source == DamageSource.W02AcidSolider;
            var IsWallTurret = DamageInfo.IsWallTurret(enemy.damageInfo.source);
            var isDoor = enemy.GetComponentInParent<W02Door>();
            
            // Other enemy types are never replaced.
            if (!isSkeleton && !isElite && !isSoldierLarva && !isAcidSoldierLarva && !IsWallTurret)
            {
                continue;
            }

            ReplacedEnemy createdReplacement = null;
            if (!hasReplacedAlready)
            {
                createdReplacement = new ReplacedEnemy();
                // The record is added before the checks below, so an enemy skipped by a later
                // continue still leaves a record in the list.
                replacedEnemies.Add(createdReplacement);

                var persistentObject = enemy.GetComponent<PersistentObject>();
                if (!persistentObject)
                {
                    continue;
                }

                createdReplacement.objectID = persistentObject.SceneUniqueObjectID;
                createdReplacement.replacementIndex = enemy.damageInfo.source;
                if (enemy.GetComponent<ReplacementInfo>())
                {
                    var replacementInfo = enemy.GetComponent<ReplacementInfo>();
                    // A per-enemy ReplacementInfo overrides the world pool; an empty odds list
                    // keeps the original.
                    replacementInfo.GenerateOddsList();

                    if (replacementInfo.oddsList.Count == 0){
                        continue;
                    }
                    createdReplacement.replacementIndex =
                        replacementInfo.replacementDamageSources[
                            GameplayTools.ChooseFromOddsTable(
                                replacementInfo.oddsList)];
                }
                else if (isSkeleton || isSoldierLarva)
                {
                    createdReplacement.replacementIndex =
                        replacementPool[GameplayTools.ChooseFromOddsTable(replacementOddsTable)];
                    int attempts = 0;
                    // Inside a door, a SpiderBot draw is redrawn up to 100 times, logging the
                    // attempt count each time.
                    while (isDoor && createdReplacement.replacementIndex == DamageSource.W02SpiderBot
                                  && attempts < 100){
                        attempts++;
                        Debug.Log(attempts);
                        createdReplacement.replacementIndex =
                            replacementPool[GameplayTools.ChooseFromOddsTable(replacementOddsTable)];

                    }
                }
                else if (isElite && UnityEngine.Random.Range(0, 100) < 50)
                {
                    // Each coin flip is a separate Random.Range call, and only the first matching
                    // else-if branch runs.
                    createdReplacement.replacementIndex = DamageSource.SkeletonElite02;
                }
                else if (isSundew && UnityEngine.Random.Range(0, 100) < 50)
                {
                    createdReplacement.replacementIndex = DamageSource.Sundew02;
                }
                else if (isAcidSoldierLarva && UnityEngine.Random.Range(0, 100) < 50)
                {
                    createdReplacement.replacementIndex =
                        DamageSource.W02HeavyGunner;
                }
                else if (enemy.damageInfo.source == DamageSource.W02WallTurret && UnityEngine.Random.Range(0, 100) < 50
                         && World.FindInstance().worldSubIndex >= 1)
                {
                    // From sub-index 1 up, a plain wall turret becomes acid on a 50% roll.
                    createdReplacement.replacementIndex = DamageSource.W02AcidWallTurret;
                }
                else if (enemy.damageInfo.source == DamageSource.W02WallTurretLeft &&
                         UnityEngine.Random.Range(0, 100) < 50
                         && World.FindInstance().worldSubIndex >= 1)
                {
                    createdReplacement.replacementIndex = DamageSource.W02AcidWallTurretLeft;
                }
                else if (enemy.damageInfo.source == DamageSource.W02WallTurretRight &&
                         UnityEngine.Random.Range(0, 100) < 50
                         && World.FindInstance().worldSubIndex >= 1)
                {
                    createdReplacement.replacementIndex = DamageSource.W02AcidWallTurretRight;
                }
                else if (enemy.damageInfo.source == DamageSource.W02WallTurretMoving &&
                         UnityEngine.Random.Range(0, 100) < 50
                         && World.FindInstance().worldSubIndex >= 1)
                {
                    createdReplacement.replacementIndex = DamageSource.W02AcidWallTurretMoving;
                }


                else if (enemy.damageInfo.source == DamageSource.W02WallTurret &&
                         UnityEngine.Random.Range(0, 100) < 50
                         && World.FindInstance().worldSubIndex >= 2)
                {
                    // The rocket branches are reached only when the acid roll for the same turret
                    // type failed. At sub-index 2, a plain wall turret therefore ends up 50% acid,
                    // 25% rocket and 25% unchanged.
                    if (createdReplacement.replacementIndex == DamageSource.W02WallTurret)
                    {
                        createdReplacement.replacementIndex = DamageSource.W02RocketWallTurret;
                    }

                }
                else if (enemy.damageInfo.source == DamageSource.W02WallTurretLeft &&
                         UnityEngine.Random.Range(0, 100) < 50
                         && World.FindInstance().worldSubIndex >= 2)
                {
                    if (createdReplacement.replacementIndex == DamageSource.W02WallTurretLeft)
                    {
                        createdReplacement.replacementIndex = DamageSource.W02RocketWallTurretLeft;
                    }

                }
                else if (enemy.damageInfo.source == DamageSource.W02WallTurretRight &&
                         UnityEngine.Random.Range(0, 100) < 50
                         && World.FindInstance().worldSubIndex >= 2)
                {
                    if (createdReplacement.replacementIndex == DamageSource.W02WallTurretRight)
                    {
                        createdReplacement.replacementIndex = DamageSource.W02RocketWallTurretRight;
                    }

                }
                else if (enemy.damageInfo.source == DamageSource.W02WallTurretMoving &&
                         UnityEngine.Random.Range(0, 100) < 50
                         && World.FindInstance().worldSubIndex >= 2)
                {
                    if (createdReplacement.replacementIndex == DamageSource.W02WallTurretMoving)
                    {
                        createdReplacement.replacementIndex = DamageSource.W02RocketWallTurretMoving;
                    }

                }

                // These outcomes mean no swap is needed, so the enemy is left as is; a soldier
                // inside a door still goes on to be respawned.
                if (createdReplacement.replacementIndex == DamageSource.Skeleton01
                    || (createdReplacement.replacementIndex == DamageSource.W02Soldier01 && !isDoor)
                    || createdReplacement.replacementIndex == DamageSource.W02ExplosiveBarrel
                    || createdReplacement.replacementIndex == DamageSource.W02AcidSolider
                    || createdReplacement.replacementIndex == DamageSource.W02WallTurret
                    || createdReplacement.replacementIndex == DamageSource.W02WallTurretLeft
                    || createdReplacement.replacementIndex == DamageSource.W02WallTurretRight
                )
                {
                    continue;
                }
            }
            else
            {
                // Later visits look up the record by the enemy's SceneUniqueObjectID.
                var persistentObject = enemy.GetComponent<PersistentObject>();
                if (!persistentObject)
                {
                    continue;
                }

                foreach (var replacedEnemy in replacedEnemies)
                {
                    if (replacedEnemy.objectID ==
                        persistentObject.SceneUniqueObjectID)
                    {
                        createdReplacement = replacedEnemy;
                        break;
                    }
                }
            }

            // Reached on a revisit when no record matches the enemy's ID.
            if (createdReplacement == null)
            {
                Debug.Log("No replacement for id " +
                          enemy.GetComponent<PersistentObject>().SceneUniqueObjectID);
                continue;
            }

            GameObject replacementPrefab = null;

            replacementPrefab = GetReplacementForIndex(createdReplacement.replacementIndex);

            var isActive = true;
            // Enemies inside doors are rebuilt even when their type stays the same.
            if (createdReplacement.replacementIndex != enemy.damageInfo.source || isDoor)
            {
                var replacementParent = enemy.transform.parent;
                var replacementPos = enemy.transform.position;

                // Statuses for every persistent object in the old hierarchy are removed, since
                // that hierarchy is about to be destroyed.
                foreach (var persistentObject in enemy.GetComponentsInChildren<PersistentObject>())
                {
                    for (var j = 0; j < levelStatus.Count; j++)
                    {
                        var entry = levelStatus[j];
                        if (persistentObject.SceneUniqueObjectID == entry.SceneUniqueObjectID)
                        {
                            levelStatus.RemoveAt(j);
                            j--;
                        }
                    }
                }

                
                persistentObjects.Remove(
                    enemy.GetComponent<PersistentObject>().SceneUniqueObjectID);
                // The replacement copies whether the original was active in the hierarchy.
                isActive = enemy.gameObject.activeInHierarchy;
                float[] replacementParameters = null;
                
                
                
                // Wall turrets are nested. The grandparent supplies the position, its parent
                // becomes the new parent, and the old turret's parameters carry over. Moving
                // turrets lose their great-grandparent, other turrets their grandparent.
                if (DamageInfo.IsWallTurret(enemy.damageInfo.source))
                {
                    replacementParent = enemy.transform.parent.parent.parent;
                    replacementPos = enemy.transform.parent.parent.position;
                    replacementParameters = enemy.GetComponent<WallTurretShootingMachine>()
                        .GetReplacementParameters(enemy.damageInfo.source);
                    // DestroyImmediate removes the old hierarchy at once, before the replacement
                    // is instantiated in its place.
                    UnityEngine.Object.DestroyImmediate(
                    DamageInfo.IsMovingTurret(enemy.damageInfo.source) ? enemy.transform.parent.parent.parent.gameObject :enemy.transform.parent.parent.gameObject);
                }
                else
                {
                    UnityEngine.Object.DestroyImmediate(enemy.gameObject);
                }
                
                

                

                // A dead record leaves the spot empty, so a killed replacement stays dead across
                // visits.
                if (!createdReplacement.isDead)
                {
                    GameObject replacement = UnityEngine.Object.Instantiate(replacementPrefab,
                        replacementPos,
                        Quaternion.identity);

                    // Keeps the world position set by Instantiate under the new parent.
                    replacement.transform.SetParent(replacementParent, true);

                    if (DamageInfo.IsWallTurret(createdReplacement.replacementIndex))
                    {
                        replacement.GetComponentInChildren<WallTurretShootingMachine>()
                            .SetReplacementParameters(replacementParameters,
                                createdReplacement.replacementIndex);
                    }

                    createdReplacement.replacement = replacement;

                    replacement.SetActive(isActive);

                    // Child IDs count up from the original ID plus one: for objectID 500, the
                    // first persistent object gets 501 and the next 502. An error is logged once
                    // the counter reaches 20.
                    var persistentObjectsCounter = 1;
                    foreach (var persistentObject in replacement.GetComponentsInChildren<PersistentObject>())
                    {
                        persistentObject.SceneUniqueObjectID =
                            createdReplacement.objectID + persistentObjectsCounter++;
                        if (persistentObjectsCounter >= 20)
                        {
                            Debug.LogError("Warning: persistentObjectsCounter >= 20");
                        }

                        // A status already present from an earlier visit is kept so ApplyStatus
                        // can restore it; only new IDs get a fresh status.
                        var isInArray = false;
                        for (var j = 0; j < levelStatus.Count; j++)
                        {
                            if (levelStatus[j].SceneUniqueObjectID == persistentObject.SceneUniqueObjectID)
                            {
                                isInArray = true;
                                break;
                            }
                        }

                        if (!isInArray)
                        {
                            var status = persistentObject.GetStatus();
                            levelStatus.Add(status);
                        }

                        persistentObjects[persistentObject.SceneUniqueObjectID] = persistentObject;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Maps a replacement type to its prefab. W02 types resolve only when worldIndex is 1, and any
    /// type not listed returns null.
    /// </summary>
    public static GameObject GetReplacementForIndex(DamageSource replacementIndex)
    {
        GameObject replacementPrefab = null;
        var prefabReference = PrefabReference.GetInstance();
        if (replacementIndex == DamageSource.Wasp01)
        {
            replacementPrefab = prefabReference.GetPrefab("W01_Wasp_01");
        }

        if (replacementIndex == DamageSource.Wasp04)
        {
            replacementPrefab = prefabReference.GetPrefab("W01_Wasp_04");
        }

        if (replacementIndex == DamageSource.WaspElite)
        {
            replacementPrefab = prefabReference.GetPrefab("W01_Wasp_04_Elite");
        }

        if (replacementIndex == DamageSource.Spider)
        {
            replacementPrefab = prefabReference.GetPrefab("W01_Spider_01");
        }

        if (replacementIndex == DamageSource.Sundew02)
        {
            replacementPrefab = prefabReference.GetPrefab("W01_Sundew_02");
        }

        if (replacementIndex == DamageSource.SkeletonElite02)
        {
            replacementPrefab = prefabReference.GetPrefab("W01_Skeleton_Elite_02");
        }

        if (replacementIndex == DamageSource.SkeletonFlyingMelee)
        {
            replacementPrefab = prefabReference.GetPrefab("W01_Skeleton_02");
        }

        if (replacementIndex == DamageSource.SkeletonFlyingShooter)
        {
            replacementPrefab = prefabReference.GetPrefab("W01_Skeleton_02_Green");
        }

        if (World.FindInstance().worldIndex == 1)
        {
            var worldPrefabReference = WorldPrefabReference.GetInstance();


            if (replacementIndex == DamageSource.W02Soldier01)
            {
                replacementPrefab = worldPrefabReference.GetPrefab("W02_Soldier_01");
            }

            if (replacementIndex == DamageSource.W02SoldierGrenadier)
            {
                replacementPrefab = worldPrefabReference.GetPrefab("W02_Grenadier_01");
            }

            if (replacementIndex == DamageSource.W02SoldierJetpacker01)
            {
                replacementPrefab = worldPrefabReference.GetPrefab("W02_Jetpacker_01");
            }

            if (replacementIndex == DamageSource.W02Officer01)
            {
                replacementPrefab = worldPrefabReference.GetPrefab("W02_Officer_01");
            }

            if (replacementIndex == DamageSource.W02AcidSolider)
            {
                replacementPrefab = worldPrefabReference.GetPrefab("W02_AcidSoldier_01");
            }

            if (replacementIndex == DamageSource.W02HeavyGunner)
            {
                replacementPrefab = worldPrefabReference.GetPrefab("W02_HeavyGunner_01");
            }

            if (replacementIndex == DamageSource.W02RocketSoldier)
            {
                replacementPrefab = worldPrefabReference.GetPrefab("W02_RocketSoldier_01");
            }

            if (replacementIndex == DamageSource.W02AcidWallTurret)
            {
                replacementPrefab = worldPrefabReference.GetPrefab("W02_WallTurretAcid");
            }

            if (replacementIndex == DamageSource.W02AcidWallTurretLeft)
            {
                replacementPrefab = worldPrefabReference.GetPrefab("W02_WallTurretAcid_Left");
            }

            if (replacementIndex == DamageSource.W02AcidWallTurretRight)
            {
                replacementPrefab = worldPrefabReference.GetPrefab("W02_WallTurretAcid_Right");
            }

            if (replacementIndex == DamageSource.W02AcidWallTurretMoving)
            {
                replacementPrefab = worldPrefabReference.GetPrefab("W02_MovinglTurretAcid");
            }

            if (replacementIndex == DamageSource.W02RocketWallTurret)
            {
                replacementPrefab = worldPrefabReference.GetPrefab("W02_WallTurretRocket");
            }

            if (replacementIndex == DamageSource.W02RocketWallTurretLeft)
            {
                replacementPrefab = worldPrefabReference.GetPrefab("W02_WallTurretRocket_Left");
            }

            if (replacementIndex == DamageSource.W02RocketWallTurretRight)
            {
                replacementPrefab = worldPrefabReference.GetPrefab("W02_WallTurretRocket_Right");
            }

            if (replacementIndex == DamageSource.W02RocketWallTurretMoving)
            {
                replacementPrefab = worldPrefabReference.GetPrefab("W02_MovinglTurretRocket");
            }

            if (replacementIndex == DamageSource.W02SpiderBot)
            {
                replacementPrefab = worldPrefabReference.GetPrefab("W02_SpiderBot_01");
            }

            if (replacementIndex == DamageSource.W02SoldierJetpacker02)
            {
                replacementPrefab = worldPrefabReference.GetPrefab("W02_Jetpacker_02");
            }
        }

        return replacementPrefab;
    }

    /// <summary>
    /// Adds a trigger box for each edge of every non-background blockade path, on the TerrainType
    /// layer. Horizontal edges running one way are tagged Grass and all others Rock. The base
    /// F2d_Blockades path counts right-to-left horizontal edges as Grass; other blockade paths
    /// count left-to-right ones.
    /// </summary>
    private void GenerateCollisionRegions()
    {
        var blockades = CommonTools.FindObjectsOfTypeInScene<Ferr2D_Path>(false);
        foreach (var blockade in blockades)
        {
            if (blockade.name.Contains("F2d_Blockades") && !blockade.name.Contains("F2d_BlockadesBack"))
            {
                var isBase = blockade.name.Equals("F2d_Blockades");
                var verts = blockade.pathVerts;
                // The loop runs Count + 1 times with wrapping indices, which covers the closing
                // edge from the last vertex back to the first.
                for (var i = 0; i < verts.Count + 1; i++)
                {
                    var i1 = i % verts.Count;
                    var i2 = (i1 + 1) % verts.Count;

                    var diff = verts[i2] - verts[i1];
                    string name;
                    // Example on the base path: edge (4,2)→(1,2) has diff (-3,0), and -3 * -1 = 3
                    // > 0, so it is Grass.
                    if (diff.y == 0 && diff.x * (isBase ? -1 : 1) > 0)
                    {
                        name = "Grass";
                    }
                    else
                    {
                        name = "Rock";
                    }

                    var col = new GameObject(name + "Collider");
                    col.transform.position = blockade.transform.position;
                    col.transform.SetParent(blockade.transform);
                    col.tag = name;
                    col.layer = LayerMask.NameToLayer("TerrainType");
                    var boxCol = col.AddComponent<BoxCollider2D>();
                    boxCol.isTrigger = true;
                    var scale = new Vector2(Mathf.Abs(diff.x), Mathf.Abs(diff.y));
                    // An axis-aligned edge has zero thickness on one axis, which is set to 1. The
                    // example edge gives size (3,1) centred at (2.5,2) in the path's local space.
                    if (scale.x == 0) scale.x = 1;
                    if (scale.y == 0) scale.y = 1;
                    boxCol.size = scale;
                    boxCol.offset = (verts[i2] + verts[i1]) / 2;
                }
            }
        }
    }

    /// <summary>
    /// Instantiates the navigation prefab and makes it PolyNav2D's current instance. It uses the
    /// main blockade outline, in world coordinates, as the navigation polygon. Every other blockade
    /// path, except background and shadow paths, is registered as an obstacle, and then the map is
    /// generated.
    /// </summary>
    private void CreateAIMap()
    {
        var obj = (GameObject) UnityEngine.Object.Instantiate(GameMaster.gm.polynavPrefab);
        var polynav2d = obj.GetComponent<PolyNav2D>();
        PolyNav2D._current = polynav2d;
        var blockadesPath = GameObject.Find("F2d_Blockades").GetComponent<Ferr2D_Path>();
        var blockades = blockadesPath.pathVerts.ToArray();

        for (var i = 0; i < blockades.Length; i++)
        {
            // Path vertices are local to the blockade object; adding its position gives world
            // coordinates.
            blockades[i] += blockadesPath.transform.position.ToVector2();
        }

        polynav2d.GetComponent<PolygonCollider2D>().points = blockades;
        var polynavObjects = 0;

        var blockadesArray = CommonTools.FindObjectsOfTypeInScene<Ferr2D_Path>(false);
        foreach (var blockade in blockadesArray)
        {
            if (blockade.name.Contains("F2d_Blockades") && !blockade.name.Contains("F2d_BlockadesBack") &&
                !blockade.name.Contains("F2d_BlockadesShadow") &&
                blockade != blockadesPath)
            {
                // Colliders are refreshed before the obstacle component is added.
                blockade.UpdateColliders();
                var polynavObject = blockade.gameObject.AddComponent<PolyNavObstacle>();
                polynav2d.AddObstacle(polynavObject);
                polynavObjects++;
            }
        }

        polynav2d.GenerateMap(true);
    }

    /// <summary>
    /// True when the edge direction points right and/or up, with zero components allowed; reverse
    /// flips the result and is used for closed paths. Example: (1,0) is true and (0,-1) is false.
    /// </summary>
    private bool IsCastingShadowDirection(Vector2 direction, bool reverse)
    {
        var result = direction.x >= 0 && direction.y >= 0;
        if (reverse)
        {
            result = !result;
        }

        return result;
    }

    /// <summary>
    /// Walks the blockade path edge by edge and collects runs of shadow-casting edges, each shifted
    /// down-right by a fixed offset into world coordinates. Every finished run goes to
    /// CreateShadowsAlongPath, which clips it against the background.
    /// </summary>
    private void GenerateShadows(Ferr2D_Path blockades, Ferr2D_Path background)
    {
        var blockadesPathVerts = blockades.pathVerts;
        var isBlockadesClosed = blockades.GetComponent<Ferr2DT_PathTerrain>().fill == Ferr2DT_FillMode.Closed;

        var createdShadowVerts = new List<Vector2>();

        var lastCastingIndex = 0;
        // Starting at the first non-casting edge stops a casting run that wraps past the last
        // vertex from being split in two. If every edge casts, the start stays at 0.
        for (var i = 0; i < blockadesPathVerts.Count - 1; i++)
        {
            if (!IsCastingShadowDirection(blockadesPathVerts[i + 1] - blockadesPathVerts[i], isBlockadesClosed))
            {
                lastCastingIndex = i;
                break;
            }
        }

        // Count + 1 steps revisit the starting edge, so the final run is closed.
        for (var i = 0; i < blockadesPathVerts.Count + 1; i++)
        {
            var index0 = (i + lastCastingIndex) % blockadesPathVerts.Count;
            var index1 = (index0 + 1) % blockadesPathVerts.Count;
            var direction = blockadesPathVerts[index1] - blockadesPathVerts[index0];

            var isCastingShadow = IsCastingShadowDirection(direction, isBlockadesClosed);

            // Once a run has started, the start vertex of the first non-casting edge is still
            // added as the run's end point. Example: if A→B and B→C cast but C→D does not, the run
            // is A, B, C.
            if ((isCastingShadow || createdShadowVerts.Count > 0))
            {
                var offset = new Vector2(0.9f, -0.9f);
                if (blockades.GetComponent<Ferr2DT_PathTerrain>().fill == Ferr2DT_FillMode.None)
                {
                    // Paths with fill None use a deeper vertical offset.
                    offset = new Vector2(0.9f, -2.4f);
                }

                createdShadowVerts.Add(blockadesPathVerts[index0] + offset +
                                       blockades.gameObject.transform.position.ToVector2());
            }

            if (createdShadowVerts.Count > 0)
                if (!isCastingShadow || i == blockadesPathVerts.Count)
                {
                    // Closed paths walk the other way round, so the run is reversed to match the
                    // orientation of open paths.
                    if (isBlockadesClosed) createdShadowVerts.Reverse(0, createdShadowVerts.Count);
                    CreateShadowsAlongPath(createdShadowVerts, background);
                    createdShadowVerts.Clear();
                }
        }
    }

    /// <summary>
    /// Samples each segment of a shadow polyline about once per world unit and keeps the stretches
    /// that fall on empty background, turning each into a shadow object. Empty means outside the
    /// background polygon, or inside it when the background fill is Closed.
    /// </summary>
    private void CreateShadowsAlongPath(List<Vector2> verts, Ferr2D_Path backgroundPath)
    {
        var backgroundVerts = new List<Vector2>(backgroundPath.pathVerts);
        for (var i = 0; i < backgroundVerts.Count; i++)
        {
            backgroundVerts[i] += backgroundPath.transform.position.ToVector2();
        }

        var createdShadowVerts = new List<Vector2>();
        for (var vert = 0; vert < verts.Count - 1; vert++)
        {
            var direction = verts[vert + 1] - verts[vert];
            var tileLength = direction.magnitude;
            // Takes Round(length) + 1 evenly spaced samples: a 3.2-long segment gives 4 samples at
            // 0, 1/3, 2/3 and 1 of the way along.
            var subdivisions = Mathf.RoundToInt(tileLength) + 1;
            var pixel01 = new Vector2();
            var pixel00 = new Vector2();

            for (var i = 0; i < subdivisions; i++)
            {
                var pixel11 = verts[vert] + direction / (subdivisions - 1) * i;
                var isPointEmpty = !InsidePolygon(backgroundVerts, pixel11);

                if ((int) backgroundPath.GetComponent<Ferr2DT_PathTerrain>().fill == (int) Ferr2DT_FillMode.Closed)
                {
                    isPointEmpty = !isPointEmpty;
                }

                if (isPointEmpty)
                {
                    // A stretch keeps only its first sample and each segment's last one, because
                    // the samples in between lie on the same straight line.
                    if (createdShadowVerts.Count == 0 || i == subdivisions - 1)
                    {
                        createdShadowVerts.Add(pixel11);
                    }
                }
                else
                {
                    if (createdShadowVerts.Count > 0)
                    {
                        // On reaching a filled sample, the sample two steps back closes the
                        // stretch. The i >= 2 check ensures that sample was taken on this segment,
                        // since the history resets per segment.
                        if (pixel00 != createdShadowVerts[createdShadowVerts.Count - 1] && i >= 2)
                        {
                            createdShadowVerts.Add(pixel00);
                        }

                        CreateShadowObject(createdShadowVerts);
                        createdShadowVerts.Clear();
                    }
                }

                // pixel01 holds the previous sample and pixel00 the one before it.
                pixel00 = pixel01;
                pixel01 = pixel11;
            }
        }

        // A stretch still open at the end is emitted as well.
        if (createdShadowVerts.Count > 0)
        {
            CreateShadowObject(createdShadowVerts);
        }
    }

    /// <summary>
    /// Each stretch becomes a new shadow path made from the prefab. Its vertices are already in
    /// world coordinates, so the object sits at the origin with z 0.02. The ends are trimmed before
    /// the mesh is rebuilt.
    /// </summary>
    private void CreateShadowObject(List<Vector2> createdShadowVerts)
    {
        var createdPath = UnityEngine.Object.Instantiate(PrefabReference.GetInstance().GetPrefab("F2d_BlockadesShadow_01"))
            .GetComponent<Ferr2D_Path>();

        createdPath.transform.position = new Vector3(0, 0, 0.02f);
        var blockadesShadowPathVerts = createdPath.pathVerts;
        blockadesShadowPathVerts.Clear();

        blockadesShadowPathVerts.AddRange(createdShadowVerts);
        RemoveBrokenVerts(blockadesShadowPathVerts);
        createdPath.UpdateDependants(false);
    }

    /// <summary>
    /// Drops vertices from each end while they lie within 2.05 of their neighbour, never going
    /// below two vertices. Example: (0,0), (1,0), (5,0) loses (0,0) and stops at two.
    /// </summary>
    private static void RemoveBrokenVerts(List<Vector2> path)
    {
        while (path.Count >= 3 && (path[0] - path[1]).magnitude <= 2.05f)
        {
            path.RemoveAt(0);
        }

        while (path.Count >= 3 && (path[path.Count - 1] - path[path.Count - 2]).magnitude <= 2.05f)
        {
            path.RemoveAt(path.Count - 1);
        }
    }

    /// <summary>
    /// For each spike path, builds a trigger polygon tagged Spikes around its first segment. It
    /// then adds a damage trigger dealing 15 damage with a 1-second starting cooldown, using the
    /// world's spike damage source.
    /// </summary>
    private void CreateSpikes()
    {
        var spikes = CommonTools.FindObjectsOfTypeInScene<Ferr2D_Path>(false);
        foreach (var spikePath in spikes)
        {
            if (spikePath.name.Contains("F2D_Spikes"))
            {
                if (spikePath.gameObject.gameObject.GetComponent<PolygonCollider2D>() == null)
                {
                    spikePath.gameObject.gameObject.AddComponent<PolygonCollider2D>();
                }

                var collider = spikePath.gameObject.gameObject.GetComponent<PolygonCollider2D>();
                collider.pathCount = spikePath.Count;
                collider.gameObject.tag = "Spikes";
                var newPathVerts = new Vector2[4];
                // Only the first two vertices are used. The collider is a quad with two corners at
                // each end, pushed out by scale at angles of (0.5 ± theta)π on either side of the
                // segment direction.
                var diff = (spikePath.pathVerts[1] - spikePath.pathVerts[0]).normalized;
                var negOffset = Vector2.zero;
                var negLength = 0.70f;
                var theta = 0.4f;
                var scale = 2.5f;
                // World 1 uses a narrower angle, a smaller size and no perpendicular offset.
                if (World.FindInstance().worldIndex == 1)
                {
                    negLength = 0.0f;
                    theta = 0.1f;
                    scale = 1.5f;
                }

                // A segment that does not point right gets the perpendicular offset twice, e.g.
                // 1.4 instead of 0.7 units in world 0.
                if ((diff - Vector2.right).sqrMagnitude > 0.1f)
                {
                    negOffset = (diff.Rotate(-Mathf.PI / 2)) * negLength;
                }

                negOffset += (diff.Rotate(-Mathf.PI / 2)) * negLength;

                newPathVerts[0] = spikePath.pathVerts[0] +
                                  (diff.Rotate(-Mathf.PI * (0.5f + theta))) * scale + negOffset;
                newPathVerts[1] = spikePath.pathVerts[1] +
                                  (diff.Rotate(-Mathf.PI * (0.5f - theta))) * scale + negOffset;
                newPathVerts[2] = spikePath.pathVerts[1] +
                                  (diff.Rotate(Mathf.PI * (0.5f + theta))) * scale + negOffset;
                newPathVerts[3] = spikePath.pathVerts[0] +
                                  (diff.Rotate(Mathf.PI * (0.5f - theta))) * scale + negOffset;
                collider.isTrigger = true;

                collider.SetPath(0, newPathVerts);
                var checkParent = spikePath.gameObject.gameObject.AddComponent<CheckPlayerTrigger>();
                checkParent.attackDamage = 15;
                checkParent.damageCooldownStart = 1.0f;

                if (World.FindInstance().worldIndex == 0)
                {
                    checkParent.damageInfo = new DamageInfo
                    {
                        source = DamageSource.Spikes,
                    };
                }
                else
                {
                    checkParent.damageInfo = new DamageInfo
                    {
                        source = DamageSource.W02Spikes
                    };
                }

                checkParent.dealDamage = true;
            }
        }
    }

    /// <summary>
    /// Winding test: sums the signed angle each edge subtends at p, after bringing each angle into
    /// [-π, π]. A point inside the polygon gives about ±2π and a point outside about 0; the π
    /// threshold separates the two.
    /// </summary>
    private bool InsidePolygon(List<Vector2> polygon, Vector2 p)
    {
        int i;
        var angle = 0.0;
        var vector1 = new Vector2();
        var vector2 = new Vector2();
        for (i = 0; i < polygon.Count; i++)
        {
            vector1.x = polygon[i].x - p.x;
            vector1.y = polygon[i].y - p.y;
            vector2.x = polygon[(i + 1) % polygon.Count].x - p.x;
            vector2.y = polygon[(i + 1) % polygon.Count].y - p.y;
            var diff = Angle2D(vector1.x, vector1.y, vector2.x, vector2.y);
            for (; diff > Math.PI; diff -= 2 * Math.PI) ;
            for (; diff < -Math.PI; diff += 2 * Math.PI) ;
            angle += diff;
        }

        if (Math.Abs(angle) < Math.PI) return false;
        return true;
    }

    /// <summary>
    /// Difference of the two vectors' atan2 angles, left unnormalised for the caller to wrap.
    /// </summary>
    private double Angle2D(double x1, double y1, double x2, double y2)
    {
        var theta1 = Math.Atan2(y1, x1);
        var theta2 = Math.Atan2(y2, x2);
        var dtheta = theta2 - theta1;
        return dtheta;
    }

    /// <summary>
    /// Advances every chooser to its next variant, wrapping around, and stores the index in the
    /// current level's chosenVariants under the chooser's name. With 3 variants, index 2 goes to 0;
    /// choosers that share a name share one entry.
    /// </summary>
    public void DevNextVariant()
    {
        foreach (var chooseVariant in CommonTools.FindObjectsOfTypeInScene<ChooseVariant>(false))
        {
            World.FindInstance().currentLevel.chosenVariants[chooseVariant.name] =
                (chooseVariant.chosenVariant + 1) % chooseVariant.variants.Count;
            chooseVariant.SetAndApply();
        }
    }

    public void DevNextSelectedVariant()
    {
    }

    /// <summary>
    /// Only the flags are reset and numAttemptsToMatchEntrance keeps its counts, so an entrance
    /// already past 1000 attempts is disabled again on its next failed match in AlignsWith.
    /// </summary>
    public void OpenAllEntrances()
    {
        for (var i = 0; i < areEntrancesDisabled.Count; i++)
        {
            areEntrancesDisabled[i] = false;
        }
    }

    /// <summary>
    /// For each axis, returns -1 when the room touches the world's low edge (grid coordinate 0), +1
    /// when it reaches the high edge, and 0 otherwise. +1 wins when the room spans the whole axis:
    /// with worldWidth 5, gridPosition.x 0 and gridSize.x 5, x is 1.
    /// </summary>
    public Vector2 getBorders()
    {
        var outVector = Vector2.zero;
        if (gridPosition.x == 0)
        {
            outVector.x = -1;
        }

        if (gridPosition.y == 0)
        {
            outVector.y = -1;
        }

        if (gridPosition.x + gridSize.x >= World.FindInstance().worldWidth) outVector.x = 1;
        if (gridPosition.y + gridSize.y >= World.FindInstance().worldHeight) outVector.y = 1;
        return outVector;
    }

    /// <summary>
    /// Record of one considered enemy, kept across visits: the original's ID, the chosen type, the
    /// spawned object and whether that object has been destroyed.
    /// </summary>
    [Serializable]
    private class ReplacedEnemy
    {
        /// <summary>
        /// SceneUniqueObjectID of the original enemy; spawned child IDs count up from one above it.
        /// </summary>
        public int objectID;
        public GameObject replacement;
        public DamageSource replacementIndex;


        public bool isDead;
    }

    #region Status
    /// <summary>
    /// Null until the first RestoreSceneState; the code uses that null to tell a first visit from a
    /// revisit.
    /// </summary>
    private List<PersistentObject.Status> levelStatus;
    #endregion Status


    /// <summary>
    /// Pushes each stored status onto its live object, skipping entries whose ID is not in
    /// persistentObjects. RestoreSceneState must have run first.
    /// </summary>
    public void ApplyStatus()
    {
        foreach (var status in levelStatus)
        {
            if (persistentObjects.ContainsKey(status.SceneUniqueObjectID))
                persistentObjects[status.SceneUniqueObjectID].ApplyStatus(status);
        }
    }


    /// <summary>
    /// Records the scene name in the world's background loading list and starts an asynchronous
    /// additive load of the description's scene.
    /// </summary>
    public void StartLoading()
    {
        World.FindInstance().backgroundLoadingLevels.Add(description.name);
        loadingProgress = SceneManager.LoadSceneAsync(description.name, LoadSceneMode.Additive);
    }
}
