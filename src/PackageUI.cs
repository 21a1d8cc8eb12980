/*
 * Runs the panel shown when a package is opened: it shows the item inside and lets the player
 * equip it, absorb it for ink, or swap it for another. SetDisplayedPackage is the entry point; it
 * stores the package and picks one of two layouts, a single-item view or a side-by-side comparison
 * with the item of the same type already held. Update redraws the item pictures each frame and
 * sets whether the change button shows. The package's instantiated object is shared state that
 * ChangeContent and the trailer-build keys replace before calling SetDisplayedPackage again.
 * doAccept and doChooseInk close the panel.
 */
using UnityEngine;
using UnityEngine.UI;
using SmartLocalization;

public class PackageUI : MonoBehaviour {

	public GameObject var1MainBox;
	public GameObject var1TxtInfo;
	public GameObject originInfo;
	public ItemIcon var1picOfContent;
	
	public GameObject var2MainBox;
	public GameObject var2TxtInfo;
	bool secondVariant;
	public ItemIcon var2picOfContentNew;
    public ItemIcon var2picOfContentCurrent;
	
	public GameObject changeButton;
	public GameObject acceptButton;
    public GameObject absorbButton;

    public Text issueNumberOriginText;
    public Text issueTitleOriginText;


    GameObject title;
    Text titleText;

    private Package package;

    public Text foundText;

    private bool hasBeenChanged = false;
	
	private PlayerWeaponController playerWeaponController;

	private LanguageManager languageManager;
    private bool firstUpdate;

    void Awake()
    {
        // The parent object survives scene loads, so the panel and its cached references persist
        // between levels.
        DontDestroyOnLoad(transform.parent.gameObject);
    }

	// Use this for initialization
	void Start () {
		languageManager = LanguageManager.Instance;
		playerWeaponController = GameData.FindInstance ().sessionData.player.GetComponent<PlayerWeaponController> ();

        title = GameObject.Find("TitleText");
        
        titleText = title.GetComponent<Text>();

        // The panel starts hidden once references are cached. OnEnable and OnDisable then pair up
        // to hide and restore the centre-screen GUI and the cursor.
        gameObject.SetActive(false);

	}

	void OnEnable()
	{
        hasBeenChanged = false;
		if (GameMaster.gm.inGameUi) {
			GameMaster.gm.inGameUi.HideGuiElementsInScreenCenter();
		}
		Cursor.visible = true;

        foundText.text = SmartLocalization.LanguageManager.Instance.GetTextValue("Package.FoundTxt");

        // The tutorial child shows only while the first contextual tutorial flag is false.
        transform.FindChild("Tutorial").gameObject.SetActive(!GameData.FindInstance().contextualTutorialsStatus[0]);

		GameplayTools.HighlightFirstButton (gameObject);
        // Consumed by the next Update, which fires the accept button's highlight trigger once per
        // opening.
        firstUpdate = true;
    }

	void OnDisable() {
		Cursor.visible = false;
		GameMaster.gm.inGameUi.ShowGuiElementsInScreenCenter();
	}

	public void SetDisplayedPackage(Package package)
	{
        this.package = package;

        // The title comes from the localization key "Item." plus the item's nameOfItem; see
        // ItemTitle.
        titleText.text = ItemTitle(package.instantiated);

        // Comparison layout 2 is used when the inventory returns an item of the same type and the
        // type is not Other. Otherwise the single layout 1 is used.
        ActiveVariant (GameData.FindInstance ().sessionData.inventory.GetItemByType (package.instantiated.GetComponent<ItemInfo> ().itemType) && package.instantiated.GetComponent<ItemInfo> ().itemType != ItemInfo.ItemType.Other? 2 : 1);

        if (languageManager)
        {
			// The absorb label shows two fifths of the item's inkValue, e.g. an inkValue of 10
			// gives "(4)".
			absorbButton.GetComponentInChildren<Text> ().text = languageManager.GetTextValue ("Package.Button.Absorb") +" ("+package.instantiated.GetComponent<ItemInfo> ().inkValue*2/5+")";
			acceptButton.GetComponentInChildren<Text> ().text = languageManager.GetTextValue ("Package.Button.Equip");
			changeButton.GetComponentInChildren<Text> (true).text = languageManager.GetTextValue ("Package.Button.Change");
        }

        GameplayTools.HighlightFirstButton(gameObject);
    }

