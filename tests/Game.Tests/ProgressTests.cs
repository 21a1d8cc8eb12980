using System.IO;
using SmartLocalization;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Saved progress: GameData.Store writes PlayerPrefs and the StorageModule file; the game started
// again (StartRoom with the same data folder) reads them back in GameData.Start.
public class ProgressTests : StandInTest
{
	/// <summary>
	/// Read at construction and put back in Dispose, so a test that changes it does not leave it
	/// for the next.
	/// </summary>
	readonly string resourcesPath = StandIn.ResourcesPath;
	GameData Data => GameData.FindInstance();
	PlatformerCharacter2D Player => Data.sessionData.player;

	public override void Dispose()
	{
		StandIn.ResourcesPath = resourcesPath;
		base.Dispose();
	}

	string PrefsFile => Path.Combine(dataPath, "PlayerPrefs.txt");
	string StoreFile => Path.Combine(dataPath, "SaveData.txt");

	// The game restarted: every object gone, then the room start again.
	void Restart(bool keepPlayerPrefs)
	{
		StandIn.Reset();
		// Without the prefs file, only the store file carries data back.
		if (!keepPlayerPrefs) File.Delete(PrefsFile);
		StartRoom();
	}

	int Param(GameData.PlayerParameterType type) => Data.GetPlayerParameter(type).value;

	[Fact]
	public void StoredProgressComesBackThroughTheStorageFile()
	{
		// Adds the "pl" language to the data folder, so the choice can be checked after the
		// restart.
		LanguageData.Add(dataPath, "pl");
		StartRoom();
		Data.GetPlayerParameter(GameData.PlayerParameterType.CriticalChance).value = 3;
		Data.GetPlayerParameter(GameData.PlayerParameterType.ComboTime).value = 2;
		Data.heroStats.statsValues[(int)HeroStats.StatsNames.EnemiesKilled] = 42;
		Data.heroStats.winCount[(int)DamageSource.Player] = 4;
		Data.heroStats.lossCount[(int)DamageSource.Saw] = 5;
		Data.GetPlayerCustomizable(GameData.PlayerCustomizableType.Beard).value = 1;
		Data.GetPlayerCustomColor(GameData.PlayerColorType.Hair).value = 1;
		Data.challenges[1].isUnlocked = true;
		Data.challenges[2].isCompleted = true;
		Data.contextualTutorialsStatus[3] = true;
		Data.currentTutorialStep = TutorialUI.LinearTutorialStep.NumSteps;
		Data.ink = 1234;
		Data.totalGameTime = 90;
		Data.playerHeroLevel = 7;
		Data.actualSkillPointCounter = 2;
		LanguageManager.Instance.ChangeLanguage("pl");
		// Stored after every change and prefs dropped in the restart, so each value has to come
		// from SaveData.txt.
		Data.Store();
		Assert.True(File.Exists(StoreFile));

		Restart(false);
		Assert.Equal(3, Param(GameData.PlayerParameterType.CriticalChance));
		Assert.Equal(2, Param(GameData.PlayerParameterType.ComboTime));
		Assert.Equal(42, Data.heroStats.statsValues[(int)HeroStats.StatsNames.EnemiesKilled]);
		Assert.Equal(4, Data.heroStats.winCount[(int)DamageSource.Player]);
		Assert.Equal(5, Data.heroStats.lossCount[(int)DamageSource.Saw]);
		Assert.Equal(1, Data.GetPlayerCustomizable(GameData.PlayerCustomizableType.Beard).value);
		Assert.Equal(1, Data.GetPlayerCustomColor(GameData.PlayerColorType.Hair).value);
		Assert.True(Data.challenges[1].isUnlocked);
		Assert.True(Data.challenges[2].isCompleted);
		// Unlocked and completed are kept apart: challenge 1 comes back unlocked only.
		Assert.False(Data.challenges[1].isCompleted);
		Assert.True(Data.contextualTutorialsStatus[3]);
		Assert.Equal(TutorialUI.LinearTutorialStep.NumSteps, Data.currentTutorialStep);
		Assert.Equal(1234, Data.ink);
		Assert.Equal(90, Data.totalGameTime, 3);
		Assert.Equal(7, Data.playerHeroLevel);
		Assert.Equal(2, Data.actualSkillPointCounter);
		Assert.Equal("pl", LanguageManager.Instance.CurrentlyLoadedCulture.languageCode);
		AssertNoErrors();
	}

