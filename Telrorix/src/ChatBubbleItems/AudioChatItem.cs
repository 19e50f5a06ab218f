/*
 * Draws a voice-message bubble: a tail triangle, a filled body, a duration string and an icon made
 * of a filled wedge plus up to two arcs. The body width grows with durationSeconds, and Render
 * mirrors the text and icon to the right or left edge depending on IsMe. StartPlayback and
 * StopPlayback flip the playing flag and restart or halt playTimer. OnWaveTimerTick, shaped as a
 * timer callback, steps waveFrame through 0, 1, 2, 1, 0 and requests a redraw, so the arcs appear
 * and disappear in turn. Static helpers cast object arguments to the render and timer types they
 * wrap.
 */
using System.Drawing;
using System.Threading;

using Telrorix.ChatRendering;

namespace ChatBubbleItems
{
    class AudioChatItem : BaseChatItem
    {
        int padding;
        object durationText;
        int durationSeconds;
        object playTimer;
        Size textSize;
        int waveFrame;
        bool waveGrowing;
        object payload;
        bool playing;

        public object Payload()
        {
            return this.payload;
        }

        public override ChatMessageType ChatMessageType
        {
            get
            {
                return ChatMessageType.AudioMessage;
            }
        }

        protected override Size ReComputeMainBodyOnRenderSurfaceSizeChanged()
        {
            // textSize is cached here so Render can place the duration string; it uses the same
            // font size that DrawString uses there.
            this.textSize = MeasureText(this.basicRender, this.durationText, RenderSettings.EHwfbNrfjh);
            // Width is 60 px plus 140 px scaled by duration over 60 s, truncated by the int cast:
            // 10 s gives 60 + 23 = 83 and 60 s gives 200. Height is the text height, padding on
            // both sides and 2 px.
            return new Size((60 + (int)(140 * this.durationSeconds * 1f / 60f)), (this.textSize.Height + (2 * this.padding) + 2));
        }

        public override void Render(ISysRender g, int contentOffset)
        {
            base.Render(g, contentOffset);

            Color bubbleColor = GetBubbleColor(this.IsMe);
            // Each vertex gets the same contentOffset as the body, so the tail scrolls with it.
            FillTriangleShape(g, bubbleColor, new Point(this.Triangle[0].X, this.Triangle[0].Y + contentOffset), new Point(this.Triangle[1].X, this.Triangle[1].Y + contentOffset), new Point(this.Triangle[2].X, this.Triangle[2].Y + contentOffset));

            Rectangle mainBody = new Rectangle(this.MainBody.X, this.MainBody.Y + contentOffset, this.MainBody.Width, this.MainBody.Height);
            FillRectangle(g, bubbleColor, mainBody, RenderSettings.FYffoMh2Rj);

            // The icon anchor sits padding px inside the outer edge: the right edge for own
            // messages, the left edge otherwise.
            Point center;
            if (this.IsMe)
            {
                center = new Point(mainBody.Right - this.padding, mainBody.Y + (mainBody.Height / 2));
            }
            else
            {
                center = new Point(mainBody.Left + this.padding, mainBody.Y + (mainBody.Height / 2));
            }
            Color color = GetIconColor(this.IsMe);

            Point textStart;
            if (this.IsMe)
            {
                // The text is placed beside the icon on its inner side, past a 20 px icon span and
                // a 4 px gap; for own messages the text width is also subtracted so the text ends
                // at that gap.
                textStart = new Point((center.X - 20) - this.textSize.Width - 4, mainBody.Y + this.padding);
            }
            else
            {
                textStart = new Point(center.X + 20 + 4, mainBody.Y + this.padding);
            }
            g.DrawString(color, textStart, (string)this.durationText, RenderSettings.EHwfbNrfjh, 0, null);

            int waveSpacing = 6;
            bool clockwise = !this.IsMe;
            // direction mirrors every x offset. For IsMe it is 1, so point5 lands at center.X - 4,
            // the inner arc at center.X - 9 and the outer arc at center.X - 16, all inside the 20
            // px span left for the icon.
            int direction = this.IsMe ? 1 : -1;
            Point triangleArcStart = new Point(center.X, center.Y);
            Point point5 = new Point(center.X - 4 * direction, center.Y - 3);
            Point point6 = new Point(center.X - 4 * direction, center.Y + 3);
            // A radius-6 wedge from center through the points 3 px above and below.
            FillArcShape(g, color, 6, triangleArcStart, point5, point6, clockwise);

            // Frames 0 and 1 draw the 10 px tall inner arc, frame 0 also draws the 16 px outer
            // arc, and frame 2 leaves only the wedge.
            if (this.waveFrame <= 1)
            {
                Point innerStart = new Point(point5.X - waveSpacing * direction + direction, center.Y - 5);
                Point innerEnd = new Point(point5.X - waveSpacing * direction + direction, center.Y + 5);
                DrawArcShape(g, color, 12, innerStart, innerEnd, clockwise);
            }

            if (this.waveFrame == 0)
            {
                Point outerStart = new Point(point5.X - (waveSpacing * 2) * direction, center.Y - 8);
                Point outerEnd = new Point(point5.X - (waveSpacing * 2) * direction, center.Y + 8);
                DrawArcShape(g, color, 18, outerStart, outerEnd, clockwise);
            }
        }

