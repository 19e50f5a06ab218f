/*
 * Shows one conversation with a single friend as a WPF control and implements the chat-form
 * interface that the client's chat controller calls into. The userID constructor loads the friend
 * from the client cache and wires the chat panel. It also hooks file-transfer completion and
 * builds the remote disk, remote desktop, audio and video managers, each given this control and
 * the friend. Incoming messages, status changes and media requests are passed to the chat panel or
 * to the manager for that media type. Outgoing files go through the rapid passive engine's file
 * outter with a comment carrying the friend's id, and finished transfers that match this friend
 * are stored as chat records. Windows opened for this friend are tracked in tabPages by title, and
 * OnFormDeleted removes the completion handler again.
 */
#pragma warning disable
using ESFramework;
using System;
using ESFramework.Boost.NetworkDisk;
using ESPlus.Rapid;

using System.Collections.Generic;
using System.ComponentModel;


using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Linq;

using System.Threading;
using ESPlus.Application.FileTransfering;
using ESPlus.FileTransceiver;
using ESBasic.Loggers;
using TalkBase.Client.Application;


using EvteMex;
using TalkBase;
using TalkBase.Client;
using EvteMex.Resource;
using System.Linq.Expressions;
using GaltaVex.ViewModels;
using GaltaVex.Models;
using GaltaVex.Views;
using System.Windows.Ink;
using Lsj.Util.Win32;
using ESBasic.Security;
using System.Timers;
using GaltaVex.Controller;
using GaltaVex.Views.Boost;

namespace GaltaVex.Controls
{
    public partial class FriendChatBox : UserControl, IFriendChatForm<ZaltaVex>
    {
        public const string Token4ConvertToOfflineFile = "转为离线发送";
        /// <summary>
        /// Assigned in initialize from App.ResourceCenter; the cache, the persister and the file
        /// outter are all reached through it.
        /// </summary>
        private ResourceCenter<ZaltaVex, OrayGroup, OrayOrganization> resourceCenter;
        /// <summary>
        /// Title under which FileRequestReceived registers its entry in tabPages; lookups there
        /// compare titles exactly.
        /// </summary>
        private string Title_FileTransfer = "文件收发";
        /// <summary>
        /// Set only by the userID constructor and read once in initialize to fetch CurrentFriend;
        /// after that CurrentFriend.ID is used.
        /// </summary>
        private string friendID;
        /// <summary>
        /// The four managers are created in initialize with this control and the friend;
        /// HandleMediaCommunicate, OnMediaCommunicateAnswerOnOtherDevice and OnOffline dispatch to
        /// them.
        /// </summary>
        private RemoteDiskManager<ZaltaVex, OrayGroup, OrayOrganization> remoteDiskManager = null;
        private RemoteDesktopManager<ZaltaVex, OrayGroup, OrayOrganization> remoteDesktopManager = null;
        private AudioDialogManager<ZaltaVex, OrayGroup, OrayOrganization> audioDialogManager = null;
        private VideoDialogManager<ZaltaVex, OrayGroup, OrayOrganization> videoDialogManager = null;
        private ZaltaVex currentFriend;
        /// <summary>
        /// Both send paths check this before any dialog or send; when true only a tooltip is shown
        /// and nothing is sent.
        /// </summary>
        private bool isInHisBlackList = false;
        private ZaltaVexPlus adu;
        /// <summary>
        /// Replaced by a new ZaltaVexPlus on each FriendInfoChanged, the same object that becomes
        /// DataContext.
        /// </summary>
        public ZaltaVexPlus PageDataContext { get => adu; private set => adu = value; }
        /// <summary>
        /// Refreshed to the friend's display name on every FriendInfoChanged.
        /// </summary>
        public string PageTitle = "";

        #region 不同功能对应标签页

        public List<TabPageModel> TabPages { get => tabPages; set => tabPages = value; }
        /// <summary>
        /// One entry per title through UISafe_AddDisplayedPanel, which adds only when the title is
        /// absent; RemoveDisplayedPanel drops the entry so the title can be added again.
        /// </summary>
        private List<TabPageModel> tabPages = new List<TabPageModel>();  //界面上的各个选项卡
        /// <summary>
        /// Pairs a title with the window shown for it; Win is null for the file-transfer entry, so
        /// RemoveDisplayedPanel checks it before hiding.
        /// </summary>
        public class TabPageModel
        {
            public TabPageModel(string title, Window win)
            {
                this.Win = win;
                this.Title = title;
            }
            public string Title { get; set; }
            public Window Win { get; set; }
        }
        #endregion

