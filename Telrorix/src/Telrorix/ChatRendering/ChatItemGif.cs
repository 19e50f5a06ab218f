/*
 * Draws an animated image message frame by frame, with an optional unread mark beside own
 * messages. The size comes from the caller, or else from the first frame scaled by
 * GetBitmapMaxSize. The owner advances the animation through OnTick and redraws when it returns
 * true. Render draws the current frame, and MessageRead clears the unread mark from the next
 * render on.
 */
using System.Drawing;

namespace Telrorix.ChatRendering
{
    internal class ChatItemGif : BaseChatItem
    {
        private static Color UnReadColor = Color.FromArgb(253, 93, 93);
        private static string UnReadText = "未读";
        /// <summary>
        /// Static, so one measurement is shared by every Gif item. Only an item with showUnReadTip
        /// set fills it.
        /// </summary>
        private static Size unReadSize = Size.Empty;

        private bool isRead;           //IsMe为true时有效，是否被对方接收方读过;
        private bool showUnReadTip;    //发送者的，是否在未读前面显示"未读"两个字;

        private GifImage gifImage;
        private int frameIndex = 0;
        private int elapsedMS = 0;          //上一帧持续的时间;
        private int frameSpanMS;
        public override ChatMessageType ChatMessageType
        {
            get
            {
                return ChatMessageType.Gif;
            }
        }
        private Size imageRenderSize;

        public ChatItemGif(IRender render, IRenderDataProvider provider, int renderWidth, string msgID, string userID, bool me, bool drawName, GifImage _gifInfo, bool showUnReadTip, bool isRead, Size? imgSize = null)
            : base(render, provider, renderWidth, msgID, userID, me, drawName)
        {
            if (imgSize != null)
            {
                this.imageRenderSize = imgSize.Value;
            }
            else
            {
                // Without a given size, the first frame's size is scaled down to the render
                // maximum. Frames must hold at least one frame.
                Size s = new Size((int)_gifInfo.Frames[0].Width, (int)_gifInfo.Frames[0].Height);
                this.imageRenderSize = ChatRenderHelper.GetBitmapMaxSize(s, RenderSettings.ImageMaxSize4Render); //图像缩放;
            }

            this.gifImage = _gifInfo;
            this.frameSpanMS = (int)gifImage.Frames[0].Delay.TotalMilliseconds;
            this.showUnReadTip = showUnReadTip;
            this.isRead = isRead;
        }

        public override void Render(ISysRender sysRender, int startY)
        {
            base.Render(sysRender, startY);

            Rectangle renderRec = new Rectangle(this.MainBody.X, this.MainBody.Y + startY, this.imageRenderSize.Width, this.imageRenderSize.Height);
            object image = this.gifImage.Frames[frameIndex].Img;
            sysRender.DrawImage(image, renderRec);

            if (this.IsMe && this.showUnReadTip && (!this.isRead))
            {
                Color bgcolor = RenderSettings.GetTextBackColor(this.IsMe);
                // The mark sits 4 px left of the image, with its bottom 2 px below the image
                // bottom.
                Point textPoint = new Point(renderRec.X - unReadSize.Width - 4, renderRec.Y + renderRec.Height - unReadSize.Height + 2);
                sysRender.RenderTextEmotion(bgcolor, UnReadColor, textPoint, RenderSettings.TextFontName, RenderSettings.UnReadTipSize, Size.Empty, this.MainBodyMaxWidth, UnReadText);
            }
        }

        protected override Size ReComputeMainBodyOnRenderSurfaceSizeChanged()
        {
            if (this.showUnReadTip)
            {
                unReadSize = this.basicRender.ComputeTextEmotionRenderSize(RenderSettings.TextFontName, RenderSettings.UnReadTipSize, Size.Empty, this.MainBodyMaxWidth, UnReadText);
            }
            // Body height is at least the head image height, so short images still leave room
            // beside the avatar.
            if (this.imageRenderSize.Height < RenderSettings.HeadImageRenderSize.Height)
            {
                return new Size(this.imageRenderSize.Width, RenderSettings.HeadImageRenderSize.Height);
            }
            return this.imageRenderSize;
        }

        /// <summary>
        /// 返回一个值，指示桢边界是否发生改变。
        /// </summary>
        /// <param name="ms"></param>
        /// <returns></returns>
        public bool OnTick(int ms)
        {
            // Elapsed time builds up until it reaches the current frame's delay. Then the next
            // frame becomes current (wrapping to 0), its delay is loaded, and the count restarts
            // at 0, dropping any excess. For example, a 100 ms delay with 40 ms ticks advances on
            // the third tick and drops 20 ms.
            elapsedMS += ms;
            bool bkChanged = elapsedMS >= this.frameSpanMS;
            // A single-frame image never reports a change, so it is never redrawn for animation.
            if (this.gifImage.Frames.Count == 1)
            {
                bkChanged = false;    //非动画;
            }
            if (bkChanged)
            {
                frameIndex = frameIndex < this.gifImage.Frames.Count - 1 ? frameIndex + 1 : 0;
                GifFrame f = this.gifImage.Frames[frameIndex];

                this.frameSpanMS = (int)f.Delay.TotalMilliseconds;
                this.elapsedMS = 0;
            }

            return bkChanged;
        }

        internal void MessageRead()
        {
            this.isRead = true;
        }
    }
}
