using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using static EnemyArena;

// The rest of the enemy jobs: bank shots, wall turrets, random-direction shooters, laser sights and
// the wasp nest. Enemies and bosses are built with EnemyTests' and BossTests' builders.
public class EnemyMoreTests : StandInTest
{
	public override void Dispose() { System.Console.SetOut(EnemyArena.Console0); base.Dispose(); }

	// EnemyTests' shooting machine (origin, barrel to the right, view 20 x 10, reaction 0.5 s).
	static T Machine<T>(string name) where T : ShootingStateMachine
	{
		return (T)typeof(EnemyTests).GetMethod("Machine", BindingFlags.NonPublic | BindingFlags.Static).MakeGenericMethod(typeof(T)).Invoke(null, new object[] { name });
	}

	static T Get<T>(object target, string field)
	{
		for (var t = target.GetType(); t != null; t = t.BaseType) {
			var f = t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
			if (f != null) return (T)f.GetValue(target);
		}
		throw new System.MissingFieldException(target.GetType().Name, field);
	}

	// Far from the world origin, with the player hidden behind a low wall after being seen, the
	// shooter fires its rolled bank shots (one here) up at the ceiling, on a line from which the
	// player is in view, then turns its gun back toward rest and waits.
	[Fact]
	public void AlternativeWallFiringBanksAShotOffTheCeilingAtAHiddenPlayer()
	{
		var arena = new EnemyArena(new Vector3(110f, 0f, 0f));
		var cover = Wall(new Vector3(105f, 0f, 0f), new Vector2(1f, 6f));
		cover.SetActive(false);
		var ceiling = new GameObject("Ceiling");   // terrain edge
		ceiling.transform.position = new Vector3(105f, 9.5f, 0f);
		ceiling.AddComponent<EdgeCollider2D>().points = new[] { new Vector2(-30f, 0f), new Vector2(30f, 0f) };
		var machine = Machine<AlternativeWallFiring>("Banker");
		machine.GetComponent<ShootingObject>().enabled = false;   // required beside it; the machine does the shooting
		machine.transform.position = new Vector3(100f, 0f, 0f);

		StandIn.RunFrames(40);
		Assert.IsType<ShootingStateMachine.StateIdleSeeing>(machine.CurrentState);
		cover.SetActive(true);
		StandIn.RunFrames(2);
		var idle = Assert.IsType<AlternativeWallFiring.StateIdleNotSeeing>(machine.CurrentState);
		EnemyArena.Set(idle, "shootRounds", 1);
		int before = Shots().Length;
		StandIn.RunFrames(110);   // 2 s before it looks for a bank shot
		Assert.Equal(before, Shots().Length);
		foreach (var d in new[] { new Vector2(7, 63), new Vector2(35, 63), new Vector2(14, 21) }) {
			var h = CommonTools.RaycastFromTo(new Vector2(101, 0), new Vector2(101, 0) + d, 1);
			var g = CommonTools.RaycastFromTo(h.point, arena.player.playerCenter.position, 1 | 1 << LayerMask.NameToLayer("Player"));
			System.Console.Error.WriteLine("h=" + h.point + " " + (h.collider ? h.collider.name : "-") + " g=" + g.point + " " + (g.collider ? g.collider.name : "-") + " c=" + machine.CalculateWallShotDirection());
		}
		float aimed = 0f;
		for (int i = 0; i < 60 && Shots().Length == before; i++) {
			StandIn.RunFrames(1);
			aimed = machine.firearm.transform.localEulerAngles.z;
			System.Console.Error.WriteLine(machine.CurrentState + " " + aimed + " tr=" + Get<Quaternion>(machine, "targetRotation").eulerAngles + " d=" + Get<Vector2>(machine, "wallShootingDirection"));
		}

		var shot = Assert.Single(Shots().Skip(before));
		Assert.IsType<AlternativeWallFiring.StateIdleNotSeeing>(machine.CurrentState);
		Assert.InRange(aimed, 1f, 90f);   // the gun turned up toward the bounce
		Assert.InRange(machine.firearm.transform.localEulerAngles.z, 0f, aimed - 1f);
		var bounce = Physics2D.Raycast(machine.firearm.firePoint.position, shot.velocity, 100f, 1);
		Assert.Equal(ceiling, bounce.collider.gameObject);
		var back = Physics2D.Raycast(bounce.point, arena.player.playerCenter.position - (Vector3)bounce.point, 100f, 1 | 1 << LayerMask.NameToLayer("Player"));
		Assert.Equal(arena.player.gameObject, back.collider.gameObject);
		StandIn.RunFrames(180);
		Assert.Equal(before + 1, Shots().Length);
		arena.AssertNoErrors();
	}
}
