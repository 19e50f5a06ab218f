/*
 * Toolbar handlers for a screen-capture overlay, keyed by each button's Tag string. A press
 * restores the normal image on the button stored in selBtn, according to downIndex. It then
 * applies the new button's pressed image and either switches the drawing style, runs redo, saves
 * the selected screen area to a file, closes the screen, or hands off to DownLoadImage.
 * Mouse-leave puts back the normal image on every button except the one named by downIndex, so
 * that one stays pressed. Both handlers clear moveIndex.
 */
namespace GaltaVex.ScreenCapturears
{
    using OMCS;
    using EvteMex;
    using GaltaVex.Properties;
    using GaltaVex.ScreenCapturers.Internals;
    using GaltaVex.Views;
    using GaltaVex.Controls;
    using Microsoft.Win32;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using System.Windows.Media.Animation;
    using System.Windows.Shapes;

    public partial class ScreenDraw : UserControl
    {
        /// <summary>
        /// Handles a press on any toolbar button, which is identified by its Tag. Pressing the tool
        /// that is already selected does nothing, but Redo and Save can be pressed again and again.
        /// </summary>
        private void RectBtn_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            ButtonEx button = sender as ButtonEx;
            string s = button.Tag.ToString();
            // The comparison uses the stored downIndex, not the new tag. So pressing Redo twice,
            // or Save twice, passes this check, while a second press on Rectangle returns before
            // any image or state changes.
            if (s == this.downIndex && this.downIndex != "Redo" && this.downIndex != "Save")
            {
                return;
            }
            // Unpresses the previous button using downIndex. Redo, Close and other tags have no
            // case here, so selBtn keeps whatever image it already has.
            switch (this.downIndex)
            {
                case "Rectangle":
                    this.selBtn.BackgroundImage = new BitmapImage(new Uri(CommonHelper.ScreenImage + ImgResource.position_12));
                    break;
                case "Ellipse":
                    this.selBtn.BackgroundImage = new BitmapImage(new Uri(CommonHelper.ScreenImage + ImgResource.position_13));
                    break;
                case "Text":
                    this.selBtn.BackgroundImage = new BitmapImage(new Uri(CommonHelper.ScreenImage + ImgResource.position_6));
                    break;
                case "Arrow":
                    this.selBtn.BackgroundImage = new BitmapImage(new Uri(CommonHelper.ScreenImage + ImgResource.position_11));
                    break;
                case "Line":
                    this.selBtn.BackgroundImage = new BitmapImage(new Uri(CommonHelper.ScreenImage + ImgResource.position_10));
                    break;
                case "Save":
                    this.selBtn.BackgroundImage = new BitmapImage(new Uri(CommonHelper.ScreenImage + ImgResource.position_14));
                    break;
            }
            switch (s)
            {
                case "Rectangle":
                    button.BackgroundImage = new BitmapImage(new Uri(CommonHelper.ScreenImage + ImgResource.position_12_3));
                    this.downIndex = "Rectangle";
                    // Operation runs before _drawStyle is assigned on the next line, so during
                    // that call _drawStyle still holds the previous tool's style.
                    this.Operation();
                    this._drawStyle = DrawStyle.Rectangle;
                    break;
                case "Ellipse":
                    button.BackgroundImage = new BitmapImage(new Uri(CommonHelper.ScreenImage + ImgResource.position_13_2));
                    this.downIndex = "Ellipse";
                    this.Operation();
                    this._drawStyle = DrawStyle.Ellipse;
                    break;
                case "Text":
                    button.BackgroundImage = new BitmapImage(new Uri(CommonHelper.ScreenImage + ImgResource.position_6_5));
                    this.downIndex = "Text";
                    this.Operation();
                    this._drawStyle = DrawStyle.Text;
                    break;
                case "Arrow":
                    button.BackgroundImage = new BitmapImage(new Uri(CommonHelper.ScreenImage + ImgResource.position_11_2));
                    this.downIndex = "Arrow";
                    this.Operation();
                    this._drawStyle = DrawStyle.Arrow;
                    break;
                case "Line":
                    button.BackgroundImage = new BitmapImage(new Uri(CommonHelper.ScreenImage + ImgResource.position_10_1));
                    this.downIndex = "Line";
                    this.Operation();
                    this._drawStyle = DrawStyle.Line;
                    break;
                case "Redo":
                    button.BackgroundImage = new BitmapImage(new Uri(CommonHelper.ScreenImage + ImgResource.position_7));
                    this.downIndex = "Redo";
                    // Redo records itself in downIndex like a tool but sets no draw style. Its
                    // pressed image is the same position_7 image that mouse-leave restores.
                    this.HideColorSelector();
                    this.DrawToolsControlButtonRedoClick();
                    break;
                case "Save":
                    {
                        System.Drawing.Rectangle rect = this.SelectImageRect;
                        // Selections narrower or shorter than 50 pixels are rejected and the whole
                        // screen closes. For example, 40 x 120 fails on width. The return skips
                        // the moveIndex and selBtn updates at the end of the method.
                        if (rect.Width < 50 || rect.Height < 50)
                        {
                            MessageBox.Show(ImgResource.screen_tip_1);
                            this.screen.Close();
                            return;
                        }
                        // The pressed image and downIndex are set before the dialog opens, so they
                        // stay in place even if the user cancels.
                        button.BackgroundImage = new BitmapImage(new Uri(CommonHelper.ScreenImage + ImgResource.position_14_7));
                        this.downIndex = "Save";
                        this.HideColorSelector();
                        rect = this.SelectImageRect;
                        Bitmap image = new Bitmap(rect.Width, rect.Height);
                        Graphics graphics = Graphics.FromImage(image);
                        graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                        // Copies pixels straight from the screen, with the selection's top-left
                        // corner as the source. The destination starts at 0,0 in a bitmap of the
                        // same size, so the bitmap holds exactly the selected area.
                        graphics.CopyFromScreen(rect.X, rect.Y, 0, 0, new System.Drawing.Size(rect.Width, rect.Height));
                        SaveFileDialog dialog = new SaveFileDialog();
                        dialog.Filter = CommonHelper.Images + "|*.bmp;*.jpg;*.gif;*.png;*.jpeg";
                        bool? nullable = dialog.ShowDialog();
                        // GetValueOrDefault treats a null or false dialog result as a cancel. In
                        // that case nothing is written and the screen stays open.
                        if (nullable.GetValueOrDefault())
                        {
                            string fileName = dialog.FileName;
                            try
                            {
                                image.Save(fileName);
                                // The screen closes only after the file is written. If saving
                                // throws, a message is shown and the screen stays open, so the
                                // user can press Save again.
                                this.screen.Close();
                            }
                            catch (Exception)
                            {
                                MessageBox.Show(ImgResource.screen_tip_4);
                            }
                        }
                        break;
                    }
                case "Close":
                    // Unlike Save and the default case, Close runs no size check. Execution still
                    // reaches the selBtn update below.
                    this.screen.Close();
                    break;
                default:
                    {
                        // Any tag not listed above takes this path. It applies the same 50-pixel
                        // minimum as Save, but it changes neither downIndex nor the button image
                        // before calling DownLoadImage.
                        System.Drawing.Rectangle rect = this.SelectImageRect;
                        if (rect.Width < 50 || rect.Height < 50)
                        {
                            MessageBox.Show(ImgResource.screen_tip_1);
                            this.screen.Close();
                            return;
                        }
                        this.HideColorSelector();
                        this.DownLoadImage();
                        break;
                    }
            }
            this.moveIndex = string.Empty;
            // The pressed button becomes the one the first switch will unpress on the next click,
            // even when it was Close or an unlisted tag.
            this.selBtn = button;
        }

