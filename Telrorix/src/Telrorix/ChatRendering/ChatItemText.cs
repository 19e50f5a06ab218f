/*
 * Draws a text-and-emoticon bubble and handles mouse selection over it. The constructor parses the
 * rich text into plain content plus an emoticon map, and the size computation pads the measured
 * text by 8 on each side. Render paints the triangle, background, text, an optional unread tag to
 * the left and any selection highlight. Mouse down, move and up record two points that Render
 * passes to the selected-text renderer, which returns the selected string. A right click with
 * nothing selected selects the whole message, and a left click on a bare URL opens it when link
 * redirection is on.
 */
using ESBasic;
using ESFramework;
using System.Collections.Generic;
using System;
using System.Drawing;
using ESBasic.ObjectManagement;
namespace Telrorix.ChatRendering
{
    /// <summary>
    /// 文本聊天内容。
    /// </summary>
    internal class ChatItemText : BaseChatItem
    {
        /// <summary>
        /// 空白长度。
        /// </summary>
        int SpaceLength = 8;
        /// <summary>
        /// 表情
        /// </summary>
        private Dictionary<uint, uint> emotions = null;
        /// <summary>
        /// 文本消息的显示内容
        /// </summary>
        private string cleanTextContent;
        /// <summary>
        /// 自定义设置字体颜色。
        /// </summary>
        private Color? fontColor = null;

        /// <summary>
        /// 文本渲染区域（被显示在墙里，因此墙里布局完以后都必须要获得。
        /// </summary>
        private Rectangle textRenderRect;

        /// <summary>
        /// 是否已读。
        /// </summary>
        private bool isRead;
        /// <summary>
        /// 是否显示未读标志。
        /// </summary>
        private bool showUnReadTip;

        /// <summary>
        /// 未读颜色。
        /// </summary>
        private static Color UnReadColor = Color.FromArgb(253, 93, 93);
        /// <summary>
        /// 未读标志
        /// </summary>
        private static string UnReadText = "未读";
        /// <summary>
        /// 未读字符串的尺寸。
        /// </summary>
        private static Size unReadSize = System.Drawing.Size.Empty;
        /// <summary>
        /// 包含header的原始富文本。
        /// </summary>
        private string originText;
        /// <summary>
        /// OriginText对应的显示内容，可能用户进行了复制操作，因此需要外部访问。
        /// </summary>
        internal string TextContent { get; set; }
        /// <summary>
        /// 鼠标按下的位置。
        /// </summary>
        private Point ptMouseDown;
        /// <summary>
        /// 当前鼠标的位置。
        /// </summary>
        private Point ptMouseMove;
        /// <summary>
        /// 文本颜色。如果指定该参数，则使用指定颜色。
        /// </summary>
        public Color? FontColor
        {
            get { return this.fontColor; }
            set { this.fontColor = value; }
        }

        /// <summary>
        /// Recomputed by every Render that draws a selection, so it reflects ptMouseDown and
        /// ptMouseMove as of the last paint.
        /// </summary>
        private string selectedText = "";
        /// <summary>
        /// 被选择的文本
        /// </summary>
        public string SelectedText
        {
            get { return this.selectedText; }
        }

        /// <summary>
        /// Set by a left press and cleared by a right press or Reset; while it is set, Render draws
        /// the selection even when it is still empty.
        /// </summary>
        private bool textSelecting = false;

        /// <summary>
        /// Tracks whether a button is held, so OnMouseMove extends the selection only during a left
        /// drag.
        /// </summary>
        private bool isMouseDown = false;
        private bool isLeftButton = false;

        /// <summary>
        /// The startY of the last press, kept so a right-click select-all can build its points in
        /// surface coordinates.
        /// </summary>
        private int lastStartY = 0;
        /// <summary>
        /// 引用的信息。
        /// </summary>
        public ChatItemReferenced ChatItemReferenced { get; set; }

        #region 构造函数


        /// <summary>
        /// 聊天内容消息的类型。
        /// </summary>
        public override ChatMessageType ChatMessageType
        {
            get { return ChatMessageType.TextEmotion; }
        }

