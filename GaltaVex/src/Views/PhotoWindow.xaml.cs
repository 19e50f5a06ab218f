/*
 * Shows live frames from the current user's own camera and lets the user crop one of them,
 * returning the result through CurrentImage with DialogResult set to true. Initialize must run
 * after construction. It starts the camera connection, and when that connection ends a thread-pool
 * timer is started. Each timer tick marshals to the UI thread, pulls the connector's latest frame
 * and pushes it into the ImageDealer editor. The editor reports crops through OnCutImaging into
 * CurBitMap, which the OK button converts. Closing the window disposes the timer and disconnects
 * the camera.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using OMCS.Passive;
using OMCS.Passive.Video;
using System.Threading;
using System.Runtime.CompilerServices;
using EvteMex;

namespace GaltaVex.Views
{
    /// <summary>
    /// PhotoWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PhotoWindow : Window
    {
        /// <summary>
        /// 图片截取窗口
        /// </summary>
        public PhotoWindow()
        {
            this.InitializeComponent();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Initialize()
        {
            //窗口初始化
            Rect rect = SystemParameters.WorkArea;//获取工作区大小
            // Centres the window in the work area, so a 1920-wide area and an 800-wide window give
            // Left = 560.
            this.Left = (rect.Right - this.Width) / 2;
            this.Top = (rect.Bottom - this.Height) / 2;
            this.multimediaManager = MultimediaManagerFactory.GetSingleton();

            this.dynamicCameraConnector_myself.BeginConnect(this.multimediaManager.CurrentUserID);
            this.dynamicCameraConnector_myself.ConnectEnded += new ESBasic.CbGeneric<ConnectResult>(this.DynamicCameraConnector1_ConnectEnded);
            this.dynamicCameraConnector_myself.Disconnected += new ESBasic.CbGeneric<ConnectorDisconnectedType>(this.cameraConnector1_Disconnected);

            //事件注册
            this.ImageDealer.OnCutImaging += ImageDealer_OnCutImaging;
            this.Closed += PhotoWindow_Closed;

        }

        /// <summary>
        /// Exceptions from disposing the timer are swallowed so the camera disconnect below still
        /// runs.
        /// </summary>
        private void PhotoWindow_Closed(object sender, EventArgs e)
        {
            try
            {
                if (this.videoTimer != null)
                {
                    this.videoTimer.Dispose();
                    this.videoTimer = null;
                }
            }
            catch (Exception)
            {
            }
            this.dynamicCameraConnector_myself.Disconnect();
        }

        private System.Drawing.Image currentImage = null;
        /// <summary>
        /// Stays null unless OK succeeded, so callers should read it only when DialogResult is
        /// true.
        /// </summary>
        public System.Drawing.Image CurrentImage
        {
            get
            {
                return this.currentImage;
            }
        }

        private IMultimediaManager multimediaManager;
        private BitmapSource CurBitMap;

        
        #region 视频截取
        private Timer videoTimer;
        private void DynamicCameraConnector1_ConnectEnded(ConnectResult obj)
        {
            // The pause runs on whatever thread raised ConnectEnded. It is not limited to a
            // successful result, because the ConnectResult is not checked.
            Thread.Sleep(500);
            VideoCollectReady();
        }

        /// <summary>
        /// 视频采集
        /// </summary>
        void VideoCollectReady()
        {
            try
            {
                this.videoTimer = new Timer(VideoCollect_Callback);
                // The first tick fires immediately and later ticks fire every 100 ms, which is
                // about ten frames per second.
                this.videoTimer.Change(0, 100);
            }
            catch (Exception)
            { }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        void VideoCollect_Callback(object state)
        {
            // The tick arrives on a thread-pool thread, so all work with WPF controls is handed to
            // the UI thread.
            GlobalResourceManager.UiSafeInvoker.ActionOnUI(do_VideoCollect_Callback);            
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        void do_VideoCollect_Callback()
        {
            var bitmap = (System.Drawing.Bitmap)this.dynamicCameraConnector_myself.GetCurrentImage();
            // Ticks with no frame available are skipped and leave the previous frame on screen.
            if (bitmap == null)
                return;
            
            ImageDealer.BitSource = bitmap.Bitmap2BitmapImage();

            // The editor stays hidden until the first real frame arrives.
            if (this.ImageDealerWarp.Visibility == Visibility.Hidden)   //显示图片编辑控件！
                this.ImageDealerWarp.Visibility = Visibility.Visible;
        }

        DynamicCameraConnector dynamicCameraConnector_myself = new DynamicCameraConnector();

        private void cameraConnector1_Disconnected(ConnectorDisconnectedType type)
        {
            // A disconnect of type GuestActiveDisconnect is ignored. Every other type shows the
            // refusal tooltip on the UI thread.
            if (type == ConnectorDisconnectedType.GuestActiveDisconnect)
            {
                return;
            }
            GlobalResourceManager.UiSafeInvoker.ActionOnUI(do_cameraConnector1_Disconnected, type);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void do_cameraConnector1_Disconnected(ConnectorDisconnectedType type)
        {
            CommonHelper.ShowToolTip("对方拒绝了你的视频邀请");
        }
        #endregion

        #region 事件方法
        private void Button_WindowClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        private void Button_WindowMin_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }
        /// <summary>
        /// 取消截图
        /// </summary>
        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// 截图完成 获取图片源
        /// </summary>
        private void ImageDealer_OnCutImaging(object source, RoutedEventArgs e)
        {
            if (e == null)
                return;
            // Only the exact RoutedEventArgs type is accepted, not derived types. The cropped
            // BitmapSource travels in OriginalSource.
            if (e.GetType() != typeof(RoutedEventArgs))
                return;

            CurBitMap = (BitmapSource)e.OriginalSource;
        }
        /// <summary>
        /// 确定
        /// </summary>
        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            // If no crop has reached CurBitMap after CutImage, the window stays open and asks the
            // user to click again. Once a crop has arrived, it is converted to a System.Drawing
            // image and the dialog closes with a true result.
            this.ImageDealer.CutImage();
            if (this.CurBitMap == null)
            {
                CommonHelper.ShowToolTip("再点一次，确定截取本张图片吗？");
            }
            else
            {
                this.currentImage = (System.Drawing.Image)this.CurBitMap.ImageSource2Bitmap();
                this.DialogResult = true;
                this.Close();
            }
        }

        //拖动窗口
        private void DockPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }
        //拖动窗口
        private void DockPanel_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        /// <summary>
        /// 避免 image控件 响应按钮事件
        /// </summary>
        private void Button_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Any left press previewed on this button closes the window before the button itself
            // handles the click.
            this.Close();
        }
        #endregion
    }
}
