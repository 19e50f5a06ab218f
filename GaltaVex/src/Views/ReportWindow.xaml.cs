using EvteMex;
using GaltaVex.Views;
using Telrorix.Addins;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GaltaVex.Views
{
    public partial class ReportWindow : Window
    {
        /// <summary>
        /// ID of the reported user, sent as the report's SuspecterID; it stays null when the
        /// parameterless constructor is used.
        /// </summary>
        private string unitID;
        /// <summary>
        /// Optional group ID copied into the report; it is null when the caller passes no group.
        /// </summary>
        private string groupID;
        
        public ReportWindow()
        {
            this.InitializeComponent();
        }

        public ReportWindow(string id, string groupid = null)
        {
            this.InitializeComponent();
            this.unitID = id;
            this.groupID = groupid;
            // Looks the reported user up in the client's global cache so the label can show their
            // display name.
            ZaltaVex user = App.ResourceCenter.ClientGlobalCache.GetUser(id);
            this.reportPerson.Text = "针对用户： " + user.DisplayName + " ";
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Lets the window be dragged by pressing the mouse on the grid.
            this.DragMove();
        }

        private void CloseBtn_Click(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void Confrim(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.Cursor = Cursors.Wait;
                // Trimming strips leading and trailing whitespace from the comment before it is
                // sent.
                string comment2 = comment.Text.Trim();
                Report report = new Report();
                report.OperatorID = App.MainWindow.MyID;
                report.SuspecterID = this.unitID;
                report.GroupID = this.groupID;
                report.Comment2 = comment2;
                // If this call throws, the success tooltip is skipped and the catch block shows
                // the exception message instead.
                App.ResourceCenter.ClientOutter.AddReport(report);
                CommonHelper.ShowToolTip("您已举报成功。");
            }
            catch (Exception ex)
            {
                CommonHelper.ShowToolTip(ex.Message);
                GlobalResourceManager.Logger.Log(ex, "举报窗口关闭异常", ESBasic.Loggers.ErrorLevel.Standard);
            }
            finally
            {
                // Runs on success and failure alike, so the wait cursor is always restored and the
                // window closes even when the report fails.
                this.Cursor = Cursors.Arrow;
                this.Close();
            }
        }
    }
}
