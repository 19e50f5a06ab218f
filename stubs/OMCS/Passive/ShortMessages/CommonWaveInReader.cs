// Stand-in for OMCS (the maker's closed multimedia library), a plain stand-in: the voice message recorder.
// No microphone is opened: a recording yields a voice message of its length with no audio frames.
using System;
using System.Collections.Generic;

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

        private DateTime startTime;

        public void StartWave()
        {
            this.startTime = DateTime.Now;
            CommonWaveInReader.IsRecording = true;
        }

        /// <summary>
        /// 结束录音并返回录到的语音：时长为从 StartWave 起的时间，没有音频帧。
        /// </summary>
        public AudioMessage EndWave()
        {
            CommonWaveInReader.IsRecording = false;
            return new AudioMessage(0, null, (int)(DateTime.Now - this.startTime).TotalMilliseconds, new List<byte[]>());
        }
    }
}