        #region 文件发送


 
        /// <summary>
        /// Returns silently when not connected. A picked path that is a real image goes out as an
        /// image message through the chat panel; anything else starts a file transfer. Any
        /// exception from the dialog, the image check or the send start is logged and shown as a
        /// tooltip, and nothing is rethrown.
        /// </summary>
        public void SendFileOrFolder(bool isFolder)
        {
            if (!resourceCenter.Connected) return;

            try
            {
                //判断当前选择的好友是否在我的黑名单里面,在黑名单里面就不让发送文件了
                if (isInHisBlackList)
                {
                    CommonHelper.ShowToolTip("对方已将您拉入黑名单，暂无法与其建立连接");
                    return;
                }
                string filePath = null;
                //文件发送
                if (!isFolder)
                {
                    filePath = (string)ESBasic.Helpers.FileHelper.GetFileToOpen("");
                }

                else///发送文件夹
                {
                    filePath = (string)ESBasic.Helpers.FileHelper.GetFolderToOpen(false);
                }

                // A null path from the picker ends the method with nothing sent.
                if (filePath == null) return;

                //判断是否为图片
                bool IsImageFile = EvteMex.CommonHelper.IsRealImage(filePath);
                if (IsImageFile)
                {
                    //是图片的话 不走文件管理器 直接当图片发送
                    GetChatPanel().SendImage4Path(filePath, null);

                    return;
                }

                // Same parameters as DropSendFiles uses for its transfers.
                SendingFileParas p = new SendingFileParas(20480, 0);

                // The GUID string is both embedded in the comment and passed as the transfer's
                // last argument; at completion ParseGuID reads it back into the stored record's
                // GUID.
                Guid guid = Guid.NewGuid();
                string id4Convert = guid.ToString();

                // No destination user is passed; the friend is named only by the user id in the
                // comment, which FilterTransferingProject and the completion handler read back
                // with ParseUserID.
                App.ResourceCenter.RapidPassiveEngine.FileOutter.BeginSendFile2(null, filePath, TalkBase.Comment4OfflineFile.BuildComment(CurrentFriend.UserID, App.ResourceCenter.CurrentClientType, id4Convert), p, id4Convert);
            }
            catch (Exception exp)
            {
                GlobalResourceManager.Logger.Log(exp, "文件发送失败", ErrorLevel.MustAttention);
                EvteMex.CommonHelper.ShowToolTip(exp.Message);
            }
        }

        /// <summary>
        /// Toolbar handler taking the file picker branch of the shared send path.
        /// </summary>
        private void toolStripButton_fileTransfer_Click(object sender, EventArgs e)
        {
            SendFileOrFolder(false);
        }

        /// <summary>
        /// Toolbar handler taking the folder picker branch of the shared send path.
        /// </summary>
        private void toolStripMenuItem33_Click(object sender, EventArgs e)
        {
            SendFileOrFolder(true);
        }

        #region 文件接收

        /// <summary>
        /// 窗口显示文件传输界面，接收者用到的接口
        /// </summary>
        /// <param name="projectID"></param>
        /// <param name="offlineFile"></param>
        internal void FileRequestReceived(string projectID, bool offlineFile)
        {
            // The file-transfer entry is added only once and carries no window, so removing it
            // just drops the entry.
            if (!tabPages.Any(p => p.Title == Title_FileTransfer))
            {
                tabPages.Add(new TabPageModel(Title_FileTransfer, null));
            }
            // The request came before this box's renderer listened: it is shown here, to accept or reject.
            ESPlus.FileTransceiver.TransferingProject project = (ESPlus.FileTransceiver.TransferingProject)resourceCenter.RapidPassiveEngine.FileOutter.GetTransferingProject(projectID);
            // The item starts in NotStart state with the project's sender, name and total size;
            // offlineFile is passed through unchanged.
            chatPanel2.chatBox.AddChatItemFile(projectID, project.SenderID, project.ProjectName, project.TotalSize, Telrorix.ChatRendering.FileTransState.NotStart, null, offlineFile);
        }

        /// <summary>
        /// Overload for a request that is not an offline file.
        /// </summary>
        internal void FileRequestReceived(string projectID)
        {
            FileRequestReceived(projectID, false);
        }

        /// <summary>
        /// 接收方的FileTransind界面用到的回调函数
        /// </summary>
        /// <param name="projectName"></param>
        /// <param name="isSender"></param>
        private void fileTransferingViewer1_FileTransDisruptted(string projectName, bool isSender,ESPlus.FileTransceiver.FileTransDisrupttedType type, string cause)
        {
        }


        /// <summary>
        /// 接收方的FileTransind界面用到的回调函数
        /// </summary>
        /// <param name="projectName"></param>
        /// <param name="isSender"></param>
        private void fileTransferingViewer1_FileResumedTransStarted(string projectName, bool isSender)
        {
        }

