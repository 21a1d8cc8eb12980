using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

// The program's start, through the same host code (start/Program.cs with start/Scenes.cs).
public class StartTests : StandInTest
{
	[Fact]
	public void RoomOptionGeneratesWorldEntersFirstRoomAndPlacesPlayer()
	{
		StartRoom();

		World world = World.FindInstance();
		Assert.Equal(6, world.worldWidth);
		Assert.Equal(4, world.worldHeight);
		foreach (Level level in world.levelsGrid)
		{
			Assert.NotNull(level);
		}
		string room = world.currentLevel.description.name;
		Assert.StartsWith("W01_Room_11_00_0", room);
		Assert.Same(world.levelsGrid[0, 3], world.currentLevel);
		Assert.Equal(room, GameMaster.gm.currentSceneName);
		Assert.Contains("Entering level " + room, log.ToString());

		Vector3 spawnPoint = GameObject.Find("SpawnPoint_01").transform.position;
		Assert.Equal(spawnPoint, GameData.FindInstance().sessionData.player.transform.position);
		Assert.Equal("Press Q to fast travel", GameObject.Find("Tutorial_FastTravel").GetComponent<UnityEngine.UI.Text>().text);
		AssertNoErrors();
		Assert.False(StandIn.QuitRequested);
	}

	// Leaving a room start through the pause menu sends the session's stats (online module) and loads the menu unpaused.
	[Fact]
	public void PauseQuitYesFromRoomReachesMainMenu()
	{
		StartMenu();
		Assert.Equal("MainMenu", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
		Assert.Equal(1f, Time.timeScale);
		AssertNoErrors();
	}

	// Submit presses the highlighted button: the pause panel's Continue resumes, the quit dialog's Yes leaves for the menu.
	[Fact]
	public void SubmitPressesTheHighlightedButton()
	{
		StartRoom();
		OpenPauseMenu();
		Press("Submit");
		Assert.False(Ui<PauseMenuPanel>().gameObject.activeInHierarchy);
		Assert.Equal(1f, Time.timeScale);
		Press("Pause");
		ClickOn(Ui<PauseMenuPanel>(), "QuitButton");
		Press("Submit");
		StandIn.RunFrames(2);
		Assert.Equal("MainMenu", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
		AssertNoErrors();
	}

	[Fact]
	public void WithoutArgumentsSteamBuildQuitsAtSteamCheck()
	{
		TcpListener portFinder = new TcpListener(IPAddress.Loopback, 0);
		portFinder.Start();
		int port = ((IPEndPoint)portFinder.LocalEndpoint).Port;
		portFinder.Stop();
		using HttpListener analytics = new HttpListener();
		analytics.Prefixes.Add("http://127.0.0.1:" + port + "/");
		analytics.Start();
		Task<HttpListenerContext> report = analytics.GetContextAsync();

		Console.SetOut(log);
		Program.Begin(false, dataPath, port);
		int frames = Program.Run(60);

		Assert.Equal(1, frames);
		Assert.True(StandIn.QuitRequested);
		Assert.False(SteamManager.Initialized);
		Assert.False(GameData.FindInstance().BuildVersion.isStandaloneBuild);
		// The branch with the check ran: without Steam the player's name falls back to the hash.
		Assert.Equal(GameMaster.gm.playerHash, GameMaster.gm.playerName);

		// The quitting frame still ends: the main menu's Start reports to the address the start set.
		Assert.True(report.Wait(10000));
		string form = new StreamReader(report.Result.Request.InputStream).ReadToEnd();
		report.Result.Response.Close();
		Assert.Contains("eventname=GameStarted", form);
	}
}
