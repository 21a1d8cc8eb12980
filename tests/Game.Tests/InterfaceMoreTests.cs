using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// Menu panels beyond InterfaceTests (intro, desk and handbook, play game, credits, attract mode,
// save choice, left/right input), HUD pieces and level looks, on MenuRig's scenes.
public class InterfaceMoreTests : StandInTest
{
	MenuRig rig;
	GameData Data => GameData.FindInstance();
	T Panel<T>() where T : Component => rig.ui.GetComponentInChildren<T>(true);
	static Text Label(GameObject parent, string name) => MenuRig.Go(name, parent).AddComponent<Text>();

	static GameObject Button(GameObject parent, string name)
	{
		GameObject go = MenuRig.Go(name, parent);
		go.AddComponent<Button>();
		go.AddComponent<Animator>();
		Label(go, "Text");
		return go;
	}

	// The menu's intro, desk (two comics, the second locked), handbook and play-game panels.
	static void Desk(MenuRig r)
	{
		Sprite sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
		r.buttons.possibleImages = r.buttons.keyboardPossibleImages = Enumerable.Repeat(sprite, 5).ToList();
		GameObject intro = MenuRig.Go("Intro", r.menu.gameObject, false);
		IntroPanel introPanel = intro.AddComponent<IntroPanel>();
		introPanel.mainMenu = r.menu;
		introPanel.animator = intro.AddComponent<Animator>();
		intro.AddComponent<CanvasGroup>();

		GameObject desk = MenuRig.Go("Desk", r.menu.gameObject, false);
		DeskPanel d = desk.AddComponent<DeskPanel>();
		d.mainMenu = r.menu;
		d.anim = desk.AddComponent<Animator>();
		d.comicsList = new List<DeskPanel.Comic> {
			new DeskPanel.Comic { comicGraphicGameObject = MenuRig.Go("Comic0", desk), isUnlocked = true },
			new DeskPanel.Comic { comicGraphicGameObject = MenuRig.Go("Comic1", desk), lockGraphicGameObject = MenuRig.Go("Lock", desk) } };
		d.arrows = new[] { MenuRig.Go("ArrowHandbook", desk), MenuRig.Go("ArrowComics", desk) };
		foreach (GameObject arrow in d.arrows) Label(arrow, "Text");
		(d.tipTitle, d.tipText, d.handbookCoverText1, d.handbookCoverText2, d.handbookCoverSubtitleUpper, d.handbookCoverSubtitleLower) =
			(Label(desk, "TipTitle"), Label(desk, "Tip"), Label(desk, "Cover1"), Label(desk, "Cover2"), Label(desk, "Sub1"), Label(desk, "Sub2"));
		d.numberOfTips = 3;
		d.handbookVisibility = desk.AddComponent<CanvasGroup>();
		MenuRig.Go("Comics", desk).AddComponent<Button>();
		MenuRig.Go("HandBook", desk).AddComponent<Button>();

		HandbookPanel handbook = MenuRig.Go("Handbook", r.ui, false).AddComponent<HandbookPanel>();
		handbook.anim = handbook.gameObject.AddComponent<Animator>();
		handbook.firstSkillButton = Button(handbook.gameObject, "Skill");

		PlayGamePanel play = MenuRig.Go("PlayGame", r.ui, false).AddComponent<PlayGamePanel>();
		play.anim = play.gameObject.AddComponent<Animator>();
		play.mainMenu = r.menu;
		play.deskPanel = d;
		play.storyTexts = new List<Text> { Label(play.gameObject, "Story0") };
		play.comicBookAppearances = new List<ChooseAppearance>();
	}

