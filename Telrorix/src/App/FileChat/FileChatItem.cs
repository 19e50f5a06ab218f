/*
 * Draws one file-transfer entry in a chat view and turns clicks on its action links into the
 * ButtonClicked event. OnMainBodyChanged builds the six LinkLabel objects once, the first time the
 * body text measures wider than zero, and wires their redraw and click events. On every call it
 * also places them on a row 70 pixels below the body's top. SetTransferState and UpdateProgress
 * change the shared state, tips, transferred size and speed text, then ask for a redraw. Render
 * reads those fields to draw the frame, icon, name, progress bar and status text, and the mouse
 * handlers hit-test the same links.
 */
using Telrorix.ChatRendering;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using ESBasic.Helpers;
using System.IO;
using ESBasic;
namespace App.FileChat
{
    /// <summary>
    /// The links list stays empty until the first OnMainBodyChanged; until then the six LinkLabel
    /// fields are null, so anything touching them must check links.Count first, as SetTransferState
    /// does.
    /// </summary>
    class FileChatItem:Telrorix.ChatRendering.BaseChatItem
    {
        /// <summary>
        /// Drives both which links UpdateLinkVisibility shows and which progress bar and text
        /// Render draws.
        /// </summary>
        Telrorix.ChatRendering.FileTransState state;//状态.
        /// <summary>
        /// Together with IsMe, picks the sender or receiver links in NotStart, and is required for
        /// the re-accept link after a cancel or disruption.
        /// </summary>
        internal bool isReceived;

        bool reacceptDisabled;
        string textBody;//TextBody.
        string displayName;//绘制的FileName.
        ulong fileSize;//文件大小.
        string sizeAndSenderText;//文件大小+发送者..
        object fileIcon;//文件图标.
        string tips;//提示文本.

        /// <summary>
        /// Returned unchanged as the main body size whenever the render surface resizes; its width
        /// minus 110 also caps the drawn file name.
        /// </summary>
        System.Drawing.Size drawSize;//绘制区域大小.

        int progressTop;//距上边缘的距离.

        /// <summary>
        /// Order matters for clicks: OnMouseDown fires the first visible link containing the point.
        /// Links that share a position (open and turn-offline, open-folder and reject, cancel and
        /// accept) are never visible together under UpdateLinkVisibility's rules.
        /// </summary>
        List<Telrorix.ChatRendering.LinkLabel> links = new List<LinkLabel>();//所有的操作项.

        LinkLabel openLink;//打开.
        LinkLabel openFolderLink;//打开文件夹.
        LinkLabel cancelLink;//取消.
        LinkLabel acceptLink;//接收.
        LinkLabel rejectLink;//拒绝.
        LinkLabel turnOfflineLink;//转离线.

        private event ESBasic.CbGeneric<string, FileBoxButtonType, bool, string> ButtonClicked;//item的GUID, 操作按钮类型, true: 自己; false: 对方.

        /// <summary>
        /// Read only by UpdateLinkVisibility, so changing it has no visible effect until the next
        /// SetTransferState.
        /// </summary>
        bool canCancel;

        public void AddButtonClicked(ESBasic.CbGeneric<string, FileBoxButtonType, bool, string> handler)
        {
            this.ButtonClicked += handler;
        }

        public void RemoveButtonClicked(ESBasic.CbGeneric<string, FileBoxButtonType, bool, string> handler)
        {
            this.ButtonClicked -= handler;
        }

        public override ChatMessageType ChatMessageType
        {
            get
            {
                return ChatMessageType.File;
            }
        }

        public bool GetCanCancel()
        {
            return this.canCancel;
        }

        public void SetCanCancel(bool value)
        {
            this.canCancel = value;
        }

        DateTime speedStartTime;//计算速度的起始时间.

        DateTime lastRedrawTime;//最近一次绘制的时间.

        /// <summary>
        /// Speed is measured over windows of at least one second, starting from this byte count and
        /// speedStartTime.
        /// </summary>
        ulong lastTransferred;//上次计算速度时已传输的.
        ulong transferredSize;//已完成的.
        string speedText;//速度...

