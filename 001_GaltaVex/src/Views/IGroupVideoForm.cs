namespace GaltaVex.Views
{
    /// <summary>
    /// 群视频窗体：收到成员拒绝邀请，或本人在其他设备上应答时的处理。
    /// </summary>
    public interface IGroupVideoForm
    {
        void OnRejectJoinReceived(string rejecterID);

        void OnGroupVideoAnswerOnOtherDevice();
    }
}
