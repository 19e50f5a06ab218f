// Stand-in for OMCS (the maker's closed multimedia library), a plain stand-in: the microphone connector of the WPF side (device test).
// No microphone is opened: BeginConnect reports NoDevice through ConnectEnded.
using System.Threading;
using ESBasic;
using OMCS.Passive;

namespace OMCS.WPF
{
    public class MicrophoneConnector
    {
        public event CbGeneric<ConnectResult> ConnectEnded;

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
        }
    }
}
