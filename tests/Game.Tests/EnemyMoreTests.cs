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

	// Away from the origin, with the player hidden behind a low wall after being seen, the shooter
	// fires its rolled bank shots up at the ceiling on a line from which the player is in view.
	[Fact]
	public void AlternativeWallFiringBanksAShotOffTheCeilingAtAHiddenPlayer()
	{
		var arena = new EnemyArena(new Vector3(110f, 0f, 0f));
		var cover = Wall(new Vector3(105f, 0f, 0f), new Vector2(1f, 6f));
		cover.SetActive(false);
		Wall(new Vector3(105f, 10f, 0f), new Vector2(60f, 1f));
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
		StandIn.RunFrames(200);

		var shots = Shots();
		System.Console.Error.WriteLine(arena.Log);
		Assert.Equal(before + 1, shots.Length);
		var v = shots.Last().velocity;
		System.Console.Error.WriteLine("v=" + v + " dir=" + Get<Vector2>(machine, "wallShootingDirection"));
		var from = machine.firearm.firePoint.position;
		var bounce = Physics2D.Raycast(from, v, 100f, 1);
		Assert.Equal(9.5f, bounce.point.y, 2);
		Assert.Equal(arena.player.gameObject, Physics2D.Raycast(bounce.point, (Vector2)arena.player.transform.position - bounce.point, 100f, 1 | 1 << LayerMask.NameToLayer("Player")).collider.gameObject);
		arena.AssertNoErrors();
	}
}
