using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using SmartLocalization;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// Saved progress: GameData.Store writes PlayerPrefs and the StorageModule file; a fresh GameData
// (the persistent objects built again, PlayerRig) reads them back in its Start.
public class ProgressTests : StandInTest
{
	readonly string resourcesPath = StandIn.ResourcesPath;
	PlayerRig rig;
	GameData Data => rig.gameData;

	public override void Dispose()
	{
		Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
		StandIn.ResourcesPath = resourcesPath;
		base.Dispose();
	}

	string PrefsFile => Path.Combine(dataPath, "PlayerPrefs.txt");
	string StoreFile => Path.Combine(dataPath, "SaveData.txt");

	// The persistent objects built and started (GameData.Start loads), with the crosshair's base
	// parts that a loaded crosshair setting recolours and the item info of the weapon prefabs.
	internal void Build()
	{
		rig = PlayerRig.Build(r => {
			foreach (GameObject item in r.player.defaultFirearm) item.AddComponent<ItemInfo>().nameOfItem = item.name;
			foreach (GameObject item in r.player.defaultGrenades) item.AddComponent<ItemInfo>().nameOfItem = item.name;
			Transform crosshair = r.player.crosshair.transform;
			foreach (string part in new[] { "Crosshair_Base_01", "Crosshair_Base_02", "Crosshair_Base_03", "Croshair_Recoil_01a", "Croshair_Recoil_02a",
					"Croshair_Recoil_03a", "Croshair_Recoil_04a", "Croshair_Recoil_01b", "Croshair_Recoil_02b", "Croshair_Recoil_03b", "Croshair_Recoil_04b" })
				if (!crosshair.Find(part)) Child(part, crosshair).AddComponent<SpriteRenderer>();
		});
	}

	// The game restarted: every object gone, then built and started again.
	void Restart(bool keepPlayerPrefs)
	{
		StandIn.Reset();
		if (!keepPlayerPrefs) File.Delete(PrefsFile);
		Build();
	}

	int Param(GameData.PlayerParameterType type) => Data.GetPlayerParameter(type).value;

	[Fact]
	public void StoredProgressComesBackThroughTheStorageFile()
	{
		LanguageData.Add(dataPath, "pl");
		Build();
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
		Assert.False(Data.challenges[1].isCompleted);
		Assert.True(Data.contextualTutorialsStatus[3]);
		Assert.Equal(TutorialUI.LinearTutorialStep.NumSteps, Data.currentTutorialStep);
		Assert.Equal(1234, Data.ink);
		Assert.Equal(90, Data.totalGameTime, 3);
		Assert.Equal(7, Data.playerHeroLevel);
		Assert.Equal(2, Data.actualSkillPointCounter);
		Assert.Equal("pl", LanguageManager.Instance.CurrentlyLoadedCulture.languageCode);
		rig.AssertNoErrors();
	}

	[Theory]
	[InlineData(true, 100)]
	[InlineData(false, 55)]
	public void TheStoreWinsOverPlayerPrefsWhenItHoldsInk(bool keepStore, int ink)
	{
		Build();
		Data.ink = 100;
		Data.Store();
		PlayerPrefs.SetInt("Ink", 55);
		PlayerPrefs.Save();
		if (!keepStore) File.Delete(StoreFile);

		Restart(true);
		Assert.Equal(ink, Data.ink);
		rig.AssertNoErrors();
	}

	[Fact]
	public void AnExpoBuildStoresNothing()
	{
		Build();
		Data.GetComponent<BuildVersion>().isExpoBuild = true;
		Data.ink = 100;
		Data.Store();
		Assert.False(File.Exists(StoreFile));
		Assert.False(PlayerPrefs.HasKey("Ink"));
		rig.AssertNoErrors();
	}

	// A stored hero level of 0 is rebuilt from the bought skill levels (level i costs 1 + i here).
	[Theory]
	[InlineData(0, 6)]
	[InlineData(4, 4)]
	public void AZeroHeroLevelIsRebuiltFromTheSkills(int storedLevel, int level)
	{
		Build();
		Data.GetPlayerParameter(GameData.PlayerParameterType.ReloadSpeed).value = 3;
		Data.playerHeroLevel = storedLevel;
		Data.Store();

		Restart(false);
		Assert.Equal(level, Data.playerHeroLevel);
		rig.AssertNoErrors();
	}

	// ---- Menu panels ----

	static GameObject Child(string name, Transform parent)
	{
		GameObject go = new GameObject(name);
		go.transform.SetParent(parent, false);
		return go;
	}

