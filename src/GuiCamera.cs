using UnityEngine;

/// <summary>
/// The camera of the interface overlay (the scene object "GuiCamera"): the super power frame and
/// the blood splash shown when the player is hurt.
/// </summary>
public class GuiCamera : MonoBehaviour {

    public SuperPowerUI superPowerUi;

    /// <summary>
    /// Plays the blood splash over the screen through its "Blood" trigger.
    /// </summary>
    public Animator bloodAnimator;

    public void BloodOnCamera()
    {
        bloodAnimator.SetTrigger("Blood");
    }

    /// <summary>
    /// Clears a pending blood splash and hides the super power frame, e.g. for a new game.
    /// </summary>
    public void ResetCameraEffects()
    {
        bloodAnimator.ResetTrigger("Blood");
        superPowerUi.ResetUi();
    }
}
