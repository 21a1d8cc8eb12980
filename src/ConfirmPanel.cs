/*
 * Shows a localized yes/no confirmation while active, and makes the main menu's first left side
 * button and the Cancel input close it. Disabling the panel, whichever way it happens, hands that
 * button back to closing the options panel and re-highlights the options panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class ConfirmPanel : MonoBehaviour {
	public Text questionText;	
	public Button yesButton;
	public Button noButton;
	public OptionsPanel optionsPanel;
    private void OnEnable()
    {
        optionsPanel.mainMenu.buttons.SetSideButton(optionsPanel.mainMenu.buttons.LeftButtons[0], "Back", 1);
        // Clearing listeners first means the shared button fires only Back, not also the options
        // panel's handler.
        optionsPanel.mainMenu.buttons.LeftButtons[0].GetComponent<Button>().onClick.RemoveAllListeners();
        optionsPanel.mainMenu.buttons.LeftButtons[0].GetComponent<Button>().onClick.AddListener(Back);
        GameplayTools.HighlightFirstButton(gameObject);
        questionText.text = optionsPanel.mainMenu.languageManager.GetTextValue("MainMenu.ConfirmPanel.Text");
        yesButton.GetComponentInChildren<Text>().text = optionsPanel.mainMenu.languageManager.GetTextValue("MainMenu.Quit.Yes");
        noButton.GetComponentInChildren<Text>().text = optionsPanel.mainMenu.languageManager.GetTextValue("MainMenu.Quit.No");
    }

    private void OnDisable()
    {
        optionsPanel.mainMenu.buttons.SetSideButton(optionsPanel.mainMenu.buttons.LeftButtons[0], "Back", 1);
        optionsPanel.mainMenu.buttons.LeftButtons[0].GetComponent<Button>().onClick.RemoveAllListeners();
        // Runs when Back deactivates this object, so either close path restores the options
        // panel's behaviour.
        optionsPanel.mainMenu.buttons.LeftButtons[0].GetComponent<Button>().onClick.AddListener(() => { optionsPanel.mainMenu.Back(optionsPanel.gameObject); });
        optionsPanel.HighlightFirstButton();
    }
    void Update()
    {
        if (Input.GetButtonDown("Cancel"))
        {
            Back();
        }
    }

    public void Back()
    {
        gameObject.SetActive(false);
    }
}
