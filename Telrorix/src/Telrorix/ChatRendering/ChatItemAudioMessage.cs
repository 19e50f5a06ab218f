/*
 * Draws a voice-message bubble whose width grows with the recording length, and plays a three-step
 * speaker-wave animation while playing. The width is fixed in
 * ReComputeMainBodyOnRenderSurfaceSizeChanged. Render draws the tail triangle, the rounded
 * background, the duration text and the wave icon, mirrored for own versus others' messages. Start
 * and Stop switch a thread-pool timer that steps animationIndex every 300 ms, and each step
 * requests a redraw. Dispose releases the timer.
 */
using System;
using System.Drawing;

using System.Windows.Threading;

namespace Telrorix.ChatRendering
{
    /// <summary>
    /// 语音消息.
    /// </summary>
    internal class ChatItemAudioMessage : BaseChatItem
    {
        public object AudioMessage
        {
            get { return this.audioMessage; }
        }

        public override ChatMessageType ChatMessageType
        {
            get { return ChatMessageType.AudioMessage; }
        }

        private const int MaxAudioMessageSecs = 60;  //语音留言最大秒数
        private const int MaxBackgroundWidth = 200;
        private const int MinBackgroundWidth = 60;

        private string content;
        private int SpaceLength = 8;        //文字距离边界的间距
        private int audioMessageSecs = 10;

        private System.Threading.Timer timer;

        private Size textSize;
        private object audioMessage;
        
        public ChatItemAudioMessage(IRender render, IRenderDataProvider provider, int renderWidth, string msgID, string userID, bool me, bool drawName, int _audioMessageSecs, object _audioMessage)
            : base(render, provider, renderWidth, msgID, userID, me, drawName)
        {
            this.audioMessageSecs = _audioMessageSecs;
            this.audioMessage = _audioMessage;
            // The duration text is the seconds followed by two apostrophes, so 10 becomes 10''.
            this.content = String.Format("{0}''", this.audioMessageSecs);
            // A due time and period of -1 create the timer disabled. Start enables it.
            this.timer = new System.Threading.Timer(timer1_Tick, null, -1, -1);
        }

        protected override Size ReComputeMainBodyOnRenderSurfaceSizeChanged()
        {
            // Width runs linearly from 60 px at zero seconds to 200 px at 60 s. For 10 s: 60 +
            // (int)(140f * 10 / 60) = 60 + 23 = 83.
            int backgroundWidth = MinBackgroundWidth + (int)((MaxBackgroundWidth - MinBackgroundWidth) * 1f * this.audioMessageSecs / MaxAudioMessageSecs);
            this.textSize =this.basicRender.ComputeStringRenderSize(this.content, RenderSettings.SystemFontSize);
            // Height is the text height plus 8 px padding above and below, plus 2.
            return new Size(backgroundWidth, this.textSize.Height + 2 * this.SpaceLength + 2);     //可变背景宽度；
        }

        public override void Render(ISysRender sysRender, int startY)
        {
            base.Render(sysRender, startY);

            Color bgColor = RenderSettings.GetTextBackColor(this.IsMe);
            //绘制三角
            sysRender.FillTriangle(bgColor, new Point(this.Triangle[0].X, this.Triangle[0].Y + startY), new Point(this.Triangle[1].X, this.Triangle[1].Y + startY), new Point(this.Triangle[2].X, this.Triangle[2].Y + startY));

            //绘制正文背景；
            Rectangle renderPosition = new Rectangle(this.MainBody.X, this.MainBody.Y + startY, this.MainBody.Width, this.MainBody.Height);
            this.FillRectangle(sysRender, bgColor, renderPosition, RenderSettings.ContentBackgroundRadius);

            // The icon anchor sits 8 px inside the outer edge and is vertically centred. The outer
            // edge is the right one for own messages and the left one for others.
            Point centerPoint = this.IsMe ? new Point(renderPosition.Right - this.SpaceLength, renderPosition.Y + renderPosition.Height / 2) : new Point(renderPosition.Left + this.SpaceLength, renderPosition.Y + renderPosition.Height / 2);
            Color centerColor = RenderSettings.GetTextColor(this.IsMe);

            //绘制文字;
            Point p = this.IsMe ? new Point(centerPoint.X - 20 - this.textSize.Width - 4, renderPosition.Y + this.SpaceLength) : new Point(centerPoint.X + 20 + 4, renderPosition.Y + this.SpaceLength);
            sysRender.DrawString(centerColor, p, this.content, RenderSettings.SystemFontSize);
            int LINE_SPACE = 6;
            //绘制扇形
            bool isAntiClockWise = !this.IsMe;           //逆时针;
            // factor flips the sign of the horizontal offsets, so the wave shape mirrors between
            // the two sides.
            int factor = IsMe ? 1 : -1;
            Point arcC = new Point(centerPoint.X, centerPoint.Y);
            Point arcA = new Point(centerPoint.X - 4 * factor, centerPoint.Y - 3);
            Point arcB = new Point(centerPoint.X - 4 * factor, centerPoint.Y + 3);
            sysRender.FillArc(centerColor, LINE_SPACE, arcC, arcA, arcB, isAntiClockWise);

            // animationIndex 0 draws the fan and both arcs, 1 draws the fan and the inner arc, and
            // 2 draws only the fan.
            if (this.animationIndex > 1)
            {
                return;
            }
            //绘制圆弧
            Point arc2A1 = new Point(arcA.X - LINE_SPACE * factor + factor, centerPoint.Y - 5);
            Point arc2B1 = new Point(arcA.X - LINE_SPACE * factor + factor, centerPoint.Y + 5);
            sysRender.DrawArc(centerColor, 12, arc2A1, arc2B1, isAntiClockWise);

            if (this.animationIndex == 0)
            {
                Point arc3A1 = new Point(arcA.X - LINE_SPACE * 2 * factor, centerPoint.Y - 8);
                Point arc3B1 = new Point(arcA.X - LINE_SPACE * 2 * factor, centerPoint.Y + 8);
                sysRender.DrawArc(centerColor, 18, arc3A1, arc3B1, isAntiClockWise);
            }
        }

        private int animationIndex = 0;          //动画桢索引；0,1,2;
        private bool animationIncreasing = true; //animationIndex增加还是减少;

        private bool isPlaying = false;
        public bool IsPlaying
        {
            get { return this.isPlaying; }
        }

        public void Start()
        {
            if (this.isPlaying)
            {
                return;
            }

            this.isPlaying = true;
            // A zero due time makes the first step fire at once. After that it fires every 300 ms.
            this.timer.Change(0, 300);
        }

        public void Stop()
        {
            if (!this.isPlaying)
            {
                return;
            }

            this.isPlaying = false;
            this.timer.Change(-1, -1);

            //让动画返回起始状态;
            this.animationIndex = 0;
            // Resetting to index 0 and redrawing leaves the full, still icon on screen after
            // playback stops.
            this.SpringNeedRedraw();
        }

        private void timer1_Tick(object state)
        {
            // The index bounces 0,1,2,1,0 and so on. The direction turns upward at 0 and downward
            // at 2 before each step.
            if (this.animationIndex == 0)
            {
                this.animationIncreasing = true;
            }
            if (this.animationIndex == 2)
            {
                this.animationIncreasing = false;
            }

            if (this.animationIncreasing)
            {
                ++this.animationIndex;
            }
            else
            {
                --this.animationIndex;
            }

            this.SpringNeedRedraw();
        }

        public override void Dispose()
        {
            this.timer.Dispose();
        }
    }
}
