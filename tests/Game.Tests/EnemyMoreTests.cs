using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static EnemyArena;
using static Inspector;

// The rest of the enemy jobs: bank shots, wall turrets, random-direction shooters, laser sights and
// the wasp nest, in the start's room (EnemyArena), with EnemyTests' builders.
public class EnemyMoreTests : StandInTest
{
	// Far from the world origin, with the player hidden behind a low wall after being seen, the
	// shooter fires its rolled bank shots (one here) up at the ceiling, on a line from which the
	// player is in view, then turns its gun back toward rest and waits.
	[Fact]
	public void AlternativeWallFiringBanksAShotOffTheCeilingAtAHiddenPlayer()
	{
		var arena = new EnemyArena(new Vector3(110f, 0f, 0f));
		var cover = Wall(new Vector3(105f, 0f, 0f), new Vector2(1f, 6f));
		cover.SetActive(false);
		var ceiling = Wall(new Vector3(105f, 11.6f, 0f), new Vector2(60f, 1f));
		var machine = EnemyTests.Machine<AlternativeWallFiring>("Banker");
		machine.GetComponent<ShootingObject>().enabled = false;   // required beside it; the machine does the shooting
		machine.transform.position = new Vector3(100f, 0f, 0f);

		StandIn.RunFrames(40);
		Assert.IsType<ShootingStateMachine.StateIdleSeeing>(machine.CurrentState);
		cover.SetActive(true);
		StandIn.RunFrames(2);
		var idle = Assert.IsType<AlternativeWallFiring.StateIdleNotSeeing>(machine.CurrentState);
		Set(idle, "shootRounds", 1);
		int before = Shots().Length;
		StandIn.RunFrames(110);   // 2 s before it looks for a bank shot
		Assert.Equal(before, Shots().Length);
		float aimed = 0f;
		for (int i = 0; i < 180 && Shots().Length == before; i++) {
			StandIn.RunFrames(1);
			aimed = machine.firearm.transform.localEulerAngles.z;
		}

		var shot = Assert.Single(Shots().Skip(before));
		StandIn.RunFrames(1);
		Assert.IsType<AlternativeWallFiring.StateIdleNotSeeing>(machine.CurrentState);
		var bank = Get<Vector2>(machine, "wallShootingDirection");
		Assert.Equal(360f - Mathf.Atan2(bank.y, bank.x) * Mathf.Rad2Deg, aimed, 1);   // turned up to the bounce (negative angles facing right)
		Assert.InRange(machine.firearm.transform.localEulerAngles.z, aimed + 1f, 360f);   // and back toward rest
		Assert.Equal(0f, (bank.normalized - shot.velocity.normalized).magnitude, 2);   // the shot goes at the bounce point,
		var bounce = new Vector2(101f, 0f) + bank + Vector2.down * 0.01f;   // on the ceiling (from the gun at rest),
		Assert.Equal(11.1f, bounce.y, 1);
		var back = Physics2D.Raycast(bounce, arena.player.playerCenter.position - (Vector3)bounce, 100f, 1 | 1 << LayerMask.NameToLayer("Player"));
		Assert.Equal(arena.player.gameObject, back.collider.gameObject);   // from where the player is in view
		StandIn.RunFrames(180);
		Assert.Equal(before + 1, Shots().Length);
		arena.AssertNoErrors();
	}

