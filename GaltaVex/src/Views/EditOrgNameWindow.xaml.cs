/*
 * A modal dialog that edits a name. It starts with the old name shown and selected. OK trims the
 * text and closes with DialogResult false if the text is unchanged. It keeps the dialog open if
 * the text holds a space or "||", and otherwise closes with true so the caller can read NewName.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace GaltaVex.Views
{
    /// <summary>
    /// EditOrgNameWindow.xaml 的交互逻辑
    /// </summary>
    public partial class EditOrgNameWindow : Window
    {
        private string oldName = "";   
        /// <summary>
        /// Set on every OK click, so it only holds an accepted name when DialogResult is true.
        /// </summary>
        public  string NewName { get { return this.newName; } }
        private string newName = "";

        public EditOrgNameWindow(string _oldName)
        {
            InitializeComponent();

            this.Initialize();

            if (string.IsNullOrEmpty(_oldName))
            {
                this.Title = "";
                this.titleTB.Text = this.Title;
            }

            this.oldName = _oldName;
            this.txb_newName.Text = this.oldName;

            this.txb_newName.SelectAll();
        }

        private void Initialize()
        {
            var workArea = SystemParameters.WorkArea;
            // This centres the window in the work area: for example, a Right of 1920 and a Width
            // of 400 give a Left of 760.
            this.Left = (workArea.Right - this.Width) / 2;
            this.Top = (workArea.Bottom - this.Height) / 2;
        }

        private void Btn_ok_Click(object sender, RoutedEventArgs e)
        {
            this.newName = this.txb_newName.Text.Trim();

            // The text is trimmed before this check, so an entry of " abc " against an old name of
            // "abc" counts as unchanged.
            if (this.newName == this.oldName)
            {
                this.DialogResult = false;
                this.Close();
                return;
            }

            // Trim has already removed outer spaces, so this only catches inner ones.
            if (this.newName.Contains(" ") || this.newName.Contains("||"))
            {
                EvteMex.CommonHelper.ShowToolTip("编辑窗口");
                return;
            }

            this.DialogResult = true;
            this.Close();
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void Button_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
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
