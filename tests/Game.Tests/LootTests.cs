/*
 * Loot packages, the shop, game over, the pause menu's stats page, challenges and the skill tree
 * are driven here through StandInTest's room and menu starts, input presses and frame runs.
 * Fixtures are built in code: Item makes item prefabs, NewPackage wraps them in a package that
 * Open triggers, NewShop, Hold and OpenShop prepare the shop, Die runs a death up to the game-over
 * panel, and SkillTree, Box and Press work the handbook. The only state the helpers share is the
 * GameData instance and the reports field. Listen must run before the action whose analytics post
 * a test reads. Reports is a local HTTP server that records those posts.
 */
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

// Loot packages, shop, skill tree, game over and hero levels, stats and challenges: the room start
// (StartRoom, StartMenu) with its panels; a room's package or shop and the items it holds are the test's.
public class LootTests : StandInTest
{
	/// <summary>
	/// Looked up on each use rather than cached, so every read sees the instance the current room
	/// or menu start is using.
	/// </summary>
	GameData Data => GameData.FindInstance();
	PlatformerCharacter2D Player => Data.sessionData.player;
	/// <summary>
	/// Null unless the test called Listen.
	/// </summary>
	Reports reports;

	public override void Dispose()
	{
		// The null check covers the many tests that never start the analytics server. Tests call
		// AssertNoErrors themselves, because this Dispose does not.
		reports?.Dispose();
		base.Dispose();
	}

	// The analytics server (GameMaster.analyticsAddress): the decoded reports the game posts.
	sealed class Reports : IDisposable
	{
		/// <summary>
		/// Receives on the address that Listen gives the game as its analytics address.
		/// </summary>
		readonly HttpListener listener = new HttpListener();
		/// <summary>
		/// Filled by the background loop and read by WaitFor on the test thread, so both sides lock
		/// it.
		/// </summary>
		readonly List<string> posted = new List<string>();
		public readonly string Address;

		public Reports()
		{
			// Binding to port 0 makes the OS pick a free port. The probe is stopped right away so
			// that the HttpListener can take that port.
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			Address = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
			probe.Stop();
			listener.Prefixes.Add(Address);
			listener.Start();
			// The loop ends when Dispose closes the listener: GetContext then throws, and the
			// empty catch stops the task quietly.
			Task.Run(() => {
				try {
					while (true) {
						HttpListenerContext c = listener.GetContext();
						// Each body is URL-decoded before it is stored, so asserts can match text
						// such as "Item name;Helmet" with its spaces and semicolons.
						using (StreamReader r = new StreamReader(c.Request.InputStream)) lock (posted) posted.Add(WebUtility.UrlDecode(r.ReadToEnd()));
						// Closing the response answers the game's request, so the game is not left
						// waiting on it.
						c.Response.Close();
					}
				} catch (Exception) { }
			});
		}

		/// <summary>
		/// Returns the first stored body whose text contains "eventname=" followed by the name. If
		/// none arrives it returns null, which makes the caller's Assert.Contains fail.
		/// </summary>
		public string WaitFor(string eventName)
		{
			// Polls 200 times, 25 ms apart, so a post has about five seconds to arrive.
			for (int i = 0; i < 200; i++) {
				lock (posted) { string found = posted.Find(p => p.Contains("eventname=" + eventName)); if (found != null) return found; }
				Thread.Sleep(25);
			}
			return null;
		}

		/// <summary>
		/// Closing the listener also ends the receive loop started in the constructor.
		/// </summary>
		public void Dispose() { listener.Close(); }
	}

	/// <summary>
	/// Must run before the action whose post the test waits for, or the game posts elsewhere.
	/// </summary>
	void Listen()
	{
		reports = new Reports();
		GameMaster.gm.analyticsAddress = reports.Address;
	}

	/// <summary>
	/// Builds an object and optionally parents it. The false passed to SetParent keeps the object's
	/// local position at zero under its parent.
	/// </summary>
	static GameObject Go(string name, Transform parent, bool active = true)
	{
		GameObject go = new GameObject(name);
		if (parent != null) go.transform.SetParent(parent, false);
		go.SetActive(active);
		return go;
	}

	static T Add<T>(string name, Transform parent) where T : Component => Go(name, parent).AddComponent<T>();

	// An item prefab of a wearable type with armour, or of another type with a modifier.
	static GameObject Item(string name, ItemInfo.ItemType type, int ink = 50, ItemInfo.ItemRarity rarity = ItemInfo.ItemRarity.Common, float armor = 3)
	{
		GameObject item = StandIn.NewPrefab(name);
		ItemInfo info = item.AddComponent<ItemInfo>();
		// World assignment 0 makes the item eligible on the start's page. The rule tests raise it
		// to make an item ineligible.
		info.nameOfItem = name; info.itemType = type; info.itemRarity = rarity; info.inkValue = ink; info.worldAssignment = 0;
		info.properties = new List<ItemInfo.Property> { new ItemInfo.Property { modifier = type == ItemInfo.ItemType.Other ? Inventory.Modifier.ShopPrice : Inventory.Modifier.Armor, modifierValue = armor } };
		item.AddComponent<InventoryItem>();
		return item;
	}

	// A loot package in the room holding these items, as the package prefab holds them.
	Package NewPackage(params GameObject[] items)
	{
		// A null parent leaves the package at the scene root.
		GameObject go = Go("Package", null, false);
		foreach (string g in new[] { "Graphics", "GoldenGraphics", "ShopGraphics" }) Go(g, go.transform).AddComponent<Animator>();
		Transform canvas = Add<Canvas>("Canvas", go.transform).transform;
		Add<Image>("Bgr", canvas); Add<Text>("Text", canvas);
		go.AddComponent<BoxCollider2D>().isTrigger = true;
		SpawnCollectiblesOnDestroy spawn = go.AddComponent<SpawnCollectiblesOnDestroy>();
		spawn.isPackage = true;
		// The collectible prefab gets a body, a collider and a Collectible. The absorb test counts
		// the resulting pieces, three for 20 ink.
		spawn.spawnedCollectible = StandIn.NewPrefab("Ink");
		spawn.spawnedCollectible.AddComponent<Rigidbody2D>(); spawn.spawnedCollectible.AddComponent<CircleCollider2D>(); spawn.spawnedCollectible.AddComponent<Collectible>();
		Package package = go.AddComponent<Package>();
		package.packageOpenSound = Scenes.Sound("PackageOpen");
		package.storedItemsByType.Add(new ListGameObjectWrapper { list = new List<GameObject>(items) });
		// Activation is the last step, after the stored items are set in the unnumbered lines
		// above.
		go.SetActive(true);
		return package;
	}

