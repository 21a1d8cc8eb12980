using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The controls panel under the UI root that MainMenu shows for Panel.Controls; Back (Cancel or the
/// left side button) returns to the former panel, as CreditsPanel does.
/// </summary>
public class ControlsPanel : MonoBehaviour {
	public MainMenu mainMenu;

	void Update()
	{
		if (Input.GetButtonDown("Cancel"))
		{
			mainMenu.Back(gameObject);
		}
	}

	void OnEnable()
	{
		mainMenu.buttons.SetSideButton(mainMenu.buttons.LeftButtons[0], "Back", 1);
		mainMenu.buttons.LeftButtons[0].GetComponent<Button>().onClick.AddListener(delegate { mainMenu.Back(gameObject); });
	}
}
