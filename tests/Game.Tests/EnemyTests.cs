using System.Linq;
using UnityEngine;
using Xunit;
using static EnemyArena;
using static Inspector;

// A room of the program's start (start --room, as StartRoom begins it) entered over a second ago
// (enemies hold off until then), the start's player placed where the test wants with combo shield
// charges that count the hits it takes. The test adds the room's enemies, walls and hazards.
public sealed class EnemyArena
{
	public readonly GameData data;
	public readonly World world;
	public readonly PlatformerCharacter2D player;

	// What the engine logged (exceptions thrown by messages are logged and the loop goes on).
	readonly System.IO.StringWriter log = new GameLog();
	public string Log { get { return log.ToString(); } }
	public void AssertNoErrors() { Assert.True(!Log.Contains("Error:"), Log); }

	public EnemyArena(Vector3 playerAt, int shieldCharges = 3)
	{
		System.Console.SetOut(log);
		Program.Begin(true, StandIn.PersistentDataPath);
		Program.Run(65);
		data = GameData.FindInstance();
		world = World.FindInstance();
		player = data.sessionData.player;
		player.transform.position = playerAt;
		player.comboShieldCounter = shieldCharges;
		// The charges last as long as the combo: one held, as a boss fight holds it.
		GameMaster.gm.comboSystem.isPaused = shieldCharges > 0;
		GameMaster.gm.comboSystem.actualTime = shieldCharges > 0 ? 1f : 0f;
	}

	// Hits the player took (each one spends a shield charge).
	public int HitsTaken(int shieldCharges = 3) { return shieldCharges - player.comboShieldCounter; }

	public static Transform Child(GameObject parent, string name, Vector3 localPosition)
	{
		var go = new GameObject(name);
		go.transform.SetParent(parent.transform, false);
		go.transform.localPosition = localPosition;
		return go.transform;
	}

	// A solid block on the Default layer.
	public static GameObject Wall(Vector3 at, Vector2 size)
	{
		var wall = new GameObject("Wall");
		wall.transform.position = at;
		wall.AddComponent<BoxCollider2D>().size = size;
		return wall;
	}

	// A bullet prefab and the live copies made of it.
	public static GameObject BulletPrefab(string name = "Bullet", bool ammo = false)
	{
		var prefab = StandIn.NewPrefab(name);
		prefab.AddComponent<Rigidbody2D>().gravityScale = 0f;
		if (ammo) prefab.AddComponent<Ammo>().LifeTime = 10f;
		return prefab;
	}

	public static Rigidbody2D[] Shots(string name = "Bullet")
	{
		return Object.FindObjectsOfType<Rigidbody2D>().Where(b => b.name.StartsWith(name + "(Clone)")).ToArray();
	}

	// An enemy firearm: firePoint 1 ahead of the gun, a live firearm under the enemy.
	public static Firearm Gun(GameObject enemy, GameObject ammo)
	{
		var gun = Child(enemy, "Firearm", Vector3.zero).gameObject.AddComponent<Firearm>();
		gun.ammo = ammo;
		gun.firePoint = Child(gun.gameObject, "FirePoint", Vector3.right);
		gun.damage = 0;
		gun.fxShoot = Child(gun.gameObject, "ShootFx", Vector3.right).gameObject.AddComponent<ParticleSystem>();
		return gun;
	}
}

// Stands in for an animator controller asset: a set trigger plays its state (from any other state),
// and a clip that has run its second goes back to Idle.
public class EnemyClips : MonoBehaviour
{
	public Animator animator;
	public string[] triggers = new string[0];

	void Update()
	{
		var state = animator.GetCurrentAnimatorStateInfo(0);
		if (state.normalizedTime >= 1f && !state.IsName("Idle")) animator.Play("Idle");
		foreach (string trigger in triggers) {
			if (animator.GetBool(trigger) && !animator.GetCurrentAnimatorStateInfo(0).IsName(trigger)) {
				animator.ResetTrigger(trigger);
				animator.Play(trigger);
			}
		}
	}

	public static EnemyClips On(Animator animator, params string[] triggers)
	{
		var c = animator.gameObject.AddComponent<EnemyClips>();
		c.animator = animator;
		c.triggers = triggers;
		return c;
	}
}

public class EnemyTests : StandInTest
{
	// A shooting machine at the origin: head above, barrel from secondFirePoint to firePoint, view
	// 20 x 10, reaction 0.5 s, a shot a second.
	internal static T Machine<T>(string name) where T : ShootingStateMachine
	{
		var enemy = new GameObject(name);
		var anim = enemy.AddComponent<Animator>();
		enemy.AddComponent<FlippableObject>();
		var gun = Gun(enemy, BulletPrefab());
		var machine = enemy.AddComponent<T>();
		machine.animator = anim;
		machine.firearm = gun;
		machine.enemyHead = Child(enemy, "Head", Vector3.up);
		machine.secondFirePoint = Child(gun.gameObject, "Barrel", Vector3.right * 0.5f);
		machine.xViewDistance = 20;
		machine.yViewDistance = 10;
		machine.hasAttackClose = false;
		machine.reactionTimeFirst = 0.5f;
		machine.timeToFire = 1f;
		return machine;
	}

