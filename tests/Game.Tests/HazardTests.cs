using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static EnemyArena;

// Level hazards under the player loop, in the start's room (EnemyArena, EnemyTests.cs). Contacts are raised
// as the engine would: the hazard gets OnTriggerEnter2D with the player's collider.
public class HazardTests : StandInTest
{
	static Collider2D PlayerCollider(EnemyArena arena) { return arena.player.GetComponent<Collider2D>(); }

	// An object with a Graphics child holding its animator.
	static GameObject WithGraphics(string name, out Animator anim)
	{
		var go = new GameObject(name);
		anim = Child(go, "Graphics", Vector3.zero).gameObject.AddComponent<Animator>();
		return go;
	}

	// Spikes come out triggerTime after the player steps in, stay spikeTime, then retract; anything
	// but the player leaves them down.
	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void SpikeTrapFiresOnlyForThePlayer(bool player)
	{
		var arena = new EnemyArena(Vector3.zero);
		var trap = WithGraphics("SpikeTrap", out var anim);
		var damage = Child(anim.gameObject, "DamageTrigger", Vector3.zero).gameObject.AddComponent<BoxCollider2D>();
		var spikes = trap.AddComponent<SpikeTrap_01>();
		var other = new GameObject("Crate").AddComponent<BoxCollider2D>();

		trap.SendMessage("OnTriggerEnter2D", player ? PlayerCollider(arena) : other);
		StandIn.RunFrames(6);   // 0.1 s: not yet
		Assert.False(anim.GetBool("Triggered"));
		StandIn.RunFrames(12);
		Assert.Equal(player, anim.GetBool("Triggered"));
		Assert.Equal(player, damage.isTrigger);
		StandIn.RunFrames(120); // spikeTime 2 s
		Assert.False(anim.GetBool("Triggered"));
		Assert.False(damage.isTrigger);
		arena.AssertNoErrors();
	}

	// The player touching it is hurt once per contact (damage scaled by the global factor); a blocking
	// one shuts its collider; a disabled one hurts nobody.
	[Theory]
	[InlineData(true, false, 1)]
	[InlineData(true, true, 1)]
	[InlineData(false, false, 0)]
	public void DealDamageOnContactHurtsThePlayer(bool enabled, bool blockAfterDamage, int hits)
	{
		var arena = new EnemyArena(Vector3.zero);
		GameMaster.gm.enemiesGlobalDamage = 1.5f;
		var hazard = new GameObject("Thorns");
		var collider = hazard.AddComponent<BoxCollider2D>();
		var deal = hazard.AddComponent<DealDamageOnContact>();
		deal.blockAfterDamage = blockAfterDamage;
		StandIn.RunFrames(1);
		deal.enabled = enabled;

		hazard.SendMessage("OnTriggerEnter2D", PlayerCollider(arena));

		Assert.Equal(15, deal.attackDamage);
		Assert.Equal(hits, arena.HitsTaken());
		Assert.Equal(hits == 1, deal.hitPlayer);
		Assert.Equal(!blockAfterDamage, collider.enabled);
		arena.AssertNoErrors();
	}

	// Particles hitting the player hurt at most once every timeBetweenDamage.
	[Fact]
	public void DealDamageOnParticleCollisionWaitsBetweenHits()
	{
		var arena = new EnemyArena(Vector3.zero);
		var fire = new GameObject("Fire");
		fire.AddComponent<ParticleSystem>();
		fire.AddComponent<DealDamageOnParticleCollision>();
		StandIn.RunFrames(1);

		for (int i = 0; i < 60; i++) {   // a touch every frame for 1 s
			fire.SendMessage("OnParticleCollision", arena.player.gameObject);
			StandIn.RunFrames(1);
		}

		Assert.Equal(2, arena.HitsTaken());
		arena.AssertNoErrors();
	}

	// Stepped on, it warns, hides (collider off) at waitTime for hideTime, then comes back; a stomp
	// cuts the wait to half the warning time.
	[Theory]
	[InlineData(false, 60)]
	[InlineData(true, 15)]
	public void DisappearingPlatformHidesAfterBeingSteppedOn(bool stomp, int framesToHide)
	{
		var arena = new EnemyArena(Vector3.zero);
		arena.player.isStomping = stomp;
		var platform = WithGraphics("Platform", out var anim);
		var collider = platform.AddComponent<BoxCollider2D>();
		var disappear = platform.AddComponent<PlatformDisapear_01>();
		disappear.waitTime = 1f;
		disappear.warningTime = 0.5f;
		disappear.hideTime = 1f;

		platform.SendMessage("OnTriggerEnter2D", PlayerCollider(arena));
		StandIn.RunFrames(framesToHide - 2);
		Assert.True(collider.enabled);
		Assert.True(anim.GetBool("Warning"));
		StandIn.RunFrames(3);
		Assert.False(collider.enabled);
		Assert.True(anim.GetBool("Hide"));
		StandIn.RunFrames(61);
		Assert.True(collider.enabled);
		Assert.False(anim.GetBool("Hide"));
		arena.AssertNoErrors();
	}

