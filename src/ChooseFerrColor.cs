/*
 * Applies the world's named color as the Ferr2D terrain's vertex color, then rebuilds the terrain.
 */
using UnityEngine;

public class ChooseFerrColor : ChooseColor {
    public override void SetColor(string color)
    {
        GetComponent<Ferr2DT_PathTerrain>().vertexColor = ColorManager.cm.GetValidColor(color, World.FindInstance().worldSubIndex);
        GetComponent<Ferr2DT_PathTerrain>().Build(false);
    }

}
