/*
 * Fetches the top entry on a named Steam leaderboard whose stored detail matches a given version,
 * along with that player's name, score and medium avatar pixels. Process runs three steps in
 * order: find the leaderboard, download global ranks 1 to 150, then load the avatar. Each step
 * sets waitingForCallback and blocks in WaitForCallback until a handler clears it or sets failure.
 * Results go into arrays created in the constructor and handed to the caller through out
 * parameters, so the caller sees them once the request is finished.
 */
using Steamworks;
using UnityEngine;

public class GetLeaderboardResultsRequest : OnlineRequest
{
    protected Callback<AvatarImageLoaded_t> m_AvatarImageLoaded;
    private CallResult<LeaderboardScoresDownloaded_t> LeaderboardScoresDownloaded;
    private CallResult<LeaderboardFindResult_t> LeaderboardFindResult;
    private string leaderboardName;
    private int version;
    /// <summary>
    /// Sized for a 64x64 RGBA avatar: 64 * 64 * 4 = 16384 bytes.
    /// </summary>
    private byte[] imageData;
    private CSteamID bestID;
    /// <summary>
    /// Single-element arrays act as shared boxes: the caller holds the same array instances through
    /// the out parameters, so values written here become visible to it.
    /// </summary>
    private string[] bestName;
    private float[] bestScore;
    private SteamLeaderboard_t SteamLeaderboard;

    public GetLeaderboardResultsRequest(string leaderboardName, int version, out byte[] imageData, out string[] bestName, out float[] bestScore)
    {
        this.leaderboardName = leaderboardName;
        this.version = version;
        // The arrays are allocated here and assigned to both the out parameter and the field, so
        // the request never replaces them later and the caller's references stay valid.
        imageData = new byte[64 * 64 * 4];
        this.imageData = imageData;
        bestName = new string[1];
        this.bestName = bestName;
        bestScore = new float[1];
        this.bestScore = bestScore;
    }

    public override void AttachCallbacks()
    {
        // The call results are created per request and later bound to an API call handle by Set in
        // Process, which routes completion to the matching handler.
        LeaderboardScoresDownloaded = CallResult<LeaderboardScoresDownloaded_t>.Create(OnLeaderboardScoresDownloaded);
        LeaderboardFindResult = CallResult<LeaderboardFindResult_t>.Create(OnLeaderboardFind);
        m_AvatarImageLoaded = Callback<AvatarImageLoaded_t>.Create(OnAvatarImageLoaded);
    }

    public override void DetachCallbacks()
    {
        LeaderboardScoresDownloaded = null;
        LeaderboardFindResult = null;
        m_AvatarImageLoaded = null;
    }

    public override void Process()
    {
        waitingForCallback = true;
        SteamAPICall_t handle = SteamUserStats.FindLeaderboard(leaderboardName);
        LeaderboardFindResult.Set(handle);
        WaitForCallback();
        if (failure)
            return;
        waitingForCallback = true;
        handle = SteamUserStats.DownloadLeaderboardEntries(SteamLeaderboard,
            ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal, 1, 150);
        LeaderboardScoresDownloaded.Set(handle);
        WaitForCallback();
        if (failure)
            return;
        // The flag is set before the avatar query so an AvatarImageLoaded event for this player
        // can clear it.
        waitingForCallback = true;
        int avatarHandle = SteamFriends.GetMediumFriendAvatar(bestID);
        // Steam returns -1 while the avatar is still loading; the code waits for the load event
        // once and then queries again.
        if (avatarHandle == -1)
        {
            WaitForCallback();
            avatarHandle = SteamFriends.GetMediumFriendAvatar(bestID);
        }
        uint imageWidth;
        uint imageHeight;
        bool success = SteamUtils.GetImageSize(avatarHandle, out imageWidth, out imageHeight);
        if (success && imageWidth > 0 && imageHeight > 0)
        {
            // The byte count is width * height * 4; a 64x64 avatar gives 16384, which exactly
            // fills imageData.
            success = SteamUtils.GetImageRGBA(avatarHandle, imageData, (int)(imageWidth * imageHeight * 4));
        }
        if (!success)
            failure = true;
    }

    private void OnLeaderboardScoresDownloaded(LeaderboardScoresDownloaded_t value, bool ioFailure)
    {
        waitingForCallback = false;
        if (ioFailure)
        {
            failure = true;
            return;
        }
        int i;
        LeaderboardEntry_t leaderboardEntry = new LeaderboardEntry_t();
        for (i = 0; i < value.m_cEntryCount; i++)
        {
            // GetDownloadedLeaderboardEntry copies up to one detail int into this array, and that
            // int is compared with version.
            int[] details = new int[1];
            SteamUserStats.GetDownloadedLeaderboardEntry(value.m_hSteamLeaderboardEntries,
                i, out leaderboardEntry, details, 1);
            // Entries arrive in rank order, so the first entry whose detail equals version is the
            // best-ranked score for that version.
            if (details[0] == version)
            {
                bestID = leaderboardEntry.m_steamIDUser;
                bestName[0] = SteamFriends.GetFriendPersonaName(leaderboardEntry.m_steamIDUser);

                // Stored scores are integers scaled by 1000; for example, 12345 becomes 12.345f.
                bestScore[0] = (float)leaderboardEntry.m_nScore / 1000;
                return;
            }
        }

        // No entry in the downloaded range carried this version, so Process stops at its next
        // failure check.
        Debug.Log("Best not found!!!");
        failure = true;
    }

    private void OnLeaderboardFind(LeaderboardFindResult_t value, bool ioFailure)
    {
        waitingForCallback = false;
        if (!ioFailure && value.m_bLeaderboardFound != 0)
        {
            SteamLeaderboard = value.m_hSteamLeaderboard;
        }
        else
        {
            failure = true;
        }

    }

    private void OnAvatarImageLoaded(AvatarImageLoaded_t value)
    {
        // The event fires for any user's avatar, so only the best player's avatar ends the wait.
        if (value.m_steamID == bestID)
            waitingForCallback = false;
    }
}
