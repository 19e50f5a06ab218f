/*
 * Draws a quoted-message strip inside a chat bubble area and reacts to the mouse over it. The
 * constructor copies the quoted content items. Draw() first measures the widest line to size a
 * light-grey background, then paints the items on a single row, cutting off with "..." when the
 * row would overflow. Draw() stores the painted rectangle in AllSize, so the mouse handlers only
 * hit-test correctly after a draw. A click looks the quoted message up by its GUID and opens a
 * picture or a file folder, depending on the stored message type.
 */
using OMCS.Passive;
using GaltaVex;
using GaltaVex.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using TalkBase;
using GaltaVex.Controls.Disk;

namespace EvteMex.Controls
{
    internal class MivaViaQuote:IMivaViaControl
    {
        private const string LineBreakContent = "[LINE_BREAK]";

        object pen;

        float radius = 0.5f;
        private Rect rectangle;
        /// <summary>
        /// Holds the quoted message's GUID, and MsgID casts it back to string for the record lookup
        /// in OnMouseDown.
        /// </summary>
        object msgID = string.Empty;//消息ID
        private bool isMe { get; set; }
        //是否是我发出的

        private IChatControl parent { get; set; }
        //父控件

        int chatConstraint;//最大显示宽度
        int allheight;

        private int offsetY
        {
            get; set;
        }
        private Point rectPos
        {
            get; set;
        }
        private Point msgBoxPos
        {
            get; set;
        }

        List<IMivaViaInputItem> allText;

        object drawTextAttribute = new DrawTextAttribute();

        int widthx;

        public string MsgID { get => (string)msgID;}

        /// <summary>
        /// Fill brush for the background rectangle, set to RGB(232,232,232) in the constructor.
        /// </summary>
        public object bs;

        int aloneX, aloneY;

        ImageSource imageSource;
        bool isDrawImage;
        Size imageSize;
        bool isDrawBackGround;

        public int Height { get 
            {                
                return allheight;
            } 
        }
        public void SetOffsetY(int offsetY)
        {
            this.offsetY = offsetY;
        }

        internal MivaViaQuote(List<IMivaViaInputItem> all, IChatControl parent, bool _isme, QuoteMessage quote, bool _isDrawBackGround=true)
        {

            msgID = quote.GUID;
            isMe = _isme;
            this.parent = parent;
            chatterID = quote.QuoteSpeakerID;
            isDrawBackGround = _isDrawBackGround;
            allText = new List<IMivaViaInputItem>();
            // Text items are rebuilt as new MivaViaInputText objects with the isMe flag and fixed
            // flags, while every other item kind is kept as the same instance.
            foreach (var left in all)
            {
                if (left is MivaViaInputText)
                {
                    var rd = left as MivaViaInputText;
                    allText.Add(new MivaViaInputText((rd).Content, isMe, false,true
                        ));
                    continue;
                }
                allText.Add(left);
            }

            // Initial height before the first Draw, which later resets it to 16.
            allheight = 26;

            bs = new SolidColorBrush(Color.FromRgb(232, 232, 232));
        }