        /// <summary>
        /// Turns a finished transfer into a file chat record and inserts it into the local
        /// persister. The peer id comes from the transfer comment, the sender id goes through
        /// GetUserID4OMCS, and the group flag is true only when the cache returns a unit of type
        /// Group; an id the cache does not know gives false.
        /// </summary>
        private void fileTransferingViewer_FileTransCompleted2(ITransferingProject pro2)
        {
            ESPlus.FileTransceiver.TransferingProject pro = (ESPlus.FileTransceiver.TransferingProject)pro2;
            string UserId = TalkBase.Comment4OfflineFile.ParseUserID(pro.Comment);
            string senderID = (string)EvteMex.CommonHelper.GetUserID4OMCS(pro.SenderID);
            TalkBase.IUnit unit = resourceCenter.ClientGlobalCache.GetUnit(UserId);
            bool IsGroup = (unit != null) && (unit.UnitType == TalkBase.UnitType.Group);
            // The sender's source path, or the receiver's saved path, is used for both text fields
            // of the record.
            string path = pro.IsSender ? pro.OriginPath : pro.LocalSavePath;
            TalkBase.ChatMessageRecord record = new TalkBase.ChatMessageRecord(senderID, UserId, IsGroup, (int)TalkBase.ChatMsgType.File, path, path);
            // Matches the id4Convert generated when the file was sent, so the stored record
            // carries the same id as the transfer.
            record.GUID = TalkBase.Comment4OfflineFile.ParseGuID(pro.Comment);
            // TotalSize is cast to long for the record.
            record.SourceFileSize = (long)pro.TotalSize;
            // The transfer is done: the history offers Open for a received file too.
            record.FileTransState = Telrorix.ChatRendering.FileTransState.Completed;
            resourceCenter.LocalChatRecordPersister.InsertChatMessageRecord(record);
        }


        /// <summary>
        /// Network-disk transfers are always excluded. Transfers addressed to the server are
        /// matched by the user id carried in the comment, and all others by the peer: the
        /// destination when sending, the sender when receiving.
        /// </summary>
        private bool FilterTransferingProject(ITransferingProject pro2)
        {
            ESPlus.FileTransceiver.TransferingProject pro = (ESPlus.FileTransceiver.TransferingProject)pro2;
            bool ret;
            // A non-null result means the comment belongs to a network-disk transfer, which never
            // appears in a friend's chat.
            NDiskParameters para = ESFramework.Boost.NetworkDisk.Comment4NDisk.Parse(pro.Comment);
            if (null != para)
            {
                ret = false;
            }
            else
            {
                // For a transfer to a server user the peer is not in the project's user ids, so
                // the id is taken from the comment instead.
                bool serverProcessing = ESFramework.NetServer.IsServerUser(pro.DestUserID);
                if (serverProcessing)
                {
                    string userID = TalkBase.Comment4OfflineFile.ParseUserID(pro.Comment);
                    ret = (userID == CurrentFriend.ID);
                }
                else
                {
                    // Example: sending to "u1" gives IsSender true and DestUserID "u1", which
                    // matches a box for "u1"; receiving from "u1" matches through SenderID.
                    ret = ((pro.IsSender ? pro.DestUserID : pro.SenderID) == CurrentFriend.ID);
                }
            }

            return ret;
        }



        #endregion

        #endregion

        /// <summary>
        /// 构造函数
        /// </summary>
        public FriendChatBox()
        {
            // Gives FlashChatWindow a starting point for its one-second interval.
            lastFlashTime = DateTime.Now;


            InitializeComponent();
            // Only subscribes the Initialized handler; the friend, the resource center and the
            // managers are set up only by the userID constructor.
            Initialize();
        }

        /// <summary>
        /// InitializeComponent runs first because initialize touches chatPanel2, positionAndOrg and
        /// onlinePic, and friendID is assigned before initialize because it reads it.
        /// </summary>
        public FriendChatBox(string userID)
        {
            lastFlashTime = DateTime.Now;
            InitializeComponent();
            this.friendID = userID;
            initialize();
        }

        /// <summary>
        /// 点击发送文件按钮
        /// </summary>
        public void SendFile()
        {

        }


