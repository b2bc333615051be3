// Stand-in for the game's Steam achievement helper (Assets.Scripts.Achievement): no Steam here; unlocks are recorded in `unlocked`.
using System.Collections.Generic;

namespace Assets.Scripts.Achievement
{
    public static class AchievementHelper
    {
        public static readonly HashSet<string> unlocked = new HashSet<string>();

        public static void UnlockAchievement(string name)
        {
            lock (unlocked)
            {
                unlocked.Add(name);
            }
        }
    }
}
