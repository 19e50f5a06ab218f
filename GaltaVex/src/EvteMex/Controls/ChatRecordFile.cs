/*
 * Draws one chat entry that represents a sent or received file, and handles the mouse over it. The
 * constructor reads the sender's name, avatar and time, then calls Init, which works out the
 * file-size label and its colour from whether the source file exists locally. Draw lays every
 * element out again from the current offsetY and stores the card's bounds in AllSize. OnMouseMove
 * uses AllSize to switch the cursor, and OnMouseDown opens the file. All instances share the
 * static brushes, font and icon size that the static constructor creates.
 */
using System;
using System.Linq;
using System.Windows;
using System.Drawing;
using System.Windows.Media;
using System.IO;
using GaltaVex;
using GaltaVex.Controls;
using GaltaVex.Helpers;
using TalkBase;
using ESBasic.Helpers;
using GaltaVex.Controls.Disk;

namespace EvteMex.Controls
{
    class ChatRecordFile : IMivaViaControl
    {
        public static object TextFont;
        public static System.Windows.Size ImageSize;
        /// <summary>
        /// Draw positions everything relative to this value, so set it with SetOffsetY before
        /// drawing.
        /// </summary>
        int offsetY;// 用来表示 offset Y coordinate,因为控件是由所有的chatRecord叠加的，单条的chatRecord回头送进来的时候，坐标y都将为零，触发chatRecord需要在offsetY上原始坐标相加，然后判断是否在控件范围内
        IChatControl parent = null;
        System.Windows.Point headPos;
        System.Windows.Point rectPos;
        System.Windows.Point sendTimePos;
        System.Drawing.Size maxBitmapSize;
        public object sendName;
        public System.Windows.Point namePos;

        object head;
        object sendTime;
        object fileName;
        object fileSize;      
        public string MsgID { get; }
        int height;
        object fileImage = null;
        public int Height { get { return height; } }
        public string chatterID { get; set; }//这个属性任何的Record 都需要用到
        public void SetOffsetY(int offsetY)//这个属性任何的Record 都需要用到
        {
            this.offsetY = offsetY;
        }
        public ChatRecordFile(string msgID, ChatMessageRecord record, IChatControl _parent,ChatInfo senderInfo, string _chatRoomID)
        {
            this.MsgID = string.Empty;
            
            // Fixed entry height reported to the parent through Height.
            height = 146;
            // Size of the file card; Draw also uses it for the border, the inner divider and the
            // AllSize hit box.
            maxBitmapSize = new System.Drawing.Size(220, 106);
            // The default colour; Init switches it to RedBrush when the file is missing.
            sizeBrush = GrayBrush;
            // The empty value assigned above is overwritten here, so MsgID ends up as the message
            // id that OnMouseDown uses to look the record up.
            this.MsgID = msgID;
            sendName = senderInfo.DisplayName;
            head = senderInfo.HeadImg;
            Init(senderInfo.IsMe, CommonHelper.ConvertDateToStr(senderInfo.OccurTime), _parent, record);
            chatterID = _chatRoomID;
        }
      
        void Init(bool _Isme, string date, IChatControl _parent, ChatMessageRecord record)
        {    
            parent = _parent;    
            string fileWinName = record.ContentString;
            // Shortens the displayed name to fit 126 pixels at 13pt, which leaves room for the
            // icon drawn further right in the card.
            fileName = GaltaVex.Controls.Compute.LimitText(fileWinName, new System.Drawing.Font("微软雅黑", 13), 126);
            fileSize = ESBasic.Helpers.PublicHelper.GetSizeString((ulong)record.SourceFileSize);

            // The size label stands only while the source path exists locally. Otherwise an http
            // URL is labelled as a server file, and anything else is labelled as no longer
            // existing and drawn in red.
            if (!File.Exists(record.SourceFileUrl))
            {
                bool isServerFile = CommonHelper.IsHttpUrl(record.SourceFileUrl);
                if (isServerFile)
                {    
                    fileSize = "[服务器文件]";
                }
                else
                {    
                    fileSize = "[此文件已不存在]";
                    sizeBrush = RedBrush;
                }
            }
            // The icon is looked up from the shortened display name, not from the source path.
            fileImage = GaltaVex.Helpers.FileHelper.GetFileIconBitmap((string)fileName).GetImageSource((string)null);
            sendTime = date;
        }
    
