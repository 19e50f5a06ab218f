// Stand-in for OMCS (the maker's closed multimedia library), a plain stand-in: the camera connector, its draw mode and rotation.
// No camera is opened: BeginConnect reports NoDevice through ConnectEnded, and no frame ever arrives.
using System.Drawing;
using System.Threading;
using ESBasic;

namespace OMCS.Passive.Video
{
    /// <summary>
    /// 视频的绘制方式。
    /// </summary>
    public enum VideoDrawMode
    {
        IsotropicScale,
        FillWindow
    }

    /// <summary>
    /// 画面的旋转角度。默认值 0 为不旋转（调用方未命名）。
    /// </summary>
    public enum RotateAngle
    {
        Angle90 = 90,
        Angle270 = 270
    }

    public class DynamicCameraConnector
    {
        public event CbGeneric<ConnectResult> ConnectEnded;

        public event CbGeneric<ConnectorDisconnectedType> Disconnected;

        /// <summary>
        /// 收到的一帧 RGB24 图像（替身从不触发）。
        /// </summary>
        public event CbGeneric<byte[]> NewFrameReceived;

        /// <summary>
        /// 替身从不连上设备，故总为 false。
        /// </summary>
        public bool Connected
        {
            get { return false; }
        }

        public Size VideoSize { get; }

        public MachineType OwnerMachineType { get; }

        public RotateAngle RotateAngle { get; set; }

        public VideoDrawMode VideoDrawMode { get; set; }

        public bool DisplayVideoParameters { get; set; }

        /// <summary>
        /// 异步连接 ownerLoginID 的摄像头；替身没有设备，结果为 NoDevice。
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

        /// <summary>
        /// 当前画面；没有画面时为 null。
        /// </summary>
        public Image GetCurrentImage()
        {
            return null;
        }

        public void ChangeOwnerCameraVideoSize(int quality)
        {
        }

        public void Dispose()
        {
            this.Disconnect();
        }
    }
}