	// The player walks into the package and presses Use.
	void Open(Package package)
	{
		package.SendMessage("OnTriggerEnter2D", Player.GetComponent<Collider2D>());
		// The Use button is held for exactly one frame and then released, so the package reads a
		// single press.
		Input.SetButton("Use", true);
		StandIn.RunFrames(1);
		Input.SetButton("Use", false);
	}

	// An item's icon selected (the EventSystem's selection).
	static void Select(Component icon) => EventSystem.current.SetSelectedGameObject(icon.gameObject);

	List<ItemInfo> Equipped()
	{
		// Converts the inventory's items to their ItemInfo, so asserts can match on item names.
		var list = new List<ItemInfo>();
		foreach (InventoryItem item in Data.sessionData.inventory.inventoryItems) list.Add(item.GetComponent<ItemInfo>());
		return list;
	}

	/// <summary>
	/// From 50 ink the absorb button offers 20, two fifths. The helmet's 3 armour shows in the
	/// first box and then becomes the inventory's Armor modifier once the item is accepted.
	/// </summary>
	[Fact]
	public void LootPackageOpensAndEquipsItsItem()
	{
		StartRoom();
		PackageUI ui = Ui<PackageUI>();
		Package package = NewPackage(Item("Helmet", ItemInfo.ItemType.Helmet));
		// Two frames let the new package finish starting before the player walks in.
		StandIn.RunFrames(2);
		AssertNoErrors();
		Open(package);
		AssertNoErrors();
		Assert.True(ui.gameObject.activeSelf);
		Assert.Equal(0f, Time.timeScale);
		Assert.Equal("Absorb (20)", ui.absorbButton.GetComponentInChildren<Text>().text);
		StandIn.RunFrames(1);
		Assert.Equal("3", ui.var1picOfContent.displayedArmorValue.text);
		Assert.Equal(1, Data.sessionData.heroStats.statsValues[7]);
		Click(ui.acceptButton);
		Assert.False(ui.gameObject.activeSelf);
		Assert.Equal(1f, Time.timeScale);
		Assert.Contains(Equipped(), i => i.nameOfItem == "Helmet");
		Assert.Equal(3f, Data.sessionData.inventory.modifiers[(int)Inventory.Modifier.Armor]);
		// The package removes itself within 60 frames of being emptied.
		StandIn.RunFrames(60);
		Assert.False(package);
		AssertNoErrors();
	}

	// The change button is hidden after the first opening; the next opening (a second
	// helmet, compared with the one worn) still highlights Accept, which Submit presses.
	[Fact]
	public void LootPackageOpenedAgainSelectsItsFirstButton()
	{
		StartRoom();
		PackageUI ui = Ui<PackageUI>();
		// The second loop turn opens with the first helmet already worn. It checks that the
		// comparison layout also selects Accept first.
		for (int i = 0; i < 2; i++) {
			Package package = NewPackage(Item("Helmet" + i, ItemInfo.ItemType.Helmet));
			StandIn.RunFrames(2);
			Open(package);
			Assert.Same(ui.acceptButton, EventSystem.current.currentSelectedGameObject);
			StandIn.RunFrames(1);
			// Submit acts on the selected button, which is Accept.
			Press("Submit");
			Assert.Contains(Equipped(), item => item.nameOfItem == "Helmet" + i);
		}
		AssertNoErrors();
	}

	// A package offering a power shows the loadout's power, its basic item, as the one used now, and
	// the offered drone's rolled damage in its damage row.
	[Fact]
	public void PowerPackageShowsTheLoadoutsPowerAsTheCurrentOne()
	{
		StartMenu();
		// The loadout's super power is picked on the desk before play, so the package has a
		// current power to show beside the offer.
		PushMenu(1f, Desk<LoadoutPanel>("Loadout").transform.Find("SuperPower").gameObject);
		PlayFromDesk();
		GameObject drone = Item("AutoDrone", ItemInfo.ItemType.SuperPower);
		SuperPowerParameters offered = drone.AddComponent<SuperPowerParameters>();
		offered.power = PlatformerCharacter2D.Powers.AutoDrone;
		offered.droneDamage = 40;
		Package package = NewPackage(drone);
		StandIn.RunFrames(2);
		Open(package);
		Transform info = Ui<PackageUI>().var2TxtInfo.transform;
		Assert.Equal("Overcharge", info.Find("Panel_02").GetComponent<ItemUI>().name.text);
		ItemUI.Property damage = info.Find("Panel_01").GetComponent<ItemUI>().properties.Find(p => p.propertyName == "Package.SuperPower.AutoDrone.Damage");
		// The expected text comes from the instance the package spawned, not from the prefab's 40,
		// because the damage is rolled when the item is spawned.
		Assert.Equal(package.instantiated.GetComponent<SuperPowerParameters>().droneDamage.ToString(), damage.propertyValueText.text);
		AssertNoErrors();
	}