	static GameObject ButtonObject(string name, Transform parent)
	{
		GameObject go = Child(name, parent);
		go.AddComponent<Button>();
		go.AddComponent<Animator>();
		return go;
	}

	// A side button: its label, and its icon with the key label.
	static GameObject SideButton(string name, Transform parent)
	{
		GameObject go = ButtonObject(name, parent);
		Child("Label", go.transform).AddComponent<Text>();
		Child("KeyText", Child("Icon", go.transform).AddComponent<Image>().transform).AddComponent<Text>();
		return go;
	}

	// Every Text field of the panel gets its label; one named ...ButtonText sits on its button.
	static void Labels(MonoBehaviour panel)
	{
		foreach (FieldInfo f in panel.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
			if (f.FieldType == typeof(Text))
				f.SetValue(panel, Child(f.Name, f.Name.EndsWith("ButtonText") ? ButtonObject(f.Name + "Button", panel.transform).transform : panel.transform).AddComponent<Text>());
	}

	// The side buttons, the event system and the main menu under the UI root (UIElements). The menu
	// object stays inactive (its Awake and Start need every panel of the menu); its language manager
	// is set as MainMenu.OnEnable sets it when the menu shows.
	MainMenu BuildMenu()
	{
		Transform ui = rig.uiRoot.transform;
		GameObject events = Child("EventSystem", ui);
		events.AddComponent<EventSystem>();
		events.AddComponent<MyControllerManager>();
		UIButtons buttons = Child("SideButtons", ui).AddComponent<UIButtons>();
		buttons.LeftButtons = new List<GameObject> { SideButton("Left0", buttons.transform), SideButton("Left1", buttons.transform) };
		buttons.RightButtons = new List<GameObject> { SideButton("Right0", buttons.transform), SideButton("Right1", buttons.transform) };
		buttons.possibleImages = new List<Sprite> { null, null, null, null, null };
		buttons.keyboardPossibleImages = new List<Sprite>(buttons.possibleImages);
		GameObject menuObject = Child("MainMenu", ui);
		menuObject.SetActive(false);
		MainMenu menu = menuObject.AddComponent<MainMenu>();
		menu.buttons = buttons;
		menu.skillPoints = Child("Text", Child("Score", menuObject.transform).transform).AddComponent<Text>();
		menu.languageManager = LanguageManager.Instance;
		return menu;
	}

	static Slider VolumeSlider(string name, Transform parent)
	{
		Slider slider = Child(name, parent).AddComponent<Slider>();
		slider.maxValue = 10f;
		return slider;
	}

	// ---- Options ----

	internal OptionsPanel BuildOptions(bool musicRow = false)
	{
		MainMenu menu = BuildMenu();
		GameObject go = Child("OptionsPanel", rig.uiRoot.transform);
		go.SetActive(false);
		go.AddComponent<AudioSource>();
		OptionsPanel panel = go.AddComponent<OptionsPanel>();
		panel.mainMenu = menu;
		panel.disableMusicButton = !musicRow;
		Labels(panel);
		Child("TempText", panel.musicVolumeButtonText.transform.parent).SetActive(false);
		panel.contentFragments = new GameObject[0];
		panel.voulmeSliders = new List<Slider> { VolumeSlider("Sound", go.transform), VolumeSlider("Music", go.transform) };
		panel.voulmeSliders[0].onValueChanged.AddListener(v => panel.ChangeVolume(panel.voulmeSliders[0]));
		panel.hitNumberToggle = Child("HitNumbers", go.transform).AddComponent<Toggle>();
		panel.chosenColor = Child("Color", go.transform).AddComponent<Image>();
		panel.crosshairImage = Child("Crosshair", go.transform).AddComponent<Image>();
		panel.possibleCrosshairs = new List<Sprite> { null, null, null };
		panel.possibleCrosshairColors = new List<Color> { Color.white, Color.red, Color.blue };
		panel.supportedLanguages = new List<SmartCultureInfo>();
		GameObject confirmObject = Child("ConfirmPanel", go.transform);
		confirmObject.SetActive(false);
		ConfirmPanel confirm = confirmObject.AddComponent<ConfirmPanel>();
		confirm.optionsPanel = panel;
		confirm.questionText = Child("Question", confirmObject.transform).AddComponent<Text>();
		confirm.yesButton = ButtonObject("Yes", confirmObject.transform).GetComponent<Button>();
		confirm.noButton = ButtonObject("No", confirmObject.transform).GetComponent<Button>();
		Child("Text", confirm.yesButton.transform).AddComponent<Text>();
		Child("Text", confirm.noButton.transform).AddComponent<Text>();
		panel.confirmPanel = confirm;
		go.SetActive(true);
		StandIn.RunFrames(1);
		return panel;
	}

	Crosshair PlayerCrosshair => rig.player.crosshair;

	[Fact]
	public void OptionsChosenInThePanelComeBackAfterARestart()
	{
		LanguageData.Add(dataPath, "pl");
		Build();
		OptionsPanel options = BuildOptions();
		Assert.Equal(5f, options.voulmeSliders[0].value);
		// The slider has the focus (pad navigation) and is moved one step.
		EventSystem.current.SetSelectedGameObject(options.voulmeSliders[0].gameObject);
		options.voulmeSliders[0].value = 6f;
		options.ChangeQualityLevel(true);
		options.NextCrosshair();
		options.NextCrosshairSize();
		options.NextCrosshairSize();
		options.NextCrosshairColor();
		options.NextShareInfoFlag();
		options.NextLanguage();
		Assert.Equal("Options-pl", options.titleText.text);
		Assert.Equal(0.6f, GameOptions.FindInstance().userSoundModifier, 3);
		Data.Store();

		Restart(true);
		Assert.Equal(0.6f, GameOptions.FindInstance().userSoundModifier, 3);
		Assert.Equal(0, GameOptions.FindInstance().visualQuality);
		Assert.Equal(Crosshair.CrosshairType.Crosshair_02, PlayerCrosshair.crosshairType);
		Assert.Equal(0.7f, PlayerCrosshair.transform.localScale.x, 3);
		Assert.Equal(Color.red, PlayerCrosshair.crosshairColor);
		Assert.Equal(GameData.StatsSharingFlag.SharingWithName, Data.statsSharingFlag);
		Assert.Equal("pl", LanguageManager.Instance.CurrentlyLoadedCulture.languageCode);
		rig.AssertNoErrors();
	}

	[Fact]
	public void OptionCyclesWrapAtBothEnds()
	{
		Build();
		OptionsPanel options = BuildOptions();
		options.PreviousCrosshair();
		Assert.Equal(Crosshair.CrosshairType.Crosshair_03, PlayerCrosshair.crosshairType);
		options.PreviousShareInfoFlag();
		Assert.Equal(GameData.StatsSharingFlag.NotSharing, Data.statsSharingFlag);
		options.NextShareInfoFlag();
		Assert.Equal(GameData.StatsSharingFlag.SharingWithName, Data.statsSharingFlag);
		options.ChangeQualityLevel(false);
		Assert.Equal(0, GameOptions.FindInstance().visualQuality);
		options.PreviousCrosshairSize();
		Assert.Equal(0.7f, PlayerCrosshair.transform.localScale.x, 3);
		options.ToogleDamageNumbers();
		Assert.False(GameOptions.FindInstance().GetHitNumberToogle());
		rig.AssertNoErrors();
	}

	[Fact]
	public void ResetProgressClearsItOnceConfirmed()
	{
		Build();
		OptionsPanel options = BuildOptions();
		Data.ink = 100;
		Data.GetPlayerParameter(GameData.PlayerParameterType.ComboTime).value = 3;
		Data.heroStats.statsValues[(int)HeroStats.StatsNames.EnemiesKilled] = 9;
		Data.challenges[1].isUnlocked = true;
		options.OnButtonClickResetPlayer();
		Assert.True(options.confirmPanel.gameObject.activeSelf);
		Assert.Equal(100, Data.ink);
		options.confirmPanel.yesButton.onClick.Invoke();
		StandIn.RunFrames(1);
		Assert.False(options.confirmPanel.gameObject.activeSelf);
		Assert.Equal(0, Data.ink);
		Assert.Equal(0, Param(GameData.PlayerParameterType.ComboTime));
		Assert.Equal(0, Data.heroStats.statsValues[(int)HeroStats.StatsNames.EnemiesKilled]);
		Assert.False(Data.challenges[1].isUnlocked);
		rig.AssertNoErrors();
	}

	[Fact]
	public void ResetTutorialGoesBackToItsFirstStepOnceConfirmed()
	{
		Build();
		OptionsPanel options = BuildOptions();
		Data.currentTutorialStep = TutorialUI.LinearTutorialStep.NumSteps;
		options.OnbuttonClickResetTutorial();
		options.confirmPanel.yesButton.onClick.Invoke();
		Assert.Equal(TutorialUI.LinearTutorialStep.Initial, Data.currentTutorialStep);
		rig.AssertNoErrors();
	}

	[Fact]
	public void TheMusicRowIsOffUnlessThePanelEnablesIt()
	{
		Build();
		OptionsPanel options = BuildOptions();
		Assert.False(options.voulmeSliders[1].gameObject.activeSelf);
		Assert.False(options.musicVolumeButtonText.GetComponentInParent<Button>().enabled);
		Assert.True(options.musicVolumeButtonText.transform.parent.Find("TempText").gameObject.activeSelf);
		rig.AssertNoErrors();
	}

	[Fact]
	public void AClickedMusicSliderSetsTheMusicVolumeWhichComesBack()
	{
		Build();
		OptionsPanel options = BuildOptions(true);
		Assert.Equal(5f, options.voulmeSliders[1].value);
		options.voulmeSliders[1].value = 3f;
		Assert.Equal(0.5f, GameMaster.gm.GetComponent<MusicManager>().userMusicVolume, 3);
		options.SliderMusicClick();
		Assert.Equal(0.3f, GameMaster.gm.GetComponent<MusicManager>().userMusicVolume, 3);
		Data.Store();

		Restart(true);
		Assert.Equal(0.3f, GameMaster.gm.GetComponent<MusicManager>().userMusicVolume, 3);
		rig.AssertNoErrors();
	}

	[Theory]
	[InlineData(false, 1366)]
	[InlineData(true, 1920)]
	public void ResolutionStepsThroughTheScreenModesAndWraps(bool previous, int width)
	{
		Build();
		OptionsPanel options = BuildOptions();
		if (previous) options.MinusResolutionButton(); else options.PlusResolutionButton();
		Assert.Equal(width, Screen.width);
		Assert.Equal(width + "x" + Screen.height, options.actualResolution.text);
		rig.AssertNoErrors();
	}

	// ---- Hero customisation and loadout ----

	// The desk of the main menu (the customisation and loadout panels hand the focus back to it).
	void BuildDesk(MainMenu menu)
	{
		GameObject go = Child("DeskPanel", rig.uiRoot.transform);
		go.SetActive(false);
		DeskPanel desk = go.AddComponent<DeskPanel>();
		desk.mainMenu = menu;
		Labels(desk);
		desk.anim = go.AddComponent<Animator>();
		desk.arrows = new[] { Child("Arrow0", go.transform), Child("Arrow1", go.transform) };
		foreach (GameObject arrow in desk.arrows) Child("Text", arrow.transform).AddComponent<Text>();
		ButtonObject("Comics", go.transform);
		ButtonObject("HandBook", go.transform);
		desk.comicsList = new List<DeskPanel.Comic> { new DeskPanel.Comic { comicGraphicGameObject = Child("Comic", go.transform) } };
		GameObject playGame = Child("PlayGamePanel", rig.uiRoot.transform);
		playGame.SetActive(false);
		playGame.AddComponent<PlayGamePanel>();
		go.SetActive(true);
	}

	CustomizeHeroUI BuildCustomizeHero()
	{
		foreach (GameData.PlayerCustomizable part in Data.playerCustomizables) part.numElements = 2;
		foreach (GameData.PlayerCustomColors color in Data.playerCustomColors) color.numElements = 2;
		MainMenu menu = BuildMenu();
		BuildDesk(menu);
		GameObject go = Child("CustomizeHero", rig.uiRoot.transform);
		go.SetActive(false);
		CustomizeHeroUI ui = go.AddComponent<CustomizeHeroUI>();
		ui.mainMenu = menu;
		Labels(ui);
		for (int i = 0; i < 5; i++) {
			ui.Customizeables.Add(Child("Part" + i, go.transform).AddComponent<Text>());
			ui.Numbers.Add(Child("Number" + i, go.transform).AddComponent<Text>());
		}
		for (int i = 0; i < 3; i++) {
			ui.Colors.Add(Child("Color" + i, go.transform).AddComponent<Text>());
			ui.ColorBoxes.Add(Child("Box" + i, go.transform).AddComponent<Image>());
		}
		go.SetActive(true);
		StandIn.RunFrames(1);
		return ui;
	}

	Transform PlayerPart(string name) => CommonTools.FindInHierarchy(rig.player.transform, name);
	int Appearance(string part) => PlayerPart(part).GetComponent<ChooseAppearance>().chosenAppearance;
	int Custom(GameData.PlayerCustomizableType type) => Data.GetPlayerCustomizable(type).value;

	[Fact]
	public void CustomisingTheHeroDressesThePlayerAndIsSaved()
	{
		Build();
		CustomizeHeroUI ui = BuildCustomizeHero();
		ui.ChangeCustomizable(1);
		ui.ChangeColor(1);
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
		rig.AssertNoErrors();
	}

	[Fact]
	public void CustomisationStepsWrapBothWays()
	{
		Build();
		CustomizeHeroUI ui = BuildCustomizeHero();
		ui.ChangeCustomizableBack(0);
		Assert.Equal(1, Custom(GameData.PlayerCustomizableType.Hair));
		ui.ChangeCustomizable(0);
		Assert.Equal(0, Custom(GameData.PlayerCustomizableType.Hair));
		ui.ChangeColor(0);
		ui.ChangeColor(0);
		Assert.Equal(0, Data.GetPlayerCustomColor(GameData.PlayerColorType.Skin).value);
		rig.AssertNoErrors();
	}

	[Fact]
	public void TheRandomizeKeyDressesThePlayerInAllowedParts()
	{
		Build();
		CustomizeHeroUI ui = BuildCustomizeHero();
		bool changed = false;
		for (int i = 0; i < 8 && !changed; i++) {
			Input.SetButton("MenuAdditionalAction", true);
			StandIn.RunFrames(1);
			Input.SetButton("MenuAdditionalAction", false);
			StandIn.RunFrames(1);
			changed = Custom(GameData.PlayerCustomizableType.Hair) == 1;
		}
		Assert.True(changed);
		Assert.Equal(1, Appearance("Hair"));
		Assert.Equal(Custom(GameData.PlayerCustomizableType.HeadAdd), Appearance("HeadAdd"));
		rig.AssertNoErrors();
	}

	LoadoutPanel BuildLoadout()
	{
		MainMenu menu = BuildMenu();
		BuildDesk(menu);
		GameObject go = Child("Loadout", rig.uiRoot.transform);
		go.SetActive(false);
		LoadoutPanel loadout = go.AddComponent<LoadoutPanel>();
		loadout.mainMenu = menu;
		Labels(loadout);
		go.SetActive(true);
		StandIn.RunFrames(1);
		return loadout;
	}

	WeaponType Weapon => rig.player.GetComponent<PlayerWeaponController>().firearm.weaponType;

	[Fact]
	public void TheLoadoutArmsThePlayerNowAndAfterARestart()
	{
		Build();
		Data.GetPlayerParameter(GameData.PlayerParameterType.UnlockShotgun).value = 1;
		Data.GetPlayerParameter(GameData.PlayerParameterType.UnlockIncendiaryGranade).value = 1;
		LoadoutPanel loadout = BuildLoadout();
		loadout.ChangeWeapon(false);
		loadout.ChangeGrenade(false);
		loadout.ChangeSuperPower(false);
		StandIn.RunFrames(1);
		Assert.Equal(WeaponType.Shotgun, Weapon);
		Assert.Same(rig.player.defaultGrenades[1], rig.player.GetComponent<Granades>().usedGranade);
		Assert.Equal(PlatformerCharacter2D.Powers.OverCharge, rig.player.power);
		Assert.Equal((int)PlatformerCharacter2D.Powers.OverCharge, Custom(GameData.PlayerCustomizableType.SuperPower));
		Data.Store();

		Restart(false);
		Assert.Equal(WeaponType.Shotgun, Weapon);
		Assert.Equal("Grenade1", rig.player.GetComponent<Granades>().usedGranade.name);
		Assert.Equal(PlatformerCharacter2D.Powers.OverCharge, rig.player.power);
		rig.AssertNoErrors();
	}

	[Fact]
	public void WeaponStepsStopAtTheFirstAndWrapAfterTheLast()
	{
		Build();
		Data.GetPlayerParameter(GameData.PlayerParameterType.UnlockShotgun).value = 1;
		LoadoutPanel loadout = BuildLoadout();
		loadout.ChangeWeapon(true);
		Assert.Equal(0, Custom(GameData.PlayerCustomizableType.Weapon));
		loadout.ChangeWeapon(false);
		loadout.ChangeWeapon(false);
		StandIn.RunFrames(1);
		Assert.Equal(0, Custom(GameData.PlayerCustomizableType.Weapon));
		Assert.Equal(WeaponType.SMG, Weapon);
		rig.AssertNoErrors();
	}
}
