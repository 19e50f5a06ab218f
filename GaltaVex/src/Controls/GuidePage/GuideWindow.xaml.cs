/*
 * Runs a step-by-step guide over the owner window: each step clips the bor element with a cut-out
 * around one target element and puts a numbered hint box beside it on the can canvas. The
 * constructor copies the owner's size and position and shows the first step. Each hint's next
 * event clears the canvas and shows the next step, or closes the window after the last one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

using System.Windows.Controls;

namespace GaltaVex.Controls.GuidePage
{
    /// <summary>
    /// GuideWindow.xaml 的交互逻辑
    /// </summary>
    public partial class GuideWindow : Window
    {
        /// <summary>
        /// Kept across steps: each step unions the full window rectangle back in and then excludes
        /// the new target, so only the current cut-out remains.
        /// </summary>
        PathGeometry borGeometry = new PathGeometry();

        List<GuideModel> list = null;
        /// <summary>
        /// Position of the next step; show advances it after adding a hint, so index - 1 is the
        /// step currently on screen.
        /// </summary>
        int index = 0;

        internal GuideWindow(Window win, List<GuideModel> gl)
        {
            InitializeComponent();
            try
            {
                this.Height = win.ActualHeight;
                this.Width = win.ActualWidth;
                this.WindowState = win.WindowState;
                this.Left = win.Left;
                this.Top = win.Top;
                this.Owner = win;

                list = gl;
                // Steps are numbered from 1; an empty list throws here and the catch logs it.
                this.show(index + 1, list[index].Element, list[index].Content, Visibility.Visible);
            }
            catch (Exception ex)
            {
                EvteMex.CommonHelper.ShowToolTip(ex.Message);
                GlobalResourceManager.Logger.Log(ex, "咨询范围指导出错！", ESBasic.Loggers.ErrorLevel.Standard);
            }
        }

        async void show(int xh, FrameworkElement fe, string con, Visibility vis = Visibility.Visible)
        {
            try
            {
                // Position is measured relative to App.MainWindow, not the window passed to the
                // constructor.
                Point pt = fe.TranslatePoint(new Point(0, 0), App.MainWindow);

                RectangleGeometry geo = new RectangleGeometry();
                geo.Rect = new Rect(0, 0, this.Width, this.Height);
                borGeometry = Geometry.Combine(borGeometry, geo, GeometryCombineMode.Union, null) as PathGeometry;
                bor.Clip = borGeometry;

                RectangleGeometry feGeo = new RectangleGeometry();
                // Pads 5 on the left, top and bottom, with the right edge flush: an element at
                // (100,50) sized 80x20 gives (95,45) sized 85x30.
                feGeo.Rect = new Rect(pt.X - 5, pt.Y - 5, fe.ActualWidth + 5, fe.ActualHeight + 10);
                borGeometry = Geometry.Combine(borGeometry, feGeo, GeometryCombineMode.Exclude, null) as PathGeometry;
                bor.Clip = borGeometry;

                HintBox hb = new HintBox(xh.ToString(), con, 640, 480);
                // Places the hint 3 past the element's bottom-right corner, at (183,73) in the
                // example above.
                Canvas.SetLeft(hb, pt.X + fe.ActualWidth + 3);
                Canvas.SetTop(hb, pt.Y + fe.ActualHeight + 3);

                hb.nextHintEvent -= new HintBox.NextHintDelegate(Hit_nextHintEvent);
                hb.nextHintEvent += new HintBox.NextHintDelegate(Hit_nextHintEvent);
                this.can.Children.Add(hb);

                index = index + 1;
                geo = null;
                feGeo = null;
                hb = null;
            }
            catch (Exception e)
            {
                EvteMex.CommonHelper.ShowToolTip(e.Message);
                GlobalResourceManager.Logger.Log(e, "显示指导出错!", ESBasic.Loggers.ErrorLevel.Standard);
            }
        }

        void Hit_nextHintEvent()
        {
            try
            {
                if (list[index - 1] != null)
                {
                    this.can.Children.Clear();
                }

                // After the last step, index equals list.Count.
                if (index >= list.Count)
                {
                    this.Close();
                }
                else
                {
                    this.show(index + 1, list[index].Element, list[index].Content, Visibility.Collapsed);
                }

            }
            catch (Exception e)
            {
                EvteMex.CommonHelper.ShowToolTip(e.Message);
                GlobalResourceManager.Logger.Log(e, "进入下一指导异常!", ESBasic.Loggers.ErrorLevel.Standard);
            }
        }
    }
}
