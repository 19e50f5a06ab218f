/*
 * Handles a request to add a user as a friend, choosing by the current user's relationship to that
 * user. It refuses the current user themself. A blacklisted friend gets their chat record, and any
 * other friend gets a chat. A non-friend who has blacklisted the current user is refused. In every
 * other case it shows the add-friend dialog and updates state only when the dialog succeeds.
 */
using System;

using System.Windows;
using GaltaVex.Controller;
using GaltaVex.Views;
using TalkBase;
using EvteMex;
using TalkBase.Client;
using GaltaVex.Controls;

namespace GaltaVex
{
    /// <summary>
    /// 通用业务方法
    /// </summary>
    internal class CommonBusinessMethod
    {
        #region 加好友

        internal static void AddFriend(object userID)
        {
            var resourceCenter = App.ResourceCenter;
            // userID must be a string at runtime, because the cast throws for any other type.
            var user = resourceCenter.ClientGlobalCache.GetUser((string)userID);

            if ((string)user.ID == (string)resourceCenter.CurrentUserID)
            {
                CommonHelper.ShowToolTip("不能添加自己为好友");
                return;
            }

            var isInHis = resourceCenter.ClientGlobalCache.CurrentUser.GetAllFriendList().Contains(user.ID as string); //是否在好友列表
            if (isInHis)
            {
                var isInBlackList = resourceCenter.ClientGlobalCache.CurrentUser.IsInBlackList(user.UserID as string); //是否在黑名单
                if (isInBlackList)
                {
                    // A friend on the current user's blacklist gets only the chat record window,
                    // brought topmost when one exists, instead of a live chat.
                    var chatRecordForm = (Window)MainWindow.ChatFormController.GetChatRecordForm(user.ID as string);
                    if (chatRecordForm != null)
                    {
                        ExtenseMethod.Show_Topmost(chatRecordForm);
                    }
                    return;
                }

                CommonHelper.MoveToChat(user);
                return;
            }

            // Only non-friends reach this check, so a user who has blacklisted the current user
            // never opens the add dialog.
            var isInHisBlackList = resourceCenter.ClientOutter.IsInHisBlackList(user.ID as string); //是否在对方的黑名单
            if (isInHisBlackList)
            {
                CommonHelper.ShowToolTip("对方已将你加入黑名单");
                return;
            }

            // The returned flag is kept so that, after a request is sent, CancelPrepairUnit runs
            // only when this call returned true.
            var isPrepaired = resourceCenter.ClientGlobalCache.PrepairUnit(user); //是否是预备联系人

            var form = new AddFriendWindow(user.ID as string);
            var res = form.ShowDialog();

            // Cancelling or closing the dialog leaves the notification data and the prepared state
            // unchanged.
            if (res == true && form.DialogResult == true)
            {
                CommonHelper.ShowToolTip("添加好友请求已成功发送");
                App.MainWindow.noty.InitializeData();

                if (isPrepaired)
                {
                    resourceCenter.ClientGlobalCache.CancelPrepairUnit(user);
                }
            }
        }

        #endregion
    }
}
