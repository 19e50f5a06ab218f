// Stand-in for OMCS (the maker's closed multimedia library), a plain stand-in: the multimedia manager, its factory and channel mode.
// No device is opened and nothing is captured: AudioCaptured never fires.
using System;
using System.Drawing;
using ESBasic;
using OMCS.Passive.ShortMessages;

namespace OMCS.Passive
{
    /// <summary>
    /// 多媒体通道的收发方式。
    /// </summary>
    public enum ChannelMode
    {
        COM_UdpRecv_And_TcpRecv_And_TcpSend,
        Only_TcpRecv_And_TcpSend
    }

    /// <summary>
    /// 多媒体管理器：设备设置、登录与本地音频输出。
    /// </summary>
    public interface IMultimediaManager : IDisposable
    {
        string OmcsLogPath { get; set; }

        ChannelMode ChannelMode { get; set; }

        int CameraDeviceIndex { get; set; }

        int MicrophoneDeviceIndex { get; set; }

        int SpeakerIndex { get; set; }

        bool AutoReconnect { get; set; }

        bool AutoAdjustCameraEncodeQuality { get; set; }

        int CameraEncodeQuality { get; set; }

        Size CameraVideoSize { get; set; }

        string CurrentUserID { get; }

        bool OutputAudio { get; set; }

        bool OutputVideo { get; set; }

        IAudioMessageController AudioMessageController { get; }

        /// <summary>
        /// 采集到的本地音频（替身不采集，从不触发）。
        /// </summary>
        event CbGeneric<byte[]> AudioCaptured;

        void Initialize(string loginID, string passwordMD5, string connectPassword, int connectEncoding);

        bool IsP2PChannelExist(string destLoginID);
    }

    public static class MultimediaManagerFactory
    {
        private static readonly IMultimediaManager singleton = new MultimediaManager();

        public static IMultimediaManager GetSingleton()
        {
            return MultimediaManagerFactory.singleton;
        }
    }

    internal sealed class MultimediaManager : IMultimediaManager
    {
        private readonly IAudioMessageController audioMessageController = new AudioMessageController();

        public MultimediaManager()
        {
            this.OutputAudio = true;
            this.OutputVideo = true;
        }

        public string OmcsLogPath { get; set; }

        public ChannelMode ChannelMode { get; set; }

        public int CameraDeviceIndex { get; set; }

        public int MicrophoneDeviceIndex { get; set; }

        public int SpeakerIndex { get; set; }

        public bool AutoReconnect { get; set; }

        public bool AutoAdjustCameraEncodeQuality { get; set; }

        public int CameraEncodeQuality { get; set; }

        public Size CameraVideoSize { get; set; }

        public string CurrentUserID { get; private set; }

        public bool OutputAudio { get; set; }

        public bool OutputVideo { get; set; }

        public IAudioMessageController AudioMessageController
        {
            get { return this.audioMessageController; }
        }

        public event CbGeneric<byte[]> AudioCaptured;

        /// <summary>
        /// 记下登录ID；替身不连接任何媒体服务器。
        /// </summary>
        public void Initialize(string loginID, string passwordMD5, string connectPassword, int connectEncoding)
        {
            this.CurrentUserID = loginID;
        }

        /// <summary>
        /// 替身不建立任何通道，故总为 false。
        /// </summary>
        public bool IsP2PChannelExist(string destLoginID)
        {
            return false;
        }

        public void Dispose()
        {
            // 没有打开任何设备，无需释放。
        }
    }
}
