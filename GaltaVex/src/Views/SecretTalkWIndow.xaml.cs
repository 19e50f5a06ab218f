using System;
using System.Windows;
using TalkBase;
using TalkBase.Client.Application;

namespace GaltaVex.Views
{
    /// <summary>
    /// 阅后即焚消息的查看窗口：显示消息内容，关闭后该消息从会话中移除。
    /// </summary>
    public partial class SecretTalkWIndow : Window
    {
        private string msgID;
        private string chatterID;

        public SecretTalkWIndow(string msgID, string chatterID)
        {
            this.InitializeComponent();
            this.msgID = msgID;
            this.chatterID = chatterID;
            ChatMessageRecord record = App.ResourceCenter.LocalChatRecordPersister.GetChatMessageRecord4GUID(msgID);
            if (record != null)
            {
                this.contentBox.Text = record.ContentString;
            }
            this.Closed += new EventHandler(this.SecretTalkWIndow_Closed);
        }

        private void SecretTalkWIndow_Closed(object sender, EventArgs e)
        {
            IOwnerChatForm form = MainWindow.ChatFormController.GetExistedForm(this.chatterID);
            if (form != null)
            {
                form.GetChatPanel().SnpChatClick(this.msgID, true);
            }
        }
    }
}
