/*
 * Puts a random sprite on this object's UI Image. The sprite comes from one of several per-world
 * sprite lists, and the list is chosen from the current world, the next world or the remaining
 * world. The sprite is picked again every time the object is enabled.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class ChooseUIImageByWorld: MonoBehaviour {

	private Image image;
	public List<ByWorldSpritesList> possibleImages;

	public enum Origin{Actual,Next,Last};
	
	public Origin comicOrigin;

	void Start () {
		image = GetComponent<Image>();
		int index = ChooseImageIndex();
		image.sprite = possibleImages[index].sprites[Random.Range(0, possibleImages[index].sprites.Count)];

	}

	/// <summary>
	/// Next gives worldIndex + 1 while worldIndex is below 2, and 0 otherwise. Last keeps the
	/// highest index from 0 to 2 that is neither the current world nor the next one: world 0 gives
	/// 2, world 1 gives 0, and world 2 gives 1.
	/// </summary>
	int ChooseImageIndex()
	{
		int index = 0;
		switch(comicOrigin)
		{
		case Origin.Actual:
			index = World.FindInstance().worldIndex;
			break;
		case Origin.Next:
			if(World.FindInstance().worldIndex < 2)index = World.FindInstance().worldIndex + 1;
			break;
		case Origin.Last:
			for(int i=0;i < 3; i++)
			{
				if(i != World.FindInstance().worldIndex && i != World.FindInstance().worldIndex + 1)index = i;
			}
			break;
		}
		return index;
	}

	void OnEnable()
	{
		RefreshImage ();
	}

	public void RefreshImage()
	{
		image = GetComponent<Image>();
		image.sprite = possibleImages[ChooseImageIndex()].sprites[Random.Range(0, possibleImages[ChooseImageIndex()].sprites.Count)];

	}

	[System.Serializable]
	public class ByWorldSpritesList{
		public List<Sprite> sprites;
	}
}
