using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using EvteMex.Controls;

namespace GaltaVex.Controls
{
    /// <summary>
    /// 旧的气泡聊天框：绘制 ChatBoxCore 中的 IMivaViaControl 项（聊天记录、查找结果、引用块）。
    /// 高度随内容变化，由外层的 ScrollViewer 滚动。
    /// </summary>
    public class ChatContentBox : UserControl, IChatControl
    {
        private ChatBoxCore chatBoxCore;

        /// <summary>
        /// 所在的界面：ChatPanel，或聊天记录、查找窗口。
        /// </summary>
        public object parent;

        public ChatContentBox()
        {
            // 透明背景使整个区域都能收到鼠标事件。
            this.Background = Brushes.Transparent;
            this.Focusable = true;
            this.chatBoxCore = new ChatBoxCore(this);
            this.chatBoxCore.TotalHeightChanged += new Action<int>(this.ChatBoxCore_TotalHeightChanged);
        }

        public ChatBoxCore ChatBoxCore
        {
            get { return this.chatBoxCore; }
        }

        public ChatPanel ChatPanel
        {
            get { return this.parent as ChatPanel; }
        }

        #region IChatControl
        public Size ActualSize
        {
            get { return new Size(this.ActualWidth, this.ActualHeight); }
        }

        public void Invalidate()
        {
            this.InvalidateVisual();
        }
        #endregion

        private void ChatBoxCore_TotalHeightChanged(int totalHeight)
        {
            // 可能在绘制过程中发生，排到绘制之后再改高度。
            this.Dispatcher.BeginInvoke(new Action(() => this.Height = totalHeight));
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            this.chatBoxCore.Draw(drawingContext);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            this.chatBoxCore.OnMouseMove(e.GetPosition(this));
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            this.chatBoxCore.OnMouseLeave();
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            this.Focus();
            this.chatBoxCore.OnMouseDown(e.GetPosition(this), e.ChangedButton == MouseButton.Left);
        }
    }
}
