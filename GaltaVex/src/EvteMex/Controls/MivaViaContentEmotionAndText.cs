/*
 * Draws one chat message bubble, made of text runs and emotion items, onto a WPF DrawingContext
 * and handles its mouse and context-menu actions. The constructor calls Init, which stores the
 * items, the sender flag and the parent chat box, resolves the chat panel and estimates the height
 * by wrapping item widths into 24-pixel lines. Draw measures again against the parent's current
 * width and places the head, name and bubble on the right for the current user or on the left for
 * others. It then paints them and updates Allheight and AllSize. The mouse handlers hit-test
 * headPos, rectangle and AllSize as left by the last Draw. The menu actions look up the stored
 * record by msgID and use the panel found by InitChatPanel.
 */
using TalkBase;
using System;
using GaltaVex;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Collections.Generic;
using LibVLCSharp.Shared;
using System.Runtime.CompilerServices;
using GaltaVex.Controls.Disk;

namespace EvteMex.Controls
{
    /// <summary>
    /// Acts as both the drawable message and the handler that MivaViaContextMenu calls back once
    /// OnMouseDown registers it.
    /// </summary>
    internal class MivaViaContentEmotionAndText : IMivaViaControl, IMivaViaContextMenuHandler
    {

        #region 变量区

        /// <summary>
        /// Top of this message inside the parent; Draw anchors the head and bubble to it. The
        /// constructor resets it to 100 until SetOffsetY is called.
        /// </summary>
        public int offsetY = 100;//叠加的差。
        #region 起始点信息

        /// <summary>
        /// Static brushes are shared by every instance: blue fills bubbles sent by the current
        /// user, and white fills the others.
        /// </summary>
        static object NormalMyBackColorBrush = new SolidColorBrush(Color.FromRgb(42, 156, 255));
        static object NormalOtherBackColorBrush = new SolidColorBrush(Colors.White);
        public static object DisplayNameBrush = new SolidColorBrush(Colors.Gray);

        /// <summary>
        /// Used by DrawRectangle for the bubble body, edge strips and corner circles, so the tail
        /// image is the only part not tinted by it.
        /// </summary>
        internal SolidColorBrush AllBackColorBrush
        {
            get { return Isme ? (SolidColorBrush)NormalMyBackColorBrush : (SolidColorBrush)NormalOtherBackColorBrush; }
        }

        /// <summary>
        /// Size of the avatar drawn by Draw; OnMouseDown hit-tests the head with a literal 32x32
        /// rect of the same size.
        /// </summary>
        public static Size HeadSize = new Size(32, 32);

        #endregion

        #region 基础信息点
 
        /// <summary>
        /// Set by Init when any item is not MivaViaInputText. It picks the per-item layout in Draw
        /// over the single FormattedText path and hides the copy menu item.
        /// </summary>
        bool isExistEmotion = false; // 判断是否存在表情
        object contentStr;//单纯包含文字的contentStr。
        /// <summary>
        /// Built on each text-only Draw and reused there both to paint the text and to read back
        /// its height.
        /// </summary>
        object formattedText;//刷图用的文字对象。
        /// <summary>
        /// When true, OnMouseDown handles avatar and snapchat clicks; when false, a click inside
        /// the bubble selects it and opens the context menu.
        /// </summary>
        public bool isleftDown = true;

        object pen = new Pen();

        /// <summary>
        /// Adds a 10-pixel gap to Allheight, which Init first estimates and each Draw then
        /// overwrites.
        /// </summary>
        public int Height { get { return Allheight + 10; } }
        int Allheight;

        /// <summary>
        /// Items in display order; Init and Draw both read the last element, so the list must not
        /// be empty.
        /// </summary>
        List<IMivaViaInputItem> AllTestAndEmotion;

        bool Isme;

        /// <summary>
        /// True when the sender is shown as head and name; Draw clears it for own messages, so only
        /// others get a name line.
        /// </summary>
        public bool disNameIf;

