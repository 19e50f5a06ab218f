/*
 * Lets a group admin pick a new group head image in a modal HeadImageWindow, re-checks membership
 * and admin rights once the dialog closes, then passes the image bytes with the group ID to
 * ClientOutter.GetBitMap. Any exception is logged with a localized message and shown to the user.
 * Small helpers match ban entries to the current user and focus the chat input box.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EvteMex;
using GaltaVex.Views;
using TalkBase.Client;
using TalkBase.Client.Application;
using ESBasic.Loggers;
using GaltaVex.Controller;

namespace GaltaVex.Controls
{
    /// <summary>
    /// GroupChatBox.xaml 的交互逻辑
    /// </summary>
    public partial class GroupChatBox :GaltaVex.Controller.IGroupChatForm<ZaltaVex> , TalkBase.Client.Application.IOwnerChatForm
    {
        #region 设置群头像
        private void Image_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            byte[] headImage = null;
            try
            {
                if (IsGroupAdmin())
                {
                    HeadImageWindow headImageWindow ;
                    //新窗口打开图片
                    headImageWindow = new HeadImageWindow(true);
                   
                    var dialogResult = headImageWindow.ShowDialog();
                    // Proceeds only when the dialog returned true; a cancelled or closed window
                    // (false or null) leaves the image unchanged.
                    if (dialogResult == true && headImageWindow.DialogResult == true)
                    {
                        // Checks are repeated after the dialog closes; on failure
                        // EditGroupCondition has already shown its message, so nothing is sent.
                        if (!EditGroupCondition())
                        {
                            return;
                        }
                        headImage = headImageWindow.headBmp.Bitmap2Byte();
                        App.ResourceCenter.ClientOutter.GetBitMap(currentGroup.GroupID, headImage);
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs with a localized message from resource 34008, then shows the raw exception
                // text.
                GlobalResourceManager.Logger.Log(ex, ResourceCenter<ZaltaVex, OrayGroup, OrayOrganization>.LanguageResource.Read(34008) /*"设置群显示头像失败。"*/, ErrorLevel.Standard);
                MessageBoxWindow.Show(ex.Message);
            }
        }
        #endregion

        #region 群聊编辑修改群名片
        /// <summary>
        /// Returns true only when currentID is in the member list and IsGroupAdmin holds; otherwise
        /// it shows message 34100 (member, not admin) or 34068 (not a member) and returns false.
        /// </summary>
        bool EditGroupCondition()
        {
            bool editGroup = false;
            if (this.currentGroup.MemberList.Contains(this.currentID))
            {
                if (IsGroupAdmin())
                {
                    editGroup = true;
                }
                else
                {
                    MessageBoxWindow.Show(ResourceCenter<ZaltaVex, OrayGroup, OrayOrganization>.LanguageResource.Read(34100));
                    editGroup = false;
                }
            }
            else
            {
                MessageBoxWindow.Show(ResourceCenter<ZaltaVex, OrayGroup, OrayOrganization>.LanguageResource.Read(34068));
                editGroup = false;
            }
            return editGroup;
        }

        #endregion 
    
        /// <summary>
        /// Predicate that is true for a ban entry whose MemberID equals this form's UserID.
        /// </summary>
        bool IsCurrentUserBan(GroupBan x) => x.MemberID == this.UserID;

        private void FocusInputBox()
        {
            this.chatPanel2.inputbox.Focus();
        }
    }
}
