/*
 * Resizes or moves the capture selection while the mouse drags, and keeps two forms of it:
 * `_selectImageBounds` holds raw edges that may be inverted, and `SelectImageRect` holds the
 * normalized rectangle used for drawing, grips and cursor clipping. `GetSelectImageRect` builds
 * the raw bounds from `_mouseDownPoint` to the current point. `ChangeSelctImageRect` then edits
 * those bounds according to `SizeGrip`, and both pass through `ImageBoundsToRect`.
 * `CalCulateSizeGripRect` derives grip hit boxes from `SelectImageRect`, so it must run after the
 * selection changes. Other helpers hide the editing widgets, confine the cursor, and swap button
 * images on hover.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using EvteMex;
using GaltaVex.Controls;
using Color = System.Drawing.Color;
using Point = System.Drawing.Point;
using Rectangle = System.Drawing.Rectangle;
using Size = System.Drawing.Size;
using Path = System.IO.Path;
using GaltaVex.ScreenCapturers;
using GaltaVex.ScreenCapturers.Internals;

namespace GaltaVex.ScreenCapturears
{
    /// <summary>
    /// ScreenDraw.xaml 的交互逻辑
    /// </summary>
    public partial class ScreenDraw : UserControl
    {
        /// <summary>
        /// Works on the raw bounds, so dragging an edge past the opposite one gives a negative size
        /// that `ImageBoundsToRect` later flips. For example, with X=10 and Right=50, dragging the
        /// Left grip to 70 gives width 50-70=-20.
        /// </summary>
        void ChangeSelctImageRect(Point point)
        {
            var bounds = _selectImageBounds;
            var x = bounds.X;
            var y = bounds.Y;
            int right = bounds.Right;
            int bottom = bounds.Bottom;

            bool moving = false;

            switch (SizeGrip)
            {
                case SizeGrip.Left:
                    x = point.X;
                    break;
                case SizeGrip.Right:
                    right = point.X;
                    break;

                case SizeGrip.Top:
                    y = point.Y;
                    break;
                case SizeGrip.Bottom:
                    bottom = point.Y;
                    break;

                case SizeGrip.TopLeft:
                    x = point.X;
                    y = point.Y;
                    break;

                case SizeGrip.TopRight:
                    right = point.X;
                    y = point.Y;
                    break;

                case SizeGrip.BottomLeft:
                    x = point.X;
                    bottom = point.Y;
                    break;

                case SizeGrip.BottomRight:
                    right = point.X;
                    bottom = point.Y;
                    break;

                case SizeGrip.All:
                    // Offsets by the change since the last event, not since the press, because
                    // `_mouseDownPoint` is reset below on every call. A press at (100,100)
                    // followed by a move to (105,98) shifts the bounds by (5,-2).
                    bounds.Offset(point.X - _mouseDownPoint.X, point.Y - _mouseDownPoint.Y);

                    moving = true;
                    break;
            }

            // Edge and corner grips rebuild the rectangle from its four edges. A move keeps the
            // offset bounds as they are.
            if (!moving)
            {
                bounds.X = x;
                bounds.Y = y;
                bounds.Width = right - x;
                bounds.Height = bottom - y;
            }

            // Without this reset, a move would add the whole distance since the press again on
            // every event, and the selection would run away.
            _mouseDownPoint = point;

            _selectImageBounds = bounds;

            SelectImageRect = ImageBoundsToRect(bounds);
        }

        /// <summary>
        /// Takes the smaller edge as left and top and uses absolute sizes of at least 1. For
        /// example, X=70 and Width=-20 (Right=50) become X=50 and Width=20, and a zero width
        /// becomes 1.
        /// </summary>
        Rectangle ImageBoundsToRect(Rectangle bounds)
        {
            var result = bounds;

            var x = Math.Min(result.X, result.Right);
            var y = Math.Min(result.Y, result.Bottom);

            result.X = x;
            result.Y = y;
            result.Width = Math.Max(1, Math.Abs(result.Width));
            result.Height = Math.Max(1, Math.Abs(result.Height));

            return result;
        }

        /// <summary>
        /// Dragging up-left from (100,100) to (40,60) stores width -60 and height -40 as raw bounds
        /// for later grip edits. It returns (40,60,60,40).
        /// </summary>
        Rectangle GetSelectImageRect(Point endPoint)
        {
            _selectImageBounds = Rectangle.FromLTRB(
               _mouseDownPoint.X,
               _mouseDownPoint.Y,
               endPoint.X,
               endPoint.Y
             );

            return ImageBoundsToRect(_selectImageBounds);
        }

        void HideTextBox()
        {
            textBox.Visibility = Visibility.Collapsed;
            // Clears the text so the box is empty when it is next shown.
            textBox.Text = string.Empty;
        }

        void HideDrawToolsControl()
        {
            drawToolsControl.Visibility = Visibility.Collapsed;

            // Hiding the toolbar also turns drawing off, so later mouse input is not treated as
            // drawing.
            _drawStyle = DrawStyle.None;

            HideColorSelector();
        }

        void HideColorSelector()
        {
            bool flag = colorSelector.Visibility == Visibility.Visible;

            if (!flag)
                return;

            colorSelector.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Each grip is a 5x5 square centred on a corner or edge midpoint, with an offset of 2 on
        /// each side of the point. For example, a selection at X=10 puts its left grips over pixels
        /// 8 to 12. The list is cleared first so each grip key is added once per call.
        /// </summary>
        void CalCulateSizeGripRect()
        {
            var bounds = SelectImageRect;
            int x = bounds.X;
            int y = bounds.Y;
            int middleX = x + bounds.Width / 2;
            int middleY = y + bounds.Height / 2;

            var list = SizeGripRectList;
            list.Clear();

            list.Add(SizeGrip.TopLeft, new Rectangle(x - 2, y - 2, 5, 5));
            list.Add(SizeGrip.TopRight, new Rectangle(bounds.Right - 2, y - 2, 5, 5));
            list.Add(SizeGrip.BottomLeft, new Rectangle(x - 2, bounds.Bottom - 2, 5, 5));
            list.Add(SizeGrip.BottomRight, new Rectangle(bounds.Right - 2, bounds.Bottom - 2, 5, 5));

            list.Add(SizeGrip.Top, new Rectangle(middleX - 2, y - 2, 5, 5));
            list.Add(SizeGrip.Bottom, new Rectangle(middleX - 2, bounds.Bottom - 2, 5, 5));
            list.Add(SizeGrip.Left, new Rectangle(x - 2, middleY - 2, 5, 5));
            list.Add(SizeGrip.Right, new Rectangle(bounds.Right - 2, middleY - 2, 5, 5));
        }

        /// <summary>
        /// With `reset` false, the cursor is confined to the current selection. With `reset` true,
        /// it is confined to the whole control's actual size.
        /// </summary>
        void ClipCursor(bool reset)
        {
            Rectangle bounds;

            if (!reset)
                bounds = SelectImageRect;
            else
                bounds = new Rectangle(0, 0, (int)this.ActualWidth, (int)this.ActualHeight);

            // Divides each coordinate by `scaleX` and `scaleY` before building the native `RECT`.
            // For example, X=200 with `scaleX`=2 becomes 100.
            bounds = new Rectangle((int)(bounds.X / scaleX), (int)(bounds.Y / scaleY), (int)(bounds.Width / scaleX), (int)(bounds.Height / scaleY));

            var rect = new NativeMethods.RECT(bounds);

            NativeMethods.ClipCursor(ref rect);
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Returns early when the button's Tag equals `moveIndex` or `downIndex`, so the same image
        /// is not reloaded on every mouse move. Each known Tag loads its own image and records the
        /// Tag in `moveIndex`.
        /// </summary>
        private void RectBtn_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            ButtonEx btn = (ButtonEx)sender;
            string index = btn.Tag.ToString();
            if (index == moveIndex || index == downIndex)
                return;

            switch (index)
            {
                case "Left":
                    btn.Source = new BitmapImage(new Uri(Path.Combine(CommonHelper.ScreenImage, "Image/cutleft.png")));
                    moveIndex = "Left";
                    break;
                case "Right":
                    btn.Source = new BitmapImage(new Uri(Path.Combine(CommonHelper.ScreenImage, "Image/cutright.png")));
                    moveIndex = "Right";
                    break;
                case "Top":
                    btn.Source = new BitmapImage(new Uri(Path.Combine(CommonHelper.ScreenImage, "Image/cuttop.png")));
                    moveIndex = "Top";
                    break;
                case "Bottom":
                    btn.Source = new BitmapImage(new Uri(Path.Combine(CommonHelper.ScreenImage, "Image/cutdown.png")));
                    moveIndex = "Bottom";
                    break;
                case "TopLeft":
                    btn.Source = new BitmapImage(new Uri(Path.Combine(CommonHelper.ScreenImage, "Image/cutlefttop.png")));
                    moveIndex = "TopLeft";
                    break;
                case "TopRight":
                    btn.Source = new BitmapImage(new Uri(Path.Combine(CommonHelper.ScreenImage, "Image/cutrighttop.png")));
                    moveIndex = "TopRight";
                    break;
                case "BottomLeft":
                    btn.Source = new BitmapImage(new Uri(Path.Combine(CommonHelper.ScreenImage, "Image/cutbottomleft.png")));
                    moveIndex = "BottomLeft";
                    break;
                case "BottomRight":
                    btn.Source = new BitmapImage(new Uri(Path.Combine(CommonHelper.ScreenImage, "Image/cutbottomright.png")));
                    moveIndex = "BottomRight";
                    break;
                default:
                    // Any Tag not matched above loads the plain image and sets `moveIndex` to
                    // "Radarea".
                    btn.Source = new BitmapImage(new Uri(Path.Combine(CommonHelper.ScreenImage, "Image/cut.png")));
                    moveIndex = "Radarea";
                    break;
            }
        }
    }
}
