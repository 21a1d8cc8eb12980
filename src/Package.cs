using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using System.Linq;
using SmartLocalization;

/// <summary>
/// Class to handle the presentation of Packages to the user
/// </summary>
public class Package : MonoBehaviour
{
	private PackageUI UI;
	private ShopUI shopUI;
	private GoldenPackageUI goldenPackageUI;
	private int randomNumber;
	private bool showGUI = false;

	/// <summary>
	/// Instantiated Item
	/// </summary>
	[HideInInspector]
	public GameObject instantiated;

	/// <summary>
	/// Number Of Granade that are inside this package
	/// </summary>
	[HideInInspector]
	public int numberOfGranades;

	/// <summary>
	/// Potential items in this Package stored by type
	/// </summary>
	public List<ListGameObjectWrapper> storedItemsByType = new List<ListGameObjectWrapper>();

	/// <summary>
	/// The stored items.
	/// </summary>
	List<GameObject> storedItems = new List<GameObject>();

	/// <summary>
	/// The stored items expo sequence for expo purposes only
	/// </summary>
	public List<ListGameObjectWrapper> storedItemsExpoSequence = new List<ListGameObjectWrapper>();

	/// <summary>
	/// Player Weapon Controller Reference
	/// </summary>
	PlayerWeaponController playerWeaponController;

	/// <summary>
	/// The player.
	/// </summary>
	PlatformerCharacter2D player;

	/// <summary>
	/// Package Value
	/// </summary>
	public int packageValue;

	/// <summary>
	/// The granades damage.
	/// </summary>
	[HideInInspector]
	public int granadesDamage;

	/// <summary>
	/// The canvas pop up.
	/// </summary>
	[HideInInspector]
	public GameObject canvasPopUp;

	/// <summary>
	/// Should the package accept its contents automatically
	/// </summary>
	public bool autoAccept;

	/// <summary>
	/// Defines if Package is Shop or not
	/// </summary>
	public bool isShop;

	/// <summary>
	/// A flag to check if this is a Golden (upgraded from 3 stars) Package
	/// </summary>
	public bool isGolden;

	/// <summary>
	/// Marks this package as the last one on the world
	/// </summary>
	public bool lastPackageOnWorld;

	/// <summary>
	/// The active animator used to control the present state of the package
	/// </summary>
	[HideInInspector]
	public Animator activeAnimator;

	/// <summary>
	/// Flag that defines if current victory was flawless
	/// </summary>
	[HideInInspector]
	public bool flawlessVictory = false;

	//flag to activate logging on generated items
	public bool DebugLogModifiers;

	/// <summary>
	/// List of blockades so our particle effects on boss defeat work on all packages
	/// </summary>
	[HideInInspector]
	public List<BlockadeWall> blockadeWalls;

	/// <summary>
	/// The package open sound.
	/// </summary>
	public SoundTrigger packageOpenSound;

	//flag to check if we changed the shader of the golden package particles
	bool hasGoldenPackageBeenShown;

	/// <summary>
	/// The text to be displayed when the item is about to be collected.
	/// </summary>
	string popUpText;

	/// <summary>
	/// The player comments
	/// </summary>
	public List<string> playerComments = new List<string>();

	#region Unity Lifecycle

	void Awake()
	{

	}

