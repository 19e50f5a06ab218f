/*
 * Handles group-level notifications and runs the group actions for a group chat panel. Ban and
 * unban notices update the ban button, the isGlobalBanned flag, the panel label and a system
 * message together. Friend, profile and comment-name changes refresh a user entry through
 * UpdateUser, or group details through GroupInfoChanged. ShowControl puts the panel into the main
 * window's right-hand area and makes the group the current chat. Button handlers leave or delete
 * the group, edit its members, start a group video by inviting the selected members and opening a
 * video window, and send a chosen file or folder, passing image files to the image sender.
 */
#region Using directives

using LibVLCSharp.Shared;
using OMCS.Passive;
using EvteMex;
using GaltaVex.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using ESBasic;
using ESBasic.Helpers;
using ESBasic.Loggers;
using ESPlus.FileTransceiver;
using TalkBase;
using System.Runtime.InteropServices;
using GaltaVex.Controller;
using ESFramework;
using EvteMex.Core;
using System.Timers;
using System.Windows.Threading;
using ESPlus.Application;
using System.Security.Cryptography;
using TalkBase.Client.Application;
using System.Drawing.Imaging;
using System.Text.RegularExpressions;
using System.Windows.Documents;
using System.Runtime.CompilerServices;
using System.IO.Compression;
using LibVLCSharp.WPF;
using System.Dynamic;
#endregion

namespace GaltaVex.Controls
{
    public partial class GroupChatBox : UserControl, IGroupChatForm<ZaltaVex>, IChatForm<ZaltaVex>, IOwnerChatForm
    {
        #region Methods

        #region IGroupChatForm<ZaltaVex> 成员


        /// <summary>
        /// 全体禁言
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void HandleAllGroupBan()
        {
            this.UpdateButton_GlobalBanned(true);
            this.isGlobalBanned = true;
            // The label reads isGlobalBanned, so the flag has to be assigned first or the label
            // would show the previous state.
            this.chatPanel2.SetGlobalBannedLabel(this.isGlobalBanned, this.UnitID);
            this.chatPanel2.AppendSysMessage("群主开启了群全体禁言模式。");
        }

        /// <summary>
        /// 解除全体禁言
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void HandleRemoveAllGroupBan()
        {
            this.UpdateButton_GlobalBanned(false);
            this.isGlobalBanned = false;
            this.chatPanel2.SetGlobalBannedLabel(this.isGlobalBanned, this.UnitID);
            this.chatPanel2.AppendSysMessage("群主解除了群全体禁言模式。");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void MyselfOffline()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void FriendStateChanged(string friendID, UserStatus newStatus)
        {
            // A status change only reaches the panel through the cached user object, and the new
            // status is written onto it before refreshing; an ID missing from the cache is
            // ignored.
            ZaltaVex user = App.ResourceCenter.ClientGlobalCache.GetUser(friendID);
            if (user == null)
            {
                return;
            }
            user.UserStatus = newStatus;
            UpdateUser(user);
        }

        #region 好友及群信息发生变化时的处理
        /// <summary>
        /// 好友信息发生变化时的处理
        /// </summary>
        /// <param name="user"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void FriendInfoChanged(ZaltaVex user)
        {
            this.UpdateUser(user);
        }

        /// <summary>
        /// 备注名称发生变化时的处理
        /// </summary>
        /// <param name="unit"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UnitCommentNameChanged(IUnit unit)
        {
            // The cast is chosen by UnitType, and a unit of any other type is ignored.
            if (unit.UnitType == UnitType.User)
            {
                UpdateUser((ZaltaVex)unit);
            }
            else if (unit.UnitType == UnitType.Group)
            {
                this.GroupInfoChanged((OrayGroup)unit);
            }
        }
        #endregion

        /// <summary>
        /// 账户信息变化时的处理
        /// </summary>
        /// <param name="my"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void MyInfoChanged(ZaltaVex my)
        {
            this.UpdateUser(my);
        }

        #endregion

        #region IChatForm<ZaltaVex> 成员

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RefreshUI()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ShowControl()
        {
            MainWindow mw = App.MainWindow;
            // Nothing happens when the main window doesn't exist yet or no group has been loaded
            // into this panel.
            if (mw == null || this.currentGroup == null)
            {
                return;
            }
            // Content is reassigned only when this panel is not already shown there.
            bool isShowing = this.IsVisible && mw.TalkCoumRight.Content == this;
            if (!isShowing)
            {
                mw.TalkCoumRight.Content = this;
            }
            // As for a friend: the group becomes the current chat and its tray flash stops.
            mw.PageDataContext.CurChatID = this.UnitID;
            mw.TwinkleNotifyIcon.RemoveUnhanleMessage(this.currentGroup);

            // Focus is queued on the dispatcher instead of being set directly, so it runs after
            // this method returns and after the content switch has been handled.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(() =>
            {
                this.chatPanel2.inputbox.Focus();
            }));
        }



