/*
 * Reacts to group notifications for an open group chat control by refreshing its bound data
 * context, header panels and member lists, and by posting system messages into the chat panel.
 * Updates for other groups are ignored. OnGroupChanged sends each change type to one branch. Join
 * and leave events update the @-member list first, then call DoJoinGroup or DoQuitGroup, which
 * both end by reloading the group from the client cache and rebuilding PageDataContext. The
 * methods share currentGroup, PageDataContext, groupBannedUserID and isBanned, reading and
 * replacing them as events arrive.
 */
using EvteMex;
using GaltaVex.Controller;
using GaltaVex.Models;
using GaltaVex.Views;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using TalkBase;
using TalkBase.Client.Application;

namespace GaltaVex.Controls
{
    public partial class GroupChatBox : UserControl, GaltaVex.Controller.IGroupChatForm<ZaltaVex>, GaltaVex.Controller.IChatForm<ZaltaVex>, TalkBase.Client.Application.IOwnerChatForm, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GroupInfoChanged(EvteMex.OrayGroup group)
        {
            // Notifications are matched by ID only, so an incoming object with the same ID
            // replaces the held group even though it is a different instance.
            if (group.ID != currentGroup.ID)
            {
                return;
            }

            currentGroup = group;
            // A new wrapper is built on each change, and its announcement is filled through
            // ModifyGroupAnnounce so a null or empty announcement is bound as placeholder text.
            OrayGroupPlus cydebexGroupPlus = new OrayGroupPlus(currentGroup);
            cydebexGroupPlus.Announce = this.ModifyGroupAnnounce(cydebexGroupPlus);
            this.DataContext = cydebexGroupPlus;
            this.PageDataContext = cydebexGroupPlus;
            this.name4Panel.Text = currentGroup.Name;

            // The creator name and short ID are set only when the creator is found in the client
            // cache; otherwise both panels keep their previous text.
            IUnit unit = App.ResourceCenter.ClientGlobalCache.GetUnit(currentGroup.CreatorID);
            if (unit != null)
            {
                // Takes the last six characters of the group ID, or the whole ID if it is shorter:
                // "1234567890" gives "567890", while "12345" stays "12345".
                string name = (currentGroup.ID.Length < 6) ? currentGroup.ID : currentGroup.ID.Substring(currentGroup.ID.Length - 6);
                this.createrName4Panel.Text = unit.Name;
                this.groupIDPanel.Text = name;
            }

            // The raw announcement is assigned first and is overwritten with the placeholder below
            // when it is null or empty.
            this.accounce4Panel.Text = currentGroup.Announce;
            this.UpdateTopAndDonDisturb();
            this.SetPrivateChatShow();

            if (string.IsNullOrEmpty(currentGroup.Announce))
            {
                this.accounce4Panel.Text = "暂无群公告";
            }

            // The operation text changes only for the creator; for other members this method
            // leaves whatever was set earlier.
            if (currentGroup.CreatorID == App.ResourceCenter.CurrentUserID)
            {
                this.groupOperation.Text = "解散群";
            }

