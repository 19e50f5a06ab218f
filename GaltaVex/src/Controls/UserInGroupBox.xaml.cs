/*
 * Shows a group's members as a tree with a single catalog node, filled from the group's member
 * list and kept current through AddUser, DeleteUser and UpdateUser. Initialize must run first. It
 * stores the resource center, the parent chat box and the group, and creates the catalog entry in
 * friendManager. It then adds the current user ahead of the other members and binds the data. The
 * three member methods share locker and all edit the same ObservableObject lists that BindSource
 * wraps in a new FriendListViewModel, while the click handlers act on the DataContext of the
 * clicked element.
 */
using ESBasic.Loggers;
using ESBasic.ObjectManagement.Managers;
using EvteMex;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TalkBase;
using TalkBase.Client;
using GaltaVex.Models;
using GaltaVex.ViewModels;
using GaltaVex.Views;

namespace GaltaVex.Controls
{
    /// <summary>
    /// UserInGroupBox.xaml 的交互逻辑
    /// </summary>
    public partial class UserInGroupBox : UserControl
    {
        private OrayGroup currentGroup;
        private ResourceCenter<ZaltaVex, OrayGroup, OrayOrganization> resourceCenter;
        private GroupChatBox par;
        /// <summary>
        /// Maps a catalog name to its model; catalogName is the only key ever added, so every
        /// lookup here uses it.
        /// </summary>
        private ObjectManager<string, FriendListModel> friendManager = new ObjectManager<string, FriendListModel>();
        private ObjectManager<string, GroupBan> groupBanManager = new ObjectManager<string, GroupBan>();
        private string catalogName;
        /// <summary>
        /// Guards the member lists so AddUser, DeleteUser and UpdateUser don't interleave their
        /// edits.
        /// </summary>
        private object locker;
        public UserInGroupBox()
        {
            InitializeComponent();
            // Fixed catalog key; every member goes under this one node.
            this.catalogName = "全部成员";
            this.locker = new object();
            
        }
        private void TreeView_DoubleTapped(object sender, RoutedEventArgs e)
        {
            // The clicked element's DataContext is the bound item; only a ZaltaVexPlus opens a
            // chat, and any other item is ignored.
            object a = (e.Source as FrameworkElement).DataContext;
            bool flag = !(a is ZaltaVexPlus);
            if (!flag)
            {
                ZaltaVexPlus p = (ZaltaVexPlus)a;
                CommonHelper.MoveToChat(p);
                p = null;
            }
        }
        public void Initialize(OrayGroup orayGroup, GroupChatBox par)
        {
            this.resourceCenter = App.ResourceCenter;
            this.par = par;
            this.currentGroup = orayGroup;           
            // The catalog must exist before AddUser, which fetches it by name without checking for
            // it.
            this.AddCatalogName(this.catalogName);
            // The current user is added first so it heads the list; the loop then skips its ID,
            // and AddUser's duplicate check would drop it anyway.
            this.AddUser(new ZaltaVexPlus(this.resourceCenter.ClientGlobalCache.CurrentUser));
            foreach (string item in this.currentGroup.MemberList)
            {
                bool flag4 = item == this.resourceCenter.ClientGlobalCache.CurrentUser.UserID;
                if (flag4)
                {
                    continue;
                }
                // IDs the cache can't resolve come back null and are left out of the tree.
                ZaltaVex u = this.resourceCenter.ClientGlobalCache.GetUser(item);
                bool flag3 = u != null;
                if (flag3)
                {
                    this.AddUser(new ZaltaVexPlus(u));
                }
            }
            // Binding happens once, after all members are in.
            this.BindSource();
        }
        //绑定数据
        private void BindSource()
        {
            // A new view model is built from the manager's current contents on each call, so
            // calling this again, as UpdateUser does, rebinds the whole tree.
            FriendListViewModel plm = new FriendListViewModel
            {
                FriendListModels = new ObservableObject<FriendListModel>(this.friendManager.GetAll())
            };
            // With no catalog there is nothing to expand.
            bool flag2 = plm.FriendListModels.Any<FriendListModel>();
            if (flag2)
            {
                plm.FriendListModels[0].IsExpanded = true;
            }
            
            this.DataContext = plm;
            ExtenseMethod.ExpandFirstNode(this.treeView);
        }
        //添加默认目录
        private void AddCatalogName(string catalogName)
        {
            // Adding an existing name does nothing, so the first model and its members are kept.
            bool flag2 = !this.friendManager.Contains(catalogName);
            if (flag2)
            {
                this.friendManager.Add(catalogName, new FriendListModel
                {
                    
                    CatalogName = catalogName,
                    UserList = new ObservableObject<ZaltaVexPlus>()
                });
            }
        }
        //添加成员
        public void AddUser(ZaltaVexPlus user)
        {
            bool flag = false;
            try
            {
                // The ref flag becomes true only when the lock is actually taken, so finally
                // releases it only in that case.
                Monitor.Enter(this.locker, ref flag);
                // Entries are matched by ID: adding a user whose ID is already listed leaves the
                // list unchanged.
                bool flag2 = this.friendManager.Get(this.catalogName).UserList.Find((ZaltaVexPlus x) => x.ID == user.ID) == null;
                if (flag2)
                {
                    this.friendManager.Get(this.catalogName).UserList.Add(user);
                }
            }
            finally
            {
                if (flag)
                {
                    Monitor.Exit(this.locker);
                }
            }
        }
        //删除指定成员
        public void DeleteUser(string userID)
        {
            bool flag = false;
            try
            {
                Monitor.Enter(this.locker, ref flag);
                // Searches every catalog, stopping at the first match.
                List<FriendListModel> fl = this.friendManager.GetAll();
                foreach (FriendListModel flm in fl)
                {
                    using (IEnumerator<ZaltaVexPlus> enumerator2 = flm.UserList.GetEnumerator())
                    {
                        while (enumerator2.MoveNext())
                        {
                            ZaltaVexPlus user = enumerator2.Current;
                            bool flag2 = user.ID == userID;
                            if (flag2)
                            {
                                // Only the first matching entry is removed, and returning at once
                                // ends the enumeration before the changed list is read again;
                                // finally still releases the lock.
                                flm.UserList.Remove(user);
                                return;
                            }
                        }
                    }
                }
            }
            finally
            {
                if (flag)
                {
                    Monitor.Exit(this.locker);
                }
            }
        }
        //更新成员
        public void UpdateUser(ZaltaVex zaltaVex)
        {
            bool flag = false;
            try
            {
                Monitor.Enter(this.locker, ref flag);
                foreach (FriendListModel flm in this.friendManager.GetAll())
                {
                    for (int i = 0; i < flm.UserList.Count; i++)
                    {
                        bool flag2 = flm.UserList[i].ID != zaltaVex.ID;
                        if (!flag2)
                        {
                            // Replaces the entry at the same index with a fresh wrapper, so a
                            // member at position 2 stays at position 2, then rebinds the tree.
                            flm.UserList[i] = new ZaltaVexPlus(zaltaVex);
                            this.BindSource();
                            return;
                        }
                    }
                }
            }
            finally
            {
                if (flag)
                {
                    Monitor.Exit(this.locker);
                }
            }
        }
        //加为好友的事件
        private void AddFriend_Click(object sender, RoutedEventArgs e)
        {
            ZaltaVex p = (e.Source as FrameworkElement).DataContext as ZaltaVex;
            // Nothing happens while the current user's status is Hide; the same check guards
            // removing a ban.
            bool flag = this.resourceCenter.ClientGlobalCache.CurrentUser.UserStatus == UserStatus.Hide;
            if (!flag)
            {
                try
                {
                    bool isInBlackList = this.resourceCenter.ClientOutter.IsInHisBlackList(p.UserID);
                    if (isInBlackList)
                    {
                        CommonHelper.ShowToolTip("您被对方加入黑名单，不能再请求加为好友。");
                    }
                    else
                    {
                        // The result records whether this call prepared the user, so the
                        // preparation is undone only in that case when the dialog doesn't succeed.
                        bool flag3 = this.resourceCenter.ClientGlobalCache.PrepairUnit(p);
                        AddFriendWindow win = new AddFriendWindow(p.UserID);
                        // Counts as sent only when ShowDialog returns true and DialogResult is
                        // true; a null result counts as false.
                        bool flag4 = win.ShowDialog().GetValueOrDefault() && win.DialogResult.GetValueOrDefault();
                        if (flag4)
                        {
                            CommonHelper.ShowToolTip("请求好友信息已发送。");
                        }
                        else
                        {
                            if (flag3)
                            {
                                this.resourceCenter.ClientGlobalCache.CancelPrepairUnit(p);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure is logged at High level and its message is shown to the user.
                    GlobalResourceManager.Logger.Log(ex, "GroupManager AddFriend_Click", ErrorLevel.High);
                    CommonHelper.ShowToolTip(ex.Message);
                }
            }
        } 
        //解除成员的群禁言
        private void BanManagerRemoveBtn_Click(object sender, RoutedEventArgs e)
        {
            bool flag = this.resourceCenter.ClientGlobalCache.CurrentUser.UserStatus == UserStatus.Hide;
            if (flag)
            {
                return;
            }
            ZaltaVex zaltaVex = (e.Source as FrameworkElement).DataContext as ZaltaVex;
            // The message uses the clicked member's display name and ID from the bound row.
            string msg = string.Format(GlobalResourceManager.GetString("ChatWin_RemoveFormGroupBan"), zaltaVex.DisplayName, zaltaVex.ID);
            // The ban is lifted through ClientOutter first, then the local entry is dropped and a
            // system message is appended to the parent's chat panel.
            this.resourceCenter.ClientOutter.RemoveGroupBan4User(this.currentGroup.ID, zaltaVex.ID);
            this.groupBanManager.Remove(zaltaVex.ID);
            this.par.chatPanel2.AppendSysMessage(msg);
        }
        //点击列表项进入聊天页面
        private void Grid_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            ZaltaVex zaltaVex = (e.Source as FrameworkElement).DataContext as ZaltaVex;
            // Hands the clicked member to FormRoomManager to open its chat room.
            FormRoomManager.JumpChatRoom(zaltaVex);
        }
    }
}
