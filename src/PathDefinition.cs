using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class PathDefinition : MonoBehaviour {
	public enum MoveType {
		OneDirection,
		TwoDirection,
		Circle
	}

    public MoveType moveType = MoveType.TwoDirection;

    public Transform[] Points;

    /// <summary>
    /// Infinite enumerator. OneDirection jumps back to index 0 after the last point, TwoDirection
    /// bounces between the ends, and Circle also wraps back to index 0 after the last point. A single point
    /// is yielded forever.
    /// </summary>
    public IEnumerator<Transform> GetPathEnumerator()
    {
        if (Points == null || Points.Length < 1)
            yield break;

        var direction = 1;
        var index = 0;
        while(true)
        {
            yield return Points[index];

            if (Points.Length == 1)
                continue;

            // At index 0 direction is forced forward, so a bounce back always turns around at the
            // start.
            if (index <= 0)
                direction = 1;
            else if (index >= Points.Length - 1)
                if (moveType == MoveType.OneDirection || moveType == MoveType.Circle)
                    index = -1;
                else if (moveType == MoveType.TwoDirection)
                    direction = -1;
            index = index + direction;
        }
    }

    /// <summary>
    /// Maps the enum to 1, 2, 3; 0 means an unknown value.
    /// </summary>
    public int GetMoveType() {
		if (moveType == MoveType.OneDirection)
			return 1;
		else if (moveType == MoveType.TwoDirection)
			return 2;
		else if (moveType == MoveType.Circle)
			return 3;
		else
			return 0;
	}

    public void OnDrawGizmos()
    {
        if (Points == null || Points.Length < 2)
            return;

        // Null entries are skipped in the drawing only, so lines join the remaining points
        // directly.
        var points = Points.Where(t => t != null).ToList();
        if (points.Count < 2)
            return;
        for (var i = 1; i < points.Count; i++)
        {
            Gizmos.DrawLine(points[i - 1].position, points[i].position);
        }
    }
}
