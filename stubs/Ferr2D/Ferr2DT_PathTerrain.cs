// Stand-in for Ferr2D (2D terrain asset): the terrain built along a Ferr2D_Path. Its mesh is only
// drawn, and nothing is drawn here, so it keeps its settings and material.
using UnityEngine;

public class Ferr2DT_PathTerrain : MonoBehaviour, Ferr2D_IPath
{
    public Ferr2DT_FillMode fill = Ferr2DT_FillMode.Closed;
    public Color vertexColor = Color.white;
    public bool useEdgeCollider = false;

    public Ferr2DT_TerrainMaterial TerrainMaterial { get; private set; }

    public void Build(bool aFullBuild = true)
    {
        // The terrain mesh is a drawing; with nothing drawn there is nothing to build.
    }

    public void SetMaterial(Ferr2DT_TerrainMaterial aMaterial)
    {
        TerrainMaterial = aMaterial;
        Build(true);
    }
}
