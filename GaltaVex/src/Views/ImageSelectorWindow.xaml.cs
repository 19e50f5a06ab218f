/*
 * Shows a picture and asks the user to accept or cancel it, returning the choice through
 * DialogResult. The constructor takes the picture from a file path when one is given, decoding it
 * at a reduced size, and otherwise from the supplied Bitmap. A picture under 300 in both
 * dimensions keeps its own size in the image control. Dragging the grid moves the window, and
 * closing clears the image control field before forcing a collection.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace GaltaVex.Views
{
    /// <summary>
    /// ImageSelectorWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ImageSelectorWindow : Window
    {
        public ImageSelectorWindow(System.Drawing.Bitmap bitmap, string imgPath = "")
        {
            InitializeComponent();
            if (!string.IsNullOrEmpty(imgPath))
            {
                // The file is opened only to read its dimensions and is disposed before the
                // BitmapImage loads the same path.
                System.Drawing.Image gsImg = System.Drawing.Image.FromFile(imgPath);
                int w = gsImg.Width;
                int h = gsImg.Height;
                gsImg.Dispose();

                if (w > 288 || h > 288)
                {
                    //缩小绝对尺寸比例
                    int unit = w > h ? w / 288 : h / 288;
                    w = w / unit;
                    h = h / unit;
                }

                BitmapImage bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.UriSource = new Uri(imgPath);
                bitmapImage.DecodePixelWidth = w;
                bitmapImage.DecodePixelHeight = h;
                bitmapImage.EndInit();
                // Freezing makes the bitmap read-only so it can be shared across threads.
                bitmapImage.Freeze();

                image.Source = bitmapImage;
                if (bitmapImage.Width < 300 && bitmapImage.Height < 300)
                {
                    image.Width = bitmapImage.Width;
                    image.Height = bitmapImage.Height;
                }
            }
            else
            {
                image.Source = bitmap.GetImageSource();
                if (bitmap.Width < 300 && bitmap.Height < 300)
                {
                    image.Width = bitmap.Width;
                    image.Height = bitmap.Height;
                }
            }
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
            image = null;
            GC.Collect();
        }

        private void Initialize()
        {
            Rect rect = SystemParameters.WorkArea;
            // Centers the window in the desktop work area using its current Width and Height.
            this.Left = (rect.Right - this.Width) / 2;
            this.Top = (rect.Bottom - this.Height) / 2;
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }


        /// <summary>
        /// Pressing this button cancels the dialog the same way as the cancel button.
        /// </summary>
        private void Button_PreviewMouseDown_1(object sender, MouseButtonEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}
