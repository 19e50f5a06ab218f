using System.Collections.Generic;
using System.Drawing;

namespace Telrorix.ChatRendering
{
    /// <summary>
    /// 测量文字（含表情）的渲染尺寸。
    /// </summary>
    public interface IRender
    {
        Size ComputeStringRenderSize(string str, int fontSize);

        Size ComputeStringRenderSize(string str, int fontSize, int maxWidth);

        /// <summary>
        /// emotions 的键为表情在 contentStr 中的位置，值为表情编码。
        /// </summary>
        Size ComputeTextEmotionRenderSize(string fontName, int fontSize, Size emotionSize, int maxTextWidth, string contentStr, Dictionary<uint, uint> emotions = null);
    }

    /// <summary>
    /// 平台绘制器（WPF 或 GDI+）。
    /// </summary>
    public interface ISysRender : IRender
    {
        void SetDrawingContext(object drawingContext);

        void SetComputeGraphics(object computeGraphics);

        Rectangle DrawString(Color color, Point position, string text, int emSize, int maxWidth = 0, string fontName = null);

        void DrawImage(object image, Rectangle rectangle);

        void FillEllipse(Color color, Point center, int radiusX, int radiusY);

        void FillRectangle(Color color, Rectangle rectangle);

        void FillTriangle(Color color, Point pt1, Point pt2, Point pt3);

        void DrawArc(Color color, int radius, Point start, Point end, bool clockwise);

        void FillArc(Color color, int radius, Point center, Point start, Point end, bool clockwise);

        Rectangle RenderTextEmotion(Color backgroundColor, Color color, Point position, string fontName, int fontSize, Size emotionSize, int maxTextWidth, string contentStr, Dictionary<uint, uint> emotions = null);

        /// <summary>
        /// 绘制选择区域的背景，返回被选择的文本（表情为富文本形式）。
        /// </summary>
        string RenderTextEmotionSelected(Color color, Point position, string fontName, int fontSize, Size emotionSize, int maxTextWidth, string contentStr, Dictionary<uint, uint> emotions, Point selectionStart, Point selectionEnd, Color selectionBack);
    }
}
