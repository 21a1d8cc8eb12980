using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// Menus, HUD and camera, tutorial, sound and cheats, on the start's objects (StartRoom, StartMenu).
public class InterfaceTests : StandInTest
{
	public override void Dispose() { try { AssertNoErrors(); } finally { base.Dispose(); } }
	GameData Data => GameData.FindInstance();
	static MainMenu Menu => Ui<MainMenu>();
	static MainPanel Main => Ui<MainPanel>();

	static readonly Type DevTools = typeof(GameMaster).Assembly.GetType("DeveloperTools");
	static bool Immortal
	{
		get => (bool)DevTools.GetField("isPlayerImmortal").GetValue(null);
		set => DevTools.GetField("isPlayerImmortal").SetValue(null, value);
	}

	// The popup that the first menu of a fresh save shows in place of the main panel (MainMenu.Start
	// in the "MainMenu" scene, which this Steam build without Steam reaches only by quitting): shown
	// as that Start shows it, then answered by selecting an answer and clicking the side Select.
	[Fact]
	public void StatsSharingPopupSetsTheChoiceThenShowsTheMainPanel()
	{
		StartMenu();
		Main.gameObject.SetActive(false);
		ShareInfoPopUP share = Ui<ShareInfoPopUP>();
		share.gameObject.SetActive(true);
		Assert.Same(share.yesWithNameText.transform.parent.gameObject, EventSystem.current.currentSelectedGameObject);
		EventSystem.current.SetSelectedGameObject(share.yesAnonymousText.transform.parent.gameObject);
		Menu.buttons.RightButtons[0].GetComponent<Button>().OnPointerClick(null);
		StandIn.RunFrames(1);
		Assert.Equal(GameData.StatsSharingFlag.SharingAnonymous, Data.statsSharingFlag);
		Assert.False(Ui<ShareInfoPopUP>().gameObject.activeSelf);
		Assert.True(Main.gameObject.activeSelf);
		Assert.Equal(MainMenu.Panel.Main, Menu.actualPanel);
		Assert.True(Menu.backgroundImage01.enabled && Menu.comicAddons.activeSelf);
	}

	[Fact]
	public void ControlsPanelOpensFromTheMainPanelAndBackReturns()
	{
		StartMenu();
		Click(Main.buttons[2]);
		StandIn.RunFrames(1);
		Assert.True(Ui<ControlsPanel>().gameObject.activeSelf);
		Assert.False(Main.gameObject.activeSelf);
		Assert.False(Menu.comicAddons.activeSelf);
		Assert.Equal(MainMenu.Panel.Controls, Menu.actualPanel);

		Press("Cancel");
		Assert.False(Ui<ControlsPanel>().gameObject.activeSelf);
		Assert.True(Main.gameObject.activeSelf);
		Assert.Equal(MainMenu.Panel.Main, Menu.actualPanel);
	}

	[Fact]
	public void ClickingAMenuButtonPlaysTheClickSound()
	{
		StartMenu();
		SoundTrigger trigger = PrefabReference.GetInstance().GetPrefab("TriggerUIClick").GetComponent<SoundTrigger>();
		(trigger.volume, trigger.pitch) = (0.8f, 1.2f);
		GameOptions.FindInstance().userSoundModifier = 0.5f;
		Main.buttons[0].GetComponent<PlaySoundOnButtonAction>().OnPointerClick(null);

		AudioSource sound = UnityEngine.Object.FindObjectsOfType<AudioSource>().Single(a => a.clip == trigger.effects[0]);
		Assert.True(sound.isPlaying);
		Assert.Equal(0.4f, sound.volume, 4);
		Assert.Equal(1.2f, sound.pitch, 4);
		Assert.Equal(1f, sound.spatialBlend);
	}