	[Theory]
	[InlineData(true, 100)]
	[InlineData(false, 55)]
	public void TheStoreWinsOverPlayerPrefsWhenItHoldsInk(bool keepStore, int ink)
	{
		StartRoom();
		Data.ink = 100;
		Data.Store();
		// A later pref of 55 loses to the store's 100; with the store file gone, the pref is read.
		PlayerPrefs.SetInt("Ink", 55);
		PlayerPrefs.Save();
		if (!keepStore) File.Delete(StoreFile);

		Restart(true);
		Assert.Equal(ink, Data.ink);
		AssertNoErrors();
	}

	[Fact]
	public void AnExpoBuildStoresNothing()
	{
		StartRoom();
		// An expo build writes neither the store file nor the Ink pref.
		Data.GetComponent<BuildVersion>().isExpoBuild = true;
		Data.ink = 100;
		Data.Store();
		Assert.False(File.Exists(StoreFile));
		Assert.False(PlayerPrefs.HasKey("Ink"));
		AssertNoErrors();
	}

	// A stored hero level of 0 is rebuilt from the bought skill levels (level i costs 1 + i here).
	[Theory]
	[InlineData(0, 6)]
	[InlineData(4, 4)]
	public void AZeroHeroLevelIsRebuiltFromTheSkills(int storedLevel, int level)
	{
		StartRoom();
		// With ReloadSpeed bought to 3, the levels cost 1 + 2 + 3 = 6. A stored 4 is kept as it
		// is.
		Data.GetPlayerParameter(GameData.PlayerParameterType.ReloadSpeed).value = 3;
		Data.playerHeroLevel = storedLevel;
		Data.Store();

		Restart(false);
		Assert.Equal(level, Data.playerHeroLevel);
		AssertNoErrors();
	}

	// ---- Options ----

	// The pause menu's Options, clicked (the room start's first Pause shows the main panel, the next hides it).
	OptionsPanel BuildOptions(bool musicRow = false)
	{
		// Set before the panel opens so it is read when the panel shows; buttons[2] is Options.
		Ui<OptionsPanel>().disableMusicButton = !musicRow;
		OpenPauseMenu();
		Click(Ui<PauseMenuPanel>().buttons[2].transform);
		StandIn.RunFrames(1);
		return Ui<OptionsPanel>();
	}

	/// <summary>
	/// The click goes to the button above the shown label.
	/// </summary>
	static void Click(Component shown) => shown.GetComponentInParent<Button>().OnPointerClick(null);

	// The row of a label selected as a pad does, then pushed left (-1) or right (1) on "HorizontalMenu".
	static void Push(Text row, float axis)
	{
		PushMenu(axis, row.transform.parent.gameObject);
	}

	Crosshair PlayerCrosshair => Player.crosshair;

