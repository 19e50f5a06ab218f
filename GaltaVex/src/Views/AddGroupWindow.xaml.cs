/*
 * Dialog for asking to join a group. Its fields are filled from the given group, and the window is
 * centred on the desktop work area. OK looks the group up through the client, stops with a tooltip
 * if the group is missing or the current user is already a member, and otherwise sends the join
 * request with the comment. DialogResult is true only after a request is sent.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EvteMex;

namespace GaltaVex.Views
{
    /// <summary>
    /// AddGroupWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AddGroupWindow : Window
    {
        private OrayGroup group;
        public AddGroupWindow(OrayGroup group)
        {
            InitializeComponent();
            this.Initialize(group);
        }

        private void Initialize(OrayGroup group)
        {
            this.group = group;
            // Drops the first character of the ID, so the ID must have at least one character; for
            // example "x42" shows "42".
            this.tb_id.Text = group.ID.Substring(1);
            this.tb_name.Text = group.Name;
            Rect r = SystemParameters.WorkArea;
            // Example: a work area 1920 wide and a window 400 wide give Left = (1920 − 400) / 2 =
            // 760.
            this.Left = (r.Right - this.Width) / 2;
            this.Top = (r.Bottom - this.Height) / 2;
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            // The stored full ID is used, not the edited textbox text.
            String id = (String)group.ID;
            if (id.Length == 0)//不能申请空
            {
                CommonHelper.ShowToolTip(App.GetString(9116));
                return;
            }
            //群不存在
            try
            {
                // A null result means no group has this ID.
                TalkBase.IGroup groupData = (TalkBase.IGroup)App.ResourceCenter.ClientOutter.SearchGroup(id);
                Boolean null_flag = groupData == null;
                if (null_flag)
                {
                    CommonHelper.ShowToolTip(App.GetString(9136));
                    return;
                }
                //已在组内
                Boolean contain_flag = groupData.MemberList.Contains((String)App.ResourceCenter.CurrentUserID);
                if (contain_flag)
                {
                    CommonHelper.ShowToolTip(App.GetString(9150));
                    return;
                }

                String com = (String)this.textbox_comment.Text.Trim();
                App.ResourceCenter.ClientOutter.RequestAddGroup(id, com);
                this.DialogResult = true;
                this.Close();
            }
            catch (Exception ex)
            {
                // The exception message is appended to the localized prefix, and the dialog stays
                // open.
                CommonHelper.ShowToolTip(App.GetString(9168)+ex.Message);
            }
            
        }

        private void Button_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Closes without setting DialogResult.
            this.Close();
        }
    }
}
