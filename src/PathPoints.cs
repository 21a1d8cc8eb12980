/*
 * Maps a world position to a waypoint through a grid of zones. Vertical borders split space into
 * zones along x, and horizontal borders pick a row inside the chosen zone's column list.
 */
using UnityEngine;
using System.Collections.Generic;

public class PathPoints : MonoBehaviour {

    private PlatformerCharacter2D player;


    [System.Serializable]
    public class ZonesTransforms
    {
        public string zoneName;
        public List<Transform> columnsTransforms;
    }

    public List<ZonesTransforms> zonesTransforms;

    public List<Transform> zonesVerticalBorders;
    public List<Transform> zonesHorizontalBorders;

    // Use this for initialization
	void Start () {
	    player = GameData.FindInstance().sessionData.player;
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    public Transform GetPointInVerticalColumn (Vector3 position, bool randomPossiblePoint = false)
    {
        List<Transform> tempColumns = new List<Transform>();
        int selectedRow = 0;

        // The zone index is the number of vertical borders left of position.x. With borders at x=0
        // and x=10, x=5 gives zone 1. zonesTransforms needs one more entry than there are borders.
        tempColumns = zonesTransforms[0].columnsTransforms;
        foreach (Transform border in zonesVerticalBorders)
        {
            if (position.x > border.position.x)
            {
                selectedRow++;
            }
            tempColumns = zonesTransforms[selectedRow].columnsTransforms;
        }
        selectedRow = 0;
        Transform tempResult = tempColumns[0];
        // The row is the number of horizontal borders above position.y. The zone's column list
        // needs more entries than there are horizontal borders.
        foreach (Transform border in zonesHorizontalBorders)
        {
            if (position.y < border.position.y)
            {
                selectedRow++;
            }
            tempResult = tempColumns[selectedRow];
        }

        if (randomPossiblePoint)
        {
            // The random pick is uniform over rows 0 through the selected row, since the integer
            // Random.Range excludes its upper bound.
            tempResult = tempColumns[Random.Range(0, selectedRow + 1)];
        }

        return tempResult;
    }

    public void OnDrawGizmos()
    {
        if (zonesHorizontalBorders.Count > 0)
        {
            foreach (Transform border in zonesVerticalBorders)
            {
                if (border)
                {
                    // Borders are drawn as 40-unit editor lines centred on the border transform.
                    Gizmos.DrawLine(new Vector3(border.position.x, border.position.y - 20, border.position.z), new Vector3(border.position.x, border.position.y + 20, border.position.z));
                }
            }
        }
        if (zonesHorizontalBorders.Count > 0)
        {
            foreach (Transform border in zonesHorizontalBorders)
            {
                if (border)
                {
                    Gizmos.DrawLine(new Vector3(border.position.x - 20, border.position.y, border.position.z), new Vector3(border.position.x + 20, border.position.y, border.position.z));
                }
            }
        }
    }
}
