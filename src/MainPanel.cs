/*
 * Controls the main menu panel: it localizes its button labels, sets the right side button to
 * Select, and sends each button click to MainMenu.GoToPanel with itself as the object to hide. In
 * expo builds it measures idle time from key presses and mouse movement and switches to attract
 * mode once the idle time passes idleToAttract seconds. isOnTop is set on enable and cleared
 * whenever control passes to another panel.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using SmartLocalization;

public class MainPanel : MonoBehaviour {

	public MainMenu mainMenu;

	public List <GameObject> buttons;

	[HideInInspector]
	public List <string> buttonsName;
	private LanguageManager languageManager;

	private float lastActivityTime;
	private Vector3 lastMousePosition;

	public bool isOnTop;
	public UnityEngine.UI.Text versionName;


	private bool didGoToAttractMode;
	/// <summary>
	/// Idle time in seconds before an expo build switches to attract mode.
	/// </summary>
	private float idleToAttract = 30f;

	void Awake () {
		languageManager = LanguageManager.Instance;
		// Order must match the buttons list: buttons[i] gets the key "MainMenu.MainPanel." +
		// buttonsName[i], for example buttons[2] gets "MainMenu.MainPanel.Controls".
		buttonsName.Add("Play");
		buttonsName.Add("Options");
		buttonsName.Add("Controls");
		buttonsName.Add("Leaderboards");
		buttonsName.Add("Credits");
		buttonsName.Add("Quit");
		versionName.text = "v." + GameData.FindInstance().BuildVersion.buildName;
	}

	void Start(){


		mainMenu.buttons.DeactivateAllButtons();
		mainMenu.buttons.SetSideButton(mainMenu.buttons.RightButtons[0],"Select",0);
		mainMenu.buttons.DisableButtonComponent(mainMenu.buttons.RightButtons[0]);
		if(UIRoot.Get.transform.GetComponentInChildren<QuitPanel>()){
			UIRoot.Get.transform.GetComponentInChildren<QuitPanel>().gameObject.SetActive(false);
		}
		mainMenu.SetActualPanel(MainMenu.Panel.Main);



		// On console platforms every button but the last moves 20 units down, and buttons[5], the
		// one labelled with "Quit", is hidden.
		if(Application.isConsolePlatform){
			for(int i=0;i<buttons.Count-1;i++){
				buttons[i].transform.position += new Vector3(0f,-20f,0f);
			}
			buttons[5].SetActive(false);
		}
	}



	public void OnEnable () {
		isOnTop = true;
		GameplayTools.InGameUI(false,false,false);
		mainMenu.buttons.DeactivateAllButtons();
		mainMenu.buttons.SetSideButton(mainMenu.buttons.RightButtons[0],"Select",0);
		mainMenu.buttons.DisableButtonComponent(mainMenu.buttons.RightButtons[0]);
		// Sets Quit as the former panel, so Back from the main panel opens the quit panel.
		mainMenu.SetFormerPanel(MainMenu.Panel.Quit);
		mainMenu.SetActualPanel(MainMenu.Panel.Main);

		foreach(GameObject obj in buttons){
			obj.GetComponent<Button>().interactable = true;
		}
		int mIndex = 0;
		foreach(GameObject obj in buttons){
			obj.GetComponentInChildren<UnityEngine.UI.Text>().text = languageManager.GetTextValue("MainMenu.MainPanel." + buttonsName[mIndex]);
			mIndex++;
		}
		HighlightFirstButton();


		// In expo builds, enabling the panel restarts the idle clock and rearms the switch to
		// attract mode.
		if(GameData.FindInstance().BuildVersion.isExpoBuild && lastActivityTime!= Time.realtimeSinceStartup - 30f){
			lastActivityTime = Time.realtimeSinceStartup;
			didGoToAttractMode = false;
		}
	}


	void Update () {
		GameplayTools.InGameUI(false,false,false);
		Cursor.visible = true;
		// A held key or a mouse move since the last frame restarts the idle clock;
		// lastMousePosition is stored at the end of Update for the next comparison.
		if(Input.anyKey || Input.mousePosition!=lastMousePosition){
			lastActivityTime = Time.realtimeSinceStartup;
		}

		DeveloperTools.registerKey(KeyCode.N,"Attract mode");

		// An expo build enters attract mode once the menu has been idle for idleToAttract seconds;
		// the flag is cleared when the panel is enabled again.
		if(GameData.FindInstance().BuildVersion.isExpoBuild && !didGoToAttractMode
			&& Time.realtimeSinceStartup - lastActivityTime > idleToAttract){
			mainMenu.GoToPanel(MainMenu.Panel.AttractMode,MainMenu.Panel.Main, UIRoot.Get.transform.GetComponentInChildren<MainPanel>().gameObject);
			isOnTop = false;
			didGoToAttractMode = true;
		}

		lastMousePosition = Input.mousePosition;
	}
		

	/// <summary>
	/// Selects buttons[0] in the event system and fires its Highlighted animator trigger, so it
	/// shows as selected without a pointer over it.
	/// </summary>
	public void HighlightFirstButton(){
		MyControllerManager.Get.GetComponent<UnityEngine.EventSystems.EventSystem>()
			.SetSelectedGameObject(buttons[0].GetComponent<Button>().gameObject);
		 
		buttons[0].GetComponent<Button>().gameObject.GetComponent<Animator>().SetTrigger("Highlighted");
	}


	#region  UI

	/// <summary>
	/// Each handler clears isOnTop and asks MainMenu to open a panel with Main as the Back target;
	/// Play opens the Intro panel.
	/// </summary>
	public void QuitButton(){
		isOnTop = false;
		mainMenu.GoToPanel(MainMenu.Panel.Quit, MainMenu.Panel.Main, this.gameObject);
	}

	public void OptionsButton(){
		isOnTop = false;
		mainMenu.GoToPanel(MainMenu.Panel.Options, MainMenu.Panel.Main,this.gameObject);
	}

	public void ControlsButton(){
		isOnTop = false;
		mainMenu.GoToPanel(MainMenu.Panel.Controls, MainMenu.Panel.Main,this.gameObject);
	}

	public void CreditsButton(){
		isOnTop = false;
		mainMenu.GoToPanel(MainMenu.Panel.Credits, MainMenu.Panel.Main,this.gameObject);
	}

	public void PlayButton(){
		isOnTop = false;
		mainMenu.GoToPanel(MainMenu.Panel.Intro, MainMenu.Panel.Main,this.gameObject);
	}
	#endregion
}
