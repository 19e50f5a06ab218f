/*
 * A window that tests the current user's own camera and microphone by connecting both connectors
 * under the user's login ID. The constructor subscribes the frame and connect-ended handlers
 * before calling BeginConnect. Each handler updates the window through the application dispatcher.
 * Camera frames become bitmaps that are flipped, shown in the camera image and then freed. Closing
 * the window disconnects both connectors.
 */
using OMCS.Passive;
using OMCS.Passive.Video;
using System.Windows;
using System.Windows.Input;

namespace GaltaVex.Views
{
    /// <summary>
    /// DeviceTest.xaml 的交互逻辑
    /// </summary>
    public partial class DeviceTest : Window
    {

        DynamicCameraConnector cameraConnector;
        OMCS.WPF.MicrophoneConnector microphoneConnector;
        public DeviceTest()
        {
            InitializeComponent();
            cameraConnector = new DynamicCameraConnector();
            cameraConnector.NewFrameReceived += this.CameraConnector_NewFrameReceived;
            microphoneConnector = new OMCS.WPF.MicrophoneConnector();
            this.cameraConnector.ConnectEnded += this.CameraConnector_ConnectEnded;
            this.microphoneConnector.ConnectEnded += MicrophoneConnector_ConnectEnded;
            string loginName = App.PassiveEngine.CurrentUserID;
            var clientType =  App.PassiveEngine.CurrentClientType;
            // The login ID combines the current user ID with the client type, so the connectors
            // address this client's own devices.
            loginName = ESFramework.MSideHelper.ConstructLoginID(loginName, clientType);
           
            // The handlers are attached above before connecting, so an early frame or result is
            // not missed.
            cameraConnector.BeginConnect(loginName);
            microphoneConnector.BeginConnect(loginName);
        }

        private  void CameraConnector_NewFrameReceived(byte[] data)
        {
            // The frame is read as RGB24 pixels at the connector's current video width and height.
            System.Drawing.Image img = ESBasic.Helpers.ImageHelper.ConstructRGB24Bitmap(data, this.cameraConnector.VideoSize.Width, this.cameraConnector.VideoSize.Height);
            // Rotate180FlipX equals a vertical flip, so the image is turned upside down without
            // being mirrored left to right.
            img.RotateFlip(System.Drawing.RotateFlipType.Rotate180FlipX);
            Application.Current.Dispatcher.Invoke(()=> 
            {
                this.camera.Source = img.GetImageSource();
            });
            // Dispatcher.Invoke is synchronous, so the image source has already been built before
            // the bitmap is disposed here.
            img.Dispose();
        }

        private void CameraConnector_ConnectEnded(ConnectResult obj)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                // A failure shows the enum field's description text after the error message.
                this.videoResult.Text = obj == ConnectResult.Success ? "远程视频正常." : "远程视频设备异常.:" + ESBasic.EnumDescription.GetFieldText(obj);
            });
        }

        private void MicrophoneConnector_ConnectEnded(ConnectResult obj)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                this.audioResult.Text = obj == ConnectResult.Success ? "麦克风正常." : "麦克风异常.:" + ESBasic.EnumDescription.GetFieldText(obj);
            });
        }

        /// <summary>
        /// Button_PreviewMouseDown
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Grid_MouseLeftButtonDown
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Lets the user drag the window by pressing on the grid.
            this.DragMove();
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
            this.cameraConnector.Disconnect();
            this.cameraConnector.Dispose();
            this.microphoneConnector.Disconnect();
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
