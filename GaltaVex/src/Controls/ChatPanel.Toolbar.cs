/*
 * Toolbar and history handlers for a chat panel. The clicks here toggle the emotion panel, start a
 * screen capture, pick and preview an image, open a chat record window, clear a quoted message,
 * and record and send voice messages. The emotion, capture, image and voice-record handlers first
 * check SendingCondition and do nothing when it is set and returns false. Voice recording is split
 * over three handlers that share audioTimer, TalkRecordPanel and CommonWaveInReader.Instance:
 * record starts the wave reader and the timer, cancel stops both, and confirm ends the recording
 * and sends it to the user or group. TheRecordIsShow checks a message ID against the group records
 * that start at firstMsgID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Telrorix.ChatRendering;
using TalkBase;
using ESFramework;
using System.Drawing;
using OMCS.Passive.ShortMessages;
using Newtonsoft.Json;
using System.Threading;
using System.Timers;
using GaltaVex.Models;
using ESBasic.Loggers;
using OMCS.Passive;
using GaltaVex.Views;
using TalkBase.Client;
using ESBasic.ObjectManagement.Managers;
using System.Diagnostics.CodeAnalysis;
using System.CodeDom;

namespace GaltaVex.Controls
{
    /// <summary>
    /// ChatPanel.xaml 的交互逻辑
    /// </summary>
    public partial class ChatPanel : UserControl
    {
        /// <summary>
        /// 消息是否在当前显示的聊天记录中
        /// </summary>
        /// <returns></returns>
        internal bool TheRecordIsShow(string msgID)
        {
            // flag starts true when firstMsgID is null or empty, so every record is collected.
            // Otherwise collecting begins at the record whose GUID equals firstMsgID.
            bool flag = string.IsNullOrEmpty(this.firstMsgID);
            var list = new List<string>();
            ChatRecordPage page = null;
            // Only group units load a page. For any other unit type page stays null and the method
            // returns false.
            if (this.ChatUnit.UnitType == TalkBase.UnitType.Group)
            {
                page = (ChatRecordPage)CurrentChatRecordGetter.GetGroupChatRecordPage(ChatRecordTimeScope.All, this.ChatUnit.ID, int.MaxValue, 0);
            }

            if (page == null || page.Content.Count < 1)
            {
                return false;
            }

            // Example: records A, B, C with firstMsgID B give list [B, C], so msgID C returns true
            // and A returns false. A non-empty firstMsgID that matches no record leaves the list
            // empty, and the result is false.
            foreach (var record in page.Content)
            {
                if (string.Equals(record.GUID, this.firstMsgID))
                {
                    flag = true;
                }
                if (flag)
                {
                    list.Add(record.GUID);
                }
            }
            return list.Contains(msgID);
        }

        private void SetHistoryChatMessageRecord(ChatRecordPage page, bool lastPage)
        {
            if (page == null || page.Content == null)
            {
                return;
            }
            // Every record in the page is passed to InsertChatMessage, in page order.
            foreach (var record in page.Content)
            {
                var flag = true;
                //解决重复消息，第一条是不重复则不处理
                if (flag)
                {
                    InsertChatMessage(record);
                }
            }
        }

        /// <summary>
        /// 提示消息被撤回
        /// </summary>
        /// <param name="msgID"></param>
        internal void ReCallMsg(string msgID, string operation)
        {
            try
            {
                // Any exception from the chat box is logged and swallowed, so a failed recall
                // notice does not reach the caller.
                this.chatBox.ReCallMsg(msgID, operation);
            }
            catch (Exception ex)
            {
                GlobalResourceManager.Logger.Log(ex, "聊天室Id【ReCallMsg】{msgID}", ErrorLevel.Standard);
            }
        }

        internal void EditLastWords()
        {
            // Invoke runs the focus change synchronously on the UI thread, so callers on other
            // threads can use this method.
            Application.Current.Dispatcher.Invoke(delegate
            {
                this.inputbox.Focus();
                return;
            });
        }

        #region 表情面板
        private void emotionButton_Click(object sender, RoutedEventArgs e)
        {
            // When SendingCondition is set and returns false, the click does nothing.
            if (this.SendingCondition != null && !this.SendingCondition.Invoke())
            {
                return;
            }
            // Each click toggles the panel. Focus then goes back to the input box so typing can
            // continue.
            if (this.emotionPanel.Visibility == Visibility.Visible)
            {
                this.emotionPanel.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.emotionPanel.Visibility = Visibility.Visible;
            }
            this.inputbox.Focus();
        }
        #endregion

        #region 截图

        private void captureScreenButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.SendingCondition != null && !this.SendingCondition.Invoke())
            {
                return;
            }

            CaptureScreen(false);
        }
        #endregion

        #region 发送图片消息
        /// <summary>
        /// 发送图片消息
        /// </summary>
        /// <param name="imagePath"></param>
        internal void SendImage4Path(string imagePath, System.Drawing.Bitmap bitmap = null)
        {
            try
            {
                // There is nothing to preview or send when both the path and the bitmap are
                // absent.
                if (string.IsNullOrEmpty(imagePath) && bitmap == null)
                {
                    return;
                }
                // The preview window gets its own clone, and a second clone is made for sending,
                // so the caller's bitmap is handed to neither. The image is sent only when
                // ShowDialog returns true. False or null skips the send.
                System.Drawing.Bitmap bitmap2 = (bitmap != null ? bitmap.Clone() : null) as System.Drawing.Bitmap;
                ImageSelectorWindow imageSelectorWindow = new ImageSelectorWindow(bitmap2, imagePath);
                bool? flag = imageSelectorWindow.ShowDialog();
                if (flag.GetValueOrDefault())
                {
                    System.Drawing.Bitmap bitmap3 = (bitmap != null ? bitmap.Clone() : null) as System.Drawing.Bitmap;
                    this.SendImageMessage(imagePath, bitmap3);
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the preview or the send are logged and not rethrown.
                GlobalResourceManager.Logger.Log(ex, "SendImageMessage", ErrorLevel.Standard);
            }
        }
        #endregion

        /// <summary>
        /// 语音消息录音按钮
        /// </summary>
        private void audioMessageButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.CheckAudioMessageController())
            {
                if ((this.SendingCondition == null || this.SendingCondition.Invoke()))
                {
                    try
                    {
                        // The timer is created once and then reused. Elapsed is attached only at
                        // creation, so later recordings do not add duplicate handlers. The 1000 ms
                        // interval makes it tick once a second.
                        if (this.audioTimer == null)
                        {
                            this.audioTimer = new System.Timers.Timer();
                            this.audioTimer.Interval = 1000.0;
                            audioTimer.Elapsed += new ElapsedEventHandler(this.AudioTimer_Elapsed);
                        }
                        //开始录音
                        this.TalkRecordPanel.Visibility = System.Windows.Visibility.Visible;
                        CommonWaveInReader.Instance.StartWave();
                        this.audioTimer.Start();
                    }
                    catch (Exception ex)
                    {
                        // A failure to start is shown as a message box with the full exception
                        // text.
                        MessageBox.Show(ex.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// 语音消息取消按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void audioMessageCancelButton_Click(object sender, RoutedEventArgs e)
        {
                // Cancelling stops the timer and the wave reader, and whatever EndWave returns is
                // discarded.
                this.CancleAudioTimer();
                this.TalkRecordPanel.Visibility = System.Windows.Visibility.Collapsed;
                CommonWaveInReader.Instance.EndWave();
        }

        /// <summary>
        /// 语音消息确认按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void audioMessageComfirmButton_Click(object sender, RoutedEventArgs e)
        {
            // The confirm work is marshalled synchronously onto the main window's dispatcher
            // thread.
            App.MainWindow.Dispatcher.Invoke((Action)UiSafeAudioMessageComfirmButton_Click);
        }

        /// <summary>
        /// 语音消息确认按钮
        /// </summary>
        private void UiSafeAudioMessageComfirmButton_Click()
        {
            AudioMessage audioMessage = null;
            String guid = null;
            ChatMessageRecord message = null;

            //取消录音UI及闹钟
            this.CancleAudioTimer();

            // The timer is cancelled before this check, so it stops even when no recording is
            // active. In that case TalkRecordPanel keeps its current visibility.
            if (!CommonWaveInReader.IsRecording)
            {
                return;
            }

            audioMessage = (AudioMessage)CommonWaveInReader.Instance.EndWave();
            if (audioMessage == null)
            {
                MessageBox.Show("没有录制到语音");
                this.TalkRecordPanel.Visibility = System.Windows.Visibility.Collapsed;
                return;
            }

            // The playback events are hooked before sending, so playing the item later from the
            // chat box reports back to this panel.
            audioMessage.PlayFinished += new ESBasic.CbGeneric<AudioMessage>(this.msg_PlayFinished);
            audioMessage.PlayInterrupted += new ESBasic.CbGeneric<AudioMessage>(this.msg_PlayInterrupted);
            this.TalkRecordPanel.Visibility = System.Windows.Visibility.Collapsed;

            guid = Guid.NewGuid().ToString();
            // IsUser chooses between the direct send and the group send. Both get the same newly
            // generated GUID.
            if (this.ChatUnit.IsUser)
            {
                message = App.ResourceCenter.ClientOutter.SendAudioMessage((string)this.ChatUnit.ID, audioMessage, guid);
            }
            else
            {
                message = App.ResourceCenter.ClientOutter.SendGroupAudioMessage((string)this.ChatUnit.ID, audioMessage, guid);
            }

            // A null record means the send failed. The panel is already hidden, and nothing is
            // added to the chat box.
            if (message == null)
            {
                MessageBox.Show("语音消息发送失败");
                return;
            }

            AppendSendTime(DateTime.Now);
            // Tag ties the audio object to the record's GUID. The displayed length is LengthMS /
            // 1000 + 1 with integer division: 2500 ms gives 3 and 3000 ms gives 4.
            audioMessage.Tag = message.GUID;
            ((Telrorix.ChatRendering.IChatRender)this.chatBox).AddChatItemAudio(message.GUID, message.SpeakerID, audioMessage.LengthMS / 1000 + 1, audioMessage, null);
            // The layout is updated before scrolling so the new audio item is measured and the
            // scroll reaches it.
            this.chatBox.UpdateLayout();
            this.ScrollToEnd();
        }
        #region 引用消息

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Clearing reference and hiding quoteGd cancels the quoted message for the next send.
            this.reference = null;
            this.quoteGd.Visibility = System.Windows.Visibility.Collapsed;
        }

        #endregion

        private void MessageRecord_Click(object sender, RoutedEventArgs e)
        {
            // chatRecordManager keeps one record window per chat unit ID. An existing window is
            // shown again; otherwise a new one is registered first and then shown.
            FlatChatRecordWindow flatChatRecordWindow = App.MainWindow.chatRecordManager.Get((string)this.ChatUnit.ID);
            if (flatChatRecordWindow != null)
            {
                flatChatRecordWindow.Show();
                return;
            }
            FlatChatRecordWindow flatChatRecordWindow2 = new FlatChatRecordWindow((string)this.ChatUnit.ID);
            App.MainWindow.chatRecordManager.Add((string)this.ChatUnit.ID, flatChatRecordWindow2);
            flatChatRecordWindow2.Show();
        }

		private void ImageButton_Click(object sender, RoutedEventArgs e)
		{
			if (this.SendingCondition != null && !this.SendingCondition.Invoke())
			{
				return;
			}
			// The file dialog starts in the common pictures folder, filtered by ImageExtensions.
			// With a null bitmap, an empty or null path makes SendImage4Path return at once.
			string imagePath = ESBasic.Helpers.FileHelper.GetFileToOpen2("选择要发送的图片", Environment.GetFolderPath(Environment.SpecialFolder.CommonPictures), EvteMex.GlobalConsts.ImageExtensions);
			this.SendImage4Path(imagePath, null);
		}

        private void TextBlock_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
			// Shows screenShotSetBorder and moves keyboard focus to sendMessage.
			this.screenShotSetBorder.Visibility = System.Windows.Visibility.Visible;
			this.sendMessage.Focus();
        }
    }
}
