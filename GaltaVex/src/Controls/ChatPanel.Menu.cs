using System;
using System.IO;
using System.Windows;
using EvteMex;
using GaltaVex.Models;
using GaltaVex.Views;
using TalkBase;
using Telrorix.ChatRendering;

namespace GaltaVex.Controls
{
    /// <summary>
    /// 聊天框中的点击：右键消息打开 ChatContextMenu（本面板处理各项），点图片看大图，点名片看资料，文件项的按钮（IFileOperator）。
    /// </summary>
    public partial class ChatPanel : ChatContextMenuHandler, IFileOperator
    {
        private string menuMsgID;

        private void ChatRender_ContextMenuCalled(System.Drawing.Point pt, ChatMessageType type, string msgID)
        {
            ChatMessageRecord record = App.ResourceCenter.LocalChatRecordPersister.GetChatMessageRecord4GUID(msgID);
            if (record == null)
            {
                return;
            }
            this.menuMsgID = msgID;
            ChatContextMenu.SetHandler(this);
            ChatContextMenu.SetRecallItemVisible(record.SpeakerID == App.MainWindow.MyID);
            ChatContextMenu.SetCopyItemVisible(record.ChatMessageType == 0 && !record.IsSnapchat2);
            //阅后即焚无转发、引用菜单
            ChatContextMenu.SetQuoteItemVisible(!record.IsSnapchat2);
            ChatContextMenu.SetForWardItemVisible(!record.IsSnapchat2);
            ChatContextMenu.SetSaveCopyAsItemVisible(record.ChatMessageType == 1);
            ChatContextMenu.SetDeleteItemVisible(true);
            ChatContextMenu.Show();
        }

        private void ChatRender_ImageClicked(string msgID, object image)
        {
            EvteMex.CommonHelper.LookPicture(this.ChatUnit.ID, msgID);
        }

        private void ChatRender_CardClicked(string msgID, string cardUserID)
        {
            UserInfoWindow userInfoWindow = App.MainWindow.infoManager.Get(cardUserID);
            if (userInfoWindow == null)
            {
                userInfoWindow = new UserInfoWindow(cardUserID);
                App.MainWindow.infoManager.Add(cardUserID, userInfoWindow);
            }
            App.MainWindow.ShowUserInfo(userInfoWindow);
        }

        #region ChatContextMenuHandler
        public void OnCopy()
        {
            ChatMessageRecord record = App.ResourceCenter.LocalChatRecordPersister.GetChatMessageRecord4GUID(this.menuMsgID);
            if (record != null)
            {
                Clipboard.SetText(record.ContentString);
            }
        }

        public void OnQuote()
        {
            ChatMessageRecord record = App.ResourceCenter.LocalChatRecordPersister.GetChatMessageRecord4GUID(this.menuMsgID);
            if (record == null)
            {
                return;
            }
            // 引用框只放一条引用
            this.quoteChatBox.ChatBoxCore.ControlList.Clear();
            this.reference = new QuoteMessage(this.menuMsgID, record.SpeakerID, record.GetTextWithPicPlaceholder());
            this.quoteChatBox.ChatBoxCore.AppendQuote(this.reference, false);
            this.quoteGd.Visibility = Visibility.Visible;
            this.inputbox.Focus();
        }

        public void OnForwarding()
        {
            new ForwardWindow(this.menuMsgID).Show_Topmost();
        }

        public void onSaveCopyAs()
        {
            ChatMessageRecord record = App.ResourceCenter.LocalChatRecordPersister.GetChatMessageRecord4GUID(this.menuMsgID);
            if (record == null || !File.Exists(record.SourceFileUrl))
            {
                return;
            }
            System.Windows.Forms.SaveFileDialog dialog = new System.Windows.Forms.SaveFileDialog();
            dialog.FileName = Path.GetFileName(record.SourceFileUrl);
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                File.Copy(record.SourceFileUrl, dialog.FileName, true);
            }
        }

        public void OnDelete()
        {
            new DeleteMsgWindow(this.ChatUnit.ID, this.menuMsgID, false).ShowDialog();
        }

        public void OnRecall()
        {
            ChatMessageRecord record = App.ResourceCenter.LocalChatRecordPersister.GetChatMessageRecord4GUID(this.menuMsgID);
            if (record == null)
            {
                return;
            }
            if (DateTime.Now.Subtract(record.OccureTime).TotalMinutes >= 2)
            {
                EvteMex.CommonHelper.ShowToolTip("消息已超过2分钟，不能进行撤回");
                return;
            }
            App.ResourceCenter.ClientOutter.RecallMessage(this.ChatUnit.ID, this.menuMsgID);
            this.ReCallMsg(this.menuMsgID, string.Empty);
        }
        #endregion

        #region IFileOperator
        public void OpenFile(string msgID)
        {
            EvteMex.CommonHelper.OpenFileOrUrl(this.GetFilePath(msgID));
        }

        public void OpenFolder(string msgID)
        {
            EvteMex.CommonHelper.OpenFileOrUrl(ESBasic.Helpers.FileHelper.GetFileDirectory(this.GetFilePath(msgID)));
        }

        /// <summary>
        /// 渲染器已取消原传送，这里由所属聊天窗按拖入文件的发送方式重新发出（经服务器，即离线文件）。
        /// </summary>
        public void TurnOfflineSendFile(string originPath)
        {
            this.chatRoom.DropSendFiles(originPath);
        }

        /// <summary>
        /// 本次登录中传送过的文件按传送项目取路径：发送方为源文件，接收方为保存处；历史中的文件取记录的文件地址。
        /// </summary>
        private string GetFilePath(string msgID)
        {
            ESPlus.FileTransceiver.TransferingProject pro = App.ResourceCenter.RapidPassiveEngine.FileOutter.GetTransferingProject(msgID) as ESPlus.FileTransceiver.TransferingProject;
            if (pro != null)
            {
                return pro.IsSender ? pro.OriginPath : pro.LocalSavePath;
            }
            ChatMessageRecord record = App.ResourceCenter.LocalChatRecordPersister.GetChatMessageRecord4GUID(msgID);
            return record == null ? null : record.SourceFileUrl;
        }
        #endregion
    }
}
