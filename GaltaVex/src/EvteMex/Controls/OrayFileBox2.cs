/*
 * Renders a file message as a chat bubble that the parent chat box draws, and runs that file's
 * transfer and open actions. The three clickable labels (cancel, receive, open) are plain strings,
 * and each click handler branches on which localized text a label holds, so the label text is the
 * state machine. One of the Initialize overloads must run first to set the file, the sender and
 * the labels. Draw then lays out the bubble at the offset from SetOffsetY and stores the hit
 * rectangles that OnMouseMove and OnMouseDown test. The transfer engine or an HttpDownloader
 * started on receive drives progress and final state through SetProgress and the Transmit_
 * methods, and the outcome goes back out through the events.
 */
using ESFramework.Boost.Helpers;
using ESPlus.FileTransceiver;
using ESPlus.Rapid;
using GaltaVex.Models;
using System;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Media;
using TalkBase;
using TalkBase.Client;
using GaltaVex.Controls.Disk;

namespace EvteMex.Controls
{
    internal class OrayFileBox2 : IMivaViaControl, IMivaViaContextMenuHandler
    {
        /// <summary>
        /// Used as the size of rect, because only the rect's top-left position is read by Draw.
        /// </summary>
        public static Size ZeroSize = new Size(0, 0);
        private object localFileName;
        /// <summary>
        /// When false, a click on an openable or completed file shows the context menu instead of
        /// pressing the buttons.
        /// </summary>
        public bool isleftDown;
        public bool isSaveCopyAs = false;
        /// <summary>
        /// Top-left corner of the 296x98 bubble, recomputed on every Draw from offsetY and the
        /// parent's width.
        /// </summary>
        private System.Windows.Rect rect;
        private int offsetY;
        public System.Windows.Point headPos;
        public bool Isme;
        public object filename;
        internal object shareFileUrl;
        internal object fileSavePath;
        public object FileType;
        public object fileSizeStr;
        public object informationStr;
        /// <summary>
        /// Progress as a percentage (0 to 100). Draw multiplies it by 2.94, so 100 fills the full
        /// 294 px inner width.
        /// </summary>
        private int scrollBarExternalWidth = 0;
        private object pen;
        private object newfileNmae;
        private object speakerID;
        /// <summary>
        /// When true, an own message is given the receive/save-as labels of a foreign one, as
        /// SetSenderInfo shows.
        /// </summary>
        internal bool isOthetClient = false;
        private object chatPanel;
        private System.Windows.Rect op;

        public int ScrollBarExternalWidth
        {
            set { this.scrollBarExternalWidth = value; }
        }

        /// <summary>
        /// Clickable bounds of the whole item, including the head image and the name row. Draw sets
        /// it after laying out the bubble.
        /// </summary>
        public System.Windows.Rect AllSize
        {
            get { return op; }
            set { op = value; }
        }

        public object parent;

        private System.Windows.Point fileSizePoint;
        private System.Windows.Point fileSizeBackGroundPoint;
        public object fileTypeImage;
        private int offsetX;
        /// <summary>
        /// Height of the separator line under the file info: 1 when idle and 2 while a transfer is
        /// running, paused or disrupted.
        /// </summary>
        private int splitHeight;
        private object outMost;
        private object splitBrush;
        private object fileSizeBrush;
        private object externalBrush;
        /// <summary>
        /// True when the sender name is drawn above the bubble. Draw forces it to false for own
        /// messages.
        /// </summary>
        public bool disNameIf;
        public object sendName;
        public object speed;
        public System.Windows.Point namePos;
        private object skinLabel_Tip;
        public object skinLabel_cancel;
        /// <summary>
        /// Hit rectangle of the cancel label. It is empty until the first Draw, so clicks before a
        /// draw never match it.
        /// </summary>
        public System.Windows.Rect bt_CancelRrectangle;
        public object btaColor;
        /// <summary>
        /// The a fields track the cancel label, b the received label and c the open label. Count
        /// marks that the label was hovered, and LeaveCount stops repeated recolouring while the
        /// pointer stays over it.
        /// </summary>
        public int btaCount;
        public int btaLeaveCount;
        public object skinLabel_received;
        public System.Windows.Rect bt_ReceivedRrectangle;
        public object btbColor;
        public int btbCount;
        public int btbLeaveCount;
        public object skinLabel_open;
        public System.Windows.Rect bt_OpenRrectangle;
        public object btcColor;
        public int btcCount;
        public int btcLeaveCount;
        private object transferingProject;

        public ESPlus.FileTransceiver.TransferingProject TransferingProject
        {
            get { return (ESPlus.FileTransceiver.TransferingProject)transferingProject; }
        }

        private object downloader;
        private object Head;
        private object msgID;
        private int height;

        /// <summary>
        /// Raised with the project ID and IsSender flag. It is raised only when a transfer project
        /// exists, never for HTTP downloads.
        /// </summary>
        public event Action<OrayFileBox2, string, bool> FileCanceled;

        /// <summary>
        /// The last argument is the full local path chosen for the incoming file.
        /// </summary>
        public event Action<OrayFileBox2, string, bool, string> FileReceived;

        public event Action<string> FileRejected;

        /// <summary>
        /// Carries the message ID, the local save path and the downloaded byte count once an HTTP
        /// download finishes.
        /// </summary>
        public event Action<string, string, ulong> FileDownloadCompleted;

        /// <summary>
        /// Raised from the receive handler when the received label reads agreedRec.
        /// </summary>
        public event ESBasic.CbGeneric<ESPlus.FileTransceiver.ITransferingProject, OrayFileBox2> ConvertToOfflineFile;

