/*
 * Drives the live-video panel and offline chat history of the main window. A timer callback and
 * the player's position events share the counter stopedSec, so the player is stopped once playback
 * stops advancing. Group administrator or creator rights decide whether the stream URL box is
 * editable, and a one-shot flag decides whether leaving it keeps or reverts the text. LiveSetSize
 * switches between full-window and normal layouts and is called from the scale button, the Escape
 * key and CheckPalyerIsWantCollapsed. Offline records are queued onto the UI thread, then inserted
 * into the matching chat panel.
 */
using ESBasic.Loggers;
using LibVLCSharp.Shared;
using EvteMex;
using GaltaVex.Controls;
using GaltaVex.Controls.GuidePage;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TalkBase;
using TalkBase.Client;
using TalkBase.Client.Application;

namespace GaltaVex.Views
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window, IUnitInfoProvider, ITwinkleNotifySupporter
    {
        #region Methods

        /// <summary>
        /// Stall watchdog: each tick raises stopedSec unless there is no player or the count has
        /// reached 10. MediaPlayer_PositionChanged resets it to 0, so after ten ticks without a
        /// position change the player is stopped. Until a position change arrives, every later tick
        /// calls Stop again without counting further.
        /// </summary>
        void palyerTimer2_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            GlobalResourceManager.UiSafeInvoker.BeginActionOnUI(() =>
             {
                 if (liveViewGrid.mediaPlayer == null)
                     return;

                 if (stopedSec >= 10)
                 {
                     liveViewGrid.mediaPlayer.Stop();
                     return;
                 }


                 // On every path through this block the counter is still raised. The branches only
                 // add a stop check for a playing stream that reports no duration or no elapsed
                 // time.
                 if (liveViewGrid.mediaPlayer.IsPlaying)
                 {
                     if (liveViewGrid.mediaPlayer.Media.Duration == 0)
                     {
                         if (stopedSec >= 15)
                         {
                             liveViewGrid.mediaPlayer.Stop();
                         }
                         stopedSec++;
                         return;
                     }
                     else
                     {
                         if (liveViewGrid.mediaPlayer.Time == 0)
                         {
                             if (stopedSec >= 15)
                             {
                                 liveViewGrid.mediaPlayer.Stop();
                             }
                             stopedSec++;
                             return;
                         }
                     }
                 }

                 stopedSec++;
             });
        }


        /// <summary>
        /// 视频开始播放的事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MediaPlayer_Opening(object sender, EventArgs e)
        {
            GlobalResourceManager.Logger.LogWithTime("MediaPlayer_Opening");
        }

        private void MediaPlayer_PositionChanged(object sender, MediaPlayerPositionChangedEventArgs e)
        {
            // Any movement of the playback position shows the stream is alive, so the watchdog in
            // palyerTimer2_Elapsed counts again from zero.
            stopedSec = 0;
        }

        private void RstpUrl_GotFocus(object sender, RoutedEventArgs e)
        {
            var group = App.ResourceCenter.ClientGlobalCache.GetGroup(PageDataContext.CurChatID, false);
            // Only a group administrator or the group creator gets past this check to make RtspUrl
            // editable. Anyone else leaves the box unchanged, and LostFocus is raised on closeBtn
            // instead.
            if (!group.GetAdministratorIDList().Contains(MyID)
                && group.CreatorID != MyID)
            {
                closeBtn.RaiseEvent(new RoutedEventArgs(Button.LostFocusEvent));
                return;
            }

            RtspUrl.IsReadOnly = false;
        }

        #region 一块状态管理
        private void player_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                GlobalResourceManager.UiSafeInvoker.ActionOnUI(() =>
                {
                    // Applies the same rule as RtspUrl_GotFocus each time the player's visibility
                    // changes. Lookup failures are logged, not thrown.
                    if (!App.ResourceCenter.ClientGlobalCache.GetGroup(PageDataContext.CurChatID, false).GetAdministratorIDList().Contains(MyID)
                    && App.ResourceCenter.ClientGlobalCache.GetGroup(PageDataContext.CurChatID, false).CreatorID != MyID)
                    {
                        RtspUrl.IsReadOnly = true;
                    }
                    else
                    {
                        RtspUrl.IsReadOnly = false;
                    }
                });
            }
            catch (Exception ex) { GlobalResourceManager.Logger.Log(ex, "MainWindow.player_IsVisibleChanged", ErrorLevel.Standard); }
        }

        /// <summary>
        /// 被外部调用
        /// </summary>
        /// <param name="id"></param>
        internal void CheckPalyerIsWantCollapsed(string id)
        {
            //这里的判断为id就是为了避免开启状态老是切换
            if (PageDataContext.CurChatID == id
                && (player.Visibility == Visibility.Visible))
            {
                // Collapses the player only when id matches the chat on screen, so events for
                // other chats do not toggle it. The normal layout below is restored either way.
                player.Visibility = Visibility.Collapsed;
            }

            LiveSetSize(false);
        }
        #endregion


        /// <summary>
        /// 提醒可以更新视频了
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RtspUrl_LostFocus(object sender, RoutedEventArgs e)
        {
            // isUpdateRtspUrl is one-shot. When it is unset, edits are discarded and the text goes
            // back to Video_url. When it is set, the text is kept and the flag is cleared, so the
            // next focus loss reverts again.
            if (isUpdateRtspUrl == false)
            {
                RtspUrl.Text = Video_url;
            }
            else
            {
                isUpdateRtspUrl = false;
            }

        }


        internal void IsShowRstpUrl(string groupID)
        {
            GlobalResourceManager.UiSafeInvoker.ActionOnUI(() =>
            {
                RtspUrl.Text = "";
            });
        }




        /// <summary>
        /// 插⼊离线消息记录
        /// </summary>
        /// <param name="messageRecords"></param>
        /// <param name="destID"></param>
        internal void InsertOfflineRecord(List<ChatMessageRecord> messageRecords, string destID)
        {
            // Queued without waiting. The list itself is handed over, and
            // UISafe_InsertOfflineRecord later reverses it in place, so the caller sees its order
            // changed.
            GlobalResourceManager.UiSafeInvoker.BeginActionOnUI(() =>
            {
                this.UISafe_InsertOfflineRecord(messageRecords, destID);
            });
        }


        internal void UISafe_InsertOfflineRecord(List<ChatMessageRecord> messageRecords, string destID)
        {

            List<IOwnerChatForm> forms = ChatFormController.GetAllForms();

            // Only the first form whose id equals destID receives the records. When no form
            // matches, nothing is inserted.
            var form = forms.Find((x) => { return x.ChatFormId() == destID; });


            if (form != null)
            {
                ChatPanel chatPanel = (ChatPanel)form.GetChatPanel();
                bool isAssistant = chatPanel.IsAssistant;
                // Reversing and then inserting each record at index 0 keeps the list's own order
                // above the existing messages. For example, [A,B,C] becomes [C,B,A], and the three
                // inserts give [C], then [B,C], then [A,B,C].
                messageRecords.Reverse();//倒序查询, 正序插入
                foreach (ChatMessageRecord record in messageRecords)
                {

                    chatPanel.InsertChatMessage(
                        record,
                        0
                        , isAssistant);
                }
                // Redraws only when this panel belongs to the chat on screen.
                if (chatPanel.ChatUnit.ID == PageDataContext.CurChatID)
                {
                    chatPanel.chatBox.RefreshUI();
                }
            }

            return;
        }


        /// <summary>
        /// 解析表情。
        /// </summary>
        /// <param name="record"></param>
        /// <returns></returns>
        internal string ParseChatMessageRecord(ChatMessageRecord record)
        {
            string returnStr = record.ContentString;
            // Each key is a character index in ContentString. The single character there is
            // replaced by "i-" and the value padded to three digits, so 5 becomes "i-005".
            List<uint> keys = record.GetEmotionDic().Keys.ToList();

            //足够长就先倒叙，首元素才是最大
            //正序的时候末位数，首位数会读取替换表情代码错误。
            keys.Reverse();

            // Each replacement makes the string four characters longer, so indices must be
            // processed from high to low to keep the lower ones valid. For example, "x#y#" with
            // keys 1→7 and 3→12 becomes "x#yi-012" and then "xi-007yi-012". An index past the end
            // makes Remove throw.
            foreach (var index in keys)
            {
                returnStr = returnStr.Remove((int)index, 1);
                returnStr = returnStr.Insert((int)index, @"i-" + record.GetEmotionDic()[index].ToString().PadLeft(3, '0'));
            }

            return returnStr;
        }


        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
        }


        /// <summary>
        /// 创建引导窗体
        /// </summary>
        private void IsOpenHintWindows()
        {
            try
            {
                var user = App.ResourceCenter.ClientGlobalCache.CurrentUser;
                DateTime applyDateTime = user.GetCreateTime();
                //注册时间转成标准格式
                var applyDateTimeFormat = applyDateTime.ToString("yyyy-MM-dd HH:mm:ss");
                DateTime now = DateTime.Now;
                //30秒取反引导页不显示
                bool nowFirst = now.AddSeconds(-30) > user.GetCreateTime();
                //这里有个需求是新用户
                if (CommonOptions.InitialOptions.IsDoGuide != true)
                {
                    if (nowFirst == true)
                    {
                        //引导窗体
                        List<GuideModel> staticDataResource
                            = new List<GuideModel>();
                        // The guide has a single step pointing at the group list's search border.
                        staticDataResource.Add(new GuideModel { Element = groupListBox.SearchBorder, Content = App.GetString("Created_An_Groups") });

                        GuideWindow guideWindow = new GuideWindow(this, staticDataResource);

                        // ShowDialog blocks, so the group list setup below runs only after the
                        // guide closes.
                        guideWindow.ShowDialog();
                    }
                }
                App.MainWindow.GroupBtn.IsChecked = true;
                // On the first call LeftListControl is null, so the group list is shown, opened
                // and flagged as first login. Later calls collapse whatever list is set.
                if (LeftListControl == null)
                {
                    LeftListControl = groupListBox;
                    groupListBox.Visibility = Visibility.Visible;
                    Click_Open_GroupListBox(null, null);
                    isFirstLogin2Register = true;
                }
                else
                {
                    //第二次显示不需要引导直接收起
                    LeftListControl.Visibility = Visibility.Collapsed;
                }

            }
            catch (Exception ex)
            {
                // Failures are both shown to the user and logged.
                MessageBoxWindow.Show(ex.ToString());

                GlobalResourceManager.Logger.Log(ex, "新消息。。", ErrorLevel.Standard);
            }
            return;
        }

        #endregion Methods


        #region Event
        /// <summary>
        /// 释放文件。
        /// </summary>
        private void ReleaseFileEvents()
        {
            // Empties the chat box of every form known to chatFormController.
            List<IOwnerChatForm> forms = chatFormController.GetAllForms();
            foreach (IOwnerChatForm form in forms)
            {
                ChatPanel chatPanel = (ChatPanel)form.GetChatPanel();
                chatPanel.chatBox.Clear();
            }

            return;
        }

        /// <summary>
        /// 标题扩大按钮控件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The button content "scale" selects full screen, and any other text restores the
            // normal layout. The content must be non-null for ToString.
            string text = liveControlSize.Content.ToString();

            LiveSetSize(text == "scale");
        }


        internal void LiveSetSize(bool fullScreen)
        {
            //标题栏是否显示
            menuGrid.Visibility = fullScreen ? Visibility.Collapsed : Visibility.Visible;

            // Full screen puts liveViewGrid in column 0 spanning 2, makes the player span 3, hides
            // menuGrid and maximizes the window. Normal puts it in column 1 spanning 1, makes the
            // player span 2 and restores the window.
            int colIndex;
            int colSpan;
            int playerColSpan;
            int playerWidth = 0;
            //全屏
            if (fullScreen)
            {
                playerColSpan = 3;
                colIndex = 0;
                colSpan = 2;
            }
            else
            {
                playerColSpan = 2;
                colIndex = 1;
                colSpan = 1;
            }


            bool enshur;
            // The first video column gets 30 pixels only in full screen while noPlayerVideo is
            // collapsed. Otherwise its width is 0.
            if ((liveViewGrid.noPlayerVideo.Visibility == Visibility.Collapsed))
            {
                enshur = true;
            }
            else
            {
                enshur = false;
            }

            if (enshur)
            {
                playerWidth = fullScreen ? 30 : 0;
            }

            liveViewGrid.videoGrid.ColumnDefinitions[0].Width = new GridLength(playerWidth, GridUnitType.Pixel);
            Grid.SetColumn(liveViewGrid, colIndex);
            Grid.SetColumnSpan(liveViewGrid, colSpan);
            Grid.SetColumnSpan(player, playerColSpan);

            this.WindowState = fullScreen ? WindowState.Maximized : WindowState.Normal;


        }


        /// <summary>
        /// 快捷键
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPreviewKeyUp(KeyEventArgs e)
        {
            base.OnPreviewKeyUp(e);
            //如果按键esc,并且视频显示，在视频状态下按下esc触发缩小视频
            if ((e.Key == Key.Escape) && player.Visibility == Visibility.Visible)
            {
                // Escape leaves full screen only while the player is visible. The base handler
                // runs first.
                LiveSetSize(false);
            }


        }


        private void ClientGlobalCache_OfflineChatMessageSendCompleted()
        {
            GlobalResourceManager.UiSafeInvoker.BeginActionOnUI(() =>
            {
            });
        }



        #endregion Event

    }

}