        /// <summary>
        /// Hides all links first, then shows only those the current state allows. For example,
        /// Cancelled, another sender, canCancel true, reacceptDisabled false and isReceived true
        /// show the accept link, relabelled with resource 54.
        /// </summary>
        private void UpdateLinkVisibility()
        {
            this.openLink.Visiable = this.state == FileTransState.Completed;
            this.openFolderLink.Visiable = this.state == FileTransState.Completed;
            this.cancelLink.Visiable = this.state == FileTransState.Trasnfering;
            this.acceptLink.Visiable = false;
            this.rejectLink.Visiable = false;
            this.turnOfflineLink.Visiable = false;

            if (this.state == FileTransState.NotStart)
            {
                if (this.IsMe && !this.isReceived)
                {
                    //发送方：
                    this.cancelLink.Visiable = true;
                    this.turnOfflineLink.Visiable = !this.isReceived;
                    this.tips = GetResourceString(38);
                }
                else
                {
                    //接收方：
                    this.acceptLink.Visiable = true;
                    this.rejectLink.Visiable = true;
                }
            }

            if (this.state == FileTransState.Cancelled || this.state == FileTransState.Disruptted)
            {
                if (!this.IsMe && !this.reacceptDisabled && this.GetCanCancel() && this.isReceived)
                {
                    this.acceptLink.Visiable = true;
                    this.acceptLink.Text = GetResourceString(54);
                }
            }

            // When this RenderSettings flag is false, the reject link stays hidden even in the
            // receiver's NotStart case above.
            if (!Telrorix.ChatRendering.RenderSettings.Q76fB3C19n)
            {
                this.rejectLink.Visiable = false;
            }
        }

        void OnLinkClicked(Telrorix.ChatRendering.LinkLabel link)
        {
            if (this.ButtonClicked == null)
            {
                return;
            }

            // The Tag is the FileBoxButtonType passed to the LinkLabel constructor in
            // OnMainBodyChanged, so the cast recovers which action was clicked.
            this.ButtonClicked(this.MessageID, (FileBoxButtonType)link.Tag, this.IsMe, this.textBody);
        }
        private void OnLinkNeedRedraw(Telrorix.ChatRendering.LinkLabel link)
        {
            this.SpringNeedRedraw();
        }

        protected override Size ReComputeMainBodyOnRenderSurfaceSizeChanged()
        {
            // The size comes from drawSize alone, so a resized surface does not change this item's
            // body.
            return this.drawSize;
        }

        protected override void OnMainBodyChanged(bool firstInited)
        {
            Size textSize = this.basicRender.ComputeStringRenderSize(this.textBody, Telrorix.ChatRendering.RenderSettings.TextFontSize);
            // The first call with measurable text builds the links; later calls skip this block
            // and only re-place them.
            if (this.links.Count == 0 && textSize.Width > 0)
            {
                this.displayName = Telrorix.ChatRendering.ChatRenderHelper.LimitText(this.basicRender, this.textBody, Telrorix.ChatRendering.RenderSettings.y1NfpKhwZN, this.drawSize.Width - 110);//计算出文字所占的宽度...

                //打开文件.
                this.openLink = new Telrorix.ChatRendering.LinkLabel(this.basicRender, GetResourceString(66), FileBoxButtonType.Open, Telrorix.ChatRendering.RenderSettings.y1NfpKhwZN);
                // 打开文件夹.
                this.openFolderLink = new Telrorix.ChatRendering.LinkLabel(this.basicRender, GetResourceString(74), FileBoxButtonType.OpenFolder, Telrorix.ChatRendering.RenderSettings.y1NfpKhwZN);
                //取消按钮.
                this.cancelLink = new Telrorix.ChatRendering.LinkLabel(this.basicRender, GetResourceString(88), FileBoxButtonType.Cancel, Telrorix.ChatRendering.RenderSettings.y1NfpKhwZN);
                //接收按钮.
                this.acceptLink = new Telrorix.ChatRendering.LinkLabel(this.basicRender, GetResourceString(96), FileBoxButtonType.Accept, Telrorix.ChatRendering.RenderSettings.y1NfpKhwZN);
                //拒绝按钮.
                this.rejectLink = new Telrorix.ChatRendering.LinkLabel(this.basicRender, GetResourceString(104), FileBoxButtonType.Reject, Telrorix.ChatRendering.RenderSettings.y1NfpKhwZN);
                //转离线.
                this.turnOfflineLink = new Telrorix.ChatRendering.LinkLabel(this.basicRender, GetResourceString(112), FileBoxButtonType.TurnOffline, Telrorix.ChatRendering.RenderSettings.y1NfpKhwZN);

                this.links.Add(this.openLink);
                this.links.Add(this.openFolderLink);
                this.links.Add(this.cancelLink);
                this.links.Add(this.acceptLink);
                this.links.Add(this.rejectLink);
                this.links.Add(this.turnOfflineLink);

                // Runs before the Cancelled and Disruptted checks below, so those resource tips
                // replace any tips passed to the SetTransferState call that triggered the first
                // build.
                this.UpdateLinkVisibility();

                foreach (Telrorix.ChatRendering.LinkLabel link in this.links)
                {
                    link.NeedRedraw += new Action<LinkLabel>(this.OnLinkNeedRedraw);
                    link.Clicked += new Action<LinkLabel>(this.OnLinkClicked);
                }

                if (this.state == FileTransState.Cancelled)
                {
                    this.tips = GetResourceString(126);
                }
                if (this.state == FileTransState.Disruptted)
                {
                    this.tips = GetResourceString(136);
                }
            }

            if (this.links.Count > 0)
            {
                // Offsets count back from the body's right edge. With X 0 and Width 300, open sits
                // at 190, open folder at 220 and cancel at 260, all at Y + 70.
                this.openLink.Position = new Point(this.MainBody.X + this.MainBody.Width - 110, this.MainBody.Y + 70);//打开.
                this.openFolderLink.Position = new Point(this.MainBody.X + this.MainBody.Width - 80, this.MainBody.Y + 70);//打开文件夹.
                this.cancelLink.Position = new Point(this.MainBody.X + this.MainBody.Width - 40, this.MainBody.Y + 70);//取消.
                // Longer accept text needs more room: text of 4 characters puts the link at Width
                // - 60, and 2 characters at Width - 40.
                int z = this.acceptLink.Text.Length > 2 ? 60 : 40;
                this.acceptLink.Position = new Point(this.MainBody.X + this.MainBody.Width - z, this.MainBody.Y + 70);//接收按钮.
                this.rejectLink.Position = new Point(this.MainBody.X + this.MainBody.Width - 80, this.MainBody.Y + 70);//拒绝按钮.
                this.turnOfflineLink.Position = new Point(this.MainBody.X + this.MainBody.Width - 110, this.MainBody.Y + 70);//转离线.
            }
        }

