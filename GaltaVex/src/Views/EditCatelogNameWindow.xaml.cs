/*
 * Edits a group name in a modal dialog. The OK handler trims the text and closes without accepting
 * when it equals the old name. It accepts the name by setting DialogResult true when it has no
 * space or '#', and otherwise shows a tooltip and stays open. Callers read NewName after
 * ShowDialog returns true.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EvteMex;

namespace GaltaVex.Views
{
	/// <summary>
	/// EditCatelogNameWindow.xaml 的交互逻辑
	/// </summary>
	public partial class EditCatelogNameWindow : Window
	{
		private string oldName;

		private string newName;

		public string NewName => this.newName;

		public EditCatelogNameWindow()
		{
			this.newName = "";
			this.oldName = "";
			InitializeComponent();
			Initialize();
			this.Title = "编辑分组名";
		}

		public EditCatelogNameWindow(string _oldName)
		{
			this.newName = "";
			this.oldName = _oldName;
			base.WindowStartupLocation = WindowStartupLocation.CenterScreen;
			InitializeComponent();
			Initialize();
			this.Title = "编辑分组";
			this.txb_newName.Text = this.oldName;
			// Selecting the prefilled name lets typing replace it at once.
			this.txb_newName.SelectAll();
		}

		private void Initialize()
		{
			Rect workArea = SystemParameters.WorkArea;
			this.Left = (workArea.Right - this.Width) / 2.0;
			this.Top = (workArea.Bottom - this.Height) / 2.0;
		}

		private void btn_ok_Click_1(object sender, RoutedEventArgs e)
		{
			this.newName = this.txb_newName.Text.Trim();
			// Example: old name "A", input " A " trims to "A", so the window closes and ShowDialog
			// returns false.
			if (this.newName == this.oldName)
			{
				base.Close();
				return;
			}
			if (!this.newName.Contains(" ") && !this.newName.Contains("#"))
			{
				base.DialogResult = true;
				base.Close();
				return;
			}
			CommonHelper.ShowToolTip("分组名中不可包含空格和“#”符号");
		}

		private void Button_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			base.Close();
		}

		private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			base.DragMove();
		}

		private void btn_cancel_Click_1(object sender, RoutedEventArgs e)
		{
			base.Close();
		}
	}
}
