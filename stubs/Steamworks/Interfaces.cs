// Stand-in for Steamworks.NET (namespace Steamworks): SteamFriends, SteamUserStats, SteamUtils.
// Steam is not reachable: each call is logged with its arguments and answers as Steam's API does
// when it cannot be reached (false, empty names, call handles whose results fail).
using System.Linq;
using UnityEngine;

namespace Steamworks
{
    public static class SteamFriends
    {
        /// <summary>
        /// Each call here logs and returns a placeholder value, while the methods of Steamworks.NET
        /// throw InvalidOperationException when the Steam API has not been initialised.
        /// </summary>
        public static string GetPersonaName()
        {
            Debug.Log("Steamworks: SteamFriends.GetPersonaName() -> \"\"");
            return string.Empty;
        }

        public static string GetFriendPersonaName(CSteamID steamIDFriend)
        {
            // CSteamID has no ToString override in this stub, so the ID prints as the type name,
            // whereas Steamworks.NET's CSteamID prints its 64-bit number.
            Debug.Log("Steamworks: SteamFriends.GetFriendPersonaName(" + steamIDFriend + ") -> \"\"");
            return string.Empty;
        }

        public static int GetMediumFriendAvatar(CSteamID steamIDFriend)
        {
            // 0 is Steam's "no avatar" image handle.
            Debug.Log("Steamworks: SteamFriends.GetMediumFriendAvatar(" + steamIDFriend + ") -> 0");
            return 0;
        }
    }

    public static class SteamUserStats
    {
        public static SteamAPICall_t FindLeaderboard(string pchLeaderboardName)
        {
            Debug.Log("Steamworks: SteamUserStats.FindLeaderboard(\"" + pchLeaderboardName + "\")");
            return new SteamAPICall_t();
        }

        public static SteamAPICall_t FindOrCreateLeaderboard(string pchLeaderboardName, ELeaderboardSortMethod eLeaderboardSortMethod, ELeaderboardDisplayType eLeaderboardDisplayType)
        {
            Debug.Log("Steamworks: SteamUserStats.FindOrCreateLeaderboard(\"" + pchLeaderboardName + "\", " + eLeaderboardSortMethod + ", " + eLeaderboardDisplayType + ")");
            return new SteamAPICall_t();
        }

        public static SteamAPICall_t UploadLeaderboardScore(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardUploadScoreMethod eLeaderboardUploadScoreMethod, int nScore, int[] pScoreDetails, int cScoreDetailsCount)
        {
            // The leaderboard handle also prints as its type name here, where Steamworks.NET's
            // handle prints its number.
            Debug.Log("Steamworks: SteamUserStats.UploadLeaderboardScore(" + hSteamLeaderboard + ", " + eLeaderboardUploadScoreMethod + ", " + nScore + ", [" + Join(pScoreDetails) + "], " + cScoreDetailsCount + ")");
            return new SteamAPICall_t();
        }

        public static SteamAPICall_t DownloadLeaderboardEntries(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardDataRequest eLeaderboardDataRequest, int nRangeStart, int nRangeEnd)
        {
            Debug.Log("Steamworks: SteamUserStats.DownloadLeaderboardEntries(" + hSteamLeaderboard + ", " + eLeaderboardDataRequest + ", " + nRangeStart + ", " + nRangeEnd + ")");
            return new SteamAPICall_t();
        }

        public static bool GetDownloadedLeaderboardEntry(SteamLeaderboardEntries_t hSteamLeaderboardEntries, int index, out LeaderboardEntry_t pLeaderboardEntry, int[] pDetails, int cDetailsMax)
        {
            Debug.Log("Steamworks: SteamUserStats.GetDownloadedLeaderboardEntry(" + hSteamLeaderboardEntries + ", " + index + ", out entry, int[" + (pDetails == null ? 0 : pDetails.Length) + "], " + cDetailsMax + ") -> false");
            pLeaderboardEntry = new LeaderboardEntry_t();
            return false;
        }

        public static bool SetAchievement(string pchName)
        {
            Debug.Log("Steamworks: SteamUserStats.SetAchievement(\"" + pchName + "\") -> false");
            return false;
        }

        public static bool StoreStats()
        {
            Debug.Log("Steamworks: SteamUserStats.StoreStats() -> false");
            return false;
        }

        private static string Join(int[] values)
        {
            return values == null ? string.Empty : string.Join(", ", values.Select(v => v.ToString()));
        }
    }

    public static class SteamUtils
    {
        public static bool GetImageSize(int iImage, out uint pnWidth, out uint pnHeight)
        {
            Debug.Log("Steamworks: SteamUtils.GetImageSize(" + iImage + ", out width, out height) -> false");
            pnWidth = 0;
            pnHeight = 0;
            return false;
        }

        public static bool GetImageRGBA(int iImage, byte[] pubDest, int nDestBufferSize)
        {
            Debug.Log("Steamworks: SteamUtils.GetImageRGBA(" + iImage + ", byte[" + (pubDest == null ? 0 : pubDest.Length) + "], " + nDestBufferSize + ") -> false");
            return false;
        }
    }
}
