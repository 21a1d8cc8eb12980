/*
 * Submits one score through two steps that must run in order. First it finds or creates the
 * leaderboard with the given sort and display type, then it uploads the score with a single detail
 * int. Each step sets waitingForCallback and blocks until its handler clears it or sets failure. A
 * failed find skips the upload.
 */
using Steamworks;
using UnityEngine;

public class SetLeaderboardRequest : OnlineRequest
{
    /*
     * An OnlineRequest for submitting leaderboard results to the Steam server.
     */
    private string leaderboardName;
    private int score;
    /// <summary>
    /// Stored as the entry's one detail int; GetLeaderboardResultsRequest compares this value with
    /// its version when choosing the best entry.
    /// </summary>
    public int details;
    private bool overrideScore;
    private SteamLeaderboard_t SteamLeaderboard;
    private ELeaderboardDisplayType displayType;
    private ELeaderboardSortMethod sortMethod;

    private CallResult<LeaderboardFindResult_t> LeaderboardFindResult;
    private CallResult<LeaderboardScoreUploaded_t> LeaderboardScoreUploaded;

   public SetLeaderboardRequest(string leaderboardName, int score, int details,
       ELeaderboardDisplayType displayType, ELeaderboardSortMethod sortMethod, bool overrideScore)
    {
        this.leaderboardName = leaderboardName;
        this.score = score;
        this.details = details;
        this.displayType = displayType;
        this.sortMethod = sortMethod;
        this.overrideScore = overrideScore;
    }

    public override void AttachCallbacks()
    {
        LeaderboardFindResult = CallResult<LeaderboardFindResult_t>.Create(OnLeaderboardFind);
        LeaderboardScoreUploaded = CallResult<LeaderboardScoreUploaded_t>.Create(OnLeaderboardScoreUploaded);
    }

    public override void DetachCallbacks()
    {
        LeaderboardFindResult = null;
        LeaderboardScoreUploaded = null;
    }
    
    public override void Process()
    {
        waitingForCallback = true;                                                       
        // The sort method and display type apply when the leaderboard is created by this call.
        SteamAPICall_t handle = SteamUserStats.FindOrCreateLeaderboard(leaderboardName, sortMethod, displayType);
        LeaderboardFindResult.Set(handle);
        WaitForCallback();
        if (failure)
            return;

        waitingForCallback = true;
        // ForceUpdate replaces the player's existing score even if the new one is worse; KeepBest
        // keeps whichever score ranks better under the leaderboard's sort method.
        ELeaderboardUploadScoreMethod uploadMethod = overrideScore ? ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodForceUpdate : ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodKeepBest;
        // SteamLeaderboard was set by OnLeaderboardFind in the first step, so this call depends on
        // that step having succeeded.
        handle = SteamUserStats.UploadLeaderboardScore(SteamLeaderboard, uploadMethod, score, new int[] { details }, 1);
        LeaderboardScoreUploaded.Set(handle);
        WaitForCallback();
        if (failure)
            return;
    }
    private void OnLeaderboardFind(LeaderboardFindResult_t value, bool ioFailure)
    {
        waitingForCallback = false;
        // A nonzero m_bLeaderboardFound means the lookup produced a usable leaderboard handle.
        if (!ioFailure && value.m_bLeaderboardFound != 0)
        {
            SteamLeaderboard = value.m_hSteamLeaderboard; 
        }
        else
        {
            failure = true;
        }
    }
    private void OnLeaderboardScoreUploaded(LeaderboardScoreUploaded_t value ,bool ioFailure)
    {
        waitingForCallback = false;
        // m_bSuccess is nonzero when Steam accepted the upload, whether or not the stored score
        // changed under KeepBest.
        if (!ioFailure && value.m_bSuccess != 0)
        {
            Debug.Log("Score uploaded, new rank = " + value.m_nGlobalRankNew + " newValue = " + value.m_nScore);
        }
        else
        {
            failure = true;
        }
    }
}
