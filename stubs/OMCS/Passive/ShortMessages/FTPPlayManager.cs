// Stand-in for OMCS (the maker's closed multimedia library), a plain stand-in: the voice message player.
// No speaker is opened; Init only marks the player as ready. Play raises the message's PlayFinished after its length
// (LengthMS), on a pool thread; Stop, or playing another message, raises PlayInterrupted of the one playing.
using System.Threading;

namespace OMCS.Passive.ShortMessages
{
    public static class FTPPlayManager
    {
        private static readonly object locker = new object();
        private static bool initialized;
        private static AudioMessage playing;
        private static Timer timer;

        /// <summary>
        /// Whether the player is ready (after Init).
        /// </summary>
        public static bool CanUse()
        {
            return FTPPlayManager.initialized;
        }

        public static void Init()
        {
            FTPPlayManager.initialized = true;
        }

        public static void Play(AudioMessage msg)
        {
            FTPPlayManager.Stop();
            lock (FTPPlayManager.locker)
            {
                FTPPlayManager.playing = msg;
                FTPPlayManager.timer = new Timer(state => FTPPlayManager.End(msg, true), null, msg.LengthMS, Timeout.Infinite);
            }
        }

        public static void Stop()
        {
            FTPPlayManager.End(null, false);
        }

        /// <summary>
        /// Ends the message playing (only when it is msg, if msg is given) and raises its event.
        /// </summary>
        private static void End(AudioMessage msg, bool finished)
        {
            AudioMessage ended;
            lock (FTPPlayManager.locker)
            {
                ended = FTPPlayManager.playing;
                if (ended == null || (msg != null && msg != ended))
                {
                    return;
                }
                FTPPlayManager.playing = null;
                FTPPlayManager.timer.Dispose();
            }
            ended.OnPlayEnded(finished);
        }
    }
}
