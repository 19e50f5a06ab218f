/*
 * Renders a recalled-message notice as one row: a line of system-coloured text followed by a
 * clickable link label. The base class asks ReComputeMainBodyOnRenderSurfaceSizeChanged for the
 * body size. OnMainBodyChanged then places the link next to the measured text, and Render draws
 * both. Mouse callbacks turn points into item coordinates by subtracting startY. A press of either
 * button on the visible link raises RecalledMessageReEdit with the text held before the recall.
 */
using System;
using System.Linq;
using System.Drawing;
using Telrorix.ChatRendering;

namespace Telrorix.Addins.ChatRendering
{
    /// <summary>
    /// 消息撤消对话项：文字消息显示在撤销之后的对话框中，即表示此消息被撤销；
    /// </summary>
    internal class ChatItemRecallTip : BaseChatItem
    {
        private string content = String.Empty;  //撤销前信息
        public event ESBasic.CbGeneric<string> RecalledMessageReEdit;
        protected string message;
        protected int blankSpaceV = 6;  //上下空白余量
        private int space = 10;  //文本与按钮之间距离

        private int startX;     //渲染开始X轴坐标
        public int StartX
        {
            get { return startX; }
        }

        private int fontSize;
        private LinkLabel linkLabel_ReEdit;
        private Size messageSize;
        /// <summary>
        /// The base item gets no data provider and empty IDs. The link starts visible and forwards
        /// its redraw requests through SpringNeedRedraw.
        /// </summary>
        public ChatItemRecallTip(IRender render, int _surfaceRenderWidth, string msg, string content, int? _fontSize = null)
            : base(render, null, _surfaceRenderWidth, "", "", false, false)
        {
            this.message = msg;
            this.fontSize = _fontSize == null ? RenderSettings.SystemMessageFontSize : _fontSize.Value;
            this.content = content;
            this.linkLabel_ReEdit = new LinkLabel(this.basicRender, "重新编辑", FileBoxButtonType.Open, this.fontSize);
            this.linkLabel_ReEdit.SetTextColor(Color.Blue);
            this.linkLabel_ReEdit.Visiable = true;
            this.linkLabel_ReEdit.NeedRedraw += new Action<LinkLabel>(LinkLabel_ReEdit_NeedRedraw);
        }

        private void LinkLabel_ReEdit_NeedRedraw(LinkLabel linkLabel)
        {
            this.SpringNeedRedraw();
        }

        protected override Size ReComputeMainBodyOnRenderSurfaceSizeChanged()
        {
            // Width is the message width plus the 10 px gap plus the link width. Height is the
            // message height plus 6 px above and below. For example, a 120x18 message and a 48 px
            // link give 178x30.
            this.messageSize = this.basicRender.ComputeStringRenderSize(message, this.fontSize, this.MainBodyMaxWidth);
           return new Size(messageSize.Width + space + linkLabel_ReEdit.StrSize.Width, messageSize.Height + 2 * this.blankSpaceV);
        }

        protected override void OnMainBodyChanged(bool initialized)
        {
            base.OnMainBodyChanged(initialized);
            // The link sits just past the text, at the body top plus half the message height. It
            // must be placed again whenever the body moves.
            this.startX = this.MainBody.X;
            this.linkLabel_ReEdit.Position = new Point(this.startX + messageSize.Width + space, MainBody.Y + messageSize.Height / 2);
        }

        public override void Render(ISysRender sysRender, int startY)
        {
            sysRender.DrawString(RenderSettings.SystemMessageColor, new Point(this.startX, startY + this.blankSpaceV), this.message, this.fontSize, this.MainBodyMaxWidth);
            linkLabel_ReEdit.Render(sysRender, startY);
        }

        public override void OnMouseLeave()
        {
            this.linkLabel_ReEdit.SetMouseOn(false);
        }

        public override void OnMouseMove(int startY, Point p)
        {
            // Points arrive in surface coordinates while the link position is item-relative, so
            // startY is subtracted first.
            Point p2 = new Point(p.X, p.Y - startY);
            bool isIn = this.linkLabel_ReEdit.Contains(p2);
            this.linkLabel_ReEdit.SetMouseOn(isIn);
        }

        private void Label_NeedRedraw(LinkLabel label)
        {
            this.SpringNeedRedraw();
        }

        public override bool OnMouseDown(bool leftButton, int startY, Point p)
        {
            Point p2 = new Point(p.X, p.Y - startY);

            // Returning true reports the press as handled. Presses anywhere else return false.
            if (this.linkLabel_ReEdit.Visiable && this.linkLabel_ReEdit.Contains(p2))
            {
                if (this.RecalledMessageReEdit != null)
                {
                    this.RecalledMessageReEdit(this.content);
                }

                return true;
            }
            return false;
        }
    }
}
