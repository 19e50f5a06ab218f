/*
 * Draws one chat record for an audio or video call in a chat panel and handles mouse input on it:
 * a rounded bubble holding a call icon and the call's duration text, the sender's head image, and,
 * for a friend's record, the name when that is enabled. The constructor loads the stored record
 * for the message ID to get the duration text and media type, then picks the arrow image, the call
 * icon and the fixed row height. Draw must run before the mouse handlers, because it lays out
 * headPos, backRect and AllSize from the current offsetY and the parent's width, and the hit tests
 * read those values. A click on the head can jump to that user's chat room. A click elsewhere
 * starts a new audio or video call through the owning FriendChatBox. The other mouse path shows
 * the shared context menu with the recall, copy, forward, quote and save-as items hidden.
 */
using OMCS.Passive;
using System;
using System.Linq;
using System.Windows.Media;
using System.ComponentModel;
using System.Windows;
using OMCS.WPF;
using GaltaVex.Controls;
using GaltaVex.Properties;
using GaltaVex.Views;
using TalkBase;
using GaltaVex.Controls.Disk;

namespace EvteMex.Controls
{
    /// <summary>
    /// 单条聊天记录数据结构
    /// </summary>
    partial class MivaViaCommunicate : IMivaViaControl, IMivaViaContextMenuHandler
    {
        #region 固定值声明区
        /// <summary>
        /// 聊天记录的背景色，按发送者是否为自己区分
        /// </summary>
        internal System.Windows.Media.SolidColorBrush AllBackColorBrush
        {
            // Both brushes are stored as object and cast back here; they are created once in the
            // static constructor and shared by every record.
            get
            {
                if (isMe)
                {
                    return (SolidColorBrush)NormalMyBackColorBrush;
                }
                else
                {
                    return (SolidColorBrush)NormalOtherBackColorBrush;
                }
            }

        }

        /// <summary>
        /// 发送者为自己的聊天记录的背景色
        /// </summary>
        static object NormalMyBackColorBrush;

        /// <summary>
        /// 发送者为朋友的聊天记录的背景色
        /// </summary>
        static object NormalOtherBackColorBrush;

        /// <summary>
        /// 头像部分的大小
        /// </summary>
        static System.Windows.Size HeadSize;
        #endregion

        #region 公共属性
        /// <summary>
        /// 聊天气泡的三角形箭头
        /// </summary>
        public object triAngelBP;
        /// <summary>
        /// 聊天记录的媒体类型（文本，图片，文件，语音，视频）
        /// </summary>
        private int mediaType;
        /// <summary>
        /// 左键按下状态
        /// </summary>
        public bool isleftDown;

        public string chatterID { get; set; }
        #endregion

        #region 私有变量区
        object pen;
        /// <summary>
        /// 所在聊天界面的Panel类似
        /// </summary>
        private IChatControl parent { get; set; }
        /// <summary>
        /// 纵坐标可能产生的偏移（用于生成彼此间高度的间隔）
        /// </summary>
        int offsetY { get; set; }

        /// <summary>
        /// 联系人界面中的Panel类型
        /// </summary>
        object chatpanel;

        /// <summary>
        /// 图片索引
        /// </summary>
        private int imageIndex;

        /// <summary>
        /// 判断是否是我发送的聊天记录，用于识别属于我的聊天记录与朋友的聊天记录
        /// </summary>
        bool isMe { get; set; }
        /// <summary>
        /// 发送放的名称
        /// </summary>
        string sendName { get; set; }
        /// <summary>
        /// 阅后即焚的时间
        /// </summary>
        int burningTime { get; set; }

        /// <summary>
        /// Fixed in the constructor (50 with a name line, 26 without); the Height property returns
        /// it unchanged and Draw never updates it.
        /// </summary>
        int height;
        /// <summary>
        /// 主窗口中，是否显示聊天记录的发送者昵称
        /// </summary>
        bool disNameIf;

        /// <summary>
        /// 记录名称的绘制坐标
        /// </summary>
        System.Windows.Point namePos { get; set; }
        /// <summary>
        /// 记录头像的绘制坐标
        /// </summary>
        System.Windows.Point headPos { get; set; }

        /// <summary>
        /// Set by Draw: the text origin for the duration string, placed just right of the icon for
        /// a friend's record or left of it for one of mine.
        /// </summary>
        System.Windows.Point callDurationPos { get; set; }//聊天记录音频通话时长的文本坐标

