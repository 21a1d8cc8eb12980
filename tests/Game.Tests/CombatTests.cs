using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// Combat: the player's gun, projectiles, enemy damage and death, explosions and grenades, combo,
// pickups and drops, in the start's room (StartRoom) with the start's player, gun, grenade and HUD;
// the tests add the room's enemies and their drops.
public class CombatTests : StandInTest
{
	const float X = 60f; // enemies and shots stand this far right, away from the player
	/// <summary>
	/// Null until BuildPrefabs runs. xUnit builds a new test class instance for each test, so each
	/// test that needs them builds them once.
	/// </summary>
	GameObject enemyPrefab, inkPrefab, healthPrefab;
	/// <summary>
	/// Each access resolves GameData again. In
	/// TheFirstLevelStartKeepsTheHeldGunInWorldZeroAndTheResetThenSwapsIt, `gun` therefore returns
	/// the new firearm after the reset, while `held` keeps the old one.
	/// </summary>
	GameData gameData => GameData.FindInstance();
	SessionData session => gameData.sessionData;
	Inventory inventory => session.inventory;
	PlatformerCharacter2D player => session.player;
	PlayerWeaponController weapon => player.GetComponent<PlayerWeaponController>();
	Firearm gun => weapon.firearm;
	Granades grenades => player.GetComponent<Granades>();
	ComboSystem combo => GameMaster.gm.comboSystem;
	/// <summary>
	/// Read through the current gun. Shot and the ricochet fragments therefore use whatever ammo
	/// the held weapon carries.
	/// </summary>
	GameObject ammoPrefab => gun.ammo;
	/// <summary>
	/// The player's first default grenade. Blast instantiates it as a ready explosion.
	/// </summary>
	GameObject grenadePrefab => player.defaultGrenades[0];

	/// <summary>
	/// SetParent with worldPositionStays false keeps the default local position, so a child made
	/// here sits on its parent's position. The tag is only assigned when one is given.
	/// </summary>
	static GameObject Obj(string name, Transform parent = null, string tag = null)
	{
		GameObject go = new GameObject(name);
		if (parent) go.transform.SetParent(parent, false);
		if (tag != null) go.tag = tag;
		return go;
	}

	static T Add<T>(GameObject go) where T : Component { return go.AddComponent<T>(); }

	/// <summary>
	/// A prefab with a dynamic Rigidbody2D and a CircleCollider2D. It is the base for the ink and
	/// health drops, the enemy spit and the grenade pieces.
	/// </summary>
	static GameObject Body(string name)
	{
		GameObject p = StandIn.NewPrefab(name);
		p.AddComponent<Rigidbody2D>();
		p.AddComponent<CircleCollider2D>();
		return p;
	}

	/// <summary>
	/// A particle system on its own prefab, used to fill the particle slots that the components
	/// under test play.
	/// </summary>
	static ParticleSystem Fx(string name) { return StandIn.NewPrefab(name).AddComponent<ParticleSystem>(); }

	// The room's enemy and the ink and health it drops, made once the start has run.
	void BuildPrefabs()
	{
		inkPrefab = Body("Ink");
		healthPrefab = Body("Health");
		// Both drops get the same Graphics child with an Animator and the same three particle
		// slots. The chained assignment sets both velocity ranges to 0.
		foreach (GameObject c in new[] { inkPrefab, healthPrefab }) {
			StandIn.NewPrefab("Graphics", c.transform).AddComponent<Animator>();
			Collectible col = c.AddComponent<Collectible>();
			col.particleConsumed = Fx("Consumed");
			col.particleDestroyed = Fx("Destroyed");
			col.particleOnConsumption = Fx("OnConsumption");
			col.velocityXRange = col.velocityYRange = 0;
		}
		// Only the health drop is marked as a healer.
		// WithTheModifierEveryKillAlsoDropsAHealthOrbOfThatSize tells the orb apart from ink by
		// this flag.
		healthPrefab.GetComponent<Collectible>().isHealer = true;

		enemyPrefab = StandIn.NewPrefab("Enemy");
		enemyPrefab.tag = "Enemy";
		// The Enemy layer matters: Fly raycasts with a mask of this layer only, so a target on
		// another layer would never be reached.
		enemyPrefab.layer = LayerMask.NameToLayer("Enemy");
		enemyPrefab.AddComponent<Rigidbody2D>().isKinematic = true;
		enemyPrefab.AddComponent<BoxCollider2D>();
		DamageableObjectEnemy en = enemyPrefab.AddComponent<DamageableObjectEnemy>();
		en.fxOnHit = Fx("EnemyHit");
		en.fxOnDeath = Fx("EnemyDeath");
		en.burningParticles = Fx("Burning");
		en.hitNumberPoint = StandIn.NewPrefab("HitNumberPoint", enemyPrefab.transform).transform;
		en.animator = StandIn.NewPrefab("Graphics", enemyPrefab.transform).AddComponent<Animator>();
		en.soundImpact = Scenes.Sound("SoundImpact");
		en.soundDeath = Scenes.Sound("SoundDeath");
		// Kills are credited to this source. AKillCountsForTheComboStatsAndRoomAndDropsInk checks
		// heroStats.winCount at the Spider index.
		en.damageInfo.source = DamageSource.Spider;
		en.randomizeInitialAnimationTime = false;
		// Immovable, so a hit does not move the enemy and position-based setups stay put.
		// AHitPushesTheEnemyBackUnlessThatWouldTakeItOffALedge clears it on its own enemy.
		en.isImmovable = true;
		// The enemy spawns inkPrefab and healthPrefab through this component when it is destroyed.
		SpawnCollectiblesOnDestroy drops = enemyPrefab.AddComponent<SpawnCollectiblesOnDestroy>();
		drops.spawnedCollectible = inkPrefab;
		drops.healthCollectible = healthPrefab;
	}

	/// <summary>
	/// Positions the enemy at X + x on the ground line. For example, Enemy(1) stands at 61, one
	/// unit right of a Shot() at 60. The player's hitNumber is handed over, so hits on it spawn the
	/// HitNumber that the close-range test reads.
	/// </summary>
	internal DamageableObjectEnemy Enemy(float x, int health = 100)
	{
		if (!enemyPrefab) BuildPrefabs();
		DamageableObjectEnemy e = UnityEngine.Object.Instantiate(enemyPrefab, new Vector3(X + x, 0, 0), Quaternion.identity).GetComponent<DamageableObjectEnemy>();
		e.Health = health;
		e.hitNumber = player.hitNumber;
		return e;
	}

	Ammo Shot(float x = 0f, Action<Ammo> setup = null)
	{
		// Builds a player revolver shot with a fixed hitDamage of 20 and a velocity of 20 to the
		// right. The setup callback runs before the single frame, so its changes are in place when
		// the shot's first frame runs.
		Ammo a = UnityEngine.Object.Instantiate(ammoPrefab, new Vector3(X + x, 0, 0), Quaternion.identity).GetComponent<Ammo>();
		a.damageInfo.source = DamageSource.Player;
		a.damageInfo.weaponType = WeaponType.Revolver;
		a.hitDamage = 20;
		a.GetComponent<Rigidbody2D>().velocity = new Vector2(20, 0);
		setup?.Invoke(a);
		StandIn.RunFrames(1);
		return a;
	}

