using UnityEngine;

namespace Ferr
{
	/// <summary>
	/// A common interface type describing something that can be blend painted in editor.
	/// </summary>
	public interface IBlendPaintable
	{
		/// <summary>
		/// If this class has overridden it's rendering technique.
		/// </summary>
		bool OverridePainting { get; }
		/// <summary>
		/// This is the common painting method for blend painting.
		/// </summary>
		/// <param name="aBrushPoint">This is a spot in local space to paint.</param>
		/// <param name="aBrushSize">The size of the brush meant to be applied at this point</param>
		/// <param name="aBrushStrength">The strength of the brush for this application</param>
		/// <param name="aColor">The color, inclusive of the initial color (so this is additive)</param>
		void OnPaint( Vector3 aBrushPoint, float aBrushSize, float aBrushStrength, Color aColor );
		/// <summary>
		/// Whenever the paint object is reset, this will be called on all the IBlendPaintables to perform
		/// any clearing operations if the class has extra logic.
		/// If OverridePainting is true, this should be false.
		/// </summary>
		/// <returns>If the renderer should be cleared after this call.</returns>
		bool OnSetPaintObject();
		/// <summary>
		/// Called when the brush is applied, in-case this has extra logic from OnPaint calls.
		/// </summary>
		void OnBeginPaint();
		/// <summary>
		/// Called when the brush is released, so the class can do extra updates if it's doing them ondemand.
		/// </summary>
		void OnEndPaint();
	}
}
