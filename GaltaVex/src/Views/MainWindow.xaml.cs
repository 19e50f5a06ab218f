/*
 * Carries reconnect, connection-loss and file-transfer notices from the network engines to the
 * tray icon and the chat boxes of the main window. Engine callbacks arrive off the UI thread, so
 * each plain handler either drops the event or hands it to its do_ partner through
 * GlobalResourceManager.UiSafeInvoker or the window Dispatcher, and only the do_ methods touch
 * controls. State shared between the handlers is the cached current user and user list in
 * resourceCenter.ClientGlobalCache, the reconnecting, gotoReloadLogin and isFirstLogin2Register
 * flags, and FirstLoadOffline. A file request whose sender is the current user goes to the file
 * assistant or to a chat box keyed from the comment. A friend's file opens that friend's chat if
 * it is not already open.
 */
using ESBasic.ObjectManagement.Managers;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Timers;
using System.Threading;
using System.Threading.Tasks;
using ESPlus.Application.Basic;
using ESPlus.FileTransceiver;
using ESFramework;
using EvteMex;
using TalkBase;
using TalkBase.Client;
using GaltaVex.BackManagement;
using GaltaVex.Controller;
using GaltaVex.Controls;
using GaltaVex.ViewModels;
using System.Windows.Media.Effects;
using GaltaVex.Controls.Disk;
using System.Diagnostics.Contracts;

