using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using GaltaVex.Models;
using TalkBase;

namespace EvteMex.Controls
{
    /// <summary>
    /// ChatContentBox 的内核：按顺序排列 ControlList 中的各项，绘制，并把鼠标事件分给所在的项。
    /// 各项的高度在 Draw 之后才准确，所以每次绘制都重新排列；总高度变化时通知宿主（TotalHeightChanged）。
    /// </summary>
    public class ChatBoxCore
    {
        /// <summary>
        /// 第一项上方的留白。引用块画在 offsetY - 10 处，留白不能小于 10。
        /// </summary>
        private const int TopSpace = 10;

        private IChatControl host;
        private List<IMivaViaControl> controlList = new List<IMivaViaControl>();
        private List<int> tops = new List<int>();
        private IMivaViaControl mouseOnControl;
        private IMivaViaControl pressedControl;
        private int totalHeight = TopSpace;

        public ChatOrRecordtype chatOrRecordtype = ChatOrRecordtype.Text;

        /// <summary>
        /// 内容总高度变化（宿主据此改变自身高度，以便外层滚动）。
        /// </summary>
        public event Action<int> TotalHeightChanged;

        public ChatBoxCore(IChatControl _host)
        {
            this.host = _host;
        }

        /// <summary>
        /// 调用者可整体替换列表（如查找时换成过滤后的列表），之后调用 AutoSizeChanged。
        /// </summary>
        public List<IMivaViaControl> ControlList
        {
            get { return this.controlList; }
            set
            {
                this.controlList = value ?? new List<IMivaViaControl>();
                this.mouseOnControl = null;
                this.pressedControl = null;
            }
        }

        /// <summary>
        /// 按各项当前的高度重新排列，更新总高度并重绘。
        /// </summary>
        public void AutoSizeChanged()
        {
            this.Layout();
            this.host.Invalidate();
        }

        private void Layout()
        {
            int y = TopSpace;
            this.tops.Clear();
            foreach (IMivaViaControl control in this.controlList)
            {
                this.tops.Add(y);
                control.SetOffsetY(y);
                y += control.Height;
            }
            this.SetTotalHeight(y);
        }

        private void SetTotalHeight(int height)
        {
            if (height == this.totalHeight)
            {
                return;
            }
            this.totalHeight = height;
            this.TotalHeightChanged?.Invoke(height);
        }

        /// <summary>
        /// 逐项定位并绘制。一项绘制后高度可能改变（宽度变了会重新换行），下一项紧接其后。
        /// </summary>
        public void Draw(DrawingContext g)
        {
            int y = TopSpace;
            this.tops.Clear();
            foreach (IMivaViaControl control in this.controlList)
            {
                this.tops.Add(y);
                control.SetOffsetY(y);
                control.Draw(g);
                y += control.Height;
            }
            this.SetTotalHeight(y);
        }

        /// <summary>
        /// 纵向落在哪一项的范围内，就是哪一项。
        /// </summary>
        private IMivaViaControl GetControlAt(Point p)
        {
            for (int i = 0; i < this.tops.Count && i < this.controlList.Count; i++)
            {
                if (p.Y >= this.tops[i] && p.Y < this.tops[i] + this.controlList[i].Height)
                {
                    return this.controlList[i];
                }
            }
            return null;
        }

        public void OnMouseMove(Point p)
        {
            IMivaViaControl control = this.GetControlAt(p);
            if (this.mouseOnControl != null && this.mouseOnControl != control)
            {
                this.mouseOnControl.OnMouseleave();
            }
            this.mouseOnControl = control;
            if (control == null)
            {
                this.host.Cursor = ChatBoxCursors.Arrow;
                return;
            }
            control.OnMouseMove(p);
        }

        public void OnMouseLeave()
        {
            if (this.mouseOnControl != null)
            {
                this.mouseOnControl.OnMouseleave();
                this.mouseOnControl = null;
            }
        }