            // Passes the same group to the main window's group list so its entry matches this
            // control.
            App.MainWindow.groupListBox.OnGroupInfoChanged(group);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void UpdateTopAndDonDisturb()
        {
            // Both toggles mirror the main window's lists, keyed by group ID, and are re-read
            // after each group info refresh.
            TopChat.IsChecked = App.MainWindow.TopChatList.Contains(currentGroup.ID);
            Disturb.IsChecked = App.MainWindow.DontDisTurbList.Contains(currentGroup.ID);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string ModifyGroupAnnounce(OrayGroupPlus cydebexGroup)
        {
            string text;
            if (string.IsNullOrEmpty(cydebexGroup.Announce))
            {
                text = "暂无群公告";
            }
            else
            {
                text = cydebexGroup.Announce;
            }
            return text;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void HandleBePulledIntoGroupNotify(string operatorUserID)
        {
            // Actions by the current user produce no system message here.
            if (operatorUserID == App.ResourceCenter.CurrentUserID)
            {
                return;
            }

            // Builds the message from the operator's cached name and the group's display name,
            // then appends it as a system message.
            ZaltaVex zaltaVex = App.ResourceCenter.ClientGlobalCache.GetUser(operatorUserID);
            string operatePortrait = zaltaVex.Name + " 拉了" + currentGroup.DisplayName + "群";
            this.chatPanel2.AppendSysMessage(operatePortrait);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnGroupChanged(GroupChangedType type, string operatorID, string userID)
        {
            // Each handled type has its own branch that ends the method; types not matched by any
            // branch do nothing.
            if (type == GroupChangedType.MemberInfoChanged)
            {
                // A member info change without a user ID does nothing; otherwise the cached user
                // is passed to FriendInfoChanged.
                if (!string.IsNullOrEmpty(userID))
                {
                    ZaltaVex zaltaVex = App.ResourceCenter.ClientGlobalCache.GetUser(userID);
                    this.FriendInfoChanged(zaltaVex);
                }
                return;
            }

            // Pulled-in and removed events pass active = true, so the message uses the member's
            // display name; SomeoneJoin, SomeoneQuit and MemberDeleted pass false and use the
            // member's group nickname.
            if (type == GroupChangedType.SomeoneBePulledIn)
            {
                // The @-member list is updated before DoJoinGroup, which also adds the user to the
                // control's own member list through AddUser.
                UpdateAtMemberList(userID, true);
                this.DoJoinGroup(operatorID, userID, true);
                return;
            }

            if (type == GroupChangedType.SomeoneBeRemoved)
            {
                UpdateAtMemberList(userID, false);
                DoQuitGroup(operatorID, userID, true);
                return;
            }

            if (type == GroupChangedType.GroupInfoChanged)
            {
                // Reloads the group from the cache by its current ID, so GroupInfoChanged works
                // from cached data rather than from the event arguments.
                this.currentGroup = App.ResourceCenter.ClientGlobalCache.GetGroup(currentGroup.ID, false);
                this.GroupInfoChanged(currentGroup);
                return;
            }

            // On self-removal, the control is hidden, the group leaves the group and recent lists,
            // the form is closed through the controller, and any open file-share window is closed.
            if (type == GroupChangedType.MyselfBeRemoved)
            {
                MessageBox.Show(string.Concat("已被移出群", currentGroup.DisplayName, "已被移出群"));
                this.Visibility = Visibility.Collapsed;
                App.MainWindow.groupListBox.RemoveGroup(currentGroup.ID);
                App.MainWindow.recentListBox.RemoveUnit(currentGroup.ID);
                MainWindow.ChatFormController.CloseForm(UnitID);
                if (groupFileShare != null)
                {
                    groupFileShare.Close();
                }
                return;
            }

            if (type == GroupChangedType.GroupDeleted)
            {
                // The notice is skipped when the current user deleted the group; the control is
                // hidden either way, but list entries are not removed as in the self-removal
                // branch.
                if (operatorID != App.ResourceCenter.CurrentUserID)
                {
                    MessageBox.Show(string.Concat(currentGroup.DisplayName, "已被解散"));
                }
                this.Visibility = Visibility.Collapsed;
                return;
            }

            if (type == GroupChangedType.SomeoneQuit)
            {
                UpdateAtMemberList(userID, false);
                this.DoQuitGroup(operatorID, userID, false);
                return;
            }

            if (type == GroupChangedType.MemberDeleted)
            {
                UpdateAtMemberList(userID, false);
                this.DoQuitGroup(operatorID, userID, false);
                return;
            }

            if (type == GroupChangedType.SomeoneJoin)
            {
                UpdateAtMemberList(userID, true);
                this.DoJoinGroup(operatorID, userID, false);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateAtMemberList(string userID, bool add = true)
        {
            // Adding looks the user up in the cache and wraps it for the panel; removing needs
            // only the ID.
            if (add)
            {
                ZaltaVex zaltaVex = App.ResourceCenter.ClientGlobalCache.GetUser(userID);
                this.chatPanel2.groupChatUserListPanel.AddUser(new ZaltaVexPlus(zaltaVex));
            }
            else
            {
                this.chatPanel2.groupChatUserListPanel.DeleteUser(userID);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DoJoinGroup(string operatorID, string userID, bool active)
        {
            ZaltaVex zaltaVex = App.ResourceCenter.ClientGlobalCache.GetUser(operatorID);
            ZaltaVex zaltaVex2 = App.ResourceCenter.ClientGlobalCache.GetUser(userID);
            // The operator is shown as "你" when it is the current user, and by cached name
            // otherwise.
            string operatorName = (zaltaVex.ID == App.ResourceCenter.CurrentUserID) ? "你" : zaltaVex.Name;
            AddUser(GetUserPlus4Member(zaltaVex2), true);
            string memberName = App.MainWindow.groupListBox.GetNickName(UnitID, userID);
            // An active join formats the member's display name into the pulled-in wording; a
            // passive join formats the group nickname and the operator name.
            string text2 = active ? string.Format("将\"{0}\"加入了群", zaltaVex2.DisplayName) : string.Format("\"{0}\"已加入\"{1}\"", memberName, operatorName);
            this.chatPanel2.AppendSysMessage(text2);

            // Reloads the group by the page context's ID and rebuilds the page context with a
            // placeholder-filled announcement, so bound values reflect the membership change.
            this.currentGroup = App.ResourceCenter.ClientGlobalCache.GetGroup(PageDataContext.ID, false);
            this.PageDataContext = new OrayGroupPlus(currentGroup);
            this.PageDataContext.Announce = this.ModifyGroupAnnounce(PageDataContext);
            this.DataContext = PageDataContext;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DoQuitGroup(string operatorID, string userID, bool active)
        {
            ZaltaVex zaltaVex = App.ResourceCenter.ClientGlobalCache.GetUser(operatorID);
            ZaltaVex zaltaVex2 = App.ResourceCenter.ClientGlobalCache.GetUser(userID);
            string memberName = App.MainWindow.groupListBox.GetNickName(UnitID, userID);
            string operatorName = (zaltaVex.ID == App.ResourceCenter.CurrentUserID) ? "你" : zaltaVex.Name;
            // The member is removed from the control's list, the held group object and the
            // banned-user list; currentGroup is then replaced by the reload below.
            this.DeleteUser(userID);
            this.currentGroup.RemoveMember(userID);
            this.groupBannedUserID.Remove(userID);

            string text = active ? string.Format("\"{0}\"已被移出", zaltaVex2.DisplayName) : string.Format("\"{0}\"【已退出】", memberName, operatorName);
            this.chatPanel2.AppendSysMessage(text);

            this.currentGroup = App.ResourceCenter.ClientGlobalCache.GetGroup(PageDataContext.ID, false);
            this.PageDataContext = new OrayGroupPlus(currentGroup);
            this.PageDataContext.Announce = this.ModifyGroupAnnounce(PageDataContext);
            this.DataContext = PageDataContext;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void HandleGroupChatMessage(string broadcasterID, ChatMessageRecord record, string tag)
        {
            // Passes the record directly to the chat panel, which handles its display.
            this.chatPanel2.HandleChatMessage(record, false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void HandleGroupFileUploadedNotify(string sourceUserID, string groupID, string fileName)
        {
            // Appends a system message built from the uploader's cached display name and the file
            // name.
            this.chatPanel2.AppendSysMessage(App.ResourceCenter.ClientGlobalCache.GetUserDisplayName(sourceUserID) + " 上传了文件： " + fileName);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void HandleGroupBanNotify(string operatorID, string userID, double minutes)
        {
            // isBanned changes only when the banned ID equals currentID. Every banned ID is
            // recorded once, because Contains is checked before Add.
            if (userID == currentID)
            {
                this.isBanned = true;
            }

            if (!this.groupBannedUserID.Contains(userID))
            {
                this.groupBannedUserID.Add(userID);
            }

            // Permissions are refreshed after the list changes, so UpdateUserPermissions sees the
            // new ban state.
            this.UpdateUserPermissions(userID, false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void HandleRemoveGroupBanNotify(string userID)
        {
            if (userID == currentID)
            {
                this.isBanned = false;
            }

            // Drops the ID from the banned list, then refreshes permissions the same way the ban
            // handler does.
            this.groupBannedUserID.Remove(userID);
            this.UpdateUserPermissions(userID, false);
        }
    }
}
