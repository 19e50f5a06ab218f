/*
 * Runs the main window's left panel tabs, notification descriptions, tray-flash decisions and
 * maximize/restore buttons. Each tab handler collapses the panel stored in LeftListControl, shows
 * its own panel, stores that panel as the new LeftListControl and then calls SwitchFirstThreeMenu,
 * so the next switch knows which panel to hide. GetNotifyMsgDescribe turns a serialized
 * notification payload into a readable line of text. The IUnitInfoProvider and
 * ITwinkleNotifySupporter members look up names and icons in the client global cache, and decide
 * whether a tray item should flash.
 */
using ESBasic;
using ESBasic.ObjectManagement.Managers;
using ESFramework;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using TalkBase.Client;
using ESPlus.Serialization;
using TalkBase;
using GaltaVex.ViewModels;
using GaltaVex.Controls;
using GaltaVex.Models;
using EvteMex;


namespace GaltaVex.Views
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window, IUnitInfoProvider, ITwinkleNotifySupporter
    {
        #region 成员
        //左侧栏目(谁显示，对方就不能显示)
        public UserControl LeftListControl { get => leftListControl; set => leftListControl = value; }

        //未读消息数量
        public ObjectManager<string, int> UnReadMsgCount { get => unReadMsgCount; set => unReadMsgCount = value; }
        #endregion

        #region 第一架栏目切换事件

        private void Click_Open_OrgViewBox(object sender, RoutedEventArgs e)
        {
            // The org button is checked only on the first open; clearing the flag keeps later
            // opens from checking it again.
            if (IsFirstLoadOrg)
            {
                OrgBtn.IsChecked = true;
                IsFirstLoadOrg = false;
            }
            // LeftListControl is null until some panel has been shown, so the first switch has
            // nothing to hide.
            if (LeftListControl != null)
            {
                LeftListControl.Visibility = Visibility.Collapsed;
            }
            orgViewBox.Visibility = Visibility.Visible;
            LeftListControl = orgViewBox;
            SwitchFirstThreeMenu();
        }

        /// <summary>
        /// Does nothing while the group list has not been created. Otherwise it rebinds the source
        /// on every open, so the list reflects the current cache before it is shown.
        /// </summary>
        private void Click_Open_GroupListBox(object sender, RoutedEventArgs e)
        {
            if (groupListBox == null)
            {
                return;
            }
            groupListBox.BindSource();
            if (LeftListControl != null)
            {
                LeftListControl.Visibility = Visibility.Collapsed;
            }
            groupListBox.Visibility = Visibility.Visible;
            LeftListControl = groupListBox;
            SwitchFirstThreeMenu();
        }

        /// <summary>
        /// This handler is internal, so code can call it as well as a click. It sets
        /// RecentBtn.IsChecked itself so the tab button matches the panel it shows.
        /// </summary>
        internal void Click_Open_RecentListBox(object sender, RoutedEventArgs e)
        {
            if (recentListBox == null)
            {
                return;
            }
            recentListBox.RefreshList();
            if (LeftListControl != null)
            {
                LeftListControl.Visibility = System.Windows.Visibility.Collapsed;
            }
            RecentBtn.IsChecked = true;
            recentListBox.Visibility = System.Windows.Visibility.Visible;
            LeftListControl = recentListBox;
            SwitchFirstThreeMenu();
        }


        /// <summary>
        /// Rebinds the catalog list on every open before showing the friend list. It returns
        /// silently while the control is null.
        /// </summary>
        internal void Click_Open_FriendListBox(object sender, RoutedEventArgs e)
        {
            if (friendListBox == null)
                return;

            friendListBox.RefDataBind_CatelogList();
            //关闭其他窗体
            if (LeftListControl != null)
            {
                LeftListControl.Visibility = Visibility.Collapsed;
            }
            friendListBox.Visibility = Visibility.Visible;
            LeftListControl = friendListBox;
            SwitchFirstThreeMenu();
        }

        #endregion

        #region 窗体初始化时的函数

        /// <summary>
        /// Returns an empty string for any notification type it does not match. Each matched branch
        /// deserializes info from offset 0 into the contract for that type. The sender's name is
        /// looked up once, before the branches, and is used by all of them.
        /// </summary>
        private string GetNotifyMsgDescribe(string userID, int notifyType, byte[] info)
        {
            string describe = "";

            string userName = resourceCenter.ClientGlobalCache.GetUserName(userID);

            //好友申请
            if (notifyType == (int)resourceCenter.NoticeType.RequestAddFriend)
            {
                // PassOrRefuse true gives the "通过" (accepted) text and false gives "拒绝" (refused),
                // each followed by the sender's name.
                HandleAddFriendRequestContract para = CompactPropertySerializer.Default.Deserialize<TalkBase.HandleAddFriendRequestContract>(info, 0);
                if (para.PassOrRefuse)
                    describe = "通过"+userName + "的好友申请";
                else
                    describe = "拒绝" + userName + "的好友申请";
                return describe;
            }
            //群组申请
            if (notifyType == (int)resourceCenter.NoticeType.RequestAddGroup)
            {
                RequestAddGroupContract para = CompactPropertySerializer.Default.Deserialize<TalkBase.RequestAddGroupContract>(info, 0);
                // The group name in the text comes from the cached group whose ID is carried in
                // the payload.
                EvteMex.OrayGroup group = resourceCenter.ClientGlobalCache.GetGroup((string)para.GroupId, false);
                describe = "请管理员处理" + userName + "加入" + group.Name + "群组的申请";
                return describe;
            }

            //群组邀请
            if (notifyType == (int)resourceCenter.NoticeType.RequestGorupInvitor)
            {
                RequestGroupInvitorContract para = CompactPropertySerializer.Default.Deserialize<TalkBase.RequestGroupInvitorContract>(info, 0);
                EvteMex.OrayGroup group = resourceCenter.ClientGlobalCache.GetGroup((string)para.GroupId, false);
                describe = userName + "邀请你加入" + group.Name + "群组";
                return describe;
            }
            //处理群组邀请
            if (notifyType == (int)resourceCenter.NoticeType.HandleGorupInvitor)
            {
                HandleGroupInvitorContract para = CompactPropertySerializer.Default.Deserialize<TalkBase.HandleGroupInvitorContract>(info, 0);
                EvteMex.OrayGroup group = resourceCenter.ClientGlobalCache.GetGroup((string)para.GroupId, false);
                // The agree flag picks between the "同意了" and "拒绝了" wording for a reply to a group
                // invitation.
                if (para.agree)
                    describe = "同意了" + userName + "加入" + group.Name + "群组的邀请";
                else
                    describe = "拒绝了" + userName + "加入" + group.Name + "群组的邀请";
                return describe;
            }
            //处理群组申请
            if (notifyType == (int)resourceCenter.NoticeType.HandleAddGroupRequest)
            {
                HandleAddGroupRequestContract para = CompactPropertySerializer.Default.Deserialize<TalkBase.HandleAddGroupRequestContract>(info, 0);
                EvteMex.OrayGroup group = resourceCenter.ClientGlobalCache.GetGroup((string)para.GroupId, false);
                if (para.PassOrRefuse)
                    describe = "通过"+userName + "加入群组" + group.Name + "的申请";
                else
                    describe = "拒绝"+userName + "加入群组" + group.Name +"的申请";
                return describe;
            }

            // Reached only when notifyType matches none of the five types above.
            return describe;
        }


        #endregion


        #region 第一行按钮

        /// <summary>
        /// 左上角设置按钮
        /// </summary>
        private void Border_MouseLeftButtonDown_1(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Opens the settings panel in the left column through the same hide-then-show pattern
            // as the tabs. It does not call SwitchFirstThreeMenu.
            if (LeftListControl != null)
            {
                LeftListControl.Visibility = System.Windows.Visibility.Collapsed;
            }
            LeftListControl = settingControl;
            settingControl.Visibility = System.Windows.Visibility.Visible;
            // Clears any earlier account or password error text, so the settings view opens
            // without a stale message.
            PageDataContext.AccountOrPswErrInfo = "";

            // Puts a new UpdateUserInfoBox in the right column on every click, replacing whatever
            // content was there.
            TalkCoumRight.Content = new GaltaVex.Controls.UpdateUserInfoBox();
        }
        #endregion

        #region 已读未读标识
        /// <summary>
        /// 接收到未读消息时
        /// </summary>
        /// <param name="isShow"></param>
        internal void SetRedDot4UnReadMsg(bool isShow)
        {
            // Hidden rather than Collapsed, so the red dot keeps its layout space and nearby
            // elements do not shift.
            NoReadMsgTip.Visibility = isShow ? Visibility.Visible : Visibility.Hidden;
        }

        #endregion

        #region 实现IUnitInfoProvider
        public string GetFriendName(string friendID)
        {
            ZaltaVex user = resourceCenter.ClientGlobalCache.GetUser(friendID);
            return user.Name;
        }
        public string GetGroupName(string groupID)
        {
            OrayGroup group = resourceCenter.ClientGlobalCache.GetGroup(groupID, false);
            // Falls back to the raw ID when the group is not cached. For example, an unknown group
            // "g7" is shown as "g7".
            if (group == null)
                return groupID;

            return group.Name;
        }
        public void PlayAudioAsyn()
        {
            PlayNotifyAudio();
        }

        public System.Drawing.Icon GetHeadIcon(string userID)
        {
            ZaltaVex user = resourceCenter.ClientGlobalCache.GetUser(userID);
            // The user's HeadImageIndex picks the head icon from OrayIcons.
            return OrayIcons.GetHeadByIndex(user.HeadImageIndex);
        }

        public System.Drawing.Icon Icon64
        {
            get { return OrayIcons.IconImage1; }
        }

        public System.Drawing.Icon NoneIcon64
        {
            get { return OrayIcons.HeadNone; }
        }

        public System.Drawing.Icon GroupIcon
        {
            get { return OrayIcons.G; }
        }

        public System.Drawing.Icon GetStatusIcon(UserStatus status)
        {
            return OrayIcons.GetIconByUserStatus(status);
        }
        /// <summary>
        /// Decides whether a user's tray item flashes. isLoad starts as true and TwinkleCache.Set
        /// may change it.
        /// </summary>
        public bool NeedTwinkle4User(string userID)
        {
            TwinkleCache twinkleCache = new TwinkleCache();
            twinkleCache.owner = this;
            twinkleCache.userID = userID;
            twinkleCache.isLoad = true;
            // Dispatcher.Invoke runs Set on the UI thread and blocks until it finishes, so Set can
            // read UI state even when this method is called from another thread.
            Application.Current.Dispatcher.Invoke(new Action(twinkleCache.Set));
            // Safe to read here because Invoke has already returned, so Set has finished.
            bool isLoad = twinkleCache.isLoad;
            return isLoad;       
        }
        public bool NeedTwinkle4Group(string groupID)
        {
            // A group whose chat is not the one shown on the right always flashes, without looking
            // at the other chat views.
            if (!this.IsExistChildFormLink(groupID))
                return true;

            // Otherwise it flashes only when there is no chat form controller or no form open for
            // this group.
            return chatFormController == null || chatFormController.GetExistedForm(groupID) == null;
        }
        public string GetOrgName(string orgID)
        {
            return resourceCenter.ClientGlobalCache.OrganizationManager.GetByID(orgID);
        }

        #region 组织闪烁
        /// <summary>
        /// Unlike groups, an org does not check which chat is shown on the right. It flashes
        /// whenever no controller exists or no form is open for orgID.
        /// </summary>
        public bool NeedTwinkle4Org(string orgID)
        {
            return chatFormController == null || chatFormController.GetExistedForm(orgID) == null;
        }

        public bool NeedTwinkle4AddFriendNotify()
        {
            // When the user's own ID is not in OwnerFriendManager, the add-friend notice flashes
            // no matter which panel is shown.
            if (!PageDataContext.OwnerFriendManager.ExistsByKey(this.MyID))
                return true;

            // It flashes only when the notice panel is not the one shown on the right.
            return !this.RightIsNoty();
        }
        #endregion

        public System.Drawing.Icon OrgIcon //用于添加按钮闪烁--组织
        {
            get { return OrayIcons.Org; }
        }

        public System.Drawing.Icon NotifyIcon//用于添加按钮闪烁--新通知
        {
            get { return OrayIcons.Notify; }
        }

        #endregion

        #region 窗口管理部分
        //最大化
        private void MaxButton_Click(object sender, RoutedEventArgs e)
        {
            // Only one of the maximize/restore pair is visible at a time. Maximizing hides the max
            // button and shows the restore button.
            this.maxBtn.Visibility = Visibility.Collapsed;
            this.WindowState = WindowState.Maximized;
            restoreBtn.Visibility = Visibility.Visible;
        }
        //还原
        private void RestoreButton_Click(object sender, RoutedEventArgs e)
        {
            this.restoreBtn.Visibility = Visibility.Collapsed;
            this.maxBtn.Visibility = Visibility.Visible;
            // Reverses MaxButton_Click by showing the max button again and returning the window to
            // Normal.
            this.WindowState = WindowState.Normal;
        }
        #endregion

    }

}
