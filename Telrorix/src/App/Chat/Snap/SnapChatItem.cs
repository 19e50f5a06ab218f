/*
 * Draws a burn-after-reading message as a speech bubble. The content is measured with the snap
 * font size and padded by innerMargin. Render calls the base render, fills a rounded body in the
 * sender's color with its pointer triangle, then writes the text in red on that color.
 */
using Telrorix.ChatRendering;
using System.Drawing;

namespace App.Chat.Snap
{
    /// <summary>
    /// 阅后即焚消息。
    /// </summary>
    class SnapChatItem : BaseChatItem
    {
        string content;
        int innerMargin;

        public override ChatMessageType ChatMessageType
        {
            get { return ChatMessageType.Snap; }
        }

        protected override Size ReComputeMainBodyOnRenderSurfaceSizeChanged()
        {
            Size size = this.basicRender.ComputeStringRenderSize(this.content, RenderSettings.SnapChatTextFontSize);
            // Two extra pixels of height are added beyond the margins; for example, content of
            // 50x16 with a margin of 4 gives 58x26.
            return new Size(size.Width + 2 * this.innerMargin, size.Height + 2 * this.innerMargin + 2);
        }

        public override void Render(ISysRender g, int offsetY)
        {
            // The base drawing happens first, so the bubble is painted over it.
            base.Render(g, offsetY);
            Rectangle rect = new Rectangle(this.MainBody.X, this.MainBody.Y + offsetY, this.MainBody.Width, this.MainBody.Height);
            Color color = RenderSettings.GetChatItemMainBodyColor(this.IsMe);
            this.FillRectangle(g, color, rect, RenderSettings.ChatItemCornerRadius);

            // The triangle points are shifted by offsetY like the body, so the pointer stays
            // attached when scrolled.
            g.FillTriangle(color, new Point(this.Triangle[0].X, this.Triangle[0].Y + offsetY), new Point(this.Triangle[1].X, this.Triangle[1].Y + offsetY), new Point(this.Triangle[2].X, this.Triangle[2].Y + offsetY));

            Point startPoint = new Point(this.MainBody.X + this.innerMargin, this.MainBody.Y + this.innerMargin + offsetY);

            // No emotion list is passed here.
            g.RenderTextEmotion(color, RenderSettings.ColorRed, startPoint, RenderSettings.TextFontName, RenderSettings.SnapChatTextFontSize, RenderSettings.TextEmotionSize, this.MainBodyMaxWidth, this.content, null);
        }
    }
}