        /// <summary>
        /// Divides by 1000 and truncates the result, so 1500 bytes gives "1K" and 2500000 gives
        /// "2M".
        /// </summary>
        private string ConvertoSize(ulong l)
        {    
            string size;
            ulong temp;
            if (l < 1000000)
            {    
                temp = l / 1000;
                size = temp.ToString() + "K";
            }
            else if (l > 1000000)
            {    
                temp = l / 1000000;
                size = temp.ToString() + "M";
            }
            else if (l > 1000000000)
            {    
                temp = l / 1000000000;
                size = temp.ToString() + "G";
            }
            else
            {    
                size = "";
            }
            return size;
        }
        public void Draw(System.Windows.Media.DrawingContext g)
        {
            // All positions are recomputed on every draw, so a changed offsetY or parent width
            // takes effect on the next Draw.
            headPos = new System.Windows.Point(41, offsetY);
            namePos = new System.Windows.Point(83, offsetY);
            rectPos = new System.Windows.Point(83, offsetY+24);

            // Right-aligns the time with a 41 px margin, measured with the shared 12pt TextFont.
            sendTimePos = new System.Windows.Point(parent.ActualSize.Width - GaltaVex.Controls.Compute.GetStringSize((string)sendTime, (System.Drawing.Font)ChatRecordFile.TextFont).Width - 41, offsetY);

            g.DrawString((string)sendName, 12, (System.Windows.Media.Brush)GrayBrush, namePos);
            DrawImage(g, (System.Windows.Media.ImageSource)head, headPos, new System.Windows.Size(32, 32));//消息的头像在最左边
            g.DrawString((string)sendTime, 12, (System.Windows.Media.Brush)GrayBrush, sendTimePos);
            // The first rectangle is one pixel larger on each side, so it shows as a light border
            // around the white card.
            g.DrawRectangle((System.Windows.Media.Brush)SeparateBrush, (System.Windows.Media.Pen)NewPen, new System.Windows.Rect(
                new System.Windows.Point(rectPos.X - 1, rectPos.Y - 1),
                new System.Windows.Size(maxBitmapSize.Width + 2, maxBitmapSize.Height + 2)));
            g.DrawRectangle((System.Windows.Media.Brush)BackBrush, (System.Windows.Media.Pen)NewPen, new System.Windows.Rect(
                new System.Windows.Point(rectPos.X, rectPos.Y),
                new System.Windows.Size(maxBitmapSize.Width, maxBitmapSize.Height)));

            g.DrawString((string)fileName, 13, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Black), new System.Windows.Point(rectPos.X + 15, rectPos.Y + 18));
            // The icon is drawn 172 px into the 220 px card at the shared 30x40 ImageSize.
            DrawImage(g, (System.Windows.Media.ImageSource)fileImage, new System.Windows.Point(rectPos.X + 172, rectPos.Y + 20), ChatRecordFile.ImageSize);
            g.DrawString((string)fileSize, 11, (System.Windows.Media.Brush)sizeBrush, new System.Windows.Point(rectPos.X + 15, rectPos.Y + 60));
            // A 1 px divider 82 px down the card separates the file details from the source line
            // below it.
            g.DrawRectangle((System.Windows.Media.Brush)SeparateABrush, (System.Windows.Media.Pen)NewPen, new System.Windows.Rect(new System.Windows.Point(rectPos.X, rectPos.Y + 82), new System.Windows.Size(maxBitmapSize.Width, 1)));
            g.DrawString(GaltaVex.MyWpf.SoftName + "来自", 12, (System.Windows.Media.Brush)GrayBrush, new System.Windows.Point(rectPos.X + 15, rectPos.Y + 86));
            // The bottom separator sits at offsetY + 24 + 106 + 20, so it is offsetY + 150 for the
            // fixed card height.
            g.DrawRectangle((System.Windows.Media.Brush)SeparateBrush, (System.Windows.Media.Pen)NewPen, new System.Windows.Rect(new System.Windows.Point(42, offsetY + 24 + maxBitmapSize.Height + 20), new System.Windows.Size(parent.ActualSize.Width - 83, 1)));
            // OnMouseMove tests the pointer against this rectangle, so the hand cursor follows the
            // card only after Draw has run at the current offset.
            AllSize = new Rect(rectPos, new System.Windows.Size(maxBitmapSize.Width, maxBitmapSize.Height));
        }
        public void DrawImage(System.Windows.Media.DrawingContext e, System.Windows.Media.ImageSource bitmap, System.Windows.Point point)
        {
            // Without a size argument, the image is stretched to the full card size of 220x106.
            DrawImage(e, bitmap, point, new System.Windows.Size(maxBitmapSize.Width, maxBitmapSize.Height));
        }
        public void DrawImage(System.Windows.Media.DrawingContext e, System.Windows.Media.ImageSource bitmap, System.Windows.Point point, System.Windows.Size destSize)
        {
            System.Windows.Rect rect = new System.Windows.Rect(point, destSize);
            e.DrawImage(bitmap, rect);
        }

