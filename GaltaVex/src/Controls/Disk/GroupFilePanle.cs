/*
 * Shows a group chat's shared files in a WPF grid, built from two sources: the chat message
 * records returned by the UpdateRecords handler, and the file list of the chat's folder on the
 * network disk read through an INDiskOutter. rapidPassiveEngine must be assigned before
 * Initialize, which stores the IDs and outters, points the current folder at the chat, wires the
 * transfer control to a filter and loads the list. A row's MsgID tells its origin: record rows
 * carry the message GUID and go through the transfer control and the delete-message window, while
 * disk rows have a null MsgID and are downloaded and deleted through the disk outter.
 * fileModelList holds every row and searchFileList the filtered subset, and the grid's ItemsSource
 * is switched between them.
 */
namespace GaltaVex.Controls.Disk
{
    using ESBasic.Loggers;
    using ESFramework.Boost.Helpers;
    using ESFramework.Boost.NetworkDisk;
    using ESFramework.Boost.NetworkDisk.Passive;
    using ESPlus;
    using ESPlus.Application.FileTransfering.Passive;
    using ESPlus.FileTransceiver;
    using ESPlus.Rapid;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Markup;
    using TalkBase;
    using GaltaVex.Views;

    public partial class GroupFilePanle : UserControl, IFileTransfer, IComponentConnector, IStyleConnector
    {
        private ESBasic.Loggers.IAgileLogger logger;
        internal GaltaVex.Views.GroupFileShare parentWindow;
        /// <summary>
        /// Rebuilt as a new list on every LoadDirectory: displayable record rows first, then disk
        /// rows whose names no record row already uses.
        /// </summary>
        public List<FileModel> fileModelList;
        /// <summary>
        /// Rows whose FileName contains the trimmed search text, rebuilt on each search change and
        /// after a record row is deleted while a search is active.
        /// </summary>
        public List<FileModel> searchFileList;
        private INDiskOutter fileDirectoryOutter;
        private IFileOutter fileOutter;
        private string ownerID;
        private string currentUserID;
        /// <summary>
        /// Read by LoadDirectory, Delete and DownLoad before any server call, so it must be set
        /// before Initialize runs.
        /// </summary>
        public IRapidPassiveEngine rapidPassiveEngine;
        private List<ChatMessageRecord> chatMessageRecords;
        /// <summary>
        /// Set once in Initialize to the chat ID followed by the path separator; disk downloads
        /// append the file name to it.
        /// </summary>
        private string currentDirPath;
        private bool ifUpLoadAndDeleteFile;
        private string currentID;
        private string chatID;
        private bool lockRootDirectory = false;
        private string netDiskID;

        public event Action<string, string, ulong> FileDownloadCompleted;

        /// <summary>
        /// Queried on each LoadDirectory for the chat's records; with no handler attached, the
        /// records from the previous load are listed again.
        /// </summary>
        public event Func<List<ChatMessageRecord>> UpdateRecords;

        /// <summary>
        /// Asked for a downloader when the parent window shows the record; a null result adds
        /// nothing to the transfer control.
        /// </summary>
        public event Func<string, string, HttpDownloader> FileDownLoad;

        internal bool IiTranfering
        {
            // True while the transfer control holds at least one file box, whether upload or
            // download.
            get => this.fileTransfer.cydebexFileBoxes.Count > 0;
        }

        internal string CurrentUserID { get => this.currentUserID; }

        public event Action SendFileHandOver;

        public event ESBasic.CbGeneric<string> UploadCompleted;

        public UIElement uIElement
        {
            get { return this.border4Viewer; }
        }

        public Common helper { get; set; }

        public bool LockRootDirectory { get => this.lockRootDirectory; set => this.lockRootDirectory = value; }

        public GroupFilePanle()
        {
            this.netDiskID = "";
            this.InitializeComponent();
            this.helper = Common.Instance;
            // Lets the transfer control scroll the outer viewer down when it adds content.
            this.fileTransfer.ContentScrollToEnd += this.FileTransfer_ContentScrollToEnd;
            this.SizeChanged += this.GroupFilePanle_SizeChanged;
        }

        private void GroupFilePanle_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            var win = (UserControl)sender;
            // The tip label follows the panel width less 34, e.g. a panel 400 wide gives a label
            // at most 366 wide.
            this.msgTip.MaxWidth = win.ActualWidth - 34;
        }

        private void FileTransfer_ContentScrollToEnd()
        {
            this.scrollViewer.ScrollToEnd();
        }