        /// <summary>
        /// 记录媒体类型的坐标
        /// </summary>
        System.Windows.Point imgPos { get; set; }
        /// <summary>
        /// 聊天记录绘制会使用的矩形背景，用于设置绘制坐标记录背景色
        /// </summary>
        System.Windows.Rect backRect { get; set; }
        /// <summary>
        /// 记录主要内容的信息的矩形起始坐标
        /// </summary>
        System.Windows.Point msgBoxPos { get; set; }
        /// <summary>
        /// 完整消息ID
        /// </summary>
        object msgID;

        /// <summary>
        /// 头像图片
        /// </summary>
        object headImage;
        /// <summary>
        /// 消息类型的图片
        /// </summary>
        object mediaTypeImg;

        /// <summary>
        /// 文本背景色的半径
        /// </summary>
        float radius;
        /// <summary>
        /// 发送时间
        /// </summary>
        DateTime sendTime;

        /// <summary>
        /// 发送者ID
        /// </summary>
        object speakerID;
        /// <summary>
        /// msgID holds senderInfo.MsgID after construction, so this cast yields the string the
        /// record was looked up by.
        /// </summary>
        public string MsgID { get { return (string)msgID; } }

        #endregion

        #region 构造函数
        /// <summary>
        /// 初始化聊天记录
        /// </summary>
        /// <param name="_offsetY"></param>
        /// <param name="_parent"></param>
        /// <param name="senderInfo"></param>
        public MivaViaCommunicate(ref int _offsetY, IChatControl _parent, ChatInfo senderInfo)
        {
            pen = new System.Windows.Media.Pen();
            // Starting true makes OnMouseDown take the click branch (head jump or redial); the
            // context menu is shown only after a caller clears this public flag.
            isleftDown = true;
            msgID = string.Empty;
            radius = 0.5f;
            imageIndex = 0;
            // Registers this record with the shared context menu; OnMouseDown registers again
            // before showing it, so the menu acts on whichever record was clicked last.
            MivaViaContextMenu.SetHandler(this);
            msgID = senderInfo.MsgID;
            // The stored record, not senderInfo, supplies the content string and the media type,
            // so it is looked up by the message ID read just above.
            ChatMessageRecord intoChatRecord
                = (ChatMessageRecord)GaltaVex.App.ResourceCenter.LocalChatRecordPersister.GetChatMessageRecord4GUID((string)msgID);
            sendTime = senderInfo.OccurTime;
            // For a call record the content string is the duration text that Draw measures and
            // prints inside the bubble.
            callDuration = intoChatRecord.ContentString;
            mediaType = intoChatRecord.ChatMessageType;
            parent = _parent;
            isMe = senderInfo.IsMe;
            headImage = senderInfo.HeadImg;
            sendName = (string)senderInfo.DisplayName;
            offsetY = _offsetY;
            // Must come after parent is set, since InitChatPanel reads parent to find the owning
            // ChatPanel used by OnMouseDown and OnDeleteMsg.
            InitChatPanel();
            speakerID = senderInfo.UserID;
            // Mine gets the right-pointing arrow because my bubbles sit on the right next to the
            // head; a friend's gets the left one.
            if (senderInfo.IsMe)
            {
                triAngelBP = CommonHelper.ChangeBitmapToImageSource(Resources.RTriAngle);
            }
            else
            {
                triAngelBP = CommonHelper.ChangeBitmapToImageSource(Resources.LTriAngle);
            }
            // Media type 5 is the only value treated as an audio call here and in OnMouseDown;
            // every other type gets the video icon and redials as video.
            if (mediaType == 5)
            {
                mediaTypeImg = CommonHelper.ChangeBitmapToImageSource(Resources.audioCall);
            }
            else
            {
                mediaTypeImg = CommonHelper.ChangeBitmapToImageSource(Resources.videoCall);
            }
            // A friend's name is drawn above the bubble only in HeadAndName mode, which needs an
            // extra 24 pixels, hence 50 instead of 26.
            disNameIf = senderInfo.SenderShowType == SenderShowType.HeadAndName;
            if (disNameIf)
            {
                this.height = 50;
            }
            else
            {
                this.height = 26;
            }
        }



        #endregion

        #region 绘制记录

