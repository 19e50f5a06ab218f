using System;
using System.Collections.Generic;
using System.IO;
using System.Media;
using System.Windows;
using System.Windows.Interop;
using ESPlus.Rapid;
using EvteMex;
using GaltaVex.Controller;
using TalkBase;
using TalkBase.Client;
using TalkBase.NetCore.Client;

namespace GaltaVex.Views
{
    /// <summary>
    /// MainWindow 的初始化：登录成功后由 App 调用 Initialize。
    /// </summary>
    public partial class MainWindow : Window, IUnitInfoProvider, ITwinkleNotifySupporter
    {
        #region 初始化
        /// <summary>
        /// 登录成功后调用：建立托盘、聊天窗体控制器，挂上引擎与缓存的事件，然后加载缓存（完成后触发 ClientGlobalCache_BatchLoadCompleted）。
        /// </summary>
        internal void Initialize()
        {
            IRapidPassiveEngine engine = App.PassiveEngine;
            this.resourceCenter = App.ResourceCenter;
            this.MyID = engine.CurrentUserID;
            SystemSettings.Singleton.CreatePersonDirectory(this.MyID);

            #region 托盘
            System.Windows.Forms.ContextMenuStrip menu = new System.Windows.Forms.ContextMenuStrip();
            menu.Items.Add("打开主面板", null, (s, e) => this.ShowFromTray());
            menu.Items.Add("退出", null, (s, e) => this.Exit());
            this.twinkleNotifyIcon1 = new TwinkleNotifyIcon(this, menu);
            this.twinkleNotifyIcon1.IconClicked += this.ShowFromTray;
            this.twinkleNotifyIcon1.UnhandleMessageClicked += this.twinkleNotifyIcon1_UnhandleMessageClicked;
            #endregion

            #region 聊天窗体
            chatFormController = new SeperateController();
            chatFormController.FormCreated += this.chatFormController_ChatFormCreated;
            this.event2ChatFormBridge = new Event2ChatFormBridge<ZaltaVex, OrayGroup, OrayOrganization>(this.resourceCenter, chatFormController);
            #endregion

            #region 引擎与缓存的事件
            engine.ConnectionInterrupted += this.rapidPassiveEngine_ConnectionInterrupted;
            engine.RelogonCompleted += this.rapidPassiveEngine_RelogonCompleted;
            engine.BasicOutter.BeingKickedOut += this.BasicOutter_BeingKickedOut;
            engine.FileOutter.FileRequestReceived += this.fileOutter_FileRequestReceived;
            engine.FileOutter.FileResponseReceived += this.fileOutter_FileResponseReceived;
            this.resourceCenter.ClientGlobalCache.BatchLoadCompleted += this.ClientGlobalCache_BatchLoadCompleted;
            this.resourceCenter.ClientGlobalCache.OfflineChatMessageSendCompleted += this.ClientGlobalCache_OfflineChatMessageSendCompleted;
            this.resourceCenter.ClientGlobalCache.MyInfoChanged += (user) => this.MyInfoChange4OtherDevice();
            this.resourceCenter.TalkBaseHandler.AddFriendRequestReceived += this.TalkBaseHandler_AddFriendRequestReceived;
            this.resourceCenter.TalkBaseHandler.AddFriendRequestHandled += this.TalkBaseHandler_AddFriendRequestHandled;
            this.resourceCenter.TalkBaseHandler.AddGroupRequestReceived += this.TalkBaseHandler_AddGroupRequestReceived;
            this.resourceCenter.TalkBaseHandler.AddGroupRequestHandled += this.TalkBaseHandler_AddGroupRequestHandled;
            #endregion

            // 窗口句柄有了以后才能注册热键
            this.SourceInitialized += this.MainWindow_SourceInitialized;
            this.Show();

            this.reconnecting = true;
            this.resourceCenter.Initialize(engine, Path.Combine(SystemSettings.SystemSettingsDir, this.MyID));
        }

        private void MainWindow_SourceInitialized(object sender, EventArgs e)
        {
            this.handle = new WindowInteropHelper(this).Handle;
            HwndSource.FromHwnd(this.handle).AddHook(new HwndSourceHook(this.WndProc));
            this.AppRegisterHotKey();
        }

        /// <summary>
        /// 按系统设置中的热键重新注册。
        /// </summary>
        internal void AppRegisterHotKey()
        {
            if (this.handle == IntPtr.Zero)
            {
                return;
            }
            UnregisterHotKey(this.handle, HotKey_Event_Key);
            HotKeyModel hotKey = SystemSettings.Singleton.HotKeyData;
            RegisterHotKey(this.handle, HotKey_Event_Key, hotKey.fsModifiers, hotKey.vk);
        }

        /// <summary>
        /// 登录后把上次存下的最近会话（顺序与未读数）放回最近会话，最后一句话取自本地聊天记录。
        /// </summary>
        private void LoadChatRecordWhenFirstLogin()
        {
            ILastWordsComputer computer = new DefaultLastWordsComputer<ZaltaVex, OrayGroup, OrayOrganization>(this.resourceCenter);
            List<string> recentIDs = this.resourceCenter.ClientGlobalCache.LoadUserLocalCache(this.unReadMsgCount);
            this.Dispatcher.Invoke(new Action(() =>
            {
                for (int i = recentIDs.Count - 1; i >= 0; i--)
                {
                    IUnit unit = this.resourceCenter.ClientGlobalCache.GetUnit(recentIDs[i]);
                    if (unit == null)
                    {
                        continue;
                    }
                    ChatRecordPage page = unit.IsUser
                        ? this.resourceCenter.ChatRecordGetter.GetChatRecordPage(ChatRecordTimeScope.All, this.MyID, unit.ID, 1, 0)
                        : this.resourceCenter.ChatRecordGetter.GetGroupChatRecordPage(ChatRecordTimeScope.All, unit.ID, 1, 0);
                    unit.LastWordsRecord = page.Content.Count > 0 ? new LastWordsRecord(page.Content[0]) : null;
                    this.recentListBox.LastWordChanged(unit, computer.GetLastWords(unit), true);
                }
                this.SetRedDot4UnReadMsg(this.unReadMsgCount.Count > 0);
            }));
        }

