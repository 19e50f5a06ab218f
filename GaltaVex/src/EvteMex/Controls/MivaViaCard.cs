/*
 * Shows a chat message that carries a shared person card. The constructor takes the card model,
 * the sender's info and the host chat control. Draw places and paints a head image, an optional
 * sender name, and a bordered box holding the card picture, nickname and card ID, and it refreshes
 * the AllSize hit area. The host sets offsetY before Draw and forwards mouse events: moves and
 * leaves swap the box brushes between hover and normal shades, and presses either open a chat or
 * user window or show the shared context menu, whose actions call back into this card. Hit tests
 * rely on headPos and AllSize, so Draw must run first.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using System.Windows;
using GaltaVex.Views;
using GaltaVex.Controls;
using GaltaVex;
using GaltaVex.Controls.Disk;

namespace EvteMex.Controls
{
    internal class MivaViaCard : IMivaViaControl, IMivaViaContextMenuHandler
    {
        /// <summary>
        /// Filled once by InitChatPanel from the parent's own parent, and cast back to ChatPanel by
        /// OnRecall.
        /// </summary>
        private object chatPanel;
        /// <summary>
        /// Drawing resources shared by every card; the static constructor sets the two fonts, the
        /// picture size and the two text brushes.
        /// </summary>
        public static object NickNameFont;
        public static object CardIDFont;
        public static Size CardImageSize;
        public static object CardIdBrsh;
        public static object CardToolTipBrsh;
        public static object DrawPen;

        private object msgID;
        /// <summary>
        /// Fixed at construction: 126 when a name line is shown, 102 otherwise, so the name line
        /// adds 24.
        /// </summary>
        private int height;
        private object outWardBs;
        /// <summary>
        /// Fills of the box layers: the outer border, the inner face, the one-pixel divider and the
        /// bottom strip. The mouse handlers replace them.
        /// </summary>
        private object insideBs;
        private object cutBs;
        private object bottomBs;
        /// <summary>
        /// Draw clears this for the user's own messages, so a card sent by the user never shows a
        /// name line, whatever the sender info said.
        /// </summary>
        public bool disNameIf;
        public object sendName;
        public Point namePos;
        /// <summary>
        /// Used only by OnRecall to measure the message's age.
        /// </summary>
        private DateTime sendtime;

        public System.Windows.Media.ImageSource headImage { [MethodImpl(MethodImplOptions.NoInlining)] get; }

        public System.Windows.Media.ImageSource cardImage { [MethodImpl(MethodImplOptions.NoInlining)] get; }

        public string nickName { [MethodImpl(MethodImplOptions.NoInlining)] get; }

        public string userID { [MethodImpl(MethodImplOptions.NoInlining)] get; }

        public string cardID { [MethodImpl(MethodImplOptions.NoInlining)] get; }

        public bool isMe { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        /// <summary>
        /// The caller sets this before OnMouseDown. True selects the click actions; false opens the
        /// context menu.
        /// </summary>
        public bool isleftDown { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        public IChatControl parent { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        /// <summary>
        /// Top of this item in the parent's coordinates; every position in Draw is offset from it.
        /// </summary>
        public int offsetY { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        public Point headPos { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        public Point msgBoxPos { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        public string MsgID => (string)msgID;

        public int Height
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return height;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetOffsetY(int offsetY)
        {
            this.offsetY = offsetY;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public MivaViaCard(PersonCardModel card, IChatControl parent, ChatInfo senderInfo)
        {
            this.headImage = (ImageSource)senderInfo.HeadImg;
            this.cardImage = (ImageSource)card.CardImage;
            this.nickName = (string)card.NickName;
            this.userID = (string)card.UserID;
            this.cardID = (string)card.CardID;
            this.isMe = senderInfo.IsMe;
            this.sendtime = senderInfo.OccurTime;
            this.sendName = senderInfo.DisplayName;
            this.parent = parent;
            this.chatterID = (string)((ChatPanel)((ChatContentBox)parent).ChatPanel).ChatUnit.ID;
            this.InitChatPanel();
            this.msgID = senderInfo.MsgID;
            // Starting fills equal the normal shades that OnMouseleave restores.
            this.outWardBs = new SolidColorBrush(Color.FromRgb(237, 237, 237));
            this.insideBs = CommonHelper.WhiteBrush;
            this.cutBs = new SolidColorBrush(Color.FromRgb(247, 247, 247));
            this.bottomBs = CommonHelper.WhiteBrush;
            this.disNameIf = senderInfo.SenderShowType == SenderShowType.HeadAndName;
            if (this.disNameIf)
            {
                this.height = 126;
            }
            else
            {
                this.height = 102;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnForwarding()
        {
            ForwardWindow forwardWindow = new ForwardWindow(cardID, true);
            forwardWindow.ShowDialog();
        }

        /// <summary>
        /// No body; OnMouseDown hides the save-as menu item for cards.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void onSaveCopyAs()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnDeleteMsg()
        {
            DeleteMsgWindow deleteMsgWindow = new DeleteMsgWindow(this.chatterID, this.MsgID, false);
            deleteMsgWindow.ShowDialog();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnRecall()
        {
            // A message sent 90 seconds ago gives 1.5 minutes, so the recall goes ahead; at 120
            // seconds the total is 2.0, so a tooltip is shown and nothing is recalled.
            TimeSpan timeSpan = DateTime.Now.Subtract(this.sendtime);
            bool flag = timeSpan.TotalMinutes >= 2;
            if (flag)
            {
                CommonHelper.ShowToolTip("");
                return;
            }
            ((ChatPanel)this.chatPanel).ReCallMsg((string)this.msgID, string.Empty);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void InitChatPanel()
        {
            // Resolves the panel only once; later calls keep the first one.
            if (this.chatPanel == null)
            {
                ChatContentBox chatContentBox = this.parent as ChatContentBox;
                this.chatPanel = (ChatPanel)chatContentBox.parent;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Draw(DrawingContext g)
        {
            // The user's own messages align right from the parent's width. With a width of 800,
            // the head sits at x 744 and the box at x 512; the 222-wide box ends at 734, leaving
            // 10 pixels before the head.
            if (this.isMe)
            {
                this.disNameIf = false;
                this.headPos = new Point(parent.ActualSize.Width - 56.0, offsetY);
                this.msgBoxPos = new Point(parent.ActualSize.Width - 288.0, offsetY);
            }
            else if (this.disNameIf)
            {
                // The name goes 6 above offsetY, and the box drops 12 to make room under it.
                this.namePos = new Point(60.0, offsetY - 6);
                this.headPos = new Point(18.0, offsetY);
                this.msgBoxPos = new Point(60.0, offsetY + 12);
            }
            else
            {
                this.headPos = new Point(18.0, offsetY);
                this.msgBoxPos = new Point(60.0, offsetY);
            }

            if (this.disNameIf)
            {
                g.DrawString((string)this.sendName, 12.0, (Brush)MivaViaContentEmotionAndText.DisplayNameBrush, this.namePos);
            }
            g.DrawImage(this.headImage, new Rect(headPos, MivaViaContentEmotionAndText.HeadSize));
            // The layers stack as follows: an outer 222x102 rectangle, an inner face inset by 1, a
            // divider at y+78, and a bottom strip from y+79 that is 23 high.
            g.DrawRectangle((Brush)outWardBs, (Pen)DrawPen, new Rect(msgBoxPos.X, msgBoxPos.Y, 222.0, 102.0));
            g.DrawRectangle((Brush)insideBs, (Pen)DrawPen, new Rect(msgBoxPos.X + 1.0, msgBoxPos.Y + 1.0, 220.0, 100.0));
            g.DrawRectangle((Brush)cutBs, (Pen)DrawPen, new Rect(msgBoxPos.X + 1.0, msgBoxPos.Y + 78.0, 220.0, 1.0));
            g.DrawRectangle((Brush)bottomBs, (Pen)DrawPen, new Rect(msgBoxPos.X + 1.0, msgBoxPos.Y + 79.0, 220.0, 23.0));
            // The 52x52 picture sits 14 in from the box corner. The text starts at x+76, which is
            // 14 + 52 + 10.
            g.DrawImage(cardImage, new Rect(new Point(msgBoxPos.X + 14.0, msgBoxPos.Y + 14.0), CardImageSize));
            // The nickname and the card ID each pass through Compute.LimitText with their own font
            // and 100. The nickname uses the font's 14-point size, while the card ID is drawn at a
            // fixed 12.
            g.DrawString((string)Compute.LimitText(nickName, (System.Drawing.Font)NickNameFont, 100), ((System.Drawing.Font)NickNameFont).Size, (Brush)CommonHelper.BlackBrush, new Point(msgBoxPos.X + 76.0, msgBoxPos.Y + 20.0));
            g.DrawString((string)Compute.LimitText(this.cardID, (System.Drawing.Font)CardIDFont, 100), 12.0, (Brush)CardIdBrsh, new Point(msgBoxPos.X + 76.0, msgBoxPos.Y + 46.0));
            g.DrawString("", 12.0, (Brush)CardToolTipBrsh, new Point(msgBoxPos.X + 14.0, msgBoxPos.Y + 82.0));

            // Own cards get a hit area that starts at the box and is 272 wide. For other senders,
            // the area starts 50 left of the box, so a box at x 60 gives x 10, which covers the
            // head at 18. With a name, the area grows 18 upward: for offsetY 200, the box is at y
            // 212, and the area runs from y 194 with a height of 120.
            if (this.isMe)
            {
                this.AllSize = new Rect(msgBoxPos.X, msgBoxPos.Y, 272.0, 102.0);
                return;
            }
            double num = 102.0;
            double top = msgBoxPos.Y;
            if (this.disNameIf)
            {
                num += 18.0;
                top -= 18.0;
            }
            this.AllSize = new Rect(msgBoxPos.X - 50.0, top, 272.0, num);
        }

        /// <summary>
        /// Hit-test rectangle, rewritten by every Draw and read by OnMouseMove.
        /// </summary>
        public Rect AllSize { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        public string chatterID { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnMouseleave()
        {
            this.outWardBs = new SolidColorBrush(Color.FromRgb(237, 237, 237));
            this.insideBs = new SolidColorBrush(Color.FromRgb(255, 255, 255));
            this.cutBs = new SolidColorBrush(Color.FromRgb(247, 247, 247));
            this.bottomBs = new SolidColorBrush(Color.FromRgb(255, 255, 255));
            parent.Cursor = ChatBoxCursors.Arrow;
            parent.Invalidate();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnMouseMove(Point p)
        {
            Rect allSize = this.AllSize;
            bool flag = allSize.Contains(p);
            if (flag)
            {
                parent.Cursor = ChatBoxCursors.Hand;
            }
            else
            {
                parent.Cursor = ChatBoxCursors.Arrow;
            }
            // Hover shades are slightly darker than the normal ones, for example an inner face of
            // 246 instead of 255 and a bottom strip of 242 instead of 255.
            this.outWardBs = new SolidColorBrush(Color.FromRgb(231, 231, 231));
            this.insideBs = new SolidColorBrush(Color.FromRgb(246, 246, 246));
            this.cutBs = new SolidColorBrush(Color.FromRgb(231, 231, 231));
            this.bottomBs = new SolidColorBrush(Color.FromRgb(242, 242, 242));
            parent.Cursor = ChatBoxCursors.Hand;
            parent.Invalidate();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnMouseDown(Point p)
        {
            if (isleftDown)
            {
                // The head hit area is a 32x32 square at headPos.
                Rect rect = new Rect(this.headPos.X, this.headPos.Y, 32.0, 32.0);
                if (rect.Contains(p))
                {
                    // Jumps to a chat only when both PubVersionChatDeal(userID) and
                    // IsJump4ClickHeadImg are true. userID comes from the card, not from the
                    // sender.
                    bool ignore = !App.MainWindow.friendListBox.PubVersionChatDeal(userID) || !App.MainWindow.IsJump4ClickHeadImg;
                    if (!ignore)
                    {
                        ZaltaVex user = App.ResourceCenter.ClientGlobalCache.GetUser(userID);
                        FormRoomManager.JumpChatRoom(user);
                    }
                    return;
                }
                UserInfoWindow userInfoWindow;
                // User info windows are cached by card ID: an existing one is reused, and a new
                // one is registered so that later clicks find it.
                if (App.MainWindow.infoManager.Contains(cardID))
                {
                    userInfoWindow = App.MainWindow.infoManager.Get(cardID);
                }
                else
                {
                    userInfoWindow = new UserInfoWindow(cardID);
                    App.MainWindow.infoManager.Add(cardID, userInfoWindow);
                }
                App.MainWindow.ShowUserInfo(userInfoWindow);
                return;
            }
            // Registers this card as the menu's handler so that the menu's actions call back here.
            // Recall is offered only on the user's own messages, and copy, quote and save-as are
            // hidden.
            MivaViaContextMenu.SetHandler(this);
            MivaViaContextMenu.SetRecallItemVisiable(isMe);
            MivaViaContextMenu.SetCopyItemVisiable(false);
            MivaViaContextMenu.SetQuoteItemVisiable(false);
            MivaViaContextMenu.SetSaveCopyAsItemVisiable(false);
            MivaViaContextMenu.Show();
        }

        /// <summary>
        /// No body; the copy item is hidden for cards.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnCopy()
        {
        }

        /// <summary>
        /// No body; the quote item is hidden for cards.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnQuote()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnLostFocus()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static MivaViaCard()
        {
            NickNameFont = new System.Drawing.Font((System.Drawing.FontFamily)CommonHelper.DefaultFont, 14f);
            CardIDFont = new System.Drawing.Font((System.Drawing.FontFamily)CommonHelper.DefaultFont, 12f);
            CardImageSize = new Size(52.0, 52.0);
            CardIdBrsh = new SolidColorBrush(Color.FromRgb(183, 183, 183));
            CardToolTipBrsh = new SolidColorBrush(Color.FromRgb(178, 178, 178));
        }
    }
}
