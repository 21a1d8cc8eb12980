using UnityEngine;

/// <summary>
/// Outlines where to render (Top, Left, Right, Bottom)
/// </summary>
public enum Ferr2DT_TerrainDirection
{
	/// <summary>
	/// The top part of this terrain mesh
	/// </summary>
	Top,
	/// <summary>
	/// The left part of this terrain mesh
	/// </summary>
	Left,
	/// <summary>
	/// The right part of this terrain mesh
	/// </summary>
	Right,
	/// <summary>
	/// The bottom part of this terrain mesh
	/// </summary>
	Bottom,
	/// <summary>
	/// No terrain direction. For backwards compatibility reasons, doesn't set that colors
	/// if it's spotted on a terrain mesh.
	/// </summary>
	None = 100,
}
