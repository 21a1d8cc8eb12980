/*
 * Drives the stats screen of the main menu: hero stats, equipped items, a backpack of stacked
 * miscellaneous items, and a challenge list. On enable it clears the backpack, fills every
 * display, selects the first tab and creates a player puppet, which is destroyed on disable. Page
 * switching from the gamepad bumpers only moves the tab toggles, while activePage shows the chosen
 * page and decides whether the stats block is visible. Most values are read from
 * GameData.FindInstance() at display time, so reopening the panel refreshes them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class StatsPanel : MonoBehaviour
{
    public MainMenu mainMenu;

    public Text healthPointsValue;
    public Text criticalChanceValue;
    public Text criticalDamageValue;
    public Text carriedGrenadesValue;
    public Text reloadSpeed;
    public Text armorValue;
    public Text playerLevelValue;
    public Text actualSkillPointsValue;
    public List<Text> statsText;

    public ItemUI helmet;

    public ItemUI firearm;

    public ItemUI body;

    public ItemUI shoulder;

    public ItemUI glove;

    public ItemUI shoes;

    public ItemUI grenades;

    /// <summary>
    /// Cached in Awake from the firearm and grenade ItemUI objects so DisplayItems can set their
    /// displayed objects.
    /// </summary>
    private ItemIcon firearmIcon;
    private ItemIcon grenadesIcon;

    public List<string> namesHeroSkills = new List<string>();

    /// <summary>
    /// The previous frame's bumper axis value, kept so a held bumper changes the page once instead
    /// of every frame.
    /// </summary>
    private float previousAxisInput;
    private int iPage;
    public List<GameObject> pages;

    public List<Toggle> toggleTabs;

    public ToggleGroup toggleGroup;
    public GameObject stats;

    public List<ItemIcon> inventoryItemIcons;

    public ItemUI backpackItemInfo;

    public GameObject challengesListGrid;
    public GameObject challengesListButtonPrefab;
    public List<ChallengeListButton> challengeListButtonsList;

    private GameObject puppet;

    public GameObject arrowL;
    public GameObject arrowR;

    void Awake()
    {
        firearmIcon = firearm.gameObject.GetComponent<ItemIcon>();
        grenadesIcon = grenades.gameObject.GetComponent<ItemIcon>();

        // The order must match statsText, because DisplayHeroStats pairs statsText[i] with
        // namesHeroSkills[i]; a statsText list longer than these eight entries would index out of
        // range.
        namesHeroSkills.Add("HealthPoints");
        namesHeroSkills.Add("CriticalChance");
        namesHeroSkills.Add("CriticalDamage");
        namesHeroSkills.Add("Grenades");
        namesHeroSkills.Add("ReloadSpeed");
        namesHeroSkills.Add("Armor");
        namesHeroSkills.Add("PlayerLevel");
        namesHeroSkills.Add("SkillPoints");
    }

    void Update()
    {
        if (Input.GetButtonDown("Cancel"))
        {
            mainMenu.Back(gameObject);
        }
        // A page change happens only on the frame the axis leaves zero; a positive value moves to
        // the next page and a negative one to the previous page.
        if (Input.GetAxisRaw("MenuLeftRightBumpers") > 0 && previousAxisInput == 0)
        {
            ChangePage(false);
            Debug.Log(iPage);
        }
        if (Input.GetAxisRaw("MenuLeftRightBumpers") < 0 && previousAxisInput == 0)
        {
            ChangePage(true);
            Debug.Log(iPage);
        }

        previousAxisInput = Input.GetAxisRaw("MenuLeftRightBumpers");

        GamepadArrows(GameOptions.FindInstance().isUsingPad);
    }

    void OnEnable()
    {
        iPage = 0;
        // The backpack is cleared before DisplayItems so item stacks are counted again from one
        // instead of adding to the counts from the last opening.
        ClearBackpack();
        DisplayHeroStats();
        DisplayItems();
        // allowSwitchOff is briefly enabled so every toggle can be turned off without the group
        // forcing one back on; it is disabled again after tab 0 is selected.
        toggleGroup.allowSwitchOff = true;

        for (int i = 1; i < toggleTabs.Count; i++)
        {
            toggleTabs[i].isOn = false;
        }

        toggleTabs[0].isOn = true;

        toggleGroup.allowSwitchOff = false;

        puppet = GameData.FindInstance().sessionData.player.CreatePuppet();
    }

    void OnDisable()
    {
        Destroy(puppet);
    }

    private void DisplayHeroStats()
    {
        for (int i = 0; i < statsText.Count; i++)
        {
            // Each label is the localized text for key "HeroStats." plus the skill name, followed
            // by a colon.
            statsText[i].text = mainMenu.languageManager.GetTextValue("HeroStats." + namesHeroSkills[i]) +":";
        }
        
        // The current health comes from sessionData.heroStats, while the maximum comes from
        // GameData.heroStats.
        healthPointsValue.text = GameData.FindInstance().sessionData.heroStats.GetActualHealth() + "/"
        +GameData.FindInstance().heroStats.GetHealth();
 
        criticalChanceValue.text = GameData.FindInstance().sessionData.heroStats.GetBaseCritical() + " %";

        criticalDamageValue.text = GameData.FindInstance().sessionData.heroStats.GetCritcalDamage() + " %";

        carriedGrenadesValue.text =
            GameData.FindInstance().sessionData.heroStats.GetMaxCarriedGrenades() + "";

        // The modifier is shown as a percentage; for example, a modifier of 0.25 displays as
        // "25%".
        float resul = GameData.FindInstance().GetPlayerParameter(GameData.PlayerParameterType.ReloadSpeed)
            .GetModifier(false)* 100;

        reloadSpeed.text = resul + "%";

        armorValue.text = GameData.FindInstance().sessionData.GetArmor() + "/"
                          + GameData.FindInstance().sessionData.GetTotalArmor();

        playerLevelValue.text = GameData.FindInstance().playerHeroLevel +"";
        actualSkillPointsValue.text = GameData.FindInstance().actualSkillPointCounter +"";
    }

    private void DisplayItems()
    {
        // Each armour slot is shown only if the inventory holds an item of that type; otherwise
        // the slot is blanked and cleared.
        if (GameData.FindInstance().sessionData.inventory.GetInventoryItemByType(ItemInfo.ItemType.Helmet))
        {
            ActiveteItemUI(helmet, ItemInfo.ItemType.Helmet);
        }
        else
        {
            DeactivateItemUI(helmet);
        }

        if (GameData.FindInstance().sessionData.inventory.GetInventoryItemByType(ItemInfo.ItemType.Body))
        {
            ActiveteItemUI(body, ItemInfo.ItemType.Body);
        }
        else
        {
            DeactivateItemUI(body);
        }
        if (GameData.FindInstance().sessionData.inventory.GetInventoryItemByType(ItemInfo.ItemType.Shoulder))
        {
            ActiveteItemUI(shoulder, ItemInfo.ItemType.Shoulder);
        }
        else
        {
            DeactivateItemUI(shoulder);
        }
        if (GameData.FindInstance().sessionData.inventory.GetInventoryItemByType(ItemInfo.ItemType.Gloves))
        {
            ActiveteItemUI(glove, ItemInfo.ItemType.Gloves);
        }
        else
        {
            DeactivateItemUI(glove);
        }
        if (GameData.FindInstance().sessionData.inventory.GetInventoryItemByType(ItemInfo.ItemType.Shoes))
        {
            ActiveteItemUI(shoes, ItemInfo.ItemType.Shoes);
        }
        else
        {
            DeactivateItemUI(shoes);
        }



        // The firearm check uses the session player's PlayerWeaponController, but the displayed
        // icon takes its firearm from the first PlayerWeaponController found in the scene.
        if (GameData.FindInstance().sessionData.player.GetComponent<PlayerWeaponController>().firearm)
        {
            Firearm realFirearm = FindObjectOfType<PlayerWeaponController>().firearm;
            firearm.gameObject.SetActive(true);
            firearm.DisplayCurrentlyUsed(ItemInfo.ItemType.Firearm);
            firearmIcon.SetDisplayedObject(realFirearm.gameObject);
        }
        else
        {
            firearm.gameObject.SetActive(false);
            firearm.name.text = " ";
        }

        if (GameData.FindInstance().sessionData.player.GetComponent<Granades>().usedGranade)
        {
            Granades playerGrenades = GameData.FindInstance().sessionData.player.GetComponent<Granades>();
            grenades.gameObject.SetActive(true);
            grenades.DisplayCurrentlyUsed(ItemInfo.ItemType.Grenade);
            grenadesIcon.SetDisplayedObject(playerGrenades.usedGranade);
        }
        else
        {
            grenades.gameObject.SetActive(false);
            grenades.name.text = " ";
        }

        // indeks is the next free backpack icon; it advances only when an item name appears for
        // the first time.
        int indeks = 0;
        // Items of type Other are grouped by nameOfItem. For example, an inventory of Medkit, Key,
        // Medkit fills icon 0 with Medkit and icon 1 with Key, then stacks the second Medkit onto
        // icon 0. More distinct names than inventoryItemIcons would index past the list.
        foreach (InventoryItem item in GameData.FindInstance().sessionData.inventory.inventoryItems)
        {
            if (item.GetComponent<ItemInfo>().itemType == ItemInfo.ItemType.Other)
            {
                bool alreadyCounted = false;
                foreach (ItemIcon itemIcon in inventoryItemIcons)
                {
                    // Icons after indeks still have a null displayedItem from ClearBackpack, so
                    // only icons already filled are compared.
                    if (itemIcon.displayedItem)
                    {
                        if (itemIcon.displayedItem.GetComponent<ItemInfo>().nameOfItem ==
                            item.GetComponent<ItemInfo>().nameOfItem)
                        {
                            itemIcon.gameObject.SetActive(true);
                            itemIcon.StackItem();
                            alreadyCounted = true;
                        }
                    }
                }

                if (!alreadyCounted)
                {
                    inventoryItemIcons[indeks].itemCount.text = string.Empty;
                    inventoryItemIcons[indeks].gameObject.SetActive(true);
                    inventoryItemIcons[indeks].SetDisplayedObject(item.gameObject);
                    indeks++;
                }
            }
        }
    }

    private void ActiveteItemUI(ItemUI item, ItemInfo.ItemType type)
    {
        item.background.gameObject.SetActive(true);
        item.line.gameObject.SetActive(true);
        item.DisplayCurrentlyUsed(type);
        // The second colour assignment is the one that takes effect, leaving the name orange (1,
        // 0.58, 0).
        item.name.color = new Color(0, 0, 0, 255);
        item.name.color = new Color(1,(float) 0.58,0);
    }

    private void DeactivateItemUI(ItemUI item)
    {
        item.background.gameObject.SetActive(false);
        item.line.gameObject.SetActive(false);
        item.name.text = " ";
        item.ClearItemUI();
    }

    public void activePage(int iActivePage)
    {
        foreach (GameObject p in pages)
        {
            p.SetActive(false);
        }
        // iActivePage must be a valid index into pages.
        pages[iActivePage].SetActive(true);

        // Pages 2 and 3 hide the stats block and select the first Button under UIRoot so gamepad
        // navigation has a starting point; page 3 also rebuilds the challenge list.
        if (iActivePage == 2 || iActivePage == 3)
        {
            stats.SetActive(false);
            
            if (UIRoot.Get.gameObject.GetComponentInChildren<Button>())
            {
                GameObject button = UIRoot.Get.gameObject.GetComponentInChildren<Button>().gameObject;
                MyControllerManager.Get.GetComponent<EventSystem>().SetSelectedGameObject(button);
            }
            if(iActivePage == 3) { RefreshChallengeList(); }
        }
        else
        {
            stats.SetActive(true);
            DisplayHeroStats();
        }
    }

    /// <summary>
    /// Only iPage and the tab toggles change here; the displayed page is not switched directly.
    /// </summary>
    public void ChangePage(bool goPrevious)
    {
        if (goPrevious)
        {
            iPage--;
        }
        else
        {
            iPage++;
        }

        // The index wraps in both directions; for example, with 4 pages, previous from 0 gives -1
        // and then 3, and next from 3 gives 4 and then 0.
        if (iPage < 0)
        {
            iPage = pages.Count-1;
        }
        if (iPage >= pages.Count)
        {
            iPage = 0;
        }

        toggleGroup.allowSwitchOff = true;

        foreach (Toggle t in toggleTabs)
        {
            t.isOn = false;
        }

        // toggleTabs needs at least as many entries as pages, because iPage ranges over
        // pages.Count.
        toggleTabs[iPage].isOn = true;

        toggleGroup.allowSwitchOff = false;

    }

    public void ShowBackpackItemInfo(int index)
    {
        // index must point to an icon whose displayedItem is set, otherwise reading its ItemInfo
        // fails.
        backpackItemInfo.SetDisplayedObject(inventoryItemIcons[index].displayedItem);
        backpackItemInfo.name.text = inventoryItemIcons[index].displayedItem.GetComponent<ItemInfo>().nameOfItem;
    }

    private void ClearBackpack()
    {
        foreach (ItemIcon itemIcon in inventoryItemIcons)
        {
            itemIcon.displayedItem = null;
            // The count is reset to 1 because a newly filled icon represents one item until
            // StackItem adds more.
            itemIcon.numberOfDisplayedItems = 1;
            itemIcon.gameObject.SetActive(false);
        }
    }

    private void GamepadArrows(bool usingPad)
    {
        arrowL.SetActive(usingPad);
        arrowR.SetActive(usingPad);
    }

    private void RefreshChallengeList()
    {
        foreach (ChallengeListButton challenge in challengeListButtonsList)
        {
            Destroy(challenge.gameObject);
        }

        // The old buttons are destroyed and the list emptied first, so repeated refreshes do not
        // create duplicate buttons.
        challengeListButtonsList.Clear();

        foreach (GameData.Challenge challenge in GameData.FindInstance().challenges)
        {
            // A challenge is listed if it can still be completed or was completed during this
            // session.
            if (challenge.CanBeCompleted || challenge.hadBeenCompletedThisSession)
            {
                GameObject go = Instantiate(challengesListButtonPrefab, challengesListGrid.transform.position, Quaternion.identity);
                go.transform.SetParent(challengesListGrid.transform);

                go.GetComponent<ChallengeListButton>().relatedChallenge = challenge;
                // SetParent keeps world scale by default, which can change the local scale, so the
                // button's scale is reset to 1.
                go.transform.localScale = new Vector3(1, 1, 1);
                challengeListButtonsList.Add(go.GetComponent<ChallengeListButton>());
            }
        }
    }
}