	[Fact]
	public void OptionsChosenInThePanelComeBackAfterARestart()
	{
		LanguageData.Add(dataPath, "pl");
		StartRoom();
		OptionsPanel options = BuildOptions();
		Assert.Equal(5f, options.voulmeSliders[0].value);
		// Slider steps are tenths: 5 pushed right is 6, a volume of 0.6. The music row's 5 pushed
		// left gives 0.4.
		Push(options.soundVolumeButtonText, 1f);
		// The new volume is previewed with a sound.
		Assert.True(options.GetComponent<AudioSource>().isPlaying);
		Push(options.graphicQualityText, -1f);
		Push(options.crosshairTypeButtonText, 1f);
		Push(options.crosshairSizeButtonText, 1f);
		Click(options.crosshairSizeButtonText);
		Push(options.crosshairColorButtonText, 1f);
		Push(options.shareInformationButtonText, 1f);
		Push(options.languageButtonText, 1f);
		// The title switches language at once.
		Assert.Equal("Options-pl", options.titleText.text);
		Assert.Equal(0.6f, GameOptions.FindInstance().userSoundModifier, 3);
		// Stored and then restarted with prefs kept, so these come back through the store file and
		// the prefs.
		Data.Store();

		Restart(true);
		Assert.Equal(0.6f, GameOptions.FindInstance().userSoundModifier, 3);
		Assert.Equal(0, GameOptions.FindInstance().visualQuality);
		Assert.Equal(Crosshair.CrosshairType.Crosshair_02, PlayerCrosshair.crosshairType);
		Assert.Equal(0.7f, PlayerCrosshair.transform.localScale.x, 3);
		Assert.Equal(Color.red, PlayerCrosshair.crosshairColor);
		Assert.Equal(GameData.StatsSharingFlag.SharingWithName, Data.statsSharingFlag);
		Assert.Equal("pl", LanguageManager.Instance.CurrentlyLoadedCulture.languageCode);
		AssertNoErrors();
	}

	// Cycling rows wrap at both ends; the switch rows turn their setting and their toggle.
	[Fact]
	public void OptionRowsWrapAtBothEndsAndTurnTheirSwitches()
	{
		StartRoom();
		OptionsPanel options = BuildOptions();
		// Left from the first crosshair wraps to Crosshair_03.
		Push(options.crosshairTypeButtonText, -1f);
		Assert.Equal(Crosshair.CrosshairType.Crosshair_03, PlayerCrosshair.crosshairType);
		Push(options.shareInformationButtonText, -1f);
		Assert.Equal(GameData.StatsSharingFlag.NotSharing, Data.statsSharingFlag);
		// A click turns the switch just as a push does.
		Click(options.shareInformationButtonText);
		Assert.Equal(GameData.StatsSharingFlag.SharingWithName, Data.statsSharingFlag);
		Push(options.graphicQualityText, 1f);
		Assert.Equal(0, GameOptions.FindInstance().visualQuality);
		Push(options.crosshairSizeButtonText, -1f);
		Assert.Equal(0.7f, PlayerCrosshair.transform.localScale.x, 3);
		Click(options.damageNumberButtonText);
		Assert.False(GameOptions.FindInstance().GetHitNumberToogle() || options.hitNumberToggle.isOn);
		// After two left pushes the game is windowed; a click turns fullscreen back on.
		Push(options.fullscreenButtonText, -1f);
		Push(options.fullscreenButtonText, -1f);
		Assert.False(Screen.fullScreen);
		Click(options.fullscreenButtonText);
		Assert.True(Screen.fullScreen);
		AssertNoErrors();
	}

	[Fact]
	public void ResetProgressClearsItOnceConfirmed()
	{
		StartRoom();
		OptionsPanel options = BuildOptions();
		Data.ink = 100;
		Data.GetPlayerParameter(GameData.PlayerParameterType.ComboTime).value = 3;
		Data.heroStats.statsValues[(int)HeroStats.StatsNames.EnemiesKilled] = 9;
		Data.challenges[1].isUnlocked = true;
		Click(options.resetProgressButtonText);
		StandIn.RunFrames(1);
		// The confirm panel shows, and nothing is cleared until Yes.
		Assert.True(options.confirmPanel.gameObject.activeSelf);
		Assert.Equal(100, Data.ink);
		Click(options.confirmPanel.yesButton);
		StandIn.RunFrames(1);
		Assert.False(options.confirmPanel.gameObject.activeSelf);
		Assert.Equal(0, Data.ink);
		Assert.Equal(0, Param(GameData.PlayerParameterType.ComboTime));
		Assert.Equal(0, Data.heroStats.statsValues[(int)HeroStats.StatsNames.EnemiesKilled]);
		Assert.False(Data.challenges[1].isUnlocked);
		AssertNoErrors();
	}

