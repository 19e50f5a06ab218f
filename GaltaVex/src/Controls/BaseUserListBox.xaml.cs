using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using EvteMex;
using GaltaVex.Models;

namespace GaltaVex.Controls
{
    /// <summary>
    /// 选择用户窗口左侧的待选用户列表：双击一项即交给 User_DoubleTapped（移到已选列表），并从本列表移走。
    /// </summary>
    public partial class BaseUserListBox : UserControl
    {
        private ObservableCollection<ZaltaVexPlus> users = new ObservableCollection<ZaltaVexPlus>();

        public event Action<ZaltaVexPlus> User_DoubleTapped;

        public BaseUserListBox()
        {
            this.InitializeComponent();
            this.listBox.ItemsSource = this.users;
        }

        /// <summary>
        /// 以 title 为标题列出 users（isCreateMember：窗口是否处于添加群成员的状态）。
        /// </summary>
        internal void Initialize(string title, List<ZaltaVex> users, bool isCreateMember)
        {
            this.titleTextBlock.Text = title;
            this.Fill(users);
        }

        /// <summary>
        /// 列出我的好友中还不在该群里的人。
        /// </summary>
        internal void Initialize4Friend(OrayGroup group)
        {
            List<ZaltaVex> friends = App.ResourceCenter.ClientGlobalCache.GetAllUser().FindAll(u => App.ResourceCenter.ClientGlobalCache.IsFriend(u.ID) && !group.MemberList.Contains(u.ID));
            this.Fill(friends);
        }

        /// <summary>
        /// 从已选列表删掉的用户回到本列表，可再次选择。
        /// </summary>
        internal void AddUser4DeleteLeftBox(string userID)
        {
            ZaltaVex user = App.ResourceCenter.ClientGlobalCache.GetUser(userID);
            if (user == null || this.users.Any(u => u.ID == userID))
            {
                return;
            }
            this.users.Insert(0, new ZaltaVexPlus(user));
        }

        private void Fill(List<ZaltaVex> list)
        {
            this.users.Clear();
            foreach (ZaltaVex user in list)
            {
                this.users.Add(new ZaltaVexPlus(user));
            }
        }

        private void listBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ZaltaVexPlus user = this.listBox.SelectedItem as ZaltaVexPlus;
            if (user == null)
            {
                return;
            }
            this.users.Remove(user);
            if (this.User_DoubleTapped != null)
            {
                this.User_DoubleTapped(user);
            }
        }
    }
}
