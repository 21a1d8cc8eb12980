/*
 * Maps each super power type to its sprite, color and start sound, and applies the selected one to
 * the frame graphic. SuperPower reads the sound and animator from here, so the power must be
 * selected before that read.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SuperPowerUI : MonoBehaviour {

    [System.Serializable]
    public class SuperPowerApperance
    {
        public PlatformerCharacter2D.Powers powerType;
        public Sprite superPowerGraphic;
        public Color superPowerColor;
        public SoundTrigger superPowerSoundTrigger;
    }
    SuperPowerApperance actualSuperPower;

    public List<SuperPowerApperance> superPowerApperances = new List<SuperPowerApperance>();
    public SpriteRenderer targetGraphic;
    public ChooseColor [] colorables;

    public Animator anim;
    
    void Start() {
    }

    void Update () {
	   
	}

    void SetSuperPowerGraphic()
    {
        foreach (ChooseColor colorable in colorables) {
            colorable.SetColor(actualSuperPower.superPowerColor);
        }
        targetGraphic.sprite = actualSuperPower.superPowerGraphic;
    }

    public SoundTrigger GetActualSound()
    {
        // Returns the sound of the appearance chosen by the last SetActualSuperPower call.
        return actualSuperPower.superPowerSoundTrigger;
    }

    public void SetActualSuperPower(PlatformerCharacter2D.Powers power)
    {
        // If several entries share a type, the last one wins. With no match, the previous
        // selection stays and is applied again.
        foreach (SuperPowerApperance appearance in superPowerApperances) {
            if (appearance.powerType == power) {
                actualSuperPower = appearance;
            }
        }
        SetSuperPowerGraphic();
    }

    public void ResetUi() {
        // Clears a pending Warning trigger so it cannot fire after the frame hides.
        anim.ResetTrigger("Warning");
        anim.SetBool("Visible", false);
    }
}
