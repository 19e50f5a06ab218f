/*
 * Shows one animated GIF inside a chat bubble by cycling through the frames of a GifImage. The
 * constructor fixes the drawn size and the first frame's delay. A caller then feeds elapsed time
 * into AdvanceFrame, which moves the current frame index, and Render draws whichever frame is
 * current. The size of the "GIF" label is a static shared by all items and is only computed in
 * ReComputeMainBodyOnRenderSurfaceSizeChanged, so the label is positioned with Size.Empty until
 * that method has run.
 */
using System.Drawing;
using System.Linq;
using ESBasic;
using Telrorix.ChatRendering;

namespace App.GifChat
{
    /// <summary>
    /// Gif图片(图文消息或者多图消息中的Gif图片)
    /// </summary>
    internal class GifChatItem : BaseChatItem
    {
        static readonly Color GIFName_ForeColor = Color.FromArgb(253, 93, 93);
        static readonly string GIFName = "GIF";
        /// <summary>
        /// Shared by every instance, so the last autoplay item to recompute its layout sets the
        /// value all items use.
        /// </summary>
        static Size GIFNameSize;

        bool isAutoPlay;
        bool isStopped = false;
        readonly GifImage gifImg;
        Size bitmapSize;
        int curFrameIndex = 0; //当前Frame的索引
        int curFrameTimeCounter = 0; //当前Frame的计时器
        int curFrameDelay; //当前Frame的Delay

        public override ChatMessageType ChatMessageType
        {
            get { return ChatMessageType.Gif; }
        }

        /// <param name="bitmapSize">如果不明确制定，会从Gif的第一帧中取其大小作为位图的大小</param>
        public GifChatItem(IRender render, IRenderDataProvider dataProvider, int msgID, string senderID, string targerID,
             bool isMe, bool isPrivate, GifImage img, bool isAutoPlay, bool isStopped, Size? bitmapSize = null)
            : base(render, dataProvider, msgID, senderID, targerID, isMe, isPrivate)
        {
            this.curFrameIndex = 0;
            this.curFrameTimeCounter = 0;
            if (bitmapSize != null)
                this.bitmapSize = bitmapSize.Value;
            else
            {
                // Needs at least one frame: an empty Frames list throws here. The double sizes are
                // truncated to int.
                Size itemSize = new Size((int)img.Frames[0].Width, (int)img.Frames.First().Height);
                this.bitmapSize = ChatRenderHelper.GetBitmapMaxSize(itemSize, RenderSettings.MaxGIFItemSize);
            }

            this.gifImg = img;
            // Delay in whole milliseconds, truncated, so 33.9 ms becomes 33.
            this.curFrameDelay = (int)((GifImage)this.gifImg).Frames[0].Delay.TotalMilliseconds;
            this.isAutoPlay = isAutoPlay;
            this.isStopped = isStopped;
        }

        public override void Render(ISysRender g, int yOffset)
        {
            base.Render(g, yOffset);

            object frameImg = ((GifFrame)this.gifImg.Frames[this.curFrameIndex]).Img;
            Rectangle bitmapRTB = new Rectangle(this.MainBody.X, this.MainBody.Y + yOffset, this.bitmapSize.Width, this.bitmapSize.Height);

            g.DrawImage(frameImg, bitmapRTB);

            // The label appears only for the user's own messages that autoplay and have not been
            // stopped.
            if (this.IsMe && this.isAutoPlay && !this.isStopped)
            {
                Color colFromIsMe = RenderSettings.GetRenderColor(IsMe);

                //绘制"GIF"字样
                Point a = new Point(bitmapRTB.X - GIFNameSize.Width - 4, bitmapRTB.Y + bitmapRTB.Height - GIFNameSize.Height + 2);
                // The label sits 4 px left of the image with its bottom 2 px below the image's
                // bottom edge.
                g.RenderTextEmotion(colFromIsMe, GIFName_ForeColor, a, RenderSettings.TextFontName,
                   RenderSettings.UnReadTipSize, Size.Empty, this.MainBodyMaxWidth, GIFName, null);
            }
        }

        protected override Size ReComputeMainBodyOnRenderSurfaceSizeChanged()
        {
            if (this.isAutoPlay)
            {
                GIFNameSize = this.basicRender.ComputeTextEmotionRenderSize(RenderSettings.TextFontName, RenderSettings.UnReadTipSize, Size.Empty, this.MainBodyMaxWidth, GIFName, null);
            }

            // Only the height is raised. For example, a 100x20 bitmap with a minimum bubble height
            // of 40 gives 100x40.
            return this.bitmapSize.Height < RenderSettings.TextBubbleVerMinSize.Height ? new Size(this.bitmapSize.Width, RenderSettings.TextBubbleVerMinSize.Height) : this.bitmapSize;
        }

        /// <summary>
        /// 累计计时，达到当前Frame的Delay时切换到下一帧
        /// </summary>
        /// <param name="elapsedMillisec">自上次回调到现在间隔的毫秒数</param>
        /// <returns>是否切换了帧</returns>
        public bool AdvanceFrame(int elapsedMillisec)
        {
            this.curFrameTimeCounter += elapsedMillisec;
            // For example, with a 100 ms delay and calls of 60 ms, the second call reaches 120 and
            // switches frames. The counter then resets to 0, so the 20 ms overshoot is lost. A
            // delay of 0 switches on every call.
            bool frameChanged = this.curFrameTimeCounter >= this.curFrameDelay;
            if (this.gifImg.Frames.Count == 1)
                frameChanged = false;

            if (frameChanged)
            {
                // Wraps to the first frame after the last one. With 3 frames, index 2 goes to 0.
                this.curFrameIndex = this.curFrameIndex < this.gifImg.Frames.Count - 1 ? this.curFrameIndex + 1 : 0; //切换frame
                GifFrame curFrame = ((GifFrame)this.gifImg.Frames[this.curFrameIndex]);
                this.curFrameDelay = (int)(curFrame.Delay.TotalMilliseconds);
                this.curFrameTimeCounter = 0;
            }

            return frameChanged;
        }

        internal void Stop()
        {
            // Only hides the label in Render. AdvanceFrame itself does not check this flag.
            this.isStopped = true;
        }

        static GifChatItem()
        {
            GIFNameSize = Size.Empty;
        }
    }
}
