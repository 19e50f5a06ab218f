// Stand-in for OMCS (the maker's closed multimedia library), a plain stand-in: the voice message recorder.
// No microphone is opened: a recording yields no audio, so EndWave returns null ("nothing recorded").
namespace OMCS.Passive.ShortMessages
{
    public class CommonWaveInReader
    {
        private static readonly CommonWaveInReader instance = new CommonWaveInReader();

        public static CommonWaveInReader Instance
        {
            get { return CommonWaveInReader.instance; }
        }

        /// <summary>
        /// 是否正在录音（StartWave 之后、EndWave 之前）。
        /// </summary>
        public static bool IsRecording { get; private set; }

        public void StartWave()
        {
            CommonWaveInReader.IsRecording = true;
        }

        /// <summary>
        /// 结束录音并返回录到的语音；替身录不到声音，返回 null。
        /// </summary>
        public AudioMessage EndWave()
        {
            CommonWaveInReader.IsRecording = false;
            return null;
        }
    }
}
