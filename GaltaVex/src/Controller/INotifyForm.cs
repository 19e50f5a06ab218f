namespace GaltaVex.Controller
{
    /// <summary>
    /// 通知面板：收到的好友申请及其处理结果。
    /// </summary>
    public interface INotifyForm
    {
        void OnAddFriendRequestReceived(string requesterID, string comment);
        void OnHandleAddFriendRequestReceived(string friendID, bool isRequester, bool IsAgreed);
    }
}