        private void RectBtn_MouseLeave(object sender, MouseEventArgs e)
        {
            ButtonEx button = sender as ButtonEx;
            string s = button.Tag.ToString();
            // The button named by downIndex keeps its pressed image when the pointer leaves. Every
            // other button goes back to its normal image.
            if (s == this.downIndex)
            {
                return;
            }
            switch (s)
            {
                case "Rectangle":
                    button.BackgroundImage = new BitmapImage(new Uri(CommonHelper.ScreenImage + ImgResource.position_12));
                    break;
                case "Ellipse":
                    button.BackgroundImage = new BitmapImage(new Uri(CommonHelper.ScreenImage + ImgResource.position_13));
                    break;
                case "Text":
                    button.BackgroundImage = new BitmapImage(new Uri(CommonHelper.ScreenImage + ImgResource.position_6));
                    break;
                case "Arrow":
                    button.BackgroundImage = new BitmapImage(new Uri(CommonHelper.ScreenImage + ImgResource.position_11));
                    break;
                case "Line":
                    button.BackgroundImage = new BitmapImage(new Uri(CommonHelper.ScreenImage + ImgResource.position_10));
                    break;
                case "Redo":
                    button.BackgroundImage = new BitmapImage(new Uri(CommonHelper.ScreenImage + ImgResource.position_7));
                    break;
                case "Save":
                    button.BackgroundImage = new BitmapImage(new Uri(CommonHelper.ScreenImage + ImgResource.position_14));
                    break;
                case "Close":
                    button.BackgroundImage = new BitmapImage(new Uri(CommonHelper.ScreenImage + ImgResource.position_9));
                    break;
                default:
                    // Tags not matched by any case above fall back to the position_17 image.
                    button.BackgroundImage = new BitmapImage(new Uri(CommonHelper.ScreenImage + ImgResource.position_17));
                    break;
            }
            // moveIndex is cleared whether or not the image changed, except when the early return
            // above is taken.
            this.moveIndex = string.Empty;
        }
    }
}
