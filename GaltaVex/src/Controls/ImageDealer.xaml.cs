using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace GaltaVex.Controls
{
    /// <summary>
    /// 头像裁剪：按比例显示图片，其上一个可拖动的正方形选框；CutImage 按选框从原图裁出正方形，
    /// 由 OnCutImaging 送出（RoutedEventArgs.OriginalSource 为裁出的 BitmapSource）。
    /// </summary>
    public partial class ImageDealer : UserControl
    {
        public static readonly RoutedEvent CutImagingEvent = EventManager.RegisterRoutedEvent("CutImaging", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(ImageDealer));

        private BitmapImage bitSource;
        private double scale = 1;
        private Point? dragStart;
        private Point rectStart;

        public event RoutedEventHandler OnCutImaging;

        public ImageDealer()
        {
            this.InitializeComponent();
            this.SizeChanged += new SizeChangedEventHandler(this.ImageDealer_SizeChanged);
        }

        /// <summary>
        /// 要裁剪的图片。每次设置都重新按控件大小显示，选框回到中间。
        /// </summary>
        public BitmapImage BitSource
        {
            get { return this.bitSource; }
            set
            {
                this.bitSource = value;
                this.sourceImage.Source = value;
                this.LayoutImage();
            }
        }

        private void ImageDealer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.LayoutImage();
        }

        private void LayoutImage()
        {
            if (this.bitSource == null || this.bitSource.PixelWidth == 0 || this.bitSource.PixelHeight == 0 || this.ActualWidth == 0 || this.ActualHeight == 0)
            {
                this.cutRectangle.Visibility = Visibility.Collapsed;
                return;
            }

            // 按比例缩放到控件内，如 640×480 的图放进 320×320 得 320×240。
            this.scale = Math.Min(this.ActualWidth / this.bitSource.PixelWidth, this.ActualHeight / this.bitSource.PixelHeight);
            this.sourceImage.Width = this.bitSource.PixelWidth * this.scale;
            this.sourceImage.Height = this.bitSource.PixelHeight * this.scale;

            double side = Math.Min(this.sourceImage.Width, this.sourceImage.Height);
            this.cutRectangle.Width = side;
            this.cutRectangle.Height = side;
            this.MoveRectangle((this.sourceImage.Width - side) / 2, (this.sourceImage.Height - side) / 2);
            this.cutRectangle.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// 选框不出图片的范围。
        /// </summary>
        private void MoveRectangle(double left, double top)
        {
            left = Math.Max(0, Math.Min(left, this.sourceImage.Width - this.cutRectangle.Width));
            top = Math.Max(0, Math.Min(top, this.sourceImage.Height - this.cutRectangle.Height));
            Canvas.SetLeft(this.cutRectangle, left);
            Canvas.SetTop(this.cutRectangle, top);
        }

        private void DealerCanvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.cutRectangle.Visibility != Visibility.Visible)
            {
                return;
            }
            this.dragStart = e.GetPosition(this.dealerCanvas);
            this.rectStart = new Point(Canvas.GetLeft(this.cutRectangle), Canvas.GetTop(this.cutRectangle));
            this.dealerCanvas.CaptureMouse();
        }

        private void DealerCanvas_MouseMove(object sender, MouseEventArgs e)
        {
            if (this.dragStart == null)
            {
                return;
            }
            Point p = e.GetPosition(this.dealerCanvas);
            this.MoveRectangle(this.rectStart.X + p.X - this.dragStart.Value.X, this.rectStart.Y + p.Y - this.dragStart.Value.Y);
        }

        private void DealerCanvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.dragStart = null;
            this.dealerCanvas.ReleaseMouseCapture();
        }

        /// <summary>
        /// 按选框位置从原图裁出正方形（原图像素），送给 OnCutImaging。没有图片时什么也不做。
        /// </summary>
        public void CutImage()
        {
            if (this.bitSource == null || this.cutRectangle.Visibility != Visibility.Visible)
            {
                return;
            }

            int x = (int)(Canvas.GetLeft(this.cutRectangle) / this.scale);
            int y = (int)(Canvas.GetTop(this.cutRectangle) / this.scale);
            int side = (int)(this.cutRectangle.Width / this.scale);
            side = Math.Min(side, Math.Min(this.bitSource.PixelWidth - x, this.bitSource.PixelHeight - y));
            if (side <= 0)
            {
                return;
            }

            CroppedBitmap cut = new CroppedBitmap(this.bitSource, new Int32Rect(x, y, side, side));
            this.OnCutImaging?.Invoke(this, new RoutedEventArgs(CutImagingEvent, cut));
        }
    }
}