	void Update () {

		CreatePicture ();

		// The change button shows while inventory modifier 55 is positive and this package has not
		// yet been changed, or at any time in a trailer build.
		if ((GameData.FindInstance ().sessionData.inventory.modifiers [55] > 0 && !hasBeenChanged) || GameData.FindInstance().BuildVersion.isTrailerBuild)
		{
			changeButton.SetActive(true);
		}
		else {
			changeButton.SetActive(false);
		}

        if (GameData.FindInstance().BuildVersion.isTrailerBuild) {
            if (Input.GetKeyDown(KeyCode.F3)) {
                // F3 picks a random category from 0 to 3, since the integer Random.Range excludes
                // its upper bound. It then moves the new object to the firearm's position and
                // parents it to the player's animator at unit scale. F4 to F8 pick categories 4 to
                // 8 and only swap the displayed item.
                GetRandomBodyPart(Random.Range(0, 4));
                package.instantiated.transform.position = playerWeaponController.firearm.transform.position;
                package.instantiated.transform.SetParent(GameData.FindInstance().sessionData.player.Animator.transform, true);
                package.instantiated.transform.localScale = new Vector3(1f, 1f, 1f);
			}
            if (Input.GetKeyDown(KeyCode.F4)) {
                GetRandomBodyPart(4);
            }
            if (Input.GetKeyDown(KeyCode.F5)) {
                GetRandomBodyPart(5);
            }
            if (Input.GetKeyDown(KeyCode.F6)) {
                GetRandomBodyPart(6);
            }
            if (Input.GetKeyDown(KeyCode.F7)) {
                GetRandomBodyPart(7);
            }
            if (Input.GetKeyDown(KeyCode.F8)) {
                GetRandomBodyPart(8);
            }
        }

        //Updates needed to adjust the highlitghted button
        if (firstUpdate) {
            acceptButton.GetComponent<Animator>().SetTrigger("Highlighted");
            firstUpdate = false;
        }
	}

    private void GetRandomBodyPart(int type) {
        // Needs a stored list for this type with at least one prefab. The old item is destroyed, a
        // random clone takes its place, and the whole display is rebuilt.
        ListGameObjectWrapper list = package.storedItemsByType[type];
        GameObject go = (GameObject)Instantiate(list.list[Random.Range(0, list.list.Count)]);
        Destroy(package.instantiated);
        package.instantiated = go;
        SetDisplayedPackage(package);
    }

