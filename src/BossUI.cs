/*
 * Shows a boss introduction window. On enable it labels the Continue button, hides the in-game UI,
 * plays the Show animation, sets the titles and pauses the game. DisplayBoss then fills in the
 * boss image, name, comment and the hero's win and loss counts. Update pauses again once after
 * each DisplayBoss call, and closes the window on Submit or Cancel, which unpauses and restores
 * the in-game UI. ChallengeBoss raises the health of the scene's boss, and of any shaman totems,
 * the first time that boss is challenged.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;

public class BossUI : MonoBehaviour {

    public List<Text> windowTitle;
    public Text comicCommentText;
    public UIButtons buttons;
    public Image bossImage;
    public Text bossName;
    public Text playerWinStat;
    public Text playerLoseStat;

    /// <summary>
    /// When false, the next Update pauses the game with this window as the pause owner and then
    /// sets it back to true.
    /// </summary>
    protected bool wasPaused = false;

    public bool canChallengeBoss = false;
    public float challengeHealthModifier = 2.5f;
    public float challengeHealthFactorModifier = 1.5f;
    public float challengeRageFactorModifier = 1.5f;
    public float challengeBonusInk = 1.5f;
    public int challengeHealtBubblesCount = 5;

    protected virtual void OnEnable()
    {
        buttons.SetSideButton(buttons.RightButtons[0], "Continue", 0);
        GameplayTools.InGameUI(false, false, false);
 
        GetComponent<Animator>().SetTrigger("Show");

        if (windowTitle.Count > 0)
        {
            foreach (Text text in windowTitle)
            {
                text.text = LanguageManager.Instance.GetTextValue("BossFight.Title");
            }
        }

        // Pauses only when time is still running, so a game that is already stopped is not paused
        // a second time.
        if(Time.timeScale != 0) GameMaster.gm.Pause(gameObject);
    }

    void OnDisable()
    {
        buttons.DeactivateAllButtons();
    }
	
	void Start () {

	}

    public virtual void DisplayBoss(DamageInfo boss, Sprite interfaceImage, string name)
    {
        bossImage.overrideSprite = interfaceImage;
        bossName.text = LanguageManager.Instance.GetTextValue("BossFight.Name." + name);
        comicCommentText.text = LanguageManager.Instance.GetTextValue("BossFight.ComicComment." + name);

        // The boss's damage source, cast to int, indexes the per-boss win and loss counters.
        playerWinStat.text = GameData.FindInstance().heroStats.winCount[(int)boss.source].ToString();
        playerLoseStat.text = GameData.FindInstance().heroStats.lossCount[(int)boss.source].ToString();

        // Unlock the boss challenge
        if (GameData.FindInstance().heroStats.winCount[(int)boss.source] > 0 && Application.isEditor)
        {
            // The Taunt button and challenging are unlocked only in the editor, and only after the
            // hero has beaten this boss at least once.
            buttons.SetSideButton(buttons.RightButtons[1], "Taunt", 3, "R");
            buttons.RightButtons[1].GetComponent<Button>().onClick.AddListener(()=>ChallengeBoss(true));
            canChallengeBoss = true;
        }

        wasPaused = false;
    }

    protected virtual void Update ()
    {
        if(!wasPaused)
        {
            GameMaster.gm.Pause(gameObject);
            wasPaused = true;
        }

        if (Input.GetButtonDown("Submit") || Input.GetButtonDown("Cancel"))
        {
            ReturnToGame();
        }
        if(Input.GetButtonDown("MenuAdditionalAction") && canChallengeBoss)
        {
            ChallengeBoss(true);
        }
	}

    protected virtual void ReturnToGame()
    {
        GameMaster.gm.UnPause();
        GameplayTools.InGameUI(true, true, true);
        gameObject.SetActive(false);
    }

    // Called when the boss challenge button is pressed.
    public void ChallengeBoss(bool returnToGame)
    {
        // Get the current boss
        BossStateMachine bossStateMachine = CommonTools.FindObjectOfTypeInScene<BossStateMachine>();
        
        // Apply difficulty modifiers
        if(!bossStateMachine.hasBeenChallenged)
        {
            // For example, with a modifier of 2.5, health 100 becomes 250. The int cast drops any
            // fraction, and initialHealth is then set to match, so the raised value counts as full
            // health.
            bossStateMachine.damageableObject.Health = (int)(bossStateMachine.damageableObject.Health * challengeHealthModifier);

            bossStateMachine.damageableObject.initialHealth = bossStateMachine.damageableObject.Health;

            if (bossStateMachine is BossShamanGreenStateMachine || bossStateMachine is BossShamanRedStateMachine)
            {
                List<ShamansTotem> totems = new List<ShamansTotem>(CommonTools.FindObjectsOfTypeInScene<ShamansTotem>(false));
                foreach (ShamansTotem totem in totems)
                {
                    totem.damageableObject.Health = (int)(totem.damageableObject.Health * challengeHealthModifier);

                    totem.damageableObject.initialHealth = totem.damageableObject.Health;
                }

            }
        }

        // Set after the modifiers so that later challenges of the same boss do not multiply its
        // health again.
        bossStateMachine.hasBeenChallenged = true;

        if (returnToGame) ReturnToGame();
    }
}