        /// <summary>
        /// parent must be an GaltaVex.Controls.ChatContentBox. Both chatterID and InitChatPanel
        /// cast it to that type and fail on anything else.
        /// </summary>
        public OrayFileBox2(string msgID, IChatControl _parent, string _speakID = null)
        {
            // Sets defaults first. chatterID and InitChatPanel then read through the parent, and
            // speakerID is resolved last.
            this.isleftDown = true;
            this.isSaveCopyAs = false;
            this.fileSizeStr = "";
            this.scrollBarExternalWidth = 0;
            this.newfileNmae = string.Empty;
            this.isOthetClient = false;
            this.fileTypeImage = null;
            this.offsetX = 58;
            this.outMost = new System.Windows.Media.SolidColorBrush(Color.FromRgb(237, 237, 237));
            this.splitBrush = new System.Windows.Media.SolidColorBrush(Color.FromRgb(78, 197, 32));
            this.fileSizeBrush = new System.Windows.Media.SolidColorBrush(Color.FromRgb(255, 255, 255));
            this.externalBrush = new System.Windows.Media.SolidColorBrush(Colors.White);
            this.speed = string.Empty;
            this.skinLabel_Tip = "";
            this.skinLabel_cancel = "";
            this.skinLabel_received = "";
            this.skinLabel_open = "";
            this.downloader = null;
            this.Head = null;
            this.msgID = string.Empty;
            this.isTransfering = false;
            this.lastSetTime = DateTime.Now;
            this.lastDisplaySpeedTime = DateTime.Now;
            this.lastTransmittedPreSecond = 0;
            this.lastSpeed = 0;
            this.firstSecond = true;
            // Starts the total at 1, not 0. SetProgress overwrites it with the real total.
            this.totalSize = 1;
            this.lastTransmitted = 0;
            this.msgID = msgID;
            this.parent = _parent;
            this.chatterID = ((GaltaVex.Controls.ChatPanel)((GaltaVex.Controls.ChatContentBox)this.parent).ChatPanel).ChatUnit.ID;
            this.InitChatPanel();

            this.btaColor = new System.Windows.Media.SolidColorBrush(Color.FromRgb(58, 144, 230));
            this.btcColor = new System.Windows.Media.SolidColorBrush(Color.FromRgb(58, 144, 230));
            this.btbColor = new System.Windows.Media.SolidColorBrush(Color.FromRgb(58, 144, 230));
            // A stored record's SpeakerID takes precedence over the _speakID argument, which is
            // used only when no record exists for msgID.
            var messageRecord = (TalkBase.ChatMessageRecord)GaltaVex.App.ResourceCenter.LocalChatRecordPersister.GetChatMessageRecord4GUID(msgID);
            if (messageRecord is null)
            {
                this.speakerID = _speakID;
            }
            else
            {
                this.speakerID = messageRecord.SpeakerID;
            }
        }

        /// <summary>
        /// Places this file message into the panel's quote box, shows the quote area and moves
        /// focus to the input box.
        /// </summary>
        public void OnQuote()
        {
            var msgRecord = (TalkBase.ChatMessageRecord)GaltaVex.App.ResourceCenter.LocalChatRecordPersister.GetChatMessageRecord4GUID((string)msgID);

            // Removes the first existing quote before appending. A box holding one quote therefore
            // ends up with only the new one.
            var count = ((GaltaVex.Controls.ChatPanel)chatPanel).quoteChatBox.ChatBoxCore.ControlList.Count;
            if (count > 0)
            {
                ((GaltaVex.Controls.ChatPanel)chatPanel).quoteChatBox.ChatBoxCore.ControlList.RemoveAt(0);
            }
            // Falls back to the speaker resolved in the constructor when the record has since
            // disappeared.
            var quoteMessage = new QuoteMessage((string)msgID,
                msgRecord != null ? msgRecord.SpeakerID : (string)this.speakerID,
                Messages.Msg_MessageReceived + filename + "File");
            ((GaltaVex.Controls.ChatPanel)chatPanel).quoteChatBox.ChatBoxCore.AppendQuote(quoteMessage, false);
            ((GaltaVex.Controls.ChatPanel)chatPanel).quoteGd.Visibility = System.Windows.Visibility.Visible;
            ((GaltaVex.Controls.ChatPanel)chatPanel).inputbox.Focus();
            ((IChatControl)parent).Invalidate();
        }

        /// <summary>
        /// Copies the local file at shareFileUrl to a path the user picks. It is reached from the
        /// context menu, which offers it only when that file exists.
        /// </summary>
        public void onSaveCopyAs()
        {
            try
            {
                SaveFileDialog sfd = new SaveFileDialog();
                string url = "";
                sfd.FileName = (string)filename;
                sfd.RestoreDirectory = true;
                bool result = sfd.ShowDialog() == DialogResult.OK;
                if (!result)
                {
                    // A cancelled dialog leaves the file untouched and shows nothing.
                    return;
                }
                url = sfd.FileName;
                if (!System.IO.File.Exists((string)shareFileUrl))
                {
                    CommonHelper.ShowToolTip(Messages.Msg_RechatRecoverinExists);
                }
                else
                {
                    // File.Copy without the overwrite flag throws when the target exists. The
                    // catch below then logs the error, and no tooltip is shown.
                    System.IO.File.Copy((string)shareFileUrl, url);
                }
            }
            catch (Exception e)
            {
                GaltaVex.GlobalResourceManager.Logger.LogWithTime(filename +
                    Messages.Msg_SaveCopiedFileError + e.Message.ToString());
            }

        }

        public void OnForwarding()
        {
            // The forward window receives only the message ID and is shown top-most.
            GaltaVex.Views.ForwardWindow forwardWindow = new GaltaVex.Views.ForwardWindow((string)msgID);
            GaltaVex.ExtenseMethod.Show_Topmost(forwardWindow);
        }

