// Stand-in for Ferr2D (2D terrain asset): the path of a terrain. It keeps its vertices and builds
// the object's collider from them; src's Ferr2D_IPath, Ferr2DT_FillMode and friends are reused.
using System.Collections.Generic;
using UnityEngine;

public class Ferr2D_Path : MonoBehaviour
{
    public List<Vector2> pathVerts = new List<Vector2>();
    // Vertices left out of the collider (the open entrances of a room).
    public List<Vector2> ignoredCollisionVerts = new List<Vector2>();

    public int Count
    {
        get { return pathVerts.Count; }
    }

    /// <summary>
    /// Sets the collider points from pathVerts without the ignored vertices: an EdgeCollider2D when
    /// the terrain uses edge colliders, else a PolygonCollider2D (added when missing).
    /// </summary>
    public void UpdateColliders()
    {
        List<Vector2> points = new List<Vector2>();
        foreach (Vector2 vert in pathVerts)
        {
            if (!ignoredCollisionVerts.Contains(vert))
            {
                points.Add(vert);
            }
        }
        Ferr2DT_PathTerrain terrain = GetComponent<Ferr2DT_PathTerrain>();
        if (terrain != null && terrain.useEdgeCollider)
        {
            EdgeCollider2D edge = GetComponent<EdgeCollider2D>();
            if (edge == null)
            {
                edge = gameObject.AddComponent<EdgeCollider2D>();
            }
            edge.points = points.ToArray();
        }
        else
        {
            PolygonCollider2D polygon = GetComponent<PolygonCollider2D>();
            if (polygon == null)
            {
                polygon = gameObject.AddComponent<PolygonCollider2D>();
            }
            polygon.points = points.ToArray();
        }
    }

    /// <summary>
    /// Rebuilds everything on this object that is made from the path.
    /// </summary>
    public void UpdateDependants(bool aFullRebuild = false)
    {
        foreach (Ferr2D_IPath dependant in GetComponents<Ferr2D_IPath>())
        {
            dependant.Build(aFullRebuild);
        }
    }
}