        public void OnMouseleave()
        {
            this.parent.Cursor = ChatBoxCursors.Arrow;
        }
        public void OnMouseDown(System.Windows.Point p)
        {
            try
            {
                // The record is fetched again by MsgID, so the path opened is the one stored now,
                // not a copy taken in Init. The point p is not checked here.
                ChatMessageRecord record = GaltaVex.App.ResourceCenter.LocalChatRecordPersister.GetChatMessageRecord4GUID(MsgID);
                CommonHelper.OpenFileOrUrl(record.SourceFileUrl);
            }
            catch (Exception ee)
            {
                // Any failure in the lookup or the open is shown as a tooltip and logged, and is
                // not rethrown.
                CommonHelper.ShowToolTip(ee.Message);
                GaltaVex.GlobalResourceManager.Logger.Log(ee, "ChatRecordFile - OnMouseDown", ESBasic.Loggers.ErrorLevel.Standard);
            }
        }
        public void OnMouseMove(System.Windows.Point p)
        {
            if (AllSize.Contains(p))
            {
                this.parent.Cursor = ChatBoxCursors.Hand;
            }
            else
            {
                this.parent.Cursor = ChatBoxCursors.Arrow;
            }
        }
        /// <summary>
        /// Runs before the first instance exists, so the brushes that the constructor and Init read
        /// are already set.
        /// </summary>
        static ChatRecordFile()
        {
            ImageSize=new System.Windows.Size(30, 40);
            ChatRecordFile.SeparateBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(236,236,236));
            ChatRecordFile.RedBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(240, 98, 28));
            ChatRecordFile.BackBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);
            // Used only to measure the send time for right alignment, so Draw casts it back to
            // System.Drawing.Font.
            ChatRecordFile.TextFont = new System.Drawing.Font("微软雅黑", 12);
            ChatRecordFile.SeparateABrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(247, 247, 247));
            ChatRecordFile.GrayBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(153, 153, 153));
            ChatRecordFile.NewPen = new System.Windows.Media.Pen();
        }

        /// <summary>
        /// Card bounds from the last Draw, in the same coordinates as the points passed to
        /// OnMouseMove.
        /// </summary>
        public Rect AllSize { get; set; }
        public object sizeBrush;
        public static object GrayBrush;
        public static object SeparateBrush;
        public static object SeparateABrush;
        public static object BackBrush;
        public static object RedBrush;
        public static object NewPen;
    }
}