        /// <summary>
        /// Builds sender info for the signed-in user: IsMe set, head image and display name, name
        /// shown.
        /// </summary>
        private ChatInfo GetSendInfo()
        {
            ChatInfo info = new ChatInfo();
            info.IsMe = true;
            var currentUser = GaltaVex.App.ResourceCenter.ClientGlobalCache.CurrentUser;
            info.HeadImg = (ImageSource)GaltaVex.GlobalResourceManager.GetTalkHeadImageSource(currentUser);
            info.DisplayName = currentUser.DisplayName;
            info.SenderShowType = SenderShowType.HeadAndName;
            return info;
        }

        public void OnDeleteMsg()
        {
            GaltaVex.Views.DeleteMsgWindow deleteMsgWindow = new GaltaVex.Views.DeleteMsgWindow((GaltaVex.Controls.ChatContentBoxNew)null);
            // ShowDialog blocks until the delete window closes.
            deleteMsgWindow.ShowDialog();

        }

        /// <summary>
        /// Sets up a box for a transfer-engine project. shareFileUrl stays unset, so receive raises
        /// FileReceived instead of starting an HTTP download.
        /// </summary>
        public void Initialize(ESPlus.FileTransceiver.TransferingProject info, bool offlineFile, bool doneAgreed, ChatInfo senderInfo)
        {
            this.transferingProject = info;
            this.filename = info.ProjectName;
            this.fileSizeStr = ESBasic.Helpers.PublicHelper.GetSizeString(info.TotalSize);
            this.fileSavePath = info.OriginPath;
            this.fileTypeImage = CommonHelper.GetFileIconBitmap(info.ProjectName);
            this.SetSenderInfo(senderInfo);
        }

        /// <summary>
        /// Caches the ChatPanel that owns the parent ChatContentBox. After the first call, later
        /// calls keep the cached panel.
        /// </summary>
        public void InitChatPanel()
        {
            if (this.chatPanel == null)
            {
                GaltaVex.Controls.ChatContentBox cp = parent as GaltaVex.Controls.ChatContentBox;
                this.chatPanel = (GaltaVex.Controls.ChatPanel)cp.parent;
            }
        }

        /// <summary>
        /// Sets up a box for a file known by path or URL. The same value serves as the download
        /// source (shareFileUrl) and the open target (fileSavePath).
        /// </summary>
        public void Initialize(string _fileName, string _shareFileUrl, ChatInfo _senderInfo, ulong? _fileSize = null)
        {
            this.filename = _fileName;
            // Without a size the size text stays empty until an HTTP download starts and reports
            // one.
            if (_fileSize != null)
                this.fileSizeStr = ESBasic.Helpers.PublicHelper.GetSizeString(_fileSize.Value);
            this.shareFileUrl = _shareFileUrl;
            this.fileSavePath = _shareFileUrl;
            this.fileTypeImage = CommonHelper.GetFileIconBitmap(_fileName);
            this.SetSenderInfo(_senderInfo);
        }

        /// <summary>
        /// Points the box at a new location and recomputes the labels from it. Sender fields and
        /// height keep their earlier values because the sender info passed is null. For example,
        /// switching a foreign message from an http URL to a local path changes its labels from
        /// receive/save-as to received/open.
        /// </summary>
        public void Initialize(string _shareFileUrl)
        {
            this.shareFileUrl = _shareFileUrl;
            this.fileSavePath = _shareFileUrl;
            this.SetSenderInfo(null);
            ((IChatControl)parent).Invalidate();
        }

        private void SetSenderInfo(ChatInfo _senderInfo)
        {
            // Sender fields update only when info is given. The label choice below always runs and
            // uses the current Isme and shareFileUrl.
            var flag = _senderInfo != null;

            if (flag)
            {
                this.localFileName = this.filename;
                this.Isme = _senderInfo.IsMe;
                this.Head = _senderInfo.HeadImg;
                this.sendName = _senderInfo.DisplayName;
                this.disNameIf = _senderInfo.SenderShowType == SenderShowType.HeadAndName;
                if (this.disNameIf)
                {
                    // 120 px when the name row is shown and 96 px otherwise. Height reads 0 until
                    // this runs with non-null info.
                    this.height = 120;
                }
                else
                {
                    this.height = 96;
                }
            }
            // Own messages sent from this client are already local, so they show received/open.
            // Foreign ones show receive/save-as only while shareFileUrl is an http URL. The cancel
            // label is empty in every case until a transfer runs.
            if (this.Isme && !this.isOthetClient)
            {
                this.skinLabel_cancel = "";
                this.skinLabel_received = VideoChatResource.received;
                this.skinLabel_open = VideoChatResource.open;
            }
            else
            {
                var name = CommonHelper.IsHttpUrl((string)this.shareFileUrl);
                if (name)
                {
                    this.skinLabel_cancel = "";
                    this.skinLabel_received = VideoChatResource.receive;
                    this.skinLabel_open = VideoChatResource.saveCopyAs;
                }
                else
                {
                    this.skinLabel_cancel = "";
                    this.skinLabel_received = VideoChatResource.received;
                    this.skinLabel_open = VideoChatResource.open;
                }
            }
            // Resets the separator to its idle 1 px thickness.
            this.splitHeight = 1;
        }

        public string MsgID
        {
            get { return (string)msgID; }
        }
        public int Height
        {
            get
            {
                return this.height;
            }
        }

        /// <summary>
        /// Stores the vertical position used by the next Draw. Call it before Draw so the layout
        /// and hit rectangles follow the item's current place.
        /// </summary>
        public void SetOffsetY(int offsetY)
        {
            this.offsetY = offsetY;
        }

        private bool isTransfering;

        public bool IsTransfering
        {
            get { return isTransfering; }
            set { isTransfering = value; }
        }

        public string chatterID { get; set; }

