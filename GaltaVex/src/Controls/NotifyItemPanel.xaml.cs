using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using EvteMex;
using GaltaVex.Views;
using TalkBase;

namespace GaltaVex.Controls
{
    /// <summary>
    /// NotifyItemPanel.xaml 的交互逻辑：一条好友或入群申请；收到的、待处理的申请可以同意或拒绝。
    /// </summary>
    public partial class NotifyItemPanel : UserControl
    {
        private AddFriendRequest addFriendRequest;
        private AddGroupRequest addGroupRequest;

        public NotifyItemPanel()
        {
            this.InitializeComponent();
        }

        public void Initialize(AddFriendRequest request)
        {
            this.addFriendRequest = request;
            string currentUserID = App.ResourceCenter.CurrentUserID;
            bool isReceived = request.AccepterID == currentUserID;
            if (isReceived)
            {
                this.titleText.Text = string.Format("{0} 请求加你为好友", App.ResourceCenter.ClientGlobalCache.GetUserName(request.RequesterID));
            }
            else
            {
                this.titleText.Text = string.Format("你请求加 {0} 为好友", App.ResourceCenter.ClientGlobalCache.GetUserName(request.AccepterID));
            }
            this.commentText.Text = request.Comment2;
            this.timeText.Text = request.CreateTime.ToString("yyyy-MM-dd HH:mm");
            this.ShowState(request.State, isReceived);
        }

        public void Initialize(AddGroupRequest request)
        {
            this.addGroupRequest = request;
            OrayGroup group = App.ResourceCenter.ClientGlobalCache.GetGroup(request.GroupID, false);
            string groupName = group == null ? request.GroupID : group.Name;
            this.titleText.Text = string.Format("{0} 申请加入群 {1}", App.ResourceCenter.ClientGlobalCache.GetUserName(request.RequesterID), groupName);
            this.commentText.Text = request.Comment2;
            this.timeText.Text = request.CreateTime.ToString("yyyy-MM-dd HH:mm");
            this.ShowState(request.State, request.RequesterID != App.ResourceCenter.CurrentUserID);
        }

        /// <summary>
        /// 申请已被处理（在本机或在别处）。
        /// </summary>
        public void OnRequestStateChanged(bool isAgreed)
        {
            int state = (int)(isAgreed ? RequsetType.Agree : RequsetType.Reject);
            if (this.addFriendRequest != null)
            {
                this.addFriendRequest.State = state;
            }
            if (this.addGroupRequest != null)
            {
                this.addGroupRequest.State = state;
            }
            GlobalResourceManager.UiSafeInvoker.ActionOnUI(() => this.ShowState(state, false));
        }

        private void ShowState(int state, bool canHandle)
        {
            // 只有收到的、待处理的申请显示同意、拒绝按钮
            bool pending = state == (int)RequsetType.Request;
            this.handlePanel.Visibility = (pending && canHandle) ? Visibility.Visible : Visibility.Collapsed;
            if (pending)
            {
                this.stateText.Text = canHandle ? "" : "等待验证";
                return;
            }
            this.stateText.Text = state == (int)RequsetType.Agree ? "已同意" : "已拒绝";
        }

        private void Agree_Click(object sender, RoutedEventArgs e)
        {
            this.Handle(true);
        }

        private void Reject_Click(object sender, RoutedEventArgs e)
        {
            this.Handle(false);
        }

        private void Handle(bool agree)
        {
            try
            {
                if (this.addFriendRequest != null)
                {
                    string catalogName = null;
                    if (agree)
                    {
                        // 同意时选择把对方放入的分组
                        List<string> catalogs = App.ResourceCenter.ClientGlobalCache.CurrentUser.GetFriendCatalogList();
                        if (catalogs.Count == 0)
                        {
                            catalogs.Add(DefineConst.UnGroupedCatalogName);
                        }
                        FriendCatelogSelectorWindow selector = new FriendCatelogSelectorWindow(catalogs[0], catalogs);
                        if (selector.ShowDialog() != true)
                        {
                            return;
                        }
                        catalogName = selector.NewName;
                    }
                    App.ResourceCenter.ClientOutter.HandleAddFriendRequest(this.addFriendRequest.RequesterID, agree, catalogName);
                }
                else if (this.addGroupRequest != null)
                {
                    App.ResourceCenter.ClientOutter.HandleAddGroupRequest(this.addGroupRequest.RequesterID, this.addGroupRequest.GroupID, agree);
                }
                this.OnRequestStateChanged(agree);
            }
            catch (Exception ex)
            {
                GlobalResourceManager.Logger.Log(ex, "NotifyItemPanel.Handle", ESBasic.Loggers.ErrorLevel.Standard);
                CommonHelper.ShowToolTip(ex.Message);
            }
        }
    }
}