        public override void Render(ISysRender g, int renderTop)
        {
            // Bounds are shifted down by renderTop. Layers go outer fill, inner fill inset one
            // pixel, bar track, icon, name, size and sender line, links, then state-specific
            // overlays.
            base.Render(g, renderTop);

            Rectangle bounds = new Rectangle(this.MainBody.X, this.MainBody.Y + renderTop, this.MainBody.Width, this.MainBody.Height);
            int barWidth = bounds.Width - 2;
            // The bar is 2 pixels high while transferring and 1 otherwise, for both the track and
            // the filled part.
            int barHeight = (this.state == FileTransState.Trasnfering) ? 2 : 1;

            g.FillRectangle(Telrorix.ChatRendering.RenderSettings.eLIfqmvpvr, bounds);
            g.FillRectangle(Telrorix.ChatRendering.RenderSettings.vlAfH1bpho, new Rectangle(bounds.X + 1, bounds.Y + 1, bounds.Width - 2, bounds.Height - 2));
            g.FillRectangle(Telrorix.ChatRendering.RenderSettings.EJTfTS7AsC, new Rectangle(bounds.X + 1, bounds.Y + this.progressTop, barWidth, barHeight));

            g.DrawImage(this.fileIcon, new Rectangle(bounds.X + 13, bounds.Y + 7, 42, 50));

            //文件名.
            g.DrawString(Telrorix.ChatRendering.RenderSettings.VW9fLuChna, new Point(bounds.X + 60, bounds.Y + 12), this.displayName, Telrorix.ChatRendering.RenderSettings.y1NfpKhwZN, 0, null);
            //文件大小+发送者名称.
            g.DrawString(Telrorix.ChatRendering.RenderSettings.qd4fvh3nCM, new Point(bounds.X + 60, bounds.Y + 12 + 20), this.sizeAndSenderText, Telrorix.ChatRendering.RenderSettings.y1NfpKhwZN, 0, null);

            foreach (Telrorix.ChatRendering.LinkLabel link in this.links)
            {
                link.Render(g, renderTop);
            }

            if (this.state == FileTransState.Trasnfering)
            {
                // Fill is scaled to transferred bytes: barWidth 298, 500 of 1000 bytes gives 149
                // pixels. A zero file size draws a full bar instead of dividing by zero.
                int progressWidth = (this.fileSize == 0) ? barWidth : (int)((ulong)(barWidth * (long)this.transferredSize) / this.fileSize);
                g.FillRectangle(Telrorix.ChatRendering.RenderSettings.KK4fPNqSDg, new Rectangle(bounds.X + 1, bounds.Y + this.progressTop, progressWidth, barHeight));
                g.DrawString(Telrorix.ChatRendering.RenderSettings.yUAfOWBE4r, new Point(bounds.X + 14, bounds.Y + 70), this.speedText, Telrorix.ChatRendering.RenderSettings.y1NfpKhwZN, 0, null);
            }

            if (this.state == FileTransState.Paused)
            {
                int progressWidth = (this.fileSize == 0) ? barWidth : (int)((ulong)(barWidth * (long)this.transferredSize) / this.fileSize);
                g.FillRectangle(Telrorix.ChatRendering.RenderSettings.KK4fPNqSDg, new Rectangle(bounds.X + 1, bounds.Y + this.progressTop, progressWidth, barHeight));
                // While paused, the tips text takes the spot where the speed appears during
                // transfer.
                g.DrawString(Telrorix.ChatRendering.RenderSettings.o8EfFSL43y, new Point(bounds.X + 14, bounds.Y + 70), this.tips, Telrorix.ChatRendering.RenderSettings.y1NfpKhwZN, 0, null);
            }

            if (this.state == FileTransState.NotStart || this.state == FileTransState.Disruptted || this.state == FileTransState.Cancelled)
            {
                // Empty or null tips draw nothing, leaving the spot blank.
                if (!string.IsNullOrEmpty(this.tips))
                {
                    g.DrawString(Telrorix.ChatRendering.RenderSettings.o8EfFSL43y, new Point(bounds.X + 14, bounds.Y + 70), this.tips, Telrorix.ChatRendering.RenderSettings.y1NfpKhwZN, 0, null);
                }
            }
        }