	/// <summary>
	/// Initializes the instance.
	/// </summary>
	void Start()
	{
		// Any level that has bosses turns the package golden. This has to be set before
		// SetProperGraphics and before the item filter, both of which read isGolden.
		if(World.FindInstance().currentLevel.description.bosses.Count > 0)
		{
			isGolden = true;
		}

		SetProperGraphics();
		//Find all possible items by type based on player progress
		foreach(var itemList in storedItemsByType)
		{
			foreach(var item in itemList.list)
			{
				var info = item.GetComponent<ItemInfo>();
				//check the actual world
				if(info.worldAssignment <= World.FindInstance().worldIndex)
				{
					//Check rarity if its not a golden package or the same rarity required for a golden package
					if((isGolden && info.itemRarity == ItemInfo.ItemRarity.Legendary) || (!isGolden && info.itemRarity != ItemInfo.ItemRarity.Legendary))
					{
						//also check if its been assigned to a boss, if thats the case the player needs to have won before
						if(GameData.FindInstance().heroStats.winCount[(int)info.requiredBoss] > 0 || info.requiredBoss == DamageSource.NotSet)
						{
							storedItems.Add(item);
						}
					}
				}
			}
		}

		//debug check to see if we are just trying to instance a single item
		if(GetComponentInChildren<ItemInfo>(true))
		{
			storedItems.Clear();
			storedItems.Add(GetComponentInChildren<ItemInfo>(true).gameObject);
		}
			
			
		//caches the UI depending on the type of package
		if(!isShop)
		{
			UI = CommonTools.GetComponentInHierarchy<PackageUI>(GameObject.Find("UI").transform);
		}

		if(isGolden)
		{
			goldenPackageUI = CommonTools.GetComponentInHierarchy<GoldenPackageUI>(GameObject.Find("UI").transform);
		}
		else
		{
			if(isShop)
			{
				shopUI = CommonTools.GetComponentInHierarchy<ShopUI>(GameObject.Find("UI").transform);
			}
		}

		//caches the needed data from the player and the weapon controller
		player = GameData.FindInstance().sessionData.player;
		playerWeaponController = GameData.FindInstance().sessionData.player.GetComponent<PlayerWeaponController>();
		//start with hidden text
		StartCoroutine(HideCanvasPopUpOnStart());
		//checks if this package should auto accept its contents.
		if(autoAccept)
		{
			// Auto accept takes the item immediately without showing a prompt, then unpauses the
			// game.
			Accept(ChooseItem());
			GameMaster.gm.UnPause();
		}

		playerComments.Add("PackageTxt1");
		playerComments.Add("PackageTxt2");
		playerComments.Add("PackageTxt3");

		UpdateText();

	}
	/// <summary>
	/// unity lifecycle called when the instantiated prefab has control enabled
	/// </summary>
	void OnEnable()
	{
		StartCoroutine(HideCanvasPopUpOnStart());
	}
	/// <summary>
	/// This waits for the end of the frame so that the child Canvas exists before its image and
	/// text are faded to zero.
	/// </summary>
	IEnumerator HideCanvasPopUpOnStart()
	{
		yield return new WaitForEndOfFrame();
		canvasPopUp = GetComponentInChildren<Canvas>().gameObject;
		canvasPopUp.GetComponentInChildren<Image>().CrossFadeAlpha(0f,0,true);
		canvasPopUp.GetComponentInChildren<Text>().CrossFadeAlpha(0f,0,true);
	}
		

	#endregion
	#region Package Functionality

	/// <summary>
	/// Adds a random legendary to the 3 or 2 items avaible at the end of the golden package
	/// </summary>
	/// <returns>The random legendary.</returns>
	public GameObject AddRandomLegendary()
	{
		List<GameObject> availableItems = new List<GameObject>();
		//Find all possible items by type based on player progress
		foreach(var itemList in storedItemsByType)
		{
			foreach(var item in itemList.list)
			{
				var info = item.GetComponent<ItemInfo>();
				//check the actual world
				if(info.worldAssignment <= World.FindInstance().worldIndex)
				{
					//Check rarity if its not a golden package or the same rarity required for a golden package
					if(info.itemRarity == ItemInfo.ItemRarity.Legendary)
					{
						//also check if its been assigned to a boss, if thats the case the player needs to have won before
						if(GameData.FindInstance().heroStats.winCount[(int)info.requiredBoss] > 0 || info.requiredBoss == DamageSource.NotSet)
						{
							availableItems.Add(item);
						}
					}
				}
			}
		}

		// When no legendary item qualifies, Random.Range(0,0) returns 0 and the indexing throws.
		return availableItems[Random.Range(0,availableItems.Count)];
	}

	public void SetProperGraphics()
	{
		if(isShop)
		{
			transform.FindChild("Graphics").gameObject.SetActive(false);
			transform.FindChild("GoldenGraphics").gameObject.SetActive(false);
			transform.FindChild("ShopGraphics").gameObject.SetActive(true);
			activeAnimator = transform.FindChild("ShopGraphics").GetComponent<Animator>();
		}
		else
		{
			if(isGolden)
			{
				transform.FindChild("Graphics").gameObject.SetActive(false);
				transform.FindChild("ShopGraphics").gameObject.SetActive(false);
				transform.FindChild("GoldenGraphics").gameObject.SetActive(true);
				activeAnimator = transform.FindChild("GoldenGraphics").GetComponent<Animator>();
			}
			else
			{
				activeAnimator = transform.FindChild("Graphics").GetComponent<Animator>();
			}
		}
	}

