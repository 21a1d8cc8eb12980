/*
 * Drives the menu UI: it opens panels under the UI root by Panel value, records the current and
 * previous panel for Back, and toggles the cursor, background images, comic text, score display
 * and in-game UI around them. Awake runs first: on the UIElements scene it only hands off to
 * GameData, and otherwise it keeps the UI parent alive across scenes, hides the menu outside the
 * MainMenu scene and adds a sound component to each button. Start then resets the player, may show
 * the stats-sharing prompt, and reports a GameStarted event. Panels call GoToPanel with their own
 * object so that object is hidden before the next panel opens.
 */
using UnityEngine;
using SmartLocalization;
using System.Collections.Generic;

public class MainMenu : MonoBehaviour {

	#region Panel enumerator

	/// <summary>
	/// These are the targets GoToPanel switches on; Handbook and None have no case there, so
	/// passing either one changes nothing.
	/// </summary>
	public enum Panel {
		Main,
		Options,
		Quit,
		Controls,
		Handbook,
		Desk,
		Pause,
		Stats,
		AttractMode,
		PlayGame,
		Credits,
		Intro,
		None
	}

	#endregion

	#region  Variables

	public UIButtons buttons;

	[HideInInspector]public LanguageManager languageManager;

	public Texture2D cursorTexture2D;
    public UnityEngine.UI.Text skillPoints;

	public UnityEngine.UI.Image backgroundImage01;
	public UnityEngine.UI.Image backgroundImage02;

	public GameObject comicAddons;

	/// <summary>
	/// Back opens this panel; it is written by SetFormerPanel, for example when GoToPanel(where,
	/// from, obj) stores from.
	/// </summary>
	public Panel formerPanel;
	public Panel actualPanel;

	public GameObject attractMode;

	#endregion

	#region  System

	void Awake () {

		// On the UIElements scene no menu setup runs; control returns right after the reload call.
		if (Application.loadedLevelName == "UIElements") {

			GameData.DestroyEverythingAndLoadMainMenu();
			return;
		}

		// Keeps the parent, and so the whole UI tree under it, alive across scene loads.
		DontDestroyOnLoad(transform.parent);

		if (!LanguageManager.HasInstance) {
			languageManager = LanguageManager.Instance;
		}

		// Outside the MainMenu scene the menu starts hidden with no current panel; disabling this
		// object runs OnDisable, which turns the in-game UI back on.
		if (Application.loadedLevelName != "MainMenu") {
			SetActualPanel(Panel.None);
			UIRoot.Get.transform.GetComponentInChildren<MainPanel>().gameObject.SetActive(false);
			gameObject.SetActive(false);
			DeactivateBackground();
		}

		// Passing true also returns inactive buttons, so panels that are not shown yet still get
		// the sound component.
		List<UnityEngine.UI.Button> buttons = new List<UnityEngine.UI.Button>(transform.parent.GetComponentsInChildren<UnityEngine.UI.Button>(true));;
		foreach(UnityEngine.UI.Button button in buttons){
			button.gameObject.AddComponent<PlaySoundOnButtonAction>();
		}

		Cursor.visible = true;
		Cursor.lockState = CursorLockMode.Confined;
		GameplayTools.InGameUI(false, false, false);
	}

	/// <summary>
	/// Each frame the cursor is made visible and unlocked, overriding the Confined lock set in
	/// Awake.
	/// </summary>
	void Update () {	
		Cursor.visible = true;
		Cursor.lockState = CursorLockMode.None;
		if (!languageManager)
		{
			languageManager = LanguageManager.Instance;
		}
	}

