// Stand-in for OMCS (the maker's closed multimedia library), a plain stand-in: the voice message capture controller.
namespace OMCS.Passive.ShortMessages
{
    public interface IAudioMessageController
    {
        void StartCapture();
    }

    internal sealed class AudioMessageController : IAudioMessageController
    {
        /// <summary>
        /// 替身不打开麦克风，不采集任何声音。
        /// </summary>
        public void StartCapture()
        {
        }
    }
}