        /// <summary>
        /// Init appends every text item's content to its Text.
        /// </summary>
        object drawTextAttribute = new DrawTextAttribute();

        #endregion

        #region 矩形，头像，距离等信息

        //当前文字信息
        public Rect AllSize { get; set; }

        public string MsgID => (string)msgID;

        public string chatterID { get; set; }

        float radius = 0.5f;

        /// <summary>
        /// Occur time from the ChatInfo; OnRecall measures the two-minute limit from it.
        /// </summary>
        System.DateTime sendTime;

        /// <summary>
        /// The IChatControl given to the constructor; the constructor and InitChatPanel cast it to
        /// ChatContentBox, so it must be one.
        /// </summary>
        internal object parent;

        /// <summary>
        /// Bubble bounds from the last Draw, used for the click test in OnMouseDown.
        /// </summary>
        Rect rectangle;

        Point headPos, rectPos;

        /// <summary>
        /// Light gray fill that Draw paints behind the content while the message is selected.
        /// </summary>
        object selBackColor;

        object otherPeoPle = new SolidColorBrush(Color.FromRgb(237,237,237));

        #endregion

        #region 撕图辅助内容

        /// <summary>
        /// Maximum content width, which is the container width minus 130. Init uses the main
        /// window's TalkCoumRight width, while Draw uses the parent's ActualSize.
        /// </summary>
        int ChatConstraint;

        Point namePos;

        public object sendName;

        /// <summary>
        /// Filled lazily by InitChatPanel from the parent's parent; OnRecall, OnQuote and Draw cast
        /// it to ChatPanel.
        /// </summary>
        private object chatPanel;

        /// <summary>
        /// Keys the avatar, the drawn name and the admin brush check. It is the current user for
        /// own messages or when there is no msgID, and otherwise the record's SpeakerID.
        /// </summary>
        private object speakerID;

        /// <summary>
        /// Bubble tail image, pointing right for own messages and left for others.
        /// </summary>
        public object triAngelBP;

        private object msgID = string.Empty;

        #endregion

        /// <summary>
        /// Drawing cursor; Draw starts it 2 pixels up and left of rectPos and moves it item by
        /// item.
        /// </summary>
        private int aloneX, aloneY;

        /// <summary>
        /// Widest content line in pixels as measured by Draw; the bubble's width is derived from
        /// it.
        /// </summary>
        private int widthx = 0;//区域

        bool ifSelAll = false;

        #endregion

        #region 组件属性区
        /// <summary>
        /// Selection flag read by Draw to paint the highlight and passed to each item's Draw.
        /// </summary>
        internal bool IfSelAll
        {
            get
            {
                return this.ifSelAll;
            }
            set
            {
                this.ifSelAll = value;
            }
        }
        #endregion

        #region 构造方法
        public MivaViaContentEmotionAndText(ChatInfo senderInfo, List<IMivaViaInputItem> all, IChatControl chatBox, string _chatRoomID)
        {
            // Only HeadAndName shows the name line; any other show type draws the head alone.
            disNameIf = senderInfo.SenderShowType == SenderShowType.HeadAndName;

            // Must run before the next line, because it assigns parent, which is cast below.
            Init(all, senderInfo.IsMe, senderInfo.OccurTime, chatBox);

            chatterID = ((GaltaVex.Controls.ChatContentBox)this.parent).ChatPanel.ChatUnit.ID;

            this.msgID = senderInfo.MsgID;

            selBackColor = new SolidColorBrush(Color.FromRgb(239, 239, 239));

            // The record is read before the null check below; when msgID is null, or the sender is
            // the current user, the record is never used.
            ChatMessageRecord chatRecord = GaltaVex.App.ResourceCenter.LocalChatRecordPersister.GetChatMessageRecord4GUID((string)this.msgID);

            if (this.msgID == null || senderInfo.IsMe)
                this.speakerID = GaltaVex.App.PassiveEngine.CurrentUserID;
            else
                this.speakerID = chatRecord.SpeakerID;

            this.offsetY = 100;

            this.sendName = senderInfo.DisplayName;//发言人不一定就是自己。

            // The tail image matches the side the bubble is drawn on.
            if (Isme)
                this.triAngelBP = GaltaVex.ExtenseMethod.GetImageSource(GaltaVex.Properties.Resources.RTriAngle, (string)null);
            else
                this.triAngelBP = GaltaVex.ExtenseMethod.GetImageSource(GaltaVex.Properties.Resources.LTriAngle, (string)null);
        }
        #endregion