    /// <summary>
    /// Choose the item that this Package will give to the player
    /// </summary>
    /// <returns></returns>
    public GameObject ChooseItem()
	{
		GameObject chosenItem = null;
		//expo build mode
		if(GameData.FindInstance().BuildVersion.isExpoBuild && CheckItemSequence() && !isGolden&&!isShop)
		{
			chosenItem = storedItemsExpoSequence[GameData.FindInstance().expoChosenItem].list[Random.Range(0, storedItemsExpoSequence[GameData.FindInstance().expoChosenItem].list.Count)];
			GameData.FindInstance().expoChosenItem++;
		}
		else
		{
			//first do a roll for rarity
			List<GameObject> objectsOfType = ChooseObjectsOfType();
			List<int> itemGenerationChances = GameData.FindInstance().sessionData.ItemRarityGenerationChances;

			bool hasDuplicate;
			int iteration = 0;
			// The loop stops after 100 picks or on the first pick that is not a duplicate. When
			// the limit runs out, the last chosen item is kept even if it duplicates the
			// inventory. Picks skipped by the potion and repair kit checks do not count toward the
			// limit.
			do
			{

				// If no item of the rolled type is available, a new type is rolled and the
				// iteration still counts toward the limit.
				if (objectsOfType.Count > 0)
				{
					List<int> itemRarityChances = new List<int>();

					foreach (var item in objectsOfType)
					{
						int weight = 1;
						ItemInfo info = item.GetComponent<ItemInfo>();
						//apply static weight to common items
						if (info.itemRarity == ItemInfo.ItemRarity.Common)
						{
							weight = 10;
						}
						//also lesser weight to higher rarity items
						if (info.itemRarity == ItemInfo.ItemRarity.Rare)
						{
							weight = 3;
						}
						if (info.itemRarity == ItemInfo.ItemRarity.Epic)
						{
							weight = 2;
						}
						if (info.itemRarity == ItemInfo.ItemRarity.Legendary)
						{
							weight = 1;
						}

						itemRarityChances.Add(weight * itemGenerationChances[(int)info.itemRarity]);
					}

					//do the rarity chance roll
					chosenItem = objectsOfType[GameplayTools.ChooseFromOddsTable(itemRarityChances)];
				}
				else
				{
					objectsOfType = ChooseObjectsOfType();
					Debug.LogWarning("Choosing new object type...");
					iteration++;
					continue;
				}

				iteration++;

				// Outside the editor, an editor-only pick is removed from the pool and the loop
				// tries again. Its iteration still counts toward the limit.
				if (!Application.isEditor && chosenItem.GetComponent<ItemInfo>().editorOnly)
				{
					objectsOfType.Remove(chosenItem);
				}
				else
				{
					if (chosenItem.GetComponent<Consumable>())
					{
						Consumable consumable = chosenItem.GetComponent<Consumable>();
						SessionData sessionData = GameData.FindInstance().sessionData;
						//discard a potion if too full
						if (consumable.typeOfConsumable == Consumable.ConsumableType.Potion && sessionData.GetHealthPercent() > 75f)
						{
							objectsOfType.Remove(chosenItem);
							continue;
						}

						if (consumable.typeOfConsumable == Consumable.ConsumableType.RepairKit)
						{
							if (sessionData.GetTotalArmor() == 0 || sessionData.GetTotalArmor() == sessionData.GetArmor())
							{
								objectsOfType.Remove(chosenItem);
								continue;
							}
						}
					}
					//check if we got duplicated items, if we did then roll again
					hasDuplicate = false;

					// An item counts as a duplicate when the equipped item of the same type has a
					// name that contains this prefab's name. An instance named "Gun(Clone)"
					// therefore matches the prefab named "Gun".
					GameObject duplicatedItem = GameData.FindInstance().sessionData.inventory.GetItemByType(chosenItem.GetComponent<ItemInfo>().itemType);
					if (duplicatedItem && duplicatedItem.name.Contains(chosenItem.name))
					{
						hasDuplicate = true;
						Debug.LogWarning("Chosen duplicate item, rerolling...");
					}



					if (!hasDuplicate)
					{
						break;
					}
				}
			} while(iteration < 100);

			//reset the selected item chances
			int rarityIndex = (int)chosenItem.GetComponent<ItemInfo>().itemRarity;
			// The rarity that was just picked drops to zero and every rarity then gains one. The
			// picked rarity therefore ends at 1 while the others keep climbing, which makes a
			// repeat of the same rarity less likely on the next package.
			GameData.FindInstance().sessionData.ItemRarityGenerationChances[rarityIndex] = 0;

			//reroll the item chances
			for (int i = 0; i < GameData.FindInstance().sessionData.ItemRarityGenerationChances.Count; i++)
			{
				GameData.FindInstance().sessionData.ItemRarityGenerationChances[i]++;
			}
		}

		instantiated =	CreateItem(chosenItem);
		instantiated.SetActive(true);
		AddRandomProperties(instantiated);
		return instantiated;
	}