	void Start(System.Action<MenuRig> extra = null, string first = "MainMenu")
	{
		const string room = "W00_Room_01_02_01";
		StandIn.RegisterScene(room, () => Scenes.BuildRoom(room));
		rig = MenuRig.Start(r => { Desk(r); extra?.Invoke(r); MenuRig.Go("Shop", r.ui, false).AddComponent<ShopUI>(); }, first);
		if (first != "MainMenu") { StandIn.RunFrames(10); return; }
		Panel<ShareInfoPopUP>().ClickShareStatsButton((int)GameData.StatsSharingFlag.NotSharing);
		StandIn.RunFrames(1);
	}

	static void Press(string button)
	{
		Input.SetButton(button, true);
		StandIn.RunFrames(1);
		Input.SetButton(button, false);
	}

	// Play → intro (Submit skips to its end) → desk → Submit on the unlocked comic → play-game
	// panel → Continue starts a new game in that comic's world.
	[Fact]
	public void ComicPickedOnTheDeskStartsANewGame()
	{
		Start();
		rig.mainPanel.PlayButton();
		IntroPanel intro = Panel<IntroPanel>();
		intro.animator.Play("Start");
		Press("Submit");
		StandIn.RunFrames(70);
		Assert.False(intro.gameObject.activeSelf);
		DeskPanel desk = Panel<DeskPanel>();
		Assert.True(desk.gameObject.activeSelf);
		Assert.Equal(MainMenu.Panel.Desk, rig.menu.actualPanel);

		Press("Submit");
		StandIn.RunFrames(1);
		PlayGamePanel play = Panel<PlayGamePanel>();
		Assert.True(play.gameObject.activeSelf);
		Assert.Equal(0, play.comicNumber);
		play.anim.Play("Start");
		rig.buttons.RightButtons[0].GetComponent<Button>().onClick.Invoke();
		StandIn.RunFrames(80);
		Assert.True(World.FindInstance().isTutorial);
		Assert.False(rig.menu.gameObject.activeSelf);
		Assert.False(play.gameObject.activeSelf);
		Assert.Equal(1f, Time.timeScale);
	}

	// A locked comic swapped in (MenuAdditionalAction) is not started by Submit.
	[Fact]
	public void LockedComicDoesNotStart()
	{
		Start();
		rig.menu.GoToPanel(MainMenu.Panel.Desk);
		Press("MenuAdditionalAction");
		DeskPanel desk = Panel<DeskPanel>();
		Assert.True(desk.comicsList[1].comicGraphicGameObject.activeSelf);
		Assert.False(desk.comicsList[0].comicGraphicGameObject.activeSelf);
		Press("Submit");
		StandIn.RunFrames(2);
		Assert.Equal(DeskPanel.ActivePage.Comics, desk.activePage);
		Assert.False(Panel<PlayGamePanel>().gameObject.activeSelf);
	}

	// Left on the desk turns to the handbook page; Submit opens it over the hidden desk, and the
	// handbook's own button selects its first skill.
	[Fact]
	public void HandbookOpensFromTheDesk()
	{
		Start();
		rig.menu.GoToPanel(MainMenu.Panel.Desk);
		DeskPanel desk = Panel<DeskPanel>();
		Input.SetAxis("HorizontalMenu", -1f);
		StandIn.RunFrames(1);
		Input.SetAxis("HorizontalMenu", 0f);
		Assert.Equal(DeskPanel.ActivePage.Handbook, desk.activePage);
		Press("Submit");
		Assert.True(Panel<HandbookPanel>().gameObject.activeSelf);
		Assert.False(desk.isOnTop);
		Assert.Equal(0f, desk.handbookVisibility.alpha);

		Panel<HandbookPanel>().gameObject.SetActive(false);
		desk.GoToHandbook();
		Assert.Same(Panel<HandbookPanel>().firstSkillButton, MyControllerManager.Get.GetComponent<EventSystem>().currentSelectedGameObject);
	}