        /// <summary>
        /// 聊天记录的图形绘制函数
        /// </summary>
        /// <param name="g"></param>
        public void Draw(DrawingContext g)
        {
            // The bubble width grows with the duration text: backRect is always labelWidth + 55
            // wide and 31 high.
            double labelWidth = Compute.GetStringSize(callDuration, CommonHelper.FontA).Width;

            #region 计算各部分坐标
            if (isMe)
            {//是我的消息记录
                // My records are right-aligned against the parent's current width, so Draw must
                // run again after a resize. Example: width 400, labelWidth 40 gives headPos X 344,
                // msgBoxPos X 244, duration text at 254, icon at 304, backRect X 238 and width 95.
                headPos = new System.Windows.Point(parent.ActualSize.Width - 56, offsetY);
                msgBoxPos = new System.Windows.Point(parent.ActualSize.Width - labelWidth - 116, offsetY + 5);
                callDurationPos = new System.Windows.Point(msgBoxPos.X + 10, msgBoxPos.Y);
                imgPos = new System.Windows.Point(msgBoxPos.X + labelWidth + 20, msgBoxPos.Y);
                // The rect starts 6 left of and 7 above msgBoxPos, so the text and icon sit inside
                // its rounded padding.
                backRect = new Rect(msgBoxPos.X - 6, msgBoxPos.Y - 7, labelWidth + 55, 31);
            }
            else
            {//是朋友的消息
                headPos = new System.Windows.Point(18, offsetY);
                // With the name shown, the name takes the row at offsetY and the bubble drops to
                // offsetY + 24; without it the bubble sits at offsetY + 5, level with the head.
                if (disNameIf)
                {
                    namePos = new System.Windows.Point(60, offsetY);
                    msgBoxPos = new System.Windows.Point(60, offsetY + 24);
                }
                else
                {
                    msgBoxPos = new System.Windows.Point(60, offsetY + 5);
                }
                // In a friend's bubble the icon comes first (X + 10) and the text follows at X +
                // 34, the reverse of my layout, where the icon follows the text.
                callDurationPos = new System.Windows.Point(msgBoxPos.X + 34, msgBoxPos.Y + 3);
                imgPos = new System.Windows.Point(msgBoxPos.X + 10, msgBoxPos.Y + 3);//绘制记录消息内容的图片
                backRect = new Rect(msgBoxPos.X + 2, msgBoxPos.Y - 4, labelWidth + 55, 31);
            }
            #endregion

            // The background is drawn first so that the icon and text painted next stay on top of
            // it.
            DrawRectangle(g, backRect, radius);

            #region 绘制信息
            g.DrawImage(mediaTypeImg as System.Windows.Media.ImageSource, new System.Windows.Rect(imgPos, new System.Windows.Size(18, 18)));
            g.DrawString((string)callDuration, 12, (Brush)CommonHelper.BlackBrush, callDurationPos);
            #endregion

            #region 绘制昵称
            // Names are only drawn for friends; my own records never show one, even in HeadAndName
            // mode.
            if (disNameIf && !isMe)
            {
                g.DrawString((string)GaltaVex.UserDisplayNameManager.GetDisplayNameSource(speakerID), 12, new SolidColorBrush(Colors.Gray), namePos);
            }
            #endregion

            #region 绘制头像
            g.DrawImage(GaltaVex.HeadImageSourceManager.GetUserHeadImageSource(speakerID) as System.Windows.Media.ImageSource, new System.Windows.Rect(headPos, new System.Windows.Size(32, 32)));
            #endregion

            #region 记录范围
            // AllSize is the hover and hit area read by OnMouseMove. For mine it extends 50 to the
            // right of the bubble to cover the head.
            if (isMe)
            {
                AllSize = new Rect(backRect.X, backRect.Y, backRect.Width + 50, backRect.Height);
            }
            else
            {
                // For a friend it extends 50 to the left over the head, and up 18 when the name is
                // shown. Example: offsetY 100 gives backRect Y 120, so AllSize spans Y 102 to 151.
                double allHeight = backRect.Height;
                double allTop = backRect.Y;
                if (disNameIf)
                {
                    allHeight += 18;
                    allTop -= 18;
                }
                AllSize = new Rect(backRect.X - 50, allTop, backRect.Width + 50, allHeight);
            }
            #endregion
        }

