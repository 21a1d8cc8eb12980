/*
 * Sets the particle system's start color from the world's named color for the current sub index.
 * This happens through the inherited Start, and only when isWorldColorable is set.
 */
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class ChooseParticleColor : ChooseColor {

	public override void SetColor(string color)
    {
        GetComponent<ParticleSystem>().startColor = ColorManager.cm.GetValidColor(color, World.FindInstance().worldSubIndex);
    }
}
