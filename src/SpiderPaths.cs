/*
 * Builds offset outline paths around Ferr2D blockade terrains, keyed by each terrain's Collider2D,
 * and draws them every frame as debug lines. GeneratePaths has to be called from outside, because
 * Start is empty. Each vertex is a collider point pushed one unit along its corner's bisector,
 * with the side chosen by the corner's convexity and the terrain's fill mode.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpiderPaths : MonoBehaviour
{
	public Dictionary<Collider2D, SpiderPath> paths = new Dictionary<Collider2D, SpiderPath>();

	// Use this for initialization
	void Start()
	{

	}

	public void GeneratePaths()
	{
		Ferr2D_Path[] blockadesObjects = CommonTools.FindObjectsOfTypeInScene<Ferr2D_Path>(false);
		foreach (Ferr2D_Path obj in blockadesObjects)
		{
			// Only main blockade objects qualify; the back and shadow variants share the name
			// prefix and are left out.
			if (obj.name.Contains("F2d_Blockades") && !obj.name.Contains("F2d_BlockadesBack") && !obj.name.Contains("F2d_BlockadesShadow"))
			{
				GeneratePath(obj);
			}
		}
	}

	private void GeneratePath(Ferr2D_Path blockades)
	{
		// Colliders are updated first so the points read below match the current path.
		blockades.UpdateColliders();
		SpiderPath path = new SpiderPath();
		// Add throws on a repeated collider, so calling GeneratePaths a second time without
		// clearing paths fails.
		paths.Add(blockades.GetComponent<Collider2D>(), path);
		// Inverted closed fills flip the offset direction below.
		path.isInside = blockades.GetComponent<Ferr2DT_PathTerrain>().fill == Ferr2DT_FillMode.InvertedClosed;
		path.vertices = new List<Vector2>();
		List<Vector2> points = new List<Vector2>();
		if (blockades.GetComponent<PolygonCollider2D>())
		{
			points.AddRange(blockades.GetComponent<PolygonCollider2D>().points);
		}
		if (blockades.GetComponent<EdgeCollider2D>())
		{
			points.AddRange(blockades.GetComponent<EdgeCollider2D>().points);
		}
		// Removes consecutive duplicate points, including a last point equal to the first, because
		// a zero-length edge gives no direction; i-- rechecks the point that shifted into this
		// slot.
		for (int i = 0; i < points.Count; i++)
		{
			int next = (i + 1) % points.Count;
			if (points[i] == points[next])
			{
				points.RemoveAt(i);
				i--;
			}
		}

		for (int i = 0; i < points.Count; i++)
		{
			int prev = i - 1 % points.Count;
			if (prev < 0) prev += points.Count;
			int idx = i % points.Count;
			int next = (idx + 1) % points.Count;
			Vector2 traversingSegment = points[next] - points[idx];
			Vector2 incomingSegment = points[idx] - points[prev];
			// The 2D cross product of the outgoing and incoming edges gives the turn direction.
			// Example: incoming (1,0) and outgoing (0,1) give 0*0 - 1*1 = -1.
			float cross = traversingSegment.x * incomingSegment.y - traversingSegment.y * incomingSegment.x;
			bool isConvex = cross > 0;
			float sphereRadius = 1f;
			// The difference of the unit edge directions points along the corner's bisector; with
			// incoming (1,0) and outgoing (0,1) it is (-1,1), then normalised.
			Vector2 movingVector = (traversingSegment.normalized - incomingSegment.normalized).normalized * sphereRadius;
			// On a straight run the bisector vanishes, so the left normal of the edge is used.
			if (movingVector == Vector2.zero) movingVector = new Vector2(-traversingSegment.y, traversingSegment.x).normalized * sphereRadius;
			//if isConvex exchange the side
			movingVector = movingVector * (isConvex ? -1 : 1);
			//if isInside exchange the side
			movingVector = movingVector * (path.isInside ? -1 : 1);
			// Collider points are local, so the object's position is added to get world space.
			movingVector = movingVector + points[idx] + CommonTools.ToVector2(blockades.transform.position);

			path.vertices.Add(movingVector);
		}
	}

	// Update is called once per frame
	void Update()
	{
		foreach (var path in paths.Values)
		{
			// Modulo wrapping connects the last vertex back to the first.
			for (int i = 0; i < path.vertices.Count + 1; i++)
			{
				int idx = i % path.vertices.Count;
				int idx2 = i % path.vertices.Count;
				int next2 = (idx2 + 1) % path.vertices.Count;
				Debug.DrawLine(path.vertices[idx2], path.vertices[next2], Color.cyan);
			}
		}
	}

	// helper classes
	public class SpiderPath
	{
		public bool isInside;
		public List<Vector2> vertices;
	}
}
