/*
 * Draws chat message text, inline emotion images and simple filled shapes onto a WPF
 * DrawingContext, and measures text so callers can lay out messages and map mouse points to
 * characters. Every drawing call goes through the context stored by SetDrawingContext, so that
 * must be called first. Colours become SolidColorBrush objects held in a static cache that all
 * instances share. Messages with emotions are first rewritten by GetContentStr4Draw, which puts
 * one placeholder glyph at each emotion and, where the image would not fit, a line break before
 * it; the result is cached per content string. RenderTextEmotion draws that rewritten text and
 * paints each image over its placeholder, while RenderTextEmotionSelected turns two points into
 * character indices by binary search, highlights that range and returns the matching slice of the
 * rich text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Windows;
using System.Windows.Media;
using Color = System.Drawing.Color;
using Point = System.Drawing.Point;
using Size = System.Drawing.Size;

namespace Telrorix.ChatRendering.ChatRendering.Platform
{
    /// <summary>
    /// 基于WPF的消息渲染器
    /// </summary>
    class WpfRender : ISysRender, IRender
    {
        #region Managment：表情图片集合，笔刷管理，Model管理

        /// <summary>
        /// Static, so each System.Drawing.Color gets one brush that every WpfRender instance
        /// shares. GetSolidColorBrush adds the entries and no shown code removes them, so callers
        /// must not change a brush taken from here; RenderTextEmotionSelected clones one before
        /// setting its opacity.
        /// </summary>
        private static ESBasic.ObjectManagement.Managers.ObjectManager<Color, SolidColorBrush> BrushManager = new ESBasic.ObjectManagement.Managers.ObjectManager<Color, SolidColorBrush>();
        /// <summary>
        /// Static typeface table keyed by font family name, filled in the constructor and read by
        /// GetTypeface.
        /// </summary>
        private static ESBasic.ObjectManagement.Managers.ObjectManager<string, Typeface> TypefaceManager = new ESBasic.ObjectManagement.Managers.ObjectManager<string, Typeface>();

        /// <summary>
        /// Emotion images keyed by emotion code. RenderTextEmotion looks codes up here, so a code
        /// with no entry throws KeyNotFoundException while drawing.
        /// </summary>
        public Dictionary<int, ImageSource> emotionList;
        #endregion

        //================================================================================
        /// <summary>
        /// 行间距
        /// </summary>        
        private double lineHeigth = 18.5;

        /// <summary>
        /// 渲染模式集合，用于管理RenderModel
        /// </summary>
        private ESBasic.ObjectManagement.Managers.ObjectManager<string, RenderModel> renderModelManager = new ESBasic.ObjectManagement.Managers.ObjectManager<string, RenderModel>();
        
        /// <summary>
        /// 系统字体控件
        /// </summary>
        private Typeface systemTypeface;

        /// <summary>
        /// 当前的渲染对象（DrawingContext）
        /// </summary>
        private DrawingContext drawingContext;

        //====================================================================================
        //初始化函数
        public WpfRender(Dictionary<int, object> dic)
		{
            #region 初始化字体管理器
            // If enumerating the fonts fails, the table stays partly filled and the catch only
            // makes sure systemTypeface is set.
            try
            {
                string defaultFontName = System.Drawing.SystemFonts.DefaultFont.Name;
                systemTypeface = new Typeface(defaultFontName);
                TypefaceManager.Add(defaultFontName, systemTypeface);

                System.Drawing.Text.InstalledFontCollection installedFontCollection = new System.Drawing.Text.InstalledFontCollection();
                foreach (System.Drawing.FontFamily fontFamily in installedFontCollection.Families)
                {
                    // The default font was added first, so it is skipped here to avoid adding its
                    // name a second time.
                    if (defaultFontName != fontFamily.Name)
                    {
                        Typeface typeface = new Typeface(fontFamily.Name);
                        TypefaceManager.Add(fontFamily.Name, typeface);
                    }
                }
            }
            catch (Exception)
            {
                systemTypeface = new Typeface(System.Drawing.SystemFonts.DefaultFont.Name);
            }
            #endregion

            #region 初始化表情图片
            // Every value must be an ImageSource, or the cast below throws InvalidCastException. A
            // null dictionary leaves the list empty.
            this.emotionList = new Dictionary<int, ImageSource>();
            if (dic != null)
            {
                foreach (int key in dic.Keys)
                {
                    this.emotionList.Add(key, (ImageSource)dic[key]);
                }
            }            
            #endregion
		}

        /// <summary>
        /// 在字体管理器中，获取指定字体名字字体，如果没有，就使用默认字体
        /// </summary>
        /// <param name="name">字体名称</param>
        /// <returns>如果没有该字体名，则返回默认字体名，否则返回该字体名</returns>
        private Typeface GetTypeface(string name)
        {
            // A name with no entry falls back to the entry for the system default font.
            Typeface typeface = TypefaceManager.Get(name);
            if (null == typeface)
                return TypefaceManager.Get(System.Drawing.SystemFonts.DefaultFont.Name);
            else
                return typeface;
        }
        
        /// <summary>
        /// 设置DC
        /// </summary>
        /// <param name="_drawingContext"></param>
        public void SetDrawingContext(object _drawingContext)
        {
            // The cast throws for anything that is not a DrawingContext. All Draw, Fill and Render
            // methods write to this context, so it must be set before any of them is called.
            this.drawingContext = (DrawingContext)_drawingContext;
        }

        /// <summary>
        /// 设置Graphics
        /// </summary>
        /// <param name="_computeGraphics"></param>
        public void SetComputeGraphics(object _computeGraphics)
        {
 
        }

        /// <summary>
        /// BrushManager中获取SolidColorBrush(笔刷),如果不存在，添加一个新的，并添加到BrushManager中
        /// </summary>
        /// <param name="color">颜色</param>
        /// <returns>返回颜色为Color的笔刷</returns>
        private SolidColorBrush GetSolidColorBrush(Color color)
        {
            // Brushes are created only once per colour; later calls return the cached instance.
            SolidColorBrush solidColorBrush = BrushManager.Get(color);
            if (null == solidColorBrush)
            {
                // The System.Drawing channels map one to one onto the WPF colour, alpha included.
                solidColorBrush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B));
                BrushManager.Add(color, solidColorBrush);
            }

            return solidColorBrush;
        }        

        /// <summary>
        /// 绘制字符串
        /// </summary>
        /// <param name="color">前景色</param>
        /// <param name="position">起点坐标</param>
        /// <param name="str">绘制字符串</param>
        /// <param name="emSize">字体大小</param>
        /// <param name="maxTextWidth">文本的最大宽度，0值表示不限制</param>
        /// <param name="fontName">字体名称</param>
        public System.Drawing.Rectangle DrawString(Color color, Point position, string str, int emSize, int maxTextWidth = 0, string fontName = null)
        {
            SolidColorBrush solidColorBrush = GetSolidColorBrush(color);

            //计算FormattedText
            FormattedText formattedText = GetFormattedText(str, fontName, emSize, solidColorBrush, maxTextWidth);

            // The text's top-left corner is placed at position.
            drawingContext.DrawText(formattedText, new System.Windows.Point(position.X, position.Y));

            // The size is truncated to whole pixels. FormattedText.Width leaves out trailing white
            // space, so a string that ends in spaces reports a narrower box than it covers.
            System.Drawing.Rectangle rectangle = new System.Drawing.Rectangle(position.X, position.Y, (Int32)formattedText.Width, (Int32)formattedText.Height);

            return rectangle;
        }

        /// <summary>
        /// 绘制表情图片
        /// </summary>
        /// <param name="image">表情对象</param>
        /// <param name="rectangle">绘制区域</param>
        public void DrawImage(object image, System.Drawing.Rectangle rectangle)
        {
            // Anything that is not a WPF ImageSource, null included, is ignored and nothing is
            // drawn.
            System.Windows.Media.ImageSource imageSource = image as System.Windows.Media.ImageSource;
            if (null == imageSource)
                return;

            drawingContext.DrawImage(imageSource, new System.Windows.Rect(rectangle.X, rectangle.Y,rectangle.Width, rectangle.Height));
        }

        /// <summary>
        /// 填充椭圆
        /// </summary>
        /// <param name="color">颜色</param>
        /// <param name="center">中心点</param>
        /// <param name="radiusX">X半径</param>
        /// <param name="radiusY">Y半径</param>
        public void FillEllipse(Color color, Point center, int radiusX, int radiusY)
        {
            SolidColorBrush solidColorBrush = GetSolidColorBrush(color);
   
            // A null pen fills the ellipse with no outline. radiusX and radiusY are half the width
            // and half the height around center.
            drawingContext.DrawEllipse(solidColorBrush, null, new System.Windows.Point(center.X, center.Y), radiusX, radiusY);
        }
        
        /// <summary>
        /// 填充矩形区域
        /// </summary>
        /// <param name="color">颜色</param>
        /// <param name="rectangle">区域</param>
        public void FillRectangle(Color color, System.Drawing.Rectangle rectangle)
        {
            SolidColorBrush solidColorBrush = GetSolidColorBrush(color);

            drawingContext.DrawRectangle(solidColorBrush, null, new System.Windows.Rect(rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height));
        }

        /// <summary>
        /// 实心三角形
        /// </summary>
        /// <param name="color">颜色</param>
        /// <param name="pt1">第一个顶点</param>
        /// <param name="pt2">第二个顶点</param>
        /// <param name="pt3">第三个顶点</param>
        public void FillTriangle(Color color, System.Drawing.Point pt1, System.Drawing.Point pt2, System.Drawing.Point pt3)
        {
            System.Windows.Point point1 = new System.Windows.Point(pt1.X, pt1.Y);

            LineSegment[] lineSegments =
            {
                new LineSegment(new System.Windows.Point(pt2.X, pt2.Y), true),
                new LineSegment(new System.Windows.Point(pt3.X, pt3.Y), true),
            };

            // Passing true closes the figure from pt3 back to pt1, which gives the triangle its
            // third edge.
            PathFigure pathFigure = new PathFigure(point1, lineSegments, true);
            PathGeometry pathGeometry = new PathGeometry(new PathFigure[] { pathFigure });

            SolidColorBrush solidColorBrush = GetSolidColorBrush(color);
            drawingContext.DrawGeometry(solidColorBrush, null, pathGeometry);
        }

        /// <summary>
        /// 绘制弧线（任意角度，使用WPF,而GDI只能拉)
        /// </summary>
        /// <param name="color">颜色</param>
        /// <param name="radius">半径</param>
        /// <param name="start">起点</param>
        /// <param name="end">终点</param>
        /// <param name="clockwise">是否按顺时针方向画</param>
        public void DrawArc(Color color, int radius, System.Drawing.Point start, System.Drawing.Point end, bool clockwise)
        {
            // A new pen 1.5 units wide is made on each call. Only the stroke is drawn, with no
            // fill.
            Pen myPen = new Pen();
            myPen.Brush = GetSolidColorBrush(color);
            myPen.Thickness = 1.5;

            SweepDirection	sweepDirection = clockwise ? SweepDirection.Clockwise:SweepDirection.Counterclockwise;

            System.Windows.Point pt1 = new System.Windows.Point(start.X, start.Y);
            System.Windows.Point pt2 = new System.Windows.Point(end.X, end.Y);

            System.Windows.Media.PathGeometry PathGeometry_1 = new System.Windows.Media.PathGeometry();
            // Using the same radius on both axes makes a circular arc. With isLargeArc false the
            // shorter of the two possible arcs is taken, and the sweep direction picks the side it
            // bows toward.
            System.Windows.Media.ArcSegment ArcSegment_1 = new System.Windows.Media.ArcSegment(pt2, new System.Windows.Size(radius, radius), 0, false, sweepDirection, true);

            System.Windows.Media.PathFigure PathFigure_1 = new System.Windows.Media.PathFigure();
            PathFigure_1.StartPoint = pt1;
            PathFigure_1.Segments.Add(ArcSegment_1);

            PathGeometry_1.Figures.Add(PathFigure_1);

            drawingContext.DrawGeometry(null, myPen, PathGeometry_1);
        }

        /// <summary>
        /// 填充扇型
        /// </summary>
        /// <param name="color">颜色</param>
        /// <param name="radius">半径</param>
        /// <param name="center">圆心</param>
        /// <param name="start">起点</param>
        /// <param name="end">终点</param>
        /// <param name="clockwise">是否按顺时针方向画</param>
        public void FillArc(Color color, int radius, System.Drawing.Point center, System.Drawing.Point start, System.Drawing.Point end, bool clockwise)
        {
            SweepDirection sweepDirection = clockwise ? SweepDirection.Clockwise : SweepDirection.Counterclockwise;

            System.Windows.Point ptCenter = new System.Windows.Point(center.X, center.Y);
            System.Windows.Point pt1 = new System.Windows.Point(start.X, start.Y);
            System.Windows.Point pt2 = new System.Windows.Point(end.X, end.Y);

            System.Windows.Media.PathGeometry PathGeometry_1 = new System.Windows.Media.PathGeometry();
            System.Windows.Media.ArcSegment ArcSegment_1 = new System.Windows.Media.ArcSegment(pt2, new System.Windows.Size(radius, radius), 0, false, sweepDirection, true);

            System.Windows.Media.PathFigure PathFigure_1 = new System.Windows.Media.PathFigure();
            // The figure starts at the centre, runs straight to start and then arcs to end.
            // Filling it gives a pie slice, because WPF fills an open figure as if it were closed
            // back to the centre.
            PathFigure_1.StartPoint = ptCenter;
            System.Windows.Media.LineSegment lineSegment1 = new System.Windows.Media.LineSegment(pt1,true);
            
            PathFigure_1.Segments.Add(lineSegment1);
            PathFigure_1.Segments.Add(ArcSegment_1);

            PathGeometry_1.Figures.Add(PathFigure_1);
            drawingContext.DrawGeometry(GetSolidColorBrush(color), null, PathGeometry_1);
        }
       

        /// <summary>
        /// 计算字符串的渲染大小(在字符串中不包含表情)
        /// </summary>
        /// <param name="str">字符串内容</param>
        /// <param name="fontSize">字体大小</param>
        /// <returns>渲染后的大小</returns>
        public Size ComputeStringRenderSize(string str, int fontSize)
        {
            // Passing a null font makes GetFormattedText use RenderSettings.TextFontName, and 0
            // means no width limit.
            return this.ComputeStringRenderSize(str, null, fontSize, 0);
        }

        /// <summary>
        /// 计算字符串的渲染大小(在字符串中不包含表情)
        /// </summary>
        /// <param name="str">字符串内容</param>
        /// <param name="fontSize">字体大小</param>
        /// <param name="maxWidth">字符串的最大渲染宽度</param>
        /// <returns>渲染后的大小</returns>
        public Size ComputeStringRenderSize(string str, int fontSize, int maxWidth)
        {
            return this.ComputeStringRenderSize(str, null, fontSize, maxWidth);
        }

        /// <summary>
        /// 计算字符串的渲染大小(在字符串中不包含表情)
        /// </summary>
        /// <param name="str">字符串内容</param>
        /// <param name="fontName">字体名字</param>
        /// <param name="fontSize">字体大小</param>
        /// <param name="maxWidth">字符串的最大渲染宽度，0值表示不限制宽度</param>
        /// <returns>渲染后的大小</returns>
        public Size ComputeStringRenderSize(string str, string fontName, int fontSize, int maxWidth)
        {
            // A null or empty string measures 0 x 0 without building any FormattedText.
            if (string.IsNullOrEmpty(str))
                return new Size(0, 0);

            // A null brush is enough here because the text is only measured and never drawn.
            FormattedText formattedText = this.GetFormattedText(str, fontName, fontSize, null, maxWidth);
            //加上总高度进去

            System.Windows.Size size = formattedText.BuildHighlightGeometry(new System.Windows.Point(0, 0)).Bounds.Size;

            // Width comes from the highlight geometry, which includes trailing spaces. Height
            // comes from FormattedText.Height, which reflects wrapping and the fixed line height
            // when a width is set. Both are rounded up, so 12.2 becomes 13.
            return new Size((int)System.Math.Ceiling(size.Width), (int)System.Math.Ceiling(formattedText.Height));
        }

        /// <summary>
        /// 获取格式化文本对象
        /// </summary>
        /// <param name="contentStr">字符串内容</param>
        /// <param name="fontName">字体名称</param>
        /// <param name="fontSize">字体大小</param>
        /// <param name="brush">颜色笔刷</param>
        /// <param name="maxTextWidth">文本的最大宽度，0值表示不限制</param>
        /// <returns>格式化后的文本对象</returns>
        public FormattedText GetFormattedText(string contentStr, string fontName, int fontSize, SolidColorBrush brush, int maxTextWidth)
        {
            // A null font name means the configured chat text font. A name GetTypeface does not
            // know then falls back to the default font.
            if (null == fontName) fontName = RenderSettings.TextFontName;

            Typeface typeface = GetTypeface(fontName);

            //计算FormattedText
            FormattedText formattedText = new FormattedText(contentStr, System.Globalization.CultureInfo.InvariantCulture, System.Windows.FlowDirection.LeftToRight, typeface, fontSize, brush);
            // Only wrapped text gets the fixed 18.5 line height. With a width of 0 the text keeps
            // the font's own line spacing and breaks only at explicit line breaks.
            if (maxTextWidth > 0)
            {
                formattedText.MaxTextWidth = maxTextWidth;
                formattedText.LineHeight = lineHeigth;
            }

            // With no trimming, text that overflows is wrapped instead of being cut off with an
            // ellipsis.
            formattedText.Trimming = TextTrimming.None;

            return formattedText;
        }

        /// <summary>
        /// 计算文本+表情的渲染大小
        /// </summary>
        /// <param name="fontName">字体名称</param>
        /// <param name="fontSize">字体大小</param>
        /// <param name="emotionSize">表情大小</param>
        /// <param name="maxTextWidth">文本的最大渲染宽度</param>
        /// <param name="contentStr">含有表情的文本内容（表情的实际占位符为半角空格，编码为0x0020）</param>
        /// <param name="emotionDic">包含表情的字典（键为该表情图像在字符串中起始位置索引，值为该表情图像的编码）</param>
        /// <returns></returns>
        public Size ComputeTextEmotionRenderSize(string fontName, int fontSize, Size emotionSize, int maxTextWidth, string contentStr, Dictionary<uint, uint> emotionDic)
        {
            #region 1.计算需要渲染的内容字符串
            // emotionSize is passed on, but GetContentStr4Draw replaces it with a square of
            // fontSize + 1, so it has no effect on the result.
            string newContentStr = this.GetContentStr4Draw(fontName, fontSize, new System.Windows.Size(emotionSize.Width, emotionSize.Height), contentStr, emotionDic, maxTextWidth).content;
            #endregion
            // The rewritten string is measured, with its placeholder glyphs and inserted line
            // breaks standing in for the images, so the size matches the layout RenderTextEmotion
            // draws.
            return this.ComputeStringRenderSize(newContentStr, fontName, fontSize, maxTextWidth); // 2.计算渲染后的字符串大小            
        }

        /// <summary>
        /// 绘制文本和表情
        /// </summary>
        /// <param name="fontName">字体名称</param>
        /// <param name="fontSize">字体大小</param>
        /// <param name="backgroundColor">背景颜色</param>
        /// <param name="color">颜色</param>
        /// <param name="position">起点坐标</param>
        /// <param name="emotionSize">表情大小</param>
        /// <param name="maxTextWidth">文本最大渲染宽度</param>
        /// <param name="contentStr">渲染字符串内容</param>
        /// <param name="imageDic">表情相关数据</param>
        /// <returns>绘制后渲染的矩形区域</returns>
        public System.Drawing.Rectangle RenderTextEmotion(Color backgroundColor, Color color, Point position, string fontName, int fontSize, Size emotionSize, int maxTextWidth, string contentStr, Dictionary<uint, uint> imageDic)
        {
            #region 绘制文本准备工作
            System.Windows.Point startPoint = new System.Windows.Point(position.X, position.Y);
            // Images are drawn as a (fontSize + 1) square whatever emotionSize says. For fontSize
            // 12 that is 13 x 13.
            System.Windows.Size emoSize = new System.Windows.Size(fontSize+1, fontSize+1);
            #endregion

            //如果不存在表情数据，直接调用绘制文本的函数
            if (null == imageDic || imageDic.Count == 0)
            {
                // Plain text returns the drawn rectangle; the emotion path below returns
                // Rectangle.Empty instead.
                return this.DrawString(color, position, contentStr, fontSize, maxTextWidth, fontName);
            }

            #region 生成渲染的画笔和图片数据        

            SolidColorBrush solidColorBrush = GetSolidColorBrush(color);
            // This brush paints over each placeholder glyph before its image is drawn.
            SolidColorBrush backBrush = GetSolidColorBrush(backgroundColor);                                    

            // Gets the rewritten text with one placeholder per emotion, plus its map from
            // placeholder index to emotion code. The result is cached per contentStr.
            RenderModel renderModel = GetContentStr4Draw(fontName, fontSize, emoSize, contentStr, imageDic, maxTextWidth);
            string newContentStr = renderModel.content;

            // From here on, imageDic holds indices into the rewritten string, not into contentStr.
            imageDic = renderModel.imageDic;


            FormattedText formattedText = GetFormattedText(newContentStr, fontName, fontSize, solidColorBrush, maxTextWidth); //生成FormattedText对象

            // The placeholder glyphs are drawn along with the text first. DrawEmotion then covers
            // each one with a rectangle and its image.
            drawingContext.DrawText(formattedText, startPoint);
            #endregion

            #region 以起点和格式化信息为起点，描绘表情位置

            // Sorted in ascending order so the emotions are placed in reading order.
            List<uint> indexList = new List<uint>(imageDic.Keys);
            indexList.Sort(delegate(uint x, uint y) { return x.CompareTo(y); });

            System.Windows.Point preloationPoint = new System.Windows.Point(startPoint.X, startPoint.Y);
            // preText is never advanced, so each str below is the whole prefix from the start of
            // the rewritten text up to that emotion's placeholder.
            uint preText = 0;

            for (int i = 0; i < indexList.Count; i++)
            {
                uint index = indexList[i] - preText;
                string str = newContentStr.Substring((int)preText, (int)index);
                // Gives the point just after the last character of that prefix, centred vertically
                // on its line for the image height.
                preloationPoint = ComputeText(startPoint, str, fontName, fontSize, maxTextWidth, emoSize);
                // The placeholder index gives the emotion code and the code gives the image. When
                // maxTextWidth > 0, the line height passed is the fixed 18.5.
                DrawEmotion(startPoint, emotionList[(int)imageDic[indexList[i]]], preloationPoint, emoSize, formattedText.LineHeight, maxTextWidth, str, backBrush);
            }
            #endregion

            return System.Drawing.Rectangle.Empty;
        }

        //======================================================    
        //绘画表情
        private void DrawEmotion(System.Windows.Point initialPoint, ImageSource emotionSource, System.Windows.Point position, System.Windows.Size size, double lineHeight, double maxTextWidth, string content,System.Windows.Media.Brush brush)
        {
            // If the prefix ends in a line break inserted by GetContentStr4Draw, the measured
            // point still sits on the previous line. The image is then moved to the text's start X
            // and down one line height; for example, position Y 10 with line height 18.5 gives Y
            // 28.5.
            bool isLineFeed = false;
            if (!string.IsNullOrEmpty(content))
            {
                string two = content.Substring(content.Length - 1, 1);
                if (two == "\n")
                {
                    isLineFeed = true;
                }
            }

            if (!isLineFeed)
            {
                // With no line break, the image goes where ComputeText placed it, just after the
                // preceding character.
                initialPoint = new System.Windows.Point(position.X, position.Y);
            }
            else
            {
                initialPoint = new System.Windows.Point(initialPoint.X, position.Y + lineHeight);
            }

            //占位
            this.drawingContext.DrawRectangle(brush, null, new Rect(initialPoint, new System.Windows.Size(RenderSettings.TextFontSize, RenderSettings.TextFontSize)));
            // The rectangle drawn just before this hides the placeholder glyph and is sized
            // RenderSettings.TextFontSize square. The image is then drawn on top of it at the
            // given size.
            this.drawingContext.DrawImage(emotionSource, new Rect(initialPoint, size));
        }

        //使用FormattedText测算图片位置，只根据宽度进行测算
        private System.Windows.Point ComputeText(System.Windows.Point initialPoint, string str, string fontName, int emSize, double maxTextWidth, System.Windows.Size emoSize)
        {
            // An empty prefix means the emotion is the first character. A sample glyph is measured
            // only to find the first line's box, and the image keeps the text's start X.
            if (string.IsNullOrEmpty(str))
            {
                SolidColorBrush sb2 = GetSolidColorBrush(System.Drawing.Color.Black);
                FormattedText ftt = GetFormattedText("〇", fontName, emSize, sb2, (int)maxTextWidth);

                System.Windows.Rect rt = ftt.BuildHighlightGeometry(initialPoint, ftt.Text.Length - 1, 1).Bounds;
                // Centres the image vertically in the glyph's highlight box. A box top of 10, box
                // height of 20 and image height of 13 give 10 + 3.5 = 13.5.
                double resultY = rt.Y + (rt.Height - emoSize.Height) / 2;
                return new System.Windows.Point(initialPoint.X, resultY);
            }


            SolidColorBrush sb = GetSolidColorBrush(System.Drawing.Color.Black);
            FormattedText ft = GetFormattedText(str, fontName, emSize, sb, (int)maxTextWidth);

            // Takes the bounds of the last character of str, laid out with the same width as the
            // drawn text, so a prefix that wraps still lands on the correct line.
            var re = ft.BuildHighlightGeometry(initialPoint, ft.Text.Length - 1, 1).Bounds;
            double resultYY = re.Y + (re.Height - emoSize.Height) / 2;

            // The right edge of that character is where the placeholder, and so the image, begins.
            return new System.Windows.Point(re.X + re.Width, resultYY);
        }

        //计算内容结构中字符的最后位置
        private System.Windows.Point GetLastCharPositon(System.Windows.Point position, FormattedText formattedText)
        {
            // Empty text has no last character, so the given origin is returned unchanged.
            if (string.IsNullOrEmpty(formattedText.Text))
                return position;

            // Returns the top-right corner of the last character's highlight box, in the same
            // coordinates as position.
            return formattedText.BuildHighlightGeometry(new System.Windows.Point(position.X, position.Y), formattedText.Text.Length - 1, 1).Bounds.TopRight;
        }

        /// <summary>
        /// 获取选择的文本内容
        /// </summary>
        /// <param name="color">文本颜色</param>
        /// <param name="position">起点坐标</param>
        /// <param name="fontName">字体名字</param>
        /// <param name="fontSize">字体大小</param>
        /// <param name="emotionSize">表情大小</param>
        /// <param name="maxTextWidth">能渲染最大的宽度</param>
        /// <param name="contentStr">需渲染的文本内容</param>
        /// <param name="imageDic">表情内容</param>
        /// <param name="selectionStart">选择起始点</param>
        /// <param name="selectionEnd">选择结束点</param>
        /// <param name="colorSelectionBack">选择部分的背景色</param>
        /// <returns></returns>
        public string RenderTextEmotionSelected(Color color, System.Drawing.Point position, string fontName, int fontSize, Size emotionSize, int maxTextWidth, string contentStr, Dictionary<uint, uint> imageDic, System.Drawing.Point selectionStart, System.Drawing.Point selectionEnd, Color colorSelectionBack)
        {
            #region 生成渲染数据
            // The selection points are in the same coordinate space as position, which is the text
            // origin.
            System.Windows.Point startPoint = new System.Windows.Point(position.X, position.Y);
            System.Windows.Point start = new System.Windows.Point(selectionStart.X, selectionStart.Y);
            System.Windows.Point end = new System.Windows.Point(selectionEnd.X, selectionEnd.Y);

            // This size has no effect on the layout, because GetContentStr4Draw replaces it with
            // fontSize + 1.
            System.Windows.Size emoSize = new System.Windows.Size(fontSize, fontSize);


            // Uses the same cached rewrite as RenderTextEmotion, so these indices match the
            // placeholders that were drawn.
            RenderModel renderModel = GetContentStr4Draw(fontName, fontSize, emoSize, contentStr, imageDic, maxTextWidth);
            string newContentStr = renderModel.content;

            SolidColorBrush solidColorBrush = GetSolidColorBrush(color);
            FormattedText formattedText = GetFormattedText(newContentStr, fontName, fontSize, solidColorBrush, maxTextWidth); //生成FormattedText对象

            #endregion

            //开始坐标等于结束坐标的不处理
            if (start.Equals(end))
                return "";

            // index and lastIndex are the search range for GetCharIndex. They start as the whole
            // rewritten string and are passed by reference, so each search narrows them.
            int index = 0;
            int lastIndex = newContentStr.Length;

            // goToRight is true when end does not come before start in reading order, as ExistLeft
            // defines it, so the selection runs forward.
            bool goToRight = !ExistLeft(start, end, formattedText.LineHeight);

            //绘制文本准备工作
            int posIndex = -1;
            System.Windows.Point lastCharPoint = GetLastCharPositon(startPoint, formattedText);
            // start lies past the top-right corner of the last character, so the selection begins
            // at the end of the text.
            if (!ExistLeft(lastCharPoint, start, formattedText.LineHeight))
            {
                posIndex = newContentStr.Length;
            }

            // start lies before the text origin, either above it or to its left on the first line,
            // so the selection begins at 0. This check runs second, so it wins over the one above.
            if (ExistLeft(startPoint, start, formattedText.LineHeight))
            {
                posIndex = 0;
            }

            if (posIndex == -1)
            {
                // A binary search is needed only when start falls inside the text.
                posIndex = GetCharIndex(formattedText, startPoint, start, goToRight, ref index, ref lastIndex, fontSize);
            }

            // The end point is searched with the same index and lastIndex variables, which keep
            // whatever range the search for start left in them.
            int selIndex = GetCharIndex(formattedText, startPoint, end, goToRight, ref index, ref lastIndex,fontSize);

            // When both points give the same index, nothing is selected.
            if (posIndex == selIndex)
            {
                return "";
            }
            else if (posIndex < selIndex)
            {
                // Orders the two indices so index is the first selected character and lastIndex is
                // one past the last.
                index = posIndex;
                lastIndex = selIndex;
            }
            else
            {
                index = selIndex;
                lastIndex = posIndex;
            }


            Dictionary<uint, uint>.KeyCollection keyCollection = renderModel.imageDic.Keys;
            bool isIndexChage = false;
            bool isLastIndexChage = false;

            foreach (uint key in keyCollection)
            {
                if (index > key && index < key + 1u && !isIndexChage)
                {
                    index = (int)key; isIndexChage = true;

                }

                if (lastIndex > key && lastIndex < key + 1u && !isLastIndexChage)
                {
                    lastIndex = (int)key + 1; isLastIndexChage = true;
                }
            }

            // Counts the emotions before each end of the selection, using placeholder indices in
            // the rewritten string.
            int leftCount = 0;
            int lastCount = 0;
            foreach (uint key in keyCollection)
            {
                if (index > key) leftCount++;
                if (lastIndex > key) lastCount++;
            }


            // A clone takes the 0.3 opacity, so the shared cached brush for this colour keeps full
            // opacity.
            SolidColorBrush selBackClolor = GetSolidColorBrush(colorSelectionBack).Clone();
            selBackClolor.Opacity = 0.3;
            // The highlight covers characters index through lastIndex - 1 of the wrapped text
            // drawn from startPoint.
            drawingContext.DrawGeometry(selBackClolor, null, formattedText.BuildHighlightGeometry(startPoint, index, lastIndex - index));


            // Rebuilds the rich text from the original content and emotions. The returned text is
            // cut from this string, not from the rewritten one.
            string tempSelectedContentStr = ChatRenderFactory.ConstructEmotionRichText(contentStr, imageDic);

            // Each emotion before a position moves it by 4 characters when mapping from the
            // placeholder string to the rich text. For example, index 5 with 2 emotions before it
            // becomes 5 + 2 * 4 = 13.
            int textPosIndex = index + leftCount * 4;
            int selEndIndex = lastIndex + lastCount * 4;
            int outerLength = tempSelectedContentStr.Length ;
            // Both ends are clamped so Substring stays inside the rich text and never gets a
            // negative length.
            if (selEndIndex > outerLength) selEndIndex = outerLength;
            if (textPosIndex > selEndIndex) textPosIndex = selEndIndex;

            return tempSelectedContentStr.Substring(textPosIndex, selEndIndex - textPosIndex);     
        }
        

        /// <summary>
        /// DictionaryA是否与DictionaryB相等
        /// </summary>
        /// <param name="sourceDictionary"></param>
        /// <param name="targetDictionary"></param>
        /// <returns></returns>
        public static bool EqualDictionary(Dictionary<uint, uint> sourceDictionary, Dictionary<uint, uint> targetDictionary)
        {
            // If either argument is null the result is false, even when both are null. So a null
            // emotion dictionary never matches a cached entry.
            if (null == sourceDictionary || null == targetDictionary)
            {
                return false;
            }
            else if (sourceDictionary == targetDictionary)
            {
                return true;
            }
            else if (sourceDictionary.Count != targetDictionary.Count)
            {
                return false;
            }
            // The counts already match, so the contents are equal when every source key is in the
            // target with an equal value.
            foreach (KeyValuePair<uint, uint> pair in sourceDictionary)
            {
                if (!targetDictionary.ContainsKey(pair.Key))
                    return false;
                if (!targetDictionary[pair.Key].Equals(pair.Value))
                    return false;
            }
            return true;
        }
        

        /// <summary>
        /// 内容实际占位坐标生成器（将表情替换成“笙”字符串）
        /// </summary>
        /// <param name="contentStr"></param>
        /// <param name="imageDic"></param>
        /// <param name="maxWidth"></param>
        /// <returns></returns>
        internal RenderModel GetContentStr4Draw(string fontName, int fontSize, System.Windows.Size emotionSize, string contentStr, Dictionary<uint, uint> imageDic, int maxWidth)
        {
            // The emotionSize argument is discarded; the line-wrap test always uses a square of
            // fontSize + 1.
            emotionSize = new System.Windows.Size(fontSize + 1, fontSize + 1);
            //从缓存列表中索引
            RenderModel oldRenderModel = renderModelManager.Get(contentStr);
            // The cache is looked up by the original content only. The checks below decide whether
            // the cached rewrite still applies.
            if (null != oldRenderModel)
            {
                // An empty, non-null emotion dictionary reuses any cached entry built without
                // emotions, whatever width or font it was built for.
                if (imageDic != null && imageDic.Count==0 && (oldRenderModel.initialImageDic == null || oldRenderModel.initialImageDic.Count == 0))
                {
                    return oldRenderModel;
                }

                // Otherwise reuse needs the same maxWidth, a cached font name equal to the current
                // RenderSettings.TextFontName, and equal emotion dictionaries. The fontName
                // argument itself is not compared.
                if (maxWidth == oldRenderModel.maxWidth && (oldRenderModel.fontName == RenderSettings.TextFontName))
                {
                    bool isEqual = EqualDictionary(imageDic, oldRenderModel.initialImageDic);
                    if (isEqual)
                    {
                        return oldRenderModel;
                    }
                }
            }

            // With no emotions, the output is contentStr unchanged.
            StringBuilder replaceStr = new StringBuilder(contentStr);
            Dictionary<uint, uint> imageSourceDic = new Dictionary<uint, uint>();
            Dictionary<uint, uint> newImageDic = new Dictionary<uint, uint>();
            //生成后的imageDic的key与型向对齐

            if (imageDic != null)
            {
                List<uint> keyList = new List<uint>();
                foreach (uint key in imageDic.Keys)
                {
                    Dictionary<uint, uint>.KeyCollection keyCollection = imageDic.Keys;
                    imageSourceDic.Add(key, imageDic[key]);
                    keyList.Add(key);
                }
                if (imageSourceDic.Count > 0)
                {
                    // Empties the copy so the string can be rebuilt from the segments between
                    // emotion positions.
                    replaceStr.Length = 0;
                    keyList.Sort(delegate(uint x, uint y) { return x.CompareTo(y); });         //排序
                    for (int i = 0; i < imageSourceDic.Keys.Count; i++)
                    {
                        uint start = 0;
                        // Each emotion key marks one character of contentStr that the placeholder
                        // replaces, so the next segment starts one past the previous key.
                        if (0 != i) start = keyList[i - 1] + 1;

                        // The segment runs from start up to the current key, leaving out the key's
                        // own character.
                        uint end = keyList[i] - start;
                        string ccc = contentStr.Substring((int)start, (int)end);
                        replaceStr.Append(ccc);
                        // Tests whether an image this wide still fits after the text built so far.
                        // If it does not, a line break goes in before the placeholder so the image
                        // starts the next line.
                        bool lineFeed = IsLineFeed(fontName, fontSize, replaceStr.ToString(), maxWidth, emotionSize.Width);               //判断一个大于表情宽度的多个字符是否会引起折行
                        if (lineFeed)
                        {
                            replaceStr.Append("\n");
                        }
                        // The placeholder glyph takes the emotion's place in the drawn text.
                        replaceStr.Append("笙");
                        uint imageFilePath = imageSourceDic[keyList[i]];
                        int length = replaceStr.ToString().Length - 1;
                        // Records the placeholder's new index. For example, "ab cd" with {2: 7}
                        // becomes "ab笙cd" with {2: 7}; if a break is needed it becomes "ab\n笙cd"
                        // with {3: 7}.
                        newImageDic.Add((uint)length, imageFilePath);


                        // After the last emotion, the rest of contentStr after its key is
                        // appended. Nothing is appended when the key is the final character.
                        if (i == keyList.Count - 1)
                        {
                            uint insertPointLastIndex = keyList[keyList.Count - 1];
                            if (insertPointLastIndex < contentStr.Length)
                            {
                                string leftStrTemp = contentStr.Substring((int)insertPointLastIndex + 1, (int)(contentStr.Length - insertPointLastIndex - 1));
                                if (insertPointLastIndex < contentStr.Length - 1)
                                {
                                    replaceStr.Append(leftStrTemp);
                                }
                            }
                        }
                    }
                }
            }
            // Stores the caller's dictionary for later comparison and RenderSettings.TextFontName
            // rather than fontName, because the cache check compares against the configured font.
            RenderModel renderModel = new RenderModel(contentStr, imageDic, replaceStr.ToString(), newImageDic, maxWidth, RenderSettings.TextFontName);
            // The entry is stored under the original content string, the same key used for lookup
            // above.
            this.renderModelManager.Add(contentStr, renderModel);

            return renderModel;
        }

        /// <summary>
        /// 判断该地方插入一个表情会不会引起折行
        /// </summary>
        /// <param name="fontName"></param>
        /// <param name="fontSize"></param>
        /// <param name="contentStr"></param>
        /// <param name="maxWidth"></param>
        /// <param name="emotionWidth"></param>
        /// <returns></returns>
        private bool IsLineFeed(string fontName, int fontSize, string contentStr, int maxWidth, double emotionWidth)
        {
            // The width of "!" at this size in the default text font serves as a unit for
            // approximating the image width.
            Size size = ComputeStringRenderSize("!", fontSize);
            // Works out how many "!" cover the image. A width of 13 with "!" 4 wide gives
            // ceil(3.25) = 4.
            int num = (int)Math.Ceiling(emotionWidth / (double)size.Width);

            string strTemp = string.Empty;
            for (int i = 0; i < num;i++ )
                strTemp += "!";

            SolidColorBrush sb = GetSolidColorBrush(System.Drawing.Color.Black);
            // Lays out the text plus one "!" and the text plus the image-width run, both wrapped
            // to the same width.
            FormattedText ft = GetFormattedText(contentStr + "!", fontName, fontSize, sb, maxWidth);
            FormattedText ft2 = GetFormattedText(contentStr + strTemp, fontName, fontSize, sb, maxWidth);

            // Any origin works here, because only the two results are compared with each other.
            System.Windows.Point startPoint = new System.Windows.Point(10, 10);
            System.Windows.Point oldP1 = GetLastCharPositon(startPoint, ft);
            System.Windows.Point newP2 = GetLastCharPositon(startPoint, ft2);

            // If the last character lands on a different line, the image would wrap. With maxWidth
            // 0 no width is set, the appended characters cannot break, and the result is false.
            if (oldP1.Y != newP2.Y)
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// Binary search for the character at point. Each step takes the middle character of
        /// startIndex..endIndex and, through the ref parameters, keeps the half on point's side of
        /// that character's top centre. It stops once the range is one wide. For example, range
        /// 0..8 has mid 4; a point before it leaves 0..4, then mid 2, and so on.
        /// </summary>
        private int GetCharIndex(FormattedText formattedText, System.Windows.Point initialPoint, System.Windows.Point point, bool goToRight, ref int startIndex, ref int endIndex,int fontSize)
        {
            // A point inside the first character's box maps straight to index 0.
            if (formattedText.BuildHighlightGeometry(initialPoint, 0, 1).Bounds.Contains(point))//如果位于起点范围内则直接返回
            {
                return 0;
            }
            else if (endIndex - startIndex == 1 || startIndex - endIndex == 1)
            {
                // With a range one wide, a forward selection takes endIndex and a backward one
                // takes startIndex + 1.
                if (goToRight)
                {
                    return endIndex;
                }
                else
                {
                    return startIndex + 1;
                }
            }

            // The midpoint is rounded down, so the range 3..8 tests character 5.
            int newIndex = startIndex + (endIndex - startIndex) / 2;

            System.Windows.Media.Geometry geomtry = formattedText.BuildHighlightGeometry(initialPoint, newIndex, 1);
            System.Windows.Rect rect = geomtry.Bounds;

            // The top centre of the middle character is compared with point in reading order.
            System.Windows.Point midPoint = new System.Windows.Point((rect.Right - rect.Left) / 2 + rect.Left, rect.Y);

            // If point comes before the middle character, the left half is kept; otherwise the
            // right half.
            if (ExistLeft(midPoint, point, formattedText.LineHeight))
            {
                return GetCharIndex(formattedText, initialPoint, point, goToRight, ref startIndex, ref newIndex, fontSize);
            }
            else
            {
                return GetCharIndex(formattedText, initialPoint, point, goToRight, ref newIndex, ref endIndex, fontSize);
            }
        }

        //判断A是否存在于B的左边且不在B的下方所在的行范围
        private bool ExistLeft(System.Windows.Point basePoint, System.Windows.Point point, double lineHeight)
        {
            // Returns true when point comes before basePoint in reading order: either point is
            // above basePoint.Y, or it lies within the band from basePoint.Y to basePoint.Y +
            // lineHeight and to its left. With base (50, 20) and lineHeight 18.5, (30, 25) gives
            // true and (30, 40) gives false.
            if (basePoint.Y > point.Y)
            {
                return true;
            }
            else if (basePoint.Y + lineHeight < point.Y)
            {
                return false;
            }
            else if (basePoint.X > point.X)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 渲染模式：缓存原始内容与替换后的绘制内容
        /// </summary>
        internal class RenderModel
        {
            /// <summary>
            /// One cache entry. The original content and dictionary as passed in decide whether the
            /// entry can be reused; the rewritten content and placeholder-index dictionary are used
            /// for drawing; the width and font name record what it was built for.
            /// </summary>
            internal RenderModel(string _initialContent, Dictionary<uint, uint> _initialImageDic, string _content, Dictionary<uint, uint> _imageDic, int _maxWidth, string _fontName)
            {
                this.initialContent = _initialContent;
                this.initialImageDic = _initialImageDic;
                this.content = _content;
                this.imageDic = _imageDic;
                this.maxWidth = _maxWidth;
                this.fontName = _fontName;
            }

            internal string initialContent { get; set; }

            /// <summary>
            /// The caller's dictionary as passed in, compared with EqualDictionary on later
            /// lookups.
            /// </summary>
            internal Dictionary<uint, uint> initialImageDic { get; set; }

            /// <summary>
            /// The rewritten text, with a placeholder glyph at each emotion and any inserted line
            /// breaks.
            /// </summary>
            internal string content { get; set; }

            /// <summary>
            /// Placeholder indices in content, mapped to emotion codes.
            /// </summary>
            internal Dictionary<uint, uint> imageDic { get; set; }

            /// <summary>
            /// The wrap width the rewrite was built for, where 0 means unwrapped.
            /// </summary>
            internal int maxWidth { get; set; }

            internal string fontName { get; set; }
        }
    }
}
