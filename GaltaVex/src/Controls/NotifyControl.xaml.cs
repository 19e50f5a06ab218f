#pragma warning disable 1591

using System;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace GaltaVex.Controls {
    
    
    /// <summary>
    /// NotifyControl
    /// </summary>
    public partial class NotifyControl : System.Windows.Controls.UserControl, GaltaVex.Controller.INotifyForm {
        
        private NotifyListPanel notifyListPanel_User;
        private NotifyListPanel notifyListPanel_Group;
        private NotifyListPanel notifyListPanel_MySelfRequst;
        private TalkBase.Client.ResourceCenter<EvteMex.ZaltaVex, EvteMex.OrayGroup, EvteMex.OrayOrganization> resourceCenter;
        private ItemCollection tabControlItems;
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public NotifyControl() {
            this.InitializeComponent();
            this.resourceCenter = App.ResourceCenter;
            this.notifyListPanel_User = new NotifyListPanel(resourceCenter, TalkBase.NotifyType.User);
            this.notifyListPanel_Group = new NotifyListPanel(resourceCenter, TalkBase.NotifyType.Group);
            this.notifyListPanel_MySelfRequst = new NotifyListPanel(resourceCenter, TalkBase.NotifyType.MySelfRequstFriend);
            this.InitTabControl();
            this.InitializeData();
        }
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal void InitializeData() {
            Task.Factory.StartNew(delegate () {
                this.notifyListPanel_User.Restore();
                this.notifyListPanel_Group.Restore();
                this.notifyListPanel_MySelfRequst.Restore();
                EvteMex.AddFriendRequestPage receivedFriendPage = resourceCenter.ClientOutter.GetAddFriendPage(true);
                EvteMex.AddGroupRequestPage receivedGroupPage = resourceCenter.ClientOutter.GetAddGroupPage(true);
                EvteMex.AddFriendRequestPage requestedFriendPage = resourceCenter.ClientOutter.GetAddFriendPage(false);
                this.OnAddFriendRequestPageReceived(receivedFriendPage);
                this.OnAddGroupRequestPageReceived(receivedGroupPage);
                this.OnAddFriendRequestPageRequsted(requestedFriendPage);
            }).LogExceptions();
        }

        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void InitTabControl()
        {
            this.tabControlItems = this.tabControl.Items;
            var tabPage_User = this.tabControlItems[0] as TabItem;
            tabPage_User.Content = notifyListPanel_User;
            var tabPage_Group = this.tabControlItems[1] as TabItem;
            tabPage_Group.Content = notifyListPanel_Group;
            var tabPage_MySelfRequst = this.tabControlItems[2] as TabItem;
            tabPage_MySelfRequst.Content = notifyListPanel_MySelfRequst;
        }
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ShowTabPage(TalkBase.NotifyType notifyType) {
            if (notifyType == TalkBase.NotifyType.User) { this.tabControl.SelectedIndex = 0; return; }
            if (notifyType == TalkBase.NotifyType.Group) { this.tabControl.SelectedIndex = 1; return; }
            this.tabControl.SelectedIndex = 2;
        }
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void OnAddFriendRequestReceived(string requesterID, string comment) {
            this.notifyListPanel_User.RemoveNotifyItem4Requesting(requesterID, false);
            EvteMex.AddFriendRequest addFriendRequest = new EvteMex.AddFriendRequest() { RequesterID = requesterID, RequesterCatalogName = "", AccepterID = resourceCenter.CurrentUserID, AccepterCatalogName = "", Comment2 = comment, State = 0, Notified = 1, CreateTime = DateTime.Now };
            this.notifyListPanel_User.AddNotifyItem(addFriendRequest, true);
        }
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void OnHandleAddFriendRequestReceived(string friendID, bool isRequester, bool IsAgreed){
            var notifyItem = this.notifyListPanel_User.GetNotifyItemPanel4Requesting(friendID, !isRequester, false);
            if (notifyItem == null) return;
            notifyItem.OnRequestStateChanged(IsAgreed);
        }

        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void OnAddFriendRequestPageReceived(EvteMex.AddFriendRequestPage page) {
            if (page == null) return;
            foreach (var item in page.AddFriendRequestList)
            {
                this.notifyListPanel_User.RemoveNotifyItem4Requesting(item.RequesterID, false);
                this.notifyListPanel_User.AddNotifyItem(item, false);
            }
        }
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void OnAddGroupRequestReceived(string requesterID, string groupID, string comment) {
            this.notifyListPanel_Group.RemoveNotifyItem4Requesting(requesterID, groupID);
            EvteMex.AddGroupRequest addGroupRequest = new EvteMex.AddGroupRequest() { RequesterID = requesterID, GroupID = groupID,AccepterID = resourceCenter.CurrentUserID, Comment2 = comment, State = 0, CreateTime = DateTime.Now };
            this.notifyListPanel_Group.AddNotifyItem(addGroupRequest, true);
        }

        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void OnHandleAddGroupRequestReceived(string requesterID, string groupID, bool IsAgreed) {
            var notifyItem = this.notifyListPanel_Group.GetNotifyItemPanel4Requesting(requesterID, groupID);
            if (notifyItem == null) return;
            notifyItem.OnRequestStateChanged(IsAgreed);
        }

        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void OnAddGroupRequestPageReceived(EvteMex.AddGroupRequestPage page) {
            if (page == null) return;
            foreach (var item in page.AddGroupRequestList)
            {
                this.notifyListPanel_Group.RemoveNotifyItem4Requesting(item.RequesterID, false);
                this.notifyListPanel_Group.AddNotifyItem(item, false);
            }
        }

        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void OnAddFriendRequestRequsted(string requesterID, bool isAgree) {
            this.notifyListPanel_MySelfRequst.RemoveNotifyItem4Requesting(requesterID, true);
            TalkBase.RequsetType requsetType = isAgree ? TalkBase.RequsetType.Agree : TalkBase.RequsetType.Reject;
            EvteMex.AddFriendRequest addFriendRequest = new EvteMex.AddFriendRequest() { RequesterID = requesterID, RequesterCatalogName = "", AccepterID = resourceCenter.CurrentUserID, AccepterCatalogName = "", State = (int)requsetType, Notified = 1, CreateTime = DateTime.Now };
            this.notifyListPanel_MySelfRequst.AddNotifyItem(addFriendRequest, false);
        }

        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void OnHandleAddFriendRequestRequsted(string friendID, bool IsAgreed) {
            var notifyItem = this.notifyListPanel_MySelfRequst.GetNotifyItemPanel4Requesting(friendID, false, false);
            if (notifyItem == null) return;
            notifyItem.OnRequestStateChanged(IsAgreed);
        }

        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void OnAddFriendRequestPageRequsted(EvteMex.AddFriendRequestPage page) {
            if (page == null) return;
            foreach (var item in page.AddFriendRequestList)
            {
                this.notifyListPanel_MySelfRequst.RemoveNotifyItem4Requesting(item.RequesterID, false);
                this.notifyListPanel_MySelfRequst.AddNotifyItem(item, false);
            }
        }
    }
}

#pragma warning restore 1591