	/// <summary>
	/// Creates the item.
	/// </summary>
	/// <returns>The item.</returns>
	/// <param name="chosenItem">Chosen item.</param>
	public GameObject CreateItem(GameObject chosenItem)
	{
		// checks in the available objects which type is the one that was selected
		if (chosenItem.GetComponent<Firearm>())
		{
			instantiated = Instantiate(chosenItem, playerWeaponController.firearm.transform.position, Quaternion.identity) as GameObject;

			// processes firearm item in a different way than the rest of items
			float randomReload = Random.Range(instantiated.GetComponent<Firearm>().reloadTime, 1.2f * instantiated.GetComponent<Firearm>().reloadTime);
			// Random.Range with two ints excludes the upper bound, and here both bounds are
			// maxSpeed, so the result is always maxSpeed.
			int randomSpeed = Random.Range(instantiated.GetComponent<Firearm>().maxSpeed, Mathf.FloorToInt(1 * instantiated.GetComponent<Firearm>().maxSpeed));

			int randomClipSize = instantiated.GetComponent<Firearm>().gunClipSize;
			// This multiplier is 1 in the first world and 1.5 in later worlds. Example: a gun with
			// damage 10 rolls between 10 and 11 in the first world, and between 10 and 17 later
			// on.
			float worldIndex  = World.FindInstance().worldIndex == 0 ? 1f : 1.5f;


			float randomDamage = Random.Range(instantiated.GetComponent<Firearm>().GetDamage(), Mathf.FloorToInt(1.2f * worldIndex * instantiated.GetComponent<Firearm>().GetDamage()));
			float randomFireRate = instantiated.GetComponent<Firearm>().fireRate;
			instantiated.transform.SetParent(player.Animator.transform, true);
			instantiated.transform.localScale = new Vector3(1f, 1f, 1f);

			instantiated.GetComponent<Firearm>().ChangeSpeed(randomSpeed);
			instantiated.GetComponent<Firearm>().ChangeReloadTime(randomReload);
			instantiated.GetComponent<Firearm>().ChangeClipSize(randomClipSize);
			instantiated.GetComponent<Firearm>().damage = Mathf.FloorToInt(randomDamage);
			instantiated.GetComponent<Firearm>().fireRate = randomFireRate;

		}
		else
		{
			if (chosenItem.GetComponent<InventoryItem>())
			{
				instantiated = Instantiate(chosenItem, GameData.FindInstance().sessionData.inventory.transform.position, Quaternion.identity) as GameObject;
				if (instantiated.GetComponent<ItemInfo>().itemType == ItemInfo.ItemType.SuperPower)
				{
					SuperPowerParameters powerParam = instantiated.GetComponent<SuperPowerParameters>();
					float randomDuration = Random.Range(powerParam.duration, 1.20f * powerParam.duration);
					// Integer bounds are used, so the upper bound is excluded. Example: 10
					// required charges rolls a value from 9 to 10.
					int randomCharge = Random.Range(Mathf.FloorToInt(0.9f * powerParam.requiredCharges),Mathf.FloorToInt(1.1f * powerParam.requiredCharges));

					powerParam.duration = (int)randomDuration;
					powerParam.requiredCharges = randomCharge;

					switch (powerParam.power)
					{
						case PlatformerCharacter2D.Powers.BulletTime:
							// The time modifier is rounded to two decimal places, and the rage
							// weapon speed modifier is rounded to one decimal place.
							powerParam.timeModifier = Mathf.Round(Random.Range(0.90f, 1.20f) * powerParam.timeModifier * 100f) / 100f;
							break;
						case PlatformerCharacter2D.Powers.OverCharge:
							powerParam.rageCriticalModifier = Random.Range(Mathf.FloorToInt(0.9f * powerParam.rageCriticalModifier),Mathf.FloorToInt(1.1f * powerParam.rageCriticalModifier));
							powerParam.rageWeaponSpeedModifier = Mathf.Round(Random.Range(1.1f * powerParam.rageWeaponSpeedModifier,1.3f * powerParam.rageWeaponSpeedModifier) * 10f) / 10f;
							break;
						case PlatformerCharacter2D.Powers.IceBlast:
							powerParam.radius = Random.Range(Mathf.FloorToInt(0.9f * powerParam.radius), Mathf.FloorToInt(1.1f * powerParam.radius));
							break;
						case PlatformerCharacter2D.Powers.AutoTurret:
							powerParam.turretDamage = Random.Range(Mathf.FloorToInt(0.9f * powerParam.turretDamage), Mathf.FloorToInt(1.1f * powerParam.turretDamage));
							break;
						case PlatformerCharacter2D.Powers.AutoDrone:
							powerParam.droneDamage = Random.Range(Mathf.FloorToInt(0.9f * powerParam.droneDamage), Mathf.FloorToInt(1.1f * powerParam.droneDamage));
							break;
						default:
							break;
					}


				}
			}
			else
			{
				if (chosenItem.GetComponent<Explosion>())
				{
					instantiated = Instantiate(chosenItem, GameData.FindInstance().sessionData.inventory.transform.position, Quaternion.identity) as GameObject;
					// The grenade stays inactive with doExplode off, so it does not go off until
					// Accept attaches it to the player. Its damage rolls from the base value up to
					// just under 1.6 times the base, because the int upper bound is excluded.
					instantiated.SetActive(false);
					instantiated.GetComponent<Explosion>().doExplode = false;
					//give variable properties to this explosions
					instantiated.GetComponent<Explosion>().SetDamage(Random.Range(instantiated.GetComponent<Explosion>().GetDamage(), (int)(1.6f*instantiated.GetComponent<Explosion>().GetDamage())));
				}
				else
				{

					if (chosenItem.GetComponent<Consumable>())
					{
						instantiated = Instantiate(chosenItem, GameData.FindInstance().sessionData.transform.position, Quaternion.identity) as GameObject;
					}
				}
			}
		}


		return instantiated;
	}

