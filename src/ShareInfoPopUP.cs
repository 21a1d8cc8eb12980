/*
 * Popup that asks the player whether to share stats with their name, anonymously, or not at all.
 * OnEnable fills the localized texts and labels the menu's right side button "Select". Picking an
 * option only records its index and rebinds that side button. Pressing the side button then stores
 * the choice in GameData, hides the popup and returns to the main menu.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class ShareInfoPopUP : MonoBehaviour {

    public MainMenu mainMenu;
    public UIButtons buttons;
    int chosenButtonNumber = 0;

    public Text welcomeMsgTop;
    public Text welcomeMsgBottom;
    public Text questionMsg;
    public Text yesWithNameText;
    public Text yesAnonymousText;
    public Text noDontShareText;

    void OnEnable()
    {
        GameplayTools.HighlightFirstButton(gameObject);
        mainMenu.buttons.SetSideButton(mainMenu.buttons.RightButtons[0], "Select", 0);
        welcomeMsgTop.text = mainMenu.languageManager.GetTextValue("ShareInfoPopUP.welcomeMsgTop");
        welcomeMsgBottom.text = mainMenu.languageManager.GetTextValue("ShareInfoPopUP.welcomeMsgBottom");
        questionMsg.text = mainMenu.languageManager.GetTextValue("ShareInfoPopUP.questionMsg");
        yesWithNameText.text = mainMenu.languageManager.GetTextValue("ShareInfoPopUP.yesWithNameText");
        yesAnonymousText.text = mainMenu.languageManager.GetTextValue("ShareInfoPopUP.yesAnonymousText");
        noDontShareText.text = mainMenu.languageManager.GetTextValue("ShareInfoPopUP.noDontShareText");
    }

    // Use this for initialization
    void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
        // Runs every frame while the popup is active, so the in-game UI stays switched off for as
        // long as it is shown.
        GameplayTools.InGameUI(false);
    }

    public void ClickShareStatsButton(int choosenButton)
    {
        // The index is cast straight to the enum, so the option indices must follow the order of
        // StatsSharingFlag's values.
        GameData.FindInstance().statsSharingFlag = (GameData.StatsSharingFlag)choosenButton;
        gameObject.SetActive(false);
        mainMenu.GoToMainMenu();
    }

    public void OnSelectChosenButton(int choosenButton)
    {
        chosenButtonNumber = choosenButton;

        // Clearing first stops repeated selections from stacking listeners, so only the last
        // chosen index is confirmed.
        mainMenu.buttons.RightButtons[0].GetComponent<Button>().onClick.RemoveAllListeners();
        mainMenu.buttons.RightButtons[0].GetComponent<Button>().onClick.AddListener(() => UseSelectedButton());
    }

    public void UseSelectedButton()
    {
        ClickShareStatsButton(chosenButtonNumber);
    }

}