	// A wall turret as its prefab holds it: the whole turret turns (gun on the same object, barrel
	// from 0.5 to 1 along x), a damage collider on the Enemy layer, an alarm light, sweeping 0-90.
	static WallTurretShootingMachine Turret()
	{
		var t = new GameObject("WallTurret");
		var anim = t.AddComponent<Animator>();
		EnemyClips.On(anim, "Show");
		t.AddComponent<FlippableObject>();
		t.layer = LayerMask.NameToLayer("Enemy");
		t.AddComponent<BoxCollider2D>();
		t.AddComponent<InvisibleObject>();
		var body = t.AddComponent<DamageableObjectEnemy>();
		body.enabled = false;
		body.damageInfo.source = DamageSource.W02WallTurret;
		var gun = t.AddComponent<Firearm>();
		gun.ammo = BulletPrefab();
		gun.firePoint = Child(t, "FirePoint", Vector3.right);
		gun.damage = 0;
		var turret = t.AddComponent<WallTurretShootingMachine>();
		turret.animator = anim;
		turret.firearm = gun;
		turret.secondFirePoint = Child(t, "Barrel", Vector3.right * 0.5f);
		turret.alarmLight = Child(t, "Alarm", Vector3.zero).gameObject.AddComponent<SpriteRenderer>();
		turret.alarmLight.color = Color.white;
		turret.angleLimits = new[] { 0f, 90f };
		turret.hasAttackClose = false;
		turret.reactionTimeFirst = 0.5f;
		turret.xViewDistance = turret.yViewDistance = 30;
		return turret;
	}

	// Hidden and harmless while the player is far; within range it shows, arms its collider and
	// sweeps up from 0 degrees until its barrel finds the player, then fires a series of 3 along it.
	[Fact]
	public void WallTurretShowsWhenThePlayerIsNearAndFiresWhereItsSweepFindsHim()
	{
		var arena = new EnemyArena(new Vector3(40f, 40f, 0f));
		var turret = Turret();
		StandIn.RunFrames(60);
		Assert.True(turret.GetComponent<InvisibleObject>().isHidden);
		Assert.False(turret.GetComponent<Collider2D>().enabled);

		arena.player.transform.position = new Vector3(7f, 7f, 0f);   // 45 degrees up, 10 away
		StandIn.RunFrames(2);
		Assert.False(turret.GetComponent<InvisibleObject>().isHidden);
		Assert.True(turret.animator.GetCurrentAnimatorStateInfo(0).IsName("Show"));
		StandIn.RunFrames(65);
		Assert.True(turret.GetComponent<Collider2D>().enabled);
		Assert.IsType<WallTurretShootingMachine.StateIdleNotSeeing>(turret.CurrentState);
		Assert.Empty(Shots());
		StandIn.RunFrames(150);

		var shots = Shots();
		Assert.Equal(3, shots.Length);
		Assert.All(shots, s => Assert.InRange(Mathf.Atan2(s.velocity.y, s.velocity.x) * Mathf.Rad2Deg, 38f, 51f));
		arena.AssertNoErrors();
	}

	// A hit alarms it for alarmedTime (2 s): red light and the sweep at alarmedRotationSpeed (60 vs
	// 20); frozen, both speeds are halved.
	[Theory]
	[InlineData(false, false, 20)]
	[InlineData(true, false, 60)]
	[InlineData(false, true, 10)]
	[InlineData(true, true, 30)]
	public void WallTurretSweepsFasterWhenAlarmedAndSlowerWhenFrozen(bool hit, bool frozen, int speed)
	{
		var arena = new EnemyArena(new Vector3(-5f, -5f, 0f));   // near, never in the sweep
		var turret = Turret();
		StandIn.RunFrames(100);   // shown after its 0.5 s reaction and the 1 s clip
		Assert.IsType<WallTurretShootingMachine.StateIdleNotSeeing>(turret.CurrentState);
		if (hit) turret.OnDamage();
		if (frozen) turret.OnChangeIsFrozen(true);
		float from = turret.transform.localEulerAngles.z;
		StandIn.RunFrames(30);

		Assert.Equal(speed * Mathf.Deg2Rad * 100f / 60f * 30f, turret.transform.localEulerAngles.z - from, 1);
		Assert.Equal(hit ? Color.red : Color.white, turret.alarmLight.color);
		StandIn.RunFrames(120);
		Assert.Equal(Color.white, turret.alarmLight.color);
		Assert.Empty(Shots());
		arena.AssertNoErrors();
	}

