using System.Drawing;
using System.Drawing.Drawing2D;

namespace GaltaVex.ScreenCapturers.Internals
{
    /// <summary>
    /// 圆角的位置
    /// </summary>
    internal enum RoundStyle
    {
        All
    }

    internal static class GraphicsPathHelper
    {
        /// <summary>
        /// 建立四角为圆角的路径
        /// </summary>
        /// <param name="rect">矩形</param>
        /// <param name="radius">圆角半径</param>
        /// <param name="style">圆角的位置</param>
        /// <param name="correction">是否把宽高各减 1，使边框画在矩形内</param>
        public static GraphicsPath CreatePath(Rectangle rect, int radius, RoundStyle style, bool correction)
        {
            GraphicsPath path = new GraphicsPath();
            int offset = correction ? 1 : 0;
            int diameter = radius * 2;
            int right = rect.Right - offset;
            int bottom = rect.Bottom - offset;

            path.AddArc(rect.X, rect.Y, diameter, diameter, 180, 90);
            path.AddArc(right - diameter, rect.Y, diameter, diameter, 270, 90);
            path.AddArc(right - diameter, bottom - diameter, diameter, diameter, 0, 90);
            path.AddArc(rect.X, bottom - diameter, diameter, diameter, 90, 90);
            path.CloseFigure();
            return path;
        }
    }
}