        //下一个元素空间。引用需要用到，为了文本和引用之间更近
        public override int NextItemSpaceLength
        {
            get
            {
                // With SpaceLengthBetweenItems 10 a quoting message leaves 5; integer division
                // truncates, so 7 leaves 3.
                return this.ChatItemReferenced == null ? RenderSettings.SpaceLengthBetweenItems : RenderSettings.SpaceLengthBetweenItems/2;
            }
        }
        /// <summary>
        /// 构造函数。
        /// </summary>
        /// <param name="render">文字渲染方法提供器。</param>
        /// <param name="provider">渲染数据提供器。</param>
        /// <param name="renderWidth">渲染控件的宽度</param>
        /// <param name="msgID">消息ID。</param>
        /// <param name="userID">讲话人。</param>
        /// <param name="me">消息是否是自己发送的。</param>
        /// <param name="drawName">消息发送者名称。</param>
        /// <param name="richText">文本富文本内容（带表情）。</param>
        /// <param name="showUnReadTip">是否显示未读标志。该参数仅对自己发送的消息起作用。</param>
        /// <param name="isRead">是否已读。</param>
        /// <param name="textColor">指定的字体颜色。</param>
        public ChatItemText(IRender render, IRenderDataProvider provider, int renderWidth, string msgID, string userID, bool me, bool drawName, string richText, bool showUnReadTip, bool isRead, Color? textColor)
            : base(render, provider, renderWidth, msgID, userID, me, drawName)
        {
            this.originText = richText;
            this.fontColor = textColor;

            Dictionary<uint, uint> emotions;
            // cleanTextContent is what gets measured and drawn, while TextContent keeps the
            // unparsed rich text for outside callers.
            this.cleanTextContent = ChatRenderFactory.ParseEmotionRichText(richText, out emotions);
            this.TextContent = richText;
            this.emotions = emotions;

            this.showUnReadTip = showUnReadTip;
            this.isRead = isRead;
        }
        #endregion

        #region 尺寸变化
        //标记为已读：一定要重绘
        internal void MessageRead()
        {
            // Only sets the flag; the unread tag disappears on the next Render, which the caller
            // must trigger.
            this.isRead = true;
        }

        /// <summary>
        /// 主显示区域大小发生了变化，这可能是由于RenderSettings属性变化导致，也可能由于RenderSurface大小导致
        /// </summary>
        protected override Size ReComputeMainBodyOnRenderSurfaceSizeChanged()
        {
            //首先计算文本这部分的宽度（外的空白适当加大一点,因为有小圆圈）
            Size textSize = this.basicRender.ComputeTextEmotionRenderSize(RenderSettings.TextFontName, RenderSettings.TextFontSize, RenderSettings.TextEmotionSize, this.MainBodyMaxWidth, this.cleanTextContent, this.emotions);
            if (this.showUnReadTip)
            {
                // unReadSize is static, so any instance with the tip enabled refreshes the one
                // size shared by all instances; it is not added to the body size because the tag
                // is drawn outside the bubble.
                unReadSize = this.basicRender.ComputeTextEmotionRenderSize(RenderSettings.TextFontName, RenderSettings.UnReadTipSize, Size.Empty, this.MainBodyMaxWidth, UnReadText, null);
            }

            //内部spacelength 空白
            return new Size(textSize.Width + (2 * SpaceLength), textSize.Height + (2 * SpaceLength));
        }
        #endregion

        #region 绘制

        /// <summary>
        /// 渲染
        /// </summary>
        /// <param name="sysRender">渲染实现</param>
        /// <param name="startY">起始渲染位置</param>
        public override void Render(ISysRender sysRender, int startY)
        {
            base.Render(sysRender, startY);

            Color contentBackColor = RenderSettings.GetTextBackColor(this.IsMe);//内容背景颜色

            //绘制小三角形区域；
            sysRender.FillTriangle(contentBackColor, new Point(this.Triangle[0].X, this.Triangle[0].Y + startY), new Point(this.Triangle[1].X, this.Triangle[1].Y + startY), new Point(this.Triangle[2].X, this.Triangle[2].Y + startY));

            //绘制背景边框
            Rectangle rect = new Rectangle(MainBody.X, MainBody.Y + startY, MainBody.Width, MainBody.Height);
            base.FillRectangle(sysRender, contentBackColor, rect, RenderSettings.ContentBackgroundRadius); //画图--给Frame矩形换颜色就行了

            //渲染文本和表情：
            Point ptStart = new Point(MainBody.X + SpaceLength, MainBody.Y + SpaceLength + startY);
            Color textColor = RenderSettings.GetTextColor(this.IsMe);
            if (this.fontColor != null)
            {
                textColor =(Color)this.fontColor;
            }
            // The returned rectangle is kept for the link hit test in OnMouseDown, so a link click
            // only works after the item has been painted once.
            this.textRenderRect = sysRender.RenderTextEmotion(contentBackColor, textColor, ptStart, RenderSettings.TextFontName, RenderSettings.TextFontSize, Size.Empty/*不指定表情尺寸，使用原始尺寸*/, this.MainBodyMaxWidth, this.cleanTextContent, this.emotions);

            // The tag appears only on own, still-unread messages with the tip enabled; it sits 4
            // pixels left of the bubble with its bottom 2 pixels below the bubble's, e.g. bubble X
            // 200 and tag width 30 put it at X 166.
            if (this.IsMe && this.showUnReadTip && !this.isRead)
            {
                //在左边渲染。未读标志。
                Point ptRenderUnReadTip = new Point(rect.X - unReadSize.Width - 4, rect.Y + rect.Height - unReadSize.Height + 2);
                sysRender.RenderTextEmotion(contentBackColor, UnReadColor, ptRenderUnReadTip, RenderSettings.TextFontName, RenderSettings.UnReadTipSize, Size.Empty, this.MainBodyMaxWidth, UnReadText, null);
            }

            // A non-empty selection keeps being drawn after the drag ends, until a new press or
            // Reset clears it.
            if (this.textSelecting || !string.IsNullOrEmpty(selectedText))
            {
                this.selectedText = sysRender.RenderTextEmotionSelected(textColor, ptStart, RenderSettings.TextFontName, RenderSettings.TextFontSize, RenderSettings.TextEmotionSize, this.MainBodyMaxWidth, this.cleanTextContent,
                    this.emotions, this.ptMouseDown, this.ptMouseMove, RenderSettings.TextSeletedBackColor);
            }
        }