	// A ShootingObject at the origin with its gun and head.
	internal static ShootingObject Shooter(string name)
	{
		var enemy = new GameObject(name);
		enemy.AddComponent<FlippableObject>();
		Gun(enemy, BulletPrefab());
		var shooter = enemy.AddComponent<ShootingObject>();
		shooter.anim = enemy.AddComponent<Animator>();
		shooter.enemyHead = Child(enemy, "Head", Vector3.up);
		return shooter;
	}

	static DamageableObjectEnemy Body(GameObject enemy)
	{
		var body = enemy.AddComponent<DamageableObjectEnemy>();
		body.hitNumberPoint = enemy.transform;
		body.burningParticles = StandIn.NewPrefab("Burning").AddComponent<ParticleSystem>();
		body.animator = enemy.GetComponentInChildren<Animator>();
		body.randomizeInitialAnimationTime = false;
		return body;
	}

	// A machine without a close attack shoots a player in melee reach too.
	[Theory]
	[InlineData(false, 2, 10f)]
	[InlineData(true, 0, 10f)]
	[InlineData(false, 2, 3f)]
	public void ShootingMachineFiresAtThePlayerOnlyInSight(bool wallBetween, int expectedShots, float playerX)
	{
		var arena = new EnemyArena(new Vector3(playerX, 0f, 0f));
		if (wallBetween) Wall(new Vector3(5f, 0f, 0f), new Vector2(1f, 10f));
		var machine = Machine<ShootingStateMachine>("Turret");

		StandIn.RunFrames(30);  // 0.5 s reaction time: not yet
		Assert.Empty(Shots());
		StandIn.RunFrames(90);  // then a shot at once and one after TimeToFire (1 s)

		var shots = Shots();
		Assert.Equal(expectedShots, shots.Length);
		Assert.All(shots, s => Assert.True(s.velocity.x > 0f));
		Assert.Equal(wallBetween ? typeof(ShootingStateMachine.StateInitial) : typeof(ShootingStateMachine.StateIdleSeeing), machine.CurrentState.GetType());
		arena.AssertNoErrors();
	}

