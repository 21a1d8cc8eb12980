using System;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Combat jobs CombatTests leaves out: the world scaling of the player's gun, the boss bar warning,
// the barrel kick, the combo record and its achievement. The room is CombatTests' own, built by its
// builders (StartRoom, BuildPersistentElements, Enemy).
public class CombatMoreTests : StandInTest
{
	readonly CombatTests room;

	public CombatMoreTests() { room = new CombatTests(); }

	public override void Dispose()
	{
		room.Dispose();
		base.Dispose();
	}

	static GameObject Child(GameObject parent, string name)
	{
		GameObject go = new GameObject(name);
		go.transform.SetParent(parent.transform, false);
		return go;
	}

	// ---- 1. player weapon: world scaling ----

	// The weapon's first LevelStart scales the gun it holds by 1.6 in world index 1 only. On the
	// start path the player's own Start (ResetPlayer) runs after the loader's Start and swaps that
	// gun for a fresh default one, so the equipped gun keeps its prefab damage.
	[Theory]
	[InlineData(0, 10)]
	[InlineData(1, 16)]
	public void TheFirstLevelStartScalesTheHeldGunInWorldOneAndTheResetThenSwapsIt(int worldIndex, int damage)
	{
		Firearm held = null;
		// Registered ahead of StartRoom's own scenes: the first registration of a name is the one loaded.
		StandIn.RegisterScene("PersistentElements", () => {
			room.BuildPersistentElements();
			UnityEngine.Object.FindObjectOfType<World>().worldIndex = worldIndex;
			held = GameObject.FindWithTag("Player").GetComponent<PlayerWeaponController>().firearm;
		});
		room.StartRoom();
		Assert.Equal(worldIndex, World.FindInstance().worldIndex);
		Assert.Equal(damage, held.GetDamage());
		Firearm equipped = room.player.GetComponent<PlayerWeaponController>().firearm;
		Assert.NotSame(held, equipped);
		Assert.Equal(10, equipped.GetDamage());
		room.NoErrors();
	}

	// ---- 3. enemy damage: the boss bar ----

	[Theory]
	[InlineData(79, false)]
	[InlineData(80, true)]
	public void TheBossBarWarnsFromAFifthOfTheBossHealthDown(int damage, bool warning)
	{
		room.StartRoom();
		GameObject barObject = GameMaster.gm.inGameUi.bossHealthBar;
		Animator barAnimator = barObject.GetComponentInChildren<Animator>(true);
		DamageableObjectEnemy boss = room.Enemy(1f, 100);
		// A boss is what has a boss machine; its fight (BossTests) is kept off here.
		boss.gameObject.AddComponent<BossStateMachine>().enabled = false;
		StandIn.RunFrames(1);
		Assert.True(barObject.activeSelf && barAnimator.GetBool("Visible"));
		boss.Hit(damage, Vector3.zero, new DamageInfo { source = DamageSource.Player }, boss.transform.position);
		Assert.Equal(100 - damage, boss.Health);
		Assert.Equal(warning, barAnimator.GetBool("Warning"));
		room.NoErrors();
	}

	// ---- 4. explosions: the barrel kick ----

	[Fact]
	public void AKickedBarrelFliesAlongTheAimLitAndBlowsOnTouchingAnEnemy()
	{
		room.StartRoom();
		UnlockAchievementRequest.achievements.Clear();
		PlatformerCharacter2D player = room.player;
		ComboSystem combo = room.combo;
		PlayerWeaponController weapon = player.GetComponent<PlayerWeaponController>();
		weapon.spreadPoint.localPosition = weapon.firePoint.localPosition + new Vector3(1, 0, 0);
		DamageableObjectEnemy barrel = room.Enemy(20f, 100);
		DamageableObjectEnemy enemy = room.Enemy(30f, 100);
		ExplosiveBarrel fuse = barrel.gameObject.AddComponent<ExplosiveBarrel>();
		fuse.timeToBlow = 5f;
		fuse.directionArrow = Child(barrel.gameObject, "Arrow");
		fuse.barrelContour = Child(barrel.gameObject, "Contour");
		fuse.particles = Child(barrel.gameObject, "Fire").AddComponent<ParticleSystem>();
		fuse.checkPlayerTriggerInKickRegion = Child(barrel.gameObject, "Kick").AddComponent<CheckPlayerTrigger>();
		StandIn.RunFrames(1);
		fuse.checkPlayerTriggerInKickRegion.SendMessage("OnTriggerEnter2D", player.GetComponent<Collider2D>());
		combo.AddHit(new DamageInfo());
		Input.SetButton("Use", true);
		StandIn.RunFrames(1);
		Assert.True(player.isKickingBarrel && fuse.directionArrow.activeSelf);
		combo.actualTime = 0.1f;
		Input.SetButton("Use", false);
		StandIn.RunFrames(1);
		Vector2 aim = (weapon.spreadPoint.position - weapon.firePoint.position).normalized;
		Assert.True(fuse.isPushed);
		Assert.False(player.isKickingBarrel || fuse.directionArrow.activeSelf);
		Assert.Equal(56f, barrel.GetComponent<Rigidbody2D>().velocity.magnitude, 3);
		Assert.Equal(aim * 56f, barrel.GetComponent<Rigidbody2D>().velocity);
		Assert.Equal(combo.comboTime, combo.actualTime);
		Assert.False(barrel.isDead);
		barrel.SendMessage("OnTriggerEnter2D", enemy.GetComponent<Collider2D>());
		Assert.True(barrel.isDead);
		room.NoErrors();
	}

	// ---- 5. combo: record and achievement ----

	[Fact]
	public void BeatingTheRecordShowsTheNoticeAndPassingTheAchievementValueUnlocksIt()
	{
		room.StartRoom();
		// A fresh process has unlocked nothing yet.
		UnlockAchievementRequest.achievements.Clear();
		GameData data = GameData.FindInstance();
		ComboSystem combo = room.combo;
		Text notice = GameMaster.gm.inGameUi.comboBest.GetComponentInChildren<Text>();
		string newRecord = SmartLocalization.LanguageManager.Instance.GetTextValue("Combo.NewRecord");
		data.heroStats.statsValues[(int)HeroStats.StatsNames.MaxCombo] = 3;
		GameData.Achievement awesome = data.achievements[(int)GameData.AchievementName.AwesomeCombo];
		awesome.requiredValue = 4;
		for (int i = 0; i < 3; i++) combo.AddHit(new DamageInfo());
		Assert.NotEqual(newRecord, notice.text);
		combo.AddHit(new DamageInfo());
		Assert.Equal(newRecord, notice.text);
		Assert.Equal(4, data.sessionData.heroStats.statsValues[(int)HeroStats.StatsNames.MaxCombo]);
		StandIn.RunFrames(1);
		Assert.False(awesome.awarded);
		combo.AddHit(new DamageInfo());
		StandIn.RunFrames(1);
		Assert.True(awesome.awarded);
		System.IO.StringWriter log = room.log;
		string sent = "SteamUserStats.SetAchievement(\"AwesomeCombo\")";
		Stopwatch wait = Stopwatch.StartNew();
		while (!Logged(log, sent) && wait.ElapsedMilliseconds < 3000) System.Threading.Thread.Sleep(10);
		Assert.True(Logged(log, sent));
		room.NoErrors();
	}

	// The log is written from the requests' thread through Console's synchronized writer.
	static bool Logged(System.IO.StringWriter log, string text)
	{
		lock (Console.Out) return log.ToString().Contains(text);
	}
}
