using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// Jobs the menus and cheats tests leave out: the options panel's confirm dialog closed without
// confirming, and the developer panel that jumps to a boss, clicked in a room of the start's generated world.
public class CheatsMoreTests : StandInTest
{
	public override void Dispose() { try { AssertNoErrors(); } finally { base.Dispose(); } }
	// ---- 1. the confirm dialog ----

	// The side Back button (as Cancel) closes only the open dialog, with nothing reset; the focus goes
	// back to the options' first row, and the side button then leaves the options panel.
	[Fact]
	public void BackClosesOnlyTheConfirmDialogAndThenLeavesTheOptions()
	{
		StartMenu();
		OptionsPanel options = Ui<OptionsPanel>();
		Ui<MainPanel>().buttons[1].GetComponent<Button>().OnPointerClick(null);
		StandIn.RunFrames(1);
		GameData data = GameData.FindInstance();
		data.ink = 100;
		Button back = options.mainMenu.buttons.LeftButtons[0].GetComponent<Button>();
		Button reset = options.resetProgressButtonText.GetComponentInParent<Button>();
		reset.OnPointerClick(null);
		StandIn.RunFrames(1);
		Assert.True(options.confirmPanel.gameObject.activeSelf);
		Assert.Same(options.confirmPanel.yesButton.gameObject, EventSystem.current.currentSelectedGameObject);

		back.OnPointerClick(null);
		StandIn.RunFrames(1);
		Assert.False(options.confirmPanel.gameObject.activeSelf);
		Assert.True(options.gameObject.activeSelf);
		Assert.False(data.resetValues);
		Assert.Equal(100, data.ink);
		Assert.Same(options.resolutionButtonText.transform.parent.gameObject, EventSystem.current.currentSelectedGameObject);
		reset.OnPointerClick(null);
		Press("Cancel");
		Assert.Equal((false, true), (options.confirmPanel.gameObject.activeSelf, options.gameObject.activeSelf));

		back.OnPointerClick(null);
		Assert.False(options.gameObject.activeSelf);
	}

	// ---- 2. the jump to a boss ----

	// The room's boss spot as its scene holds it: a variant per boss of the room's description, each
	// inactive until the level places the chosen one (its fight is the bosses' job: it stays off).
	static void BossSpot()
	{
		ChooseVariant variants = new GameObject("Bosses").AddComponent<ChooseVariant>();
		variants.variants = new List<GameObject>();
		foreach (DamageSource source in World.FindInstance().currentLevel.description.bosses)
		{
			GameObject boss = new GameObject(source.ToString());
			boss.transform.SetParent(variants.transform, false);
			boss.SetActive(false);
			DamageableObjectEnemy enemy = boss.AddComponent<DamageableObjectEnemy>();
			enemy.damageInfo.source = source;
			enemy.enabled = false;
			boss.AddComponent<BossStateMachine>().enabled = false;
			variants.variants.Add(boss);
		}
	}

	// An expo build's developer keys open the panel (Right Ctrl held, Page Down). The boss button: a new
	// world of the boss's world with the boss room as the current level and that boss placed in it, the
	// additive scenes of that world, the room loaded, the panel closed and the game unpaused. Mini bosses
	// are on page 2, main bosses on page 3.
	[Theory]
	[InlineData(DamageSource.BossSundew01, "W01_Room_04_02_01", 0, 2)]
	[InlineData(DamageSource.W01BossMain01, "W01_Room_21_MainBoss_01_", 0, 3)]
	[InlineData(DamageSource.W02BossHeli01, "W02_Room_04_01_01", 1, 2)]
	public void TheBossButtonGeneratesAWorldAroundTheChosenBossAndLoadsItsRoom(DamageSource boss, string room, int worldIndex, int subIndex)
	{
		StartRoom(60);
		UnityEngine.SceneManagement.SceneManager.sceneLoaded += (scene, mode) => { if (scene.name == room) BossSpot(); };
		CheatsBossPanel panel = Ui<CheatsBossPanel>();
		GameData.FindInstance().BuildVersion.isExpoBuild = true;
		Input.SetKey(KeyCode.RightControl, true);
		Input.SetKey(KeyCode.PageDown, true);
		StandIn.RunFrames(1);
		Input.SetKey(KeyCode.PageDown, false);
		Assert.Equal((true, 0f), (panel.gameObject.activeSelf, Time.timeScale));
		Sprite sprite = panel.bossElements.Single(b => b.bossSource == boss).bossSprite;
		Button button = panel.listsGrid.Cast<Transform>().Single(e => e.GetComponentInChildren<Image>().sprite == sprite).GetComponentInChildren<Button>();
		List<string> loaded = new List<string>();
		UnityEngine.SceneManagement.SceneManager.sceneLoaded += (scene, mode) => loaded.Add(scene.name);
		button.OnPointerClick(null);
		Program.Run(30);

		World world = World.FindInstance();
		Assert.True(world.cheatedLevel);
		Assert.Equal(room, world.currentLevel.description.name);
		Assert.Equal(boss, world.currentLevel.chosenBoss);
		Assert.Equal(worldIndex, world.worldIndex);
		Assert.Equal(subIndex, world.worldSubIndex);
		foreach (Level level in world.levelsGrid) Assert.StartsWith("W0" + (worldIndex + 1), level.description.name);
		// The boss room is in the grid, and the map runs on it.
		Assert.Contains(world.currentLevel, world.levelsGrid.Cast<Level>());
		Assert.DoesNotContain("Destroying the world", log.ToString());
		Assert.Contains("AdditionalW0" + (worldIndex + 1) + "S03", loaded);
		Assert.DoesNotContain("AdditionalW0" + (2 - worldIndex) + "S03", loaded);
		Assert.Equal(room, GameMaster.gm.currentSceneName);
		Assert.True(GameObject.Find(boss.ToString()).activeInHierarchy);
		Assert.False(panel.gameObject.activeSelf);
		Assert.Equal(1f, Time.timeScale);
	}
}