        /// <summary>
        /// Stores the percentage and asks the parent to redraw so the bar width changes.
        /// </summary>
        private void SetScrollBarExternalWidth(int scrollValue)
        {
            this.scrollBarExternalWidth = scrollValue;
            ((IChatControl)parent).Invalidate();
        }

        private DateTime lastSetTime;
        private DateTime lastDisplaySpeedTime;
        private ulong lastTransmittedPreSecond = 0;
        private ulong lastSpeed = 0;
        private bool firstSecond;
        private ulong totalSize = 0;
        private ulong lastTransmitted;
        /// <summary>
        /// Records the totals and, at most about twice a second, updates the speed text and the
        /// progress bar. Calls that arrive within 0.5 s of the last speed update return early; they
        /// still store the totals and clear the tip, but they do not redraw.
        /// </summary>
        internal void SetProgress(ulong total, ulong transmitted)
        {
            this.totalSize = total;
            this.lastTransmitted = transmitted;
            this.skinLabel_Tip = "";

            var now = DateTime.Now;
            var span = now.Subtract(this.lastDisplaySpeedTime);
            if (!(span.TotalSeconds > 0.5))
            {
                return;
            }

            // The first qualifying call only records a byte baseline. It leaves
            // lastDisplaySpeedTime unchanged, so the next call also passes the 0.5 s check and
            // gets a speed.
            if (!this.firstSecond)
            {
                // Bytes since the previous sample divided by elapsed seconds. For example, going
                // from 1,000,000 to 3,000,000 bytes over 1.0 s gives 2,000,000 B/s, which is above
                // 1,048,576, so it is shown with one decimal place.
                ulong speed = (ulong)((transmitted - this.lastTransmittedPreSecond) / span.TotalSeconds);
                this.lastSpeed = speed;

                byte decimalPlaces = 0;
                if (speed > 1024 * 1024)
                {
                    decimalPlaces = 1;
                }

                this.speed = string.Concat(
                    ESBasic.Helpers.PublicHelper.GetSizeString(speed, decimalPlaces),
                    " /S");
                this.lastDisplaySpeedTime = now;
            }

            this.lastTransmittedPreSecond = transmitted;
            if (this.firstSecond)
            {
                this.firstSecond = false;
            }
            this.lastSetTime = DateTime.Now;
            // Percentage of the total. For example, 3,000,000 of 12,000,000 bytes gives 25, and
            // Draw turns that into a 73.5 px green bar.
            var i = (int)(((float)transmitted * 100f) / (float)total);
            this.SetScrollBarExternalWidth(i);
        }

