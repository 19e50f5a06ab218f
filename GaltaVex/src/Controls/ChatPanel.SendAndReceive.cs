/*
 * Sends chat messages and plays audio messages for the chat panel. Button clicks either toggle
 * continuous-send mode or start a normal send. Text and image sends both go through DoSendMessage,
 * which checks the connection, works out the quote text, filters and parses the content, and calls
 * the user or group send method according to ChatUnit.UnitType. The returned record is then
 * rendered after a send-time stamp. Group text sends read their @ mentions from the input box
 * through GetAtMemberIDs before SendChatMessage clears it. Clicking an audio message toggles
 * playback through FTPPlayManager, which is set up lazily by CheckAudioMessageController, and
 * player events stop the animation on the UI thread.
 */
namespace GaltaVex.Controls
{
    using System;
    using System.Drawing;
    using System.Threading.Tasks;
    using System.Windows.Controls;
    using System.Windows.Media;
    using ESBasic.Loggers;
    using ESBasic.ObjectManagement.Managers;
    using TalkBase;
    using OMCS.Passive.ShortMessages;
    using EvteMex;
    using Controls;
    using OMCS.Passive;
    using Models;
    using ESFramework;
    using System.Collections.Generic;
    using ScreenCapturears;
    using System.Windows;
    using System.Windows.Documents;
    using System.Linq;
    using Clipboard = System.Windows.Clipboard;
    using DataFormats = System.Windows.DataFormats;
    using Color = System.Windows.Media.Color;

    /// <summary>
    /// ChatPanel.xaml 的交互逻辑
    /// </summary>
    public partial class ChatPanel
    {
        #region 回车 发语音 拉屏幕  按钮点击
        /// <summary>
        /// Only the button named continueBtn toggles continuous mode; any other button that raises
        /// this handler is disabled and sends the current input.
        /// </summary>
        private void SendMessage_Click(object sender, RoutedEventArgs e)
        {
            var btn = (Button)sender;
            if (btn.Name == "continueBtn")
            {
                // The dark background marks the mode as on and the light one as off. The counter
                // reset and the worker task start on every toggle, whether the mode was just
                // turned on or off.
                isContinure = !isContinure;
                if (isContinure)
                {
                    btn.Background = new SolidColorBrush(Color.FromRgb(96, 96, 96));
                }
                else
                {
                    btn.Background = new SolidColorBrush(Color.FromRgb(218, 218, 218));
                }

                sendCount = 0;
                Task.Factory.StartNew(KeepSendingWhileContinuous);
                return;
            }

            // While the send button is disabled it takes no further clicks during this send.
            sendMessage.IsEnabled = false;
            SendMessageTapped(false);
        }
        #endregion

        #region 发送消息

        /// <summary>
        /// 发送普通文本消息
        /// </summary>
        private void SendChatMessage(string content)
        {
            // The input, the quote and its panel are cleared even when DoSendMessage returns
            // without sending, for example when disconnected or when the content is empty.
            DoSendMessage(0, content, null, null);

            var document = (FlowDocument)inputbox.Document;
            document.Blocks.Clear();
            reference = null;
            quoteGd.Visibility = Visibility.Collapsed;

            // Snapshot mode lasts for one message only: after a send it is switched off and the
            // snpBtn icon is restored.
            if (isSnpChat)
            {
                isSnpChat = false;
                snpBtn.Initialize(ExtenseMethod.GetImageSource(Properties.Resources.snptool, null));
            }
        }

        /// <summary>
        /// 发送图片消息
        /// </summary>
        internal void SendImageMessage(string filePath, Bitmap bitmap = null)
        {
            // When a bitmap is given, the path is ignored and the bitmap is sent.
            if (bitmap == null)
            {
                DoSendMessage(1, null, filePath, null);
                return;
            }
            DoSendMessage(1, null, null, bitmap);
        }