        #region 右键功能

        /// <summary>
        /// Forwarding is blocked for snapchat records with a tooltip; otherwise a topmost
        /// ForwardWindow opens for this msgID.
        /// </summary>
        public void OnForwarding()
        {
            ChatMessageRecord r;


            r = GaltaVex.App.ResourceCenter.LocalChatRecordPersister.GetChatMessageRecord4GUID((string)msgID);


            #region 如果是阅后即焚则拦截

            if (r.IsSnapchat2)
            {
                CommonHelper.ShowToolTip("不可以转发喔  ˇ^ˇ");
                return;
            }
            #endregion

            string _messageContent = r.ContentString;
            ChatBoxContent2 c = new ChatBoxContent2(_messageContent,r.GetEmotionDic());

            var ds = new GaltaVex.Views.ForwardWindow(msgID as string);
            ExtenseMethod.Show_Topmost(ds);

            // Clearing the flag and invalidating removes the highlight left by the right-click
            // that opened the menu.
            this.IfSelAll = false;

            ((IChatControl)this.parent).Invalidate();
        }

        /// <summary>
        /// Opens the delete-message dialog modally.
        /// </summary>
        public void OnDeleteMsg()
        {
            var ds = new GaltaVex.Views.DeleteMsgWindow((GaltaVex.Controls.ChatContentBoxNew)null);
            ds.ShowDialog();
        }
        public void onSaveCopyAs()
        {

        }
        /// <summary>
        /// Allowed only within two minutes of sendTime. For example, 119 seconds after sending
        /// gives 1.98 minutes and goes ahead, while 120 seconds gives exactly 2.0 and shows the
        /// tooltip.
        /// </summary>
        public void OnRecall()
        {
            DateTime now;
            TimeSpan show;

            var remove = false;


            now = DateTime.Now;
            show = now.Subtract(sendTime);
            remove = show.TotalMinutes >= 2;

            if (remove)
            {
                CommonHelper.ShowToolTip("消息已超过2分钟，不能进行撤回");
                return;
            }

            ((GaltaVex.Controls.ChatPanel)chatPanel).ReCallMsg(msgID as string, string.Empty);

        }

        /// <summary>
        /// Loads this message into the panel's quote box, shows the quote area and focuses the
        /// input box; snapchat records cannot be quoted.
        /// </summary>
        public void OnQuote()
        {
            ChatMessageRecord r = GaltaVex.App.ResourceCenter.LocalChatRecordPersister.GetChatMessageRecord4GUID((string)msgID);


            #region 如果是阅后即焚则拦截

            if (r.IsSnapchat2)
            {
                CommonHelper.ShowToolTip("不可以引用喔  ˇ^ˇ");
                return;
            }
            #endregion

            // The quote box holds one quote, so an existing one is removed before the new one is
            // appended.
            if ((((GaltaVex.Controls.ChatPanel)chatPanel).quoteChatBox.ChatBoxCore).ControlList.Count > 0)
            {
                (((GaltaVex.Controls.ChatPanel)chatPanel).quoteChatBox.ChatBoxCore).ControlList.RemoveAt(0);
            }

            GaltaVex.Models.QuoteMessage quote = new GaltaVex.Models.QuoteMessage(msgID as string, r.SpeakerID, "");

            // The quote shares this message's item list rather than a rebuilt one.
            quote.ListICydebexContent = AllTestAndEmotion;


            ((GaltaVex.Controls.ChatPanel)chatPanel).quoteChatBox.ChatBoxCore.AppendQuote(quote,false);

            ((UIElement)((GaltaVex.Controls.ChatPanel)chatPanel).quoteGd).Visibility = Visibility.Visible;


            ((UIElement)((GaltaVex.Controls.ChatPanel)chatPanel).inputbox).Focus();

            IfSelAll = false;

            ((IChatControl)this.parent).Invalidate();
        }
        /// <summary>
        /// Copies the stored record's ContentString to the clipboard; when no record is found, it
        /// shows a tooltip and stops.
        /// </summary>
        public void OnCopy()
        {
            ChatMessageRecord r;

            r = GaltaVex.App.ResourceCenter.LocalChatRecordPersister.GetChatMessageRecord4GUID((string)msgID);

            if (r == null)
            {
                CommonHelper.ShowToolTip("");
                return;
            }

            string _messageContent = r.ContentString;

            // The selection highlight is cleared and repainted before the clipboard is set.
            IfSelAll = false;

            ((IChatControl)this.parent).Invalidate();

            Clipboard.SetText(_messageContent);
        }

