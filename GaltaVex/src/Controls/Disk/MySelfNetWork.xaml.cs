/*
 * Shows one owner's shared or network-disk directory from the server in a WPF grid, and lets the
 * user upload, download, delete and search its entries. Initialize stores the owner, the directory
 * and file-transfer outters, the logger and an upload/delete permission flag, then loads the first
 * listing. LoadDirectory fetches a SharedDirectory, converts each FileDetail into a FileModel,
 * binds the list to the grid and remembers currentDirPath with a trailing separator. The upload,
 * download and delete handlers check the rapid engine's connection and look for a same-named item
 * already in the transfer panel, then call the outter with ownerID, netDiskID and paths built from
 * currentDirPath. The embedded fileTransfer view only lists projects for this owner and disk, and
 * the search box filters fileModelList by name.
 */
using ESBasic;
using ESBasic.Helpers;
using ESBasic.Loggers;
using ESFramework;
using ESFramework.Boost.NetworkDisk;
using ESFramework.Boost.NetworkDisk.Passive;
using ESPlus.Application.FileTransfering.Passive;
using ESPlus.FileTransceiver;
using ESPlus.Rapid;
using GaltaVex.Helpers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GaltaVex.Views;

namespace GaltaVex.Controls.Disk
{
    /// <summary>
    /// MySelfNetWork.xaml 的交互逻辑
    /// </summary>
    public partial class MySelfNetWork : UserControl, IFileTransfer
    {
        /// <summary>
        /// Null until Initialize; the load, upload, delete and download error paths all write to
        /// it.
        /// </summary>
        private IAgileLogger logger;
        /// <summary>
        /// Replaced by a new list on every load; the grid shows it whenever the search box is
        /// empty, and the upload duplicate check walks it.
        /// </summary>
        public List<FileModel> fileModelList = new List<FileModel>();
        /// <summary>
        /// Rebuilt from fileModelList on every non-empty search, so it never holds entries that are
        /// not in the current listing.
        /// </summary>
        public List<FileModel> searchFileList;
        private INDiskOutter fileDirectoryOutter;//操作服务器文件夹的处理函数
        private IFileOutter fileOutter;//传输文件的处理函数
        private string ownerID;//文件所有者
        private string currentUserID;//当前登录用户
        /// <summary>
        /// Never assigned in this class, so it must be set before Initialize; LoadDirectory reads
        /// Connected outside its try block, so a null engine makes Initialize throw.
        /// </summary>
        public IRapidPassiveEngine rapidPassiveEngine;
        /// <summary>
        /// Null until the first successful load, then always ends with ConstValues.PATH_SPLIT_CHAR,
        /// so file names can be appended directly when building upload and download paths.
        /// </summary>
        private string currentDirPath = null;
        /// <summary>
        /// Checked by the upload and delete handlers only; downloads are not gated by it.
        /// </summary>
        private bool ifUpLoadAndDeleteFile;//是否能上传、删除文件
        public event CbGeneric<string> UploadCompleted;
        internal string CurrentUserID
        {
            get { return this.currentUserID; }
        }
        public UIElement uIElement
        {
            get { return this.border4Viewer; }
        }
        /// <summary>
        /// 文件目录助手类
        /// </summary>
        public Common helper
        {
            get;
            set;
        }
        private bool lockRootDirectory = false;//是否锁定根目录
        /// <summary>
        /// 锁定根目录，不允许进入该目录。
        /// </summary>
        public bool LockRootDirectory
        {
            get
            {
                return lockRootDirectory;
            }
            set
            {
                this.lockRootDirectory = value;
            }
        }
        /// <summary>
        /// Never null, because the setter maps null to "". It is sent as the disk group in every
        /// server call, and Initialize also passes it as the first path to load.
        /// </summary>
        private string netDiskID = "";//所属的网络硬盘分组目录
        public MySelfNetWork()
        {
            InitializeComponent();
            // The shared helper supplies the suffix and icon lookups used by
            // ConverFileModel4DiskDrive.
            this.helper = Common.Instance;//构造文件目录助手类
            // Keeps the outer scroll viewer pinned to the bottom when the transfer list asks for
            // it.
            this.fileTransfer.ContentScrollToEnd += new Action(FileTransfer_ContentScrollToEnd);
            this.SizeChanged += MySelfNetWork_SizeChanged;
        }

