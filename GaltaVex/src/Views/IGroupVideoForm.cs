namespace GaltaVex.Views
{
    /// <summary>
    /// 群视频窗体：收到成员拒绝邀请时的处理。
    /// </summary>
    public interface IGroupVideoForm
    {
        void OnRejectJoinReceived(string rejecterID);
    }
}
