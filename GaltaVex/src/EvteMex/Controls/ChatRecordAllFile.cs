/*
 * Draws one file entry in a chat-record list of files, with its icon, name, size or status, send
 * time and sender, and opens the file when pressed. The constructor takes sender details and calls
 * Init, which derives the display name, size label, icon and size brush from the message record.
 * SetOffsetY must be called before Draw. Draw lays out every position from offsetY and the
 * parent's current width, and stores the hit rectangle in AllSize. OnMouseMove uses that rectangle
 * to switch the cursor, while OnMouseDown opens the stored path without checking the point.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using GaltaVex;
using GaltaVex.Controls;
using GaltaVex.Helpers;
using GaltaVex.Controls.Disk;

namespace EvteMex.Controls
{
    /// <summary>
    /// 聊天记录中的全部文件
    /// </summary>
    class ChatRecordAllFile : IMivaViaControl
    {

        public static Brush RedBrush = new SolidColorBrush(Color.FromRgb(240, 98, 28));
        /// <summary>
        /// Starts as ChatRecordFile's gray brush; Init replaces it with the red brush only when the
        /// source file is missing and its path is not an HTTP URL.
        /// </summary>
        public Brush sizeBrush = (Brush)ChatRecordFile.GrayBrush;
        private int offsetY;
        private IChatControl parent;
        private Point fileTypePos;
        private Point fileNamePos;
        private Point sendTimePos;
        private Point fileSizePos;
        private Point sendNamePos;
        /// <summary>
        /// Target size used by the three-argument DrawImage overload; Draw itself passes an
        /// explicit 34x42 size for the icon.
        /// </summary>
        private System.Drawing.Size maxBitmapSize;
        public string sendName;
        public Point namePos;
        private Object head;
        private string sendTime;
        private string fileName;
        private string fileSavePath;
        private string fileSize;
        private ImageSource fileImage;
        private bool isme;
        private string msgID = string.Empty;
        private Brush grayBrush;
        private Brush separateBrush;
        private Brush blackBrush;
        private Pen pen = new Pen();
        public string MsgID
        {
            get
            {
                return msgID;
            }
        }
        /// <summary>
        /// Fixed row height of 60, which matches the separator line Draw places at offsetY + 60.
        /// </summary>
        private int height = 60;
        public int Height
        {
            get
            {
                return this.height;
            }
        }
        /// <summary>
        /// Reassigned on every Draw, so hit testing in OnMouseMove reflects the most recent layout.
        /// </summary>
        private Rect allSize;
        /// <summary>
        /// 界面上的矩形区域
        /// </summary>
        public Rect AllSize
        {
            get { return allSize; }
            set { allSize = value; }
        }
        /// <summary>
        /// 聊天室ID
        /// </summary>
        public string chatterID { get; set; }

        public void SetOffsetY(int offsetY)
        {
            this.offsetY = offsetY;
        }
        public ChatRecordAllFile(string msgID, TalkBase.ChatMessageRecord record, IChatControl _parent, ChatInfo senderInfo, string _chatRoomID)
        {
            this.msgID = msgID;
            string date = CommonHelper.ConvertDateToStr(senderInfo.OccurTime);
            // Init runs first, and the remaining sender fields are filled in after it.
            Init(senderInfo.IsMe, date, _parent, record);
            sendName = senderInfo.DisplayName;
            head = senderInfo.HeadImg;
            maxBitmapSize = new System.Drawing.Size(220, 106);
            chatterID = _chatRoomID;
            grayBrush = new SolidColorBrush(Color.FromRgb(153, 153, 153));
            separateBrush = new SolidColorBrush(Color.FromRgb(236, 236, 236));
            blackBrush = new SolidColorBrush(Colors.Black);
        }

        private void Init(bool _Isme, string date, IChatControl _parent, TalkBase.ChatMessageRecord record)
        {
            parent = _parent;
            string content = record.ContentString;
            // The record's content string serves as the file name and is shortened to fit 126
            // pixels at size 13.
            fileName = Compute.LimitText(content, new System.Drawing.Font("微软雅黑", (float)(13)), (int)(126));
            fileSize = ESBasic.Helpers.PublicHelper.GetSizeString((ulong)record.SourceFileSize);
            // Three outcomes: a local file keeps the formatted size; a missing file with an HTTP
            // URL gets the not-cached label in gray; any other missing path gets the deleted label
            // in red.
            if (!File.Exists(record.SourceFileUrl))
            {
                if (CommonHelper.IsHttpUrl(record.SourceFileUrl))
                {
                    fileSize = "未缓存";
                }
                else
                {
                    fileSize = "已删除";
                    sizeBrush = (Brush)ChatRecordFile.RedBrush;
                }
            }
            fileSavePath = record.SourceFileUrl;
            // The icon is looked up from the shortened display name, not from fileSavePath.
            fileImage = ExtenseMethod.GetImageSource(FileHelper.GetFileIconBitmap(fileName), (string)null);
            sendTime = date;
            isme = _Isme;
        }

        /// <summary>
        /// Uses decimal units and integer division, so values round down. For example, 1,500,000
        /// gives "1MB" and 999 gives "0KB".
        /// </summary>
        private string ConvertoSize(ulong l)
        {
            string sizeStr = "";
            if (l < 1000000)
            {
                var trudata = l / 1000;
                sizeStr = trudata + "KB";
            }
            else if (l >= 1000000 && l < 1000000000)
            {

                var trudata = l / 1000000;
                sizeStr = trudata + "MB";
            }
            else if (l >= 1000000000)
            {
                var trudata = l / 1000000000;
                sizeStr = trudata + "GB";
            }
            else
            {
                sizeStr = "0K";
            }
            return sizeStr;
        }

        public void Draw(DrawingContext g)
        {
            // Positions are rebuilt on each call, so changes to the offset or the parent width
            // take effect on the next draw.
            fileTypePos = new Point(41, offsetY);
            fileNamePos = new Point(83, offsetY);
            fileSizePos = new Point(83, offsetY + 24);
            // Right-aligns the time text: the parent width, minus the measured text width at size
            // 12, minus a 41-pixel margin.
            sendTimePos = new Point(parent.ActualSize.Width - Compute.GetStringSize(sendTime, new System.Drawing.Font("微软雅黑", (float)(12))).Width - 41, offsetY);
            sendNamePos = new Point(parent.ActualSize.Width - Compute.GetStringSize(sendTime, new System.Drawing.Font("微软雅黑", (float)(12))).Width - 41, offsetY + 24);
            /*界面上的矩形区域*/
            AllSize = new Rect(new Point(41, offsetY), new System.Windows.Size(470, 58));
            DrawImage(g, fileImage, fileTypePos, new System.Windows.Size(34, 42));
            g.DrawString(fileName, 13, blackBrush, fileNamePos);
            g.DrawString(fileSize, 12, sizeBrush, fileSizePos);
            g.DrawString(sendTime, 12, grayBrush, sendTimePos);
            g.DrawString(sendName, 12, grayBrush, sendNamePos);
            // A one-pixel separator under the row, from x=42 with width equal to the parent width
            // minus 83, so margins stay on both sides.
            g.DrawRectangle(separateBrush, pen, new Rect(new Point(42, offsetY + 60), new System.Windows.Size(parent.ActualSize.Width - 83, 1)));
        }
        public void DrawImage(System.Windows.Media.DrawingContext e, ImageSource bitmap, System.Windows.Point point)
        {
            // Falls back to maxBitmapSize (220x106) as the destination size.
            DrawImage(e, bitmap, point, new System.Windows.Size(maxBitmapSize.Width, maxBitmapSize.Height));
        }
        public void DrawImage(System.Windows.Media.DrawingContext e, ImageSource bitmap, System.Windows.Point point, System.Windows.Size destSize)
        {
            /*界面上的矩形区域*/
            Rect location = new Rect(point, destSize);
            e.DrawImage(bitmap, location);
        }
        public void OnMouseleave()
        {
            parent.Cursor = ChatBoxCursors.Arrow;
        }
        public void OnMouseDown(Point p)
        {
            // The point is ignored, so the caller decides when this item receives the press.
            CommonHelper.OpenFileOrUrl(fileSavePath);
        }
        public void OnMouseMove(Point p)
        {
            // Inside the last drawn rectangle the cursor shows a hand; anywhere else it shows an
            // arrow.
            Rect bounds = AllSize;
            if (bounds.Contains(p))
            {
                parent.Cursor = ChatBoxCursors.Hand;
            }
            else
            {
                parent.Cursor = ChatBoxCursors.Arrow;
            }
        }

    }
}