        /// <summary>
        /// Resolves the panel only on the first call; later calls keep the stored one.
        /// </summary>
        public void InitChatPanel()
        {
            var flag = chatPanel == null;

            if (flag)
            {
                chatPanel = (this.parent as GaltaVex.Controls.ChatContentBox).parent;
            }
        }

        #endregion

        #region 通用事件处理
        /// <summary>
        /// Estimates the height before any Draw. With ChatConstraint 370 and items 200 and 180
        /// wide, the first fits (0+200+5 &lt; 370). The second wraps (200+180+5 ≥ 370), giving one
        /// extra line of 24; Allheight is then 24 plus the last item's height.
        /// </summary>
        void Init(List<IMivaViaInputItem> all, bool isme, System.DateTime date, IChatControl chatBox)
        {
            this.AllTestAndEmotion = all;
            this.Isme = isme;
            this.parent = chatBox;

            InitChatPanel();

            // 130 pixels are reserved for the head, tail and margins.
            ChatConstraint = (int)(GaltaVex.App.MainWindow.TalkCoumRight).ActualWidth - 130;

            this.sendTime = date;

            int anowWidh = 0, AllHeight = 0;

            for (int i = 0; i < all.Count; i++)
            {
                IMivaViaInputItem item = AllTestAndEmotion[i];
                MivaViaInputText text = item as MivaViaInputText;

                // Every text item's content is appended, line breaks included.
                if (text != null)
                {
                    ((DrawTextAttribute)drawTextAttribute).Text = ((DrawTextAttribute)drawTextAttribute).Text + text.Content;

                    // A line break resets the line width and adds one 24-pixel line without taking
                    // any width.
                    if (text.Content == "\r\n")
                    {
                        anowWidh = 0;
                        AllHeight = AllHeight + 24;

                        continue;
                    }
                }
                else
                    isExistEmotion = true;

                // The extra 1+4 pixels are margin, so an item wraps as soon as its width plus 5
                // reaches the limit.
                if ((anowWidh + item.Width + 1 + 4) < ChatConstraint)
                {
                }
                else
                {//如果换行了，总高度占一行,宽度从0开始
                    anowWidh = 0;
                    AllHeight = AllHeight + 24;
                }

                anowWidh = anowWidh + item.Width;//宽带为换行的宽带
            }

            // Throws when the list is empty, because it reads the last item.
            Allheight = AllHeight + AllTestAndEmotion[AllTestAndEmotion.Count - 1].Height;
        }

        /// <summary>
        /// Takes effect on the next Draw, which places everything relative to this value.
        /// </summary>
        public void SetOffsetY(int offsetY)
        {
            this.offsetY = offsetY;
        }
        #endregion

