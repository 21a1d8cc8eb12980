using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Inspector;

// Boss fights in the start's room (StartRoom): its GM with music and combo, world, player, boss
// windows, boss bar and victory banner; a test adds the room's package and walls and a boss built
// as its prefab would be, run by the player loop.
public class BossTests : StandInTest
{
	GameData data => GameData.FindInstance();
	World world => World.FindInstance();
	PlatformerCharacter2D player => data.sessionData.player;
	ComboSystem combo => GameMaster.gm.comboSystem;
	GameObject bossFight => UIRoot.Get.transform.Find("BossFight").gameObject;
	GameObject bossBar => GameMaster.gm.inGameUi.bossHealthBar;
	GameObject victory => GameMaster.gm.inGameUi.bossVictoryGui;
	readonly Package package;
	readonly GameObject bossRoot, shot;

	// The start's room with the boss room's spawn point and package (the boss hides it and shows it
	// golden after the fight; its own logic is another job, so its component is off).
	public BossTests()
	{
		StartRoom();
		GameObject.Find("SpawnPoint_01").transform.position = new Vector3(-3f, 0f, 0f);
		var pack = new GameObject("Package");
		package = pack.AddComponent<Package>();
		package.enabled = false;
		package.blockadeWalls = new List<BlockadeWall>();
		Add<Animator>(pack, "Graphics");
		Add<Animator>(pack, "GoldenGraphics");
		Add<Animator>(pack, "ShopGraphics");
		var popUp = Child(pack, "PopUp").gameObject;
		popUp.AddComponent<Canvas>();
		popUp.AddComponent<Image>();
		popUp.AddComponent<Text>();
		bossRoot = new GameObject("BossRoot");
		shot = StandIn.NewPrefab("Shot");
		shot.AddComponent<Rigidbody2D>();
	}

	// ---------- builders ----------

	// A boss as its prefab holds it (see Fitted), with what the setup adds.
	internal T Boss<T>(DamageSource source, int health, Vector3 at, Action<T> setup = null) where T : BossStateMachine
	{
		var b = Child(bossRoot, "Boss").gameObject;
		b.transform.position = at;
		var machine = b.AddComponent<T>();
		Fitted(machine, source, health);
		if (setup != null) setup(machine);
		return machine;
	}

	// The damage side of an enemy prefab: immovable, with the start's hit number.
	DamageableObjectEnemy Damageable(GameObject b, DamageSource source, int health, Animator anim)
	{
		var enemy = b.AddComponent<DamageableObjectEnemy>();
		enemy.Health = health;
		enemy.damageInfo.source = source;
		enemy.enemyName = source.ToString();
		enemy.animator = anim;
		enemy.isImmovable = true;
		enemy.randomizeInitialAnimationTime = false;
		enemy.hitNumberPoint = Child(b, "HitNumberPoint");
		enemy.hitNumber = player.hitNumber;
		enemy.burningParticles = StandIn.NewPrefab("Burning").AddComponent<ParticleSystem>();
		enemy.fxOnHit = StandIn.NewPrefab("HitFx").AddComponent<ParticleSystem>();
		enemy.fxOnDeath = StandIn.NewPrefab("DeathFx").AddComponent<ParticleSystem>();
		enemy.soundImpact = enemy.soundDeath = Scenes.Sound("BossSound");
		return enemy;
	}

	internal Firearm Gun(GameObject owner, string name = "Gun")
	{
		var gun = Add<Firearm>(owner, name);
		gun.ammo = shot;
		gun.firePoint = Child(gun.gameObject, "FirePoint");
		gun.firePoint.localPosition = Vector3.left;
		return gun;
	}

	internal static int Shots() { return UnityEngine.Object.FindObjectsOfType<Rigidbody2D>().Count(b => b.name.StartsWith("Shot")); }

	// The player closes the intro window (Submit), as the window asks.
	internal void CloseIntro()
	{
		StandIn.RunFrames(2);
		Press("Submit");
	}

	// One player shot on the boss.
	internal static void Shoot(BossStateMachine boss, int damage)
	{
		boss.GetComponent<DamageableObjectEnemy>().Hit(damage, Vector3.right, new DamageInfo { source = DamageSource.Player, type = DamageType.Bullet }, boss.transform.position);
	}

