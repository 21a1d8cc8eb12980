// The program's start: does Unity's part for the game's scripts. It registers the scenes (Scenes.cs),
// loads the first one and runs the engine stand-in's player loop, printing the log, until the game
// quits or the frame budget ends.
//
//   start [data folder]                     "MainMenu" first, as the shipped (Steam) build starts
//   start --room [data folder]              "CommonElements" first: straight into a generated room
//   start ... --analytics PORT              the game's analytics address at http://127.0.0.1:PORT/
using System;
using System.IO;
using System.Threading;
using UnityEngine;

public static class Program
{
	public const int FrameBudget = 600;

	public static int Main(string[] args)
	{
		bool room = false;
		string dataPath = null;
		int? analyticsPort = null;
		for (int i = 0; i < args.Length; i++)
		{
			if (args[i] == "--room")
			{
				room = true;
			}
			else if (args[i] == "--analytics" && i + 1 < args.Length && int.TryParse(args[i + 1], out int port))
			{
				analyticsPort = port;
				i++;
			}
			else if (!args[i].StartsWith("--"))
			{
				dataPath = args[i];
			}
			else
			{
				Console.Error.WriteLine("usage: start [--room] [--analytics PORT] [data folder]");
				return 2;
			}
		}

		Begin(room, dataPath, analyticsPort);
		Run(FrameBudget);
		if (room)
		{
			PrintRoomPath();
		}
		// The game posts its reports without waiting; give them a moment before the process ends.
		Thread.Sleep(1000);
		// The game's own threads (its online requests) end with the process, as when the player closes.
		Environment.Exit(0);
		return 0;
	}

	/// <summary>
	/// A fresh stand-in with the game's scenes registered and the first scene asked for: "MainMenu",
	/// or with room "CommonElements". The data folder defaults to PersistentData beside the build.
	/// </summary>
	public static void Begin(bool room, string dataPath = null, int? analyticsPort = null)
	{
		StandIn.Reset();
		StandIn.PersistentDataPath = dataPath ?? Path.Combine(AppContext.BaseDirectory, "PersistentData");
		Scenes.ResetGameStatics();
		Scenes.AnalyticsAddress = "http://127.0.0.1:" + (analyticsPort ?? 8765) + "/_analytics/event.php5";
		Scenes.RegisterAll();

		string first = room ? "CommonElements" : "MainMenu";
		Console.WriteLine("start: loading scene " + first + " (data in " + StandIn.PersistentDataPath + ")");
		StandIn.LoadFirstScene(first);
	}

	/// <summary>What the room path came to: the generated page, the room entered, where the player is.</summary>
	public static void PrintRoomPath()
	{
		World world = World.FindInstance();
		if (world == null || world.levelsGrid == null)
		{
			Console.WriteLine("start: no world was generated");
			return;
		}
		Console.WriteLine("start: world generated: world " + world.worldIndex + ", page " + world.worldSubIndex + ", "
			+ world.worldWidth + "x" + world.worldHeight + " grid (top row first):");
		for (int y = world.worldHeight - 1; y >= 0; y--)
		{
			string row = "  ";
			for (int x = 0; x < world.worldWidth; x++)
			{
				Level level = world.levelsGrid[x, y];
				if (level == null)
				{
					row += "- ";
					continue;
				}
				row += level.description.name + (level.hasShop ? "(shop) " : level.hasPackage ? "(package) "
					: level.HasBoss ? "(" + level.chosenBoss + ") " : " ");
			}
			Console.WriteLine(row);
		}
		Console.WriteLine("start: room entered: " + GameMaster.gm.currentSceneName + " (World.currentLevel "
			+ world.currentLevel.description.name + ")");
		GameObject spawnPoint = GameObject.Find("SpawnPoint_01");
		Console.WriteLine("start: player placed at " + GameData.FindInstance().sessionData.player.transform.position
			+ (spawnPoint ? " (SpawnPoint_01 at " + spawnPoint.transform.position + ")" : ""));
	}

	/// <summary>Runs the player loop until the game quits or the budget of frames ends; returns the frames run.</summary>
	public static int Run(int budget)
	{
		int frame = 0;
		while (frame < budget && !StandIn.QuitRequested)
		{
			StandIn.RunFrames(1);
			frame++;
		}
		Console.WriteLine(StandIn.QuitRequested
			? "start: the game quit (Application.Quit) in frame " + frame + "; SteamManager.Initialized is " + SteamManager.Initialized
			: "start: frame budget of " + budget + " frames ended");
		return frame;
	}
}