	// Credits open from the main panel with their texts; the Back side button returns.
	[Fact]
	public void CreditsShowAndBackReturnsToTheMainPanel()
	{
		CreditsPanel credits = null;
		Start(r => {
			credits = MenuRig.Go("Credits", r.menu.gameObject, false).AddComponent<CreditsPanel>();
			credits.mainMenu = r.menu;
			GameObject c = credits.gameObject;
			(credits.title, credits.text1, credits.textMusic, credits.textSound, credits.musicText) =
				(Label(c, "Title"), Label(c, "Team"), Label(c, "Music"), Label(c, "Sound"), Label(c, "MusicText"));
		});
		rig.mainPanel.CreditsButton();
		Assert.True(credits.gameObject.activeSelf);
		Assert.Equal("Credits", credits.title.text);
		Assert.Equal("Made by the team", credits.text1.text);
		rig.buttons.LeftButtons[0].GetComponent<Button>().onClick.Invoke();
		Assert.False(credits.gameObject.activeSelf);
		Assert.True(rig.mainPanel.gameObject.activeSelf);
	}

	// The attract screen shows its prompt; any key goes to the main panel and hides it.
	[Fact]
	public void AnyKeyLeavesTheAttractScreen()
	{
		AttractMode attract = null;
		Start(r => {
			attract = r.menu.attractMode.AddComponent<AttractMode>();
			attract.pressKeyText = Label(r.menu.attractMode, "Press");
		});
		rig.menu.GoToPanel(MainMenu.Panel.AttractMode);
		StandIn.RunFrames(2);
		Assert.True(attract.gameObject.activeSelf);
		Assert.Equal("Press any key", attract.pressKeyText.text);
		Input.SetKey(KeyCode.Space, true);
		StandIn.RunFrames(1);
		Assert.False(attract.gameObject.activeSelf);
		Assert.Equal(MainMenu.Panel.Main, rig.menu.actualPanel);
	}

	// The save choice: Select after the developed hero presets the skill levels; the clean start
	// keeps them; both go to the main panel.
	[Theory]
	[InlineData(1, true)]
	[InlineData(2, false)]
	public void SaveChoiceSetsDefaultSkillsOnlyForTheDevelopedHero(int choice, bool preset)
	{
		PlayerSaveInfoPopUP popup = null;
		Start(r => {
			popup = MenuRig.Go("SaveInfo", r.ui, false).AddComponent<PlayerSaveInfoPopUP>();
			popup.mainMenu = r.menu;
			popup.buttons = r.buttons;
			GameObject p = popup.gameObject;
			(popup.welcomeMsgTop, popup.welcomeMsgBottom, popup.questionMsg, popup.developedCharacter, popup.cleanCharacter) =
				(Label(p, "Top"), Label(p, "Bottom"), Label(p, "Question"), Label(p, "Developed"), Label(p, "Clean"));
		});
		Data.BuildVersion.isExpoBuild = true;
		rig.mainPanel.gameObject.SetActive(false);
		popup.gameObject.SetActive(true);
		Assert.Equal("Keep your developed hero or start clean?", popup.questionMsg.text);
		popup.OnSelectChosenButton(choice);
		rig.buttons.RightButtons[0].GetComponent<Button>().onClick.Invoke();

		Assert.False(popup.gameObject.activeSelf);
		Assert.True(rig.mainPanel.gameObject.activeSelf);
		int[] slots = { 0, 1, 2, 4, 5, 7, 11, 12, 13, 27, 33 };
		int[] values = { 4, 5, 4, 3, 2, 3, 2, 2, 1, 1, 2 };
		Assert.Equal(preset ? values : new int[slots.Length], slots.Select(i => (int)Data.playerParameters[i].value).ToArray());
	}

