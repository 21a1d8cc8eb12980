/*
 * Fills one item slot in the UI with an item's picture, modifier icons and, where the slot has the
 * fields, a damage or armor value with up and down arrows against what the player currently uses.
 * SetDisplayedObject first hides the stat rows and every icon, then sets the picture, then claims
 * icon slots through setModIcon, then runs the comparisons. setModIcon and SetDisplayedObject
 * share the hasBeenSet flag and depend on icons being reset first, so that slots fill from the
 * start of the array. StackItem only changes the count text.
 */
using UnityEngine;
using UnityEngine.UI;

public class ItemIcon : MonoBehaviour {
	/// <summary>
	/// When left unassigned, SetDisplayedObject falls back to an Image on this same GameObject.
	/// </summary>
	public Image itemPicture;
	/// <summary>
	/// Filled in array order by setModIcon; once every slot is active, further icons are not shown.
	/// </summary>
	public Image[] icons;
	public Sprite boomIconSprite;
	public Sprite fireIconSprite;
	public Sprite freezeIconSprite;
	public Sprite healthIconSprite;
	public Sprite inkIconSprite;
	public Sprite piercingIconSprite;
	public Sprite poisonIconSprite;
	public Sprite ricocheteIconSprite;
	public Sprite voltageIconSprite;
	public Text itemCount;
	public Text displayedDMGValue;
	public GameObject arrowDMGUp;
	public GameObject arrowDMGDown;
	public Text displayedArmorValue;
	public GameObject arrowArmorUp;
	public GameObject arrowArmorDown;
	/// <summary>
	/// Starts at 1 and only grows through StackItem, which writes it as "x" plus the count, so one
	/// call gives "x2".
	/// </summary>
	public int numberOfDisplayedItems = 1;
	[HideInInspector]
	public GameObject displayedItem;
	/// <summary>
	/// Lets setModIcon stop after filling a single slot; it is reset at the start of each
	/// setModIcon call.
	/// </summary>
	private bool hasBeenSet = false;
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	/// <summary>
	/// comparedGameObject is only read when the displayed item is the equipped one; it then stands
	/// in as the comparison. Without it the equipped item is compared with itself, so no arrow shows.
	/// </summary>
	public void SetDisplayedObject(GameObject displayedObject, GameObject comparedGameObject){
		//Resetear el item container y los stats de arma
		if(displayedDMGValue){
			// The parents are hidden so each whole row disappears; displayedDMGValue being
			// assigned is taken as a sign that this slot has both stat rows.
			displayedDMGValue.transform.parent.gameObject.SetActive (false);
			arrowDMGUp.transform.parent.gameObject.SetActive(false);
			arrowDMGDown.transform.parent.gameObject.SetActive(false);
			
			displayedArmorValue.transform.parent.gameObject.SetActive (false);
			arrowArmorUp.transform.parent.gameObject.SetActive(false);
			arrowArmorDown.transform.parent.gameObject.SetActive(false);
		}
		
		displayedItem = displayedObject;
		
		if(!itemPicture){
			itemPicture = gameObject.GetComponent<Image> ();
		}
		
		// The displayed object must carry an ItemInfo, which is read below with no null check.
		ItemInfo itemInfo = displayedObject.GetComponent<ItemInfo>();
		
		if(itemPicture){
			// overrideSprite changes what is drawn while leaving Image.sprite as it was.
			itemPicture.overrideSprite = itemInfo.GetInterfaceImage ();
		}
		
		//Resetear los iconos
		foreach(Image icon in icons){
			// Every icon is switched off so that setModIcon's search for a free slot starts from
			// the first one again for each item.
			icon.gameObject.SetActive(false);
		}
		if(itemInfo.itemType == ItemInfo.ItemType.Firearm){
			// Each known modifier claims the next free slot, so a gun with IgniteBullet then
			// PiercingBullets shows fire in icons[0] and piercing in icons[1]; other modifiers add
			// no icon.
			foreach(ItemInfo.Property property in itemInfo.properties){
				hasBeenSet = false;
				switch(property.modifier){
				case Inventory.Modifier.EnemyExplosionChance:
						setModIcon(boomIconSprite);
					break;
				case Inventory.Modifier.IgniteBullet:
						setModIcon(fireIconSprite);
					break;
				case Inventory.Modifier.FreezingBullet:
						setModIcon(freezeIconSprite);
					break;
				case Inventory.Modifier.MultiKillHealer:
						setModIcon(healthIconSprite);
					break;
				case Inventory.Modifier.MultiKillBonusInk:
						setModIcon(inkIconSprite);
					break;
				case Inventory.Modifier.PiercingBullets:
						setModIcon(piercingIconSprite);
					break;
				case Inventory.Modifier.RichochetBullets:
						setModIcon(ricocheteIconSprite);
					break;						
				default:
					break;
				}
			};
			if(displayedDMGValue){
				Firearm displayedObjectFirearm = displayedObject.GetComponent<Firearm>();
				Firearm comparedFirearm = GameData.FindInstance().sessionData.player.GetComponent<PlayerWeaponController>().firearm;
				// Comparing the equipped gun with itself would always hide both arrows, so the
				// caller's alternative, when given, is used instead.
				if(comparedFirearm == displayedObjectFirearm && comparedGameObject){
					comparedFirearm = comparedGameObject.GetComponent<Firearm>();
				}
				
				int displayedDMG = displayedObjectFirearm.GetDPS();
				int comparedDMG = comparedFirearm.GetDPS();
				displayedDMGValue.transform.parent.gameObject.SetActive (true);
				displayedDMGValue.text = displayedDMG.ToString();
				// With 30 DPS shown against 25 the up arrow shows; when they are equal both arrows
				// stay off.
				arrowDMGUp.SetActive(displayedDMG > comparedDMG);
				arrowDMGDown.SetActive(displayedDMG < comparedDMG);
			}
		} 
		if(itemInfo.itemType == ItemInfo.ItemType.Grenade){
			// Grenade icons come from the Explosion's flags rather than from the properties list.
			Explosion explosion = displayedObject.GetComponent<Explosion>();
			if(explosion.incendiary){
				setModIcon(fireIconSprite);
			}
			if(explosion.freezing){
				setModIcon(freezeIconSprite);
			}
			if(explosion.freezing){
				setModIcon(freezeIconSprite);
			}
			
			if(displayedDMGValue){
				// Same rule as for firearms: the grenade in use is swapped for comparedGameObject,
				// when given, if it is the one displayed.
				Explosion comparedExplosion = GameData.FindInstance().sessionData.player.GetComponent<Granades>().usedGranade.GetComponent<Explosion>();
				if(comparedExplosion == explosion && comparedGameObject){
					comparedExplosion = comparedGameObject.GetComponent<Explosion>();
				}
				
				int displayedDMG = explosion.damage;
				// Grenades are compared on their raw damage field, not on a rate.
				int comparedDMG = comparedExplosion.damage;
				displayedDMGValue.transform.parent.gameObject.SetActive (true);
				displayedDMGValue.text = displayedDMG.ToString();
				arrowDMGUp.SetActive(displayedDMG > comparedDMG);
				arrowDMGDown.SetActive(displayedDMG < comparedDMG);
			}
		}
		// The armor row can show for any item type; its text is the raw Armor value, while the
		// arrows below compare Armor minus ArmorDamage.
		if(itemInfo.GetProperty(Inventory.Modifier.Armor) != null){
			displayedArmorValue.transform.parent.gameObject.SetActive (true);
			displayedArmorValue.text = itemInfo.GetProperty(Inventory.Modifier.Armor).modifierValue.ToString();
			
			// The comparison is with the inventory item of the same type, such as the helmet the
			// player now holds.
			GameObject inventoryItem = GameData.FindInstance().sessionData.inventory.GetItemByType(itemInfo.itemType);
			if(inventoryItem && arrowArmorUp){
				if(inventoryItem == displayedObject && comparedGameObject){
					inventoryItem = comparedGameObject;					
				}
				// Armor 20 with ArmorDamage 5 gives 15; the cast truncates any fraction.
				int displayedArmor = (int)(itemInfo.GetProperty(Inventory.Modifier.Armor).modifierValue -
					((itemInfo.GetProperty(Inventory.Modifier.ArmorDamage)!=null)? itemInfo.GetProperty(Inventory.Modifier.ArmorDamage).modifierValue : 0));
				int comparedArmor;
				if(inventoryItem.GetComponent<ItemInfo>().GetProperty(Inventory.Modifier.Armor)!=null){
					comparedArmor = 
						(int)(inventoryItem.GetComponent<ItemInfo>().GetProperty(Inventory.Modifier.Armor).modifierValue -
						((inventoryItem.GetComponent<ItemInfo>().GetProperty(Inventory.Modifier.ArmorDamage)!=null)? inventoryItem.GetComponent<ItemInfo>().GetProperty(Inventory.Modifier.ArmorDamage).modifierValue : 0));
				} else {
					// An item without Armor counts as 0, so any positive effective armor on the
					// displayed item shows the up arrow.
					comparedArmor = 0;
				}
				
				arrowArmorUp.SetActive(displayedArmor > comparedArmor);
				arrowArmorDown.SetActive(displayedArmor < comparedArmor);
			}
		}
	}

	public void SetDisplayedObject(GameObject displayedObject){
		// Without an alternative, the equipped item is compared with itself and neither arrow
		// shows.
		SetDisplayedObject (displayedObject, null);
	}
	
	public void setModIcon(Sprite icon){
		hasBeenSet = false;
		foreach(Image sprite in icons){
			// A slot counts as free when it is not active in the hierarchy.
			if(!sprite.gameObject.activeInHierarchy && !hasBeenSet){
				sprite.gameObject.SetActive(true);
				sprite.overrideSprite = icon;
				hasBeenSet = true;
			}
		}
	}
	
	/// <summary>
	/// This overload switches the arrows off directly, while SetDisplayedObject hides their
	/// parents.
	/// </summary>
	public void DeactivateDisplayedValue(){
		displayedDMGValue.transform.parent.gameObject.SetActive (false);
		displayedArmorValue.transform.parent.gameObject.SetActive (false);
		arrowDMGDown.SetActive(false);
		arrowDMGUp.SetActive(false);
		arrowArmorDown.SetActive(false);
		arrowArmorUp.SetActive(false);
	}
	
	public void StackItem(){
		numberOfDisplayedItems ++;
		itemCount.text = "x" + numberOfDisplayedItems;
	}

}
