/*
 * Drives the in-game HUD from shared game state: each frame Update pulls ink, combo timing,
 * health-bar timer, input device and build flags from GameData, ComboSystem and GameOptions and
 * writes them into the cached UI elements. Gameplay code calls the public methods to show or hide
 * combo, multi-kill, challenge and boss-victory panels. Those methods share flags with Update,
 * such as comboBreakActive and multiKillUiActiveTime, so the order of calls matters. Awake caches
 * child components and needs GameMaster.gm already set, and Start needs GameData, so Update
 * assumes both have run.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;

public class InGameUI: MonoBehaviour
{
    /// <summary>
    /// While true, Update shakes the HUD at intensity 4 on every frame.
    /// </summary>
    public bool shake;
    public bool showFPS;
    public Text fpsText;
    /// <summary>
    /// Durations of the last 60 frames in seconds, oldest first; countFPS averages them.
    /// </summary>
    private float[] lastFrames = new float[60];
    private const int NumFramesForFPS = 60;

    private GameData gameData;
    //Combo
    [Header("Combo")]
    public GameObject comboGui;
    private Text comboText;
    private Image comboBar;
    private ComboSystem comboSystem;
    private Transform xTextTransform;
    /// <summary>
    /// True when no combo is on screen. ShowComboGui clears it and HideComboGui sets it again, so
    /// the combo-break popup appears only once per combo.
    /// </summary>
    private bool comboBreakActive = true;
    /// <summary>
    /// True while the "new record" banner is shown for the current combo, so it is triggered once
    /// and hidden once.
    /// </summary>
    private bool comboRecordActive = false;
    public GameObject comboBest;
    public GameObject comboBreak;
    private Text comboBreakCount;
    private Text comboBreakComment;
    public List<GameObject> comboShieldsList = new List<GameObject>();

    //Grenades
    [Header("Grenades")]
    public Text grenadesCount;
    public Image grenadesCooldown;
    public Image grenadeIcon;
    public Text grenadeHintText;
    public GameObject grenadeAdd;

    //SuperPower
    [Header("SuperPower")]
    public Text superPowerCount;
    public Image superPowerTypeIcon;
    public Image superPowerCooldown;
    public Image superPowerLevelProgres;
    public GameObject superPowerLevelNumber;
    public Text superPowerHintText;
    public GameObject superPowerAdd;
    public GameObject superPowerGuiPopUp;

    //UpperUI
    [Header("UpperUI")]
    public List<GameObject> potionInterfaceGameObjects;
    public HealthBar healthBar;
    public GameObject armorShield;
    [HideInInspector]
    public Text armorCountText;
    public GameObject bossHealthBar;
    public Text scoreText;
    /// <summary>
    /// Ink value shown in the score text. It trails gameData.ink upward smoothly and drops at once.
    /// </summary>
    private float setInkAmount;

    //MultiKill
    public GameObject multiKillUi;
    /// <summary>
    /// Set by ActiveMultiKillUi. While it is set, Update counts multiKillUiActiveTime down.
    /// </summary>
    public bool multiKillUiActive = false;
    /// <summary>
    /// Seconds left before the multi-kill panel hides. It starts at 0, so the panel is hidden from
    /// the first frame.
    /// </summary>
    public float multiKillUiActiveTime = 0;

    //LowerUI
    [Header("LowerUI")]
    public GameObject bossVictoryGui;
    public GameObject legendsGui;

    //Cutscenes
    public GameObject openNextPageCutscene;
    public GameObject endWorldCutscene;
    public GameObject itemUseCutscene;

    /// <summary>
    /// Caches combo text and bar references and starts with the potion widgets and the boss health
    /// bar hidden. comboBar is found under this object's hierarchy, not under comboGui.
    /// </summary>
    void Awake()
    {
        //Combo
        comboSystem = GameMaster.gm.comboSystem;
        comboText = comboGui.GetComponentInChildren<Text>();
        xTextTransform = comboGui.transform.FindInHierarchy("x").transform;
        comboBar = transform.FindInHierarchy("comboBar").GetComponent<Image>();
        comboBreakCount = comboBreak.transform.FindChild("comboCount").GetComponent<Text>();
        comboBreakComment = comboBreak.transform.FindChild("comboGrade_01").GetComponent<Text>();

        //Potions
        foreach (var potion in potionInterfaceGameObjects)
        {
            potion.GetComponentInChildren<Animator>().SetBool("Visible", false);
        }

        //Shields
        armorCountText = armorShield.GetComponentInChildren<Text>();

        //Boss
        bossHealthBar.SetActive(false);
    }

    // Use this for initialization
    void Start()
    {
        gameData = GameData.FindInstance();
        // Restores the health bar from session data so health carries over between scenes.
        GameMaster.gm.inGameUi.healthBar.UpdateHealth(gameData.sessionData.playerData.Health, gameData.sessionData.playerData.MaxHealth);
        // Update copies this timer back into session data each frame, so it persists as well.
        healthBar.healthBarTimer = gameData.sessionData.playerData.healthBarTimer;
        bossVictoryGui.GetComponentInChildren<Text>().text = LanguageManager.Instance.GetTextValue("Victory");
    }

    // Update is called once per frame
    void Update()
    {
        //UpperUi
        if (gameData.ink < setInkAmount)
        {
            setInkAmount = gameData.ink;
        }
        else
        {
            setInkAmount = Mathf.Lerp(setInkAmount, gameData.ink, Time.deltaTime * 2f);
        }
        scoreText.text = Mathf.RoundToInt(setInkAmount).ToString();

        //Combo
        comboBar.fillAmount = comboSystem.actualTime / ((comboSystem.isExtendedComboTime ? comboSystem.extendedTime : comboSystem.comboTime) + (comboSystem.isMultiKillCombo ? comboSystem.multiKillComboTime : 0f));
        // Red for a multi-kill combo wins over yellow for extended time; otherwise the bar is
        // white.
        comboBar.GetComponent<Image>().color = comboSystem.isMultiKillCombo ? new Color(1f, 0f, 0f) :
            comboSystem.isExtendedComboTime ? new Color(1f, 1f, 0f) : new Color(1f, 1f, 1f);

        // The "x" and number offsets move with the digit count: one digit, two digits (over 9) and
        // three or more (over 99). The later checks override the earlier positions.
        if (comboSystem.actualCombo >= 1)
        {
            comboText.text = comboSystem.actualCombo.ToString();
            comboText.transform.localPosition = new Vector3(135.6f, comboText.transform.localPosition.y, comboText.transform.localPosition.z);
            xTextTransform.localPosition = new Vector3(90.8f, xTextTransform.transform.localPosition.y, xTextTransform.transform.localPosition.z);

            if (comboSystem.actualCombo > 9)
            {
                xTextTransform.localPosition = new Vector3(78.7f, xTextTransform.transform.localPosition.y, xTextTransform.transform.localPosition.z);
            }
            if (comboSystem.actualCombo > 99)
            {
                xTextTransform.localPosition = new Vector3(72f, xTextTransform.transform.localPosition.y, xTextTransform.transform.localPosition.z);
                comboText.transform.localPosition = new Vector3(144f, comboText.transform.localPosition.y, comboText.transform.localPosition.z);
            }
        }

        //Healthbar
        gameData.sessionData.playerData.healthBarTimer = healthBar.healthBarTimer;

        //MultiKill
        if (multiKillUiActive)
        {
            multiKillUiActiveTime -= Time.deltaTime;
        }
        // Also true while the panel is idle, so the hide is sent every frame when nothing is
        // shown.
        if (multiKillUiActiveTime <= 0)
        {
            multiKillUiActive = false;
            multiKillUi.GetComponentInChildren<Animator>().SetBool("Visible", false);
        }

        //Changes when is Xbox
        grenadeHintText.text = GameOptions.FindInstance().isUsingPad ? "LB" : "Q";
        superPowerHintText.text = GameOptions.FindInstance().isUsingPad ? "X" : "E";
        //Changes when is trailer
        if (GameData.FindInstance().BuildVersion.isTrailerBuild)
        {
            grenadeHintText.text = string.Empty;
            superPowerHintText.text = string.Empty;
            grenadeHintText.transform.parent.FindChild("HintKey_Circle").gameObject.SetActive(false);
            superPowerHintText.transform.parent.FindChild("HintKey_Circle").gameObject.SetActive(false);
            grenadeHintText.transform.parent.parent.FindChild("Add").gameObject.SetActive(false);
            superPowerHintText.transform.parent.parent.FindChild("Add").gameObject.SetActive(false);
            transform.FindChild("BossHealthBar").FindInHierarchy("Name").gameObject.SetActive(false);
            transform.FindChild("ComboBest").gameObject.SetActive(false);
        }

        if (shake)
        {
            GuiShake(4f);
        }

        var fps = countFPS(Time.deltaTime);
        // The counter shows only in dev-type builds, off console, and only while the average drops
        // below 60. In the first frames the array is mostly zeros, so the average is very high and
        // stays hidden.
        if (showFPS && !gameData.BuildVersion.isExpoBuild && !gameData.BuildVersion.isTrailerBuild && !gameData.BuildVersion.isStandaloneBuild && !Application.isConsolePlatform && fps < 60)
        {
            fpsText.transform.parent.parent.gameObject.SetActive(true);
            fpsText.text = "FPS: " + Mathf.RoundToInt(fps);
        }
        else
        {
            fpsText.transform.parent.parent.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Shifts the window one slot left while summing it with the new frame, then stores the new
    /// frame last and returns 60 divided by the total time. Example: sixty frames of 1/30 s sum to
    /// 2 s, giving 30. A zero sum is treated as 1 and returns 60.
    /// </summary>
    float countFPS(float thisFrameTime)
    {
        float sum = thisFrameTime;
        for (int i = 1; i < NumFramesForFPS; i++)
        {
            lastFrames[i - 1] = lastFrames[i];
            sum += lastFrames[i];
        }
        lastFrames[NumFramesForFPS - 1] = thisFrameTime;
        if (sum == 0)
        {
            sum = 1;
        }
        return NumFramesForFPS / sum;
    }

    #region Combo
    /// <summary>
    /// The record banner triggers only once per combo, when the combo first passes the saved
    /// MaxCombo stat.
    /// </summary>
    public void ShowComboGui()
    {
        comboGui.transform.FindChild("Base").GetComponent<Animator>().SetBool("Visible", true);
        if (comboSystem.actualCombo > gameData.heroStats.statsValues[(int)HeroStats.StatsNames.MaxCombo] && !comboRecordActive)
        {
            comboBest.GetComponentInChildren<Text>().text = LanguageManager.Instance.GetTextValue("Combo.NewRecord");
            comboBest.GetComponent<Animator>().SetTrigger("Show");
            comboRecordActive = true;
        }
        comboBreakActive = false;
    }
    /// <summary>
    /// Closes the record banner and, if a combo was shown since the last break, fills the break
    /// popup with the count and a grade. The grades are over 50 Awesome, 41–50 Amazing, 26–40
    /// Fantastic, 11–25 Great, 6–10 Good, and none otherwise. Example: 30 gives Fantastic.
    /// </summary>
    public void HideComboGui()
    {
        LanguageManager lm = LanguageManager.Instance;
        if (comboRecordActive)
        {
            comboBest.GetComponent<Animator>().SetTrigger("Hide");
            comboRecordActive = false;
        }
        if (!comboBreakActive)
        {
            comboBreakCount.text = comboSystem.actualCombo.ToString();
            if (comboSystem.actualCombo > 50)
            {
                comboBreakComment.text = lm.GetTextValue("Combo.Awesome") + "!";
            }
            else if (comboSystem.actualCombo > 40)
            {
                comboBreakComment.text = lm.GetTextValue("Combo.Amazing") + "!";
            }
            else if (comboSystem.actualCombo > 25)
            {
                comboBreakComment.text = lm.GetTextValue("Combo.Fantastic") + "!";
            }
            else if (comboSystem.actualCombo > 10)
            {
                comboBreakComment.text = lm.GetTextValue("Combo.Great") + "!";
            }
            else if (comboSystem.actualCombo > 5)
            {
                comboBreakComment.text = lm.GetTextValue("Combo.Good") + "!";
            }
            else
            {
                comboBreakComment.text = string.Empty;
            }
            comboBreak.GetComponent<Animator>().SetTrigger("Show");
        }
        comboBreakActive = true;
        comboGui.transform.FindChild("Base").GetComponent<Animator>().SetBool("Visible", false);
    }
    #endregion

    #region Boss
    /// <summary>
    /// Changes only CanvasGroup alpha, so the objects stay active and their animators keep running.
    /// It reads potionInterfaceGameObjects[0], so that list must not be empty.
    /// </summary>
    public void HideGuiElementsInScreenCenter()
    {
        potionInterfaceGameObjects[0].transform.parent.GetComponent<CanvasGroup>().alpha = 0;
        comboGui.GetComponent<CanvasGroup>().alpha = 0;
        comboBest.GetComponent<CanvasGroup>().alpha = 0;
        comboBreak.GetComponent<CanvasGroup>().alpha = 0;
        legendsGui.GetComponent<CanvasGroup>().alpha = 0;
        bossVictoryGui.GetComponent<CanvasGroup>().alpha = 0;
        bossHealthBar.GetComponent<CanvasGroup>().alpha = 0;
    }

    public void ShowGuiElementsInScreenCenter()
    {
        potionInterfaceGameObjects[0].transform.parent.GetComponent<CanvasGroup>().alpha = 1;
        comboGui.GetComponent<CanvasGroup>().alpha = 1;
        comboBest.GetComponent<CanvasGroup>().alpha = 1;
        comboBreak.GetComponent<CanvasGroup>().alpha = 1;
        legendsGui.GetComponent<CanvasGroup>().alpha = 1;
        bossVictoryGui.GetComponent<CanvasGroup>().alpha = 1;
        bossHealthBar.GetComponent<CanvasGroup>().alpha = 1;
    }
    #endregion

    #region Challenge
    /// <summary>
    /// A coroutine: it has to be started with StartCoroutine. It fills the title and text from the
    /// "Challenge.&lt;name&gt;" and "Challenge.&lt;name&gt;.Description" localization keys and
    /// shows the panel for 9 seconds.
    /// </summary>
    public IEnumerator ChallengeComplete(GameData.Challenge challenge)
    {
        var languageManager = LanguageManager.Instance;
        legendsGui.transform.FindInHierarchy("Title").GetComponent<Text>().text = languageManager.GetTextValue("Challenge." + challenge.name);
        legendsGui.transform.FindInHierarchy("Txt").GetComponent<Text>().text = languageManager.GetTextValue("Challenge." + challenge.name + ".Description");
        legendsGui.GetComponentInChildren<Animator>().SetBool("Visible", true);
        yield return new WaitForSeconds(9f);
        legendsGui.GetComponentInChildren<Animator>().SetBool("Visible", false);
    }
    #endregion

    #region MultiKill
    /// <summary>
    /// Shows the panel and gives it 1 second before Update hides it.
    /// </summary>
    public void ActiveMultiKillUi(int killedEnemies)
    {
        multiKillUiActive = true;
        LanguageManager languageManager = LanguageManager.Instance;
        multiKillUi.transform.FindInHierarchy("MultiKillCount").GetComponent<Text>().text = killedEnemies.ToString();
        multiKillUi.GetComponentInChildren<Animator>().SetBool("Visible", true);
        multiKillUiActiveTime = 1;
    }
    /// <summary>
    /// Changes the boss's ink reward before the delay. A flawless victory doubles it first, then a
    /// challenged fight scales it by challengeBonusInk and rounds. Example: 100 flawless with bonus
    /// 1.5 gives 200, then 300. Health collectibles also spawn before the wait.
    /// </summary>
    public IEnumerator DelayedVictoryUI(float delayTime, GameObject bossGameObject)
    {
        var flawless = bossGameObject.GetComponent<BossStateMachine>().flawlessVictory;
        var hasBeenChallenged = bossGameObject.GetComponent<BossStateMachine>().hasBeenChallenged;
        if (flawless)
        {
            bossGameObject.GetComponent<SpawnCollectiblesOnDestroy>().enemyBaseInk = bossGameObject.GetComponent<SpawnCollectiblesOnDestroy>().enemyBaseInk * 2;
        }

        if (hasBeenChallenged)
        {
            bossGameObject.GetComponent<SpawnCollectiblesOnDestroy>().enemyBaseInk =
                Mathf.RoundToInt(bossGameObject.GetComponent<SpawnCollectiblesOnDestroy>().enemyBaseInk *
                                 bossGameObject.GetComponent<BossStateMachine>().bossUI.GetComponent<BossUI>().challengeBonusInk);
            for (int i = 0;
             i < bossGameObject.GetComponent<BossStateMachine>().bossUI.GetComponent<BossUI>().challengeHealtBubblesCount;
             i++)
            {
                bossGameObject.GetComponent<SpawnCollectiblesOnDestroy>().InstantiateCollectible(bossGameObject.GetComponent<SpawnCollectiblesOnDestroy>().healthCollectible);
            }
        }

        yield return new WaitForSeconds(delayTime);
        GameplayTools.DisplayBossVictoryUI(flawless, hasBeenChallenged);
    }

    /// <summary>
    /// Replays the update animation and restarts the 1-second timer. It does not set
    /// multiKillUiActive, so the countdown runs only if ActiveMultiKillUi set it earlier.
    /// </summary>
    public void RefreshMultiKillUi(int killedEnemies)
    {
        multiKillUi.GetComponentInChildren<Animator>().SetTrigger("Update");
        multiKillUi.transform.FindInHierarchy("MultiKillCount").GetComponent<Text>().text = killedEnemies.ToString();
        multiKillUiActiveTime = 1;
    }
    #endregion MultiKill

    public void SuperPowerGui(PlatformerCharacter2D.Powers superPower)
    {
        // The enum value indexes the player's superPowerIcons array directly.
        superPowerTypeIcon.sprite = GameData.FindInstance().sessionData.player.superPowerIcons[(int)superPower];
    }

    public void ResetInGameUI()
    {
        // Clearing to true means a following HideComboGui will not show a break popup for a combo
        // that was never displayed.
        comboBreakActive = true;
        superPowerLevelNumber.GetComponent<ChooseAppearance>().SetAppearance(0);
        bossHealthBar.SetActive(false);
    }

    public void CopyInkAmount()
    {
        // Snaps the shown ink to the real value, skipping the eased count in Update.
        setInkAmount = GameData.FindInstance().ink;
    }

    #region UiSpecialAnimations

    public void NextPageCutscene()
    {
        EnableGameObjectWithUIAnimation(openNextPageCutscene, true);
    }

    public void UseItem()
    {
        EnableGameObjectWithUIAnimation(itemUseCutscene, true);
    }
    #endregion

    public void EnableGameObjectWithUIAnimation(GameObject gameObject, bool pause)
    {
        gameObject.SetActive(true);
        if (pause)
        {
            GameMaster.gm.Pause(itemUseCutscene);
        }
        GameplayTools.InGameUI(false, false, false);
    }

    public void GuiShake(float intesity)
    {
        // Shakes the root, the health bar and the score container, each through its own
        // CameraShake component.
        gameObject.GetComponent<CameraShake>().DoShake(intesity);
        healthBar.GetComponent<CameraShake>().DoShake(intesity);
        scoreText.transform.parent.parent.GetComponent<CameraShake>().DoShake(intesity);
    }
}
