using EvteMex;
using TalkBase;

namespace GaltaVex.Controller
{
    /// <summary>
    /// 通知面板：好友申请、入群申请及其处理结果。
    /// </summary>
    public interface INotifyForm
    {
        void ShowTabPage(NotifyType notifyType);
        void OnAddFriendRequestReceived(string requesterID, string comment);
        void OnHandleAddFriendRequestReceived(string friendID, bool isRequester, bool IsAgreed);
        void OnAddFriendRequestPageReceived(AddFriendRequestPage page);
        void OnAddGroupRequestReceived(string requesterID, string groupID, string comment);
        void OnHandleAddGroupRequestReceived(string requesterID, string groupID, bool IsAgreed);
        void OnAddGroupRequestPageReceived(AddGroupRequestPage page);
        void OnAddFriendRequestRequsted(string requesterID, bool isAgree);
        void OnHandleAddFriendRequestRequsted(string friendID, bool IsAgreed);
        void OnAddFriendRequestPageRequsted(AddFriendRequestPage page);
    }
}
