/*
 * Hosts one group's chat as a WPF control: the constructor looks the group up in the client cache,
 * sets the chat panel's admin list and ban state, then wires up the chat panel, the member list
 * panel and the file controller. Every box subscribes to the engine-wide file completion event. A
 * completion is written as a local chat record only by the box the chat form controller has
 * registered for this group, and only if the transfer's comment names this group. OnFormDeleted
 * must run when the box is dropped so that the subscription does not outlive it.
 */
using ESPlus.FileTransceiver;
using ESFramework.Boost.NetworkDisk;
using System.Windows.Controls;
using System.Windows.Input;
using LibVLCSharp.Shared;

namespace GaltaVex.Controls
{
    using ESBasic;
    using ESBasic.ObjectManagement;
    using ESBasic.ObjectManagement.Managers;
    using EvteMex;
    using GaltaVex;
    using GaltaVex.Controller;
    using GaltaVex.Models;
    using GaltaVex.Properties;
    using GaltaVex.Views;
    using System;
    using System.Collections.Generic;
    using System.Drawing.Imaging;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Threading;
    using OMCS.Passive;
    using TalkBase.Client.Application;
    using TalkBase;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Media.Animation;
    using System.Windows.Ink;
    using ESBasic.Loggers;

    public partial class GroupChatBox : UserControl, IGroupChatForm<ZaltaVex>
    {
        /// <summary>
        /// Set in the constructor, only when NetType is 1: isBanned is true if one of the group's
        /// bans names the current user, and isGlobalBanned comes from ExistAllGroupBan. Otherwise
        /// both keep their default false.
        /// </summary>
        internal bool isBanned;
        internal bool isGlobalBanned;
        private bool Isinitialize = false;

        /// <summary>
        /// 添加群时用的字段
        /// </summary>
        public string PageTitle = "";//页面标题

        public event CbGeneric<IGroup> DeleteGroupClicked;
        public event CbGeneric<string> ExitGroupClicked;
        public event CbGeneric<string> GroupMemberClicked;
        private OrayGroup currentGroup;

        internal GroupFileShare groupFileShare;
        /// <summary>
        /// Filled once in the constructor with the MemberID of each ban. It stays empty if the
        /// group is missing, NetType is not 1, or the lookup throws.
        /// </summary>
        private List<string> groupBannedUserID;
        private ObjectManager<string, GroupBan> groupBanManager;
        private bool isCreator;
        private Dictionary<string, string> nickNameDicationary;
        private string Title_FileTransfer;
        private bool groupMembersLoaded;
        private ObjectManager<string, FriendListModel> memberManager;
        private string listBoxToken;
        private string catalogName;
        private object locker;
        private ZaltaVex selUser;

        /// <summary>
        /// Read from App.MainWindow on every access, so the main window must exist whenever this is
        /// used.
        /// </summary>
        private GroupListBox groupListBox
        {
            get
            {
                return App.MainWindow.groupListBox;
            }
        }
        internal List<string> GroupBannedUserID
        {
            get { return groupBannedUserID; }
        }

        public string UnitID
        {
            get { return this.currentGroup.GroupID; }
        }

        public string UserID
        {
            get { return App.ResourceCenter.CurrentUser.UserID; }
        }
        /// <summary>
        /// 像文件传输界面传送PageDataContext 
        /// </summary>
        public GaltaVex.Models.OrayGroupPlus PageDataContext { get; private set; }

        private string currentID
        {
            get { return App.MainWindow.MyID; }
        }