	/// <summary>
	/// Used in expo builds only
	/// Checks if the current item sequence exist
	/// </summary>
	/// <returns><c>true</c>, if item sequence was checked, <c>false</c> otherwise.</returns>
	public bool CheckItemSequence()
	{
		return storedItemsExpoSequence.Count > GameData.FindInstance().expoChosenItem && storedItemsExpoSequence[GameData.FindInstance().expoChosenItem].list.Count >0;
	}

	/// <summary>
	/// Chooses the objects of type.
	/// </summary>
	/// <returns>The objects of type.</returns>
	List<GameObject> ChooseObjectsOfType()
	{
		// This works on a copy, so doubling index 6 only affects this one roll. The stored list
		// needs at least seven entries.
		List<int> itemTypeChances = new List<int>(GameData.FindInstance().sessionData.ItemTypeGenerationChances);
		//apply fix to favor consumables
		itemTypeChances[6]*=2;
		//find the winner
		int itemTypeIndex = GameplayTools.ChooseFromOddsTable(itemTypeChances);
		//refresh the counters
		for (int i = 0; i < GameData.FindInstance().sessionData.ItemTypeGenerationChances.Count; i++)
		{
			GameData.FindInstance().sessionData.ItemTypeGenerationChances[i]++;
		}
		//force the consumables to regenerate next time
		GameData.FindInstance().sessionData.ItemTypeGenerationChances[6]++;
		GameData.FindInstance().sessionData.ItemTypeGenerationChances[itemTypeIndex] = 0;


		//return the items of the chosen type
		List<GameObject> objects = new List<GameObject>();

		foreach(var item in storedItems)
		{
			ItemInfo info = item.GetComponent<ItemInfo>();
			// The type index is compared with the ItemType enum value, so the order of the chance
			// list has to follow the enum order.
			if((int)info.itemType == itemTypeIndex)
			{
				objects.Add(item);
			}

		}

		return objects;
	}

	/// <summary>
	/// The loop repeats until one of the branches applies, so it only ends when the clip size
	/// satisfies some case. Case 2 always applies, which guarantees that it ends. When isLegendary
	/// is false, nothing changes.
	/// </summary>
	int EnhanceWeapon(bool isLegendary, ref int clipSize,ref float reloadTime, ref float damage, ref float fireRate)
	{
		
		bool shouldDoModification = isLegendary;
		Inventory.Modifier mod = Inventory.Modifier.NumModifiers;
		while(shouldDoModification)
		{
			int choice = Random.Range(0,5);
			switch(choice)
			{
			case 0:
				if(clipSize>2 && clipSize < 5)
				{
					reloadTime  = reloadTime*0.5f;
					Debug.Log("reloadTime *= 0.5f;");
					mod = Inventory.Modifier.EnhancedReloadingSpeed;
					shouldDoModification = false;
				}	
				break;
			case 1:
				if(clipSize > 2)
				{
					// Mathf.FloorToInt(1.75f) is 1, so the clip size stays the same.
					clipSize = clipSize*Mathf.FloorToInt(1.75f);
					Debug.Log("clipSize *= Mathf.FloorToInt(1.75f);");
					mod = Inventory.Modifier.EnhancedClipSize;
					shouldDoModification = false;
				}
				break;
			case 2:
				damage   = damage*1.5f;
				shouldDoModification = false;
				mod = Inventory.Modifier.EnhancedDamage;
				break;
			case 3:
				if(clipSize > 5)
				{
					fireRate = fireRate*1.5f;
					shouldDoModification = false;
					mod = Inventory.Modifier.EnhancedFireRate;
					Debug.Log("fireRate *= 1.5f;");
				}
				
				break;
			case 4:
				if(clipSize <=2)
				{
					reloadTime  = reloadTime*0.66f;
					shouldDoModification = false;
					mod = Inventory.Modifier.EnhancedReloadingSpeed;
					Debug.Log("reloadTime *= 0.66f;");
				}
				break;
			default:
				break;
				
			}
			
			
		}

		if(isLegendary)
		{
			instantiated.GetComponent<ItemInfo>().properties.Add(new ItemInfo.Property(){modifier = mod, modifierValue = 0});
		}
		return clipSize;
	}