        private void MySelfNetWork_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UserControl userControl = (UserControl)sender;
            // Keeps the status tip's maximum width tied to the control's current width minus a
            // fixed 34.
            this.msgTip.MaxWidth = userControl.ActualWidth - 34;
        }

        private void FileTransfer_ContentScrollToEnd()
        {
            this.scrollViewer.ScrollToEnd();
        }
        public void Initialize(string _ownerID, IFileOutter _fileOutter, INDiskOutter outter, string curUserID, IAgileLogger log, bool ifUpLoad = true)
        {
            // A null owner becomes "", so after Initialize the null-owner guard in LoadDirectory
            // never stops a load.
            this.ownerID = _ownerID == null ? "" : _ownerID; //文件所有者
            this.currentUserID = curUserID; // 当前登录用户ID
            this.ifUpLoadAndDeleteFile = ifUpLoad;
            // Resets the path, so calling Initialize again starts from the first listing rather
            // than the last folder viewed.
            this.currentDirPath = null;
            this.fileOutter = _fileOutter;
            this.fileDirectoryOutter = outter;
            this.logger = log;
            // FilterTransferingProject is handed to the transfer view, so it only shows projects
            // for this owner and disk.
            this.fileTransfer.Initialize(this.fileOutter, this.logger, this, this.FilterTransferingProject);
            // With the default empty netDiskID, LoadDirectory replaces the path with
            // currentUserID. If NetDiskID was set beforehand, that value becomes the starting
            // path.
            this.LoadDirectory(netDiskID, true); //加载当前目录的文件或文件夹
        }
        public void BeforeDispose()
        {
            this.fileTransfer.BeforeDispose();
        }
        /// <summary> 加载指定的目录
        /// </summary>
        /// <param name="path"></param>
        /// <param name="tipOnException">是否提示异常信息</param>
        private void LoadDirectory(string path, bool tipOnException)
        {
            if (!this.rapidPassiveEngine.Connected)
            {
                ESFrameworkCommonHelper.ShowToolTip("访问文件目录失败，可能对方尚未登录服务器。");
                return;
            }
            if (this.ownerID == null)
            {
                return;
            }
            // RefreshFiles before any load passes a null currentDirPath, and that case also falls
            // back to currentUserID.
            if (string.IsNullOrEmpty(path)) path = this.currentUserID;
            this.Cursor = Cursors.Wait;
            try
            {
                // The field is replaced before the server call. After the early returns below, it
                // is an empty list while the grid still shows the previous one.
                this.fileModelList = new List<FileModel>();
                SharedDirectory currentDirectory = (SharedDirectory)this.fileDirectoryOutter.GetSharedDirectory(this.ownerID, this.netDiskID, path);
                if (currentDirectory == null)
                {
                    ESFrameworkCommonHelper.ShowToolTip("访问文件目录失败，可能对方尚未登录服务器。");
                    return;
                }
                if (!currentDirectory.Valid)
                {    //访问目录失败
                    ESFrameworkCommonHelper.ShowToolTip(currentDirectory.Exception);
                    return;
                }
                // The grid's source is cleared here and set again at the end, so the grid rebinds
                // even though the field points to a fresh list.
                this.dataGrid.ItemsSource = null;
                if (currentDirectory.FileList.Count > 0)
                {
                    // Sorting is done on the server-returned list in place, using FileDetail's own
                    // comparison, so the grid shows that order.
                    currentDirectory.FileList.Sort();
                    foreach (FileDetail fileDetail in currentDirectory.FileList)
                    {
                        FileModel f = ConverFileModel4DiskDrive(fileDetail);
                        this.fileModelList.Add(f);
                    }
                }
                // Only a listing that has loaded successfully updates the remembered path. For
                // example, "Docs" is stored as "Docs" plus the separator, so an upload of "a.txt"
                // targets "Docs" + separator + "a.txt".
                this.currentDirPath = path;
                if (this.currentDirPath != null)
                {
                    if (!this.currentDirPath.EndsWith(ConstValues.PATH_SPLIT_CHAR))
                    {
                        this.currentDirPath = this.currentDirPath + ConstValues.PATH_SPLIT_CHAR;
                    }
                }

                string head = this.IsNetworkDisk ? ConstValues.NETWORK_DISK : ConstValues.DRIVE_D; //文件目录标题头

                //全路径显示
                if (this.currentDirPath != null)
                {
                    if (this.currentDirPath != currentDirectory.DirectoryPath)
                    {
                        head = head + ConstValues.PATH_SPLIT_CHAR + this.currentDirPath;
                    }
                }
                this.dataGrid.ItemsSource = this.fileModelList;
            }
            catch (Exception err)
            {
                if (tipOnException)
                {
                    ESFrameworkCommonHelper.ShowToolTip(err.Message);
                }
                // The exception is logged even when tipOnException is false, so a silent reload
                // failure still leaves a trace.
                this.logger.Log(err, "查看文件夹异常。", ErrorLevel.High);
            }
            finally
            {
                // The early returns above sit inside the try block, so this line restores the
                // cursor on every path.
                this.Cursor = Cursors.Arrow;
            }
        }
        /// <summary>
        /// Fetches the current directory from the server again instead of trusting fileModelList.
        /// It returns false when the server gives no directory or an invalid one, and otherwise
        /// matches names exactly and case-sensitively.
        /// </summary>
        private bool FileIsExist(string fileName)
        {
            SharedDirectory currentDirectory = (SharedDirectory)this.fileDirectoryOutter.GetSharedDirectory(this.ownerID, this.netDiskID, this.currentDirPath);
            bool exist = false;
            if (currentDirectory == null || !currentDirectory.Valid)
            {
                return exist;
            }
            if (currentDirectory.FileList.Count > 0)
            {
                currentDirectory.FileList.Sort();
                foreach (FileDetail fileDetail in currentDirectory.FileList)
                {
                    bool Isexist = fileDetail.Name == fileName;
                    if (Isexist)
                    {
                        exist = true;
                        break;
                    }
                }
            }
            return exist;
        }
        public string NetDiskID
        {
            get
            {
                return this.netDiskID;
            }
            set
            {
                this.netDiskID = value == null ? "" : value;
            }
        }
        /// <summary>
        /// 是否当前用户自己的网盘文件
        /// </summary>
        private bool IsNetworkDisk
        {
            get
            {
                // Only the ID_CLOUD_MINE owner counts as the network disk; that choice turns on
                // the quota check before uploads.
                return this.ownerID == ConstValues.ID_CLOUD_MINE;
            }
        }
        /// <summary>
        /// 由网盘文件转换为本地文件
        /// </summary>
        internal FileModel ConverFileModel4DiskDrive(FileDetail fileDetail)
        {
            FileModel f = new FileModel();
            string suffix = helper.GetFileSuffix(fileDetail.Name);
            f.FileImg = helper.GetFileImg(suffix);
            f.FileName = fileDetail.Name;
            f.FileSize = PublicHelper.GetSizeString((ulong)fileDetail.Size);
            f.FileSizeInt = (int)fileDetail.Size;
            f.SendTime = fileDetail.CreateTime.ToString("yyyy-MM-dd");
            // Every model built here is flagged as a file, so Delete and DownLoad take their file
            // branches for listed entries.
            f.Tag = new FileOrDirectoryTag(fileDetail.Name, 0, DateTime.Now, true);
            f.RealSendTime = fileDetail.CreateTime;
            return f;
        }

