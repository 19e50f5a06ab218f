/*
 * A WPF chat panel for file transfers whose chat partner is the logged-in user: the constructor
 * loads that user as currentFriend, and ChatFormId returns the same ID. Files and folders that are
 * picked or dropped are sent through the engine's FileOutter with an offline-file comment
 * addressed to the user's own ID, while real images go through the chat panel instead. The
 * constructor subscribes to the completed and disrupted transfer events, and OnFormDeleted removes
 * those handlers. Each event first passes FilterTransferingProject, and then a note is written to
 * the chat panel. Completed transfers are also stored as local chat records. TabPages keeps a
 * transfer tab entry, added when a file request arrives and removed when all tasks finish.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvteMex;
using TalkBase.Client;
using TalkBase;
using ESFramework;
using ESFramework.Boost;
using ESFramework.Boost.NetworkDisk;
using ESPlus.FileTransceiver;
using TalkBase.Client.Application;
using System.ComponentModel;
using ESBasic.Loggers;
using GaltaVex.Views;
using GaltaVex.ViewModels;
using System.Windows;
using ESPlus.Application.FileTransfering;
using System.IO;
using ESBasic.Helpers;

namespace GaltaVex.Controls
{
    /// <summary>
    /// 文件传输窗体 
    /// </summary>
    public partial class FileAssistantBox : System.Windows.Controls.UserControl, GaltaVex.Controller.IFileAssistantForm, IOwnerChatForm
    {
        public const string Token4ConvertToOfflineFile = "转为离线发送";

        private ResourceCenter<ZaltaVex, OrayGroup, OrayOrganization> resourceCenter;
        private ZaltaVex currentFriend;
        private bool isInHisBlackList = false;
        /// <summary>
        /// Holds at most one entry titled Title_FileTransfer, because FileRequestReceived checks
        /// for the title before adding and fileTransferingViewer1_AllTaskFinished removes it.
        /// </summary>
        List<TabPageModel> TabPages = new List<TabPageModel>();
        string Title_FileTransfer = "文件传输";
        public FileAssistantBox()
        {
            this.InitializeComponent();

            // The panel is bound to this box before anything else, so later panel calls can reach
            // back through ChatRoom.
            this.chatPanel2.ChatRoom = this;
            this.Initialize();
            // resourceCenter must be assigned before currentFriend is loaded and before FileOutter
            // is read below, since both go through it.
            this.resourceCenter = App.ResourceCenter;
            // The friend is the current user, so every send in this class targets the user's own
            // ID.
            this.currentFriend = this.resourceCenter.ClientGlobalCache.GetUser(this.resourceCenter.CurrentUserID);
            this.chatPanel2.Initialize(App.ResourceCenter.ClientGlobalCache.CurrentUser);

            // The file items in the chat box follow their transfers; finished and broken transfers
            // are noted in the chat box (a finished one is stored only by the registered box).
            var fileOutter = this.resourceCenter.RapidPassiveEngine.FileOutter;
            this.chatPanel2.chatBox.RegisterFileController(fileOutter, this.FilterTransferingProject, this.chatPanel2);
            fileOutter.FileTransferingEvents.FileTransCompleted += new ESBasic.CbGeneric<ITransferingProject>(this.FileOutter_FileTransCompleted);
            fileOutter.FileTransferingEvents.FileTransDisruptted += new ESBasic.CbGeneric<ITransferingProject, FileTransDisrupttedType, string>(this.FileOutter_FileTransDisruptted);
        }

        private void FileOutter_FileTransCompleted(ITransferingProject pro)
        {
            // The chat record is stored only when the controller's registered form for this ID is
            // this instance, so a second box for the same ID cannot store the same finished
            // transfer again.
            if (MainWindow.ChatFormController.GetExistedForm(this.ChatFormId()) == this && this.FilterTransferingProject(pro))
            {
                this.fileTransferingViewer_FileTransCompleted2(pro);
            }
        }

        private void FileOutter_FileTransDisruptted(ITransferingProject pro, FileTransDisrupttedType type, string cause)
        {
            if (this.FilterTransferingProject(pro))
            {
                // The note is written through the Dispatcher because it updates the chat panel.
                this.Dispatcher.BeginInvoke(new Action(() => this.fileTransferingViewer1_FileTransDisruptted(pro.ProjectName, pro.IsSender, type, cause)));
            }
        }

        /// <summary>
        /// Called when the controller drops this box: the file transfer handlers are detached.
        /// </summary>
        public void OnFormDeleted()
        {
            var fileOutter = this.resourceCenter.RapidPassiveEngine.FileOutter;
            // Removal with a new delegate works because delegates compare equal when they have the
            // same target and method, so the handlers added in the constructor are the ones
            // detached.
            fileOutter.FileTransferingEvents.FileTransCompleted -= new ESBasic.CbGeneric<ITransferingProject>(this.FileOutter_FileTransCompleted);
            fileOutter.FileTransferingEvents.FileTransDisruptted -= new ESBasic.CbGeneric<ITransferingProject, FileTransDisrupttedType, string>(this.FileOutter_FileTransDisruptted);
        }

        private void Initialize()
        {
        }

        private void FileAssistantWindow_Closing(object sender, CancelEventArgs e)
        {

        }

        public void HandleChatMessage(TalkBase.ChatMessageRecord record, bool isOthetClient)
        {
            try
            {
                // Exceptions are logged and swallowed, so a record that fails to display does not
                // reach the caller.
                this.chatPanel2.HandleChatMessage(record, isOthetClient);
            }
            catch (Exception x)
            {
                GlobalResourceManager.Logger.LogWithTime("获取在线文件列表错误，Message=" + x.Message);
            }
        }

        public void ShowControl()
        {
            string chatID = App.ResourceCenter.CurrentUserID;
            // The right-hand content is swapped only when another chat is current, so calling this
            // again for the same chat keeps the panel and its state. The pending notification is
            // cleared either way.
            if (App.MainWindow.PageDataContext.CurChatID != chatID)
            {
                App.MainWindow.PageDataContext.CurChatID = chatID;
                App.MainWindow.SetMinWidth();
                App.MainWindow.TalkCoumRight.Content = this;

                // Focus is deferred at Render priority so it runs after the new content has been
                // placed in the window.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new System.Action(() =>
                {
                    this.chatPanel2.inputbox.Focus();
                }));
            }
            App.MainWindow.TwinkleNotifyIcon.RemoveUnhanleMessage(App.ResourceCenter.ClientGlobalCache.CurrentUser);
        }

        public void CaptureScreen(bool b)
        {
            this.chatPanel2.CaptureScreen(b);
        }

        /// <summary>
        /// 发送文件
        /// </summary>
        private void fileTransferBtn_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            this.SendFileOrFolder(false);
        }

        private void fileFolderTransferBtn_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            this.SendFileOrFolder(true);
        }

        public void SendFileOrFolder(bool isFolder)
        {
            // Nothing is sent while disconnected, and the user is not told.
            if (!this.resourceCenter.Connected)
            {
                return;
            }
            try
            {
                var path = isFolder ? ESBasic.Helpers.FileHelper.GetFolderToOpen(false) : ESBasic.Helpers.FileHelper.GetFileToOpen("请选择要发送的文件");
                // A null path means the picker was cancelled.
                if (path == null)
                {
                    return;
                }
                // Images bypass file transfer and are sent as image messages through the chat
                // panel.
                if (EvteMex.CommonHelper.IsRealImage(path))
                {
                    this.GetChatPanel().SendImage4Path(path, null);
                    return;
                }
                // 20 * 1024 = 20480, the same value used for every send in this class.
                var para = new SendingFileParas(20 * 1024, 0);
                var guid = Guid.NewGuid();
                // A fresh GUID becomes the comment's GUID part; when the transfer completes,
                // fileTransferingViewer_FileTransCompleted2 reads it back into record.GUID.
                var comment = guid.ToString();

                string destUserID = this.currentFriend.UserID;

                this.resourceCenter.RapidPassiveEngine.FileOutter.BeginSendFile(null, path, Comment4OfflineFile.BuildComment(destUserID, this.resourceCenter.CurrentClientType, comment), para, out var userFilePath);
            }
            catch (Exception x)
            {
                GlobalResourceManager.Logger.Log(x, "发送文件错误", ESBasic.Loggers.ErrorLevel.Standard);
                EvteMex.CommonHelper.ShowToolTip(x.Message);
            }
        }

        private void toolStripButton_fileTransfer_Click(System.Object sender, System.EventArgs e)
        {
            SendFileOrFolder(false);
        }

        private void toolStripMenuItem33_Click(System.Object sender, System.EventArgs e)
        {
            SendFileOrFolder(true);
        }

        /// <summary>
        /// Decides whether a transfer belongs to this box; both FileOutter event handlers and the
        /// chat box's file controller use it as their filter.
        /// </summary>
        private bool FilterTransferingProject(ITransferingProject pro2)
        {
            // The direct cast assumes every project is a TransferingProject; any other type throws
            // InvalidCastException.
            var transferingProject = (TransferingProject)pro2;

            // Network-disk transfers never belong to this panel. When the destination is the
            // server user, the transfer is an offline file, so the owner comes from the user ID in
            // the comment. Otherwise the peer decides: the destination when sending, the sender
            // when receiving.
            NDiskParameters nDiskPara = Comment4NDisk.Parse(transferingProject.Comment);
            bool isMyFile;
            if (nDiskPara != null)
            {
                isMyFile = false;
            }
            else if (NetServer.IsServerUser(transferingProject.DestUserID))
            {
                var sendUserID = Comment4OfflineFile.ParseUserID(transferingProject.Comment);
                isMyFile = sendUserID == this.currentFriend.ID;
            }
            else
            {
                // Example: when sending, DestUserID "u1" matches currentFriend.ID "u1", so the
                // project belongs here. When receiving, SenderID is compared instead.
                isMyFile = (transferingProject.IsSender ? transferingProject.DestUserID : transferingProject.SenderID) == this.currentFriend.ID;
            }

            return isMyFile;
        }

        internal void FileRequestReceived(string projectID, bool offlineFile)
        {
            // The tab entry is ensured for every request, offline or not, before the early return
            // below.
            if (!this.TabPages.Any(p => p.Title == Title_FileTransfer))
            {
                this.TabPages.Add(new TabPageModel(Title_FileTransfer, null));
            }

            var pro = (TransferingProject)this.resourceCenter.RapidPassiveEngine.FileOutter.GetTransferingProject(projectID);
            if (!offlineFile)
            {
                return;
            }
            // Only offline requests produce a system message, showing the project name and its
            // size formatted by PublicHelper.GetSizeString.
            this.chatPanel2.AppendSysMessage(string.Format("文件{0}正在向 {1} 传输", pro.ProjectName, PublicHelper.GetSizeString(pro.TotalSize)));
        }

        internal void FileRequestReceived(string projectID)
        {
            this.FileRequestReceived(projectID, false);
        }

        private void fileTransferingViewer1_FileTransDisruptted(string projectName, bool isSender, FileTransDisrupttedType type, string cause)
        {
            // The cancel cause "OffineFileCanceled" is the one passed by
            // fileTransferingViewer_FileNeedOfflineSend, so a transfer turned into an offline send
            // gets its own tip instead of a plain failure message.
            string str = FileTransHelper.GetTipMessage4FileTransDisruptted(projectName, isSender, type, cause == "OffineFileCanceled");
            this.chatPanel2.AppendSysMessage(str);
        }

        private void fileTransferingViewer1_FileResumedTransStarted(string projectName, bool isSender)
        {

        }

        private void fileTransferingViewer1_FileTransCompleted(string projectName, bool isSender, string comment, bool isFolder)
        {
            string str = string.Format("文件{0}已经{1}", projectName, isSender ? "发完" : "收完");
            this.chatPanel2.AppendSysMessage(str);
        }

        private void fileTransferingViewer_FileTransCompleted2(ESPlus.FileTransceiver.ITransferingProject pro2)
        {
            // Each completed transfer is reported in the chat panel and then persisted as a local
            // chat record.
            var pro = (TransferingProject)pro2;

            string str = string.Format("文件{0}已经{1}。", pro.ProjectName, pro.IsSender ? "发完" : "收完");
            // The file event points at the source file for the sender and at the saved copy for
            // the receiver.
            if (pro.IsSender)
            {
                this.chatPanel2.OnFileEvent(str, pro.OriginPath);
            }
            else
            {
                this.chatPanel2.OnFileEvent(str, pro.LocalSavePath);
            }

            // The target comes from the comment's user ID, not from DestUserID, so offline
            // transfers to the server user are still recorded against the real recipient.
            string targetID = Comment4OfflineFile.ParseUserID(pro.Comment);
            string senderID = EvteMex.CommonHelper.GetUserID4OMCS(pro.SenderID);
            IUnit unit = resourceCenter.ClientGlobalCache.GetUnit(targetID);
            // A target that cannot be found in the cache is treated as a one-to-one chat.
            bool isGroup = unit != null && unit.UnitType == UnitType.Group;
            // As with the file event above, the record keeps the sender's source path or the
            // receiver's saved path.
            string path = pro.IsSender ? pro.OriginPath : pro.LocalSavePath;
            ChatMessageRecord record = new ChatMessageRecord(senderID, targetID, isGroup, 2, path, path);
            record.GUID = Comment4OfflineFile.ParseGuID(pro.Comment);
            // The size is cast to long for the record.
            record.SourceFileSize = (long)pro.TotalSize;
            resourceCenter.LocalChatRecordPersister.InsertChatMessageRecord(record);
        }

        private void fileTransferingViewer1_AllTaskFinished()
        {
            // Drops the transfer tab entry and hides its window if one was attached; entries
            // created by FileRequestReceived carry a null window.
            var model = this.TabPages.FirstOrDefault(p => p.Title == Title_FileTransfer);
            if (model != null)
            {
                if (model.Win != null)
                {
                    model.Win.Hide();
                }
                this.TabPages.Remove(model);
            }
        }

        private void fileTransferingViewer_FileNeedOfflineSend(ESPlus.FileTransceiver.ITransferingProject project2)
        {
            try
            {
                var project = (TransferingProject)project2;
                string userFilePath;
                // The direct transfer is cancelled with a cause that the disrupt handler
                // recognises, then the same source file is sent again as an offline file to the
                // user's own ID with an empty comment GUID.
                this.resourceCenter.RapidPassiveEngine.FileOutter.CancelTransfering(project.ProjectID, "OffineFileCanceled");
                this.resourceCenter.RapidPassiveEngine.FileOutter.BeginSendFile(null, project.OriginPath,
                        Comment4OfflineFile.BuildComment((this.currentFriend.UserID), this.resourceCenter.CurrentClientType, ""), new SendingFileParas(20 * 1024, 0), out userFilePath);

                // This overload passes offlineFile as false, so only the tab entry is ensured and
                // no system message is written.
                this.FileRequestReceived(userFilePath);
            }
            catch (Exception x)
            {
                GlobalResourceManager.Logger.Log(x, "发送文件错误", ESBasic.Loggers.ErrorLevel.Standard);
                EvteMex.CommonHelper.ShowToolTip(x.Message);
            }
        }

        /// <summary>
        /// 在聊天输入框中采用剪贴板粘贴文件发送。
        /// </summary>
        /// <param name="filePath"></param>
        public void DropSendFiles(string filePath)
        {
            // Follows the same rules as SendFileOrFolder, except that folders are rejected with a
            // tooltip and images go through SendImageMessage.
            if (!this.resourceCenter.Connected)
            {
                return;
            }
            try
            {
                if (Directory.Exists(filePath))
                {
                    EvteMex.CommonHelper.ShowToolTip("不支持文件夹进行图文混搭发！");
                    return;
                }
                var isImage = EvteMex.CommonHelper.IsRealImage(filePath);
                if (isImage)
                {
                    this.chatPanel2.SendImageMessage(filePath, null);
                    return;
                }
                var para = new SendingFileParas(20 * 1024, 0);
                var guid = Guid.NewGuid();
                var comment = guid.ToString();

                string destUserID = this.currentFriend.UserID;

                this.resourceCenter.RapidPassiveEngine.FileOutter.BeginSendFile(null, filePath, Comment4OfflineFile.BuildComment(destUserID, this.resourceCenter.CurrentClientType, comment), para, out var userFilePath);
            }
            catch (Exception x)
            {
                GlobalResourceManager.Logger.Log(x, "发送文件错误", ESBasic.Loggers.ErrorLevel.Standard);
                EvteMex.CommonHelper.ShowToolTip(x.Message);
            }
        }

        public string ChatFormId()
        {
            // The form ID is the current user's ID, matching the key checked against the
            // controller in FileOutter_FileTransCompleted.
            return App.ResourceCenter.CurrentUserID;
        }

        public ChatPanel GetChatPanel()
        {
            return this.chatPanel2;
        }

        /// <summary>
        /// Pairs a tab title with an optional window; Win may be null, and
        /// fileTransferingViewer1_AllTaskFinished checks for that before hiding it.
        /// </summary>
        public class TabPageModel
        {
            public TabPageModel(string title, Window win)
            {
                this.Title = title;
                this.Win = win;
            }

            public string Title { get; set; }
            public Window Win { get; set; }
        }
    }

}
