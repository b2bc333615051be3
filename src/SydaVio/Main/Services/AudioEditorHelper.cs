namespace SydaVio.Main.Services
{
    // The Unity editor's "Mute Audio" switch. Outside the editor there is none, and the game's sound always plays.
    public static class AudioEditorHelper
    {
        /// <summary>
        /// Always false here, so callers never treat the master audio as muted.
        /// </summary>
        public static bool IsMasterMuted()
        {
            return false;
        }
    }
}
