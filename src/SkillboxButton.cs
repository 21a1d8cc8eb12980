/*
 * Drives one button of a skill tree that upgrades a player parameter held in GameData. Awake
 * caches child images, Initialize binds the button to GameData.playerParameters at index
 * (int)buttonParameter, and every later method reads that entry. LateUpdate calls RefreshButton
 * each frame to pick the border, colours and progress fill. The choice depends on unlock
 * requirements, the max value, the hero level and the skill points available. ShowDesription fills
 * the shared side panel and wires the side buttons. Upgrade and downgrade move skill points
 * between GameData's counter and the spent-points stats, then refresh the panel and the tree
 * effects.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;

// ------------------------------------------------------------------------------
// This component is responsible for managing a Skillbox button, i.e. a border 
// with a progress bar that either represents an upgrade of some paraemter or a 
// description of some skill.
// ------------------------------------------------------------------------------
public class SkillboxButton : MonoBehaviour
{
    // ------------------------------------------------------------------------------
    // Nested data types.
    // ------------------------------------------------------------------------------

    // Required values to unlock this parameter, expressed as Inspector information.
    [System.Serializable]
    public struct UnlockRequirement
    {
        /// <summary>
        /// ChallengeType.None skips the challenge check; any other value must name a completed
        /// challenge.
        /// </summary>
        public GameData.ChallengeType requiredChallenge;
        /// <summary>
        /// The parameter's current value must be at least requiredValue.
        /// </summary>
        public GameData.PlayerParameterType requiredParameter;
        public int requiredValue;
    }

    // ------------------------------------------------------------------------------
    // Public values exposed to the Inspector.
    // ------------------------------------------------------------------------------

    public GameData.PlayerParameterType buttonParameter;
    /// <summary>
    /// Shows the upgrade cost or "MAX", and is hidden while the skill is locked.
    /// </summary>
    public Text progessText;
    public Image progressBar;
    /// <summary>
    /// Every entry must hold for the skill to unlock; an empty list leaves it always unlocked.
    /// </summary>
    public List<UnlockRequirement> requirements;
    /// <summary>
    /// Instantiated maxValue - 1 times on first enable, as divider lines across the progress bar.
    /// </summary>
    public GameObject progresBarLinePrefab;
    /// <summary>
    /// Swapped into ColorBgr while the requirements are not met.
    /// </summary>
    public Sprite grayBackground;
    /// <summary>
    /// Active only while the parameter is at its maximum.
    /// </summary>
    public GameObject maxedBgrGameObject;
    /// <summary>
    /// Indexed by the parameter's current value: entry i is the hero level needed to go from i to i
    /// + 1. Values at or past the list's end have no level limit.
    /// </summary>
    public List<int> requiredHeroLevelForUpgrade = new List<int>();
    /// <summary>
    /// Indices used: 0 locked, 1 upgradable (tinted red or green), 2 maxed, 3 blocked by hero
    /// level, so at least four sprites are needed.
    /// </summary>
    public List<Sprite> bordersList;

    // ------------------------------------------------------------------------------
    // Private attributes.
    // ------------------------------------------------------------------------------
    private UpgradeHeroUI upgradeHero;
    /// <summary>
    /// Set by Initialize and fetched again at the start of RefreshDescription.
    /// </summary>
    private GameData.PlayerParameter specificParameter;
    private bool hasBeenInitialized = false;
    private Sprite relatedSkillIcon;
    /// <summary>
    /// Snapshot of ColorBgr's starting sprite, restored whenever the skill becomes unlocked after
    /// being grayed out.
    /// </summary>
    private Sprite basicSkillBgr;
    private Image colorBgr;
    private Image borderImage;
    /// <summary>
    /// RefreshButton does nothing until Awake has set this.
    /// </summary>
    private bool hasBeenAwaken;
    /// <summary>
    /// Ensures the divider lines are built only on the first enable.
    /// </summary>
    private bool isFirstAppearance = true;
    
    // --------------------------------------------------------------------------------
    // Retrieves references to certain game objects.
    // --------------------------------------------------------------------------------
    private void Awake()
    {
        // These sprites are read here, before RefreshButton can swap them, so the originals are
        // kept.
        relatedSkillIcon = CommonTools.FindInHierarchy(transform, "Icon").GetComponent<Image>().sprite;
        borderImage = CommonTools.FindInHierarchy(transform, "Border").GetComponent<Image>();
        // The sprite and the Image of ColorBgr are kept separately so grayBackground can later be
        // replaced by this stored sprite.
        basicSkillBgr = CommonTools.FindInHierarchy(transform, "ColorBgr").GetComponent<Image>().sprite;
        colorBgr = CommonTools.FindInHierarchy(transform, "ColorBgr").GetComponent<Image>();

        hasBeenAwaken = true;
    }

    // ------------------------------------------------------------------------------------------
    // Initializes the possibility to control the parameters, eg new default values.
    // ------------------------------------------------------------------------------------------
    public void Initialize()
    {
        // OnEnable and ShowDesription both call this, so the guard makes the lookups happen once.
        if (!hasBeenInitialized)
        {
            hasBeenInitialized = true;

            // Get a reference to the UpgradeHeroUI component.
            upgradeHero = UIRoot.Get.transform.GetComponentInChildren<UpgradeHeroUI>();

            // Requires buttonParameter's integer value to be a valid index into playerParameters.
            specificParameter = GameData.FindInstance().playerParameters[(int)buttonParameter];
        }    
    }

    // --------------------------------------------------------------------------------
    // Every time this button get enabled, its description and upgrade costs will be refreshed.
    // --------------------------------------------------------------------------------
    void OnEnable()
    {
        // Must come before RefreshButton, which reads specificParameter.
        Initialize();

        RefreshButton();

        // first appearance of skillbox - create skill lines and set thier parameters
        if (isFirstAppearance)
        {
            // Creates maxValue - 1 lines at y = 1.5 + i * height / maxValue, splitting the bar
            // into maxValue segments. Example: height 100, maxValue 4 gives lines at 26.5, 51.5
            // and 76.5.
            for (int i = 1; i < specificParameter.maxValue; i++)
            {
                GameObject skillLine = Instantiate(
                progresBarLinePrefab,
                new Vector3(0, 1.5f + (i * (progressBar.rectTransform.rect.height / specificParameter.maxValue)), 0),
                Quaternion.identity);

                // worldPositionStays false makes the Vector3 above act as a position relative to
                // the bar's parent.
                skillLine.transform.SetParent(progressBar.transform.parent, false);
            }
        }

        // Set after the first enable, so re-enabling the button does not add a second set of
        // lines.
        isFirstAppearance = false;
    }

    // --------------------------------------------------------------------------------
    // Handles the right-click event that results in unassigning points.
    // --------------------------------------------------------------------------------
    void Update()
    {
        // <-------------- compatibility - unassigning skill points via mouse clicking
        if ((Input.mousePosition - transform.position).magnitude < 77 && Input.GetMouseButtonDown(1))
        {
            // Right mouse button pressed while the mouse is within 77 units of the button's
            // transform position.
            DowngradeParameter();
        }

        // Keyboard or controller path: the same downgrade when this button holds EventSystem
        // focus.
        if ((EventSystem.current.currentSelectedGameObject == gameObject) && Input.GetButtonDown("MenuAdditionalAction"))
        {
            DowngradeParameter();
        }

        // --------------> end of compatibility code
    }

    // --------------------------------------------------------------------------------
    // Refreshes the description of this skill in the right panel.
    // --------------------------------------------------------------------------------
    void RefreshDescription()
    {
        // Shows the info panel only for skills with an upgrade type. This check reads the entry
        // held before the re-fetch on the next line.
        upgradeHero.currentInfoText.transform.parent.gameObject.SetActive(specificParameter.typeOfSkillUpgrade !=
                                                                          GameData.TypeOfSkillUpgrade.None ? true : false);
        // Re-read so the texts below use the entry currently stored in GameData.
        specificParameter = GameData.FindInstance().playerParameters[(int)buttonParameter];

        // check if button is already maxed
        if (specificParameter.CheckMaxValue())
        {
            // text info translations
            if (specificParameter.typeOfSkillUpgrade == GameData.TypeOfSkillUpgrade.Percent)
            {
                // Shown value = startValue + percentIncreasePerUpgrade * value. Example: start 10,
                // step 5, value 3 gives 10 + 5 * 3 = 25 %.
                upgradeHero.currentInfoText.text = "<color=orange>" + upgradeHero.languageManager.GetTextValue("PlayerParameter.Current") + ":  " + (specificParameter.startValue + specificParameter.percentIncreasePerUpgrade * specificParameter.value) + " %" + "\n" +
                                              upgradeHero.languageManager.GetTextValue("PlayerParameter.AlreadyMaximum") + "</color>";
            }
            else if (specificParameter.typeOfSkillUpgrade == GameData.TypeOfSkillUpgrade.Numerical)
            {
                                                                                                                     // Example: '15 charges'
                upgradeHero.currentInfoText.text = "<color=orange>" + upgradeHero.languageManager.GetTextValue("PlayerParameter.Current") + ":  " + (specificParameter.startValue + specificParameter.percentIncreasePerUpgrade * specificParameter.value) + " "
                                              + upgradeHero.languageManager.GetTextValue("PlayerParameter.charges") + " " +  "\n" + upgradeHero.languageManager.GetTextValue("PlayerParameter.AlreadyMaximum") + "</color>";
            }
            // replacement done for Combo Density skill
            else if (specificParameter.typeOfSkillUpgrade == GameData.TypeOfSkillUpgrade.Text)
            {
                // Localised template whose "#V1" placeholder receives the level value.
                string currentInfoText = upgradeHero.languageManager.GetTextValue("PlayerParameter." + specificParameter.name + ".Value");

                // ComboRegen shows 4 minus its value, so the number falls as the skill rises.
                // Example: value 3 displays 1.
                if (buttonParameter == GameData.PlayerParameterType.ComboRegen) // 4 secs - maximum level
                {
                    currentInfoText = currentInfoText.Replace("#V1", (4 - specificParameter.value).ToString());
                }
                else
                {
                    // Other text skills show the raw value.
                    currentInfoText = currentInfoText.Replace("#V1", specificParameter.value.ToString());
                }

                upgradeHero.currentInfoText.text = "<color=orange>" + upgradeHero.languageManager.GetTextValue("PlayerParameter.Current") + ":  " + currentInfoText + " \n" +
                                              upgradeHero.languageManager.GetTextValue("PlayerParameter.AlreadyMaximum") + "</color>";
            }

            // At max, the cost line shows only the maximum notice.
            upgradeHero.costInfoText.text = "<color=orange>" + upgradeHero.languageManager.GetTextValue("PlayerParameter.AlreadyMaximum") + "</color>";

            // if not change the skillpoints cost for each upgrade
        }
        else
        {
            // text info translations
            if (specificParameter.typeOfSkillUpgrade == GameData.TypeOfSkillUpgrade.Percent)
            {
                // The next value uses value + 1. Example: start 10, step 5, value 3 gives current
                // 25 % and next 30 %.
                upgradeHero.currentInfoText.text = upgradeHero.languageManager.GetTextValue("PlayerParameter.Current") + ":  " + (specificParameter.startValue + specificParameter.percentIncreasePerUpgrade * specificParameter.value) + " %" + "\n" +
                                              upgradeHero.languageManager.GetTextValue("PlayerParameter.Next") + ":  " + (specificParameter.startValue + specificParameter.percentIncreasePerUpgrade * (specificParameter.value + 1)) + " %";
            }
            else if (specificParameter.typeOfSkillUpgrade == GameData.TypeOfSkillUpgrade.Numerical)
            {
                // Same formula as Percent, suffixed with the localised "charges" word instead of
                // "%".
                upgradeHero.currentInfoText.text = upgradeHero.languageManager.GetTextValue("PlayerParameter.Current") + ":  " + (specificParameter.startValue + specificParameter.percentIncreasePerUpgrade * specificParameter.value) + " "
                                              + upgradeHero.languageManager.GetTextValue("PlayerParameter.charges") + "\n" + upgradeHero.languageManager.GetTextValue("PlayerParameter.Next") + ":  " +
                                              (specificParameter.startValue + specificParameter.percentIncreasePerUpgrade * (specificParameter.value + 1)) + " " + upgradeHero.languageManager.GetTextValue("PlayerParameter.charges");
            }
            // replacement done for Combo Density skill
            else if (specificParameter.typeOfSkillUpgrade == GameData.TypeOfSkillUpgrade.Text)
            {
                string currentInfoText = upgradeHero.languageManager.GetTextValue("PlayerParameter." + specificParameter.name + ".Value");
                string nextInfoText = string.Empty;

                if (buttonParameter == GameData.PlayerParameterType.ComboRegen) // 4 secs - maximum level
                {
                    // The next level for ComboRegen: value 1 gives 4 - 2 = 2 next and 4 - 1 = 3
                    // current.
                    nextInfoText = currentInfoText.Replace("#V1", (4 - (specificParameter.value + 1)).ToString());

                    currentInfoText = currentInfoText.Replace("#V1", (4 - specificParameter.value).ToString());
                }
                else
                {
                    // Both strings come from the same template, so the next text is built before
                    // currentInfoText is overwritten.
                    nextInfoText = currentInfoText.Replace("#V1", (specificParameter.value + 1).ToString());

                    currentInfoText = currentInfoText.Replace("#V1", specificParameter.value.ToString());
                }

                upgradeHero.currentInfoText.text = upgradeHero.languageManager.GetTextValue("PlayerParameter.Current") + ":  " + currentInfoText + " \n" +
                                              upgradeHero.languageManager.GetTextValue("PlayerParameter.Next") + ":  " + nextInfoText;
            }

            // The cost is shown only when the hero level allows the next step; otherwise the
            // required level is shown.
            if (CheckIfLevelAllowsToUpgrade(GameData.FindInstance().playerHeroLevel))
            {
                // A cost above 1 picks the plural key "SkillPoints"; a cost of exactly 1 picks
                // "SkillPoint".
                int cost = specificParameter.GetCurrentUpgradeCost();
                // text info translations
                upgradeHero.costInfoText.text = upgradeHero.languageManager.GetTextValue("PlayerParameter.Cost") + ":  <color=purple>" + cost + " " + upgradeHero.languageManager.GetTextValue(cost > 1 ? "SkillPoints" : "SkillPoint") +
                                           "</color>";
            }
            else
            {
                // Reached only when CheckIfLevelAllowsToUpgrade returned false, which already
                // proved this index lies inside the list.
                upgradeHero.costInfoText.text = upgradeHero.languageManager.GetTextValue("PlayerParameter.Level") + ":  " + requiredHeroLevelForUpgrade[specificParameter.value];
            }
        }
    }

    // --------------------------------------------------------------------------------
    // Called when this button is clicked to upgrade one of the stats (Agility, Strength 
    // etc). Can only occur if the following conditions hold:
    // - The player has enough skill points to upgrade at least one level
    // - The requirements for unlocking the code are met
    // - The skill hasn't been maxed out yet
    // --------------------------------------------------------------------------------
    public void UpgradeParameter()
    {
        // Only when every condition passes does the state change. Otherwise nothing is spent, but
        // the description and tree effects below are still refreshed.
        if (GameData.FindInstance().actualSkillPointCounter >= specificParameter.GetCurrentUpgradeCost() && CheckRequirement() == true &&
            specificParameter.CheckMaxValue() == false && (CheckIfLevelAllowsToUpgrade(GameData.FindInstance().playerHeroLevel)))
        {
            // Read before value rises. DowngradeParameter reads the cost after value falls, so
            // both use the cost at the same lower value and a refund matches its charge.
            int cost = specificParameter.GetCurrentUpgradeCost();

            GameData.FindInstance().actualSkillPointCounter -= cost;
            specificParameter.value += 1;
            // Spent points are added to both the lifetime stats and the current session's stats.
            GameData.FindInstance().heroStats.statsValues[(int)HeroStats.StatsNames.SkillPointsSpent] += cost;
            GameData.FindInstance().sessionData.heroStats.statsValues[(int)HeroStats.StatsNames.SkillPointsSpent] += cost;

            // Record in Flurry & GA.
            List<string> names = new List<string>();
            // names and values are parallel lists: entry i of names labels entry i of values.
            List<object> values = new List<object>();
            
            names.Add("Skill name");
            values.Add(specificParameter.name);
            
            names.Add("Skill value");
            // Already holds the new, incremented value.
            values.Add(specificParameter.value);

            names.Add("Upgrade cost");
            values.Add(cost);

            GameMaster.gm.ReportEvent("SkillUpgraded", names, values);

            // Marks the hero as changed for UpgradeHeroUI.
            upgradeHero.playerUpgradedHero = true;

            // for Expo version
            if (GameData.FindInstance().ParametersUpgradedThisSession.Contains(buttonParameter) == false)
            {
                // Each upgraded parameter is recorded once; RefreshButton and CheckRequirement
                // consult this list in expo builds.
                GameData.FindInstance().ParametersUpgradedThisSession.Add(buttonParameter);
            }
        }

        RefreshDescription();
        upgradeHero.SetSkillTreeEffects();
    }



    /// <summary>
    /// Undoes one level and refunds its cost. It does not check requirements or the hero level,
    /// only that the value is above zero.
    /// </summary>
    public void DowngradeParameter()
    {
        // At zero there is nothing to refund, so nothing changes.
        if (specificParameter.value <= 0)
        {
            return;
        }

        // fetch all skillboxes
        upgradeHero.DowngradeAllDepandantSkillsInTree(buttonParameter);
        specificParameter.value -= 1;

        // Read after the decrement. Example: going from 3 to 2 refunds the cost at value 2, the
        // amount UpgradeParameter charged for going from 2 to 3.
        int cost = specificParameter.GetCurrentUpgradeCost();

        GameData.FindInstance().actualSkillPointCounter += cost;
        // Mirrors UpgradeParameter by taking the refund out of both lifetime and session
        // spent-points stats.
        GameData.FindInstance().heroStats.statsValues[(int)HeroStats.StatsNames.SkillPointsSpent] -= cost;
        GameData.FindInstance().sessionData.heroStats.statsValues[(int)HeroStats.StatsNames.SkillPointsSpent] -= cost;

        upgradeHero.playerUpgradedHero = true;

        RefreshDescription();
        upgradeHero.SetSkillTreeEffects();
    }

    void LateUpdate()
    {
        // Restyled every frame so borders and colours follow skill-point or level changes made by
        // other buttons.
        RefreshButton();
    }

    // --------------------------------------------------------------------------------
    // Refreshes the state of this button in the skillbox.
    // --------------------------------------------------------------------------------
    public void RefreshButton()
    {
        // Guards against running before Awake has cached the images.
        if (hasBeenAwaken)
        {
            // Looks the border up again if the cached reference has become null or destroyed.
            if (!borderImage)
            {
                borderImage = CommonTools.FindInHierarchy(transform, "Border").GetComponent<Image>();
            }

            // check if the requirements are meant
            if (CheckRequirement() == true)
            {
                // Restores the original background, which the locked branch may have replaced with
                // grayBackground.
                colorBgr.sprite = basicSkillBgr;

                // check if max reached - then change border to golden and change text progress
                if (specificParameter.CheckMaxValue())
                {
                    // Maxed state: the border and the text are tinted orange (red 1, green
                    // 149/255), and the bar is hidden in favour of maxedBgrGameObject.
                    borderImage.sprite = bordersList[2];
                    progessText.gameObject.SetActive(true);
                    progessText.text = "MAX";
                    progessText.color = new Color(1, (149f / 255f), 0, 1);
                    borderImage.color = new Color(1, (149f / 255f), 0, 1);
                    progressBar.transform.parent.gameObject.SetActive(false);

                    maxedBgrGameObject.SetActive(true);
                }
                // if not maxed yet - show upgrade costs and colors
                else
                {
                    maxedBgrGameObject.gameObject.SetActive(false);
                    progessText.gameObject.SetActive(true);
                    progessText.text = specificParameter.GetCurrentUpgradeCost().ToString();
                    // The fill is the fraction of levels taken. Example: value 2 of maxValue 5
                    // gives 0.4.
                    progressBar.fillAmount = (float)specificParameter.value / (float)specificParameter.maxValue;

                    // for Expo version
                    if (GameData.FindInstance().BuildVersion.isExpoBuild && GameData.FindInstance().ParametersUpgradedThisSession.Contains(buttonParameter) == false)
                    {
                        // Expo builds show an empty bar until the parameter has been upgraded this
                        // session.
                        progressBar.fillAmount = 0;
                    }


                    if (!borderImage)
                    {
                        borderImage = CommonTools.FindInHierarchy(transform, "Border").GetComponent<Image>();
                    }

                    // Full opacity undoes the 50 % alpha set by the locked branch.
                    CommonTools.FindInHierarchy(transform, "Icon").GetComponent<Image>().color = new Color(1, 1, 1, 1);

                    if (CheckIfLevelAllowsToUpgrade(GameData.FindInstance().playerHeroLevel))
                    {
                        // if the upgrade cost is higher than the actual skill points number (saved in GameData) - red border, otherwise green
                        if (specificParameter.GetCurrentUpgradeCost() > GameData.FindInstance().actualSkillPointCounter)
                        {
                            // Cost above the available points: the cost is shown in red on a red
                            // border.
                            progessText.text = specificParameter.GetCurrentUpgradeCost().ToString();
                            progessText.color = new Color(1, 0, 0, 1);
                            borderImage.sprite = bordersList[1];
                            borderImage.color = new Color(1, 0, 0, 1);
                            progressBar.fillAmount = (float)specificParameter.value / (float)specificParameter.maxValue;
                        }
                        else
                        {
                            // Affordable: a green border, and the bar's container is made visible.
                            progessText.color = new Color(0, 1, 0, 1);
                            borderImage.sprite = bordersList[1];
                            borderImage.color = new Color(0, 1, 0, 1);
                            progressBar.transform.parent.gameObject.SetActive(true);
                        }
                    }
                    // colors at this state do not matter much because this skill is not opened for upgrade yet
                    else
                    {
                        // Blocked by hero level: no cost text, the level-locked border, untinted.
                        progessText.text = string.Empty;
                        borderImage.sprite = bordersList[3];
                        borderImage.color = new Color(1, 1, 1, 1);
                        progressBar.transform.parent.gameObject.SetActive(true);
                    }
                }
            }
            // if not - set up everything to hide it (gray it all out)
            else
            {
                // Locked state: no max background, and the progress text ends up hidden by the
                // later SetActive(false).
                maxedBgrGameObject.gameObject.SetActive(false);
                progessText.gameObject.SetActive(true);

                // for Expo version
                if (GameData.FindInstance().BuildVersion.isExpoBuild && GameData.FindInstance().ParametersUpgradedThisSession.Contains(buttonParameter) == false)
                {
                    progressBar.fillAmount = 0;
                }
                progessText.gameObject.SetActive(false);

                // The icon is dimmed to 50 % alpha and the background grayed.
                CommonTools.FindInHierarchy(transform, "Icon").GetComponent<Image>().color = new Color(1, 1, 1, 0.5f);
                colorBgr.sprite = grayBackground;
                borderImage.sprite = bordersList[0];
                progressBar.transform.parent.gameObject.SetActive(false);
            }
        }
    }

    // --------------------------------------------------------------------------------
    // Called when this button receives focus (i.e. when the mouse hovers over it) to
    // properly set the description in the right panel of the Skillbox.
    // --------------------------------------------------------------------------------
    public void ShowDesription()
    {
        // placed here because of some issues with creating a prefab - need to be careful with third chapter
        if (GetComponent<Button>().IsInteractable())
        {
            // The side buttons belong to the main menu's UIButtons; index 0 is labelled for
            // upgrading and index 1 for downgrading.
            UIButtons buttons = upgradeHero.mainMenu.buttons;

            // right buttons
            buttons.SetSideButton(buttons.RightButtons[0], "Upgrade", 0);
            // Adds this button's UpgradeParameter as a listener to the first right-side button.
            buttons.RightButtons[0].GetComponent<Button>().onClick.AddListener(UpgradeParameter);

            // Adds this button's DowngradeParameter as a listener to the second right-side button.
            buttons.SetSideButton(buttons.RightButtons[1], "Downgrade", 3, "R");
            buttons.RightButtons[1].GetComponent<Button>().onClick.AddListener(DowngradeParameter);

            Initialize();

            // Clear out fields.
            upgradeHero.description.text = string.Empty;
            upgradeHero.skillName.text = string.Empty;
            // Cleared first because RefreshDescription writes no current-info text for skills
            // whose upgrade type is None, so the previous skill's text would otherwise remain.
            upgradeHero.currentInfoText.text = string.Empty;
            upgradeHero.costInfoText.text = string.Empty;

            RefreshDescription();

            // Localisation keys are built as "PlayerParameter.<name>.Description" for the
            // description and "PlayerParameter.<name>" for the title.
            upgradeHero.description.text = upgradeHero.languageManager.GetTextValue("PlayerParameter." + specificParameter.name + ".Description");
            upgradeHero.skillName.text = upgradeHero.languageManager.GetTextValue("PlayerParameter." + specificParameter.name);
        }
    }

    // --------------------------------------------------------------------------------
    // Indicates whether the requirements for unlocking this skill are met.
    // --------------------------------------------------------------------------------
    public bool CheckRequirement()
    {
        // Starts unlocked, so an empty requirement list returns true. The loop has no early exit
        // and visits every entry.
        bool result = true;

        foreach (UnlockRequirement req in requirements)
        {
            // check the required parameter
            if (GameData.FindInstance().GetPlayerParameter(req.requiredParameter).value < req.requiredValue)
            {
                result = false;
            }

            // check the challenges
            if (req.requiredChallenge != GameData.ChallengeType.None && !GameData.FindInstance().challenges[((int)req.requiredChallenge)].isCompleted)
            {
                result = false;
            }

            // for Expo version
            if (GameData.FindInstance().BuildVersion.isExpoBuild && GameData.FindInstance().ParametersUpgradedThisSession.Contains(req.requiredParameter) == false)
            {
                result = false;
            }
        }

        return result;
    }

    /// <summary>
    /// Returns false only when the list has an entry for the current value and that level exceeds
    /// herolevel. Example: list [1, 3, 5], value 1, hero level 2 → 3 &gt; 2 → false.
    /// </summary>
    public bool CheckIfLevelAllowsToUpgrade(int herolevel)
    {
        if ((requiredHeroLevelForUpgrade.Count > specificParameter.value) && (requiredHeroLevelForUpgrade[specificParameter.value] > herolevel))
        {
            return false;
        }
        return true;
    }
}
