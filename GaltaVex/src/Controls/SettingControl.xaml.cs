/*
 * Settings navigation panel: most handlers clear the main window's current chat ID, then open a
 * panel in the right-hand navigation area through ShowRightNav. Administrators also get an entry
 * that opens a back-management window as a modal dialog. The personal and public network disk
 * views are built on first open and stored on App.MainWindow as MySelfNet and CommonNet, so later
 * clicks reuse the same instance. The notification handler checks the tray icon's notify queue
 * before showing the stored notification panel.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ESFramework.Boost.NetworkDisk.Passive;
using GaltaVex.Controls.Disk;
using GaltaVex.Controls;
using EvteMex;
using TalkBase.Client;
using TalkBase;
using System.Collections.Concurrent;
using System.Media;
using System.Windows.Threading;

namespace GaltaVex.Controls
{
    /// <summary>
    /// Interaction logic for SettingControl.xaml
    /// </summary>
    public partial class SettingControl : UserControl
    {
        /// <summary>
        /// 初始化设置的导航页
        /// </summary>
        public SettingControl()
        {
            this.InitializeComponent();
            // Only administrators have the back-management entry made visible here; for everyone
            // else it keeps the visibility given by the XAML.
            if (CommonOptions.InitialOptions.IsAdmin)
            {
                backManage.Visibility = Visibility.Visible;
            }           
        }


        /// <summary>
        /// 打开 用户设置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Click_Open_UserSetting(object sender, RoutedEventArgs e)
        {

            // This handler returns without opening anything when the main window is not set.
            if (App.MainWindow == null)
            {
                return;
            }
            // Clearing CurChatID before the panel appears leaves no chat marked as current.
            App.MainWindow.PageDataContext.CurChatID = string.Empty;
            // A new box is created on every click, and no reference to it is kept.
            UpdateUserInfoBox ubox = new UpdateUserInfoBox();

            (ubox).ShowRightNav();
        }

        /// <summary>
        /// 打开 系统设置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Click_Open_SystemSetting(object sender, RoutedEventArgs e)
        {
            App.MainWindow.PageDataContext.CurChatID = string.Empty;
            SystemSettingBox sBox = new SystemSettingBox();
            (sBox).ShowRightNav();
        }

        /// <summary>
        /// 打开 搜索栏
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Click_Open_SearchSetting(object sender, MouseButtonEventArgs e)
        {
            App.MainWindow.PageDataContext.CurChatID = string.Empty;
            GlobalSearch gBox = new GlobalSearch();
            (gBox).ShowRightNav();
        }



        /// <summary>
        /// 打开 修改密码
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Click_Open_UpdatePassword(object sender, RoutedEventArgs e)
        {
            App.MainWindow.PageDataContext.CurChatID = string.Empty;
            UpdatePasswordBox pBox = new UpdatePasswordBox();
            (pBox).ShowRightNav();
        }

        //打开用户网盘界面
        private void Click_Open_NDiskBox(object sender, RoutedEventArgs e)
        {
            App.MainWindow.PageDataContext.CurChatID = string.Empty;
            NDiskBox box = new NDiskBox();

            box.ShowRightNav();

        }

        private void RadioButton_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // BeginInvoke queues the work, so this mouse-down handler returns before ShowDialog
            // blocks on the modal window.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new Action(() =>
            {
                // The back-management window is created once and stored on
                // App.MainWindow.BackMain, and every later click reuses it.
                if (App.MainWindow.BackMain == null)
                {
                    App.MainWindow.BackMain = new BackManagement.BackMainWindow();//后台主页面
                }
                App.MainWindow.BackMain.ShowDialog();
            }));
        }

        private void Click_NotifyWindows(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// This handler behaves the same as RadioButton_PreviewMouseDown and shares the same
        /// BackMain instance.
        /// </summary>
        private void RadioButton_PreviewMouseDown_1(object sender, MouseButtonEventArgs e)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new Action(() =>
            {
                if (App.MainWindow.BackMain == null)
                {
                    App.MainWindow.BackMain = new BackManagement.BackMainWindow();//后台主页面
                }
                App.MainWindow.BackMain.ShowDialog();
            }));
        }

        /// <summary>
        /// 打开消息通知面板
        /// </summary>
        internal void notyRadioBtn_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // flagShow becomes true only when the tray icon still has queued notifications; in
            // that case ClickTypeISNotify runs before the panel opens.
            bool flagShow = false; //新消息的提示的显示方式
            if (((App.MainWindow.TwinkleNotifyIcon)).NotifyQueue.Count > 0)
            {
                flagShow = true;
            }

            if (flagShow)
            {
                ((App.MainWindow.TwinkleNotifyIcon)).ClickTypeISNotify();
            }

            // Invoke runs on the UI thread and returns only after the delegate finishes.
            Application.Current.Dispatcher.Invoke(delegate
            {
                App.MainWindow.PageDataContext.CurChatID = string.Empty;
                // If the notification panel was never created, the method returns after clearing
                // CurChatID, so both tips stay visible.
                if (App.MainWindow.noty == null)
                {
                    return;
                }

                // Two tips are hidden: the main window's own tip and the tip on the settings
                // control that the main window holds.
                App.MainWindow.NotifyTip.Visibility = Visibility.Collapsed;
                (App.MainWindow.settingControl.NotifyTip).Visibility = Visibility.Collapsed;
                (App.MainWindow.noty).ShowRightNav();
            });
        }

        /// <summary>
        /// 获取文件类型图标
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        private ImageSource NDiskBrowser_GetFileTypeImg(string source)
        {
            // This method supplies file-type icons to the disk helper through its GetFileTypeImg
            // hook, and it passes the file name straight to CommonHelper.GetFileIconBitmap.
            ImageSource img = EvteMex.CommonHelper.GetFileIconBitmap(source);
            return img;
        }

        /// <summary>
        /// 文件上传完成
        /// </summary>
        /// <param name="fileName"></param>
        private void nDiskBrowser1_UploadCompleted(string fileName)
        {
        }

        /// <summary>
        /// 打开我的网盘
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        internal void diskBtn_Checked(object sender, RoutedEventArgs e)
        {
            App.MainWindow.PageDataContext.CurChatID = string.Empty;
            // The as-cast gives null when MySelfNet is unset or holds some other type, and either
            // case builds a new disk view that replaces the stored value.
            MySelfNetWork net = (App.MainWindow.MySelfNet as MySelfNetWork);

            if (net == null)
            {
                // The disk outter wraps the passive engine's FileOutter and CustomizeOutter.
                NDiskOutter ndiskOutter = new NDiskOutter(App.PassiveEngine.FileOutter, App.PassiveEngine.CustomizeOutter);

                net = new MySelfNetWork();
                net.rapidPassiveEngine = App.PassiveEngine;
                (net.helper as GaltaVex.Controls.Disk.Common).GetFileTypeImg += new ESBasic.Func<string, ImageSource>(NDiskBrowser_GetFileTypeImg);
                // The upload-completed callback points at a handler with an empty body.
                net.UploadCompleted += new ESBasic.CbGeneric<string>(nDiskBrowser1_UploadCompleted);//文件上传完成回调

                // The personal disk passes true as the last Initialize argument, where the public
                // disk passes CommonOptions.InitialOptions.IsAdmin.
                net.Initialize(null, App.PassiveEngine.FileOutter, ndiskOutter, App.PassiveEngine.CurrentUserID, GlobalResourceManager.Logger, true);
                // The view is stored so that later clicks skip the build branch above.
                App.MainWindow.MySelfNet = net;
            }
            net.ShowRightNav();

        }

        /// <summary>
        /// 打开公共网盘
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        internal void CommondiskBtn_Checked(object sender, RoutedEventArgs e)
        {
            App.MainWindow.PageDataContext.CurChatID = string.Empty;
            // The public disk follows the same build-once pattern, but it is cached separately in
            // App.MainWindow.CommonNet.
            MySelfNetWork net = (App.MainWindow.CommonNet as MySelfNetWork);

            if (net == null)
            {
                NDiskOutter ndiskOutter = new NDiskOutter(App.PassiveEngine.FileOutter, App.PassiveEngine.CustomizeOutter);

                net = new MySelfNetWork();
                net.rapidPassiveEngine = App.PassiveEngine;
                // Setting NetDiskID to "/PublicSpace/" before Initialize is the main difference
                // from the personal disk setup.
                net.NetDiskID = "/PublicSpace/";
                (net.helper as GaltaVex.Controls.Disk.Common).GetFileTypeImg += new ESBasic.Func<string, ImageSource>(NDiskBrowser_GetFileTypeImg);
                net.UploadCompleted += new ESBasic.CbGeneric<string>(nDiskBrowser1_UploadCompleted);//文件上传完成回调

                // The last argument here follows the administrator flag instead of being fixed to
                // true.
                net.Initialize(null, App.PassiveEngine.FileOutter, ndiskOutter, App.PassiveEngine.CurrentUserID, GlobalResourceManager.Logger, CommonOptions.InitialOptions.IsAdmin);
                App.MainWindow.CommonNet = net;
            }

            // Whether it was just built or taken from the cache, the same stored instance is
            // shown.
            net.ShowRightNav();
        }

    }
}