	/// <summary>
	/// Calls the trigger handler directly, with no physics step. The target's collider comes from
	/// the GameObject of whatever component is passed, so passing a child's Transform hits that
	/// child's collider.
	/// </summary>
	static void Hit(Ammo shot, Component target) { shot.OnTriggerEnter2D(target.GetComponent<Collider2D>()); }

	static int Count<T>() where T : UnityEngine.Object { return UnityEngine.Object.FindObjectsOfType<T>().Length; }

	/// <summary>
	/// Reads the session's hero stat at the enum's index.
	/// </summary>
	int Stat(HeroStats.StatsNames s) { return session.heroStats.statsValues[(int)s]; }

	// ---- 1. player weapon ----

	// Aims with the stick (its y points down) and waits for the gun to turn.
	static void Aim(float x, float y)
	{
		Input.SetAxis("AimX", x);
		Input.SetAxis("AimY", y);
		// Thirty frames give the gun time to turn to the new aim before the test measures it.
		StandIn.RunFrames(30);
	}

	// An enemy this far from the gun along the aim.
	DamageableObjectEnemy EnemyAlong(Vector3 aim, float distance, int health = 100)
	{
		DamageableObjectEnemy e = Enemy(0, health);
		// Puts the enemy `distance` units from the gun along the unit aim, so a shot leaving along
		// that aim meets it.
		e.transform.position = gun.transform.position + aim * distance;
		return e;
	}

	// The flight of a shot or grenade (no simulation): it reaches the first enemy along its velocity and touches it.
	static DamageableObjectEnemy Fly(Ammo shot)
	{
		// Casts 50 units along the shot's velocity against the Enemy layer only. On a hit, it
		// moves the shot to the contact point and fires its trigger. With nothing in reach, it
		// returns null and the shot is untouched.
		RaycastHit2D hit = Physics2D.Raycast(shot.transform.position, shot.GetComponent<Rigidbody2D>().velocity, 50f, 1 << LayerMask.NameToLayer("Enemy"));
		if (hit.collider) { shot.transform.position = hit.point; Hit(shot, hit.collider); }
		return hit.collider ? hit.collider.GetComponent<DamageableObjectEnemy>() : null;
	}

	// A save with every gun's skill bought and the gun at this place of the loadout chosen.
	static void SavedGun(int choice)
	{
		// Marks the three gun skills as bought and stores the loadout index. The tests use 0 for
		// the revolver up to 3 for the bazooka.
		foreach (string unlock in new[] { "UnlockShotgun", "UnlockSniperRifle", "UnlockBazooka" }) PlayerPrefs.SetInt(unlock, 1);
		PlayerPrefs.SetInt("HC.Weapon", choice);
		PlayerPrefs.Save();
	}

	// The gun turns to the crosshair on either side, level and upward: the shot leaves toward it at
	// the gun's speed of 20 and hits the enemy standing there.
	[Theory]
	[InlineData(1f, 0f)]
	[InlineData(-1f, 0f)]
	[InlineData(0.6f, -0.8f)]
	[InlineData(-0.6f, -0.8f)]
	public void AnAimedShotLeavesTowardTheCrosshairAndHitsTheEnemyThere(float x, float y)
	{
		StartRoom();
		// The stick's y points down, so the world aim negates it. For example, the input (0.6,
		// -0.8) aims up-right at (0.6, 0.8).
		Vector3 aim = new Vector3(x, -y, 0);
		Aim(x, y);
		DamageableObjectEnemy enemy = EnemyAlong(aim, 8);
		// The crosshair must lie along the aim from the fire point, to three decimals.
		Assert.Equal(0f, Vector3.Distance(aim, (player.crosshair.transform.position - weapon.firePoint.position).normalized), 3);
		Input.SetButton("Fire1", true);
		StandIn.RunFrames(2);
		Ammo[] shots = UnityEngine.Object.FindObjectsOfType<Ammo>();
		Assert.Single(shots);
		Assert.Equal(DamageSource.Player, shots[0].damageInfo.source);
		// The shot's velocity is the unit aim times the gun's speed of 20, for example (12, 16)
		// for the upward-right case.
		Assert.Equal(0f, Vector3.Distance(aim * 20, shots[0].GetComponent<Rigidbody2D>().velocity), 3);
		// A full clip holds 10, as the reload test shows, so one shot leaves 9.
		Assert.Equal(9, gun.actualClipSize);
		Assert.True(GameObject.FindWithTag("MainCamera").GetComponent<CameraShake>().Shaking);
		Assert.Same(enemy, Fly(shots[0]));
		// The gun's own shot deals 10 in world 0, the damage that
		// TheFirstLevelStartKeepsTheHeldGunInWorldZeroAndTheResetThenSwapsIt reads from GetDamage,
		// so health goes from 100 to 90.
		Assert.Equal(90, enemy.Health);
		AssertNoErrors();
	}

	// Each gun of the loadout has its own name there; the shotgun fires five pellets over 20 degrees.
	[Theory]
	[InlineData(0, "Revolver", 1)]
	[InlineData(1, "Shotgun", 5)]
	[InlineData(2, "Sniper rifle", 1)]
	[InlineData(3, "Bazooka", 1)]
	public void EachSavedGunIsNamedAndTheShotgunFiresSeveralPellets(int choice, string name, int pellets)
	{
		SavedGun(choice);
		StartRoom();
		Aim(1f, 0f);
		Input.SetButton("Fire1", true);
		StandIn.RunFrames(2);
		// The displayed name is the localized text of "Item." plus the default weapon's ItemInfo
		// name.
		Assert.Equal(name, SmartLocalization.LanguageManager.Instance.GetTextValue("Item." + player.defaultWeapon.GetComponent<ItemInfo>().nameOfItem));
		Ammo[] shots = UnityEngine.Object.FindObjectsOfType<Ammo>();
		Assert.Equal(pellets, shots.Length);
		// The angle of each pellet's velocity, in degrees. After sorting, the last minus the first
		// is the width of the fan, and for a single shot it is 0.
		float[] angles = Array.ConvertAll(shots, a => Mathf.Atan2(a.GetComponent<Rigidbody2D>().velocity.y, a.GetComponent<Rigidbody2D>().velocity.x) * Mathf.Rad2Deg);
		Array.Sort(angles);
		// The fan is 20 degrees, give or take the spread of half a degree.
		Assert.InRange(angles[^1] - angles[0], pellets > 1 ? 19.5f : 0f, pellets > 1 ? 20.5f : 0f);
	}

	// The bazooka's round blasts where it strikes: the enemy just behind the one it hits is hurt too.
	[Fact]
	public void ABazookaRoundAlsoHurtsTheEnemyBehindItsTarget()
	{
		SavedGun(3);
		StartRoom();
		Aim(1f, 0f);
		// The target stands 8 units to the right and the second enemy one unit beyond it, within
		// the round's blast.
		DamageableObjectEnemy target = EnemyAlong(Vector3.right, 8), behind = EnemyAlong(Vector3.right, 9);
		Input.SetButton("Fire1", true);
		StandIn.RunFrames(2);
		Assert.Same(target, Fly(UnityEngine.Object.FindObjectOfType<Ammo>()));
		// Above 50 damage on the struck enemy, while the enemy behind only needs to be hurt and
		// not killed.
		Assert.InRange(target.Health, 1, 49);
		Assert.InRange(behind.Health, 1, 99);
		AssertNoErrors();
	}

