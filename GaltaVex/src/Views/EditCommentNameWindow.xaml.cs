/*
 * Shows a dialog for renaming a comment, prefilled with the current name. The OK handler trims the
 * input and then acts in one of three ways: an unchanged name gives DialogResult false, a name
 * containing "(" shows a tooltip and keeps the dialog open, and any other name gives DialogResult
 * true. Callers read NewName after ShowDialog.
 */
namespace GaltaVex.Views {
    using ESBasic;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    public partial class EditCommentNameWindow : Window {
        // 状态数据缓存区
        private string oldName = "";
        private string newName = "";

        public EditCommentNameWindow(string _oldName) {
            InitializeComponent();
            this.Initialize();

            this.oldName = _oldName;
            this.txb_newName.Text = this.oldName;
            // Selecting all the text lets the first keystroke replace the old name.
            this.txb_newName.SelectAll();
        }

        private void Initialize() {
            var workArea = SystemParameters.WorkArea;
            this.Left = (workArea.Right - this.Width) / 2;
            this.Top = (workArea.Bottom - this.Height) / 2;
        }

        private void Btn_ok_Click(object sender, RoutedEventArgs e) {
            // NewName is set before validation, so it holds the trimmed text even when the dialog
            // returns false.
            this.newName = this.txb_newName.Text.Trim();

            // The comparison runs after trimming, so "abc " against an old name of "abc" counts as
            // unchanged and closes with false.
            if (this.newName == this.oldName) {
                DialogResult = false;
                this.Close();
                return;
            }
            if (this.newName.Contains("(") || this.newName.Contains("(")) {
                EvteMex.CommonHelper.ShowToolTip("备注中不能包含\"(\"！");
                return;
            }
            DialogResult = true;
            this.Close();
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
        }

        private void Grid_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e) {
            this.DragMove();
        }

        private void Button_PreviewMouseDown(object sender, MouseButtonEventArgs e) {
            DialogResult = false;
            this.Close();
        }

        private void Btn_cancel_Click(object sender, RoutedEventArgs e) {
            DialogResult = false;
            this.Close();
        }

        public string NewName {
            get { return this.newName; }
        }
    }
}