	// Runs the given time (calling frame before each frame); the names of the states the machine was in.
	internal static HashSet<string> StatesSeen(StateMachineComponent machine, float seconds, Action frame = null)
	{
		var seen = new HashSet<string>();
		for (int i = 0; i < seconds * 60 && machine; i++) {
			if (frame != null) frame();
			StandIn.RunFrames(1);
			if (machine && machine.CurrentState != null) seen.Add(machine.CurrentState.GetType().Name);
		}
		return seen;
	}

	static T Add<T>(GameObject parent, string name) where T : Component { return Child(parent, name).gameObject.AddComponent<T>(); }

	static Transform Child(GameObject parent, string name)
	{
		var go = new GameObject(name);
		go.transform.SetParent(parent.transform, false);
		return go.transform;
	}

	static MusicManager Music() { return GameMaster.gm.GetComponent<MusicManager>(); }

	static MusicManager.BossFightStatus Stage() { return Get<MusicManager.BossFightStatus>(Music(), "bossFightStatus"); }

	// The won fight's stage 3: its clip played once, then the music goes back to None.
	static void AssertStageThreePlayed() { Assert.Same(Music().bossFightClips[2], Get<AudioSource>(Music(), "bossFightAudioSource").clip); }

	// ---------- framework ----------

	// A clean win (player unhit, under a minute) is flawless (stat, doubled ink, golden package
	// marked) and fast; otherwise neither, and the hit flag is cleared for the next boss.
	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void BossFightPausesForTheIntroClosesTheRoomAndEndsWithTheGoldenPackage(bool clean)
	{
		world.currentLevel.chosenBoss = DamageSource.BossSpider01;
		var entrance = new GameObject("Entrance_Left") { transform = { position = new Vector3(-10f, 0f, 0f) } };
		var door = entrance.AddComponent<LevelEntrance>();
		door.direction = LevelEntrance.Direction.Left;
		door.enabled = false;  // its own opening logic is the rooms job
		Wall(new Vector3(-7.5f, 3.5f), new Vector2(5f, 1f));   // the doorway: 6 high, 5 deep
		Wall(new Vector3(-7.5f, -3.5f), new Vector2(5f, 1f));
		Wall(new Vector3(0f, 10.5f), new Vector2(10f, 1f));    // the room beyond it
		Wall(new Vector3(0f, -10.5f), new Vector2(10f, 1f));
		var boss = Boss<BossHeli01StateMachine>(DamageSource.W02BossHeli01, 100, new Vector3(0f, 5f, 0f), Heli);

		StandIn.RunFrames(30);
		Assert.True(bossFight.activeSelf);   // the intro holds the game still
		Assert.Equal(0f, Time.timeScale);
		Assert.False(player.isInControl);
		Assert.Equal(0, Shots());
		CloseIntro();
		Assert.False(bossFight.activeSelf);
		Assert.Equal(1f, Time.timeScale);
		Assert.True(player.isInControl);
		Assert.Equal(new Vector3(-3f, -10f, 0f), player.transform.position);   // at the spawn point, on the floor below it
		Assert.False(package.gameObject.activeSelf);
		Assert.True(bossBar.activeSelf);
		var blocker = Assert.Single(package.blockadeWalls);
		Assert.InRange(blocker.transform.position.x, -5.3f, -4.7f);
		Assert.Equal(0f, blocker.transform.position.y, 2);
		Assert.True(blocker.GetComponentInChildren<Collider2D>().enabled);

		StandIn.RunFrames(30);
		Assert.Equal(MusicManager.BossFightStatus.Stage1, Stage());
		Assert.True(Shots() > 0);
		Shoot(boss, 61);
		StandIn.RunFrames(2);
		Assert.Equal(MusicManager.BossFightStatus.Stage2, Stage());
		player.playerHitOnBossLevel = !clean;
		if (!clean) data.totalGameTime += 100;
		var drop = boss.GetComponent<SpawnCollectiblesOnDestroy>();
		Shoot(boss, 39);
		StandIn.RunFrames(10);

		Assert.False(boss);
		Assert.False(player.playerHitOnBossLevel);
		Assert.Equal(clean ? 60 : 30, drop.enemyBaseInk);
		Assert.Equal(MusicManager.BossFightStatus.Stage3, Stage());   // played once the stage-2 clip ends
		Assert.Equal(1, data.heroStats.winCount[(int)DamageSource.W02BossHeli01]);
		Assert.Equal(1, data.heroStats.statsValues[(int)HeroStats.StatsNames.BossesKilled]);
		Assert.Equal(clean ? 1 : 0, data.heroStats.statsValues[(int)HeroStats.StatsNames.FlawlessVictories]);
		Assert.Equal(clean, data.achievements[1].conditionMet);
		Assert.Equal(DamageSource.NotSet, world.currentLevel.chosenBoss);
		Assert.True(victory.GetComponentInChildren<Animator>().GetBool("Show"));
		Assert.True(package.isGolden);
		Assert.Equal(clean, package.flawlessVictory);
		Assert.False(package.gameObject.activeSelf);
		StandIn.RunFrames(120);
		Assert.True(package.gameObject.activeSelf);
		AssertStageThreePlayed();
		Assert.True(combo.isPaused);
		AssertNoErrors();
	}