	/// <summary>
	/// With a fire rate of 5, held fire can repeat every 0.2 s. Thirty frames span half a second
	/// here, judging by the DamageTime test, whose 0.5 s slow-down is over within 32 frames. Rapid
	/// fire then shoots at 0, 0.2 and 0.4 s, which makes 3 shots. A single shot fires without rapid
	/// fire, and also with a 0.3 s spin-up.
	/// </summary>
	[Theory]
	[InlineData(false, 0f, 1)]
	[InlineData(true, 0f, 3)]
	[InlineData(true, 0.3f, 1)]
	public void HeldFireRepeatsOnlyForRapidfireAndAfterTheSpinUp(bool rapidfire, float spinUp, int shots)
	{
		StartRoom();
		gun.rapidfire = rapidfire;
		gun.fireRate = 5;
		gun.accelerationTime = gun.actualAccelerationTime = spinUp;
		Input.SetButton("Fire1", true);
		StandIn.RunFrames(30);
		Assert.Equal(shots, Count<Ammo>());
	}

	[Fact]
	public void AnEmptyClipDoesNotFireAndReloadRefillsItAfterTheReloadTime()
	{
		StartRoom();
		// An empty clip makes held fire produce no shot. Reload still reports isReloading with the
		// clip at 0 after 30 frames, and has refilled it to 10 after 65.
		gun.actualClipSize = 0;
		Input.SetButton("Fire1", true);
		StandIn.RunFrames(3);
		Assert.Equal(0, Count<Ammo>());
		Input.SetButton("Fire1", false);
		Input.SetButton("Reload", true);
		StandIn.RunFrames(30);
		Assert.True(gun.isReloading);
		Assert.Equal(0, gun.actualClipSize);
		StandIn.RunFrames(35);
		Assert.False(gun.isReloading);
		Assert.Equal(10, gun.actualClipSize);
	}

	[Fact]
	public void SpreadGrowsUpToItsMaximumWhileFiringAndFallsBackAfter()
	{
		StartRoom();
		gun.rapidfire = true;
		gun.fireRate = 5;
		// The clip is raised to 100 so it cannot run dry during the 150 frames of held fire, which
		// would stop the spread from growing.
		gun.ChangeClipSize(100);
		Input.SetButton("Fire1", true);
		StandIn.RunFrames(150);
		// The spread is capped at 1. It is back near half after 30 frames without firing, and at 0
		// after 90.
		Assert.Equal(1f, gun.actualSpread);
		Input.SetButton("Fire1", false);
		StandIn.RunFrames(30);
		Assert.InRange(gun.actualSpread, 0.4f, 0.6f);
		StandIn.RunFrames(60);
		Assert.Equal(0f, gun.actualSpread);
	}

	// The weapon's first LevelStart scales the gun it holds by 1.6 in world index 1 only (the room
	// start is in world 0). The player's own Start (ResetPlayer) runs after the loader's Start and
	// swaps that gun for a fresh default one.
	[Fact]
	public void TheFirstLevelStartKeepsTheHeldGunInWorldZeroAndTheResetThenSwapsIt()
	{
		StartRoom(1);
		// The gun is captured before the first frames run. The asserts then show it kept its
		// damage of 10, with no 1.6 scaling in world 0, and that the player now holds a different
		// firearm with the same damage.
		Firearm held = gun;
		StandIn.RunFrames(4);
		Assert.Equal(0, World.FindInstance().worldIndex);
		Assert.Equal(10, held.GetDamage());
		Assert.NotSame(held, gun);
		Assert.Equal(10, gun.GetDamage());
		AssertNoErrors();
	}

	// ---- 2. projectile hits ----

	[Fact]
	public void AShotDamagesTheEnemyItHitsAndIsDestroyed()
	{
		StartRoom();
		// The enemy at X + 1 takes the shot's 20, leaving 80. Unity's overloaded bool then reports
		// the destroyed shot as false.
		DamageableObjectEnemy enemy = Enemy(1);
		Ammo shot = Shot();
		Hit(shot, enemy);
		StandIn.RunFrames(1);
		Assert.Equal(80, enemy.Health);
		Assert.False(shot);
		AssertNoErrors();
	}

	[Fact]
	public void AHitOnTheBackColliderDoublesTheDamageOfThatHitOnly()
	{
		StartRoom();
		DamageableObjectEnemy enemy = Enemy(1);
		// A child named TankBackCollider, tagged Enemy, with its own collider. The piercing shot
		// survives this hit, which lets the test check that its hitDamage stays 20 while the enemy
		// loses 40 (100 to 60).
		GameObject back = Obj("TankBackCollider", enemy.transform, "Enemy");
		Add<BoxCollider2D>(back);
		Ammo shot = Shot(0, a => a.isPiercing = true);
		Hit(shot, back.transform);
		Assert.Equal(60, enemy.Health);
		Assert.Equal(20, shot.hitDamage);
	}

	[Fact]
	public void AFarHitLosesDamageWithDistance()
	{
		StartRoom();
		DamageableObjectEnemy enemy = Enemy(10);
		Ammo shot = Shot(0, a => { a.reduceDamageOverDistance = true; a.damageReductionFactor = 2; });
		// The shot is moved 10 units from where it spawned and left for one frame before the hit,
		// so the distance it has covered is 10.
		shot.transform.position = new Vector3(X + 10, 0, 0);
		StandIn.RunFrames(1);
		Hit(shot, enemy);
		// 20 * 1/10 * 10 / 2
		Assert.Equal(90, enemy.Health);
	}

	[Fact]
	public void ACloseHitWithTheCloseRangeModifierIsCriticalAndShownInRed()
	{
		StartRoom();
		// Modifier slot 90 set to 5 turns this point-blank hit into 40 damage (100 to 60). The
		// HitNumber shows "40" in pure red.
		inventory.modifiers[90] = 5;
		DamageableObjectEnemy enemy = Enemy(1);
		StandIn.RunFrames(1);
		Hit(Shot(), enemy);
		Assert.Equal(60, enemy.Health);
		HitNumber number = UnityEngine.Object.FindObjectOfType<HitNumber>();
		Assert.Equal("40", number.txt);
		Assert.Equal(new Color(1, 0, 0, 1), number.color);
	}

	[Theory]
	[InlineData(6, true, false)]
	[InlineData(81, false, true)]
	public void FireAndIceModifiersIgniteOrFreezeTheTarget(int modifier, bool burning, bool frozen)
	{
		StartRoom();
		// Slot 6 at 100 is expected to ignite the target, and slot 81 at 100 to freeze it. Each
		// case checks that the other state stays off.
		inventory.modifiers[modifier] = 100;
		DamageableObjectEnemy enemy = Enemy(1);
		StandIn.RunFrames(1);
		Hit(Shot(), enemy);
		Assert.Equal(burning, enemy.isBurning);
		Assert.Equal(frozen, enemy.isFrozen);
	}