        public void Initialize(string currentID, string chatID, IFileOutter _fileOutter, INDiskOutter outter, ESBasic.Loggers.IAgileLogger log)
        {
            this.currentID = currentID;
            this.chatID = chatID;
            this.fileOutter = _fileOutter;
            this.logger = log;
            // The group's files are in its folder of the server's disk, listed, downloaded and
            // deleted through this outter.
            this.fileDirectoryOutter = outter;
            // For a chat ID "G1" this is "G1" plus the separator constant, the folder every disk
            // call below is made against.
            this.currentDirPath = chatID + ConstValues.PATH_SPLIT_CHAR;

            // The filter passed here decides which of the plugin's transfers this panel's transfer
            // control shows.
            this.fileTransfer.Initialize(_fileOutter, this.logger, this, this.FilterTransferingProject);

            this.LoadDirectory();
        }

        internal void FileDownloadComplete(string msgID, string savePath, ulong fileSize)
        {
            // Only record rows have a MsgID; when no row matches, the row update is skipped but
            // the event is still raised.
            FileModel file = fileModelList.Find(x => x.MsgID == msgID);
            if (file != null)
            {
                file.OpenBtnVisib = Visibility.Visible;
                file.DownloadBtnVisib = Visibility.Collapsed;
                // Storing the local save path lets the Open button find the file afterwards.
                file.FileUrl = savePath;
            }

            if (this.FileDownloadCompleted != null)
            {
                this.FileDownloadCompleted.Invoke(msgID, savePath, fileSize);
            }
        }

        public void BeforeDispose()
        {
            this.fileTransfer.BeforeDispose();
        }

        // 获取文件信息集合
        private void LoadDirectory()
        {
            // When offline only the tooltip is shown; the list and the grid keep what they had.
            if (!this.rapidPassiveEngine.Connected)
            {
                ESFrameworkCommonHelper.ShowToolTip("FileServerOutLine");
                return;
            }

            if (this.UpdateRecords != null)
            {
                this.chatMessageRecords = this.UpdateRecords();
            }

            try
            {
                this.Cursor = Cursors.Wait;

                this.fileModelList = new List<FileModel>();

                foreach (var record in this.chatMessageRecords)
                {
                    // Records flagged as not displayed are left out of the list.
                    if (!record.NeedDisplay)
                    {
                        continue;
                    }

                    FileModel fileModel = this.ConverFileModel4DiskDrive(record);

                    this.fileModelList.Add(fileModel);
                }

                // The files in the group's disk folder, but for those a local record already shows.
                SharedDirectory dir = this.fileDirectoryOutter.GetSharedDirectory(this.ownerID, this.netDiskID, this.currentDirPath);
                foreach (FileDetail detail in dir.FileList)
                {
                    // Names are compared exactly: with a record "a.txt" and disk files "a.txt" and
                    // "b.txt", the grid shows the record's a.txt and the disk's b.txt.
                    if (!this.fileModelList.Exists(x => x.FileName == detail.Name))
                    {
                        this.fileModelList.Add(this.ConverFileModel4DiskDrive(detail));
                    }
                }

                // The full list is shown even if the search box holds text; the filter applies
                // again at the next text change.
                this.dataGrid.ItemsSource = this.fileModelList;
            }
            catch (Exception ex)
            {
                // A failure part way leaves fileModelList partly filled while the grid keeps its
                // earlier source.
                ESFrameworkCommonHelper.ShowToolTip(ex.Message);
                this.logger.Log(ex, "加载文件失败", ErrorLevel.Error);
            }
            finally
            {
                // Runs on every path past the connection check, so the wait cursor never stays.
                this.Cursor = Cursors.Arrow;
            }
        }

        private bool FileIsExist(string fileName)
        {
            // Queries the server's folder on each call rather than the rows already loaded.
            SharedDirectory dir = this.fileDirectoryOutter.GetSharedDirectory(this.ownerID, this.netDiskID, this.currentDirPath);
            bool b = false;
            if (dir.FileList.Count > 0)
            {
                // Sorting does not change the result; the loop sets b on any exact name match and
                // an empty folder gives false.
                dir.FileList.Sort();
                foreach (FileDetail file in dir.FileList)
                {
                    if (file.Name == fileName)
                    {
                        b = true;
                    }
                }
            }

            return b;
        }

        public string NetDiskID
        {
            get { return this.netDiskID; }
            set { this.netDiskID = value ?? ""; }
        }

        private bool IsNetworkDisk
        {
            get { return this.ownerID == "NETDISK"; }
        }

