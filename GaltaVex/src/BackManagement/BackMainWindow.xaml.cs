/*
 * Back-management window that shows one of four panels (organisation, personnel, group, inform) at
 * a time, as tabs chosen by title buttons. selGrid and selBtn hold the visible panel and its
 * button: each switch hides the old panel and turns its button black, then shows the new one and
 * colours its button blue. The constructor picks the first panel from the OrgEnabled option. A
 * custom title bar handles dragging, minimise, a maximise/restore pair and close, and closing
 * clears the main window's BackMain reference.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using GaltaVex;
using TalkBase;
using OMCS.Passive;
using GaltaVex.Views;
using Newtonsoft.Json;
using OMCS;
using System.ComponentModel;
using System.IO.Compression;
using System.Windows.Interop;
using Lsj.Util.Win32;

namespace GaltaVex.BackManagement
{ 
    /// <summary>
    /// BackMainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class BackMainWindow : Window
    {
        /// <summary>
        /// selGrid and selBtn are always updated together, so the next switch can hide and recolour
        /// exactly the current pair.
        /// </summary>
        Grid selGrid = null;
        Button selBtn = null;
        /// <summary>
        /// Black marks unselected title buttons and the blue (0, 110, 177) marks the selected one.
        /// </summary>
        SolidColorBrush blackBrush = null;
        SolidColorBrush blueBrush = null;
        /// <summary>
        /// These give other classes in the assembly read access to the three management parts.
        /// </summary>
        internal OrgBackManage OrgBack { get { return this.orgBack; } }
        internal PersonBackManage PersonBack { get { return this.personBack; } }
        internal GroupBackManage GroupBack { get { return this.groupBack; } }
        public BackMainWindow()
        {
            // The wait cursor shows during layout setup and is reset to the arrow at the end of
            // the constructor.
            this.Cursor = System.Windows.Input.Cursors.Wait;
            InitializeComponent();

            // The default selection is the organisation panel and button, and it is overridden
            // below when that module is disabled.
            selGrid = this.orgGrid;
            selBtn = this.organBt;

            blackBrush = new SolidColorBrush(Colors.Black);
            blueBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 110, 177));

            #region 管理员用户
            bool orgEnabled = CommonOptions.InitialOptions.OrgEnabled;
            this.orgGrid.Visibility = ExtenseMethod.GetVisibility(orgEnabled);
            // With the organisation module off, its button is collapsed and the personnel panel
            // becomes the initial selection, shown with its button in blue.
            if (!orgEnabled)
            {
                this.organBt.Visibility = Visibility.Collapsed;
                this.personnelGrid.Visibility = Visibility.Visible;
                this.personnelBt.Foreground = blueBrush;
                selBtn = personnelBt;
                selGrid = personnelGrid;
            }
            #endregion

            this.Cursor = System.Windows.Input.Cursors.Arrow;
        }
        /// <summary>
        /// 标题切换
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnSwitch_Click(object sender, RoutedEventArgs e)
        {
            // The cast throws if this handler is ever attached to something other than a Button.
            Button btn = (Button)sender;

            // The clicked button's Name picks the target panel.
            string back_type = btn.Name;

            if (back_type == organBt.Name)
            {
                // Clicking the active tab returns early, so the current panel is not hidden and
                // its button is not turned black.
                if (selGrid.Name == orgGrid.Name)
                {
                    return;
                }
                selGrid.Visibility = Visibility.Hidden;
                selBtn.Foreground = blackBrush;
                orgGrid.Visibility = Visibility.Visible;
                selGrid = orgGrid;
                selBtn = organBt;
                selBtn.Foreground = blueBrush;
                return;
            }

            if (back_type == personnelBt.Name)
            {
                if (selGrid.Name == personnelGrid.Name)
                {
                    return;
                }
                selBtn.Foreground = blackBrush;
                selGrid.Visibility = Visibility.Hidden;
                personnelGrid.Visibility = Visibility.Visible;
                selGrid = personnelGrid;
                selBtn = personnelBt;
                selBtn.Foreground = blueBrush;
                return;
            }

            if (back_type == groupBt.Name)
            {
                if (selGrid.Name == groupGrid.Name)
                {
                    return;
                }
                selBtn.Foreground = blackBrush;
                selGrid.Visibility = Visibility.Hidden;
                groupGrid.Visibility = Visibility.Visible;
                selGrid = groupGrid;
                selBtn = groupBt;
                selBtn.Foreground = blueBrush;
                return;
            }

            // Any button that is not organBt, personnelBt or groupBt falls through here and opens
            // the inform panel.
            if (selGrid.Name == informGrid.Name)
            {
                return;
            }
            selBtn.Foreground = blackBrush;
            selGrid.Visibility = Visibility.Hidden;
            informGrid.Visibility = Visibility.Visible;
            selGrid = informGrid;
            selBtn = informBt;
            selBtn.Foreground = blueBrush;
        }
        /// <summary>
        /// 标题栏按钮拖动功能
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws InvalidOperationException when the left mouse button is not down,
            // and the empty catch ignores it.
            try
            {
                this.DragMove();
            }
            catch
            {

            }

        }
        /// <summary>
        /// 窗口最小化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }


        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            // Clearing BackMain drops the main window's reference to this window once it closes.
            App.MainWindow.BackMain = null;
        }


        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// 实现窗口最大化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MaxButton_Click(object sender, RoutedEventArgs e)
        {
            // Only one of the maximise and restore buttons is visible at a time, matching the
            // window state set next.
            this.restoreBtn.Visibility = Visibility.Visible;
            this.maxBtn.Visibility = Visibility.Collapsed;
            this.WindowState = WindowState.Maximized;
        }
        /// <summary>
        /// 实现窗口还原
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RestoreButton_Click(object sender, RoutedEventArgs e)
        {
            this.restoreBtn.Visibility = Visibility.Collapsed;
            this.maxBtn.Visibility = Visibility.Visible;
            this.WindowState = WindowState.Normal;
        }


    }

}