	// A menu row with left/right: only the selected row reacts, once per push of the axis.
	[Fact]
	public void LeftRightRowFiresOncePerPushWhileSelected()
	{
		Start();
		GameObject row = Button(rig.ui, "Row");
		LeftRightButtonInput input = row.AddComponent<LeftRightButtonInput>();
		int left = 0, right = 0;
		(input.onPressLeft, input.onPressRight) = (new UnityEngine.Events.UnityEvent(), new UnityEngine.Events.UnityEvent());
		input.onPressLeft.AddListener(() => left++);
		input.onPressRight.AddListener(() => right++);
		EventSystem events = MyControllerManager.Get.GetComponent<EventSystem>();
		Input.SetAxis("HorizontalMenu", -1f);
		StandIn.RunFrames(2);
		Assert.Equal(0, left);
		Input.SetAxis("HorizontalMenu", 0f);
		events.SetSelectedGameObject(row);
		StandIn.RunFrames(1);
		Input.SetAxis("HorizontalMenu", -1f);
		StandIn.RunFrames(3);
		Input.SetAxis("HorizontalMenu", 0f);
		StandIn.RunFrames(1);
		Input.SetAxis("HorizontalMenu", 1f);
		StandIn.RunFrames(1);
		Assert.Equal((1, 1), (left, right));
	}

	// After the last page of world 2 the end comic pages go by with Submit once each animation is
	// nearly over, then back to the main menu, unpaused.
	[Fact]
	public void EndOfWorldComicReturnsToTheMainMenu()
	{
		EndWorldPanel end = null;
		Start(r => {
			r.ui.GetComponentInChildren<InGameUI>(true).legendsGui = MenuRig.Go("Legends", r.ui);
			end = MenuRig.Go("EndWorld", r.ui, false).AddComponent<EndWorldPanel>();
			end.animator = end.gameObject.AddComponent<Animator>();
			end.animator.updateMode = AnimatorUpdateMode.UnscaledTime;
			end.buttons = r.buttons;
			end.endingStoryTexts = new List<Text> { Label(end.gameObject, "Ending0") };
			end.newComicStoryTexts = new List<Text>();
			ChooseAppearance Look(string name) {
				ChooseAppearance look = MenuRig.Go(name, end.gameObject).AddComponent<ChooseAppearance>();
				look.gameObject.AddComponent<Image>();
				look.isImage = true;
				look.sprites = Enumerable.Range(0, 12).Select(_ => Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero)).ToList();
				return look;
			}
			(end.bossAppearance, end.theEndAppearance, end.enemyPanelAppearance) = (Look("Boss"), Look("TheEnd"), Look("Enemy"));
		});
		World.FindInstance().worldIndex = 1;
		EndWorldPanel.bossNumber = 2;
		end.gameObject.SetActive(true);
		Assert.Equal(0f, Time.timeScale);
		Assert.InRange(end.enemyPanelAppearance.chosenAppearance, 6, 8);
		Press("Submit");
		Assert.Equal(EndWorldPanel.ActivePage.ComicCover, end.activePage);
		end.animator.Play("NextComic");
		Press("Submit");
		Assert.Equal(EndWorldPanel.ActivePage.ComicCover, end.activePage);
		StandIn.RunFrames(60);
		Press("Submit");
		end.animator.Play("NextComic02");
		StandIn.RunFrames(60);
		Press("Submit");
		Assert.Equal(EndWorldPanel.ActivePage.Hidden, end.activePage);
		end.animator.Play("Hidden");
		StandIn.RunFrames(2);
		Assert.False(end.gameObject.activeSelf);
		Assert.Equal(1f, Time.timeScale);
		Assert.Equal("MainMenu", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
		Assert.Equal(MainMenu.Panel.Main, rig.menu.actualPanel);
	}

