/*
 * Offers developer shortcut keys and a small on-screen overlay. Update handles most keys only in
 * the editor, in trailer builds, or in expo builds while RightShift is held, registering each
 * key's label as it goes. The camera-distance key G needs RightShift or the editor. OnGUI lists
 * the registered labels when toggled with F1 and shows debugText, but only in the editor or
 * trailer builds. The object survives scene loads.
 */
using System.Collections.Generic;
using UnityEngine;

class DeveloperTools : MonoBehaviour
{
    /// <summary>
    /// Static, so labels persist across scenes and instances.
    /// </summary>
    private static Dictionary<KeyCode, string> registeredKeys = new Dictionary<KeyCode, string>();
    private bool showDebugKeys;
    private bool isMaximumTrapDifficultySet;
    public static bool isPlayerImmortal;

    [HideInInspector]
    public static string debugText;

    public static bool IsMelvelinMachine()
    {
        return false;
    }

    public static bool IsTalderaMachine()
    {
        return false;
    }

    void Awake()
    {
        DontDestroyOnLoad(this.gameObject);
    }

    public static void registerKey(KeyCode keyCode, string name)
    {
        // Called every frame for the same keys; the check keeps the first label given for a key.
        if (!registeredKeys.ContainsKey(keyCode))
        {
            registeredKeys[keyCode] = name;
        }
    }

    void Update()
    {
        if (Application.isEditor || GameData.FindInstance().BuildVersion.isTrailerBuild
        || (GameData.FindInstance().BuildVersion.isExpoBuild && Input.GetKey(KeyCode.RightShift)))
        {
            if (Input.GetKeyDown(KeyCode.F1))
            {
                showDebugKeys = !showDebugKeys;
            }

            // Keys are registered only after the gate has passed, so until then the overlay lists
            // nothing from this block.
            registerKey(KeyCode.U, "Trap difficulty");
            if (Input.GetKeyDown(KeyCode.U))
            {
                ToggleTrapDifficulty();
            }

            registerKey(KeyCode.J, "Reveal map");
            if (Input.GetKeyDown(KeyCode.J))
            {
                World.FindInstance().worldMap.DevModeRevealMap();
            }


            registerKey(KeyCode.K, "Go to next world");
            if (Input.GetKeyDown(KeyCode.K))
            {
                World.FindInstance().worldSubIndex++;
                World.FindInstance().InitGoToNextWorld();
            }

            registerKey(KeyCode.M, "Disable tutorial");
            if (Input.GetKeyDown(KeyCode.M))
            {
                UIRoot.Get.transform.GetComponentInChildren<TutorialUI>().DisableTutorial();
            }

            registerKey(KeyCode.P, "Add 1000 Ink");
            if (Input.GetKeyDown(KeyCode.P))
            {
                GameData.FindInstance().sessionData.player.ConsumeInk(1000);
            }

            registerKey(KeyCode.N, "Attract mode");
            if (Input.GetKeyDown(KeyCode.N))
            {
                GameData.DestroyEverythingAndLoadMainMenu();
            }


            registerKey(KeyCode.F2, "SkipTutorial");
            if (Input.GetKeyDown(KeyCode.F2))
            {
                Tutorial.SkipTutorial();
            }

            registerKey(KeyCode.F7, "Add 10 skillpoints");
            if (Input.GetKeyDown(KeyCode.F7))
            {
                GameData.FindInstance().actualSkillPointCounter += 10;
            }
        }
        registerKey(KeyCode.G, "ChangeCamera");
        if (Input.GetKey(KeyCode.RightShift) || Application.isEditor)
        {
            if (Input.GetKeyDown(KeyCode.G))
            {
                // Cycles the distance through 0 to 10 and wraps back to 0, then recomputes the
                // camera bounds for the new distance.
                CameraController.cameraDistance = (CameraController.cameraDistance + 1) % 11;
                GameMaster.mainCamera.CalculateBounds();
            }
        }
    }

    void OnGUI()
    {
        if (Application.isEditor || GameData.FindInstance().BuildVersion.isTrailerBuild)
        {

            if (showDebugKeys)
            {
                int offset = 0;
                foreach (var runtimeCodelessTimer in registeredKeys.Keys)
                {
                    // Pre-increment places the first box at y 225, then 250, and so on, in a
                    // 200-pixel column at the right edge.
                    GUI.Box(new Rect(Screen.width - 200, 200 + 25 * ++offset, 200, 25), runtimeCodelessTimer + ": " +
                            registeredKeys[runtimeCodelessTimer]);
                }
            }
            if (debugText != null)
            {
                // debugText is static, so any code can put a line into this top-left box; null
                // hides it.
                GUI.Box(new Rect(0, 0, 1000, 50), debugText);
            }
        }
    }

    private void ToggleTrapDifficulty()
    {
        isMaximumTrapDifficultySet = !isMaximumTrapDifficultySet;
        FireCannon_01[] fireCannons = FindObjectsOfType<FireCannon_01>();
        foreach (var fireCannon in fireCannons)
        {
            // Hard mode uses the shortest cannon pause and the fastest wall speed, easy the
            // longest and slowest; cannons recompute their delay after the change.
            fireCannon.pauseTime = isMaximumTrapDifficultySet
                                       ? fireCannon.minimumPauseTime
                                       : fireCannon.maximumPauseTime;
            fireCannon.CalculateDelayAndCurrentTime();
        }
        FollowPath[] fireWalls = FindObjectsOfType<FollowPath>();
        foreach (var followPath in fireWalls)
        {
            followPath.Speed = isMaximumTrapDifficultySet ? followPath.maximumSpeed : followPath.minimumSpeed;
        }
    }
}
