/*
 * Shows the members of a group chat other than the current user as a one-catalog tree list, which
 * can be narrowed by a name prefix, and raises UserClicked when a member row or the "at all" item
 * is clicked. The constructor creates the managers and sets the catalog key. Initialize must be
 * called next: it sets the group, the resource center and the creator flag, creates the catalog
 * entry, then fills it through initializeData. initializeData rebuilds the list from the group's
 * member IDs through AddUser, then BindSource replaces the DataContext with a fresh view model.
 * AddUser, DeleteUser and UpdateUser share one lock over the catalog's user lists.
 */
using ESBasic;
using ESBasic.ObjectManagement.Managers;
using EvteMex;
using GaltaVex.Models;
using GaltaVex.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TalkBase.Client;

namespace GaltaVex.Controls
{
    /// <summary>
    /// GroupChatUserListPanel.xaml 的交互逻辑
    /// </summary>
    public partial class GroupChatUserListPanel : UserControl
    {
        /// <summary>
        /// Set by Initialize or by the CurrentGroup setter; initializeData reads its MemberList
        /// each time it rebuilds.
        /// </summary>
        OrayGroup currentGroup = null;
        ResourceCenter<ZaltaVex, OrayGroup, OrayOrganization> resourceCenter;
        GroupChatBox par;
        //ObjectManager类是一个强大的类。大部分列表对象都可以用它。它可以应用分组、排序、查找等操作。
        ObjectManager<string, FriendListModel> friendManager;
        ObjectManager<string, GroupBan> groupBanManager;

        bool isCreator = false; //当前用户是否群主

        /// <summary>
        /// Key of the only catalog. AddUser looks it up, and initializeData reads the literal
        /// "OnlineFriends", so the two must stay equal.
        /// </summary>
        string catalogName = "";

        /// <summary>
        /// Shared by AddUser, DeleteUser and UpdateUser so that list changes do not interleave.
        /// </summary>
        object locker = new object();

        public GroupChatUserListPanel()
        {
            this.friendManager = new ObjectManager<string, FriendListModel>();
            this.catalogName = "OnlineFriends";
            this.groupBanManager = new ObjectManager<string, GroupBan>();
            InitializeComponent();
        }

        public void Initialize(OrayGroup orayGroup, GroupChatBox par)
        {
            this.resourceCenter = App.ResourceCenter;
            this.par = par;
            this.currentGroup = orayGroup;
            // Only the group creator gets the "at all" item, and its click handler is attached
            // here once per Initialize call.
            this.isCreator = this.currentGroup.CreatorID == App.PassiveEngine.CurrentUserID;
            if (this.isCreator)
            {
                this.atAllMember.Visibility = Visibility.Visible;
                this.atAllMember.MouseDown += new MouseButtonEventHandler(this.AtAllMember_MouseDown);
            }
            // The catalog must exist before initializeData, which fetches "OnlineFriends" and
            // clears its UserList. AddCatalogName ignores a name that is already present, so
            // repeat calls are harmless.
            this.AddCatalogName(this.catalogName);
            this.initializeData("");
        }

        internal OrayGroup CurrentGroup
        {
            set { this.currentGroup = value; }
        }

        /// <summary>
        /// A null user in the first argument means the "at all" item was clicked.
        /// </summary>
        public event CbGeneric<ZaltaVexPlus, string> UserClicked;

        internal void initializeData(string filter)
        {
            // For the creator, the "at all" item is hidden while a filter is active and shown
            // again when the filter is empty.
            if (this.isCreator)
            {
                bool hasFilter = !string.IsNullOrEmpty(filter);
                if (hasFilter)
                {
                    this.atAllMember.Visibility = Visibility.Hidden;
                }
                else
                {
                    this.atAllMember.Visibility = Visibility.Visible;
                }
            }
            FriendListModel friendListModel = this.friendManager.Get("OnlineFriends");
            // Cleared before refilling, so the list holds only members that pass the current
            // filter.
            friendListModel.UserList.Clear();
            // A filter beginning with "PREFIX" has only its first character dropped before
            // matching.
            bool hasPrefix = filter.StartsWith("PREFIX");
            if (hasPrefix)
            {
                filter = filter.Remove(0, 1);
            }
            foreach (string oneUserID in this.currentGroup.MemberList)
            {
                // The current user never appears in the list.
                if (oneUserID.Equals(this.resourceCenter.ClientGlobalCache.CurrentUser.UserID)) continue;
                ZaltaVex zaltaVex = this.resourceCenter.ClientGlobalCache.GetUser(oneUserID);
                // Members that the client cache cannot resolve are skipped.
                bool isSameGroup = zaltaVex != null;
                if (!isSameGroup) continue;
                bool isFilter = !string.IsNullOrEmpty(filter);
                if (isFilter)
                {
                    // Matches only at the start of Name. For example, filter "Li" keeps "Lily" but
                    // drops "Ali".
                    bool match = zaltaVex.Name.StartsWith(filter);
                    if (!match) continue;
                }
                this.AddUser(new ZaltaVexPlus(zaltaVex));
            }
            this.BindSource();
        }