	// On its own clock: shown showTime + delayTime, warning for the last warningTime, hidden hideTime.
	[Fact]
	public void OnOffPlatformCycles()
	{
		var arena = new EnemyArena(Vector3.zero);
		var platform = WithGraphics("Platform", out var anim);
		var collider = platform.AddComponent<BoxCollider2D>();
		var onOff = platform.AddComponent<PlatformOnOff_01>();
		onOff.delayTime = 0.5f;   // shown 3 s, warning from 2.5 s, hidden 2 s

		StandIn.RunFrames(152);
		Assert.True(anim.GetBool("Warning"));
		Assert.True(collider.enabled);
		StandIn.RunFrames(32);
		Assert.False(collider.enabled);
		StandIn.RunFrames(120);
		Assert.True(collider.enabled);
		Assert.False(anim.GetBool("Hide"));
		StandIn.RunFrames(150);   // then every showTime 2.5 s
		Assert.False(collider.enabled);
		arena.AssertNoErrors();
	}

	// It fires along its barrel after delayFactor x pauseTime, then every pauseTime.
	[Fact]
	public void FireCannonFiresAlongItsBarrelOnItsClock()
	{
		var arena = new EnemyArena(new Vector3(30f, 0f, 0f));
		var cannon = new GameObject("FireCannon");
		var gun = Gun(cannon, BulletPrefab("Fireball"));
		gun.firePoint.localPosition = Vector3.up;
		var fire = cannon.AddComponent<FireCannon_01>();
		fire.pauseTime = 1f;
		fire.delayFactor = 0.5f;

		StandIn.RunFrames(25);
		Assert.Empty(Shots("Fireball"));
		StandIn.RunFrames(10);
		var shot = Assert.Single(Shots("Fireball"));
		Assert.True(shot.velocity.y > 0f && Mathf.Abs(shot.velocity.x) < 0.01f);
		StandIn.RunFrames(60);
		Assert.Equal(2, Shots("Fireball").Length);
		arena.AssertNoErrors();
	}

	// Touched, it bursts on the player at once; untouched, it bursts on its own after lifeTime and
	// hurts nobody.
	[Theory]
	[InlineData(true, 1, 1)]
	[InlineData(false, 0, 200)]
	public void PoisonTrapBurstsOnThePlayerOrExpires(bool touched, int hits, int framesToGo)
	{
		var arena = new EnemyArena(Vector3.zero);
		var trap = new GameObject("Poison");
		trap.SetActive(false);
		var poison = trap.AddComponent<Poisontrap>();
		poison.fxEffect = trap.AddComponent<ParticleSystem>();
		poison.fxDestroy = StandIn.NewPrefab("PoisonBurst").AddComponent<ParticleSystem>();
		trap.SetActive(true);
		Assert.True(poison.fxEffect.isPlaying);

		if (touched) trap.SendMessage("OnTriggerEnter2D", PlayerCollider(arena));
		StandIn.RunFrames(framesToGo);

		Assert.False(trap);
		Assert.Equal(hits, arena.HitsTaken());
		Assert.Single(Object.FindObjectsOfType<ParticleSystem>(), p => p.name.StartsWith("PoisonBurst"));
		arena.AssertNoErrors();
	}

	// The blockade plays Hide when removed, leaves its particles, and is gone once the clip is over.
	[Fact]
	public void BlockadeWallHidesAndGoes()
	{
		var arena = new EnemyArena(Vector3.zero);
		var wall = WithGraphics("Blockade", out var anim);
		var blockade = wall.AddComponent<BlockadeWall>();
		blockade.hideParticles = StandIn.NewPrefab("Dust").AddComponent<ParticleSystem>();
		EnemyClips.On(anim, "Hide");
		StandIn.RunFrames(1);

		blockade.DestroyBlockade();
		StandIn.RunFrames(30);
		Assert.True(wall);
		StandIn.RunFrames(35);

		Assert.False(wall);
		Assert.Single(Object.FindObjectsOfType<ParticleSystem>(), p => p.name.StartsWith("Dust"));
		arena.AssertNoErrors();
	}