        /// <summary>
        /// 初始化
        /// </summary>
        private void initialize()
        {
            // Set first because the friend lookup and every manager below need it.
            resourceCenter = App.ResourceCenter;
            CurrentFriend = resourceCenter.ClientGlobalCache.GetUser(friendID);
            {
                // The panel gets this box as its room before chatPanel2.Initialize receives the
                // friend.
                chatPanel2.ChatRoom = this;

                //为profile赋值
                chatPanel2.Initialize(CurrentFriend);
            }

            // File transfers: the file items in the chat follow the transfer, and a finished file is
            // stored as a chat record by the registered chat box.
            chatPanel2.chatBox.RegisterFileController(resourceCenter.RapidPassiveEngine.FileOutter, this.FilterTransferingProject, chatPanel2);
            // The event fires for every transfer in the engine, so every open box receives every
            // completion and FileOutter_FileTransCompleted filters them; OnFormDeleted removes
            // this handler.
            resourceCenter.RapidPassiveEngine.FileOutter.FileTransferingEvents.FileTransCompleted += new ESBasic.CbGeneric<ITransferingProject>(this.FileOutter_FileTransCompleted);
            // Clicking a call record starts the call again: audio for type 5, otherwise video.
            chatPanel2.chatBox.CommunicateClicked += new Action<string>(this.ChatBox_CommunicateClicked);

            // The managers are built only after CurrentFriend is known, since each receives it.
            remoteDiskManager = new RemoteDiskManager<ZaltaVex, OrayGroup, OrayOrganization>(resourceCenter,this,CurrentFriend);
            remoteDesktopManager = new RemoteDesktopManager<ZaltaVex, OrayGroup, OrayOrganization>(resourceCenter, this, CurrentFriend);
            // Closing the remote desktop form re-enables the remote buttons here and in the other
            // boxes.
            remoteDesktopManager.FormClosingCallBack += new ESBasic.CbGeneric(RemoteDesktopManager_FormClosingCallBack);

            audioDialogManager = new AudioDialogManager<ZaltaVex, OrayGroup, OrayOrganization>(resourceCenter, this, CurrentFriend);
            videoDialogManager = new VideoDialogManager<ZaltaVex, OrayGroup, OrayOrganization>(resourceCenter, this, CurrentFriend);

            // Called with CurrentFriend itself, so its id check always passes and the name,
            // DataContext and org line get filled.
            FriendInfoChanged(CurrentFriend);
            // The org line is visible only when the organization option is enabled.
            this.positionAndOrg.Visibility = ExtenseMethod.GetVisibility(CommonOptions.InitialOptions.OrgEnabled);
            // Initial online indicator; FriendStateChanged updates it later.
            onlinePic.Visibility = ExtenseMethod.GetVisibility(currentFriend.UserStatus == UserStatus.Online);
        }

        /// <summary>
        /// The friend's ID, the key under which the chat form controller holds this box.
        /// </summary>
        public string ChatFormId()
        {
            return CurrentFriend.ID;
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Scrolls the chat content to the latest message once the control is initialized.
            chatPanel2.contentScrollViewer.ScrollToEnd();
        }

        private void RemoteDesktopManager_FormClosingCallBack()
        {
            // The default argument also re-enables the remote buttons in the other friend boxes.
            DesktopBtnSetEnable(true);
        }

        /// <summary>
        /// The message id comes from a clicked call record. Both button handlers run their own
        /// checks, so a click during an ongoing call only shows a tooltip.
        /// </summary>
        private void ChatBox_CommunicateClicked(string msgID)
        {
            var record = this.resourceCenter.LocalChatRecordPersister.GetChatMessageRecord4GUID(msgID);
            if (record.ChatMessageType == 5)
            {
                this.AudioBtn_Click(null, null);
            }
            else
            {
                this.VideoBtn_Click(null, null);
            }
        }

        private void FileOutter_FileTransCompleted(ITransferingProject pro)
        {
            // Only the box the controller holds for this friend writes the record, so another
            // instance for the same friend does not store a duplicate.
            if (MainWindow.ChatFormController.GetExistedForm(this.ChatFormId()) == this && this.FilterTransferingProject(pro))
            {
                this.fileTransferingViewer_FileTransCompleted2(pro);
            }
        }


        /// <summary>
        /// 远程协助菜单设置是否可用
        /// </summary>
        internal void DesktopBtnSetEnable(bool b ,bool isNotifyOtherForm = true)
        {
            
            if (this.Dispatcher.Thread == System.Threading.Thread.CurrentThread)
            {
                RequestControlFriendDesktopBtn.IsEnabled = b;
                RequestRemoteHelpBtn.IsEnabled = b;
                ShareMyDesktopBtn.IsEnabled = b;
                if (isNotifyOtherForm) {
                    UpdateOtherFormRemoteState(b);
                }
            }
            else
            {
                this.Dispatcher.Invoke(new DesktopBtnSetEnable_Handle(DesktopBtnSetEnable), b,isNotifyOtherForm);
            }
        }




        /// <summary>
        /// Delegate matching DesktopBtnSetEnable for Dispatcher.Invoke; the arguments are passed
        /// positionally.
        /// </summary>
        private delegate void DesktopBtnSetEnable_Handle(bool b, bool isNotifyOtherForm = true);

        internal void UpdateOtherFormRemoteState(bool isshow)
        {
            // Moves the broadcast onto the UI thread before the open forms are walked.
            GlobalResourceManager.UiSafeInvoker.ActionOnUI<bool>(UpdateOtherFormRemoteState_Uisafe, isshow);
           
        }

        /// <summary>
        /// Puts the remote buttons of every other open friend box into the same state, so they are
        /// enabled or disabled in all friend boxes together. The sender is skipped by comparing
        /// UnitID.
        /// </summary>
        internal void UpdateOtherFormRemoteState_Uisafe(bool isshow)
        {
            List<TalkBase.Client.Application.IOwnerChatForm> forms = (MainWindow.ChatFormController).GetAllForms();

            foreach (UserControl item in forms)
            {
                FriendChatBox other = item as FriendChatBox;
                if (other != null && other.UnitID != this.UnitID)
                {
                    other.DesktopBtnSetEnable(isshow, false);
                }

            }
        }