	void Start () {
		// A player build opens the main panel at once; in the editor the panel state already in
		// the scene is kept.
		if (!Application.isEditor) {
			GoToMainMenu();
		}

		if (Application.loadedLevelName.Equals("MainMenu")) {
			GameData.FindInstance().sessionData.player.ResetPlayer();
			GameplayTools.InGameUI(false,false,false);
			// Expo builds skip the sharing prompt and default to sharing with name; other builds
			// show the prompt, with the main panel hidden, only while the flag is still NotSet.
			if(!GameData.FindInstance().BuildVersion.isExpoBuild){
				if(GameData.FindInstance().statsSharingFlag == GameData.StatsSharingFlag.NotSet){
					UIRoot.Get.transform.GetComponentInChildren<MainPanel>(true).gameObject.SetActive(false);
					UIRoot.Get.transform.GetComponentInChildren<ShareInfoPopUP>(true).gameObject.SetActive(true);
				}
			}else{
				GoToMainMenu();
				GameData.FindInstance().statsSharingFlag = GameData.StatsSharingFlag.SharingWithName;
			}
		
		}


		// The two lists are parallel: the name at index i pairs with the value at index i, for
		// example "Screen resolution" with "1920x1080".
		List<string> mNames = new List<string>();
		List<object> mValues = new List<object>();

		mNames.Add("Screen resolution");
		mValues.Add(Screen.width + "x" + Screen.height);
		
		mNames.Add("Fullscreen");
		mValues.Add(Screen.fullScreen.ToString());
		
		GameMaster.gm.ReportEvent("GameStarted",mNames,mValues);
		attractMode.SetActive(false);
	}

	void OnEnable(){
		Cursor.visible = true;
		Cursor.SetCursor(cursorTexture2D, Vector2.zero, CursorMode.Auto);
		languageManager = LanguageManager.Instance;
	}

	/// <summary>
	/// Restores gameplay state: hidden, confined cursor, no side buttons, and the in-game UI shown.
	/// </summary>
	void OnDisable () {
		Cursor.visible = false;
		Cursor.lockState = CursorLockMode.Confined;
		buttons.DeactivateAllButtons();
		GameplayTools.InGameUI(true);
	}

	#endregion

	#region  Back / GoTo

	/// <summary>
	/// Opens the former panel first, then hides the given object.
	/// </summary>
	public void Back (GameObject fromGameObject) {
		Back();
		fromGameObject.SetActive(false);
	}

	public void Back () {
		GoToPanel(formerPanel);
	}

	/// <summary>
	/// Stores from as the Back target, hides the caller's object, then opens where.
	/// </summary>
	public void GoToPanel (Panel where, Panel from, GameObject fromGameObject) {
		SetFormerPanel(from);
		fromGameObject.SetActive(false);
		GoToPanel(where);
	}

