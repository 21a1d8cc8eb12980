/*
 * Runs the main-menu hero customization panel. OnEnable wires the Randomize side button and the
 * localized texts. Update keeps a control selected and refreshes part and color labels from
 * GameData. The Change and Randomize methods edit GameData values, clear the desk's isPuppetActual
 * flag and reapply customization to the session player. Start puts the player and main camera at
 * fixed positions.
 */
using System.Collections.Generic;
using SmartLocalization;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CustomizeHeroUI : MonoBehaviour
{
	private GameData gameData;
	public MainMenu mainMenu;
	private DeskPanel desk;
	private LanguageManager languageManager;

	public Text titleText;
	public Text randomizeButton;

	/// <summary>
	/// Update reselects this whenever the event system loses its selection, so navigation never
	/// ends up with nothing selected.
	/// </summary>
	public GameObject lastSelectedGameObject;

	public List<Text> Customizeables = new List<Text>();
	public List<Text> Colors = new List<Text>();
	public List<Text> Numbers = new List<Text>();
	public List<Image> ColorBoxes = new List<Image>();


	void Start()
	{
		gameData = GameData.FindInstance();

		Cursor.visible = true;

		GameData.FindInstance().sessionData.player.transform.position = new Vector3(19.0f, -20.0f, 0.0f);
		GameMaster.mainCamera.transform.position = new Vector3(7.5f, -11.0f, -10);
	}


	void Update()
	{
		if (EventSystem.current.currentSelectedGameObject == null)
		{
			EventSystem.current.SetSelectedGameObject(lastSelectedGameObject);
		}
		else
		{
			lastSelectedGameObject = EventSystem.current.currentSelectedGameObject;
		}

		int i = 0;
		foreach (GameData.PlayerCustomizable temp in gameData.playerCustomizables)
		{
			// Only the first five parts get labels; index 4 shows a localized gender name keyed by
			// value plus one, and the others show their value plus one.
			if (i < 5)
			{
				Customizeables[i].text = languageManager.GetTextValue("PlayerCustomizableType." + temp.name);
				Numbers[i].text = (i==4 ? languageManager.GetTextValue("PlayerCustomizableType.Gender.Value."+(temp.value+1)) : (temp.value+1).ToString());
				i++;
			}
		}

		int n = 0;
		foreach (GameData.PlayerCustomColors temp in gameData.playerCustomColors)
		{
			// Only three color slots are shown; each swatch takes colorsLists[n] by list position
			// and the value of PlayerColorType n, so both orders must match.
			if (n >= 3)
			{
				break;
			}
			Colors[n].text = languageManager.GetTextValue("PlayerColorType." + temp.name);
			ColorBoxes[n].color = gameData.colorsLists[n].list[gameData.GetPlayerCustomColor((GameData.PlayerColorType)n).value];
			n++;
		}
		if (isActiveAndEnabled && Input.GetButtonDown("MenuAdditionalAction"))
		{
			Randomize();
		}
	}

	void OnEnable()
	{
		desk = UIRoot.Get.transform.GetComponentInChildren<DeskPanel>();
		desk.isOnTop = false;

		// Update reads this, and OnEnable runs before the first Update.
		languageManager = LanguageManager.Instance;

		mainMenu.buttons.SetSideButton(mainMenu.buttons.RightButtons[0], "Randomize", 3, "R");
		mainMenu.buttons.RightButtons[0].GetComponent<Button>().onClick.AddListener(Randomize);
		MyControllerManager.Get.GetComponent<EventSystem>().SetSelectedGameObject(randomizeButton.transform.parent.gameObject);
		randomizeButton.text = languageManager.GetTextValue("MainMenu.SideButton.Randomize");
		titleText.text = languageManager.GetTextValue("MainMenu.CustomizeHero.Title");

		GameplayTools.HighlightFirstButton(this.gameObject);
	} 
	void OnDisable()
	{
		mainMenu.buttons.DeactivateButton(mainMenu.buttons.RightButtons[0]);
	}


	public void ChangeCustomizable(int customizableindex)
	{
		ChangeCustomizable(customizableindex, false);
	}
	public void ChangeCustomizableBack(int customizableindex)
	{
		ChangeCustomizable(customizableindex, true);
	}

	/// <summary>
	/// Steps one element with wrap: with numElements 4, going back from 0 gives 3 and going forward
	/// from 3 gives 0. An index outside the list changes nothing, but the flag reset and reapply
	/// still happen.
	/// </summary>
	public void ChangeCustomizable(int customizableindex, bool goPrevious)
	{
		int colorc = gameData.playerCustomizables.Count;


		for (int i = 0; i < colorc; i++)
		{
			if (customizableindex == i)
			{
				GameData.PlayerCustomizable temp = gameData.playerCustomizables[i];
				temp.value = temp.value + (goPrevious ? -1 : 1);
				if (temp.value < 0)
				{
					temp.value = temp.value + gameData.playerCustomizables[i].numElements;
				}
				if (temp.value >= gameData.playerCustomizables[i].numElements)
				{
					temp.value = 0;
				}
				Numbers[i].text = (temp.value+1).ToString();
			}
		}
		desk.isPuppetActual = false;

		GameData.FindInstance().sessionData.player.ApplyCustomization();

		ReportCustomization();
	}

	public void ChangeColor(int colorindex)
	{
		int colorc = gameData.playerCustomColors.Count;


		for (int i = 0; i < colorc; i++)
		{
			if (colorindex == i)
			{
				GameData.PlayerCustomColors temp = gameData.playerCustomColors[i];
				// Colors only step forward, wrapping modulo numElements.
				temp.value = (temp.value + 1) % temp.numElements;
			}
		}
		desk.isPuppetActual = false;

		GameData.FindInstance().sessionData.player.ApplyCustomization();

		ReportCustomization();
	}

	public void Randomize()
	{
		int colorc = gameData.playerCustomColors.Count;

		// The whole randomization repeats once per color slot, and each pass redraws every value;
		// with no color slots nothing is randomized.
		for (int i = 0; i < colorc; i++)
		{

			foreach (GameData.PlayerCustomizable temp in gameData.playerCustomizables)
			{
				temp.value = Random.Range(0, temp.numElements);
			}

			foreach (GameData.PlayerCustomColors temp in gameData.playerCustomColors)
			{
				temp.value = Random.Range(0, temp.numElements);
			}
		}
		desk.isPuppetActual = false;

		GameData.FindInstance().sessionData.player.ApplyCustomization();

		ReportCustomization();
	}

	private void ReportCustomization()
	{

	}
}
