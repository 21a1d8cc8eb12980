/*
 * Stores an image index for a tile, set through SetImageIndex.
 */
using UnityEngine;

public class MapTile : MonoBehaviour {

	public int imageIndex;

	public void SetImageIndex(int index){
		imageIndex = index;
	}
}
