/*
 * Start gives the Ferr2D terrain the material at the current world sub index, so the list needs an
 * entry for every sub index in use.
 */
using UnityEngine;
using System.Collections.Generic;

public class ChooseFerr2dWorldAppearance : MonoBehaviour {

	public List<Ferr2DT_TerrainMaterial> terrainMaterials;

	// Use this for initialization
	void Start () {
		GetComponent<Ferr2DT_PathTerrain>().SetMaterial(terrainMaterials[World.FindInstance().worldSubIndex]);

	}
}
