/*
 * A WPF dialog that, once built, places itself in the centre of the desktop work area and closes
 * when either of its two buttons is clicked. It also exposes two callback properties and two
 * events for callers to attach to.
 */
using OMCS.Passive;
using System;
using System.Windows;

namespace GaltaVex.Views
{
    /// <summary>
    /// ComfirmWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ComfirmWindow : Window
    {
        /// <summary>
        /// 托管是否同意请求的对象。
        /// </summary>
        public ESBasic.CbGeneric<bool> AudioRequestAnswerd { get; internal set; }

        /// <summary>
        /// 用于托管“录制结束”事件的对象。
        /// </summary>
        public ESBasic.CbGeneric AudioTerminated { get; internal set; }

        #region 事件定义
        public event EventHandler ComfirmHandler;

        public event EventHandler CancelHandler;
        #endregion

        public ComfirmWindow()
        {
            this.InitializeComponent();

            // Runs after InitializeComponent so that Width and Height already hold their XAML
            // values when the position is computed.
            this.Initialize();
        }
        /// <summary>
        /// 窗口展示的ui初始化内容，简单绑定了一个确定与取消按钮
        /// </summary>
        private void comfirmBtn_Click(object sender, RoutedEventArgs e)
        {
            //可以根据此ui样式，自定义自己的界面
            this.Close();
        }
        /// <summary>
        /// 窗口展示的ui初始化内容，简单绑定了一个确定与取消按钮
        /// </summary>
        private void cancelBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        internal void Init(string title, System.Windows.Forms.Control displayedPanel)
        {
        }
        /// <summary>
        /// 设定窗口展示居中
        /// </summary>
        internal void Initialize()
        {
            var workArea = System.Windows.SystemParameters.WorkArea;
            // For example, a work area with Right 1920 and a width of 400 gives Left = (1920 -
            // 400) / 2 = 760.
            Left = (workArea.Right - Width) / 2;
            Top = (workArea.Bottom - Height) / 2;
        }
    }
}
