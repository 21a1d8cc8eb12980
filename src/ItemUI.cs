/*
 * Builds the stat panel for one item as pairs of name and value texts created from prefabs and
 * parented under this object. SetDisplayedObject clears the old rows, adds the rows for the item's
 * type (firearm, grenade, consumable or super power), then one row per ItemInfo property, then
 * shifts all rows so the block is centred. AddProperty places each new row below the last by the
 * current row count, pushing later rows further down once a name has wrapped onto two lines (the
 * addOffset flag). Labels are localized with the "Item." and "Package." keys through
 * LanguageManager.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using SmartLocalization;

public class ItemUI : MonoBehaviour {

	//Up/Down = positive/negative. Red = positive, Black = neutral, Green = negative
	[System.Serializable]
	public class Property{
		/// <summary>
		/// Float shows the value as is, Int truncates it, Partial shows "value/second", Percent
		/// adds "%", and Text shows no value and puts the value into the name at "[#V]" instead.
		/// </summary>
		public enum PropertyType{
			PropertyInt,
			PropertyFloat,
			PropertyText,
			PropertyPartial,
			PropertyPercent
		};
		public string propertyName;
		public Text propertyNameText;
		public Text propertyValueText;
		public float propertyValue;
		public PropertyType propertyType;
		public bool higherIsBetter;
	};

	public Image background;
	public Image line;
	/// <summary>
	/// This field hides the inherited Object.name, so name and this.name here mean the Text, and
	/// if(name) tests whether one is assigned.
	/// </summary>
	public Text name;
	Vector3 newNamePosition;
	public GameObject pNamePrefab;
	public GameObject pValuePrefab;
	/// <summary>
	/// Set in Awake for DisplayName; AddProperty fetches the instance again on each call.
	/// </summary>
	SmartLocalization.LanguageManager languageManager;
	public List<Property> properties = new List<Property>();
	/// <summary>
	/// Becomes true the first time a name wraps to two lines and then moves every later row down by
	/// a fixed 0.4 of the prefab height, added once no matter how many names wrap; ClearItemUI and
	/// OnEnable reset it.
	/// </summary>
	bool addOffset = false;
	// Use this for initialization
	void Awake () {
		languageManager = SmartLocalization.LanguageManager.Instance;
	
	}
	
	void OnEnable(){
		addOffset = false;
	}
	
	// Update is called once per frame
	void Update () {
	
	}


	public void DisplayCurrentlyUsed(ItemInfo.ItemType itemType){
		switch(itemType){
		case ItemInfo.ItemType.Firearm:
			SetDisplayedObject(GameData.FindInstance().sessionData.player.GetComponent<PlayerWeaponController>().firearm.gameObject);
			if(name){
				DisplayName(GameData.FindInstance().sessionData.player.GetComponent<PlayerWeaponController>().firearm.gameObject);
			}		
			break;
		case ItemInfo.ItemType.Grenade:
			SetDisplayedObject(GameData.FindInstance().sessionData.player.GetComponent<Granades>().usedGranade);
			if(name){
				DisplayName(GameData.FindInstance().sessionData.player.GetComponent<Granades>().usedGranade);
			}
			break;
		default:
			// Every type other than Firearm and Grenade is looked up in the inventory, which must
			// hold an item of that type.
			SetDisplayedObject(GameData.FindInstance().sessionData.inventory.GetInventoryItemByType(itemType).gameObject);
			if(name){
				DisplayName(GameData.FindInstance().sessionData.inventory.GetInventoryItemByType(itemType).gameObject);
			}
			break;
		}
	}
	public void DisplayName(GameObject displayedObject){
		this.name.text = languageManager.GetTextValue("Item."+ displayedObject.GetComponent<ItemInfo>().nameOfItem);
	}

	
	public void SetDisplayedObject(GameObject displayedObject){
		ItemInfo itemInfo = displayedObject.GetComponent<ItemInfo>();
		
		//Clears previous item
		ClearItemUI ();
		switch(itemInfo.itemType){
		case ItemInfo.ItemType.Firearm:
			AddFirearmProperties(displayedObject);
			break;
		case ItemInfo.ItemType.Grenade:
			AddGrenadeProperties(displayedObject);
			break;
		case ItemInfo.ItemType.Consumable:
			AddConsumableProperties(displayedObject);
			break;
		case ItemInfo.ItemType.SuperPower:
			AddSuperPowerProperty(displayedObject);
			break;
		}
		AddItemProperties(itemInfo);
		// Runs last because it reads the first and last row, so every item must yield at least one
		// row before this point.
		CenterProperties();
	}
	
	public void ClearItemUI(){
		addOffset = false;
		foreach (Property property in properties){
			// Destroy only removes the objects at the end of the frame, but the list is emptied at
			// once, so new rows count from zero right away.
			Destroy(property.propertyNameText.gameObject);
			Destroy(property.propertyValueText.gameObject);
		}
		properties.Clear();
	}
	
	void AddConsumableProperties(GameObject displayedObject){
		Consumable itemInfo = displayedObject.GetComponent<Consumable>();
		if(itemInfo.typeOfConsumable == Consumable.ConsumableType.Healer){
			AddProperty("Package.Healer.Ammount", itemInfo.GetHealingAmount(), Property.PropertyType.PropertyInt);
		} else if (itemInfo.typeOfConsumable == Consumable.ConsumableType.RepairKit){
			// Shows current armor out of total armor in red, then a text-only row whose label
			// carries the value 0.
			AddProperty("Package.Repair.ActualArmor", GameData.FindInstance().sessionData.GetArmor(), Property.PropertyType.PropertyPartial, Color.red, GameData.FindInstance().sessionData.GetTotalArmor());
			AddProperty("Package.Repair", 0, Property.PropertyType.PropertyText);
		} else {
			foreach(Consumable.ConsumableProperty cp in itemInfo.GetProperties()){
				// The key is built from the enum name, so each bonus modifier needs a matching
				// localized entry.
				AddProperty("Package.Modifier." + cp.bonusModifier, cp.bonusModifierValue, Property.PropertyType.PropertyInt);
			}
		}
	}
	
	void AddSuperPowerProperty(GameObject displayedObject){
		SuperPowerParameters itemInfo = displayedObject.GetComponent<SuperPowerParameters>();
		PlatformerCharacter2D.Powers power = itemInfo.power;
		// Every power gets this row first; powers not listed below get nothing else.
		AddProperty("Package.SuperPower.RequiredCharges", itemInfo.requiredCharges, Property.PropertyType.PropertyInt);

		switch(power){
		case PlatformerCharacter2D.Powers.BulletTime:
			AddProperty("Package.SuperPower.Duration", itemInfo.duration, Property.PropertyType.PropertyInt);
			AddProperty("Package.SuperPower.BulletTimeModifier", itemInfo.timeModifier, Property.PropertyType.PropertyFloat);
			break;
		case PlatformerCharacter2D.Powers.OverCharge:
			AddProperty("Package.SuperPower.Duration", itemInfo.duration, Property.PropertyType.PropertyInt);
			// Shown as text, so 0.25 becomes "25" at the "[#V]" marker of the label.
			AddProperty("Package.SuperPower.OverCharge.WeaponSpeedModifier", itemInfo.rageWeaponSpeedModifier*100, Property.PropertyType.PropertyText);
			AddProperty("Package.SuperPower.OverCharge.CriticalModifier", itemInfo.rageCriticalModifier, Property.PropertyType.PropertyText);
			break;
		case PlatformerCharacter2D.Powers.IceBlast:
			AddProperty("Package.SuperPower.IceBlast.Duration", itemInfo.duration, Property.PropertyType.PropertyInt);
			AddProperty("Package.SuperPower.IceBlast.Radius", itemInfo.radius, Property.PropertyType.PropertyInt);
			break;		
		case PlatformerCharacter2D.Powers.AutoDrone:
			AddProperty("Package.SuperPower.Duration", itemInfo.duration, Property.PropertyType.PropertyInt);
			AddProperty("Package.SuperPower.AutoDrone.Damage", itemInfo.droneDamage, Property.PropertyType.PropertyInt);
			break;
		case PlatformerCharacter2D.Powers.AutoTurret:
			AddProperty("Package.SuperPower.Duration", itemInfo.duration, Property.PropertyType.PropertyInt);
			AddProperty("Package.SuperPower.AutoTurret.Damage", itemInfo.turretDamage, Property.PropertyType.PropertyInt);
			break;
		}
	}

	
	void AddGrenadeProperties(GameObject displayedObject){
		Explosion explosion = displayedObject.GetComponent<Explosion>();
		float damage = explosion.GetDamage();
		AddProperty("Package.Granade.Damage", damage, Property.PropertyType.PropertyInt);
		float radius = explosion.radius;
		AddProperty("Package.Granade.Radius", radius, Property.PropertyType.PropertyInt);
		if(explosion.incendiary){
			// Text row, so the doubled burning damage appears inside the label.
			AddProperty("Package.Granade.BurningDamage", explosion.burningDamage*2, Property.PropertyType.PropertyText);
		}
	}
	
	void AddFirearmProperties(GameObject displayedObject){
		Firearm itemInfo = displayedObject.GetComponent<Firearm>();
		Firearm commonGun = GameData.FindInstance().sessionData.player.GetComponent<PlayerWeaponController>().firearm;
		
		int displayedDPS = itemInfo.GetDPS();
		int commonDPS = commonGun.GetDPS();
		// Black when the shown gun is the equipped one or the DPS is equal, the (0,126,0) colour
		// when higher and red when lower; 40 shown against 35 takes the middle branch.
		Color dpsColor = itemInfo==commonGun? new Color(0,0,0,1) : 
			(displayedDPS == commonDPS? 
			 new Color(0,0,0,1): 
			 (displayedDPS > commonDPS? 
			  new Color((float)(0)/(255.0f), (float)(126)/(255.0f), (float)(0)/(255.0f), 1) :
			  new Color(1,0,0,1)));
		AddProperty ("Package.Weapon.DPS", displayedDPS, Property.PropertyType.PropertyInt, dpsColor);
	
		float damage = itemInfo.damage;
		AddProperty ("Package.Weapon.Damage", damage, Property.PropertyType.PropertyInt);
		if(itemInfo.numberOfBullets > 1){
			Text tempText = properties[properties.Count-1].propertyValueText;
			// Appends to the damage row just added, which must still be the last in the list:
			// damage 12 with 6 bullets reads "12x6".
			tempText.text += "x" + itemInfo.numberOfBullets;
		}

		// Rounds to two decimals: 1.2345 becomes 123.45, then 123, then 1.23.
		float reloadTime = Mathf.Round(itemInfo.reloadTime*100)/100;
		AddProperty("Package.Weapon.ReloadTime", reloadTime, Property.PropertyType.PropertyFloat, false);
		AddProperty("Package.Weapon.ClipSize", itemInfo.gunClipSize, Property.PropertyType.PropertyInt);
	}
	
	void AddItemProperties(ItemInfo itemInfo){
		for(int i = 0; i<itemInfo.properties.Count; i++){
			// Every property except Armor is a text row, so its value appears through "[#V]";
			// ArmorDamage also gets a row of its own.
			Property.PropertyType propertyType = Property.PropertyType.PropertyText;
			Inventory.Modifier modifier = itemInfo.properties[i].modifier;
			float modifierValue = itemInfo.properties[i].modifierValue;
			Color colorMod = Color.black;
			if(modifier == Inventory.Modifier.Armor){
				propertyType = Property.PropertyType.PropertyPartial;
				if(itemInfo.GetProperty(Inventory.Modifier.ArmorDamage) != null){
					colorMod = Color.red;
					modifierValue -= itemInfo.GetProperty(Inventory.Modifier.ArmorDamage).modifierValue;
				}
			}
			if(propertyType != Property.PropertyType.PropertyPartial){
				AddProperty("Package.Modifier." + modifier , modifierValue, propertyType, colorMod);
			} else {
				// With Armor 50 and ArmorDamage 10 the row reads "40/50" in red; without
				// ArmorDamage it reads "50/50" in black.
				AddProperty("Package.Modifier." + modifier , modifierValue, propertyType, colorMod, 
				            (modifierValue + ((itemInfo.GetProperty(Inventory.Modifier.ArmorDamage) != null)? itemInfo.GetProperty(Inventory.Modifier.ArmorDamage).modifierValue : 0)));
			}
		}
	}
	
	public void AddProperty(string name, float value, Property.PropertyType propertyType, bool higherIsBetter = true){
		// Defaults to black text with no second value.
		AddProperty(name, value, propertyType, new Color(0,0,0,1), 0, higherIsBetter);
	}
	public void AddProperty(string name, float value, Property.PropertyType propertyType, Color color, bool higherIsBetter = true){
		AddProperty(name,value,propertyType, color, 0, higherIsBetter);
	}	
	public void AddProperty(string name, float value, Property.PropertyType propertyType, Color color, float secondvalue, bool higherIsBetter = true){
		Property newProperty = new Property();
		int numberOfProeprties = properties.Count;
		languageManager = LanguageManager.Instance;
		// A row sits at x -55 and y = -(0.8 × prefab height × row index), plus 0.4 × height once
		// addOffset is set; with height 30 the third row is at y -48, or -60 after a wrap.
		newNamePosition = new Vector3(-55,-((pNamePrefab).GetComponent<RectTransform> ().rect.height*0.8f * numberOfProeprties + ((addOffset)? pNamePrefab.GetComponent<RectTransform>().rect.height*0.4f : 0)),0);
		if(propertyType == Property.PropertyType.PropertyText){
			newNamePosition = new Vector3(-4,newNamePosition.y,0);
		}
		// The object is created with no parent and later parented with worldPositionStays false,
		// so the computed position ends up as its local position.
		newProperty.propertyNameText = ((GameObject) Instantiate((pNamePrefab), newNamePosition, Quaternion.identity)).GetComponent<Text> ();
		newProperty.propertyName = name;
		newProperty.propertyNameText.text = languageManager.GetTextValue(name);
		newProperty.propertyNameText.gameObject.name = "PropertyName" + numberOfProeprties;
		if(propertyType == Property.PropertyType.PropertyText){
			newProperty.propertyNameText.horizontalOverflow = HorizontalWrapMode.Wrap;
			newProperty.propertyNameText.rectTransform.sizeDelta = new Vector2(380,50);
			newProperty.propertyNameText.alignment = TextAnchor.MiddleCenter;
			newProperty.propertyNameText.text = newProperty.propertyNameText.text.Replace("[#V]",value.ToString()) ;
		}

		// Lays out the text at once so that characterCount and lineCount can be read before the
		// row is drawn.
		newProperty.propertyNameText.cachedTextGenerator.Populate(newProperty.propertyNameText.text, 
		                                                     newProperty.propertyNameText.GetGenerationSettings( newProperty.propertyNameText.rectTransform.sizeDelta));
		if(propertyType != Property.PropertyType.PropertyText && newProperty.propertyNameText.cachedTextGenerator.characterCount > 25){
			// Names over 25 characters get a line break at the space nearest character 19, and the
			// layout is measured again.
			newProperty.propertyNameText.text = newProperty.propertyNameText.text.Insert(GetNearestSpaceIndex(newProperty.propertyNameText.text, 19),"\n");
			newProperty.propertyNameText.cachedTextGenerator.Populate(newProperty.propertyNameText.text, 
			                                                     newProperty.propertyNameText.GetGenerationSettings( newProperty.propertyNameText.rectTransform.sizeDelta));
		}
		
		if(newProperty.propertyNameText.cachedTextGenerator.lineCount >= 2){
			// Moves only this name down; the value text is placed from newNamePosition and keeps
			// the row's first y.
			newProperty.propertyNameText.rectTransform.position -= new Vector3(0, pNamePrefab.GetComponent<RectTransform> ().rect.height*0.4f);
			addOffset = true;
		} 
		
		// The value sits to the right of the name, the prefab width less 20.
		Vector3 newValuePosition = newNamePosition + new Vector3(pNamePrefab.GetComponent<RectTransform> ().rect.width-20,0,0);
		newProperty.propertyValueText = ((GameObject)Instantiate((pValuePrefab), newValuePosition, Quaternion.identity)).GetComponent<Text> ();
		newProperty.propertyValueText.gameObject.name = "PropertyValue" + numberOfProeprties;
		newProperty.propertyValueText.color = color;
		newProperty.propertyValue = value;
		newProperty.propertyType = propertyType;
		// Text rows have no case here, so the value text keeps whatever the prefab holds.
		switch(propertyType){
		case Property.PropertyType.PropertyFloat:
			newProperty.propertyValueText.text = value.ToString();
			break;
		case Property.PropertyType.PropertyInt:
			newProperty.propertyValueText.text = ((int)value).ToString();
			break;
		case Property.PropertyType.PropertyPartial:
			// The first value is truncated but the second is printed as a float.
			newProperty.propertyValueText.text = (int)value + "/" + secondvalue;
			break;
		case Property.PropertyType.PropertyPercent:
			newProperty.propertyValueText.text = value + "%";
			break;
		}
		
		newProperty.propertyNameText.transform.SetParent(transform, false);
		newProperty.propertyValueText.transform.SetParent(transform, false);
		
		newProperty.higherIsBetter = higherIsBetter;
		properties.Add(newProperty);
	}
	
	/// <summary>
	/// Returns the space nearest the given index, keeping the earlier one on ties; with spaces at 8
	/// and 22 and index 19 it returns 22. It starts from 0, so a name with no space, or one whose
	/// nearest space is further away than index 0, gets its break at the start.
	/// </summary>
	int GetNearestSpaceIndex(string text, int toStartLookingCharacterIndex){
		List<int> indexes = new List<int>();
		for(int i = 0; i<text.Length; i++){
			if(text[i].ToString() == " "){
				indexes.Add(i);
			}
		}
		int bestMatch = 0;
		foreach(int index in indexes){
			if(Mathf.Abs(index - toStartLookingCharacterIndex) < Mathf.Abs(bestMatch - toStartLookingCharacterIndex)){
				bestMatch = index;
			}
		}
		return bestMatch;
	}
	
	void CenterProperties(){
		float highestYPosition = properties[properties.Count-1].propertyNameText.rectTransform.position.y;
		float lowestYPosition = properties[0].propertyNameText.rectTransform.position.y;
		
		float panelHeight = (transform.FindChild ("Panel") ? transform.FindChild ("Panel").GetComponent<RectTransform> ().rect.size.y : GetComponent<RectTransform>().rect.size.y) - 5f;
		
		// The first row's y minus the last row's y, halved, plus 4.5 and a small extra after a
		// wrap; rows at 0 and -48 all move up by 28.5.
		Vector3 offset = new Vector3(0,(lowestYPosition-highestYPosition)/2
		                             + ((addOffset) ? pNamePrefab.GetComponent<RectTransform> ().rect.height*0.08f : 0)
		                             + 4.5f,0);
		foreach(Property property in properties){
			property.propertyNameText.transform.position += offset;
			property.propertyValueText.transform.position += offset;
		}
	}

}
