using UnityEngine;

namespace SydaVio.Helpers
{
    // The damage trace that DamageTracker writes: numbered log lines, counted again from one after a reset.
    public static class DamageTrackingBridge
    {
        /// <summary>
        /// Static, so every caller shares the same counter.
        /// </summary>
        private static int line;

        public static void Track(string message)
        {
            Debug.Log("[damage " + (++line) + "] " + message);
        }

        public static void ResetTrack()
        {
            line = 0;
        }
    }
}
