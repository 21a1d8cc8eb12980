using UnityEngine;
using UnityEngine.Serialization;
using System.Collections.Generic;

/// <summary>
/// Data for one item; properties are applied to the player's inventory as modifier and value pairs.
/// </summary>
public class ItemInfo : MonoBehaviour {

	//List of Properties.
	//These will be directly applied the Player's Inventory
	[System.Serializable]
	public class Property{
		public Inventory.Modifier modifier;
		public float modifierValue;
	};
	
	public enum ItemRarity{
		Common,
		Rare,
		Epic,
		Legendary,
		
		/// <summary>
		/// NumRarities and NumTypes are counts for sizing and looping, not real values.
		/// </summary>
		NumRarities
	};
	
	public enum ItemType{
		Helmet,
		Body,
		Gloves,
		Shoes,
		Shoulder,
		Other,
		Firearm,
		Grenade,
		Consumable,
		SuperPower,
		
		NumTypes
	};
	
	[FormerlySerializedAs("NameOfItem")]
	public string nameOfItem;
	public int numberComicOrigin;
	public bool editorOnly;
	public int inkValue = 10;
	public Sprite interfaceImage;
	public ItemType itemType = ItemType.Other;
	public ItemRarity itemRarity;
	public int worldAssignment = 4;
	public DamageSource requiredBoss;
	public List<Property> properties;
	
	// Use this for initialization
	void Start () {

	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	public Sprite GetInterfaceImage(){
		return interfaceImage;
	}
	
	public void SetInterfaceImage(Sprite imageSprite){
		interfaceImage = imageSprite;
	}
	
	public void SetName(string name){
		nameOfItem = name;	
	}
	
	public int GetPrice(){
		return inkValue;
	}
	
	/// <summary>
	/// Returns the first match in list order, or null when there is none; callers check for null
	/// before reading modifierValue.
	/// </summary>
	public Property GetProperty(Inventory.Modifier modifier){
		foreach(Property property in properties){
			if(property.modifier == modifier){
				return property;
			}
		}
		return null;
	}
	
	public int GetPropertyIndex(Inventory.Modifier modifier){
		for(int i=0; i<properties.Count; i++){
			if(properties[i].modifier == modifier){
				return i;
			}
		}
		// Returns -1 when nothing matches, so callers can tell it apart from a match at index 0.
		return -1;
	}

}
