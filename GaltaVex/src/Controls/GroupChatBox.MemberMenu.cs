/*
 * Handles the right-click menu on members of a group chat and the related controls: the admin
 * check, reporting, mentioning, link clicks, the private-chat switch, a CSV export of member
 * activity, group nicknames, blacklisting and the gate on sending. The handlers share the fields
 * currentGroup, selUser, UnitID and UserID. Menu handlers read selUser as the member they act on.
 * IsGroupAdmin and the blacklist handler reload currentGroup from the client cache, while
 * SetPrivateChatShow, ExportExcelFile and GetNickName only read it, so currentGroup must be loaded
 * before those run.
 */
using TalkBase.Client;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text;
using EvteMex;
using GaltaVex.Views;
using GaltaVex.Controller;
using System.Windows.Interop;
using GaltaVex.Models;
using ThreadState = System.Threading.ThreadState;

namespace GaltaVex.Controls
{
    /// <summary>
    /// Interaction logic for GroupChatBox.xaml
    /// </summary>
    public partial class GroupChatBox : UserControl, IGroupChatForm<ZaltaVex>
    {
        /// <summary>
        /// Reloads currentGroup from the cache on every call, so calling it also refreshes the
        /// group used by the other handlers. The answer is true if UserID is among the group's
        /// administrators or isCreator is set.
        /// </summary>
        internal bool IsGroupAdmin()
        {
            try
            {
                currentGroup = App.ResourceCenter.ClientGlobalCache.GetGroup(this.UnitID);
                if (currentGroup.GetAdministratorIDList().Contains(this.UserID) || isCreator)
                {
                    return true;
                }

            }
            catch (Exception ex)
            {
                // Any exception while fetching or reading the group is written to the console and
                // the logger, and the method answers false.
                Console.WriteLine(ex.ToString());
                GlobalResourceManager.Logger.Log(ex, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, ESBasic.Loggers.ErrorLevel.Standard);
                return false;
            }
            return false;
        }

        #region （右键）菜单

        //菜单事件响应

        private void Grid_ContextMenuOpening(object sender, ContextMenuEventArgs e)//右键菜单事件
        {
        }
        private void Grid_MouseRightButtonUp_1(object sender, MouseButtonEventArgs e)
        {
            // Marking the routed event handled stops the right-button-up from bubbling to ancestor
            // elements.
            e.Handled = true;
        }
        private void Report_PreviewMouseDown(object sender, MouseButtonEventArgs e)//举报功能
        {
            try
            {
                this.Cursor = Cursors.Wait;
                // Continues only while connected. The finally block still restores the cursor on
                // this early return.
                if (!App.ResourceCenter.Connected)
                    return;
                // The dialog gets the selected member's ID and this group's ID, so selUser must
                // already be set by the menu's target.
                ReportWindow report = new ReportWindow(selUser.ID, this.UnitID);
                report.ShowDialog();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                GlobalResourceManager.Logger.Log(ex, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, ESBasic.Loggers.ErrorLevel.Standard);
            }
            finally
            {
                this.Cursor = Cursors.Arrow;
            }
        }
        private void AtUser_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Hands the selected member, wrapped in a ZaltaVexPlus, to the chat panel together
            // with the fixed string "Tacit".
            chatPanel2.GroupChatUserListPanel_UserClicked1(new ZaltaVexPlus(selUser), "Tacit");
        }
        #region 链接
        //私聊消息框链接点击
        private void JumpUrl(object sender, MouseButtonEventArgs e)
        {
            try
            {
                TextBlock textBlock = sender as TextBlock;
                // Matching is on the clicked TextBlock's displayed text. Each check runs on its
                // own, and text that matches none of them opens nothing.
                if (textBlock.Text == "LinkText1")
                    System.Diagnostics.Process.Start("https://www.talk.example/link1");
                if (textBlock.Text == "LinkText2")
                    System.Diagnostics.Process.Start("https://www.talk.example/link2");
                if (textBlock.Text == "LinkText3")
                    System.Diagnostics.Process.Start("https://www.talk.example/link3");
                if (textBlock.Text == "LinkText4")
                    System.Diagnostics.Process.Start("https://www.talk.example/link4");
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                GlobalResourceManager.Logger.Log(ex, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, ESBasic.Loggers.ErrorLevel.Standard);
            }
        }
        #endregion

        #endregion

