namespace GaltaVex.Controller
{
    /// <summary>
    /// 系统通知（加好友的请求及其处理结果）。
    /// </summary>
    public interface INotifyForm
    {
        void OnAddFriendRequestReceived(string requesterID, string comment);

        void OnHandleAddFriendRequestReceived(string friendID, bool isRequester, bool IsAgreed);
    }
}
