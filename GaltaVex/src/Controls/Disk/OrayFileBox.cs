/*
 * Draws one file-transfer entry onto a WPF DrawingContext that the owning FileTransfer control
 * supplies: icon, shortened name, size, state text, progress bar, speed and a clickable cancel
 * label. Mouse input on that label is turned into cancel events. An instance is built either from
 * a TransferingProject and started with Initialize, or from a FileModel and started with an
 * Initialize4HttpDownloader overload, which attaches an HttpDownloader. Progress from either
 * source goes through SetProgress, which limits how often speed is recomputed and converts bytes
 * to a 0–100 percentage, while the Transmit_* methods switch the visible state. Every state change
 * only updates fields and asks the parent to repaint; the parent's next render calls Draw, which
 * also rebuilds the cancel hit rectangle used by OnMouseMove and OnMouseDown.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

using ESBasic;
using ESBasic.Helpers;
using EvteMex;
using ESPlus.FileTransceiver;

using ESFramework.Boost.Helpers;
using Telrorix.ChatRendering;
using System.Windows.Threading;

namespace GaltaVex.Controls.Disk
{
    /// <summary>
    /// Not a WPF element itself, so it has no layout of its own: the parent positions it through
    /// SetOffsetY and forwards Draw and the mouse calls to it.
    /// </summary>
    public class OrayFileBox
    {
        #region pick 

        /// <summary>
        /// These static brushes and fonts are shared by every instance; the fonts are only passed
        /// to GetStringSize and LimitText for measuring.
        /// </summary>
        public static SolidColorBrush GrayBrush = new SolidColorBrush(Colors.Gray);
        public static SolidColorBrush BlackBrush = new SolidColorBrush(Colors.Black);
        public static Brush SkyBlueBrush = new SolidColorBrush(Colors.SkyBlue); 

        /// <summary>
        /// 标题文字
        /// </summary>
        public static System.Drawing.Font FontA = new System.Drawing.Font(Common.DefaultFont, 13f, System.Drawing.FontStyle.Regular);

        public static System.Drawing.Font FontB = new System.Drawing.Font(Common.DefaultFont, 12f, System.Drawing.FontStyle.Regular);
        /// <summary>
        /// Draw builds its anchor rectangle with this size, so only the position of rect matters.
        /// </summary>
        public static Size ZeroSize = new Size(0, 0);

        private Rect rect; 
        //fileSizePoint 开始传输时的FileSize坐标
        private Point fileSizePoint;
        //fileSizeBackGroundPoint 开始传输时的坐标
        private Point fileSizeBackGroundPoint;

        /// <summary>
        /// Owning control: every repaint request goes through its InvalidateVisual, and
        /// parent.parent is the container whose visibility and file list the HTTP path touches.
        /// </summary>
        public FileTransfer parent;
        public ImageSource fileTypeImage;
        private int offsetY;
        private int offsetX;//用于移动消息显示X坐标

        public string filename;//控件Width=196-14*2
        public string FileType;
        public string fileSizeStr;
        /// <summary>
        /// Progress as a whole percentage from 0 to 100; Draw multiplies it by 2.94 so that 100
        /// fills the 294-pixel track.
        /// </summary>
        private int scrollBarExternalWidth = 0;

        /// <summary>
        /// Never assigned in this class, so it stays null and the rectangles are filled with no
        /// outline.
        /// </summary>
        private Pen pen;
        private SolidColorBrush outMost;
        private SolidColorBrush splitBrush;
        private SolidColorBrush externalBrush;

        public string speed = string.Empty;
        private string skinLabel_Tip = "";
        public string skinLabel_cancel = "";//ShowCancel
        /// <summary>
        /// Hit area of the cancel label, rebuilt by every Draw from the measured label text.
        /// </summary>
        public Rect bt_CancelRrectangle;
        public SolidColorBrush btaColor;//ShowCancelSize
        /// <summary>
        /// btaCount and btaLeaveCount act as 0/1 flags recording whether the pointer was last seen
        /// inside the cancel label, so OnMouseMove repaints only on entering or leaving.
        /// </summary>
        public int btaCount = 0;
        public int btaLeaveCount = 0;
        private string fileTransferState = "";
        /// <summary>
        /// Cached shortened file name; Draw fills it only while it is null or empty, so a later
        /// change to filename is not redrawn unless this is cleared.
        /// </summary>
        private string newfileNmae = string.Empty;

        /// <summary>
        /// Only one of fileModel and transferingProject is set, depending on the constructor.
        /// Initialize reads transferingProject and the Initialize4HttpDownloader overloads read
        /// fileModel, so each pairs with the constructor that sets it.
        /// </summary>
        private FileModel fileModel;
        private TransferingProject transferingProject;
        private HttpDownloader downloader;
        public event Action<string> FileCanceled;
        public event Action<OrayFileBox, string, bool, string> FileReceived;
        public event Action<string> FileRejected;
        public event Action<string, string, ulong> FileDownloadCompleted;
        public event Action<string> FileDownloadCancle;
        public event CbGeneric<ITransferingProject, OrayFileBox> ConvertToOfflineFile;
        public event CbGeneric<string> Disruptted2GroupFile;


        public TransferingProject TransferingProject
        {
            get
            {
                return this.transferingProject;
            }
        }
        //图标
        private ImageSource Head = null;
        public Rect AllSize { get; set; }
        private string msgID;
        private int height;
        //是否正在传输
        private bool isTransfering = false;
        DateTime lastSetTime = DateTime.Now;
        //上一次
        DateTime lastDisplaySpeedTime = DateTime.Now;
        //最近一次已传输
        ulong lastTransmittedPreSecond = 0;
        //计算出上一次速度
        ulong lastSpeed = 0;
        //第一秒
        bool firstSecond = true;
        //总大小
        ulong totalSize = 1;
        //上一次传输了多少
        ulong lastTransmitted = 0;

        internal string FileTransferState
        {
            get { return fileTransferState; }
        }

        /// <summary>
        /// Constructor for a peer transfer: msgID is the project ID, and the starting state text
        /// depends on whether this side is the sender. The name, size and icon are filled in later
        /// by Initialize.
        /// </summary>
        public OrayFileBox(TransferingProject project, FileTransfer file)
        {
            this.transferingProject = project;
            this.msgID = project.ProjectID;
            this.scrollBarExternalWidth = 0;
            this.lastTransmittedPreSecond = 0;
            this.externalBrush = new SolidColorBrush(Colors.White);
            this.totalSize = 1;
            splitBrush = new SolidColorBrush(Color.FromRgb(78, 197, 32));//进度条颜色
            this.lastTransmitted = 0;
            this.splitHeight = 1;
            this.downloader = null; //not downloading
            this.fileTransferState = "等待对方确认";
            if (project.IsSender)
            {
                this.fileTransferState = "发送中";
            }

            this.parent = file;
            this.btaColor = new SolidColorBrush(Color.FromRgb(58, 144, 230));
            this.fileTypeImage = null;
            this.speed = string.Empty;
            this.lastSpeed = 0;
            this.newfileNmae = string.Empty;
            outMost = new SolidColorBrush(Color.FromRgb(237, 237, 237));
            offsetX = 10;
            this.lastDisplaySpeedTime = DateTime.Now;
            isTransfering = false;
            this.Head = null;
            this.lastSetTime = DateTime.Now;
            this.firstSecond = true;
            this.fileSizeStr = "";
            this.skinLabel_Tip = "";
            this.height = 96;
            this.skinLabel_cancel = "";
        }

        /// <summary>
        /// Constructor for a file offered by URL: msgID comes from the model, the state text always
        /// starts as waiting for confirmation, and transferingProject stays null.
        /// </summary>
        public OrayFileBox(FileModel fileModel, FileTransfer file)
        {
            this.parent = file;
            this.scrollBarExternalWidth = 0;
            this.downloader = null;
            this.splitHeight = 1;
            this.Head = null;
            this.totalSize = 1;
            this.lastTransmitted = 0;
            this.firstSecond = true;
            this.lastSetTime = DateTime.Now;
            this.lastDisplaySpeedTime = DateTime.Now;
            this.lastTransmittedPreSecond = 0;
            this.newfileNmae = string.Empty; this.msgID = (string)fileModel.MsgID;
            this.fileTransferState = "等待对方确认";
            this.fileSizeStr = "";

            this.fileModel = fileModel;
            this.btaColor = new SolidColorBrush(Color.FromRgb(58, 144, 230));
            this.speed = string.Empty;
            this.lastSpeed = 0;
            splitBrush = new SolidColorBrush(Color.FromRgb(78, 197, 32));//进度条颜色
            externalBrush = new SolidColorBrush(Colors.White);
            outMost = new SolidColorBrush(Color.FromRgb(237, 237, 237));
            offsetX = 10;
            height = 96;
            isTransfering = false;
            this.skinLabel_Tip = "";
            fileTypeImage = null;
            skinLabel_cancel = "";
        }
        /// <summary>
        /// 正在传输
        /// </summary>
        public void Initialize(ImageSource fileType)
        {
            // Name and size come from the project; the size text is formatted only while
            // IsTransfering is false, so initializing a running transfer again keeps the existing
            // text.
            this.filename = (string)this.transferingProject.ProjectName;
            if (!this.IsTransfering)//首次
            {
                this.fileSizeStr = (string)PublicHelper.GetSizeString(this.transferingProject.TotalSize);
            }

            this.fileTypeImage = fileType;
            // Shows the cancel label and the thicker bar, then repaints.
            Transmit_Running();
        }

        /// <summary>
        /// 正在传输
        /// </summary>
        public void Initialize4HttpDownloader(ImageSource fileType, string savePath)
        {
            // The size string is copied from the model only on the first start.
            if (!this.IsTransfering)//首次
            {
                this.fileSizeStr = (string)this.fileModel.FileSize;
            }

            this.fileTypeImage = fileType;
            this.filename = (string)this.fileModel.FileName;

            // On the UI thread, the parent's container is made visible if it was collapsed, so the
            // entry can be seen.
            GlobalResourceManager.UiSafeInvoker.ActionOnUI(() =>
            {
                Action visFaFalseAction = () =>
                {
                    if (parent.parent.uIElement.Visibility == System.Windows.Visibility.Collapsed)
                    {
                        parent.parent.uIElement.Visibility = Visibility.Visible;
                    }
                };

                visFaFalseAction();
            });

            // Transmit_Running runs before the downloader exists; the cancel click checks
            // downloader for null before using it.
            Transmit_Running();
            this.downloader = new HttpDownloader((string)fileModel.FileUrl, savePath, (HttpProject)null);

            // Handlers are attached before StartAsyn so that no started, progress or completion
            // event raised by the download is missed.
            this.downloader.DownloadStarted += new CbGeneric<HttpDownloader>(Downloader_DownloadStarted);
            this.downloader.DownloadDisruptted += new CbGeneric<HttpDownloader, string>(Downloader_DownloadDisruptted);
            this.downloader.DownloadCompleted += new CbGeneric<HttpDownloader>(Downloader_DownloadCompleted);
            this.downloader.DownloadProgress += new CbGeneric<HttpDownloader, ulong, ulong>(Downloader_DownloadProgress);
            this.downloader.StartAsyn();
        }

        public void Initialize4HttpDownloader(ImageSource fileType, string savePath, HttpDownloader _downloader)
        {
            // Unlike the first overload, the size string is always overwritten, the given
            // downloader is not started here, and group-file cancellation is also routed to the
            // local record store.
            this.fileSizeStr = (string)this.fileModel.FileSize;
            this.filename = (string)this.fileModel.FileName;

            GlobalResourceManager.UiSafeInvoker.ActionOnUI(() =>
            {
                Action visFaFalseAction = () =>
                {
                    if (parent.parent.uIElement.Visibility == System.Windows.Visibility.Collapsed)
                    {
                        parent.parent.uIElement.Visibility = Visibility.Visible;
                    }
                };

                visFaFalseAction();
            });

            Transmit_Running();
            this.downloader = _downloader;

            this.downloader.DownloadStarted += new CbGeneric<HttpDownloader>(Downloader_DownloadStarted);
            this.downloader.DownloadDisruptted += new CbGeneric<HttpDownloader, string>(Downloader_DownloadDisruptted);
            this.downloader.DownloadCompleted += new CbGeneric<HttpDownloader>(Downloader_DownloadCompleted);
            this.downloader.DownloadProgress += new CbGeneric<HttpDownloader, ulong, ulong>(Downloader_DownloadProgress);
            this.downloader.DownloadCancel2GroupFile += Downloader_DownloadCancel2Disk;
            this.fileTypeImage = fileType;
        }

        private void Downloader_DownloadCancel2Disk(string proID)
        {
            // Saves the cancelled-or-saved-elsewhere state for the project ID the downloader
            // passes in the local chat record.
            App.ResourceCenter.LocalChatRecordPersister.UpdateRecordFileTransState(proID, FileTransState.DownloadOrSaveOtherPlaceOrDisruptted);
        }

        public string MsgID { get { return msgID; } }
        public int Height { get { return this.height; } }

        internal int OffsetY { get { return this.offsetY; } }


        /// <summary>
        /// 添加子文件以后，要更新Y坐标
        /// </summary>
        /// <param name="offsetY"></param>
        /// <param name="currentX"></param>
        public void SetOffsetY(int offsetY, int currentX)
        {
            // Called by the parent after its layout changes; Draw reads these values on the next
            // paint.
            this.offsetY = offsetY;
            this.offsetX = currentX;
        }

        /// <summary>
        /// 是否正在传输
        /// </summary>
        public bool IsTransfering
        {
            get { return this.isTransfering; }
            set { this.isTransfering = value; }
        }

        /// <summary>
        /// 传输过程中更新滚动条宽度
        /// </summary>
        /// <param name="scrollValue"></param>
        private void SetScrollBarExternalWidth(int scrollValue)
        {
            this.scrollBarExternalWidth = scrollValue;
            GlobalResourceManager.UiSafeInvoker.ActionOnUI(() =>
            {
                this.parent.InvalidateVisual();
            });
        }

        /// <summary>
        /// 设置传输进度
        /// </summary>
        /// <param name="total"></param>
        /// <param name="transmitted"></param>
        internal void SetProgress(ulong total, ulong transmitted)
        {
            // The raw values are stored first, so they are kept even when the call returns early
            // below.
            this.totalSize = total;
            this.lastTransmitted = transmitted;
            this.skinLabel_Tip = "";
            DateTime dtTransmittingTime = DateTime.Now;
            TimeSpan timeUsed = dtTransmittingTime - lastDisplaySpeedTime;
            // Calls made within half a second of the window start return without recomputing speed
            // or repainting. With progress reports every 0.2 s, roughly every third call gets
            // through.
            if (timeUsed.TotalSeconds <= 0.5)
            {
                return;
            }

            // The first call that gets through only records a baseline byte count.
            // lastDisplaySpeedTime is not moved there, so the next window is still measured from
            // the earlier start time.
            if (!this.firstSecond)
            {
                //每秒传输大小
                ulong bytesPerSecond = (ulong)((transmitted - lastTransmittedPreSecond) / timeUsed.TotalSeconds);
                this.lastSpeed = bytesPerSecond;
                byte unit = 0;
                if (bytesPerSecond > 1 * 1024 * 1024)
                {
                    unit = 1; //MB/S
                }

                this.speed = ESBasic.Helpers.PublicHelper.GetSizeString(bytesPerSecond, unit) + "/s";
                this.lastDisplaySpeedTime = dtTransmittingTime;
            }

            this.lastTransmittedPreSecond = transmitted;
            this.firstSecond = false;
            this.lastSetTime = DateTime.Now;
            // Percentage with a guard for a zero total: 250 of 1000 bytes gives 25, which Draw
            // turns into a 73.5-pixel bar. The float cast keeps transmitted*100 from overflowing
            // ulong for large files.
            int scrollValue = total == 0 ? 0 : (int)(((float)transmitted * 100) / total);
            // The repaint is sent through the UI invoker because progress callbacks can come from
            // the downloader's thread.
            this.SetScrollBarExternalWidth(scrollValue);
        }

        /// <summary>
        /// 绘制
        /// </summary>
        /// <param name="g"></param>
        public void Draw(DrawingContext g)
        {
            // Layout is in fixed pixels relative to (offsetX, offsetY): a 296x98 border box, a
            // 294-wide track at y+65, the icon at x+13, texts at x+60, and status and cancel text
            // right-aligned to end at x+285.
            this.rect = new Rect(new Point(this.offsetX, this.offsetY), ZeroSize);
            this.fileSizePoint = new Point(rect.X, rect.Y);
            this.fileSizeBackGroundPoint = new Point(rect.X, rect.Y);

            g.DrawRectangle(outMost, pen, new Rect(rect.X, rect.Y, 296, 98));//外层

            g.DrawRectangle(externalBrush, pen, new Rect(rect.X + 1, rect.Y + 1, 294, 96));//外边条

            g.DrawRectangle(new SolidColorBrush(Color.FromRgb(211, 211, 211)), pen, new Rect(rect.X + 1, rect.Y + 65, 294, splitHeight));//底层

            g.DrawImage(fileTypeImage, new Rect(rect.X + 13, rect.Y + 7, 42, 50));

            // The name is shortened to 210 pixels only once and then reused from newfileNmae.
            bool retValCmp = this.newfileNmae == null ? true : this.newfileNmae.Length == 0;
            if (retValCmp)
            {
                this.newfileNmae = LimitText(filename, FontA, 210);
            }

            //此处显示文件名
            g.DrawString(newfileNmae, 13, BlackBrush, new Point(rect.X + 60, rect.Y + 12));

            // The state text is right-aligned by subtracting its measured width from x+285.
            Size stringSize = this.GetStringSize(fileTransferState, FontB);
            float statesWidth = (float)stringSize.Width;

            //此处显示文件大小
            g.DrawString(fileSizeStr, 12, GrayBrush, new Point(rect.X + 60, rect.Y + 36));

            //此处显示文件传输状态文字
            g.DrawString(fileTransferState, 12, SkyBlueBrush, new Point(rect.X - statesWidth + 285, rect.Y + 36));

            Size cstringSize = this.GetStringSize(skinLabel_cancel, FontB);

            Point point3 = new Point(rect.X - cstringSize.Width + 285, rect.Y + 74);

            g.DrawString(skinLabel_cancel, 12, btaColor, point3);

            // The green bar is drawn over the gray track at the same height; its width is 0 while
            // scrollBarExternalWidth is 0.
            g.DrawRectangle(splitBrush, pen, new Rect(rect.X + 1, rect.Y + 65, scrollBarExternalWidth * 2.94f, splitHeight));//中间条

            // The hit rectangle follows the drawn cancel text, so it is current only after a Draw;
            // with an empty skinLabel_cancel its width is zero.
            this.bt_CancelRrectangle = new Rect(point3.X, point3.Y, cstringSize.Width, cstringSize.Height);

            g.DrawString(skinLabel_Tip, 13, GrayBrush, new Point(rect.X + 14, rect.Y + 74));

            //传输速度
            g.DrawString(speed, 12, SkyBlueBrush, new Point(rect.X + 16, point3.Y));

            double startY = 98;
            // AllSize starts 50 pixels left of the box and is 346 wide, so the reported bounds are
            // wider than the painted box.
            this.AllSize = new Rect(rect.X - 50, rect.Y, 346, startY);
        }
        /// <summary>
        /// 传输中状态 重置的动作均在此
        /// </summary>
        public void Transmit_Running()
        {
            // Sets a 2-pixel bar and the visible "取消" label; a non-empty label is what gives the
            // cancel hit rectangle a width on the next Draw.
            this.splitHeight = 2;
            this.skinLabel_Tip = "";
            this.btaColor = new SolidColorBrush(Color.FromRgb(58, 144, 230));

            this.skinLabel_cancel = "取消";

            parent.InvalidateVisual();
        }
        /// <summary>
        /// 传输中断状态  
        /// </summary>
        /// <param name="reason"></param>
        public void Transmit_Disruptted(string reason)
        {
            // Disrupted and paused states keep the cancel label and the current bar width, adding
            // only the reason tip.
            this.splitHeight = 2;
            this.ShowTips(reason);
        }
        /// <summary>
        /// 传输暂停状态
        /// </summary>
        /// <param name="reason"></param>
        public void Transmit_Paused(string reason)
        {
            this.splitHeight = 2;
            this.ShowTips(reason);
        }
        /// <summary>
        /// 传输完成状态
        /// </summary>
        public void Transmit_Completed()
        {
            // Clears speed, bar and cancel label, so after the next Draw the entry no longer has a
            // cancel area; skinLabel_Tip is left as it was.
            this.speed = string.Empty;
            this.splitHeight = 1;
            this.scrollBarExternalWidth = 0;
            this.btaColor = new SolidColorBrush(Color.FromRgb(58, 144, 230));
            this.skinLabel_cancel = "";
            parent.InvalidateVisual();
        }
        /// <summary>
        /// 取消状态
        /// </summary>
        public void Transmit_Canelled()
        {
            // Clears the bar but leaves the cancel label as it was set earlier.
            this.splitHeight = 1;
            this.scrollBarExternalWidth = 0;
            ShowTips("已取消接收文件");
        }

        private void ShowTips(string msg)
        {
            // Speed is drawn at x+16 and the tip at x+14 on the same row, so speed is cleared to
            // keep them from overlapping.
            speed = "";
            msg = LimitText(msg, FontA, 210);
            skinLabel_Tip = msg;
            parent.InvalidateVisual();
        }

        /// <summary>
        /// 绘制图标
        /// </summary>
        /// <param name="e"></param>
        /// <param name="bitmap"></param>
        /// <param name="point"></param>
        /// <param name="destSize"></param>
        public void DrawImage(DrawingContext e, ImageSource bitmap, System.Windows.Point point, Size destSize)
        {//绘制图像
            Rect destRect = new Rect(point, destSize);
            e.DrawImage(bitmap, destRect);
        }
        /// <summary>
        /// 鼠标离开
        /// </summary>
        public void OnMouseleave()
        {
            this.parent.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// 鼠标移动
        /// </summary>
        /// <param name="p"></param>
        public void OnMouseMove(System.Windows.Point p)
        {
            // On entering the label, repaint only when btaLeaveCount shows the pointer was
            // outside, so moves within the label do not repaint.
            if (this.bt_CancelRrectangle.Contains(p))
            {
                if (btaLeaveCount != 1)
                {
                    this.parent.Cursor = Cursors.Hand;
                    btaColor = BlackBrush;
                    this.parent.InvalidateVisual();
                }
                btaCount = 1;
                btaLeaveCount = 1;
            }
            else
            {
                // On leaving, the arrow cursor and blue color are restored only if the pointer had
                // been inside.
                if (btaCount == 1)
                {
                    this.parent.Cursor = Cursors.Arrow;
                    btaColor = new SolidColorBrush(Color.FromRgb(58, 144, 230));
                    this.parent.InvalidateVisual();
                }
                btaCount = 0;
                btaLeaveCount = 0;
            }
        }

        /// <summary>
        /// 鼠标按下
        /// </summary>
        /// <param name="p"></param>
        public void OnMouseDown(System.Windows.Point p)
        {
            // A click is acted on only inside the hit rectangle from the last Draw.
            if (this.bt_CancelRrectangle.Contains(p))
            {
                this.skinLabel_Cancel_Click();
            }
        }

        /// <summary>
        /// 抛出取消事件
        /// </summary>
        private void skinLabel_Cancel_Click()
        {
            try
            {
                // Runs through the UI invoker: speed is cleared, and the downloader is stopped
                // only if it is currently Downloading. Then each subscribed cancel event is
                // raised, FileCanceled with the project ID and FileDownloadCancle with the model's
                // MsgID.
                GlobalResourceManager.UiSafeInvoker.ActionOnUI(() =>
                {
                    this.speed = "";
                    if (this.downloader != null)
                    {
                        if (downloader.State == HttpDownloaderState.Downloading)
                        {
                            this.downloader.StopAsyn();
                        }
                    }
                    if (this.FileCanceled != null)
                    {
                        this.FileCanceled(transferingProject.ProjectID);
                    }

                    if (this.FileDownloadCancle != null)
                    {
                        this.FileDownloadCancle(fileModel.MsgID);
                    }
                });
            }
            catch (Exception ex)
            {
                // Exceptions that reach this catch are shown as a tooltip instead of propagating.
                ESFrameworkCommonHelper.ShowToolTip(ex.Message);
            }
        }
        #endregion


        #region download http file

        private void Downloader_DownloadCompleted(HttpDownloader downloader)
        {
            // Listeners first receive the MsgID, the local save path and the size. Then, if the
            // owner is a GroupFileDisk, its model with the same MsgID switches to Open and its
            // FileUrl now points at the saved file. Last, the completed state is applied on the UI
            // thread.
            if (this.FileDownloadCompleted != null)
            {
                this.FileDownloadCompleted((string)this.fileModel.MsgID, downloader.FileSavePath, downloader.FileSize);
            }

            GroupFileDisk disk = this.parent.parent as GroupFileDisk;
            if (disk != null)
            {
                List<FileModel> models = disk.fileModelList;
                FileModel modelInDisk = models.Find(x => x.MsgID == this.fileModel.MsgID);
                if (modelInDisk != null)
                {
                    modelInDisk.OpenBtnVisib = Visibility.Visible;
                    modelInDisk.DownloadBtnVisib = Visibility.Collapsed;
                    modelInDisk.FileUrl = downloader.FileSavePath;
                }
            }

            GlobalResourceManager.UiSafeInvoker.ActionOnUI(new Action(Transmit_Completed));
        }

        private void Downloader_DownloadDisruptted(HttpDownloader downloader, string reason)
        {
            // Dispatcher.Invoke runs Transmit_Disruptted synchronously on the UI thread, so the
            // downloader's calling thread waits until the tip is set.
            Application.Current.Dispatcher.Invoke(new Action<string>(Transmit_Disruptted), new object[] { reason }); //download failed with message

        }


        //update progress
        private void Downloader_DownloadProgress(HttpDownloader downloader, ulong fileSize, ulong totalDownloadBytes)
        {
            // Disruptted2GroupFile is raised with the project ID on every progress callback,
            // before the progress is applied.
            if (this.Disruptted2GroupFile != null)
            {
                this.Disruptted2GroupFile(downloader.Project.ProjectID);
            }

            // The downloader's fileSize is the total; SetProgress decides whether this call
            // updates speed and the bar.
            this.SetProgress(fileSize, totalDownloadBytes);
        }

        //start
        private void Downloader_DownloadStarted(HttpDownloader downloader)
        {
            // Replaces the model's size text with the size the downloader reports once it starts.
            this.fileSizeStr = (string)PublicHelper.GetSizeString(downloader.FileSize);
        }

        #endregion

        #region 右键菜单项
        public void OnLostFocus()
        { }
        #endregion
        #region DrawUtils
        /// <summary>
        /// 限制文字显示长度 返回处理后的字符串
        /// </summary>
        /// <param name="s">原始字符串</param>
        /// <param name="font"></param>
        /// <param name="AllWidth">控件宽度（已经去除两边pading）</param>
        /// <returns></returns>
        internal string LimitText(string s, System.Drawing.Font font, int AllWidth)
        {
            // If the whole string is narrower than AllWidth it is returned unchanged. Otherwise
            // characters are added one at a time and the prefix is measured; when it first reaches
            // AllWidth, its last two characters are replaced by "..". Example: if the 20-character
            // prefix is the first to reach 210 pixels, the result is 18 characters plus "..".
            Size str = this.GetStringSize(s, font);
            string title = string.Empty;
            if (str.Width >= AllWidth)
            {
                char[] arr1 = s.ToCharArray();
                // The loop stops before the last character, so if no prefix reaches the width,
                // that prefix is returned without the last character and without dots.
                for (int i = 0; i < arr1.Length - 1; i++)
                {
                    title += arr1[i].ToString();
                    Size sizetitle = this.GetStringSize(title, font);
                    if (sizetitle.Width >= AllWidth)
                    {
                        title = title.Substring(0, title.Length - 2);
                        title += "..";
                        return title;
                    }
                }
                return title;
            }

            return s;
        }

        /// <summary>
        /// 获取文字显示大小
        /// </summary>
        /// <param name="str">字符串</param>
        /// <param name="f">字体</param>
        /// <returns></returns>
        internal Size GetStringSize(string str, System.Drawing.Font f)
        {
            // Only the font family is used: the size is fixed at 12 whatever the Font's own size,
            // with invariant culture and left-to-right flow. The width includes trailing spaces.
            FormattedText ft1 = new FormattedText(str, CultureInfo.InvariantCulture, FlowDirection.LeftToRight, new Typeface(f.FontFamily.ToString()), 12, Brushes.Black);
            return new Size(ft1.WidthIncludingTrailingWhitespace, ft1.Height);
        }
        #endregion

        #region UI TEST
        /// <summary>
        /// Thickness of the gray track and the progress bar: 1 after construction, completion or
        /// cancellation, and 2 while running, disrupted or paused.
        /// </summary>
        private int splitHeight;
        #endregion

    }

}