	// A gun rolls its damage from its own up to 1.2 times (world 1) and replaces the player's gun.
	[Fact]
	public void LootPackageGunGetsRandomStatsAndReplacesTheGun()
	{
		StartRoom();
		// A prefab from the player's default guns is reused as loot. Its world assignment is set
		// to 0 so the start's page may roll it.
		GameObject prefab = Player.defaultFirearm[1];
		prefab.GetComponent<ItemInfo>().worldAssignment = 0;
		prefab.GetComponent<Firearm>().damage = 20;
		prefab.GetComponent<Firearm>().reloadTime = 1f;
		Firearm old = Player.GetComponent<PlayerWeaponController>().firearm;
		PackageUI ui = Ui<PackageUI>();
		Package package = NewPackage(prefab);
		StandIn.RunFrames(2);
		// ChooseItem is called directly five times to sample the rolls. Each rolled gun is
		// destroyed so it does not stay in the scene.
		for (int i = 0; i < 5; i++) {
			Firearm rolled = package.ChooseItem().GetComponent<Firearm>();
			// Base damage 20 is asserted within 20 to 23, and reload time 1 s within 1 to 1.2 s.
			Assert.InRange(rolled.damage, 20, 23);
			Assert.InRange(rolled.reloadTime, 1f, 1.2f);
			UnityEngine.Object.Destroy(rolled.gameObject);
		}
		Open(package);
		Firearm gun = package.instantiated.GetComponent<Firearm>();
		Click(ui.acceptButton);
		StandIn.RunFrames(1);
		Assert.Same(gun, Player.GetComponent<PlayerWeaponController>().firearm);
		// Accepting the new gun destroys the one the player held.
		Assert.False(old);
		Assert.True(gun.transform.Find("Gun_01").GetComponent<SpriteRenderer>().enabled);
		AssertNoErrors();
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
		StartRoom();
		GameObject bad = Item("Bad", ItemInfo.ItemType.Helmet);
		ItemInfo info = bad.GetComponent<ItemInfo>();
		// For the duplicate rule, a copy of the bad item is already in the inventory.
		if (rule == "duplicate") Data.sessionData.inventory.inventoryItems.Add(UnityEngine.Object.Instantiate(bad).GetComponent<InventoryItem>());
		if (rule == "laterWorld") info.worldAssignment = 1;
		if (rule == "legendary") info.itemRarity = ItemInfo.ItemRarity.Legendary;
		if (rule == "bossNotBeaten") info.requiredBoss = DamageSource.Saw;
		// Both consumable rules turn the bad item into a consumable. A potion is refused at full
		// health and a repair kit when nothing is worn.
		if (rule.StartsWith("potion") || rule.StartsWith("repair")) {
			info.itemType = ItemInfo.ItemType.Consumable;
			bad.AddComponent<Consumable>().typeOfConsumable = rule.StartsWith("potion") ? Consumable.ConsumableType.Potion : Consumable.ConsumableType.RepairKit;
		}
		// Good comes first and Bad second, so every case puts exactly one allowed item beside the
		// forbidden one.
		Package package = NewPackage(Item("Good", ItemInfo.ItemType.Helmet), bad);
		StandIn.RunFrames(1);
		// Twelve rolls must all give the allowed helmet.
		for (int i = 0; i < 12; i++)
			Assert.Equal("Good", package.ChooseItem().GetComponent<ItemInfo>().nameOfItem);
		AssertNoErrors();
	}

	[Fact]
	public void LootPackageAbsorbedGivesTwoFifthsOfItsInkValue()
	{
		StartRoom();
		PackageUI ui = Ui<PackageUI>();
		// Ink value 52 gives 20, not 21: 52 × 2 / 5 = 20.8 is cut down, not rounded up.
		Package package = NewPackage(Item("Helmet", ItemInfo.ItemType.Helmet, ink: 52));
		StandIn.RunFrames(2);
		Open(package);
		// The server starts after the package opens and before Absorb, so the ItemAbsorbed post
		// reaches it.
		Listen();
		GameObject item = package.instantiated;
		Click(ui.absorbButton);
		Assert.Contains("parameters=Item name;Helmet;Item value;20", reports.WaitFor("ItemAbsorbed"));
		Assert.Equal(20, package.packageValue);
		Assert.Equal(20, Data.sessionData.heroStats.statsValues[(int)HeroStats.StatsNames.CurrentInk]);
		// Absorbing releases the value as collectibles. Three pieces are counted for 20 ink.
		Assert.Equal(3, UnityEngine.Object.FindObjectsOfType<Collectible>().Length);
		Assert.Equal(1, Data.sessionData.heroStats.statsValues[(int)HeroStats.StatsNames.ItemsAbsorbed]);
		StandIn.RunFrames(1);
		// The offered item is destroyed one frame after absorbing, and it never enters the
		// inventory.
		Assert.False(item);
		Assert.Equal(1f, Time.timeScale);
		Assert.DoesNotContain(Equipped(), i => i.nameOfItem == "Helmet");
		AssertNoErrors();
	}

	// A second helmet is compared with the one worn: arrows on the new item's armour.
	[Theory]
	[InlineData(5f, true)]
	[InlineData(1f, false)]
	public void LootPackageComparesTheItemWithTheOneWorn(float armor, bool better)
	{
		StartRoom();
		PackageUI ui = Ui<PackageUI>();
		// An instance of the old helmet, not the prefab, goes into the inventory. Accepting the
		// new helmet then destroys that instance.
		GameObject worn = UnityEngine.Object.Instantiate(Item("Old", ItemInfo.ItemType.Helmet));
		Data.sessionData.inventory.inventoryItems.Add(worn.GetComponent<InventoryItem>());
		Package package = NewPackage(Item("New", ItemInfo.ItemType.Helmet, armor: armor));
		StandIn.RunFrames(2);
		Open(package);
		StandIn.RunFrames(1);
		// With a helmet already worn, the package shows the comparison box (var2) instead of the
		// single-item box (var1).
		Assert.True(ui.var2MainBox.activeSelf);
		Assert.False(ui.var1MainBox.activeSelf);
		Assert.Equal(better, ui.var2picOfContentNew.arrowArmorUp.activeSelf);
		Assert.Equal(!better, ui.var2picOfContentNew.arrowArmorDown.activeSelf);
		Click(ui.acceptButton);
		StandIn.RunFrames(1);
		// The new helmet replaces the old one, so the armour modifier becomes the new value alone
		// and is not added to the old 3.
		Assert.False(worn);
		Assert.Equal(armor, Data.sessionData.inventory.modifiers[(int)Inventory.Modifier.Armor]);
		AssertNoErrors();
	}

