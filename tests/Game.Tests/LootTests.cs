using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// Loot packages, shop, skill tree, game over and hero levels, stats and challenges: the player in a
// room (PlayerRig) with the interface panels the UI prefab holds for each job.
public class LootTests : StandInTest
{
	PlayerRig rig;
	GameData Data => rig.gameData;
	Reports reports;

	public override void Dispose()
	{
		reports?.Dispose();
		base.Dispose();
	}

	// The analytics server (GameMaster.analyticsAddress): the decoded reports the game posts.
	sealed class Reports : IDisposable
	{
		readonly HttpListener listener = new HttpListener();
		readonly List<string> posted = new List<string>();
		public readonly string Address;

		public Reports()
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			Address = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
			probe.Stop();
			listener.Prefixes.Add(Address);
			listener.Start();
			Task.Run(() => {
				try {
					while (true) {
						HttpListenerContext c = listener.GetContext();
						using (StreamReader r = new StreamReader(c.Request.InputStream)) lock (posted) posted.Add(WebUtility.UrlDecode(r.ReadToEnd()));
						c.Response.Close();
					}
				} catch (Exception) { }
			});
		}

		public string WaitFor(string eventName)
		{
			for (int i = 0; i < 200; i++) {
				lock (posted) { string found = posted.Find(p => p.Contains("eventname=" + eventName)); if (found != null) return found; }
				Thread.Sleep(25);
			}
			return null;
		}