	/// <summary>
	/// Each case clears the side buttons and activates its panel; passing true lets
	/// GetComponentInChildren find panels that are still inactive. Every case except Desk records
	/// its panel in actualPanel.
	/// </summary>
	public void GoToPanel (Panel panel) {
		switch (panel) {
			case Panel.Main:
				UIRoot.Get.transform.GetComponentInChildren<MainPanel>(true).gameObject.SetActive(true);
				UIRoot.Get.transform.GetComponentInChildren<MainPanel>(true).HighlightFirstButton();
				UIRoot.Get.transform.GetComponentInChildren<MainPanel>(true).isOnTop = true;
				buttons.DeactivateAllButtons();
				GameplayTools.InGameUI(false);
				ActivateBackground();
				ActivateComicAddons();
				// On Main the right side button is labelled Select with its button component
				// disabled.
				buttons.SetSideButton(buttons.RightButtons[0],"Select",0);
				buttons.DisableButtonComponent(buttons.RightButtons[0]);
				UIRoot.Get.transform.GetComponentInChildren<MainPanel>(true).GetComponent<CanvasGroup>().interactable = true;
				SetActualPanel(Panel.Main);
				HideScore();
				break;
			case Panel.Quit:
				buttons.DeactivateAllButtons();
				UIRoot.Get.transform.GetComponentInChildren<QuitPanel>(true).gameObject.SetActive(true);
				UIRoot.Get.transform.GetComponentInChildren<QuitPanel>().HighlightFirstButton();
				SetActualPanel(Panel.Quit);
				break;
			case Panel.Desk:
				buttons.DeactivateAllButtons();
				UIRoot.Get.transform.GetComponentInChildren<DeskPanel>(true).gameObject.SetActive(true);
				UIRoot.Get.transform.GetComponentInChildren<DeskPanel>().OnEnable();
				UIRoot.Get.transform.GetComponentInChildren<DeskPanel>().isOnTop = true;
				break;
			case Panel.Controls:
				buttons.DeactivateAllButtons();
				DeactivateComicAddons();
				UIRoot.Get.transform.GetComponentInChildren<ControlsPanel>(true).gameObject.SetActive(true);
				SetActualPanel(Panel.Controls);
				break;
			case Panel.Options:
				buttons.DeactivateAllButtons();
				DeactivateComicAddons();
				UIRoot.Get.transform.GetComponentInChildren<OptionsPanel>(true).gameObject.SetActive(true);
				UIRoot.Get.transform.GetComponentInChildren<OptionsPanel>().HighlightFirstButton();
				SetActualPanel(Panel.Options);
				break;
			// Pause hands the UI root to GameMaster.Pause and hides the menu background and comic
			// text before showing the pause panel.
			case Panel.Pause:
				buttons.DeactivateAllButtons();
				GameMaster.gm.Pause(UIRoot.Get.gameObject);
				GameplayTools.InGameUI(false);
				DeactivateBackground();
				DeactivateComicAddons();
				buttons.SetSideButton(buttons.RightButtons[0],"Select",0);
				UIRoot.Get.transform.GetComponentInChildren<PauseMenuPanel>(true).gameObject.SetActive(true);
				UIRoot.Get.transform.GetComponentInChildren<PauseMenuPanel>().HighlightFirstButton();
				SetActualPanel(Panel.Pause);
				break;
			case Panel.Stats:
				buttons.DeactivateAllButtons();
				UIRoot.Get.transform.GetComponentInChildren<StatsPanel>(true).gameObject.SetActive(true);
				SetActualPanel(Panel.Stats);
				break;
			case Panel.AttractMode:
				buttons.DeactivateAllButtons();
				attractMode.SetActive(true);
				SetActualPanel(Panel.AttractMode);
				break;
			case Panel.PlayGame:
				buttons.DeactivateAllButtons();
				UIRoot.Get.transform.GetComponentInChildren<PlayGamePanel>(true).gameObject.SetActive(true);
				SetActualPanel(Panel.PlayGame);
				break;
			case Panel.Credits:
				buttons.DeactivateAllButtons();
				UIRoot.Get.transform.GetComponentInChildren<CreditsPanel>(true).gameObject.SetActive(true);
				SetActualPanel(Panel.Credits);
				break;
			case Panel.Intro:
				buttons.DeactivateAllButtons();
				UIRoot.Get.transform.GetComponentInChildren<IntroPanel>(true).gameObject.SetActive(true);
				SetActualPanel(Panel.Intro);
				break;
		}
	}

	public void GoToMainMenu () {
		GoToPanel(Panel.Main);
	}

	#endregion

	#region  Panel helpers

	public void SetActualPanel (Panel actualPanelType) {
		actualPanel = actualPanelType;
	}

	public void SetFormerPanel (Panel formerPanelType) {
		formerPanel = formerPanelType;
	}

	public Panel GetActualPanel () {
		return actualPanel;
	}

	#endregion

	#region  Score UI

	/// <summary>
	/// Shows the parent of the text, so the label and its container appear together, and fills it
	/// with the current skill point count.
	/// </summary>
	public void DisplayScore () {
		skillPoints.transform.parent.gameObject.SetActive(true);
		skillPoints.text = GameData.FindInstance().actualSkillPointCounter.ToString();
	}

	public void HideScore () {
		skillPoints.transform.parent.gameObject.SetActive(false);
	}

	#endregion

	#region  Background UI

	public void ActivateBackground () {
		backgroundImage01.enabled = true;
		backgroundImage02.enabled = true;
	}

	public void DeactivateBackground () {
		backgroundImage01.enabled = false;
		backgroundImage02.enabled = false;
	}

	#endregion

	#region  Comic addons

	public void ActivateComicAddons () {
		comicAddons.SetActive(true);
		// The text is looked up by key each time the addon is shown, so it follows the current
		// language.
		comicAddons.GetComponentInChildren<UnityEngine.UI.Text>().text = languageManager.GetTextValue("MainMenu.ComicAddon.Text1");
	}

	public void DeactivateComicAddons () {
		comicAddons.SetActive(false);
	}

	#endregion
}
