/*
 * Shows a dialog that collects a reason and adds one member to a group's blacklist. The
 * constructor that takes ids stores the member and group ids and shows the member's display name.
 * The confirm handler builds a blacklist record from those ids, the current user's id and the
 * trimmed reason, and sends it. Afterwards it closes the dialog whether or not the send succeeded.
 */
using EvteMex;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GaltaVex.Views
{
    /// <summary>
    /// AddGroupBlackList.xaml 的交互逻辑
    /// </summary>
    public partial class AddGroupBlackList : Window
    {
        private string unitID;
        private string groupID;
        /// <summary>
        /// This constructor leaves both ids null and the prompt text unset.
        /// </summary>
        public AddGroupBlackList()
        {
            InitializeComponent();
        }
        public AddGroupBlackList(string _id,string _groupID)
        {
            InitializeComponent();
            var user = App.ResourceCenter.ClientGlobalCache.GetUser(_id);
            this.name.Text = "将" + "“"+user.DisplayName + "”" + "加入群黑名单";
            this.unitID = _id;
            this.groupID = _groupID;
        }
        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only a left-button press starts a window drag.
            if (e.ChangedButton != MouseButton.Left)
            {
                return;
            }
            this.DragMove();
        }

        private void CloseBtn_Click(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void Confrim(object sender, MouseButtonEventArgs e)
        {
            var reason = comment.Text.Trim();
            // Trimming first means a reason made only of spaces is rejected too.
            if (string.IsNullOrEmpty(reason))
            {
                CommonHelper.ShowToolTip("请输入拉黑原因");
                comment.Clear();
                comment.Focus();
                return;
            }

            try
            {
                this.Cursor = System.Windows.Input.Cursors.Wait;

                EvteMex.OrayGroupBlacklist groupBlacklist = new EvteMex.OrayGroupBlacklist();
                groupBlacklist.GroupID = groupID;
                groupBlacklist.MemberID = unitID;
                groupBlacklist.OperatorID = App.MainWindow.MyID;
                groupBlacklist.Reason = reason;
                App.ResourceCenter.ClientOutter.AddGroupBlacklist(groupBlacklist);
                // Marks success for the caller that opened this dialog; a failed send leaves the
                // result unset.
                this.DialogResult = true;
            }
            catch (Exception er)
            {
                CommonHelper.ShowToolTip(er.Message+"");
                GlobalResourceManager.Logger.Log(er, "AddGroupBlackList", ESBasic.Loggers.ErrorLevel.Standard);
            }
            finally
            {
                this.Cursor = System.Windows.Input.Cursors.Arrow;
                // Passes null arguments, which the close handler never reads.
                this.CloseBtn_Click(null, null);
            }
        }
    }
}
