/*
 * Holds named color lists with one color per world, reached through the static cm instance set in
 * Awake.
 */
using UnityEngine;
using System.Collections.Generic;

public class ColorManager : MonoBehaviour {

	public List<ColorInstance> availableColorsList;
	public static ColorManager cm;
	
	void Awake(){
		cm = this;
	}

	void Update () {
	
	}

	/// <summary>
	/// Uses the first entry whose key matches, indexed by world. An unknown key gives magenta.
	/// </summary>
	public Color GetValidColor(string key,int worldIndex){
		foreach(ColorInstance ci in availableColorsList){
			if(ci.colorKeyName == key){
				return ci.pageColorsList[worldIndex];
			}
		}
		return Color.magenta;
	}

	[System.Serializable]
	public class ColorInstance{
		public string colorKeyName;
		public List<Color> pageColorsList;
	}
}