        public GroupChatBox(string groupID)
        {
            PageTitle = "";
            this.InitializeComponent();

            locker = new object();
            this.groupBanManager = new ObjectManager<string, GroupBan>();
            this.memberManager = new ObjectManager<string, FriendListModel>();
            // The "N" format gives 32 hex digits without hyphens, and each instance gets its own
            // value.
            this.listBoxToken = System.Guid.NewGuid().ToString("N");
            this.Isinitialize = true;
            this.groupMembersLoaded = false;
            this.isCreator = false;

            // Attached before the try block, so the sending check is wired even if the group
            // lookup fails.
            this.chatPanel2.SendingCondition += new Func<bool>(this.ChatPanel2_SendingCondition);
            try
            {
                this.groupBannedUserID = new List<string>();
                this.currentGroup = App.ResourceCenter.ClientGlobalCache.GetGroup(groupID);
                if (this.currentGroup != null)
                {
                    // Only the group's creator sees the export button.
                    if (this.currentGroup.CreatorID == App.MainWindow.MyID) ExportDocument.Visibility = System.Windows.Visibility.Visible;
                    this.chatPanel2.AdminLists = this.currentGroup.GetAdministratorIDList();
                    // The creator is appended to the administrator IDs, so the chat panel's admin
                    // list covers the creator as well.
                    this.chatPanel2.AdminLists.Add(this.currentGroup.CreatorID);
                    this.PageDataContext = new OrayGroupPlus(this.currentGroup);
                    List<GroupBan> bans = new List<GroupBan>();
                    // Ban data is only fetched when NetType is 1. Otherwise bans stays empty, no
                    // member is marked banned, and the global-ban button and label are not
                    // updated.
                    if (App.ResourceCenter.NetType == 1)
                    {
                        this.isGlobalBanned = ((TalkBase.Client.IClientOutter)App.ResourceCenter.ClientOutter).ExistAllGroupBan(groupID);
                        bans = ((TalkBase.Client.IClientOutter)App.ResourceCenter.ClientOutter).GetGroupBans4Group(groupID);
                        //更新群成员被禁言时的按钮状态 by 2017.03.216
                        this.UpdateButton_GlobalBanned(this.isGlobalBanned);
                        this.chatPanel2.SetGlobalBannedLabel(this.isGlobalBanned, this.UnitID);
                    }
                    foreach (GroupBan ban in bans)
                    {
                        this.groupBannedUserID.Add(ban.MemberID);
                    }
                    // Example: bans for members A and B, current user B; Find returns B's ban, so
                    // isBanned is true.
                    GroupBan temp = bans.Find((GroupBan x) => x.MemberID == this.UserID);
                    this.isBanned = temp != null;
                }
            }
            catch (Exception ep)
            {
                // An exception is logged at High level and construction goes on. If GetGroup
                // itself threw, currentGroup is null for the remaining steps.
                GlobalResourceManager.Logger.Log(ep, EvteMexResource.Ray_WriteFileLog_UpdateGroupChatBox, ErrorLevel.High);
            }
            if (this.currentGroup != null)
            {
                // As in FriendChatBox: ChatRoom is set first, then the chat panel is initialized with
                // this group (loading the history); group files follow their transfers in the chat
                // box.
                this.chatPanel2.ChatRoom = this;
                this.chatPanel2.Initialize(this.currentGroup);
                this.chatPanel2.chatBox.RegisterFileController(App.ResourceCenter.RapidPassiveEngine.FileOutter, this.FilterTransferingProject, this.chatPanel2);
            }
            // GroupInfoChanged, the member list panel's Initialize and Initialize are called even
            // when currentGroup is null. Only the isCreator check beside them guards against null.
            this.GroupInfoChanged(this.currentGroup);
            this.chatPanel2.groupChatUserListPanel.Initialize(this.currentGroup, this);
            this.isCreator = this.currentGroup != null && this.UserID == this.currentGroup.CreatorID;
            this.Initialize(this.currentGroup, false);
            // Both handlers mark the double-click as handled. Marking it in the preview stage
            // keeps ordinary bubbling double-click handlers on the tree from running.
            this.treeView.PreviewMouseDoubleClick += new System.Windows.Input.MouseButtonEventHandler(this.TreeView_PreviewMouseDoubleClick);
            this.treeView.MouseDoubleClick += new System.Windows.Input.MouseButtonEventHandler(this.TreeView_MouseDoubleClick);
            this.Title_FileTransfer = EvteMexResource.TitleFileTransfer;
            // A finished group file transfer is stored as this group's file record by the group's
            // registered chat box.
            App.ResourceCenter.RapidPassiveEngine.FileOutter.FileTransferingEvents.FileTransCompleted += new CbGeneric<ITransferingProject>(this.FileOutter_FileTransCompleted);
        }

        private void FileOutter_FileTransCompleted(ITransferingProject pro)
        {
            // Example: boxes for groups G1 and G2 are open and a transfer with comment "G1,…"
            // completes. Only the G1 box passes the filter, and only if it is the instance the
            // controller holds under its ID. An older instance still subscribed skips it.
            if (MainWindow.ChatFormController.GetExistedForm(this.ChatFormId()) == this && this.FilterTransferingProject(pro))
            {
                this.fileTransferingViewer_FileTransCompleted2(pro);
            }
        }