	[Fact]
	public void APiercingShotKillingTwoCountsAMultikillExtendsTheComboAndHealsPerKill()
	{
		StartRoom();
		// Max health is raised to 150 so that the kill heals can climb above the starting 100. The
		// second hit on `a` lands on an already dead enemy and must not count again: the two
		// deaths give exactly one multikill and 10 health (100 to 110).
		session.playerData.MaxHealth = 150;
		inventory.modifiers[27] = 100;
		inventory.modifiers[73] = 5;
		gameData.playerParameters[35].value = 1;
		DamageableObjectEnemy a = Enemy(1, 10), b = Enemy(2, 10);
		Ammo shot = Shot();
		Hit(shot, a);
		Hit(shot, a);
		Hit(shot, b);
		Assert.True(a.isDead && b.isDead);
		Assert.Equal(1, Stat(HeroStats.StatsNames.MultiKills));
		Assert.True(combo.isMultiKillCombo);
		Assert.Equal(0.4f, combo.multiKillComboTime, 3);
		// The shot is destroyed before the health is read.
		shot.DestroyMe();
		Assert.Equal(110, session.playerData.Health);
	}

	[Fact]
	public void AShotExpiresAfterItsLifetimeAndAMissCostsHealthWithTheModifier()
	{
		StartRoom();
		// The shot is still alive after 30 frames and gone after 65. With slot 72 at 5, the miss
		// costs 5 health, taking it from 100 to 95.
		inventory.modifiers[72] = 5;
		Ammo shot = Shot();
		StandIn.RunFrames(30);
		Assert.True(shot);
		StandIn.RunFrames(35);
		Assert.False(shot);
		Assert.Equal(95, session.playerData.Health);
	}

	[Fact]
	public void WithTheModifierPlayerShotsShootDownEnemyShots()
	{
		StartRoom();
		// Slot 87 lets player shots hit enemy shots. The spit is tagged EnemyAmmo and placed at x
		// = 1, apart from X.
		inventory.modifiers[87] = 1;
		GameObject spit = Body("Spit");
		spit.tag = "EnemyAmmo";
		Ammo spitAmmo = spit.AddComponent<Ammo>();
		spitAmmo.damageInfo.source = DamageSource.Spider;
		spitAmmo.fxAmmoHit = Fx("SpitHit");
		GameObject enemyShot = UnityEngine.Object.Instantiate(spit, new Vector3(1, 0, 0), Quaternion.identity);
		Ammo shot = Shot();
		Hit(shot, enemyShot.transform);
		StandIn.RunFrames(1);
		Assert.False(enemyShot);
		Assert.True(shot);
	}

	[Fact]
	public void AnEnemyShotHurtsThePlayerAndBreaksTheCombo()
	{
		StartRoom();
		// One combo hit first, so that the break by damage can be seen as the combo dropping to 0
		// and ComboBreakDamage counting 1.
		combo.AddHit(new DamageInfo());
		// A Shot turned into an enemy shot by its Spider source and 15 damage, which takes the
		// player from 100 to 85.
		Ammo spit = Shot(0, a => { a.damageInfo.source = DamageSource.Spider; a.hitDamage = 15; });
		Hit(spit, player);
		StandIn.RunFrames(1);
		Assert.False(spit);
		Assert.Equal(85, session.playerData.Health);
		Assert.Equal(0, combo.actualCombo);
		Assert.Equal(1, Stat(HeroStats.StatsNames.ComboBreakDamage));
	}

	[Fact]
	public void ARicochetingShotBouncesOffAWallAndSpawnsItsFragments()
	{
		StartRoom();
		// Slot 46 at 2 lets the shot ricochet. The wall, tagged Collision, stands at X + 5 and is
		// 20 tall. The shot, from X + 4 moving at (20, 20), hits it and has its x velocity
		// reversed to (-20, 20). Its 3 fragments plus the shot make 4 Ammo objects.
		inventory.modifiers[46] = 2;
		GameObject wall = Obj("Wall", null, "Collision");
		wall.transform.position = new Vector3(X + 5, 0, 0);
		Add<BoxCollider2D>(wall).size = new Vector2(1, 20);
		Ammo shot = Shot(4, a => {
			a.isRicocheting = true;
			a.GetComponent<Rigidbody2D>().velocity = new Vector2(20, 20);
			a.createdProjectiles = ammoPrefab;
			a.minAmmountOfAdditionalProjectiles = a.maxAmmountOfAdditionalProjectiles = 3;
		});
		Hit(shot, wall.transform);
		StandIn.RunFrames(1);
		Assert.True(shot);
		Assert.Equal(new Vector2(-20, 20), shot.GetComponent<Rigidbody2D>().velocity);
		Assert.Equal(4, Count<Ammo>());
	}

	[Fact]
	public void ACollisionProxyPassesTheHitToItsShot()
	{
		StartRoom();
		DamageableObjectEnemy enemy = Enemy(1);
		Ammo shot = Shot();
		GameObject part = Obj("Tip", shot.transform);
		Add<CircleCollider2D>(part);
		// The Tip child has its own collider and forwards its triggers to the shot. SendMessage
		// calls OnTriggerEnter2D on the child's components, and the shot deals its 20 (100 to 80).
		Add<CollisionProxy>(part).receiver = shot;
		part.SendMessage("OnTriggerEnter2D", enemy.GetComponent<Collider2D>());
		Assert.Equal(80, enemy.Health);
	}

	// ---- 3. enemy damage and death ----

	[Fact]
	public void BurningDealsATickEveryHalfSecondUntilItGoesOut()
	{
		StartRoom();
		DamageableObjectEnemy enemy = Enemy(1);
		StandIn.RunFrames(1);
		// Burning for 1.1 s. The health ranges leave room for a tick to fall on either side of a
		// frame: some damage after 32 frames, more after 70, and by then the fire is out.
		enemy.Ignite(5, 1.1f, new DamageInfo { source = DamageSource.Player });
		StandIn.RunFrames(32);
		Assert.InRange(enemy.Health, 94, 97);
		StandIn.RunFrames(38);
		Assert.InRange(enemy.Health, 88, 94);
		Assert.False(enemy.isBurning);
	}

	[Fact]
	public void FreezingStopsTheEnemysBehavioursAndAnimatorsUntilItThaws()
	{
		StartRoom();
		DamageableObjectEnemy enemy = Enemy(1);
		// DealDamageOnContact stands for any behaviour of the enemy. Freezing disables it along
		// with the animator, and after 65 frames, past the 1 s freeze, both are enabled again.
		DealDamageOnContact touch = Add<DealDamageOnContact>(enemy.gameObject);
		StandIn.RunFrames(1);
		enemy.SetIsFrozen(true, 1f);
		Assert.False(touch.enabled);
		Assert.False(enemy.animator.enabled);
		StandIn.RunFrames(65);
		Assert.False(enemy.isFrozen);
		Assert.True(touch.enabled && enemy.animator.enabled);
	}

