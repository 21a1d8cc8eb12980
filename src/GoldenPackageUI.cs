/*
 * Offers two different items drawn from a Package, shows a description of the selected one, and
 * either equips it or takes the package's ink instead. Enabling the object hides the center GUI
 * and shows the cursor, and disabling it reverses both. Button labels are only written if OnEnable
 * has already set the language manager before DisplayShopPackage runs. ShowDesription stores the
 * index that doAccept later uses. Both doAccept and doChooseInk may start the end-of-world
 * cutscene.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;


/// <summary>
/// Controlls interface for the ShopPackage
/// </summary>
public class GoldenPackageUI : MonoBehaviour
{
    public ItemIcon[] itemsInterfacePictures;
    public GameObject var1Description;
    public GameObject var2Description_1;
    public GameObject var2Description_2;
    public Text titleText;

    public List<GameObject> itemsInPackage = new List<GameObject>();
    private Package package;
    private SmartLocalization.LanguageManager languageManager;

    private int selectedItem;

    public GameObject acceptButton;
    public GameObject absorbButton;

    private void OnEnable()
    {
        languageManager = SmartLocalization.LanguageManager.Instance;

        GameMaster.gm.inGameUi.HideGuiElementsInScreenCenter();
        Cursor.visible = true;
        
        titleText.text = languageManager.GetTextValue("Package.Golden.Title");
    }

    void Update()
    {
    }

    void OnDisable()
    {
        Cursor.visible = false;
        GameMaster.gm.inGameUi.ShowGuiElementsInScreenCenter();
    }

    public void DisplayShopPackage(Package package)
    {
        this.package = package;
        GenerateItems();
    }

    private void GenerateItems()
    {
        // Destroys the items still held from the previous display. The slot of an accepted item
        // was set to null, so that item survives.
        for(int i = 0; i < itemsInPackage.Count; i++)
        {
            if (itemsInPackage[i] != null)
            {
                Destroy(itemsInPackage[i]);
            }
        }
        foreach(ItemIcon icon in itemsInterfacePictures)
        {
            icon.GetComponentInParent<Button>().interactable = true;
        }
        itemsInPackage.Clear();

        itemsInPackage.Add(package.ChooseItem());
        itemsInPackage.Add(package.ChooseItem());
        
        // Keeps replacing the second item with a new random legendary instance for as long as its
        // name matches the first, so the two offers always differ by name.
        while(itemsInPackage[0].GetComponent<ItemInfo>().nameOfItem == itemsInPackage[1].GetComponent<ItemInfo>().nameOfItem)
        {
            itemsInPackage[1] = Instantiate(package.AddRandomLegendary());
        }

        // The offered items are parked under the package and hidden until one is accepted.
        foreach(GameObject item in itemsInPackage)
        {
            item.transform.SetParent(package.transform);
            item.SetActive(false);
        }

        // Fills one icon per offered item, so at least two icons are needed.
        for(int i1 = 0; i1 < itemsInPackage.Count; i1++)
        {
            itemsInterfacePictures[i1].SetDisplayedObject(itemsInPackage[i1]);
        }

        if(languageManager)
        {
            // The absorb amount uses integer division on the package's ink value, for example 12 *
            // 2 / 5 = 24 / 5 = 4.
            absorbButton.GetComponentInChildren<Text>().text = languageManager.GetTextValue("Package.Button.Absorb") + " (" + package.instantiated.GetComponent<ItemInfo>().inkValue * 2 / 5 + ")";
            acceptButton.GetComponentInChildren<Text>().text = languageManager.GetTextValue("Package.Button.Equip");
        }

        GameplayTools.HighlightFirstButton(gameObject);
    }
    public void ShowDesription(int itemIndex)
    {
        if (itemsInPackage[itemIndex])
        {
            // Picks variant 2 when the item has a type other than Other and the inventory already
            // holds an item of that type, so both can be compared. Otherwise it picks variant 1.
            ActiveVariant(itemsInPackage[itemIndex].GetComponent<ItemInfo>().itemType != ItemInfo.ItemType.Other ? (GameData.FindInstance().sessionData.inventory.GetItemByType(itemsInPackage[itemIndex].GetComponent<ItemInfo>().itemType) ? 2 : 1) : 1, itemIndex);
        }
        // The index is stored even when that slot is empty.
        this.selectedItem = itemIndex;
    }

    /// <summary>
    /// Variant 1 shows a single description panel. Any other value shows the new item next to the
    /// currently used item of the same type.
    /// </summary>
    private void ActiveVariant(int variant, int itemIndex)
    {
        if (variant == 1)
        {
            var2Description_1.transform.parent.gameObject.SetActive(false);
            var1Description.transform.parent.gameObject.SetActive(true);

            var2Description_1.SetActive(false);
            var2Description_2.SetActive(false);
            var1Description.SetActive(true);

            var1Description.GetComponent<ItemUI>().SetDisplayedObject(itemsInPackage[itemIndex]);
            var1Description.GetComponent<ItemUI>().DisplayName(itemsInPackage[itemIndex]);
        }
        else
        {
            var1Description.transform.parent.gameObject.SetActive(false);
            var2Description_1.transform.parent.gameObject.SetActive(true);

            var2Description_1.SetActive(true);
            var2Description_2.SetActive(true);
            var1Description.SetActive(false);

            var2Description_1.GetComponent<ItemUI>().SetDisplayedObject(itemsInPackage[itemIndex]);
            var2Description_1.GetComponent<ItemUI>().DisplayName(itemsInPackage[itemIndex]);
            var2Description_2.GetComponent<ItemUI>().DisplayCurrentlyUsed(itemsInPackage[itemIndex].GetComponent<ItemInfo>().itemType);
        }
    }

    public void doAccept()
    {
        // Before a firearm is handed over, it is reparented to the player's animator, moved to the
        // current firearm's position and given unit scale.
        if(itemsInPackage[selectedItem].GetComponent<ItemInfo>().itemType == ItemInfo.ItemType.Firearm)
        {
            itemsInPackage[selectedItem].transform.SetParent(GameData.FindInstance().sessionData.player.Animator.transform);
            itemsInPackage[selectedItem].transform.position = GameData.FindInstance().sessionData.player.GetComponent<PlayerWeaponController>().firearm.transform.position;
            itemsInPackage[selectedItem].transform.localScale = new Vector3(1f, 1f, 1f);
        }
        package.Accept(itemsInPackage[selectedItem]);
        // Clearing the slot keeps the next GenerateItems from destroying the accepted item.
        itemsInPackage[selectedItem] = null;
        Cursor.visible = false;
        gameObject.SetActive(false);
        GameMaster.gm.UnPause();

        // This runs after UnPause, so the last package on a world pauses the game again for the
        // cutscene.
        EndWorldCutScene();
    }
    public void doChooseInk()
    {
        package.ChooseInk();
        Cursor.visible = false;
        EndWorldCutScene();
        gameObject.SetActive(false);
    }
    private void EndWorldCutScene()
    {
        // The cutscene only starts for the last package on the world, and it pauses the game with
        // the UI root.
        if (package.lastPackageOnWorld)
        {
            GameMaster.gm.inGameUi.endWorldCutscene.SetActive(true);
            GameMaster.gm.Pause(UIRoot.Get.gameObject);
        }
    }
}