        /// <summary>
        /// Called when the controller drops this box: the file transfer handler is detached.
        /// </summary>
        public void OnFormDeleted()
        {
            // A fresh delegate can remove the handler because delegate equality compares target
            // and method.
            App.ResourceCenter.RapidPassiveEngine.FileOutter.FileTransferingEvents.FileTransCompleted -= new CbGeneric<ITransferingProject>(this.FileOutter_FileTransCompleted);
        }

        internal bool IsCreatorOrAdmin()
        {
            bool flag = false;
            string myID = App.MainWindow.MyID;
            // Creator status compares CreatorID with the current ID; admins come from the
            // group's administrator list.
            if (this.currentGroup.CreatorID == myID || this.currentGroup.GetAdministratorIDList().Contains(myID))
            {
                flag = true;
            }
            return flag;
        }

        private void TreeView_PreviewMouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        private void TreeView_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        public string ChatFormId()
        {
            // Returns the group's ID property, which is the key used to look up the registered
            // form. UnitID returns GroupID instead.
            return this.currentGroup.ID;
        }

        internal void FileRequestReceived(string projectID, bool offlineFile)
        {
            TransferingProject project = (TransferingProject)App.ResourceCenter.RapidPassiveEngine.FileOutter.GetTransferingProject(projectID);
            if (offlineFile)
            {
                string str = (project == null) ? EvteMexResource.ClearingUploadFile : (EvteMexResource.OfflineFolderTip + project.ProjectName);
                return;
            }
        }

        internal void FileRequestReceived(string projectID)
        {
            // The single-argument overload treats the request as not offline.
            this.FileRequestReceived(projectID, false);
        }

        private void fileTransferingViewer1_FileTransDisruptted(string projectName, bool isSender, FileTransDisrupttedType type, string cause)
        {
        }

        private void fileTransferingViewer1_FileResumedTransStarted(string projectName, bool isSender)
        {
        }

        private void fileTransferingViewer_FileTransCompleted2(ITransferingProject pro2)
        {
            if (pro2 == null)
            {
                return;
            }
            TransferingProject project = (TransferingProject)pro2;
            // A group file's comment is "groupID,senderID,guid".
            string[] paras = project.Comment.Split(',');
            // Example: comment "G1,U7,abc" gives unitID "G1" and receiverID "U7".
            string unitID = paras[0];
            IUnit arg = (IUnit)App.ResourceCenter.ClientGlobalCache.GetUnit(unitID);
            // If the unit is not in the client cache, nothing is recorded.
            if (arg != null)
            {
                string receiverID = paras[1];
                // isSender is true whenever the cached unit is a group, whichever side sent the
                // file.
                bool isSender = arg.UnitType == UnitType.Group;
                // The record uses type code 2 and passes the transfer's OriginPath for both path
                // arguments.
                ChatMessageRecord record = new ChatMessageRecord(receiverID, unitID, isSender, 2, project.OriginPath, project.OriginPath);
                App.ResourceCenter.LocalChatRecordPersister.InsertChatMessageRecord(record);
            }
        }

        private bool FilterTransferingProject(ITransferingProject pro2)
        {
            // A group file ("groupID,senderID,guid"), sent or received, passes only if its group ID
            // equals this group's ID.
            string[] paras = ((TransferingProject)pro2).Comment.Split(',');
            // A comment with no comma splits into one element, so the whole comment is compared
            // with UnitID.
            return paras[0] == this.UnitID;
        }

        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);
            // After base initialization the chat view scrolls to its end, so the latest messages
            // are in view.
            this.chatPanel2.contentScrollViewer.ScrollToEnd();
            memberListBorder.SizeChanged += new System.Windows.SizeChangedEventHandler(MemberListBorder_SizeChanged);
        }

        internal void AppendSysMessage(string msg)
        {
            this.chatPanel2.AppendSysMessage(msg);
        }

        private void MemberListBorder_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            var v = (System.Windows.Controls.Border)sender;
            // Example: a border 300 high gives the announcement area 360; a border 288 high or
            // less gives it 100.
            var v1 = v.ActualHeight > 288;
            if (v1)
            {
                announce.Height = 360;
                return;
            }
            announce.Height = 100;

        }
    }
}
