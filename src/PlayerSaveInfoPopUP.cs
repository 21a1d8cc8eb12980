/*
 * Shows a pop-up offering two ways to start a character and localizes its texts on enable. Picking
 * an option stores its number and rebinds the right-hand "Select" button to `UseSelectedButton`.
 * Option 1 first writes fixed starting skill values, option 2 writes none; both then close the
 * pop-up and return to the main menu.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerSaveInfoPopUP : MonoBehaviour {
    public MainMenu mainMenu;
    public UIButtons buttons;

    public Text welcomeMsgTop;
	public Text welcomeMsgBottom;
    public Text questionMsg;
	public Text developedCharacter;
	public Text cleanCharacter;

    private int chosenButtonNumber;

    void OnEnable()
    {
        GameplayTools.HighlightFirstButton(gameObject);
		mainMenu.buttons.SetSideButton(mainMenu.buttons.RightButtons[0], "Select", 0);

		welcomeMsgTop.text = mainMenu.languageManager.GetTextValue("ShareInfoPopUP.welcomeMsgTop");
		welcomeMsgBottom.text = mainMenu.languageManager.GetTextValue("ShareInfoPopUP.welcomeMsgBottom");
		questionMsg.text = mainMenu.languageManager.GetTextValue("PlayerSaveInfoPopUP.questionMsg");
		developedCharacter.text = mainMenu.languageManager.GetTextValue("PlayerSaveInfoPopUP.developedCharacter");
		cleanCharacter.text = mainMenu.languageManager.GetTextValue("PlayerSaveInfoPopUP.cleanCharacter");
    }

	public void SetDefaultSkillsValues()
	{
		var data = GameData.FindInstance ();
		// Fixed starting values are written into chosen slots of `playerParameters`; slots not
		// listed keep whatever they held.
		data.playerParameters[0].value = 4;
		data.playerParameters[1].value = 5;
		data.playerParameters[7].value = 3;
		data.playerParameters[2].value = 4;
		data.playerParameters[4].value = 3;
		data.playerParameters[5].value = 2;
		data.playerParameters[11].value = 2;
		data.playerParameters[12].value = 2;
		data.playerParameters[13].value = 1;
		data.playerParameters[27].value = 1;
		data.playerParameters[33].value = 2;
		data.playerParameters[27].value = 1;
        // Outside expo builds, `CheckInitializeHeroLevel` runs only after all the values above are
        // written.
        if (!data.BuildVersion.isExpoBuild) {
            data.CheckInitializeHeroLevel ();
        }
	}

	public void OnSelectChosenButton(int choosenButton)
	{
		chosenButtonNumber = choosenButton;
		// Old listeners are removed first, so choosing again leaves one `UseSelectedButton`
		// handler on the button rather than stacking calls.
		mainMenu.buttons.RightButtons[0].GetComponent<Button>().onClick.RemoveAllListeners();
		
		mainMenu.buttons.RightButtons[0].GetComponent<Button>().onClick.AddListener(UseSelectedButton);
	}

	public void UseSelectedButton()
	{
		// Only 1 and 2 act; any other stored number, including the default 0 before any choice,
		// makes Select do nothing.
		if (chosenButtonNumber == 1) {
			StartWithUpgradedCharacter ();
		}
		if (chosenButtonNumber == 2) {
			StartWithCleanCharacter ();
		}
	}

	public void StartWithUpgradedCharacter()
	{
		SetDefaultSkillsValues();
		gameObject.SetActive(false);
		mainMenu.GoToMainMenu();
		mainMenu.buttons.RightButtons[0].GetComponent<Button>().onClick.RemoveAllListeners();
    }

	public void StartWithCleanCharacter()
	{
		gameObject.SetActive(false);
		mainMenu.GoToMainMenu();
    }
}
