using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using ItemType = ItemInfo.ItemType;

// Game-over buttons and item spawner from the room start.
public class GameOverMoreTests : StandInTest
{
	GameOverPanel panel;
	Button again, upgrade, quit;
	GameData Data => GameData.FindInstance();

	// The room start, with the game-over panel's buttons.
	void Play()
	{
		StartRoom();
		panel = Ui<GameOverPanel>();
		(again, quit, upgrade) = (panel.playButton, panel.quitButton, panel.upgradeButtonText.transform.parent.GetComponent<Button>());
	}

	// Death with 350 ink; the panel opens a second later. Leaving it first turns all the ink into
	// levels (costs 100, 200: two levels, 50 ink left).
	void DieAndPress(Func<Button> button)
	{
		Play();
		// The menu opened and closed once: its Start (to the main panel) has run, as on the menu path.
		Press("Pause");
		Press("Pause");
		(Data.ink, Data.heroStats.statsValues[(int)HeroStats.StatsNames.HandbookVersion]) = (350, 2);
		GameMaster.gm.KillPlayer(Data.sessionData.player);
		for (int i = 0; i < 600 && !panel.gameObject.activeSelf; i++) StandIn.RunFrames(1);
		button().OnPointerClick(null);
		Assert.Equal((2, 2, 50), (Data.playerHeroLevel, Data.actualSkillPointCounter, Data.ink));
		StandIn.RunFrames(60);
		Assert.False(panel.gameObject.activeSelf);
		Assert.Equal(1f, Time.timeScale);
		AssertNoErrors();
	}

	[Fact]
	public void GameOverPlayAgainStartsANewRun()
	{
		Level[,] grid = null;
		DieAndPress(() => { grid = World.FindInstance().levelsGrid; return again; });
		// The tutorial never ran: the new world starts in its room again.
		Assert.NotSame(grid, World.FindInstance().levelsGrid);
		Assert.Equal("W00_Room_01_02_01", SceneManager.GetActiveScene().name);
		Assert.True(Data.sessionData.player.isInControl && !Data.sessionData.player.isDead);
	}

	// Upgrade hero: the handbook (on the menu's desk) selected; Quit to menu: the main panel.
	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void GameOverMenuButtonsLoadTheMainMenu(bool upgradeHero)
	{
		DieAndPress(() => upgradeHero ? upgrade : quit);
		Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
		Assert.Equal(upgradeHero ? MainMenu.Panel.Handbook : MainMenu.Panel.Main, Ui<MainMenu>().GetActualPanel());
		Assert.Same(upgradeHero ? Ui<HandbookPanel>().firstSkillButton : Ui<MainPanel>().buttons[0], EventSystem.current.currentSelectedGameObject);
	}

	// An expo build's developer keys: Right Ctrl held, Scroll Lock; the spawner's package holds a list per
	// kind of wear. Selecting an item shows its info, deselecting hides it; the clicked one is worn, its
	// armour counted.
	[Fact]
	public void ItemSpawnerListsEveryStoredItemAndEquipsTheClickedOne()
	{
		Play();
		Data.BuildVersion.isExpoBuild = true;
		CheatItemsPanel cheat = Ui<CheatItemsPanel>();
		Input.SetKey(KeyCode.RightControl, true);
		Input.SetKey(KeyCode.ScrollLock, true);
		StandIn.RunFrames(2);
		Assert.Equal(0f, Time.timeScale);
		Transform lists = cheat.scrolledListsGrid, old = lists.GetChild(3);
		Assert.Equal((5, 1), (lists.childCount, old.Find("Grid").childCount));
		GameObject shoes = old.Find("Grid").GetChild(0).gameObject;
		EventSystem.current.SetSelectedGameObject(shoes);
		Assert.True(cheat.textInfoGameObject.activeSelf);
		EventSystem.current.SetSelectedGameObject(null);
		Assert.False(cheat.textInfoGameObject.activeSelf);
		shoes.GetComponent<Button>().OnPointerClick(null);
		StandIn.RunFrames(2);
		Assert.Contains(Data.sessionData.inventory.inventoryItems, i => i.GetComponent<ItemInfo>().itemType == ItemType.Shoes);
		Assert.Equal(5f, Data.sessionData.inventory.modifiers[(int)Inventory.Modifier.Armor]);
		// Lists built again from a new package.
		Assert.False(old);
		Assert.Equal(5, lists.childCount);
		Input.SetKey(KeyCode.ScrollLock, false);
		Input.SetButton("Cancel", true);
		StandIn.RunFrames(2);
		Assert.False(cheat.gameObject.activeSelf);
		Assert.Equal(1f, Time.timeScale);
		AssertNoErrors();
	}
}
