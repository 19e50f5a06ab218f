/*
 * Acts as a small dialog for picking a group name from a list, with the current group preselected
 * in the combo box. OK stores the selected name for NewName and closes with DialogResult true.
 * Cancel and the other close button end with DialogResult false, and dragging the grid moves the
 * window.
 */
using GaltaVex.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GaltaVex.Views
{
    /// <summary>
    /// FriendCatelogSelectorWindow.xaml 的交互逻辑
    /// </summary>
    public partial class FriendCatelogSelectorWindow : Window
    {
        //Properties
        /// <summary>
        /// 旧分组名称。
        /// </summary>
        private string oldCatelogName;
        /// <summary>
        /// 新分组名称。
        /// </summary>
        public string NewName
        {
            get
            {
                // Stays null unless OK was pressed with a selection, so read it only after
                // ShowDialog returns true.
                return newCatelogName;
            }
        }
        private string newCatelogName;

        //Constructors
        public FriendCatelogSelectorWindow(string _oldCatelogName, System.Collections.Generic.List<string> catelogNameList)
        {
            this.InitializeComponent();
            // Centering uses the Height and Width already set at this point.
            this.Initialize();

            this.oldCatelogName = _oldCatelogName;
            this.comboBox.ItemsSource = catelogNameList;
            // If the old name is not in the list, nothing is selected and OK does nothing until
            // the user picks one.
            this.comboBox.SelectedItem = this.oldCatelogName;
        }

        //Private Methods
        /// <summary>
        /// 初始化。
        /// </summary>
        private void Initialize()
        {
            //窗口在屏幕中间显示。
            if (true)
            {
                Rect rc = SystemParameters.WorkArea;//获取工作区大小
                // Example: work area bottom 1040 and height 300 give Top 370.
                this.Top = (rc.Bottom - this.Height) / 2;
                this.Left = (rc.Right - this.Width) / 2;
            }
        }

        //Events
        private void Btn_ok_Click(object sender, RoutedEventArgs e)
        {
            // With no selection, OK leaves the window open and NewName unchanged.
            if (this.comboBox.SelectedItem != null)
            {
                this.newCatelogName = this.comboBox.SelectedItem.ToString();
                this.DialogResult = true;
                this.Close();
            }
        }
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }
        private void Grid_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            // DragMove works only while the left button is pressed, so this must stay on a
            // left-button-down event.
            this.DragMove();
        }
        private void Button_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Any mouse button pressed on this button cancels the dialog, before a click would
            // fire.
            this.DialogResult = false;
            this.Close();
        }
        private void Btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}
