/*
 * Draws one voice-message bubble inside a chat content box and handles the mouse, hover and
 * context-menu actions on it. The constructor reads the message and sender info and chooses
 * right-facing or left-facing images by whether the current user sent the message. Draw
 * recalculates every position from the parent's current width and offsetY, then paints the bubble,
 * voice icon, seconds label, optional name and head image. It also stores AllSize, which
 * OnMouseMove uses for hit testing. StartPlay and StopPlay drive a 200 ms timer that cycles the
 * icon frames and asks the parent to repaint.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using System.Windows;
using System.Windows.Media;
using OMCS.Passive.ShortMessages;
using GaltaVex;
using GaltaVex.Controls;
using GaltaVex.Views;
using GaltaVex.Controls.Disk;

namespace EvteMex.Controls
{
    /// <summary>
    /// 远方媒体语音聊天消息对话框。
    /// 标记用户姓名和发送日期
    /// </summary>
    internal class CydebexAudioMessageBox : IMivaViaControl, IMivaViaContextMenuHandler
    {
        /// <summary>
        /// Created in the constructor with default settings and passed as the outline pen for every
        /// shape that DrawRectangle paints.
        /// </summary>
        private Pen pen;
        /// <summary>
        /// Static brushes are shared by all instances and chosen per message through
        /// AllBackColorBrush.
        /// </summary>
        private static SolidColorBrush NormalMyBackColorBrush;
        private static SolidColorBrush NormalOtherBackColorBrush;
        private static Size HeadSize;
        /// <summary>
        /// Selects what OnMouseDown does: true handles a click on the head image, false opens the
        /// context menu. The constructor sets it to true, so callers switch it for other buttons.
        /// </summary>
        public bool isleftDown;
        public static Size ImageSize;
        public static System.Drawing.Font TextFont;
        private ChatPanel chatpanel;
        /// <summary>
        /// Set to 50 when a name row is shown and 26 otherwise, and exposed through Height.
        /// </summary>
        private int height;
        /// <summary>
        /// True only for SenderShowType.HeadAndName. It adds a name row, shifts the bubble down 24
        /// and lowers the bubble's pointer.
        /// </summary>
        private bool disNameIf;
        private DateTime sendTime;
        private object headImage;
        private ImageSource recordImage;
        private Rect voiceRectangle;
        /// <summary>
        /// Because no SynchronizingObject is set, Elapsed is raised on a thread-pool thread, so
        /// Timer1_Tick and ChangeImage run off the UI thread.
        /// </summary>
        private System.Timers.Timer timer1;
        /// <summary>
        /// Each list holds three animation frames in order, and index 0 is the idle image shown
        /// when not playing.
        /// </summary>
        private List<ImageSource> leftVoiceBitmaps;
        private List<ImageSource> rightVoiceBitmaps;
        private string msgID;
        private float radius;
        private string speakerID;
        private string audioMessageID;
        public ImageSource triAngelBP;
        private object audioMessage;
        /// <summary>
        /// Counts timer ticks and is taken modulo the frame count to pick a frame. StopPlay resets
        /// it to 0.
        /// </summary>
        private int imageIndex;
        private bool isPlaying;

        static CydebexAudioMessageBox()
        {
            #region  创建此聊天控件画对象的笔刷...

            NormalMyBackColorBrush = new SolidColorBrush(Color.FromRgb(42, 156, 255));
            NormalOtherBackColorBrush = new SolidColorBrush(Colors.White);

            HeadSize = new Size(32, 32);//聊天头像大小

            #endregion

            ImageSize = new Size(22, 22);

            #region 聊天内容的默认字体

            TextFont = new System.Drawing.Font(CommonHelper.DefaultFont, 12);

            #endregion
        }

        internal SolidColorBrush AllBackColorBrush
        {
            get
            {
                // Blue for the current user's messages and white for everyone else's.
                return isMe ? NormalMyBackColorBrush : NormalOtherBackColorBrush;
            }
        }

        public string chatterID { get; set; }

        private IChatControl parent { get; set; }

        private int offsetY { get; set; }

        private bool isMe { get; set; }

        private string sendName { get; set; }

        private int burningTime { get; set; }

        private Point namePos { get; set; }

        private Point headPos { get; set; }

        private Point secondPos { get; set; }

        private Point imgPos { get; set; }

        private Rect backRect { get; set; }

        private Point msgBoxPos { get; set; }

        public string MsgID
        {
            get
            {
                return this.msgID;
            }
        }

        public int Height
        {
            get
            {
                return this.height;
            }
        }

        /// <summary>
        /// The clickable area computed by Draw, which is the bubble widened by 50 pixels toward the
        /// head image. It keeps its last value until the next Draw.
        /// </summary>
        public Rect AllSize { get; set; }

        public string AudioMessageID
        {
            get
            {
                return this.audioMessageID;
            }
        }

        public object AudioMessage
        {
            get
            {
                return this.audioMessage;
            }
            set
            {
                this.audioMessage = value;
            }
        }

        /// <summary>
        /// 构造声音消息语音对话框。
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="_offsetY">该消息框的Y坐标。</param>
        /// <param name="_parent"></param>
        /// <param name="senderInfo"></param>
        public CydebexAudioMessageBox(AudioMessage msg, ref int _offsetY,
            IChatControl _parent, ChatInfo senderInfo)
        {
            Pen temp = new Pen();
            this.pen = temp;
            isleftDown = true;
            timer1 = new System.Timers.Timer();
            leftVoiceBitmaps = new List<ImageSource>();
            rightVoiceBitmaps = new List<ImageSource>();
            this.msgID = string.Empty;
            radius = 0.5f;
            imageIndex = 0;
            isPlaying = false;

            AudioMessage = msg;
            sendTime = senderInfo.OccurTime;
            this.parent = _parent;
            // _parent must be a ChatContentBox, or the cast yields null and this line throws.
            // InitChatPanel also depends on parent, so parent must be assigned first.
            this.chatterID = (_parent as ChatContentBox).ChatPanel.ChatUnit.ID;
            InitChatPanel();
            // 判断播放图片是否是自己发出
            isMe = senderInfo.IsMe;
            headImage = senderInfo.HeadImg;
            sendName = senderInfo.DisplayName;
            // Rounds the duration up to whole seconds, so 2500 ms gives 2 + 1 = 3, 3000 ms gives
            // exactly 3, and 0 ms gives 0.
            burningTime = msg.SpanInMSecs % 1000 > 0 ? msg.SpanInMSecs / 1000 + 1 : msg.SpanInMSecs / 1000;
            this.msgID = senderInfo.MsgID;
            // Only the value of the ref parameter is copied here, and the constructor does not
            // change it.
            this.offsetY = _offsetY;
            speakerID = senderInfo.UserID;
            this.audioMessageID = msg.GetUniqueID();
            leftVoiceBitmaps.Add(CommonHelper.ChangeBitmapToImageSource(GaltaVex.Properties.Resources.voice_01));
            leftVoiceBitmaps.Add(CommonHelper.ChangeBitmapToImageSource(GaltaVex.Properties.Resources.voice_02));
            leftVoiceBitmaps.Add(CommonHelper.ChangeBitmapToImageSource(GaltaVex.Properties.Resources.voice_03));
            rightVoiceBitmaps.Add(CommonHelper.ChangeBitmapToImageSource(GaltaVex.Properties.Resources.voice_right_01));
            rightVoiceBitmaps.Add(CommonHelper.ChangeBitmapToImageSource(GaltaVex.Properties.Resources.voice_right_02));
            rightVoiceBitmaps.Add(CommonHelper.ChangeBitmapToImageSource(GaltaVex.Properties.Resources.voice_right_03));

            #region 加载图片
            // The sender side picks the idle frame from the matching list and a pointer image
            // facing the head, which sits on the right for the current user and on the left
            // otherwise.
            if (senderInfo.IsMe)
            {
                recordImage = rightVoiceBitmaps[0];
                triAngelBP = GaltaVex.Properties.Resources.RTriAngle.GetImageSource((string)null);
            }
            else
            {
                recordImage = leftVoiceBitmaps[0];
                triAngelBP = GaltaVex.Properties.Resources.LTriAngle.GetImageSource((string)null);
            }
            #endregion

            #region 其他属性...

            disNameIf = senderInfo.SenderShowType == SenderShowType.HeadAndName;

            #endregion

            #region 判断是否需要显示头像和名字...

            if (disNameIf)
            {
                this.height = 50;
            }
            else
            {
                this.height = 26;
            }
            #endregion

            // The timer is wired here but not started until StartPlay. At 200 ms per tick, a full
            // cycle of the three frames takes 600 ms.
            timer1.Elapsed += new ElapsedEventHandler(Timer1_Tick);
            timer1.Interval = 200;
        }



        #region 方法...


        /// <summary>
        /// Builds a rounded bubble from overlapping filled shapes. innerRect is the rectangle
        /// shrunk by 3 on each side. Four 6-pixel bands straddle its edges and four radius-5
        /// circles sit near its corners, so the fill reaches back out to the original rectangle
        /// with rounded corners. For example, a rectangle at X 100 with width 55 gives innerRect X
        /// 103 with width 49, a left band spanning 100 to 106 and a right band spanning 149 to 155.
        /// </summary>
        private void DrawRectangle(DrawingContext e, Rect rectangle, float Radius)
        {
            Rect innerRect = new Rect(new Point(rectangle.X + 3, rectangle.Y + 3),
                new Size(rectangle.Width - 6, rectangle.Height - 6));

            #region 绘制气泡的尖角...

            // The pointer is placed relative to headPos, not the bubble, so Draw must set headPos
            // first. It sits 13 pixels left of the head for the user's own messages. For others it
            // sits 38 pixels right of the head, dropped 28 when the name row is shown and 10
            // otherwise.
            Size triSize = new Size(triAngelBP.Width, triAngelBP.Height);
            if (isMe)
            {
                e.DrawImage(triAngelBP, new Rect(new Point(headPos.X - 13, headPos.Y + 10), triSize));
            }
            else
            {
                if (disNameIf)
                {
                    e.DrawImage(triAngelBP, new Rect(new Point(headPos.X + 38, headPos.Y + 28), triSize));
                }
                else
                {
                    e.DrawImage(triAngelBP, new Rect(new Point(headPos.X + 38, headPos.Y + 10), triSize));
                }
            }
            #endregion

            #region  消息气泡边框绘制...

            // Fills the inner body first, and the bands and corner circles that follow use the
            // same brush so the pieces merge into one shape.
            e.DrawRectangle(AllBackColorBrush, pen, innerRect);

            #region 绘制上边框...

            e.DrawRectangle(AllBackColorBrush, pen, new Rect(new Point(innerRect.X, innerRect.Y - 3), new Size(innerRect.Width, 6)));

            #endregion

            #region 绘制下边框...

            e.DrawRectangle(AllBackColorBrush, pen, new Rect(new Point(innerRect.X, innerRect.Y + innerRect.Height - 3),
                new Size(innerRect.Width, 6)));

            #endregion

            #region 绘制左边框...

            e.DrawRectangle(AllBackColorBrush, pen, new Rect(new Point(innerRect.X - 3, innerRect.Y), new Size(6, innerRect.Height)));

            #endregion

            #region 绘制右边框...

            e.DrawRectangle(AllBackColorBrush, pen, new Rect(new Point(innerRect.X + innerRect.Width - 3, innerRect.Y),
                new Size(6, innerRect.Height)));
            #endregion

            #region 绘制左上角圆角...

            e.DrawEllipse(AllBackColorBrush, pen, new Point(innerRect.X + 2, innerRect.Y + 2), 5, 5);

            #endregion

            #region 绘制右上角圆角...

            e.DrawEllipse(AllBackColorBrush, pen, new Point(innerRect.X + innerRect.Width - 2, innerRect.Y + 2), 5, 5);

            #endregion

            #region 绘制右下角圆角...

            e.DrawEllipse(AllBackColorBrush, pen, new Point(innerRect.X + innerRect.Width - 2, innerRect.Y + innerRect.Height - 2), 5, 5);

            #endregion

            #region 绘制左下角圆角...

            e.DrawEllipse(AllBackColorBrush, pen, new Point(innerRect.X + 2, innerRect.Y + innerRect.Height - 2), 5, 5);

            #endregion

            #endregion
        }

        void Timer1_Tick(object sender, EventArgs e)
        {
            imageIndex++;
            // The modulo wraps the counter, so the ticks show frames 1, 2, 0, 1 and so on. For
            // example, imageIndex 4 gives 4 % 3 = 1, the second frame.
            ImageSource bitmap = isMe ? rightVoiceBitmaps[imageIndex % rightVoiceBitmaps.Count] : leftVoiceBitmaps[imageIndex % leftVoiceBitmaps.Count];
            ChangeImage(bitmap);
        }


        public void Draw(DrawingContext g)
        {
            string timeSpam = burningTime.ToString();

            // Widens the bubble by 8 pixels for each digit beyond two, but only above 100 seconds.
            // 125 s gives (3 - 2) * 8 = 8, exactly 100 s gives 0, and 1000 s gives 16.
            int textOffset = 0;
            if (burningTime > 100)
            {
                textOffset = (timeSpam.Length - 2) * 8;
            }

            #region 画消息外框...

            #region 消息头像和姓名
            // Own messages are anchored to the parent's right edge, and the bubble grows leftward
            // with textOffset. With width 600 and textOffset 0, the head sits at X 544, msgBoxPos
            // at 484, the icon at 508, and backRect spans X 478 to 533.
            if (isMe)
            {
                Size size = (parent as IChatControl).ActualSize;
                headPos = new Point(size.Width - 56, offsetY);
                msgBoxPos = new Point(size.Width - 116 - textOffset, offsetY + 7);
                secondPos = new Point(msgBoxPos.X, msgBoxPos.Y);
                imgPos = new Point(msgBoxPos.X + 24 + textOffset, msgBoxPos.Y - 1);
                backRect = new Rect(msgBoxPos.X - 6, msgBoxPos.Y - 7, 55 + textOffset, 31);
            }
            else
            {
                // Other people's messages are anchored at the left, with the head at X 18 and the
                // bubble at X 60. When the name is shown, the name sits at the bubble's X and the
                // bubble moves 24 pixels lower.
                if (disNameIf)
                {
                    headPos = new Point(18, offsetY);
                    namePos = new Point(60, offsetY);
                    msgBoxPos = new Point(60, offsetY + 24);
                }
                else
                {
                    headPos = new Point(18, offsetY);
                    msgBoxPos = new Point(60, offsetY + 5);
                }
                // For others, the icon comes first and the seconds follow 34 pixels in. For own
                // messages, the seconds start the bubble and the icon follows.
                secondPos = new Point(msgBoxPos.X + 34, msgBoxPos.Y + 3);
                imgPos = new Point(msgBoxPos.X + 10, msgBoxPos.Y + 3);
                backRect = new Rect(msgBoxPos.X + 2, msgBoxPos.Y - 4, 55 + textOffset, 31);
            }
            #endregion

            // The bubble is painted before the icon and the text so that they appear on top of it.
            DrawRectangle(g, backRect, radius);
            #endregion

            #region 画消息框内中的图片和播放秒数
            g.DrawImage(recordImage, new Rect(new Point(imgPos.X, imgPos.Y), new Size(18, 18)));

            ExpandMethod.DrawString(g, timeSpam + "''", 12, CommonHelper.BlackBrush, secondPos);
            #endregion

            //是否在这里绘制发声人？
            //主要适应于群聊消息框
            if (disNameIf && !isMe)
            {
                // The name is looked up from speakerID at every paint rather than taken from the
                // stored sendName.
                ExpandMethod.DrawString(g, UserDisplayNameManager.GetDisplayNameSource(speakerID), 12, new SolidColorBrush(Colors.Gray), namePos);
            }

            //画发声人头像
            g.DrawImage(HeadImageSourceManager.GetUserHeadImageSource(speakerID), new Rect(headPos, new Size(32, 32)));

            // Stores the bubble rectangle from this paint, and AllSize is then widened to cover
            // the head as well.
            this.voiceRectangle = this.backRect;
            if (isMe)
            {
                // Extends the area 50 pixels to the right over the head. In the example above, 478
                // to 583 covers the head at 544 to 576.
                AllSize = new Rect(backRect.X, backRect.Y, backRect.Width + 50, backRect.Height);
            }
            else
            {
                // Extends the area 50 pixels left over the head, and when the name row is shown it
                // is also raised and enlarged by 18 to include the name.
                double areaHeight = backRect.Height;
                double areaTop = backRect.Y;
                if (disNameIf)
                {
                    areaHeight += 18;
                    areaTop -= 18;
                }
                AllSize = new Rect(backRect.X - 50, areaTop, backRect.Width + 50, areaHeight);
            }
        }


        #endregion
        public bool IsPlaying
        {
            get
            {
                return this.isPlaying;
            }
        }

        public void OnMouseDown(Point p)
        {
            if (isleftDown)
            {
                // headPos comes from the last Draw, so clicks before the first paint test against
                // the default point.
                Rect headRectangle = new Rect(headPos.X, headPos.Y, 32, 32);
                if (headRectangle.Contains(p))
                {
                    // Opens the sender's chat only when both main-window checks pass, and
                    // otherwise the click does nothing.
                    if (App.MainWindow.friendListBox.PubVersionChatDeal(speakerID) && App.MainWindow.IsJump4ClickHeadImg)
                    {
                        ZaltaVex user = App.ResourceCenter.ClientGlobalCache.GetUser(speakerID);

                        FormRoomManager.JumpChatRoom(user);
                    }
                }
            }
            else
            {
                // This box registers itself as the menu handler before showing the menu. Recall is
                // offered only for the user's own messages, while copy, forward, quote and save-as
                // are hidden for voice messages.
                MivaViaContextMenu.SetHandler(this);
                MivaViaContextMenu.SetRecallItemVisiable(isMe);
                MivaViaContextMenu.SetCopyItemVisiable(false);
                MivaViaContextMenu.SetForWardItemVisiable(false);
                MivaViaContextMenu.SetQuoteItemVisiable(false);
                MivaViaContextMenu.SetSaveCopyAsItemVisiable(false);

                MivaViaContextMenu.Show();
            }
        }


        /// <summary>
        /// 初始状态下，播放动画
        /// </summary>
        public void StartPlay()
        {
            // The first frame change comes one interval, 200 ms, after starting.
            timer1.Start();
            this.isPlaying = true;
        }

        /// <summary>
        /// 初始状态下，停止播放动画
        /// </summary>
        public void StopPlay()
        {
            timer1.Stop();
            this.isPlaying = false;
            // Resetting the counter and showing frame 0 returns the icon to its idle look, and
            // ChangeImage triggers the repaint.
            this.imageIndex = 0;
            if (isMe)
            {
                ChangeImage(rightVoiceBitmaps[0]);
            }
            else
            {
                ChangeImage(leftVoiceBitmaps[0]);
            }
        }

        public void onSaveCopyAs()
        {
        }

        public void OnMouseleave()
        {
            this.parent.Cursor = ChatBoxCursors.Arrow;
        }

        public void OnMouseMove(Point e)
        {
            Point p = e;
            // Tests against AllSize from the most recent Draw, so hover follows the last painted
            // layout.
            if (this.AllSize.Contains(p))
            {
                this.parent.Cursor = ChatBoxCursors.Hand;
            }
            else
            {
                this.parent.Cursor = ChatBoxCursors.Arrow;
            }
        }

        public void ChangeImage(ImageSource bitmap)
        {
            this.recordImage = bitmap;
            // Only stores the frame. The parent's repaint calls Draw, which paints recordImage.
            this.parent.Invalidate();
        }

        /// <summary>
        /// 设置偏移
        /// </summary>
        /// <param name="offsetY"></param>
        public void SetOffsetY(int offsetY)
        {
            // Takes effect at the next Draw, because Draw recalculates all positions from offsetY.
            this.offsetY = offsetY;
        }

        #region IMivaViaContextMenuHandler 成员

        public void OnCopy()
        {
        }

        public void OnQuote()
        {
        }

        public void OnForwarding()
        {
        }

        public void OnDeleteMsg()
        {
            // Opens a modal delete dialog for this chat and message id, and blocks until it
            // closes.
            DeleteMsgWindow deleteMsg = new DeleteMsgWindow(this.chatterID, this.msgID, false);
            deleteMsg.ShowDialog();
        }

        public void OnRecall()
        {
            DateTime now = DateTime.Now;
            TimeSpan ts = now.Subtract(this.sendTime);
            // Compares local now with the send time. A message sent 150 seconds ago gives
            // TotalMinutes 2.5, which is at least 2, so the tooltip saying only messages from the
            // last two minutes can be recalled is shown.
            if (ts.TotalMinutes >= 2)
            {
                CommonHelper.ShowToolTip("只能撤回两分钟内的消息！");
            }
        }

        #endregion

        public void InitChatPanel()
        {
            // Resolves the panel once, from the parent ChatContentBox's own parent field, and
            // later calls keep the cached value.
            if (chatpanel == null)
            {
                ChatContentBox panelHandler = parent as ChatContentBox;
                chatpanel = (ChatPanel)panelHandler.parent;
            }
        }

        public void OnLostFocus()
        {
        }
    }
}