	/// <summary>
	/// Common items get one trait, rare items two, epic items one and legendary items none. Only
	/// firearms have any traits to pick from, and a trait is drawn without replacement, so the
	/// count may come out lower than planned.
	/// </summary>
	void AddRandomProperties(GameObject o)
	{
		int howMany = 0;
		   
		ItemInfo info = o.GetComponent<ItemInfo>();
		if(info.itemRarity == ItemInfo.ItemRarity.Common)
		{
			howMany = 1;
		}
		if(info.itemRarity == ItemInfo.ItemRarity.Rare)
		{
			howMany = 2;
		}
		if(info.itemRarity == ItemInfo.ItemRarity.Epic)
		{
			howMany = 1;
		}
		if(info.itemRarity == ItemInfo.ItemRarity.Legendary)
		{
			howMany = 0;
		}

		List<Inventory.Modifier> possibleModifiers = new List<Inventory.Modifier>();
		//generate our possible modis for the randomized item
		if(info.itemType == ItemInfo.ItemType.Firearm)
		{
			Firearm fA = o.GetComponent<Firearm>();
			//can't use both modifiers simultaneously
			if(!fA.hasExplodingAmmo)
			{
				possibleModifiers.Add(Inventory.Modifier.RichochetBullets);
			}
			possibleModifiers.Add(Inventory.Modifier.IgniteBullet);
			possibleModifiers.Add(Inventory.Modifier.EnemyExplosionChance);
			possibleModifiers.Add(Inventory.Modifier.FreezingBullet);
			if(!fA.isPiercing && !fA.hasExplodingAmmo)
			{
				possibleModifiers.Add(Inventory.Modifier.PiercingBullets);
			}
			//can't use chain kill healer on single damage weapons, can't use multikill ink in weak weapons
			if(fA.isPiercing || fA.hasExplodingAmmo)
			{
				if(fA.damage > 30)
				{
					possibleModifiers.Add(Inventory.Modifier.MultiKillBonusInk);
					possibleModifiers.Add(Inventory.Modifier.MultiKillHealer);
				}
			}


		}

		//selects the modifiers
		while(howMany >0)
		{
			if(possibleModifiers.Count > 0)
			{
				int chosen = Random.Range(0, possibleModifiers.Count);
				Inventory.Modifier mod = possibleModifiers[chosen];
				float value = Inventory.GetDefaultValueForItem(mod);

				info.properties.Add(new ItemInfo.Property(){modifier = mod, modifierValue = value});
				possibleModifiers.RemoveAt(chosen);
			}

			howMany--;
		}


	}
#endregion
	#region Game Flow

	void Update()
	{
		//dirty hack required because of sorting layer usage
		if(isGolden && !hasGoldenPackageBeenShown)
		{
			hasGoldenPackageBeenShown = true;
			Instantiate(PrefabReference.GetInstance().GetPrefab("Package_Show"),transform.position,Quaternion.identity);
			activeAnimator.CrossFade("Hidden",0f);
			activeAnimator.SetTrigger("Show");
		}
		//check if the user has chosen to open this package
		if(showGUI && Input.GetButtonDown("Use") && !World.FindInstance().worldMap.canvas.enabled && !player.isDead)
		{
			packageOpenSound.Play(transform, false);
			if(!isShop && !isGolden)
			{
				ChooseItem();
				instantiated.SetActive(false);
				UI.gameObject.SetActive(true);
				GameMaster.gm.Pause(GameObject.Find("UI"));
				GameData.FindInstance().heroStats.statsValues[7]++;
				GameData.FindInstance().sessionData.heroStats.statsValues[7]++;
				UI.SetDisplayedPackage(this);
				Cursor.visible = true;
				showGUI = false;
			}
			else
			{
				if(isShop)
				{
					shopUI.gameObject.SetActive(true);
					shopUI.DisplayShopPackage(this);
					GameMaster.gm.Pause(GameObject.Find("UI"));
					GameData.FindInstance().heroStats.statsValues[7]++;
					GameData.FindInstance().sessionData.heroStats.statsValues[7]++;
					Cursor.visible = true;
				}
				else
				{
					if(isGolden)
					{
						//show special upgrade dialog if this package is active
						if(flawlessVictory)
						{
							goldenPackageUI.gameObject.SetActive(true);
							goldenPackageUI.DisplayShopPackage(this);
						}
						else
						{
							// The golden path without a flawless victory uses the regular package
							// UI. That UI is cached only for packages that are not shops.
							ChooseItem();
							instantiated.SetActive(false);
							UI.gameObject.SetActive(true);
							UI.SetDisplayedPackage(this);
						}

						GameMaster.gm.Pause(GameObject.Find("UI"));
						GameData.FindInstance().heroStats.statsValues[7]++;
						GameData.FindInstance().sessionData.heroStats.statsValues[7]++;
						Cursor.visible = true;
						showGUI = false;
					}
				}
			}

		}


	}