	[Fact]
	public void ResetTutorialGoesBackToItsFirstStepOnceConfirmed()
	{
		StartRoom();
		OptionsPanel options = BuildOptions();
		Data.currentTutorialStep = TutorialUI.LinearTutorialStep.NumSteps;
		Click(options.resetTutorialButtonText);
		// The confirm click resets the tutorial by itself, with no frame run in between.
		Click(options.confirmPanel.yesButton);
		Assert.Equal(TutorialUI.LinearTutorialStep.Initial, Data.currentTutorialStep);
		AssertNoErrors();
	}

	[Fact]
	public void TheMusicRowIsOffUnlessThePanelEnablesIt()
	{
		StartRoom();
		OptionsPanel options = BuildOptions();
		// With the row off, the slider is hidden, the button disabled and TempText shown instead.
		Assert.False(options.voulmeSliders[1].gameObject.activeSelf);
		Assert.False(options.musicVolumeButtonText.GetComponentInParent<Button>().enabled);
		Assert.True(options.musicVolumeButtonText.transform.parent.Find("TempText").gameObject.activeSelf);
		AssertNoErrors();
	}

	[Fact]
	public void TheMusicRowSetsTheMusicVolumeWhichComesBack()
	{
		StartRoom();
		OptionsPanel options = BuildOptions(true);
		Assert.Equal(5f, options.voulmeSliders[1].value);
		Push(options.musicVolumeButtonText, -1f);
		Assert.Equal(0.4f, GameMaster.gm.GetComponent<MusicManager>().userMusicVolume, 3);
		Data.Store();

		Restart(true);
		Assert.Equal(0.4f, GameMaster.gm.GetComponent<MusicManager>().userMusicVolume, 3);
		AssertNoErrors();
	}

	[Theory]
	[InlineData(1f, 1366)]
	[InlineData(-1f, 1920)]
	public void ResolutionStepsThroughTheScreenModesAndWraps(float axis, int width)
	{
		StartRoom();
		OptionsPanel options = BuildOptions();
		// Right from the current mode gives 1366 wide, left wraps to 1920; the label reads width x
		// height.
		Push(options.resolutionButtonText, axis);
		Assert.Equal(width, Screen.width);
		Assert.Equal(width + "x" + Screen.height, options.actualResolution.text);
		AssertNoErrors();
	}

	// ---- Hero customisation and loadout ----

	// The row selected and stepped with the "HorizontalMenu" axis.
	static void Step(Component row, float axis)
	{
		PushMenu(axis, row.gameObject);
	}

	static Component Row(Component panel, string name) => panel.transform.Find(name);

	Transform PlayerPart(string name) => CommonTools.FindInHierarchy(Player.transform, name);
	int Appearance(string part) => PlayerPart(part).GetComponent<ChooseAppearance>().chosenAppearance;
	int Custom(GameData.PlayerCustomizableType type) => Data.GetPlayerCustomizable(type).value;

	[Fact]
	public void CustomisingTheHeroDressesThePlayerAndIsSaved()
	{
		StartMenu();
		CustomizeHeroUI ui = Desk<CustomizeHeroUI>("CustomizeHero");
		// Part_1 changes the beard, and after Colour_1 the beard is drawn red; Numbers counts
		// choices from 1.
		Step(Row(ui, "Part_1"), 1f);
		Step(Row(ui, "Colour_1"), 1f);
		Assert.Equal(1, Custom(GameData.PlayerCustomizableType.Beard));
		Assert.Equal(1, Appearance("Beard"));
		Assert.Equal("2", ui.Numbers[1].text);
		Assert.Equal(Color.red, PlayerPart("Beard").GetComponent<SpriteRenderer>().color);
		Data.Store();

		// The restarted player is dressed from the loaded data when its weapon is reset (Start).
		Restart(false);
		Assert.Equal(1, Custom(GameData.PlayerCustomizableType.Beard));
		Assert.Equal(1, Appearance("Beard"));
		Assert.Equal(Color.red, PlayerPart("Beard").GetComponent<SpriteRenderer>().color);
		AssertNoErrors();
	}

