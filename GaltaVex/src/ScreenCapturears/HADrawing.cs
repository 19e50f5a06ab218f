using System;
using System.Windows;

namespace GaltaVex.ScreenCapturears
{
    /// <summary>
    /// 绘制辅助
    /// </summary>
    public static class HADrawing
    {
        /// <summary>
        /// 两点确定的矩形，无论拖动方向，宽高都不为负
        /// </summary>
        public static Rect GetRectangle(int x1, int y1, int x2, int y2)
        {
            return new Rect(Math.Min(x1, x2), Math.Min(y1, y2), Math.Abs(x2 - x1), Math.Abs(y2 - y1));
        }
    }
}
