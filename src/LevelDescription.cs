/*
 * A serializable record of one level: its size, package count, center, entrances and bosses, plus
 * a helper that turns world size into segment counts.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class LevelDescription
{
	public static Vector2 LevelSegmentSize = new Vector2(35, 27);
	public string name;
	public Vector2 size;
	public int numPackages;
	public int hasWarningSign;
	public Vector2 center;
	public List<Vector2> entrancesPositions = new List<Vector2>();
	public List<LevelEntrance.Direction> entrancesDirections = new List<LevelEntrance.Direction>();
	public List<DamageSource> bosses = new List<DamageSource>();

	public Vector2 RoundedSize()
	{
		// For example, size (70, 27) over segment size (35, 27) gives (2, 1). A width of 52 gives
		// 1.49, which rounds to 1.
		return new Vector2(Mathf.RoundToInt(size.x / LevelSegmentSize.x), Mathf.RoundToInt(size.y / LevelSegmentSize.y));
	}
}
