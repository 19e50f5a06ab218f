using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EvteMex;
using GaltaVex.Models;
using GaltaVex.ViewModels;
using GaltaVex.Views;
using TalkBase;

namespace GaltaVex.Controls
{
    /// <summary>
    /// RecentListBox.xaml 的交互逻辑：最近会话列表（置顶的在前，其余按最后消息时间）
    /// </summary>
    public partial class RecentListBox : UserControl
    {
        //锁对象，进行线程同步
        private object locker = new object();

        /// <summary>
        /// 只有一个目录，最近会话都在 RecentListModels[0].RecentList 中（转发窗口也读它）。
        /// </summary>
        internal RecentListViewModel PageDataContext
        {
            get;
            set;
        }

        /// <summary>
        /// 最近会话的各项
        /// </summary>
        internal ObservableObject<RecentContactModel> Items
        {
            get { return this.PageDataContext.RecentListModels[0].RecentList; }
        }

        public RecentListBox()
        {
            this.InitializeComponent();
            this.PageDataContext = new RecentListViewModel();
            this.PageDataContext.RecentListModels = new ObservableObject<RecentListModel>();
            RecentListModel recentListModel = new RecentListModel();
            recentListModel.IsExpanded = true;
            this.PageDataContext.RecentListModels.Add(recentListModel);
            this.DataContext = this.PageDataContext;
            this.searchUserListBox.IsClick4Recent = true;
        }

        #region 最后一句话
        /// <summary>
        /// 某单元有了新的最后一句话：移到列表前面（置顶的之后）。isRead 为 false 且不是当前聊天时，未读数加一。
        /// </summary>
        internal void LastWordChanged(IUnit unit, string lastWords, bool isRead)
        {
            if (unit == null)
            {
                return;
            }
            lock (this.locker)
            {
                RecentContactModel model = this.GetOrAddModel(unit);
                model.LastWords = lastWords;
                if (!isRead && App.MainWindow.PageDataContext.CurChatID != unit.ID)
                {
                    int count = App.MainWindow.UnReadMsgCount.Get(unit.ID) + 1;
                    App.MainWindow.UnReadMsgCount.Add(unit.ID, count);
                    model.UnReadCount = count;
                    App.MainWindow.SetRedDot4UnReadMsg(true);
                }
                this.MoveToFront(model);
            }
        }

        /// <summary>
        /// 从搜索结果、群列表或组织结构中点开某单元：放入最近会话并清掉它的未读数。
        /// </summary>
        internal void AddRecent4SearchClick(IUnit unit)
        {
            if (unit == null)
            {
                return;
            }
            lock (this.locker)
            {
                RecentContactModel model = this.GetOrAddModel(unit);
                this.MoveToFront(model);
                this.ClearUnRead(model);
            }
        }
        /// <summary>
        /// 改变已在最近会话中的某项的最后一句话（不改变顺序与未读数）。
        /// </summary>
        internal void UpdateRecent4ID(string unitID, string lastWords)
        {
            RecentContactModel model = this.Items.Find(p => p.ID == unitID);
            if (model != null)
            {
                model.LastWords = lastWords;
            }
        }
        #endregion

        #region 移除与刷新
        internal void RemoveUnit(string unitID)
        {
            lock (this.locker)
            {
                RecentContactModel model = this.Items.Find(p => p.ID == unitID);
                if (model == null)
                {
                    return;
                }
                this.Items.Remove(model);
                App.MainWindow.UnReadMsgCount.Remove(unitID);
                this.RefreshRedDot();
            }
        }

        /// <summary>
        /// 好友的资料（名称、备注、头像）改变后，重建该项。
        /// </summary>
        internal void UpdateUserInfo(string userID)
        {
            lock (this.locker)
            {
                RecentContactModel old = this.Items.Find(p => p.ID == userID);
                ZaltaVex user = App.ResourceCenter.ClientGlobalCache.GetUser(userID);
                if (old == null || user == null)
                {
                    return;
                }
                RecentContactModel model = this.CreateModel(user);
                model.LastWords = old.LastWords;
                model.UnReadCount = old.UnReadCount;
                int index = this.IndexOf(old);
                this.Items.Remove(old);
                this.Items.Insert(index, model);
            }
        }

        /// <summary>
        /// 重新按置顶排序（置顶列表可能在别处改过）。
        /// </summary>
        internal void RefreshList()
        {
            lock (this.locker)
            {
                List<RecentContactModel> models = new List<RecentContactModel>();
                foreach (RecentContactModel model in this.Items)
                {
                    models.Add(model);
                }
                // 逆序逐个移到前面，同类中保持原来的先后
                for (int i = models.Count - 1; i >= 0; i--)
                {
                    if (this.IsTop(models[i].ID))
                    {
                        this.Items.Remove(models[i]);
                        this.Items.Insert(0, models[i]);
                    }
                }
            }
        }