        #region 基础绘制
        /// <summary>
        /// Measures the content, lays out the bubble and head, paints everything and updates
        /// Allheight and AllSize for later hit-tests.
        /// </summary>
        public void Draw(DrawingContext g)
        {

            int i, anowWidh = 0, AllHeight, countAll;

            Brush brush = null;

            // Measured against the parent's current width, so the bubble reflows when the chat box
            // is resized.
            this.ChatConstraint = (int)((IChatControl)this.parent).ActualSize.Width - 130;

            // Starts at one 24-pixel line for the per-item path; the text-only path replaces it
            // with the measured height.
            AllHeight = 24;

            // Every item is MivaViaInputText here, so the cast in the foreach holds. The whole
            // message is drawn as one FormattedText.
            if (!this.isExistEmotion)
            {
                this.contentStr = "";

                foreach (MivaViaInputText ones in this.AllTestAndEmotion)
                {
                    // The brush comes from the first text run only.
                    if (brush == null)
                        brush = (Brush)ones.Brush;

                    this.contentStr = (string)this.contentStr + ones.Content;
                }

                // Messages from admins of the panel are drawn with Brush4Admin instead.
                if (((GaltaVex.Controls.ChatPanel)chatPanel).AdminLists.Contains((string)this.speakerID))
                    brush = (Brush)MivaViaInputText.Brush4Admin;

                // WPF wraps the text at ChatConstraint-4 with 24-pixel lines, so two wrapped lines
                // measure 48 high. widthx and AllHeight come from the measured size.
                formattedText = new FormattedText(
                (string)this.contentStr,
                System.Globalization.CultureInfo.CurrentUICulture,
                FlowDirection.LeftToRight,
                new Typeface(CommonHelper.DefaultFont.Name), 14, brush);
                ((FormattedText)formattedText).MaxTextWidth = ChatConstraint - 4;
                ((FormattedText)formattedText).MaxTextHeight = 10000;
                ((FormattedText)formattedText).LineHeight = 24;
                ((FormattedText)formattedText).Trimming = TextTrimming.None;

                this.widthx = (int)((FormattedText)formattedText).Width;
                AllHeight = (int)((FormattedText)formattedText).Height;
            }
            else
            {
                for (i = 0; i < this.AllTestAndEmotion.Count; i++)
                {
                    IMivaViaInputItem item = this.AllTestAndEmotion[i];
                    MivaViaInputText text = item as MivaViaInputText;

                    // Line breaks start a new line here, just as in Init.
                    if (text != null && text.Content == "\r\n")
                    {
                        anowWidh = 0;
                        AllHeight = AllHeight + 24;

                        continue;
                    }

                    // An empty text run only advances the line or wraps it; it does not enter the
                    // widthx maximum below.
                    if (text != null && text.Content == "")
                    {
                        if (anowWidh + text.Width + 1 + 4 >= ChatConstraint)
                        {
                            anowWidh = 0;
                            AllHeight = AllHeight + 24;
                            this.widthx = ChatConstraint;
                        }
                        else
                            anowWidh = anowWidh + text.Width;

                        continue;
                    }

                    // A wrap means a line filled the available width, so the bubble takes the full
                    // ChatConstraint.
                    if (anowWidh + item.Width + 1 + 4 >= ChatConstraint)
                    {//如果换行了，总高度占一行,宽度从0开始
                        anowWidh = 0;
                        AllHeight = AllHeight + 24;
                        this.widthx = ChatConstraint;
                    }

                    if (text != null)
                        anowWidh = anowWidh + text.Width;
                    else
                        anowWidh = anowWidh + item.Width;

                    // widthx keeps the widest line seen so far.
                    this.widthx = this.widthx > anowWidh ? this.widthx : anowWidh;
                }
            }

            countAll = this.AllTestAndEmotion.Count;

            // Own messages sit flush right. With a width of 600 and widthx 200, the bubble content
            // starts at 321 and the head at 544.
            if (this.Isme)
            {
                this.disNameIf = false;
                this.rectPos = new Point(((IChatControl)this.parent).ActualSize.Width - this.widthx - 79, offsetY);
                this.headPos = new Point(((IChatControl)this.parent).ActualSize.Width - 56, offsetY);
            }
            else if (this.disNameIf)
            {
                headPos = new Point(18, offsetY);
                // With a name line, the bubble moves down 18 pixels and the name sits 4 pixels
                // above the head's top.
                rectPos = new Point(68, offsetY + 18);
                namePos = new Point(60, offsetY - 4);
            }
            else
            {
                headPos = new Point(18, offsetY);
                rectPos = new Point(68, offsetY);
            }

            // Content is drawn at the cursor plus 4, which lands 2 pixels inside rectPos.
            aloneX = (int)rectPos.X - 2;
            aloneY = (int)rectPos.Y - 2;

            // The bubble is 6 pixels left of the content and 18 wider. With widthx 200 and
            // AllHeight 48, it is 218x58 and the highlight dnr is 205x43.
            this.rectangle = new Rect(new Point(rectPos.X - 6, rectPos.Y), new Size(this.widthx + 18, AllHeight + 10));
            Rect dnr = new Rect(new Point(rectPos.X, rectPos.Y + 8), new Size(this.widthx + 5, AllHeight - 5));

            // The bubble is painted first so that the highlight and content draw over it.
            DrawRectangle(g, this.rectangle, this.radius);

            if (this.ifSelAll)
                g.DrawRectangle((Brush)this.selBackColor, (Pen)this.pen, dnr);

            if (!this.isExistEmotion)
            {
                g.DrawText((FormattedText)this.formattedText, new Point(this.aloneX + 4, this.aloneY + 4));

                // For text-only messages the height is the measured FormattedText height.
                this.Allheight = (int)((FormattedText)this.formattedText).Height;
            }
            else
            {
                for (i = 0; i < countAll; i++)
                {
                    IMivaViaInputItem item = this.AllTestAndEmotion[i];
                    MivaViaInputText txt = item as MivaViaInputText;

                    // The second pass repeats the wrap rules to place each item, comparing the
                    // absolute cursor with ChatConstraint offset by rectPos.X.
                    if (txt != null && txt.Content == "\r\n")
                    {
                        this.aloneX = (int)rectPos.X;
                        this.aloneY = this.aloneY + 24;//行高

                        continue;
                    }

                    if (this.aloneX + item.Width + 1 + 4 >= ChatConstraint + (int)rectPos.X)
                    {
                        this.aloneX = (int)rectPos.X;
                        this.aloneY = this.aloneY + 24;//行高
                    }

                    Brush itemBrush = null;

                    // A null brush is passed unless the speaker is an admin.
                    if (((GaltaVex.Controls.ChatPanel)chatPanel).AdminLists.Contains((string)this.speakerID))
                        itemBrush = (Brush)MivaViaInputText.Brush4Admin;

                    item.Draw(g, new Point(this.aloneX + 4, this.aloneY + 10), itemBrush, this.IfSelAll);

                    if (txt != null)
                        this.aloneX = this.aloneX + txt.Width;
                    else
                        this.aloneX = this.aloneX + item.Width;
                }

                // The height is how far the cursor moved below offsetY plus the last item's
                // height. Starting at offsetY-2 and wrapping twice gives offsetY+46, so Allheight
                // is 46 plus that height.
                this.Allheight = this.aloneY - this.offsetY + this.AllTestAndEmotion[countAll - 1].Height;
            }

            if (this.disNameIf)
            {
                if (!this.Isme)
                    this.Allheight = this.Allheight + 18;

                // The name is looked up by speakerID, not taken from sendName.
                ExpandMethod.DrawString(g, (string)GaltaVex.UserDisplayNameManager.GetDisplayNameSource((string)this.speakerID), 12, (Brush)DisplayNameBrush, this.namePos);
            }

            DrawImage(g, (ImageSource)GaltaVex.HeadImageSourceManager.GetUserHeadImageSource((string)this.speakerID), new Point(headPos.X, headPos.Y), HeadSize);

            // AllSize adds 50 pixels toward the head: to the right for own messages, and to the
            // left for others, plus 18 upward when the name is shown. OnMouseMove tests against
            // it.
            if (this.Isme)
            {
                this.AllSize = new Rect(this.rectangle.X, this.rectangle.Y, this.rectangle.Width + 50, this.rectangle.Height);
                return;
            }

            double height = this.rectangle.Height;
            double top = this.rectangle.Y;

            if (this.disNameIf)
            {
                height = height + 18;
                top = top - 18;
            }

            this.AllSize = new Rect(this.rectangle.X - 50, top, this.rectangle.Width + 50, height);
        }