	[Fact]
	public void SetGravityOnCollisionDropsTheBody()
	{
		var body = new GameObject("Rock").AddComponent<Rigidbody2D>();
		body.gravityScale = 0f;
		body.gameObject.AddComponent<SetGravityOnCollision>();

		body.SendMessage("OnCollisionEnter2D", (Collision2D)null);

		Assert.Equal(7f, body.gravityScale);
	}

	// A Circle path runs on from its last point back to its first.
	[Fact]
	public void FollowPathGoesRoundACirclePath()
	{
		var root = new GameObject("Path");
		var path = root.AddComponent<PathDefinition>();
		path.moveType = PathDefinition.MoveType.Circle;
		path.Points = new[] { Child(root, "A", Vector3.zero), Child(root, "B", new Vector3(5f, 0f, 0f)), Child(root, "C", new Vector3(5f, 5f, 0f)) };
		var blade = new GameObject("Blade").AddComponent<FollowPath>();
		(blade.Path, blade.Speed) = (path, 10f);
		StandIn.RunFrames(80);   // A to B to C, then on toward A
		Assert.InRange(blade.transform.position.x, 1f, 4f);
		Assert.InRange(blade.transform.position.y, 1f, 4f);
		AssertNoErrors();
	}

	// A Forward path spawns one platform at its start that runs to the end at platformSpeed and starts
	// over; a player standing on it (on the ground, over its one-way collider) rides along.
	[Fact]
	public void MovingPlatformRunsItsPathAndCarriesThePlayer()
	{
		var arena = new EnemyArena(new Vector3(0f, 0.2f, 0f));   // its feet on the platform
		var prefab = StandIn.NewPrefab("MovingPlatform");
		prefab.layer = LayerMask.NameToLayer("CollisionOneWay");
		prefab.AddComponent<BoxCollider2D>().size = new Vector2(3f, 0.5f);
		prefab.AddComponent<FollowPath>().Speed = 5f;
		var platformPrefab = prefab.AddComponent<MovingPlatform>();
		platformPrefab.enemyType = new List<GameObject>();
		platformPrefab.dangerType = new List<GameObject>();
		platformPrefab.sign = StandIn.NewPrefab("Sign", prefab.transform).AddComponent<SpriteRenderer>();
		platformPrefab.checkPlayerTrigger = StandIn.NewPrefab("PlayerCheck", prefab.transform).AddComponent<CheckPlayerTrigger>();

		var pathObject = new GameObject("Path");
		pathObject.AddComponent<PersistentObject>();
		var path = pathObject.AddComponent<MovingPlatformPathDefinition>();
		path.moveDirection = MovingPlatformPathDefinition.MovingDirection.Forward;
		path.Points = new[] { Child(pathObject, "A", Vector3.zero), Child(pathObject, "B", new Vector3(10f, 0f, 0f)) };
		path.possibleSequencesList = new List<string> { "0" };
		path.platformSpeed = 5;
		path.movingObjectPrefab = prefab;

		StandIn.RunFrames(1);
		var platform = Assert.Single(Object.FindObjectsOfType<MovingPlatform>());
		platform.checkPlayerTrigger.SendMessage("OnTriggerEnter2D", arena.player.GetComponent<Collider2D>());
		StandIn.RunFrames(60);
		Assert.InRange(platform.transform.position.x, 4.5f, 5.5f);
		Assert.False(platform.GetComponent<Collider2D>().isTrigger);   // mounted: solid under the player
		Assert.InRange(arena.player.transform.position.x - platform.transform.position.x, -0.2f, 0.2f);

		platform.checkPlayerTrigger.SendMessage("OnTriggerExit2D", arena.player.GetComponent<Collider2D>());
		StandIn.RunFrames(66);   // past the end: back to the start and on again
		Assert.InRange(platform.transform.position.x, 0f, 1.5f);
		Assert.True(platform.GetComponent<Collider2D>().isTrigger);
		Assert.Single(Object.FindObjectsOfType<MovingPlatform>());
		arena.AssertNoErrors();
	}