	[Fact]
	public void AKillCountsForTheComboStatsAndRoomAndDropsInk()
	{
		StartRoom();
		session.playerData.MaxHealth = 150;
		// The FirearmKillHP modifier at 3 heals 3 per firearm kill: 100 to 103, with max health
		// 150 so nothing is capped.
		inventory.modifiers[(int)Inventory.Modifier.FirearmKillHP] = 3;
		DamageableObjectEnemy enemy = Enemy(1, 10);
		PersistentObject persistent = Add<PersistentObject>(enemy.gameObject);
		Ammo shot = Shot(0, a => a.damageInfo.weaponType = WeaponType.Shotgun);
		Hit(shot, enemy);
		StandIn.RunFrames(10);
		Assert.False(enemy);
		Assert.True(persistent.isDestroyed);
		Assert.Equal(1, combo.actualCombo);
		Assert.Equal(1, Stat(HeroStats.StatsNames.ShotgunKills));
		Assert.Equal(1, session.heroStats.winCount[(int)DamageSource.Spider]);
		Assert.Equal(103, session.playerData.Health);
		// The three Collectible objects are the ink bubbles of the kill, the count that
		// AKillDropsItsInkSplitInBubblesMoreWithCombo also expects.
		Assert.Equal(3, Count<Collectible>());
	}

	[Fact]
	public void AKillByADroneShotCountsAsASuperPowerKill()
	{
		StartRoom();
		DamageableObjectEnemy enemy = Enemy(1, 10);
		// The drone weapon type is enough to mark the kill as a super power kill.
		Hit(Shot(0, a => a.damageInfo.weaponType = WeaponType.Drone), enemy);
		Assert.True(enemy.killedWithSuperPower);
		Assert.Equal(1, Stat(HeroStats.StatsNames.SuperPowerKills));
	}

	// The sniper rifle bought in the handbook (after Reload speed) opens its challenge and is chosen in the
	// loadout; in the run each rifle kill counts once, the tenth completes the challenge and its banner shows.
	[Fact]
	public void SniperRifleKillsAfterItsUnlockCompleteTheSniperChallenge()
	{
		// A save past the tutorial.
		PlayerPrefs.SetInt("ContextualTutorialStep2", (int)TutorialUI.LinearTutorialStep.NumSteps);
		PlayerPrefs.Save();
		StartMenu();
		// Two skill points pay for the two purchases. In the loop, each skill is first selected by
		// its row under Basic and then bought with the right-hand button, with Reload speed bought
		// before the rifle.
		gameData.actualSkillPointCounter = 2;
		UpgradeHeroUI handbook = Desk<UpgradeHeroUI>("HandBook");
		foreach (string skill in new[] { "ReloadSpeed", "UnlockSniperRifle" }) {
			EventSystem.current.SetSelectedGameObject(handbook.transform.Find("Basic/" + skill).gameObject);
			handbook.mainMenu.buttons.RightButtons[0].GetComponent<Button>().OnPointerClick(null);
		}
		GameData.Challenge sniper = gameData.challenges[(int)GameData.ChallengeType.SniperRifleKills];
		Assert.True(sniper.isUnlocked);
		ClickOn(Ui<DeskPanel>(), "Loadout");
		PushMenu(1f, Ui<LoadoutPanel>().transform.Find("Weapon").gameObject);
		Assert.Equal("Sniper rifle", Ui<LoadoutPanel>().weaponText.text);
		PlayFromDesk();
		Assert.Equal(WeaponType.SniperRifle, gun.weaponType);
		Aim(1f, 0f);
		// Each pass places a 30-health enemy 8 to the right. It snapshots the existing Ammo so
		// that Fly gets only the new shot, then checks the kill and the running count. The
		// challenge must complete exactly on the tenth kill. The reload and 120 frames make sure
		// the next pass can fire again.
		for (int kills = 1; kills <= 10; kills++) {
			DamageableObjectEnemy enemy = EnemyAlong(Vector3.right, 8, 30);
			Ammo[] before = UnityEngine.Object.FindObjectsOfType<Ammo>();
			Input.SetButton("Fire1", true);
			StandIn.RunFrames(2);
			Input.SetButton("Fire1", false);
			Fly(Array.Find(UnityEngine.Object.FindObjectsOfType<Ammo>(), shot => Array.IndexOf(before, shot) < 0));
			Assert.Equal((true, kills, kills == 10), (enemy.isDead, Stat(HeroStats.StatsNames.SniperRifleKills), sniper.isCompleted));
			Press("Reload");
			StandIn.RunFrames(120);
		}
		// The challenge banner's Animator is Visible and its title reads Marksman.
		Assert.True(GameMaster.gm.inGameUi.legendsGui.GetComponentInChildren<Animator>().GetBool("Visible"));
		Assert.Equal("Marksman", GameMaster.gm.inGameUi.legendsGui.transform.Find("Title").GetComponent<Text>().text);
		AssertNoErrors();
	}

	[Theory]
	[InlineData(true, 0.5f)]
	[InlineData(false, 0f)]
	public void AHitPushesTheEnemyBackUnlessThatWouldTakeItOffALedge(bool ground, float push)
	{
		StartRoom();
		DamageableObjectEnemy enemy = Enemy(1);
		// Pushing is enabled on this enemy only. The floor sits one unit below it and is 20 wide.
		// With the floor, the hit moves it from X + 1 to X + 1.5. Without it, the push would leave
		// no ground, so it stays at X + 1.
		enemy.isImmovable = false;
		if (ground) {
			GameObject floor = Obj("Floor");
			floor.transform.position = new Vector3(X, -1, 0);
			Add<BoxCollider2D>(floor).size = new Vector2(20, 1);
		}
		StandIn.RunFrames(1);
		Hit(Shot(), enemy);
		Assert.Equal(X + 1 + push, enemy.transform.position.x, 3);
	}

	[Theory]
	[InlineData(79, false)]
	[InlineData(80, true)]
	public void TheBossBarWarnsFromAFifthOfTheBossHealthDown(int damage, bool warning)
	{
		StartRoom();
		GameObject barObject = GameMaster.gm.inGameUi.bossHealthBar;
		Animator barAnimator = barObject.GetComponentInChildren<Animator>(true);
		// A boss at 100 health. Damage of 79 leaves 21, with no warning; damage of 80 leaves 20, a
		// fifth, and the bar's Warning flag is set.
		DamageableObjectEnemy boss = Enemy(1f, 100);
		// A boss is what has a boss machine; its fight (BossTests) is kept off here.
		boss.gameObject.AddComponent<BossStateMachine>().enabled = false;
		StandIn.RunFrames(1);
		Assert.True(barObject.activeSelf && barAnimator.GetBool("Visible"));
		boss.Hit(damage, Vector3.zero, new DamageInfo { source = DamageSource.Player }, boss.transform.position);
		Assert.Equal(100 - damage, boss.Health);
		Assert.Equal(warning, barAnimator.GetBool("Warning"));
		AssertNoErrors();
	}

	// ---- 4. explosions and grenades ----

	[Fact]
	public void AThrownGrenadeExplodesAndDamagesTheEnemyInReachOnly()
	{
		StartRoom();
		DamageableObjectEnemy near = Enemy(0), far = Enemy(0);
		// The near enemy stands 1.5 from the fire point, inside the blast; the far one stands 10
		// away.
		near.transform.position = weapon.firePoint.position + new Vector3(1.5f, 0, 0);
		far.transform.position = weapon.firePoint.position + new Vector3(10, 0, 0);
		Input.SetButton("SuperPower2", true);
		StandIn.RunFrames(1);
		// One throw leaves 2 grenades. The 70 frames afterwards cover the grenade's flight and
		// explosion.
		Assert.Equal(2, grenades.AvailableUsages);
		StandIn.RunFrames(70);
		Assert.True(near.Health < 100);
		Assert.Equal(100, far.Health);
		Assert.Equal(1, Stat(HeroStats.StatsNames.GrenadesUsed));
		AssertNoErrors();
	}

