/*
 * Draws chat content through GDI+ and measures it, including text with inline emotion images and
 * mouse-driven selection highlighting. Callers supply two Graphics objects first:
 * SetDrawingContext gives the surface that draw calls paint on, and SetComputeGraphics gives the
 * surface used for measuring character regions and sizes. Emotion images are drawn by turning each
 * marked character into an ideographic space, drawing the text, and then painting each image over
 * its space's measured bounds. The image table, installed font names, string format and per-color
 * pen and brush caches are static, so every instance shares them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;

using Telrorix.ChatRendering;
using ESBasic.ObjectManagement.Managers;
using PageLayoutKit;

namespace ChatRendering
{
    class GdiChatRenderer : ISysRender, IRender
    {
        #region fields
        /// <summary>
        /// Shared format, set once in the static constructor, so measured widths include trailing
        /// spaces.
        /// </summary>
        private static StringFormat stringFormat;
        private Graphics graphics;
        private Graphics computeGraphics;
        /// <summary>
        /// Names of installed font families, filled once by the first instance; duplicates are
        /// skipped.
        /// </summary>
        private static List<string> fontNames;
        /// <summary>
        /// Maps an image id to the Image drawn for it. Only the first constructed instance fills
        /// it; later constructors leave it as it is.
        /// </summary>
        private static Dictionary<int, Image> emotionRederDict;

        /// <summary>
        /// Pens and brushes are cached per color and shared by all instances, so any change made to
        /// a returned object stays on the cached one.
        /// </summary>
        private static ObjectManager<Color, Pen> penManager;
        private static ObjectManager<Color, SolidBrush> brushManager;
        #endregion fields

        #region ctor
        /// <summary>
        /// Each cast to Image in the loop below throws if a value is not an Image, and a duplicate
        /// key cannot occur because the source is itself a dictionary.
        /// </summary>
        public GdiChatRenderer(Dictionary<int, object> emotionImages)
        {
            if (GdiChatRenderer.emotionRederDict == null)
            {
                emotionRederDict = new Dictionary<int, Image>();
                if (emotionImages != null)
                {
                    foreach (KeyValuePair<int, object> kvp in emotionImages)
                    {
                        emotionRederDict.Add(kvp.Key, (Image)kvp.Value);
                    }
                }
            }

            if (fontNames == null)
            {
                fontNames = new List<string>();
                System.Drawing.Text.InstalledFontCollection ifc = new System.Drawing.Text.InstalledFontCollection();
                foreach (FontFamily family in ifc.Families)
                {
                    if (!fontNames.Contains(family.Name))
                    {
                        fontNames.Add(family.Name);
                    }
                }
            }
            
        }
        #endregion ctor

        #region private helper methods
        /// <summary>
        /// An empty face falls back to the system default font's name, and the size is scaled by
        /// PointsToPixels before a new Font is built on every call; for example, size 12 becomes 9.
        /// </summary>
        private Font GetRenderFont(string fontFace, int fontSize)
        {
            if (string.IsNullOrEmpty(fontFace) || !fontNames.Contains(RenderSettings.TextFontName))
            {
                fontFace = SystemFonts.DefaultFont.Name;
            }

            fontSize = this.PointsToPixels(fontSize);
            Font font = new System.Drawing.Font(fontFace, fontSize);
            return font;
        }

        /// <summary>
        /// Returns the cached brush for this color, creating and storing one on first use, so
        /// repeated fills with one color reuse one SolidBrush.
        /// </summary>
        private SolidBrush GetSolidBrush(Color color)
        {
            if (brushManager == null)
            {
                brushManager = new ObjectManager<Color, SolidBrush>();
            }

            SolidBrush brush = brushManager.Get(color);
            if (brush == null)
            {
                brush = new SolidBrush(color);
                brushManager.Add(color, brush);
            }

            return brush;
        }

        /// <summary>
        /// Same caching as GetSolidBrush, keyed by color, for pens.
        /// </summary>
        private Pen GetPen(Color color)
        {
            if (penManager == null)
            {
                penManager = new ObjectManager<Color, Pen>();
            }

            Pen pen = penManager.Get(color);
            if (pen == null)
            {
                pen = new Pen(color);
                penManager.Add(color, pen);
            }

            return pen;
        }
        #endregion private helper methods

        #region ISysRender 接口方法
        /// <summary>
        /// Must be called before any draw method, since they all paint on this Graphics.
        /// </summary>
        public void SetDrawingContext(object rawGraphics)
        {
            graphics = (Graphics)rawGraphics;
        }

        /// <summary>
        /// Needed before any measuring call; ComputeStringRenderSize, character-region lookup and
        /// selection all use this Graphics rather than the drawing one.
        /// </summary>
        public void SetComputeGraphics(object rawGraphics)
        {
            this.computeGraphics = (Graphics)rawGraphics;
        }

        /// <summary>
        /// Measures first, then draws into a rectangle of exactly the measured size, and returns
        /// that size truncated to whole pixels. fontWeight is handed to MeasureString as its
        /// maximum layout width, and RenderTextEmotion passes its lineWidth here.
        /// </summary>
        public Rectangle DrawString(Color color, Point location, string text, int fontSize, int fontWeight = 0, string fontFace = null)
        {
            if (string.IsNullOrEmpty(fontFace))
            {
                fontFace = RenderSettings.TextFontName;
            }

            Font textFont = GetRenderFont(fontFace, fontSize);
            SolidBrush textBrush = GetSolidBrush(color);

            SizeF textSize = graphics.MeasureString(text, textFont, fontWeight, GdiChatRenderer.stringFormat);
            RectangleF layoutRectangle = new RectangleF(((PointF)(location)), textSize);
            Rectangle result = new Rectangle(location.X, location.Y, (int)textSize.Width, (int)textSize.Height);

            graphics.DrawString(text, textFont, textBrush, layoutRectangle);
            return result;
        }

        public void DrawImage(object rawImage, Rectangle rect)
        {
            Image image = (Image)rawImage;
            graphics.DrawImage(image, rect);
        }

        /// <summary>
        /// location is the center and cx, cy are radii; for example, center (50,40) with cx 10 and
        /// cy 5 gives the box (40,35,20,10).
        /// </summary>
        public void FillEllipse(Color color, Point location, int cx, int cy)
        {
            SolidBrush brush = GetSolidBrush(color);
            graphics.FillEllipse(brush, location.X - cx, location.Y - cy, 2 * cx, 2 * cy);
        }

        public void FillRectangle(Color color, Rectangle rect)
        {
            SolidBrush brush = GetSolidBrush(color);
            graphics.FillRectangle(brush, rect);
        }

        public void FillTriangle(Color color, Point pt1, Point pt2, Point pt3)
        {
            SolidBrush brush = GetSolidBrush(color);
            Point[] points = { pt1, pt2, pt3 };
            graphics.FillPolygon(brush, points);
        }

        /// <summary>
        /// The arc's box is size/3 wide and size tall, with a 180-degree sweep. GDI+ angles run
        /// clockwise from the x-axis, so a start of 270 (the top) traces the right half, and -270,
        /// which is the same as 90 (the bottom), traces the left half. The counterclockwise case
        /// also moves the box left by its width; for size 30, that is 10.
        /// </summary>
        public void DrawArc(Color color, int size, Point start, Point end, bool counterclockwise)
        {
            Pen brush = GetPen(color);
            // This sets the width on the shared cached pen for this color, so it stays 1.5 for
            // later users.
            brush.Width = 1.5f;
            int angle = counterclockwise ? 270 : -270;

            int realdifY = counterclockwise ? (size / 3) : 0;
            graphics.DrawArc(brush, start.X - realdifY, start.Y, (size / 3), size, angle, 180);
        }

        /// <summary>
        /// Fills a 90-degree wedge in a square 1.5 times size at middle: from 315 it points right,
        /// and from 135 it points left and is moved 9 pixels left.
        /// </summary>
        public void FillArc(Color color, int size, Point start, Point middle, Point end, bool counterclockwise)
        {
            SolidBrush brush = GetSolidBrush(color);
            int sweepAngle = counterclockwise ? 315 : 135;
            graphics.FillPie(brush, middle.X - (counterclockwise ? 9 : 0), middle.Y, (float)(1.5 * size), (float)(1.5 * size), sweepAngle, 90);
        }

        /// <summary>
        /// Draws the whole text with placeholders in one pass, then overlays each image. Every
        /// offset key must be a valid index into text, or the substitution throws.
        /// </summary>
        public Rectangle RenderTextEmotion(Color bkColor, Color textColor, Point start, string fontFace,
            int fontSize, Size imageSize, int lineWidth, string text, Dictionary<uint, uint> imageOffsetList)
        {
            text = this.ChangeFontEmotionChar(text, imageOffsetList);
            Rectangle stringRect = this.DrawString(textColor, start, text, fontSize, lineWidth, fontFace);
            if (imageOffsetList != null && imageOffsetList.Any())
            {
                List<uint> offsetArray = imageOffsetList.Keys.ToList();
                Font font = this.GetRenderFont(fontFace, fontSize);
                foreach (uint position in offsetArray)
                {
                    uint imageId = imageOffsetList[position];
                    // The prefix ends at the placeholder, so the last region measured for it is
                    // the placeholder's own box.
                    string drawString = text.Substring(0, (int)position + 1);
                    DrawTextImage(drawString, imageId, start, font, imageSize, lineWidth);
                }
            }
            return stringRect;
        }

        /// <summary>
        /// Swaps each marked character for one ideographic space. Because the replacement is the
        /// same length, the other offsets still point at their characters, and the wide space
        /// reserves a glyph-sized slot for the image.
        /// </summary>
        private string ChangeFontEmotionChar(string text, Dictionary<uint, uint> imageOffsetList)
        {
            StringBuilder stringBuilder = new StringBuilder(text);
            if (imageOffsetList != null && imageOffsetList.Any())
            {
                List<uint> offsetArray = imageOffsetList.Keys.ToList();
                foreach (uint position in offsetArray)
                {
                    stringBuilder.Remove((int)position, 1);
                    stringBuilder.Insert((int)position, "　");
                }
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Places the image at the placeholder's top-left and then centers it vertically on the
        /// character box; for example, a box 20 high with a 24-high image gives an offset of
        /// (20-24)/2 = -2, so the image rises 2 pixels.
        /// </summary>
        private void DrawTextImage(string text, uint imageId, Point start, Font font, Size imageSize, int lineWidth)
        {
            RectangleF computeStringRect = this.GetStringRectangle(text, font, new Rectangle(new Point(start.X, start.Y), new Size(lineWidth, int.MaxValue)));
            Rectangle renderRect = new Rectangle(new Point((int)computeStringRect.X, (int)computeStringRect.Y), imageSize);
            //计算偏移
            renderRect.Y = renderRect.Y + ((int)computeStringRect.Height - imageSize.Height) / 2;
            Image image = emotionRederDict[(int)imageId];
            this.DrawImage(image, renderRect);
        }

        //获取字符串真实rect
        private RectangleF GetStringRectangle(string text, Font font, Rectangle layoutRectangle)
        {
            // Takes the bounds of the prefix's last character, measured with the compute Graphics,
            // so text must not be empty.
            Region[] stringRegions = this.GetCharacterRegions(text, font, layoutRectangle);
            Region lastStrRegion = stringRegions[stringRegions.Length - 1];
            return lastStrRegion.GetBounds(this.computeGraphics);
        }

        /// <summary>
        /// Redraws only the highlight over the selected characters and returns their text, with
        /// each emotion placeholder turned back into its tag. Nothing is drawn, and an empty string
        /// is returned, when there is no selection.
        /// </summary>
        public string RenderTextEmotionSelected(Color bkColor, Point start, string fontFace, int fontSize, Size imageSize,
            int lineWidth, string text, Dictionary<uint, uint> imageOffsetList, Point mouseLocation, Point mouseDownLocation, Color renderColor)
        {
            text = this.ChangeFontEmotionChar(text, imageOffsetList);
            Font font = this.GetRenderFont(fontFace, fontSize);
            RectangleF stringRectangle = new RectangleF((PointF)new Point(start.X - 1, start.Y), (SizeF)new Size(lineWidth, int.MaxValue));
            Region[] stringRegions = this.GetCharacterRegions(text, font, stringRectangle);

            RegionLayout selectedInfo = this.GetSelectedRectangles(start, mouseLocation, mouseDownLocation, stringRegions);

            if (!selectedInfo.IsEnabled() || selectedInfo.GetRegions().Count() < 1)
            {
                return string.Empty;
            }

            // An alpha of 60 makes the highlight a translucent tint of renderColor, so the text
            // stays readable beneath it.
            SolidBrush selectedBrush = this.GetSolidBrush(Color.FromArgb(60, renderColor.R, renderColor.G, renderColor.B));
            graphics.FillRectangles(selectedBrush, selectedInfo.GetRegions());

            string selectedText = text.Substring(selectedInfo.GetWidth(), selectedInfo.GetHeight());
            StringBuilder sb = new StringBuilder(selectedText);
            if (imageOffsetList == null)
            {
                return selectedText;
            }
            Dictionary<uint, uint>.KeyCollection keyCol = imageOffsetList.Keys;
            List<uint> emotionIndexInSelected = keyCol.ToList();
            emotionIndexInSelected.Sort();
            // Walking the offsets from highest to lowest lets each one-character placeholder grow
            // into a longer tag without moving the positions of the offsets still to be replaced.
            emotionIndexInSelected.Reverse();
            foreach (uint emoStrIndex in emotionIndexInSelected)
            {
                // Only offsets inside the span from GetWidth() up to GetWidth()+GetHeight() are
                // replaced; the rest lie outside the returned substring.
                if ((emoStrIndex < selectedInfo.GetWidth() || emoStrIndex >= (selectedInfo.GetWidth() + selectedInfo.GetHeight())))
                {
                    continue;
                }

                uint imageId = imageOffsetList[emoStrIndex];
                // For example, image id 7 becomes "[Emotion/f007.gif]".
                string emoStr = "[Emotion/f" + imageId.ToString().PadLeft(3, '0') + ".gif]";

                sb.Remove((int)emoStrIndex - selectedInfo.GetWidth(), 1);
                sb.Insert((int)emoStrIndex - selectedInfo.GetWidth(), emoStr);
            }
            selectedText = sb.ToString();
            return selectedText;
        }

        /// <summary>
        /// Returns one region per character, in text order, so a region's index equals its
        /// character's index. The ranges are set in chunks of 32 because GDI+ limits how many
        /// measurable ranges one StringFormat can hold.
        /// </summary>
        private Region[] GetCharacterRegions(string text, Font font, RectangleF stringRectangle)
        {
            Region[] regions = new Region[0];
            int length = text.Length;
            // For example, 70 characters give numLines 2 and chunks of 32, 32 and 6.
            int numLines = length / 32;

            int lastNumLine = 0;
            while (lastNumLine <= numLines)
            {
                int lengthOfpend = ((lastNumLine < numLines) ? 32 : (text.Length - (lastNumLine * 32)));
                CharacterRange[] ranges = new CharacterRange[lengthOfpend];
                int index = 0;
                while (index < lengthOfpend)
                {
                    int emoIndexInString = index + (lastNumLine * 32);
                    ranges[index] = new CharacterRange(emoIndexInString, 1);
                    index++;
                }

                StringFormat format = new StringFormat();
                format.FormatFlags = StringFormatFlags.MeasureTrailingSpaces;
                format.SetMeasurableCharacterRanges(ranges);
                //This Region list is the all character's layout region.（include space）
                Region[] regionsCurLine = (Region[])this.computeGraphics.MeasureCharacterRanges(text, font, stringRectangle, format);

                // Each chunk is measured against the whole string, so its regions keep absolute
                // character positions and can simply be appended.
                regions = regions.Concat(regionsCurLine).ToArray();
                lastNumLine = lastNumLine + 1;
            }
            return regions;
        }

        /// <summary>
        /// Walks the character regions in order: it starts at the first one that falls inside the
        /// selection and stops at the first one past its end. Along the way it counts the
        /// characters and merges them into one rectangle per row.
        /// </summary>
        private RegionLayout GetSelectedRectangles(Point textRegionLocation, Point mouseLocation, Point mouseDownLocation, Region[] stringRegions)
        {
            bool hasSelected = false;
            int startIndex = -1;
            int charCount = 0;
            Point selectedStartLocation = Point.Empty;
            Point selectedEndLocation = Point.Empty;
            ObjectManager<int, RectangleF> selectedRegions = new ObjectManager<int, RectangleF>();
            int regionIndex = 0;

            // The first region's height serves as the line height, so stringRegions must hold at
            // least one region.
            float lineHeight = stringRegions[0].GetBounds(this.computeGraphics).Height;
            int lines = (int)(mouseLocation.Y / lineHeight);
            int antiLines = (int)(mouseDownLocation.Y / lineHeight);

            // Puts the two mouse points in reading order. For example, with line height 18, a down
            // point at Y 10 (row 0) and a mouse point at Y 40 (row 2) make the down point the
            // start. On the same row, the smaller X starts; when the X values are equal, both ends
            // are the down point.
            if (lines != antiLines)
            {
                selectedStartLocation = lines < antiLines ? mouseLocation : mouseDownLocation;
                selectedEndLocation = lines > antiLines ? mouseLocation : mouseDownLocation;
            }
            else
            {
                selectedStartLocation = mouseLocation.X < mouseDownLocation.X ? mouseLocation : mouseDownLocation;
                selectedEndLocation = mouseLocation.X > mouseDownLocation.X ? mouseLocation : mouseDownLocation;
            }

            // A region can start the selection if it lies on a row strictly between the ends,
            // holds either mouse point, or sits on the start row at or right of the start X.
            foreach (Region region in stringRegions)
            {
                RectangleF selectedBounds = region.GetBounds(this.computeGraphics);
                bool containsMouse = selectedBounds.Contains(mouseLocation);
                bool containsMouseDown = selectedBounds.Contains(mouseDownLocation);
                bool betweenLines = selectedBounds.Y > selectedStartLocation.Y && selectedBounds.Y < selectedEndLocation.Y;
                bool afterStartOnLine = (selectedBounds.Y + lineHeight > selectedStartLocation.Y)
                    && (selectedBounds.Y <= selectedStartLocation.Y)
                    && (selectedStartLocation.X <= selectedBounds.X);

                //Find the start location to render highlighting
                if ((betweenLines || containsMouse || containsMouseDown || afterStartOnLine) && startIndex == -1)
                {
                    // Set once; the region index equals the character index, so this is the first
                    // selected character.
                    startIndex = regionIndex;
                }
                regionIndex++;

                if (startIndex == -1)
                {
                    continue;
                }

                // Regions come in reading order, so the first one past the end closes the
                // selection.
                if (!this.IsBeforeSelectionEnd(textRegionLocation, selectedStartLocation, selectedEndLocation, selectedBounds, (int)selectedBounds.Height))
                {
                    break;
                }

                // Characters are grouped by their truncated Y. A zero width means no rectangle
                // exists yet for that row; otherwise the row's rectangle keeps its left edge and
                // widens by each character's width.
                int key = (int)selectedBounds.Y;
                RectangleF lineRectangle = selectedRegions.Get(key);
                if (lineRectangle.Width == 0f)
                {
                    lineRectangle = selectedBounds;
                }
                else
                {
                    lineRectangle.Width += selectedBounds.Width;
                }
                selectedRegions.Add(key, lineRectangle);
                charCount++;
            }

            // This counts as a selection only if some region started it and at least one character
            // passed the end check.
            hasSelected = startIndex != -1 && charCount != 0;
            return new RegionLayout(hasSelected, startIndex, charCount, selectedRegions.GetAll().ToArray());
        }

        /// <summary>
        /// Returns true when the region ends above the end point's Y and false when it starts below
        /// it. On the end row, the X values decide; for example, with height 18, a region at Y 20
        /// against an end Y of 45 gives 38 &lt; 45, so it is true.
        /// </summary>
        private bool IsBeforeSelectionEnd(Point textRegionLocation, Point selectedStartLocation, Point selectedEndLocation, RectangleF stringRegion, int renderSize)
        {
            Point regionLocation = new Point((int)stringRegion.X, (int)stringRegion.Y);

            if ((regionLocation.Y + renderSize) < selectedEndLocation.Y)
            {
                return true;
            }

            if (regionLocation.Y > selectedEndLocation.Y)
            {
                return false;
            }

            return regionLocation.X < selectedEndLocation.X;
        }

        public Size ComputeStringRenderSize(string text, int fontSize)
        {
            // A width of int.MaxValue means the text is measured without wrapping.
            return this.ComputeStringRenderSize(text, fontSize, int.MaxValue);
        }

        public Size ComputeStringRenderSize(string text, int fontSize, int width)
        {
            Font measureFont = this.GetRenderFont(RenderSettings.TextFontName, fontSize);
            SizeF size = this.computeGraphics.MeasureString(text, measureFont, width);
            Size measureSize = new Size((int)size.Width, (int)size.Height);
            return measureSize;
        }

        /// <summary>
        /// Applies the same ideographic-space substitution as drawing does, so the measured size
        /// matches the rendered text wrapped at lineWidth.
        /// </summary>
        public Size ComputeTextEmotionRenderSize(string fontFace, int fontSize, Size imageSize, int lineWidth, string text, Dictionary<uint, uint> imageOffsetList)
        {
            StringBuilder stringBuilder = new StringBuilder(text);
            if (imageOffsetList != null && imageOffsetList.Any())
            {
                List<uint> offsetArray = imageOffsetList.Keys.ToList();
                foreach (uint position in offsetArray)
                {
                    stringBuilder.Remove((int)position, 1);
                    stringBuilder.Insert((int)position, "　");
                }
            }
            return this.ComputeStringRenderSize(stringBuilder.ToString(), fontSize, lineWidth);
        }

        public void DrawStringSimple(Color color, Point location, string text, int fontSize, int fontWeight = 0)
        {
            this.DrawString(color, location, text, fontSize, fontWeight);
        }

        #endregion ISysRender 接口方法

        #region helper method
        /// <summary>
        /// Scales by 0.75 and rounds up; for example, 12 gives 9 and 10 gives 7.5, which rounds up
        /// to 8.
        /// </summary>
        public int PointsToPixels(double value)
        {
            double tempValue = value * 0.75;
            int result = (int)Math.Ceiling(tempValue);

            return result;
        }
        #endregion helper method

        #region static ctor
        static GdiChatRenderer()
        {
            // Runs once before any instance exists, so DrawString always has this format
            // available.
            stringFormat = new StringFormat(StringFormatFlags.MeasureTrailingSpaces);
        }
        #endregion static ctor
    }
}