        /// <summary>
        /// messageType 0 sends text and 1 sends an image; any other value sends nothing and ends at
        /// the warning below. Nothing is sent while the client is not connected.
        /// </summary>
        void DoSendMessage(long messageType, string content, string filePath, Bitmap bit = null)
        {
            try
            {
                // A disconnected client returns here without logging and without a system message.
                bool isLostMes = !App.ResourceCenter.Connected;
                if (isLostMes)
                {
                    return;
                }

                // The record stays null when no send call is made, for example when
                // ChatUnit.UnitType is neither User nor Group, and that leads to the failure log
                // below.
                ChatMessageRecord record = null;
                bool isMessage = (messageType == 0);
                bool isImage = (messageType == 1);

                if (isMessage)
                {
                    if (string.IsNullOrEmpty(content))
                    {
                        return;
                    }

                    // The quote preview depends on the quoted message's Types. Type 0 takes the
                    // stored record's text, using "[message]" as the picture placeholder. Type 1
                    // shows "[image]", and any other type shows "[message]".
                    if (reference != null)
                    {
                        if (reference.Types == 0)
                        {
                            ChatMessageRecord quoted = App.ResourceCenter.ChatMessageRecordPersister.GetChatMessageRecord4GUID(reference.GUID);
                            reference.QuoteInfo = quoted.GetTextWithPicPlaceholder("[message]");
                        }
                        else if (reference.Types == 1)
                        {
                            reference.QuoteInfo = "[image]";
                        }
                        else
                        {
                            reference.QuoteInfo = "[message]";
                        }
                    }

                    // Filtering runs before emotion parsing, so the parser only sees the filtered
                    // text.
                    if (App.IsSensitiveWordEnabled)
                    {
                        content = App.ResourceCenter.ClientOutter.SensitiveWordFilter.Filter(content);
                    }

                    Dictionary<uint, uint> valueDic = null;
                    // The parser returns the rich string and fills valueDic; both are packed
                    // together into the ChatBoxContent2.
                    string richString = Telrorix.ChatRendering.ChatRenderFactory.ParseEmotionRichText(content, out valueDic);

                    ChatBoxContent2 cc = new ChatBoxContent2(richString, valueDic);
                    if (ChatUnit.UnitType == UnitType.User)
                    {
                        // Only one-to-one sends pass isSnpChat; the group send call has no such
                        // argument.
                        record = App.ResourceCenter.ClientOutter.SendChatMessage(ChatUnit.ID, cc, isSnpChat, reference, false);
                    }
                    else if (ChatUnit.UnitType == UnitType.Group)
                    {
                        // This reads the input box while it still holds the text, because
                        // SendChatMessage clears it only after DoSendMessage returns.
                        string atMemberIDs = GetAtMemberIDs();

                        record = App.ResourceCenter.ClientOutter.SendGroupChatMessage(ChatUnit.ID, cc, atMemberIDs, reference, false);
                    }
                }
                else if (isImage)
                {
                    // Either a path or a bitmap is required. When both are given, the bitmap
                    // branch wins below.
                    if (string.IsNullOrEmpty(filePath) && bit == null)
                    {
                        return;
                    }

                    if (ChatUnit.UnitType == UnitType.User)
                    {
                        if (bit == null)
                        {
                            record = App.ResourceCenter.ClientOutter.SendImageMessage(ChatUnit.ID, filePath, false, null);
                        }
                        else
                        {
                            record = App.ResourceCenter.ClientOutter.SendImageMessage(ChatUnit.ID, bit, false, null);
                        }
                    }
                    else if (ChatUnit.UnitType == UnitType.Group)
                    {
                        if (bit == null)
                        {
                            record = App.ResourceCenter.ClientOutter.SendGroupImageMessage(ChatUnit.ID, filePath);
                        }
                        else
                        {
                            record = App.ResourceCenter.ClientOutter.SendGroupImageMessage(ChatUnit.ID, bit);
                        }
                    }
                }

                // A null record is only logged; unlike an exception, it shows the user no system
                // message.
                if (record == null)
                {
                    GlobalResourceManager.Logger.LogWithTime("发送失败！");
                    return;
                }

                // The order matters: the time stamp goes in before the message, and the view is
                // refreshed and scrolled only after both are added.
                AppendSendTime(DateTime.Now);

                HandleChatMessage(record);

                chatBox.RefreshUI();
                ScrollToEnd();
            }
            catch (Exception e)
            {
                // The exception is logged and also shown in the panel as a system message with its
                // text.
                GlobalResourceManager.Logger.Log(e, "发送消息异常", ErrorLevel.Standard);
                this.AppendSysMessage("发送失败！" + e.Message);
            }
        }
        #endregion

        #region 接收消息