	// Danger (rage over the fight time plus lost health) speeds the attacks: none above 90 % HP;
	// past maxRageTimer rage is 0.7 and half health adds 0.35 (0.5 and 0.25 in expo builds).
	[Theory]
	[InlineData(100, false, 0f)]
	[InlineData(50, false, 1.05f)]
	[InlineData(50, true, 0.75f)]
	public void DangerGrowsWithFightTimeAndLostHealth(int hpLeft, bool expo, float danger)
	{
		data.GetComponent<BuildVersion>().isExpoBuild = expo;
		var boss = Boss<BossHeli01StateMachine>(DamageSource.W02BossHeli01, 100, new Vector3(0f, 5f, 0f), Heli);
		boss.maxRageTimer = 1f;
		CloseIntro();
		Shoot(boss, 100 - hpLeft);
		StandIn.RunFrames(90);
		Assert.Equal(danger, boss.GetDangerFactor(), 2);
		AssertNoErrors();
	}

	// The main-boss warning sign stays only in the bottom-right room of the third page.
	[Theory]
	[InlineData(5f, 2, true)]
	[InlineData(4f, 2, false)]
	[InlineData(5f, 1, false)]
	public void MainBossWarningSignShowsOnlyInTheLastRoomOfThePage(float gridX, int page, bool kept)
	{
		world.worldWidth = 6;
		world.worldHeight = 4;
		world.worldSubIndex = page;
		world.currentLevel = new Level(new LevelDescription { name = "W01_Room_01_00_01", size = LevelDescription.LevelSegmentSize }, Vector2.zero, new Vector2(gridX, 0f));
		var sign = new GameObject("WarningSign");
		sign.AddComponent<BossMainWarningSign>();
		StandIn.RunFrames(1);
		Assert.Equal(kept, (bool)sign);
	}

	static void Wall(Vector3 at, Vector2 size)
	{
		var w = new GameObject("Wall");
		w.transform.position = at;
		w.AddComponent<BoxCollider2D>().size = size;
	}

	void Heli(BossHeli01StateMachine b)
	{
		b.minigunFirearm = Gun(b.gameObject, "Minigun");
		b.rocketsFirearm = new[] { Gun(b.gameObject, "Rockets") };
	}

	// Runs the fight from the closed intro: the states the boss goes through in the given time, then
	// the player's shots down to 0 HP.
	internal HashSet<string> FightToDeath(BossStateMachine boss, float seconds, Action frame = null, bool closeIntro = true)
	{
		if (closeIntro) CloseIntro();
		var seen = StatesSeen(boss, seconds, frame);
		var enemy = boss.GetComponent<DamageableObjectEnemy>();
		Shoot(boss, enemy.Health);
		StandIn.RunFrames(10);
		Assert.False(boss);
		Assert.Equal(1, data.heroStats.winCount[(int)enemy.damageInfo.source]);
		AssertStageThreePlayed();
		return seen;
	}