	void OnTriggerEnter2D(Collider2D col)
	{
		if(col.tag == "Player")
		{
			showGUI = true;
			UpdateText();
			GameData.FindInstance().sessionData.player.isNearPackage = true;
		}

	}

	void UpdateText()
	{
		if(canvasPopUp)
		{
			string pad = "F";
			if(GameOptions.FindInstance() != null && GameOptions.FindInstance().isUsingPad)
			{
				pad = "A";
			}

			popUpText = LanguageManager.Instance.GetTextValue("Package.PopUpText");
			popUpText = popUpText.Replace("#key","<color=#009B01FF>"+pad+"</color>");
			canvasPopUp.GetComponentInChildren<Text>().text = popUpText;
			canvasPopUp.GetComponentInChildren<Text>().resizeTextForBestFit = true;

			canvasPopUp.GetComponentInChildren<Image>().CrossFadeAlpha(1f,0.25f,true);
			canvasPopUp.GetComponentInChildren<Text>().CrossFadeAlpha(1f,0.25f,true);
		}
	}

	void OnTriggerExit2D(Collider2D col)
	{
		if(col.tag == "Player")
		{
			showGUI = false;
			if(canvasPopUp)
			{
				canvasPopUp.GetComponentInChildren<Image>().CrossFadeAlpha(0f,0.25f,true);
				canvasPopUp.GetComponentInChildren<Text>().CrossFadeAlpha(0f,0.25f,true);
			}
			GameData.FindInstance().sessionData.player.isNearPackage = false;
		}

	}

	/// <summary>
	/// The item is activated first so that its components can be set up. ConsumePackage runs before
	/// the modifiers are applied, which means a golden package opens its blockades even if
	/// something later fails.
	/// </summary>
	public void Accept(GameObject item)
	{
		item.SetActive(true);
		// do different logic for different items
		if (item.GetComponent<Firearm>())
		{
			// The old gun is deactivated as well, so its ArmRotation (which reads the parent) no longer
			// runs until the destroy.
			playerWeaponController.firearm.transform.SetParent(null);
			playerWeaponController.firearm.gameObject.SetActive(false);
			Destroy(playerWeaponController.firearm.gameObject);
			playerWeaponController.AssignNewWeapon(item.GetComponent<Firearm>());

			//makes the sprites visible and enabled.
			CommonTools.FindInHierarchy(item.GetComponent<Firearm>().transform, "Gun_01").transform.GetComponent<SpriteRenderer>().enabled = true;
			CommonTools.FindInHierarchy(item.GetComponent<Firearm>().transform, "Hand_02").transform.GetComponent<SpriteRenderer>().enabled = true;

		}
		else if (item.GetComponent<InventoryItem>())
		{
			// Any item already held of the same kind is removed before the new one is added, so
			// the inventory keeps one of each.
			GameData.FindInstance().sessionData.inventory.RemoveDouble(item.GetComponent<InventoryItem>());
			GameData.FindInstance().sessionData.inventory.inventoryItems.Add(item.GetComponent<InventoryItem>());
			item.GetComponent<InventoryItem>().Assign();
		}
		else if (item.GetComponent<Explosion>())
		{
			if (playerWeaponController.gameObject.transform.GetComponentInChildren<Explosion>())
			{
				playerWeaponController.gameObject.GetComponentInChildren<Explosion>().transform.SetParent(null);
				Destroy(playerWeaponController.transform.GetComponentInChildren<Explosion>().gameObject);
			}
			item.GetComponent<Explosion>().transform.SetParent(playerWeaponController.gameObject.transform);
			//restack the number of explosives

			GameData.FindInstance().sessionData.player.GetComponent<Granades>().RestackGrenades();

			GameData.FindInstance().sessionData.player.GetComponent<Granades>().granadeDamage = item.GetComponent<Explosion>().GetComponent<Explosion>().GetDamage();
			GameData.FindInstance().sessionData.player.GetComponent<Granades>().usedGranade = item;
			item.SetActive(false);
		}
		else if (item.GetComponent<Consumable>())
		{
			item.GetComponent<Consumable>().isActive = true;
		}

		if(!isShop)
		{
			ConsumePackage();
		}
		//process modifiers
		foreach(var mod in item.GetComponent<ItemInfo>().properties)
		{
			if(mod.modifier == Inventory.Modifier.Teleport)
			{
				GameData.FindInstance().sessionData.player.teleportUsagesCounter+=(int)mod.modifierValue;

			}
			if(mod.modifier == Inventory.Modifier.BonusHealth)
			{
				GameData.FindInstance().sessionData.ModifyHP((int)mod.modifierValue);
			}
		}


		// recalculate modifiers
		GameData.FindInstance().sessionData.inventory.RecalculateModifiers();
		//force UI update
		GameMaster.gm.comboSystem.RefreshCombo();
		//force UI update
		playerWeaponController.firearm.actualReloadTime = -1;
		playerWeaponController.firearm.Reload();
	}

