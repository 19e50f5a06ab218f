/*
 * Lets the user pick an image file, crops a centred square from it, scales that square down to at
 * most 120 pixels a side and previews it. Button_Click builds the crop into headBmp and keeps a
 * WPF copy in CurBitMap. btn_ok_Click converts CurBitMap back to a GDI image for CurrentImage and
 * closes with DialogResult true. The constructor switches the caption texts when the window is
 * used for a group head.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows;
using System.Windows.Input;
using EvteMex;
using ESBasic.Helpers;
using System.Windows.Media.Imaging;

namespace GaltaVex.Views
{
    /// <summary>
    /// 选择头像图片的窗口
    /// </summary>
    public partial class HeadImageWindow : Window
    {
        public HeadImageWindow(bool isGroupHead)
        {
            InitializeComponent();
            // The attached handler has an empty body.
            ImageDealer.OnCutImaging += ImageDealer_OnCutImaging;

            if (isGroupHead)
            {
                titleTextBlock.Text = "选择群头像";
                Title = "选择群头像";
                uploadHeadBtn.Content = "上传头像";
            }
        }

        /// <summary>
        /// Set by imagePartSelecter1_ImagePartSelected, but btn_ok_Click overwrites it with the
        /// converted preview.
        /// </summary>
        private Image currentImage = null;

        private void imagePartSelecter1_ImagePartSelected(Bitmap obj)
        {
            this.currentImage = obj;
        }

        /// <summary>
        /// 头像图片
        /// </summary>
        public Image CurrentImage
        {
            get { return this.currentImage; }
        }

        private void Button_WindowClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Button_WindowMin_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Bitmap转WPF BitmapSource可用
        /// </summary>
        private BitmapSource CurBitMap;
        /// <summary>
        /// Holds the cropped and scaled head image built by Button_Click; it is replaced on every
        /// successful open.
        /// </summary>
        internal Bitmap headBmp;
        /// <summary>
        /// 打开图片
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // A null path means the dialog was cancelled, so nothing is changed.
            string str = FileHelper.GetFileToOpen2("请选择一张头像图片", Environment.GetFolderPath(Environment.SpecialFolder.CommonPictures), GlobalConsts.ImageExtensions);
            if (str == null)
            {
                return;
            }
            try
            {
                using (Image image = Image.FromFile(str))
                {
                    this.ImageDealerWarp.Visibility = System.Windows.Visibility.Visible;
                    int width = image.Width;
                    int height = image.Height;
                    int x = 0;
                    int y = 0;

                    int comparePixel = 120;

                    int CutWidth = width;
                    int CutHeight = height;
                    int length;
                    // Images no larger than 120x120 are copied whole at their own size.
                    if (width <= comparePixel && height <= comparePixel)
                    {
                        this.headBmp = new Bitmap(CutWidth, CutHeight);
                    }
                    else
                    {
                        // Otherwise the crop is the largest square, sized by the shorter side, and
                        // the output is that side capped at 120; e.g. 400x300 gives a 300x300 crop
                        // drawn into 120x120.
                        if (width >= height)
                        {
                            length = height;
                        }
                        else
                        {
                            length = width;
                        }
                        CutWidth = length;
                        CutHeight = length;
                        if (length > comparePixel)
                        {
                            length = comparePixel;
                        }
                        this.headBmp = new Bitmap(length, length);
                    }
                    using (Graphics graphics = Graphics.FromImage(this.headBmp))
                    {
                        graphics.CompositingQuality = CompositingQuality.HighQuality;
                        // Only a side longer than 120 is offset to centre the crop; for 400x300, x
                        // = (400-300)/2 = 50 and y = 0.
                        if (width > comparePixel)
                        {
                            x = (width - CutWidth) / 2;
                        }
                        if (height > comparePixel)
                        {
                            y = (height - CutHeight) / 2;
                        }
                        // Draws the source square into the whole target bitmap, which scales it
                        // down when the crop is bigger than the target.
                        graphics.DrawImage(image, new System.Drawing.Rectangle(0, 0, headBmp.Width, headBmp.Height), new System.Drawing.Rectangle(x, y, CutWidth, CutHeight), GraphicsUnit.Pixel);
                        CurBitMap = (BitmapSource)headBmp.GetImageSource();
                    }
                    this.headImg.Source = headBmp.GetImageSource();
                }
            }
            catch (Exception ex)
            {
                CommonHelper.ShowToolTip("图片打开失败:" + ex.ToString());
                // For a window shown as a dialog, this closes it and the caller sees false.
                this.DialogResult = false;
            }
        }

        private void ImageDealer_OnCutImaging(object source, RoutedEventArgs e)
        {
            
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            ImageDealer.CutImage();
            // The OK button does nothing more until an image has been opened, because CurBitMap is
            // set only by Button_Click.
            if (null == CurBitMap)
            {
                CommonHelper.ShowToolTip("请先选择一张头像图片.");
                return;
            }
            this.currentImage = CurBitMap.ImageSource2Bitmap();                  
            this.DialogResult = true;
            this.Close();
        }

        private void DockPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove is only valid while the left mouse button is pressed, so the check guards
            // the call.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }
    }
}
