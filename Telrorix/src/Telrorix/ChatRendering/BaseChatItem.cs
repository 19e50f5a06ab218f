using System;
using System.Drawing;

namespace Telrorix.ChatRendering
{
    /// <summary>
    /// 聊天项的公共布局：头像、发言人名称、气泡（MainBody）及指向头像的小三角。
    /// 别人的消息靠左（头像在左），自己的消息靠右（头像在右）；
    /// 没有数据提供器的项（系统消息、时间、撤回提示）占满整行宽度，没有头像。
    /// 所有坐标都相对于该项的起始Y。
    /// </summary>
    internal abstract class BaseChatItem : IChatItem
    {
        /// <summary>
        /// 头像与渲染面左右边缘的距离。
        /// </summary>
        private const int MarginX = 10;
        /// <summary>
        /// 头像与气泡之间的距离（小三角画在其中）。
        /// </summary>
        private const int HeadSpace = 10;
        private const int TriangleWidth = 6;
        private const int SendFailedImageSize = 16;

        public event Action<IChatItem> NeedRedraw;

        protected IRender basicRender;
        protected IRenderDataProvider renderDataProvider;

        private int renderWidth;
        private bool drawName;
        private string speakerName;
        private Size speakerNameSize;
        private bool initialized = false;

        private Rectangle headImageRect = Rectangle.Empty;

        /// <summary>
        /// provider为null表示系统行（整行宽度、无头像）。
        /// </summary>
        public BaseChatItem(IRender render, IRenderDataProvider provider, int _renderWidth, string msgID, string userID, bool me, bool _drawName)
        {
            this.basicRender = render;
            this.renderDataProvider = provider;
            this.renderWidth = _renderWidth;
            this.MessageID = msgID;
            this.SpeakerID = userID;
            this.IsMe = me;
            this.drawName = _drawName;
        }

        #region 属性
        public virtual ChatMessageType ChatMessageType
        {
            get { return ChatMessageType.System; }
        }

        public string MessageID { get; private set; }

        public string SpeakerID { get; private set; }

        public bool IsMe { get; private set; }

        /// <summary>
        /// 气泡（消息主体）的区域。
        /// </summary>
        public Rectangle MainBody { get; private set; }

        /// <summary>
        /// 气泡可用的最大宽度。
        /// </summary>
        public int MainBodyMaxWidth { get; private set; }

        /// <summary>
        /// 气泡旁指向头像的小三角的三个顶点。
        /// </summary>
        public Point[] Triangle { get; private set; } = new Point[3];

        /// <summary>
        /// 内容可用区域（宽 MainBodyMaxWidth）的左上角。
        /// </summary>
        public Point ContentBackgroundPosition { get; private set; }

        public int RenderHeight { get; private set; }

        public virtual int NextItemSpaceLength
        {
            get { return RenderSettings.SpaceLengthBetweenItems; }
        }

        private bool IsSystemRow
        {
            get { return this.renderDataProvider == null; }
        }

        private bool HasHeadImage
        {
            get { return !this.IsSystemRow && !string.IsNullOrEmpty(this.SpeakerID); }
        }
        #endregion

        #region 布局
        /// <summary>
        /// 根据可用宽度计算主体的尺寸。
        /// </summary>
        protected abstract Size ReComputeMainBodyOnRenderSurfaceSizeChanged();

        /// <summary>
        /// 主体位置或尺寸变化后调用。initialized表示此前是否已布局过。
        /// </summary>
        protected virtual void OnMainBodyChanged(bool initialized)
        {
        }

        public void Initialize()
        {
            if (this.drawName)
            {
                this.speakerName = this.renderDataProvider.GetSpeakerDisplayName(this.SpeakerID);
            }
            this.Layout();
        }

        public void ChangeSurfaceRenderWidth(int width)
        {
            this.renderWidth = width;
            this.Layout();
        }

        private void Layout()
        {
            Size headSize = RenderSettings.HeadImageRenderSize;
            int side = this.IsSystemRow ? MarginX : MarginX + headSize.Width + HeadSpace;
            this.MainBodyMaxWidth = Math.Max(0, this.renderWidth - 2 * side);

            int bodyY = 0;
            if (this.drawName)
            {
                this.speakerNameSize = this.basicRender.ComputeStringRenderSize(this.speakerName, RenderSettings.SystemMessageFontSize);
                bodyY = this.speakerNameSize.Height + 2;
            }

            Size size = this.ReComputeMainBodyOnRenderSurfaceSizeChanged();
            int bodyX = (this.IsMe && !this.IsSystemRow) ? this.renderWidth - side - size.Width : side;
            this.MainBody = new Rectangle(bodyX, bodyY, size.Width, size.Height);
            this.ContentBackgroundPosition = new Point((this.IsMe && !this.IsSystemRow) ? this.renderWidth - side - this.MainBodyMaxWidth : side, bodyY);

            //小三角在气泡靠头像的一侧，尖端朝向头像。
            int edgeX = this.IsMe ? this.MainBody.Right : this.MainBody.X;
            int tipX = this.IsMe ? edgeX + TriangleWidth : edgeX - TriangleWidth;
            this.Triangle = new Point[] { new Point(edgeX, bodyY + 10), new Point(tipX, bodyY + 15), new Point(edgeX, bodyY + 20) };

            if (this.HasHeadImage)
            {
                int headX = this.IsMe ? this.renderWidth - MarginX - headSize.Width : MarginX;
                this.headImageRect = new Rectangle(headX, 0, headSize.Width, headSize.Height);
                this.RenderHeight = Math.Max(headSize.Height, this.MainBody.Bottom);
            }
            else
            {
                this.headImageRect = Rectangle.Empty;
                this.RenderHeight = this.MainBody.Bottom;
            }

            this.OnMainBodyChanged(this.initialized);
            this.initialized = true;
        }