	// A boss room's package after a flawless victory: two legendary items to choose from; taking
	// one opens the room's blockades.
	[Fact]
	public void GoldenPackageOffersLegendariesAndOpensTheBlockades()
	{
		StartRoom();
		// Adding a boss to the level, together with the flawless victory flag set below, makes the
		// package golden after it starts.
		World.FindInstance().currentLevel.description.bosses.Add(DamageSource.Saw);
		GoldenPackageUI ui = Ui<GoldenPackageUI>();
		Ferr2D_Path blockade = GameObject.Find("F2d_Blockades").GetComponent<Ferr2D_Path>();
		// One ignored vertex is added so the test can see the blockade's list cleared when an item
		// is taken.
		blockade.ignoredCollisionVerts.Add(new Vector2(1f, 1f));
		BlockadeWall wall = Add<Animator>("Wall", null).gameObject.AddComponent<BlockadeWall>();
		wall.hideParticles = StandIn.NewPrefab("Dust").AddComponent<ParticleSystem>();
		// The plain helmet is there to show that a golden package offers only the legendary items.
		Package package = NewPackage(Item("Plain", ItemInfo.ItemType.Helmet), Item("L1", ItemInfo.ItemType.Helmet, rarity: ItemInfo.ItemRarity.Legendary), Item("L2", ItemInfo.ItemType.Body, rarity: ItemInfo.ItemRarity.Legendary));
		package.flawlessVictory = true;
		package.blockadeWalls = new List<BlockadeWall> { wall };
		StandIn.RunFrames(2);
		Assert.True(package.isGolden);
		Open(package);
		Assert.True(ui.gameObject.activeSelf);
		var offered = ui.itemsInPackage.ConvertAll(i => i.GetComponent<ItemInfo>().nameOfItem);
		// Sorted because the order in which the two legendaries are offered is not fixed.
		offered.Sort();
		Assert.Equal(new List<string> { "L1", "L2" }, offered);
		// The second picture is selected, and the item at the same index is the one Accept gives.
		Select(ui.itemsInterfacePictures[1]);
		GameObject chosen = ui.itemsInPackage[1];
		Click(ui.acceptButton);
		Assert.Contains(chosen.GetComponent<InventoryItem>(), Data.sessionData.inventory.inventoryItems);
		Assert.Empty(blockade.ignoredCollisionVerts);
		// The wall's hide particles are spawned as a clone of the Dust prefab.
		Assert.Contains(UnityEngine.Object.FindObjectsOfType<ParticleSystem>(), p => p.name == "Dust(Clone)");
		Assert.Equal(1f, Time.timeScale);
		AssertNoErrors();
	}

	Package NewShop()
	{
		// Three helmets at the default 50 ink, so the shop fills all three slots at full price.
		Package shop = NewPackage(Item("H1", ItemInfo.ItemType.Helmet), Item("H2", ItemInfo.ItemType.Helmet), Item("H3", ItemInfo.ItemType.Helmet));
		shop.isShop = true;
		return shop;
	}

	// A held item of type Other with one shop modifier (gold coin, discount, reroll).
	void Hold(Inventory.Modifier modifier, float value)
	{
		// The inventory gets an instance with its one property replaced by the shop modifier under
		// test. RecalculateModifiers then brings the inventory's modifiers up to date.
		GameObject item = UnityEngine.Object.Instantiate(Item(modifier.ToString(), ItemInfo.ItemType.Other));
		item.GetComponent<ItemInfo>().properties[0] = new ItemInfo.Property { modifier = modifier, modifierValue = value };
		Data.sessionData.inventory.inventoryItems.Add(item.GetComponent<InventoryItem>());
		Data.sessionData.inventory.RecalculateModifiers();
	}

	ShopUI OpenShop(Package package = null)
	{
		// A null package means a fresh three-helmet shop.
		ShopUI shop = Ui<ShopUI>();
		package = package ?? NewShop();
		// One frame before walking in lets the package start. One frame after opening lets the
		// ShopUI fill its slots.
		StandIn.RunFrames(1);
		Open(package);
		StandIn.RunFrames(1);
		return shop;
	}

	/// <summary>
	/// Chooses between the lifetime stats (false) and this run's stats (true).
	/// </summary>
	int InkSpent(bool session) => (session ? Data.sessionData.heroStats : Data.heroStats).statsValues[(int)HeroStats.StatsNames.InkSpent];

	[Fact]
	public void ShopSellsAnItemForInk()
	{
		StartRoom();
		// 120 ink pays for one 50-ink item and leaves 70.
		Data.ink = 120;
		ShopUI shop = OpenShop();
		Assert.Equal(3, shop.itemsInShop.Count);
		Assert.Equal("50", shop.itemsPriceText[2].text);
		Select(shop.itemsInterfacePictures[2]);
		GameObject item = shop.itemsInShop[2];
		Press("Submit");
		Assert.Equal(70, Data.ink);
		// The ink spent is counted both over the lifetime and for the run.
		Assert.Equal(50, InkSpent(false));
		Assert.Equal(50, InkSpent(true));
		Assert.Contains(item.GetComponent<InventoryItem>(), Data.sessionData.inventory.inventoryItems);
		Assert.True(shop.sold[2].activeSelf);
		// A sold slot shows its sold mark, and its picture button can no longer be clicked.
		Assert.False(shop.itemsInterfacePictures[2].GetComponent<Button>().interactable);
		Press("Cancel");
		Assert.False(shop.gameObject.activeSelf);
		Assert.Equal(1f, Time.timeScale);
		AssertNoErrors();
	}

	// The on-screen Buy button and Submit both sell only for enough ink.
	[Theory]
	[InlineData(true, 50)]
	[InlineData(true, 49)]
	[InlineData(false, 50)]
	[InlineData(false, 49)]
	public void ShopBuyingTakesTheInkOrRefuses(bool onScreenButton, int ink)
	{
		StartRoom();
		Data.ink = ink;
		ShopUI shop = OpenShop();
		// With nothing selected by the test, both ways act on the first slot.
		if (onScreenButton) { Click(shop.buttons.RightButtons[0]); StandIn.RunFrames(1); }
		else Press("Submit");
		// With 50 ink the buy goes through and leaves 0. With 49 it is refused and the ink stays
		// 49.
		Assert.Equal(ink == 50 ? 0 : 49, Data.ink);
		Assert.Equal(ink == 50, shop.sold[0].activeSelf);
		Assert.Equal(ink == 50, shop.itemsInShop[0] == null);
		AssertNoErrors();
	}

	[Fact]
	public void ShopDiscountReachesEveryShopAndItsPriceTexts()
	{
		StartRoom();
		// A 20 percent discount: 50 × 0.8 = 40.
		Hold(Inventory.Modifier.ShopPrice, 20);
		Package first = NewShop();
		ShopUI shop = OpenShop(first);
		Assert.Equal(new List<int> { 40, 40, 40 }, shop.itemsPrice);
		Assert.Equal("40", shop.itemsPriceText[0].text);
		Press("Cancel");
		// The next page (World.GoToNextWorld) has another shop, here with discounts of 10 more.
		UnityEngine.Object.Destroy(first.gameObject);
		// Set so the ShopUI takes new items from the next package instead of keeping the first
		// shop's.
		shop.needsNewItems = true;
		Package discounts = NewPackage(Item("D1", ItemInfo.ItemType.Other, armor: 10), Item("D2", ItemInfo.ItemType.Other, armor: 10), Item("D3", ItemInfo.ItemType.Other, armor: 10));
		discounts.isShop = true;
		OpenShop(discounts);
		// Before anything is bought, only the held 20 percent counts, so each discount item also
		// costs 40.
		Assert.Equal(new List<int> { 40, 40, 40 }, shop.itemsPrice);
		Assert.Equal("40", shop.itemsPriceText[1].text);
		Data.ink = 40;
		Press("Submit");
		// Buying one 10 percent discount raises the total to 30 percent: 50 × 0.7 = 35 for the
		// unsold slots. The bought slot keeps the 40 it sold at.
		Assert.Equal(new List<int> { 40, 35, 35 }, shop.itemsPrice);
		AssertNoErrors();
	}