	// A camera area (entered through the room's trigger) holds the camera at its point (static
	// type 1) or inside its narrow bounds (type 0); leaving it lets the camera follow the player.
	[Theory]
	[InlineData(0)]
	[InlineData(1)]
	public void CameraAreaHoldsTheCameraUntilLeft(int type)
	{
		Start(null, "CommonElements");
		CameraController controller = Camera.main.GetComponent<CameraController>();
		controller.Smoothing = new Vector2(4f, 4f);
		GameOptions.FindInstance().isUsingPad = true;
		Data.sessionData.player.transform.position = new Vector3(17.5f, 2f, 0f);
		GameObject area = new GameObject("CameraArea");
		area.transform.position = new Vector3(12f, 6.2f, 0f);
		CameraInArea inArea = area.AddComponent<CameraInArea>();
		inArea.type = type;
		inArea.cameraPosition = area.transform;
		inArea.areaCamera = area.AddComponent<BoxCollider2D>();
		inArea.areaCamera.size = new Vector2(10f, 10f);
		inArea.cameraAll = GameObject.Find("CameraBorders").GetComponent<BoxCollider2D>();
		inArea.StartCameraInArea();
		StandIn.RunFrames(240);
		Assert.Equal(12f, Camera.main.transform.position.x, 1);
		inArea.EndCameraInArea();
		StandIn.RunFrames(240);
		Assert.Equal(17.5f, Camera.main.transform.position.x, 1);
	}

	// An explosion's ScreenShaking shakes the camera and the HUD once, after its delay.
	[Fact]
	public void ScreenShakesOnceAfterTheDelay()
	{
		Start(null, "CommonElements");
		CameraShake shake = Camera.main.GetComponent<CameraShake>();
		GameObject blast = new GameObject("Blast");
		blast.transform.position = Data.sessionData.player.transform.position + new Vector3(12f, 0f, 0f);
		blast.AddComponent<ScreenShaking>();
		StandIn.RunFrames(30);
		Assert.False(shake.Shaking);
		StandIn.RunFrames(8);
		Assert.True(shake.Shaking);
		Assert.True(GameMaster.gm.inGameUi.GetComponent<CameraShake>().Shaking);
	}

	// On a pad the arm points where the stick aims (right here), for either facing.
	[Theory]
	[InlineData(1f, 180f)]
	[InlineData(-1f, 0f)]
	public void ArmFollowsThePadAim(float facing, float angle)
	{
		Start(null, "CommonElements");
		GameOptions.FindInstance().isUsingPad = true;
		GameObject shoulder = MenuRig.Go("Shoulder", Data.sessionData.player.gameObject);
		shoulder.transform.localScale = new Vector3(facing, 1f, 1f);
		ArmRotation arm = MenuRig.Go("Arm", shoulder).AddComponent<ArmRotation>();
		Input.SetAxis("AimX", 1f);
		StandIn.RunFrames(60);
		Assert.Equal(0f, Mathf.DeltaAngle(angle, arm.transform.rotation.eulerAngles.z), 1);
	}

	// The laser sight stretches to the first wall along the aim, or 400 units with none.
	[Theory]
	[InlineData(true, 9.5f)]
	[InlineData(false, 400f)]
	public void LaserSightStopsAtTheWall(bool wall, float length)
	{
		Start(null, "CommonElements");
		PlayerWeaponController weapon = Data.sessionData.player.GetComponent<PlayerWeaponController>();
		weapon.laserSightEnd = new GameObject("LaserEnd").transform;
		weapon.firearm.firePoint = weapon.firePoint;
		Vector3 fire = weapon.firearm.firePoint.position;
		GameObject holder = MenuRig.Go("Holder", MenuRig.Go("Sight", Data.sessionData.player.gameObject));
		holder.transform.position = fire;
		GameObject laser = MenuRig.Go("Laser", holder);
		laser.AddComponent<SpriteRenderer>();
		laser.AddComponent<LaserSight>();
		if (wall)
		{
			GameObject block = new GameObject("Wall");
			block.transform.position = fire + new Vector3(10f, 0f, 0f);
			block.AddComponent<BoxCollider2D>().size = new Vector2(1f, 1f);
		}
		StandIn.RunFrames(2);
		Assert.Equal(length, laser.transform.localScale.x, 2);
	}
}