        /// <summary>
        /// 绘制矩形
        /// </summary>
        /// <param name="e"></param>
        /// <param name="rectangle"></param>
        void DrawRectangle(DrawingContext e, Rect rectangle, float f)
        {

            // Builds a rounded bubble from an inner rect inset by 3, four 6-pixel edge strips and
            // radius-5 corner circles; a 218x58 rectangle gives a 212x52 inner rect.
            var rectIn = new Rect(new Point(rectangle.X + 3, rectangle.Y + 3), new Size(rectangle.Width - 6, rectangle.Height - 6));

            Size s = new Size(((ImageSource)this.triAngelBP).Width, ((ImageSource)this.triAngelBP).Height);

            // The tail is drawn first, beside the head, and sits 18 pixels lower when the name
            // line moves the bubble down.
            if (Isme)
            {
                e.DrawImage((ImageSource)this.triAngelBP, new Rect(new Point(headPos.X - 13, headPos.Y + 10), s));
            }
            else if (disNameIf)
            {
                e.DrawImage((ImageSource)this.triAngelBP, new Rect(new Point(headPos.X + 38, headPos.Y + 28), s));
            }
            else
            {
                e.DrawImage((ImageSource)this.triAngelBP, new Rect(new Point(headPos.X + 38, headPos.Y + 10), s));
            }

            //画方
            e.DrawRectangle(this.AllBackColorBrush, (Pen)this.pen, rectIn);
            // The edge strips overlap the inner rect's borders so the bubble reaches the outer
            // rectangle on all four sides.
            e.DrawRectangle(this.AllBackColorBrush, (Pen)this.pen, new Rect(new Point(rectIn.X, rectIn.Y - 3), new Size(rectIn.Width, 6)));
            e.DrawRectangle(this.AllBackColorBrush, (Pen)this.pen, new Rect(new Point(rectIn.X, rectIn.Y + rectIn.Height - 3), new Size(rectIn.Width, 6)));
            e.DrawRectangle(this.AllBackColorBrush, (Pen)this.pen, new Rect(new Point(rectIn.X - 3, rectIn.Y), new Size(6, rectIn.Height)));
            e.DrawRectangle(this.AllBackColorBrush, (Pen)this.pen, new Rect(new Point(rectIn.X + rectIn.Width - 3, rectIn.Y), new Size(6, rectIn.Height)));

            // The circles round the corners that the strips leave square.
            e.DrawEllipse(this.AllBackColorBrush, (Pen)this.pen, new Point(rectIn.X + 2, rectIn.Y + 2), 5, 5);
            e.DrawEllipse(this.AllBackColorBrush, (Pen)this.pen, new Point(rectIn.X + rectIn.Width - 2, rectIn.Y + 2), 5, 5);
            e.DrawEllipse(this.AllBackColorBrush, (Pen)this.pen, new Point(rectIn.X + rectIn.Width - 2, rectIn.Y + rectIn.Height - 2), 5, 5);
            e.DrawEllipse(this.AllBackColorBrush, (Pen)this.pen, new Point(rectIn.X + 2, rectIn.Y + rectIn.Height - 2), 5, 5);
        }