        /// <summary>
        /// Lays out and paints the whole item at offsetY, and stores the label hit rectangles and
        /// AllSize for the mouse handlers.
        /// </summary>
        public void Draw(System.Windows.Media.DrawingContext g)
        {
            Size MsgHeadImgSize = new Size(32, 32);
            if (this.Isme)
            {
                this.disNameIf = false;
                // Own messages are right-aligned: the bubble starts 358 px (58 + 300) from the
                // parent's right edge, with the head 56 px from it.
                this.rect = new System.Windows.Rect(new System.Windows.Point(((IChatControl)this.parent).ActualSize.Width - this.offsetX - 300, this.offsetY), ZeroSize);
                this.headPos = new System.Windows.Point(((IChatControl)this.parent).ActualSize.Width - 56, this.offsetY);
            }
            else if (this.disNameIf)
            {
                // With a name row, the name sits 6 px above offsetY and the bubble moves 12 px
                // down to make room.
                this.namePos = new System.Windows.Point(this.offsetX, this.offsetY - 6);
                this.rect = new System.Windows.Rect(new System.Windows.Point(this.offsetX, this.offsetY + 12), ZeroSize);
                this.headPos = new System.Windows.Point(18, this.offsetY);
            }
            else
            {
                this.rect = new System.Windows.Rect(new System.Windows.Point(this.offsetX, this.offsetY), ZeroSize);
                this.headPos = new System.Windows.Point(18, this.offsetY);
            }

            if (this.disNameIf)
            {
                g.DrawString((string)GaltaVex.UserDisplayNameManager.GetDisplayNameSource((string)this.speakerID), 12, (Brush)MivaViaContentEmotionAndText.DisplayNameBrush, this.namePos);
            }
            this.fileSizePoint = new System.Windows.Point(this.rect.X, this.rect.Y);
            this.fileSizeBackGroundPoint = new System.Windows.Point(this.rect.X, this.rect.Y);
            g.DrawImage(
                (ImageSource)GaltaVex.HeadImageSourceManager.GetUserHeadImageSource((string)this.speakerID),
                new System.Windows.Rect(this.headPos, MsgHeadImgSize));

            // Outer grey rectangle, then a white inner one inset by 1 px, then the grey separator
            // 65 px down, whose thickness follows splitHeight.
            g.DrawRectangle((Brush)outMost, (Pen)pen, new System.Windows.Rect(this.rect.X, this.rect.Y, 296, 98));
            g.DrawRectangle((Brush)externalBrush, (Pen)pen, new System.Windows.Rect(this.rect.X + 1, this.rect.Y + 1, 294, 96));
            g.DrawRectangle(new System.Windows.Media.SolidColorBrush(Color.FromRgb(211, 211, 211)), (Pen)pen, new System.Windows.Rect(this.rect.X + 1, this.rect.Y + 65, 294, this.splitHeight));

            //图片
            g.DrawImage((ImageSource)fileTypeImage, new System.Windows.Rect(this.rect.X + 13, this.rect.Y + 7, 42, 50));

            // The shortened name is computed once and cached. Downloader_DownloadCompleted
            // replaces it with the local file name.
            if (string.IsNullOrEmpty(this.newfileNmae as string))
            {
                this.newfileNmae = GaltaVex.Controls.Compute.LimitText((string)this.filename, CommonHelper.FontA, 100);
            }
            g.DrawString((string)this.newfileNmae, 13, CommonHelper.BlackBrush, new System.Windows.Point(this.rect.X + 60, this.rect.Y + 12));

            Size fileNameSize = GaltaVex.Controls.Compute.GetStringSize((string)this.newfileNmae, CommonHelper.FontA);
            float wide = 130f;
            // The size text starts 80 px plus the name width after the bubble's left edge, with
            // the name width capped at 130 px.
            if (!(fileNameSize.Width > 130))
            {
                wide = (float)fileNameSize.Width;
            }
            g.DrawString((string)fileSizeStr, 13, CommonHelper.GrayBrush, new System.Windows.Point(this.rect.X + 80 + wide, this.rect.Y + 13));

            Size sfCancel = GaltaVex.Controls.Compute.GetStringSize((string)skinLabel_cancel, CommonHelper.FontB);
            Size sfReceived = GaltaVex.Controls.Compute.GetStringSize((string)skinLabel_received, CommonHelper.FontB);
            Size sfOpen = GaltaVex.Controls.Compute.GetStringSize((string)skinLabel_open, CommonHelper.FontB);

            // Labels are right-aligned from X+285, each placed left of the previous with a 10 px
            // gap. For example, with an empty cancel label, received 40 px wide and open 30 px
            // wide, they land at X+285, X+235 and X+195.
            System.Windows.Point cancelPoint = new System.Windows.Point(this.rect.X - sfCancel.Width + 285, this.rect.Y + 74);
            System.Windows.Point receivedPoint = new System.Windows.Point(this.rect.X - sfCancel.Width - sfReceived.Width + 275, this.rect.Y + 74);
            System.Windows.Point openPoint = new System.Windows.Point(this.rect.X - sfCancel.Width - sfReceived.Width - sfOpen.Width + 265, this.rect.Y + 74);

            g.DrawString((string)skinLabel_cancel, 12, (Brush)btaColor, cancelPoint);
            g.DrawString((string)skinLabel_received, 12, (Brush)btbColor, receivedPoint);
            g.DrawString((string)skinLabel_open, 12, (Brush)btcColor, openPoint);

            // Green progress bar drawn over the separator. At 100 percent it spans the 294 px
            // inner width.
            g.DrawRectangle((Brush)this.splitBrush, (Pen)pen, new System.Windows.Rect(this.rect.X + 1, this.rect.Y + 65, (double)(this.scrollBarExternalWidth * 2.94f), this.splitHeight));

            // These rectangles are the only hit areas for the labels, so a click registers only
            // after a Draw.
            this.bt_CancelRrectangle = new System.Windows.Rect(cancelPoint.X, cancelPoint.Y, sfCancel.Width, sfCancel.Height);
            this.bt_ReceivedRrectangle = new System.Windows.Rect(receivedPoint.X, receivedPoint.Y, sfReceived.Width, sfReceived.Height);
            this.bt_OpenRrectangle = new System.Windows.Rect(openPoint.X, openPoint.Y, sfOpen.Width, sfOpen.Height);

            // The tip is shortened in place, so the stored text is the shortened text from here
            // on.
            this.skinLabel_Tip = GaltaVex.Controls.Compute.LimitText((string)this.skinLabel_Tip, CommonHelper.FontA, 110);
            g.DrawString((string)this.skinLabel_Tip, 13, CommonHelper.GrayBrush, new System.Windows.Point(this.rect.X + 14, this.rect.Y + 74));
            g.DrawString((string)this.speed, 12, CommonHelper.SkyBlueBrush, new System.Windows.Point(this.rect.X + 16, cancelPoint.Y));

            if (this.Isme)
            {
                // Own messages span 346 px from the bubble's left edge, which reaches the
                // right-hand head image.
                this.AllSize = new System.Windows.Rect(this.rect.X, this.rect.Y, 346, 98);
                return;
            }

            // Foreign messages start 50 px left of the bubble to include the head. With a name
            // they grow 18 px upward. For example, with offsetY 100 the bubble starts at 112 and
            // AllSize spans 94 to 210.
            double i1 = 98;
            double x = this.rect.Y;
            if (this.disNameIf)
            {
                i1 += 18;
                x -= 18;
            }
            this.AllSize = new System.Windows.Rect((this.rect.X - 50), x, 346, i1);
        }

        /// <summary>
        /// Puts the box into its running state: only the cancel label is shown, with a thicker
        /// separator.
        /// </summary>
        public void Transmit_Running()
        {
            this.splitHeight = 2;
            this.skinLabel_cancel = VideoChatResource.cancel;
            this.skinLabel_received = "";
            this.skinLabel_open = "";
            this.skinLabel_Tip = "";
            this.btaColor = new System.Windows.Media.SolidColorBrush(Color.FromRgb(58, 144, 230));
            ((IChatControl)parent).Invalidate();
        }

        /// <summary>
        /// A disrupted transfer shows the reason as a tip and clears the buttons.
        /// </summary>
        public void Transmit_Disruptted(string reason)
        {
            this.splitHeight = 2;
            this.ShowTips(reason);
        }

        /// <summary>
        /// Pausing is handled the same way as a disruption.
        /// </summary>
        public void Transmit_Paused(string reason)
        {
            this.splitHeight = 2;
            this.ShowTips(reason);
        }

        /// <summary>
        /// Returns to the finished state: bar and speed cleared, received/open labels shown, all
        /// label colours reset to blue.
        /// </summary>
        public void Transmit_Completed()
        {
            this.splitHeight = 1;
            this.scrollBarExternalWidth = 0;
            this.speed = "";
            this.skinLabel_cancel = "";
            this.skinLabel_received = VideoChatResource.received;
            this.skinLabel_open = VideoChatResource.open;
            this.btaColor = new System.Windows.Media.SolidColorBrush(Color.FromRgb(58, 144, 230));
            this.btcColor = new System.Windows.Media.SolidColorBrush(Color.FromRgb(58, 144, 230));
            this.btbColor = new System.Windows.Media.SolidColorBrush(Color.FromRgb(58, 144, 230));
            // Casts the parent to ChatContentBox directly, whereas the other methods go through
            // IChatControl.
            var a = (GaltaVex.Controls.ChatContentBox)parent;
            a.Invalidate();
        }

