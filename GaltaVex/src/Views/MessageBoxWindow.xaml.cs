using System.Windows;
using System.Windows.Input;

namespace GaltaVex.Views
{
    /// <summary>
    /// 消息框的按钮组合
    /// </summary>
    public enum ButtonEnum
    {
        Ok,
        YesNo
    }

    /// <summary>
    /// 消息框被点的按钮
    /// </summary>
    public enum ButtonResult
    {
        None,
        Yes,
        No
    }

    /// <summary>
    /// 提示/确认消息框：确定（或“是”）返回 DialogResult 为 true、ButtonResult 为 Yes；取消为 false、No。
    /// </summary>
    public partial class MessageBoxWindow : Window
    {
        public MessageBoxWindow(string content) : this("提示", content, ButtonEnum.Ok)
        {
        }

        public MessageBoxWindow(string title, string content, ButtonEnum buttonEnum)
        {
            this.InitializeComponent();
            this.titleTextBlock.Text = title;
            this.contentTextBlock.Text = content;
            if (buttonEnum == ButtonEnum.YesNo)
            {
                this.yesBtn.Content = "是";
                this.noBtn.Content = "否";
            }
            else
            {
                this.noBtn.Visibility = Visibility.Collapsed;
            }
        }

        public ButtonResult ButtonResult { get; private set; } = ButtonResult.None;

        /// <summary>
        /// 显示一个只有确定按钮的提示框，关闭后返回。
        /// </summary>
        public static void Show(string content)
        {
            new MessageBoxWindow(content).ShowDialog();
        }

        private void yesBtn_Click(object sender, RoutedEventArgs e)
        {
            this.ButtonResult = ButtonResult.Yes;
            this.DialogResult = true;
        }

        private void noBtn_Click(object sender, RoutedEventArgs e)
        {
            this.ButtonResult = ButtonResult.No;
            this.DialogResult = false;
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }
    }
}