        #endregion

        #endregion



        #region --------- 群操作 ---------

        #region 退出群聊

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ExitGroup_Click(object sender, RoutedEventArgs e)
        {

        }


        /// <summary>
        /// 退出群聊
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ExitGroupBtn_Click(object sender, RoutedEventArgs e)
        {
            // When the current user created the group, leaving means deleting it and the whole
            // group object is passed on; any other member only raises an exit with the group ID.
            // Without a subscriber the null-conditional call does nothing.
            bool isDeletingGroup = (App.ResourceCenter.UserID == this.currentGroup.CreatorID);
            if (isDeletingGroup)
            {
                this.DeleteGroupClicked?.Invoke(this.currentGroup);
            }
            else
            {
                this.ExitGroupClicked?.Invoke(this.currentGroup.ID);
            }
        }
        #endregion

        #region --------- 管理群成员 ---------

        /// <summary>
        /// 管理群成员
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void EditGroupMemberBtn_Click(object sender, RoutedEventArgs e)
        {
            // Only administrators or the creator get past this check; anyone else sees a message
            // and no dialog opens.
            if (!this.currentGroup.GetAdministratorIDList().Contains(this.UserID) && !this.isCreator)
            {
                MessageBox.Show("群主是群的所有者，不能移除群组！请重新选择成员");
                return;
            }
            UserSelectedWindow sw = new UserSelectedWindow();
            sw.groupBannedUserID = this.groupBannedUserID;
            sw.isOpenWhiteBoard.Visibility = Visibility.Visible;
            // The group is read from the cache again before the dialog is filled, so the selection
            // starts from the current membership.
            this.currentGroup = App.ResourceCenter.ClientGlobalCache.GetGroup(this.UnitID, false);
            sw.Initialize4InGroup(this.currentGroup, null);

            bool? result = sw.ShowDialog();
            // Cancelling or closing the dialog without confirming leaves the membership unchanged.
            if (!result.GetValueOrDefault())
            {
                return;
            }
            if (!sw.DialogResult.GetValueOrDefault())
            {
                return;
            }

            List<string> lst = sw.UserIDSelected;
            //群主与自己始终保留在群中
            if (!lst.Contains(this.currentGroup.CreatorID))
            {
                lst.Add(this.currentGroup.CreatorID);
            }
            if (!lst.Contains(App.ResourceCenter.UserID))
            {
                lst.Add(App.ResourceCenter.UserID);
            }
            // The list sent is the complete new member list, so members who were left unselected
            // are dropped. The group is then read from the cache again so currentGroup follows the
            // change.
            App.ResourceCenter.ClientOutter.ChangeGroupMembers(this.currentGroup.ID, lst);
            this.currentGroup = App.ResourceCenter.ClientGlobalCache.GetGroup(this.currentGroup.ID, false);
        }
        #endregion

