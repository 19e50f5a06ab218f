/*
 * Draws chat text, emotion images and simple filled shapes onto a WPF DrawingContext, and measures
 * text so layout code can size message bubbles. Colors arrive as System.Drawing values and are
 * turned into WPF brushes that are cached and shared by all instances, as are the typefaces. Text
 * with emotions first goes through GetEmotionLayout, which builds and caches a display string with
 * the emotion positions remapped. The render, measure and selection methods then work on that
 * display string. SetDrawingContext must be called before any drawing method, because every draw
 * goes through the stored context; the measuring methods do not use it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Drawing;
using System.Windows.Media;
using System.Globalization;
using Telrorix.ChatRendering;
using Color = System.Drawing.Color;

namespace TextRendering
{
    /// <summary>
    /// Renderer behind the chat rendering interfaces. One instance keeps its own layout cache and
    /// drawing context, while brushes and typefaces live in static caches shared by every instance.
    /// </summary>
    internal class WpfTextRenderer : ISysRender, IRender
    {
        /// <summary>
        /// Typeface for the system default font, or a fresh one for that font if the constructor's
        /// font scan throws. It is kept as object and cast back when stored in the cache.
        /// </summary>
        private object typeface;

        /// <summary>
        /// The emotion images, by emotion index.
        /// </summary>
        public Dictionary<int, System.Windows.Media.ImageSource> Images;

        /// <summary>
        /// Shared brush cache keyed by System.Drawing.Color, filled lazily by CreateColorBrush.
        /// Color equality compares more than ARGB, so a named color and an equal FromArgb value may
        /// get separate brushes.
        /// </summary>
        private static ESBasic.ObjectManagement.Managers.ObjectManager<System.Drawing.Color, SolidColorBrush> brushMgr = new ESBasic.ObjectManagement.Managers.ObjectManager<Color, SolidColorBrush>();
        /// <summary>
        /// Shared typeface cache keyed by font family name, filled in the constructor with the
        /// default font and every installed family.
        /// </summary>
        private static ESBasic.ObjectManagement.Managers.ObjectManager<string, System.Windows.Media.Typeface> typefaceMgr = new ESBasic.ObjectManagement.Managers.ObjectManager<string, System.Windows.Media.Typeface>();

        /// <summary>
        /// Target of all drawing calls; it stays null until SetDrawingContext is called.
        /// </summary>
        private DrawingContext drawingCtx;
        /// <summary>
        /// Line height applied to wrapped text in CreateFormattedText, used only when a maximum
        /// width is given.
        /// </summary>
        private double drawingFontSize;
        /// <summary>
        /// Per-instance cache of emotion layouts keyed by the source text, read and written by
        /// GetEmotionLayout.
        /// </summary>
        private ESBasic.ObjectManagement.Managers.ObjectManager<string, CachedTextLayout> textmgr;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public WpfTextRenderer(Dictionary<int, object> images)
        {
            // Fixed line height for wrapped text; CreateFormattedText copies it into
            // FormattedText.LineHeight.
            this.drawingFontSize = 18.5;
            this.textmgr = new ESBasic.ObjectManagement.Managers.ObjectManager<string, CachedTextLayout>();
            try
            {
                // The default font is added first, so GetTypeface can always fall back to it if
                // the scan below gets that far.
                string fontName = System.Drawing.SystemFonts.DefaultFont.Name;
                this.typeface = new System.Windows.Media.Typeface(fontName);
                typefaceMgr.Add(fontName, (Typeface)this.typeface);
                var fontFamilies = new System.Drawing.Text.InstalledFontCollection().Families;

                foreach (System.Drawing.FontFamily ff in fontFamilies)
                {
                    // Skips the default family, which was already added above, so the same name is
                    // not added twice in this pass.
                    if (fontName == ff.Name) continue;

                    var typeface = new System.Windows.Media.Typeface(ff.Name);
                    typefaceMgr.Add(ff.Name, typeface);
                }
            }
            catch (Exception)
            {
                // Any failure while enumerating fonts still leaves a usable default typeface,
                // though the shared cache may hold only the entries added before the failure.
                this.typeface = new System.Windows.Media.Typeface(System.Drawing.SystemFonts.DefaultFont.Name);
            }

            // The caller's images are copied into a typed dictionary keyed by emotion index. Each
            // value is cast to ImageSource, so a value of another type throws InvalidCastException
            // here.
            var dic = new Dictionary<int, ImageSource>();
            // A null image map gives an empty dictionary, so Images is never null after
            // construction.
            if (images != null)
            {
                foreach (var entry in images)
                    dic.Add(entry.Key, (ImageSource)entry.Value);
            }

            this.Images = dic;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private Typeface GetTypeface(string fontName)
        {
            // Looks the name up in the shared cache. An unknown name falls back to the system
            // default font, and the result is null only if that entry is also missing.
            Typeface result = typefaceMgr.Get(fontName);
            if (result == null)
            {
                result = typefaceMgr.Get(System.Drawing.SystemFonts.DefaultFont.Name);
            }

            return result;
        }


        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SetDrawingContext(object ctx)
        {
            // The cast throws if the argument is not a WPF DrawingContext. The context stays in
            // use until it is replaced, so a caller must set a fresh one for each render pass.
            this.drawingCtx = (DrawingContext)ctx;
        }

        /// <summary>
        /// Sets the compute graphics.
        /// </summary>
        /// <param name="graphics">The graphics.</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SetComputeGraphics(object graphics)
        {
        }

        /// <summary>
        /// Gets the cached brush for a color, creating it on first use.
        /// </summary>
        /// <param name="color">The color.</param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private SolidColorBrush CreateColorBrush(Color color)
        {
            // Brushes are created once per color and then reused by every caller. Code that needs
            // to change a brush, such as the selection highlight, must clone it first.
            SolidColorBrush brush = brushMgr.Get(color);
            if (brush == null)
            {
                // Copies the alpha, red, green and blue channels one for one into the WPF color.
                brush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B));
                brushMgr.Add(color, brush);
            }

            return brush;
        }

        /// <summary>
        /// Draws the string.
        /// </summary>
        /// <param name="textColor">Color of the text.</param>
        /// <param name="location">The location.</param>
        /// <param name="text">The text.</param>
        /// <param name="fontSize">Size of the font.</param>
        /// <param name="fontStyle">The maximum text width; 0 for none.</param>
        /// <param name="fontName">Name of the font.</param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Rectangle DrawString(Color textColor, Point location, string text, int fontSize, int fontStyle = 0, string fontName = null)
        {
            // fontStyle is passed on as the maximum line width, so a positive value makes the text
            // wrap.
            SolidColorBrush brush = this.CreateColorBrush(textColor);
            FormattedText ftxt = this.CreateFormattedText(text, fontName, fontSize, brush, fontStyle);
            this.drawingCtx.DrawText(ftxt, new System.Windows.Point(location.X, location.Y));

            // The returned bounds truncate the WPF width and height to whole pixels, while
            // MeasureString rounds up. A width of 41.7 is reported as 41 here but as 42 by
            // MeasureString.
            Rectangle bounds = new Rectangle(location.X, location.Y, (int)ftxt.Width, (int)ftxt.Height);

            return bounds;
        }

        /// <summary>
        /// Draws the image.
        /// </summary>
        /// <param name="img">The img.</param>
        /// <param name="rec">The rec.</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void DrawImage(object img, Rectangle rec)
        {
            // Anything that is not a WPF ImageSource, including null, is skipped without drawing.
            ImageSource imageSource = img as ImageSource;
            if (imageSource != null)
            {
                this.drawingCtx.DrawImage(imageSource, new System.Windows.Rect(rec.X, rec.Y, rec.Width, rec.Height));
            }
        }

        /// <summary>
        /// Fills the ellipse.
        /// </summary>
        /// <param name="colour">The colour.</param>
        /// <param name="location">The center.</param>
        /// <param name="width">The horizontal radius.</param>
        /// <param name="height">The vertical radius.</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void FillEllipse(System.Drawing.Color colour, Point location, int width, int height)
        {
            SolidColorBrush brush = this.CreateColorBrush(colour);
            // WPF takes a center and two radii, so the rendered shape is twice width by twice
            // height; for example width 5 and height 3 give a 10 by 6 ellipse around location.
            this.drawingCtx.DrawEllipse(brush, null, new System.Windows.Point(location.X, location.Y), width, height);
        }

        /// <summary>
        /// Fills the rectangle.
        /// </summary>
        /// <param name="colour">The colour.</param>
        /// <param name="rect">The rectangle.</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void FillRectangle(System.Drawing.Color colour, Rectangle rect)
        {
            SolidColorBrush brush = this.CreateColorBrush(colour);
            this.drawingCtx.DrawRectangle(brush, null, new System.Windows.Rect(rect.X, rect.Y, rect.Width, rect.Height));
        }

        /// <summary>
        /// Fills the triangle.
        /// </summary>
        /// <param name="colour">The colour.</param>
        /// <param name="p1">The p1.</param>
        /// <param name="p2">The p2.</param>
        /// <param name="p3">The p3.</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void FillTriangle(System.Drawing.Color colour, Point p1, Point p2, Point p3)
        {
            // Builds a closed figure p1, p2, p3 and fills it with no outline pen.
            System.Windows.Point point = new System.Windows.Point(p1.X, p1.Y);
            System.Windows.Media.LineSegment[] segArray = new System.Windows.Media.LineSegment[] { new System.Windows.Media.LineSegment(new System.Windows.Point(p2.X, p2.Y), true), new System.Windows.Media.LineSegment(new System.Windows.Point(p3.X, p3.Y), true) };
            System.Windows.Media.PathFigure figure = new System.Windows.Media.PathFigure(point, segArray, true);
            System.Windows.Media.PathGeometry geometry = new System.Windows.Media.PathGeometry(new System.Windows.Media.PathFigure[] { figure });
            SolidColorBrush brush = this.CreateColorBrush(colour);
            this.drawingCtx.DrawGeometry(brush, null, geometry);
        }

        /// <summary>
        /// Draws the arc.
        /// </summary>
        /// <param name="colour">The colour.</param>
        /// <param name="thickness">The arc radius.</param>
        /// <param name="p1">The start point.</param>
        /// <param name="p2">The end point.</param>
        /// <param name="flag">if set to <c>true</c> the arc runs clockwise.</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void DrawArc(System.Drawing.Color colour, int thickness, Point p1, Point p2, bool flag)
        {
            // A new pen is built on each call. Its width is fixed at 1.5, and the thickness
            // argument sets the arc radius instead.
            System.Windows.Media.Pen pen = new System.Windows.Media.Pen();
            pen.Brush = this.CreateColorBrush(colour);
            pen.Thickness = 1.5;

            SweepDirection cw = flag ? SweepDirection.Clockwise : SweepDirection.Counterclockwise;
            System.Windows.Point point = new System.Windows.Point(p1.X, p1.Y);
            System.Windows.Point point2 = new System.Windows.Point(p2.X, p2.Y);

            PathGeometry geometry = new PathGeometry();
            // Both radii equal thickness, with no rotation and the small-arc choice. flag picks
            // the sweep direction, so the same two points give one of two arcs.
            ArcSegment segment = new ArcSegment(point2, new System.Windows.Size(thickness, thickness), 0.0, false, cw, true);
            PathFigure item = new PathFigure();
            item.StartPoint = point;
            item.Segments.Add(segment);
            geometry.Figures.Add(item);

            // Only the outline is stroked; there is no fill brush.
            this.drawingCtx.DrawGeometry(null, pen, geometry);
        }

        /// <summary>
        /// Fills the arc.
        /// </summary>
        /// <param name="colour">The colour.</param>
        /// <param name="thickness">The arc radius.</param>
        /// <param name="p1">The start point.</param>
        /// <param name="p2">The end of the straight edge.</param>
        /// <param name="p3">The end of the arc.</param>
        /// <param name="flag">if set to <c>true</c> the arc runs clockwise.</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void FillArc(System.Drawing.Color colour, int thickness, Point p1, Point p2, Point p3, bool flag)
        {
            SweepDirection cw = flag ? SweepDirection.Clockwise : SweepDirection.Counterclockwise;
            System.Windows.Point point = new System.Windows.Point(p1.X, p1.Y);
            System.Windows.Point point2 = new System.Windows.Point(p2.X, p2.Y);
            System.Windows.Point point3 = new System.Windows.Point(p3.X, p3.Y);

            // The figure runs p1 to p2 as a straight edge and then arcs to p3. Filling an open
            // figure closes it back to p1, so with p1 at a circle's center this draws a pie slice.
            System.Windows.Media.PathGeometry geometry = new System.Windows.Media.PathGeometry();
            System.Windows.Media.PathFigure figure = new System.Windows.Media.PathFigure();
            figure.StartPoint = point;
            System.Windows.Media.LineSegment item = new System.Windows.Media.LineSegment(point2, true);
            System.Windows.Media.ArcSegment segment = new System.Windows.Media.ArcSegment(point3, new System.Windows.Size(thickness, thickness), 0.0, false, cw, true);
            figure.Segments.Add(item);
            figure.Segments.Add(segment);
            geometry.Figures.Add(figure);

            this.drawingCtx.DrawGeometry(this.CreateColorBrush(colour), null, geometry);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Size ComputeStringRenderSize(string text, int fontSize)
        {
            // Measures in the configured text font with no width limit.
            return MeasureString(text, null, fontSize, 0);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Size ComputeStringRenderSize(string text, int fontSize, int fontStyle)
        {
            return MeasureString(text, null, fontSize, fontStyle);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Size MeasureString(string text, string fontName, int fontSize, int fontStyle)
        {
            // Empty or null text measures as 0 by 0. This also keeps BuildHighlightGeometry from
            // being asked for an empty range.
            if (string.IsNullOrEmpty(text))
            {
                return new Size(0, 0);
            }

            FormattedText ftxt = this.CreateFormattedText(text, fontName, fontSize, null, fontStyle);
            // Width comes from the highlight bounds of the whole text rather than
            // FormattedText.Width, and both sizes are rounded up; for example 41.2 by 18.3 becomes
            // 42 by 19.
            System.Windows.Size size = ftxt.BuildHighlightGeometry(new System.Windows.Point(0, 0)).Bounds.Size;
            return new Size((int)Math.Ceiling(size.Width), (int)Math.Ceiling(ftxt.Height));
        }

        /// <summary>
        /// Creates the formatted text used for drawing and measuring.
        /// </summary>
        /// <param name="txt">The text.</param>
        /// <param name="fontName">Name of the font; the configured text font when null.</param>
        /// <param name="fontSize">Size of the font.</param>
        /// <param name="brush">The foreground brush.</param>
        /// <param name="fontStyle">The maximum text width; 0 for none.</param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public FormattedText CreateFormattedText(string txt, string fontName, int fontSize, SolidColorBrush brush, int fontStyle)
        {
            if (fontName == null)
            {
                // A null name means the configured text font. An unknown name is handled later by
                // GetTypeface's fallback to the system default.
                fontName = RenderSettings.TextFontName;
            }

            Typeface typeface = GetTypeface(fontName);

            // Uses invariant culture and left-to-right flow. Measuring passes a null brush because
            // nothing is drawn from that object.
            FormattedText ftxt = new System.Windows.Media.FormattedText(
                txt, (System.Globalization.CultureInfo.InvariantCulture),
                System.Windows.FlowDirection.LeftToRight, typeface, fontSize, brush);

            // fontStyle carries a maximum width in pixels. Only a positive value turns on wrapping
            // and the fixed line height, so at 0 text breaks only where the string itself breaks.
            if (fontStyle > 0)
            {
                ftxt.MaxTextWidth = fontStyle;
                ftxt.LineHeight = this.drawingFontSize;
            }

            ftxt.Trimming = System.Windows.TextTrimming.None;

            return ftxt;
        }

        /// <summary>
        /// Computes the size of the text emotion render.
        /// </summary>
        /// <param name="textFace">The font name.</param>
        /// <param name="fontSize">Size of the font.</param>
        /// <param name="constraintSize">Size of the constraint.</param>
        /// <param name="fontStyle">The maximum text width; 0 for none.</param>
        /// <param name="allBody">The text.</param>
        /// <param name="emotionKeyValues">The emotion positions and indexes.</param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Size ComputeTextEmotionRenderSize(string textFace, int fontSize, Size constraintSize, int fontStyle, string allBody, Dictionary<UInt32, UInt32> emotionKeyValues)
        {
            // Measures the display text, which includes inserted placeholders and breaks, rather
            // than allBody. The constraint size is passed along but GetEmotionLayout replaces it.
            var processResult = this.GetEmotionLayout(textFace, fontSize, new System.Windows.Size(constraintSize.Width, constraintSize.Height), allBody, emotionKeyValues, fontStyle);
            string actualBody = processResult.DisplayText;
            return this.MeasureString(actualBody, textFace, fontSize, fontStyle);
        }

        /// <summary>
        /// Renders the text emotion.
        /// </summary>
        /// <param name="fore">The color behind emotions.</param>
        /// <param name="back">The text color.</param>
        /// <param name="location">The location.</param>
        /// <param name="textFace">The font name.</param>
        /// <param name="fontSize">Size of the font.</param>
        /// <param name="constraintSize">Size of the constraint.</param>
        /// <param name="fontStyle">The maximum text width; 0 for none.</param>
        /// <param name="allBody">The text.</param>
        /// <param name="emotionKeyValues">The emotion positions and indexes.</param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Rectangle RenderTextEmotion(Color fore, Color back, Point location, string textFace, int fontSize, Size constraintSize, int fontStyle, string allBody, Dictionary<uint, uint> emotionKeyValues)
        {
            System.Windows.Point wpfLocation = new System.Windows.Point(location.X, location.Y);
            // Emotion images are drawn as squares one pixel larger than the font size.
            System.Windows.Size emotionSize = new System.Windows.Size(fontSize + 1, fontSize + 1);

            if (emotionKeyValues == null || emotionKeyValues.Count == 0)
            {
                // Without emotions the text goes straight to DrawString in the configured font,
                // ignoring textFace, and the bounds of that draw are returned.
                return this.DrawString(back, location, allBody, fontSize, fontStyle, null);
            }

            var backgroundBrush = this.CreateColorBrush(back);
            var foreBrush = this.CreateColorBrush(fore);
            // Layout, and possibly the cache, is shared with measuring and selection, so all three
            // agree on the display text and positions.
            var processResult = this.GetEmotionLayout(textFace, fontSize, emotionSize, allBody, emotionKeyValues, fontStyle);
            string actualBody = processResult.DisplayText;
            // From here on the map holds display-text positions instead of source positions.
            emotionKeyValues = processResult.PositionMap;
            var ctxt = this.CreateFormattedText(actualBody, textFace, fontSize, backgroundBrush, fontStyle);
            // The whole display text is drawn once in the back color. The emotions are painted
            // afterwards on top of their placeholder characters.
            this.drawingCtx.DrawText(ctxt, wpfLocation);

            // Emotions are placed in ascending display position so each lands after the text that
            // comes before it.
            var keys = new List<uint>(emotionKeyValues.Keys);
            keys.Sort();

            var lastPoint = new System.Windows.Point(wpfLocation.X, wpfLocation.Y);

            // preIndex is never advanced, so each fragment runs from the start of the display text
            // to the emotion's position. This matches DrawTextWithEmotion, which measures from the
            // text origin.
            uint preIndex = 0;
            for (int i = 0; i < keys.Count; i++)
            {
                uint offset = keys[i] - preIndex;
                string charStr = actualBody.Substring((int)preIndex, (int)offset);
                lastPoint = this.DrawTextWithEmotion(wpfLocation, charStr, textFace, fontSize, fontStyle, emotionSize);

                // The image is looked up by the emotion index from the map. A missing index makes
                // the dictionary indexer throw KeyNotFoundException.
                Draw1Emotion(wpfLocation, this.Images[(int)emotionKeyValues[keys[i]]], lastPoint, emotionSize, ctxt.LineHeight, fontStyle, charStr, foreBrush);
            }

            // The emotion path draws but returns an empty rectangle, unlike the plain-text path
            // above.
            return System.Drawing.Rectangle.Empty;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void Draw1Emotion(System.Windows.Point originalStart, System.Windows.Media.ImageSource imgSource, System.Windows.Point startPoint, System.Windows.Size emotionSize, double textLineHeight, double fontStyle, string preDraw, System.Windows.Media.Brush foreColor)
        {
            bool isNewLine = false;
            // Checks whether the text before the emotion ends with string table entry 170. This is
            // the same entry GetEmotionLayout inserts when an emotion would not fit on the current
            // row.
            if (!string.IsNullOrEmpty(preDraw))
            {
                string fragment = preDraw.Substring(preDraw.Length - 1, 1);
                if (fragment == ImageResources.StringTable.GetString(170))
                {
                    isNewLine = true;
                }
            }

            if (isNewLine)
            {
                // In that case the emotion starts the next row at the text's left edge, one line
                // height below the measured point.
                originalStart = new System.Windows.Point(originalStart.X, startPoint.Y + textLineHeight);
            }
            else
            {
                originalStart = new System.Windows.Point(startPoint.X, startPoint.Y);
            }

            // The background square uses the configured font size and may differ from emotionSize,
            // which is fontSize plus one.
            int backSize = RenderSettings.TextFontSize;
            this.drawingCtx.DrawRectangle(foreColor, null, new System.Windows.Rect(originalStart, new System.Windows.Size(backSize, backSize)));
            // The background square goes down first so it sits behind the image; both share the
            // same top-left corner.
            this.drawingCtx.DrawImage(imgSource, new System.Windows.Rect(originalStart, emotionSize));
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private System.Windows.Point DrawTextWithEmotion(System.Windows.Point originalStart, string str, string fontFace, int fontSize, double fontStyle, System.Windows.Size emotionSize)
        {
            // Only measures; nothing is drawn. It returns the top-left point for an emotion that
            // follows str.
            System.Windows.Point output;

            if (!string.IsNullOrEmpty(str))
            {
                var foreColor = this.CreateColorBrush(Color.Black);
                var ctxt = this.CreateFormattedText(str, fontFace, fontSize, foreColor, (int)fontStyle);
                // Bounds of the last character of str, measured as if the text started at
                // originalStart, so wrapped rows give their own Y.
                var measureRect = ctxt.BuildHighlightGeometry(originalStart, ctxt.Text.Length - 1, 1).Bounds;
                // Centers the emotion on the character's row; for example a character box at Y 20
                // with height 24 and an emotion of 15 gives 20 + (24 − 15) / 2 = 24.5.
                double offsetY = measureRect.Y + (measureRect.Height - emotionSize.Height) / 2.0;
                output = new System.Windows.Point(measureRect.X + measureRect.Width, offsetY);
            }
            else
            {
                var foreColor = this.CreateColorBrush(Color.Black);
                // With no preceding text, string table entry 838 is measured only to get a row
                // height. X stays at the text origin.
                var ctxt = this.CreateFormattedText(ImageResources.StringTable.GetString(838), fontFace, fontSize, foreColor, (int)fontStyle);
                var measureRect = ctxt.BuildHighlightGeometry(originalStart, ctxt.Text.Length - 1, 1).Bounds;
                double offsetY = measureRect.Y + (measureRect.Height - emotionSize.Height) / 2.0;
                output = new System.Windows.Point(originalStart.X, offsetY);
            }

            return output;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string RenderTextEmotionSelected(Color fore, Point location, string textFace, int fontSize, Size constraintSize, int fontStyle, string allBody, Dictionary<uint, uint> emotionKeyValues, Point startPoint, Point endPoint, Color selectedForecColor)
        {
            var wpfLocation = new System.Windows.Point(location.X, location.Y);
            var wpfStartPoint = new System.Windows.Point(startPoint.X, startPoint.Y);
            var wpfEndPoint = new System.Windows.Point(endPoint.X, endPoint.Y);
            // This path uses emotions of exactly fontSize, not fontSize plus one as in
            // RenderTextEmotion.
            var emotionSize = new System.Windows.Size(fontSize, fontSize);
            var processResult = this.GetEmotionLayout(textFace, fontSize, emotionSize, allBody, emotionKeyValues, fontStyle);
            var actualBody = processResult.DisplayText;

            var foreBrush = this.CreateColorBrush(fore);
            var ctxt = this.CreateFormattedText(actualBody, textFace, fontSize, foreBrush, fontStyle);
            // A zero-length drag selects nothing, returns an empty string and draws no highlight.
            if (wpfStartPoint.Equals(wpfEndPoint))
            {
                return "";
            }

            int start = 0;
            int end = actualBody.Length;

            int indexOfStart = -1;
            // True when the drag start is not after the drag end in reading order. FindNearestEdge
            // uses it to decide which side of a character to return.
            bool upDown = !this.IsAfter(wpfStartPoint, wpfEndPoint, ctxt.LineHeight);
            // Top-right corner of the last character. A start point at or beyond it puts the start
            // after the whole text.
            var realLocation = this.MeasureCharacerLocation(wpfLocation, ctxt);

            if (!this.IsAfter(realLocation, wpfStartPoint, ctxt.LineHeight))
            {
                indexOfStart = actualBody.Length;
            }
            // A start point before the text origin clamps the start to 0. This test runs second,
            // so it wins if both tests pass.
            if (this.IsAfter(wpfLocation, wpfStartPoint, ctxt.LineHeight))
            {
                indexOfStart = 0;
            }

            if (indexOfStart == -1)
            {
                // Only a start point inside the text needs the binary search. The end point is
                // always searched.
                indexOfStart = this.FindNearestEdge(ctxt, wpfLocation, wpfStartPoint, upDown, ref start, ref end, fontSize);
            }
            int indexOfEnd = this.FindNearestEdge(ctxt, wpfLocation, wpfEndPoint, upDown, ref start, ref end, fontSize);
            if (indexOfStart == indexOfEnd)
            {
                return "";
            }
            else
            {
                // The two indices are put in ascending order, so a backward drag yields the same
                // range as a forward one.
                if (indexOfStart < indexOfEnd)
                {
                    start = indexOfStart;
                    end = indexOfEnd;
                }
                else
                {
                    start = indexOfEnd;
                    end = indexOfStart;
                }
            }


            var keyResults = processResult.PositionMap.Keys;
            var isSetStart = false;
            var isSetEnd = false;
            int emotionStartCount = 0;
            int emotionEndCount = 0;
            foreach (var keyResult in keyResults)
            {
                if (start > keyResult && start < keyResult + 1 && !isSetStart)
                {
                    start = (int)keyResult;
                    isSetStart = true;
                }
                if (end > keyResult && end < keyResult + 1 && !isSetEnd)
                {
                    end = (int)keyResult + 1;
                    isSetEnd = true;
                }
            }
            // Counts how many emotions lie before each boundary in the display text. The rich-text
            // mapping below needs these counts.
            foreach (var keyResult in keyResults)
            {
                if (start > keyResult)
                {
                    emotionStartCount++;
                }
                if (end > keyResult)
                {
                    emotionEndCount++;
                }
            }
            // The cached brush is shared, so it is cloned before its opacity is lowered to 0.3.
            // Otherwise every later use of that color would turn translucent.
            var highColor = this.CreateColorBrush(selectedForecColor).Clone();
            highColor.Opacity = 0.3;
            this.drawingCtx.DrawGeometry(highColor, null,
                    ctxt.BuildHighlightGeometry(wpfLocation, start, end - start));
            { //Select text.
                var realText = ChatRenderFactory.ConstructEmotionRichText(allBody, emotionKeyValues);
                // Each emotion before a boundary adds 4 characters in the rich text. For example,
                // display index 5 with two emotions before it becomes 5 + 2×4 = 13.
                // Line breaks inserted before emotions exist only in the display text, so they
                // are taken out of each boundary.
                var displayKeys = new List<uint>(processResult.PositionMap.Keys);
                displayKeys.Sort();
                var sourceKeys = emotionKeyValues != null ? new List<uint>(emotionKeyValues.Keys) : new List<uint>();
                sourceKeys.Sort();
                int breaksBeforeStart = 0;
                int breaksBeforeEnd = 0;
                // The code treats a rise in the gap between the i-th display key and the i-th
                // source key as one break inserted just before that emotion. For example source
                // keys 3 and 10 with display keys 3 and 11 give one break at display position 10.
                for (int i = 0; i < displayKeys.Count && i < sourceKeys.Count; i++)
                {
                    uint shift = displayKeys[i] - sourceKeys[i];
                    uint prevShift = i == 0 ? 0 : displayKeys[i - 1] - sourceKeys[i - 1];
                    if (shift > prevShift)
                    {
                        uint breakPos = displayKeys[i] - 1;
                        if (start > breakPos)
                        {
                            breaksBeforeStart++;
                        }
                        if (end > breakPos)
                        {
                            breaksBeforeEnd++;
                        }
                    }
                }
                // Turns display indices into rich-text indices by removing inserted breaks and
                // adding four characters per preceding emotion.
                var actualStart = start - breaksBeforeStart + emotionStartCount * 4;
                var actualEnd = end - breaksBeforeEnd + emotionEndCount * 4;

                int textLength = realText.Length;
                // Only the end is clamped to the rich-text length. The start is used as computed.
                if (actualEnd > textLength)
                {
                    actualEnd = textLength;
                }
                return realText.Substring(actualStart, actualEnd - actualStart);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static bool AreEmotionMapsEqual(Dictionary<UInt32, UInt32> selected, Dictionary<UInt32, UInt32> src)
        {
            // A null on either side counts as unequal, even when both are null, so a missing map
            // never matches the cache.
            if (selected == null || src == null)
            {
                return false;
            }

            // The same instance is equal by definition; the cache stores the caller's map
            // reference, so a repeat call with that map matches here.
            if (selected == src)
            {
                return true;
            }

            if (selected.Count != src.Count)
            {
                return false;
            }

            // Equal counts plus every key of selected found in src with an equal value means the
            // maps hold the same pairs.
            foreach (KeyValuePair<UInt32, UInt32> pair in selected)
            {
                if (!src.ContainsKey(pair.Key))
                {
                    return false;
                }

                if (!src[pair.Key].Equals(pair.Value))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// 对编辑框的文字进行再处理，并返回可用于绘制的文本对象实例。
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal CachedTextLayout GetEmotionLayout(string textFace, int fontSize, System.Windows.Size constraintSize, string allBody, Dictionary<uint, uint> emotionKeyValues, int fontStyle)
        {
            // The caller's constraint is replaced by a square one pixel larger than the font size.
            // Its width is the room that DetectLastLineHasEmotion needs for an emotion.
            constraintSize = new System.Windows.Size(fontSize + 1, fontSize + 1);
            // The cache is keyed only by source text. textFace and fontSize are not part of the
            // reuse checks below.
            CachedTextLayout ret = textmgr.Get(allBody);
            if (ret != null)
            {
                // Reuses a cached entry when both the request and the cache have a non-null, empty
                // emotion map. For a null request the checks below decide instead.
                if ((emotionKeyValues != null && emotionKeyValues.Count == 0) && ret.EmotionMap != null && ret.EmotionMap.Count == 0)
                {
                    return ret;
                }

                // The stored FontSize holds the width limit passed as fontStyle, so this compares
                // width limits along with the configured font name.
                if (fontStyle == ret.FontSize && ret.FontName == RenderSettings.TextFontName)
                {
                    bool keyValuesEqual = WpfTextRenderer.AreEmotionMapsEqual(emotionKeyValues, ret.EmotionMap);
                    if (keyValuesEqual)
                    {
                        return ret;
                    }
                }
            }

            // Without emotions the display text stays equal to allBody. With emotions it is
            // rebuilt from scratch below.
            StringBuilder aa = new StringBuilder(allBody);
            Dictionary<uint, uint> emotionKeys = new Dictionary<uint, uint>();
            Dictionary<uint, uint> newKeyValues = new Dictionary<uint, uint>();
            if (emotionKeyValues != null)
            {
                List<uint> keyValues = new List<uint>();

                foreach (UInt32 keyValue in emotionKeyValues.Keys)
                {
                    // Copies the pairs and collects the keys so they can be sorted without
                    // changing the caller's map.
                    emotionKeys.Add(keyValue, emotionKeyValues[keyValue]);
                    keyValues.Add(keyValue);
                }

                if (emotionKeys.Count > 0)
                {
                    aa.Length = 0;
                    keyValues.Sort();
                    const uint posIncrement = 1;
                    for (int i = 0; i < emotionKeys.Keys.Count; i++)
                    {
                        // Each source key is the position of one character that the emotion
                        // replaces, so the next fragment starts one past the previous key. For
                        // example with allBody "abXcdYe" and keys 2 and 5, the fragments are "ab"
                        // and then "cd", starting at 3.
                        uint preIndex = i == 0 ? 0 : (keyValues[i - 1] + posIncrement);
                        uint offset = keyValues[i] - preIndex;
                        string charStr = allBody.Substring((int)preIndex, (int)offset);
                        aa.Append(charStr);
                        // Checks the text built so far, breaks included, to see whether an emotion
                        // after it would still fit on its last row.
                        bool isLineEnd = this.DetectLastLineHasEmotion(textFace, fontSize, aa.ToString(), fontStyle, constraintSize.Width);
                        if (isLineEnd)
                        {
                            // Inserts entry 170 before the emotion so it starts a new row.
                            // RenderTextEmotionSelected later takes these inserted breaks back
                            // out.
                            aa.Append(ImageResources.StringTable.GetString(170));
                        }
                        // Appends entry 844 in place of the emotion character. The emotion's
                        // display position is the index of the last character appended.
                        aa.Append(ImageResources.StringTable.GetString(844));
                        uint emotionIndex = emotionKeys[keyValues[i]];
                        int emotionPos = aa.ToString().Length - 1;
                        newKeyValues.Add((UInt32)emotionPos, emotionIndex);
                        // After the last emotion, the rest of the source text is appended. In the
                        // example, key 5 leaves "e", taken from index 6 with length 7 − 5 − 1 = 1.
                        if (i == keyValues.Count - 1)
                        {
                            uint lastRealIndex = keyValues[keyValues.Count - 1];
                            if (lastRealIndex < allBody.Length)
                            {
                                var lastPart = allBody.Substring((int)lastRealIndex + (int)posIncrement, (int)(allBody.Length - lastRealIndex - posIncrement));
                                // When the last key is the final character there is nothing left
                                // to append; a key at or beyond the end skips this step.
                                if (lastRealIndex < allBody.Length - 1)
                                {
                                    aa.Append(lastPart);
                                }
                            }
                        }
                    }
                }
            }
            // Stores the caller's map, the display text, the display-position map, the width limit
            // and the configured font name. The entry replaces the lookup for this source text on
            // later calls.
            ret = new CachedTextLayout(allBody, emotionKeyValues, aa.ToString(), newKeyValues, fontStyle, RenderSettings.TextFontName);
            this.textmgr.Add(allBody, ret);
            return ret;
        }

        /// <summary>
        /// Detects whether an emotion appended to the text would start a new line.
        /// </summary>
        /// <param name="textFace">The font name.</param>
        /// <param name="fontSize">Size of the font.</param>
        /// <param name="textPart">The text part.</param>
        /// <param name="fontStyle">The maximum text width; 0 for none.</param>
        /// <param name="render1LineWidth">Width of one rendered line.</param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool DetectLastLineHasEmotion(string textFace, int fontSize, string textPart, int fontStyle, double render1LineWidth)
        {
            // Entry 850 serves as the unit for padding. Its width is measured in the configured
            // font, not in textFace.
            string unit = ImageResources.StringTable.GetString(850);
            Size unitSize = this.ComputeStringRenderSize(unit, fontSize);
            // Number of units needed to fill the given width; for example a width of 15 with a
            // unit 8 wide gives ceil(15 / 8) = 2 units.
            int convertLength = (int)Math.Ceiling(render1LineWidth / unitSize.Width);

            string padding = string.Empty;
            for (int length = 0; length < convertLength; length++)
            {
                padding = padding + unit;
            }

            SolidColorBrush brush = this.CreateColorBrush(Color.Black);
            // Two variants of the same text are built: one with a single unit appended, and one
            // with an emotion-wide run of units.
            FormattedText withOne = this.CreateFormattedText(textPart + unit, textFace, fontSize, brush, fontStyle);
            FormattedText withLine = this.CreateFormattedText(textPart + padding, textFace, fontSize, brush, fontStyle);
            System.Windows.Point oneEnd = this.MeasureCharacerLocation(new System.Windows.Point(10, 10), withOne);
            System.Windows.Point lineEnd = this.MeasureCharacerLocation(new System.Windows.Point(10, 10), withLine);

            // Different end rows mean one unit still fits but an emotion-wide run wraps, so the
            // current row lacks room. Without a positive width limit the text does not wrap and
            // both rows match.
            return oneEnd.Y != lineEnd.Y;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private System.Windows.Point MeasureCharacerLocation(System.Windows.Point originalStart, FormattedText ctxt)
        {
            System.Windows.Point output;

            // Empty text reports the start point itself, since there is no last character to
            // measure.
            if (string.IsNullOrEmpty(ctxt.Text))
            {
                output = originalStart;
            }
            else
            {
                // The top-right corner of the last character's highlight box is where the next
                // character or emotion would begin.
                var measureRect = ctxt.BuildHighlightGeometry(new System.Windows.Point(originalStart.X, originalStart.Y), ctxt.Text.Length - 1, 1).Bounds;
                output = measureRect.TopRight;
            }
            return output;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private int FindNearestEdge(FormattedText ctxt, System.Windows.Point originalLocation, System.Windows.Point testPoint, bool upDown, ref int start, ref int end, int fontSize)
        {
            // A point inside the first character's box selects from index 0 at once.
            System.Windows.Rect firstRect = ctxt.BuildHighlightGeometry(originalLocation, 0, 1).Bounds;
            if (firstRect.Contains(testPoint))
            {
                return 0;
            }

            // Once the range is one character wide, the direction of the drag picks the boundary:
            // end for a forward drag, start + 1 otherwise.
            if (end - start == 1 || start - end == 1)
            {
                return upDown ? end : start + 1;
            }

            // Binary search over character indices. For example a range of 0 to 10 tests character
            // 5, then narrows to 0 to 5 or 5 to 10.
            int middle = start + (end - start) / 2;
            System.Windows.Rect rect = ctxt.BuildHighlightGeometry(originalLocation, middle, 1).Bounds;
            // Compares against the top-center of the middle character, so a point in the left half
            // of a character counts as before it.
            System.Windows.Point checkPoint = new System.Windows.Point((rect.Right - rect.Left) / 2 + rect.Left, rect.Y);
            // If that character lies after the point, the boundary is in the lower half; otherwise
            // it is in the upper half.
            if (this.IsAfter(checkPoint, testPoint, ctxt.LineHeight))
            {
                return this.FindNearestEdge(ctxt, originalLocation, testPoint, upDown, ref start, ref middle, fontSize);
            }

            return this.FindNearestEdge(ctxt, originalLocation, testPoint, upDown, ref middle, ref end, fontSize);
        }

        /// <summary>
        /// Determines whether a point lies after another one in reading order.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool IsAfter(System.Windows.Point point, System.Windows.Point other, double lineHeight)
        {
            // A lower top edge always counts as after. For example a point at Y 101 is after one
            // at Y 100, whatever the X values.
            if (point.Y > other.Y)
            {
                return true;
            }

            // A point whose row ends above the other point's Y is before it; for example Y 80 with
            // line height 18.5 ends at 98.5, before Y 100.
            if (point.Y + lineHeight < other.Y)
            {
                return false;
            }

            // Within one row, order falls back to X; for example (50, 100) against (30, 110) with
            // line height 18.5 is after.
            return point.X > other.X;
        }

        /// <summary>
        /// One entry in the layout cache. It pairs the source text and its emotion map with the
        /// display text and the display-position map built from them.
        /// </summary>
        internal class CachedTextLayout
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal CachedTextLayout(string sourceText, Dictionary<uint, uint> emotionMap, string displayText, Dictionary<uint, uint> positionMap, int fontSize, string fontName)
            {
                this.SourceText = sourceText;
                // The caller's map is stored as given, not copied, and AreEmotionMapsEqual later
                // compares against it.
                this.EmotionMap = emotionMap;
                this.DisplayText = displayText;
                // Maps each emotion's index in DisplayText to the emotion's image index.
                this.PositionMap = positionMap;
                // Holds the width limit that GetEmotionLayout passes as fontStyle, not a font
                // size.
                this.FontSize = fontSize;
                this.FontName = fontName;
            }

            internal string SourceText { get; set; }

            internal Dictionary<uint, uint> EmotionMap { get; set; }

            internal string DisplayText { get; set; }

            internal Dictionary<uint, uint> PositionMap { get; set; }

            internal int FontSize { get; set; }

            internal string FontName { get; set; }
        }
    }
}
