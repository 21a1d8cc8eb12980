/*
 * Sets the sprite renderer's sprite once at start, using the current world sub-index as the list
 * index.
 */
using UnityEngine;
using System.Collections.Generic;

public class ChooseWorldAppearance : MonoBehaviour {


	public List<Sprite> sprites;
	
	void Start () {
		
		GetComponent<SpriteRenderer>().sprite = sprites[World.FindInstance().worldSubIndex];
		
	}
}
