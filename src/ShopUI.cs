/*
 * Runs the in-game shop screen. While it is enabled, the gameplay UI is swapped out and three
 * items drawn from a Package are offered for ink, for a free-item coin, or for a reroll of the
 * unsold ones. DisplayShopPackage hands over the package, and when needsNewItems is set,
 * GenerateNewItems fills the slots. itemsInShop, itemsPrice, itemsInterfacePictures, sold and
 * itemsPriceText are parallel per-slot collections sharing one index. Purchases, rerolls and
 * restocks all end in ShopState, which recolours prices, applies the ShopPrice discount through
 * RecalculatePrices, and hides the package once every slot is sold.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using SmartLocalization;

public class ShopUI : MonoBehaviour
{
    #region Variables
    public UIButtons buttons;
    /// <summary>
    /// Slot contents. A sold slot is set to null rather than removed, so its index stays aligned
    /// with the other per-slot collections.
    /// </summary>
    public List<GameObject> itemsInShop = new List<GameObject>();
    /// <summary>
    /// Current, possibly discounted, price per slot. Buying and the affordability colouring compare
    /// it with the ink in GameData.
    /// </summary>
    public List<int> itemsPrice;
    public ItemIcon[] itemsInterfacePictures;
    /// <summary>
    /// Per-slot sold markers. ShopState reads their active state to lock that slot's button and
    /// icon value.
    /// </summary>
    public GameObject[] sold;
    public Text[] itemsPriceText;

    public GameObject var1Destription;
    private bool hasStarted;

    public GameObject var2Destription_1;
    public GameObject var2Destription_2;

    private Package package;
    /// <summary>
    /// ShopPrice modifier last applied to itemsPrice. Zero means no discount has been applied to
    /// the current prices, which lets RecalculatePrices apply it on the next ShopState.
    /// </summary>
    private float priceModificator;
    /// <summary>
    /// Set by ShopState while the FreeItemInShop modifier is positive, and cleared when useFreeItem
    /// spends a coin.
    /// </summary>
    private bool hasFreeItem;

    /// <summary>
    /// Slot last passed to ShowDesription. The Buy button, Submit and the free-item input all act
    /// on it.
    /// </summary>
    private int selectedItem;

    /// <summary>
    /// Set from outside so that the next DisplayShopPackage restocks the shop.
    /// </summary>
    [HideInInspector]
    public bool needsNewItems;
    private bool emptyShop;

    /// <summary>
    /// Limits rerolling to once per stock, except in a trailer build.
    /// </summary>
    private bool rerolled;

    public Text inkMasterText;

    /// <summary>
    /// Inventory items carrying FreeItemInShop, fetched in ShopState. useFreeItem consumes from
    /// this list.
    /// </summary>
    private List<GameObject> goldCoins;
    #endregion

    void OnEnable()
    {
        GameData.FindInstance().sessionData.player.ResetRecentlyConsumedInk();

        // Highlighting waits until the end of the frame, so the side buttons set up below exist
        // before the first button is selected.
        StartCoroutine(highlightButtonNextFrame());

        #region Buttons
        buttons.SetSideButton(buttons.LeftButtons[0], "Back", 1);
        buttons.LeftButtons[0].GetComponent<Button>().onClick.AddListener(ExitShop);
        buttons.SetSideButton(buttons.RightButtons[0], "Buy", 0);
        // The lambda reads selectedItem at click time, so Buy acts on the slot last shown rather
        // than the one selected when the screen opened.
        buttons.RightButtons[0].GetComponent<Button>().onClick.AddListener(() => { doAccept(selectedItem); });
        #endregion

        GameplayTools.InGameUI(false, true, true);
        Cursor.visible = true;

        GameMaster.gm.inGameUi.HideGuiElementsInScreenCenter();

        // Labels are refreshed from itemsPrice, so a discounted price is still shown when the
        // screen is closed and reopened.
        for (int i = 0; i < itemsInShop.Count; i++)
            itemsPriceText[i].text = itemsPrice[i].ToString();

        // A stock about to be replaced (needsNewItems) has not been rerolled.
        if (needsNewItems)
            rerolled = false;
        // Reroll is offered while the RerollableShop modifier is positive and this stock has not
        // been rerolled, or always in a trailer build. Update checks the same condition for the
        // keyboard shortcut.
        if ((GameData.FindInstance().sessionData.inventory.modifiers[(int)Inventory.Modifier.RerollableShop] > 0 && !rerolled) || GameData.FindInstance().BuildVersion.isTrailerBuild)
        {
            buttons.SetSideButton(buttons.LeftButtons[1], "Reroll", 3, "E");
            buttons.LeftButtons[1].GetComponent<Button>().onClick.AddListener(RerollShop);
        }

        // Random.Range with int bounds excludes the upper bound, so the key suffix is 1, 2 or 3.
        inkMasterText.text = LanguageManager.Instance.GetTextValue("ShopUI.InkMasterText" + UnityEngine.Random.Range(1, 4));
        ShopState();

        // Contextual tutorial
        transform.FindChild("Tutorial").gameObject.SetActive(!GameData.FindInstance().contextualTutorialsStatus[1]);
    }

    private IEnumerator highlightButtonNextFrame()
    {
        yield return new WaitForEndOfFrame();
        GameplayTools.HighlightFirstButton(gameObject);
    }

    void OnDisable()
    {
        #region Buttons
        buttons.DeactivateAllButtons();
        #endregion

        Cursor.visible = false;
        GameMaster.gm.inGameUi.ShowGuiElementsInScreenCenter();

        GameplayTools.InGameUI(true, true, true);

        #region Reload Gun
        // Leaving the shop sets the player's current firearm's actualReloadTime to -1 and then
        // calls Reload on it.
        GameData.FindInstance().sessionData.player.GetComponent<PlayerWeaponController>().firearm.actualReloadTime = -1;
        GameData.FindInstance().sessionData.player.GetComponent<PlayerWeaponController>().firearm.Reload();
        #endregion

    }

    void Start()
    {
        // Start stocks the shop on the first enable. GenerateNewItems calls package.ChooseItem, so
        // package must already be assigned by then.
        GenerateNewItems();

        inkMasterText.text = LanguageManager.Instance.GetTextValue("ShopUI.InkMasterText" + UnityEngine.Random.Range(1, 4));
    }

    void Update()
    {
        #region Inputs

        // Cancel closes the shop the same way the Back button does.
        if (Input.GetButtonDown("Cancel"))
        {
            ExitShop();
        }

        if (Input.GetButtonDown("Submit"))
        {
            // Submit pays ink for the slot, like the on-screen Buy button.
            doAccept(selectedItem);
        }
        // Free item
        if (Input.GetButtonDown("SuperPower2"))
        {
            // useFreeItem does nothing when no coin is available or the selected slot is already
            // sold.
            useFreeItem(selectedItem);
        }

        // Same condition as the reroll button in OnEnable, so the shortcut is available exactly
        // when the button is offered.
        if ((GameData.FindInstance().sessionData.inventory.modifiers[(int)Inventory.Modifier.RerollableShop] > 0 && !rerolled) || GameData.FindInstance().BuildVersion.isTrailerBuild)
        {
            if (Input.GetButtonDown("SuperPower1"))
            {
                RerollShop();
            }
        }

        #endregion

    }

    private void ExitShop()
    {
        // Closing also marks the shop tutorial as seen, which keeps the Tutorial child hidden on
        // every later OnEnable.
        this.gameObject.SetActive(false);
        GameMaster.gm.UnPause();
        Cursor.visible = false;

        GameData.FindInstance().contextualTutorialsStatus[1] = true; // Contextual tutorial
        transform.FindChild("Tutorial").gameObject.SetActive(!GameData.FindInstance().contextualTutorialsStatus[1]);
        GameMaster.gm.comboSystem.RefreshCombo();
    }

    public void ShowDesription(int itemIndex)
    {
        // Variant 2, a comparison layout, is used when the inventory already holds an item of the
        // same type and that type is not Other; otherwise variant 1 is used. A sold (null) slot
        // changes no panel but still becomes the selection.
        if (itemsInShop[itemIndex])
            ActiveVariant((GameData.FindInstance().sessionData.inventory.GetItemByType(itemsInShop[itemIndex].GetComponent<ItemInfo>().itemType) && itemsInShop[itemIndex].GetComponent<ItemInfo>().itemType != ItemInfo.ItemType.Other) ? 2 : 1, itemIndex);
        selectedItem = itemIndex;
    }

    void ActiveVariant(int variant, int itemIndex)
    {
        // Variant 1 shows only var1Destription and its parent. Any other value shows both
        // variant-2 panels, the second describing the currently used item of that type.
        if (variant == 1)
        {
            var2Destription_1.transform.parent.gameObject.SetActive(false);
            var1Destription.transform.parent.gameObject.SetActive(true);
            var2Destription_1.SetActive(false);
            var2Destription_2.SetActive(false);
            var1Destription.SetActive(true);

            var1Destription.GetComponent<ItemUI>().SetDisplayedObject(itemsInShop[itemIndex]);
            var1Destription.GetComponent<ItemUI>().DisplayName(itemsInShop[itemIndex]);
        }
        else
        {
            var1Destription.transform.parent.gameObject.SetActive(false);
            var2Destription_1.transform.parent.gameObject.SetActive(true);

            var2Destription_1.SetActive(true);
            var2Destription_2.SetActive(true);
            var1Destription.SetActive(false);

            var2Destription_1.GetComponent<ItemUI>().SetDisplayedObject(itemsInShop[itemIndex]);
            var2Destription_1.GetComponent<ItemUI>().DisplayName(itemsInShop[itemIndex]);

            var2Destription_2.GetComponent<ItemUI>().DisplayCurrentlyUsed(itemsInShop[itemIndex].GetComponent<ItemInfo>().itemType);
        }
    }


    public void DisplayShopPackage(Package package)
    {
        this.package = package;

        // Restocking happens only when needsNewItems is set, so opening the same package again
        // keeps its stock and prices.
        if (needsNewItems == true)
        {
            GenerateNewItems();
            needsNewItems = false;
        }
    }

    void GenerateNewItems()
    {
        // Previous stock objects are destroyed, and the sold markers and slot buttons are reset
        // before the new items are drawn.
        foreach (GameObject item in itemsInShop)
        {
            if (item != null)
                Destroy(item);
        }

        foreach(GameObject go in sold)
        {
            go.SetActive(false);
        }
        foreach(ItemIcon icon in itemsInterfacePictures)
        {
            icon.GetComponentInParent<Button>().interactable = true;
        }

        itemsInShop.Clear();
        itemsPrice.Clear();
        // Zeroing priceModificator lets ShopState apply the ShopPrice discount again to the new
        // base prices.
        priceModificator = 0;
        
        // Exactly three items are drawn, so itemsInterfacePictures, sold and itemsPriceText need
        // at least three entries.
        itemsInShop.Add(package.ChooseItem());
        itemsInShop.Add(package.ChooseItem());
        itemsInShop.Add(package.ChooseItem());

        foreach (GameObject item in itemsInShop)
        {
            // Items are parented to the shop and deactivated, so they stay hidden and serve only
            // as data for the icons until bought.
            item.transform.SetParent(this.transform);
            item.SetActive(false);
        }            

        // Build the GUI
        for (int i = 0; i < itemsInShop.Count; i++)
        {
            itemsInterfacePictures[i].SetDisplayedObject(itemsInShop[i]);
            itemsPriceText[i].text = itemsInShop[i].GetComponent<ItemInfo>().GetPrice().ToString();
            itemsPrice.Add(itemsInShop[i].GetComponent<ItemInfo>().GetPrice());
        }

        ShopState();
    }

    #region Buys
    public void doAccept(int itemIndex)
    {
        // Buying needs enough ink and an unsold slot. With 200 ink and a price of 120, ink drops
        // to 80 and 120 is added to InkSpent in both the global and the session stats; a failed
        // check changes nothing.
        if (itemsPrice[itemIndex] <= GameData.FindInstance().ink && itemsInShop[itemIndex] != null)
        {
            int price = itemsPrice[itemIndex];
            GameData.FindInstance().ink -= itemsPrice[itemIndex];
            GameData.FindInstance().heroStats.statsValues[(int)HeroStats.StatsNames.InkSpent] += price;
            GameData.FindInstance().sessionData.heroStats.statsValues[(int)HeroStats.StatsNames.InkSpent] += price;
            BuyItem(itemIndex);
        }
    }
    void BuyItem(int itemIndex)
    {
        if (itemsInShop[itemIndex] != null)
        {
            // A bought firearm is moved under the player's Animator, at the current firearm's
            // position with unit scale, before the package accepts it.
            if (itemsInShop[itemIndex].GetComponent<Firearm>())
            {
                itemsInShop[itemIndex].transform.SetParent(GameData.FindInstance().sessionData.player.Animator.transform);
                itemsInShop[itemIndex].transform.position = GameData.FindInstance().sessionData.player.GetComponent<PlayerWeaponController>().firearm.transform.position;
                itemsInShop[itemIndex].transform.localScale = new Vector3(1, 1, 1);
            }

            package.Accept(itemsInShop[itemIndex]);
            itemsInShop[itemIndex] = null;
            sold[itemIndex].SetActive(true);
            itemsInterfacePictures[itemIndex].GetComponentInParent<Button>().interactable = false;
            // If this was the last unsold slot, ShopState hides and destroys the package.
            ShopState();
        }
    }

    public void useFreeItem(int itemIndex)
    {
        if (hasFreeItem && itemsInShop[itemIndex] != null)
        {
            // Only the first coin is removed from the inventory and destroyed, since the loop
            // breaks after one pass. The list is emptied, and the next ShopState refills it while
            // the modifier stays positive.
            foreach (GameObject coin in goldCoins)
            {
                GameData.FindInstance().sessionData.inventory.inventoryItems.Remove(coin.GetComponent<InventoryItem>());
                GameData.FindInstance().sessionData.inventory.inventoryItems.Remove(coin.GetComponent<InventoryItem>());
                Destroy(coin);
                break;
            }
            goldCoins.Clear();

            // Recalculating after removing the coin updates FreeItemInShop before BuyItem's
            // ShopState reads it.
            GameData.FindInstance().sessionData.inventory.RecalculateModifiers();
            hasFreeItem = false;
            buttons.DeactivateButton(buttons.RightButtons[1]);
            BuyItem(itemIndex);
        }
    }
    #endregion

    public void ShopState()
    {
        for (int i = 0; i < itemsPrice.Count; i++)
        {
            // Prices above the current ink are dimmed to half alpha and shown in red; affordable
            // ones are opaque and black.
            if(itemsPrice[i] > GameData.FindInstance().ink)
            {
                itemsPriceText[i].transform.parent.gameObject.GetComponent<CanvasGroup>().alpha = 0.5f;
                itemsPriceText[i].color = Color.red;
            }
            else
            {
                itemsPriceText[i].transform.parent.gameObject.GetComponent<CanvasGroup>().alpha = 1;
                itemsPriceText[i].color = Color.black;
            }
            
            if(sold[i].activeInHierarchy)
            {
                itemsInterfacePictures[i].GetComponentInParent<Button>().interactable = false;
                itemsInterfacePictures[i].DeactivateDisplayedValue();
            }
        }

        // emptyShop ends true only when every slot is null, for example after all three items are
        // bought.
        emptyShop = true;
        for(int i = 0; i < itemsInShop.Count; i++)
        {
            if(itemsInShop[i] != null)
            {
                emptyShop = false;
                break;
            }
        }

        //HasItem
        if(GameData.FindInstance().sessionData.inventory.modifiers[(int)Inventory.Modifier.FreeItemInShop] > 0)
        {
            // The coin button shows, as its count, the number of inventory items carrying
            // FreeItemInShop.
            hasFreeItem = true;
            goldCoins = GameData.FindInstance().sessionData.inventory.GetItemsByProperty(Inventory.Modifier.FreeItemInShop);
            buttons.SetSideButton(buttons.RightButtons[1], "GoldCoin", 2, "Q", goldCoins.Count);
            buttons.RightButtons[1].GetComponent<Button>().onClick.AddListener(() => { useFreeItem(selectedItem); });
        }

        RecalculatePrices();

        // Hiding the package
        if (package && emptyShop && package.GetComponentInChildren<Animator>()) // Just to start animation after things get sold
        {
            // The UI selection is cleared before the package plays Hide and is destroyed 0.8
            // seconds later. This runs only when the package has an Animator child.
            MyControllerManager.Get.GetComponent<EventSystem>().SetSelectedGameObject(null);
            package.GetComponentInChildren<Animator>().SetTrigger("Hide");
            package.StartCoroutine(package.DestroyPackage(package.gameObject, 0.8f));
        }
    }

    void RecalculatePrices()
    {
        // The discount is applied only when the modifier changes, and always to the items' own
        // prices, so a new modifier replaces the old discount. Example: a modifier of 20 turns a
        // price of 150 into 120; truncation to int rounds down. Sold slots keep their price.
        if ((GameData.FindInstance().sessionData.inventory.modifiers[(int)Inventory.Modifier.ShopPrice] > 0) && (priceModificator != GameData.FindInstance().sessionData.inventory.modifiers[(int) Inventory.Modifier.ShopPrice]))
        {
            priceModificator = GameData.FindInstance().sessionData.inventory.modifiers[(int) Inventory.Modifier.ShopPrice];
            for (int i = 0; i < itemsPrice.Count; i++)
            {
                if (itemsInShop[i] != null)
                    itemsPrice[i] = (int)(itemsInShop[i].GetComponent<ItemInfo>().GetPrice() * (1.0 - 0.01 * (double)priceModificator));
                // Labels are rewritten for every slot, so a sold slot keeps showing its last
                // price.
                itemsPriceText[i].text = itemsPrice[i].ToString();
            }
        }
    }

    void RerollShop()
    {
        // Only unsold slots are replaced; sold slots stay null and marked. New prices get the
        // discount again through ShopState.
        for (int i = 0; i < itemsInShop.Count; i++)
        {
            if (itemsInShop[i] != null)
            {
                Destroy(itemsInShop[i]);
                // Each replacement is parented and hidden the same way as in GenerateNewItems.
                itemsInShop[i] = package.ChooseItem();
                itemsInShop[i].transform.SetParent(this.transform);
                itemsInShop[i].SetActive(false);
                itemsInterfacePictures[i].SetDisplayedObject(itemsInShop[i]);
                itemsPriceText[i].text = itemsInShop[i].GetComponent<ItemInfo>().GetPrice().ToString();
                itemsPrice[i] = itemsInShop[i].GetComponent<ItemInfo>().GetPrice();
            }
        }
        // Outside a trailer build, this flag stops OnEnable and Update from offering another
        // reroll until the shop is restocked.
        rerolled = true;
        if (!GameData.FindInstance().BuildVersion.isTrailerBuild)
            buttons.DeactivateButton(buttons.LeftButtons[1]);
        // Zeroing priceModificator is what lets RecalculatePrices apply the discount to the newly
        // drawn prices.
        priceModificator = 0;
        ShopState();
    }
}
