/*
 * Shows one box per file transfer in a wrapping grid, drawing the boxes itself in OnRender and
 * sending mouse clicks and moves to the box under the pointer. Initialize stores the transfer
 * source, logger, owning panel and an optional filter, then subscribes to the source's started,
 * resumed, progress, disrupted and completed events; each handler re-posts its work to the UI
 * thread before touching the box list. Boxes are added when a matching project starts or resumes,
 * or when an HTTP download is queued, and removed when it completes, fails or is cancelled; the
 * panel is collapsed once the list is empty. Every add or removal is followed by AutoSizeChanged,
 * which repositions the boxes and sets the control height.
 */
using ESBasic;
using ESBasic.Loggers;
using ESFramework;
using ESFramework.Boost;
using Telrorix.ChatRendering;
using ESPlus.Application.FileTransfering.Passive;
using ESPlus.FileTransceiver;
using EvteMex;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using TalkBase;
using TalkBase.Client;
using System;

namespace GaltaVex.Controls.Disk
{
    public partial class FileTransfer : UserControl
    {
        /// <summary>
        /// Boxes in display order; layout, hit testing and drawing all walk this list front to
        /// back.
        /// </summary>
        public List<OrayFileBox> cydebexFileBoxes;
        private IFileOutter fileOutter;
        internal IFileTransfer parent;
        private IAgileLogger logger;
        private ESBasic.Func<ITransferingProject, bool> projectFilter;
        /// <summary>
        /// Box that last got a mouse move, kept so it can be told once the pointer is over no box
        /// at all.
        /// </summary>
        private OrayFileBox lastOnEnterControl;
        /// <summary>
        /// Serialises the layout pass in AutoSizeChanged, which rewrites the shared totalHeight and
        /// offsetY fields.
        /// </summary>
        private object locker2;
        /// <summary>
        /// Height of the rows already placed during a layout pass; reset to zero at the start of
        /// each pass.
        /// </summary>
        private int totalHeight;
        /// <summary>
        /// Subtracted from the top margin in AutoSizeChanged, so a positive value shifts every row
        /// upward.
        /// </summary>
        private int scrollOffsetY;
        /// <summary>
        /// Top position of the box currently being placed; the constructor's 8 is overwritten by
        /// the first layout pass that has a box.
        /// </summary>
        private int offsetY;

        internal List<OrayFileBox> CydebexFileBoxes
        {
            get { return this.cydebexFileBoxes; }
        }

        public FileTransfer()
        {
            this.cydebexFileBoxes = new List<OrayFileBox>();
            this.logger = null;
            this.lastOnEnterControl = null;
            this.scrollOffsetY = 0;
            this.InitializeComponent();
            this.offsetY = 8;
            this.locker2 = new object();
        }

        /// <summary>
        /// The boxes are not visual children, so they appear only through this pass; any change to
        /// them needs InvalidateVisual to show up.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            foreach(OrayFileBox item in this.cydebexFileBoxes) 
            {
                item.Draw(drawingContext);
            }
        }

        /// <summary>
        /// Only a pressed left button is handled, and only the first box in list order whose
        /// AllSize contains the point receives it.
        /// </summary>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }

            System.Windows.Point point = e.GetPosition(this);
            int i = 0;
            while (i < this.cydebexFileBoxes.Count)
            {
                OrayFileBox c = this.cydebexFileBoxes[i];
                if (c != null)
                {
                    System.Windows.Rect allSize = c.AllSize;
                    if (allSize.Contains(point))
                    {
                        c.OnMouseDown(point);
                        return;
                    }
                }
                i++;
            }
        }

        /// <summary>
        /// A hit box gets the move and becomes lastOnEnterControl. When no box contains the point,
        /// the previous box gets OnMouseleave once and the field is cleared.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            System.Windows.Point point = e.GetPosition(this);
            base.OnMouseMove(e);
            int i = 0;
            while (i < this.cydebexFileBoxes.Count)
            {
                OrayFileBox c = this.cydebexFileBoxes[i];
                Rect allSize = c.AllSize;
                if (allSize.Contains(point))
                {
                    c.OnMouseMove(point);
                    this.lastOnEnterControl = c;
                    return;
                }
                i++;
            }
            if (this.lastOnEnterControl != null)
            {
                this.lastOnEnterControl.OnMouseleave();
                this.lastOnEnterControl = null;
            }
        }

        
        /// <summary>
        /// Must run before any transfer event can reach this control. A null filter lets every
        /// project through; otherwise projects for which it returns false are ignored by the
        /// handlers.
        /// </summary>
        internal void Initialize(IFileOutter _fileOutter, IAgileLogger agileLogger, IFileTransfer mySelfNetWork, ESBasic.Func<ITransferingProject, bool> filter)
        {
            this.fileOutter = _fileOutter;
            this.logger = agileLogger;
            this.parent = mySelfNetWork;
            this.projectFilter = filter;
            this.SetFileEvents();
        }

        /// <summary>
        /// Nothing is subscribed when the source is null. Calling Initialize twice subscribes each
        /// handler twice, so every event would then be handled twice.
        /// </summary>
        private void SetFileEvents()
        {
            if (this.fileOutter != null)
            {
                this.fileOutter.FileTransferingEvents.FileResumedTransStarted += new CbGeneric<ITransferingProject>(this.FileSenderManager_FileResumedTransStarted);
                this.fileOutter.FileTransferingEvents.FileTransDisruptted += new CbGeneric<ITransferingProject, FileTransDisrupttedType, string>(this.FileTransDisruptteds);
                this.fileOutter.FileTransferingEvents.FileTransStarted += new CbGeneric<ITransferingProject>(this.FileTransStarteds);
                this.fileOutter.FileTransferingEvents.FileTransProgress += new CbFileSendedProgress(this.FileTransProgress);
                this.fileOutter.FileTransferingEvents.FileTransCompleted += new CbGeneric<ITransferingProject>(this.fileTransCompleted);
            }
        }

        /// <summary>
        /// Detaches the same five handlers SetFileEvents attached; delegate removal matches on
        /// target and method, so the new delegate instances still unsubscribe.
        /// </summary>
        public void BeforeDispose()
        {
            if (this.fileOutter != null)
            {
                this.fileOutter.FileTransferingEvents.FileTransStarted -= new CbGeneric<ITransferingProject>(this.FileTransStarteds);
                this.fileOutter.FileTransferingEvents.FileTransCompleted -= new CbGeneric<ITransferingProject>(this.fileTransCompleted);
                this.fileOutter.FileTransferingEvents.FileTransDisruptted -= new CbGeneric<ITransferingProject, FileTransDisrupttedType, string>(this.FileTransDisruptteds);
                this.fileOutter.FileTransferingEvents.FileTransProgress -= new CbFileSendedProgress(this.FileTransProgress);
                this.fileOutter.FileTransferingEvents.FileResumedTransStarted -= new CbGeneric<ITransferingProject>(this.FileSenderManager_FileResumedTransStarted);
            }
        }

        /// <summary>
        /// Returns the first box whose MsgID equals id, or null when there is none.
        /// </summary>
        private OrayFileBox IsExistFileBox(string id)
        {
            return this.cydebexFileBoxes.Find(x => x.MsgID == id);
        }

        /// <summary>
        /// Posted to the UI thread, so the removal happens after this method returns. An unknown id
        /// removes nothing, but the empty-list check still collapses the panel.
        /// </summary>
        private void RemoveFileBox(string id)
        {
            GlobalResourceManager.UiSafeInvoker.ActionOnUI((Action)delegate
            {
                OrayFileBox cydebexFileBox = this.cydebexFileBoxes.Find(x => x.MsgID == id);
                if (cydebexFileBox != null)
                {
                    this.cydebexFileBoxes.Remove(cydebexFileBox);
                }
                if (this.cydebexFileBoxes.Count < 1)
                {
                    this.parent.uIElement.Visibility = Visibility.Collapsed;
                }
            });
        }

        public event CbGeneric<string, bool> FileResumedTransStarted;

        public event CbGeneric<string, bool, string, bool> FileTransCompleted;

        internal event CbGeneric<ITransferingProject> FileTransCompleted2;

        public event CbGeneric<string, bool, FileTransDisrupttedType, string> FileTransDisruptted;

        public event CbGeneric<string, bool> FileTransStarted;

        public event CbSimple AllTaskFinished;

        public event CbGeneric<ITransferingProject> FileNeedOfflineSend;

        /// <summary>
        /// Hides the control's own ActualWidth with the parent's width, which the layout wraps
        /// against; the parent must be a Control or the cast throws.
        /// </summary>
        private double ActualWidth
        {
            get
            {
                return ((Control)this.parent).ActualWidth;
            }
        }

        /// <summary>
        /// Places boxes left to right at x = 10, 326, 642, and so on. A row ends when x + 602
        /// exceeds the width, and the next row starts one box height plus 20 lower. Example with
        /// width 700 and box height 92: box 0 is at x 10 (612 ≤ 700, next x 326), box 1 is at x 326
        /// (928 &gt; 700, so the row wraps and totalHeight becomes 112), and box 2 is at x 10 with
        /// top 12 + 112 = 124.
        /// </summary>
        internal void AutoSizeChanged()
        {
            int height = 0;
            lock (this.locker2)
            {
                int num2 = 10;
                int num3 = 12 - this.scrollOffsetY;
                this.totalHeight = 0;
                for (int i = 0; i < this.cydebexFileBoxes.Count; i++)
                {
                    // Every box in a row gets the same top, because totalHeight only grows when a
                    // row wraps.
                    this.offsetY = num3 + this.totalHeight;
                    this.cydebexFileBoxes[i].SetOffsetY(this.offsetY, num2);
                    // The check runs after the box is placed, so it decides where the next box
                    // goes, not this one.
                    if (num2 + 602 > this.ActualWidth)
                    {
                        this.totalHeight += this.cydebexFileBoxes[i].Height + 20;
                        num2 = 10;
                    }
                    else
                    {
                        num2 += 316;
                    }
                }
                if (this.cydebexFileBoxes.Count > 0)
                {
                    OrayFileBox last = this.cydebexFileBoxes[this.cydebexFileBoxes.Count - 1];
                    // The control height is the last box's top plus 112, or 0 for an empty list,
                    // so the host can size its scroll area.
                    height = last.OffsetY + 112;
                }
            }
            this.Height = (double)height;
            this.InvalidateVisual();
        }

        internal event Action ContentScrollToEnd;

        /// <summary>
        /// Builds a box for a transfer project from the source. The status text says upload or
        /// download depending on IsSender, and the icon is looked up from the file suffix.
        /// Cancelling the box routes back through CydebexFileBox_FileCanceled. After the relayout,
        /// ContentScrollToEnd lets the host scroll to the new box.
        /// </summary>
        private void AddFileTransItem(TransferingProject project)
        {
            string text2;
            if (project.IsSender)
            {
                text2 = (string)(project.ProjectName + "\n\n" + $"上传");
            }
            else
            {
                text2 = (string)(project.ProjectName + "\n\n" +$"下载");
            }
            this.parent.FileTransferState(text2);
            OrayFileBox cydebexFileBox = new OrayFileBox(project, this);
            string text = (string)(this.parent.helper.GetFileSuffix(project.ProjectName));
            ImageSource fileImg = (ImageSource)this.parent.helper.GetFileImg(text);
            cydebexFileBox.Initialize(fileImg);
            cydebexFileBox.FileCanceled += new Action<string>(this.CydebexFileBox_FileCanceled);
            this.cydebexFileBoxes.Add(cydebexFileBox);
            this.AutoSizeChanged();
            this.ContentScrollToEnd?.Invoke();
        }
        /// <summary>
        /// HTTP download variant. Completion and cancellation are handled by the box's own events
        /// here, so the transfer source takes no part in these boxes.
        /// </summary>
        internal void AddFileTransItem(FileModel file, string sourceUrl)
        {
            string text2 = (string)(file.FileName + "\n\n" + $"下载");
            this.parent.FileTransferState(text2);
            OrayFileBox cydebexFileBox = new OrayFileBox(file, this);
            string text = (string)(this.parent.helper.GetFileSuffix(file.FileName));
            ImageSource fileImg = (ImageSource)this.parent.helper.GetFileImg(text);
            cydebexFileBox.Initialize4HttpDownloader(fileImg, sourceUrl);
            cydebexFileBox.FileDownloadCompleted += new Action<string, string, ulong>(this.CydebexFileBox_FileDownloadCompleted);
            cydebexFileBox.FileDownloadCancle += new Action<string>(this.CydebexFileBox_FileDownloadCancle);
            this.cydebexFileBoxes.Add(cydebexFileBox);
            this.AutoSizeChanged();
            this.ContentScrollToEnd?.Invoke();
        }

        /// <summary>
        /// Same as the HTTP variant, but the box uses the caller's downloader. It also reports a
        /// disruption so that the chat record can be updated.
        /// </summary>
        internal void AddFileTransItem2(FileModel file, string sourceUrl, ESFramework.Boost.Helpers.HttpDownloader downloader)
        {
            string text2 = (string)(file.FileName + "\n\n" + $"下载");
            this.parent.FileTransferState(text2);
            OrayFileBox cydebexFileBox = new OrayFileBox(file, this);
            string text = (string)(this.parent.helper.GetFileSuffix(file.FileName));
            ImageSource fileImg = (ImageSource)this.parent.helper.GetFileImg(text);
            cydebexFileBox.Initialize4HttpDownloader(fileImg, sourceUrl, downloader);
            cydebexFileBox.FileDownloadCompleted += new Action<string, string, ulong>(this.CydebexFileBox_FileDownloadCompleted);
            cydebexFileBox.FileDownloadCancle += new Action<string>(this.CydebexFileBox_FileDownloadCancle);
            cydebexFileBox.Disruptted2GroupFile += new CbGeneric<string>(this.CydebexFileBox_Disruptted2GroupFile);
            this.cydebexFileBoxes.Add(cydebexFileBox);
            this.AutoSizeChanged();
            this.ContentScrollToEnd?.Invoke();
        }

        /// <summary>
        /// Stores the HttpDownload_Disruptted state for this id in the local chat record store; the
        /// persister must implement ISqliteChatRecordPersister or the cast throws.
        /// </summary>
        private void CydebexFileBox_Disruptted2GroupFile(string proID)
        {
            //同步聊天记录
            ((ISqliteChatRecordPersister)App.ResourceCenter.LocalChatRecordPersister).UpdateRecordFileTransState(proID, FileTransState.HttpDownload_Disruptted);
        }

        /// <summary>
        /// A cancel for an id with no box does nothing. Otherwise the parent gets a
        /// continue-download status and the box is removed with a relayout.
        /// </summary>
        private void CydebexFileBox_FileDownloadCancle(string msgID)
        {
            OrayFileBox cydebexFileBox = this.cydebexFileBoxes.Find(x => x.MsgID == msgID);
            if (cydebexFileBox == null)
            {
                return;
            }
            string text = (string)(cydebexFileBox.filename + "\n\n" + $"继续下载");
            this.parent.FileTransferState(text);
            this.RefreshFileList(msgID);
        }

        /// <summary>
        /// Forwards the completion to the parent when it is one of the two group file types, even
        /// if no box matches. The status update and removal happen only when the box still exists.
        /// </summary>
        private void CydebexFileBox_FileDownloadCompleted(string arg1, string arg2, ulong arg3)
        {
            if (this.parent is GroupFileDisk)
            {
                ((GroupFileDisk)this.parent).FileDownloadComplete(arg1, arg2, arg3);
            }
            if (this.parent is GroupFilePanle)
            {
                ((GroupFilePanle)this.parent).FileDownloadComplete(arg1, arg2, arg3);
            }
            OrayFileBox cydebexFileBox = this.cydebexFileBoxes.Find(x=>x.MsgID == arg1);
            if (cydebexFileBox == null)
            {
                return;
            }
            string fileName = (string)(cydebexFileBox.filename + "\n\n" +$"接受");
            this.parent.FileTransferState(fileName);
            this.RefreshFileList(arg1);
        }

        /// <summary>
        /// The box event may be raised off the UI thread, so the cancel is re-posted before
        /// touching the source and the list.
        /// </summary>
        private void CydebexFileBox_FileCanceled(string proID)
        {
            GlobalResourceManager.UiSafeInvoker.ActionOnUI<string>(UISafe_FileCanceled, proID);
        }

        /// <summary>
        /// Asks the source to cancel first, then drops the box; with no source only the box is
        /// removed.
        /// </summary>
        private void UISafe_FileCanceled(string proID)
        {
            if (this.fileOutter != null)
            {
                this.fileOutter.CancelTransfering(proID);
            }
            this.RefreshFileList(proID);
        }

        /// <summary>
        /// Unlike RemoveFileBox, this relayouts inside the same UI action, after the removal has
        /// happened.
        /// </summary>
        private void RefreshFileList(string proID)
        {
            GlobalResourceManager.UiSafeInvoker.ActionOnUI((Action)delegate
            {
                OrayFileBox cydebexFileBox = this.cydebexFileBoxes.Find(x => x.MsgID == proID);
                if (cydebexFileBox != null)
                {
                    this.cydebexFileBoxes.Remove(cydebexFileBox);
                }
                if (this.cydebexFileBoxes.Count < 1)
                {
                    this.parent.uIElement.Visibility = Visibility.Collapsed;
                }
                this.AutoSizeChanged();
            });
        }

        private void FileTransStarteds(ITransferingProject info)
        {
            GlobalResourceManager.UiSafeInvoker.ActionOnUI(DofileTransStarted, info);
        }

        /// <summary>
        /// Filtered-out projects are ignored, and a project that already has a box gets a tooltip
        /// instead of a second box. Otherwise the panel is made visible before the box is added.
        /// </summary>
        private void DofileTransStarted(ITransferingProject info2)
        {
            GlobalResourceManager.UiSafeInvoker.ActionOnUI((Action)delegate
            {
                if (this.projectFilter != null && !this.projectFilter(info2))
                {
                    return;
                }
                TransferingProject project = (TransferingProject)info2;
                if (this.IsExistFileBox(project.ProjectID) != null)
                {
                    ESFrameworkCommonHelper.ShowToolTip("");
                    return;
                }
                if (this.parent.uIElement.Visibility == Visibility.Collapsed)
                {
                    this.parent.uIElement.Visibility = Visibility.Visible;
                }
                this.AddFileTransItem(project);
            });
        }

        /// <summary>
        /// Progress events come from the transfer side and are re-posted so SetProgress runs on the
        /// UI thread.
        /// </summary>
        private void FileTransProgress(string projectID, ulong total, ulong sended)
        {
            GlobalResourceManager.UiSafeInvoker.ActionOnUI(DofileTransProgress, projectID, total, sended);
        }

        /// <summary>
        /// Progress for an id with no box is dropped; this covers projects the filter rejected,
        /// since they never got a box.
        /// </summary>
        private void DofileTransProgress(string projectID, ulong total, ulong sended)
        {
            OrayFileBox cydebexFileBox = this.IsExistFileBox(projectID);
            if (cydebexFileBox != null)
            {
                cydebexFileBox.SetProgress(total, sended);
            }
        }

        private void FileTransDisruptteds(ITransferingProject info, FileTransDisrupttedType disrupttedType, string cause)
        {
            GlobalResourceManager.UiSafeInvoker.ActionOnUI(DofileTransDisruptted, info, disrupttedType, cause);
        }

        /// <summary>
        /// A null cause is replaced by the helper's default message for the direction and
        /// disruption type. The parent gets a failed status and the box is scheduled for removal.
        /// </summary>
        private void DofileTransDisruptted(ITransferingProject info, FileTransDisrupttedType disrupttedType, string cause)
        {
            if (this.projectFilter != null && !this.projectFilter(info))  //非工作空间的文件及硬盘的文件不予显示
            {
                return;
            }
            OrayFileBox cydebexFileBox = this.IsExistFileBox(info.ProjectID);
            if (cydebexFileBox == null)
            {
                return;
            }
            cause = cause ?? (string)(FileTransHelper.GetTipMessage4FileTransDisruptted(info.IsSender, disrupttedType, false));
            string arg = info.IsSender ? $"上传" : $"接受";
            string text2 = (string)(info.ProjectName + arg + "\n\n" + $"失败" + "： " + cause);
            this.parent.FileTransferState(text2);
            // RemoveFileBox is posted, so the AutoSizeChanged call that follows may still see the
            // removed box; the posted action itself does not relayout.
            this.RemoveFileBox(cydebexFileBox.MsgID);
            this.AutoSizeChanged();
        }

        private void fileTransCompleted(ITransferingProject info)
        {
            GlobalResourceManager.UiSafeInvoker.ActionOnUI(dofileTransCompleted, info);
        }

        private void fileTransPaused(ITransferingProject info)
        {
            GlobalResourceManager.UiSafeInvoker.ActionOnUI(dofileTransPaused, info);
        }

        /// <summary>
        /// Any exception is logged instead of propagating out of the event. RefreshFiles runs for
        /// every project that passes the filter, even when no box is shown for it.
        /// </summary>
        private void dofileTransCompleted(ITransferingProject info2)
        {
            try
            {
                if (this.projectFilter != null && !this.projectFilter(info2))  //非工作空间的文件及硬盘的文件不予显示
                {
                    return;
                }
                TransferingProject info = (TransferingProject)info2;
                this.parent.RefreshFiles();
                OrayFileBox info4 = this.IsExistFileBox(info.ProjectID);
                if (info4 != null)
                {
                    // The box is marked complete before it is scheduled for removal, and the
                    // parent gets an upload-done or receive-done status.
                    info4.Transmit_Completed();
                    string arg = info2.IsSender ? $"上传" : $"接受";
                    string text2 = (string)(info2.ProjectName + "\n\n" + arg + $"完毕");
                    this.parent.FileTransferState(text2);
                    this.RemoveFileBox(info4.MsgID);
                    AutoSizeChanged();
                }
            }
            catch (Exception ex)
            {
                this.logger.Log(ex, "文件传输完毕回调出错", ErrorLevel.Standard);
            }
        }
        /// <summary>
        /// Mirrors the disruption handler with a paused status: a filtered-out project or an id
        /// with no box does nothing, and otherwise the box is scheduled for removal.
        /// </summary>
        private void dofileTransPaused(ITransferingProject info)
        {
            if (this.projectFilter != null && !this.projectFilter(info))  //非工作空间的文件不予显示
            {
                return;
            }
            OrayFileBox cydebexFileBox = this.IsExistFileBox(info.ProjectID);
            if (cydebexFileBox == null)
            {
                return;
            }
            string arg = info.IsSender ? $"上传" : $"接受";
            string text2 = (string)(info.ProjectName + "\n\n" + arg + "\n\n" + $"暂停");
            this.parent.FileTransferState(text2);
            this.RemoveFileBox(cydebexFileBox.MsgID);
            this.AutoSizeChanged();
        }

        private void FileSenderManager_FileResumedTransStarted(ITransferingProject info)
        {
            GlobalResourceManager.UiSafeInvoker.ActionOnUI(DofileSenderManager_FileResumedTransStarted, info);
        }

        /// <summary>
        /// A resumed project that already has a box is left alone. A new box is added the same way
        /// as for a fresh start, then looked up again so it can be switched to the running state.
        /// </summary>
        private void DofileSenderManager_FileResumedTransStarted(ITransferingProject info2)
        {
            if (this.projectFilter != null && !this.projectFilter(info2))  //非工作空间的文件不予显示
            {
                return;
            }
            if (this.IsExistFileBox(info2.ProjectID) != null)
            {
                return;
            }
            if (this.parent.uIElement.Visibility == Visibility.Collapsed)
            {
                this.parent.uIElement.Visibility = Visibility.Visible;
            }
            // AddFileTransItem needs the concrete TransferingProject; any other
            // ITransferingProject type throws on this cast.
            this.AddFileTransItem((TransferingProject)info2);
            OrayFileBox info = this.IsExistFileBox(info2.ProjectID);
            if (info != null)
            {
                info.Transmit_Running();
            }
            AutoSizeChanged();
        }
    }
}