        #region 窗口事件

        public ChatPanel GetChatPanel()
        {
            // Returns the same chatPanel2 instance this control uses for sending and its member
            // list.
            return this.chatPanel2;
        }

        #region 私聊聊天框
        /// <summary>
        /// 私聊复选框选中事件响应
        /// </summary>
        private void PrivateChat_Checked(object sender, RoutedEventArgs e)
        {
            // Nothing is sent to the server while Isinitialize is false.
            if (!Isinitialize)
                return;

            App.ResourceCenter.ClientOutter.NoticeGroupPrivateChat(UnitID, true);
            return;
        }



        /// <summary>
        /// 私聊复选框非选中事件响应
        /// </summary>
        private void PrivateChat_UnChecked(object sender, RoutedEventArgs e)
        {
            if (!Isinitialize)
                return;

            // The same notice as on checking, with false, so the server gets the checkbox state
            // for this group on each toggle.
            App.ResourceCenter.ClientOutter.NoticeGroupPrivateChat(UnitID, false);
        }

        /// <summary>
        /// 显示群内聊天
        /// </summary>
        internal void SetPrivateChatShow()
        {
            bool flag = false;

            // The visible set of privileged users is the administrator list plus the creator's ID.
            // It is stored on chatPanel2 as AdminLists.
            chatPanel2.AdminLists = currentGroup.GetAdministratorIDList();
            chatPanel2.AdminLists.Add(currentGroup.CreatorID);
            if (chatPanel2.AdminLists.Contains(currentID))
            {
                flag = true;
            }

            // Example: if currentID is in that set, the private-chat switch shows and the row is
            // 288 high. Otherwise the switch is collapsed and the row shrinks to 256, 32 less.
            SetPrivateChat.Visibility = flag ? Visibility.Visible : Visibility.Collapsed;
            int height = flag ? 288 : 256;
            rowA.Height = new GridLength(height);
        }

        #endregion

        private void ExportDocument_Click(object sender, RoutedEventArgs e)
        {
            ExportExcelFile();
        }

        public void ExportExcelFile()
        {
            ZaltaVex sendUser = null;
            string content = "";
            try
            {
                // The file is built first in a chatRecord folder under the cache root. The folder
                // is created when absent.
                string filepath = SystemInfo.CachRootPath + @"chatRecord\";
                if (!Directory.Exists(filepath))
                    Directory.CreateDirectory(filepath);

                // Example: a group named Alpha gives a file Alpha聊天记录.csv in that folder.
                string filepath2 = $@"{filepath}\{currentGroup.Name}聊天记录.csv";
                FileInfo file = new FileInfo(filepath2);

                if (!file.Exists)
                    file.Create().Close();

                FileStream fs = new FileStream(filepath2, FileMode.Append, FileAccess.Write);
                StreamWriter m_streamWriter = new StreamWriter(fs, Encoding.UTF8);
                string n = $"昵称,群昵称,发送时间";
                // Writes a header row of three columns, then an empty line, then one row per
                // member.
                m_streamWriter.WriteLine(n);

                m_streamWriter.WriteLine("");

                // Members come from a fresh cache lookup of this group rather than from
                // currentGroup, but nicknames still come from currentGroup.
                var memberList = App.ResourceCenter.ClientGlobalCache.GetGroup(this.UnitID).MemberList;
                foreach (var id in memberList)
                {
                    sendUser = App.ResourceCenter.ClientGlobalCache.GetUser(id);
                    DateTime outTime = sendUser.OutMessageTime;
                    // The later of the two timestamps is exported. Example: OutMessageTime 10:00
                    // and EarliestMessageTime 11:00 gives 11:00. The format ends with hundredths
                    // of a second after a colon.
                    if (sendUser.EarliestMessageTime > sendUser.OutMessageTime)
                        outTime = sendUser.EarliestMessageTime;
                    content = $"{sendUser.Name},{GetNickName(id)},{outTime.ToString("yyyy-MM-dd HH:mm:ss:ff")}";
                    m_streamWriter.WriteLine(content);
                }
                m_streamWriter.Flush();
                m_streamWriter.Close();

                fs.Close();

                // A non-empty path from UtilityHelper.BuildFileString receives the file. An empty
                // or null one deletes the cache copy, so either way the file doesn't remain in
                // chatRecord.
                string desktop = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                string filepath3 = UtilityHelper.BuildFileString("聊天记录", file.Name, desktop);
                if (!string.IsNullOrEmpty(filepath3))
                    File.Move(filepath2, filepath3);
                else
                    File.Delete(filepath2);

            }
            catch (Exception ex)
            {
                // Any failure in building, writing or moving the file is logged only. The user
                // sees no message.
                GlobalResourceManager.Logger.Log(ex, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, ESBasic.Loggers.ErrorLevel.Standard);
            }
        }