	// The gun bosses wait idle before their first volley, then alternate their volleys.
	[Theory]
	[InlineData(typeof(BossHeli01StateMachine), "StateShooting2")]
	[InlineData(typeof(BossRail01StateMachine), "StateShooting2")]
	[InlineData(typeof(BossRail02StateMachine), "StateShooting3")]
	[InlineData(typeof(BossRail03StateMachine), "StateShooting2")]
	public void GunBossStartsIdleThenCyclesItsVolleysUntilShotDown(Type kind, string volley)
	{
		Action frame = null;
		var at = new Vector3(0f, 5f, 0f);
		BossStateMachine boss = kind == typeof(BossHeli01StateMachine) ? Boss<BossHeli01StateMachine>(DamageSource.W02BossHeli01, 100, at, Heli)
			: kind == typeof(BossRail01StateMachine) ? Boss<BossRail01StateMachine>(DamageSource.W02Tank, 100, at, Rail01)
			: kind == typeof(BossRail03StateMachine) ? Boss<BossRail03StateMachine>(DamageSource.W02Tank, 100, at, Rail03)
			: (BossStateMachine)Boss<BossRail02StateMachine>(DamageSource.W02Tank, 100, at, b => frame = Rail02(b));
		CloseIntro();
		Assert.Equal("StateInactive", boss.CurrentState.GetType().Name);
		Assert.Equal(0, Shots());
		var seen = FightToDeath(boss, 16f, frame, false);
		Assert.Superset(new HashSet<string> { "StateInactive", "StateShooting", volley }, seen);
		AssertNoErrors();
	}

	// Rail02's turrets, and its railgun's warning, fire and hidden states (played as the railgun's
	// controller would).
	Action Rail02(BossRail02StateMachine b)
	{
		b.mainTurret = Child(b.gameObject, "Turret").gameObject;
		Gun(b.mainTurret, "Rocket");
		b.rocketCannonsAnimators = new[] { Anim(b.mainTurret.transform, "RocketFx") };
		b.minigunTurret = Child(b.gameObject, "MinigunTurret").gameObject;
		Gun(b.minigunTurret, "Minigun");
		b.minigunAnimator = Anim(b.minigunTurret.transform, "MinigunFx");
		var rail = Add<Railgun>(b.gameObject, "Railgun");
		rail.parentAnimator = b.GetComponent<Animator>();
		rail.railGunPivotTransform = rail.transform;
		rail.railGun = Child(rail.gameObject, "Beam").gameObject;
		var beam = Anim(rail.railGun.transform, "BeamFx");
		Add<BoxCollider2D>(rail.railGun, "Hurt").enabled = false;
		rail.railGun.SetActive(false);
		rail.railGunParticlesPrefab = StandIn.NewPrefab("RailFx");
		rail.railGunParticlesPrefab.AddComponent<ParticleSystem>();
		rail.railGunParticlesPrefab.AddComponent<ParticleSystemAutoDestroy>();
		rail.laserHitParticleSystem = StandIn.NewPrefab("LaserFx").AddComponent<ParticleSystem>();
		b.railGuns = new[] { rail };
		return () => {
			var state = beam.GetCurrentAnimatorStateInfo(0);
			if (!beam.gameObject.activeInHierarchy) beam.Rebind();   // an animator restarts when its object is shown again
			if (!rail.isShooting || !beam.gameObject.activeInHierarchy) return;
			if (!state.IsName("Warning") && !state.IsName("Fire")) beam.Play("Warning");
			else if (state.normalizedTime >= 1f) beam.Play(state.IsName("Warning") ? "Fire" : "Hidden");
		};
	}

	void Rail01(BossRail01StateMachine b)
	{
		b.mainTurret = Child(b.gameObject, "Turret").gameObject;
		b.moveToPoint = b.gameObject.AddComponent<MoveToPoint>();
		b.moveToPoint.enabled = false;  // its rail path is the path job's; here it stays in view
		b.mainCannonFirearms = new List<Firearm> { Gun(b.mainTurret, "Cannon") };
		b.mainCannonSecondFirePoints = new List<Transform> { b.mainCannonFirearms[0].transform };
		b.sideRocketsFirearms = new List<Firearm> { Gun(b.gameObject, "RocketL"), Gun(b.gameObject, "RocketR") };
		b.sideRocketsSecondFirePoints = b.sideRocketsFirearms.Select(f => f.transform).ToList();
	}