        internal void InsertChatBoxContent(bool isMe, ZaltaVex sender, DateTime originTime, string msgID, ChatBoxContent2 content, QuoteMessage quote = null, bool issnp = false)
        {
        }


        /// <summary>
        /// 插入消息
        /// </summary>
        internal void InsertImageMessage(bool isMe, ZaltaVex sender, DateTime originTime, string msgID, ImageSource image)
        {
        }


        internal void InsertChatBoxCard(bool isMe, string id, string cardID, DateTime sendTime, string msgid)
        {
        }



        private void AppendAudioMessageBoxContent(string msgID, bool isMe, ZaltaVex sender, DateTime speakTime,
            AudioMessage msg)
        {
    
        }
        /// <summary>
        /// 获取群聊 @ 的信息
        /// </summary>
        private string GetAtMemberIDs()
        {
            // The result is "all", or comma-separated keys. For example, keys 12 and 34 whose
            // values appear as "@A" and "@B" in the text give "12,34". No matches give "".
            string result = "";
            var textRange = new TextRange(this.inputbox.Document.ContentStart,
                this.inputbox.Document.ContentEnd);
            var content = textRange.Text;
            // The dictionary is taken before the clear below, so it still holds the current
            // mentions.
            var dic = atUsersManager.ToDictionary();

            // An "all" entry overrides every individual mention.
            if (atUsersManager.Get("all") != null)
            {
                result = "all";
            }
            else
            {
                foreach (var one in dic)
                {
                    // This is a plain substring test, so a mention whose text was deleted from the
                    // input box is not sent.
                    if (content.Contains("@" + one.Value))
                    {
                        result += one.Key + ",";
                    }
                }

                if (result.Length > 0)
                {
                    // Drops the trailing comma left by the loop.
                    result = result.Substring(0, result.Length - 1);
                }
            }

            // The manager is cleared on every call, so mentions never carry over to the next
            // message.
            atUsersManager.Clear();
            return result;
        }
        #endregion

        #region 语音播放逻辑

        private void msg_PlayInterrupted(AudioMessage msg)
        {
            // The player raises this on its own thread; the item stops on the UI thread.
            this.Dispatcher.BeginInvoke(new Action(() => this.chatBox.ChatRender.StopPlayAudioMessageAnimation((string)msg.Tag)));
        }
        private void msg_PlayFinished(AudioMessage msg)
        {
            // Same as an interruption: the animation for the message whose ID is in Tag is stopped
            // on the UI thread.
            this.Dispatcher.BeginInvoke(new Action(() => this.chatBox.ChatRender.StopPlayAudioMessageAnimation((string)msg.Tag)));
        }


        /// <summary>
        /// Clicking the message that is playing stops it. Otherwise the message is played, and the
        /// one playing before it is stopped by the player.
        /// </summary>
        private void ChatBoxCore_AudioMessageClicked(string msgID, object msg)
        {
            // A click on the message that is playing stops it; otherwise it is played, and the one
            // playing before it is stopped by the player.
            if (this.chatBox.ChatRender.IsPlayingAudioMessageAnimation(msgID))
            {
                FTPPlayManager.Stop();
                return;
            }
            // If the player cannot be used, the click is ignored and no animation starts.
            if (!this.CheckAudioMessageController())
            {
                return;
            }
            FTPPlayManager.Play((AudioMessage)msg);
            this.chatBox.ChatRender.StartPlayAudioMessageAnimation(msgID);
        }

        /// <summary>
        /// Returns true when the player is usable. Otherwise it tries Init once per panel, and
        /// after that first try only logs and returns false. A successful Init returns true without
        /// checking CanUse again.
        /// </summary>
        internal bool CheckAudioMessageController()
        {
            if (FTPPlayManager.CanUse())
            {
                return true;
            }

            if (audioMessageControllerIniDone)
            {
                GlobalResourceManager.Logger.LogWithTime("audio player unavailable");
                return false;
            }

            try
            {
                // The flag is set before Init, so an Init that throws is not retried on later
                // clicks.
                audioMessageControllerIniDone = true;
                FTPPlayManager.Init();
            }
            catch (Exception)
            {
                GlobalResourceManager.Logger.LogWithTime("播放坏音！");
                return false;
            }

            return true;
        }
        #endregion
    }
}