        /// <summary>
        /// 历史消息是否显示时间：聊天面板在每条历史消息前显示它的时间，只有缩略图已不在的图片不显示（同 ChatPanel.CheckAppendSystemTime）。
        /// </summary>
        internal bool ShowTimeOfHistoryMessage(ChatMessageRecord record)
        {
            return !(record.ChatMessageType == 1 && !File.Exists(record.ThumbnailUrl));
        }
        #endregion

        #region 托盘与提示音
        private void ShowFromTray()
        {
            this.Show();
            if (this.WindowState == WindowState.Minimized)
            {
                this.WindowState = WindowState.Normal;
            }
            this.Activate();
        }

        private void twinkleNotifyIcon1_UnhandleMessageClicked(string unitID)
        {
            this.ShowFromTray();
            chatFormController.GetForm(unitID, true);
        }

        /// <summary>
        /// 新消息提示音（系统设置中可关闭）。
        /// </summary>
        private void PlayNotifyAudio()
        {
            if (SystemSettings.Singleton.PlayAudio4Message)
            {
                SystemSounds.Asterisk.Play();
            }
        }

        /// <summary>
        /// 闪烁前在界面线程中判断：该好友的聊天不是当前显示的聊天时才闪烁。
        /// </summary>
        private class TwinkleCache
        {
            public MainWindow owner;
            public string userID;
            public bool isLoad;

            public void Set()
            {
                this.isLoad = !this.owner.IsExistChildFormLink(this.userID);
            }
        }
        #endregion

        #region 直播
        /// <summary>
        /// 换成新的直播地址并播放。
        /// </summary>
        private void UpdateRtspUrl(string rtspUrl)
        {
            this.Video_url = rtspUrl;
            this.ConfigVideoOption(true);
        }

        /// <summary>
        /// 每秒检查一次：播放器被停掉（断流）后按当前地址重新播放。
        /// </summary>
        private void ur()
        {
            LibVLCSharp.Shared.MediaPlayer mediaPlayer = this.liveViewGrid.VideoView.MediaPlayer;
            if (mediaPlayer == null || mediaPlayer.IsPlaying || string.IsNullOrEmpty(this.Video_url))
            {
                return;
            }
            this.stopedSec = 0;
            this.ConfigVideoOption(false);
        }
        #endregion

        #region 好友申请
        private void TalkBaseHandler_AddFriendRequestReceived(string requesterID, string comment)
        {
            GlobalResourceManager.UiSafeInvoker.ActionOnUI(() =>
            {
                this.NotifyTip.Visibility = Visibility.Visible;
                this.settingControl.NotifyTip.Visibility = Visibility.Visible;
                this.twinkleNotifyIcon1.AddNotify(requesterID);
                if (this.noty != null)
                {
                    this.noty.OnAddFriendRequestReceived(requesterID, comment);
                }
            });
        }

        /// <summary>
        /// 好友申请已被处理：isRequester 为 true 时是我发出的申请有了结果，否则是我在别的设备上处理了收到的申请。
        /// </summary>
        private void TalkBaseHandler_AddFriendRequestHandled(string friendID, bool isRequester, bool isAgreed)
        {
            GlobalResourceManager.UiSafeInvoker.ActionOnUI(() =>
            {
                if (this.noty == null)
                {
                    return;
                }
                if (isRequester)
                {
                    this.noty.OnHandleAddFriendRequestRequsted(friendID, isAgreed);
                }
                else
                {
                    this.noty.OnHandleAddFriendRequestReceived(friendID, isRequester, isAgreed);
                }
            });
        }
        #endregion

        #region 入群申请
        private void TalkBaseHandler_AddGroupRequestReceived(string requesterID, string groupID, string comment)
        {
            GlobalResourceManager.UiSafeInvoker.ActionOnUI(() =>
            {
                this.NotifyTip.Visibility = Visibility.Visible;
                this.settingControl.NotifyTip.Visibility = Visibility.Visible;
                this.twinkleNotifyIcon1.AddNotify(requesterID);
                if (this.noty != null)
                {
                    this.noty.OnAddGroupRequestReceived(requesterID, groupID, comment);
                }
            });
        }

        /// <summary>
        /// 我的入群申请已被处理：同意时群由 GroupChanged 加入群列表，拒绝时提示我。
        /// </summary>
        private void TalkBaseHandler_AddGroupRequestHandled(string requesterID, string groupID, bool isAgreed)
        {
            if (isAgreed)
            {
                return;
            }
            OrayGroup group = this.resourceCenter.ClientGlobalCache.GetGroup(groupID);
            string groupName = group == null ? groupID : group.Name;
            // 不等提示框关闭：引擎的线程接着处理后来的消息
            this.Dispatcher.BeginInvoke(new Action(() => CommonHelper.ShowToolTip(string.Format("加入群{0}的申请被拒绝", groupName))));
        }
        #endregion
    }
}
