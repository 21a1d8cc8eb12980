/*
 * Holds player options and input state that persist across scenes: crosshair settings, hit-number
 * display, sound and quality values, and whether a gamepad is in use. Each frame it checks the
 * Pause button and updates isUsingPad. It also opens the pause menu when the application loses
 * focus or is paused outside the editor, but only when canOpenPauseMenu finds no blocking UI.
 * Crosshair settings are read from and written to the player's crosshair in the session data, so a
 * player must exist when those methods run.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class GameOptions : MonoBehaviour
{
    private static GameOptions instance;
    public bool canOpenPauseMenu
    {
        get
        {
            // True only when the MainMenu exists (searched including inactive objects) and shows
            // no panel, none of the listed panels is active under UIRoot (the calls without true
            // only find active objects), the world map canvas is off, the player is alive and the
            // next-page cutscene is not showing.
            bool canOpen = UIRoot.Get.transform.GetComponentInChildren<MainMenu>(true) && UIRoot.Get.transform.GetComponentInChildren<MainMenu>(true).GetActualPanel() == MainMenu.Panel.None &&
                            !UIRoot.Get.transform.GetComponentInChildren<GameOverPanel>() && !UIRoot.Get.transform.GetComponentInChildren<PackageUI>() && !UIRoot.Get.transform.GetComponentInChildren<ShopUI>()
                            && !UIRoot.Get.transform.GetComponentInChildren<GoldenPackageUI>() && !World.FindInstance().worldMap.canvas.enabled && !UIRoot.Get.transform.GetComponentInChildren<BossUI>()
                            && !UIRoot.Get.transform.GetComponentInChildren<CheatItemsPanel>() && !GameData.FindInstance().sessionData.player.isDead && !GameMaster.gm.inGameUi.openNextPageCutscene.activeInHierarchy;
            return canOpen;
        }
    }
    public int crosshairType;
    public int choosenCrosshairSize;
    public Color chosenCrosshairColor;

    public bool isUsingPad;
    private bool wasPadInput;
    public bool toogleHitNumber = true;
    /// <summary>
    /// Indexed by choosenCrosshairSize: 0 is 0.5, 1 is 0.3 and 2 is 0.7, so the index must stay
    /// between 0 and 2.
    /// </summary>
    public float[] sizeOfCrosshair = new float[3] { 0.5f, 0.3f, 0.7f };
    public int visualQuality = 1;
    public float userSoundModifier = 1.0f;
    

    private void Awake()
    {
        // Trailer builds start with hit numbers turned off.
        if (GameData.FindInstance().BuildVersion.isTrailerBuild)
        {
            toogleHitNumber = false;
        }
    }

    private void Start()
    {
        DontDestroyOnLoad(gameObject);
        // Needs the player's crosshair to exist when Start runs, since the colour is copied from
        // it.
        chosenCrosshairColor = GetCrosshairColor();
    }

    private string sequence = string.Empty;

    private void Update()
    {
        if (Input.GetButtonDown("Pause"))
        {
            PauseGame();
        }
        CheckUsedController();
    }

    public void OnApplicationFocus(bool hasFocus)
    {
        if (!hasFocus)
        {
            // Losing focus opens the pause menu only in builds, so the editor does not pause
            // whenever another window is clicked.
            if (!Application.isEditor)
            {
                PauseGame();
            }
        }
    }

    public void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus)
        {
            if (!Application.isEditor)
            {
                PauseGame();
            }
        }
    }

    private void PauseGame()
    {
        if (canOpenPauseMenu)
        {
            // The menu object is activated before GoToPanel, so the panel switch runs on an active
            // menu.
            UIRoot.Get.transform.GetComponentInChildren<MainMenu>(true).gameObject.SetActive(true);
            UIRoot.Get.transform.GetComponentInChildren<MainMenu>(true).GoToPanel(MainMenu.Panel.Pause);
        }
    }

    /// <summary>
    /// Mouse buttons, Space or Return switch to keyboard and mouse, while pad input switches to pad
    /// only on the frame it begins, so a stick held since before a mouse click does not flip the
    /// state back. When both happen in one frame, pad wins because it is checked last.
    /// </summary>
    public void CheckUsedController()
    {
        if (Input.GetMouseButton(0) || Input.GetMouseButton(1) || Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Return))
        {
            isUsingPad = false;
        }
        bool isPadInput = Input.GetAxis("AimX") != 0.0f || Input.GetAxis("AimY") != 0.0f || Input.GetAxis("PadMoveX") != 0.0f || Input.GetAxis("PadMoveY") != 0.0f || Input.GetButtonDown("PadAccept");
        if (isPadInput && !wasPadInput)
        {
            isUsingPad = true;
        }
        wasPadInput = isPadInput;
    }



    public static GameOptions FindInstance()
    {
        // Caches the first GameOptions found; Unity's null check on a destroyed object makes it
        // search again.
        if (!instance)
        {
            instance = FindObjectOfType<GameOptions>();
        }
        return instance;
    }

    /// <summary>
    /// Applies the stored type, size index and colour to the player's crosshair, then calls
    /// OnValidate to refresh it.
    /// </summary>
    public void SetCrosshairType()
    {
        Crosshair crosshairFromPlayer = GameData.FindInstance().sessionData.player.crosshair;
        crosshairFromPlayer.crosshairType = (Crosshair.CrosshairType)crosshairType;
        crosshairFromPlayer.transform.localScale = new Vector3(sizeOfCrosshair[choosenCrosshairSize], sizeOfCrosshair[choosenCrosshairSize], sizeOfCrosshair[choosenCrosshairSize]);
        crosshairFromPlayer.crosshairColor = chosenCrosshairColor;
        crosshairFromPlayer.OnValidate();
    }

    public void SetCrosshairType(int type, string size, float colorR, float colorG, float colorB)
    {
        Crosshair crosshairFromPlayer = GameData.FindInstance().sessionData.player.crosshair;
        // The type number is 1-based here and in GetCrosshairTypeAsNumber, so passing 1 selects
        // enum value 0.
        crosshairFromPlayer.crosshairType = (Crosshair.CrosshairType)(type - 1);
        crosshairFromPlayer.transform.localScale = new Vector3(SetCrosshairSize(size), SetCrosshairSize(size), SetCrosshairSize(size));
        crosshairFromPlayer.crosshairColor = new Color(colorR, colorG, colorB);
        crosshairFromPlayer.OnValidate();
    }

    public float SetCrosshairSize(string size)
    {
        // Unknown strings fall back to the small size of 0.3.
        if (size == "Crosshair.Big")
        {
            return 0.7f;
        }
        if (size == "Crosshair.Medium")
        {
            return 0.5f;
        }
        return 0.3f;
    }

    public int GetCrosshairTypeAsNumber()
    {
        return (int)(GameData.FindInstance().sessionData.player.crosshair.crosshairType) + 1;
    }

    public bool GetHitNumberToogle()
    {
        return toogleHitNumber;
    }

    public string GetCrosshairSize()
    {
        float size = GameData.FindInstance().sessionData.player.crosshair.transform.localScale.x;
        // Inverse of SetCrosshairSize: 0.7 or more is Big, exactly 0.5 is Medium, and every other
        // scale, including 0.3, is Small.
        if (size >= 0.7f)
        {
            return "Crosshair.Big";
        }
        if (size == 0.5f)
        {
            return "Crosshair.Medium";
        }
        return "Crosshair.Small";
    }

    public Color GetCrosshairColor()
    {
        return GameData.FindInstance().sessionData.player.crosshair.crosshairColor;
    }

    public static void SetResolution(int iResolution)
    {
        Resolution[] resolutions = Screen.resolutions;
        // The index must be valid for Screen.resolutions; the current fullscreen state is kept.
        Screen.SetResolution(resolutions[iResolution].width, resolutions[iResolution].height, Screen.fullScreen);
    }

    public static int GetActualResolutionNumber()
    {
        Resolution[] resolutions = Screen.resolutions;
        for (int i = 0; i < resolutions.Length; i++)
        {
            if (Screen.currentResolution.Equals(resolutions[i]))
            {
                return i;
            }
        }
        // When the current resolution matches no listed entry, index 0 is returned.
        return 0;
    }
}