        /// <summary>
        /// 绘制聊天背景框
        /// </summary>
        /// <param name="e"></param>
        /// <param name="rectangle"></param>
        /// <param name="f"></param>
        void DrawRectangle(System.Windows.Media.DrawingContext e, System.Windows.Rect rectangle, float f)
        {
            // The body is inset 3 on every side. Edge strips and corner circles then grow it back
            // to the full rect, giving rounded corners. Example: a 95 × 31 rect gives an 89 × 25
            // body.
            Rect allSize = new Rect(new Point(rectangle.X + 3, rectangle.Y + 3), new Size(rectangle.Width - 6, rectangle.Height - 6));//主体绘制大小
            // The arrow is drawn at its image's own pixel size; only its position depends on the
            // layout.
            Size triAngelSize = new Size((triAngelBP as ImageSource).Width, (triAngelBP as ImageSource).Height);

            // The arrow is placed relative to headPos rather than the bubble: beside the head for
            // mine and for a friend without a name, lower when the friend's name pushes the bubble
            // down.
            if (!isMe)
            {
                if (disNameIf)
                {
                    e.DrawImage(triAngelBP as ImageSource, new Rect(new Point(headPos.X + 18, headPos.Y + 28), triAngelSize));
                }
                else
                {
                    e.DrawImage(triAngelBP as ImageSource, new Rect(new Point(headPos.X + 38, headPos.Y + 10), triAngelSize));
                }
            }
            else
            {
                e.DrawImage(triAngelBP as ImageSource, new Rect(new Point(headPos.X - 13, headPos.Y + 10), triAngelSize));
            }

            // Every piece uses the same brush and the same default Pen, so overlapping parts merge
            // into one shape.
            e.DrawRectangle(AllBackColorBrush, pen as Pen, allSize);
            // These four 6-wide strips straddle each body edge by 3, reaching the outer rect on
            // straight sections while leaving the corners open.
            e.DrawRectangle(AllBackColorBrush, pen as Pen, new Rect(new Point(allSize.X, allSize.Y - 3), new Size(allSize.Width, 6)));
            e.DrawRectangle(AllBackColorBrush, pen as Pen, new Rect(new Point(allSize.X, allSize.Y + allSize.Height - 3), new Size(allSize.Width, 6)));
            e.DrawRectangle(AllBackColorBrush, pen as Pen, new Rect(new Point(allSize.X - 3, allSize.Y), new Size(6, allSize.Height)));
            e.DrawRectangle(AllBackColorBrush, pen as Pen, new Rect(new Point(allSize.X + allSize.Width - 3, allSize.Y), new Size(6, allSize.Height)));
            // Radius-5 circles centred 2 inside each body corner fill the gaps left by the strips,
            // forming the rounded corners.
            e.DrawEllipse(AllBackColorBrush, pen as Pen, new Point(allSize.X + 2, allSize.Y + 2), 5, 5);
            e.DrawEllipse(AllBackColorBrush, pen as Pen, new Point(allSize.X + allSize.Width - 2, allSize.Y + 2), 5, 5);
            e.DrawEllipse(AllBackColorBrush, pen as Pen, new Point(allSize.X + allSize.Width - 2, allSize.Y + allSize.Height - 2), 5, 5);
            e.DrawEllipse(AllBackColorBrush, pen as Pen, new Point(allSize.X + 2, allSize.Y + allSize.Height - 2), 5, 5);
        }

        #endregion

        #region canvas的鼠标事件
        /// <summary>
        /// 对应Canvas在该线程中的鼠标按下事件
        /// </summary>
        /// <param name="p"></param>
        public void OnMouseDown(Point p)
        {
            // The point is tested against the head square only; any point outside the head in this
            // branch goes on to start a call.
            if (isleftDown)
            {
                // Uses the 32 × 32 head square at headPos set by the last Draw, matching the size
                // the head image is drawn at.
                Rect rect = new Rect(headPos.X, headPos.Y, 32, 32);
                if (rect.Contains(p))
                {//点击头像
                    // Jumping needs both the friend list's check for this speaker and the main
                    // window's jump-on-head-click setting; otherwise the head click does nothing.
                    bool isJump = GaltaVex.App.MainWindow.friendListBox.PubVersionChatDeal((string)speakerID) && GaltaVex.App.MainWindow.IsJump4ClickHeadImg;
                    if (isJump)
                    {
                        ZaltaVex user = GaltaVex.App.ResourceCenter.ClientGlobalCache.GetUser((string)speakerID);
                        GaltaVex.FormRoomManager.JumpChatRoom(user);
                    }
                    return;
                }

                // The click only redials when the owning chat room is a FriendChatBox; in any
                // other room nothing happens.
                FriendChatBox friendChatBox = (this.chatpanel as ChatPanel).ChatRoom as FriendChatBox;
                if (friendChatBox != null)
                {
                    // Passes nulls as sender and arguments because the button handlers are called
                    // directly, as if the call buttons had been pressed.
                    if (mediaType == 5)
                    {
                        friendChatBox.AudioBtn_Click(null, null);
                    }
                    else
                    {
                        friendChatBox.VideoBtn_Click(null, null);
                    }
                }
                return;
            }

            // Hides the items that have no effect for a call record, then shows the menu bound to
            // this record, so delete is the working action left.
            MivaViaContextMenu.SetHandler(this);
            MivaViaContextMenu.SetRecallItemVisiable(false);
            MivaViaContextMenu.SetCopyItemVisiable(false);
            MivaViaContextMenu.SetForWardItemVisiable(false);
            MivaViaContextMenu.SetQuoteItemVisiable(false);
            MivaViaContextMenu.SetSaveCopyAsItemVisiable(false);
            MivaViaContextMenu.Show();
        }