	void Rail03(BossRail03StateMachine b)
	{
		b.flamesTurret = Child(b.gameObject, "Flames").gameObject;
		b.mainTurret = Child(b.gameObject, "Turret").gameObject;
		b.mainCannonFirearms = Enumerable.Range(0, 8).Select(i => Gun(b.mainTurret, "Barrel")).ToList();
		b.mainCannonSecondFirePoints = b.mainCannonFirearms.Select(f => f.transform).ToList();
	}

	// What the boss's animator controller does with the hide and show triggers of a teleport (the
	// stand-in has no controller, so the test plays those states as the controller would).
	static Action Teleports(Animator a, string back)
	{
		return () => {
			var state = a.GetCurrentAnimatorStateInfo(0);
			if (a.GetBool("Hide")) { a.ResetTrigger("Hide"); a.Play("Hide"); }
			else if (state.IsName("Hide") && state.normalizedTime >= 1f) a.Play("Hidden");
			else if (state.IsName("Hidden") && a.GetBool("Show")) { a.ResetTrigger("Show"); a.Play("Show"); }
			else if (state.IsName("Show") && state.normalizedTime >= 1f) a.Play(back);
		};
	}

	T Shaman<T>(DamageSource source) where T : BossStateMachine
	{
		Child(bossRoot, "TeleportPoint_1").position = new Vector3(-6f, 0f, 0f);
		Child(bossRoot, "TeleportPoint_2").position = new Vector3(6f, 0f, 0f);
		return Boss<T>(source, 100, Vector3.zero, b => {
			b.gameObject.AddComponent<FlippableObject>();
			b.GetType().GetField("firearm").SetValue(b, Gun(b.gameObject));
			b.GetComponent<DamageableObjectEnemy>().shieldAnimator = Add<Animator>(b.gameObject, "Shield");
			Add<CheckPlayerTrigger>(b.gameObject, "Touch");
		});
	}

	[Fact]
	public void ShamanBlueShootsAndTeleportsNearThePlayerUntilShotDown()
	{
		var boss = Shaman<BossShamanBlueStateMachine>(DamageSource.BossShamanBlue);
		var at = new List<float>();
		var seen = FightToDeath(boss, 8f, () => { Teleports(boss.GetComponent<Animator>(), "Idle")(); if (boss) at.Add(boss.transform.position.x); });
		Assert.Superset(new HashSet<string> { "StateInactive", "StateShooting", "StateTeleporting" }, seen);
		Assert.Contains(-6f, at);   // the teleport point nearest the player
		Assert.True(Shots() > 0);
		AssertNoErrors();
	}

	// The green and red shamans stay shielded and unhurt while a totem lives; with the totem dead
	// the shield breaks and they fight until shot down.
	[Theory]
	[InlineData(typeof(BossShamanGreenStateMachine), "StateTeleporting")]
	[InlineData(typeof(BossShamanRedStateMachine), "StateShooting")]
	public void ShieldedShamanIsUnhurtWhileATotemLives(Type kind, string attack)
	{
		var totem = new GameObject("Totem");
		totem.transform.position = new Vector3(4f, 0f, 0f);
		totem.AddComponent<BoxCollider2D>();
		var totemAnim = totem.AddComponent<Animator>();
		var totemHp = Damageable(totem, DamageSource.Skeleton01, 30, totemAnim);
		totem.AddComponent<AutoShootingCoroutine>().shooterAnimator = totemAnim;
		totem.GetComponent<AutoShootingCoroutine>().shootingPoint = totem.transform;
		totem.GetComponent<AutoShootingCoroutine>().shootingParticleSystem = StandIn.NewPrefab("TotemFx").AddComponent<ParticleSystem>();
		var t = totem.AddComponent<ShamansTotem>();
		t.totemsAnimator = totemAnim;
		t.idleParticleSystem = t.totemShowParticleSystem = StandIn.NewPrefab("TotemFx").AddComponent<ParticleSystem>();
		BossStateMachine boss = kind == typeof(BossShamanGreenStateMachine)
			? Shaman<BossShamanGreenStateMachine>(DamageSource.BossShamanGreen)
			: (BossStateMachine)Shaman<BossShamanRedStateMachine>(DamageSource.BossShamanRed);
		var animator = boss.GetComponent<Animator>();
		var controller = Teleports(animator, "Active");

		CloseIntro();
		StandIn.RunFrames(120);
		Shoot(boss, 50);
		Assert.Equal(100, boss.GetComponent<DamageableObjectEnemy>().Health);
		Assert.Equal("StateShielded", boss.CurrentState.GetType().Name);
		totemHp.Hit(30, Vector3.right, new DamageInfo { type = DamageType.Bullet }, totem.transform.position);
		StandIn.RunFrames(2);
		Assert.False(boss.GetComponent<DamageableObjectEnemy>().shieldAnimator.gameObject.activeSelf);
		Assert.False(boss.GetComponent<DamageableObjectEnemy>().isInvulnerable);
		var seen = FightToDeath(boss, 8f, controller, false);
		Assert.Superset(new HashSet<string> { "StateInactive", attack }, seen);
		AssertNoErrors();
	}

