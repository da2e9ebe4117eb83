// Stand-in for R2API's UnlockableAPI: the achievements it adds join the game's achievement list
// when the game finishes its content load.
using System.Collections.Generic;
using RoR2;

namespace R2API
{
    public static class UnlockableAPI
    {
        internal static readonly List<AchievementDef> achievements = new List<AchievementDef>();
        public static void AddAchievement(AchievementDef achievementDef) => achievements.Add(achievementDef);
    }
}
