using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using EvteMex;
using GaltaVex.Controls;
using GaltaVex.Views;
using Point = System.Drawing.Point;
using Rectangle = System.Drawing.Rectangle;

namespace GaltaVex.ScreenCapturears
{
    /// <summary>
    /// ScreenDraw.xaml 的交互逻辑：选区、拖动点、绘制和撤销
    /// </summary>
    public partial class ScreenDraw : UserControl
    {
        #region 字段
        /// <summary>
        /// 所在的截屏窗口
        /// </summary>
        internal ScreenCapturerWindow screen;

        /// <summary>
        /// 选区（已规范为正的宽高）
        /// </summary>
        private Rectangle SelectImageRect;

        /// <summary>
        /// 选区的原始边界，拖动时宽高可为负
        /// </summary>
        private Rectangle _selectImageBounds;

        private Point _mouseDownPoint;
        private Point _mouseMovePoint;
        private bool _mouseDown = false;
        private bool _selected = false;

        private DrawStyle _drawStyle = DrawStyle.None;
        private SizeGrip _sizeGrip = SizeGrip.None;

        private string downIndex = string.Empty;
        private string moveIndex = string.Empty;
        private ButtonEx selBtn;
        private ButtonEx selBrushBtn;
        private string moveBrushIndex = string.Empty;
        private string downBrushIndex = string.Empty;

        private int defaultDPI = 96;
        private double scaleX = 1;
        private double scaleY = 1;
        private DrawToolsDockStyle drawToolsDockStyle = DrawToolsDockStyle.Bottom;
        private double fontSize = 12;
        private Rect ellipseRect;
        private List<Point> LinePointList = new List<Point>();
        private Dictionary<SizeGrip, Rectangle> SizeGripRectList = new Dictionary<SizeGrip, Rectangle>();

        /// <summary>
        /// 箭头两翼与箭杆的夹角（弧度）
        /// </summary>
        private const double ArrowAngle = Math.PI / 6;

        /// <summary>
        /// 箭头两翼的长度
        /// </summary>
        private const double ArrowLengh = 15;

