using UnityEngine;

namespace Ferr
{
	/// <summary>
	/// A common interface describing a procedurally build mesh. These should have one mesh that they manipulate manually,
	/// as well as a single Build method that can be called to update that mesh data.
	/// 
	/// You may optionally want to implement IBlendPaintable, since meshes can often times
	/// be 'blend painted' in editor. See GroundTextures.cs for an example.
	/// </summary>
	public interface IProceduralMesh
	{
		/// <summary>
		/// The actual mesh belonging to this object. Most implementations require this to be getters,
		/// the reason mesh isn't used is because the engine will decide to create a new mesh if it isn't
		/// initialized already.
		/// </summary>
		Mesh MeshData { get; }
		/// <summary>
		/// The mesh filter. Can be used for access to the GameObject all this is attached to.
		/// </summary>
		MeshFilter MeshFilter { get; }
		/// <summary>
		/// The build method. This should probably be called in OnRenderObject or LateUpdate,
		/// because of all the exciting ways Unity ends up ordering these things.
		/// </summary>
		/// <param name="aFullBuild">If a full rebuild of everything should occur.</param>
		void Build(bool aFullBuild);
	}
}
