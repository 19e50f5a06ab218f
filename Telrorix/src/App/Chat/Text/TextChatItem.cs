/*
 * Shows a single line of system text centred across the available width. The text is measured
 * within MainBodyMaxWidth at the chosen font size, and the height is padded by a margin above and
 * below. OnMainBodyChanged recomputes the centred start X, and Render draws from it.
 */
using Telrorix.ChatRendering;
using System.Drawing;

namespace App.Chat.Text
{
    /// <summary>
    /// 居中显示的文本条目。
    /// </summary>
    class TextChatItem : BaseChatItem
    {
        protected string text;
        protected int margin;                   // 上下留白。
        private int startX;                     // 文本起始的X坐标。
        private int fontSize;

        public TextChatItem(IRender render, int surfaceWidth, string text, int? fontSize = null)
            : base(render, null, surfaceWidth, "", "", false, false)
        {
            this.margin = 6;
            this.text = text;
            // Without an explicit size, the system text font size is used.
            this.fontSize = fontSize.HasValue ? fontSize.Value : RenderSettings.SystemTextFontSize;
        }

        protected override Size ReComputeMainBodyOnRenderSurfaceSizeChanged()
        {
            Size size = this.basicRender.ComputeStringRenderSize(this.text, this.fontSize, this.MainBodyMaxWidth);
            // The width is the measured text width, with no horizontal padding; for example, text
            // of 80x14 gives 80x26.
            return new Size(size.Width, size.Height + 2 * this.margin);
        }

        protected override void OnMainBodyChanged(bool sizeChanged)
        {
            base.OnMainBodyChanged(sizeChanged);
            // The text is centred in the row; for example, X 10, max width 300 and width 80 give a
            // startX of 120.
            this.startX = this.MainBody.X + (this.MainBodyMaxWidth - this.MainBody.Width) / 2;
        }

        /// <summary>
        /// Uses the startX cached by OnMainBodyChanged, so a stale value remains until the main
        /// body changes.
        /// </summary>
        public override void Render(ISysRender g, int offsetY)
        {
            // Y uses offsetY, MainBody.Y and the margin.
            g.DrawString(RenderSettings.SystemTextFontColor, new Point(this.startX, offsetY + this.MainBody.Y + this.margin), this.text, this.fontSize, this.MainBodyMaxWidth, null);
        }
    }
}
