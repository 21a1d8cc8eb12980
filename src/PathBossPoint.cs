/*
 * A node in a grid of path points whose priority rises while the player is within 12 units and
 * resets when visited. GetSumPriority adds a node's priority to its four direction neighbours',
 * and GetNeighbourWithHighestPriority uses those sums to choose the next node.
 */
using UnityEngine;
using System.Collections.Generic;

public class PathBossPoint : MonoBehaviour
{
    [HideInInspector]
    public PathBossPoint closestNeighbourLeft;
    [HideInInspector]
    public PathBossPoint closestNeighbourRight;
    [HideInInspector]
    public PathBossPoint closestNeighbourUp;
    [HideInInspector]
    public PathBossPoint closestNeighbourDown;

    [HideInInspector]
    public int playerHighPriority = 8;

    public List<PathBossPoint> neighbours;

    public int priority;
    private bool highPriority = false;

    [HideInInspector]
    public bool isBeingVisited = false;

    public bool isBehindScene;

	// Use this for initialization
	void Start () {
        priority = 0;
	}
	
	// Update is called once per frame
	void Update () {
        if (priority < 0)
        {
            priority = 0;
        }

        if (isBeingVisited)
        {
            // A visit clears the priority and the flag. If the player is still close, the check
            // below adds the bonus back in the same frame.
            isBeingVisited = false;
            priority = 0;
            highPriority = false;
        }
        
        if (IsPlayerClose() && !highPriority)
        {
            priority += playerHighPriority;
            highPriority = true;
        }
        if (!IsPlayerClose() && highPriority)
        {
            priority -= playerHighPriority;
            highPriority = false;
        }
	}

    private bool IsPlayerClose()
    {
        return ((GameData.FindInstance().sessionData.player.playerCenter.position - transform.position).magnitude < 12);
    }

    public int GetSumPriority()
    {
        // A missing right neighbour counts 0, and other missing neighbours count this node's own
        // priority. E.g. own 3, right 2, left 1, no up or down: 3+2+3+1+3 = 12.
        return priority + 
            (closestNeighbourRight != null? closestNeighbourRight.priority : 0) +
            (closestNeighbourDown != null ? closestNeighbourDown.priority : priority) +
            (closestNeighbourLeft != null ? closestNeighbourLeft.priority : priority) +
            (closestNeighbourUp != null ? closestNeighbourUp.priority : priority);
    }

    /// <summary>
    /// Returns the neighbour point with highest priority.
    /// </summary>
    /// <returns>The neighbour with highest priority.</returns>
    public PathBossPoint GetNeighbourWithHighestPriority ()
    {
        PathBossPoint output = neighbours[0];
        if (neighbours[0] != null)
        {
            output = neighbours[0];
        } else if (neighbours[1] != null)
        {
            output = neighbours[1];
        }
        else if (neighbours[2] != null)
        {
            output = neighbours[2];
        }
        else if (neighbours[3] != null)
        {
            output = neighbours[3];
        }

        // A node replaces the current choice only with a strictly greater sum, so ties keep the
        // earlier neighbour. Null entries are skipped.
        foreach (PathBossPoint point in neighbours)
        {
            if (point == null)
            {
                continue;
            }
            if (output.GetSumPriority() < point.GetSumPriority())
            {
                output = point;
            }
        }
        return output;
    }

    public override string ToString()
    {
        return base.ToString() + " " + transform.position.x + " / " + transform.position.y + "Priority: " + priority;
    }
}