        /// <summary>
        /// Clears the bar and shows the cancelled tip through ShowTips.
        /// </summary>
        public void Transmit_Canelled()
        {
            this.splitHeight = 1;
            this.scrollBarExternalWidth = 0;
            this.ShowTips(VideoChatResource.proj_cancelled);
        }

        /// <summary>
        /// Clears every label and the speed, then shows msg as the tip. Foreign messages get
        /// receive/save-as back, so the user can start the download again.
        /// </summary>
        private void ShowTips(string msg)
        {
            this.skinLabel_cancel = "";
            this.skinLabel_received = "";
            this.skinLabel_open = "";
            this.skinLabel_Tip = msg;
            if (!this.Isme)
            {
                this.skinLabel_received = VideoChatResource.receive;
                this.skinLabel_open = VideoChatResource.saveCopyAs;
            }
            this.speed = "";
            ((IChatControl)parent).Invalidate();
        }

        public void DrawImage(System.Windows.Media.DrawingContext e, ImageSource bitmap, System.Windows.Point point, System.Windows.Size destSize)
        {
            System.Windows.Rect a = new System.Windows.Rect(point, destSize);
            e.DrawImage(bitmap, a);
        }

        /// <summary>
        /// Restores the arrow cursor when the pointer leaves the item.
        /// </summary>
        public void OnMouseleave()
        {
            ((IChatControl)this.parent).Cursor = ChatBoxCursors.Arrow;
        }

        public void OnMouseMove(System.Windows.Point p)
        {
            // The hand cursor over the head appears only when the point is also inside AllSize.
            System.Windows.Rect headRect = new System.Windows.Rect(this.headPos.X, this.headPos.Y, 32, 32);
            if (headRect.Contains(p))
            {
                if (this.AllSize.Contains(p))
                {
                    ((IChatControl)this.parent).Cursor = ChatBoxCursors.Hand;
                }
                else
                {
                    ((IChatControl)this.parent).Cursor = ChatBoxCursors.Arrow;
                }
            }

            // The labels are checked in the order cancel, open, received, and the first match
            // returns. Recolouring to black and invalidating happen only on entry, while
            // LeaveCount is not yet 1.
            if (this.bt_CancelRrectangle.Contains(p))
            {
                if (this.btaLeaveCount != 1)
                {
                    ((IChatControl)this.parent).Cursor = ChatBoxCursors.Hand;
                    this.btaColor = new System.Windows.Media.SolidColorBrush(Colors.Black);
                    ((IChatControl)this.parent).Invalidate();
                }
                this.btaCount = 1;
                this.btaLeaveCount = 1;
                return;
            }

            if (this.bt_OpenRrectangle.Contains(p))
            {
                if (this.btcLeaveCount != 1)
                {
                    ((IChatControl)this.parent).Cursor = ChatBoxCursors.Hand;
                    this.btcColor = new System.Windows.Media.SolidColorBrush(Colors.Black);
                    ((IChatControl)this.parent).Invalidate();
                }
                this.btcCount = 1;
                this.btcLeaveCount = 1;
                return;
            }

            if (this.bt_ReceivedRrectangle.Contains(p))
            {
                if (this.btbLeaveCount != 1)
                {
                    ((IChatControl)this.parent).Cursor = ChatBoxCursors.Hand;
                    this.btbColor = new System.Windows.Media.SolidColorBrush(Colors.Black);
                    ((IChatControl)this.parent).Invalidate();
                }
                this.btbCount = 1;
                this.btbLeaveCount = 1;
                return;
            }

            // The pointer is over no label: any label hovered before returns to blue with the
            // arrow cursor, then all hover flags reset.
            if (this.btcCount == 1)
            {
                ((IChatControl)this.parent).Cursor = ChatBoxCursors.Arrow;
                this.btcColor = new System.Windows.Media.SolidColorBrush(Color.FromRgb(58, 144, 230));
                ((IChatControl)this.parent).Invalidate();
            }
            if (this.btaCount == 1)
            {
                ((IChatControl)this.parent).Cursor = ChatBoxCursors.Arrow;
                this.btaColor = new System.Windows.Media.SolidColorBrush(Color.FromRgb(58, 144, 230));
                ((IChatControl)this.parent).Invalidate();
            }
            if (this.btbCount == 1)
            {
                ((IChatControl)this.parent).Cursor = ChatBoxCursors.Arrow;
                this.btbColor = new System.Windows.Media.SolidColorBrush(Color.FromRgb(58, 144, 230));
                ((IChatControl)this.parent).Invalidate();
            }
            this.btcCount = 0;
            this.btcLeaveCount = 0;
            this.btaCount = 0;
            this.btaLeaveCount = 0;
            this.btbCount = 0;
            this.btbLeaveCount = 0;
        }

