/*
 * Draws and measures chat-bubble content with GDI+ for the renderer interface: text, filled
 * shapes, arcs, and text mixed with emotion images. Emotion positions in a string are first
 * overwritten by a single placeholder character, so the text keeps its length and indexes. Each
 * emotion image is then drawn over the measured box of its placeholder. Drawing goes to the
 * Graphics given by SetDrawingContext and most measuring to the one given by SetComputeGraphics,
 * so both must be set before those calls. Emotion images, installed font names, brushes and pens
 * sit in static fields shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Drawing;
using ESBasic.ObjectManagement.Managers;
using ESBasic.ObjectManagement;
using ESBasic;
using System.Drawing.Imaging;
using System.Drawing.Text;

namespace Telrorix.ChatRendering.ChatRendering.Platform
{
    //--------wpf的时候都是逻辑大小,所以绘图的时候要用pixels来计算----------
    //--------GDI+是使用的pixel,我们这个Render要和WPF以及WienForm都能通用,因此会有SetComputeGraphic,因为我们都是按点来设置字体
    //--------但是wienform的MeasureString传入的是pixel
    //--------因此wienform中需要PixelsToPoints方法
    internal class WinformRender : ISysRender
	{
		/// <summary>
		/// Placeholder written over each emotion index, so text length and indexes stay unchanged
		/// while the image is drawn on top of its box.
		/// </summary>
		const string replaceWord = "一";

        public WinformRender(Dictionary<int, object> dic)
		{
			// The emotion table is static, so only the first constructed instance fills it;
			// dictionaries passed to later instances are ignored. Each value must be an Image, or
			// the cast throws.
			if (emotionList == null)
			{
                emotionList = new Dictionary<int, Image>();
                if (dic != null)
                {
                    foreach (var item in dic)
                    {
                        emotionList.Add(item.Key, (Image)item.Value);
                    }
                }
			}

            // Names of installed font families, gathered once and used by GetFont to decide
            // whether to fall back to the system default font.
            if(FontNames == null)
            {
                FontNames = new List<string>();
                InstalledFontCollection installFonts = new InstalledFontCollection();
                FontFamily[] fontFamilies = installFonts.Families;
                foreach (var item in fontFamilies)
                {
                    if (!FontNames.Contains(item.Name))
                        FontNames.Add(item.Name);
                }
            }
		}

		private static Dictionary<int, Image> emotionList;

		static List<string> FontNames;

		private Font GetFont(string fontName, int emSize)
		{
            if (string.IsNullOrEmpty(fontName) || !FontNames.Contains(RenderSettings.TextFontName))
                fontName = SystemFonts.DefaultFont.Name;

            // The size arrives in pixels and is scaled by PixelsToPoints before the Font is built,
            // since Font takes points here.
            emSize = this.PixelsToPoints(emSize);

            Font font = new Font(fontName, emSize);
			return font;
		}
		/// <summary>
		/// Static per-color caches, filled lazily, so every instance reuses one brush or pen per
		/// color and callers must not dispose what they get back.
		/// </summary>
		private static ObjectManager<Color, System.Drawing.Pen> PenManager;
		private static ObjectManager<Color, SolidBrush> BrushManager;
		private SolidBrush GetSolidBrush(Color color)
		{
			if (BrushManager == null)
			{
				BrushManager = new ObjectManager<Color, SolidBrush>();
			}
			SolidBrush brush = BrushManager.Get(color);
			if (brush == null)
			{
				brush = new SolidBrush(color);
				BrushManager.Add(color, brush);
			}
			return brush;
		}
		
		private System.Drawing.Pen GetPen(Color color)
		{
			if (PenManager == null)
			{
				PenManager = new ObjectManager<Color, System.Drawing.Pen>();
			}
			// A pen changed by a caller keeps that change in the cache; DrawArc sets the width to
			// 1.5, and later GetPen calls for that color get the same pen.
			System.Drawing.Pen pen = PenManager.Get(color);
			if (pen == null)
			{
				pen = new System.Drawing.Pen(color);
				PenManager.Add(color, pen);
			}
			return pen;
		}

        public void SetDrawingContext(object _graphics)
        {
            this.graphics =(System.Drawing.Graphics)_graphics;
        }

        public void SetComputeGraphics(object _computeGraphics)
        {
            this.computeGraphics = (System.Drawing.Graphics)_computeGraphics;
        }

		private Graphics graphics;

        private Graphics computeGraphics; 
		private static StringFormat stringFormat = new StringFormat(StringFormatFlags.MeasureTrailingSpaces);

		public Rectangle DrawString(Color color, Point position, string text, int emSize, int width = 0, string fontName = null)
		{
			if (string.IsNullOrEmpty(fontName))
				fontName = RenderSettings.TextFontName;

			Font font = GetFont( fontName, emSize);
			SolidBrush brush = GetSolidBrush(color);

			// This measures with the drawing Graphics, not computeGraphics, and with
			// MeasureTrailingSpaces, so trailing spaces count toward the width; the returned
			// rectangle truncates the float size to ints.
			SizeF size = graphics.MeasureString(text, font, width, WinformRender.stringFormat);
			RectangleF rect = new RectangleF(position, size);

			graphics.DrawString(text, font, brush, rect);

			return new Rectangle(position.X, position.Y, (int)size.Width, (int)size.Height);

		}

		public void DrawImage(object image, Rectangle rectangle)
		{
			 Image image_ = (Image)image;
			graphics.DrawImage(image_, rectangle);
		}

		public void FillEllipse(Color color, Point center, int radiusX, int radiusY)
		{
			SolidBrush brush = GetSolidBrush(color);
			// Turns center and radii into a bounding box: center (50,40), radiusX 10, radiusY 5
			// gives box (40,35,20,10).
			graphics.FillEllipse(brush, center.X - radiusX, center.Y - radiusY, 2 * radiusX, 2 * radiusY);
		}

		public void FillRectangle(Color color, Rectangle rectangle)
		{
			SolidBrush brush = GetSolidBrush(color);
			graphics.FillRectangle(brush, rectangle);
		}

		public void FillTriangle(Color color, Point pt1, Point pt2, Point pt3)
		{
			SolidBrush brush = GetSolidBrush(color);
			Point[] pts = new Point[] { pt1, pt2, pt3 };
			graphics.FillPolygon(brush, pts);
		}

		public void DrawArc(Color color, int radius, Point start, Point end, bool clockwise)
		{
			System.Drawing.Pen pen = GetPen(color);
			pen.Width = 1.5f;

			// The bounding box is radius/3 wide and radius tall, with a 180-degree sweep starting
			// at ±270; radius 30 gives a 10×30 box. Clockwise moves the box left by its own width.
			// The end point is not used.
			int angle = clockwise ? 270 : -270;
			int horOffset = clockwise ? radius / 3 : 0;

			graphics.DrawArc(pen, start.X - horOffset, start.Y, radius / 3, radius, angle, 180);
		}

		public void FillArc(Color color, int radius, Point center, Point start, Point end, bool clockwise)
		{
			SolidBrush brush = GetSolidBrush(color);
			// The pie's box is 1.5×radius square with a 90-degree sweep starting at 315 or 135
			// degrees; the clockwise case moves the box 9 pixels left.
			int angle = clockwise ? 315 : 135;
			int horOffset = clockwise ? -9 : 0;
			graphics.FillPie(brush, (float)(start.X + horOffset), (float)start.Y, (float)(1.5 * radius), (float)(1.5 * radius), angle, 90);
		}

		//--------------文字-表情-----------
		public Rectangle RenderTextEmotion(Color backgroundColor, Color color, Point position,
            string fontName,int fontSize, Size emotionSize, int maxTextWidth, string contentStr, Dictionary<uint, uint> imageDic)
		{
			// Text is drawn with placeholders, then each emotion image is painted over its
			// placeholder. The index keys must lie inside the string, or the Substring call
			// throws.
			contentStr = this.ForMatTextEmotion(contentStr, imageDic);
			Rectangle contentRect = this.DrawString(color, position, contentStr, fontSize ,maxTextWidth, fontName);

			if (imageDic != null && imageDic.Any())
			{
                Font font = GetFont(fontName, fontSize);
				var imageIndexs = imageDic.Keys.ToList();
				foreach (var imageIndex in imageIndexs)
				{
					uint value = imageDic[imageIndex];
					// Measuring the prefix that ends at the placeholder makes its box the last
					// region, so GetPoint4LastChar can return where it wrapped to.
					string subStr = contentStr.Substring(0, (int)imageIndex + 1);
					DrawEmotion(subStr, value, position, font, emotionSize, maxTextWidth);
				}
			}

			return contentRect;
		}

		private string ForMatTextEmotion(string contentStr, Dictionary<uint, uint> imageDic)
		{

			StringBuilder strBuilder = new StringBuilder(contentStr);
			if (imageDic != null && imageDic.Any())
			{
				var imageIndexs = imageDic.Keys.ToList();
				foreach (var index in imageIndexs)
				{
					int i = (int)index;
					// Remove then Insert of one character keeps the length, so the later indexes
					// in the same loop stay valid whatever order the keys come in.
					strBuilder.Remove(i, 1);
					strBuilder.Insert(i, replaceWord);
				}
			}

			return strBuilder.ToString();
		}

		private void DrawEmotion(string subString, uint imageIndex,Point initPoint, Font font, Size size, int width)
		{ 
			// Height is int.MaxValue so the measure rectangle never cuts off lines; only the width
			// wraps the text, matching the width DrawString used.
			Rectangle rectangle = new Rectangle(new Point(initPoint.X, initPoint.Y),
				new Size(width, int.MaxValue));

			RectangleF lastRect = this.GetPoint4LastChar(subString, font, rectangle);
			Rectangle imageRect = new Rectangle(new Point((int)lastRect.X, (int)lastRect.Y), size);

			Image image = emotionList[(int)imageIndex];
			// Centers the image vertically on the character box: box height 20 and image height 16
			// move it down 2 pixels.
			imageRect.Y += ((int)lastRect.Height - size.Height) / 2;
			this.DrawImage(image, imageRect);
		}
	 
		private RectangleF GetPoint4LastChar(string text, Font font, Rectangle rectangle)
		{
			Region[] regions = MeasureAllCharRect(text, font, rectangle);
			Region lastRegion = regions[regions.Length - 1];
			RectangleF rect = lastRegion.GetBounds(computeGraphics);
			return rect;
		}

        public string RenderTextEmotionSelected(Color color, Point position, string fontName, int fontSize, Size emotionSize, int maxTextWidth, string contentStr, Dictionary<uint, uint> emotions, Point SelectionStart, Point SelectionEnd, Color selectionBack)
        {
            contentStr = this.ForMatTextEmotion(contentStr, emotions);
            Font font = this.GetFont(fontName, fontSize);
            // Measures with a layout box one pixel left of the drawn text and effectively
            // unlimited height, so each placeholder's region lines up with the drawn glyphs for
            // hit testing.
            RectangleF rect = new RectangleF(new Point(position.X - 1, position.Y), new Size(maxTextWidth, int.MaxValue));
            var regions = MeasureAllCharRect(contentStr, font, rect);

            var selectInfo = GetSelectInfo(position, SelectionStart, SelectionEnd, regions);
            if (!selectInfo.HaveSelect || selectInfo.RectangleFs.Count() < 1)
                return string.Empty;

            // The selection background is the given color at alpha 60, so the text stays visible
            // under it.
            var backgroundBrush = GetSolidBrush(Color.FromArgb(60, selectionBack.R, selectionBack.G, selectionBack.B));
            graphics.FillRectangles(backgroundBrush, selectInfo.RectangleFs);

            var subStr = contentStr.Substring(selectInfo.StartIndex, selectInfo.Count);
            StringBuilder sb = new StringBuilder(subStr);

            var keyCollection = emotions.Keys;
            var inArr = keyCollection.ToList();
            inArr.Sort();
            // Keys run from high to low because each placeholder grows into a five-character
            // token; working from the end keeps lower offsets valid.
            inArr.Reverse();
            foreach (var index in inArr)
            {
                // Only emotions inside the selected span are converted, and offsets are made
                // relative to StartIndex.
                if ((index >= selectInfo.StartIndex && index < selectInfo.StartIndex + selectInfo.Count))
                {
                }
                else
                    continue;
                var imageIndex = emotions[index];
                // An image index becomes a bracketed, zero-padded three-digit token, for example 7
                // becomes "[007]".
                string value = "[" + imageIndex.ToString().PadLeft(3, '0') + "]";
                sb.Remove((int)index - selectInfo.StartIndex, 1);
                sb.Insert((int)index - selectInfo.StartIndex, value);
            }

            subStr = sb.ToString();
            return subStr;
        }

		private Region[] MeasureAllCharRect(string text, Font font, System.Drawing.RectangleF rectangle)
		{
			Region[] regions = new Region[0];

			// GDI+ accepts at most 32 measurable character ranges per StringFormat, so characters
			// are measured in batches of 32. For 70 characters, loopCount is 2, which gives
			// batches of 32, 32 and 6. When the length is a multiple of 32, the last pass has no
			// ranges.
			int loopCount = text.Length / 32;
			for (int m = 0; m <= loopCount; m++)
			{
				int length = (m < loopCount) ? 32 : (text.Length - m * 32);
				CharacterRange[] characterRanges = new CharacterRange[length];
				for (int i = 0; i < characterRanges.Length; i++)
				{
					int charIndex = i + m * 32;
					// Each range covers one character, so the result holds one region per
					// character, in text order.
					characterRanges[i] = new CharacterRange(charIndex, 1);//{字符起始索引,要计算的字符数}
				}

				var stringFormate = new StringFormat();
				stringFormate.FormatFlags = StringFormatFlags.MeasureTrailingSpaces;
				stringFormate.SetMeasurableCharacterRanges(characterRanges);
				var regions1 = computeGraphics.MeasureCharacterRanges(text, font, rectangle, stringFormate);
				var newArr = regions.Concat(regions1);
                regions = newArr.ToArray();
			}

			return regions;
		}

		private SelectTextInfo GetSelectInfo(Point position, Point SelectionStart, Point SelectionEnd, Region[] regions)
		{
			bool haveSelect = false;
			int startChar = -1;
			int selectChars = 0;
			Point startPt = Point.Empty;
			Point endPoint = Point.Empty;
			ObjectManager<int, RectangleF> manager = new ObjectManager<int, RectangleF>();

			int index = 0;
			float lineHeight = regions[0].GetBounds(this.computeGraphics).Height;//点击Y除以每个char的高度,就是行数
			int iline = (int)(SelectionStart.Y / lineHeight);
			int line = (int)(SelectionEnd.Y / lineHeight);
			if (iline == line)//只有一行或者单行拖动,因为Point.Y是int类型,因此当SelectionStart的points>lineCount 时,程序取的int类型,两个坐标相等,但是他们不在同一行
			{
				// On a single line the endpoints are ordered by X. Across lines they are ordered
				// by line, so a drag upward still gives start above end.
				startPt = SelectionStart.X < SelectionEnd.X ? SelectionStart : SelectionEnd;//必须>,<,否则startPt和endPoint都是selectionStart
				endPoint = SelectionStart.X > SelectionEnd.X ? SelectionStart : SelectionEnd;
			}
			else//多行,要扣除最后两个执行之间的间隔
			{
				startPt = iline < line ? SelectionStart : SelectionEnd;//必须是<,>符号
				endPoint = iline > line ? SelectionStart : SelectionEnd;
			}

			foreach (var region in regions)
			{
				RectangleF rec = region.GetBounds(this.computeGraphics);
				bool contaisStart = rec.Contains(SelectionStart);
				bool containsEnd = rec.Contains(SelectionEnd);
				// The selection starts at the first character that lies between the two lines,
				// contains either point, or sits on the start line at or right of the start X.
				if ((rec.Y > startPt.Y && rec.Y < endPoint.Y) || contaisStart || containsEnd || (rec.Y + lineHeight > startPt.Y && rec.Y <= startPt.Y && startPt.X <= rec.X))
				{
					if (startChar == -1)
					{
						startChar = index;
					}
				}
				index++;

				if (!(startChar >= 0))
					continue;
				// Once the selection has started, characters are taken until the first one past
				// the end point; ContainsPoint decides that.
				if (!ContainsPoint(position, startPt, endPoint, rec, (int)rec.Height))
					break;

				// Selected character boxes are merged per row, keyed by truncated Y: the first box
				// on a row is stored, and each later one adds its width, giving one highlight
				// rectangle per line.
				int akey = (int)rec.Y;
				RectangleF _rec = manager.Get(akey);
				if (_rec.Width == 0)
				{
					_rec = rec;
				}
				else
				{
					_rec.Width += rec.Width;
				}
				manager.Add(akey, _rec);
				selectChars++;
			}

			if (startChar != -1 && selectChars != 0)
				haveSelect = true;

			RectangleF[] rs = new RectangleF[manager.Count];
			int t = 0;
			foreach (RectangleF r in manager.GetAll())
			{
				rs[t] = r;
				t++;
			}

			SelectTextInfo info = new SelectTextInfo(haveSelect, startChar, selectChars, rs);
			return info;
		}

		private bool ContainsPoint(Point position, Point startPt, Point endPoint, RectangleF charRect, int lineHeight)
		{
			//@@@WinForm,GETPOINTS竟然不是从矩形(containerContent,包含头像和气泡)的左上角开始,而是(containerContent-留白)的左上角
			//因此回到顶部后,点击第一个char的左上角是getpoints的00;坑爹啊
			Point charPt = new Point((int)charRect.X, (int)charRect.Y);
			// A character whose line ends above the end point is inside. One whose top is below
			// the end point is outside. On the end line, it is inside only if it begins left of
			// the end X.
			if (charPt.Y + lineHeight < endPoint.Y)
				return true;
			if (charPt.Y > endPoint.Y)
				return false;
			return charPt.X < endPoint.X;
		}


		public Size ComputeStringRenderSize(string str, int fontSize)
		{
			return this.ComputeStringRenderSize(str, fontSize, Int32.MaxValue);
		}

        /// <summary>
        /// Measures with RenderSettings.TextFontName and computeGraphics; the width wraps the text,
        /// and the int overload passes Int32.MaxValue for no practical limit.
        /// </summary>
        public Size ComputeStringRenderSize(string str, int fontSize, int width)
        {
            Font font = this.GetFont(RenderSettings.TextFontName, fontSize);
            SizeF size = computeGraphics.MeasureString(str, font, width);
            return new Size((int)size.Width, (int)size.Height);
        }

        public Size ComputeTextEmotionRenderSize(string fontName,int fontSize, Size emotionSize, int maxTextWidth, string contentStr, Dictionary<uint, uint> emotions)
        {
            // Uses the same one-for-one placeholder substitution as ForMatTextEmotion, so the
            // measured size matches what RenderTextEmotion draws.
            StringBuilder sb = new StringBuilder(contentStr);
            if (emotions != null && emotions.Any())
            {
                var arr = emotions.Keys.ToList();
                foreach (var index in arr)
                {
                    int i = (int)index;
                    sb.Remove(i, 1);
                    sb.Insert(i, replaceWord);
                }
            }

            return this.ComputeStringRenderSize(sb.ToString(), fontSize, maxTextWidth);

        }

		public void DrawString(Color color, Point position, string str, int emSize, int maxWidth = 0)
		{
			DrawString(color, position, str, emSize, maxWidth, null);
		}

		public int PixelsToPoints(double points)
		{
			// Scales by 0.75 and rounds up, so 16 gives 12 and 15 gives 12 (11.25 rounded up).
			var newValue = points * 0.75d;
			var returnThis = (int)System.Math.Ceiling(newValue);
			return returnThis;
		}
 
    }

    /// <summary>
    /// Result of GetSelectInfo: whether anything is selected, the index of the first selected
    /// character and how many follow it in the placeholder string, plus one highlight rectangle per
    /// selected line.
    /// </summary>
    class SelectTextInfo
    {
        internal SelectTextInfo(bool haveSelect, int startIndex, int count, RectangleF[] rectangleFs)
        {
            this.HaveSelect = haveSelect;
            this.StartIndex = startIndex;
            this.Count = count;
            this.RectangleFs = rectangleFs;
        }

        #region --数据--
        internal bool HaveSelect { get; private set; }//是否选中了
        internal int StartIndex { get; private set; }
        internal int Count { get; private set; }

        internal RectangleF[] RectangleFs { get; private set; }//文字选中的范围
        #endregion
    }
}
