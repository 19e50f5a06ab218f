using System;
using System.Drawing;

namespace Telrorix.ChatRendering
{
    /// <summary>
    /// 承载聊天渲染的控件。InvalidateSurface 可能在线程池线程上被调用。
    /// </summary>
    public interface IChatControl
    {
        Size RenderSize { get; }

        event Action<Point> WhenMouseMove;
        event Action<Point> WhenMouseLeave;
        event Action<bool, Point> WhenMouseDown;
        event Action<bool, Point> WhenMouseUp;
        event Action<Size> RenderSurfaceSizeChanged;
        event Action<int> RenderSurfaceYScrollChanged;
        event Action<bool> VisiableChanged;

        void InvalidateSurface();

        void SetRenderTotalHeight(int totalHeight);
    }
}
