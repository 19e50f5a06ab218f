/*
 * A dialog for editing a group's display name and announcement. The groupID constructor loads the
 * group from the global cache and fills both text boxes. The save handler first checks that the
 * client is online, then rejects a blank name. Otherwise it sends the new values through
 * ClientOutter and asks an open back-management window to refresh that group. The window closes
 * after saving unless the name was blank.
 */
using EvteMex;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;


namespace GaltaVex.BackManagement
{
    public partial class EditGroupName : Window
    {
        /// <summary>
        /// Set only by the groupID constructor; the save handler reads its ID.
        /// </summary>
        OrayGroup group;
        public  EditGroupName()
        {
            InitializeComponent();
        }
        public EditGroupName(string groupID)
        {
            InitializeComponent();
            group = App.ResourceCenter.ClientGlobalCache.GetGroup(groupID, true);
            groupName.Text = group.DisplayName; 
            groupAccoune.Text = group.Announce;
        }

        private void Button_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void Button_PreviewMouseDown_1(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void Button_PreviewMouseDown_2(object sender, MouseButtonEventArgs e)
        {
            // The finally block closes the window unless this is set, and only the blank-name path
            // sets it, so the offline return also closes.
            bool keepOpen = false;
            try
            {
                if (!App.WhetherOnline())
                {
                    return;
                }

                this.Cursor = Cursors.Wait;
                // The name is trimmed first, so "   " becomes "" and is rejected without calling
                // the server.
                if (String.IsNullOrEmpty(groupName.Text.Trim()))
                {
                    CommonHelper.ShowToolTip("请输入讨论组名称");
                    groupName.ScrollToEnd();
                    keepOpen = true;
                    return;
                }


                App.ResourceCenter.ClientOutter.ChangeGroupInfo(group.ID, groupName.Text.Trim(), groupAccoune.Text.Trim());
                CommonHelper.ShowToolTip("修改讨论组信息成功。");
                // The list is refreshed only when the back-management window exists, and it is
                // passed a one-item list holding this group's ID.
                if (App.MainWindow.BackMain != null)
                {
                    List<String> groupnames = new List<string>();
                    groupnames.Add(group.ID);
                    ((BackMainWindow)App.MainWindow.BackMain).groupBack.GroupInfoChange(groupnames);
                }
            }
            catch (Exception ex)
            {
                // The error is logged and its message shown, and the finally block still closes
                // the window.
                GlobalResourceManager.Logger.Log(ex, "EditGroup", ESBasic.Loggers.ErrorLevel.Standard);
                CommonHelper.ShowToolTip(ex.Message);
            }
            finally
            {
                this.Cursor = Cursors.Arrow;
                if (!keepOpen)
                {
                    this.Close();
                }
            }
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws if the left button is no longer pressed, so the exception is
                // swallowed.
                this.DragMove();
            }
            catch { }
        }
    }
}