        private void AtAllMember_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (this.UserClicked != null)
            {
                this.UserClicked(null, "");
            }
        }

        private void BindSource()
        {
            // A new view model is built on each call, so the tree binds to the manager's current
            // catalogs.
            GaltaVex.ViewModels.FriendListViewModel friendlists = new ViewModels.FriendListViewModel()
            {
                FriendListModels = new ObservableObject<FriendListModel>(this.friendManager.GetAll())
            };
            bool hasUser = friendlists.FriendListModels.Any();
            if (hasUser)
            {
                friendlists.FriendListModels[0].IsExpanded = true;
            }
            // If the first catalog has no users, the whole panel collapses. Nothing in this method
            // makes it visible again.
            bool isEmpty = friendlists.FriendListModels[0].UserList.Count == 0;
            if (isEmpty)
            {
                this.Visibility = Visibility.Collapsed;
            }
            this.DataContext = friendlists;
            // Runs after the DataContext is set, so the tree already has its nodes when the first
            // one is expanded.
            this.treeView.ExpandFirstNode();
        }

        private void AddCatalogName(string catalogName)
        {
            bool isAdded = this.friendManager.Contains(catalogName);
            if (isAdded) return;
            this.friendManager.Add(catalogName, new FriendListModel { CatalogName = catalogName, UserList = new ObservableObject<ZaltaVexPlus>() });
        }

        public void AddUser(ZaltaVexPlus user)
        {
            object locker = this.locker;
            lock (locker)
            {
                ObservableObject<ZaltaVexPlus> userList = this.friendManager.Get(this.catalogName).UserList;
                // Users are deduplicated by ID, so adding the same member twice leaves a single
                // entry.
                bool notAdded = userList.Find(x => x.ID == user.ID) == null;
                if (notAdded)
                {
                    userList.Add(user);
                }
            }
        }

        public void DeleteUser(string userID)
        {
            object locker = this.locker;
            lock (locker)
            {
                // The loop returns at the first entry with a matching ID, so at most one entry is
                // removed.
                foreach (FriendListModel oneManager in this.friendManager.GetAll())
                {
                    foreach (ZaltaVexPlus user in oneManager.UserList)
                    {
                        bool isUser = user.ID == userID;
                        if (!isUser) continue;
                        oneManager.UserList.Remove(user);
                        return;
                    }
                }
            }
        }

        public void UpdateUser(ZaltaVex zaltaVex)
        {
            object locker = this.locker;
            lock (locker)
            {
                foreach (FriendListModel oneManager in this.friendManager.GetAll())
                {
                    int count = oneManager.UserList.Count;
                    int index = 0;
                    while (index < count)
                    {
                        // The matching entry is replaced at the same index, which keeps its
                        // position in the list, and then the list is rebound. If no ID matches,
                        // nothing changes and no rebind happens.
                        bool isUser = oneManager.UserList[index].ID == zaltaVex.ID;
                        if (isUser)
                        {
                            oneManager.UserList[index] = new ZaltaVexPlus(zaltaVex);
                            this.BindSource();
                            return;
                        }
                        else
                        {
                            index++;
                            continue;
                        }
                    }
                }
            }
        }

        private void Button_WindowClose_Click(object sender, RoutedEventArgs e)
        {
            // Closing only collapses the panel. Its data and bindings are kept.
            this.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// 鼠标点击用户列表触发事件
        /// </summary>
        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (this.UserClicked != null)
            {
                // The clicked element's DataContext is the row's item. Clicks that do not land on
                // a user item give null and are ignored.
                ZaltaVexPlus user = (e.Source as FrameworkElement).DataContext as ZaltaVexPlus;
                if (user != null)
                {
                    this.UserClicked(user, "");
                }
            }
        }
    }
}