	public void ChooseInk()
	{
		// unpause the game
		GameMaster.gm.UnPause();
		// adds the ink that the package gives to the player
		packageValue = instantiated.GetComponent<ItemInfo>().inkValue*2/5;

		List<string> eventsName = new List<string> ();
		List<object> eventsValue = new List<object> ();
		eventsName.Add ("Item name");
		eventsValue.Add (instantiated.name.Replace ("(Clone)", string.Empty));
		eventsName.Add ("Item value");
		eventsValue.Add (packageValue);
		GameMaster.gm.ReportEvent ("ItemAbsorbed", eventsName, eventsValue);
		// destroys the item that the player recieved
		if(!lastPackageOnWorld)
		{
			Destroy(instantiated);
		}
		else
		{
			DestroyImmediate(instantiated);
		}

		HeroStats.IncrementStat(HeroStats.StatsNames.ItemsAbsorbed, 1);
		// destroys the package and spawn the ink bubbles
		gameObject.GetComponent<SpawnCollectiblesOnDestroy>().OnDestroyCustom();
		// recalculates combo
		GameMaster.gm.comboSystem.RefreshCombo();
		// reloads the equiped weapon
		playerWeaponController.firearm.actualReloadTime = -1;
		playerWeaponController.firearm.Reload();
		if(!isShop)
		{
			ConsumePackage();
		}
	}

	/// <summary>
	/// Hides the package and starts its removal
	/// </summary>
	void ConsumePackage()
	{
		// When player parameter 23 is positive, every package consumed gives three grenades.
		if (GameData.FindInstance().playerParameters[23].value > 0)
		{
			GameData.FindInstance().sessionData.player.GetComponent<Granades>().AddGrenades(3);
		}

		GetComponentInChildren<Animator>().SetTrigger("Hide");
		StartCoroutine(DestroyPackage(gameObject, 0.8f));

		if(isGolden)
		{
			var blockade = GameObject.Find("F2d_Blockades").GetComponent<Ferr2D_Path>();
			blockade.ignoredCollisionVerts.Clear();
			blockade.UpdateColliders();
			//using the determinate list because of the level 2 nested package activation
			foreach(var wall in blockadeWalls)
			{
				wall.DestroyBlockade();
			}

		}
		GameMaster.gm.comboSystem.isPaused = false;
		GameData.FindInstance().sessionData.player.isNearPackage = false;


	}

	/// <summary>
	/// Coroutine to destroy game cotainer with delay
	/// </summary>
	/// <returns>Nothing</returns>
	/// <param name="gameObject">Game container (Package)</param>
	/// <param name="delay">Delay.</param>
	public IEnumerator DestroyPackage(GameObject gameObject, float delay)
	{
		Destroy(canvasPopUp);
		GameMaster.gm.comboSystem.isPaused = false;
		GameData.FindInstance().sessionData.player.isNearPackage = false;
		PersistentObject po = GetComponent<PersistentObject>();
		if (po)
		{
			po.isDestroyed = true;
		}
		if(!isShop)
		{
			GameData.FindInstance().contextualTutorialsStatus[0] = true;
		}
		GetComponent<Collider2D>().enabled = false;
		showGUI = false;


		// A count of one or less means this is the last package in the scene, because this package
		// has not been destroyed yet.
		if(CommonTools.FindObjectsOfTypeInScene<Package>(false).Length <= 1 && World.FindInstance())
		{
			World.FindInstance().currentLevel.hasPackage = false;
		}
		if(isShop && World.FindInstance())
		{
			World.FindInstance().currentLevel.hasShop = false;
			World.FindInstance().currentLevel.hasPackage = false;
		}
		// The delay lets the Hide animation play before the object is removed. The collider is
		// already disabled, so it cannot be opened a second time during the wait.
		yield return new WaitForSeconds(delay);
		Destroy(gameObject);
	}
	#endregion
}