        public override void OnMouseLeave()
        {
            // Clears hover on every link, visible or not, when the pointer leaves the item.
            foreach (Telrorix.ChatRendering.LinkLabel link in this.links)
            {
                link.SetMouseOn(false);
            }
        }

        public override void OnMouseMove(int scrollWheel, Point mouseLocation)
        {
            // Y is shifted by the scroll offset so the point matches the link positions set in
            // OnMainBodyChanged. Hover ignores visibility, unlike OnMouseDown.
            Point point = new Point(mouseLocation.X, mouseLocation.Y - scrollWheel);
            foreach (Telrorix.ChatRendering.LinkLabel link in this.links)
            {
                bool isOnLabel = link.Contains(point);
                link.SetMouseOn(isOnLabel);
            }
        }
        public override bool OnMouseDown(bool isLeft, int scrollWheel, Point mouseLocation)
        {
            Point point = new Point(mouseLocation.X, mouseLocation.Y - scrollWheel);
            foreach (Telrorix.ChatRendering.LinkLabel link in this.links)
            {
                // Hidden links cannot be clicked. Returning true on the first hit tells the caller
                // the click was handled.
                if (link.Visiable && link.Contains(point))
                {
                    link.MouseClick();
                    return true;
                }
            }
            return false;
        }

        //当文件状态变化的时候, 改变当前的操作以及提示文本.
        public void SetTransferState(FileTransState status, string tips)
        {
            // State must be set before UpdateLinkVisibility reads it. Visibility runs before
            // OnMainBodyChanged so the accept link's position uses its possibly changed text. With
            // no links yet, OnMainBodyChanged builds them and sets visibility itself.
            this.state = status;
            this.tips = tips;
            if (this.links.Count > 0)
            {
                this.UpdateLinkVisibility();
            }
            this.OnMainBodyChanged(true);

            SpringNeedRedraw();
        }

        public void UpdateProgress(ulong transferred)
        {
            // Progress outside Transferring is dropped, so call SetTransferState first.
            if (this.state != FileTransState.Trasnfering)
            {
                return;
            }

            // A count lower than the window start restarts the speed window here, so the
            // subtraction below cannot go negative.
            if (transferred < this.lastTransferred)
            {
                this.lastTransferred = transferred;
                this.speedStartTime = DateTime.Now;
            }
            this.transferredSize = transferred;

            TimeSpan sinceSpeedStart = DateTime.Now - this.speedStartTime;
            // The speed text is the byte difference over a window of at least one second. Going
            // from 1,000,000 to 2,000,000 bytes in 1.3 seconds shows the size string of 1,000,000
            // followed by resource 148.
            if (sinceSpeedStart.TotalSeconds >= 1d)
            {
                this.speedText = PublicHelper.GetSizeString(this.transferredSize - this.lastTransferred) + GetResourceString(148);
                this.speedStartTime = DateTime.Now;
                this.lastTransferred = this.transferredSize;
            }

            TimeSpan sinceLastRedraw = DateTime.Now - this.lastRedrawTime;
            // Redraws are limited to one per 0.2 seconds, but size and speed are still stored.
            // With updates every 50 ms, about every fourth one redraws and shows the latest
            // values.
            if (sinceLastRedraw.TotalSeconds < 0.2)
            {
                return;
            }
            this.lastRedrawTime = DateTime.Now;
            this.SpringNeedRedraw();
        }

        private static string GetResourceString(int index)
        {
            // Looks the index up through ImageResources.StringTable.bBaJLogMnq and casts the
            // result to string.
            return (string)ImageResources.StringTable.bBaJLogMnq(index);
        }
    }
}