	[Fact]
	public void ShopGoldCoinBuysOneItemFree()
	{
		StartRoom();
		Data.ink = 0;
		// The gold coin is held with 0 ink, which shows the coin's side button (the second right
		// button) is offered without any ink.
		Hold(Inventory.Modifier.FreeItemInShop, 1);
		ShopUI shop = OpenShop();
		Assert.True(shop.buttons.RightButtons[1].activeSelf);
		Data.ink = 50;
		// The 50 ink buys the first slot, which leaves 0 for the rest of the test.
		Press("Submit");
		Press("SuperPower2");   // on the sold first slot: the coin stays
		Assert.Equal(1f, Data.sessionData.inventory.modifiers[(int)Inventory.Modifier.FreeItemInShop]);
		Select(shop.itemsInterfacePictures[1]);
		Press("SuperPower2");
		Assert.True(shop.sold[1].activeSelf);
		// Using the coin sets the FreeItemInShop modifier to 0 and removes the coin item from the
		// inventory.
		Assert.Equal(0f, Data.sessionData.inventory.modifiers[(int)Inventory.Modifier.FreeItemInShop]);
		Assert.DoesNotContain(Equipped(), i => i.nameOfItem == "FreeItemInShop");
		Select(shop.itemsInterfacePictures[2]);
		Press("SuperPower2");
		// With the coin gone and no ink left, the third slot cannot be taken.
		Assert.False(shop.sold[2].activeSelf);
		AssertNoErrors();
	}

	[Fact]
	public void ShopRerollReplacesUnsoldItemsOnce()
	{
		StartRoom();
		Data.ink = 50;
		Hold(Inventory.Modifier.RerollableShop, 1);
		// The discount makes each price 40, so the 50 ink buys slot 0 and leaves 10.
		Hold(Inventory.Modifier.ShopPrice, 20);
		Package first = NewShop();
		ShopUI shop = OpenShop(first);
		Press("Submit");
		var before = new List<GameObject>(shop.itemsInShop);
		Click(shop.buttons.LeftButtons[1]);
		StandIn.RunFrames(1);
		// The reroll button hides after one use.
		Assert.False(shop.buttons.LeftButtons[1].activeSelf);
		// The sold slot stays empty through the reroll, while the unsold slots get new items and
		// the old ones are destroyed.
		Assert.Null(shop.itemsInShop[0]);
		Assert.NotSame(before[1], shop.itemsInShop[1]);
		Assert.False(before[1]);
		// The new items carry the same 20 percent discount, 40.
		Assert.Equal("40", shop.itemsPriceText[1].text);
		var after = new List<GameObject>(shop.itemsInShop);
		Press("SuperPower1");
		// A second reroll through its key leaves the slots unchanged.
		Assert.Equal(after, shop.itemsInShop);
		// The next page's shop may be rerolled again.
		Press("Cancel");
		UnityEngine.Object.Destroy(first.gameObject);
		shop.needsNewItems = true;
		OpenShop();
		// A shop filled from a new package offers the reroll again.
		Assert.True(shop.buttons.LeftButtons[1].activeSelf);
		AssertNoErrors();
	}

	[Fact]
	public void ShopSoldOutHidesItsPackage()
	{
		StartRoom();
		// 150 ink is exactly the three 50-ink prices, so the loop empties both the shop and the
		// ink.
		Data.ink = 150;
		Package package = NewShop();
		ShopUI shop = OpenShop(package);
		for (int i = 0; i < 3; i++) { Select(shop.itemsInterfacePictures[i]); Press("Submit"); }
		Assert.Equal(0, Data.ink);
		Press("Cancel");
		StandIn.RunFrames(60);
		Assert.False(package);
		// A sold-out shop also clears the level's hasShop flag.
		Assert.False(World.FindInstance().currentLevel.hasShop);
		AssertNoErrors();
	}

	GameOverPanel Die()
	{
		GameOverPanel panel = Ui<GameOverPanel>();
		GameMaster.gm.KillPlayer(Player);
		// Waits up to 600 frames for the game-over panel, stopping as soon as it shows. Another
		// 400 frames then run before the panel is returned.
		for (int i = 0; i < 600 && !panel.gameObject.activeSelf; i++) StandIn.RunFrames(1);
		StandIn.RunFrames(400);
		return panel;
	}

	HeroStats Session => Data.sessionData.heroStats;

	[Fact]
	public void GameOverTurnsBankedInkIntoHeroLevels()
	{
		StartRoom();
		Data.ink = 350;
		// The run's kills (12) become the lifetime best, and that fills personal-best slot 0.
		Session.statsValues[(int)HeroStats.StatsNames.EnemiesKilled] = 12;
		// The lifetime skill points (10) and the run's (2) are set apart, so the PlayerDied report
		// can show that it sends both.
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
		AssertNoErrors();
	}

