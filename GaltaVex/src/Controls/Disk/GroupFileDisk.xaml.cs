/*
 * A WPF control that lists a group's shared files, built from chat message records, and lets the
 * user search, hide, download and open them. Initialize stores the user and chat IDs, wires the
 * embedded fileTransfer view with a filter for this chat's transfers, then loads the list. Rows
 * are FileModel objects in fileModelList, which is bound to dataGrid. A search swaps in a filtered
 * copy of that list. Downloads are handed to fileTransfer, and FileDownloadComplete later updates
 * the matching row and re-raises the completion event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using OMCS.Passive;
using System.IO;
using ESBasic;
using ESBasic.Helpers;
using ESPlus.Application.FileTransfering.Passive;
using ESPlus.Application.FileTransfering;
using ESPlus.Rapid;
using TalkBase;
using ESFramework.Boost.NetworkDisk;
using ESFramework.Boost.NetworkDisk.Passive;
using ESBasic.Loggers;
using ESPlus.FileTransceiver;
using GaltaVex.Views;

namespace GaltaVex.Controls.Disk
{
    /// <summary>
    /// GroupFileBox.xaml 的交互逻辑
    /// </summary>
    public partial class GroupFileDisk :UserControl,IFileTransfer
    {

        /// <summary>
        /// 下载文件完后，消除文件条,要求调用 MainForm 下载 ，开始listening命令
        /// </summary>
        public event Action<string, string, ulong> FileDownloadCompleted;

        public event CbGeneric<string> UploadCompleted;

        /// <summary>
        /// Finds the row by message ID and turns its Download button into an Open button that
        /// points at the saved path, which Open_PreviewMouseDown then checks on disk. If no row
        /// matches, for example after Delete_Click removed it, the event is still raised.
        /// </summary>
        internal void FileDownloadComplete(string msgID, string savePath,ulong fileSize)
        {
            var file = fileModelList.Find(x=>x.MsgID == msgID);
            if (file != null)
            {
                file.FileUrl = savePath;
                file.OpenBtnVisib = System.Windows.Visibility.Visible;
                file.DownloadBtnVisib = System.Windows.Visibility.Collapsed;
            }

            if (FileDownloadCompleted != null)
            {
                FileDownloadCompleted(msgID, savePath,fileSize);
            }
        }

        ESBasic.Loggers.IAgileLogger logger;
        /// <summary>
        /// The full list bound to the grid. LoadDirectory replaces it with a new list on every
        /// load.
        /// </summary>
        public List<FileModel> fileModelList = null;

        /// <summary>
        /// The filtered list shown while the search box holds text. It is rebuilt on each keystroke
        /// from fileModelList.
        /// </summary>
        public  List<FileModel> searchFileList = null;//搜索

        IFileOutter fileOutter = null;

        public IRapidPassiveEngine rapidPassiveEngine;

        /// <summary>
        /// The records the list is built from. The reference is kept so that RefreshFiles rebuilds
        /// from the same records.
        /// </summary>
        List<ChatMessageRecord> chatMessageRecords = null;

        /// <summary>
        /// rapidPassiveEngine must be assigned before this call, because LoadDirectory reads it at
        /// the end. The IDs are stored before fileTransfer.Initialize, since
        /// FilterTransferingProject compares transfers against them.
        /// </summary>
        public void Initialize( string currentID,string chatID, IFileOutter _fileOutter, INDiskOutter outter,ESBasic.Loggers.IAgileLogger log,List<ChatMessageRecord> chatMessages)
         {


            this.currentID = currentID;
            this.chatID = chatID;

            this.fileOutter = _fileOutter;


            logger = log;
            chatMessageRecords = chatMessages;

            fileTransfer.Initialize(null, logger, this, FilterTransferingProject);

            LoadDirectory();
        }

        public GroupFileDisk()
        {
            InitializeComponent();
            // helper must be set here, because ConverFileModel4DiskDrive uses it for icons, URL
            // checks and user names.
            this.helper = Common.Instance;
            this.SizeChanged += new SizeChangedEventHandler(GroupFileDisk_SizeChanged);
            this.fileTransfer.ContentScrollToEnd += new Action(FileTransfer_ContentScrollToEnd);
        }

        void GroupFileDisk_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UserControl host = sender as UserControl;
            // Leaves a 34-pixel margin for the status text. For example, a host 400 wide limits
            // msgTip to 366.
            this.msgTip.MaxWidth = host.ActualWidth - 34;
        }

        void FileTransfer_ContentScrollToEnd()
        {
            this.scrollViewer.ScrollToEnd();
        }

        #region IFileTransfer Members

        public UIElement uIElement
        {
            // The element fileTransfer is given through IFileTransfer.
            get { return this.border4Viewer; }
        }

        public Common helper { get; set; }

        #endregion

        public void BeforeDispose()
        {
            this.fileTransfer.BeforeDispose();
        }

        string currentID;
        string chatID;

        /// <summary>
        /// 加载文件夹中文件列表。
        /// </summary>
        private void LoadDirectory()
        {
            // When the engine is offline, only a tooltip is shown and the current grid contents
            // stay as they are.
            if (!rapidPassiveEngine.Connected)
            {
                ESFrameworkCommonHelper.ShowToolTip("rapidPassive未连接");
                return;
            }
                
            this.Cursor = System.Windows.Input.Cursors.Wait;
            try
            {
                // Builds the list again from scratch, with one row per record and in record order.
                fileModelList = new List<FileModel>();
               
                foreach(var record in chatMessageRecords)
                {
                   var file = ConverFileModel4DiskDrive(record);
                    fileModelList.Add(file);
                }

                // The list is rebound only after every record has been converted.
                this.dataGrid.ItemsSource = fileModelList;

            }
            catch (Exception ee)
            {
                ESFrameworkCommonHelper.ShowToolTip(ee.Message);
                logger.Log(ee, "AAas", ErrorLevel.Standard);
            }
            finally
            {
                this.Cursor = System.Windows.Input.Cursors.Arrow;
            }
        }

        /// <summary>
        /// 把 ChatMessageRecord 转化为 FileModel
        /// </summary>
        /// <param name="record"></param>
        /// <returns></returns>
        internal FileModel ConverFileModel4DiskDrive(ChatMessageRecord record)
        {
            FileModel model = new FileModel();

            model.MsgID = record.GUID;

            string srcPath = record.ContentString;
            string fileImgStr = helper.GetFileSuffix(srcPath);
            model.FileImg = helper.GetFileImg(fileImgStr);

            // A record whose source URL is an HTTP address has not been fetched locally, so it
            // gets a Download button. Any other URL is treated as a local path that can be opened.
            bool isHttp = helper.IsHttpUrl(record.SourceFileUrl);
            model.OpenBtnVisib = !isHttp ? Visibility.Visible : Visibility.Collapsed;
            model.DownloadBtnVisib = isHttp ? Visibility.Visible : Visibility.Collapsed;

            var userName = helper.GetUserName(record.SpeakerID);

             model.SendPerson = userName; 

            model.FileUrl = record.SourceFileUrl;

            var fileName = record.ContentString;

            model.FileName = fileName;
            // FileSizeInt holds the raw byte count, while FileSize holds the readable text from
            // GetSizeString.
            model.FileSizeInt = (int)record.SourceFileSize;

            model.FileSize = ESBasic.Helpers.PublicHelper.GetSizeString((ulong)record.SourceFileSize);

            // The display string drops seconds. RealSendTime keeps the full DateTime for uses that
            // need more precision than the text.
            model.SendTime = record.OccureTime.ToString("yyyy-MM-dd HH:mm");

            model.Tag = new FileOrDirectoryTag(record.ContentString, 0, DateTime.Now, true);
            model.RealSendTime = record.OccureTime;

            return model;
        }

        /// <summary>
        /// A transfer is shown in this control only if its Comment parses as NDiskParameters, its
        /// destination is the current user, and its NetDiskID equals chatID. For example, with
        /// currentID "u1" and chatID "g7", a project addressed to u1 for disk g7 passes, while the
        /// same project for disk g8 is rejected.
        /// </summary>
        bool FilterTransferingProject(ITransferingProject pro2)
        {
            TransferingProject project = pro2 as TransferingProject;
            NDiskParameters nDisk = Comment4NDisk.Parse(project.Comment);
            if(nDisk == null)
            {
                return false;
            }
            
            if(currentID == project.DestUserID)
            {
                return nDisk.NetDiskID == chatID;
            }

            return false;
        }

        private bool IsExistSameFile(string fileName)
        {
            // Matches on file name only. Two different files with the same name therefore count as
            // already transferring, and the second one is refused with a tooltip showing the
            // existing transfer's state.
            OrayFileBox box = fileTransfer.CydebexFileBoxes.Find(x => x.filename == fileName);
            if (box != null)
            {
                ESFrameworkCommonHelper.ShowToolTip(box.filename+"   "+box.FileTransferState);
                return true;
            }
            return false;
              
        }
        #region 文件传输

        public void FileTransferState(string msg)
        {
            // Runs the update through the UI invoker so it can be called from transfer callbacks
            // that are not on the UI thread.
            GlobalResourceManager.UiSafeInvoker.ActionOnUI((Action)delegate
                 {
                     this.msgTip.Text = msg;
                 });

        }



        #endregion 好友窗口文件传送和 消息接收相关

        /// <summary>
        /// 刷新
        /// </summary>
        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            RefreshFiles();
        }

        /// <summary>
        /// 刷新文件。
        /// </summary>
        public void RefreshFiles()
        {
            this.LoadDirectory();
        }


        /// <summary>
        /// 删除。
        /// </summary>
        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            // The selection is copied first because removing rows while enumerating SelectedItems
            // would change that collection.
            System.Collections.IList list = this.dataGrid.SelectedItems;
            List<FileModel> files = new List<FileModel>();
            foreach (FileModel file in list)
            {
                files.Add(file);
            }
            //在列表，删除文件
            foreach (var file in files)
            {
                // Removes rows from the local list only. No other call is made here.
                this.fileModelList.Remove(file);
            }
            // The source is set to null and then set back because fileModelList is a plain List
            // that raises no change notifications, so the grid has to rebind to show the removals.
            this.dataGrid.ItemsSource = null;
            this.dataGrid.ItemsSource = this.fileModelList;
            this.dataGrid.SelectedItems.Clear();
        }

        /// <summary>
        /// 下载文件。
        /// </summary>
        /// <param name="file"></param>
        private void DownLoad(FileModel file)
        {
            if (file == null)
            {
                ESFrameworkCommonHelper.ShowToolTip("下载文件时出错");
                return;
            }
            // Prevents the same file name from being queued twice.
            if (IsExistSameFile(file.FileName)) return;

            string title = "选择文件夹保存路径";
            string defaultName = file.FileName;

            bool isFile = file.Tag.IsFile;
            if (isFile)
            {
                title = "选择文件保存路径";
            }

            string saveTo = FileHelper.GetPathToSave(title, defaultName, null);
            if (saveTo == null)
            {
                return;
            }

            // If the chosen path already exists, the user is asked to confirm. Only an explicit No
            // cancels the download.
            if (File.Exists(saveTo) || Directory.Exists(saveTo))
            {
                MessageBoxWindow w = new MessageBoxWindow("下载文件", string.Format("确认下载文件 '{0}' ?", FileHelper.GetFileNameNoPath(saveTo)), ButtonEnum.YesNo);
                w.ShowDialog();
                var re = w.DialogResult;
                if (re == false) return;
            }

            // The connection is checked again here because the path and confirmation dialogs can
            // stay open long enough for it to drop.
            if (!rapidPassiveEngine.Connected)
            {
                ESFrameworkCommonHelper.ShowToolTip("下载文件需要登录，请退出并重新登录");
                return;
            }
            

            try
            {

                // The transfer itself runs inside fileTransfer. On completion,
                // FileDownloadComplete updates the row.
                fileTransfer.AddFileTransItem(file, saveTo);

            }
            catch (Exception ee)
            {
                logger.Log(ee, "下载文件夹出错,请确认您是否关闭该群共享", ErrorLevel.Standard);
                ESFrameworkCommonHelper.ShowToolTip(ee.Message);
            }
         
        }

        private void Border_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.Parent == null)
            {
                return;
            }
            // When the transfer area is visible, the grid takes one row. When it is hidden, the
            // grid spans both rows to fill the space.
            bool isv = (bool)e.NewValue;
            Grid.SetRowSpan(this.dataGridParent, isv ? 1 : 2);
        }

        /// <summary>
        /// 搜索
        /// </summary>
        private void SearchUser_TextChanged(object sender, TextChangedEventArgs e)
        {
            var str = search.Text.Trim();

            // An empty or whitespace query restores the full list.
            if (string.IsNullOrEmpty(str))
            {
                this.dataGrid.ItemsSource = this.fileModelList;
                return;
            }

            searchFileList = new List<FileModel>();
            foreach (FileModel model in fileModelList ?? new List<FileModel>())
            {
                var fileName = model.FileName;
                // String.Contains performs an ordinal, case-sensitive substring match.
                if (!fileName.Contains(str))
                {
                    continue;
                }
                searchFileList.Add(model);
            }

            this.dataGrid.ItemsSource = searchFileList;


        }

        /// <summary>
        /// 下载群文件
        /// </summary>
        private void Download_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            
            if (!rapidPassiveEngine.Connected)
            {
                ESFrameworkCommonHelper.ShowToolTip("群文件下载,设备未联网");
                return;
            }
            // The clicked button's DataContext is the FileModel of its row.
            Button ele = sender as Button;
            FileModel file = ele.DataContext as FileModel;

            this.DownLoad(file);
        }

        /// <summary>
        /// 打开文件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Open_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            Button ele = sender as Button;
            FileModel file = ele.DataContext as FileModel;
            // FileUrl is a local path here, either from a non-HTTP record or set by
            // FileDownloadComplete.
            if (!File.Exists(file.FileUrl))
            {
                ESFrameworkCommonHelper.ShowToolTip(file.FileName +"下载出错");
                return;
            }

            // Opens the containing folder, not the file itself.
            helper.OpenFileOrUrl(FileHelper.GetFileDirectory(file.FileUrl));

        }

        private void dataGridParent_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Keeps the transfer view sized to the grid area.
            this.fileTransfer.AutoSizeChanged();
        }

        private void ClearTextBox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            this.search.Clear();
            // The handler ignores its arguments, so calling it directly with nulls resets the grid
            // to the full list.
            SearchUser_TextChanged(null, null);
        }
    }
}