	// Thrown along the gun, a grenade lands on the crosshair's side: on the enemy there, and its blast
	// spares the one behind.
	[Theory]
	[InlineData(1f)]
	[InlineData(-1f)]
	public void AGrenadeLandsOnTheCrosshairsSide(float side)
	{
		StartRoom();
		Aim(side, 0f);
		// One enemy stands 6 along the aimed side and one 6 on the opposite side. The grenade is
		// told apart from other Ammo by its Explosion component.
		DamageableObjectEnemy there = EnemyAlong(Vector3.right * side, 6), behind = EnemyAlong(Vector3.left * side, 6);
		Input.SetButton("SuperPower2", true);
		StandIn.RunFrames(1);
		Assert.Same(there, Fly(Array.Find(UnityEngine.Object.FindObjectsOfType<Ammo>(), a => a.GetComponent<Explosion>())));
		StandIn.RunFrames(2);
		Assert.True(there.Health < 100);
		Assert.Equal(100, behind.Health);
		AssertNoErrors();
	}

	// The incendiary grenade, its skill bought and chosen in the save.
	[Fact]
	public void AnIncendiaryGrenadeThrownBesideAnEnemyBurnsItAndSparesThePlayer()
	{
		// The skill is marked as bought and the incendiary grenade is chosen at loadout index 1,
		// before the room starts.
		PlayerPrefs.SetInt("UnlockIncendiaryGranade", 1);
		PlayerPrefs.SetInt("HC.Grenade", 1);
		PlayerPrefs.Save();
		StartRoom();
		DamageableObjectEnemy near = Enemy(0);
		near.transform.position = weapon.firePoint.position + new Vector3(1.5f, 0, 0);
		Input.SetButton("SuperPower2", true);
		StandIn.RunFrames(70);
		AssertNoErrors();
		Assert.True(near.Health < 100);
		Assert.True(near.isBurning);
	}

	/// <summary>
	/// The grenade prefab, forced to explode. The setup callback edits the Explosion before
	/// DestroyMe, and the tests read damage right after Blast returns.
	/// </summary>
	Explosion Blast(float x, Action<Explosion> setup = null)
	{
		GameObject go = UnityEngine.Object.Instantiate(grenadePrefab, new Vector3(X + x, 0, 0), Quaternion.identity);
		Explosion e = go.GetComponent<Explosion>();
		e.doExplode = true;
		setup?.Invoke(e);
		go.GetComponent<Ammo>().DestroyMe();
		return e;
	}

	[Fact]
	public void ExplosionDamageFallsOffTowardsTheEdgeOfItsRadius()
	{
		StartRoom();
		// The centre enemy stands on the blast and takes 50. The edge enemy is 3 units out, which
		// the formula in the comment below places at three quarters of the radius.
		DamageableObjectEnemy centre = Enemy(20), edge = Enemy(23);
		StandIn.RunFrames(1);
		Blast(20);
		Assert.Equal(50, centre.Health);
		// 50 * (1 - 0.75^2 + 0.2)
		Assert.Equal(69, edge.Health);
	}

	[Fact]
	public void TheExplosionDamageModifierRaisesTheDamageByItsPercent()
	{
		StartRoom();
		// Slot 14 at 50 raises the centre damage of 50 by half to 75, leaving 25.
		inventory.modifiers[14] = 50;
		DamageableObjectEnemy centre = Enemy(20);
		StandIn.RunFrames(1);
		Blast(20);
		Assert.Equal(25, centre.Health);
	}

	[Fact]
	public void AnIncendiaryExplosionIgnitesAndAFreezingOneFreezes()
	{
		StartRoom();
		// The two enemies are 20 apart, each under its own blast, so each test of burning or
		// freezing concerns one explosion only.
		DamageableObjectEnemy a = Enemy(20), b = Enemy(40);
		StandIn.RunFrames(1);
		Blast(20, e => { e.incendiary = true; e.burningDamage = 5; e.burningDuration = 2; });
		Blast(40, e => { e.freezing = true; e.freezingDuration = 2; });
		Assert.True(a.isBurning);
		Assert.True(b.isFrozen);
	}

	[Fact]
	public void AGrenadeKillingTwoCountsAMultikillAndHealsWithTheModifier()
	{
		StartRoom();
		session.playerData.MaxHealth = 150;
		// Slot 76 at 4 heals per grenade kill. Two kills take the player from 100 to 108, with max
		// health 150.
		inventory.modifiers[76] = 4;
		DamageableObjectEnemy a = Enemy(20, 10), b = Enemy(21, 10);
		StandIn.RunFrames(1);
		Blast(20);
		Assert.True(a.isDead && b.isDead);
		Assert.Equal(1, Stat(HeroStats.StatsNames.MultiKills));
		Assert.Equal(2, Stat(HeroStats.StatsNames.KillsWithGrenades));
		Assert.Equal(108, session.playerData.Health);
	}

	[Fact]
	public void ClusterAndShrapnelGrenadesThrowTheirPieces()
	{
		StartRoom();
		GameObject piece = Body("Piece");
		piece.AddComponent<SpriteRenderer>();
		piece.AddComponent<Ammo>().fxAmmoHit = Fx("PieceHit");
		// 4 cluster fragments plus 5 shrapnel pieces make 9 Ammo objects. Only the incendiary
		// shrapnel carries the Fire element, which gives 5.
		Blast(20, e => { e.cluster = true; e.fragment = piece; e.maxAmountOFFramgents = 4; e.clusterParticle = StandIn.NewPrefab("Small"); });
		Blast(40, e => { e.shrapnel = true; e.shrapnelGameObject = piece; e.amountOfProjectiles = 5; e.incendiary = true; });
		StandIn.RunFrames(1);
		Ammo[] pieces = UnityEngine.Object.FindObjectsOfType<Ammo>();
		Assert.Equal(9, pieces.Length);
		Assert.Equal(5, Array.FindAll(pieces, p => p.damageInfo.elementalType == ElementalType.Fire).Length);
	}

	/// <summary>
	/// An ExplosiveBarrel on an existing enemy, with the arrow, contour, fire and kick-region
	/// children it uses. One frame runs so it is set up before the test acts.
	/// </summary>
	ExplosiveBarrel Barrel(DamageableObjectEnemy barrel, float fuseTime)
	{
		ExplosiveBarrel fuse = Add<ExplosiveBarrel>(barrel.gameObject);
		fuse.timeToBlow = fuseTime;
		fuse.directionArrow = Obj("Arrow", barrel.transform);
		fuse.barrelContour = Obj("Contour", barrel.transform);
		fuse.particles = Add<ParticleSystem>(Obj("Fire", barrel.transform));
		fuse.checkPlayerTriggerInKickRegion = Add<CheckPlayerTrigger>(Obj("Kick", barrel.transform));
		StandIn.RunFrames(1);
		return fuse;
	}

