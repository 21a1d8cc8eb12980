/*
 * Runs the handbook's hero skill-upgrade page. It keeps one UI element selected for controller
 * navigation, shows the localized title of the current skill page, refreshes every skill and
 * challenge-lock button, and starts a new run. Skill buttons are collected on first use, inactive
 * ones included, and both the refresh and the dependency search use that list. Downgrading is
 * recursive: each level removed from a parameter first resets the skills that depend on it, then
 * refunds that level's cost.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using SmartLocalization;

public class UpgradeHeroUI : MonoBehaviour
{
    public MainMenu mainMenu;

    private GameData gameData;
    /// <summary>
    /// Filled on first use by SetSkillTreeEffects or GetDependantParameters; passing true includes
    /// buttons on pages that are currently hidden.
    /// </summary>
    private List<SkillboxButton> buttons;
    private List<ChallengeLockButton> challengeLocks;
    [HideInInspector]
    public LanguageManager languageManager;

    public Text description;
    public Text skillName;
    public Text currentInfoText;
    public Text costInfoText;
    private List<Text> progressTexts = new List<Text>();

    public List<GameObject> skillPages;
    /// <summary>
    /// Index into skillPages of the page whose name OnEnable shows, so it must stay within that
    /// list.
    /// </summary>
    [HideInInspector] public int iSkillPage = 0;
    float previousAxisInput;
    public Text pageName;
	/// <summary>
	/// Read and cleared by OnDisable, so HandbookVersion grows by at most one each time the page
	/// closes.
	/// </summary>
	public bool playerUpgradedHero;
	/// <summary>
	/// Last element the EventSystem had selected; Update puts it back whenever the selection is
	/// lost.
	/// </summary>
	public GameObject lastSelectedGameObject;

    private HandbookPanel handbookPanel;

    // Use this for initialization
    void Start()
    {
        languageManager = LanguageManager.Instance;
        gameData = GameData.FindInstance();
        Cursor.visible = true;
        gameData.Store();

        handbookPanel = transform.parent.GetComponentInParent<HandbookPanel>();
    }

    void OnEnable()
    {
        // Unity calls OnEnable before Start, so on the first enable the manager has not been
        // fetched yet; it is also fetched again if the singleton is gone.
        if (!languageManager || !LanguageManager.HasInstance)
        {
            languageManager = LanguageManager.Instance;
        }
        pageName.text = languageManager.GetTextValue("MainMenu.Handbook.Skills." + skillPages[iSkillPage].name);
    }

    void OnDisable()
    {
        if (playerUpgradedHero)
        {
            HeroStats.IncrementStat(HeroStats.StatsNames.HandbookVersion, 1);
            playerUpgradedHero = false;
        }
        mainMenu.buttons.DeactivateButton(mainMenu.buttons.RightButtons[1]);
		// Resetting the remembered selection makes the page reopen on its first skill button.
		lastSelectedGameObject = handbookPanel.firstSkillButton;
        EventSystem.current.SetSelectedGameObject(null);
    }

    void Update()
    {
        mainMenu.DisplayScore();

        // Keeps an element selected at all times, so navigation never ends up with nothing
        // focused.
        if (EventSystem.current.currentSelectedGameObject == null)
        {
            EventSystem.current.SetSelectedGameObject(lastSelectedGameObject);
        }
        else
        {
            lastSelectedGameObject = EventSystem.current.currentSelectedGameObject;
        }
    }

    public void SetSkillTreeEffects()
    {
        if (buttons == null)
        {
            buttons = new List<SkillboxButton>(GetComponentsInChildren<SkillboxButton>(true));
        }

        foreach (SkillboxButton button in buttons)
        {
            button.Initialize();
            button.RefreshButton();
        }

        if (challengeLocks == null)
        {
            challengeLocks = new List<ChallengeLockButton>(GetComponentsInChildren<ChallengeLockButton>(true));
        }
        
        foreach (ChallengeLockButton challengeLock in challengeLocks)
        {
            challengeLock.RefreshChallengeLock();
        }
    }

    public void ChangeSuperpower1()
    {
        // Passes the player's superpower changer a reference to the first character's power field,
        // so that field itself can be replaced; ChangeSuperpower2 does the same for power2.
        GameData.FindInstance().sessionData.player.changeSuperPower(ref FindObjectOfType<PlatformerCharacter2D>().power);
    }

    public void ChangeSuperpower2()
    {
        GameData.FindInstance().sessionData.player.changeSuperPower(ref FindObjectOfType<PlatformerCharacter2D>().power2);
    }

    public void StartButton()
    {
        gameData.Store();
        gameData.sessionData.newSession();

        // Both indexes are reset before GoToNextWorld, so the new run starts from the first world.
        World.FindInstance().worldIndex = 0;
        World.FindInstance().worldSubIndex = 0;

        World.FindInstance().GoToNextWorld();
    }

    public void HideDescription()
    {
        description.text = string.Empty;
        skillName.text = string.Empty;
        currentInfoText.text = string.Empty;
        costInfoText.text = string.Empty;

        mainMenu.buttons.DeactivateButton(mainMenu.buttons.RightButtons[0]);
        mainMenu.buttons.DeactivateButton(mainMenu.buttons.RightButtons[1]);
    }

    public void activeSkillPage(int iActivePage)
    {
        pageName.text = languageManager.GetTextValue("MainMenu.Handbook.Skills." + skillPages[iActivePage].name);
        GameObject firstSkillButton = skillPages[iActivePage].transform.GetComponentInChildren<SkillboxButton>().gameObject;
        MyControllerManager.Get.GetComponent<EventSystem>().SetSelectedGameObject(firstSkillButton);
        firstSkillButton.GetComponent<Animator>().SetTrigger("Highlighted");
        SetSkillTreeEffects();
    }

    /// <summary>
    /// This method is going to downgrade to 0 all the parameters that are dependant on the given
    /// parameter, giving back the cost spent on them
    /// </summary>
    /// <param name="playerParameter">The parameter the others depend on</param>
    public void DowngradeAllDepandantSkillsInTree(GameData.PlayerParameterType playerParameter)
    {
        // DowngradeParameterToZero calls back into this method, so chains of requirements unwind
        // all the way down the tree.
        foreach (GameData.PlayerParameterType parameter in GetDependantParameters(playerParameter))
        {
            DowngradeParameterToZero(parameter);
        }
    }

    /// <summary>
    /// This method returns the upgraded parameters whose requirements are no longer met by the given parameter
    /// </summary>
    /// <param name="playerParameter">The parameter the others depend on</param>
    public List<GameData.PlayerParameterType> GetDependantParameters(GameData.PlayerParameterType playerParameter)
    {
        if (buttons == null)
        {
            buttons = new List<SkillboxButton>(GetComponentsInChildren<SkillboxButton>(true));
        }

        List<GameData.PlayerParameterType> returnList = new List<GameData.PlayerParameterType>();
        foreach (SkillboxButton item in buttons)
        {
            // Skills at level zero have nothing to lose and are skipped.
            if (GameData.FindInstance().playerParameters[(int)item.buttonParameter].value > 0)
            {
                foreach (var req in item.requirements)
                {
                    // With integers, requiredValue > value - 1 means requiredValue >= value: with
                    // the parameter now at 2, a requirement of 2 or more lists the button and a
                    // requirement of 1 does not.
                    if (playerParameter == req.requiredParameter && ( req.requiredValue > GameData.FindInstance().playerParameters[(int)playerParameter].value -1))
                    {
                        // A button with two requirements on the same parameter is listed twice;
                        // the second downgrade finds the value already at zero and does nothing.
                        returnList.Add(item.buttonParameter);
                    }
                }
            }
        }
        return returnList;
    }

    /// <summary>
    /// This method is going to downgrade a player parameter to 0
    /// </summary>
    /// <param name="playerParameter">The parameter to be readjusted</param>
    public void DowngradeParameterToZero(GameData.PlayerParameterType playerParameter)
    {
        while(GameData.FindInstance().playerParameters[(int)playerParameter].value > 0)
        {
            GameData.FindInstance().playerParameters[(int)playerParameter].value--;
            // Dependants are checked after each single-level drop, against the new level.
            DowngradeAllDepandantSkillsInTree(playerParameter);
            // The cost is read after the decrement and refunded. For a skill at level 3, the three
            // passes refund the costs reported at levels 2, 1 and 0.
            int currentUpgradeCost = GameData.FindInstance().playerParameters[(int)playerParameter].GetCurrentUpgradeCost();

            // Gain back skill points for the skill downgraded (making it accumulated)
            GameData.FindInstance().actualSkillPointCounter += currentUpgradeCost;
            GameData.FindInstance().heroStats.statsValues[(int)HeroStats.StatsNames.SkillPointsSpent] -= currentUpgradeCost;
            GameData.FindInstance().sessionData.heroStats.statsValues[(int)HeroStats.StatsNames.SkillPointsSpent] -= currentUpgradeCost;
        }
    }
}