        /// <summary>
        /// With isleftDown false and the file openable or completed, only the context menu opens.
        /// In every other case the click goes to the label under the point, then to the head image.
        /// </summary>
        public void OnMouseDown(System.Windows.Point p)
        {
            if (!this.isleftDown)
            {
                var canOpen = (string)this.skinLabel_open == VideoChatResource.open;
                if (canOpen || (string)this.skinLabel_Tip == VideoChatResource.proj_completed)
                {
                    MivaViaContextMenu.SetHandler(this);
                    // Forward and quote are offered only when the open label is shown. Recall and
                    // copy are always hidden, matching the empty OnCopy and OnRecall.
                    MivaViaContextMenu.SetForWardItemVisiable((string)this.skinLabel_open == VideoChatResource.open);
                    MivaViaContextMenu.SetRecallItemVisiable(false);
                    MivaViaContextMenu.SetCopyItemVisiable(false);
                    MivaViaContextMenu.SetQuoteItemVisiable((string)this.skinLabel_open == VideoChatResource.open);
                    var save = false;
                    // Save-as needs a local file at shareFileUrl, because onSaveCopyAs copies from
                    // there.
                    if ((string)this.skinLabel_open == VideoChatResource.open && System.IO.File.Exists((string)this.shareFileUrl))
                    {
                        save = true;
                    }
                    MivaViaContextMenu.SetSaveCopyAsItemVisiable(save);
                    MivaViaContextMenu.Show();
                    return;
                }
            }

            if (this.bt_CancelRrectangle.Contains(p))
            {
                this.skinLabel_Cancel_Click();
            }
            else if (this.bt_ReceivedRrectangle.Contains(p))
            {
                this.linkLabel_receive_LinkClicked();
            }
            else if (this.bt_OpenRrectangle.Contains(p))
            {
                this.skinLabel_Open_Click();
            }

            // A click on the 32x32 head image opens a chat with the speaker, but only when both
            // checks on the main window pass.
            System.Windows.Rect A_1 = new System.Windows.Rect(this.headPos.X, this.headPos.Y, 32, 32);
            if (!A_1.Contains(p))
            {
                return;
            }
            if (GaltaVex.App.MainWindow.friendListBox.PubVersionChatDeal((string)this.speakerID) && GaltaVex.App.MainWindow.IsJump4ClickHeadImg)
            {
                var user = GaltaVex.App.ResourceCenter.ClientGlobalCache.GetUser((string)this.speakerID);
                GaltaVex.FormRoomManager.JumpChatRoom(user);
            }
        }

        /// <summary>
        /// Runs the receive label's action, chosen by its current text: start a download, convert
        /// to an offline file, or open the containing folder.
        /// </summary>
        private void linkLabel_receive_LinkClicked()
        {
            try
            {
                if ((string)this.skinLabel_received == VideoChatResource.receive)
                {
                    var msgRecord = (TalkBase.ChatMessageRecord)GaltaVex.App.ResourceCenter.LocalChatRecordPersister.GetChatMessageRecord4GUID((string)msgID);
                    if (msgRecord is null)
                    {
                        CommonHelper.ShowToolTip(Messages.Msg_ChatMessageRecordNotExist);
                        return;
                    }
                    // Measured from today's midnight. For example, a file sent at 10:00 eight days
                    // ago gives 7.58 days and expires, while one sent seven days ago gives 6.58
                    // and is still allowed.
                    if (DateTime.Today.Subtract(msgRecord.OccureTime).TotalDays > 7)
                    {
                        CommonHelper.ShowToolTip(Messages.Msg_ReceivedFileExpired);
                        this.skinLabel_received = VideoChatResource.received_timeout;
                        return;
                    }
                    // Default target comes from CommonHelper.GetFilePath. localFileName holds the
                    // name shown once the download completes.
                    var fullName = (string)CommonHelper.GetFilePath((string)this.filename);
                    this.localFileName = this.filename; //初始化filename
                    if (this.isSaveCopyAs == true)
                    {
                        // The flag is cleared before the dialog, so a cancelled dialog also ends
                        // the save-as request.
                        this.isSaveCopyAs = false;
                        SaveFileDialog sfd = new SaveFileDialog();
                        sfd.FileName = (string)this.filename;
                        sfd.RestoreDirectory = true;
                        bool result = sfd.ShowDialog() == DialogResult.OK;
                        if (result == false)
                        {
                            return;
                        }
                        else
                        {
                            fullName = sfd.FileName;
                            // Only the chosen file's name is kept for display. The full path goes
                            // to the download.
                            this.localFileName = System.IO.Path.GetFileName(fullName);
                        }
                    }

                    if (!string.IsNullOrEmpty(fullName))
                    {
                        this.skinLabel_received = "";
                        this.skinLabel_open = "";

                        this.skinLabel_cancel = VideoChatResource.cancel;
                        // With a transfer project, the owner handles the receive through
                        // FileReceived and no HTTP download starts.
                        if (this.FileReceived != null && this.transferingProject != null)
                        {
                            this.FileReceived.Invoke(this, (transferingProject as TransferingProject).ProjectID, (transferingProject as TransferingProject).IsSender, fullName);
                        }

                        if (this.transferingProject == null)
                        {
                            // Handlers are attached before StartAsyn so the start and early
                            // progress callbacks are not missed.
                            this.downloader = new HttpDownloader((string)this.shareFileUrl, fullName, (HttpProject)null);
                            ((HttpDownloader)this.downloader).DownloadStarted += new ESBasic.CbGeneric<HttpDownloader>(Downloader_DownloadStarted);
                            ((HttpDownloader)this.downloader).DownloadProgress += new ESBasic.CbGeneric<HttpDownloader, ulong, ulong>(Downloader_DownloadProgress);
                            ((HttpDownloader)this.downloader).DownloadDisruptted += new ESBasic.CbGeneric<HttpDownloader, string>(Downloader_DownloadDisruptted);
                            ((HttpDownloader)this.downloader).DownloadCompleted += new ESBasic.CbGeneric<HttpDownloader>(Downloader_DownloadCompleted);
                            ((HttpDownloader)this.downloader).StartAsyn();
                        }
                    }
                    else
                    {
                        return;
                    }
                }
                else if ((string)this.skinLabel_received == VideoChatResource.agreedRec)
                {
                    // Hands the current project and this box to the ConvertToOfflineFile
                    // subscriber.
                    if (this.ConvertToOfflineFile != null)
                    {
                        this.ConvertToOfflineFile((ESPlus.FileTransceiver.ITransferingProject)this.transferingProject, this);
                    }
                }
                else if ((string)this.skinLabel_received == VideoChatResource.received)
                {
                    // Opens the folder containing the file, not the file itself. A missing file
                    // gives a tooltip instead.
                    if ((string)this.skinLabel_open == VideoChatResource.open)
                    {
                        try
                        {
                            var boo = !System.IO.File.Exists((string)fileSavePath);
                            if (boo)
                            {
                                CommonHelper.ShowToolTip(Messages.Msg_FileNotExists);
                                return;
                            }

                            CommonHelper.OpenFileOrUrl(ESBasic.Helpers.FileHelper.GetFileDirectory((string)fileSavePath));
                        }
                        catch (Exception e)
                        {
                            CommonHelper.ShowToolTip("打开文件失败" + e.Message);
                        }
                    }
                }
            }
            catch (Exception x)
            {
                CommonHelper.ShowToolTip(x.Message);
            }
        }