        /// <summary>
        /// 聊天平台的Initialized事件
        /// </summary>
        private void Initialize()
        {
            // Used only by the parameterless constructor.
            this.Initialized += new EventHandler(FriendChatWindow_Initialized);
        }

        /// <summary>
        /// 聊天框关闭时
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FriendChatWindow_Closing(object sender, CancelEventArgs e)
        {

        }

        /// <summary>
        /// 聊天框注销时：解除挂在文件收发事件上的处理器。
        /// </summary>
        public void OnFormDeleted()
        {
            // A new delegate with the same target and method compares equal, so this removes the
            // handler added in initialize. Without this call the engine keeps a reference to the
            // box and keeps calling it.
            this.resourceCenter.RapidPassiveEngine.FileOutter.FileTransferingEvents.FileTransCompleted -= new ESBasic.CbGeneric<ITransferingProject>(this.FileOutter_FileTransCompleted);
        }

        private void FriendChatWindow_Initialized(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// 查看个人详细资料
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FriendInfo_Click(object sender, RoutedEventArgs e)
        {
            // A new info window is created on every call here, while the display-name click reuses
            // one from infoManager.
            UserInfoWindow uw = new UserInfoWindow(CurrentFriend.ID);
            uw.Show_Topmost();
        }

        /// <summary>
        /// Compared in UpdateOtherFormRemoteState to skip the box that started the broadcast.
        /// </summary>
        public string UnitID => CurrentFriend.ID;

        public ZaltaVex CurrentFriend { get => currentFriend; set => currentFriend = value; }




        /// <summary>
        /// Ignores users other than this friend. It replaces CurrentFriend, builds a new
        /// ZaltaVexPlus with the org full name and binds it as DataContext. The org line is the org
        /// full name with the position appended directly when the trimmed position is not empty:
        /// org "Sales" and position "Lead" give "SalesLead".
        /// </summary>
        public void FriendInfoChanged(ZaltaVex user)
        {
            if (CurrentFriend.ID != user.ID)
            {
                return;
            }
            CurrentFriend = user;
            // 刷新用户的基本信息（头像、显示名称）
            textDisplayName1.Text = CurrentFriend.DisplayName;

            ZaltaVexPlus userPlus = new Models.ZaltaVexPlus(CurrentFriend);
            userPlus.OrgFullName = resourceCenter.ClientGlobalCache.OrganizationManager.GetOrgFullName(CurrentFriend.OrgID);
            this.DataContext = userPlus;
            PageDataContext = userPlus;

            PageTitle = CurrentFriend.DisplayName; //标题的名称为好友的最新名称
            var content = userPlus.Position;
            positionAndOrg.Text = App.ResourceCenter.ClientGlobalCache.OrganizationManager.GetOrgFullName(userPlus.OrgID);
            var  isPositionEquals = !String.IsNullOrEmpty(content.Trim());
            if (isPositionEquals)
            {
                positionAndOrg.Text = positionAndOrg.Text + content;
            }
        }

        public void FriendStateChanged(string friendID, UserStatus newStatus)
        {
            if(CurrentFriend.ID!=friendID)
            {
                return;
            }
            // The status is written into the current object, then FriendInfoChanged binds a fresh
            // ZaltaVexPlus so bound views pick it up.
            CurrentFriend.UserStatus = newStatus;

            FriendInfoChanged(CurrentFriend);
            onlinePic.Visibility = ExtenseMethod.GetVisibility(newStatus == UserStatus.Online);
        }

        /// <summary>
        /// 收到消息
        /// </summary>
        /// <param name="record"></param>
        public void HandleChatMessage(ChatMessageRecord record)
        {
            // Passes false as the second argument for messages received from the friend.
            chatPanel2.HandleChatMessage(record, false);         
        }

        /// <summary>
        ///  当前用户的消息发送到服务器了
        /// </summary>
        /// <param name="record"></param>
        public void HandleChatMessageOfMine(ChatMessageRecord record)
        {
            // Only type 0 records of the user's own messages are passed to the panel; other types
            // are ignored here.
            if (record.ChatMessageType != 0) return;

            chatPanel2.HandleChatMessageOfMine(record);
        }

        /// <summary>
        /// 好友添加我为好友的通知
        /// </summary>
        public void HandleFriendAddedNotify()
        {

        }

        /// <summary>
        /// 添加好友成功
        /// </summary>
        public void AddFriendSucceed()
        {

        }


        /// <summary>
        /// 对方正在输入
        /// </summary>
        public void HandleInptingNotify()
        {

        }

        /// <summary>
        /// Dispatches by media type: help and control modes go to the remote desktop manager with
        /// the mode, audio and video go to their managers with the source client type, and file
        /// goes to the remote disk manager. Any other type is ignored.
        /// </summary>
        public void HandleMediaCommunicate(ESFramework.ClientType sourceClientType, CommunicateMediaType mediaType, CommunicateType communicateType, string tag)
        {
            
            if (mediaType == CommunicateMediaType.HelpMode
                || mediaType == CommunicateMediaType.ControlMode)
            {
                this.remoteDesktopManager.HandleRemoteDesktop(mediaType, communicateType, tag);
                return;
            }

            if (mediaType == CommunicateMediaType.Audio)
            {
                audioDialogManager.HandleAudioDialog(sourceClientType, communicateType, tag);
                return;
            }

            if (mediaType == CommunicateMediaType.Video)
            {
                this.videoDialogManager.HandleVideoDialog(sourceClientType, communicateType, tag);
                return;
            }

            if (mediaType == CommunicateMediaType.File)
            {
                remoteDiskManager.HandleRemoteDisk(communicateType, tag);
                return;
            }
        }

        /// <summary>
        /// 线下文件处理结果通知
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="accept"></param>
        public void HandleOfflineFileResultReceived(string fileName, bool accept)
        {
            // One system line naming the accept or reject outcome and the file, ending in CRLF.
            string message = string.Format("对方{0}您发送的文件: {1}\r\n", (accept ? "同意接收" : "拒绝接收"), fileName);
            chatPanel2.AppendSysMessage(message);
        }

        /// <summary>
        /// 阅后即焚阅读完成
        /// </summary>
        /// <param name="messageID"></param>
        public void HandleSnapchatRead(string messageID)
        {
            // Passes false for the friend's read notice.
            chatPanel2.SnpChatClick(messageID, false);
        }
     
        public void HandleVibration()
        {            
        }

        public void MyInfoChanged(ZaltaVex my)
        {
            
        }

        /// <summary>
        /// 我离线
        /// </summary>
        public void MyselfOffline()
        {
            // true marks the disconnect as the current user's own.
            this.OnOffline(true);
        }
        /// <summary>
        ///接受回执
        /// </summary>
        /// <param name="answerType"></param>
        /// <param name="mediaType"></param>
        /// <param name="agree"></param>
        public void OnMediaCommunicateAnswerOnOtherDevice(ESFramework.ClientType answerType, CommunicateMediaType mediaType, bool agree)
        {
            // Only audio and video answers are forwarded; other media types are ignored.
            if (mediaType == CommunicateMediaType.Audio)
            {
                this.audioDialogManager.OnMediaCommunicateAnswerOnOtherDevice(answerType, agree);
                return;
            }

            if (mediaType == CommunicateMediaType.Video)
            {
                this.videoDialogManager.OnMediaCommunicateAnswerOnOtherDevice(answerType, agree);
                return;
            }

        }
        /// <summary>
        ///好友从我的好友列表中删除
        /// </summary>
        public void OnRemovedFromFriend()
        {
        }

        public void RefreshUI()
        {
        }
        /// <summary>
        ///修改备注姓名
        /// </summary>

        public void UnitCommentNameChanged(TalkBase.IUnit unit)
        {
            // The unit must be an ZaltaVex, or the cast throws.
            FriendInfoChanged((ZaltaVex)unit);
        }

     
        /// <summary>
        /// 当前用户离线
        /// </summary>
        private void OnOffline(bool myself)
        {
            // All four managers are told, in this order, with the same myself flag.
            this.remoteDesktopManager.OnOffline(myself);
            this.audioDialogManager.OnOffline(myself);
            this.remoteDiskManager.OnOffline(myself);
            this.videoDialogManager.OnOffline(myself);
        }

        #region 以下UI事件和方法

        /// <summary>
        /// 点击发送文件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ClickSendFile(object sender, RoutedEventArgs e)
        {
            
        }

        /// <summary>
        /// 闪交聊天窗口标题
        /// </summary>
        public void FlashWindow()
        {
            // Same path as FlashChatWindow, including its early return when chat boxes are
            // combined.
            this.FlashChatWindow();
        }
        /// <summary>
        /// 向聊天界面追加系统消息
        /// </summary>
        /// <param name="msg"></param>
        public void AppendSysMessage(string msg)
        {
            this.chatPanel2.AppendSysMessage(msg);
        }
        /// <summary>
        /// 向聊天界面中添加一个Panel
        /// </summary>
        /// <param name="title"></param>
        /// <param name="displayedPanel"></param>
        public void AddDisplayedPanel(string title, System.Windows.Forms.Control displayedPanel)
        {
        }

        public void AddDisplayedPanel(string title, Window displayedWindow)
        {
            // Moves the call onto the UI thread, where tabPages and the windows are touched.
            GlobalResourceManager.UiSafeInvoker.ActionOnUI<string, Window>(this.UISafe_AddDisplayedPanel, title, displayedWindow);
        }

        private void UISafe_AddDisplayedPanel(string title, Window displayedWindow)
        {
            // When the title exists, the earlier window is brought to the front and the window
            // passed in this call is not stored.
            var win = this.tabPages.FirstOrDefault(p => p.Title == title);
            bool isExist = win != null;
            
            if (isExist)
            {
                //如果我们双击动态视频，会重复进入这里，如果双击次数很多，会导致线程阻塞，需要优先处理UI事件
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new Action(() => {

                      ExtenseMethod.Show_Topmost(win.Win);

                }));
                return;
            }

            // The entry is added at once, while the window is shown later at Render priority, so a
            // repeated call with the same title finds the entry.
            this.tabPages.Add(new TabPageModel(title, displayedWindow));
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new Action(() => {
                 
                    ExtenseMethod.Show_Topmost(displayedWindow);
                    
                }));
           
        }