        /// <summary>
        /// 另存为
        /// </summary>
        public void onSaveCopyAs()
        {

        }

        /// <summary>
        /// 对应Canvas在该线程中的鼠标移除事件
        /// </summary>
        public void OnMouseleave()
        {
            (parent as IChatControl).Cursor = ChatBoxCursors.Arrow;
        }


        /// <summary>
        /// 对应Canvas在该线程中的鼠标移动事件
        /// </summary>
        /// <param name="p"></param>
        public void OnMouseMove(Point p)
        {
            // AllSize is empty until the first Draw, so no point matches and the cursor stays an
            // arrow.
            var rect = AllSize;
            if (rect.Contains(p))
            {
                (parent as IChatControl).Cursor = ChatBoxCursors.Hand;
            }
            else
            {
                (parent as IChatControl).Cursor = ChatBoxCursors.Arrow;
            }
        }

        #endregion

        #region 属性


        /// <summary>
        /// 聊天记录的高度
        /// </summary>
        public int Height
        {
            // Depends only on whether the name is shown, never on the drawn content, so callers
            // can stack records before drawing them.
            get { return height; }
        }

        /// <summary>
        /// 聊天记录的范围
        /// </summary>
        public System.Windows.Rect AllSize { get; set; }

      
        #endregion
        #region 右键菜单相关
        /// <summary>
        /// 设置在Chatpanel中的偏移量
        /// </summary>
        /// <param name="offsetY"></param>
        public void SetOffsetY(int offsetY)
        {
            // Draw reads offsetY for every position, so a new offset takes effect at the next
            // Draw, not straight away.
            this.offsetY = offsetY;
        }

        /// <summary>
        /// 复制
        /// </summary>
        public void OnCopy()
        {

        }

        /// <summary>
        /// 引用
        /// </summary>
        public void OnQuote()
        {

        }

        /// <summary>
        /// 转发
        /// </summary>
        public void OnForwarding()
        {

        }

        /// <summary>
        /// 删除当前消息的响应
        /// </summary>
        public void OnDeleteMsg()
        {
            // The owning chat unit's ID and this record's message ID identify what to delete; the
            // dialog is modal, so this call blocks until it closes.
            DeleteMsgWindow deleteMsgWindow = new DeleteMsgWindow((this.chatpanel as ChatPanel).ChatUnit.ID, (string)msgID, false);
            deleteMsgWindow.ShowDialog();

        }
        /// <summary>
        /// 撤回消息
        /// </summary>
        public void OnRecall()
        {

        }

        /// <summary>
        /// 完整消息ID
        /// </summary>
        public string AudioMessageID { get { return (string)audioMessageID; } }

        object callDuration;
        object audioMessageID;

        #endregion

        /// <summary>
        /// 初始化所在的聊天面板
        /// </summary>
        public void InitChatPanel()
        {
            // Assumes the parent is a ChatContentBox whose own parent is the ChatPanel; the panel
            // is looked up once and then cached.
            ChatContentBox currentRoom = parent as ChatContentBox;
            if (chatpanel == null)
            {
                chatpanel = currentRoom.parent as ChatPanel;
            }
        }

        /// <summary>
        /// 各种lost focus操作
        /// </summary>
        public void OnLostFocus()
        {
            
        }

        /// <summary>
        /// Runs once per type, so all records share these brushes, the font and the sizes.
        /// </summary>
        static MivaViaCommunicate()
        {
            NormalOtherBackColorBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);
            // My bubbles get this fixed RGB colour, while friends' bubbles are white.
            NormalMyBackColorBrush = new System.Windows.Media.SolidColorBrush(Color.FromRgb(42,156,255));
            // A System.Drawing font at size 12 built from the shared default family; the Draw
            // method here prints text at size 12 without using it.
            TextFont = new System.Drawing.Font((System.Drawing.FontFamily)CommonHelper.DefaultFont, 12);
            HeadSize = new Size(32, 32);
            ImageSize = new Size(22, 22);
        }

        public static System.Windows.Size ImageSize;
        public static object TextFont;
    }
}
