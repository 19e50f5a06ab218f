// Stand-in for OMCS (the maker's closed multimedia library), a plain stand-in: the audio level meter.
// The app creates it in code and never puts it into a window; it reports nothing.
namespace OMCS.Boost.Controls
{
    public class DecibelDisplayer
    {
        public bool Working { get; set; }

        /// <summary>
        /// 显示一段音频的音量；替身什么也不显示。
        /// </summary>
        public void DisplayAudioData(byte[] data)
        {
        }
    }
}
