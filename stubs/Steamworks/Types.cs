// Stand-in for Steamworks.NET (namespace Steamworks): the handles, result structs and enums that
// the game's code names. Steam is not reachable, so the handles carry nothing.
namespace Steamworks
{
    public struct CSteamID
    {
        public ulong m_SteamID;

        public static bool operator ==(CSteamID a, CSteamID b) => a.m_SteamID == b.m_SteamID;
        public static bool operator !=(CSteamID a, CSteamID b) => !(a == b);
        public override bool Equals(object other) => other is CSteamID id && id == this;
        public override int GetHashCode() => m_SteamID.GetHashCode();
    }

    /// <summary>
    /// Empty in this stub, so any two handles compare equal and print as the type name, while
    /// Steamworks.NET's handle wraps a 64-bit value.
    /// </summary>
    public struct SteamAPICall_t
    {
    }

    public struct SteamLeaderboard_t
    {
    }

    public struct SteamLeaderboardEntries_t
    {
    }

    public struct AvatarImageLoaded_t
    {
        public CSteamID m_steamID;
    }

    public struct LeaderboardEntry_t
    {
        public CSteamID m_steamIDUser;
        public int m_nScore;
    }

    public struct LeaderboardFindResult_t
    {
        public SteamLeaderboard_t m_hSteamLeaderboard;
        public byte m_bLeaderboardFound;
    }

    public struct LeaderboardScoreUploaded_t
    {
        public byte m_bSuccess;
        public int m_nScore;
        public int m_nGlobalRankNew;
    }

    public struct LeaderboardScoresDownloaded_t
    {
        public SteamLeaderboardEntries_t m_hSteamLeaderboardEntries;
        public int m_cEntryCount;
    }

    public enum ELeaderboardDataRequest
    {
        k_ELeaderboardDataRequestGlobal = 0,
    }

    public enum ELeaderboardDisplayType
    {
        k_ELeaderboardDisplayTypeNumeric = 1,
    }

    public enum ELeaderboardSortMethod
    {
        k_ELeaderboardSortMethodDescending = 2,
    }

    public enum ELeaderboardUploadScoreMethod
    {
        k_ELeaderboardUploadScoreMethodKeepBest = 1,
        k_ELeaderboardUploadScoreMethodForceUpdate = 2,
    }
}