	/// <summary>
	/// Cases at the level costs 100 and 100 + 200: 99 buys nothing, 299 buys one level and keeps
	/// 199, 300 buys two and keeps 0.
	/// </summary>
	[Theory]
	[InlineData(0, 0, 0)]
	[InlineData(99, 0, 0)]
	[InlineData(100, 1, 100)]
	[InlineData(299, 1, 100)]
	[InlineData(300, 2, 300)]
	public void GameOverLevelsGainedFollowTheLevelCosts(int ink, int levels, int spent)
	{
		StartRoom();
		Data.ink = ink;
		Assert.Equal(levels, Data.CalculateLevelsGain());
		// CheckLevelUp is true exactly when the ink reaches the first cost of 100.
		Assert.Equal(ink >= 100, Data.CheckLevelUp());
		GameOverPanel panel = Die();
		Assert.Equal(levels, Data.playerHeroLevel);
		Assert.Equal(ink - spent, Data.ink);
		// With ink for a level and the handbook never read, only Upgrade hero is offered.
		Assert.Equal(ink < 100, panel.playButton.interactable);
		Assert.Equal(ink >= 100, panel.transform.Find("Tutorial").gameObject.activeSelf);
		AssertNoErrors();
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
		StartRoom();
		HeroStats.StatsNames best = slot == 3 ? HeroStats.StatsNames.MaxInkCollected : HeroStats.StatsNames.DPS_MAX;
		Data.heroStats.statsValues[(int)best] = bestBefore;
		// 300 ink collected for slot 3, or 300 damage for slot 2.
		HeroStats.IncrementStat(slot == 3 ? HeroStats.StatsNames.InkCollected : HeroStats.StatsNames.DamageDealt, 300);
		// A session time of one second makes the damage per second 300 / 1 = 300, the same number
		// the panel shows.
		Data.sessionData.sessionTime = 1f;
		GameOverPanel panel = Die();
		Assert.Equal("300", (slot == 3 ? panel.inkColletedValue : panel.dpsValue).text);
		Assert.Equal(flagged, panel.personalBestList[slot].activeSelf);
		// A best of 500 is not beaten by 300, so it stays 500.
		Assert.Equal(flagged ? 300 : 500, Data.heroStats.statsValues[(int)best]);
		AssertNoErrors();
	}

	// The pause menu's Stats (the first Pause of a room start shows the main panel, the next hides it).
	StatsPanel StatsScreen()
	{
		OpenPauseMenu();
		// The click goes to the pause menu's child named StatsButton.
		ClickOn(Ui<PauseMenuPanel>(), "StatsButton");
		return Ui<StatsPanel>();
	}

	[Fact]
	public void StatsPanelShowsHeroStatsEquippedItemsAndBackpack()
	{
		StartRoom();
		Data.playerHeroLevel = 4;
		Data.actualSkillPointCounter = 3;
		GameObject coin = Item("Coin", ItemInfo.ItemType.Other);
		coin.GetComponent<ItemInfo>().properties.Add(new ItemInfo.Property { modifier = Inventory.Modifier.Armor, modifierValue = 2 });
		// The coin is instantiated twice, so the backpack holds two identical coins.
		foreach (GameObject item in new[] { Item("Helmet", ItemInfo.ItemType.Helmet), coin, coin })
			Data.sessionData.inventory.inventoryItems.Add(UnityEngine.Object.Instantiate(item).GetComponent<InventoryItem>());
		// Armour 3 from the helmet plus 2 from each coin's second property makes the 7 in "7/7".
		// The coins' first property is a ShopPrice value and adds no armour.
		Data.sessionData.inventory.RecalculateModifiers();
		StatsPanel panel = StatsScreen();
		StandIn.RunFrames(1);
		Assert.Equal("4", panel.playerLevelValue.text);
		Assert.Equal("3", panel.actualSkillPointsValue.text);
		Assert.Equal("7/7", panel.armorValue.text);
		Assert.Equal("2", panel.inventoryItemIcons[0].displayedArmorValue.text);
		Assert.Equal("Hero level:", panel.statsText[6].text);
		Assert.True(panel.helmet.background.gameObject.activeSelf);
		Assert.False(panel.body.background.gameObject.activeSelf);
		Assert.True(panel.firearm.gameObject.activeSelf);
		// The two coins share one icon with a count of "x2", so the second icon stays hidden.
		Assert.Equal("x2", panel.inventoryItemIcons[0].itemCount.text);
		Assert.False(panel.inventoryItemIcons[1].gameObject.activeSelf);
		Assert.True(panel.toggleTabs[0].isOn);
		panel.ChangePage(true);
		Assert.True(panel.toggleTabs[3].isOn);
		Assert.False(panel.toggleTabs[0].isOn);
		// Selecting the backpack icon fills the item info panel with that item's name.
		EventSystem.current.SetSelectedGameObject(panel.inventoryItemIcons[0].gameObject);
		Assert.Equal("Coin", panel.backpackItemInfo.name.text);
		AssertNoErrors();
	}

	// The challenge page (the left bumper from the first page) lists the challenges open to complete, with
	// their progress, and those completed in this run.
	[Fact]
	public void StatsPanelChallengePageListsOpenAndJustCompletedChallenges()
	{
		StartRoom();
		List<GameData.Challenge> all = Data.challenges;
		// Challenge 1 is unlocked but open. Challenge 2 was completed in this run. Challenge 3 was
		// completed earlier, so the page leaves it out.
		all[1].isUnlocked = true;
		all[2].isUnlocked = all[2].isCompleted = all[2].hadBeenCompletedThisSession = true;
		all[3].isUnlocked = all[3].isCompleted = true;
		StatsPanel panel = StatsScreen();
		Assert.True(panel.stats.activeSelf);
		// The axis is held for one frame and then released, so exactly one page change is read.
		Input.SetAxis("MenuLeftRightBumpers", -1f);
		StandIn.RunFrames(1);
		Input.SetAxis("MenuLeftRightBumpers", 0f);
		StandIn.RunFrames(1);
		Assert.True(panel.pages[3].activeSelf);
		Assert.False(panel.stats.activeSelf);
		Assert.Equal(new List<string> { "KillSundews", "KillBosses" }, panel.challengeListButtonsList.ConvertAll(b => b.relatedChallenge.name));
		ChallengeListButton open = panel.challengeListButtonsList[0], done = panel.challengeListButtonsList[1];
		Assert.Equal(("Weed killer", "Kill sundews", "0 / 10"), (open.nameText.text, open.descriptionText.text, open.progresText.text));
		// A completed challenge reads "Completed" in place of a count, and its progress bar is
		// hidden.
		Assert.Equal(("Boss hunter", "Completed", false), (done.nameText.text, done.progresText.text, done.progresBarImage.transform.parent.gameObject.activeSelf));
		AssertNoErrors();
	}

	const GameData.ChallengeType Bosses = GameData.ChallengeType.KillBosses;

	// The boss hunt unlocked (3 bosses), counted over the hero's lifetime or this run only.
	void Challenge(bool sessionBased)
	{
		// The enum value is used directly as the index into the challenge list.
		GameData.Challenge c = Data.challenges[(int)Bosses];
		c.isUnlocked = true;
		c.isSessionBased = sessionBased;
	}