	[Fact]
	public void ABarrelBelowHalfHealthBlowsAfterItsFuse()
	{
		StartRoom();
		DamageableObjectEnemy barrel = Enemy(20);
		Barrel(barrel, 0.5f);
		// 60 damage leaves 40, under half, which lights the 0.5 s fuse. The barrel is alive after
		// 20 frames and has blown after 40.
		barrel.Hit(60, Vector3.zero, new DamageInfo { source = DamageSource.Player }, barrel.transform.position);
		StandIn.RunFrames(20);
		Assert.False(barrel.isDead);
		StandIn.RunFrames(20);
		Assert.True(barrel.isDead);
	}

	[Fact]
	public void AKickedBarrelFliesAlongTheAimLitAndBlowsOnTouchingAnEnemy()
	{
		StartRoom();
		Aim(1f, 0f);
		DamageableObjectEnemy barrel = Enemy(20f, 100);
		DamageableObjectEnemy enemy = Enemy(30f, 100);
		ExplosiveBarrel fuse = Barrel(barrel, 5f);
		// The kick region is told that the player entered it. Holding Use then starts the kick and
		// shows the arrow.
		fuse.checkPlayerTriggerInKickRegion.SendMessage("OnTriggerEnter2D", player.GetComponent<Collider2D>());
		combo.AddHit(new DamageInfo());
		Input.SetButton("Use", true);
		StandIn.RunFrames(1);
		Assert.True(player.isKickingBarrel && fuse.directionArrow.activeSelf);
		// The combo timer is lowered to 0.1 so that the kick's refill to the full comboTime can be
		// seen.
		combo.actualTime = 0.1f;
		Input.SetButton("Use", false);
		StandIn.RunFrames(1);
		// The kick direction is taken from spreadPoint to firePoint. The barrel must leave at 56
		// along it.
		Vector2 aim = (weapon.spreadPoint.position - weapon.firePoint.position).normalized;
		Assert.True(fuse.isPushed);
		Assert.False(player.isKickingBarrel || fuse.directionArrow.activeSelf);
		Assert.Equal(56f, barrel.GetComponent<Rigidbody2D>().velocity.magnitude, 3);
		Assert.Equal(aim * 56f, barrel.GetComponent<Rigidbody2D>().velocity);
		Assert.Equal(combo.comboTime, combo.actualTime);
		Assert.False(barrel.isDead);
		barrel.SendMessage("OnTriggerEnter2D", enemy.GetComponent<Collider2D>());
		Assert.True(barrel.isDead);
		AssertNoErrors();
	}

	// ---- 5. combo ----

	[Fact]
	public void AComboEndsWhenItsTimeRunsOutAndTheUiShowsItsRating()
	{
		StartRoom();
		StandIn.RunFrames(60);
		// Six hits set the max combo stat to 6. The combo still holds after 30 frames and has
		// timed out after 70 more, counting one timeout break. The rating text is the localized
		// Combo.Good with an exclamation mark.
		for (int i = 0; i < 6; i++) combo.AddHit(new DamageInfo());
		Assert.Equal(6, session.heroStats.statsValues[(int)HeroStats.StatsNames.MaxCombo]);
		StandIn.RunFrames(30);
		Assert.Equal(6, combo.actualCombo);
		StandIn.RunFrames(40);
		Assert.Equal(0, combo.actualCombo);
		Assert.Equal(1, Stat(HeroStats.StatsNames.ComboBreakTimeout));
		Text rating = GameMaster.gm.inGameUi.comboBreak.transform.Find("comboGrade_01").GetComponent<Text>();
		Assert.Equal(SmartLocalization.LanguageManager.Instance.GetTextValue("Combo.Good") + "!", rating.text);
	}

	[Fact]
	public void AComboShieldAbsorbsATimeout()
	{
		StartRoom();
		// Player parameter 13 is set, and a shield counter of 1 absorbs the timeout: the combo
		// keeps its 1 hit and the counter falls to 0.
		gameData.playerParameters[13].value = 1;
		StandIn.RunFrames(60);
		combo.AddHit(new DamageInfo());
		player.comboShieldCounter = 1;
		StandIn.RunFrames(70);
		Assert.Equal(1, combo.actualCombo);
		Assert.Equal(0, player.comboShieldCounter);
	}

	[Fact]
	public void EveryTenthHitGivesAGrenadeAndFromTwentyHitsHeal()
	{
		StartRoom();
		session.playerData.MaxHealth = 150;
		// Parameters 24 and 28 are enabled. Grenades are set to 1 after the first frame, so the
		// tenth hit shows as 2. Thirteen more hits, 23 in all, leave the player at 102.
		gameData.playerParameters[24].value = 1;
		gameData.playerParameters[28].value = 1;
		StandIn.RunFrames(1);
		grenades.AvailableUsages = 1;
		for (int i = 0; i < 10; i++) combo.AddHit(new DamageInfo());
		Assert.Equal(2, grenades.AvailableUsages);
		for (int i = 0; i < 13; i++) combo.AddHit(new DamageInfo());
		Assert.Equal(102, session.playerData.Health);
	}

	[Fact]
	public void AStompKillGivesTheLongerComboTimeOfItsParameter()
	{
		StartRoom();
		// Parameter 14 at 2 makes a stomp hit set the combo time to 2 s and flag it as extended.
		gameData.playerParameters[14].value = 2;
		StandIn.RunFrames(1);
		combo.AddHit(new DamageInfo { type = DamageType.Stomp });
		Assert.True(combo.isExtendedComboTime);
		Assert.Equal(2f, combo.actualTime, 2);
	}

	[Fact]
	public void BeatingTheRecordShowsTheNoticeAndPassingTheAchievementValueUnlocksIt()
	{
		StartRoom();
		// A fresh process has unlocked nothing yet.
		UnlockAchievementRequest.achievements.Clear();
		Text notice = GameMaster.gm.inGameUi.comboBest.GetComponentInChildren<Text>();
		string newRecord = SmartLocalization.LanguageManager.Instance.GetTextValue("Combo.NewRecord");
		// The record starts at 3 and the achievement needs 4. The fourth hit beats the record and
		// shows the notice. The award only comes with the fifth hit, past the required value.
		gameData.heroStats.statsValues[(int)HeroStats.StatsNames.MaxCombo] = 3;
		GameData.Achievement awesome = gameData.achievements[(int)GameData.AchievementName.AwesomeCombo];
		awesome.requiredValue = 4;
		for (int i = 0; i < 3; i++) combo.AddHit(new DamageInfo());
		Assert.NotEqual(newRecord, notice.text);
		combo.AddHit(new DamageInfo());
		Assert.Equal(newRecord, notice.text);
		Assert.Equal(4, Stat(HeroStats.StatsNames.MaxCombo));
		StandIn.RunFrames(1);
		Assert.False(awesome.awarded);
		combo.AddHit(new DamageInfo());
		StandIn.RunFrames(1);
		Assert.True(awesome.awarded);
		string sent = "SteamUserStats.SetAchievement(\"AwesomeCombo\")";
		// Polls the log for up to 3 s with 10 ms sleeps, so a Steam call that is logged after the
		// award still counts.
		System.Diagnostics.Stopwatch wait = System.Diagnostics.Stopwatch.StartNew();
		while (!Logged(sent) && wait.ElapsedMilliseconds < 3000) System.Threading.Thread.Sleep(10);
		Assert.True(Logged(sent));
		AssertNoErrors();
	}

