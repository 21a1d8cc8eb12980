// Stand-in for PolyNav (2D navigation asset): the navigation map. No map is searched here; it only
// keeps the obstacles it is given.
using System.Collections.Generic;
using UnityEngine;

public class PolyNav2D : MonoBehaviour
{
    // The map agents use; Level sets it when it builds a room's map.
    public static PolyNav2D _current;

    private List<PolyNavObstacle> obstacles = new List<PolyNavObstacle>();

    public void AddObstacle(PolyNavObstacle obstacle)
    {
        if (!obstacles.Contains(obstacle))
        {
            obstacles.Add(obstacle);
        }
    }

    public void GenerateMap(bool generateMaster)
    {
        // Agents move straight to their goal in this stand-in, so there is no map to build.
    }
}