	[Theory]
	[InlineData(typeof(BossSpider01StateMachine), "StateFollowing", "StateAttacking")]
	[InlineData(typeof(BossSpider02StateMachine), "StateDashing", "StateShooting")]
	[InlineData(typeof(BossSpider03StateMachine), "StateShooting", "StateShooting2")]
	public void SpiderBossCyclesItsAttacksUntilShotDown(Type kind, string first, string second)
	{
		var b = Child(bossRoot, "Boss").gameObject;
		b.AddComponent<PolyNavAgent>();
		Gun(b, "Gun");
		var head = Add<Animator>(b, "Head");
		var boss = Machine(b, kind);
		Set(boss, "headAnimator", head);
		Action frame = null;
		if (boss is BossSpider01StateMachine s1) {
			s1.damageCollider = Add<BoxCollider2D>(b, "Body").gameObject.AddComponent<CheckPlayerTrigger>();
			(s1.damageCollider.dealDamage, s1.damageCollider.damageCooldownStart) = (true, 1f);   // as its prefab has them
			s1.headDamageCollider = head.gameObject.AddComponent<CheckPlayerTrigger>();
			// The player stands in its reach only while it strikes.
			frame = () => s1.damageCollider.playerInside = s1.CurrentState.GetType().Name == "StateAttacking";
		}
		if (boss is BossSpider03StateMachine s3) {
			s3.headFirearm = Gun(head.gameObject);
			s3.handFirearms = new List<Firearm> { Gun(b, "HandL"), Gun(b, "HandR") };
		}
		Fitted(boss, SourceOf(kind), 100);
		var seen = FightToDeath(boss, 8f, frame);
		Assert.Superset(new HashSet<string> { "StateInactive", first, second }, seen);
		Assert.Equal(frame != null, data.sessionData.GetHealthPercent() < 100f);
		AssertNoErrors();
	}

	// The sundews shoot aimed bursts and seed volleys; their death takes every other enemy still
	// alive in the room with them.
	[Theory]
	[InlineData(typeof(BossSundew01StateMachine))]
	[InlineData(typeof(BossSundew02StateMachine))]
	public void SundewBossShootsUntilShotDownAndTakesTheRoomsEnemiesWithIt(Type kind)
	{
		var minion = new GameObject("Minion");
		var minionHp = Damageable(minion, DamageSource.Sundew03, 10, minion.AddComponent<Animator>());
		var b = Child(bossRoot, "Boss").gameObject;
		var boss = Machine(b, kind);
		Set(boss, "headFirearm", Gun(b, "Head"));
		Set(boss, "seedsFirearm", Gun(b, "Seeds"));
		Fitted(boss, SourceOf(kind), 100);
		var seen = FightToDeath(boss, 8f);
		Assert.Superset(new HashSet<string> { "StateInactive", "StateShooting", "StateShooting2" }, seen);
		StandIn.RunFrames(10);
		Assert.True(minionHp.isDead);
		Assert.False(minion);
		AssertNoErrors();
	}

	static BossStateMachine Machine(GameObject b, Type kind)
	{
		return (BossStateMachine)typeof(GameObject).GetMethod("AddComponent", Type.EmptyTypes).MakeGenericMethod(kind).Invoke(b, null);
	}

	static DamageSource SourceOf(Type kind) { return (DamageSource)Enum.Parse(typeof(DamageSource), kind.Name.Replace("StateMachine", "")); }