	[Fact]
	public void CustomisationStepsWrapBothWays()
	{
		StartMenu();
		CustomizeHeroUI ui = Desk<CustomizeHeroUI>("CustomizeHero");
		// Left from the first hair wraps to 1 and right comes back to 0. Colour left then right
		// returns the skin to 0.
		Step(Row(ui, "Part_0"), -1f);
		Assert.Equal(1, Custom(GameData.PlayerCustomizableType.Hair));
		Step(Row(ui, "Part_0"), 1f);
		Assert.Equal(0, Custom(GameData.PlayerCustomizableType.Hair));
		Step(Row(ui, "Colour_0"), -1f);
		Step(Row(ui, "Colour_0"), 1f);
		Assert.Equal(0, Data.GetPlayerCustomColor(GameData.PlayerColorType.Skin).value);
		AssertNoErrors();
	}

	[Fact]
	public void TheRandomizeKeyDressesThePlayerInAllowedParts()
	{
		StartMenu();
		Desk<CustomizeHeroUI>("CustomizeHero");
		bool changed = false;
		// The choice is random, so up to 8 presses are tried until the hair shows choice 1.
		for (int i = 0; i < 8 && !changed; i++) {
			Press("MenuAdditionalAction");
			changed = Custom(GameData.PlayerCustomizableType.Hair) == 1;
		}
		Assert.True(changed);
		Assert.Equal(1, Appearance("Hair"));
		// The drawn head part matches the stored choice.
		Assert.Equal(Custom(GameData.PlayerCustomizableType.HeadAdd), Appearance("HeadAdd"));
		AssertNoErrors();
	}

	string Weapon => Player.GetComponent<PlayerWeaponController>().firearm.name;

	[Fact]
	public void TheLoadoutArmsThePlayerNowAndAfterARestart()
	{
		StartMenu();
		// Unlocked before the panel opens, so its rows offer them.
		Data.GetPlayerParameter(GameData.PlayerParameterType.UnlockShotgun).value = 1;
		Data.GetPlayerParameter(GameData.PlayerParameterType.UnlockIncendiaryGranade).value = 1;
		LoadoutPanel loadout = Desk<LoadoutPanel>("Loadout");
		Step(Row(loadout, "Weapon"), 1f);
		Step(Row(loadout, "Grenade"), 1f);
		Step(Row(loadout, "SuperPower"), 1f);
		Assert.Equal(("Shotgun", "Incendiary grenade"), (loadout.weaponText.text, loadout.grenadeText.text));
		// The weapon is checked by the start of its object name.
		Assert.StartsWith("Shotgun", Weapon);
		Assert.Same(Player.defaultGrenades[1], Player.GetComponent<Granades>().usedGranade);
		Assert.Equal(PlatformerCharacter2D.Powers.OverCharge, Player.power);
		Assert.Equal((int)PlatformerCharacter2D.Powers.OverCharge, Custom(GameData.PlayerCustomizableType.SuperPower));
		Data.Store();

		Restart(false);
		Assert.StartsWith("Shotgun", Weapon);
		Assert.Same(Player.defaultGrenades[1], Player.GetComponent<Granades>().usedGranade);
		Assert.Equal(PlatformerCharacter2D.Powers.OverCharge, Player.power);
		AssertNoErrors();
	}

	[Fact]
	public void WeaponStepsStopAtTheFirstAndWrapAfterTheLast()
	{
		StartMenu();
		Data.GetPlayerParameter(GameData.PlayerParameterType.UnlockShotgun).value = 1;
		LoadoutPanel loadout = Desk<LoadoutPanel>("Loadout");
		// The weapon row stops at the first entry instead of wrapping. With only the shotgun
		// unlocked, two steps right go to 1 and then wrap to 0.
		Step(Row(loadout, "Weapon"), -1f);
		Assert.Equal(0, Custom(GameData.PlayerCustomizableType.Weapon));
		Step(Row(loadout, "Weapon"), 1f);
		Step(Row(loadout, "Weapon"), 1f);
		Assert.Equal(0, Custom(GameData.PlayerCustomizableType.Weapon));
		Assert.StartsWith("Firearm", Weapon);
		AssertNoErrors();
	}
}
