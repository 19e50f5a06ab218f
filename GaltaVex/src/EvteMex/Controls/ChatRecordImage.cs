/*
 * Draws one image message of a chat record onto a WPF DrawingContext and reacts to the mouse over
 * it. The constructor stores the sender's avatar, name and time, and scales the image size with a
 * helper using a limit of 280. Height is derived from that scaled size. The owning control calls
 * SetOffsetY before Draw, and Draw places every element relative to that offset. Draw also stores
 * the image bounds in AllSize, which OnMouseMove uses to switch the parent's cursor.
 */
using GaltaVex;
using System;
using System.Windows;
using System.Windows.Media;
using GaltaVex.Controls.Disk;

namespace EvteMex.Controls
{
    partial class ChatRecordImage : IMivaViaControl
    {
        /// <summary>
        /// Top of this record inside the parent's drawing area; every position in Draw is measured
        /// from it.
        /// </summary>
        int offsetY = 0;
        IChatControl parent;
        Point headPos, rectPos, sendTimePos;
        /// <summary>
        /// Drawn size of the message image, set in the constructor and reused by Draw, DrawImage
        /// and the separator position.
        /// </summary>
        System.Drawing.Size maxBitmapSize;

        public string MsgID { get { return msgID;} }
        public System.Windows.Media.ImageSource MessageImage { get { return (ImageSource)messageImage; } }

        public string sendName;
        public Point namePos;
        object head;
        object messageImage;
        string sendTime;
        string msgID;

        /// <summary>
        /// 绘制图像的高度
        /// </summary>
        int height = 0;
        public int Height
        {
            get
            {
                return height;
            }
        }
        public System.Windows.Rect AllSize { get; set; }
        public string chatterID { get; set; }

        public void SetOffsetY(int offsetY)
        {
            this.offsetY = offsetY;
        }


        public ChatRecordImage(string msgID,ImageSource _messageImage, IChatControl _parent, ChatInfo senderInfo, string _chatRoomID)
        {
            maxBitmapSize = new System.Drawing.Size(0, 0);
            messageImage = null;
            this.msgID = string.Empty;

            pen = new System.Windows.Media.Pen();

            SetSize();
            this.msgID = msgID;

            Init(senderInfo.IsMe, CommonHelper.ConvertDateToStr(senderInfo.OccurTime), _parent, _messageImage);
            head = senderInfo.HeadImg;

            sendName = senderInfo.DisplayName;

            // The image's double Width and Height are truncated to int before being passed with
            // the limit of 280.
            maxBitmapSize = GaltaVex.Helpers.BitmapHelper.GetBitmapMaxSize(new System.Drawing.Size((int)_messageImage.Width, (int)_messageImage.Height), 280);
            this.chatterID = _chatRoomID;
            // The extra 44 is 24 for the name row above the image plus 20 below it, so a scaled
            // height of 200 gives Height 244, and the separator falls at offsetY + 244.
            height = maxBitmapSize.Height + 44;
        }

        private void Init(bool _Isme, string date, IChatControl _parent, ImageSource _messageImage)
        {
            parent = _parent;
            sendTime = date;
            messageImage = _messageImage;
        }

        public void Draw(DrawingContext g)
        {
            headPos = new Point(41, offsetY);

            namePos = new Point(83, offsetY);

            rectPos = new Point(83, offsetY + 24);

            // Right-aligns the time with a 41 margin by measuring it at size 12 in the font named
            // by "StrSYHT"; for a width of 600 and text 100 wide, x is 459.
            sendTimePos = new Point(parent.ActualSize.Width - GaltaVex.Controls.Compute.GetStringSize(sendTime, new System.Drawing.Font(GlobalResourceManager.GetString("StrSYHT"), 12)).Width - 41, offsetY);

            ExpandMethod.DrawString(g, sendName, 12, GrayBrush, namePos);
            DrawImage(g, (ImageSource)head, headPos, new System.Windows.Size(32, 32));
            DrawImage(g, (ImageSource)messageImage, rectPos);
            ExpandMethod.DrawString(g, sendTime, 12, GrayBrush, sendTimePos);

            // A 1-pixel filled bar from x 41 to parent width minus 42, drawn just below the image.
            g.DrawRectangle(SeparateBrush, pen, new Rect(new Point(41, offsetY + 24 + maxBitmapSize.Height + 20), new System.Windows.Size(parent.ActualSize.Width - 83, 1)));

            // Stored only here, so hit testing in OnMouseMove uses the default Rect until the
            // first Draw.
            AllSize = new Rect(rectPos, new System.Windows.Size(maxBitmapSize.Width, maxBitmapSize.Height));
        }
        public static System.Windows.Media.Brush GrayBrush;
        public static System.Windows.Media.Brush SeparateBrush;
        System.Windows.Media.Pen pen;
        /// <summary>
        /// Creates the two brushes once, shared by all instances.
        /// </summary>
        static ChatRecordImage()
        {
            GrayBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(153, 153, 153));
            SeparateBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(236, 236, 236));
        }

        /// <summary>
        /// 绘制图片
        /// </summary>
        /// <param name="e"></param>
        /// <param name="bitmap"></param>
        /// <param name="point"></param>
        public void DrawImage(DrawingContext e, ImageSource bitmap, Point point)
        {
            // This overload always draws at maxBitmapSize, so the message image is scaled to the
            // computed size.
            DrawImage(e, bitmap, point, new System.Windows.Size(maxBitmapSize.Width, maxBitmapSize.Height));
        }

        public void DrawImage(DrawingContext e, ImageSource bitmap, Point point, System.Windows.Size destSize)
        {
            System.Windows.Rect rect = new System.Windows.Rect(point, destSize);

            e.DrawImage(bitmap, rect);
        }

        public void OnMouseleave()
        {
            this.parent.Cursor = ChatBoxCursors.Arrow;
        }

        /// <summary>
        /// The point is ignored; the picture is opened by chatterID and MsgID, and any exception is
        /// shown as a tooltip and logged rather than rethrown.
        /// </summary>
        public void OnMouseDown(System.Windows.Point p)
        {
            try
            {
                CommonHelper.LookPicture(this.chatterID, MsgID);
            }
            catch (Exception ex)
            {
                CommonHelper.ShowToolTip(ex.Message);
                GlobalResourceManager.Logger.Log(ex, "双击图片", ESBasic.Loggers.ErrorLevel.Standard);
            }
        }

        public void OnMouseMove(System.Windows.Point p)
        {
            // Shows the hand cursor only over the image area recorded by Draw.
            if (AllSize.Contains(p))
            {
                this.parent.Cursor = ChatBoxCursors.Hand;
            }
            else
            {
                this.parent.Cursor = ChatBoxCursors.Arrow;
            }
        }
    }
}