        internal FileModel ConverFileModel4DiskDrive(ChatMessageRecord record)
        {
            FileModel fileModel = new FileModel();

            string suffix = this.helper.GetFileSuffix(record.ContentString);
            fileModel.FileImg = this.helper.GetFileImg(suffix);

            // Falls back to the file-name part of SourceFileUrl when the content string is null or
            // empty.
            string fileName = record.ContentString;
            if (string.IsNullOrEmpty(fileName))
            {
                fileName = Path.GetFileName(record.SourceFileUrl);
            }

            fileModel.FileName = fileName;
            fileModel.FileSize = ESBasic.Helpers.PublicHelper.GetSizeString((ulong)record.SourceFileSize);
            fileModel.FileSizeInt = (int)record.SourceFileSize;
            fileModel.SendTime = record.OccureTime.ToString("yyyy-MM-dd HH:mm:ss");
            fileModel.Tag = new FileOrDirectoryTag(record.ContentString, 0, DateTime.Now, true);
            fileModel.RealSendTime = record.OccureTime;
            fileModel.FileUrl = record.SourceFileUrl;
            fileModel.MsgID = record.GUID;

            // An http URL means the file is still on the server, so only Download shows; any other
            // value is taken as a local path and only Open shows.
            bool isHttp = this.helper.IsHttpUrl(record.SourceFileUrl);
            fileModel.OpenBtnVisib = !isHttp ? Visibility.Visible : Visibility.Collapsed;  //为了让打开文件按钮和下载按钮不同时存在
            fileModel.DownloadBtnVisib = isHttp ? Visibility.Visible : Visibility.Collapsed;

            fileModel.SendPerson = helper.GetUserName(record.SpeakerID);

            return fileModel;
        }

        /// <summary>
        /// A file of the group's disk folder: it has no message ID, and is downloaded and deleted
        /// through the disk.
        /// </summary>
        internal FileModel ConverFileModel4DiskDrive(FileDetail detail)
        {
            FileModel fileModel = new FileModel();
            fileModel.FileImg = this.helper.GetFileImg(this.helper.GetFileSuffix(detail.Name));
            fileModel.FileName = detail.Name;
            fileModel.FileSize = ESBasic.Helpers.PublicHelper.GetSizeString(detail.Size);
            fileModel.FileSizeInt = (int)detail.Size;
            fileModel.SendTime = detail.CreateTime.ToString("yyyy-MM-dd HH:mm:ss");
            fileModel.Tag = new FileOrDirectoryTag(detail.Name, 0, DateTime.Now, true);
            fileModel.RealSendTime = detail.CreateTime;
            fileModel.OpenBtnVisib = Visibility.Collapsed;
            fileModel.DownloadBtnVisib = Visibility.Visible;
            return fileModel;
        }

        // 过滤插件传输文件集合【是否正在上传文件判断】
        private bool FilterTransferingProject(ITransferingProject pro2)
        {
            // Assumes every project the plugin passes in is a TransferingProject; the cast throws
            // otherwise.
            var pro = (TransferingProject)pro2;

            var tmp = Comment4NDisk.Parse(pro.Comment);

            // A comment that parses as a disk comment marks a disk transfer, which this panel does
            // not list.
            if (tmp != null)
            {
                return false;
            }

            if (!ESFramework.NetServer.IsServerUser(pro.DestUserID))
            {
                return false;
            }

            // Both conditions must hold: the comment ("groupID,senderID,guid") names this chat and
            // the current user is the sender. The non-short-circuit & gives the same result as &&.
            bool filter = (pro.Comment?.Split(',')[0] == this.chatID) & (pro.Sender == this.currentID);

            return filter;
        }

        // 查找文件列表中是否包含已经存在的文件(上传或下载的文件)
        // 如果当前页面存在该文件名的文件信息，说明不允许重复上传或下载
        private bool IsExistSameFile(string fileName)
        {
            // Matching is by file name alone, so a transfer of any file with this name blocks the
            // delete or download.
            var op = this.fileTransfer.CydebexFileBoxes.Find(x => x.filename == fileName); // 当前有上传或下载的文件，列表中正在显示该文件

            if (op != null)
            {
                ESFrameworkCommonHelper.ShowToolTip(op.filename + "File" + op.FileTransferState);
                return true;
            }

            return false;
        }

