/*
 * Contract for objects that rebuild on Build, optionally doing a full rebuild.
 */
using UnityEngine;

public interface Ferr2D_IPath
{
	void Build(bool aFullRebuild);
}
