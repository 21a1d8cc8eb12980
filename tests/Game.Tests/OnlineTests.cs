/*
 * Tests the online request worker and the analytics reports against a running room start.
 * Leaderboard, achievement and board-result requests are queued on OnlineRequestsModule, and
 * Finish polls each one until IsFinished. The Steam calls are then read back from the captured log
 * through Steam, so the assertions rely on the "Steamworks: <call>" line format. The analytics
 * tests start an AnalyticsServer on loopback and point GameMaster.gm.analyticsAddress at it before
 * any report is made, then parse the form it receives. The constructor clears static achievement
 * state, and Dispose waits for the worker thread to end.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using UnityEngine;
using Xunit;

// Online jobs: Steam leaderboards and achievements through OnlineRequestsModule (on the Steam
// stand-in every call fails as without Steam), and analytics reports from GameMaster.
public class OnlineTests : StandInTest
{
	public OnlineTests()
	{
		// The list is static and shared by every test instance, so it is cleared here to keep one
		// test's unlocks out of the next.
		UnlockAchievementRequest.achievements.Clear();
	}

	public override void Dispose()
	{
		// The module is read before base.Dispose tears the game down, so the wait below still has
		// an instance to poll; a null module ends the wait at once.
		OnlineRequestsModule module = OnlineRequestsModule.Get;
		base.Dispose();
		// With the game gone the worker ends within one sleep.
		SpinWait.SpinUntil(() => module == null || module.threadEnded, 2000);
	}

	// The room start; analytics go to the given address.
	GameData BuildGame(string analyticsAddress = null)
	{
		StartRoom();
		// This is set after StartRoom and before anything reports, so every post in the test goes
		// to this address; null falls back to Scenes.AnalyticsAddress.
		GameMaster.gm.analyticsAddress = analyticsAddress ?? Scenes.AnalyticsAddress;
		return GameData.FindInstance();
	}

	// Log lines the Steam stand-in wrote for the asked call, in order.
	string[] Steam(string call)
	{
		// Matching is by prefix, so the arguments and any "-> result" suffix stay in each returned
		// line; trimming drops a trailing '\r' or spaces that would break exact comparisons.
		return log.ToString().Split('\n').Where(l => l.StartsWith("Steamworks: " + call)).Select(l => l.Trim()).ToArray();
	}

	/// <summary>
	/// Fails the test with "request not run" if the worker has not marked the request finished
	/// within 5 s.
	/// </summary>
	static void Finish(OnlineRequest request)
	{
		OnlineRequestsModule.Get.AddRequest(request);
		Assert.True(SpinWait.SpinUntil(() => request.IsFinished, 5000), "request not run");
	}

	[Fact]
	public void PersonalBestsAskSteamForTheirBoardsInOrderAndEachFails()
	{
		// The stored bests are 10 kills and 50 ink. The session brings 11 kills, which beats 10,
		// and 40 ink, which does not beat 50.
		GameData data = BuildGame();
		data.heroStats.statsValues[(int)HeroStats.StatsNames.MaxEnemiesKilled] = 10;
		data.heroStats.statsValues[(int)HeroStats.StatsNames.MaxInkCollected] = 50;
		data.sessionData.heroStats.statsValues[(int)HeroStats.StatsNames.EnemiesKilled] = 11;
		data.sessionData.heroStats.statsValues[(int)HeroStats.StatsNames.InkCollected] = 40;
		data.sessionData.heroStats.statsValues[(int)HeroStats.StatsNames.MaxCombo] = 7;

		data.GetSessionStats();
		// The worker runs requests one at a time in queue order, so waiting on this last request
		// also waits for the boards GetSessionStats queued before it.
		SetLeaderboardRequest last = new SetLeaderboardRequest("Last", 1, 0, Steamworks.ELeaderboardDisplayType.k_ELeaderboardDisplayTypeNumeric,
			Steamworks.ELeaderboardSortMethod.k_ELeaderboardSortMethodDescending, true);
		Finish(last);

		// The closing part of each expected FindOrCreateLeaderboard line; the board name is put in
		// front of it for each of the five boards.
		string sort = "k_ELeaderboardSortMethodDescending, k_ELeaderboardDisplayTypeNumeric)";
		Assert.Equal(new[] { "TotalEnemiesKilled", "TotalInkCollected", "EnemiesKilledSession", "HighestCombo", "Last" }
			.Select(n => "Steamworks: SteamUserStats.FindOrCreateLeaderboard(\"" + n + "\", " + sort),
			Steam("SteamUserStats.FindOrCreateLeaderboard"));
		// The board is never found without Steam, so no score is uploaded.
		Assert.Empty(Steam("SteamUserStats.UploadLeaderboardScore"));
		Assert.True(last.failure);
		// GetSessionStats raised the best kills from 10 to the session's 11, but left the ink best
		// at 50 because 40 is lower.
		Assert.Equal(11, data.heroStats.statsValues[(int)HeroStats.StatsNames.MaxEnemiesKilled]);
		Assert.Equal(50, data.heroStats.statsValues[(int)HeroStats.StatsNames.MaxInkCollected]);
	}

	// A request that takes a while and notes the worker and the order it ran in.
	class SlowRequest : OnlineRequest
	{
		/// <summary>
		/// Static, so it is shared by all instances. It is locked because Process writes from the
		/// worker thread. Each run adds "name&lt;threadId" when it starts and "name&gt;threadId"
		/// when it ends.
		/// </summary>
		public static readonly List<string> runs = new List<string>();
		readonly string name;
		public SlowRequest(string name) { this.name = name; }
		public override void Process()
		{
			lock (runs) runs.Add(name + "<" + Thread.CurrentThread.ManagedThreadId);
			// The 50 ms pause gives a second worker time to start its request, so any overlap
			// would show up as interleaved entries, for example "a<", "b<".
			Thread.Sleep(50);
			lock (runs) runs.Add(name + ">" + Thread.CurrentThread.ManagedThreadId);
		}
	}

	[Fact]
	public void OneWorkerRunsTheQueueOneRequestAtATime()
	{
		BuildGame();
		SlowRequest.runs.Clear();
		SlowRequest[] requests = { new SlowRequest("a"), new SlowRequest("b"), new SlowRequest("c") };
		foreach (SlowRequest r in requests) OnlineRequestsModule.Get.AddRequest(r);
		Assert.True(SpinWait.SpinUntil(() => requests.All(r => r.IsFinished), 5000));

		// Substring(2) strips the name and the marker, leaving the thread id; every entry must
		// carry this same id, in strict start and end pairs for a, b and c.
		string worker = SlowRequest.runs[0].Substring(2);
		Assert.Equal(new[] { "a<", "a>", "b<", "b>", "c<", "c>" }.Select(x => x + worker), SlowRequest.runs);
	}

	[Fact]
	public void BoardResultsStopAtTheFailedLookupAndLeaveTheBestEmpty()
	{
		BuildGame();
		byte[] image;
		string[] bestName;
		float[] bestScore;
		// The out arrays come from the constructor, so they exist before the request runs and stay
		// untouched when it fails.
		GetLeaderboardResultsRequest request = new GetLeaderboardResultsRequest("EnemiesKilledSession", 3, out image, out bestName, out bestScore);

		Finish(request);

		Assert.True(request.failure);
		Assert.Equal(new[] { "Steamworks: SteamUserStats.FindLeaderboard(\"EnemiesKilledSession\")" }, Steam("SteamUserStats.FindLeaderboard"));
		Assert.Empty(Steam("SteamUserStats.DownloadLeaderboardEntries"));
		Assert.Empty(Steam("SteamFriends.GetMediumFriendAvatar"));
		Assert.Null(bestName[0]);
		Assert.Equal(0f, bestScore[0]);
		// The image buffer keeps its full 64 × 64 × 4 = 16384 bytes even though nothing is drawn
		// into it.
		Assert.Equal(64 * 64 * 4, image.Length);
	}

	[Fact]
	public void MetAchievementIsSentToSteamOnce()
	{
		GameData data = BuildGame();
		data.achievements[(int)GameData.AchievementName.AwesomeCombo].conditionMet = true;

		// The frames let the game send the achievement whose condition is met; the direct
		// UnlockAchievement for the same name afterwards must not cause a second SetAchievement.
		StandIn.RunFrames(3);
		UnlockAchievementRequest.UnlockAchievement("AwesomeCombo");
		// "Last" serves as a marker; once it finishes, every earlier request in the queue has run.
		Finish(new UnlockAchievementRequest("Last"));

		Assert.Equal(new[] { "Steamworks: SteamUserStats.SetAchievement(\"AwesomeCombo\") -> false", "Steamworks: SteamUserStats.SetAchievement(\"Last\") -> false" },
			Steam("SteamUserStats.SetAchievement"));
		// One StoreStats follows each SetAchievement: one for AwesomeCombo and one for Last.
		Assert.Equal(2, Steam("SteamUserStats.StoreStats").Length);
		Assert.True(data.achievements[(int)GameData.AchievementName.AwesomeCombo].awarded);
	}

	[Fact]
	public void BackFromDeadIsNotSentUntilItCanBeReceived()
	{
		GameData data = BuildGame();
		GameData.Achievement backFromDead = data.achievements[(int)GameData.AchievementName.BackFromDead];
		backFromDead.conditionMet = true;

		// canReceive is still false, so after these frames the only SetAchievement in the log is
		// the one for the marker request.
		StandIn.RunFrames(2);
		Finish(new UnlockAchievementRequest("Last"));
		Assert.False(backFromDead.awarded);
		Assert.Single(Steam("SteamUserStats.SetAchievement"));

		backFromDead.canReceive = true;
		StandIn.RunFrames(1);
		Finish(new UnlockAchievementRequest("Last"));
		Assert.True(backFromDead.awarded);
		Assert.Contains("Steamworks: SteamUserStats.SetAchievement(\"BackFromDead\") -> false", Steam("SteamUserStats.SetAchievement"));
	}

	// The analytics server on a free loopback port: hands back the form of each POST it gets.
	sealed class AnalyticsServer : IDisposable
	{
		readonly HttpListener listener = new HttpListener();
		public readonly string address;

		public AnalyticsServer()
		{
			// Port 0 lets the system choose a free loopback port. The probe is stopped right away
			// so the HttpListener can bind that same port.
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			// The root prefix accepts any path; Next then asserts the method and path of each
			// request.
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			address = "http://127.0.0.1:" + port + "/_analytics/event.php5";
		}

		// The next event posted within the wait, or null.
		public NameValueCollection Next(int milliseconds = 5000)
		{
			// Each call waits for exactly one request and returns null if none arrives in time.
			Task<HttpListenerContext> pending = listener.GetContextAsync();
			if (!pending.Wait(milliseconds)) return null;
			HttpListenerContext context = pending.Result;
			string body = new StreamReader(context.Request.InputStream).ReadToEnd();
			// The body is read in full before the response is closed, so the sender's post
			// completes.
			context.Response.Close();
			Assert.Equal("POST /_analytics/event.php5", context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath);
			// The body is parsed as a URL-encoded form, so the keys and values come back decoded.
			return HttpUtility.ParseQueryString(body);
		}

		public void Dispose() { listener.Close(); }
	}

	[Theory]
	[InlineData(GameData.StatsSharingFlag.SharingWithName, "Tester")]
	[InlineData(GameData.StatsSharingFlag.SharingAnonymous, "hash")]
	public void PlayerStatsArePostedUnderTheSharedName(GameData.StatsSharingFlag flag, string user)
	{
		using AnalyticsServer server = new AnalyticsServer();
		GameData data = BuildGame(server.address);
		GameMaster.gm.playerName = "Tester";
		data.statsSharingFlag = flag;
		// Every parameter is zeroed so that ComboTime's value of 3 can be found unambiguously by
		// its position.
		data.playerParameters.ForEach(p => p.value = 0);
		data.GetPlayerParameter(GameData.PlayerParameterType.ComboTime).value = 3;

		data.ReportPlayerStats();

		NameValueCollection form = server.Next();
		// With the name shared, the user is playerName ("Tester"); when anonymous it is
		// GameMaster.gm.playerHash.
		Assert.Equal(user == "hash" ? GameMaster.gm.playerHash : user, form["username"]);
		Assert.Equal("Steam#P", form["version"]);
		Assert.Equal("PlayerStats", form["eventname"]);
		string[] parameters = form["parameters"].Split(';');
		// Fields alternate name;value: one pair for each player parameter and one for each
		// DamageSource whose name contains "Boss". For example, 10 parameters and 3 boss sources
		// give 26 fields.
		Assert.Equal(2 * data.playerParameters.Count + 2 * Enum.GetNames(typeof(DamageSource)).Count(n => n.Contains("Boss")), parameters.Length);
		// Each value follows its name, so the field after "ComboTime" is its value.
		Assert.Equal("3", parameters[Array.IndexOf(parameters, "ComboTime") + 1]);
	}

	[Fact]
	public void SessionReportPostsItsNamesAndValuesInPairs()
	{
		using AnalyticsServer server = new AnalyticsServer();
		GameData data = BuildGame(server.address);
		data.statsSharingFlag = GameData.StatsSharingFlag.SharingAnonymous;
		// 120.7 s of total time is posted as "120", the whole seconds only.
		data.totalGameTime = 120.7;
		data.sessionData.sessionTime = 60;
		data.sessionData.heroStats.statsValues[(int)HeroStats.StatsNames.StompKills] = 6;

		GameMaster.gm.ReportSession("PlayerQuit");

		NameValueCollection form = server.Next();
		Assert.Equal("PlayerQuit", form["eventname"]);
		Assert.Equal(GameMaster.gm.playerHash, form["username"]);
		string parameters = form["parameters"];
		Assert.StartsWith("Level;" + GameMaster.gm.currentSceneName + ";Total time;120;Session time;60;Total deaths;0;", parameters);
		// 6 stomp kills in a 60 s session is 1 minute, so the rate posted per minute is 6.
		Assert.Contains(";Stomp kills per m;6;", parameters);
		// FPS is recomputed here with the same formula, so the counter and clock must not have
		// moved since the report was made.
		Assert.EndsWith(";Is using pad;False;FPS;" + (data.UpdateCounter / (Time.realtimeSinceStartup + 1f)), parameters);
		// 66 fields make 33 name and value pairs.
		Assert.Equal(66, parameters.Split(';').Length);
	}

	[Fact]
	public void NothingIsPostedWhenSharingIsOff()
	{
		using AnalyticsServer server = new AnalyticsServer();
		GameData data = BuildGame(server.address);
		data.statsSharingFlag = GameData.StatsSharingFlag.NotSharing;

		GameMaster.gm.ReportSession("PlayerQuit");
		data.ReportPlayerStats();

		// One second with no post counts as nothing sent, for both the session report and the
		// player stats.
		Assert.Null(server.Next(1000));
	}
}
