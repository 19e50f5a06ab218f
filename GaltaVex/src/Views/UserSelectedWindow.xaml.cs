/*
 * Lets the user pick people for a group. Candidates appear in a left list (baseUserListBox),
 * either friends or the group's members, and chosen users sit in a right list held by
 * UserSelectedViewModel, with UserIDSelected exposing their IDs. A caller sets IsCreateMember and
 * the internal fields, then calls Initialize or Initialize4InGroup; because OK and Cancel set
 * DialogResult, the window must be shown with ShowDialog. Double-tapping a left entry adds it to
 * the chosen list, the remove button sends it back, and typing re-filters the lists. A right-click
 * menu on a chosen user bans or promotes them, either through ClientOutter or, in create-group
 * mode, by recording the change in adminList and groupbansList.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using EvteMex;
using GaltaVex.Controls;
using GaltaVex.Models;
using GaltaVex.ViewModels;
using TalkBase;
using TalkBase.Client;

namespace GaltaVex.Views
{
    /// <summary>
    /// UserSelectedWindow.xaml 的交互逻辑
    /// </summary>
    public partial class UserSelectedWindow : Window
    {
        /// <summary>
        /// Assigned from App.ResourceCenter by both public Initialize methods, so it is null until
        /// one of them has run.
        /// </summary>
        private ResourceCenter<ZaltaVex, OrayGroup, OrayOrganization> resourceCenter;

        /// <summary>
        /// The group being edited. SetItemHead replaces it with a fresh copy from the global cache
        /// before reading admins.
        /// </summary>
        private OrayGroup currentGroup;
        private UserSelectedViewModel userSelectedViewModel;
        /// <summary>
        /// When true, RemoveUserSelectedItem_Click enforces the creator and permission checks. Only
        /// the constructor sets it.
        /// </summary>
        private bool restrictDelete;

        public string UserID
        { get { return App.ResourceCenter.CurrentUserID; } }
        /// <summary>
        /// True when the current user is the group's creator. It allows deleting existing members
        /// and is the only case that shows the admin menu item.
        /// </summary>
        private bool isCreator;
        private bool isCreateMember;
        /// <summary>
        /// Write-only. It must be set before Initialize, which uses it to decide whether the
        /// whiteboard option is visible. It also gates the right-click menu and the delete checks.
        /// </summary>
        internal bool IsCreateMember
        {
            set { this.isCreateMember = value; }
        }
        /// <summary>
        /// The user the right-click menu acts on, set by UiSafe_SetComtextMenu and read by the ban
        /// and admin handlers.
        /// </summary>
        private ZaltaVex selUser;
        /// <summary>
        /// Read by SetItemHead whenever createGroup is false, so it must be assigned before the
        /// right-click menu is used outside create-group mode.
        /// </summary>
        internal List<string> groupBannedUserID = null; ////获取群被禁言用户
        /// <summary>
        /// When true, ban and admin changes only edit adminList and groupbansList, and nothing is
        /// sent to the server.
        /// </summary>
        internal bool createGroup = false;  //创建群
        internal List<string> adminList = null;   //管理员列表
        internal List<string> groupbansList = null;   //禁言用户列表
        /// <summary>
        /// Set only by Initialize4InGroup. It makes DoSearch filter ZaltaVexList locally instead of
        /// searching friends.
        /// </summary>
        private bool IsInGroup;

        /// <summary>
        /// Group members shown on the left in in-group mode. It is filled by Initialize4InGroup and
        /// is the source DoSearch filters.
        /// </summary>
        private List<ZaltaVex> ZaltaVexList = null;

        /// <summary>
        /// Builds a new list on each access, in the chosen list's current order. Newest additions
        /// come first because items are inserted at index 0.
        /// </summary>
        public List<string> UserIDSelected
        {
            get
            {
                var uids = new List<string>();
                foreach (var user in this.userSelectedViewModel.UserSelectedModels)
                {
                    uids.Add(user.ID);
                }
                return uids;
            }
        }

        #region 构造

        public UserSelectedWindow()
        {
            // These fields are set before InitializeComponent so they exist before any XAML-raised
            // event can reach the handlers.
            ZaltaVexList = new List<ZaltaVex>();
            this.restrictDelete = true;
            this.userSelectedViewModel = new UserSelectedViewModel();
            this.IsInGroup = false;

            // InitializeComponent must run first: Initialize reads the Width and Height set in
            // XAML, and the subscription below needs baseUserListBox to exist.
            this.InitializeComponent();
            this.Initialize();

            this.baseUserListBox.User_DoubleTapped += this.BaseUserListBox_User_DoubleTapped;
            this.adminList = new List<string>();
            this.groupbansList = new List<string>();
        }

        /// <summary>
        /// 初始化界面大小并自动在屏幕居中
        /// </summary>
        private void Initialize()
        {
            #region 在屏幕居中显示

            // The window is centred in the work area. For example, with a work area Right of 1920
            // and a Width of 600, Left = (1920 - 600) / 2 = 660.
            Rect showArea = SystemParameters.WorkArea; //获取工作区大小
            this.Left = (showArea.Right - this.Width) / 2;
            this.Top = (showArea.Bottom - this.Height) / 2;

            #endregion
        }

        #endregion

        #region 事件处理

        /// <summary>
        /// 列表更新选中项事件
        /// </summary>
        private void BaseUserListBox_User_DoubleTapped(ZaltaVexPlus zaltaVexPlus)
        {
            // Passing true rebinds the view so the selected count updates right away.
            this.AddUserSelectedItem(zaltaVexPlus, true);
        }

        /// <summary>
        /// 点击OK关闭窗口
        /// </summary>
        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            // OK does nothing until at least one user is chosen, so the dialog can only return
            // true with a non-empty selection.
            if (this.UserIDSelected.Count < 1)
            {
                return;
            }

            this.DialogResult = true;
            this.Close();
        }
        /// <summary>
        /// 点击取消关闭窗口
        /// </summary>
        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
        private void txb_input_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Each keystroke runs a cache search. Enter with a non-empty box can run a global
            // search instead (see txb_input_KeyDown).
            this.DoSearch();
        }

        /// <summary>
        /// 搜索用户
        /// </summary>
        /// <param name="isSearchCache">默认缓存搜索，回车键为全局搜索</param>
        private void DoSearch(bool isSearchCache = true)
        {
            var search = this.txb_input.Text.Trim();
            bool containsSearch = search.Length > 0;
            // In in-group mode only ZaltaVexList is searched. Otherwise the main window's friend
            // list supplies results, or the friend view for currentGroup when the box is empty.
            if (IsInGroup)
            {   //在群里只搜索群成员
                if (containsSearch)
                {   //包含搜索项
                    // The match is a substring test on display name, ID or name, using
                    // string.Contains, which is case-sensitive and ordinal.
                    var userSearchList = this.ZaltaVexList.Where(p => p.DisplayName.Contains(search) || p.ID.Contains(search) || p.Name.Contains(search)).ToList();
                    this.baseUserListBox.Initialize(Demo.Resources.Language.strNowSearchListBox, userSearchList, isCreateMember);
                }
                else
                {
                    this.baseUserListBox.Initialize(Demo.Resources.Language.GetLanguage(Demo.Resources.LanguageTags.strUserMember), this.ZaltaVexList, isCreateMember);
                }
            }
            else if (containsSearch)
            {
                // isSearchCache comes from the caller, and only the Enter key passes false.
                this.baseUserListBox.Initialize(Demo.Resources.Language.strNowSearchListBox, App.MainWindow.friendListBox.GetAllUser4Filter(search, isSearchCache), true);
            }
            else
            {
                this.baseUserListBox.Initialize4Friend(this.currentGroup);
            }

            // Chosen users whose ID or name contains the search text are taken out and reinserted
            // at the front. An empty search text matches any ID, because Contains("") is true.
            var seletedList = this.userSelectedViewModel.UserSelectedModels;
            var matchedList = new List<UserSelectedModel>();
            for (int i = 0; i < seletedList.Count; i++)
            {
                UserSelectedModel item = seletedList[i];
                if (item.ID.Contains(search) || item.Name.Contains(search))
                {   //匹配项移到最前面
                    matchedList.Add(item);
                    seletedList.Remove(item);
                }
            }

            foreach (var item in matchedList)
            {
                // Inserting each item at index 0 leaves the matched items in the reverse of the
                // order they were found.
                userSelectedViewModel.UserSelectedModels.Insert(0, item);
            }
            // Rebinding refreshes the selected-count text after the list has been reordered.
            this.BindUserSelectedSource();
        }

        #endregion

        #region 窗口控制

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="orayGroup"></param>
        /// <param name="IsShowMemberList"></param>
        public void Initialize(OrayGroup orayGroup, bool IsShowMemberList)
        {
            this.resourceCenter = App.ResourceCenter;
            // Both initializers recompute creator status from the group. This must happen before
            // any delete or menu check reads isCreator.
            this.isCreator = orayGroup.CreatorID == this.resourceCenter.CurrentUserID;
            this.currentGroup = orayGroup;
            this.baseUserListBox.Initialize4Friend(this.currentGroup);
            // The chosen list is replaced with an empty collection, so calling Initialize again
            // starts the selection over.
            this.userSelectedViewModel.UserSelectedModels = new ObservableObject<UserSelectedModel>();
            // When asked, existing members are pre-selected, skipping the current user and any
            // member for which IsShowStopingUser returns false.
            if (IsShowMemberList)
            {
                foreach (string memberId in orayGroup.MemberList)
                {
                    //自己不显示
                    if (memberId == this.resourceCenter.CurrentUserID)
                    {
                        continue;
                    }
                    if (!App.MainWindow.friendListBox.IsShowStopingUser(memberId))
                    {
                        continue;
                    }
                    ZaltaVex zaltaVex = this.resourceCenter.ClientGlobalCache.GetUser(memberId);
                    // A member missing from the cache yields null, which AddUserSelectedItem
                    // ignores. Passing false defers the rebind until the single
                    // BindUserSelectedSource call after the loop.
                    this.AddUserSelectedItem(zaltaVex, false);
                }
            }
            BindUserSelectedSource();
            // Hidden when isCreateMember is true, so IsCreateMember must already be set.
            this.isOpenWhiteBoard.Visibility = (!isCreateMember).GetVisibility();
        }

        private void BindUserSelectedSource()
        {
            // Resetting DataContext to the same view model is how the chosen list is rebound after
            // changes, and the count label is refreshed with it.
            this.DataContext = userSelectedViewModel;
            this.SetMemberCount();
        }

        /// <summary>
        /// 初始化从群打开的对话框
        /// </summary>
        public void Initialize4InGroup(OrayGroup orayGroup, List<string> filterUserIDs = null)
        {
            // Unlike Initialize, this starts with an empty chosen list and puts the group's
            // members on the left, which DoSearch then filters locally.
            this.IsInGroup = true;
            this.resourceCenter = App.ResourceCenter;
            this.isCreator = orayGroup.CreatorID == this.resourceCenter.CurrentUserID;
            this.currentGroup = orayGroup;
            this.userSelectedViewModel.UserSelectedModels = new ObservableObject<UserSelectedModel>(); ;
            BindUserSelectedSource();
            if (filterUserIDs == null)
            {
                filterUserIDs = new List<string>();
            }
            else { isOpenWhiteBoard.Visibility = Visibility.Collapsed; }
            if (orayGroup != null)
            {
                foreach (string memberId in orayGroup.MemberList)
                {
                    //追加过滤
                    if (memberId == this.resourceCenter.CurrentUserID || filterUserIDs.Contains(memberId))
                    {
                        continue;
                    }
                    if (!App.MainWindow.friendListBox.IsShowStopingUser(memberId))
                    {
                        continue;
                    }
                    var zaltaVex = this.resourceCenter.ClientGlobalCache.GetUser(memberId);
                    if (zaltaVex != null)
                    {
                        // Members are appended to ZaltaVexList without clearing it first, and only
                        // users found in the cache are added.
                        this.ZaltaVexList.Add(zaltaVex);
                    }
                }
                this.baseUserListBox.Initialize(Demo.Resources.Language.GetLanguage(Demo.Resources.LanguageTags.strUserMember), ZaltaVexList, true);
            }
        }

        #endregion

        #region 已选择用户记录逻辑

        /// <summary>
        /// 设置已选数量
        /// </summary>
        private void SetMemberCount()
        {
            // strListBoxSelectCount is a format string whose {0} receives the number of chosen
            // users.
            tb_selectedCount.Text = string.Format(Demo.Resources.Language.strListBoxSelectCount, userSelectedViewModel.UserSelectedModels.Count);
        }
        /// <summary>
        /// 移除已选择的用户
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RemoveUserSelectedItem_Click(object sender, RoutedEventArgs e)
        {
            // The clicked element's DataContext is the chosen-list row. A click whose source has
            // no such model returns early.
            UserSelectedModel userSelectedModel = (e.Source as FrameworkElement).DataContext as UserSelectedModel;
            List<string> adminIDList = this.currentGroup.GetAdministratorIDList();
            if (userSelectedModel == null)
            {
                return;
            }
            if (this.restrictDelete)
            {
                // Refuses removal when all of these hold: members are being edited, the current
                // user is neither creator nor admin, and the target is already a group member.
                // Newly added non-members can always be removed.
                if (!this.isCreator && this.currentGroup.MemberList.Contains(userSelectedModel.ID) && !adminIDList.Contains(App.MainWindow.MyID) && this.isCreateMember)
                {   //非创建者、非管理员不能删除已有群成员
                    CommonHelper.ShowToolTip(Demo.Resources.Language.strNotPowerDeleteUser);
                    return;
                }
                // In member-editing mode the creator can never be removed, even by the creator.
                if (userSelectedModel.ID == this.currentGroup.CreatorID && this.isCreateMember)
                {   //不能删除创建者
                    CommonHelper.ShowToolTip(Demo.Resources.Language.strDelCreateGroup);
                    return;
                }
            }
            // The user is returned to the left list only if it was actually in the chosen list.
            var removeResult = this.userSelectedViewModel.UserSelectedModels.Remove(userSelectedModel);
            if (removeResult)
            {
                this.BindUserSelectedSource();
                this.baseUserListBox.AddUser4DeleteLeftBox(userSelectedModel.ID);
            }
        }

        /// <summary>
        /// 添加到已选择列表
        /// </summary>
        private void AddUserSelectedItem(ZaltaVex zaltaVex, bool needRefresh)
        {
            if (zaltaVex == null)
            {
                return;
            }

            // Entries are unique by ID, so double-tapping the same user twice adds it once.
            if (userSelectedViewModel.UserSelectedModels.Contains(x => x.ID == zaltaVex.ID))
            {
                return;
            }

            // New entries go to the front, so the newest choice is shown first.
            userSelectedViewModel.UserSelectedModels.Insert(0, new UserSelectedModel(zaltaVex.ID, zaltaVex.DisplayName, GlobalResourceManager.ara(zaltaVex)));

            // Bulk callers pass false and bind once at the end to avoid refreshing on every item.
            if (needRefresh)
            {
                this.BindUserSelectedSource();
            }
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

        }

        private void Grid_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            // DragMove lets the user move the window by dragging this area with the left button
            // held down.
            this.DragMove();
        }

        private void Button_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Closes without setting DialogResult.
            this.Close();
        }

        private void txb_input_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter runs a non-cache search only when organisations are disabled and the box has
            // text. Otherwise the cached result from TextChanged stays.
            if (e.Key == Key.Return && !App.IsOrgEnable && txb_input.Text.Length > 0)
            {
                DoSearch(false);//执行一次全局搜索
            }
        }

        /// <summary>
        /// Does nothing while offline. Exceptions are logged rather than thrown to the UI.
        /// </summary>
        private void Banned_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        { //禁言
            try
            {
                bool withoutGroup = !App.WhetherOnline();
                if (withoutGroup)
                {   //脱机状态
                    return;
                }
                MenuItem sel = (MenuItem)sender;
                string header = sel.Header.ToString();
                // SetItemHead labels the item strNoTalkY when the user is not yet banned, so a
                // match means ban and anything else means lift the ban.
                bool containsExists = header == Demo.Resources.Language.strNoTalkY;
                if (createGroup)
                {
                    if (containsExists)
                    {
                        groupbansList.Add(selUser.ID);
                    }
                    else
                    {
                        groupbansList.Remove(selUser.ID);
                    }
                }
                else
                {
                    if (containsExists)
                    {
                        // The ban uses the group and the user stored in selUser, an empty string,
                        // and int.MaxValue as the last argument.
                        App.ResourceCenter.ClientOutter.SetGroupBan4User(this.currentGroup.ID, this.selUser.ID, string.Empty, int.MaxValue);
                    }
                    else
                    {
                        App.ResourceCenter.ClientOutter.RemoveGroupBan4User(this.currentGroup.ID, this.selUser.ID);
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalResourceManager.Logger.Log(ex, "UserSelectedWindow.Banned_PreviewMouseDown", ESBasic.Loggers.ErrorLevel.Standard);
            }
        }

        private void GroupManger_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        { //群管理
            try
            {
                bool withoutGroup = !App.WhetherOnline();
                if (withoutGroup)
                {   //脱机状态
                    return;
                }
                MenuItem sel = (MenuItem)sender;
                string header = sel.Header.ToString();
                // SetItemHead shows strIsGroupManager only for non-admins, so a match means grant
                // admin rights and anything else means revoke them.
                bool containsISgmanager = header == Demo.Resources.Language.strIsGroupManager;
                if (createGroup)
                {
                    if (containsISgmanager)
                    {
                        adminList.Add(selUser.ID);
                    }
                    else
                    {
                        adminList.Remove(selUser.ID);
                    }
                    // In create-group mode the change stays local, and the server call below is
                    // skipped.
                    return;
                }
                // The flag chooses between granting and revoking admin rights for selUser in the
                // current group.
                App.ResourceCenter.ClientOutter.SetGroupAdmin(currentGroup.ID, selUser.ID, containsISgmanager);
            }
            catch (Exception ex)
            {
                GlobalResourceManager.Logger.Log(ex, "UserSelectedWindow.GroupManger_PreviewMouseDown", ESBasic.Loggers.ErrorLevel.Standard);
            }
        }

        private void GroupMemberOperation_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {//已选的右击菜单事件
            IEnumerable lists = listBox.ItemsSource;
            UserSelectedModel selectedUser = (e.Source as FrameworkElement).DataContext as UserSelectedModel;
            // The menu is offered only when members are being edited. Users marked StopUsing get a
            // tooltip instead.
            if (!this.isCreateMember || selectedUser == null)
            {
                return;
            }

            ZaltaVex user = App.ResourceCenter.ClientGlobalCache.GetUser(selectedUser.ID);
            if (user == null)
            {
                return;
            }

            if (user.UserState == UserState.StopUsing)
            {
                CommonHelper.ShowToolTip(Demo.Resources.Language.strUserStopUse);
                return;
            }

            // Sets selUser and the menu item labels and visibility before deciding whether to open
            // the menu.
            this.SetComtextMenu(user);
            // The menu opens only if at least one of its items is visible. For example, when a
            // non-creator right-clicks an admin, both items are collapsed and nothing opens.
            if (this.banned.Visibility == Visibility.Visible || this.groupManger.Visibility == Visibility.Visible)
            {
                this.groupMemberOperation.IsOpen = true;
            }

            // The tree is searched two levels deep for the row bound to the same user, and that
            // row is selected. ContainerFromItem returns null for rows whose containers have not
            // been created, so those rows are skipped.
            foreach (var item in lists)
            {
                if (item == null)
                {
                    continue;
                }

                foreach (var itemlist in this.listBox.Items)
                {
                    TreeViewItem container = this.listBox.ItemContainerGenerator.ContainerFromItem(itemlist) as TreeViewItem;
                    if (container == null)
                    {
                        continue;
                    }

                    foreach (var item2 in container.Items)
                    {
                        TreeViewItem childContainer = container.ItemContainerGenerator.ContainerFromItem(item2) as TreeViewItem;
                        if (childContainer == null)
                        {
                            continue;
                        }

                        ZaltaVexPlus userPlus = (ZaltaVexPlus)childContainer.DataContext;
                        if (userPlus != null && userPlus.ID == user.ID)
                        {
                            childContainer.IsSelected = true;
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 已选的右击菜单事件
        /// </summary>
        private void SetComtextMenu(ZaltaVex user)
        {
            // The menu update is sent to the UI thread through UiSafeInvoker.
            GlobalResourceManager.UiSafeInvoker.ActionOnUI<ZaltaVex>(UiSafe_SetComtextMenu, user);
        }

        private void UiSafe_SetComtextMenu(ZaltaVex user)
        {
            try
            {
                // selUser is stored before the null check, so a null user also clears the previous
                // target.
                this.selUser = user;

                if (selUser == null)
                {
                    return;
                }

                this.SetItemHead(this.selUser.ID);
            }
            catch (Exception ex)
            {
                // Errors are logged under the right-click handler's name.
                GlobalResourceManager.Logger.Log(ex, "UserSelectedWindow.GroupMemberOperation_MouseRightButtonUp", ESBasic.Loggers.ErrorLevel.Standard);
            }
        }

        private void SetItemHead(string destID)
        {
            this.banned.Visibility = Visibility.Visible;
            // Only the creator sees the admin item, and never for their own entry.
            this.groupManger.Visibility = (isCreator && UserID != destID).GetVisibility();
            //确保数据是最新的
            this.currentGroup = App.ResourceCenter.ClientGlobalCache.GetGroup(this.currentGroup.ID, false);
            // Admins and the creator cannot be banned, so the ban item is hidden for them.
            if (this.currentGroup.GetAdministratorIDList().Contains(destID) || this.currentGroup.CreatorID == destID)
            {   //管理员和创建者不能被禁言
                this.banned.Visibility = Visibility.Collapsed;
            }

            string strGroupMan;
            // In create-group mode the labels come from the local lists. Otherwise they come from
            // groupBannedUserID and the group's admin list.
            if (this.createGroup)
            {
                if (this.groupbansList.Contains(destID))
                {
                    this.banned.Header = Demo.Resources.Language.strCanTalk;
                }
                else
                {
                    this.banned.Header = Demo.Resources.Language.strNoTalkY;
                }
                if (this.adminList.Contains(destID))
                {
                    strGroupMan = Demo.Resources.Language.strIsNotGroupManager;
                }
                else
                {
                    strGroupMan = Demo.Resources.Language.strIsGroupManager;
                }
            }
            else
            {
                if (this.groupBannedUserID.Contains(destID))
                {
                    this.banned.Header = Demo.Resources.Language.strCanTalk;
                }
                else
                {
                    this.banned.Header = Demo.Resources.Language.strNoTalkY;
                }
                if (this.currentGroup.GetAdministratorIDList().Contains(destID))
                {
                    strGroupMan = Demo.Resources.Language.strIsNotGroupManager;
                }
                else
                {
                    strGroupMan = Demo.Resources.Language.strIsGroupManager;
                }
            }
            // The header text is what GroupManger_PreviewMouseDown compares to decide whether to
            // grant or revoke.
            this.groupManger.Header = strGroupMan;
        }

        #endregion
    }
}
