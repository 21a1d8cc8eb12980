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

	void Start(System.Action<MenuRig> extra = null)
	{
		const string room = "W00_Room_01_02_01";
		StandIn.RegisterScene(room, () => Scenes.BuildRoom(room));
		rig = MenuRig.Start(r => { Desk(r); extra?.Invoke(r); MenuRig.Go("Shop", r.ui, false).AddComponent<ShopUI>(); });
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
		Assert.Same(Panel<HandbookPanel>().firstSkillButton, EventSystem.current.currentSelectedGameObject);
	}
}
