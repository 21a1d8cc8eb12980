/*
 * Every frame, while the player is inside the linked trigger and the combo counter is zero or
 * below, switches the linked ChooseAppearance to sprite index 1.
 */
using UnityEngine;

public class ChangeAppearanceOnPlayerInside : MonoBehaviour {

    public CheckPlayerTrigger checkPlayerTrigger;
    public ChooseAppearance chooseAppearance;

	// Update is called once per frame
	void Update () {
        if(checkPlayerTrigger.playerInside && GameMaster.gm.comboSystem.actualCombo <= 0)
        chooseAppearance.SetAppearance(1);
    }
}