	[Fact]
	public void ChallengeCompletedUnlocksItsSkillAndIsSaved()
	{
		SkillRig();
		Challenge(false);
		Param(Crit).value = 1;
		Data.actualSkillPointCounter = 5;
		// ComboCrit needs Crit at level 1 and the boss challenge completed, so the first press is
		// refused even with 5 points.
		UpgradeHeroUI ui = SkillTree((ComboCrit, new[] { Needs(Crit, 1, Bosses) }, new int[0]));
		Press(ui, ComboCrit, 0);
		Assert.Equal(0, Param(ComboCrit).value);
		// Three boss kills reach the challenge's count.
		HeroStats.IncrementStat(HeroStats.StatsNames.BossesKilled, 3);
		Assert.True(Data.challenges[(int)Bosses].isCompleted);
		Assert.True(Data.challenges[(int)Bosses].hadBeenCompletedThisSession);
		Press(ui, ComboCrit, 0);
		Assert.Equal(1, Param(ComboCrit).value);
		// Store writes the completion to PlayerPrefs under a key that ends with the challenge's
		// name.
		Data.Store();
		Assert.Equal(1, PlayerPrefs.GetInt("CH.CP.KillBosses"));
		AssertNoErrors();
	}

	// A session challenge counts only this run; a lifetime one counts earlier runs too. A locked
	// one never completes.
	[Theory]
	[InlineData(true, true, false)]
	[InlineData(false, true, true)]
	[InlineData(false, false, false)]
	public void ChallengeCountsItsOwnCopyOfTheStat(bool sessionBased, bool unlocked, bool completes)
	{
		StartRoom();
		Challenge(sessionBased);
		Data.challenges[(int)Bosses].isUnlocked = unlocked;
		// The lifetime count already has 5 kills. The increment completes a lifetime challenge
		// whose target is 3, but a session challenge counts only this run's kills.
		Data.heroStats.statsValues[(int)HeroStats.StatsNames.BossesKilled] = 5;
		HeroStats.IncrementStat(HeroStats.StatsNames.BossesKilled);
		Assert.Equal(completes, Data.challenges[(int)Bosses].isCompleted);
		AssertNoErrors();
	}

	// The boss hunt's lock in the skill tree: grey until Boss sense (after Ink magnet and See hidden) is
	// bought, then red; green once its bosses are killed.
	[Fact]
	public void ChallengeLockShowsLockUnlockAndCompletion()
	{
		StartMenu();
		Data.actualSkillPointCounter = 5;
		UpgradeHeroUI ui = SkillTree();
		ChallengeLockButton lockButton = ui.transform.Find("Basic/ChallengeLock_KillBosses").GetComponent<ChallengeLockButton>();
		Press(ui, Ink, 0);
		Press(ui, GameData.PlayerParameterType.SeeHidden, 0);
		// Buying Ink magnet and See hidden leaves the lock grey, because Boss sense has not been
		// bought yet.
		Assert.Equal(new Color(0.3f, 0.3f, 0.3f, 1f), lockButton.lockImage.color);
		Press(ui, GameData.PlayerParameterType.DetectBosses, 0);
		Assert.True(Data.challenges[(int)Bosses].isUnlocked);
		Assert.Equal(new Color(1f, 0f, 0f, 1f), lockButton.lockImage.color);
		EventSystem.current.SetSelectedGameObject(lockButton.gameObject);
		Assert.Equal("0 / 3", ui.currentInfoText.text);
		HeroStats.IncrementStat(HeroStats.StatsNames.BossesKilled, 3);
		// Another Ink upgrade press follows the kills. After it the lock reads green.
		Press(ui, Ink, 0);
		Assert.Equal(new Color(0f, 1f, 0f, 1f), lockButton.lockImage.color);
		AssertNoErrors();
	}

	// The handbook of the main menu's desk, its skill boxes given these requirements and hero levels.
	UpgradeHeroUI SkillTree(params (GameData.PlayerParameterType type, SkillboxButton.UnlockRequirement[] reqs, int[] levels)[] skills)
	{
		UpgradeHeroUI ui = Ui<UpgradeHeroUI>();
		// Each box's requirements and hero levels are set on the handbook before the desk opens
		// it.
		foreach (var skill in skills) {
			Box(ui, skill.type).requirements = new List<SkillboxButton.UnlockRequirement>(skill.reqs);
			Box(ui, skill.type).requiredHeroLevelForUpgrade = new List<int>(skill.levels);
		}
		return Desk<UpgradeHeroUI>("HandBook");
	}

	/// <summary>
	/// The challenge argument defaults to None, which gives a plain level requirement.
	/// </summary>
	static SkillboxButton.UnlockRequirement Needs(GameData.PlayerParameterType type, int value, GameData.ChallengeType challenge = GameData.ChallengeType.None)
	{
		return new SkillboxButton.UnlockRequirement { requiredParameter = type, requiredValue = value, requiredChallenge = challenge };
	}

	GameData.PlayerParameter Param(GameData.PlayerParameterType type) => Data.GetPlayerParameter(type);

	/// <summary>
	/// The box is found by the parameter's enum name under Basic.
	/// </summary>
	SkillboxButton Box(UpgradeHeroUI ui, GameData.PlayerParameterType type) => ui.transform.Find("Basic/" + type).GetComponent<SkillboxButton>();

	// The player focuses the skill box and clicks the Upgrade (0) or Downgrade (1) side button.
	void Press(UpgradeHeroUI ui, GameData.PlayerParameterType type, int side)
	{
		// The box is selected first, because the side buttons act on the selected box.
		EventSystem.current.SetSelectedGameObject(Box(ui, type).gameObject);
		ui.mainMenu.buttons.RightButtons[side].GetComponent<Button>().OnPointerClick(null);
	}

	int Spent(bool session) => (session ? Data.sessionData.heroStats : Data.heroStats).statsValues[(int)HeroStats.StatsNames.SkillPointsSpent];

	/// <summary>
	/// Shorter names for the parameters these tests use.
	/// </summary>
	const GameData.PlayerParameterType Crit = GameData.PlayerParameterType.CriticalChance;
	const GameData.PlayerParameterType ComboCrit = GameData.PlayerParameterType.ComboCriticalChance;
	const GameData.PlayerParameterType Ink = GameData.PlayerParameterType.InkPickupRange;
	const GameData.PlayerParameterType Health = GameData.PlayerParameterType.HealthPoints;
	const GameData.PlayerParameterType HealthDrops = GameData.PlayerParameterType.HealthDropChance;