        public void Draw(DrawingContext g)
        {
            int count = allText.Count;
            // The usable row width is the parent width minus 130, so a 500-wide parent gives 370.
            chatConstraint = (int)parent.ActualSize.Width - 130;
            int lineHeight = 24;
            int lineWidth = 0;
            int imageWidth = 0;

            //图片必要的信息
            if (isDrawImage)
            {
                // Scales the image to a height of 41 by an integer divisor, so an 82x120 source
                // gives cm=2, a size of 60x41 and imageWidth 68, which adds 8 pixels of spacing.
                int cm = (int)imageSource.Height / 41;
                imageSize = new Size((int)imageSource.Width / cm, 41);
                imageWidth = (int)(imageSize.Width + 8);
            }

            //我只需要这个宽度的最大值
            for (int i = 0; i < allText.Count; i++)
            {
                IMivaViaInputItem item = allText[i];
                MivaViaInputText text = item as MivaViaInputText;
                // The line-break marker only restarts line measuring and adds no width.
                if (text != null && (string)text.Content == LineBreakContent)
                {
                    lineWidth = 0;
                    continue;
                }

                // When an item would push the line past the limit, the line restarts and widthx is
                // pinned to the full constraint. For example, with a limit of 370, a line at 300
                // followed by a 70-wide item triggers this branch.
                if (lineWidth + item.Width + 1 + 4 >= chatConstraint - imageWidth)
                {
                    lineWidth = 0;
                    widthx = chatConstraint;
                }

                // Non-text items get one extra pixel of gap, and text items are measured as-is.
                if (text != null)
                    lineWidth += item.Width;
                else
                    lineWidth += item.Width + 1;

                widthx = widthx > lineWidth ? widthx : lineWidth;
            }

            if (isMe)
            {
                // Own messages are right-aligned against the parent's width, leaving 82 pixels of
                // margin, while others start at x=60. Both are lifted 10 pixels above offsetY.
                rectPos = new System.Windows.Point(parent.ActualSize.Width - widthx - imageWidth - 82, offsetY - 10);
            }
            else rectPos = new System.Windows.Point(60, offsetY - 10);
            aloneY = (int)rectPos.Y;

            Size rectSize;
            if (isDrawImage)
            {
                aloneX = (int)rectPos.X + 11;
                // With an image the box is 20 pixels taller and wider by imageWidth, so the image
                // fits to the right of the text.
                rectSize = new Size(widthx + imageWidth + 18, lineHeight + 28);
            }
            else
            {
                aloneX = (int)rectPos.X + 6;
                rectSize = new Size(widthx + 18, lineHeight + 8);
            }

            rectangle = new Rect(rectPos, rectSize);
            if (isDrawBackGround)
            {
                DrawRectangle(g, rectangle, radius);
            }

            for (int i = 0; i < count; i++)
            {
                int nextWidth = 0;
                // Looks one item ahead only when at least two items follow index i, so the last
                // two items are checked by their own width alone.
                if (count - i > 2)
                {
                    nextWidth = allText[i + 1].Width;
                }

                IMivaViaInputItem each = allText[i];

                // Items are drawn on one row only, and the limit is shifted by rectPos.X because
                // aloneX is an absolute position. The first item that would overflow is replaced
                // by "..." and drawing stops.
                if (aloneX + each.Width + nextWidth + 1 + 4 >= chatConstraint - imageWidth + (int)rectPos.X)
                {
                    //绘制...
                    Draw(g, new Point(aloneX + 4, aloneY + 6));
                    break;
                }

                each.Draw(g, new System.Windows.Point(aloneX + 4, aloneY+6),null,false);
                aloneX += each.Width;
            }
            //绘制图片
            if (isDrawImage)
                DrawImage(g, imageSource, new Point(rectPos.X + widthx + 13, rectPos.Y + 6),
                    imageSize);

            allheight = 16;
            // AllSize is the hit area used by OnMouseMove.
            AllSize = rectangle;
        }

        public void DrawImage(DrawingContext e, ImageSource bitmap, System.Windows.Point point)
        {
            // Uses the natural size of the imageSource field as the destination size, not the size
            // of the bitmap argument.
            DrawImage(e, bitmap, point, new Size(imageSource.Width, imageSource.Height));
        }

        public void DrawImage(DrawingContext e, ImageSource bitmap, System.Windows.Point point, Size destSize)
        {
            Rect rect = new Rect(point, destSize);
            e.DrawImage(bitmap, rect);
        }

        private void Draw(DrawingContext e, Point pt)
        {
            // Draws the overflow ellipsis in black at font size 14.
            ExpandMethod.DrawString(e, "...", 14, CommonHelper.BlackBrush, pt);
        }

        private void DrawRectangle(DrawingContext e, Rect rectangle, float f)
        {
            e.DrawRectangle((Brush)bs, (Pen)pen, rectangle);
        }
        public Rect AllSize { get; set; }
        string pq;
        public string chatterID
        {
            get => pq;
            set => pq = value;
        }

        public void OnMouseleave()
        {
            parent.Cursor = ChatBoxCursors.Arrow;
        }
        public void OnMouseMove(System.Windows.Point p)
        {
            // Shows the hand cursor over the painted quote rectangle and the arrow cursor
            // elsewhere.
            bool t = AllSize.Contains(p);
            if (t)
            {
                parent.Cursor = ChatBoxCursors.Hand;
            }
            else
            {
                parent.Cursor = ChatBoxCursors.Arrow;
            }
        }
        public void OnMouseDown(System.Windows.Point p)
        {
            try
            {
                TalkBase.ChatMessageRecord record = (TalkBase.ChatMessageRecord)GaltaVex.App.ResourceCenter.LocalChatRecordPersister.GetChatMessageRecord4GUID(MsgID);
                // A missing local record is reported to the user as a recalled message.
                if (record == null)
                {
                    CommonHelper.ShowToolTip("对方撤回了一条消息");
                    return;
                }

                // Type 0 is ignored, type 1 opens the picture viewer for this speaker and GUID,
                // and type 2 opens the containing folder of the source file, but only for own
                // messages.
                int messageType = record.ChatMessageType;
                if (messageType == 0)
                {
                    return;
                }
                if (messageType == 1)
                {
                    CommonHelper.LookPicture(chatterID, record.GUID);
                    return;
                }
                if (messageType == 2 && isMe)
                {
                    string tt = record.SourceFileUrl;
                    CommonHelper.OpenFileOrUrl(ESBasic.Helpers.FileHelper.GetFileDirectory(tt));
                }
            }
            catch (Exception ex)
            {
                // Any lookup or open failure is logged and its message shown as a tooltip instead
                // of propagating.
                GaltaVex.GlobalResourceManager.Logger.Log(ex, "错误", ESBasic.Loggers.ErrorLevel.Standard);
                CommonHelper.ShowToolTip(ex.Message);
            }
        }
    }
}