        /// <summary>
        /// 最近会话的前 count 个ID（存入本地缓存）。
        /// </summary>
        internal List<string> GetRecentUserList(int count)
        {
            List<string> list = new List<string>();
            lock (this.locker)
            {
                foreach (RecentContactModel model in this.Items)
                {
                    if (list.Count >= count)
                    {
                        break;
                    }
                    list.Add(model.ID);
                }
            }
            return list;
        }

        internal bool IsAnyItemSelected(string unitID)
        {
            return this.Items.Find(p => p.ID == unitID) != null;
        }
        #endregion

        #region 置顶与免打扰
        /// <summary>
        /// 置顶或取消置顶：置顶的移到最前，取消的移到置顶项之后。
        /// </summary>
        internal void FillColor(string unitID, bool isTop)
        {
            lock (this.locker)
            {
                RecentContactModel model = this.Items.Find(p => p.ID == unitID);
                if (model == null)
                {
                    return;
                }
                model.IsTop = isTop;
                this.MoveToFront(model);
            }
        }

        /// <summary>
        /// 按主窗体的免打扰列表刷新该项的免打扰标记。
        /// </summary>
        internal void FillColorBack(string unitID)
        {
            RecentContactModel model = this.Items.Find(p => p.ID == unitID);
            if (model != null)
            {
                model.IsNotDisturb = App.MainWindow.DontDisTurbList.Contains(unitID);
            }
        }
        #endregion

        #region 私有方法
        private RecentContactModel GetOrAddModel(IUnit unit)
        {
            RecentContactModel model = this.Items.Find(p => p.ID == unit.ID);
            if (model == null)
            {
                model = this.CreateModel(unit);
                model.UnReadCount = App.MainWindow.UnReadMsgCount.Get(unit.ID);
                this.Items.Add(model);
            }
            return model;
        }

        private RecentContactModel CreateModel(IUnit unit)
        {
            RecentContactModel model;
            if (unit.IsUser)
            {
                model = new RecentContactModel(App.ResourceCenter.ClientGlobalCache.GetUser(unit.ID), true);
            }
            else
            {
                model = new RecentContactModel(App.ResourceCenter.ClientGlobalCache.GetGroup(unit.ID, false));
            }
            model.IsRecentlist = true;
            model.IsTop = this.IsTop(unit.ID);
            model.IsNotDisturb = App.MainWindow.DontDisTurbList != null && App.MainWindow.DontDisTurbList.Contains(unit.ID);
            return model;
        }

        private bool IsTop(string unitID)
        {
            return App.MainWindow.TopChatList != null && App.MainWindow.TopChatList.Contains(unitID);
        }

        private int IndexOf(RecentContactModel model)
        {
            for (int i = 0; i < this.Items.Count; i++)
            {
                if (this.Items[i] == model)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// 置顶的项移到最前；其余的移到所有置顶项之后。
        /// </summary>
        private void MoveToFront(RecentContactModel model)
        {
            this.Items.Remove(model);
            int index = 0;
            if (!this.IsTop(model.ID))
            {
                while (index < this.Items.Count && this.IsTop(this.Items[index].ID))
                {
                    index++;
                }
            }
            this.Items.Insert(index, model);
        }

        private void ClearUnRead(RecentContactModel model)
        {
            model.UnReadCount = 0;
            App.MainWindow.UnReadMsgCount.Remove(model.ID);
            this.RefreshRedDot();
        }

        private void RefreshRedDot()
        {
            App.MainWindow.SetRedDot4UnReadMsg(App.MainWindow.UnReadMsgCount.Count > 0);
        }
        #endregion

        #region 界面事件
        /// <summary>
        /// 单击某项：打开聊天并清掉未读数
        /// </summary>
        private void RecentItem_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            RecentContactModel model = (sender as FrameworkElement).DataContext as RecentContactModel;
            if (model == null)
            {
                return;
            }
            this.ClearUnRead(model);
            MainWindow.ChatFormController.GetForm(model.ID, true);
        }

        private void UserSearchTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            string searchText = ((TextBox)sender).Text.Trim();
            // 输入时只隐藏提示，回车才搜索；清空后恢复列表
            if (!string.IsNullOrEmpty(searchText))
            {
                UserListSearchTips.Visibility = Visibility.Collapsed;
                return;
            }
            UserListSearchTips.Visibility = Visibility.Visible;
            scrollViewer.Visibility = Visibility.Visible;
            searchUserListBox.Visibility = Visibility.Collapsed;
            searchTip.Visibility = Visibility.Collapsed;
        }

        private void UserSearchTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            string searchText = this.UserSearchTextBox.Text.Trim();
            if (e.Key != Key.Return || string.IsNullOrEmpty(searchText))
            {
                return;
            }
            scrollViewer.Visibility = Visibility.Collapsed;
            searchUserListBox.Visibility = Visibility.Visible;
            searchUserListBox.SearchUserWithStr(searchText, true);
            searchTip.Visibility = ExtenseMethod.GetVisibility(!searchUserListBox.ExistValue);
        }

        private void TextBlock_MouseUp(object sender, MouseButtonEventArgs e)
        {
            this.UserSearchTextBox.Text = "";
            App.MainWindow.RecentBtn.Focus();
        }
        #endregion
    }
}
