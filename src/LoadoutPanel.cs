/*
 * A handbook panel that shows and cycles the player's default weapon, grenade and super power.
 * OnEnable takes the desk panel off the top and fills the item texts from the session player's
 * current equipment. It fills the headings through the main menu's language manager, then
 * highlights the first button. The Change methods step an index stored in
 * GameData.playerCustomizables, ask the player to rebuild that equipment, and refresh the label.
 * Update keeps a UI selection alive for navigation and, on Cancel, puts the desk panel back on
 * top.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using SmartLocalization;

public class LoadoutPanel : MonoBehaviour
{
	public MainMenu mainMenu;
	public Text titleText;
	public Text weaponTitleText;
	public Text superPowerTitleText;
	public Text grenadeTitleText;
	public Text weaponText;
	public Text superPowerText;
	public Text grenadeText;
	public GameObject lastSelectedGameObject;

	void OnEnable()
	{
		// Update sets isOnTop back to true when Cancel is pressed.
		UIRoot.Get.transform.GetComponentInChildren<DeskPanel>().isOnTop = false;
		weaponText.text = LanguageManager.Instance.GetTextValue("Item." + GameData.FindInstance().sessionData.player.defaultWeapon.GetComponent<ItemInfo>().nameOfItem);
		grenadeText.text = LanguageManager.Instance.GetTextValue("Item." + GameData.FindInstance().sessionData.player.GetComponent<Granades>().usedGranade.GetComponent<ItemInfo>().nameOfItem);
		superPowerText.text = LanguageManager.Instance.GetTextValue("SuperPower." + GameData.FindInstance().sessionData.player.power);

		titleText.text = mainMenu.languageManager.GetTextValue("MainMenu.Handbook.Loadout.Title");
		weaponTitleText.text = mainMenu.languageManager.GetTextValue("MainMenu.Handbook.Loadout.Weapon");
		superPowerTitleText.text = mainMenu.languageManager.GetTextValue("MainMenu.Handbook.Loadout.SuperPower");
		grenadeTitleText.text = mainMenu.languageManager.GetTextValue("MainMenu.Handbook.Loadout.Grenade");
		GameplayTools.HighlightFirstButton(gameObject);
		// UnlockWeapons runs after the texts have already been filled from the current equipment.
		GameData.FindInstance().sessionData.player.UnlockWeapons();
	}

	void Update()
	{
		// If nothing is selected, the last remembered object is selected again. Otherwise the
		// current selection is remembered.
		if (EventSystem.current.currentSelectedGameObject == null)
			EventSystem.current.SetSelectedGameObject(lastSelectedGameObject);
		else
			lastSelectedGameObject = EventSystem.current.currentSelectedGameObject;
		// Cancel only updates the desk panel's flags here; this panel does nothing else.
		if (!Input.GetButtonDown("Cancel"))
			return;
		DeskPanel deskToGoTo = UIRoot.Get.transform.GetComponentInChildren<DeskPanel>();
		deskToGoTo.isPuppetActual = false;
		deskToGoTo.isOnTop = true;
	}

	public void ChangeWeapon(bool goPrevious)
	{
		GameData gameData = GameData.FindInstance();
		// Entry 5 is stepped here and bounded by the count of unlockedFirearms.
		GameData.PlayerCustomizable playerCustomizable = gameData.playerCustomizables[5];
		playerCustomizable.value = goPrevious ? playerCustomizable.value - 1 : playerCustomizable.value + 1;
		// Stepping below zero is undone rather than wrapped, so Previous at 0 stays at 0. Stepping
		// past the end wraps to 0: with 3 firearms, 2 + 1 = 3 becomes 0. With no firearms the
		// value ends at 0.
		if (playerCustomizable.value < 0)
			playerCustomizable.value++;
		if (playerCustomizable.value >= gameData.sessionData.player.unlockedFirearms.Count)
			playerCustomizable.value = 0;
		// The label is read from defaultWeapon only after ResetDefaultWeapon runs, so it reflects
		// the new index.
		gameData.sessionData.player.ResetDefaultWeapon();

		weaponText.text = LanguageManager.Instance.GetTextValue("Item." + gameData.sessionData.player.defaultWeapon.GetComponent<ItemInfo>().nameOfItem);
	}

	public void ChangeGrenade(bool goPrevious)
	{
		GameData gameData = GameData.FindInstance();
		// Entry 6 follows the same stepping rules, bounded by the count of unlockedGranades.
		GameData.PlayerCustomizable playerCustomizable = gameData.playerCustomizables[6];
		playerCustomizable.value = goPrevious ? playerCustomizable.value - 1 : playerCustomizable.value + 1;
		if (playerCustomizable.value < 0)
			playerCustomizable.value++;
		if (playerCustomizable.value >= GameData.FindInstance().sessionData.player.unlockedGranades.Count)
			playerCustomizable.value = 0;
		gameData.sessionData.player.ResetGrenade();

		grenadeText.text = LanguageManager.Instance.GetTextValue("Item." + GameData.FindInstance().sessionData.player.GetComponent<Granades>().usedGranade.GetComponent<ItemInfo>().nameOfItem);
	}

	public void ChangeSuperPower(bool goPrevious)
	{
		GameData gameData = GameData.FindInstance();
		// changeSuperPower updates the power by reference. The new value is then displayed and
		// stored as an int in the SuperPower customizable.
		gameData.sessionData.player.changeSuperPower(ref gameData.sessionData.player.power);
		superPowerText.text = LanguageManager.Instance.GetTextValue("SuperPower." + gameData.sessionData.player.power);
		gameData.playerCustomizables[(int)GameData.PlayerCustomizableType.SuperPower].value = (int)gameData.sessionData.player.power;
	}

	public bool CheckPlayerAvailabilities()
	{
		PlatformerCharacter2D player = GameData.FindInstance().sessionData.player;
		// True when at least one grenade or one firearm is unlocked.
		return player.unlockedGranades.Count > 0 || player.unlockedFirearms.Count > 0;
	}
}