	// Each frame it rolls a velocity around the gun's and lets the ShootingObject fire only while
	// that arc (ammo falling under gravity, in a closed room or an open one) would land on the player.
	[Theory]
	[InlineData(false, true)]
	[InlineData(true, true)]
	[InlineData(false, false)]
	public void RandomDirectionShooterFiresOnlyWhileARolledArcWouldHitThePlayer(bool wallBetween, bool closed)
	{
		var arena = new EnemyArena(new Vector3(10f, 0f, 0f));
		if (closed) {
			Wall(new Vector3(0f, -3f, 0f), new Vector2(60f, 1f));
			Wall(new Vector3(0f, 15f, 0f), new Vector2(60f, 1f));
			Wall(new Vector3(-25f, 5f, 0f), new Vector2(1f, 30f));
			Wall(new Vector3(25f, 5f, 0f), new Vector2(1f, 30f));
		}
		if (wallBetween) Wall(new Vector3(5f, 0f, 0f), new Vector2(1f, 6f));
		var shooter = EnemyTests.Shooter("Spitter");
		shooter.reactionTimeFirst = 0.5f;
		shooter.timeToFire = 1f;
		shooter.firearm = shooter.GetComponentInChildren<Firearm>();
		shooter.firearm.ammo.GetComponent<Rigidbody2D>().gravityScale = 1f;
		shooter.firearm.ammo.AddComponent<CircleCollider2D>().radius = 0.2f;
		var random = shooter.gameObject.AddComponent<RandomDirectionShooter>();

		int allowed = 0, denied = 0;
		var frames = System.Threading.Tasks.Task.Run(() => {
			for (int i = 0; i < 120; i++) {
				StandIn.RunFrames(1);
				if (shooter.canShoot) allowed++; else denied++;
				if (shooter.canShoot) {
					var landing = GameplayTools.PredictCollisionOnDirection(shooter.firearm.firePoint.position, random.toShootVelocity, 1f, 1 | 1 << LayerMask.NameToLayer("Player"));
					Assert.Equal(arena.player.gameObject, landing.collider.gameObject);
				}
			}
		});
		Assert.True(frames.Wait(60000), "an arc that hits nothing is traced on and on");

		Assert.True(denied > 0);
		Assert.Equal(!wallBetween, allowed > 0);
		Assert.Equal(!wallBetween, Shots().Length > 0);
		arena.AssertNoErrors();
	}

	// The sight on a sniper scaled 2x, seated under its fire point as deep as the prefab holds it:
	// the beam (a sprite stretched along -x) reaches the first wall or player, its end marker sits
	// there, and it reports whether that is the player; close up the beam is left as it was.
	[Theory]
	[InlineData(10f, false, true, 9.5f, true)]
	[InlineData(10f, true, false, 5.5f, true)]
	[InlineData(4f, false, true, 3.5f, false)]
	public void EnemyLaserSightStretchesToTheFirstHitAndTellsIfItIsThePlayer(float playerX, bool wallBetween, bool onPlayer, float hitX, bool stretched)
	{
		var arena = new EnemyArena(new Vector3(playerX, 0f, 0f));
		if (wallBetween) Wall(new Vector3(6f, 0f, 0f), new Vector2(1f, 6f));
		var machine = EnemyTests.Machine<ShootingStateMachine>("Sniper");
		machine.transform.localScale = new Vector3(2f, 2f, 1f);
		var holder = machine.firearm.firePoint;
		for (int i = 0; i < 3; i++) holder = Child(holder.gameObject, "Pivot", Vector3.zero);
		var laser = Child(holder.gameObject, "Laser", Vector3.zero).gameObject.AddComponent<EnemyLaserSight>();
		laser.endPoinTransform = Child(laser.gameObject, "End", Vector3.zero);
		laser.firearm = machine.firearm;
		laser.shootingStateMachine = machine;

		StandIn.RunFrames(2);

		Assert.Equal(onPlayer, laser.hitsPlayer);
		Assert.Equal(hitX, laser.endPoinTransform.position.x, 3);
		Assert.Equal(stretched ? -(hitX - 2f) / 2f : 1f, laser.transform.localScale.x, 3);   // from the fire point at x 2
		arena.AssertNoErrors();
	}