	void SkillRig()
	{
		StartMenu();
		// A cost step of 2 makes Crit's levels cost 1, 3 and then 5 points.
		Param(Crit).costUpgradeValue = 2;
	}

	// The start's tree: Health drops wait for a level of Health; that level raises the hero's health by
	// its 20 percent from the next run on (the handbook closed, the desk's comic started).
	[Fact]
	public void ASkillWaitsForItsRequirementAndHealthRaisesMaxHealth()
	{
		StartMenu();
		Data.actualSkillPointCounter = 5;
		UpgradeHeroUI ui = SkillTree();
		Press(ui, HealthDrops, 0);
		Assert.Equal(0, Param(HealthDrops).value);
		Press(ui, Health, 0);
		Press(ui, HealthDrops, 0);
		// Each level costs 1 point here: 5 − 2 = 3 left. Max HP stays 100 until the next run
		// starts.
		Assert.Equal((1, 1, 3, 100), (Param(Health).value, Param(HealthDrops).value, Data.actualSkillPointCounter, Data.sessionData.GetMaxPlayerHP()));
		PlayFromDesk();
		// Level 1 of Health adds 20 percent: 100 × 1.2 = 120.
		Assert.Equal(120, Data.sessionData.GetMaxPlayerHP());
		AssertNoErrors();
	}

	[Fact]
	public void SkillTreeBuysAndRefundsALevelWithSkillPoints()
	{
		SkillRig();
		UpgradeHeroUI ui = SkillTree();
		Data.actualSkillPointCounter = 5;
		Listen();
		Press(ui, Crit, 0);
		// The first Crit level costs 1 point.
		Assert.Contains("parameters=Skill name;CriticalChance;Skill value;1;Upgrade cost;1", reports.WaitFor("SkillUpgraded"));
		Press(ui, Crit, 0);
		// The second Crit level costs 3, so 5 − 1 − 3 = 1 is left and 4 is spent.
		Assert.Equal(2, Param(Crit).value);
		Assert.Equal(1, Data.actualSkillPointCounter);
		Assert.Equal(4, Spent(false));
		Assert.Equal(4, Spent(true));
		Assert.Equal("Current:  10 %\nNext:  15 %", ui.currentInfoText.text);
		// The next level's cost, 5, follows the cost step of 2.
		Assert.Equal("Cost:  <color=purple>5 skill points</color>", ui.costInfoText.text);
		Press(ui, Crit, 1);
		Assert.Equal(1, Param(Crit).value);
		// A refund returns that level's 3 points: 1 + 3 = 4. The run's spent count drops from 4 to
		// 1.
		Assert.Equal(4, Data.actualSkillPointCounter);
		Assert.Equal(1, Spent(true));
		// Closing the handbook's parent records the handbook version in the lifetime stats.
		ui.transform.parent.gameObject.SetActive(false);
		Assert.Equal(1, Data.heroStats.statsValues[(int)HeroStats.StatsNames.HandbookVersion]);
		AssertNoErrors();
	}

	// A count's levels in its own words; Combo regen's as the seconds between heals (4 less its level).
	[Fact]
	public void ACountSkillShowsItsLevelsInWords()
	{
		SkillRig();
		UpgradeHeroUI ui = SkillTree();
		EventSystem.current.SetSelectedGameObject(Box(ui, GameData.PlayerParameterType.ComboRegen).gameObject);
		// Level 0 reads every 4 seconds and level 1 every 3.
		Assert.Equal("Current:  heals every 4 seconds \nNext:  heals every 3 seconds", ui.currentInfoText.text);
		EventSystem.current.SetSelectedGameObject(Box(ui, GameData.PlayerParameterType.GrenadesCapacity).gameObject);
		Assert.Equal("Current:  0 extra grenades \nNext:  1 extra grenades", ui.currentInfoText.text);
		AssertNoErrors();
	}

	// Each refusal: nothing is spent and the level stays.
	[Theory]
	[InlineData("points")]
	[InlineData("challenge")]
	[InlineData("max")]
	[InlineData("heroLevel")]
	public void SkillTreeRefusesAnUpgradeThatIsNotAllowed(string rule)
	{
		SkillRig();
		// Nine points are enough for every case except the points case itself.
		Data.actualSkillPointCounter = rule == "points" ? 0 : 9;
		Data.playerHeroLevel = 2;
		Param(Crit).value = 1;
		// Only the challenge case leaves the boss challenge incomplete.
		Data.challenges[(int)GameData.ChallengeType.KillBosses].isCompleted = rule != "challenge";
		// For the max case, ComboCrit is at 3, which the asserted message reports as the maximum.
		if (rule == "max") Param(ComboCrit).value = 3;
		// The hero is level 2, and the heroLevel case asks for 3.
		UpgradeHeroUI ui = SkillTree((ComboCrit, new[] { Needs(Crit, 1, GameData.ChallengeType.KillBosses) }, new[] { rule == "heroLevel" ? 3 : 2 }));
		int before = Param(ComboCrit).value;
		Press(ui, ComboCrit, 0);
		Assert.Equal(before, Param(ComboCrit).value);
		Assert.Equal(rule == "points" ? 0 : 9, Data.actualSkillPointCounter);
		if (rule == "heroLevel") Assert.Equal("Hero level needed:  3", ui.costInfoText.text);
		if (rule == "max") Assert.Equal("<color=orange>Already at maximum</color>", ui.costInfoText.text);
		AssertNoErrors();
	}

	[Fact]
	public void SkillTreeRefundFirstClearsTheSkillsThatDependOnIt()
	{
		SkillRig();
		// Starting from 0 points shows that every refunded point comes back.
		Data.actualSkillPointCounter = 0;
		Param(Crit).value = 1;
		Param(ComboCrit).value = 2;
		UpgradeHeroUI ui = SkillTree();
		Press(ui, Crit, 1);
		Assert.Equal(0, Param(ComboCrit).value);
		Assert.Equal(0, Param(Crit).value);
		// ComboCrit levels 2 and 1 cost 2 and 1, Crit level 1 cost 1.
		Assert.Equal(4, Data.actualSkillPointCounter);
		// This run spent nothing, so the 4 refunded points take the run's spent count below zero.
		Assert.Equal(-4, Spent(true));
		AssertNoErrors();
	}
}