	// The enemy behind a door comes out (door opens) once the player is within triggerDistance; a door
	// restored from a room already emptied shows Opened and its enemy is gone.
	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void W02DoorLetsItsEnemyOutOnce(bool restoredEmpty)
	{
		var arena = new EnemyArena(new Vector3(20f, 0f, 0f));
		var door = new GameObject("Door");
		var persistent = door.AddComponent<PersistentObject>();
		var w02 = door.AddComponent<W02Door>();
		w02.animator = door.AddComponent<Animator>();
		var enemy = Child(door, "Enemy", Vector3.zero).gameObject;
		Child(enemy, "Graphics", Vector3.zero).gameObject.AddComponent<Animator>();
		enemy.AddComponent<DamageableObjectEnemy>().enabled = false;
		enemy.SetActive(false);
		if (restoredEmpty) persistent.ApplyStatus(new PersistentObject.Status { enemyInside = false });

		StandIn.RunFrames(5);
		Assert.Equal(restoredEmpty, w02.animator.GetCurrentAnimatorStateInfo(0).IsName("Opened"));
		Assert.Equal(!restoredEmpty, (bool)enemy);
		arena.player.transform.position = new Vector3(5f, 0f, 0f);
		StandIn.RunFrames(2);

		Assert.Equal(!restoredEmpty, w02.animator.GetBool("Open"));
		if (!restoredEmpty) {
			Assert.True(enemy.activeSelf);
			Assert.Null(enemy.transform.parent);
			Assert.True(enemy.GetComponentInChildren<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Door"));
		}
		else Assert.False(persistent.GetStatus().enemyInside);
		arena.AssertNoErrors();
	}

	// The spider door shows when the player passes under it; once open (Idle) it drops one spider bot,
	// whose walking waits until it has landed (its clip reaches Move).
	[Fact]
	public void W02SpiderDoorDropsOneSpiderOnThePlayer()
	{
		var arena = new EnemyArena(new Vector3(30f, 0f, 0f));
		CommonElementsLoader.LoadWorldAdditive(1, 0);   // world 2's prefabs, as its first room loads them
		var door = new GameObject("SpiderDoor");
		door.transform.position = new Vector3(0f, 10f, 0f);
		door.AddComponent<InvisibleObject>();
		var spiderDoor = door.AddComponent<W02SpiderDoor>();
		spiderDoor.layerMask = 1 | 1 << LayerMask.NameToLayer("Player");
		spiderDoor.spawnTransform = Child(door, "Spawn", Vector3.down);
		var anim = Child(door, "Graphics", Vector3.zero).gameObject.AddComponent<Animator>();
		anim.Play("Hidden");

		StandIn.RunFrames(10);
		Assert.False(anim.GetBool("Show"));
		arena.player.transform.position = new Vector3(0f, 0f, 0f);
		StandIn.RunFrames(2);
		Assert.True(anim.GetBool("Show"));
		anim.Play("Idle");
		StandIn.RunFrames(10);

		var spider = Assert.Single(Object.FindObjectsOfType<SpiderActionControl>());
		Assert.Equal(new Vector3(0f, 9f, 0f), spider.transform.position);
		Assert.False(door.GetComponent<InvisibleObject>().isHidden);
		Assert.True(spider.isFalling);
		Assert.False(spider.GetComponent<SpiderStateMachine>().enabled);
		spider.GetComponent<SpiderStateMachine>().animator.Play("Move");
		StandIn.RunFrames(1);
		Assert.False(spider.isFalling);
		Assert.True(spider.GetComponent<SpiderStateMachine>().enabled);
		arena.AssertNoErrors();
	}

	// A walking bomb: the player within explosionDistance sets it off; it warns for timeToExplode, then
	// hurts the player in reach once and dies (gone after its destructionDelay).
	[Fact]
	public void ExplodeOnPlayerContactBlowsOnceNearThePlayer()
	{
		var arena = new EnemyArena(new Vector3(10f, 0f, 0f));
		var bomb = new GameObject("Bomb");
		bomb.AddComponent<Rigidbody2D>();
		var body = bomb.AddComponent<DamageableObjectBase>();
		body.hitNumberPoint = bomb.transform;
		body.burningParticles = body.fxOnDeath = StandIn.NewPrefab("Boom").AddComponent<ParticleSystem>();
		body.soundDeath = Scenes.Sound("Death");
		body.destructionDelay = 0.5f;
		var explode = bomb.AddComponent<ExplodeOnPlayerContact>();
		explode.damage = 20;
		explode.explosionDistance = 3f;
		explode.timeToExplode = 0.5f;
		explode.anim = body.animator = bomb.AddComponent<Animator>();

		StandIn.RunFrames(20);
		Assert.False(explode.GoingToBlow);
		arena.player.transform.position = new Vector3(2f, 0f, 0f);
		StandIn.RunFrames(20);
		Assert.True(explode.GoingToBlow && explode.anim.GetBool("Warning"));
		Assert.Equal(0, arena.HitsTaken());
		StandIn.RunFrames(15);

		Assert.True(body.isDead);
		Assert.Equal(1, arena.HitsTaken());
		StandIn.RunFrames(30);
		Assert.False(bomb);
		Assert.Equal(1, arena.HitsTaken());
		arena.AssertNoErrors();
	}
}