        private delegate void RemoveDisplayedPanel_Handle(string title);

        public void RemoveDisplayedPanel(string title)
        {
            // Every removal re-enables the remote buttons in all friend boxes, whatever the title.
            DesktopBtnSetEnable(true, true);
            var win = this.tabPages.FirstOrDefault(p => p.Title == title);
            var isExist = win != null;
            if (!isExist)
            {
                return;
            }
            if (win.Win != null)
            {
                // A call window has its timer stopped and its time text cleared before it is
                // hidden.
                var audioChatCallHandleWindow = win.Win as AudioChatCallHandleWindow;
                if (audioChatCallHandleWindow != null)
                {
                    audioChatCallHandleWindow.timer.Stop();
                    audioChatCallHandleWindow.time_tip.Text = "";
                }

                // The window is hidden, not closed; only the entry is discarded.
                win.Win.Hide();
            }
            tabPages.Remove(win);
        }

        public System.Windows.Forms.Control GetDisplayedPanel(string title)
        {
           // Always returns null; only WPF windows are kept in tabPages.
           return null;
        }

        /// <summary>
        /// 是否已经包含指定标题的子页面
        /// </summary>
        /// <param name="title"></param>
        /// <returns></returns>
        public bool ContanisDisplayedPanel(string title)
        {
            // Exact, case-sensitive title match against tabPages.
            bool b = tabPages.Any(p => p.Title == title);
            return b;
        }