	// The combo counter in the HUD: the number and its "x" move left as the number widens; the bar
	// shows the time left, red for a multi-kill combo.
	[Theory]
	[InlineData(7, 90.8f, 135.6f)]
	[InlineData(12, 78.7f, 135.6f)]
	[InlineData(150, 72f, 144f)]
	public void ComboCounterShowsTheComboAndItsTimeLeft(int combo, float xLabel, float number)
	{
		StartRoom();
		InGameUI hud = Ui<InGameUI>();
		Transform x = hud.comboGui.transform.Find("x");
		x.localPosition = new Vector3(0f, 12f, 0f);
		ComboSystem system = GameMaster.gm.comboSystem;
		system.actualCombo = combo;
		system.baseComboTime = 2f;
		system.isMultiKillCombo = true;
		system.multiKillComboTime = 2f;
		system.actualTime = 1f;
		StandIn.RunFrames(1);
		system.actualTime = 1f;
		StandIn.RunFrames(1);

		Text count = hud.comboGui.transform.Find("comboCount").GetComponent<Text>();
		Assert.Equal(combo.ToString(), count.text);
		Assert.Equal(number, count.transform.localPosition.x, 3);
		Assert.Equal(new Vector3(xLabel, 12f, 0f), x.localPosition);
		Image bar = hud.comboGui.transform.Find("comboBar").GetComponent<Image>();
		Assert.Equal(0.25f, bar.fillAmount, 3);
		Assert.Equal(new Color(1f, 0f, 0f), bar.color);
	}

	[Fact]
	public void HurtPlayerBloodiesTheGuiCamera()
	{
		StartRoom();
		PlatformerCharacter2D player = Data.sessionData.player;
		GuiCamera gui = GameMaster.gm.guiCamera;
		GameOptions.FindInstance().toogleHitNumber = false;
		Assert.False(gui.bloodAnimator.GetBool("Blood"));
		player.DamagePlayer(5, Vector3.zero, new DamageInfo { source = DamageSource.Saw });
		Assert.True(gui.bloodAnimator.GetBool("Blood"));
		Assert.Equal(player.GetComponent<CreateDebrisOnDestroy>().bloodDebrisOnHit,
			UnityEngine.Object.FindObjectsOfType<Rigidbody2D>().Count(b => b.name.StartsWith("PlayerBlood")));
	}