        /// <summary>
        /// The reject label raises FileRejected with the project ID. The cancel label stops a
        /// running HTTP download and raises FileCanceled when a project exists.
        /// </summary>
        private void skinLabel_Cancel_Click()
        {
            try
            {
                if ((string)this.skinLabel_cancel == VideoChatResource.reject)
                {
                    if (this.FileRejected != null)
                    {
                        this.FileRejected((transferingProject as TransferingProject).ProjectID);
                    }
                }
                else if ((string)this.skinLabel_cancel == VideoChatResource.cancel)
                {
                    this.speed = "";
                    // Only a downloader in the Downloading state is stopped. For HTTP downloads
                    // this is the only action, and the labels are left unchanged here.
                    if (this.downloader != null && ((HttpDownloader)this.downloader).State == HttpDownloaderState.Downloading)
                    {
                        ((HttpDownloader)this.downloader).StopAsyn();
                    }
                    if (this.FileCanceled != null && this.transferingProject != null)
                    {
                        this.FileCanceled(this, (transferingProject as TransferingProject).ProjectID, (transferingProject as TransferingProject).IsSender);
                    }
                }
            }
            catch (Exception e)
            {
                CommonHelper.ShowToolTip(e.Message);
            }
        }

        /// <summary>
        /// The open label opens the saved file. The save-as label reuses the receive flow with a
        /// save dialog.
        /// </summary>
        private void skinLabel_Open_Click()
        {
            try
            {
                if ((string)this.skinLabel_open == VideoChatResource.open)
                {
                    try
                    {
                        var flag = !System.IO.File.Exists((string)this.fileSavePath);
                        if (flag)
                        {
                            CommonHelper.ShowToolTip(Messages.Msg_FileNotExists);
                            return;
                        }
                        CommonHelper.OpenFileOrUrl((string)this.fileSavePath);
                    }
                    catch (Exception e)
                    {
                        CommonHelper.ShowToolTip("打开文件失败:" + e.Message);
                    }
                }
                else
                {
                    if ((string)this.skinLabel_open == VideoChatResource.saveCopyAs)
                    {
                        // The flag is consumed only by the receive branch, which runs only when
                        // the received label reads receive.
                        this.isSaveCopyAs = true;
                        this.linkLabel_receive_LinkClicked();
                    }
                }
            }
            catch (Exception e)
            {
                CommonHelper.ShowToolTip(e.Message);
            }
        }

        /// <summary>
        /// Raises FileDownloadCompleted, then repoints both paths at the local file so open and
        /// save-as work on it.
        /// </summary>
        private void Downloader_DownloadCompleted(HttpDownloader downloader)
        {
            if (this.FileDownloadCompleted != null)
            {
                this.FileDownloadCompleted((string)this.msgID, downloader.FileSavePath, downloader.FileSize);
            }

            this.fileSavePath = downloader.FileSavePath;
            this.shareFileUrl = downloader.FileSavePath;

            // Shows the name actually saved, which differs from the original after a save-as.
            this.newfileNmae = GaltaVex.Controls.Compute.LimitText((string)this.localFileName, CommonHelper.FontA, 100);

            // Transmit_Completed changes labels and invalidates the parent, so it runs through the
            // UI invoker.
            GaltaVex.GlobalResourceManager.UiSafeInvoker.ActionOnUI(new Action(Transmit_Completed));
        }

        private void Downloader_DownloadDisruptted(HttpDownloader downloader, string reason)
        {
            // Dispatcher.Invoke runs Transmit_Disruptted on the UI thread and waits for it to
            // finish.
            System.Windows.Application.Current.Dispatcher.Invoke(new Action<string>(Transmit_Disruptted), new object[] { reason });
        }



        /// <summary>
        /// The downloader's file size becomes the total and its downloaded byte count the
        /// transmitted value.
        /// </summary>
        private void Downloader_DownloadProgress(HttpDownloader downloader, ulong fileSize, ulong totalDownloadBytes)
        {
            this.SetProgress(fileSize, totalDownloadBytes);
        }

        private void Downloader_DownloadStarted(HttpDownloader downloader)
        {
            // Replaces the size text with the server-reported size, filling it in when Initialize
            // had no size.
            this.fileSizeStr = ESBasic.Helpers.PublicHelper.GetSizeString(downloader.FileSize);
        }

        /// <summary>
        /// Left empty, and the context menu hides the copy item for this box.
        /// </summary>
        public void OnCopy()
        {
        }

        /// <summary>
        /// Left empty, and the context menu hides the recall item for this box.
        /// </summary>
        public void OnRecall()
        {
        }

        /// <summary>
        /// Focus loss needs no handling here.
        /// </summary>
        public void OnLostFocus()
        {

        }



    }
}
