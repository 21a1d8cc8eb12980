/*
 * Tests that start the menu or a room through StandInTest's helpers, drive it with simulated
 * buttons, axes, clicks and frame runs, then assert on panels, camera, player and room pieces.
 * Objects built here are often created inactive and switched on only after their fields are set,
 * so their start-up code sees the finished setup. Dispose checks AssertNoErrors after every test,
 * so each test also fails on the errors it checks for, not only on its own asserts.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// Menu panels, HUD pieces and level looks beyond InterfaceTests and LooksTests.
public class InterfaceMoreTests : StandInTest
{
	public override void Dispose() { try { AssertNoErrors(); } finally { base.Dispose(); } }
	/// <summary>
	/// Looked up on each use rather than stored, so a test that changes scene still reaches
	/// whatever instance FindInstance returns then.
	/// </summary>
	GameData Data => GameData.FindInstance();
	static MainMenu Menu => Ui<MainMenu>();
	/// <summary>
	/// Parenting comes before SetActive, and with active false any component added afterwards waits
	/// for activation before its Awake and OnEnable run.
	/// </summary>
	static GameObject Go(string name, GameObject parent = null, bool active = true)
	{
		GameObject go = new GameObject(name);
		// worldPositionStays false keeps the local transform at zero, so a child sits on its
		// parent's position.
		if (parent != null) go.transform.SetParent(parent.transform, false);
		go.SetActive(active);
		return go;
	}
	/// <summary>
	/// One new named object holding a single component T; parent and active follow Go's rules.
	/// </summary>
	static T Add<T>(string name, GameObject parent = null, bool active = true) where T : Component => Go(name, parent, active).AddComponent<T>();
	/// <summary>
	/// Each sprite gets its own 1x1 texture, so the sprites are distinct objects and asserts can
	/// tell by reference which index was picked.
	/// </summary>
	static List<Sprite> Sprites(int n) => Enumerable.Range(0, n).Select(_ => Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero)).ToList();
	/// <summary>
	/// The EventSystem whose currentSelectedGameObject the tests set and compare against.
	/// </summary>
	static EventSystem Events => MyControllerManager.Get.GetComponent<EventSystem>();

	// Play → intro (Submit skips it, Submit again ends it) → desk → Submit on a comic → Cancel back to the
	// desk → Submit on it again → Submit starts the game.
	[Fact]
	public void ComicPickedOnTheDeskStartsANewGame()
	{
		StartMenu();
		var (desk, play) = (Desk<DeskPanel>(), Ui<PlayGamePanel>());
		Assert.True(desk.gameObject.activeSelf && !Ui<IntroPanel>().gameObject.activeSelf);
		Press("Submit");
		Press("Cancel");
		StandIn.RunFrames(70);
		// After 70 frames the play panel must be closed and the desk back on top before the two
		// Submits that pick the comic and start.
		Assert.Equal((false, true), (play.gameObject.activeSelf, desk.isOnTop));
		Press("Submit");
		Press("Submit");
		StandIn.RunFrames(80);
		// The tuple puts four outcomes in one assert; a time scale of 1 means the game is no
		// longer paused after the start.
		Assert.Equal((true, false, false, 1f), (World.FindInstance().isTutorial, Menu.gameObject.activeSelf, play.gameObject.activeSelf, Time.timeScale));
	}

	// The desk left (its arrows hidden) and opened again shows its arrow labels.
	[Fact]
	public void DeskOpensAgain()
	{
		StartMenu();
		var desk = Desk<DeskPanel>();
		Press("Cancel");
		Assert.False(desk.gameObject.activeSelf);
		// The same desk instance is checked after reopening; GetComponentInChildren(true) also
		// searches inactive children, so the label is read even where its arrow is hidden.
		Desk<DeskPanel>();
		Assert.Equal("Upgrade hero", desk.arrows[0].GetComponentInChildren<Text>(true).text);
	}

	// Submit opens the desk's handbook; the desk's buttons turn it to its loadout, then its skills, whose tab
	// turns to the skill page and selects its first skill, which shows its description. Cancel returns to the desk.
	[Fact]
	public void HandbookPagesTurnAndCancelReturnsToTheDesk()
	{
		StartMenu();
		var (desk, upgrade) = (Desk<DeskPanel>(), Ui<UpgradeHeroUI>());
		PushMenu(-1f);
		Press("Submit");
		Assert.True(upgrade.gameObject.activeInHierarchy);
		ClickOn(desk, "Loadout");
		Assert.Equal((true, false), (Ui<LoadoutPanel>().gameObject.activeInHierarchy, upgrade.gameObject.activeInHierarchy));
		ClickOn(desk, "HandBook");
		ClickOn(upgrade, "Tab_Basic");
		Assert.Equal(("Basic skills", "Reload speed", false), (upgrade.pageName.text, upgrade.skillName.text, Ui<LoadoutPanel>().gameObject.activeInHierarchy));
		// The first child of the first skill page must be the selected object once the basic tab
		// is clicked.
		Assert.Same(upgrade.skillPages[0].transform.GetChild(0).gameObject, Events.currentSelectedGameObject);
		Press("Cancel");
		Assert.Equal((false, true, true), (Ui<HandbookPanel>().gameObject.activeSelf, desk.gameObject.activeSelf, desk.isOnTop));
	}

	// Credits, attract screen (an expo build's main panel opens it), developed-hero save choice, the options' left/right rows.
	[Fact]
	public void SmallMenuPanelsWork()
	{
		StartMenu();
		AttractMode attract = Menu.attractMode.GetComponent<AttractMode>();
		PlayerSaveInfoPopUP popup = Ui<PlayerSaveInfoPopUP>();
		CreditsPanel credits = Ui<CreditsPanel>();
		ClickOn(Ui<MainPanel>(), "Credits");
		Assert.Equal("Made by the team", credits.text1.text);
		// The first left button is the one that closes the credits and brings back the main panel.
		Click(Menu.buttons.LeftButtons[0]);
		Assert.True(Ui<MainPanel>().gameObject.activeSelf && !credits.gameObject.activeSelf);

		Data.BuildVersion.isExpoBuild = true;
		StandIn.RunFrames(2);
		// Two frames right after the expo flag leave the attract screen hidden; it shows only
		// after the next RunFrames call with 16f.
		Assert.False(attract.gameObject.activeInHierarchy);
		StandIn.RunFrames(2, 16f);
		Assert.Equal("Press any key", attract.pressKeyText.text);
		// Space stands for any key here: one frame with it held closes the attract screen and
		// leaves the menu on Main.
		Input.SetKey(KeyCode.Space, true);
		StandIn.RunFrames(1);
		Assert.Equal((false, MainMenu.Panel.Main), (attract.gameObject.activeSelf, Menu.actualPanel));

		// Nothing in the game opens the expo's hero question: it is shown as its scene would show it.
		popup.gameObject.SetActive(true);
		ClickOn(popup, "DevelopedCharacter");
		Assert.False(popup.gameObject.activeSelf);
		// The developed character sets eleven parameters, compared pairwise by position: parameter
		// 0 becomes 4, parameter 13 becomes 1, parameter 33 becomes 2; values are cast to int
		// before comparing.
		Assert.Equal(new[] { 4, 5, 4, 3, 2, 3, 2, 2, 1, 1, 2 }, new[] { 0, 1, 2, 4, 5, 7, 11, 12, 13, 27, 33 }.Select(i => (int)Data.playerParameters[i].value));

		// The options open on the resolution row: left once though held, right; then only the selected row answers.
		ClickOn(Ui<MainPanel>(), "Options");
		// Each value is one frame: -1 held over two frames counts as one step left, 0 releases, 1
		// steps right, 9 switches the selected row, then 1 steps the crosshair row. The expected
		// end is width 1280 and Crosshair_02.
		foreach (float axis in new[] { -1f, -1f, 0f, 1f, 0f, 9f, 1f, 0f })
		{
			// 9 is a marker for this loop and never reaches the axis: it selects the crosshair
			// button's parent so the next push goes to that row.
			if (axis == 9f) Events.SetSelectedGameObject(Ui<OptionsPanel>().crosshairTypeButtonText.transform.parent.gameObject);
			else Input.SetAxis("HorizontalMenu", axis);
			StandIn.RunFrames(1);
		}
		Assert.Equal((1280, Crosshair.CrosshairType.Crosshair_02), (Screen.width, Data.sessionData.player.crosshair.crosshairType));
	}

	// End of a world: Submit turns each comic page once its animation is nearly over, then the next
	// world begins after world 1 and the main menu opens after world 2.
	[Theory]
	[InlineData(0)]
	[InlineData(1)]
	public void EndOfWorldComicGoesOn(int worldIndex)
	{
		StartRoom();
		EndWorldPanel end = Ui<EndWorldPanel>();
		// Set before activation so the panel's setup sees the world being ended.
		World.FindInstance().worldIndex = worldIndex;
		end.gameObject.SetActive(true);
		// The appearance range shifts by three per world: world 0 gives 3..5, world 1 gives 6..8.
		Assert.InRange(end.enemyPanelAppearance.chosenAppearance, 3 * worldIndex + 3, 3 * worldIndex + 5);
		Press("Submit");
		// Per page: Submit, the page must not be hidden, 60 frames let its animation near its end,
		// and a second Submit turns it.
		for (int page = 0; page < 2; page++)
		{
			Press("Submit");
			Assert.NotEqual(EndWorldPanel.ActivePage.Hidden, end.activePage);
			StandIn.RunFrames(60);
			Press("Submit");
		}
		StandIn.RunFrames(70);
		// The world index ends at 1 from either start, while the main menu is active only when
		// world 1 (index 1) was the one ended.
		Assert.Equal((false, 1f, 1, worldIndex == 1), (end.gameObject.activeSelf, Time.timeScale, World.FindInstance().worldIndex, Menu.gameObject.activeSelf));
	}

	// In a room: a static camera area, an explosion's shake, the arm on pad aim, the laser sight.
	[Fact]
	public void CameraAreaShakingArmAndLaserSight()
	{
		StartRoom(15);
		GameOptions.FindInstance().isUsingPad = true;
		var player = Data.sessionData.player;
		player.transform.position = new Vector3(17.5f, 2f, 0f);
		var area = Go("CameraArea").AddComponent<CameraInArea>();
		(area.type, area.cameraPosition) = (1, area.transform);
		area.transform.position = new Vector3(12f, 6.2f, 0f);
		area.StartCameraInArea();
		StandIn.RunFrames(240);
		Assert.Equal(12f, Camera.main.transform.position.x, 1);
		area.EndCameraInArea();
		StandIn.RunFrames(240);
		Assert.Equal(17.5f, Camera.main.transform.position.x, 1);

		var shake = Camera.main.GetComponent<CameraShake>();
		// The blast is 12 units from the player; shaking must not have begun after 30 frames but
		// must be on by 38, on the main camera and on the in-game UI.
		Go("Blast").AddComponent<ScreenShaking>().transform.position = player.transform.position + new Vector3(12f, 0f, 0f);
		StandIn.RunFrames(30);
		Assert.False(shake.Shaking);
		StandIn.RunFrames(8);
		Assert.True(shake.Shaking && GameMaster.gm.inGameUi.GetComponent<CameraShake>().Shaking);

		var arm = player.GetComponentInChildren<ArmRotation>();
		Input.SetAxis("AimX", 1f);
		Input.SetAxis("AimY", -1f);
		StandIn.RunFrames(60);
		// DeltaAngle compares modulo 360, so any z rotation equivalent to 45 degrees passes within
		// one decimal place.
		Assert.Equal(0f, Mathf.DeltaAngle(45f, arm.transform.rotation.eulerAngles.z), 1);

		// Aim is levelled and given 30 frames so the laser points straight along x at the wall.
		Input.SetAxis("AimY", 0f);
		StandIn.RunFrames(30);
		var holder = Go("Holder", Go("Sight", player.gameObject));
		holder.transform.position = player.GetComponent<PlayerWeaponController>().firePoint.position;
		var laser = Add<SpriteRenderer>("Laser", holder).gameObject.AddComponent<LaserSight>();
		// A default box collider is 1 unit wide; placed 10 units right of the fire point, its near
		// face is 10 - 0.5 = 9.5 away, the laser length expected.
		Go("Wall").AddComponent<BoxCollider2D>().transform.position = player.GetComponent<PlayerWeaponController>().firePoint.position + new Vector3(10f, 0f, 0f);
		StandIn.RunFrames(2);
		Assert.Equal(9.5f, laser.transform.localScale.x, 2);
	}

	/// <summary>
	/// Starts a room and returns its world for the looks tests.
	/// </summary>
	World Looks()
	{
		StartRoom();
		return World.FindInstance();
	}

	// Room pieces take the page's colours and skins when they start.
	[Fact]
	public void RoomPiecesTakeThePageColoursAndSkins()
	{
		var world = Looks();
		// Sub index 1 is set before the room is activated, so its pieces pick page 1's colour, the
		// second sky sprite and the second terrain material.
		world.worldSubIndex = 1;
		Color page1 = ColorManager.cm.GetValidColor("Background", 1);
		var room = Go("Room", null, false);
		ChooseColor[] colors = { Add<SpriteRenderer>("Leaf", room).gameObject.AddComponent<ChooseColor>(), Add<ParticleSystem>("Dust", room).gameObject.AddComponent<ChooseParticleColor>() };
		foreach (ChooseColor c in colors) (c.isWorldColorable, c.colorName) = (true, "Background");
		var sky = Add<SpriteRenderer>("Sky", room);
		var skies = sky.gameObject.AddComponent<ChooseWorldAppearance>().sprites = Sprites(2);
		var ground = Add<Ferr2D_Path>("Ground", room).gameObject.AddComponent<Ferr2DT_PathTerrain>();
		var materials = ground.gameObject.AddComponent<ChooseFerr2dWorldAppearance>().terrainMaterials = new[] { 0, 1 }.Select(n => Go("Mat").AddComponent<Ferr2DT_TerrainMaterial>()).ToList();
		var replacements = Add<LevelColorReplacements>("Replacements", room);

		room.SetActive(true);
		StandIn.RunFrames(1);
		// startColor is a MinMaxGradient, cast to Color so both renderers compare against the same
		// page colour.
		Assert.Equal((page1, page1), (colors[0].GetComponent<SpriteRenderer>().color, (Color)colors[1].GetComponent<ParticleSystem>().startColor));
		Assert.True(skies[1] == sky.sprite && materials[1] == ground.TerrainMaterial && replacements == world.levelColorReplacements);
	}

	// Per-room choices, kept in the object's status or by name in the level (Level.ProcessBlockades).
	[Fact]
	public void PerRoomChoicesAreKept()
	{
		var world = Looks();
		// on is 0 or 1: enabledOdds on and disabledOdds 1 - on make the piece's own roll always
		// off or always on.
		PersistentObject Piece(int on) {
			var go = Go("Piece");
			go.AddComponent<Animator>().SetInteger("Variant", 0);
			go.AddComponent<ChooseAnimation>().maxValue = 3;
			(go.AddComponent<ChooseEnabled>().enabledOdds, go.GetComponent<ChooseEnabled>().disabledOdds) = (on, 1 - on);
			return go.AddComponent<PersistentObject>();
		}
		var first = Piece(0);
		// A chosenEnabled of -1 in the status switches the piece off at once, before any frame
		// runs.
		first.ApplyStatus(new PersistentObject.Status { chosenEnabled = -1 });
		Assert.False(first.gameObject.activeSelf);
		first.gameObject.SetActive(true);
		StandIn.RunFrames(1);
		var status = first.GetStatus();
		Assert.InRange(status.chosenAppearance, 1, 3);
		var again = Piece(1);
		// Piece(1) would roll enabled, but the applied status keeps it off and carries over the
		// first piece's appearance, 1..3 from maxValue 3.
		again.ApplyStatus(status);
		Assert.Equal((false, status.chosenAppearance), (again.gameObject.activeSelf, again.GetStatus().chosenAppearance));

		var entrance = Go("Entrance").AddComponent<ChooseGeometrySimple>();
		GameObject door = Go("Door"), gap = Go("Gap");
		(entrance.removedVerts, entrance.testClosed, entrance.DisableIfActive, entrance.DisableIfInactive) = (new List<int> { 1 }, true, new List<GameObject> { door }, new List<GameObject> { gap });
		var variant = Go("Variant").AddComponent<ChooseGeometryVariant>();
		variant.variantsVertices = new List<ListWrapper> { new ListWrapper { list = new List<int> { 2 } }, new ListWrapper { list = new List<int> { 3 } } };
		(variant.variants, variant.testVariant) = (new List<GameObject> { Go("V0"), Go("V1") }, 1);
		// Two visits: the first with a closed entrance and variant 1, the second open with variant
		// 0. The level keeps the first visit's choices, so both visits add 3 then 1 and the door
		// and V1 stay active.
		for (int visit = 0; visit < 2; visit++)
		{
			variant.Apply();
			entrance.Apply();
			(entrance.testClosed, variant.testVariant) = (false, 0);
		}
		Assert.Equal(new[] { 3, 1, 3, 1 }, world.currentLevel.removedEntranceVerts);
		Assert.Equal(new[] { true, false, false, true }, new[] { door, gap }.Concat(variant.variants).Select(v => v.activeSelf));
	}

	// Hit effects: player blood debris (doubled for 7..14 damage), a spawned word, a prop's blood.
	[Fact]
	public void HitEffectsAppear()
	{
		Looks();
		var player = Data.sessionData.player;
		GameOptions.FindInstance().toogleHitNumber = false;
		// With hit numbers off, 7 damage from a saw must spawn twice bloodDebrisOnHit player blood
		// bodies.
		player.DamagePlayer(7, Vector3.zero, new DamageInfo { source = DamageSource.Saw });
		Assert.Equal(2 * player.GetComponent<CreateDebrisOnDestroy>().bloodDebrisOnHit, Object.FindObjectsOfType<Rigidbody2D>().Count(b => b.name.StartsWith("PlayerBlood")));

		var generator = Go("Hit").AddComponent<OnomatopoeiaGenerator>();
		generator.transform.position = new Vector3(3f, 4f, 0f);
		generator.OnomaList = new List<ParticleSystem> { StandIn.NewPrefab("Bam").AddComponent<ParticleSystem>() };

		// Created inactive at half health (50 of 100), so the prop registering on it reads that
		// state when it starts.
		var body = Add<DamageableObjectEnemy>("Body", null, false);
		(body.Health, body.initialHealth) = (50, 100);
		var prop = Go("Prop", null, false);
		var renderer = prop.AddComponent<SpriteRenderer>();
		prop.AddComponent<ChooseAppearance>().chosenAppearance = 1;
		var blood = prop.AddComponent<AddBloodOnDamage>();
		(blood.damageableObject, blood.damagedSprites) = (body, Sprites(2));
		prop.SetActive(true);
		StandIn.RunFrames(1);
		Assert.Equal(generator.transform.position, Object.FindObjectsOfType<ParticleSystem>().Single(p => p.name == "Bam(Clone)").transform.position);
		Assert.True(renderer.enabled && renderer.sprite == blood.damagedSprites[1]);
		// The prop must be registered among the body's damage listeners after its first frame.
		Assert.Contains(blood, body.RegisteredIOnDamages);
	}
}