        //群昵称
        private string GetNickName(string id)
        {
            // Returns an empty string when the group has no nickname dictionary, the ID isn't in
            // it or its nickname is empty.
            string nickName = "";

            Dictionary<string, string> NickNameDict = currentGroup.NickNameDicationary;
            if (NickNameDict == null || !NickNameDict.ContainsKey(id))
                return nickName;

            string name = NickNameDict[id];
            if (string.IsNullOrEmpty(name))
                return nickName;

            return name;
        }

        #endregion
        #region 设置群昵称

        private void NickName_PreviewMouseUp(object sender, MouseButtonEventArgs e)//群昵称
        {
            // When the client is disconnected the menu item does nothing.
            if (!App.ResourceCenter.Connected)
                return;

            MenuItem mitem = (MenuItem)sender;
            EditGroupNickName uppass = new EditGroupNickName(selUser.ID, currentGroup.ID);
            uppass.ShowDialog();
        }
        #endregion
        #region 黑名单
        //将用户禁言
        private void Blacklist_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (!App.ResourceCenter.Connected)
                    return;
                MenuItem item = (MenuItem)sender;
                // The branch depends on the clicked item's header text. Any header other than the
                // add text falls into the removal branch.
                string c = item.Header.ToString();
                // -1 means the selected user is not in the list. The blacklist record's AutoID, not
                // the user ID, is what RemoveBanSomebody takes below.
                int number = groupListBox.IsBlackList4TheGroup(currentGroup.ID, selUser.ID);
                if (c == "加入黑名单")
                {
                    if (number != -1)
                    {
                        Console.WriteLine("该成员已在名单中");
                        return;
                    }

                    AddGroupBlackList addblack = new AddGroupBlackList(selUser.ID, currentGroup.ID);
                    // Example: with members [A, B, C], creator A and selected B, a confirmed
                    // dialog sends [A, C]. The creator is re-added if missing before the whole
                    // list goes to ChangeGroupMembers.
                    if (addblack.ShowDialog() == true && addblack.DialogResult == true)
                    {
                        OrayGroup group = App.ResourceCenter.ClientGlobalCache.GetGroup(currentGroup.ID);
                        if (group == null)
                            return;

                        List<string> members = group.MemberList;
                        members.Remove(selUser.ID);
                        if (!members.Contains(group.CreatorID))
                            members.Add(group.CreatorID);
                        App.ResourceCenter.ClientOutter.ChangeGroupMembers(currentGroup.ID, members);
                    }
                }
                else
                {
                    if (number == -1)
                    {
                        Console.WriteLine("该成员不在名单中");
                        return;
                    }

                    // Removal sends the blacklist record number found above.
                    App.ResourceCenter.ClientOutter.RemoveBanSomebody(number);
                }

                // Reloads currentGroup so later handlers see the group after the change.
                currentGroup = App.ResourceCenter.ClientGlobalCache.GetGroup(currentGroup.ID);
            }
            catch (Exception ex)
            {
                GlobalResourceManager.Logger.Log(ex, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, ESBasic.Loggers.ErrorLevel.Standard);
            }
        }
        #endregion

        private void PrivateChat_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Starts a private chat with the selected member through the chat panel.
            chatPanel2.PrivateChat(selUser.ID);
        }

        #region functions
        /// <summary>
        /// Decides whether sending is allowed. Admins pass regardless of bans. For others, the
        /// global ban is checked before the group ban, so a user under both gets the global-ban
        /// message.
        /// </summary>
        private bool ChatPanel2_SendingCondition()
        {
            if (IsGroupAdmin())
                return true;

            if (isGlobalBanned)
            {
                Console.WriteLine("全局禁言中，无法发送消息");
                return false;
            }
            if (isBanned)
            {
                Console.WriteLine("本群禁言中，无法发送消息");
                return false;
            }

            return true;
        }

        #endregion

    }//~GroupChatBox

}//~namespace
