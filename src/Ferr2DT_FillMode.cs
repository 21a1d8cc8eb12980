using UnityEngine;

/// <summary>
/// This indicates how the fill operates for the terrains in the scene.
/// </summary>
public enum Ferr2DT_FillMode
{
	/// <summary>
	/// The vagueness of the fill has to do with the actual implementation. This will
	/// create the fill mesh however it needs to, so that when rendered from a front-facing
	/// orthographic camera it is perfectly seamless.
	/// When you're viewing it from different angles, it might not be seamless.
	/// </summary>
	Closed,
	/// <summary>
	/// The 'skirt' indicates that the fill mesh doesn't connect to each other, but instead
	/// is a long strip that has zero height and just renders down off the path. The inner
	/// top set of vertices will have be white vertex colored, while the rest of the vertices
	/// will be black vertex colored.
	/// </summary>
	Skirt,
	/// <summary>
	/// The None option disables all fill geometry completely.
	/// </summary>
	None,
	/// <summary>
	/// This is the same as Closed, except the normals for each triangle are inverted,
	/// so they'll render on the 'inside' if you're rendering it with a closed back face
	/// culling shader, or they'll render wrong if you're not. It's used for very special
	/// cases.
	/// </summary>
	InvertedClosed,
	/// <summary>
	/// This makes the fill mesh vertices all color white, which allows seamless
	/// rendering for anywhere in the scene.
	/// </summary>
	FillOnlyClosed,
	/// <summary>
	/// This will create the skirt just like Skirt, but it will color all the edge vertices
	/// as white, which allows seamless rendering for anywhere in the scene.
	/// </summary>
	FillOnlySkirt,
}