	// The rest of a boss prefab around its machine: collider, animator, damage side, and its ink
	// drop (a custom drop of nothing, so no bubbles are made).
	void Fitted(BossStateMachine boss, DamageSource source, int health)
	{
		var b = boss.gameObject;
		b.AddComponent<BoxCollider2D>();
		boss.head = Child(b, "Neck").gameObject;
		Damageable(b, source, health, b.GetComponent<Animator>() ?? b.AddComponent<Animator>());
		var drop = b.AddComponent<SpawnCollectiblesOnDestroy>();
		drop.isCustomInkDrop = true;
		drop.minNumSpawned = 0;
	}

	// What a controller does with attack triggers: plays the attack, then back to Idle when done
	// (the test plays those states as the controller would).
	static Action Attacks(Animator a, params string[] triggers)
	{
		return () => {
			var state = a.GetCurrentAnimatorStateInfo(0);
			foreach (string t in triggers)
				if (a.GetBool(t) && !state.IsName(t)) { a.ResetTrigger(t); a.Play(t); return; }
			if (state.normalizedTime >= 1f && !state.IsName("Idle")) a.Play("Idle");
		};
	}

	// The main-boss room: the cutscene intro window.
	MainBossUI MainBossRoom()
	{
		world.currentLevel.isMainBossLevel = true;
		return Ui<MainBossUI>();
	}

	// The intro closes on Submit once its hide animation has reached Hidden.
	static void CloseCutscene(MainBossUI w)
	{
		StandIn.RunFrames(2);
		Assert.NotNull(GameObject.Find("PlayerPuppet"));   // the player's still copy beside the story
		Input.SetButton("Submit", true);
		StandIn.RunFrames(1);
		Input.SetButton("Submit", false);
		Assert.Equal(0f, Time.timeScale);
		StandIn.RunFrames(70);
		Assert.Null(GameObject.Find("PlayerPuppet"));
	}

