// Stand-in for OMCS (the maker's closed multimedia library), a plain stand-in: the microphone and speaker lists. No device is found.
using System.Collections.Generic;

namespace OMCS.Tools
{
    public class MicrophoneInformation
    {
    }

    public class SpeakerInformation
    {
    }

    public static class SoundDevice
    {
        /// <summary>
        /// 本机的麦克风；替身不枚举设备，返回空列表。
        /// </summary>
        public static List<MicrophoneInformation> GetMicrophones()
        {
            return new List<MicrophoneInformation>();
        }

        /// <summary>
        /// 本机的扬声器；替身不枚举设备，返回空列表。
        /// </summary>
        public static List<SpeakerInformation> GetSpeakers()
        {
            return new List<SpeakerInformation>();
        }
    }
}
