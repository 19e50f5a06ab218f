/*
 * Finishes a screen capture and drives the drawing-tool options panel. DownLoadImage copies the
 * selected screen region into a bitmap, hands it to the owning screen window and closes that
 * window with a true dialog result. Operation and ShowColorSelector show the color panel and place
 * it beside the tool bar according to its dock style. The three button mouse handlers share
 * downBrushIndex, moveBrushIndex and selBrushBtn to track hover and selection by each button's
 * Tag. TextSize_SelectionChanged maps the combo choice to fontSize.
 */
using GaltaVex.Controls;
using GaltaVex.ScreenCapturers.Internals;
using GaltaVex.Views;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace GaltaVex.ScreenCapturears
{
    /// <summary>
    /// ScreenDraw.xaml 的交互逻辑
    /// </summary>
    public partial class ScreenDraw : UserControl
    {
        /// <summary>
        /// Left and top move the selection origin in by 5 and then scale to physical pixels by DPI
        /// / defaultDPI. Multiplying before the integer division keeps precision: X = 100 at 144
        /// DPI with defaultDPI 96 gives 105 * 144 / 96 = 157.
        /// </summary>
        private void DownLoadImage()
        {
            //要转化为图片的左边
            int left = (SelectImageRect.X + 5) * PrimaryScreen.GetDpiX() / defaultDPI;
            int top = (SelectImageRect.Y + 5) * PrimaryScreen.GetDpiY() / defaultDPI;
            // Width and height shrink the selection by 8 and divide by scaleX and scaleY instead
            // of the DPI ratio. The int cast truncates any fraction.
            int width = (int)((SelectImageRect.Width - 8) / scaleX);
            int height = (int)((SelectImageRect.Height - 8) / scaleY);

            Bitmap bit = new Bitmap(width, height);
            Graphics gra = Graphics.FromImage(bit);
            gra.CompositingQuality = CompositingQuality.HighQuality;
            // Copies from screen point (left, top) into the bitmap's origin, filling the whole
            // width by height bitmap.
            gra.CopyFromScreen(left, top, 0, 0, new System.Drawing.Size(width, height));
            // The bitmap is stored before DialogResult is set and the window closed, so the caller
            // can read cutBit as soon as the dialog returns.
            screen.cutBit = bit;
            screen.DialogResult = true;
            screen.Close();
        }

        private void Operation()
        {
            colorSelector.Visibility = Visibility.Visible;
            // Only one particular tag value hides the text-size combo and shows the selected-brush
            // swatch. Any other downIndex shows the combo and hides the swatch.
            bool isType = (downIndex == Constants.GetString(0x603A));

            if (isType)
            {
                TextSize.Visibility = Visibility.Collapsed;
                SelBrushBd.Visibility = Visibility.Visible;
            }
            else
            {
                TextSize.Visibility = Visibility.Visible;
                SelBrushBd.Visibility = Visibility.Collapsed;
            }

            ShowColorSelector();

            // After the panel is placed, any active resize grip is reset to None.
            if (SizeGrip != SizeGrip.None)
            {
                SizeGrip = SizeGrip.None;
            }
        }

        /// <summary>
        /// Top and BottomUp put the panel above the tool bar with a 2-unit gap: a bar at Y = 300
        /// and a panel 40 high gives yy = 258. Bottom puts it 2 below the bar. Any other dock style
        /// leaves the panel at 0, 0.
        /// </summary>
        private void ShowColorSelector()
        {
            int xx = 0;
            int yy = 0;

            System.Windows.Point location = drawToolsControl.PointToScreen(new System.Windows.Point(0, 0));
            // The tool bar's screen origin is converted back to logical units by multiplying by
            // defaultDPI / DPI, after truncating to int.
            System.Drawing.Point p = new System.Drawing.Point((int)location.X * defaultDPI / PrimaryScreen.GetDpiX(), (int)location.Y * defaultDPI / PrimaryScreen.GetDpiX());
            System.Drawing.Size size = new System.Drawing.Size((int)drawToolsControl.ActualWidth, (int)drawToolsControl.ActualHeight);
            System.Drawing.Rectangle r = new System.Drawing.Rectangle(p, size);

            DrawToolsDockStyle dock = drawToolsDockStyle;
            if (dock == DrawToolsDockStyle.Top || dock == DrawToolsDockStyle.BottomUp)
            {
                xx = r.X;
                yy = (int)(r.Y - colorSelector.ActualHeight - 2);
            }
            else if (dock == DrawToolsDockStyle.Bottom)
            {
                xx = r.X;
                yy = r.Bottom + 2;
            }

            colorSelector.Margin = new Thickness(xx, yy, 0, 0);
            colorSelector.Visibility = Visibility.Visible;
        }

        private void Button_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            ButtonEx btn = (ButtonEx)sender;
            string color = btn.Tag.ToString();

            // Repeated move events over the button already handled do nothing.
            if (color == moveBrushIndex)
                return;

            // The five listed tags get a highlight and are remembered. Any other tag gets a light
            // gray 1-pixel border and sets moveBrushIndex to the value MouseDown checks as
            // isErase.
            if (color == Constants.GetString(0x36B4)
                || color == Constants.GetString(0x6034)
                || color == Constants.GetString(0x603A)
                || color == Constants.GetString(0x6040)
                || color == Constants.GetString(0x6046))
            {
                btn.HighlightVisibility = Visibility.Visible;
                moveBrushIndex = color;
            }
            else
            {
                btn.Visibility = Visibility.Visible;
                btn.BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(227, 227, 227));
                btn.BorderThickness = new Thickness(1);
                moveBrushIndex = Constants.GetString(0x604C);
            }
        }

        private void Button_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            ButtonEx btn = (ButtonEx)sender;
            string color = btn.Tag.ToString();

            // A press on the tag that is already down is ignored.
            if (color == downBrushIndex)
                return;

            selBrushBtn.HighlightVisibility = Visibility.Collapsed;
            btn.HighlightVisibility = Visibility.Visible;

            if (color == Constants.GetString(0x36B4)
                || color == Constants.GetString(0x6034)
                || color == Constants.GetString(0x603A)
                || color == Constants.GetString(0x6040)
                || color == Constants.GetString(0x6046))
            {
                downBrushIndex = color;
            }
            else
            {
                downBrushIndex = Constants.GetString(0x604C);
            }

            // For the isErase value the swatch becomes transparent; otherwise it copies the
            // pressed button's background.
            bool isErase = (downBrushIndex == Constants.GetString(0x604C));
            if (isErase)
            {
                SelBrushBd.Background = new SolidColorBrush(Colors.Transparent);
            }
            else
            {
                SelBrushBd.Background = btn.Background;
            }

            selBrushBtn = btn;
            // Clearing moveBrushIndex lets the next hover over any button highlight it again.
            moveBrushIndex = string.Empty;
        }

        private void Button_MouseLeave(object sender, MouseEventArgs e)
        {
            ButtonEx btn = (ButtonEx)sender;
            string color = btn.Tag.ToString();

            // The selected button keeps its highlight when the mouse leaves it.
            if (selBrushBtn.Tag.ToString() == color)
                return;

            btn.HighlightVisibility = Visibility.Collapsed;

            bool isBrush = color == Constants.GetString(0x36B4)
                || color == Constants.GetString(0x6034)
                || color == Constants.GetString(0x603A)
                || color == Constants.GetString(0x6040)
                || color == Constants.GetString(0x6046);

            // For tags outside the five, the selected button's border is reset only when that
            // selection is the isErase value.
            if (!isBrush)
            {
                bool isErase = (selBrushBtn.Tag.ToString() == Constants.GetString(0x604C));
                if (isErase)
                {
                    selBrushBtn.BorderThickness = new Thickness(1);
                    selBrushBtn.BorderBrush = new SolidColorBrush(Colors.Transparent);
                }
            }

            // Clearing downBrushIndex means a later press on the same button is no longer ignored.
            downBrushIndex = string.Empty;
            moveBrushIndex = string.Empty;
        }

        private void TextSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cmb = (ComboBox)sender;

            // Index 0 gives 12 and index 1 gives 17. Any other index, including -1 when nothing is
            // selected, gives 22.
            if (cmb.SelectedIndex == 0)
            {
                fontSize = 12;
            }
            else if (cmb.SelectedIndex == 1)
            {
                fontSize = 17;
            }
            else
            {
                fontSize = 22;
            }
        }
    }
}