		public void Dispose() { listener.Close(); }
	}

	void Listen()
	{
		reports = new Reports();
		rig.gm.analyticsAddress = reports.Address;
	}

	static GameObject Go(string name, Transform parent, bool active = true)
	{
		GameObject go = new GameObject(name);
		if (parent != null) go.transform.SetParent(parent, false);
		go.SetActive(active);
		return go;
	}

	static T Add<T>(string name, Transform parent) where T : Component => Go(name, parent).AddComponent<T>();

	// The UI's side buttons (left ones, two right ones): Button, label, key icon with its key text.
	UIButtons SideButtons(int left)
	{
		UIButtons buttons = Add<UIButtons>("SideButtons", rig.uiRoot.transform);
		GameObject Side(string name)
		{
			GameObject button = Go(name, buttons.transform);
			button.AddComponent<Button>();
			Add<Text>("Label", button.transform);
			Add<Text>("Key", Add<Image>("Icon", button.transform).transform);
			return button;
		}
		buttons.LeftButtons = new List<GameObject>();
		for (int i = 0; i < left; i++) buttons.LeftButtons.Add(Side("Left" + i));
		buttons.RightButtons = new List<GameObject> { Side("Right0"), Side("Right1") };
		buttons.possibleImages = buttons.keyboardPossibleImages = new List<Sprite> { null, null, null, null };
		return buttons;
	}

	// The parts of the in-game UI that the package and shop screens fade, and the EventSystem
	// (MyControllerManager) that takes their button focus.
	void ScreenUi(PlayerRig r)
	{
		InGameUI ui = r.ui;
		ui.potionInterfaceGameObjects.Add(Go("Potion", Go("Potions", ui.transform).transform));
		ui.potionInterfaceGameObjects[0].AddComponent<Animator>();
		foreach (GameObject g in new[] { ui.gameObject, ui.potionInterfaceGameObjects[0].transform.parent.gameObject, ui.comboGui, ui.comboBest, ui.comboBreak, ui.legendsGui, ui.bossVictoryGui, ui.bossHealthBar, ui.scoreText.transform.parent.parent.gameObject })
			g.AddComponent<CanvasGroup>();
		GameObject events = Go("EventSystem", null);
		events.AddComponent<EventSystem>();
		events.AddComponent<MyControllerManager>();
	}

	// An item prefab of a wearable type with armour, or of another type with a modifier.
	static GameObject Item(string name, ItemInfo.ItemType type, int ink = 50, ItemInfo.ItemRarity rarity = ItemInfo.ItemRarity.Common, float armor = 3)
	{
		GameObject item = StandIn.NewPrefab(name);
		ItemInfo info = item.AddComponent<ItemInfo>();
		info.nameOfItem = name; info.itemType = type; info.itemRarity = rarity; info.inkValue = ink; info.worldAssignment = 0;
		info.properties = new List<ItemInfo.Property> { new ItemInfo.Property { modifier = type == ItemInfo.ItemType.Other ? Inventory.Modifier.ShopPrice : Inventory.Modifier.Armor, modifierValue = armor } };
		item.AddComponent<InventoryItem>();
		return item;
	}

	// A loot package in the room holding these items, as the package prefab holds them.
	Package NewPackage(params GameObject[] items)
	{
		GameObject go = Go("Package", null, false);
		foreach (string g in new[] { "Graphics", "GoldenGraphics", "ShopGraphics" }) Go(g, go.transform).AddComponent<Animator>();
		Transform canvas = Add<Canvas>("Canvas", go.transform).transform;
		Add<Image>("Bgr", canvas); Add<Text>("Text", canvas);
		go.AddComponent<BoxCollider2D>().isTrigger = true;
		SpawnCollectiblesOnDestroy spawn = go.AddComponent<SpawnCollectiblesOnDestroy>();
		spawn.isPackage = true;
		spawn.spawnedCollectible = StandIn.NewPrefab("Ink");
		spawn.spawnedCollectible.AddComponent<Rigidbody2D>(); spawn.spawnedCollectible.AddComponent<CircleCollider2D>(); spawn.spawnedCollectible.AddComponent<Collectible>();
		Package package = go.AddComponent<Package>();
		package.packageOpenSound = Add<SoundTrigger>("Sound", go.transform);
		package.packageOpenSound.effects.Add(AudioClip.Create("open", 100, 1, 1000, false));
		package.storedItemsByType.Add(new ListGameObjectWrapper { list = new List<GameObject>(items) });
		go.SetActive(true);
		return package;
	}

	static ItemIcon Icon(string name, Transform parent)
	{
		GameObject go = Go(name, parent);
		go.AddComponent<Button>();
		ItemIcon icon = go.AddComponent<ItemIcon>();
		icon.itemPicture = go.AddComponent<Image>();
		icon.icons = new[] { Add<Image>("Mod1", go.transform), Add<Image>("Mod2", go.transform) };
		icon.itemCount = Add<Text>("Count", go.transform);
		// Each value and arrow sits in a box of its own, which the icon shows or hides.
		Transform Box(string n) => Go(n, go.transform).transform;
		icon.displayedDMGValue = Add<Text>("Dmg", Box("DmgBox")); icon.arrowDMGUp = Go("Up", Box("DmgUp")); icon.arrowDMGDown = Go("Down", Box("DmgDown"));
		icon.displayedArmorValue = Add<Text>("Armor", Box("ArmorBox")); icon.arrowArmorUp = Go("Up", Box("ArmorUp")); icon.arrowArmorDown = Go("Down", Box("ArmorDown"));
		return icon;
	}

	static ItemUI Panel(string name, Transform parent)
	{
		ItemUI panel = Add<ItemUI>(name, parent);
		panel.gameObject.AddComponent<RectTransform>();
		panel.name = Add<Text>("Name", panel.transform);
		panel.pNamePrefab = StandIn.NewPrefab("PName"); panel.pNamePrefab.AddComponent<Text>();
		panel.pValuePrefab = StandIn.NewPrefab("PValue"); panel.pValuePrefab.AddComponent<Text>();
		return panel;
	}

	static GameObject TextButton(string name, Transform parent)
	{
		GameObject button = Go(name, parent);
		button.AddComponent<Button>();
		button.AddComponent<Animator>();
		Add<Text>("Text", button.transform);
		return button;
	}

	// The package screen of the UI prefab: one-item variant, comparison variant, buttons.
	PackageUI PackageScreen()
	{
		Transform root = rig.uiRoot.transform;
		Add<Text>("TitleText", root);
		GameObject screen = Go("PackageUI", root, false);
		Go("Tutorial", screen.transform);
		PackageUI ui = screen.AddComponent<PackageUI>();
		Transform t = screen.transform;
		ui.var1MainBox = Go("Var1Main", t); ui.var1picOfContent = Icon("Pic", ui.var1MainBox.transform);
		ui.var1TxtInfo = Go("Var1Txt", t); Panel("Panel_01", ui.var1TxtInfo.transform);
		ui.originInfo = Go("Origin", t);
		ui.issueNumberOriginText = Add<Text>("Number", ui.originInfo.transform); ui.issueTitleOriginText = Add<Text>("Title", ui.originInfo.transform);
		ui.var2MainBox = Go("Var2Main", t);
		ui.var2picOfContentNew = Icon("New", ui.var2MainBox.transform); ui.var2picOfContentCurrent = Icon("Current", ui.var2MainBox.transform);
		ui.var2TxtInfo = Go("Var2Txt", t); Panel("Panel_01", ui.var2TxtInfo.transform); Panel("Panel_02", ui.var2TxtInfo.transform);
		ui.acceptButton = TextButton("Accept", t); ui.absorbButton = TextButton("Absorb", t); ui.changeButton = TextButton("Change", t);
		ui.foundText = Add<Text>("Found", t);
		screen.SetActive(true);
		return ui;
	}

	// The player walks into the package and presses Use.
	void Open(Package package)
	{
		package.SendMessage("OnTriggerEnter2D", rig.player.GetComponent<Collider2D>());
		Input.SetButton("Use", true);
		StandIn.RunFrames(1);
		Input.SetButton("Use", false);
	}

	void LootRig(Action<PlayerRig> more = null)
	{
		rig = PlayerRig.Build(r => { ScreenUi(r); more?.Invoke(r); });
		StandIn.RunFrames(1);
	}

	List<ItemInfo> Equipped()
	{
		var list = new List<ItemInfo>();
		foreach (InventoryItem item in Data.sessionData.inventory.inventoryItems) list.Add(item.GetComponent<ItemInfo>());
		return list;
	}

	[Fact]
	public void LootPackageOpensAndEquipsItsItem()
	{
		LootRig();
		PackageUI ui = PackageScreen();
		Package package = NewPackage(Item("Helmet", ItemInfo.ItemType.Helmet));
		StandIn.RunFrames(2);
		rig.AssertNoErrors();
		Open(package);
		rig.AssertNoErrors();
		Assert.True(ui.gameObject.activeSelf);
		Assert.Equal(0f, Time.timeScale);
		Assert.Equal("Absorb (20)", ui.absorbButton.GetComponentInChildren<Text>().text);
		StandIn.RunFrames(1);
		Assert.Equal("3", ui.var1picOfContent.displayedArmorValue.text);
		Assert.Equal(1, Data.sessionData.heroStats.statsValues[7]);
		ui.acceptButton.GetComponent<Button>().onClick.AddListener(ui.doAccept);
		ui.acceptButton.GetComponent<Button>().onClick.Invoke();
		Assert.False(ui.gameObject.activeSelf);
		Assert.Equal(1f, Time.timeScale);
		Assert.Contains(Equipped(), i => i.nameOfItem == "Helmet");
		Assert.Equal(3f, Data.sessionData.inventory.modifiers[(int)Inventory.Modifier.Armor]);
		StandIn.RunFrames(60);
		Assert.False(package);
		rig.AssertNoErrors();
	}

	// A gun rolls its damage from its own up to 1.2 times (world 1) and replaces the player's gun.
	[Fact]
	public void LootPackageGunGetsRandomStatsAndReplacesTheGun()
	{
		LootRig(PuppetParts);
		GameObject prefab = rig.player.defaultFirearm[1];
		prefab.GetComponent<ItemInfo>().worldAssignment = 0;
		prefab.GetComponent<Firearm>().damage = 20;
		prefab.GetComponent<Firearm>().reloadTime = 1f;
		Firearm old = rig.player.GetComponent<PlayerWeaponController>().firearm;
		PackageUI ui = PackageScreen();
		Package package = NewPackage(prefab);
		StandIn.RunFrames(2);
		for (int i = 0; i < 5; i++) {
			Firearm rolled = package.ChooseItem().GetComponent<Firearm>();
			Assert.InRange(rolled.damage, 20, 23);
			Assert.InRange(rolled.reloadTime, 1f, 1.2f);
			UnityEngine.Object.Destroy(rolled.gameObject);
		}
		Open(package);
		Firearm gun = package.instantiated.GetComponent<Firearm>();
		ui.doAccept();
		StandIn.RunFrames(1);
		Assert.Same(gun, rig.player.GetComponent<PlayerWeaponController>().firearm);
		Assert.False(old);
		Assert.True(gun.transform.Find("Gun_01").GetComponent<SpriteRenderer>().enabled);
		rig.AssertNoErrors();
	}

	// The item the rule forbids is never rolled; the allowed helmet always is.
	[Theory]
	[InlineData("duplicate")]
	[InlineData("laterWorld")]
	[InlineData("legendary")]
	[InlineData("bossNotBeaten")]
	[InlineData("potionAtFullHealth")]
	[InlineData("repairKitWithoutWear")]
	public void LootPackageNeverRollsAnItemItMayNotGive(string rule)
	{
		LootRig();
		GameObject bad = Item("Bad", ItemInfo.ItemType.Helmet);
		ItemInfo info = bad.GetComponent<ItemInfo>();
		if (rule == "duplicate") Data.sessionData.inventory.inventoryItems.Add(UnityEngine.Object.Instantiate(bad).GetComponent<InventoryItem>());
		if (rule == "laterWorld") info.worldAssignment = 1;
		if (rule == "legendary") info.itemRarity = ItemInfo.ItemRarity.Legendary;
		if (rule == "bossNotBeaten") info.requiredBoss = DamageSource.Saw;
		if (rule.StartsWith("potion") || rule.StartsWith("repair")) {
			info.itemType = ItemInfo.ItemType.Consumable;
			bad.AddComponent<Consumable>().typeOfConsumable = rule.StartsWith("potion") ? Consumable.ConsumableType.Potion : Consumable.ConsumableType.RepairKit;
		}
		Package package = NewPackage(Item("Good", ItemInfo.ItemType.Helmet), bad);
		StandIn.RunFrames(1);
		for (int i = 0; i < 12; i++)
			Assert.Equal("Good", package.ChooseItem().GetComponent<ItemInfo>().nameOfItem);
		rig.AssertNoErrors();
	}

	[Fact]
	public void LootPackageAbsorbedGivesTwoFifthsOfItsInkValue()
	{
		LootRig();
		PackageUI ui = PackageScreen();
		Package package = NewPackage(Item("Helmet", ItemInfo.ItemType.Helmet, ink: 52));
		StandIn.RunFrames(2);
		Open(package);
		Listen();
		GameObject item = package.instantiated;
		ui.doChooseInk();
		Assert.Contains("parameters=Item name;Helmet;Item value;20", reports.WaitFor("ItemAbsorbed"));
		Assert.Equal(20, package.packageValue);
		Assert.Equal(20, Data.sessionData.heroStats.statsValues[(int)HeroStats.StatsNames.CurrentInk]);
		Assert.Equal(3, UnityEngine.Object.FindObjectsOfType<Collectible>().Length);
		Assert.Equal(1, Data.sessionData.heroStats.statsValues[(int)HeroStats.StatsNames.ItemsAbsorbed]);
		StandIn.RunFrames(1);
		Assert.False(item);
		Assert.Equal(1f, Time.timeScale);
		Assert.DoesNotContain(Equipped(), i => i.nameOfItem == "Helmet");
		rig.AssertNoErrors();
	}

	// A second helmet is compared with the one worn: arrows on the new item's armour.
	[Theory]
	[InlineData(5f, true)]
	[InlineData(1f, false)]
	public void LootPackageComparesTheItemWithTheOneWorn(float armor, bool better)
	{
		LootRig();
		PackageUI ui = PackageScreen();
		GameObject worn = UnityEngine.Object.Instantiate(Item("Old", ItemInfo.ItemType.Helmet));
		Data.sessionData.inventory.inventoryItems.Add(worn.GetComponent<InventoryItem>());
		Package package = NewPackage(Item("New", ItemInfo.ItemType.Helmet, armor: armor));
		StandIn.RunFrames(2);
		Open(package);
		StandIn.RunFrames(1);
		Assert.True(ui.var2MainBox.activeSelf);
		Assert.False(ui.var1MainBox.activeSelf);
		Assert.Equal(better, ui.var2picOfContentNew.arrowArmorUp.activeSelf);
		Assert.Equal(!better, ui.var2picOfContentNew.arrowArmorDown.activeSelf);
		ui.doAccept();
		StandIn.RunFrames(1);
		Assert.False(worn);
		Assert.Equal(armor, Data.sessionData.inventory.modifiers[(int)Inventory.Modifier.Armor]);
		rig.AssertNoErrors();
	}

	// A boss room's package after a flawless victory: two legendary items to choose from; taking
	// one opens the room's blockades.
	[Fact]
	public void GoldenPackageOffersLegendariesAndOpensTheBlockades()
	{
		LootRig();
		rig.world.currentLevel.description.bosses.Add(DamageSource.Saw);
		PrefabReference.GetInstance().prefabs.Add(StandIn.NewPrefab("Package_Show"));
		GameObject screen = Go("GoldenPackageUI", rig.uiRoot.transform, false);
		GoldenPackageUI ui = screen.AddComponent<GoldenPackageUI>();
		ui.itemsInterfacePictures = new[] { Icon("Item0", screen.transform), Icon("Item1", screen.transform) };
		ui.var1Description = Panel("Var1", Go("Desc1", screen.transform).transform).gameObject;
		Transform desc2 = Go("Desc2", screen.transform).transform;
		ui.var2Description_1 = Panel("Var2a", desc2).gameObject; ui.var2Description_2 = Panel("Var2b", desc2).gameObject;
		ui.titleText = Add<Text>("Title", screen.transform);
		ui.acceptButton = TextButton("Accept", screen.transform); ui.absorbButton = TextButton("Absorb", screen.transform);
		Ferr2D_Path blockade = Add<Ferr2D_Path>("F2d_Blockades", null);
		blockade.ignoredCollisionVerts.Add(new Vector2(1f, 1f));
		BlockadeWall wall = Add<Animator>("Wall", null).gameObject.AddComponent<BlockadeWall>();
		wall.hideParticles = StandIn.NewPrefab("Dust").AddComponent<ParticleSystem>();
		Package package = NewPackage(Item("Plain", ItemInfo.ItemType.Helmet), Item("L1", ItemInfo.ItemType.Helmet, rarity: ItemInfo.ItemRarity.Legendary), Item("L2", ItemInfo.ItemType.Body, rarity: ItemInfo.ItemRarity.Legendary));
		package.flawlessVictory = true;
		package.blockadeWalls = new List<BlockadeWall> { wall };
		StandIn.RunFrames(2);
		Assert.True(package.isGolden);
		Open(package);
		Assert.True(ui.gameObject.activeSelf);
		var offered = ui.itemsInPackage.ConvertAll(i => i.GetComponent<ItemInfo>().nameOfItem);
		offered.Sort();
		Assert.Equal(new List<string> { "L1", "L2" }, offered);
		ui.ShowDesription(1);
		GameObject chosen = ui.itemsInPackage[1];
		ui.doAccept();
		Assert.Contains(chosen.GetComponent<InventoryItem>(), Data.sessionData.inventory.inventoryItems);
		Assert.Empty(blockade.ignoredCollisionVerts);
		Assert.Contains(UnityEngine.Object.FindObjectsOfType<ParticleSystem>(), p => p.name == "Dust(Clone)");
		Assert.Equal(1f, Time.timeScale);
		rig.AssertNoErrors();
	}

	// The shop screen of the UI prefab: three item slots with price and sold marks, the
	// descriptions and the side buttons.
	ShopUI ShopScreen()
	{
		GameObject screen = Go("ShopUI", rig.uiRoot.transform, false);
		Go("Tutorial", screen.transform);
		ShopUI shop = screen.AddComponent<ShopUI>();
		shop.buttons = SideButtons(2);
		shop.itemsPrice = new List<int>();
		shop.itemsInterfacePictures = new ItemIcon[3]; shop.sold = new GameObject[3]; shop.itemsPriceText = new Text[3];
		for (int i = 0; i < 3; i++) {
			Transform slot = Go("Slot" + i, screen.transform).transform;
			shop.itemsInterfacePictures[i] = Icon("Icon", slot);
			shop.sold[i] = Go("Sold", slot, false);
			shop.itemsPriceText[i] = Add<Text>("Text", Add<CanvasGroup>("Price", slot).transform);
		}
		shop.var1Destription = Panel("Var1", Go("Desc1", screen.transform).transform).gameObject;
		Transform desc2 = Go("Desc2", screen.transform).transform;
		shop.var2Destription_1 = Panel("Var2a", desc2).gameObject; shop.var2Destription_2 = Panel("Var2b", desc2).gameObject;
		shop.inkMasterText = Add<Text>("InkMaster", screen.transform);
		return shop;
	}

	Package NewShop()
	{
		Package shop = NewPackage(Item("H1", ItemInfo.ItemType.Helmet), Item("H2", ItemInfo.ItemType.Helmet), Item("H3", ItemInfo.ItemType.Helmet));
		shop.isShop = true;
		return shop;
	}

	// A held item of type Other with one shop modifier (gold coin, discount, reroll).
	void Hold(Inventory.Modifier modifier, float value)
	{
		GameObject item = UnityEngine.Object.Instantiate(Item(modifier.ToString(), ItemInfo.ItemType.Other));
		item.GetComponent<ItemInfo>().properties[0] = new ItemInfo.Property { modifier = modifier, modifierValue = value };
		Data.sessionData.inventory.inventoryItems.Add(item.GetComponent<InventoryItem>());
		Data.sessionData.inventory.RecalculateModifiers();
	}

	ShopUI OpenShop(Package package = null)
	{
		ShopUI shop = UnityEngine.Object.FindObjectOfType<ShopUI>() ?? ShopScreen();
		package = package ?? NewShop();
		StandIn.RunFrames(1);
		Open(package);
		StandIn.RunFrames(1);
		return shop;
	}

	void Press(string button)
	{
		Input.SetButton(button, true);
		StandIn.RunFrames(1);
		Input.SetButton(button, false);
		StandIn.RunFrames(1);
	}

	int InkSpent(bool session) => (session ? Data.sessionData.heroStats : Data.heroStats).statsValues[(int)HeroStats.StatsNames.InkSpent];

	[Fact]
	public void ShopSellsAnItemForInk()
	{
		LootRig();
		Data.ink = 120;
		ShopUI shop = OpenShop();
		Assert.Equal(3, shop.itemsInShop.Count);
		Assert.Equal("50", shop.itemsPriceText[2].text);
		shop.ShowDesription(2);
		GameObject item = shop.itemsInShop[2];
		Press("Submit");
		Assert.Equal(70, Data.ink);
		Assert.Equal(50, InkSpent(false));
		Assert.Equal(50, InkSpent(true));
		Assert.Contains(item.GetComponent<InventoryItem>(), Data.sessionData.inventory.inventoryItems);
		Assert.True(shop.sold[2].activeSelf);
		Assert.False(shop.itemsInterfacePictures[2].GetComponent<Button>().interactable);
		Press("Cancel");
		Assert.False(shop.gameObject.activeSelf);
		Assert.Equal(1f, Time.timeScale);
		rig.AssertNoErrors();
	}

	// The on-screen Buy button and Submit both sell only for enough ink.
	[Theory]
	[InlineData(true, 50)]
	[InlineData(true, 49)]
	[InlineData(false, 50)]
	[InlineData(false, 49)]
	public void ShopBuyingTakesTheInkOrRefuses(bool onScreenButton, int ink)
	{
		LootRig();
		Data.ink = ink;
		ShopUI shop = OpenShop();
		shop.ShowDesription(0);
		if (onScreenButton) { shop.buttons.RightButtons[0].GetComponent<Button>().onClick.Invoke(); StandIn.RunFrames(1); }
		else Press("Submit");
		Assert.Equal(ink == 50 ? 0 : 49, Data.ink);
		Assert.Equal(ink == 50, shop.sold[0].activeSelf);
		Assert.Equal(ink == 50, shop.itemsInShop[0] == null);
		rig.AssertNoErrors();
	}

	[Fact]
	public void ShopDiscountReachesEveryShopAndItsPriceTexts()
	{
		LootRig(r => { });
		Hold(Inventory.Modifier.ShopPrice, 20);
		ShopUI shop = OpenShop();
		Assert.Equal(new List<int> { 40, 40, 40 }, shop.itemsPrice);
		Assert.Equal("40", shop.itemsPriceText[0].text);
		Press("Cancel");
		// The next page restocks the shop (World.GoToNextWorld).
		shop.needsNewItems = true;
		OpenShop();
		Assert.Equal(new List<int> { 40, 40, 40 }, shop.itemsPrice);
		Assert.Equal("40", shop.itemsPriceText[1].text);
		rig.AssertNoErrors();
	}

	[Fact]
	public void ShopGoldCoinBuysOneItemFree()
	{
		LootRig();
		Data.ink = 0;
		Hold(Inventory.Modifier.FreeItemInShop, 1);
		ShopUI shop = OpenShop();
		Assert.True(shop.buttons.RightButtons[1].activeSelf);
		shop.ShowDesription(1);
		Press("SuperPower2");
		Assert.True(shop.sold[1].activeSelf);
		Assert.Equal(0f, Data.sessionData.inventory.modifiers[(int)Inventory.Modifier.FreeItemInShop]);
		Assert.DoesNotContain(Equipped(), i => i.nameOfItem == "FreeItemInShop");
		shop.ShowDesription(2);
		Press("SuperPower2");
		Assert.False(shop.sold[2].activeSelf);
		rig.AssertNoErrors();
	}

	[Fact]
	public void ShopRerollReplacesUnsoldItemsOnce()
	{
		LootRig();
		Data.ink = 50;
		Hold(Inventory.Modifier.RerollableShop, 1);
		ShopUI shop = OpenShop();
		Press("Submit");
		var before = new List<GameObject>(shop.itemsInShop);
		Press("SuperPower1");
		Assert.Null(shop.itemsInShop[0]);
		Assert.NotSame(before[1], shop.itemsInShop[1]);
		Assert.False(before[1]);
		var after = new List<GameObject>(shop.itemsInShop);
		Press("SuperPower1");
		Assert.Equal(after, shop.itemsInShop);
		rig.AssertNoErrors();
	}

	[Fact]
	public void ShopSoldOutHidesItsPackage()
	{
		LootRig();
		Data.ink = 150;
		Package package = NewShop();
		ShopUI shop = OpenShop(package);
		for (int i = 0; i < 3; i++) { shop.ShowDesription(i); Press("Submit"); }
		Assert.Equal(0, Data.ink);
		Press("Cancel");
		StandIn.RunFrames(60);
		Assert.False(package);
		Assert.False(rig.world.currentLevel.hasShop);
		rig.AssertNoErrors();
	}

	// The player's graphics parts that the puppet hides or uses, and the item data of the weapons.
	static void PuppetParts(PlayerRig r)
	{
		Transform graphics = r.player.transform.Find("Graphics");
		graphics.Find("Head").gameObject.AddComponent<HeadRotation>();
		foreach (string part in new[] { "LaserSight", "Body", "Arm_01_All", "Shoe_01", "Shoe_02", "Hat" }) Go(part, graphics);
		Add<Camera>("PuppetCamera", graphics).gameObject.SetActive(false);
		var weapons = new List<GameObject>(r.player.defaultFirearm);
		weapons.AddRange(r.player.defaultGrenades);
		foreach (GameObject g in weapons) {
			ItemInfo info = g.AddComponent<ItemInfo>();
			info.itemType = g.GetComponent<Firearm>() ? ItemInfo.ItemType.Firearm : ItemInfo.ItemType.Grenade;
			info.properties = new List<ItemInfo.Property>();
		}
	}

	// The game-over panel of the UI prefab.
	GameOverPanel GameOverScreen()
	{
		GameObject go = Go("GameOverPanel", rig.uiRoot.transform, false);
		Go("Tutorial", go.transform);
		GameOverPanel p = go.AddComponent<GameOverPanel>();
		Text T(string n, Transform parent = null) => Add<Text>(n, parent ?? go.transform);
		p.statsTextList = new List<Text>();
		p.personalBestList = new List<GameObject>();
		for (int i = 0; i < 5; i++) { p.statsTextList.Add(T("Stat" + i)); p.personalBestList.Add(T("Best" + i).gameObject); }
		p.enemiesKilledValue = T("Killed"); p.maxComboValue = T("Combo"); p.inkColletedValue = T("Ink"); p.inkVanishedValues = T("Lost"); p.dpsValue = T("Dps");
		p.playButton = TextButton("Play", go.transform).GetComponent<Button>();
		p.quitButton = TextButton("Quit", go.transform).GetComponent<Button>();
		p.playButtonText = p.playButton.GetComponentInChildren<Text>(true);
		p.quitButtonText = p.quitButton.GetComponentInChildren<Text>(true);
		p.upgradeButtonText = TextButton("Upgrade", go.transform).GetComponentInChildren<Text>(true);
		p.titleText = T("Title"); p.titleTextShadow = T("TitleShadow"); p.deathComment = T("Comment");
		p.enemyPic = Add<Image>("Enemy", go.transform);
		p.possibleEnemiesImages = new List<GameOverPanel.EnemyImageInfo>();
		GameObject level = Go("Level", go.transform);
		level.AddComponent<Animator>();
		p.heroLevelText = T("Text", level.transform); p.heroLevelValue = T("Value", level.transform);
		GameObject points = Go("Points", go.transform);
		points.AddComponent<Animator>();
		p.skillPointsText = T("Text", points.transform); p.skillPointsValue = T("Value", points.transform);
		p.inkValueText = T("InkProgress");
		p.heroLevelProgressBar = Add<Image>("Bar", go.transform);
		return p;
	}

	GameOverPanel Die()
	{
		GameOverPanel panel = GameOverScreen();
		GameMaster.gm.KillPlayer(rig.player);
		for (int i = 0; i < 600 && !panel.gameObject.activeSelf; i++) StandIn.RunFrames(1);
		StandIn.RunFrames(400);
		return panel;
	}

	HeroStats Session => Data.sessionData.heroStats;

	[Fact]
	public void GameOverTurnsBankedInkIntoHeroLevels()
	{
		LootRig(PuppetParts);
		Data.ink = 350;
		Session.statsValues[(int)HeroStats.StatsNames.EnemiesKilled] = 12;
		Data.heroStats.statsValues[(int)HeroStats.StatsNames.SkillPointsSpent] = 10;
		Session.statsValues[(int)HeroStats.StatsNames.SkillPointsSpent] = 2;
		Listen();
		GameOverPanel panel = Die();
		Assert.Contains("Total skill points used;10;Skill points used;2;", reports.WaitFor("PlayerDied"));
		Assert.True(panel.gameObject.activeSelf);
		Assert.Equal(0f, Time.timeScale);
		Assert.Equal(1, Data.heroStats.statsValues[(int)HeroStats.StatsNames.PlayerDeaths]);
		Assert.Equal("12", panel.enemiesKilledValue.text);
		Assert.True(panel.personalBestList[0].activeSelf);
		Assert.Equal(12, Data.heroStats.statsValues[(int)HeroStats.StatsNames.MaxEnemiesKilled]);
		// Costs 100 and 200 from level 0: two levels and two skill points, 50 ink left.
		Assert.Equal(2, Data.playerHeroLevel);
		Assert.Equal(2, Data.actualSkillPointCounter);
		Assert.Equal(50, Data.ink);
		Assert.Equal("2", panel.heroLevelValue.text);
		Assert.Equal("50/300", panel.inkValueText.text);
		rig.AssertNoErrors();
	}

	[Theory]
	[InlineData(0, 0, 0)]
	[InlineData(99, 0, 0)]
	[InlineData(100, 1, 100)]
	[InlineData(299, 1, 100)]
	[InlineData(300, 2, 300)]
	public void GameOverLevelsGainedFollowTheLevelCosts(int ink, int levels, int spent)
	{
		LootRig(PuppetParts);
		Data.ink = ink;
		Assert.Equal(levels, Data.CalculateLevelsGain());
		Assert.Equal(ink >= 100, Data.CheckLevelUp());
		GameOverPanel panel = Die();
		Assert.Equal(levels, Data.playerHeroLevel);
		Assert.Equal(ink - spent, Data.ink);
		// With ink for a level and the handbook never read, only Upgrade hero is offered.
		Assert.Equal(ink < 100, panel.playButton.interactable);
		Assert.Equal(ink >= 100, panel.transform.Find("Tutorial").gameObject.activeSelf);
		rig.AssertNoErrors();
	}

	// Personal bests of ink collected (slot 3) and damage per second (slot 2): a session that beats
	// the best so far is flagged and becomes the new best.
	[Theory]
	[InlineData(3, 0, true)]
	[InlineData(3, 500, false)]
	[InlineData(2, 0, true)]
	[InlineData(2, 500, false)]
	public void GameOverFlagsAPersonalBest(int slot, int bestBefore, bool flagged)
	{
		LootRig(PuppetParts);
		HeroStats.StatsNames best = slot == 3 ? HeroStats.StatsNames.MaxInkCollected : HeroStats.StatsNames.DPS_MAX;
		Data.heroStats.statsValues[(int)best] = bestBefore;
		HeroStats.IncrementStat(slot == 3 ? HeroStats.StatsNames.InkCollected : HeroStats.StatsNames.DamageDealt, 300);
		Data.sessionData.sessionTime = 1f;
		GameOverPanel panel = Die();
		Assert.Equal("300", (slot == 3 ? panel.inkColletedValue : panel.dpsValue).text);
		Assert.Equal(flagged, panel.personalBestList[slot].activeSelf);
		Assert.Equal(flagged ? 300 : 500, Data.heroStats.statsValues[(int)best]);
		rig.AssertNoErrors();
	}

	// The handbook's stats panel: hero stats, equipped items, backpack and challenge pages.
	StatsPanel StatsScreen()
	{
		MainMenu menu = Menu();
		// The open menu holds the language manager (MainMenu.OnEnable).
		menu.languageManager = SmartLocalization.LanguageManager.Instance;
		GameObject go = Go("StatsPanel", rig.uiRoot.transform, false);
		StatsPanel p = go.AddComponent<StatsPanel>();
		p.mainMenu = menu;
		Text T(string n) => Add<Text>(n, go.transform);
		p.healthPointsValue = T("Hp"); p.criticalChanceValue = T("Crit"); p.criticalDamageValue = T("CritDmg"); p.carriedGrenadesValue = T("Grenades");
		p.reloadSpeed = T("Reload"); p.armorValue = T("Armor"); p.playerLevelValue = T("Level"); p.actualSkillPointsValue = T("Points");
		p.statsText = new List<Text>();
		for (int i = 0; i < 8; i++) p.statsText.Add(T("Name" + i));
		ItemUI Slot(string n, bool icon = false)
		{
			ItemUI ui = Panel(n, go.transform);
			ui.background = Add<Image>("Bgr", ui.transform);
			ui.line = Add<Image>("Line", ui.transform);
			if (icon) { ui.gameObject.AddComponent<ItemIcon>().icons = new Image[0]; }
			return ui;
		}
		p.helmet = Slot("Helmet"); p.body = Slot("Body"); p.shoulder = Slot("Shoulder"); p.glove = Slot("Glove"); p.shoes = Slot("Shoes");
		p.firearm = Slot("Firearm", true); p.grenades = Slot("Grenade", true);
		p.toggleGroup = go.AddComponent<ToggleGroup>();
		p.pages = new List<GameObject>();
		p.toggleTabs = new List<Toggle>();
		for (int i = 0; i < 4; i++) {
			p.pages.Add(Go("Page" + i, go.transform));
			Toggle tab = Add<Toggle>("Tab" + i, go.transform);
			tab.group = p.toggleGroup;
			// The inspector's call on every change of the tab: activePage(its index).
			int page = i;
			tab.onValueChanged.AddListener(on => p.activePage(page));
			p.toggleTabs.Add(tab);
		}
		p.stats = Go("Stats", go.transform);
		p.inventoryItemIcons = new List<ItemIcon> { Icon("Pack0", go.transform), Icon("Pack1", go.transform) };
		p.backpackItemInfo = Panel("PackInfo", go.transform);
		p.challengesListGrid = Go("Grid", go.transform);
		p.challengesListButtonPrefab = StandIn.NewPrefab("ChallengeButton");
		p.challengesListButtonPrefab.AddComponent<ChallengeListButton>();
		p.challengeListButtonsList = new List<ChallengeListButton>();
		p.arrowL = Go("L", go.transform); p.arrowR = Go("R", go.transform);
		return p;
	}

	[Fact]
	public void StatsPanelShowsHeroStatsEquippedItemsAndBackpack()
	{
		LootRig(PuppetParts);
		Data.playerHeroLevel = 4;
		Data.actualSkillPointCounter = 3;
		foreach (GameObject item in new[] { Item("Helmet", ItemInfo.ItemType.Helmet), Item("Coin", ItemInfo.ItemType.Other), Item("Coin", ItemInfo.ItemType.Other) })
			Data.sessionData.inventory.inventoryItems.Add(UnityEngine.Object.Instantiate(item).GetComponent<InventoryItem>());
		Data.sessionData.inventory.RecalculateModifiers();
		StatsPanel panel = StatsScreen();
		panel.gameObject.SetActive(true);
		StandIn.RunFrames(1);
		Assert.Equal("4", panel.playerLevelValue.text);
		Assert.Equal("3", panel.actualSkillPointsValue.text);
		Assert.Equal("3/3", panel.armorValue.text);
		Assert.Equal("Hero level:", panel.statsText[6].text);
		Assert.True(panel.helmet.background.gameObject.activeSelf);
		Assert.False(panel.body.background.gameObject.activeSelf);
		Assert.True(panel.firearm.gameObject.activeSelf);
		Assert.Equal("x2", panel.inventoryItemIcons[0].itemCount.text);
		Assert.False(panel.inventoryItemIcons[1].gameObject.activeSelf);
		Assert.True(panel.toggleTabs[0].isOn);
		panel.ChangePage(true);
		Assert.True(panel.toggleTabs[3].isOn);
		Assert.False(panel.toggleTabs[0].isOn);
		panel.ShowBackpackItemInfo(0);
		Assert.Equal("Coin", panel.backpackItemInfo.name.text);
		rig.AssertNoErrors();
	}

	// The challenge page lists the challenges open to complete and those completed in this run.
	// (Its buttons fill their texts in Start from the live main menu, which this rig does not run.)
	[Fact]
	public void StatsPanelChallengePageListsOpenAndJustCompletedChallenges()
	{
		LootRig(PuppetParts);
		List<GameData.Challenge> all = Data.challenges;
		all[1].isUnlocked = true;
		all[2].isUnlocked = all[2].isCompleted = all[2].hadBeenCompletedThisSession = true;
		all[3].isUnlocked = all[3].isCompleted = true;
		StatsPanel panel = StatsScreen();
		panel.gameObject.SetActive(true);
		Assert.True(panel.stats.activeSelf);
		panel.ChangePage(true);
		Assert.True(panel.pages[3].activeSelf);
		Assert.False(panel.stats.activeSelf);
		Assert.Equal(new List<string> { "KillSundews", "KillBosses" }, panel.challengeListButtonsList.ConvertAll(b => b.relatedChallenge.name));
		rig.AssertNoErrors();
	}

	const GameData.ChallengeType Bosses = GameData.ChallengeType.KillBosses;

	// An unlocked challenge on a stat: lifetime or session count, 2 needed.
	void Challenge(bool sessionBased)
	{
		GameData.Challenge c = Data.challenges[(int)Bosses];
		c.isUnlocked = true;
		c.relatedStat = HeroStats.StatsNames.BossesKilled;
		c.requiredValue = 2;
		c.isSessionBased = sessionBased;
		Transform legends = rig.ui.legendsGui.transform;
		Add<Text>("Title", legends); Add<Text>("Txt", legends); Add<Animator>("Anim", legends);
	}

	[Fact]
	public void ChallengeCompletedUnlocksItsSkillAndIsSaved()
	{
		SkillRig();
		Challenge(false);
		Param(Crit).value = 1;
		Data.actualSkillPointCounter = 5;
		UpgradeHeroUI ui = SkillTree((ComboCrit, new[] { Needs(Crit, 1, Bosses) }, new int[0]));
		Press(ui, ComboCrit, 0);
		Assert.Equal(0, Param(ComboCrit).value);
		HeroStats.IncrementStat(HeroStats.StatsNames.BossesKilled);
		HeroStats.IncrementStat(HeroStats.StatsNames.BossesKilled);
		Assert.True(Data.challenges[(int)Bosses].isCompleted);
		Assert.True(Data.challenges[(int)Bosses].hadBeenCompletedThisSession);
		StandIn.RunFrames(1);
		Assert.True(rig.ui.legendsGui.GetComponentInChildren<Animator>().GetBool("Visible"));
		Assert.Equal("Boss hunter", rig.ui.legendsGui.transform.Find("Title").GetComponent<Text>().text);
		Press(ui, ComboCrit, 0);
		Assert.Equal(1, Param(ComboCrit).value);
		Data.Store();
		Assert.Equal(1, PlayerPrefs.GetInt("CH.CP.KillBosses"));
		rig.AssertNoErrors();
	}

	// A session challenge counts only this run; a lifetime one counts earlier runs too. A locked
	// one never completes.
	[Theory]
	[InlineData(true, true, false)]
	[InlineData(false, true, true)]
	[InlineData(false, false, false)]
	public void ChallengeCountsItsOwnCopyOfTheStat(bool sessionBased, bool unlocked, bool completes)
	{
		LootRig();
		Challenge(sessionBased);
		Data.challenges[(int)Bosses].isUnlocked = unlocked;
		Data.heroStats.statsValues[(int)HeroStats.StatsNames.BossesKilled] = 5;
		HeroStats.IncrementStat(HeroStats.StatsNames.BossesKilled);
		Assert.Equal(completes, Data.challenges[(int)Bosses].isCompleted);
		rig.AssertNoErrors();
	}

	// The skill tree's challenge lock: grey while locked, red once its skill is bought, green when done.
	[Fact]
	public void ChallengeLockShowsLockUnlockAndCompletion()
	{
		SkillRig();
		Challenge(false);
		Data.challenges[(int)Bosses].isUnlocked = false;
		Data.actualSkillPointCounter = 5;
		UpgradeHeroUI ui = SkillTree((Crit, new SkillboxButton.UnlockRequirement[0], new int[0]));
		ChallengeLockButton lockButton = Add<ChallengeLockButton>("Lock", ui.transform);
		lockButton.relatedChallengeType = Bosses;
		lockButton.lockImage = Add<Image>("LockImage", lockButton.transform);
		lockButton.unlockButton = Box(ui, Crit).gameObject;
		StandIn.RunFrames(1);
		ui.SetSkillTreeEffects();
		Assert.Equal(new Color(0.3f, 0.3f, 0.3f, 1f), lockButton.lockImage.color);
		Press(ui, Crit, 0);
		Assert.True(Data.challenges[(int)Bosses].isUnlocked);
		Assert.Equal(new Color(1f, 0f, 0f, 1f), lockButton.lockImage.color);
		lockButton.ChallengeDescription();
		Assert.Equal("0 / 2", ui.currentInfoText.text);
		HeroStats.IncrementStat(HeroStats.StatsNames.BossesKilled, 2);
		ui.SetSkillTreeEffects();
		Assert.Equal(new Color(0f, 1f, 0f, 1f), lockButton.lockImage.color);
		rig.AssertNoErrors();
	}

	// The main menu (inactive: the handbook runs beside it) with its skill point counter and side buttons.
	MainMenu Menu()
	{
		Add<EventSystem>("EventSystem", null);
		GameObject menuObject = Go("MainMenu", rig.uiRoot.transform, false);
		MainMenu menu = menuObject.AddComponent<MainMenu>();
		menu.skillPoints = Add<Text>("Points", Go("Score", menuObject.transform).transform);
		menu.buttons = SideButtons(0);
		return menu;
	}

	// The handbook's skill page: one skill box a parameter, each with its requirements.
	UpgradeHeroUI SkillTree(params (GameData.PlayerParameterType type, SkillboxButton.UnlockRequirement[] reqs, int[] levels)[] skills)
	{
		MainMenu menu = Menu();
		GameObject handbook = Go("Handbook", rig.uiRoot.transform, false);
		handbook.AddComponent<HandbookPanel>();
		GameObject hero = Go("UpgradeHero", handbook.transform);
		UpgradeHeroUI ui = hero.AddComponent<UpgradeHeroUI>();
		ui.mainMenu = menu;
		ui.description = Add<Text>("Description", hero.transform); ui.skillName = Add<Text>("SkillName", hero.transform);
		ui.currentInfoText = Add<Text>("Current", Go("Info", hero.transform).transform);
		ui.costInfoText = Add<Text>("Cost", hero.transform); ui.pageName = Add<Text>("PageName", hero.transform);
		GameObject page = Go("Basic", hero.transform);
		ui.skillPages = new List<GameObject> { page };
		GameObject line = StandIn.NewPrefab("Line");
		foreach (var skill in skills) {
			GameObject box = Go(skill.type.ToString(), page.transform, false);
			box.AddComponent<Button>(); box.AddComponent<Animator>();
			foreach (string part in new[] { "Icon", "Border", "ColorBgr" }) Add<Image>(part, box.transform);
			SkillboxButton button = box.AddComponent<SkillboxButton>();
			button.buttonParameter = skill.type;
			button.requirements = new List<SkillboxButton.UnlockRequirement>(skill.reqs);
			button.requiredHeroLevelForUpgrade = new List<int>(skill.levels);
			button.progessText = Add<Text>("Progress", box.transform);
			button.progressBar = Add<Image>("Fill", Go("Bar", box.transform).transform);
			button.maxedBgrGameObject = Go("Maxed", box.transform);
			button.progresBarLinePrefab = line;
			button.bordersList = new List<Sprite>();
			for (int i = 0; i < 4; i++) button.bordersList.Add(Sprite.Create(null, new Rect(), Vector2.zero));
			box.SetActive(true);
		}
		handbook.GetComponent<HandbookPanel>().firstSkillButton = page.transform.GetChild(0).gameObject;
		handbook.SetActive(true);
		StandIn.RunFrames(1);
		return ui;
	}

	static SkillboxButton.UnlockRequirement Needs(GameData.PlayerParameterType type, int value, GameData.ChallengeType challenge = GameData.ChallengeType.None)
	{
		return new SkillboxButton.UnlockRequirement { requiredParameter = type, requiredValue = value, requiredChallenge = challenge };
	}

	GameData.PlayerParameter Param(GameData.PlayerParameterType type) => Data.GetPlayerParameter(type);

	SkillboxButton Box(UpgradeHeroUI ui, GameData.PlayerParameterType type) => ui.transform.Find("Basic/" + type).GetComponent<SkillboxButton>();

	// The player focuses the skill box and presses the Upgrade (0) or Downgrade (1) side button.
	void Press(UpgradeHeroUI ui, GameData.PlayerParameterType type, int side)
	{
		Box(ui, type).ShowDesription();
		ui.mainMenu.buttons.RightButtons[side].GetComponent<Button>().onClick.Invoke();
	}

	int Spent(bool session) => (session ? Data.sessionData.heroStats : Data.heroStats).statsValues[(int)HeroStats.StatsNames.SkillPointsSpent];

	const GameData.PlayerParameterType Crit = GameData.PlayerParameterType.CriticalChance;
	const GameData.PlayerParameterType ComboCrit = GameData.PlayerParameterType.ComboCriticalChance;

	void SkillRig()
	{
		rig = PlayerRig.Build(r => {
			foreach (GameData.PlayerParameterType t in new[] { Crit, ComboCrit }) {
				r.gameData.GetPlayerParameter(t).maxValue = 3;
				r.gameData.GetPlayerParameter(t).typeOfSkillUpgrade = GameData.TypeOfSkillUpgrade.Percent;
				r.gameData.GetPlayerParameter(t).percentIncreasePerUpgrade = 5;
			}
			r.gameData.GetPlayerParameter(Crit).costUpgradeValue = 2;
		});
	}

	[Fact]
	public void SkillTreeBuysAndRefundsALevelWithSkillPoints()
	{
		SkillRig();
		UpgradeHeroUI ui = SkillTree((Crit, new SkillboxButton.UnlockRequirement[0], new int[0]));
		Data.actualSkillPointCounter = 5;
		Listen();
		Press(ui, Crit, 0);
		Assert.Contains("parameters=Skill name;CriticalChance;Skill value;1;Upgrade cost;1", reports.WaitFor("SkillUpgraded"));
		Press(ui, Crit, 0);
		Assert.Equal(2, Param(Crit).value);
		Assert.Equal(1, Data.actualSkillPointCounter);
		Assert.Equal(4, Spent(false));
		Assert.Equal(4, Spent(true));
		Assert.Equal("Current:  10 %\nNext:  15 %", ui.currentInfoText.text);
		Assert.Equal("Cost:  <color=purple>5 skill points</color>", ui.costInfoText.text);
		Press(ui, Crit, 1);
		Assert.Equal(1, Param(Crit).value);
		Assert.Equal(4, Data.actualSkillPointCounter);
		Assert.Equal(1, Spent(true));
		ui.transform.parent.gameObject.SetActive(false);
		Assert.Equal(1, Data.heroStats.statsValues[(int)HeroStats.StatsNames.HandbookVersion]);
		rig.AssertNoErrors();
	}

	// Each refusal: nothing is spent and the level stays.
	[Theory]
	[InlineData("points")]
	[InlineData("parameter")]
	[InlineData("challenge")]
	[InlineData("max")]
	[InlineData("heroLevel")]
	public void SkillTreeRefusesAnUpgradeThatIsNotAllowed(string rule)
	{
		SkillRig();
		Data.actualSkillPointCounter = rule == "points" ? 0 : 9;
		Data.playerHeroLevel = 2;
		Param(Crit).value = rule == "parameter" ? 0 : 1;
		Data.challenges[(int)GameData.ChallengeType.KillBosses].isCompleted = rule != "challenge";
		if (rule == "max") Param(ComboCrit).value = 3;
		UpgradeHeroUI ui = SkillTree((Crit, new SkillboxButton.UnlockRequirement[0], new int[0]),
			(ComboCrit, new[] { Needs(Crit, 1, GameData.ChallengeType.KillBosses) }, new[] { rule == "heroLevel" ? 3 : 2 }));
		int before = Param(ComboCrit).value;
		Press(ui, ComboCrit, 0);
		Assert.Equal(before, Param(ComboCrit).value);
		Assert.Equal(rule == "points" ? 0 : 9, Data.actualSkillPointCounter);
		if (rule == "heroLevel") Assert.Equal("Hero level needed:  3", ui.costInfoText.text);
		if (rule == "max") Assert.Equal("<color=orange>Already at maximum</color>", ui.costInfoText.text);
		rig.AssertNoErrors();
	}

	[Fact]
	public void SkillTreeRefundFirstClearsTheSkillsThatDependOnIt()
	{
		SkillRig();
		Data.actualSkillPointCounter = 0;
		Param(Crit).value = 2;
		Param(ComboCrit).value = 2;
		UpgradeHeroUI ui = SkillTree((Crit, new SkillboxButton.UnlockRequirement[0], new int[0]),
			(ComboCrit, new[] { Needs(Crit, 2) }, new int[0]));
		Press(ui, Crit, 1);
		Assert.Equal(0, Param(ComboCrit).value);
		Assert.Equal(1, Param(Crit).value);
		// ComboCrit levels 2 and 1 cost 2 and 1, Crit level 2 cost 1 + 1 * 2.
		Assert.Equal(6, Data.actualSkillPointCounter);
		Assert.Equal(-6, Spent(true));
		rig.AssertNoErrors();
	}
}
