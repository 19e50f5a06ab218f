/*
 * Shows a file-transfer message as a fixed 300x95 box: a file-type icon, the truncated name, the
 * size, a progress line and a row of link labels. Which labels are visible depends on the transfer
 * state and on the sending side. The six labels are created lazily in OnMainBodyChanged, which
 * also positions them; RefreshLinkLabel decides which are shown. Callers drive the box through
 * SetFileTransState and SetFileProgress. Label clicks come out as ButtonClicked with the message
 * ID, the button type, the side and the file name.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using ESBasic.Helpers;
using ESBasic;

namespace Telrorix.ChatRendering
{
    /// <summary>
    /// 文件消息
    /// </summary>
    internal class ChatItemFile : BaseChatItem
    {
        /// <summary>
        /// 处于点击状态的LinkLabel；
        /// </summary>
        public event CbGeneric<string, FileBoxButtonType, bool, string> ButtonClicked;

        public override ChatMessageType ChatMessageType
        {
            get
            {
                return ChatMessageType.File;
            }
        }

        private string fileName;
        private string fileName_Limit;
        private UInt64 fileSize;
        private string fileSizeStr;
        private FileTransState fileTransState = FileTransState.NotStart;

        /// <summary>
        /// Only RefreshLinkLabel reads this flag. It gates the turn-offline button and
        /// re-accepting.
        /// </summary>
        internal bool isOffline = true;             //文件是否离线传输
        private bool isFolder = false;
        private string comment = string.Empty;       //格式形如："23/45KB    2MB/S    2分钟"
        public bool ReAcceptEnabled { get; set; } = true;

        private object fileTypeImage;   //BitmapFrame  or  BitmapImage

        private Size fileBoxRenderSize = new Size(300, 95);
        /// <summary>
        /// Y offset inside the box of the splitter, which also serves as the progress track. The
        /// labels and comment text sit below it at 70 px.
        /// </summary>
        private int splitterPosY = 62;
        private List<LinkLabel> linkLabelList = new List<LinkLabel>();
        private LinkLabel linkLabel_Open;
        private LinkLabel linkLabel_OpenFolder;
        private LinkLabel linkLabel_Cancel;

        private LinkLabel linkLabel_Accept;
        private LinkLabel linkLabel_Reject;
        private LinkLabel linkLabel_TurnOffline;

        public ChatItemFile(IRender render, IRenderDataProvider provider, int renderWidth, string msgID, string userID, bool me, bool drawName, string _fileName, UInt64 _fileSize, FileTransState state)
            : base(render, provider, renderWidth, msgID, userID, me, drawName)
        {
            this.fileName = _fileName;
            this.fileSize = _fileSize;
            this.fileSizeStr = PublicHelper.GetSizeString(this.fileSize);
            string ext = FileHelper.GetExtendName(this.fileName); //如果是文件夹的话，Ext值为空;
            // Any name without an extension counts as a folder, which later blocks re-accepting.
            this.isFolder = string.IsNullOrEmpty(ext);

            this.fileTypeImage = this.renderDataProvider.GetImageOfFileType(ext);
            this.fileTransState = state;
        }

        /// <summary>
        /// 刷新按钮状态
        /// </summary>
        private void RefreshLinkLabel()
        {
            // Visibility is rebuilt from the current state each time. Completed shows the two open
            // buttons and Transferring shows cancel. NotStart splits by side: the sender gets
            // cancel (plus turn-offline when not offline) and a waiting comment, and the receiver
            // gets accept and reject. All six labels are dereferenced, so they must already exist.
            this.linkLabel_Open.Visiable = this.fileTransState == FileTransState.Completed;
            this.linkLabel_OpenFolder.Visiable = this.fileTransState == FileTransState.Completed;
            this.linkLabel_Cancel.Visiable = this.fileTransState == FileTransState.Trasnfering;
            this.linkLabel_Accept.Visiable = false;
            this.linkLabel_Reject.Visiable = false;
            this.linkLabel_TurnOffline.Visiable = false;

            //发送者
            if (this.fileTransState == FileTransState.NotStart)     //对方未响应
            {
                if (this.IsMe)
                {
                    this.linkLabel_Cancel.Visiable = true;
                    this.linkLabel_TurnOffline.Visiable = !this.isOffline;
                    comment = "等待对方接收";
                }
                else
                {
                    this.linkLabel_Accept.Visiable = true;
                    this.linkLabel_Reject.Visiable = true;
                }
            }

            if (this.fileTransState == FileTransState.Cancelled || this.fileTransState == FileTransState.Disruptted)
            {
                // Cancelled or interrupted transfers offer re-accept only to the receiver of an
                // offline, non-folder transfer with ReAcceptEnabled set. The accept label's text
                // is replaced and stays replaced, which also moves the label in OnMainBodyChanged.
                if ((!this.IsMe) && (!this.isFolder) && this.ReAcceptEnabled && this.isOffline)       //不允许重新接收文件夹或者“重传无效”;
                {
                    this.linkLabel_Accept.Visiable = true;
                    this.linkLabel_Accept.Text = "重新接收";
                }
            }

            // Reject stays visible only when RenderSettings.fileReceiveIsFileOutter is set. This
            // overrides the NotStart rule above.
            if (!RenderSettings.fileReceiveIsFileOutter)
            {
                this.linkLabel_Reject.Visiable = false;
            }
        }

        private void Label_Clicked(LinkLabel label)
        {
            if (this.ButtonClicked != null)
            {
                // Tag holds the FileBoxButtonType given when the label was created.
                this.ButtonClicked(this.MessageID, (FileBoxButtonType)label.Tag, this.IsMe, this.fileName);
            }
        }

        private void Label_NeedRedraw(LinkLabel label)
        {
            this.SpringNeedRedraw();
        }

        protected override Size ReComputeMainBodyOnRenderSurfaceSizeChanged()
        {
            return this.fileBoxRenderSize;
        }

        protected override void OnMainBodyChanged(bool initialized)
        {
            // A zero measured width means text cannot be measured yet. In that case no labels are
            // created and the positioning block below is skipped.
            Size fileNameSize = this.basicRender.ComputeStringRenderSize(this.fileName, RenderSettings.TextFontSize);

            //init button;
            if ((this.linkLabelList.Count == 0) && fileNameSize.Width > 0)
            {
                this.fileName_Limit = ChatRenderHelper.LimitText(this.basicRender, this.fileName, RenderSettings.FileNameFontSize, this.fileBoxRenderSize.Width - 110);

                this.linkLabel_Open = new LinkLabel(this.basicRender, "打开", (object)FileBoxButtonType.Open, RenderSettings.FileNameFontSize);
                this.linkLabel_OpenFolder = new LinkLabel(this.basicRender, "打开文件夹", (object)FileBoxButtonType.OpenFolder, RenderSettings.FileNameFontSize);
                this.linkLabel_Cancel = new LinkLabel(this.basicRender, "取消", (object)FileBoxButtonType.Cancel, RenderSettings.FileNameFontSize);

                this.linkLabel_Accept = new LinkLabel(this.basicRender, "接收", (object)FileBoxButtonType.Accept, RenderSettings.FileNameFontSize);
                this.linkLabel_Reject = new LinkLabel(this.basicRender, "拒绝", (object)FileBoxButtonType.Reject, RenderSettings.FileNameFontSize);
                this.linkLabel_TurnOffline = new LinkLabel(this.basicRender, "转离线发送", (object)FileBoxButtonType.TurnOffline, RenderSettings.FileNameFontSize);

                this.linkLabelList.Add(this.linkLabel_Open);
                this.linkLabelList.Add(this.linkLabel_OpenFolder);
                this.linkLabelList.Add(this.linkLabel_Cancel);
                this.linkLabelList.Add(this.linkLabel_Accept);
                this.linkLabelList.Add(this.linkLabel_Reject);
                this.linkLabelList.Add(this.linkLabel_TurnOffline);
                // RefreshLinkLabel can run only now that all six labels exist.
                this.RefreshLinkLabel();

                foreach (LinkLabel ll in this.linkLabelList)
                {
                    ll.NeedRedraw += new Action<LinkLabel>(this.Label_NeedRedraw);
                    ll.Clicked += new Action<LinkLabel>(this.Label_Clicked);
                }
                // These set the first comment for items created in a finished state.
                // SetFileTransState replaces comment later.
                if (this.fileTransState == FileTransState.Cancelled) this.comment = "已取消";
                if (this.fileTransState == FileTransState.Disruptted) this.comment = "传送中断";
            }

            if (linkLabelList.Count > 0)
            {
                // All labels share the row at 70 px and are placed by fixed offsets from the right
                // edge. Pairs sharing an offset are never made visible together by
                // RefreshLinkLabel: open and turn-offline at 110, open-folder and reject at 80,
                // cancel and a short-text accept at 40.
                this.linkLabel_Open.Position = new Point(this.MainBody.X + this.MainBody.Width - 110, this.MainBody.Y + 70);
                this.linkLabel_OpenFolder.Position = new Point(this.MainBody.X + this.MainBody.Width - 80, this.MainBody.Y + 70);
                this.linkLabel_Cancel.Position = new Point(this.MainBody.X + this.MainBody.Width - 40, this.MainBody.Y + 70);

                // When the accept text is longer than two characters (the re-accept text), the
                // label moves from 40 to 60 px left of the edge to make room.
                int acceptPosX = this.linkLabel_Accept.Text.Length > 2 ? 60 : 40;
                this.linkLabel_Accept.Position = new Point(this.MainBody.X + this.MainBody.Width - acceptPosX, this.MainBody.Y + 70);
                this.linkLabel_Reject.Position = new Point(this.MainBody.X + this.MainBody.Width - 80, this.MainBody.Y + 70);
                this.linkLabel_TurnOffline.Position = new Point(this.MainBody.X + this.MainBody.Width - 110, this.MainBody.Y + 70);
            }
        }

        public override void Render(ISysRender sysRender, int startY)
        {
            base.Render(sysRender, startY);

            Rectangle renderPosition = new Rectangle(this.MainBody.X, this.MainBody.Y + startY, this.MainBody.Width, this.MainBody.Height);

            int progressLineWidth = renderPosition.Width - 2;
            int progressLineHeight = this.fileTransState == FileTransState.Trasnfering ? 2 : 1;    //传输中则用2像素高, 否则1像素高;

            sysRender.FillRectangle(RenderSettings.FileBoxBorderColor, renderPosition);
            sysRender.FillRectangle(RenderSettings.FileBoxBackColor, new Rectangle(renderPosition.X + 1, renderPosition.Y + 1, renderPosition.Width - 2, renderPosition.Height - 2));
            // Drawn at full width, the splitter forms the empty progress track.
            sysRender.FillRectangle(RenderSettings.FileSplitterColor, new Rectangle(renderPosition.X + 1, renderPosition.Y + this.splitterPosY, progressLineWidth, progressLineHeight));

            sysRender.DrawImage(this.fileTypeImage, new Rectangle(renderPosition.X + 13, renderPosition.Y + 7, 42, 50));
            sysRender.DrawString(RenderSettings.FileNameColor, new Point(renderPosition.X + 60, renderPosition.Y + 12), this.fileName_Limit, RenderSettings.FileNameFontSize);
            sysRender.DrawString(RenderSettings.FileSizeColor, new Point(renderPosition.X + 60, renderPosition.Y + 12 + 20), this.fileSizeStr, RenderSettings.FileNameFontSize);

            foreach (LinkLabel ll in this.linkLabelList)
            {
                ll.Render(sysRender, startY);
            }

            if (this.fileTransState == FileTransState.Trasnfering)
            {
                // The filled width is the track width scaled by the transferred fraction, in
                // unsigned 64-bit math. For example, a 298 px track with 50 of 200 bytes done
                // gives 298*50/200 = 74. A zero file size fills the whole track.
                int actualWidth = this.fileSize == 0 ? progressLineWidth : (int)((ulong)progressLineWidth * this.transferedBytes / this.fileSize);
                sysRender.FillRectangle(RenderSettings.FileProgressLineColor, new Rectangle(renderPosition.X + 1, renderPosition.Y + this.splitterPosY, actualWidth, progressLineHeight));

                // While transferring, the speed string is drawn where the comment normally goes.
                sysRender.DrawString(RenderSettings.FileSpeedColor, new Point(renderPosition.X + 14, renderPosition.Y + 70), this.speedStr, RenderSettings.FileNameFontSize);
            }

            if (this.fileTransState == FileTransState.Paused)
            {
                int actualWidth = this.fileSize == 0 ? progressLineWidth : (int)((ulong)progressLineWidth * this.transferedBytes / this.fileSize);
                sysRender.FillRectangle(RenderSettings.FileProgressLineColor, new Rectangle(renderPosition.X + 1, renderPosition.Y + this.splitterPosY, actualWidth, progressLineHeight));

                sysRender.DrawString(RenderSettings.FileCommentColor, new Point(renderPosition.X + 14, renderPosition.Y + 70), this.comment, RenderSettings.FileNameFontSize);
            }

            if (this.fileTransState == FileTransState.Completed)
            {
                //不做任何渲染；
            }

            // These states show comment only when it is non-empty. Paused, above, shows it whether
            // or not it is empty.
            if ((this.fileTransState == FileTransState.NotStart || this.fileTransState == FileTransState.Disruptted || this.fileTransState == FileTransState.Cancelled) && !string.IsNullOrEmpty(this.comment))
            {
                sysRender.DrawString(RenderSettings.FileCommentColor, new Point(renderPosition.X + 14, renderPosition.Y + 70), this.comment, RenderSettings.FileNameFontSize);
            }
        }

        public override void OnMouseLeave()
        {
            foreach (LinkLabel ll in this.linkLabelList)
            {
                ll.SetMouseOn(false);
            }
        }

        public override void OnMouseMove(int startY, Point p)
        {
            Point p2 = new Point(p.X, p.Y - startY);
            // Hover is updated on every label, visible or not.
            foreach (LinkLabel ll in this.linkLabelList)
            {
                bool isIn = ll.Contains(p2);
                ll.SetMouseOn(isIn);
            }
        }

        public override bool OnMouseDown(bool leftButton, int startY, Point p)
        {
            Point p2 = new Point(p.X, p.Y - startY);
            foreach (LinkLabel ll in this.linkLabelList)
            {
                // Only the first visible label under the point is clicked. Its Clicked event
                // reaches Label_Clicked.
                if (ll.Visiable && ll.Contains(p2))
                {
                    ll.MouseClick();
                    return true;
                }
            }
            return false;
        }

        public void SetFileTransState(FileTransState state, string _comment)
        {
            // The order matters. Visibility and accept text are updated before OnMainBodyChanged,
            // because the accept label's position depends on that text.
            this.fileTransState = state;
            this.comment = _comment;
            this.RefreshLinkLabel();
            this.OnMainBodyChanged(true);
            this.SpringNeedRedraw();
        }

        private DateTime lastRefreshProgressTime = DateTime.Now;
        private DateTime lastDrawProgressTime = DateTime.Now;

        private UInt64 preTransferedBytes = 0;          //前1秒传送的字节数;
        private UInt64 transferedBytes = 0;             //已传送的字节数；
        private string speedStr = string.Empty;

        public void SetFileProgress(UInt64 done)
        {
            // Progress is ignored unless the state is Transferring.
            if (this.fileTransState != FileTransState.Trasnfering)
            {
                return;
            }

            // A count lower than the last sample resets the speed baseline. This keeps the
            // unsigned subtraction below from wrapping.
            if (done < this.preTransferedBytes)
            {
                this.preTransferedBytes = done;
                this.lastRefreshProgressTime = DateTime.Now;
            }

            this.transferedBytes = done;
            // Speed is the bytes transferred since the baseline, refreshed at most once per
            // second. For example, 3 MB done with a 1 MB baseline shows the size string for 2 MB
            // followed by /s.
            if ((DateTime.Now - this.lastRefreshProgressTime).TotalSeconds >= 1)
            {
                this.speedStr = PublicHelper.GetSizeString(this.transferedBytes - this.preTransferedBytes) + "/s";
                this.lastRefreshProgressTime = DateTime.Now;
                this.preTransferedBytes = this.transferedBytes;
            }

            // Values are still stored on every call; only the redraw request is limited to one per
            // 0.2 s.
            if ((DateTime.Now - this.lastDrawProgressTime).TotalSeconds >= 0.2)  //此进度不需要在界面频繁重绘
            {
                this.lastDrawProgressTime = DateTime.Now;
                this.SpringNeedRedraw();
            }
        }
    }
}