        /// <summary>
        /// Draws at the default size of 24x24.
        /// </summary>
        public void DrawImage(DrawingContext e, ImageSource bitmap, Point point)
        {
            DrawImage(e, bitmap, point, new Size(24, 24));
        }

        /// <summary>
        /// Scales the image to fill destSize at the point given.
        /// </summary>
        public void DrawImage(DrawingContext e, ImageSource bitmap, Point point, Size destSize)
        {
            Rect destRect = new Rect(point, destSize);
            e.DrawImage(bitmap, destRect);
        }
        #endregion

        #region 鼠标事件处理
        /// <summary>
        /// Restores the arrow cursor that OnMouseMove may have changed to a hand.
        /// </summary>
        public void OnMouseleave()
        {
            ((IChatControl)this.parent).Cursor = ChatBoxCursors.Arrow;
        }
        /// <summary>
        /// Handles a click with the bounds from the last Draw; the record is loaded first because
        /// both branches read its snapchat flag.
        /// </summary>
        public void OnMouseDown(Point p)
        {
            ChatMessageRecord r = GaltaVex.App.ResourceCenter.LocalChatRecordPersister.GetChatMessageRecord4GUID((string)msgID);

            if (this.isleftDown)
            {
                Rect headRect = new Rect(headPos.X, headPos.Y, 32, 32);

                if (headRect.Contains(p))
                {
                    // A click on the head jumps to that user's chat only when both checks pass;
                    // either way the click goes no further.
                    if (GaltaVex.App.MainWindow.friendListBox.PubVersionChatDeal(speakerID as string) && GaltaVex.App.MainWindow.IsJump4ClickHeadImg)
                    {
                        ZaltaVex user = GaltaVex.App.ResourceCenter.ClientGlobalCache.GetUser((string)speakerID);

                        FormRoomManager.JumpChatRoom(user);
                    }
                    return;
                }

                if (!rectangle.Contains(p))
                    return;

                //阅后即焚
                if (!r.IsSnapchat2)
                    return;

                // A snapchat message clicked inside the bubble opens the secret-talk window. A
                // read receipt goes first, and only for messages from other users.
                var ds = new GaltaVex.Views.SecretTalkWIndow((string)msgID, chatterID);
                if (r.SpeakerID != GaltaVex.App.PassiveEngine.CurrentUserID)
                {
                    SnapchatMessageRead m = new SnapchatMessageRead();

                    m.GUID = msgID as string;

                    m.SourceCreatorID = r.SpeakerID;
                    GaltaVex.App.ResourceCenter.ClientOutter.SendSnapchatReadMessage(m);
                }

                ds.ShowDialog();
            }
            else if (rectangle.Contains(p)) //在范围内
            {
                // The message is marked selected and repainted, and the context menu is registered
                // and opened for it.
                this.ifSelAll = true;
                ((IChatControl)this.parent).Invalidate();
                this.ifSelAll = true;

                bool isSnapchat = r.IsSnapchat2;
                // Copy is offered only for text-only messages that are not snapchat.
                bool exteral = !this.isExistEmotion;

                if (isSnapchat)
                    exteral = false;

                MivaViaContextMenu.SetHandler(this);
                // Recall is shown only for the current user's messages.
                MivaViaContextMenu.SetRecallItemVisiable(this.Isme);
                MivaViaContextMenu.SetCopyItemVisiable(exteral);//只有在文字消息才有可复制的选项

                MivaViaContextMenu.SetForWardItemVisiable(!isSnapchat);//阅后即焚无转发菜单
                MivaViaContextMenu.SetQuoteItemVisiable(!isSnapchat); //阅后即焚无引用菜单
                MivaViaContextMenu.SetSaveCopyAsItemVisiable(false);

                MivaViaContextMenu.Show();
            }
        }

        /// <summary>
        /// Shows the hand cursor anywhere inside AllSize, which includes the head area.
        /// </summary>
        public void OnMouseMove(Point p)
        {
            Rect a = this.AllSize;

            if (a.Contains(p))
            {
                ((IChatControl)this.parent).Cursor = ChatBoxCursors.Hand;
            }
            else
            {
                ((IChatControl)this.parent).Cursor = ChatBoxCursors.Arrow;
            }
        }
  
        /// <summary>
        /// Clears the selection highlight and repaints.
        /// </summary>
        public void OnLostFocus()
        {
            this.ifSelAll = false;
            ((IChatControl)this.parent).Invalidate();
        }
        #endregion
    }
}
