using System;
using System.Drawing;

namespace Telrorix.ChatRendering
{
    /// <summary>
    /// 聊天项内可点击的文字按钮。Position 为聊天项内的坐标（不含项的起始Y）。
    /// </summary>
    internal class LinkLabel
    {
        public event Action<LinkLabel> NeedRedraw;
        public event Action<LinkLabel> Clicked;

        private IRender render;
        private int fontSize;
        private string text;
        private Size strSize = Size.Empty;
        private bool isMouseOn = false;
        private Color textColor = Color.FromArgb(18, 150, 219);

        public LinkLabel(IRender _render, string _text, object _tag, int _fontSize)
        {
            this.render = _render;
            this.text = _text;
            this.Tag = _tag;
            this.fontSize = _fontSize;
        }

        public bool Visiable { get; set; }

        public object Tag { get; set; }

        public Point Position { get; set; }

        public string Text
        {
            get { return this.text; }
            set
            {
                this.text = value;
                this.strSize = Size.Empty;
            }
        }

        /// <summary>
        /// 文字尺寸；尚未测得（为空）时再测一次。
        /// </summary>
        public Size StrSize
        {
            get
            {
                if (this.strSize.IsEmpty)
                {
                    this.strSize = this.render.ComputeStringRenderSize(this.text, this.fontSize);
                }
                return this.strSize;
            }
        }

        public void SetTextColor(Color color)
        {
            this.textColor = color;
        }

        public void Render(ISysRender sysRender, int startY)
        {
            if (!this.Visiable)
            {
                return;
            }

            Point pt = new Point(this.Position.X, this.Position.Y + startY);
            sysRender.DrawString(this.textColor, pt, this.text, this.fontSize);
            if (this.isMouseOn)
            {
                //鼠标悬停时加下划线
                sysRender.FillRectangle(this.textColor, new Rectangle(pt.X, pt.Y + this.StrSize.Height - 1, this.StrSize.Width, 1));
            }
        }

        public void SetMouseOn(bool on)
        {
            if (this.isMouseOn == on)
            {
                return;
            }
            this.isMouseOn = on;
            this.NeedRedraw?.Invoke(this);
        }

        public bool Contains(Point pt)
        {
            return new Rectangle(this.Position, this.StrSize).Contains(pt);
        }

        public void MouseClick()
        {
            this.Clicked?.Invoke(this);
        }
    }
}