	[Fact]
	public void ShootingMachineSwitchesToMeleeCloseUpAndHitsOncePerSwing()
	{
		var arena = new EnemyArena(new Vector3(3f, 0f, 0f));
		var machine = Machine<ShootingStateMachine>("Turret");
		machine.hasAttackClose = true;
		Body(machine.gameObject);
		EnemyClips.On(machine.animator, "AttackClose");

		StandIn.RunFrames(40);
		Assert.IsType<ShootingStateMachine.StateCloseAttack>(machine.CurrentState);
		StandIn.RunFrames(120);

		Assert.Empty(Shots());
		Assert.Equal(2, arena.HitsTaken());
		arena.AssertNoErrors();
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void ShootingObjectFiresAfterItsReactionTimeOnlyInSight(bool wallBetween)
	{
		var arena = new EnemyArena(new Vector3(10f, 0f, 0f));
		if (wallBetween) Wall(new Vector3(5f, 0f, 0f), new Vector2(1f, 10f));
		var shooter = Shooter("Shooter");
		var gun = shooter.GetComponentInChildren<Firearm>();
		shooter.reactionTimeFirst = 0.5f;
		shooter.timeToFire = 1f;

		StandIn.RunFrames(29);
		Assert.Empty(Shots());
		StandIn.RunFrames(40);

		Assert.Equal(wallBetween ? 0 : 1, Shots().Length);
		Assert.Equal(!wallBetween, shooter.SeePlayer);
		Assert.Equal(!wallBetween, gun.fxShoot.isPlaying);
		arena.AssertNoErrors();
	}

	[Fact]
	public void SeriesMachineFiresAWholeSeriesThenWaits()
	{
		var arena = new EnemyArena(new Vector3(10f, 0f, 0f));
		Machine<SeriesShootingMachine>("Tower").timeToFire = 2f;

		StandIn.RunFrames(75);   // 0.5 s reaction, then 3 bullets 0.2 s apart
		Assert.Equal(3, Shots().Length);
		StandIn.RunFrames(90);   // 2 s before the next series
		Assert.Equal(3, Shots().Length);
		StandIn.RunFrames(75);
		Assert.Equal(6, Shots().Length);
		arena.AssertNoErrors();
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void AutoShootingCoroutineShootsRoundOrAimedVolleys(bool aimed)
	{
		var arena = new EnemyArena(new Vector3(10f, 0f, 0f));
		var enemy = new GameObject("Spitter");
		var auto = enemy.AddComponent<AutoShootingCoroutine>();
		auto.autoStart = true;
		auto.isAiming = aimed;
		auto.shooterAnimator = enemy.AddComponent<Animator>();
		auto.shootingPoint = enemy.transform;
		auto.shootingParticleSystem = StandIn.NewPrefab("SpitFx").AddComponent<ParticleSystem>();
		auto.ammo = BulletPrefab("Spit", true);
		auto.numProjectiles = 4;
		auto.damageInfo.source = DamageSource.Spider;

		StandIn.RunFrames(1);
		var volley = Shots("Spit");
		Assert.Equal(4, volley.Length);
		Assert.All(volley, s => Assert.Equal(DamageSource.Spider, s.GetComponent<Ammo>().damageInfo.source));
		// Aimed: all within the 60 degree cone toward the player; round: one in each quarter.
		Assert.Equal(aimed ? 4 : 1, volley.Count(s => s.velocity.x > Mathf.Abs(s.velocity.y)));
		StandIn.RunFrames(125);  // timeToShoot 2 s
		Assert.Equal(8, Shots("Spit").Length);
		arena.AssertNoErrors();
	}

	static FlyingObject Flyer(Vector3 at)
	{
		var enemy = new GameObject("Flyer");
		enemy.transform.position = at;
		enemy.AddComponent<Rigidbody2D>();
		enemy.AddComponent<FlippableObject>();
		Child(enemy, "Graphics", Vector3.zero).gameObject.AddComponent<Animator>();
		enemy.AddComponent<PolyNavAgent>();
		return enemy.AddComponent<FlyingObject>();
	}

	// In sight within seePlayerRadius it flies to the player and stops minimumPlayerDistance away;
	// behind a wall it wanders unless it was hit (then it chases for 7 s wherever the player is).
	[Theory]
	[InlineData(false, false, true)]
	[InlineData(true, false, false)]
	[InlineData(true, true, true)]
	public void FlyingObjectChasesThePlayerItSeesOrThatHitIt(bool wallBetween, bool damaged, bool chases)
	{
		var arena = new EnemyArena(new Vector3(10f, 0f, 0f));
		if (wallBetween) Wall(new Vector3(5f, 0f, 0f), new Vector2(1f, 40f));
		var flyer = Flyer(Vector3.zero);
		StandIn.RunFrames(1);
		if (damaged) flyer.OnDamage();

		StandIn.RunFrames(300);

		float distance = (arena.player.transform.position - flyer.transform.position).magnitude;
		if (chases) Assert.InRange(distance, 2.9f, wallBetween ? 3.6f : 3.01f);
		else Assert.True(distance > 4f, "wandered " + flyer.transform.position);
		Assert.True(flyer.GetComponent<FlippableObject>().facingRight || !chases);
		arena.AssertNoErrors();
	}

	// Hidden until the player comes within viewDistance (after a 1-1.5 s delay), then it shows, flies
	// in, stops within 6 at the player's height and swings: the weapon collider is live from 0.2 of
	// the Attack clip.
	[Fact]
	public void FlyingSkeletonMeleeWakesUpFliesInAndSwings()
	{
		var arena = new EnemyArena(new Vector3(12f, 0f, 0f));
		var flyer = Flyer(Vector3.zero);
		flyer.gameObject.AddComponent<BoxCollider2D>();
		Body(flyer.gameObject);
		var skeleton = flyer.gameObject.AddComponent<FlyingSkeletonMelee>();
		skeleton.animator = flyer.GetComponentInChildren<Animator>();
		skeleton.viewDistance = 15;
		skeleton.head = Child(flyer.gameObject, "Head", Vector3.up);
		skeleton.topCollider2D = Child(flyer.gameObject, "Top", Vector3.up).gameObject.AddComponent<BoxCollider2D>();
		skeleton.weaponCollider2D = Child(flyer.gameObject, "Weapon", Vector3.right).gameObject.AddComponent<BoxCollider2D>();
		foreach (var c in flyer.GetComponentsInChildren<Collider2D>()) c.gameObject.layer = LayerMask.NameToLayer("Enemy");
		EnemyClips.On(skeleton.animator, "Show", "Attack");

		StandIn.RunFrames(55);
		Assert.IsType<FlyingSkeletonMachine.StateHidden>(skeleton.CurrentState);
		Assert.Equal(Vector3.zero, flyer.transform.position);

		bool swung = false;
		for (int i = 0; i < 300 && !swung; i++) {
			StandIn.RunFrames(1);
			swung = skeleton.weaponCollider2D.enabled;
		}
		Assert.True(swung, skeleton.CurrentState + " " + flyer.transform.position);
		Assert.InRange(arena.player.transform.position.x - flyer.transform.position.x, 0f, 6f);
		arena.AssertNoErrors();
	}

	// Within 1.5 x attackDistance and a clear line it raises "Shoot"; the flame comes on near the end
	// of ShootWarning and goes off when the attack ends with the player out of reach.
	[Fact]
	public void JetpackerFlamesThePlayerCloseByAndStopsWhenOutOfReach()
	{
		var arena = new EnemyArena(new Vector3(5f, 0f, 0f));
		var flyer = Flyer(Vector3.zero);
		flyer.enabled = false;
		var jet = flyer.gameObject.AddComponent<JetpackerMelee>();
		jet.animator = flyer.GetComponentInChildren<Animator>();
		jet.head = Child(flyer.gameObject, "Head", Vector3.up);
		jet.arm = Child(flyer.gameObject, "Arm", Vector3.zero);
		jet.flameThrowerGameObject = Child(jet.arm.gameObject, "Flame", Vector3.right).gameObject;
		jet.flameThrowerGameObject.SetActive(false);
		jet.fireParticleSystem = jet.flameThrowerGameObject.AddComponent<ParticleSystem>();

		StandIn.RunFrames(2);
		Assert.True(jet.animator.GetBool("Shoot"));
		jet.animator.Play("ShootWarning");
		StandIn.RunFrames(55);
		Assert.True(jet.flameThrowerGameObject.activeSelf);

		jet.animator.Play("Shoot");
		arena.player.transform.position = new Vector3(20f, 0f, 0f);
		StandIn.RunFrames(125);
		Assert.False(jet.animator.GetBool("Shoot"));
		Assert.False(jet.flameThrowerGameObject.activeSelf);
		arena.AssertNoErrors();
	}

	// EnemyCloseAttack on a ShootingObject: close up it stops the shooting and swings every attackTime,
	// hitting at half of the AttackClose clip if the player is still in reach.
	[Theory]
	[InlineData(3f, 1)]
	[InlineData(8f, 0)]
	public void EnemyCloseAttackHitsOnlyInReach(float playerX, int hits)
	{
		var arena = new EnemyArena(new Vector3(playerX, 0f, 0f));
		var shooter = Shooter("Brute");
		shooter.canShoot = false;
		Body(shooter.gameObject);
		var melee = shooter.gameObject.AddComponent<EnemyCloseAttack>();
		melee.shootingObject = shooter;
		melee.animator = shooter.anim;
		EnemyClips.On(melee.animator, "AttackClose");

		StandIn.RunFrames(70);

		Assert.Equal(hits == 1, shooter.closeAttack);
		Assert.Equal(hits, arena.HitsTaken());
		arena.AssertNoErrors();
	}

	// A sundew hides until the player is within reactionThreshold of its head with a clear line, then
	// shows, turns to the player and bites (damage collider on, "Attack"); with the player gone it turns
	// back and hides after timeIdleUntilHides.
	[Fact]
	public void SundewShowsBitesAndHidesAgain()
	{
		var arena = new EnemyArena(new Vector3(30f, 0f, 0f));
		var plant = new GameObject("Sundew");
		plant.layer = LayerMask.NameToLayer("Enemy");
		plant.AddComponent<BoxCollider2D>();
		plant.AddComponent<InvisibleObject>();
		var sundew = plant.AddComponent<SundewMelee>();
		sundew.direction = Direction.Up;
		sundew.flippableObject = plant.AddComponent<FlippableObject>();
		sundew.baseAnimator = Child(plant, "Base", Vector3.zero).gameObject.AddComponent<Animator>();
		sundew.rotatedTransform = Child(plant, "Stem", Vector3.zero);
		sundew.headAnimator = Child(sundew.rotatedTransform.gameObject, "Head", Vector3.up * 3f).gameObject.AddComponent<Animator>();
		sundew.greenHeadAnimator = Child(sundew.headAnimator.gameObject, "Green", Vector3.zero).gameObject.AddComponent<Animator>();
		sundew.enemyHead = sundew.headAnimator.transform;
		sundew.particleOnShow = StandIn.NewPrefab("Leaves").AddComponent<ParticleSystem>();
		var bite = Child(sundew.headAnimator.gameObject, "Bite", Vector3.right);
		bite.gameObject.layer = plant.layer;
		sundew.damageCollider = bite.gameObject.AddComponent<BoxCollider2D>();
		bite.gameObject.AddComponent<CheckPlayerTrigger>();
		EnemyClips.On(sundew.headAnimator, "Show");

		StandIn.RunFrames(30);
		Assert.IsType<SundewStateMachine.StateHidden>(sundew.CurrentState);
		Assert.True(plant.GetComponent<InvisibleObject>().isHidden);
		Assert.False(sundew.hitCollider.enabled);

		arena.player.transform.position = new Vector3(5f, 3f, 0f);
		StandIn.RunFrames(120);   // Show clip 1 s, then aimed and 0.5 s in Idle
		Assert.IsType<SundewMelee.StateActive>(sundew.CurrentState);
		Assert.True(sundew.baseAnimator.GetBool("Show"));
		Assert.True(sundew.damageCollider.enabled);
		Assert.True(sundew.headAnimator.GetBool("Attack"));

		arena.player.transform.position = new Vector3(30f, 0f, 0f);
		StandIn.RunFrames(90);
		Assert.IsType<SundewStateMachine.StateHidden>(sundew.CurrentState);
		Assert.True(sundew.headAnimator.GetBool("Hide"));
		arena.AssertNoErrors();
	}

	// The shaman shows when the player comes into view; while a totem lives it stays shielded (no body
	// collider, no shots); when the last totem is dead the shield breaks, goes 0.5 s later, and it
	// fires every timeToShoot at a player within shootingRange.
	[Fact]
	public void ShamanIsShieldedWhileATotemLives()
	{
		var arena = new EnemyArena(new Vector3(15f, 0f, 0f));
		var totemObject = new GameObject("Totem");
		totemObject.transform.position = new Vector3(-5f, 0f, 0f);
		var totemBody = Body(totemObject);
		totemObject.AddComponent<BoxCollider2D>();
		var auto = totemObject.AddComponent<AutoShootingCoroutine>();
		auto.ammo = BulletPrefab("TotemShot", true);
		auto.numProjectiles = 6;
		auto.shootingPoint = totemObject.transform;
		auto.shootingParticleSystem = StandIn.NewPrefab("TotemFx").AddComponent<ParticleSystem>();
		auto.shooterAnimator = totemObject.AddComponent<Animator>();
		var totem = totemObject.AddComponent<ShamansTotem>();
		totem.totemsAnimator = auto.shooterAnimator;
		totem.idleParticleSystem = Child(totemObject, "Idle", Vector3.zero).gameObject.AddComponent<ParticleSystem>();
		totem.totemShowParticleSystem = auto.shootingParticleSystem;
		totem.shootingPoint = totemObject.transform;

		var shooter = Shooter("Shaman");
		shooter.canShoot = false;
		var enemy = shooter.gameObject;
		enemy.layer = LayerMask.NameToLayer("Enemy");
		enemy.AddComponent<RoomClosing>();
		var shaman = enemy.AddComponent<Shaman>();
		shaman.shamanAnimator = shooter.anim;
		shaman.shamanCollider = enemy.AddComponent<BoxCollider2D>();
		shaman.topCollider = Child(enemy, "Top", Vector3.up).gameObject.AddComponent<BoxCollider2D>();
		shaman.shield = Child(enemy, "Shield", Vector3.zero).gameObject;
		shaman.shieldAnimator = shaman.shield.AddComponent<Animator>();
		shaman.damageCollider2D = Child(enemy, "Melee", Vector3.zero).gameObject.AddComponent<CheckPlayerTrigger>();

		StandIn.RunFrames(60);
		Assert.True(shaman.shield.activeSelf);
		Assert.True(enemy.GetComponent<RoomClosing>().enabled);
		Assert.False(shaman.shamanCollider.enabled);
		Assert.Empty(Shots());
		Assert.Equal(6, Shots("TotemShot").Length);

		totemBody.isDead = true;
		StandIn.RunFrames(20);
		Assert.True(shaman.shieldAnimator.GetBool("Dead"));
		Assert.True(shaman.shamanCollider.enabled);
		Assert.True(shaman.shield.activeSelf);
		StandIn.RunFrames(20);
		Assert.False(shaman.shield.activeSelf);
		Assert.Single(Shots());
		StandIn.RunFrames(120);
		Assert.Equal(2, Shots().Length);
		arena.AssertNoErrors();
	}

	// The W02 tank drives between its path points and turns its cannon toward the player; aimed (within
	// 5 degrees) and past timeBetweenAttacks it stops and fires its railgun: at 0.9 of the Warning clip
	// the beam's collider and particles come on, Fire marks where the beam meets the walls, Hidden puts
	// the railgun away and the tank drives on.
	[Fact]
	public void TankStopsToFireItsRailgunAtThePlayerThenDrivesOn()
	{
		var arena = new EnemyArena(new Vector3(-20f, 0f, 0f));
		Wall(new Vector3(-30f, 0f, 0f), new Vector2(1f, 20f));
		Wall(new Vector3(30f, 0f, 0f), new Vector2(1f, 20f));
		var root = new GameObject("Tank");
		var path = root.AddComponent<PathDefinition>();
		path.Points = new[] { Child(root, "Left", new Vector3(-5f, 0f, 0f)), Child(root, "Right", new Vector3(5f, 0f, 0f)) };
		var tank = Child(root, "Body", Vector3.zero).gameObject;
		Child(tank, "Part_01", Vector3.zero);
		Child(tank, "Part_02", Vector3.zero);
		Child(tank, "Touch", Vector3.zero).gameObject.AddComponent<CheckPlayerTrigger>();
		var body = Body(tank);
		var pivot = Child(tank, "Pivot", Vector3.zero);
		var cannon = Child(pivot.gameObject, "Cannon", Vector3.zero).gameObject;

		var rail = Child(cannon, "Railgun", Vector3.left).gameObject;
		var beam = Child(rail, "Beam", Vector3.zero).gameObject;
		beam.layer = LayerMask.NameToLayer("EnemyAmmo");
		beam.AddComponent<BoxCollider2D>().enabled = false;
		var burn = beam.AddComponent<DealDamageOnContact>();
		beam.SetActive(false);
		rail.SetActive(false);
		var railgun = tank.AddComponent<Railgun>();
		railgun.railGun = rail;
		railgun.railGunPivotTransform = pivot;
		var railAnimator = rail.AddComponent<Animator>();
		var particles = StandIn.NewPrefab("RailParticles");
		particles.AddComponent<ParticleSystem>();
		particles.AddComponent<ParticleSystemAutoDestroy>();
		railgun.railGunParticlesPrefab = particles;
		railgun.laserHitParticleSystem = StandIn.NewPrefab("BeamHit").AddComponent<ParticleSystem>();

		var machine = root.AddComponent<W02TankStateMachine>();
		machine.animator = tank.AddComponent<Animator>();
		railgun.parentAnimator = machine.animator;
		machine.pathDefinition = path;
		machine.tankGameObject = tank;
		machine.cannonPivotTransform = pivot;
		machine.cannonGameObject = cannon;
		machine.cannonRotationLimit = 30;
		machine.speed = 5f;
		machine.timeBetweenAttacks = 1f;
		machine.particleDamage = Child(tank, "Smoke", Vector3.zero).gameObject;
		machine.particleMove = tank.AddComponent<ParticleSystem>();
		machine.railgun = railgun;

		StandIn.RunFrames(30);
		Assert.IsType<W02TankStateMachine.StateMoving>(machine.CurrentState);
		Assert.True(machine.animator.GetBool("Move"));
		Assert.NotEqual(0f, tank.transform.localPosition.x);
		StandIn.RunFrames(35);
		Assert.IsType<W02TankStateMachine.StateAttack>(machine.CurrentState);
		Assert.True(rail.activeSelf && railgun.isShooting);
		Assert.False(machine.animator.GetBool("Move"));
		float stoppedAt = tank.transform.localPosition.x;

		railAnimator.Play("Warning");
		StandIn.RunFrames(56);
		Assert.True(beam.GetComponent<Collider2D>().enabled);
		Assert.Single(Object.FindObjectsOfType<ParticleSystemAutoDestroy>());
		railAnimator.Play("Fire");
		StandIn.RunFrames(2);
		Assert.True(beam.activeSelf);
		Assert.Equal(2, Object.FindObjectsOfType<ParticleSystem>().Count(p => p.name.StartsWith("BeamHit")));
		Assert.Equal(stoppedAt, tank.transform.localPosition.x);
		// The beam burns the player: a hit flash on the beam, and a push away from it.
		burn.SendMessage("OnTriggerEnter2D", arena.player.GetComponent<Collider2D>());
		StandIn.RunFrames(1);
		Assert.Equal(3, Object.FindObjectsOfType<ParticleSystem>().Count(p => p.name.StartsWith("BeamHit")));
		Assert.NotEqual(Vector2.zero, burn.damageVelocity);
		railAnimator.Play("Hidden");
		StandIn.RunFrames(3);

		Assert.False(rail.activeSelf || railgun.isShooting);
		Assert.IsType<W02TankStateMachine.StateMoving>(machine.CurrentState);
		Assert.NotEqual(stoppedAt, tank.transform.localPosition.x);
		Assert.Equal(body.Health, body.initialHealth);
		arena.AssertNoErrors();
	}

	// The sniper shows its laser halfway to its shot and fires only while the laser (along the barrel)
	// lies on the player; a player it sees off the laser line is not shot.
	[Theory]
	[InlineData(0f, 1)]
	[InlineData(4f, 0)]
	public void SniperFiresOnlyWithItsLaserOnThePlayer(float playerY, int shots)
	{
		var arena = new EnemyArena(new Vector3(10f, playerY, 0f));
		var machine = Machine<SniperShootingMachine>("Sniper");
		var enemy = machine.gameObject;
		var gun = machine.firearm;
		enemy.AddComponent<AlignWithGround>();
		var spawner = enemy.AddComponent<DependentObjectSpawnerOnStart>();
		spawner.objectsToSpawnsPrefabs = new GameObject[0];
		spawner.spawnPointsTransforms = new Transform[0];
		var laser = Child(gun.gameObject, "Laser", Vector3.right).gameObject.AddComponent<EnemyLaserSight>();
		laser.gameObject.AddComponent<SpriteRenderer>();
		laser.endPoinTransform = Child(laser.gameObject, "End", Vector3.zero);
		laser.endPoinTransform.gameObject.AddComponent<SpriteRenderer>();
		laser.firearm = gun;
		laser.shootingStateMachine = machine;
		machine.laserSight = laser;

		StandIn.RunFrames(20);
		Assert.False(laser.GetComponent<SpriteRenderer>().enabled);
		StandIn.RunFrames(50);

		Assert.Equal(shots, Shots().Length);
		Assert.Equal(shots == 1, laser.hitsPlayer);
		Assert.IsType<SniperShootingMachine.StateIdleSeeing>(machine.CurrentState);
		Assert.True(laser.GetComponent<SpriteRenderer>().enabled);   // again halfway to the next shot
		arena.AssertNoErrors();
	}

	// Behind its shield (shield clip Idle) it cannot shoot and swings at a player inside its reach;
	// after 2 s shielded with the player in view it lowers the shield and may shoot; a hit raises it.
	[Fact]
	public void SkeletonShieldGuardsSwingsAndOpensToShoot()
	{
		var arena = new EnemyArena(new Vector3(10f, 0f, 0f));
		var shooter = Shooter("ShieldSkeleton");
		var enemy = shooter.gameObject;
		var gun = enemy.GetComponentInChildren<Firearm>();
		gun.firearmAnimator = gun.gameObject.AddComponent<Animator>();
		var guard = enemy.AddComponent<SkeletonShield>();
		guard.animator = shooter.anim;
		guard.shootingObject = shooter;
		guard.firearmAnimator = gun.firearmAnimator;
		guard.shield = Child(enemy, "Shield", Vector3.right * 0.5f);
		guard.shield.gameObject.layer = LayerMask.NameToLayer("Enemy");
		guard.shield.gameObject.AddComponent<BoxCollider2D>();
		guard.shieldAnimator = guard.shield.gameObject.AddComponent<Animator>();
		guard.shieldAnimator.Play("Idle");
		guard.checkPlayerTrigger = Child(enemy, "Reach", Vector3.right).gameObject.AddComponent<CheckPlayerTrigger>();

		StandIn.RunFrames(60);
		Assert.False(shooter.canShoot);
		Assert.Empty(Shots());
		guard.checkPlayerTrigger.playerInside = true;
		StandIn.RunFrames(15);
		Assert.True(shooter.anim.GetBool("AttackClose"));
		Assert.Equal(1, arena.HitsTaken());

		guard.checkPlayerTrigger.playerInside = false;
		StandIn.RunFrames(70);
		Assert.False(guard.shieldAnimator.GetBool("Shield"));
		Assert.True(shooter.canShoot);
		guard.shieldAnimator.Play("Open");
		StandIn.RunFrames(2);
		Assert.False(guard.shield.GetComponent<Collider2D>().enabled);
		guard.OnDamage();
		Assert.False(shooter.canShoot);
		StandIn.RunFrames(50);
		Assert.True(guard.shieldAnimator.GetBool("Shield"));
		arena.AssertNoErrors();
	}

	// A puking skeleton's contact explosion is armed only while it sees the player (or is about to blow).
	[Theory]
	[InlineData(false, true)]
	[InlineData(true, false)]
	public void PukingSkeletonArmsItsExplosionOnlyInSight(bool wallBetween, bool armed)
	{
		var arena = new EnemyArena(new Vector3(10f, 0f, 0f));
		if (wallBetween) Wall(new Vector3(5f, 0f, 0f), new Vector2(1f, 10f));
		var enemy = Shooter("Puker").gameObject;
		Body(enemy);
		var explode = enemy.AddComponent<ExplodeOnPlayerContact>();
		explode.timeToExplode = 1f;
		enemy.AddComponent<PukingSkeleton>();

		StandIn.RunFrames(10);

		Assert.Equal(armed, explode.enabled);
		arena.AssertNoErrors();
	}

	// A knock gives a push that fades out over 0.25 s.
	[Fact]
	public void HitKnockbackFadesOut()
	{
		var enemy = new GameObject("Knocked").AddComponent<HitKnockback>();
		Set(enemy, "externalHitVelocity", new Vector2(10f, 0f));   // as DamageableObjectEnemy.Hit gives it
		StandIn.RunFrames(6);
		float early = enemy.transform.position.x;
		StandIn.RunFrames(60);

		Assert.InRange(early, 0.3f, 0.55f);
		Assert.InRange(enemy.transform.position.x, 0.5f, 0.56f);   // about 10 x 0.25 s / 4
		float settled = enemy.transform.position.x;
		StandIn.RunFrames(30);
		Assert.Equal(settled, enemy.transform.position.x);
	}

	// A player's bullet reaching an enemy shield is stopped there: the shield flinches, hit particles
	// show and the combo timer is refreshed; other things pass.
	[Theory]
	[InlineData("Ammo", true)]
	[InlineData("Untagged", false)]
	public void ShieldStopsThePlayersBullets(string tag, bool stopped)
	{
		var arena = new EnemyArena(new Vector3(10f, 0f, 0f), 0);
		var holder = new GameObject("Guard");
		var shield = Child(holder, "Shield", Vector3.zero).gameObject;
		shield.AddComponent<BoxCollider2D>();
		shield.AddComponent<Shield>();
		var anim = Child(shield, "Graphics", Vector3.zero).gameObject.AddComponent<Animator>();
		var bullet = Object.Instantiate(arena.player.GetComponent<PlayerWeaponController>().firearm.ammo, new Vector3(-1f, 0f, 0f), Quaternion.identity);
		bullet.tag = tag;
		StandIn.RunFrames(1);

		shield.SendMessage("OnTriggerEnter2D", bullet.GetComponent<Collider2D>());
		StandIn.RunFrames(1);

		Assert.Equal(stopped, !bullet);
		Assert.Equal(stopped, anim.GetBool("Hit"));
		Assert.Equal(stopped ? GameMaster.gm.comboSystem.comboTime : 0f, GameMaster.gm.comboSystem.actualTime, 1);
		Assert.Equal(stopped ? 1 : 0, Object.FindObjectsOfType<ParticleSystem>().Count(p => p.name.StartsWith("AmmoHit(")));
		arena.AssertNoErrors();
	}

	// A spider drops onto the nearest ground, lands (the engine's collision) and walks the outline of that
	// ground; with the player in reach and in clear sight for 0.4 s it leaps at them. Seeing the player
	// it opens its body and, once Opened, shoots every timeToShoot.
	[Fact]
	public void SpiderLandsWalksItsGroundAndLeapsAtThePlayer()
	{
		var arena = new EnemyArena(new Vector3(60f, 2f, 0f));
		Wall(new Vector3(20f, -40f, 0f), new Vector2(2000f, 2f));   // every leap the spider plans ends somewhere
		var ground = GameObject.Find("F2d_Blockades");   // the room's ground: a block
		ground.GetComponent<Ferr2D_Path>().pathVerts = new System.Collections.Generic.List<Vector2> {
			new Vector2(0f, 0f), new Vector2(40f, 0f), new Vector2(40f, -4f), new Vector2(0f, -4f) };
		var spider = Shooter("Spider");
		spider.canShoot = false;
		spider.transform.position = new Vector3(10f, 3f, 0f);
		spider.gameObject.layer = LayerMask.NameToLayer("Enemy");
		spider.gameObject.AddComponent<Rigidbody2D>();
		spider.gameObject.AddComponent<BoxCollider2D>();
		var machine = spider.gameObject.AddComponent<SpiderStateMachine>();
		machine.animator = spider.anim;
		machine.bottomPoint = Child(spider.gameObject, "Bottom", Vector3.down * 0.5f);
		var action = spider.gameObject.AddComponent<SpiderActionControl>();
		action.bodyAnimator = Child(spider.gameObject, "Body", Vector3.zero).gameObject.AddComponent<Animator>();

		StandIn.RunFrames(2);
		Assert.Equal(0f, spider.transform.position.y, 3);
		Assert.IsType<SpiderStateMachine.StateLanding>(machine.CurrentState);
		spider.SendMessage("OnCollisionEnter2D", new Collision2D(ground.GetComponent<Collider2D>(), new ContactPoint2D { normal = Vector2.up }));
		StandIn.RunFrames(60);
		Assert.IsType<SpiderStateMachine.StateWandering>(machine.CurrentState);
		var walk = spider.GetComponent<Rigidbody2D>().velocity;   // kinematic: the engine moves it by its velocity
		Assert.True(Mathf.Abs(walk.x) > 4.9f && Mathf.Abs(walk.y) < 0.1f, walk.ToString());
		Assert.False(action.bodyAnimator.GetBool("Open"));

		arena.player.transform.position = spider.transform.position + new Vector3(8f, 2f, 0f);
		StandIn.RunFrames(30);
		Assert.IsType<SpiderStateMachine.StateJumping>(machine.CurrentState);
		Assert.True(action.bodyAnimator.GetBool("Open"));
		machine.animator.Play("Jump");
		StandIn.RunFrames(2);
		Assert.IsType<SpiderStateMachine.StateLanding>(machine.CurrentState);
		Assert.True(spider.GetComponent<Rigidbody2D>().velocity.x > 30f);

		action.bodyAnimator.Play("Opened");
		StandIn.RunFrames(100);
		Assert.Single(Shots());
		StandIn.RunFrames(30);   // timeToShoot 2 s
		Assert.Equal(2, Shots().Length);
		arena.AssertNoErrors();
	}
}
