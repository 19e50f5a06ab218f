// Stand-in for OMCS (the maker's closed multimedia library), a plain stand-in: the voice message player.
// No speaker is opened; Init only marks the player as ready.
namespace OMCS.Passive.ShortMessages
{
    public static class FTPPlayManager
    {
        private static bool initialized;

        /// <summary>
        /// 播放器是否已可用（Init 之后）。
        /// </summary>
        public static bool CanUse()
        {
            return FTPPlayManager.initialized;
        }

        public static void Init()
        {
            FTPPlayManager.initialized = true;
        }
    }
}