namespace GaltaVex.Views
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window, IUnitInfoProvider, ITwinkleNotifySupporter
    {
        #region Field
        internal bool IsShowPlayerVideo { get; set; }
        internal string GroupID2PlayerVideo { get; set; }
        internal string BroadcasterID { get; set; }

        private  UserStatus myStatus4Relogon ;
        /// <summary>
        /// When false, an interruption only shows Droppedlogo and returns. When true, the current
        /// user and every cached user are also marked offline, unless gotoReloadLogin is set.
        /// </summary>
        private bool reconnecting = false;
        private System.Windows.Size normalSize;
        internal string MyID;
        private bool isTextBoxDropFile;
        private bool isFirstLogin2Register;
        /// <summary>
        /// Receives senderID mapped to true when one of the user's own offline files arrives and
        /// the file assistant lookup returned no box.
        /// </summary>
        public ObjectManager<string, bool> FirstLoadOffline = new ObjectManager<string, bool>();//此文件为离线文件,下载此环境需要打开chatform
        internal bool IsTextBoxDropFile
        {
            set { this.isTextBoxDropFile = value; }
        }

        private ObjectManager<string, int> unReadMsgCount = new ObjectManager<string, int>();
        internal Controller.Event2ChatListBridge<ZaltaVex, OrayGroup, OrayOrganization> Event2ChatListBridge
        {
            get { return this.event2ChatListBridge; }
        }

        internal Controller.Event2ChatFormBridge<ZaltaVex, OrayGroup, OrayOrganization> Event2ChatFormBridge
        {
            get { return this.event2ChatFormBridge; }
        }

        private ResourceCenter<ZaltaVex, OrayGroup, OrayOrganization> resourceCenter;
        private GaltaVex.Controller.Event2ChatFormBridge<ZaltaVex, OrayGroup, OrayOrganization> event2ChatFormBridge;
        private GaltaVex.Controller.Event2ChatListBridge<ZaltaVex, OrayGroup, OrayOrganization> event2ChatListBridge;

        internal List<string> TopChatList
        {
            get { return this.topChatList; }
            set { this.topChatList = value; }
        }

        internal List<string> DontDisTurbList
        {
            get { return this.dontDisTurbList; }
            set { this.dontDisTurbList = value; }
        }

        private List<string> topChatList;
        private List<string> dontDisTurbList;

        internal double groupBoxWidth;
        internal double friendBoxWidth;
        internal NotifyControl noty;
        private bool isSystemSet;
        private object contentCopy;
        internal RadioButton radio;
        private UserControl leftListControl = null;//当前左侧显示的list	

        internal NotifyWindow notify;
        private BackMainWindow backMain;
        private MySelfNetWork mySelfNet;
        private MySelfNetWork commonNet;

        public MySelfNetWork MySelfNet
        {
            get { return mySelfNet; }
            set { mySelfNet = value; }
        }
        public MySelfNetWork CommonNet
        {
            get { return commonNet; }
            set { commonNet = value; }
        }
        public BackMainWindow BackMain
        {
            get { return backMain; }
            set { backMain = value; }
        }
        internal bool IsJump4ClickHeadImg;
        private AddGroup addGroup;
        private string parentOrgID;
        public AddGroup AddGroup
        {
            get { return addGroup; }
            set { addGroup = value; }
        }
        public string ParentOrgID
        {
            get { return parentOrgID; }
            set { parentOrgID = value; }
        }
        public RadioButton OrgBtn
        {
            get { return this.orgBtn; }
        }
        internal ObjectManager<string, UserInfoWindow> infoManager;
        private TwinkleNotifyIcon twinkleNotifyIcon1;
        internal TwinkleNotifyIcon TwinkleNotifyIcon
        {
            get { return this.twinkleNotifyIcon1; }
        }
        private static IChatFormController chatFormController;
        internal static IChatFormController ChatFormController
        {
            get { return chatFormController; }
        }
        public MainViewModel PageDataContext { get; set; }
        internal string Video_url { get; set; }
        /// <summary>
        /// Win32 call that binds a system-wide hotkey, given by an id, modifier flags and a virtual
        /// key, to the window handle; it returns false if the registration fails.
        /// </summary>
        [DllImportAttribute("user32.dll", EntryPoint = "RegisterHotKey")]
        public static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);
        [DllImportAttribute("user32.dll", EntryPoint = "UnregisterHotKey")]
        public static extern bool UnregisterHotKey(IntPtr hWnd, int id);
        internal ObjectManager<string, FlatChatRecordWindow> chatRecordManager;
        private System.Timers.Timer time4SaveRecentList = new System.Timers.Timer();

        private LibVLCSharp.Shared.LibVLC _libvlc;
        private bool coreInitize;
        private LibVLCSharp.Shared.Media media;
        private System.Timers.Timer palyerTimer;
        private System.Timers.Timer palyerTimer2;
        private bool gotoReloadLogin;
        private System.Windows.Threading.DispatcherTimer dTimer;
        public const int HotKey_Event_Key = 39320;
        private bool LockWndProc;
        private System.Windows.Threading.DispatcherTimer LockWndProcTimer;
        private System.Windows.Forms.ToolTip toolTip1;
        private bool IsFirstLoadOrg;
        private volatile int stopedSec;

        /// <summary>
        /// Writes the current user's ID and name into the tray icon notice, then sets the icon to
        /// the cached status. After a successful relogon that status has just been set to Online.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ShowLatestStatus()
        {
            this.twinkleNotifyIcon1.AnimateIcon_GB32(string.Format("【{0}】{1}可以聊天啦~", this.resourceCenter.ClientGlobalCache.CurrentUser.UserID, this.resourceCenter.ClientGlobalCache.CurrentUser.Name));
            this.twinkleNotifyIcon1.SetIconStatus(this.resourceCenter.ClientGlobalCache.CurrentUser.UserStatus);
        }

        /// <summary>
        /// The engine raises this on its own thread; the result is passed unchanged to the
        /// UI-thread handler.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void rapidPassiveEngine_RelogonCompleted(LogonResponse logonResponse)
        {
            GlobalResourceManager.UiSafeInvoker.ActionOnUI(this.do_rapidPassiveEngine_RelogonCompleted, logonResponse);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void do_rapidPassiveEngine_RelogonCompleted(LogonResponse logonResponse)
        {
            Console.Out.WriteLine("重连成功重新获取消息");
            // On any result other than Succeed only the tray notice changes, so Droppedlogo and
            // the cached statuses stay as the interruption left them.
            if (logonResponse.LogonResult != LogonResult.Succeed)
            {
                this.twinkleNotifyIcon1.AnimateIcon_GB32(string.Format("无法连接到服务器，请检查网络设置或联系管理员!", this.resourceCenter.ClientGlobalCache.CurrentUser.UserID, this.resourceCenter.ClientGlobalCache.CurrentUser.Name));
                Console.WriteLine("重连成功重新获取消息111");
                return;
            }

            Console.Out.WriteLine("重连成功");
            // Order matters: the status is set to Online before ShowLatestStatus reads it for the
            // icon, and the cached units are reloaded afterwards.
            Droppedlogo.Visibility = Visibility.Collapsed;
            this.resourceCenter.ClientGlobalCache.CurrentUser.UserStatus = UserStatus.Online;
            this.ShowLatestStatus();
            this.resourceCenter.ClientGlobalCache.ReloadAllUnits();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void rapidPassiveEngine_ConnectionInterrupted()
        {
            // The video or voice call ID is cleared on the engine thread before the UI work is
            // queued.
            CommonOptions.CallingID4VideoOrVoice = "";
            // InvokeAsync queues the UI update without blocking the engine thread that raised the
            // interruption.
            this.Dispatcher.InvokeAsync(this.do_rapidPassiveEngine_ConnectionInterrupted);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void do_rapidPassiveEngine_ConnectionInterrupted()
        {
            string eeinfo = "";
            // When a call was stopped, its reason is added to the tray notice.
            if (CommonOptions.StopCall)
            {
                eeinfo = "，关闭视频原因：" + CommonOptions.StopCallMsg;
            }
            this.twinkleNotifyIcon1.AnimateIcon_GB32(string.Format("直播连接中断了。{0}{1}{2}", this.resourceCenter.ClientGlobalCache.CurrentUser.UserID, this.resourceCenter.ClientGlobalCache.CurrentUser.Name, eeinfo));

            if (!this.reconnecting)
            {
                Droppedlogo.Visibility = Visibility.Visible;
                return;
            }
            //设置status为离线
            if (!this.gotoReloadLogin)
            {
                this.resourceCenter.ClientGlobalCache.CurrentUser.UserStatus = UserStatus.OffLine;
                this.twinkleNotifyIcon1.SetIconStatus(UserStatus.OffLine);
                foreach (ZaltaVex  item in this.resourceCenter.ClientGlobalCache.GetAllUser())
                {
                    item.UserStatus = UserStatus.OffLine;
                }
            }
            
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void fileOutter_FileRequestReceived(string projectID, string senderID, ClientType senderType, string projectName, ulong totalSize, ResumedProjectItem resumedFileItem, string comment)
        {
            ClientType type ;
            // A request passes only if it has a sender ID or a comment that parses to a user ID. A
            // request with an empty sender and an unparsable comment is dropped here and never
            // reaches the UI.
            if (string.IsNullOrEmpty(senderID) && Comment4OfflineFile.ParseUserID(comment, out type) == null)
            {
                return;
            }
            GlobalResourceManager.UiSafeInvoker.ActionOnUI(this.do_fileOutter_FileRequestReceived, projectID, senderID, senderType, projectName, totalSize, resumedFileItem, comment);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void do_fileOutter_FileRequestReceived(string projectID, string senderID, ClientType senderType, string projectName, ulong totalSize, ResumedProjectItem resumedFileItem, string comment)
        {
            
            ClientType clientType;
            // A file counts as offline exactly when its comment yields a real sender ID. The
            // clientType output is not used afterwards.
            string realSenderID = Comment4OfflineFile.ParseUserID(comment, out clientType);
            bool isOfflineFile = (realSenderID != null );   // 是否离线文件

            // True when the request comes from the current user's own ID, such as a file the user
            // sent to themself.
            bool isMyOffline = senderID == this.resourceCenter.ClientGlobalCache.CurrentUser.UserID;//是否我的离线文件
            //5.8.7	工作圈消息上传完成发送聊天消息
            //Main  方便群通知动态需要发送下载消息给自己
            #region 工作圈消息上传完成发送聊天消息

            if (isMyOffline)
            {
                string key = projectID;
                //5.8.7	工作圈消息上传完成发送聊天消息
                if (isOfflineFile)
                {
                    // For an offline file the chat key is the first non-empty piece of the comment
                    // split on OFFLINE_TAG. For a comment "A" + OFFLINE_TAG + "B" the key is "A";
                    // if the comment starts with the tag, the key is "B".
                    key = comment.Split(new string[] { Comment4OfflineFile.OFFLINE_TAG }, StringSplitOptions.RemoveEmptyEntries)[0];
                }
                string finalkey = key;

                FriendChatBox _this = null;

                // The file assistant form is fetched through the UI invoker, and its return value
                // decides which branch below runs.
                FileAssistantBox _box = (FileAssistantBox)GlobalResourceManager.UiSafeInvoker.ActionOnUI(
                    new Func<FileAssistantBox>(() =>
                    {
                        return (FileAssistantBox)chatFormController.GetFileAssistantForm(true);
                    }));
                if (_box != null)
                {
                    // Looks up an already open chat box under the derived key. This lookup never
                    // creates one, so _this stays null when no such chat is open.
                    _this = this.Dispatcher.Invoke(new Func<FriendChatBox>(() => ChatFormController.GetExistedForm(finalkey) as FriendChatBox)) as FriendChatBox;

                    // The sender's tray entry flashes only when the first-login registration phase
                    // is over and a matching chat box is already open.
                    if (!isFirstLogin2Register && _this != null)
                    {
                        GlobalResourceManager.UiSafeInvoker.ActionOnUI(new Action(() =>
                        {
                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                this.twinkleNotifyIcon1.AddFlash(senderID, senderType, 100);
                            }));
                        }));
                    }
                }
                else
                {
                    FirstLoadOffline.Add(senderID, true);

                    // True when the comment begins with the anonymity marker. A null comment
                    // counts as not anonymous.
                    bool isComment = comment != null && comment.StartsWith(Comment4OfflineFile.ANONYMITY_COMMENT);

                    // Outside the first-login phase, and for a non-anonymous comment, the
                    // assistant form is requested again. In the other cases the chat is keyed by
                    // projectID instead of the sender.
                    if (!isFirstLogin2Register && !isComment)
                    {
                        _box = (FileAssistantBox)chatFormController.GetFileAssistantForm(true);

                    }
                    else
                    {
                        senderID = projectID;
                    }
                    // GetForm with true returns a chat box for the key, opening one if needed. The
                    // delayed display below then has a target.
                    _this = ChatFormController.GetForm(senderID, true) as FriendChatBox;
                }
                if(_this != null)
                {
                    // The file is shown 200 ms later. The continuation runs on a pool
                    // thread, so it goes back through the Dispatcher before touching the chat box.
                    Task.Delay(200).ContinueWith(o =>
                    {
                        this.Dispatcher.Invoke(() =>
                        {
                            _this.FileRequestReceived(projectID, isOfflineFile);
                        });
                });
                }
            }
            #endregion

            // A friend's file whose chat is not open (an open chat shows it itself): the chat is
            // opened through the controller and the file is shown there.
            if (!isMyOffline && ChatFormController.GetExistedForm(senderID) == null)
            {
                FriendChatBox friendBox = ChatFormController.GetForm(senderID, true) as FriendChatBox;
                if (friendBox != null)
                {
                    friendBox.FileRequestReceived(projectID, isOfflineFile);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void fileOutter_FileResponseReceived(ITransferingProject project2, bool agreeReceive)
        {
            // Only responses whose project carries no comment are forwarded, so projects tagged
            // with a comment, such as offline files, are ignored here.
            TransferingProject project = (TransferingProject)project2;
            if(project.Comment == null)
            {
                GlobalResourceManager.UiSafeInvoker.ActionOnUI(this.do_fileOutter_FileResponseReceived, project, agreeReceive);
            }
            
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void do_fileOutter_FileResponseReceived(TransferingProject project, bool agreeReceive)
        {
            //  对端表示response，表示拒绝接收文件。通知聊天界面.
            FriendChatBox _this = (FriendChatBox)ChatFormController.GetForm(project.RemoteClientID, true);
            // Because GetForm is called with true, the remote client's chat box is opened if
            // needed. The project name and the accept flag are then shown there even when that
            // chat was closed.
            _this.HandleOfflineFileResultReceived(project.ProjectName, agreeReceive);
        }
        #endregion
        private bool isUpdateRtspUrl = false;
    }
}
