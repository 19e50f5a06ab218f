/*
 * Drives the member context menu of a group chat box and the permission-dependent display around
 * it. A right-click on a member builds the menu on the UI thread. It picks which items show and
 * what their headers read from the caller's role, the target's role and the cached group, then
 * opens the menu and selects that member in the tree. The item handlers later compare those same
 * header texts to pick a server request, so the strings set and the strings tested must stay
 * identical. The shared fields selUser and currentGroup are written by the menu setup and read by
 * the handlers.
 */
using EvteMex;
using GaltaVex.Controller;
using GaltaVex.Models;
using System;
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using TalkBase;
using TalkBase.Client;
using TalkBase.Client.Application;

namespace GaltaVex.Controls
{
    public partial class GroupChatBox : UserControl, IGroupChatForm<ZaltaVex>, IOwnerChatForm
    {
        void Banned_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (!IsCreatorOrAdmin()) return;
                MenuItem item = (MenuItem)sender;
                string btnstatus = item.Header.ToString();
                // The header was chosen by UiSafe_SetComtextMenu for selUser. "群内禁言" sends a ban
                // with an empty string and int.MaxValue, and any other header sends the
                // two-argument call for the same member.
                if (btnstatus == "群内禁言")
                {
                    App.ResourceCenter.ClientOutter.ManegeGroupBanned(currentGroup.ID, selUser.ID, "", int.MaxValue);
                }
                else
                {
                    App.ResourceCenter.ClientOutter.ManegeGroupBanned(currentGroup.ID, selUser.ID);
                }
            }
            catch (Exception ex)
            {
                GlobalResourceManager.GlobalLogForLis.Log(ex, "", ESBasic.Loggers.ErrorLevel.Standard);
            }
        }
        void Grid_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The tree's top-level items are treated as FriendListModel groups, each holding a
                // UserList of members.
                var gbox = (IEnumerable)treeView.Items;
                var unit = (e.Source as FrameworkElement).DataContext as ZaltaVex;
                if (unit == null) return;
                // Offline members get a message box and no menu or tree selection.
                if (unit.UserStatus == UserStatus.OffLine)
                {
                    MessageBox.Show("该用户已离线");
                    return;
                }
                SetComtextMenu(unit);
                // The menu opens when banned, groupManger, report or nickName is visible; with all
                // four hidden nothing opens, but the selection below still runs.
                if ((!(banned.Visibility != System.Windows.Visibility.Visible && groupManger.Visibility != System.Windows.Visibility.Visible && report.Visibility != System.Windows.Visibility.Visible)) || nickName.Visibility == Visibility.Visible)
                    groupMemberOperation.IsOpen = true;
                // The outer loop only confirms that the member belongs to some group. The inner
                // loops then scan every realized container, not just that group's, select the
                // first child whose ID matches, and return at once. Groups without a generated
                // container are skipped.
                foreach (FriendListModel item in gbox)
                {
                    if (item == null) continue;
                    var citem = item.UserList.Find(t => t == unit);
                    if (citem == null) continue;//反选中的选项在此不存在列表关系
                    foreach (var childitem in treeView.Items)
                    {
                        var TreeViewitem = ((DependencyObject)treeView.ItemContainerGenerator.ContainerFromItem(childitem)) as TreeViewItem;
                        if (TreeViewitem == null) continue;
                        foreach (var childitem2 in TreeViewitem.Items)
                        {
                            DependencyObject newitem = TreeViewitem.ItemContainerGenerator.ContainerFromItem(childitem2);
                            var gitem = (newitem is TreeViewItem) ? (newitem as TreeViewItem) : null;
                            if (gitem == null) continue;
                            // A child whose DataContext is not a ZaltaVexPlus makes this cast
                            // throw, which the catch below logs.
                            var FriendsItem = (Models.ZaltaVexPlus)gitem.DataContext;
                            bool isFriends = FriendsItem == null ? false : FriendsItem.ID == unit.ID;
                            if (!isFriends) continue;
                            gitem.IsSelected = true;
                            return;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalResourceManager.GlobalLogForLis.Log(ex, "", ESBasic.Loggers.ErrorLevel.Standard);
            }
        }
        void GroupManger_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {

                if (!IsCreatorOrAdmin()) return;
                MenuItem item = (MenuItem)sender;
                // The header comes from UiSafe_SetComtextMenu: "添加管理" shows only when the target
                // is not yet an admin, so true adds the admin and false removes them.
                bool isAddAdmin = item.Header.ToString() == "添加管理";
                App.ResourceCenter.ClientOutter.ManegeGroupAdmin(currentGroup.ID, selUser.ID, isAddAdmin);
            }
            catch (Exception ex)
            {
                GlobalResourceManager.GlobalLogForLis.Log(ex, "", ESBasic.Loggers.ErrorLevel.Standard);
            }
        }
        void SetComtextMenu(EvteMex.ZaltaVex user)
        {
            // Marshals to the UI thread because the method sets menu visibility and headers.
            GlobalResourceManager.UiSafeInvoker.ActionOnUI<ZaltaVex>(UiSafe_SetComtextMenu, user);
        }
        void UiSafe_SetComtextMenu(EvteMex.ZaltaVex user)
        {
            try
            {
                selUser = user;
                // One menu serves every member; "加好友" (AddFriend_Click) reads the member from
                // the menu's DataContext.
                this.groupMemberOperation.DataContext = user;
                if (selUser == null) return;
                // Reloads the group from the client cache so the role checks below use the current
                // admin list and creator.
                currentGroup = App.ResourceCenter.ClientGlobalCache.GetGroup(currentGroup.ID, false);
                bool canManageUser = false;
                bool isAdmin = currentGroup.GetAdministratorIDList().Contains(UserID);
                bool isShowNickName = false;
                // With AllowMemberBanned on, ordinary members may also ban and blacklist, but
                // nickname and private-chat items still need creator or admin rights.
                if (isCreator || isAdmin || CommonOptions.InitialOptions.AllowMemberBanned)
                {
                    // The creator and admins can never be banned or blacklisted from this menu.
                    if (user.ID != currentGroup.CreatorID && !currentGroup.GetAdministratorIDList().Contains(user.ID))
                    {
                        canManageUser = true;
                    }
                    if (isCreator || isAdmin)
                    {
                        isShowNickName = true;
                    }
                }
                // For example, an admin right-clicking an ordinary member X gets banned and
                // blacklist shown; right-clicking themselves, both stay hidden.
                banned.Visibility = (canManageUser && UserID != user.ID).GetVisibility();
                blacklist.Visibility = (canManageUser && UserID != user.ID).GetVisibility();
                if (banned.Visibility == Visibility.Visible)
                {
                    // The header mirrors X's current state, so one item toggles between ban and
                    // unban.
                    if (groupBannedUserID.Contains(user.ID))
                    {
                        banned.Header = "群内解禁";
                    }
                    else
                    {
                        banned.Header = "群内禁言";
                    }
                    // Blacklist headers are set only inside this branch, and blacklist is visible
                    // exactly when banned is. A return of -1 means X is not on the group's
                    // blacklist.
                    if (groupListBox.IsBlackList4TheGroup(UnitID, user.ID) != -1)
                    {
                        blacklist.Header = "移出黑名单";
                    }
                    else
                    {
                        blacklist.Header = "加入黑名单";
                    }
                }
                // Only the creator may add or remove admins, and never on themselves.
                groupManger.Visibility = (isCreator && UserID != user.ID).GetVisibility();
                if (groupManger.Visibility == Visibility.Visible)
                {
                    if (currentGroup.GetAdministratorIDList().Contains(user.ID))
                    {
                        groupManger.Header = "删除管理";
                    }
                    else
                        groupManger.Header = "添加管理";
                }
                nickName.Visibility = isShowNickName.GetVisibility();
                privateChatMenu.Visibility = isShowNickName.GetVisibility();
                // Report and @-mention apply to any other member, whatever the caller's role.
                report.Visibility = (UserID != user.ID).GetVisibility();
                AtUser.Visibility = (UserID != user.ID).GetVisibility();
            }
            catch (Exception ex)
            {
                GlobalResourceManager.GlobalLogForLis.Log(ex, "", ESBasic.Loggers.ErrorLevel.Standard);
            }
        }
        ZaltaVexPlus GetUserPlus4Member(ZaltaVex oray)
        {
            // Builds the display wrapper for one member, with a role icon and a banned icon.
            Models.ZaltaVexPlus ouser = new Models.ZaltaVexPlus(oray);
            ImageSource bannedSource = ExtenseMethod.GetImageSource(Properties.Resources.BannedIcon, null);
            bool isBanned = false;
            currentGroup = App.ResourceCenter.ClientGlobalCache.GetGroup(currentGroup.ID, false);
            // The group is re-read first, so a member who has just left gets null rather than a
            // stale entry.
            if (!currentGroup.MemberList.Contains(oray.ID))
            {
                return null;
            }
            if (oray.ID == currentGroup.CreatorID)
            {
                ImageSource imgsource = ExtenseMethod.GetImageSource(Properties.Resources.CreatorIcon, null);
                ouser.UserIconCompose = imgsource;
            }
            else if (currentGroup.GetAdministratorIDList().Contains(oray.ID))
            {
                // Admins never show the banned icon even when listed in groupBannedUserID. The
                // creator and ordinary members do show it when listed.
                bannedSource = null;
                ImageSource imgsource = ExtenseMethod.GetImageSource(Properties.Resources.AdministratorIcon, null);
                ouser.UserIconCompose = imgsource;
            }
            else ouser.UserIconCompose = null;
            isBanned = groupBannedUserID.Contains(oray.ID);
            if (isBanned)
            {
                ouser.BannedIconCompose = bannedSource;
            }
            else ouser.BannedIconCompose = null;
            return ouser;
        }

        /// <summary>
        /// 用于特殊属性更新后，包括管理权限的移交和普通用户与管理不同用户间的转换
        /// </summary>
        /// <param name="id"></param>
        internal void UpdateUserPermissions(string id, bool isAddminUpdate = false)
        {
            // The caller may be on any thread; the work is queued through UiSafeInvoker.
            GlobalResourceManager.UiSafeInvoker.ActionOnUI<string, bool>(this.UiSafe_UpdateUserPermissions, id, isAddminUpdate);
        }
        void UiSafe_UpdateUserPermissions(string id, bool isAddminUpdate = false)
        {
            try
            {
                // The inner catch shows and logs the error, and the outer finally restores the
                // hand cursor on every path, including success.
                try
                {
                    this.Cursor = (Cursors.Arrow);
                    var userid = App.ResourceCenter.ClientGlobalCache.GetUser(id);
                    UpdateUser(userid);
                    if (isAddminUpdate)
                    {
                        // An admin change means the group's admin list moved, so the group is
                        // reloaded by UnitID.
                        currentGroup = App.ResourceCenter.ClientGlobalCache.GetGroup(UnitID, false);
                        // Only when the changed user is the current user do their own blacklist
                        // controls and banned label need refreshing.
                        if (id == currentID)
                        {
                            //显示或隐藏自己好友列表中开启禁言按钮
                            App.MainWindow.groupListBox.SetGroupBlackList();
                            //显示或隐藏聊天界面中喇叭按钮
                            chatPanel2.SetGlobalBannedLabel(isGlobalBanned, UnitID);
                        }
                        SetPrivateChatShow();
                        // The push panel is refreshed only while the main window shows this group
                        // with its player visible. It is shown if the current user is in
                        // chatPanel2's admin list.
                        if (App.MainWindow.PageDataContext.DestID == UnitID && App.MainWindow.player.Visibility == System.Windows.Visibility.Visible)
                        {
                            var isauth = chatPanel2.AdminLists.Contains(currentID).GetVisibility();
                            App.MainWindow.SetPushStackPanelVisibility(isauth);
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                    GlobalResourceManager.GlobalLogForLis.Log(ex, "", ESBasic.Loggers.ErrorLevel.Standard);
                }
            }
            finally
            {
                this.Cursor = Cursors.Hand;
            }
        }
        void GlobalBanned_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Cursor = (Cursors.Arrow);
                if (!IsCreatorOrAdmin()) return;
                // The button content, set by UpdateButton_GlobalBanned, names the action this
                // click takes.
                if (!(currentGroup.GetAdministratorIDList().Contains(UserID) || isCreator))
                {
                    MessageBox.Show("您即不是管理也不是群主，无法【禁言全员】");
                    return;
                }
                Button item = (Button)sender;
                string btnstatus = item.Content.ToString();
                if (btnstatus == "禁止该群员发言")
                {
                    App.ResourceCenter.ClientOutter.ContinueBanned(currentGroup.ID);
                }
                else
                {
                    App.ResourceCenter.ClientOutter.StopBanned(currentGroup.ID);
                }
                // Example: content "禁止该群员发言" sends ContinueBanned and passes true, so IsBanWords
                // becomes 1 and the button reads "全员发言". The next click sends StopBanned and flips
                // it back.
                UpdateButton_GlobalBanned(btnstatus == "禁止该群员发言");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                GlobalResourceManager.GlobalLogForLis.Log(ex, "", ESBasic.Loggers.ErrorLevel.Standard);
            }
            finally
            {
                this.Cursor = Cursors.Hand;
            }
        }
        void UpdateButton_GlobalBanned(bool isSetAllGroupBan)
        {
            // Dispatcher.Invoke runs synchronously, so the cache, label, button and saved setting
            // are all updated before the click handler's finally runs.
            App.MainWindow.Dispatcher.Invoke(() =>
            {
                // GlobalBanned is set locally at once so the cached group holds the new state before
                // any server update arrives.
                currentGroup.IsBanWords = isSetAllGroupBan ? 1 : 0;//临时更新再做一次内存数据更新
                chatPanel2.SetGlobalBannedLabel(isSetAllGroupBan, currentGroup.ID);
                this.GlobalBanned.Content = isSetAllGroupBan ? "全员发言" : "禁止该群员发言";
                // The button text is persisted to user settings and saved at once.
                GaltaVex.Properties.Settings.Default.global_baned_btnheader = isSetAllGroupBan ? "全员发言" : "禁止该群员发言";
                GaltaVex.Properties.Settings.Default.Save();
            });
        }
    }
}