        public bool IsActive()
        {
            return this.playing;
        }

        public void StartPlayback()
        {
            // Repeated starts are ignored. Change(0, 300) fires the timer at once and then every
            // 300 ms.
            if (this.playing)
            {
                return;
            }
            this.playing = true;
            ChangeTimer(this.playTimer, 0, 300);
        }

        public void StopPlayback()
        {
            if (!this.playing)
            {
                return;
            }
            this.playing = false;
            // Change(-1, -1) disables the timer. Resetting waveFrame to 0 leaves the icon at rest
            // with both arcs showing.
            ChangeTimer(this.playTimer, -1, -1);
            this.waveFrame = 0;
            this.SpringNeedRedraw();
        }

        /// <summary>
        /// Frame 0 sets growing and frame 2 clears it, while frame 1 keeps the current direction.
        /// From 0 the sequence is 1, 2, 1, 0 and then it repeats.
        /// </summary>
        private void OnWaveTimerTick(object state)
        {
            if (this.waveFrame == 0)
            {
                this.waveGrowing = true;
            }
            if (this.waveFrame == 2)
            {
                this.waveGrowing = false;
            }

            if (this.waveGrowing)
            {
                this.waveFrame++;
            }
            else
            {
                this.waveFrame--;
            }
            this.SpringNeedRedraw();
        }

        /// <summary>
        /// The timer is the only resource released here.
        /// </summary>
        public override void Dispose()
        {
            DisposeTimer(this.playTimer);
        }

        static AudioChatItem()
        {
            // A static constructor runs once, before the type is first used, so resources are
            // initialized before any rendering.
            InitializeResources();
        }

        internal static object GetResourceObject(int index)
        {
            return ImageResources.StringTable.bBaJLogMnq(index);
        }

        internal static object FormatText(object format, object arg)
        {
            return string.Format((string)format, arg);
        }

        internal static Size MeasureText(object render, object text, int fontSize)
        {
            return ((IRender)render).ComputeStringRenderSize((string)text, fontSize);
        }

        internal static Color GetBubbleColor(bool isMe)
        {
            return RenderSettings.XfgfGpxo3Z(isMe);
        }

        internal static void FillTriangleShape(object render, Color color, Point pt1, Point pt2, Point pt3)
        {
            ((ISysRender)render).FillTriangle(color, pt1, pt2, pt3);
        }

        internal static Color GetIconColor(bool isMe)
        {
            return RenderSettings.GZJfyjO0fk(isMe);
        }

        internal static void FillArcShape(object render, Color color, int radius, Point center, Point arcStart, Point arcEnd, bool clockwise)
        {
            ((ISysRender)render).FillArc(color, radius, center, arcStart, arcEnd, clockwise);
        }

        internal static void DrawArcShape(object render, Color color, int radius, Point arcStart, Point arcEnd, bool clockwise)
        {
            ((ISysRender)render).DrawArc(color, radius, arcStart, arcEnd, clockwise);
        }

        /// <summary>
        /// Passes back Timer.Change's result; the callers in this class ignore it.
        /// </summary>
        internal static bool ChangeTimer(object timer, int dueTime, int period)
        {
            return ((System.Threading.Timer)timer).Change(dueTime, period);
        }

        internal static void DisposeTimer(object timer)
        {
            ((System.Threading.Timer)timer).Dispose();
        }

        internal static void InitializeResources()
        {
            EmbeddedResources.EmbeddedResourceLoader.EnsureInitialized();
        }
    }
}