        // 状态改变返回提示信息
        public void FileTransferState(String msg)
        {
            // The label update goes through GlobalResourceManager.UiSafeInvoker instead of setting
            // the text directly.
            GlobalResourceManager.UiSafeInvoker.ActionOnUI(() => { this.msgTip.Text = msg; });
        }

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            this.RefreshFiles();
        }

        public void RefreshFiles()
        {
            this.LoadDirectory();
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            var selectedItems = this.dataGrid.SelectedItems;
            var unSelectedItems = new List<FileModel>();

            foreach (FileModel file in selectedItems)
            {
                unSelectedItems.Add(file);
            }
        }

        private void Delete(FileModel file)
        {
            if (file == null)
            {
                ESFrameworkCommonHelper.ShowToolTip("WinGroupShare.NoFileToDelete");
                return;
            }

            if (this.IsExistSameFile(file.FileName))
            {
                return;
            }

            // Cancelling the confirmation leaves the disk untouched.
            if (!ESFrameworkCommonHelper.ShowTip(string.Format("WinGroupShare.Delete", file.Tag.IsFile ? "File" : "Folder", file.FileName)))
            {
                return;
            }

            // The disk Delete takes separate file and folder name lists relative to
            // currentDirPath; exactly one of them gets this item.
            List<string> fileLst = new List<string>();
            List<string> dirLst = new List<string>();

            if (file.Tag.IsFile)
            {
                fileLst.Add(file.FileName);
            }
            else
            {
                dirLst.Add(file.FileName);
            }

            if (!this.rapidPassiveEngine.Connected)
            {
                ESFrameworkCommonHelper.ShowToolTip("FileServerOutLine");
                return;
            }

            try
            {
                var result = this.fileDirectoryOutter.Delete(this.ownerID, this.netDiskID, this.currentDirPath, fileLst, dirLst);

                if (!result.Succeed)
                {
                    ESFrameworkCommonHelper.ShowToolTip(result.ErrorMessage);
                    return;
                }

                var msg = file.FileName + "ExploreFile.Success";
                this.FileTransferState(msg);

                // Reloading both sources removes the deleted row from the grid.
                this.LoadDirectory();
            }
            catch (Exception ex)
            {
                this.logger.Log(ex, "WinGroupShare.DeleteFile", ErrorLevel.Error);
                ESFrameworkCommonHelper.ShowToolTip(ex.Message);
            }
        }

        private void Download_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            var btn = (Button)sender;
            if (!this.rapidPassiveEngine.Connected)
            {
                ESFrameworkCommonHelper.ShowToolTip("FileServerOutLine");
                return;
            }
            var file = (FileModel)btn.DataContext;
            // Only record rows the parent window still shows go to the FileDownLoad handler, whose
            // downloader the transfer control then tracks; all others take the DownLoad path.
            bool isShow = this.parentWindow.TheRecordIsShow(file.MsgID);
            if (this.FileDownLoad != null && isShow)
            {
                var downloader = this.FileDownLoad.Invoke(file.MsgID, file.FileName);
                if (downloader != null)
                {
                    this.fileTransfer.AddFileTransItem2(file, downloader.FileSavePath, downloader);
                }
                return;
            }
            this.DownLoad(file);
        }

        private void DownLoad(FileModel file)
        {
            if (file == null)
            {
                ESFrameworkCommonHelper.ShowToolTip("WinGroupShare.NoFile");
                return;
            }

            if (this.IsExistSameFile(file.FileName))
            {
                return;
            }

            string title = "FileRecv";
            string fileName = file.FileName;
            if (file.Tag.IsFile)
            {
                title = "FileRecv.File";
            }

            // A null path ends the method before any server call.
            string url = ESBasic.Helpers.FileHelper.GetPathToSave(title, fileName, null);
            if (url == null)
            {
                return;
            }

            // An existing file or folder at the chosen path needs a Yes answer before it is
            // overwritten.
            if (File.Exists(url) || Directory.Exists(url))
            {
                string message = string.Format("WinGroupShare.DownloadFile", ESBasic.Helpers.FileHelper.GetFileNameNoPath(url));
                MessageBoxWindow chat = new MessageBoxWindow("Tip", message, ButtonEnum.YesNo);
                chat.ShowDialog();

                if (!chat.DialogResult.Value)
                {
                    return;
                }
            }

            if (!this.rapidPassiveEngine.Connected)
            {
                ESFrameworkCommonHelper.ShowToolTip("FileServerOutLine");
                return;
            }

            try
            {
                // A file of the group's disk folder comes through the disk (NDiskPassiveHandler
                // saves it at url).
                if (file.MsgID == null)
                {
                    OperationResult result = this.fileDirectoryOutter.Download(this.ownerID, this.netDiskID, this.currentDirPath + fileName, url, file.Tag.IsFile);
                    if (!result.Succeed)
                    {
                        ESFrameworkCommonHelper.ShowToolTip(result.ErrorMessage);
                    }
                    return;
                }
                // Record rows are handed to the transfer control, which reports back through
                // FileDownloadComplete.
                this.fileTransfer.AddFileTransItem(file, url);
            }
            catch (Exception ex)
            {
                this.logger.Log(ex, "DownloadFile", ErrorLevel.Error);
                ESFrameworkCommonHelper.ShowToolTip(ex.Message);
            }
        }

        private void Open_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            var btn = (Button)sender;
            var file = (FileModel)btn.DataContext;
            // b is true when no file exists at FileUrl; otherwise the file's folder, not the file
            // itself, is opened.
            bool b = !File.Exists(file.FileUrl);

            if (!b)
            {
                this.helper.OpenFileOrUrl(ESBasic.Helpers.FileHelper.GetFileDirectory(file.FileUrl));
            }
            else
            {
                ESFrameworkCommonHelper.ShowToolTip(file.FileName + "WinGroupShare.Open");
            }
        }

        private void Border_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Without a parent the row layout is left as it is.
            if (this.Parent == null)
            {
                return;
            }

            // While the border is visible the grid spans one row; when it hides, the grid also
            // takes the freed row.
            int value = 2;

            if ((bool)e.NewValue)
            {
                value = 1;
            }

            this.dataGridParent.SetValue(Grid.RowSpanProperty, value);
        }

        private void SearchUser_TextChanged(object sender, TextChangedEventArgs e)
        {
            string searchName = this.search.Text.Trim();
            bool isSearch = !string.IsNullOrEmpty(searchName);
            if (!isSearch)
            {
                this.dataGrid.ItemsSource = this.fileModelList;
                return;
            }

            this.searchFileList = new List<FileModel>();

            foreach (var file in this.fileModelList)
            {
                // string.Contains is case-sensitive and ordinal: "Rep" matches "Report.docx" but
                // not "report.docx".
                if (!(file.FileName.Contains(searchName)))
                {
                    continue;
                }

                this.searchFileList.Add(file);
            }

            this.dataGrid.ItemsSource = this.searchFileList;
        }

        private void dataGridParent_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.fileTransfer.AutoSizeChanged();
        }

        private void ClearTextBox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            this.search.Clear();
            // Clear already raises TextChanged; the handler ignores its arguments, so this second
            // call with nulls only sets the full list again.
            this.SearchUser_TextChanged(null, null);
        }

        private void Button_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The upload itself is done by whoever handles SendFileHandOver; its exceptions
                // are logged and shown here.
                if (this.SendFileHandOver != null)
                {
                    this.SendFileHandOver();
                }
            }
            catch (Exception ex)
            {
                this.logger.Log(ex, "上传文件失败", ErrorLevel.Error);
                ESFrameworkCommonHelper.ShowToolTip(ex.Message);
            }
        }

        private void Button_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            var btn = (Button)sender;
            var file = (FileModel)btn.DataContext;
            // A file of the group's disk folder (no message ID) is deleted from the disk.
            if (file.MsgID == null)
            {
                this.Delete(file);
                return;
            }
            // The search text is read before the dialog so the rebuilt filter matches what the
            // user saw.
            string fileName = this.search.Text.Trim();
            bool isSearch = !string.IsNullOrEmpty(fileName);

            var win = new GaltaVex.Views.DeleteMsgWindow(this.chatID, file.MsgID, true);
            var ret = win.ShowDialog();

            // A false or null dialog result means the message was not deleted, so the row stays.
            if (!ret.GetValueOrDefault())
            {
                return;
            }

            // Removing from the List<T> does not update the grid, so ItemsSource is reassigned
            // below, and the grid refreshed when the list is the one it already shows.
            this.fileModelList.Remove(file);

            if (isSearch)
            {
                // Same filter as SearchUser_TextChanged, so the grid keeps showing only matching
                // rows after the removal.
                this.searchFileList = new List<FileModel>();
                foreach (var file2 in this.fileModelList)
                {
                    if (!(file2.FileName.Contains(fileName)))
                    {
                        continue;
                    }

                    this.searchFileList.Add(file2);
                }
                this.dataGrid.ItemsSource = this.searchFileList;
            }
            else
            {
                this.dataGrid.ItemsSource = this.fileModelList;
                this.dataGrid.Items.Refresh();
            }
        }
    }
}
