using System.Windows;
using GaltaVex.Controls;
using TalkBase;
using TalkBase.Client;

namespace GaltaVex.Views.Boost
{
    /// <summary>
    /// 好友访问我的磁盘（CommunicateMediaType.File）：询问我是否同意并应答对方；对方结束或离线时提示。
    /// </summary>
    public class RemoteDiskManager<TUser, TGroup, TOrg>
        where TUser : class, IUser, new()
        where TGroup : IGroup, new()
        where TOrg : IOrgItem, new()
    {
        private ResourceCenter<TUser, TGroup, TOrg> resourceCenter;
        private FriendChatBox ownerForm;
        private TUser friend;
        private bool inSession = false;

        public RemoteDiskManager(ResourceCenter<TUser, TGroup, TOrg> rc, FriendChatBox owner, TUser friend)
        {
            this.resourceCenter = rc;
            this.ownerForm = owner;
            this.friend = friend;
        }

        public void HandleRemoteDisk(CommunicateType type, string tag)
        {
            GlobalResourceManager.UiSafeInvoker.ActionOnUI<CommunicateType>(this.do_HandleRemoteDisk, type);
        }

        private void do_HandleRemoteDisk(CommunicateType type)
        {
            if (type == CommunicateType.Request)
            {
                MessageBoxResult result = MessageBox.Show(string.Format("{0} 请求访问您的磁盘，是否同意？", this.friend.DisplayName), "远程磁盘", MessageBoxButton.YesNo);
                this.inSession = result == MessageBoxResult.Yes;
                this.resourceCenter.ClientOutter.SendMediaCommunicate(this.friend.ID, CommunicateMediaType.File, this.inSession ? CommunicateType.Agree : CommunicateType.Reject, null);
                this.ownerForm.AppendSysMessage(this.inSession ? "您同意了对方访问您的磁盘。" : "您拒绝了对方访问您的磁盘。");
                return;
            }

            if (type == CommunicateType.Terminate && this.inSession)
            {
                this.inSession = false;
                this.ownerForm.AppendSysMessage("对方结束了对您磁盘的访问。");
            }
        }

        public void OnOffline(bool myself)
        {
            GlobalResourceManager.UiSafeInvoker.ActionOnUI<bool>(this.do_OnOffline, myself);
        }

        private void do_OnOffline(bool myself)
        {
            if (!this.inSession)
            {
                return;
            }
            this.inSession = false;
            this.ownerForm.AppendSysMessage(myself ? "您已离线，磁盘访问结束。" : "对方已离线，磁盘访问结束。");
        }
    }
}