        /// <summary>
        /// 只显示属于当前网盘的传输项目
        /// </summary>
        private bool FilterTransferingProject(ITransferingProject pro2)
        {
            // Projects whose Comment does not parse into NDisk parameters are rejected. The rest
            // must target this owner as DestUserID and carry the same netDiskID.
            TransferingProject project = (TransferingProject)pro2;
            NDiskParameters para = (NDiskParameters)Comment4NDisk.Parse(project.Comment);
            if (para == null)
            {
                return false;
            }
            if (this.ownerID != project.DestUserID)
            {
                return false;
            }
            return para.NetDiskID == this.netDiskID;
        }

        /// <summary>
        /// 上传文件
        /// </summary>
        private void UpLoad_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!this.rapidPassiveEngine.Connected)
                {
                    ESFrameworkCommonHelper.ShowToolTip("访问文件目录失败，可能对方尚未登录服务器。");
                    return;
                }
                if (!this.ifUpLoadAndDeleteFile)
                {
                    ESFrameworkCommonHelper.ShowToolTip("没有权限操作文件。");
                    return;
                }
                //选择文件
                string fileName = ESBasic.Helpers.FileHelper.GetFileToOpen("选择文件");
                // GetFileToOpen returns null when the user cancels the picker.
                if (fileName == null)
                {
                    return;
                }
                string destName = ESBasic.Helpers.FileHelper.GetFileNameNoPath(fileName);
                //已经在文件菜单中存在
                if (this.IsExistSameFile(destName))
                {
                    return;
                }
                // Names are compared case-insensitively, so "A.TXT" matches "a.txt". Answering No
                // to the prompt cancels the whole upload.
                foreach (FileModel fileModel in this.fileModelList)
                {
                    if (fileModel.Tag.IsFile && fileModel.FileName.ToLower() == destName.ToLower())
                    {
                        bool? result;
                        MessageBoxWindow msgBox = new MessageBoxWindow("提示", string.Format("你之前删除了此文件：{0}，将覆盖之前删除的文件黑盒子？", destName), ButtonEnum.YesNo);
                        msgBox.ShowDialog();
                        result = msgBox.DialogResult;
                        if (!result.Value)
                        {
                            return;
                        }
                    }
                }

                //如果是网盘，检查是否超出最大存储
                if (this.IsNetworkDisk)
                {
                    ulong size = ESBasic.Helpers.FileHelper.GetFileSize(fileName);
                    NetworkDiskState stat = (NetworkDiskState)this.fileDirectoryOutter.GetNetworkDiskState(this.netDiskID);
                    // The free space is total minus used; for example, 100 MB total with 90 MB
                    // used leaves 10 MB, so a 15 MB file is refused.
                    ulong left = stat.TotalSize - stat.SizeUsed;
                    if (left < size)
                    {
                        ESFrameworkCommonHelper.ShowToolTip(string.Format("目标盘空间不足,当前剩余 {0}, 而文件尺寸为 {1}。", PublicHelper.GetSizeString(left), PublicHelper.GetSizeString(size)));
                        return;
                    }
                }
                // The connection is checked again because the dialogs and the quota query can take
                // time after the first check.
                if (!this.rapidPassiveEngine.Connected)
                {
                    ESFrameworkCommonHelper.ShowToolTip("访问文件目录失败，可能对方尚未登录服务器。");
                    return;
                }
                // The target is the remembered folder plus the bare file name, relying on
                // currentDirPath ending with the separator.
                this.fileDirectoryOutter.Upload(this.ownerID, this.netDiskID, fileName, this.currentDirPath + destName);
            }
            catch (Exception err)
            {
                this.logger.Log(err, "上传文件异常。", ErrorLevel.High);
                ESFrameworkCommonHelper.ShowToolTip(err.Message);
            }
        }
        /// <summary>
        /// 检查同名文件是否正在传输。
        /// </summary>
        private bool IsExistSameFile(string fileName)
        {
            // Matches the exact file name against the boxes currently in the transfer panel, and
            // shows that box's state when found.
            OrayFileBox fileBox = this.fileTransfer.CydebexFileBoxes.Find(box => box.filename == fileName);
            if (fileBox != null)
            {
                ESFrameworkCommonHelper.ShowToolTip(string.Concat(fileBox.filename, "：", fileBox.FileTransferState));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Public, so other code can post status text; Delete uses it to report success.
        /// </summary>
        public void FileTransferState(string msg)
        {
            this.msgTip.Text = msg;
        }
        /// <summary>
        /// 刷新文件列表
        /// </summary>

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            this.RefreshFiles();
        }

        public void RefreshFiles()
        {
            // Reloads whatever folder is current; before the first load that is currentUserID.
            this.LoadDirectory(this.currentDirPath, true);
        }

        /// <summary>
        /// 删除
        /// </summary>
        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            System.Collections.IList items = this.dataGrid.SelectedItems;
            List<FileModel> selectedFiles = new List<FileModel>();
            foreach (FileModel file in items)
            { //把选中的部分储存起来。
                selectedFiles.Add(file);
            }
        }
        /// <summary>
        /// 删除文件
        /// </summary>
        private void Delete(FileModel file)
        {
            if (file == null)
            {
                ESFrameworkCommonHelper.ShowToolTip("请选择要删除的文件。");
                return;
            }
            // An item with a same-named transfer in progress cannot be deleted; IsExistSameFile
            // has already shown why.
            bool existInFileTransfer = this.IsExistSameFile(file.FileName);
            if (existInFileTransfer)
            {
                return;
            }
            if (ESFrameworkCommonHelper.ShowTip(string.Format("确定删除{0}:{1}?", file.Tag.IsFile ? "文件" : "文件夹", file.FileName)) == false)
            {
                return;
            }
            List<string> fileNames = new List<string>();
            List<string> directoryShortNames = new List<string>();
            // The server's Delete takes separate lists for files and directory short names, so
            // exactly one of the two lists gets the entry.
            if (file.Tag.IsFile)
            {
                fileNames.Add(file.FileName);
            }
            else
            {
                directoryShortNames.Add(file.FileName);
            }
            if (!this.rapidPassiveEngine.Connected)
            {
                ESFrameworkCommonHelper.ShowToolTip("访问文件目录失败，可能对方尚未登录服务器。");
                return;
            }
            try
            {
                OperationResult result = this.fileDirectoryOutter.Delete(this.ownerID, this.netDiskID, this.currentDirPath, fileNames, directoryShortNames);
                if (!result.Succeed)
                {
                    ESFrameworkCommonHelper.ShowToolTip(result.ErrorMessage);
                }
                else
                {
                    string msg;
                    msg = file.FileName + "删除成功！";
                    FileTransferState(msg);
                    // A reload after success keeps the grid matching the server.
                    this.LoadDirectory(this.currentDirPath, true);
                }
            }
            catch (Exception err)
            {
                this.logger.Log(err, "删除异常。", ErrorLevel.High);
                ESFrameworkCommonHelper.ShowToolTip(err.Message);
            }
        }
        private void DownLoad(FileModel file)
        {
            if (file == null)
            {
                ESFrameworkCommonHelper.ShowToolTip("请选择要下载的文件。");
                return;
            }
            // Downloads only go ahead if the name is still present in a fresh server listing of
            // the current folder.
            if (!this.FileIsExist(file.FileName))
            {
                ESFrameworkCommonHelper.ShowToolTip("文件正在打开,保存失败");
                return;
            }
            if (this.IsExistSameFile(file.FileName))
            {
                return;
            }
            string title = "选择保存目录";
            string fileOrDirName = file.FileName;
            bool isFile = file.Tag.IsFile;
            if (isFile)
            {
                title = "保存文件";
            }
            // GetPathToSave returns null when the user cancels, which ends the download.
            string savePath = ESBasic.Helpers.FileHelper.GetPathToSave(title, fileOrDirName, null);
            if (savePath == null)
            {
                return;
            }
            // An existing local file or folder at the chosen path needs a Yes before it is
            // overwritten.
            if (File.Exists(savePath) || Directory.Exists(savePath))
            {
                bool? result;
                MessageBoxWindow msgBox = new MessageBoxWindow("提示", string.Format("你之前删除了此文件：{0}，将覆盖之前删除的文件黑盒子？", ESBasic.Helpers.FileHelper.GetFileNameNoPath(savePath)), ButtonEnum.YesNo);
                msgBox.ShowDialog();
                result = msgBox.DialogResult;
                if (!result.Value)
                {
                    return;
                }
            }
            if (!this.rapidPassiveEngine.Connected)
            {
                ESFrameworkCommonHelper.ShowToolTip("访问文件目录失败，可能对方尚未登录服务器。");
                return;
            }
            try
            {
                // The download runs on the thread pool so the UI stays responsive. Failures inside
                // it are only logged, and the surrounding catch sees only exceptions raised while
                // starting the task.
                Task.Factory.StartNew(() =>
                {
                    OperationResult result = (OperationResult)this.fileDirectoryOutter.Download(this.ownerID, this.netDiskID, this.currentDirPath + fileOrDirName, savePath, isFile);
                    if (!result.Succeed)
                    {
                        this.logger.LogWithTime(result.ErrorMessage);
                        return;
                    }
                });
            }
            catch (Exception err)
            {
                this.logger.Log(err, "下载文件异常。", ErrorLevel.High);
                ESFrameworkCommonHelper.ShowToolTip(err.Message);
            }
        }

        private void Border_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.Parent == null)
            {
                return;
            }
            // When the border becomes visible the grid spans one row; when it is hidden the grid
            // spans two and takes over its space.
            int rowSpanCount = 2;
            bool newValue = (bool)e.NewValue;
            if (newValue == true)
            {
                rowSpanCount = 1;
            }
            this.dataGridParent.SetValue(Grid.RowSpanProperty, rowSpanCount);
        }


        private void SearchUser_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The search text is trimmed, and matching uses string.Contains, which is ordinal and
            // case-sensitive.
            string data = this.search.Text.Trim();
            if (!string.IsNullOrEmpty(data))
            {
                searchFileList = new List<FileModel>();
                foreach (var file in fileModelList)
                {
                    bool contain = file.FileName.Contains(data);
                    if (contain)
                    {
                        this.searchFileList.Add(file);
                    }
                }
                this.dataGrid.ItemsSource = searchFileList;
            }
            else
            {
                this.dataGrid.ItemsSource = this.fileModelList;
            }
        }

        private void Download_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            Button download = (Button)sender;
            if (!this.rapidPassiveEngine.Connected)
            {
                ESFrameworkCommonHelper.ShowToolTip("访问文件目录失败，可能对方尚未登录服务器。");
                return;
            }
            FileModel file = (FileModel)download.DataContext;
            DownLoad(file);
        }

        private void dataGridParent_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.fileTransfer.AutoSizeChanged();
        }

        private void ClearTextBox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            this.search.Clear();
            // Called directly with null arguments; the handler reads only the search box, so the
            // grid falls back to the full list.
            this.SearchUser_TextChanged(null, null);
        }

        private void Delete_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Permission is checked before the connection, so a user without rights sees the
            // permission message even when offline.
            if (!this.ifUpLoadAndDeleteFile)
            {
                ESFrameworkCommonHelper.ShowToolTip("没有服务器权限无法删除文件");
                return;
            }
            if (!this.rapidPassiveEngine.Connected)
            {
                ESFrameworkCommonHelper.ShowToolTip("访问文件目录失败，可能对方尚未登录服务器。");
                return;
            }
            Button delete = (Button)sender;
            FileModel file = (FileModel)delete.DataContext;
            this.Delete(file);
        }
    }
}