        private static readonly SolidColorBrush maskBrush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(120, 0, 0, 0));
        private static readonly Pen selectPen = new Pen(new SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 174, 255)), 1);
        #endregion

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ScreenDraw()
        {
            this.InitializeComponent();
            // 操作列表是静态的，每次截屏重新开始
            OperateManager.Clear();
            this.selBrushBtn = this.redBrushBtn;
            // 把 WPF 单位换成屏幕像素时除以此比例，例如 144 DPI 时为 96/144
            this.scaleX = (double)this.defaultDPI / PrimaryScreen.GetDpiX();
            this.scaleY = (double)this.defaultDPI / PrimaryScreen.GetDpiY();
            this.Cursor = Cursors.Cross;
            // 关闭时取消对鼠标的限制
            this.Unloaded += delegate { NativeMethods.ClipCursor(IntPtr.Zero); };
        }

        #region 属性
        private DrawStyle DrawStyle
        {
            get { return this._drawStyle; }
        }

        private SizeGrip SizeGrip
        {
            get { return this._sizeGrip; }
            set { this._sizeGrip = value; }
        }

        /// <summary>
        /// 当前画笔颜色，取自选中的颜色按钮
        /// </summary>
        private System.Windows.Media.Color selBrush
        {
            get
            {
                SolidColorBrush brush = this.selBrushBtn == null ? null : this.selBrushBtn.Background as SolidColorBrush;
                return brush == null ? Colors.Red : brush.Color;
            }
        }
        #endregion

        #region 绘制
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            Rect all = new Rect(0, 0, this.ActualWidth, this.ActualHeight);
            bool hasRect = this._selected || this._mouseDown;
            if (!hasRect)
            {
                drawingContext.DrawRectangle(maskBrush, null, all);
                return;
            }

            // 选区外加遮罩，选区内露出桌面图像
            Rect selectRect = CommonHelper.ConvertRectForW(this.SelectImageRect);
            Geometry mask = new CombinedGeometry(GeometryCombineMode.Exclude, new RectangleGeometry(all), new RectangleGeometry(selectRect));
            drawingContext.DrawGeometry(maskBrush, null, mask);
            drawingContext.DrawRectangle(null, selectPen, selectRect);

            if (this._selected)
            {
                foreach (Rectangle grip in this.SizeGripRectList.Values)
                {
                    drawingContext.DrawRectangle(selectPen.Brush, null, CommonHelper.ConvertRectForW(grip));
                }
                this.DrawOperate(drawingContext);
                if (this._mouseDown && this.DrawStyle != DrawStyle.None)
                {
                    this.DrawTools(drawingContext, this._mouseMovePoint);
                }
            }
            this.DrawImageSizeInfo(drawingContext, this.SelectImageRect);
        }

        /// <summary>
        /// 测量文字在给定字体下的大小
        /// </summary>
        private System.Drawing.Size MeasureString(string text, System.Drawing.Font font)
        {
            return System.Windows.Forms.TextRenderer.MeasureText(text, font);
        }
        #endregion

        #region 鼠标
        private static Point ToPoint(System.Windows.Point point)
        {
            return new Point((int)point.X, (int)point.Y);
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // 工具栏和颜色栏空白处的点击不算
            if (this.drawToolsControl.IsMouseOver || this.colorSelector.IsMouseOver)
            {
                return;
            }
            Point point = ToPoint(e.GetPosition(this));
            this._mouseMovePoint = point;

            if (!this._selected)
            {
                // 开始框选
                this._mouseDownPoint = point;
                this.SelectImageRect = this.GetSelectImageRect(point);
            }
            else if (this.DrawStyle != DrawStyle.None)
            {
                if (!this.SelectImageRect.Contains(point))
                {
                    return;
                }
                if (this.DrawStyle == DrawStyle.Text)
                {
                    this.PutText(point);
                    return;
                }
                this._mouseDownPoint = point;
                this.LinePointList.Clear();
                this.LinePointList.Add(point);
                this.ClipCursor(false);
            }
            else if (this.SizeGrip != SizeGrip.None)
            {
                // 拖动点或整体移动选区，工具栏先隐藏
                this._mouseDownPoint = point;
                this.HideDrawToolsControl();
            }
            else
            {
                return;
            }

            this._mouseDown = true;
            this.CaptureMouse();
            this.InvalidateVisual();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            Point point = ToPoint(e.GetPosition(this));
            if (!this._mouseDown)
            {
                if (this._selected && this.DrawStyle == DrawStyle.None && !this.drawToolsControl.IsMouseOver && !this.colorSelector.IsMouseOver)
                {
                    this.SizeGrip = this.GetSizeGrip(point);
                    this.Cursor = GetCursor(this.SizeGrip);
                }
                else if (this._selected && this.DrawStyle != DrawStyle.None)
                {
                    this.Cursor = Cursors.Cross;
                }
                return;
            }

            this._mouseMovePoint = point;
            if (!this._selected)
            {
                this.SelectImageRect = this.GetSelectImageRect(point);
            }
            else if (this.DrawStyle != DrawStyle.None)
            {
                if (this.DrawStyle == DrawStyle.Line)
                {
                    this.LinePointList.Add(point);
                }
            }
            else
            {
                this.ChangeSelctImageRect(point);
                this.CalCulateSizeGripRect();
            }
            this.InvalidateVisual();
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (!this._mouseDown)
            {
                return;
            }
            this._mouseDown = false;
            this.ReleaseMouseCapture();
            Point point = ToPoint(e.GetPosition(this));

            if (!this._selected)
            {
                // 只点了一下，没有拖出选区
                if (this.SelectImageRect.Width <= 1 && this.SelectImageRect.Height <= 1)
                {
                    this.InvalidateVisual();
                    return;
                }
                this._selected = true;
                this.Cursor = Cursors.Arrow;
                this.CalCulateSizeGripRect();
                this.ShowDrawToolsControl();
            }
            else if (this.DrawStyle != DrawStyle.None)
            {
                this.ClipCursor(true);
                this.AddOperate(point);
            }
            else
            {
                this.ShowDrawToolsControl();
            }
            this.InvalidateVisual();
        }

        private SizeGrip GetSizeGrip(Point point)
        {
            foreach (KeyValuePair<SizeGrip, Rectangle> pair in this.SizeGripRectList)
            {
                // 拖动点只有 5x5，放宽 2 个像素便于点中
                Rectangle rect = pair.Value;
                rect.Inflate(2, 2);
                if (rect.Contains(point))
                {
                    return pair.Key;
                }
            }
            return this.SelectImageRect.Contains(point) ? SizeGrip.All : SizeGrip.None;
        }

        private static Cursor GetCursor(SizeGrip sizeGrip)
        {
            switch (sizeGrip)
            {
                case SizeGrip.Left:
                case SizeGrip.Right:
                    return Cursors.SizeWE;
                case SizeGrip.Top:
                case SizeGrip.Bottom:
                    return Cursors.SizeNS;
                case SizeGrip.TopLeft:
                case SizeGrip.BottomRight:
                    return Cursors.SizeNWSE;
                case SizeGrip.TopRight:
                case SizeGrip.BottomLeft:
                    return Cursors.SizeNESW;
                case SizeGrip.All:
                    return Cursors.SizeAll;
                default:
                    return Cursors.Arrow;
            }
        }
        #endregion

        #region 操作
        /// <summary>
        /// 鼠标松开时把当前图形记入操作列表
        /// </summary>
        private void AddOperate(Point point)
        {
            System.Drawing.Color color = CommonHelper.ConvertDBrushForW(this.selBrush);
            switch (this.DrawStyle)
            {
                case DrawStyle.Rectangle:
                    Rect rect = HADrawing.GetRectangle(this._mouseDownPoint.X, this._mouseDownPoint.Y, point.X, point.Y);
                    OperateManager.AddOperate(OperateType.DrawRectangle, color, new Rectangle((int)rect.X, (int)rect.Y, (int)rect.Width, (int)rect.Height));
                    break;
                case DrawStyle.Ellipse:
                    this.ellipseRect = HADrawing.GetRectangle(this._mouseDownPoint.X, this._mouseDownPoint.Y, point.X, point.Y);
                    OperateManager.AddOperate(OperateType.DrawEllipse, color, this.ellipseRect);
                    break;
                case DrawStyle.Arrow:
                    OperateManager.AddOperate(OperateType.DrawArrow, color, new Point[] { this._mouseDownPoint, point });
                    break;
                case DrawStyle.Line:
                    this.LinePointList.Add(point);
                    OperateManager.AddOperate(OperateType.DrawLine, color, this.LinePointList.ToArray());
                    this.LinePointList.Clear();
                    break;
            }
        }

        /// <summary>
        /// 文字工具：已有文字时先记入操作列表，再在点击处打开输入框
        /// </summary>
        private void PutText(Point point)
        {
            if (this.textBox.Visibility == Visibility.Visible)
            {
                if (!string.IsNullOrEmpty(this.textBox.Text))
                {
                    Rectangle coorRec = new Rectangle((int)this.textBox.Margin.Left, (int)this.textBox.Margin.Top, (int)this.textBox.ActualWidth, (int)this.textBox.ActualHeight);
                    OperateManager.AddOperate(OperateType.DrawText, CommonHelper.ConvertDBrushForW(this.selBrush), new DrawTextData(this.textBox.Text, coorRec));
                }
                this.HideTextBox();
                this.InvalidateVisual();
                return;
            }

            this.textBox.Margin = new Thickness(point.X, point.Y, 0, 0);
            this.textBox.MaxWidth = Math.Max(this.textBox.MinWidth, this.SelectImageRect.Right - point.X);
            this.textBox.FontSize = this.fontSize;
            this.textBox.Foreground = new SolidColorBrush(this.selBrush);
            this.textBox.Visibility = Visibility.Visible;
            this.textBox.Focus();
        }

        /// <summary>
        /// 撤销最后一次绘制操作
        /// </summary>
        private void DrawToolsControlButtonRedoClick()
        {
            this.HideTextBox();
            OperateManager.RedoOperate();
            this.InvalidateVisual();
        }

        /// <summary>
        /// 把工具栏放到选区下方，放不下时放到上方，都放不下时放在选区内的底部
        /// </summary>
        private void ShowDrawToolsControl()
        {
            this.drawToolsControl.Visibility = Visibility.Visible;
            this.drawToolsControl.UpdateLayout();
            double width = this.drawToolsControl.ActualWidth;
            double height = this.drawToolsControl.ActualHeight;
            Rectangle rect = this.SelectImageRect;

            double x = Math.Max(0, rect.Right - width);
            double y = rect.Bottom + 4;
            this.drawToolsDockStyle = DrawToolsDockStyle.Bottom;
            if (y + height > this.ActualHeight)
            {
                y = rect.Y - height - 4;
                this.drawToolsDockStyle = DrawToolsDockStyle.Top;
                if (y < 0)
                {
                    y = rect.Bottom - height - 4;
                    this.drawToolsDockStyle = DrawToolsDockStyle.BottomUp;
                }
            }
            this.drawToolsControl.Margin = new Thickness(x, y, 0, 0);
            this.UpdateLayout();
        }
        #endregion
    }
}
