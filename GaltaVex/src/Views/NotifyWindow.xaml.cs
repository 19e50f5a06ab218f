using System.ComponentModel;
using System.Windows;

namespace GaltaVex.Views
{
    /// <summary>
    /// NotifyWindow.xaml 的交互逻辑：独立窗口中的通知面板（只创建一次，关闭时隐藏以便再次显示）。
    /// </summary>
    public partial class NotifyWindow : Window
    {
        public NotifyWindow()
        {
            this.InitializeComponent();
            this.Closing += new CancelEventHandler(this.NotifyWindow_Closing);
        }

        private void NotifyWindow_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
            this.Hide();
        }
    }
}