        /// <summary>
        /// 发起群视频
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void btn_groupVideo_Click(object sender, RoutedEventArgs e)
        {
            if (!this.currentGroup.GetAdministratorIDList().Contains(this.UserID) && !this.isCreator)
            {
                MessageBox.Show("只有群主或管理员才能发起群视频。");
                return;
            }
            // A false result means sending is currently not allowed, so no meeting is started.
            if (!this.ChatPanel2_SendingCondition())
            {
                return;
            }

            UserSelectedWindow sw = new UserSelectedWindow();
            // Starting a video from a group hides the whiteboard option in the selection dialog.
            sw.isOpenWhiteBoard.Visibility = Visibility.Hidden;
            sw.Title = "发起群视频";
            sw.Initialize4InGroup(this.currentGroup, null);
            bool? result = sw.ShowDialog();
            if (!result.GetValueOrDefault())
            {
                return;
            }
            if (!sw.DialogResult.GetValueOrDefault())
            {
                return;
            }
            bool isOpenWhiteBoard = sw.isOpenWhiteBoard.IsChecked.Value;
            List<string> curUserIDList = sw.UserIDSelected;

            string currUserid = App.ResourceCenter.UserID;
            // The caller is taken out before counting, so selecting only yourself starts nothing.
            curUserIDList.Remove(currUserid);

            bool hasMemberToInvite = curUserIDList.Count > 0;
            if (!hasMemberToInvite)
            {
                return;
            }
            // Example with comment name "Team", caller "u1" and Ticks 638000000000000000: the ID
            // is "Team_u1_638000000000000000", and it gets ".GV" added when the whiteboard was
            // chosen.
            string gvUniqueID = currentGroup.CommentName + "_" + currUserid + "_" + DateTime.Now.Ticks.ToString();
            if (isOpenWhiteBoard)
            {
                gvUniqueID = gvUniqueID + ".GV";
            }

            //当前用户默认参加群视频
            curUserIDList.Insert(0, currUserid);
            // Distinct keeps the first occurrence, so the caller stays at position 0 even if the
            // dialog had already returned that ID.
            curUserIDList = new List<string>(curUserIDList.Distinct());

            string members = string.Join(",", curUserIDList);
            // Continuing the example with members u1 and u2, the payload is
            // "Team_u1_638000000000000000:u1,u2". Each member except the caller gets it as an
            // ASK_GV_FORM media request.
            string memberString = gvUniqueID + ":" + members;
            foreach (var item in curUserIDList)
            {
                if (item != currUserid)
                {
                    App.ResourceCenter.ClientOutter.SendMediaCommunicate(item, CommunicateMediaType.ASK_GV_FORM, CommunicateType.DEFAULT, memberString);
                }
            }

            Window gf;
            // The whiteboard window is given the full member list, while the plain video window is
            // given only the meeting ID.
            if (isOpenWhiteBoard)
            {
                gf = MainWindow.ChatFormController.GetCustomizeGroupVideoChatForm(gvUniqueID, curUserIDList);
            }
            else
            {
                gf = MainWindow.ChatFormController.GetGroupVideoChatForm(gvUniqueID);
            }
            // When the caller's video window closes, a system message is added to this chat.
            gf.Closed += new EventHandler(GroupVideoChatForm_FormClosed);
            gf.Show();
        }


        /// <summary>
        /// 群视频窗体关闭事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void GroupVideoChatForm_FormClosed(object sender, EventArgs e)
        {
            this.AppendSysMessage("群视频会议已结束。");
        }
        #endregion


        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SendFileOrFolder(bool isFolder)
        {
            // While offline the call silently does nothing, and no picker opens.
            if (!App.ResourceCenter.IsOnline)
            {
                return;
            }

            try
            {
                Guid g;
                string s;
                string savePath = null;
                if (isFolder)
                {
                    savePath = FileHelper.GetFolderToOpen(false);
                }
                else
                {
                    savePath = FileHelper.GetFileToOpen("请选择文件");
                }
                // A null path means the picker was cancelled.
                if (savePath == null)
                {
                    return;
                }
                // Real image files are sent as chat images through the panel and not as file
                // transfers.
                if (EvteMex.CommonHelper.IsRealImage(savePath))
                {
                    this.chatPanel2.SendImage4Path(savePath, null);
                    return;
                }
                SendingFileParas para = new SendingFileParas(1024 * 20, 0);
                g = Guid.NewGuid();
                s = g.ToString();
                // The second text argument joins group ID, sender ID and the new GUID with commas,
                // for example "g1,u1,<guid>". The same GUID string on its own is the last
                // argument.
                App.ResourceCenter.RapidPassiveEngine.FileOutter.BeginSendFile(null, savePath, currentGroup.ID + "," + App.ResourceCenter.LocalUser.ID + "," + s, para, s);
            }
            catch (System.Exception exp)
            {
                // Any failure while picking or starting the transfer is logged and its message is
                // shown to the user, and it is not rethrown.
                GlobalResourceManager.Logger.Log(exp, "方法GroupChatForm.SendFileOrFolder产生异常", ErrorLevel.Standard);
                MessageBox.Show(exp.Message);
            }
        }
    }
}
