/*
 * Paints the annotation overlay of a screen-capture control onto a WPF DrawingContext. DrawTools
 * previews the shape being dragged from the mouse-down point to the cursor. DrawOperate replays
 * every stored operation from OperateManager.OperateList, and DrawImageSizeInfo labels the
 * selection with its width and height. The drawing methods read shared fields such as
 * _mouseDownPoint, LinePointList, DrawStyle, selBrush, ArrowAngle and ArrowLengh, so these must be
 * set before they run. ImageSourceToBitmap converts a WPF image into a System.Drawing bitmap.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using GaltaVex.ScreenCapturers.Internals;
using GaltaVex.Views;
using EvteMex;
using System.Runtime.CompilerServices;

namespace GaltaVex.ScreenCapturears
{
    /// <summary>
    /// ScreenDraw.xaml 的交互逻辑
    /// </summary>
    public partial class ScreenDraw : UserControl
    {
        #region 绘制工具
        /// <summary>
        /// 绘制工具
        /// </summary>
        /// <param name="g"></param>
        /// <param name="point"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DrawTools(DrawingContext g, System.Drawing.Point point)
        {
            // The preview is drawn only while the cursor is inside the selected capture area;
            // outside it the method returns without drawing.
            System.Drawing.Rectangle selectRect = SelectImageRect;
            var isMouseOutOfRect = !selectRect.Contains(point);
            if (isMouseOutOfRect)
                return;
            // The selected brush becomes a System.Drawing.Color once, and each case below converts
            // it back into a WPF pen or brush through CommonHelper.
            System.Drawing.Color SelectBrush = CommonHelper.ConvertDBrushForW(selBrush);
            var drawSytle = DrawStyle;
            Pen pen;
            switch (drawSytle)
            {
                case DrawStyle.Line:
                    // Freehand lines need at least two recorded points. The loop joins each point
                    // to the next, so n points give n-1 segments.
                    if (LinePointList.Count < 2)
                        return;
                    var focus0 = LinePointList[0];
                    var focus1 = LinePointList[1];
                    pen = CommonHelper.ConvertPenForW(SelectBrush, 1);
                    g.DrawLine(pen, CommonHelper.ConvertPointForW(focus0), CommonHelper.ConvertPointForW(focus1));
                    var poitnsForRec = LinePointList.ToArray();
                    for (int i = 0; i < poitnsForRec.Length; i++)
                    {
                        if (i + 1 == poitnsForRec.Length)
                            break;
                        g.DrawLine(pen, CommonHelper.ConvertPointForW(poitnsForRec[i]), CommonHelper.ConvertPointForW(poitnsForRec[i + 1]));
                    }
                    break;
                case DrawStyle.Rectangle:
                    // The rectangle preview is built from two corners: the mouse-down point and
                    // the current cursor position.
                    g.DrawRectangle(null, CommonHelper.ConvertPenForW(SelectBrush, 1)
                        , HADrawing.GetRectangle(_mouseDownPoint.X
                        , _mouseDownPoint.Y, point.X
                        , point.Y));
                    break;
                case DrawStyle.Arrow:
                    // Arrows use a 2-unit pen and are filled as well as stroked, so the head
                    // appears solid.
                    pen = CommonHelper.ConvertPenForW(SelectBrush, 2);
                    pen.StartLineCap = PenLineCap.Triangle;

                    var startPoint = new System.Windows.Point((double)_mouseDownPoint.X, (double)_mouseDownPoint.Y);
                    var targetPoint = new System.Windows.Point((double)point.X, (double)point.Y);

                    // Atan returns an angle only in (-π/2, π/2), so it cannot tell a rightward
                    // drag from a leftward one. The modifier below restores the direction so both
                    // wings point back toward the start. For a vertical drag the X difference is
                    // zero, the double division gives infinity, and Atan yields ±π/2.
                    double rotation = Math.Atan((targetPoint.Y - startPoint.Y) / (targetPoint.X - startPoint.X));
                    double rotation1 = rotation + ArrowAngle;
                    double rotation2 = rotation - ArrowAngle;
                    int modifier;
                    if (targetPoint.X > startPoint.X)
                    {
                        modifier = -1;
                    }
                    else
                    {
                        modifier = 1;
                    }
                    // Each wing sits ArrowLengh from the tip at ±ArrowAngle. Example: start (0,0),
                    // tip (10,0) gives rotation 0 and modifier -1. The wings then land at
                    // (10-L·cosA, -L·sinA) and (10-L·cosA, +L·sinA), behind the tip on either
                    // side.
                    double x = targetPoint.X + modifier * ArrowLengh * Math.Cos(rotation1);
                    double Y = targetPoint.Y + modifier * ArrowLengh * Math.Sin(rotation1);
                    var arrowRigthTopPoint = new System.Windows.Point(x, Y);

                    double X = targetPoint.X + modifier * ArrowLengh * Math.Cos(rotation2);
                    double y = targetPoint.Y + modifier * ArrowLengh * Math.Sin(rotation2);
                    var arrowRightBottomPoint = new System.Windows.Point(X, y);

                    var pathRight = new PathGeometry();
                    var pathFigure = new PathFigure();
                    pathFigure.IsClosed = true;
                    // The figure runs start, tip, tip, wing, wing, tip and closes back to the
                    // start, giving the shaft and the triangular head as one geometry.
                    pathFigure.StartPoint = startPoint;
                    var middle = new System.Windows.Point((double)point.X, (double)point.Y);
                    var poitns = new System.Windows.Point[] { middle, targetPoint, arrowRigthTopPoint, arrowRightBottomPoint, targetPoint };
                    var rightLineSement = new PolyLineSegment(poitns, true);
                    pathFigure.Segments.Add(rightLineSement);
                    pathRight.Figures.Add(pathFigure);
                    // Freezing makes the geometry read-only, which lets WPF skip change tracking
                    // for it.
                    pathRight.Freeze();

                    g.DrawGeometry(CommonHelper.ConvertBrushForW(SelectBrush), pen, pathRight);
                    break;
                case DrawStyle.Ellipse:
                    // The ellipse's bounding box is also kept in the ellipseRect field. Its centre
                    // is X+W/2, Y+H/2 and its radii are W/2 and H/2. Example: box (10,20,40,30)
                    // gives centre (30,35) with radii 20 and 15.
                    ellipseRect = HADrawing.GetRectangle(_mouseDownPoint.X, _mouseDownPoint.Y, point.X, point.Y);
                    g.DrawEllipse(null, CommonHelper.ConvertPenForW(SelectBrush, 1), new System.Windows.Point(ellipseRect.X + ellipseRect.Width / 2, ellipseRect.Y + ellipseRect.Height / 2), ellipseRect.Width / 2, ellipseRect.Height / 2);
                    break;
                case DrawStyle.Text:
                    pen = CommonHelper.ConvertPenForW(SelectBrush, 1);
                    pen.DashStyle = DashStyles.Dash;
                    pen.DashCap = PenLineCap.Round;
                    break;
                default:
                    break;
            }

        }
        #endregion

        /// <summary>
        /// 绘制图片的X,Y,W,H
        /// </summary>
        /// <param name="g"></param>
        /// <param name="rect"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DrawImageSizeInfo(DrawingContext g, System.Drawing.Rectangle rect)
        {
            // The {0,3} format right-aligns each number in at least three characters, so small
            // sizes keep the label width steady.
            string size = string.Format("宽:{0,3} - 高:{1,3}", rect.Width, rect.Height);
            System.Drawing.Size szSizeText = MeasureString(size, new System.Drawing.Font(CommonHelper.DefaultFont, 12f));
            System.Drawing.Size screenSize = screen.rectangle.Size;
            // Each call also sets the control's minimum size to the size of screen.rectangle.
            MinWidth = screenSize.Width;
            MinHeight = screenSize.Height;
            System.Drawing.Rectangle clientRect = new System.Drawing.Rectangle(0, 0, (int)ActualWidth, (int)ActualHeight);
            int x, y;
            // If the label would pass the right edge minus 3, it is pinned there instead. Example:
            // client width 800, label width 120, rect.X 700: 820 > 797, so x becomes 677.
            bool isOutOfRight = rect.X + szSizeText.Width > clientRect.Right - 3;
            if (isOutOfRight)
            {
                x = clientRect.Right - szSizeText.Width - 3;
            }
            else
            {
                x = rect.X + 2;
            }
            // If there is no room above the selection, the label goes just inside its top edge.
            // Example: rect.Y 10, label height 16: 10-16 = -6 < 3, so y becomes 12. Otherwise it
            // sits 2 units above the selection.
            bool isOutOfTop = rect.Y - szSizeText.Height < clientRect.Y + 3;
            if (isOutOfTop)
            {
                y = rect.Y + 2;
            }
            else
            {
                y = rect.Y - szSizeText.Height - 2;
            }
            // A new Pen has no brush, so the background box is filled but not outlined.
            Pen pen = new Pen();
            System.Drawing.Rectangle TRect = new System.Drawing.Rectangle(x, y, szSizeText.Width, szSizeText.Height);
            // Alpha 100 of 255 makes the white background translucent behind the white text.
            g.DrawRectangle(new SolidColorBrush(System.Windows.Media.Color.FromArgb(100, 255, 255, 255)), pen, new Rect(TRect.X, TRect.Y, TRect.Width, TRect.Height));
            FormattedText formattedText = new FormattedText(size, System.Globalization.CultureInfo.InstalledUICulture, FlowDirection.LeftToRight, new Typeface(CommonHelper.DefaultFont.Name), 12, new SolidColorBrush(System.Windows.Media.Colors.White));
            g.DrawText(formattedText, new System.Windows.Point(TRect.X, TRect.Y));
        }

        /// <summary>
        /// 图像源转Bitmap
        /// </summary>
        /// <param name="imageSource"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static System.Drawing.Bitmap ImageSourceToBitmap(ImageSource imageSource)
        {
            // The cast throws if the image source is not a BitmapSource.
            BitmapSource bitmapSource = (BitmapSource)imageSource;
            System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(bitmapSource.PixelWidth, bitmapSource.PixelHeight, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
            System.Drawing.Imaging.BitmapData bitmapData = bitmap.LockBits(new System.Drawing.Rectangle(System.Drawing.Point.Empty, bitmap.Size), System.Drawing.Imaging.ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
            // Int32Rect.Empty copies the whole source into the locked buffer, and Height × Stride
            // covers all of it. The bytes are copied without conversion, so colours come out right
            // only if the source layout matches 32-bit premultiplied ARGB.
            bitmapSource.CopyPixels(Int32Rect.Empty, bitmapData.Scan0, bitmapData.Height * bitmapData.Stride, bitmapData.Stride);
            // The bits must be unlocked before the bitmap is used. The caller owns the returned
            // bitmap and must dispose it.
            bitmap.UnlockBits(bitmapData);
            return bitmap;
        }

        /// <summary>
        /// 绘制操作
        /// </summary>
        /// <param name="g"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DrawOperate(System.Windows.Media.DrawingContext g)
        {
            // Operations are painted in list order, so later ones cover earlier ones.
            foreach (OperateObject item in OperateManager.OperateList)
            {
                OperateType operateType = item.Type;
                switch (operateType)
                {
                    case OperateType.DrawRectangle:
                        Pen brash2 = CommonHelper.ConvertPenForW(item.SelectedBrush, 1);
                        // Each case casts OperateContent to the type it expects. Rectangles are
                        // stored as System.Drawing.Rectangle, ellipses as WPF Rect. A mismatched
                        // type throws InvalidCastException.
                        g.DrawRectangle(null, brash2, CommonHelper.ConvertRectForW((System.Drawing.Rectangle)item.OperateContent));
                        break;
                    case OperateType.DrawEllipse:
                        Pen brash1 = CommonHelper.ConvertPenForW(item.SelectedBrush, 1);
                        Rect rect = (Rect)item.OperateContent;
                        g.DrawEllipse(null, brash1, new System.Windows.Point(rect.X + rect.Width / 2, rect.Y + rect.Height / 2), rect.Width / 2, rect.Height / 2);
                        break;
                    case OperateType.DrawArrow:
                        // Element 0 is the arrow's start and element 1 its tip. The arrowhead
                        // geometry follows the same direction-fixing Atan calculation as the live
                        // preview in DrawTools.
                        System.Drawing.Point[] points = item.OperateContent as System.Drawing.Point[];
                        Pen pen = CommonHelper.ConvertPenForW(item.SelectedBrush, 2);
                        pen.StartLineCap = PenLineCap.Triangle;
                        System.Windows.Point firstPoint = new System.Windows.Point((double)points[0].X, (double)points[0].Y);
                        System.Windows.Point secondPoint = new System.Windows.Point((double)points[1].X, (double)points[1].Y);
                        double angle = Math.Atan((secondPoint.Y - firstPoint.Y) / (secondPoint.X - firstPoint.X));
                        double angle1 = angle + ArrowAngle;
                        double angle2 = angle - ArrowAngle;
                        int modifier0;
                        if (secondPoint.X > firstPoint.X)
                        {
                            modifier0 = -1;
                        }
                        else
                        {
                            modifier0 = 1;
                        }
                        double x = secondPoint.X + modifier0 * ArrowLengh * Math.Cos(angle1);
                        double y = secondPoint.Y + modifier0 * ArrowLengh * Math.Sin(angle1);
                        double _x = secondPoint.X + modifier0 * ArrowLengh * Math.Cos(angle2);
                        double _y = secondPoint.Y + modifier0 * ArrowLengh * Math.Sin(angle2);
                        System.Windows.Point X = new System.Windows.Point(x, y);
                        System.Windows.Point bRightP = new System.Windows.Point(_x, _y);
                        PathGeometry pathRight = new PathGeometry();
                        PathFigure pathFigure = new PathFigure();
                        pathFigure.IsClosed = true;
                        pathFigure.StartPoint = firstPoint;
                        System.Windows.Point[] poitns = new System.Windows.Point[] { new System.Windows.Point((double)points[1].X, (double)points[1].Y), secondPoint, X, bRightP, secondPoint };
                        PolyLineSegment rightLineSement = new PolyLineSegment(poitns, true);
                        pathFigure.Segments.Add(rightLineSement);
                        pathRight.Figures.Add(pathFigure);
                        pathRight.Freeze();
                        g.DrawGeometry(CommonHelper.ConvertBrushForW(item.SelectedBrush), pen, pathRight);
                        break;
                    case OperateType.DrawLine:
                        Pen pen2 = CommonHelper.ConvertPenForW(item.SelectedBrush, 1);
                        System.Drawing.Point[] pt = item.OperateContent as System.Drawing.Point[];
                        // Stored lines join consecutive points; an array with fewer than two
                        // points draws nothing.
                        for (int l = 0; l < pt.Length; l++)
                        {
                            if (l + 1 == pt.Length)
                                break;
                            g.DrawLine(pen2, CommonHelper.ConvertPointForW(pt[l]), CommonHelper.ConvertPointForW(pt[l + 1]));
                        }
                        break;
                    case OperateType.DrawText:
                        DrawTextData txtlocation = item.OperateContent as DrawTextData;
                        if (string.IsNullOrEmpty(txtlocation.Text))
                        {
                            Pen pen1 = CommonHelper.ConvertPenForW(item.SelectedBrush, 1);
                            pen1.DashStyle = DashStyles.Dash;
                            pen1.DashCap = PenLineCap.Round;
                            break;
                        }
                        System.Windows.Point textPoint = CommonHelper.ConvertPointForW(txtlocation.CoorRec);
                        // Stored text uses the fontSize field rather than the fixed 12 used by the
                        // size label.
                        FormattedText ft = new FormattedText(txtlocation.Text, System.Globalization.CultureInfo.InstalledUICulture, FlowDirection.LeftToRight, new Typeface(CommonHelper.DefaultFont.Name), fontSize, CommonHelper.ConvertBrushForW(item.SelectedBrush));
                        // The text wraps at the width of its stored rectangle. TextTrimming.None
                        // keeps lines uncut rather than ending them with an ellipsis.
                        ft.MaxTextWidth = txtlocation.CoorRec.Width;
                        ft.Trimming = System.Windows.TextTrimming.None;
                        g.DrawText(ft, textPoint);
                        break;
                }
            }
        }
    }
}
