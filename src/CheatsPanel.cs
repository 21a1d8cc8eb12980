/*
 * Developer menu whose public methods are hooked to its buttons, each changing one piece of game
 * state. Enabling the menu pauses the game with this panel and highlights the first button. Cancel
 * hides the menu and unpauses.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class CheatsPanel : MonoBehaviour {

    public MainMenu mainMenu;
    public Text titleText;
    public string titleTextKey;
    public List<GameObject> buttons;
    [HideInInspector]
    public List<string> buttonsName;
    

	// Use this for initialization
	void Start()
    {
        
	}

    void OnEnable()
    {
        GameMaster.gm.Pause(gameObject);
        // buttons must hold at least one entry, or this indexing throws.
        GameplayTools.HighlightFirstButton(buttons[0].gameObject);
    }
        // Update is called once per frame
        void Update () {
        if (Input.GetButtonDown("Cancel"))
        {
            gameObject.SetActive(false);
            GameMaster.gm.UnPause();
        }
    }

    public void MakePlayerImmortal()
    {
        // A toggle: a second press turns immortality off again.
        DeveloperTools.isPlayerImmortal = !DeveloperTools.isPlayerImmortal;
    }

    public void NextPage()
    {
        // The sub index is raised before GoToNextWorld runs.
        World.FindInstance().worldSubIndex++;
        World.FindInstance().GoToNextWorld();
    }

    public void RevealMap()
    {
        World.FindInstance().worldMap.DevModeRevealMap();
    }

    public void AddInk()
    {
        GameData.FindInstance().sessionData.player.ConsumeInk(1000);
    }

    public void AddSkillPoint()
    {
        GameData.FindInstance().actualSkillPointCounter += 10;
    }

    public void AddHP()
    {
        GameData.FindInstance().sessionData.AddHP(20);
    }

    public void KillPlayer()
    {
        GameMaster.gm.KillPlayer(GameData.FindInstance().sessionData.player);
    }

    public void SkipTutorial()
    {
        Tutorial.SkipTutorial();
    }

    public void CheatItems()
    {
        // Passing true lets the lookup find the item panel while it is inactive. This menu then
        // hides itself, and the item panel pauses the game on its own enable.
        UIRoot.Get.transform.GetComponentInChildren<CheatItemsPanel>(true).gameObject.SetActive(true);
        gameObject.SetActive(false);
    }
}
