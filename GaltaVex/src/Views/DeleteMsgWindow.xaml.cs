using System.Windows;
using GaltaVex.Controls;

namespace GaltaVex.Views
{
    /// <summary>
    /// 删除消息的确认窗口：确定时从本地聊天记录中删除该消息，并从聊天框中移除。
    /// </summary>
    public partial class DeleteMsgWindow : Window
    {
        private ChatContentBoxNew chatBox;
        private string chatID;
        private string msgID;

        public DeleteMsgWindow(ChatContentBoxNew chatBox)
        {
            this.InitializeComponent();
            this.chatBox = chatBox;
        }

        /// <summary>
        /// isGroupFile 为群文件（其列表由调用者刷新）。
        /// </summary>
        public DeleteMsgWindow(string chatID, string msgID, bool isGroupFile)
        {
            this.InitializeComponent();
            this.chatID = chatID;
            this.msgID = msgID;
            if (!isGroupFile)
            {
                TalkBase.Client.Application.IOwnerChatForm form = MainWindow.ChatFormController.GetExistedForm(chatID);
                if (form != null)
                {
                    this.chatBox = form.GetChatPanel().chatBox;
                }
            }
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(this.msgID))
            {
                App.ResourceCenter.LocalChatRecordPersister.DeleteChatRecord4GUID(this.msgID);
                if (this.chatBox != null)
                {
                    this.chatBox.RemoveChatMessage(this.msgID);
                }
            }
            this.DialogResult = true;
        }
    }
}
