using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace EvteMex.Controls
{
    /// <summary>
    /// 气泡内的一段内容（一段文字或一个表情），气泡按项换行。
    /// </summary>
    public interface IMivaViaInputItem
    {
        int Width { get; }

        int Height { get; }

        /// <summary>
        /// 在 p（左上角）处绘制。brush 不为 null 时代替自身的颜色；selected 表示所在气泡被选中。
        /// </summary>
        void Draw(DrawingContext g, Point p, Brush brush, bool selected);
    }

    /// <summary>
    /// 文字项。换行项的 Content 为换行符，宽度为 0。
    /// </summary>
    public class MivaViaInputText : IMivaViaInputItem
    {
        public const string LineBreak = "\r\n";

        private static readonly Brush MyBrush = new SolidColorBrush(Colors.White);
        private static readonly Brush OtherBrush = new SolidColorBrush(Colors.Black);
        private static readonly Brush QuoteBrush = new SolidColorBrush(Color.FromRgb(102, 102, 102));
        private static readonly Brush brush4Admin = new SolidColorBrush(Color.FromRgb(240, 98, 28));

        private FormattedText formattedText;
        private int width;
        private int height;

        /// <summary>
        /// 管理员发言的文字颜色。
        /// </summary>
        public static Brush Brush4Admin
        {
            get { return brush4Admin; }
        }

        /// <summary>
        /// isMe：自己的气泡（蓝底白字）；isAdmin：管理员发言；isQuote：引用块中的文字（小一号、灰色）。
        /// </summary>
        public MivaViaInputText(string content, bool isMe, bool isAdmin, bool isQuote)
        {
            this.Content = content ?? "";
            this.FontSize = isQuote ? 12 : 14;
            if (isAdmin)
            {
                this.Brush = brush4Admin;
            }
            else if (isQuote)
            {
                this.Brush = QuoteBrush;
            }
            else
            {
                this.Brush = isMe ? MyBrush : OtherBrush;
            }
            this.Measure();
        }

        public string Content { get; private set; }

        public Brush Brush { get; internal set; }

        public double FontSize { get; private set; }

        public int Width
        {
            get { return this.width; }
        }

        public int Height
        {
            get { return this.height; }
        }

        internal void SetFontSize(double fontSize)
        {
            this.FontSize = fontSize;
            this.Measure();
        }

        private void Measure()
        {
            if (this.Content == LineBreak)
            {
                this.formattedText = null;
                this.width = 0;
                this.height = 24;
                return;
            }

            this.formattedText = new FormattedText(this.Content, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, new Typeface(CommonHelper.DefaultFont.Name), this.FontSize, this.Brush);
            this.width = (int)System.Math.Ceiling(this.formattedText.WidthIncludingTrailingWhitespace);
            this.height = (int)System.Math.Ceiling(this.formattedText.Height);
        }

        public void Draw(DrawingContext g, Point p, Brush brush, bool selected)
        {
            if (this.formattedText == null)
            {
                return;
            }

            // 选中时气泡底色变浅，白字看不清，改用深色。
            Brush use = brush ?? (selected && this.Brush == MyBrush ? OtherBrush : this.Brush);
            this.formattedText.SetForegroundBrush(use);
            g.DrawText(this.formattedText, p);
        }

        public override string ToString()
        {
            return this.Content;
        }
    }

    /// <summary>
    /// 表情项，24×24。
    /// </summary>
    public class MivaViaInputEmotion : IMivaViaInputItem
    {
        public MivaViaInputEmotion(ImageSource image)
        {
            this.Image = image;
        }

        public ImageSource Image { get; private set; }

        public int Width
        {
            get { return 24; }
        }

        public int Height
        {
            get { return 24; }
        }

        public void Draw(DrawingContext g, Point p, Brush brush, bool selected)
        {
            if (this.Image == null)
            {
                return;
            }
            g.DrawImage(this.Image, new Rect(p, new Size(24, 24)));
        }
    }
}