        public override bool OnMouseDown(bool leftButton, int startY, Point p)
        {
            base.OnMouseDown(leftButton, startY, p);

            // Recorded before the right-button exit, so OnMouseUp can compute select-all points
            // from it.
            lastStartY = startY;
            this.isMouseDown = true;
            this.isLeftButton = leftButton;
            
            // A right press stops drag selection but keeps the current selection for the
            // right-click handling in OnMouseUp.
            if (!leftButton)
            {
                textSelecting = false;
                return false;
            }

            if (RenderSettings.LinkRedirect)
            {

                //如果内容为URL。则打开之。只握是文本，没有任何表情。
                if (this.textRenderRect.Contains(p) && this.emotions.Count == 0 && ChatRenderHelper.IsURL(this.cleanTextContent))
                {
                    ChatRenderHelper.OpenUrl(this.cleanTextContent);
                    return false;
                }
            }
            
            // Both points start at the press position, so the first redraw selects nothing and
            // later moves stretch the range.
            this.ptMouseDown = p;
            this.ptMouseMove = p;
            selectedText = "";
            textSelecting = true;
            this.SpringNeedRedraw();
            return false;
        }

        public override void OnMouseMove(int startY, Point p)
        {
            base.OnMouseMove(startY, p);
            // Only a left-button drag extends the selection; isMouseDown is cleared in OnMouseUp.
            if (isMouseDown==true && isLeftButton)
            {
                this.ptMouseMove = p;
                this.SpringNeedRedraw();
            }
        }

        public override void OnMouseUp(bool leftButton)
        {
            base.OnMouseUp(leftButton);
            isMouseDown = false;
            
            if (leftButton)
            {
                this.SpringNeedRedraw();//鼠标松开以后重绘之，内部已经标准判定了几次重绘之间的时间差，因此在鼠标松开时调用不可能引起额外性能瓶颈。
            }
            else
            {
                //鼠标右键，弹出的菜单和聊天内容的复制等功能有关。
                //同时如果没有文本被选择，因此本消息就被全选，这样复制操作可以复制全部
                if (string.IsNullOrEmpty(selectedText))
                {
                    // Select-all: originText is the raw rich text, and the points span the body
                    // from its top-left to 4 pixels inside its bottom-right, so the next Render
                    // highlights everything and recomputes selectedText from those points.
                    selectedText = this.originText;
                    this.ptMouseDown = new Point(MainBody.Location.X, lastStartY + MainBody.Location.Y);
                    this.ptMouseMove = new Point(MainBody.X + MainBody.Width - 4, lastStartY + MainBody.Y + MainBody.Height - 4);

                }

            }      
        }
       
        public override void OnMouseLeave()
        {
            base.OnMouseLeave();
            // Leaving the item only requests a redraw; the selection state and isMouseDown keep
            // their values.
            this.SpringNeedRedraw();
        }
        
        public override void Reset()
        {
            // Clears the selection without requesting a redraw; the old mouse points stay stored
            // but are not drawn until a new selection starts.
            this.selectedText = "";
            this.textSelecting = false;
        }

        #endregion
    }
}
