/*
 * Draws a call-record bubble. The constructor stores the duration text and picks an audio or video
 * call icon from the render data provider. ReComputeMainBodyOnRenderSurfaceSizeChanged sizes the
 * bubble to hold that text plus one icon. Render then paints the pointer triangle, the rounded
 * background, the icon and the text. The icon sits after the text for the local user's messages
 * and before it for everyone else's, so one reserved width serves both layouts.
 */
using ESBasic;
using ESFramework;
using System.Drawing;
using ESBasic.ObjectManagement;
namespace Telrorix.ChatRendering
{
    /// <summary>
    /// 多媒体通话。
    /// </summary>
    internal class ChatItemMedia : BaseChatItem
    {
        /// <summary>
        /// 空白长度。
        /// </summary>
        int SpaceLength = 8;
        /// <summary>
        /// 文本消息的显示内容
        /// </summary>
        private string cleanTextContent;

        ////字符串的实际大小。
        private Size testSize;

        //通话图标。
        private object imageSource;

        /// <summary>
        /// 聊天内容消息的类型。
        /// </summary>
        public override ChatMessageType ChatMessageType
        {
            get { return ChatMessageType.Media; }
        }

        //构造函数。
        public ChatItemMedia(IRender render, IRenderDataProvider provider, int renderWidth, string msgID, string userID, bool me, bool drawName, string duration, bool isAudioCommunicate)
            : base(render, provider, renderWidth, msgID, userID, me, drawName)
        {
            // The duration string is shown as given and is measured and drawn without an emoticon
            // map.
            this.cleanTextContent = duration;
            if (isAudioCommunicate)
            {
                this.imageSource = this.renderDataProvider.GetImageOfAudioCall();
            }
            else
            {
                this.imageSource = this.renderDataProvider.GetImageOfVideoCall();
            }
        }

        /// <summary>
        /// 主显示区域大小发生了变化，这可能是由于RenderSettings属性变化导致，也可能由于RenderSurface大小导致
        /// </summary>
        protected override Size ReComputeMainBodyOnRenderSurfaceSizeChanged()
        {
            //首先计算文本这部分的宽度（外的空白适当加大一点,因为有小圆圈）
            this.testSize = this.basicRender.ComputeStringRenderSize(this.cleanTextContent, RenderSettings.TextFontSize, this.MainBodyMaxWidth);

            //内部spacelength 空白
            return new Size(this.testSize.Width + (2 * this.SpaceLength) + RenderSettings.TextEmotionSize.Width, this.testSize.Height + (2 * this.SpaceLength));
        }

        /// <summary>
        /// 渲染
        /// </summary>
        /// <param name="sysRender">渲染实现</param>
        /// <param name="startY">起始渲染位置</param>
        public override void Render(ISysRender sysRender, int startY)
        {
            // Triangle and MainBody hold item-relative positions, so every Y below is shifted by
            // startY to reach surface coordinates.
            base.Render(sysRender, startY);

            Color contentBackColor = RenderSettings.GetTextBackColor(this.IsMe);//内容背景颜色

            //绘制小三角形区域；
            sysRender.FillTriangle(contentBackColor, new Point(this.Triangle[0].X, this.Triangle[0].Y + startY), new Point(this.Triangle[1].X, this.Triangle[1].Y + startY), new Point(this.Triangle[2].X, this.Triangle[2].Y + startY));

            //绘制背景边框
            Rectangle rect = new Rectangle(MainBody.X, MainBody.Y + startY, MainBody.Width, MainBody.Height);
            base.FillRectangle(sysRender, contentBackColor, rect, RenderSettings.ContentBackgroundRadius);


            // The body width reserved exactly one icon slot (text width + 2 × 8 + icon width, e.g.
            // 40 + 16 + 24 = 80); addX moves the text and addY places the icon relative to the
            // text start.
            int addX = 0;
            int addY = 0;
            if (this.IsMe)
            {
                // Own message: the text stays at the left padding and the icon goes straight after
                // it, testSize.Width pixels further right.
                addY = testSize.Width;

            }
            else
            {
                // Other's message: the text shifts right by icon width + 2 and addY cancels that
                // shift for the icon, so with MainBody.X = 100 and a 20-pixel icon the icon lands
                // at 108 and the text at 130.
                addX = RenderSettings.TextEmotionSize.Width + 2;
                addY = -addX;
            }

            //渲染文本和表情：
            Point ptStart = new Point(MainBody.X + SpaceLength + addX, MainBody.Y + SpaceLength + startY);
            Color textColor = RenderSettings.GetTextColor(this.IsMe);
            var emotionRect = new Rectangle(new Point(ptStart.X + addY, ptStart.Y), RenderSettings.TextEmotionSize);
            base.DrawImage(sysRender, this.imageSource, emotionRect);


            sysRender.RenderTextEmotion(contentBackColor, textColor, ptStart, RenderSettings.TextFontName, RenderSettings.TextFontSize, RenderSettings.TextEmotionSize, this.MainBodyMaxWidth, this.cleanTextContent, null);
        }


        public override bool OnMouseDown(bool leftButton, int startY, Point p)
        {
            return base.OnMouseDown(leftButton, startY, p);
        }
    }
}