        /// <summary>
        /// 左键做各项的点击动作，右键弹出该项的菜单。按到另一项时，上一项失去选中。
        /// </summary>
        public void OnMouseDown(Point p, bool leftButton)
        {
            IMivaViaControl control = this.GetControlAt(p);
            if (this.pressedControl != null && this.pressedControl != control)
            {
                (this.pressedControl as IMivaViaContextMenuHandler)?.OnLostFocus();
            }
            this.pressedControl = control;
            if (control == null)
            {
                return;
            }
            SetLeftDown(control, leftButton);
            control.OnMouseDown(p);
        }

        private static void SetLeftDown(IMivaViaControl control, bool leftButton)
        {
            switch (control)
            {
                case MivaViaContentEmotionAndText c: c.isleftDown = leftButton; break;
                case MivaViaContentImage c: c.isleftDown = leftButton; break;
                case CydebexAudioMessageBox c: c.isleftDown = leftButton; break;
                case MivaViaCard c: c.isleftDown = leftButton; break;
                case MivaViaCommunicate c: c.isleftDown = leftButton; break;
                case OrayFileBox2 c: c.isleftDown = leftButton; break;
                case ChatRecordContent c: c.isleftDown = leftButton; break;
            }
        }

        /// <summary>
        /// 在末尾加一个引用块。
        /// </summary>
        internal void AppendQuote(QuoteMessage quote, bool isMe)
        {
            List<IMivaViaInputItem> items = quote.ListICydebexContent;
            if (items == null)
            {
                items = new List<IMivaViaInputItem>();
                items.Add(new MivaViaInputText(quote.QuoteInfo, isMe, false, true));
            }
            this.controlList.Add(new MivaViaQuote(items, this.host, isMe, quote));
            this.AutoSizeChanged();
        }

        /// <summary>
        /// 把文字与表情拆成气泡的内容项：每个字一项（便于逐字换行），换行符成为 lineBreak 项（为空时用 "\r\n"），
        /// 表情插在 NonTextItemDictionary 的键所指的位置之前（超出文字长度的放在最后）。
        /// brush 不为 null 时代替文字颜色，fontSize 不为 null 时代替字号。
        /// </summary>
        public List<IMivaViaInputItem> GetIMivaViaInputItems4Text(bool isMe, ChatBoxContent2 content, bool isAdmin, string lineBreak, Brush brush = null, double? fontSize = null)
        {
            List<IMivaViaInputItem> items = new List<IMivaViaInputItem>();
            string text = content.Text ?? "";
            Dictionary<uint, uint> emotions = content.NonTextItemDictionary ?? new Dictionary<uint, uint>();
            if (string.IsNullOrEmpty(lineBreak))
            {
                lineBreak = MivaViaInputText.LineBreak;
            }

            for (int i = 0; i <= text.Length; i++)
            {
                if (emotions.ContainsKey((uint)i))
                {
                    items.Add(GetEmotionItem(emotions[(uint)i]));
                }
                if (i == text.Length)
                {
                    break;
                }

                char c = text[i];
                if (c == '\r')
                {
                    continue;
                }
                MivaViaInputText item = new MivaViaInputText(c == '\n' ? lineBreak : c.ToString(), isMe, isAdmin, false);
                if (brush != null)
                {
                    item.Brush = brush;
                }
                if (fontSize != null)
                {
                    item.SetFontSize(fontSize.Value);
                }
                items.Add(item);
            }

            List<uint> rest = new List<uint>();
            foreach (uint pos in emotions.Keys)
            {
                if (pos > text.Length)
                {
                    rest.Add(pos);
                }
            }
            rest.Sort();
            foreach (uint pos in rest)
            {
                items.Add(GetEmotionItem(emotions[pos]));
            }

            // 空消息也给一项，气泡才有高度。
            if (items.Count == 0)
            {
                items.Add(new MivaViaInputText("", isMe, isAdmin, false));
            }
            return items;
        }

        private static IMivaViaInputItem GetEmotionItem(uint emotionIndex)
        {
            List<ImageSource> emotionList = GaltaVex.GlobalResourceManager.EmotionList;
            ImageSource image = emotionIndex < emotionList.Count ? emotionList[(int)emotionIndex] : null;
            return new MivaViaInputEmotion(image);
        }
    }
}