	// With no wasps out the nest bursts bullets on a timer; each health threshold (90, 50, 25 %)
	// releases the next group of wasps, and while wasps live it bursts only when hit. It dies at 0 HP.
	[Fact]
	public void WaspNestReleasesWaspsAtHealthThresholdsAndBurstsWhenHitUntilShotDown()
	{
		var arena = new EnemyArena(new Vector3(-3f, 0f, 0f));
		GameOptions.FindInstance().toogleHitNumber = false;   // the option: no hit numbers
		var wasp = StandIn.NewPrefab("Wasp");
		wasp.AddComponent<Wasp>();
		wasp.AddComponent<Rigidbody2D>().gravityScale = 0f;
		var b = new GameObject("WaspNest");
		b.transform.position = new Vector3(0f, 5f, 0f);
		b.AddComponent<BoxCollider2D>();
		var body = b.AddComponent<DamageableObjectEnemy>();
		body.Health = 100;
		body.damageInfo.source = DamageSource.WaspElite;
		body.animator = b.AddComponent<Animator>();
		body.isImmovable = true;
		body.hitNumberPoint = Child(b, "HitNumberPoint", Vector3.up);
		body.burningParticles = body.fxOnHit = body.fxOnDeath = StandIn.NewPrefab("NestFx").AddComponent<ParticleSystem>();
		body.soundImpact = body.soundDeath = Scenes.Sound("NestHit");
		b.AddComponent<SpawnCollectiblesOnDestroy>().minNumSpawned = 0;
		var nest = b.AddComponent<WaspNest>();
		nest.head = Child(b, "Neck", Vector3.zero).gameObject;
		var shot = BulletPrefab("Shot");
		nest.bulletsFirearm = Gun(b, shot);
		nest.waspFirearms = new List<Firearm> { Gun(b, shot), Gun(b, shot) };
		nest.waspsAmmoList = new List<GameObject> { wasp };
		nest.firePointsList = Enumerable.Range(0, 3).Select(g => new WaspNest.FirepointsListWrapper {
			list = new List<Transform> { Child(b, "Hole", new Vector3(-1f - g, 0f, 0f)), Child(b, "Hole", new Vector3(1f + g, 0f, 0f)) } }).ToList();
		System.Func<int> shots = () => Shots("Shot").Length;
		StandIn.RunFrames(2);
		Press("Submit");   // the boss window's intro closed

		var seen = BossTests.StatesSeen(nest, 2f, null);
		Assert.Contains("StateShooting", seen);
		Assert.DoesNotContain("StateShooting2", seen);
		Assert.True(shots() > 0);
		Assert.Empty(Object.FindObjectsOfType<Wasp>());

		BossTests.Shoot(nest, 10);
		Assert.Contains("StateShooting2", BossTests.StatesSeen(nest, 1.5f, null));
		var wasps = Object.FindObjectsOfType<Wasp>();
		Assert.Equal(new[] { -1f, 1f }, wasps.Select(w => w.transform.position.x).OrderBy(x => x));
		Assert.All(wasps, w => Assert.Equal(Mathf.Sign(w.transform.position.x), Mathf.Sign(w.GetComponent<Rigidbody2D>().velocity.x)));   // out of the hole, away from the nest
		int before = shots();
		StandIn.RunFrames(120);
		Assert.Equal(before, shots());
		BossTests.Shoot(nest, 1);
		StandIn.RunFrames(60);
		Assert.True(shots() > before);

		BossTests.Shoot(nest, 40);   // 49 %: the second group
		StandIn.RunFrames(90);
		Assert.Equal(4, Object.FindObjectsOfType<Wasp>().Length);
		BossTests.StatesSeen(nest, 1f, null);
		BossTests.Shoot(nest, body.Health);
		Assert.Equal(MusicManager.BossFightStatus.Stage3, Get<MusicManager.BossFightStatus>(Get<MusicManager>(GameMaster.gm, "musicManager"), "bossFightStatus"));
		StandIn.RunFrames(10);
		Assert.False(nest);
		Assert.Equal(1, arena.data.heroStats.winCount[(int)DamageSource.WaspElite]);
		arena.AssertNoErrors();
	}
}