    /// <summary>
    /// Layout 1 shows only the package item. Layout 2 also shows what the player currently holds
    /// for comparison: the equipped firearm, the grenade in use, or for other types the inventory
    /// item of that type.
    /// </summary>
    void CreatePicture () {
		if (!secondVariant) {
			var1picOfContent.SetDisplayedObject(package.instantiated);
		
		} else {
			var2picOfContentNew.SetDisplayedObject(package.instantiated);
			if(package.instantiated.GetComponent<ItemInfo>().itemType == ItemInfo.ItemType.Firearm)
			{
				var2picOfContentCurrent.SetDisplayedObject(playerWeaponController.firearm.gameObject, package.instantiated);
			}
			else if(package.instantiated.GetComponent<ItemInfo>().itemType == ItemInfo.ItemType.Grenade)
			{
				var2picOfContentCurrent.SetDisplayedObject(playerWeaponController.gameObject.GetComponent<Granades>().usedGranade, package.instantiated);
			}
			else
			{
				var2picOfContentCurrent.SetDisplayedObject(GameData.FindInstance().sessionData.inventory.GetInventoryItemByType(package.instantiated.GetComponent<ItemInfo>().itemType).gameObject, package.instantiated);
			}
		}

    }
	

	
	private void ActiveVariant(int variant){
		if (variant == 1) {
			var2MainBox.SetActive (false);
			var2TxtInfo.SetActive(false);
			var1MainBox.SetActive (true);
			var1TxtInfo.SetActive(true);
            originInfo.SetActive(true);
            secondVariant = false;
			
			var1TxtInfo.transform.FindChild("Panel_01").GetComponent<ItemUI> ().SetDisplayedObject(package.instantiated);
			var1TxtInfo.transform.FindChild ("Panel_01").GetComponent<ItemUI> ().DisplayName (package.instantiated);
			// An origin number of zero hides the origin block. A non-zero number shows "#number"
			// and a quoted title from the key "Package.OriginInfo.<number>".
			if (package.instantiated.GetComponent<ItemInfo>().numberComicOrigin != 0){
				issueNumberOriginText.transform.parent.gameObject.SetActive(true);

                issueNumberOriginText.text = languageManager.GetTextValue("Package.OriginInfo.Title") + " #" + package.instantiated.GetComponent<ItemInfo>().numberComicOrigin;
                issueTitleOriginText.text = "\"" + languageManager.GetTextValue("Package.OriginInfo." + package.instantiated.GetComponent<ItemInfo>().numberComicOrigin) + "\"";

            }else{
				issueNumberOriginText.transform.parent.gameObject.SetActive(false);
			}
		} else if (variant == 2) {
			var1MainBox.SetActive (false);
			var1TxtInfo.SetActive(false);
            originInfo.SetActive(false);
            var2MainBox.SetActive (true);
			var2TxtInfo.SetActive(true);
			secondVariant = true;
			
			var2TxtInfo.transform.FindChild("Panel_01").GetComponent<ItemUI> ().SetDisplayedObject(package.instantiated);
			var2TxtInfo.transform.FindChild ("Panel_01").GetComponent<ItemUI> ().DisplayName (package.instantiated);
			var2TxtInfo.transform.FindChild ("Panel_02").GetComponent<ItemUI> ().DisplayCurrentlyUsed(package.instantiated.GetComponent<ItemInfo>().itemType);

			// The comparison layout never shows origin info.
			issueNumberOriginText.transform.parent.gameObject.SetActive(false);
		}

	}

	public void doAccept(){
		GameMaster.gm.UnPause ();

		package.Accept (package.instantiated);
		
		Cursor.visible = false;
		
        // Deactivating triggers OnDisable, which brings the centre-screen GUI back before any
        // end-of-world cutscene is shown.
        gameObject.SetActive(false);

        EndWorldCutScene();
    }

	public void doChooseInk(){
        package.ChooseInk();

        Cursor.visible = false;

        gameObject.SetActive(false);

        EndWorldCutScene();
    }

	void OnMouseEnter(){
		Cursor.visible = true;
	}

    private string ItemTitle(GameObject item) {
        return languageManager.GetTextValue("Item." + item.GetComponent<ItemInfo>().nameOfItem);
    }

	public void ChangeContent()
	{
        // Once set, Update hides the change button, so outside trailer builds only one swap per
        // opening is offered.
        hasBeenChanged = true;

        // The current item is destroyed before package.ChooseItem, and SetDisplayedPackage then
        // redraws from the package's instantiated object.
        Destroy(package.instantiated);
        
		package.ChooseItem ();

		SetDisplayedPackage (package);
	}

    void EndWorldCutScene()
    {
        // Only the last package in the world opens the end-world cutscene after the panel closes.
        if (package.lastPackageOnWorld == true)
        {
            GameMaster.gm.inGameUi.endWorldCutscene.SetActive(true);
        }
    }
}
