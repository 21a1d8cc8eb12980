/*
 * Shows the localized credits screen inside the main menu and returns to the previous screen
 * through mainMenu.Back, from either the Cancel input or the left side button.
 */
using UnityEngine;
using UnityEngine.UI;

public class CreditsPanel : MonoBehaviour
{
	public MainMenu mainMenu;
	private UIButtons buttons;
	public Text title;
	public Text text1;
	public Text textMusic;
	public Text textSound;
	public Text musicText;

	void Start()
	{

	}

	void Update()
	{
		if (Input.GetButtonDown("Cancel"))
		{
			mainMenu.Back(this.gameObject);
		}
	}
	
	/// <summary>
	/// Each enable reconfigures the shared side buttons: the second left and right buttons are
	/// deactivated, the first left becomes Back, and a click listener is added to it.
	/// </summary>
	void OnEnable()
	{
		buttons = mainMenu.buttons;

		mainMenu.buttons.DeactivateButton(mainMenu.buttons.LeftButtons[1]);
		mainMenu.buttons.DeactivateButton(mainMenu.buttons.RightButtons[1]);
		mainMenu.buttons.SetSideButton(mainMenu.buttons.LeftButtons[0], "Back", 1);

		mainMenu.buttons.LeftButtons[0].GetComponent<Button>().onClick.AddListener(delegate { mainMenu.Back(this.gameObject); });

		title.text = mainMenu.languageManager.GetTextValue("CreditsPanel");
		text1.text = mainMenu.languageManager.GetTextValue("CreditsPanel.Team");

		textMusic.text = mainMenu.languageManager.GetTextValue("CreditsPanel.MusicSubtitle");
		textSound.text = mainMenu.languageManager.GetTextValue("CreditsPanel.SoundSubtitle");

		musicText.text = mainMenu.languageManager.GetTextValue("CreditsPanel.MusicText");

		mainMenu.HideScore();
	}


}