	// The main bosses: the cutscene intro, their attack cycle (and W01BossMain01's shield, 02's
	// crystal regeneration, 03's lightning below 60 %), the victory banner 2 s after the kill and
	// the completed game reported.
	[Theory]
	[InlineData(0, "StateMelee")]
	[InlineData(1, "StateRegenerating")]
	[InlineData(2, "StateMelee")]
	public void MainBossFightsThroughItsAttacksAndItsDeathReportsTheCompletedGame(int number, string special)
	{
		var analytics = new System.Net.HttpListener();
		int port = FreePort();
		analytics.Prefixes.Add("http://127.0.0.1:" + port + "/");
		analytics.Start();
		GameMaster.gm.analyticsAddress = "http://127.0.0.1:" + port + "/event";
		var window = MainBossRoom();
		var crystals = new List<DamageableObjectEnemy>();
		Action frame = null;
		MainBossStateMachine boss = null;
		var at = new Vector3(0f, 8f, 0f);
		if (number == 0) boss = Boss<W01BossMain01>(DamageSource.W01BossMain01, 100, at, b => {
			b.leftFirearm = Gun(b.gameObject, "Left");
			b.rightFirearm = Gun(b.gameObject, "Right");
			b.headAnimator = Anim(b, "Head");
			b.circleAnimator = Anim(b, "Circle");
			b.handLeft = Anim(b, "HandL");
			b.handRight = Anim(b, "HandR");
			b.shieldAnimator = Anim(Child(b.gameObject, "ShieldPivot"), "Shield");
			b.shieldAnimator.transform.parent.gameObject.SetActive(false);
			b.handLeftParticles = Add<ParticleSystem>(b.gameObject, "FxL");
			b.handRightParticles = Add<ParticleSystem>(b.gameObject, "FxR");
			frame = () => { Attacks(b.handLeft, "Attack_01")(); Attacks(b.GetComponent<Animator>(), "Attack_03")(); };
		});
		if (number == 1) boss = Boss<W01BossMain02>(DamageSource.W01BossMain02, 100, at, b => {
			b.jawFirearm = Gun(b.gameObject, "Jaw");
			b.headAnimator = Anim(b, "Head");
			b.pendantAnimator = Anim(b, "PendantFx");
			b.pendantGameObject = Child(b.gameObject, "Pendant").gameObject;
			b.pendantGameObject.AddComponent<AutoShootingCoroutine>().enabled = false;
			b.handsAnimators = new[] { Anim(b, "HandL"), Anim(b, "HandR") };
			b.handsParticles = b.handsAnimators.Select(h => { var fx = Add<ParticleSystem>(h.gameObject, "Fx"); Child(fx.gameObject, "Glow"); return fx; }).ToArray();
			b.crystalsGameObjects = new[] { -4f, 4f }.Select(x => {
				var c = new GameObject("Crystal") { transform = { position = new Vector3(x, 2f, 0f) } };
				crystals.Add(Damageable(c, DamageSource.Skeleton01, 10, c.AddComponent<Animator>()));
				var heal = c.AddComponent<AutoHealingDamagableObjectCoroutine>();
				heal.damageableObjectToBeHealed = b.GetComponent<DamageableObjectEnemy>();
				heal.healthValue = 1;
				heal.timeBetweenHeal = 0.5f;
				heal.enabled = false;
				c.AddComponent<AutoShootingCoroutine>().enabled = false;
				c.SetActive(false);
				return c;
			}).ToArray();
			frame = () => { Attacks(b.headAnimator, "Attack_02")(); Attacks(b.GetComponent<Animator>(), "Attack_01")(); };
		});
		if (number == 2) boss = Boss<W01BossMain03>(DamageSource.W01BossMain03, 100, at, b => {
			b.staffFirearm = Gun(b.gameObject, "Staff");
			b.voltegeAnimators = new[] { Anim(b, "Voltage") };
			b.lightingBoltPrefab = StandIn.NewPrefab("Bolt");
			Add<Animator>(b.lightingBoltPrefab, "Flash");
			b.boltStartPosition = Child(b.gameObject, "BoltStart");
			b.bossWave = Anim(b, "Wave").gameObject;
			frame = Attacks(b.GetComponent<Animator>(), "Attack_01", "Attack_02");
		});

		CloseCutscene(window);
		Assert.False(window.gameObject.activeSelf);
		Assert.Equal(1f, Time.timeScale);
		var seen = StatesSeen(boss, 4f, frame);
		Shoot(boss, 75);   // below 30 % (and 60 %)
		seen.UnionWith(StatesSeen(boss, 4f, frame));
		if (number == 1) {
			Assert.True(boss.damageableObject.isInvulnerable);
			Assert.True(boss.damageableObject.Health > 25);   // the crystals heal it
			foreach (var c in crystals) c.Hit(10, Vector3.right, new DamageInfo { type = DamageType.Bullet }, c.transform.position);
			seen.UnionWith(StatesSeen(boss, 4f, frame));
			Assert.False(boss.damageableObject.isInvulnerable);
		}
		if (number == 0) Assert.True(((W01BossMain01)boss).shieldAnimator.gameObject.activeInHierarchy);
		if (number == 2) Assert.Contains(UnityEngine.Object.FindObjectsOfType<Animator>(), a => a.name == "Flash");
		seen.UnionWith(FightToDeath(boss, 0f, frame, false));
		Assert.Superset(new HashSet<string> { "StateInactive", "StateShooting", special }, seen);
		Assert.True(package.lastPackageOnWorld);
		Assert.Equal(number, EndWorldPanel.bossNumber);
		Assert.False(victory.GetComponentInChildren<Animator>().GetBool("Show"));
		StandIn.RunFrames(130);
		Assert.True(victory.GetComponentInChildren<Animator>().GetBool("Show"));   // 2 s after the kill

		var events = new List<string>();
		for (int i = 0; i < 2; i++) {
			var got = analytics.GetContextAsync();
			Assert.True(got.Wait(5000));
			events.Add(new StreamReader(got.Result.Request.InputStream).ReadToEnd());
			got.Result.Response.Close();
		}
		analytics.Stop();
		Assert.Contains(events, e => e.Contains("eventname=GameCompleted"));
		AssertNoErrors();
	}

	static Animator Anim(Component owner, string name) { return Add<Animator>(owner.gameObject, name); }

	static int FreePort()
	{
		var l = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
		l.Start();
		int port = ((System.Net.IPEndPoint)l.LocalEndpoint).Port;
		l.Stop();
		return port;
	}
}