	[Fact]
	public void EndOfTheLastPageThanksForPlaying()
	{
		StartRoom();
		World world = World.FindInstance();
		world.worldIndex = 1;
		world.worldSubIndex = 3;
		world.InitGoToNextWorld();
		StandIn.RunFrames(2);
		Assert.True(Ui<ThankYouForPlayingPanel>().gameObject.activeInHierarchy);
		Assert.Equal("MainMenu", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
		Assert.Equal(MainMenu.Panel.Main, Menu.actualPanel);
	}

	// The cheat panel's buttons (nothing in the game opens the panel); opening it pauses, Cancel closes it.
	// Ink comes in 1000 at once, banked 3.5 s later; Cheat items swaps the panel for the item list.
	[Fact]
	public void CheatPanelButtonsChangeTheGameWhilePaused()
	{
		StartRoom();
		CheatsPanel cheats = Ui<CheatsPanel>();
		Immortal = false;
		(int points, int ink) = (Data.actualSkillPointCounter, Data.ink);
		cheats.gameObject.SetActive(true);
		Assert.Equal(0f, Time.timeScale);
		foreach (GameObject button in cheats.buttons.Take(5)) Click(button);

		Assert.Equal(points + 10, Data.actualSkillPointCounter);
		Assert.True(Immortal);
		Assert.Equal(TutorialUI.LinearTutorialStep.NumSteps, Data.currentTutorialStep);
		Immortal = false;
		Assert.True(Ui<CheatItemsPanel>().gameObject.activeSelf);
		Assert.False(cheats.gameObject.activeSelf);

		Press("Cancel");
		Assert.False(Ui<CheatItemsPanel>().gameObject.activeSelf);
		Assert.Equal(1f, Time.timeScale);
		StandIn.RunFrames(220);
		Assert.Equal(ink + 1000, Data.ink);
	}

	// The cheat panel's Next page (once the page's rooms are loaded): the next page's world, whose first
	// room takes that page's colours.
	[Fact]
	public void NextPageCheatTurnsThePageAndItsRoomsColours()
	{
		StartRoom(60);
		Color page0 = GameObject.Find("Backdrop").GetComponent<SpriteRenderer>().color;
		Ui<CheatsPanel>().gameObject.SetActive(true);
		Click(Ui<CheatsPanel>().buttons[5]);
		Press("Cancel");
		StandIn.RunFrames(2);
		Assert.Equal(1, World.FindInstance().worldSubIndex);
		Assert.StartsWith("W01_Room_11_00", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
		Color page1 = GameObject.Find("Backdrop").GetComponent<SpriteRenderer>().color;
		Assert.NotEqual(page0, page1);
		Assert.DoesNotContain(Color.magenta, new[] { page0, page1 });
	}

	// Developer keys work in an expo build only with Right Shift held.
	[Theory]
	[InlineData(true, 10)]
	[InlineData(false, 0)]
	public void DeveloperKeysNeedRightShiftInAnExpoBuild(bool shift, int added)
	{
		StartRoom();
		Data.BuildVersion.isExpoBuild = true;
		int points = Data.actualSkillPointCounter;
		Input.SetKey(KeyCode.RightShift, shift);
		Input.SetKey(KeyCode.F7, true);
		Input.SetKey(KeyCode.F2, true);
		StandIn.RunFrames(1);
		Assert.Equal(points + added, Data.actualSkillPointCounter);
		Assert.Equal(shift, Data.currentTutorialStep == TutorialUI.LinearTutorialStep.NumSteps);
	}

	// In the menu the menu music plays; outside menus and boss fights the music layer follows the
	// combo against the best combo: clip (combo + 2) / (border / 5), border the best combo clamped to 25..50.
	[Theory]
	[InlineData(0, 0, 0)]
	[InlineData(8, 0, 2)]
	[InlineData(8, 40, 1)]
	[InlineData(40, 60, 4)]
	public void MusicLayerFollowsTheCombo(int combo, int bestCombo, int layer)
	{
		StartMenu();
		MusicManager music = GameMaster.gm.GetComponent<MusicManager>();
		AudioSource source = music.GetComponents<AudioSource>()[0];
		Assert.Equal(music.menuClips[0], source.clip);
		Assert.True(source.isPlaying);

		typeof(MusicManager).GetField("menuStatus", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(music, MusicManager.MenuStatus.None);
		music.PlayClip = 0;
		StandIn.RunFrames(1);
		Data.heroStats.statsValues[(int)HeroStats.StatsNames.MaxCombo] = bestCombo;
		GameMaster.gm.comboSystem.actualCombo = combo;
		GameMaster.gm.comboSystem.actualTime = 1f;
		StandIn.RunFrames(1);
		Assert.Equal(music.clips[layer], source.clip);
		Assert.True(source.isPlaying);
	}

	[Fact]
	public void QuitFromTheMainPanelQuitsTheGame()
	{
		StartMenu();
		Click(Main.buttons[5]);
		StandIn.RunFrames(1);
		Assert.True(Ui<QuitPanel>().gameObject.activeSelf);
		Assert.False(Main.gameObject.activeSelf);

		Ui<QuitPanel>().yesButton.OnPointerClick(null);
		Assert.True(StandIn.QuitRequested);
	}

	// The Back side button of the quit panel, on its first opening as on later ones.
	[Fact]
	public void BackSideButtonClosesTheQuitPanel()
	{
		StartMenu();
		for (int opening = 0; opening < 2; opening++)
		{
			Click(Main.buttons[5]);
			StandIn.RunFrames(1);
			Click(Menu.buttons.LeftButtons[0]);
			StandIn.RunFrames(1);
			Assert.False(Ui<QuitPanel>().gameObject.activeSelf);
			Assert.True(Main.gameObject.activeSelf);
		}
	}

	// In a room the camera follows the player's camera point but keeps its view inside the room's
	// camera borders: 35 x 27 units, 1.5 units inset, widened 2 units to the left by this room's
	// borders, half a 16:9 view of size 5 wide (8.89).
	[Theory]
	[InlineData(-50f, 8.39f)]
	[InlineData(17.5f, 17.5f)]
	[InlineData(50f, 24.61f)]
	public void CameraFollowsThePlayerWithinTheRoom(float playerX, float cameraX)
	{
		StartRoom(15);
		Assert.Equal("W01_Room_11_00_02", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
		GameOptions.FindInstance().isUsingPad = true;
		Data.sessionData.player.transform.position = new Vector3(playerX, 2f, 0f);
		StandIn.RunFrames(240);
		Assert.Equal(cameraX, Camera.main.transform.position.x, 1);
		Assert.Equal(6.2f, Camera.main.transform.position.y, 2);
	}

	// A new game on a fresh save (PlayGamePanel's comic pick calls StartNewGame) starts in the
	// tutorial's first room; the marker nearest to where the player entered takes the player.
	[Fact]
	public void TutorialRoomPlacesThePlayerAtTheNearestMarker()
	{
		StartMenu();
		Tutorial near = null;
		UnityEngine.SceneManagement.SceneManager.sceneLoaded += (scene, mode) => {
			if (scene.name != "W00_Room_01_02_01") return;
			near = new GameObject("TutorialNear").AddComponent<Tutorial>();
			near.transform.position = new Vector3(4f, 3f, 0f);
			new GameObject("TutorialFar").AddComponent<Tutorial>().transform.position = new Vector3(60f, 3f, 0f);
		};
		GameplayTools.StartNewGame(0);
		StandIn.RunFrames(5);
		Assert.True(World.FindInstance().isTutorial);
		Assert.Equal(near.transform.position, Data.sessionData.player.transform.position);
	}

	// The player's comic cloud: its text shown in the cloud beside the speaker, gone after its
	// display time when it removes itself.
	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void ComicCloudShowsItsTextAndRemovesItself(bool autoDestroy)
	{
		StartRoom();
		GameObject cloud = GameplayTools.DisplayComicCloud("Ouch!", Data.sessionData.player.transform.Find("Player_TopPoint"), autoDestroy);
		Assert.Equal("Ouch!", cloud.GetComponentInChildren<Text>().text);
		Assert.Equal(Data.sessionData.player.transform, cloud.transform.parent);
		StandIn.RunFrames(170);
		Assert.True(cloud);
		StandIn.RunFrames(20);
		Assert.Equal(!autoDestroy, (bool)cloud);
	}

	// The crosshair's ammo bar shows the clip left of the player's gun, red with a warning below 30%.
	[Theory]
	[InlineData(2, true)]
	[InlineData(8, false)]
	public void CrosshairAmmoBarShowsTheClipLeft(int ammo, bool low)
	{
		StartRoom(15);
		Firearm gun = Data.sessionData.player.GetComponent<PlayerWeaponController>().firearm;
		Crosshair crosshair = Data.sessionData.player.crosshair;
		gun.gunClipSize = 10;
		gun.actualClipSize = ammo;
		StandIn.RunFrames(1);
		Image bar = crosshair.transform.Find("UICanvas/AmmoBar").GetComponent<Image>();
		Assert.Equal(ammo / 10f, bar.fillAmount, 4);
		Assert.Equal(low ? Color.red : crosshair.ammoBarColor, bar.color);
		Assert.Equal(low, crosshair.transform.Find("Crosshair_AmmoBar_Warning").gameObject.activeSelf);
	}
}
