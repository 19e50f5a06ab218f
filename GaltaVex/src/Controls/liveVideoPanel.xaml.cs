using System.Windows.Controls;
using System.Windows.Input;

namespace GaltaVex.Controls
{
    /// <summary>
    /// liveVideoPanel.xaml 的交互逻辑
    /// </summary>
    public partial class liveVideoPanel : UserControl
    {
        #region 构造--------------------------

        public liveVideoPanel()
        {
            // Loads the XAML; before this, VideoView, noPlayerVideo and the restore button's
            // PreviewMouseUp handler do not exist.
            InitializeComponent();
        }
        #endregion

        /// <summary>
        /// 面板的播放器，即 VideoView 上设置的 MediaPlayer
        /// </summary>
        public LibVLCSharp.Shared.MediaPlayer mediaPlayer
        {
            get { return this.VideoView.MediaPlayer; }
        }

        /// <summary>
        /// 恢复会议界面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            ((GaltaVex.Views.MainWindow)App.MainWindow).LiveSetSize(false);
        }

    }

}