        public bool MessageMainBodyContains(int startY, Point pt)
        {
            return new Rectangle(this.MainBody.X, this.MainBody.Y + startY, this.MainBody.Width, this.MainBody.Height).Contains(pt);
        }

        public bool HeadImageContains(int startY, Point pt)
        {
            if (!this.HasHeadImage)
            {
                return false;
            }
            return new Rectangle(this.headImageRect.X, this.headImageRect.Y + startY, this.headImageRect.Width, this.headImageRect.Height).Contains(pt);
        }
        #endregion

        #region 绘制
        /// <summary>
        /// 绘制头像与发言人名称；主体由子类绘制。
        /// </summary>
        public virtual void Render(ISysRender sysRender, int startY)
        {
            if (this.HasHeadImage)
            {
                Rectangle rect = new Rectangle(this.headImageRect.X, this.headImageRect.Y + startY, this.headImageRect.Width, this.headImageRect.Height);
                this.DrawImage(sysRender, this.renderDataProvider.GetUserHeadImage(this.SpeakerID), rect);
            }

            if (this.drawName)
            {
                int nameX = this.IsMe ? this.MainBody.Right - this.speakerNameSize.Width : this.MainBody.X;
                sysRender.DrawString(RenderSettings.ColorGray, new Point(nameX, startY), this.speakerName, RenderSettings.SystemMessageFontSize);
            }
        }

        /// <summary>
        /// 圆角矩形：两个十字交叉的矩形加四个角上的圆。
        /// </summary>
        protected void FillRectangle(ISysRender sysRender, Color color, Rectangle rect, int radius)
        {
            if (radius <= 0 || rect.Width < 2 * radius || rect.Height < 2 * radius)
            {
                sysRender.FillRectangle(color, rect);
                return;
            }

            sysRender.FillRectangle(color, new Rectangle(rect.X + radius, rect.Y, rect.Width - 2 * radius, rect.Height));
            sysRender.FillRectangle(color, new Rectangle(rect.X, rect.Y + radius, rect.Width, rect.Height - 2 * radius));
            sysRender.FillEllipse(color, new Point(rect.X + radius, rect.Y + radius), radius, radius);
            sysRender.FillEllipse(color, new Point(rect.Right - radius, rect.Y + radius), radius, radius);
            sysRender.FillEllipse(color, new Point(rect.X + radius, rect.Bottom - radius), radius, radius);
            sysRender.FillEllipse(color, new Point(rect.Right - radius, rect.Bottom - radius), radius, radius);
        }

        /// <summary>
        /// 图片为null（数据提供器没有该图片）时不绘制。
        /// </summary>
        protected void DrawImage(ISysRender sysRender, object image, Rectangle rect)
        {
            if (image == null)
            {
                return;
            }
            sysRender.DrawImage(image, rect);
        }

        /// <summary>
        /// 在气泡外侧（远离头像的一侧）垂直居中绘制发送失败图标。
        /// </summary>
        protected void DrawImageOfSendFailed(ISysRender sysRender, int startY)
        {
            int x = this.IsMe ? this.MainBody.X - 4 - SendFailedImageSize : this.MainBody.Right + 4;
            int y = this.MainBody.Y + startY + (this.MainBody.Height - SendFailedImageSize) / 2;
            this.DrawImage(sysRender, this.renderDataProvider.GetImageOfSendFailed(), new Rectangle(x, y, SendFailedImageSize, SendFailedImageSize));
        }

        protected void SpringNeedRedraw()
        {
            this.NeedRedraw?.Invoke(this);
        }
        #endregion

        #region 鼠标
        public virtual bool OnMouseDown(bool leftButton, int startY, Point pt)
        {
            return false;
        }

        public virtual void OnMouseMove(int startY, Point pt)
        {
        }

        public virtual void OnMouseUp(bool leftButton)
        {
        }

        public virtual void OnMouseLeave()
        {
        }

        public virtual void Reset()
        {
        }
        #endregion

        public virtual void Dispose()
        {
        }
    }
}
