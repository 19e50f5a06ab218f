using ESBasic;
using OMCS.Passive;

namespace GaltaVex.Views
{
    /// <summary>
    /// 视频通话窗体：由好友聊天框创建（DoCreateVideoChatForm），由 VideoDialogManager 驱动。
    /// </summary>
    public interface IVideoChatForm
    {
        /// <summary>
        /// 本方主动挂断（窗体关闭）。
        /// </summary>
        event CbGeneric ActiveHungUpVideo;

        /// <summary>
        /// 对方摄像头与麦克风都断开，窗体已关闭。
        /// </summary>
        event CbGeneric ConnectorDisconnected;

        event CbGeneric FormClosed;

        void Initialize(IMultimediaManager mgr, string destLoginID);

        /// <summary>
        /// 通话被同意：连接对方的摄像头与麦克风。
        /// </summary>
        void OnAgree(string destLoginID);

        void OnReject();

        void OnDestHungUpVideo();
    }

    /// <summary>
    /// 视频通话结束的原因。
    /// </summary>
    public enum HungUpCauseType
    {
        ActiveHungUp,
        DestHungUp,
        DestReject,
        Interrupt
    }
}