	bool Logged(string text)
	{
		// Searches everything captured in the test log so far.
		return log.ToString().Contains(text);
	}

	// ---- 6. pickups and drops ----

	Collectible Drop(float x, bool heal = false)
	{
		if (!enemyPrefab) BuildPrefabs();
		// Places the drop x units from the player's collection point with 7 ink at scale 1. A
		// health drop keeps this ink value unless the test sets its health.
		Collectible c = UnityEngine.Object.Instantiate(heal ? healthPrefab : inkPrefab, player.GetCollectionPoint() + new Vector3(x, 0, 0), Quaternion.identity).GetComponent<Collectible>();
		c.SetInkAmmount(7, 1f);
		return c;
	}

	[Fact]
	public void InkNearThePlayerIsTakenAddsComboTimeAndReachesTheInkCounter()
	{
		StartRoom();
		combo.AddHit(new DamageInfo());
		// The combo timer starts at 0.5. Taking ink 1 unit away within 4 frames raises it to
		// between 0.75 and 0.8. The combo is reset before 7 ink is counted, and after 130 more
		// frames the ink object is gone.
		combo.actualTime = 0.5f;
		Collectible ink = Drop(1);
		StandIn.RunFrames(4);
		Assert.InRange(combo.actualTime, 0.75f, 0.8f);
		combo.ResetCombo();
		Assert.Equal(7, gameData.ink);
		StandIn.RunFrames(130);
		Assert.False(ink);
	}

	// Two levels of 25 percent reach ink 6 away.
	[Theory]
	[InlineData(0, 0)]
	[InlineData(2, 7)]
	public void ThePickupRadiusGrowsWithItsUpgrade(int level, int ink)
	{
		StartRoom();
		// The ink sits 6 away. At level 0 it is out of reach and the ink stays 0. At level 2 it is
		// taken and counts 7.
		gameData.GetPlayerParameter(GameData.PlayerParameterType.InkPickupRange).value = level;
		Drop(6);
		StandIn.RunFrames(4);
		player.ResetRecentlyConsumedInk();
		Assert.Equal(ink, gameData.ink);
	}

	[Fact]
	public void AHealthOrbHealsAndUntakenInkExpires()
	{
		StartRoom();
		session.playerData.MaxHealth = 150;
		// The orb, 1 unit away, heals 5 (100 to 105). The ink, 50 away, is never taken and is gone
		// after 200 frames.
		Collectible orb = Drop(1, true);
		orb.SetHealthAmmount(5, 1f);
		Collectible ink = Drop(50);
		StandIn.RunFrames(2);
		Assert.Equal(105, session.playerData.Health);
		StandIn.RunFrames(200);
		Assert.False(ink);
	}

	[Theory]
	[InlineData(1, 30)]
	[InlineData(5, 75)]
	public void AKillDropsItsInkSplitInBubblesMoreWithCombo(int comboBefore, int total)
	{
		StartRoom();
		DamageableObjectEnemy enemy = Enemy(20, 10);
		StandIn.RunFrames(1);
		// comboBefore - 1 hits first, so the kill is the comboBefore-th hit. A shot at X + 19
		// kills the 10-health enemy at X + 20. The ink is always split into 3 bubbles, totalling
		// 30 at combo 1 and 75 at combo 5, and that total is also the CurrentInk stat. Each
		// bubble's scale is between 0.75 and 1.85 times 0.75.
		for (int i = 1; i < comboBefore; i++) combo.AddHit(new DamageInfo());
		Hit(Shot(19), enemy);
		Collectible[] bubbles = UnityEngine.Object.FindObjectsOfType<Collectible>();
		Assert.Equal(3, bubbles.Length);
		int sum = 0;
		foreach (Collectible c in bubbles) {
			sum += c.ink;
			Assert.InRange(c.scale, 0.75f, 1.85f * 0.75f);
		}
		Assert.Equal(total, sum);
		Assert.Equal(total, Stat(HeroStats.StatsNames.CurrentInk));
	}

	[Fact]
	public void WithTheModifierEveryKillAlsoDropsAHealthOrbOfThatSize()
	{
		StartRoom();
		// The ExtraHealthOnKill modifier at 6 gives the orb of the kill a bonusHealth of 6.
		inventory.modifiers[(int)Inventory.Modifier.ExtraHealthOnKill] = 6;
		DamageableObjectEnemy enemy = Enemy(1, 10);
		Hit(Shot(), enemy);
		Collectible orb = Array.Find(UnityEngine.Object.FindObjectsOfType<Collectible>(), c => c.isHealer);
		Assert.Equal(6, orb.bonusHealth);
	}

	// The dropped grenade adds a grenade and the potion heals, once the player touches them.
	[Fact]
	public void KillCountdownsDropAGrenadeOrAPotion()
	{
		StartRoom();
		gameData.GetPlayerParameter(GameData.PlayerParameterType.GranadesDropFromEnemies).value = 1;
		DamageableObjectEnemy a = Enemy(20, 10), b = Enemy(30, 10);
		StandIn.RunFrames(1);
		// Both drop countdowns are set to 1 so the next kills drop. The first kill drops one
		// Consumable and restarts the grenade countdown between 8 and 25. The second kill drops
		// the potion and counts one active potion.
		session.heroStats.statsValues[(int)HeroStats.StatsNames.GrenadesDropAfter] = 1;
		session.heroStats.statsValues[(int)HeroStats.StatsNames.PotionDropAfter] = 1;
		Hit(Shot(19), a);
		Assert.Equal(1, Count<Consumable>());
		Assert.InRange(Stat(HeroStats.StatsNames.GrenadesDropAfter), 8, 25);
		Hit(Shot(29), b);
		Assert.Equal(2, Count<Consumable>());
		Assert.Equal(1, Stat(HeroStats.StatsNames.ActivePotions));

		// A grenade is thrown and 30 damage taken before pickup, so that the potion's 25 and the
		// grenade's +1 are measured from the new values.
		Press("SuperPower2");
		player.DamagePlayer(30, Vector3.zero, new DamageInfo { source = DamageSource.Spider });
		int health = session.playerData.Health, usages = grenades.AvailableUsages;
		foreach (Consumable drop in UnityEngine.Object.FindObjectsOfType<Consumable>()) drop.SendMessage("OnTriggerEnter2D", player.GetComponent<Collider2D>());
		Assert.Equal(health + 25, session.playerData.Health);
		Assert.Equal(usages + 1, grenades.AvailableUsages);
		AssertNoErrors();
	}

	// ---- time ----

	[Fact]
	public void DamageTimeSlowsTimeForItsDurationThenRestoresIt()
	{
		StartRoom();
		// The TimeManager sits on the combo system's object. A 0.5 time scale for 0.5 s is in
		// effect after one frame and back to 1 after 31 more.
		combo.GetComponent<TimeManager>().SetDamageTime(0.5f, 0.5f);
		StandIn.RunFrames(1);
		Assert.Equal(0.5f, Time.timeScale);
		StandIn.RunFrames(31);
		Assert.Equal(1f, Time.timeScale);
	}
}
