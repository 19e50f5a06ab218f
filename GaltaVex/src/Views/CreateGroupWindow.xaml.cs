using System;
using System.Collections.Generic;
using System.Windows;
using EvteMex;

namespace GaltaVex.Views
{
    /// <summary>
    /// CreateGroupWindow.xaml 的交互逻辑：创建群并邀请好友。创建成功后 Group 为新群，否则为 null。
    /// </summary>
    public partial class CreateGroupWindow : Window
    {
        private OrayGroup group = null;

        public CreateGroupWindow()
        {
            this.InitializeComponent();
            List<ZaltaVex> friends = new List<ZaltaVex>();
            ZaltaVex currentUser = App.ResourceCenter.ClientGlobalCache.CurrentUser;
            foreach (ZaltaVex user in App.ResourceCenter.ClientGlobalCache.GetAllUser())
            {
                if (user.ID != currentUser.ID && currentUser.IsFriend(user.ID))
                {
                    friends.Add(user);
                }
            }
            this.friendBox.ItemsSource = friends;
        }

        /// <summary>
        /// 新创建的群（窗口关闭时读取）。
        /// </summary>
        public OrayGroup Group
        {
            get { return this.group; }
        }

        private void Btn_ok_Click(object sender, RoutedEventArgs e)
        {
            string groupID = this.groupIDBox.Text.Trim();
            string name = this.groupNameBox.Text.Trim();
            if (string.IsNullOrEmpty(groupID) || string.IsNullOrEmpty(name))
            {
                CommonHelper.ShowToolTip("群帐号和群名称不能为空");
                return;
            }
            if (App.ResourceCenter.ClientGlobalCache.GetGroup(groupID, true) != null)
            {
                CommonHelper.ShowToolTip("该群帐号已存在");
                return;
            }
            // 创建者自己也是成员
            List<string> members = new List<string>();
            members.Add(App.ResourceCenter.CurrentUserID);
            foreach (ZaltaVex user in this.friendBox.SelectedItems)
            {
                members.Add(user.ID);
            }
            try
            {
                App.ResourceCenter.ClientOutter.CreateGroup(groupID, name, this.announceBox.Text.Trim(), members, this.isPrivateBox.IsChecked == true);
                this.group = App.ResourceCenter.ClientGlobalCache.GetGroup(groupID, true);
                this.Close();
            }
            catch (Exception ex)
            {
                GlobalResourceManager.Logger.Log(ex, "CreateGroupWindow.Btn_ok_Click", ESBasic.Loggers.ErrorLevel.Standard);
                CommonHelper.ShowToolTip(ex.Message);
            }
        }

        private void Btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