        public IVideoChatForm DoCreateVideoChatForm(bool waitingAnswer)
        {
            // These are static, so every video chat window sees the values set here.
            VideoChatWindow.CommonQualityVideo = 700;
            VideoChatWindow.HighQualityVideo = 1400;

            // Built with the current user id, the friend's UserID and display name, and
            // waitingAnswer passed through.
            VideoChatWindow form = new VideoChatWindow(resourceCenter.CurrentUserID, CurrentFriend.UserID, CurrentFriend.DisplayName, waitingAnswer, resourceCenter.Logger);

            form.DisplayVideoParas = true;
            
            return form;
        }
            /// <summary>
            /// Internal so that ChatBox_CommunicateClicked can call it with null arguments. An open
            /// video chat panel or a video chat already in progress stops the request with a
            /// tooltip.
            /// </summary>
            internal void VideoBtn_Click(object sender, RoutedEventArgs e)
        {
            bool weHavePanel = this.ContanisDisplayedPanel(TalkBase.Client.CSkinStringHelper.GetUniqueKey(EvteMex.Resource.LanguageKeys.Chat_Title_VideoChat));

            if (weHavePanel)
            {
                CommonHelper.ShowToolTip("视频交流窗口已打开");
                return;
            }

            bool b = videoDialogManager.isChatVideo;
            if (b)
            {
                CommonHelper.ShowToolTip("您正在视频交流中");
                return;
            }

            videoDialogManager.RequestVideoDialog();
        }

        public void FlashChatWindow()
        {
            // Measures the time since lastFlashTime before the combined-box check.
            TimeSpan ts = DateTime.Now - this.lastFlashTime;
            bool isCombine = SystemSettings.Singleton.CombineChatbox;
            /////合并聊天窗口的时候，专门在这里添加处理
            if (isCombine)
            {
                return;
            }
            // Example: calls 0.4 seconds apart leave lastFlashTime unchanged, since 0.4 is not
            // over 1.
            if (ts.TotalSeconds > 1)
            {
                this.lastFlashTime = DateTime.Now;
            }
         
        }
        private DateTime lastFlashTime;

        /// <summary>
        /// Refused when a video form exists or an audio chat is already in progress; otherwise the
        /// manager sends the request.
        /// </summary>
        internal void AudioBtn_Click(object sender, RoutedEventArgs e)
        {
            bool weHaveVideo = videoDialogManager.VideoForm != null;
            if (weHaveVideo)
            {
                CommonHelper.ShowToolTip("您有正在进行的视频交流");
                return;
            }

            bool b = audioDialogManager.isChatAudio;
            if (b)
            {
                CommonHelper.ShowToolTip("您正在语音交流中");
                return;
            }

            audioDialogManager.RequestAudioDialog();
        }

        private void fileTransferBtn_Click(object sender, RoutedEventArgs e)
        {
            // Same shared send path as the toolbar file button.
            SendFileOrFolder(false);
        }

