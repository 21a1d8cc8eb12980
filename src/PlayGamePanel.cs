/*
 * Runs the panel shown after a comic is picked. On enable it rebinds the side buttons, plays the
 * panel's "Start" animation, fills the story texts and appearances for `comicNumber`, shows a
 * still player puppet and sets the world index. From the "Start" state, Submit or Continue runs
 * `StartingGame`, which begins a new game and closes the menus. Cancel or Back runs `GoBack`,
 * which plays "Back"; `Update` then waits for the "Hidden" state before removing the puppet and
 * deactivating the panel. `goingToHide` and `isAlreadyStarting` carry that state across frames.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
/// <summary>
/// Panel for starting new games
/// </summary>
public class PlayGamePanel : MonoBehaviour {
	public Animator anim;

	public MainMenu mainMenu;
	public DeskPanel deskPanel;

	private GameObject puppet;
	public List<Text> storyTexts;
	public List<ChooseAppearance> comicBookAppearances;
	public ChooseUIImageByWorld enemypanelChooseUiImageByWorld;
	public int comicNumber;
	private bool goingToHide = false;
	private bool isAlreadyStarting = false;

	private void OnEnable() {
		mainMenu.buttons.DeactivateAllButtons();
		// SetSideButton clears each button's listeners first, so repeated visits to this panel keep
		// a single Continue and Back handler.
		mainMenu.buttons.SetSideButton(mainMenu.buttons.RightButtons[0], "Continue", 0);
		mainMenu.buttons.RightButtons[0].GetComponent<Button>().onClick.AddListener(StartCoroutineStartingGame);
		mainMenu.buttons.SetSideButton(mainMenu.buttons.LeftButtons[0], "Back", 1);
		mainMenu.buttons.LeftButtons[0].GetComponent<Button>().onClick.AddListener(GoBack);
		anim.SetTrigger("Start");
		GameplayTools.InGameUI(false, false, false);
		deskPanel.isOnTop = false;
		foreach (ChooseAppearance comicBookAppearance in comicBookAppearances) {
			// Every appearance gets the same comic index, so all of them show the chosen comic's
			// look.
			comicBookAppearances[comicBookAppearances.IndexOf(comicBookAppearance)].SetAppearance(comicNumber);
		}
		for (int i = 0; i < storyTexts.Count; i++) {
			// Keys are built per comic and per text slot; for example, comic 2 and slot 0 read
			// "PlayGamePanel.Comic2.StoryText0". The number of texts comes from the list, so each
			// slot needs a matching entry in the language data.
			storyTexts[i].text = mainMenu.languageManager.GetTextValue("PlayGamePanel.Comic" + comicNumber + ".StoryText" + i);
		}
		puppet = GameData.FindInstance().sessionData.player.CreatePuppet();
		// The coroutine is started on the player component rather than on this panel, so
		// deactivating this panel does not stop it.
		GameData.FindInstance().sessionData.player.StartCoroutine(GameData.FindInstance().sessionData.player.MotionlessPuppet(puppet, true));
		// `PlayerWeaponController.Initialize` reads this world index later and raises weapon
		// damage when it is 1.
		World.FindInstance().worldIndex = comicNumber;
	}


	private void OnDisable() {

	}

	private void Update() {
		// `isAlreadyStarting` stops Submit from starting a second coroutine while the one-second
		// start sequence is still running.
		if (Input.GetButtonDown("Submit") && !isAlreadyStarting)
			StartCoroutineStartingGame();
		if (anim.GetCurrentAnimatorStateInfo(0).IsName("Start") && Input.GetButtonDown("Cancel"))
			GoBack();
		// Cleanup waits until the "Back" animation reaches "Hidden", so the panel stays visible
		// while it animates out. `goingToHide` is cleared so this runs once per `GoBack`.
		if (anim.GetCurrentAnimatorStateInfo(0).IsName("Hidden") && goingToHide) {
			Destroy(puppet);
			deskPanel.isPuppetActual = false;
			gameObject.SetActive(false);
			goingToHide=false;
		}
	}

	/// <summary>
	/// Goes to previous panel
	/// </summary>
	private void GoBack() {
		anim.SetTrigger("Back");
		deskPanel.JumpToTop();
		deskPanel.SetActivePage(DeskPanel.ActivePage.Comics);
		deskPanel.goingToStartGame = false;
		goingToHide = true;
	}

	/// <summary>
	/// Starts the starting game coroutine - as a public method useable by a button press
	/// </summary>
	public void StartCoroutineStartingGame() {
		// A start request only counts in the animator's "Start" state, so presses made during the
		// "Next" or "Back" transitions are ignored.
		if (anim.GetCurrentAnimatorStateInfo(0).IsName("Start"))
			StartCoroutine(StartingGame());
	}
	/// <summary>
	/// Starts the game
	/// </summary>
	public IEnumerator StartingGame() {
		isAlreadyStarting = true;

		GameplayTools.StartNewGame(comicNumber);

		GameplayTools.InGameUI(false, false, false);
		anim.SetTrigger("Next");
		StartGame();
		mainMenu.buttons.DeactivateAllButtons();
		// The desk and main menu are only deactivated one frame later, after `StartGame` and the
		// "Next" trigger have been issued.
		yield return new WaitForEndOfFrame();
		deskPanel.gameObject.SetActive(false);
		mainMenu.gameObject.SetActive(false);
		GameplayTools.InGameUI(true, true, true);
		// `WaitForSeconds` follows scaled time, so time scale is set to 1 first; otherwise the
		// one-second wait below could not elapse.
		Time.timeScale = 1;
		yield return new WaitForSeconds(1.0f);
		isAlreadyStarting = false;
		Destroy(puppet);
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Starts the game.
	/// </summary>
	public void StartGame() {
		mainMenu.GoToMainMenu();
		mainMenu.SetActualPanel(MainMenu.Panel.None);
		UIRoot.Get.transform.GetComponentInChildren<MainPanel>(true).gameObject.SetActive(false);
	}
}
