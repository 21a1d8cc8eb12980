/*
 * Unlocks Steam achievements by name. A static map records which names have been requested, so
 * each achievement is queued at most once per run. Process sets the achievement and stores stats
 * without waiting for any callback, so it finishes at once.
 */
using System.Collections.Generic;
using Steamworks;
using UnityEngine;

public class UnlockAchievementRequest : OnlineRequest
{
    /*
     * An OnlineRequest for unlocking an achievement on the Steam server.
     */
    public static Dictionary<string, AchievementState> achievements = new Dictionary<string, AchievementState>();
    
    private string achievement;

    public UnlockAchievementRequest(string achievement)
    {
        this.achievement = achievement;
    }

    public override void AttachCallbacks()
    {
    }

    public override void DetachCallbacks()
    {
    }

    public override void Process()
    {
        SteamUserStats.SetAchievement(achievement);
        SteamUserStats.StoreStats();
    }

    public static void UnlockAchievement(string achievementName)
    {
        //Should be run as standard function. Secures of the achievement beeing requested several times.
        if (!achievements.ContainsKey(achievementName))
        {
            achievements[achievementName] = new AchievementState();
        }
        if (!achievements[achievementName].unlocked)
        {
            // The flag is set when the request is queued, not when Steam confirms it, so later
            // calls for the same name do nothing even if the unlock fails.
            achievements[achievementName].unlocked = true;
            OnlineRequestsModule.Get.AddRequest(
                new UnlockAchievementRequest(achievementName));
        }
    }

    public class AchievementState
    {
        public bool unlocked;
        public bool unlockPending;
    }
}
