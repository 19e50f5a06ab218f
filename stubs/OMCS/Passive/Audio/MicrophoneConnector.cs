// Stand-in for OMCS (the maker's closed multimedia library), a plain stand-in: the microphone connector of a call.
// No microphone is opened: BeginConnect reports NoDevice through ConnectEnded, and no audio ever arrives.
using System.Threading;
using ESBasic;

namespace OMCS.Passive.Audio
{
    public class MicrophoneConnector
    {
        public event CbGeneric<ConnectResult> ConnectEnded;

        public event CbGeneric<ConnectorDisconnectedType> Disconnected;

        /// <summary>
        /// 收到的对方音频（替身从不触发）。
        /// </summary>
        public event CbGeneric<byte[]> AudioDataReceived;

        public event CbGeneric OwnerOutputChanged;

        /// <summary>
        /// 替身从不连上设备，故总为 false。
        /// </summary>
        public bool Connected
        {
            get { return false; }
        }

        /// <summary>
        /// 对方是否在输出音频；替身没有连上任何人，故为 false。
        /// </summary>
        public bool OwnerOutput
        {
            get { return false; }
        }

        public bool Mute { get; set; }

        public int WaitOwnerOnlineSpanInSecs { get; set; }

        public bool AutoReconnect { get; set; }

        public bool SpringReceivedEventWhenMute { get; set; }

        /// <summary>
        /// 异步连接 ownerLoginID 的麦克风；替身没有设备，结果为 NoDevice。
        /// </summary>
        public void BeginConnect(string ownerLoginID)
        {
            ThreadPool.QueueUserWorkItem(delegate
            {
                CbGeneric<ConnectResult> handler = this.ConnectEnded;
                if (handler != null)
                {
                    handler(ConnectResult.NoDevice);
                }
            });
        }

        public void Disconnect()
        {
            // 没有连上任何设备，无需断开。
        }
    }
}
