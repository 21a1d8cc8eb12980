/*
 * Runs the game-over screen. On activation it pauses play and shows the session's stats with
 * personal-best highlights. It also localizes the labels, shows the killer's portrait and a
 * decapitated puppet of the player, and may lock the play and quit buttons behind a tutorial
 * prompt. Each frame it animates the hero-level bar, first draining GameData.ink into level-ups
 * while enough remains, then counting the bar up to the leftover ink. The button handlers settle
 * any pending level-ups at once before cleaning the game and leaving. OnEnable must reset the ink
 * counters and flag that UpdateLevelUpProgress reads, and OnDisable undoes the pause and removes
 * the puppet.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using UnityEngine.SceneManagement;
using SmartLocalization;
public class GameOverPanel : MonoBehaviour
{
    public List<Text> statsTextList;
    /// <summary>
    /// Label keys in the order DisplaySessionStats uses for statsTextList and personalBestList;
    /// FillTextFields indexes this by statsTextList.Count, so that list may hold at most five
    /// entries.
    /// </summary>
    string[] statsNames;
    public Text enemiesKilledValue;
    public Text maxComboValue;
    public Text inkColletedValue;
    public Text inkVanishedValues;
    public Text dpsValue;

    public Button playButton;
    public Button quitButton;

    public Text playButtonText;
    public Text upgradeButtonText;
    public Text quitButtonText;

    public Text titleText;
    public Text titleTextShadow;
    public Text deathComment;

    /// <summary>
    /// Pairs a damage source with the portrait shown when that source killed the player.
    /// </summary>
    [Serializable]
    public struct EnemyImageInfo
    {
        public DamageSource source;
        public Sprite image;
    }

    LanguageManager languageManager;

    public Image enemyPic;
    public List<EnemyImageInfo> possibleEnemiesImages;
    DamageInfo playerKiller;
    GameObject puppet;

    public Text heroLevelText;
    public Text heroLevelValue;
    public Text skillPointsText;
    public Text skillPointsValue;
    public Text inkValueText;
    public Image heroLevelProgressBar;

    /// <summary>
    /// Ink moved per frame by the bar animation, never below 1.
    /// </summary>
    float inkPerFrame;
    /// <summary>
    /// Float copy of GameData.ink during draining, so fractional per-frame amounts build up before
    /// being rounded back into the integer ink.
    /// </summary>
    float actualInkValue;
    /// <summary>
    /// Amount shown as filled in the bar against the current level's cost; it starts at the
    /// session-start ink.
    /// </summary>
    int inkProgressIndicator;
    /// <summary>
    /// Session-start ink that the bar already shows but GameData.ink still holds; it is subtracted
    /// at the first level-up and then zeroed.
    /// </summary>
    int initialInk;

    public List<GameObject> personalBestList;

    int iFormTitle = 0;
    GameData gameData;

    /// <summary>
    /// Once set, it stays set until OnEnable clears it, so draining cannot resume in the same
    /// showing, and it ends the loop in InstantlyCalculateAllSkillPoints.
    /// </summary>
    bool notEnoughInkForLevelUp;

	/// <summary>
	/// OnEnable runs before Start on first activation, so OnEnable sets statsNames and gameData
	/// itself rather than relying on this.
	/// </summary>
	void Start ()
    {
        statsNames = new string[5] { "EnemiesKilled", "MaxCombo", "DamagePerSecond", "InkCollected", "InkVanished" };
        iFormTitle = 0;
        gameData = GameData.FindInstance();
    }

    void OnValidate()
    {
        // Pads the list to 68 entries, giving each new one the DamageSource whose value equals its
        // index; existing entries are kept as they are.
        while(possibleEnemiesImages.Count < 68)
        {
            EnemyImageInfo enemyImage = new EnemyImageInfo();
            enemyImage.source = (DamageSource)possibleEnemiesImages.Count;
            possibleEnemiesImages.Add(enemyImage);
        }
    }

	void Update ()
    {
        if (!languageManager)
        {
            languageManager = LanguageManager.Instance;
        }

        UpdateLevelUpProgress();

    }

    void UpdateLevelUpProgress()
    {
        // Drains while stored ink plus the bar, minus ink counted twice, covers the cost. Example:
        // cost 100, session-start ink 30, ink 150 gives 150+30-30 = 150, so draining starts.
        if ((gameData.ink + inkProgressIndicator - initialInk) >= gameData.heroLevelCostList[gameData.playerHeroLevel] && !notEnoughInkForLevelUp)
        {
            // At least one full level cost per second of unscaled time, so the bar fills in about
            // a second whatever the time scale.
            inkPerFrame = Mathf.Max(1, gameData.heroLevelCostList[gameData.playerHeroLevel] * Time.unscaledDeltaTime);
            if (inkPerFrame < actualInkValue)
            {
                actualInkValue -= inkPerFrame;
            }
            else
            {
                actualInkValue = 0;
            }
            int initialInkSnap = GameData.FindInstance().ink;
            GameData.FindInstance().ink = Mathf.RoundToInt(actualInkValue);
            // The bar gains exactly the whole ink removed from GameData this frame after rounding.
            inkProgressIndicator += initialInkSnap - gameData.ink;
            inkValueText.text = inkProgressIndicator + "/" + gameData.heroLevelCostList[gameData.playerHeroLevel];
            heroLevelProgressBar.fillAmount = (float)inkProgressIndicator / (float)gameData.heroLevelCostList[gameData.playerHeroLevel];

            if (inkProgressIndicator >= gameData.heroLevelCostList[gameData.playerHeroLevel])
            {
                // Overshoot past the cost is returned to the stored ink so it isn't lost.
                int additionalInk = inkProgressIndicator - gameData.heroLevelCostList[gameData.playerHeroLevel];
                GameData.FindInstance().ink += additionalInk;
                actualInkValue += additionalInk;
                inkProgressIndicator = 0;

                // Continuing the example: the bar went from 30 to 100 by draining 70 (ink 80), and
                // removing the 30 leaves 50, so exactly 100 was spent.
                GameData.FindInstance().ink -= initialInk;
                actualInkValue -= initialInk;
                initialInk = 0;

                // Cost lookups below now use the next level's entry.
                gameData.playerHeroLevel++;
                gameData.actualSkillPointCounter++;

                heroLevelText.GetComponentInParent<Animator>().SetTrigger("Action");
                skillPointsText.GetComponentInParent<Animator>().SetTrigger("Action");

                heroLevelValue.text = GameData.FindInstance().playerHeroLevel.ToString();
                skillPointsValue.text = GameData.FindInstance().actualSkillPointCounter.ToString();
                inkPerFrame = 0;

            }
        }
        else
        {
            // Level-ups are done; from here the bar counts up from its current value to the
            // leftover ink over about a second, clamped so it never passes GameData.ink.
            notEnoughInkForLevelUp = true;
            if(gameData.ink >= inkProgressIndicator)
            {
                inkPerFrame = Mathf.Max(1, Mathf.RoundToInt(gameData.ink * Time.unscaledDeltaTime));
                inkProgressIndicator += (int)inkPerFrame;
                if(inkProgressIndicator > gameData.ink)
                {
                    inkProgressIndicator = gameData.ink;
                }
                inkValueText.text = Mathf.RoundToInt((float)inkProgressIndicator) + "/" + gameData.heroLevelCostList[gameData.playerHeroLevel];
                heroLevelProgressBar.fillAmount = (float)inkProgressIndicator / (float)gameData.heroLevelCostList[gameData.playerHeroLevel];
            }
        }
    }

    void OnEnable()
    {
        gameData = GameData.FindInstance();

        heroLevelValue.text = gameData.playerHeroLevel.ToString();
        skillPointsValue.text = gameData.actualSkillPointCounter.ToString();
        inkValueText.text = gameData.ink + "/" + gameData.heroLevelCostList[gameData.playerHeroLevel];
        actualInkValue = GameData.FindInstance().ink;
        // The bar starts at the ink held before this session, so the animation shows only what the
        // session added.
        inkProgressIndicator = gameData.sessionData.sessionStartInk;
        initialInk = gameData.sessionData.sessionStartInk;
        notEnoughInkForLevelUp = false;

        iFormTitle++;
        languageManager = LanguageManager.Instance;

        heroLevelText.text = languageManager.GetTextValue("HeroStats.PlayerLevel");
        skillPointsText.text = languageManager.GetTextValue("HeroStats.SkillPoints");

        // Needed here because Start hasn't run yet on first activation, and FillTextFields reads
        // this array.
        statsNames = new string[5] { "EnemiesKilled", "MaxCombo", "DamagePerSecond", "InkCollected", "InkVanished" };
        DisplaySessionStats();
        foreach (GameObject personalBest in personalBestList)
            personalBest.GetComponent<Text>().text = languageManager.GetTextValue("GameOver.PersonalBest");

        GameMaster.gm.Pause(GameObject.Find("UI"));
        GameplayTools.InGameUI(false, false, true);
        playerKiller = GameData.FindInstance().sessionData.player.killer;

        if (playerKiller.source != DamageSource.NotSet)
        {
            // No break: if several entries match, the last one wins, and with no match the image
            // keeps its previous sprite.
            foreach (EnemyImageInfo enemyImage in possibleEnemiesImages)
            {
                if (enemyImage.source == playerKiller.source)
                {
                    enemyPic.overrideSprite = enemyImage.image;
                }
            }
        }

		// The puppet lives while the panel is shown and is destroyed in OnDisable.
		puppet = gameData.sessionData.player.CreatePuppet();
        gameData.sessionData.player.PuppetDecapitation(puppet);
        UnityEngine.Cursor.visible = true;
        FillTextFields();

        bool hasEnoughInkForLevelUp = gameData.ink >= gameData.heroLevelCostList[gameData.playerHeroLevel];

        // True when the HandbookVersion stat is at least 2 or a level-up isn't affordable; the
        // tutorial shows only in the other case.
        bool shouldReadTutorial = GameData.FindInstance().heroStats.statsValues[(int)HeroStats.StatsNames.HandbookVersion] >= 2 || !hasEnoughInkForLevelUp;
        transform.FindChild("Tutorial").gameObject.SetActive(!shouldReadTutorial);

        // When SteamManager isn't initialized and a calendar check passes, players above hero
        // level 8 have a 2-in-10 chance of getting a store page opened.
        if (!SteamManager.Initialized)
        {
            if(DateTime.Today.DayOfYear > 62 || DateTime.Today.Year > 2017) // po 3 marca
            {
               if( UnityEngine.Random.Range(0,10) < 2 && GameData.FindInstance().playerHeroLevel > 8)
                {
                    Application.OpenURL("http://store.steampowered.com/app/465200/");
                }
            }
        }

        #region Blok przycisków
        // While the tutorial shows, play and quit are disabled and their labels dimmed to quarter
        // alpha.
        playButton.interactable = shouldReadTutorial;
        quitButton.interactable = shouldReadTutorial;
        Color ignoreDimmedColor = shouldReadTutorial ? Color.white : new Color(1, 1, 1, 0.25f);
        playButtonText.color = ignoreDimmedColor;
        quitButtonText.color = ignoreDimmedColor;
        #endregion Blok przycisków

        // With skill points or a pending level-up, the first button under the whole panel is
        // highlighted; otherwise the play button.
        StartCoroutine(HighlightButtonNextFrame((gameData.actualSkillPointCounter > 0 || hasEnoughInkForLevelUp) ? gameObject : playButton.gameObject));
    }

    void InstantlyCalculateAllSkillPoints()
    {
        // Each pass moves at least one ink, so all pending level-ups finish within this frame.
        while(notEnoughInkForLevelUp == false)
        {
            UpdateLevelUpProgress();
        }
    }


    IEnumerator HighlightButtonNextFrame(GameObject buttonToHighlightParent)
    {
        // Highlighting waits until the end of the frame, after OnEnable has activated and
        // configured the buttons.
        yield return new WaitForEndOfFrame();
        GameplayTools.HighlightFirstButton(buttonToHighlightParent);
    }


    void OnDisable()
    {
        Destroy(puppet);
        GameMaster.gm.UnPause();
    }

    /// <summary>
    /// Fills each value from the session stats and colors it yellow with its personal-best marker
    /// on a record, or white with the marker hidden. Ink vanished has no record check.
    /// </summary>
    void DisplaySessionStats()
    {
        enemiesKilledValue.text = GameData.FindInstance().sessionData.heroStats.GetEnemiesKilles().ToString();
        if (GameData.FindInstance().BestEnemiesKilled())
        {
            enemiesKilledValue.color = CommonTools.uiYellowColor;
            statsTextList[0].color = CommonTools.uiYellowColor;
            personalBestList[0].SetActive(true);
        }
        else
        {
            enemiesKilledValue.color = Color.white;
            statsTextList[0].color = Color.white;
            personalBestList[0].SetActive(false);
        }

        maxComboValue.text = GameData.FindInstance().sessionData.heroStats.GetMaxCombo().ToString();
        if (GameData.FindInstance().BestCombo())
        {
            maxComboValue.color = CommonTools.uiYellowColor;
            statsTextList[1].color = CommonTools.uiYellowColor;
            personalBestList[1].SetActive(true);
        }
        else
        {
            maxComboValue.color = Color.white;
            statsTextList[1].color = Color.white;
            personalBestList[1].SetActive(false);
        }

        inkColletedValue.text = GameData.FindInstance().sessionData.heroStats.GetInkCollected().ToString();
        if (GameData.FindInstance().BestInkCollected())
        {
            inkColletedValue.color = CommonTools.uiYellowColor;
            personalBestList[3].SetActive(true);
            statsTextList[3].color = CommonTools.uiYellowColor;
        }
        else
        {
            inkColletedValue.color = Color.white;
            personalBestList[3].SetActive(false);
            statsTextList[3].color = Color.white;
        }

        inkVanishedValues.text = GameData.FindInstance().sessionData.heroStats.GetCalculatedVanishedInk().ToString();

        // Damage dealt divided by session time; "#.##" prints up to two decimals and gives an
        // empty string for zero.
        dpsValue.text = (GameData.FindInstance().sessionData.heroStats.statsValues[(int)HeroStats.StatsNames.DamageDealt] / GameData.FindInstance().sessionData.sessionTime).ToString("#.##");
        if (GameData.FindInstance().BestDPS())
        {
            dpsValue.color = CommonTools.uiYellowColor;
            personalBestList[2].SetActive(true);
            statsTextList[2].color = CommonTools.uiYellowColor;
        }
        else
        {
            dpsValue.color = Color.white;
            personalBestList[2].SetActive(false);
            statsTextList[2].color = Color.white;
        }
    }

    void FillTextFields()
    {
        playButtonText.text = languageManager.GetTextValue("GameOver.PlayAgain");
        upgradeButtonText.text = languageManager.GetTextValue("GameOver.Upgrade");
        quitButtonText.text = languageManager.GetTextValue("MainMenu.MainPanel.Quit");

        // OnEnable always increments this before the call, so it is at least 1 here and the title
        // key suffix is drawn at random from 0, 1 or 2.
        if (iFormTitle >= 1)
        { iFormTitle = UnityEngine.Random.Range(0, 3); }

        titleText.text = languageManager.GetTextValue("GameOver.Title" + iFormTitle);
        titleTextShadow.text = languageManager.GetTextValue("GameOver.Title" + iFormTitle);

        deathComment.text = languageManager.GetTextValue("GameOver.Comment");

        for (int i = 0; i < statsTextList.Count; i++)
        {
            statsTextList[i].text = languageManager.GetTextValue("GameOver.StatName." + statsNames[i]);
        }
    }

    public void PlayAgain()
    {
        // Settles level-ups first so ink, level and skill points are final before the game is
        // cleaned.
        InstantlyCalculateAllSkillPoints();
        GameplayTools.CleanGame();
        GameplayTools.StartNewGame();
        this.gameObject.SetActive(false);
    }

    public void UpgradeHero()
    {
        InstantlyCalculateAllSkillPoints();
        GameplayTools.InGameUI(false, false, false);
        GameMaster.gm.UnPause();
        GameplayTools.CleanGame();

        // The true argument finds the menus while inactive; the later lookups without it work only
        // because these objects were just activated.
        UIRoot.Get.transform.GetComponentInChildren<MainMenu>(true).gameObject.SetActive(true);
        UIRoot.Get.transform.GetComponentInChildren<DeskPanel>(true).gameObject.SetActive(true);
        UIRoot.Get.transform.GetComponentInChildren<MainMenu>().SetActualPanel(MainMenu.Panel.Handbook);
        UIRoot.Get.transform.GetComponentInChildren<DeskPanel>().GoToHandbook();
        this.gameObject.SetActive(false);
        SceneManager.LoadScene("MainMenu");
    }

    public void QuitToMenu()
    {
        InstantlyCalculateAllSkillPoints();
        GameplayTools.InGameUI(false, false, false);
        GameMaster.gm.UnPause();
        GameplayTools.CleanGame();

        // Same pattern as UpgradeHero, but opens the main panel instead of the handbook.
        UIRoot.Get.transform.GetComponentInChildren<MainMenu>(true).gameObject.SetActive(true);
        UIRoot.Get.transform.GetComponentInChildren<MainMenu>().GoToMainMenu();
        this.gameObject.SetActive(false);
        SceneManager.LoadScene("MainMenu");
    }
}