        /// <summary>
        /// 请求远程协助
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RequestControlFriendDesktopBtn_Click(object sender, RoutedEventArgs e)
        {
            // The buttons are disabled everywhere before the request and re-enabled only when the
            // request returns false.
            DesktopBtnSetEnable(false, true);
            bool b = remoteDesktopManager.RequestControlFriendDesktop();
            if (!b)
            {
                DesktopBtnSetEnable(true, true);
            }
        }

        /// <summary>
        /// 远程协助菜单
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RequestRemoteHelpBtn_Click(object sender, RoutedEventArgs e)
        {
            // Disables the remote buttons in all friend boxes before the request; unlike the
            // control request, the result is not checked.
            DesktopBtnSetEnable(false, true);
            remoteDesktopManager.RequestRemoteHelp();
        }

        private void ShareMyDesktopBtn_Click(object sender, RoutedEventArgs e)
        {
            // Disables the remote buttons in all friend boxes before sharing starts.
            DesktopBtnSetEnable(false, true);
            remoteDesktopManager.ShareMyDesktop();
        }
        #endregion

        /// <summary>
        /// Same flow as SendFileOrFolder for a dropped path, except that directories are rejected
        /// with a tooltip and images go through SendImageMessage.
        /// </summary>
        public void DropSendFiles(string filePath)
        {
            if (!resourceCenter.Connected) return;

            try
            {
                if (System.IO.Directory.Exists(filePath))
                {
                    CommonHelper.ShowToolTip("暂不支持拖拽发送文件夹");
                    return;
                }

                //判断当前选择的好友是否在我的黑名单里面,在黑名单里面就不让发送文件了
                if (isInHisBlackList)
                {
                    CommonHelper.ShowToolTip("对方已将您拉入黑名单，暂无法与其建立连接");
                    return;
                }

                //判断是否为图片
                bool IsImageFile = EvteMex.CommonHelper.IsRealImage(filePath);
                if (IsImageFile)
                {
                    //是图片的话 不走文件管理器 直接当图片发送
                    chatPanel2.SendImageMessage(filePath, null);
                    return;
                }

                // Same transfer parameters and comment scheme as the picker path, so
                // FilterTransferingProject and the completion record treat both alike.
                SendingFileParas p = new SendingFileParas(20480, 0);

                Guid guid = Guid.NewGuid();
                string id4Convert = guid.ToString();            

                App.ResourceCenter.RapidPassiveEngine.FileOutter.BeginSendFile2(null, filePath, TalkBase.Comment4OfflineFile.BuildComment(CurrentFriend.UserID, App.ResourceCenter.CurrentClientType, id4Convert), p, id4Convert);
            }
            catch (Exception exp)
            {
                GlobalResourceManager.Logger.Log(exp, "文件发送失败", ErrorLevel.MustAttention);
                EvteMex.CommonHelper.ShowToolTip(exp.Message);
            }
        }

        public void ShowControl()
        {
            MainWindow win = App.MainWindow;
            string userId = CurrentFriend.ID;

            var curChatId = win.PageDataContext.CurChatID;
            // The main window's right pane is switched only when another chat is current.
            if (curChatId != userId)
            {
                win.PageDataContext.CurChatID = userId;
                win.SetMinWidth();

                // Focus is deferred at Render priority, so the input box gets it after the content
                // switch below.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new Action(()=>
                {
                    //将焦点切换到输入框
                    this.chatPanel2.inputbox.Focus();
                }));
  

                win.TalkCoumRight.Content = this;
            }

            // Runs on every call, so showing an already current box still clears the friend's
            // unhandled-message state.
            win.TwinkleNotifyIcon.RemoveUnhanleMessage(CurrentFriend);
        }
        public void CaptureScreen(bool b)
        {
            this.chatPanel2.CaptureScreen(b);
        }
        private void textDisplayName1_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Does nothing unless the DataContext is the ZaltaVexPlus set by FriendInfoChanged.
            ZaltaVexPlus userPlus = this.DataContext as ZaltaVexPlus;

            if (userPlus != null)
            {
                UserInfoWindow userInfoWindow1;
                // A window already held by infoManager for this id is reused instead of creating a
                // new one.
                if (App.MainWindow.infoManager.Contains(userPlus.ID))
                {
                    userInfoWindow1 = App.MainWindow.infoManager.Get(userPlus.ID);
                }
                else
                {
                    userInfoWindow1 = new UserInfoWindow(userPlus.ID);
                }
                // Shown at Render priority; the window is registered in infoManager right away.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new Action(()=> {
                     userInfoWindow1.Show_Topmost();
                }));
              
                App.MainWindow.infoManager.Add(userPlus.ID, userInfoWindow1);
            }
        }

        public ChatPanel GetChatPanel()
        {
            // The chat panel inside this box; SendFileOrFolder sends image files through it.
            return chatPanel2;
        }
    
    }
}
