/*
 * Partial MainWindow logic that switches side panels, starts or hides a LibVLC live stream, and
 * checks whether the right-hand chat area shows a given id. Nearly all UI work is marshalled
 * through Dispatcher.Invoke, which blocks the caller until the UI thread has run it; only
 * SetPushStackPanelVisibility uses InvokeAsync. OnConfigVideo stores the address in Video_url,
 * lays out the player and calls ShowPlayVideo. ConfigVideoOption later reads Video_url, replaces
 * the shared media field and plays it on the live view.
 */
using System;
using System.Diagnostics.Tracing;
using System.Runtime;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Threading;
using LibVLCSharp.Shared;
using OMCS.Passive;
using GaltaVex.Views;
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
        /// <summary>
        /// Casts sender to UserControl, so a sender of any other type throws InvalidCastException
        /// inside the dispatcher call; the matching button's own panel is never made visible here,
        /// only the other panels are collapsed.
        /// </summary>
        void ChangeView(object sender, System.Windows.Controls.UserControl Control)
        {
            Dispatcher.Invoke(() =>
            {
                var view = (System.Windows.Controls.UserControl)sender;
                // A hidden sender leaves every panel as it was.
                if (view.Visibility != Visibility.Visible)
                {
                    return;
                }

                switch (view.Name)
                {

                    // For example "friendTreeButton" collapses the recent, group, org and setting
                    // panels but leaves friendListBox untouched; a name that matches no case
                    // changes nothing.
                    case "friendTreeButton":
                        recentListBox.Visibility = Visibility.Collapsed;
                        groupListBox.Visibility = Visibility.Collapsed;
                        orgViewBox.Visibility = Visibility.Collapsed;
                        settingControl.Visibility = Visibility.Collapsed;
                        break;


                    case "groupButton":
                        recentListBox.Visibility = Visibility.Collapsed;
                        friendListBox.Visibility = Visibility.Collapsed;
                        orgViewBox.Visibility = Visibility.Collapsed;
                        settingControl.Visibility = Visibility.Collapsed;
                        break;
                    case "recentButton":
                        friendListBox.Visibility = Visibility.Collapsed;
                        groupListBox.Visibility = Visibility.Collapsed;
                        orgViewBox.Visibility = Visibility.Collapsed;
                        settingControl.Visibility = Visibility.Collapsed;
                        break;
                    case "settingButton":
                        recentListBox.Visibility = Visibility.Collapsed;
                        friendListBox.Visibility = Visibility.Collapsed;
                        groupListBox.Visibility = Visibility.Collapsed;
                        orgViewBox.Visibility = Visibility.Collapsed;
                        break;
                    case "orgNavagationButton":
                        recentListBox.Visibility = Visibility.Collapsed;
                        friendListBox.Visibility = Visibility.Collapsed;
                        groupListBox.Visibility = Visibility.Collapsed;
                        settingControl.Visibility = Visibility.Collapsed;
                        break;
                    default:
                        break;
                }
            });

        }
        private void OnConfigVideo(object rtspUrl)
        {
            Dispatcher.Invoke(() =>
            {
                // Only that exact string takes the else branch; null or a non-string argument
                // becomes null through the as cast, enters this branch and then falls back below.
                if (rtspUrl as string != "弹出")
                {
                    // A missing URL falls back to the default stream set in App.config instead of
                    // leaving the player empty.
                    if (string.IsNullOrEmpty(rtspUrl as string))
                    {
                        rtspUrl = MyWpf.LiveUrl;
                    }
                    RtspUrl.Text = rtspUrl as string;
                    Video_url = rtspUrl as string;//设置视频相关
                    // The player column takes all remaining width while the second column is fixed
                    // at 380, and collapsing border and grid leaves the player as the visible
                    // content.
                    columnA.Width = new GridLength(1, GridUnitType.Star);
                    columnB.Width = new GridLength(380);
                    border.Visibility = Visibility.Collapsed;
                    grid.Visibility = Visibility.Collapsed;
                    player.Visibility = Visibility.Visible;
                    ShowPlayVideo();
                }
                else
                {
                    player.Visibility = Visibility.Collapsed;
                    // Hiding the player also passes false to LiveSetSize so the layout is reset
                    // alongside.
                    LiveSetSize(false);
                }
            });
        }

        /// <summary>
        /// Rebuilds and plays the stream from Video_url; passing true first copies Video_url back
        /// into the address text box.
        /// </summary>
        private void ConfigVideoOption(bool isRefreshUrl)
        {
            Dispatcher.Invoke(() =>
            {
                if (isRefreshUrl)
                {
                    RtspUrl.Text = Video_url;
                }
                // With no address it returns before the old media is disposed, so whatever is
                // already playing keeps playing.
                if (string.IsNullOrEmpty(Video_url))
                {
                    return;
                }

                // The previous Media is disposed before being replaced so the field holds only the
                // current stream.
                if (media != null)
                    media.Dispose();

                media = new Media(_libvlc, Video_url, FromType.FromLocation);
                // These options apply to this Media only; the two caching values keep the buffer
                // small for live playback.
                media.AddOption(":sout-all");
                media.AddOption(":sout-keep");
                media.AddOption(":no-sout-rtp-sap");
                media.AddOption(":no-sout-standard-sap");
                media.AddOption(":sout-mms-caching=10");
                media.AddOption(":live-caching=10");


                liveViewGrid.VideoView.MediaPlayer.Play(media);
            });

        }

        /// <summary>
        /// 推送区 显示与隐藏
        /// </summary>
        /// <param name="visibility"></param>
        internal void SetPushStackPanelVisibility(Visibility visibility)
        {
            // InvokeAsync queues the change and returns at once, so a caller on another thread is
            // not blocked and the visibility changes later.
            Dispatcher.InvokeAsync(() =>
            {
                this.pushStackPanel.Visibility = visibility;
            });
        }
    }

    partial class MainWindow
    {
        /// <summary>
        /// Returns true only when the right-hand content is an IOwnerChatForm whose ChatFormId
        /// equals userID; isLoad holds the inverse of that answer.
        /// </summary>
        private bool IsExistChildFormLink(string userID)
        {
            bool isLoad = true;
            Dispatcher.Invoke(() =>
            {
                IOwnerChatForm temp = this.TalkCoumRight.Content as IOwnerChatForm;
                if (temp != null && temp.ChatFormId() == userID)
                {
                    isLoad = false;
                }
            });
            return !isLoad;
        }
    }

    partial class MainWindow
    {
        #region IUnitInfoProvider 成员
        /// <summary>
        /// 指定单位 是不是当前对话窗口
        /// </summary>
        /// <param name="unit"></param>
        /// <returns></returns>
        bool IUnitInfoProvider.CheckUnitIsCurrentChatForm(IUnit unit)
        {
            // A null unit returns false without touching the dispatcher.
            if (unit == null)
            {
                return false;
            }
            object content = null;
            // Only the Content read needs the UI thread; the type check and id comparison run on
            // the calling thread afterwards.
            Dispatcher.Invoke(() =>
            {
                content = TalkCoumRight.Content;
            });
            // Null content or content that is not a chat form returns false.
            if (!(content is IOwnerChatForm))
            {
                return false;
            }
            IOwnerChatForm chatForm = content as IOwnerChatForm;
            return unit.ID == chatForm.ChatFormId();
        }
        #endregion
    }
}
