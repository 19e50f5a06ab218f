using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace EvteMex.Controls
{
    /// <summary>
    /// 聊天框中的一个绘制项（气泡、文件、系统提示、引用……）。
    /// 由 ChatBoxCore 按顺序排列：先 SetOffsetY，再 Draw；Draw 之后 Height 才是最新的。
    /// </summary>
    public interface IMivaViaControl
    {
        /// <summary>
        /// 本项占用的高度（含与下一项的间距）。
        /// </summary>
        int Height { get; }

        void SetOffsetY(int offsetY);

        void Draw(DrawingContext g);

        void OnMouseDown(Point p);

        void OnMouseMove(Point p);

        void OnMouseleave();
    }

    /// <summary>
    /// 承载 IMivaViaControl 的界面（ChatContentBox）。
    /// </summary>
    public interface IChatControl
    {
        Size ActualSize { get; }

        Cursor Cursor { get; set; }

        void Invalidate();
    }

    /// <summary>
    /// 消息右键菜单（MivaViaContextMenu）的处理者。
    /// </summary>
    public interface IMivaViaContextMenuHandler
    {
        void OnCopy();

        void OnQuote();

        void OnForwarding();

        void onSaveCopyAs();

        void OnDeleteMsg();

        void OnRecall();

        void OnLostFocus();
    }

    /// <summary>
    /// 聊天框中用到的光标。
    /// </summary>
    public static class ChatBoxCursors
    {
        public static Cursor Arrow
        {
            get { return Cursors.Arrow; }
        }

        public static Cursor Hand
        {
            get { return Cursors.Hand; }
        }
    }
}
