/*
 * Runs the pause panel of the main menu. It labels its buttons from localized text, resumes play
 * on the pause button or Continue, and hands the other choices to MainMenu.GoToPanel.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class PauseMenuPanel : MonoBehaviour {

    public MainMenu mainMenu;

    public List<GameObject> buttons;
    [HideInInspector]
    public List<string> buttonsName; 

	// Use this for initialization
	void Awake () {
        // The order here must match the order of the buttons list. OnEnable labels button i with
        // name i, so more than five buttons would run past the end of the list.
        buttonsName.Add("Continue");
        buttonsName.Add("Stats");
        buttonsName.Add("Options");
        buttonsName.Add("Controls");
        buttonsName.Add("Quit");

	}
	
	// Update is called once per frame
	void Update () {
        if (Input.GetButtonDown("Pause"))
        {
            Continue();
        }
	}


    void OnEnable()
    {
        // Before the first button is highlighted, the button component of the main menu's first
        // right-side button is disabled.
        mainMenu.buttons.DisableButtonComponent(mainMenu.buttons.RightButtons[0]);
        HighlightFirstButton();

        int i = 0;
        foreach (GameObject button in buttons)
        {
            button.GetComponentInChildren<Text>().text = mainMenu.languageManager.GetTextValue("MainMenu.MainPanel." + buttonsName[i]);
            i++;
        }
    }

    public void HighlightFirstButton ()
    {
        MyControllerManager.Get.GetComponent<UnityEngine.EventSystems.EventSystem>().SetSelectedGameObject(buttons[0].GetComponent<Button>().gameObject);
        buttons[0].GetComponent<Button>().GetComponent<Animator>().SetTrigger("Highlighted");
    }

    public void Continue()
    {
        // Resuming clears the menu's current panel, unpauses the game and hides both this panel
        // and the main menu.
        mainMenu.SetActualPanel(MainMenu.Panel.None);
        GameMaster.gm.UnPause();

		gameObject.SetActive(false);
		mainMenu.gameObject.SetActive(false);
    }

    public void StatsButton()
    {
        // Each navigation button passes MainMenu.GoToPanel its target, Pause and this panel
        // object.
        mainMenu.GoToPanel(MainMenu.Panel.Stats, MainMenu.Panel.Pause, gameObject);
    }

    public void QuitButton()
    {
        mainMenu.GoToPanel(MainMenu.Panel.Quit, MainMenu.Panel.Pause, gameObject);
    }

    public void OptionsButton()
    {
        mainMenu.GoToPanel(MainMenu.Panel.Options, MainMenu.Panel.Pause, gameObject);
    }

    public void ControlsButton()
    {
        mainMenu.GoToPanel(MainMenu.Panel.Controls, MainMenu.Panel.Pause, gameObject);
    }
}
