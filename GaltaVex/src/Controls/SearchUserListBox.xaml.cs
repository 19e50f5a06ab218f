/*
 * Builds and shows a one-catalog tree of search hits drawn from friends, organization contacts and
 * joined groups, and opens a chat when a hit is clicked. Initialize fills the searchList field by
 * exact match on name, display name or ID. BindSourceSearch then wraps that list in a single
 * expanded catalog and binds it to the tree. IsClick4Recent should be set before searching,
 * because it decides whether groups are included and which list's search box and scroll viewer
 * ClickItem restores. Hover handlers toggle selection flags on the same searchList entries.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using EvteMex;
using GaltaVex.Models;
using GaltaVex.Views;
using TalkBase;

namespace GaltaVex.Controls
{
    /// <summary>
    /// SearchUserListBox.xaml 的交互逻辑
    /// </summary>
    public partial class SearchUserListBox
    {
        #region 加载完成
        /// <summary>
        /// Set from outside and read by Initialize and ClickItem to tell whether the search came
        /// from the recent list or the friend list.
        /// </summary>
        bool isClick4Recent;
        internal bool IsClick4Recent
        {
            set { this.isClick4Recent = value; }
        }

        /// <summary>
        /// True only when the first catalog holds at least one hit. BindSourceSearch always creates
        /// that catalog, so an empty search gives false.
        /// </summary>
        internal bool ExistValue
        {
            get
            {
                bool flag = false;
                if (searchListModels.Count > 0&& searchListModels[0].SearchList.Count > 0)
                {
                    flag = true;
                }

                return flag;
            }
        }

        public SearchUserListBox()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Replaced with a new one-element collection on every BindSourceSearch call.
        /// </summary>
        ObservableObject<SearchListModel> searchListModels { get; set; }

        /// <summary>
        /// Rebuilt from scratch at the start of each Initialize call, so earlier results never
        /// carry over.
        /// </summary>
        List<SearchModel> searchList;
        List<SearchModel> searchListCopy;

        void ScrollViewerSearch_MouseLeave(object sender, MouseEventArgs e)
        {
            // Clearing every IsSelected flag when the pointer leaves the scroll area undoes the
            // toggles made by TreeViewItem_MouseEnter.
            foreach (var item in this.searchList)
            {
                bool flag = item.IsSelected;
                if (flag)
                {
                    item.IsSelected = false;
                }
            }
        }

        void TreeViewItem_MouseEnter(object sender, MouseEventArgs e)
        {
            SearchModel selModel = (e.Source as FrameworkElement).DataContext as SearchModel;
            bool arg = selModel != null;
            if (arg)
            {
                // This toggles rather than sets, so re-entering an already selected item deselects
                // it until the next leave clears all flags.
                selModel.IsSelected = !selModel.IsSelected;
            }
        }
        #endregion 



        #region 通用方法


        #region 点击某个项
        /// <summary>
        /// 点击某个项
        /// </summary>
        /// <param name="id"></param>
        internal void ClickItem(string id)
        {
            // When friendListBox declines the id, nothing changes: the search box keeps its text
            // and the results stay visible.
            if (!App.MainWindow.friendListBox.PubVersionChatDeal(id))
            {
                return;
            }

            if (id != null)
            {
                MainWindow.ChatFormController.GetForm(id, true);
            }

            // The search box cleared here belongs to whichever list started the search, as
            // recorded in isClick4Recent.
            bool isRecent = isClick4Recent;
            if (isRecent)
            {
                App.MainWindow.recentListBox.UserSearchTextBox.Clear();
            }
            else
            {
                App.MainWindow.friendListBox.UserSearchTextBox.Clear();
            }

            App.MainWindow.recentListBox.UpdateRecent4ID(id, "搜索");
            // The results are hidden before the recent entry is added and the originating list's
            // scroll viewer is shown, so that list reappears in place of the results.
            this.Visibility = Visibility.Collapsed;
            App.MainWindow.recentListBox.AddRecent4SearchClick(App.ResourceCenter.ClientGlobalCache.GetUnit(id));

            if (isClick4Recent)
            {
                App.MainWindow.recentListBox.scrollViewer.Visibility = Visibility.Visible;
                return;
            }

            // Searches from the friend list show the friend scroll viewer and then switch to the
            // recent list through its click handler, called with null sender and arguments.
            App.MainWindow.friendListBox.scrollViewer.Visibility = Visibility.Visible;
            App.MainWindow.Click_Open_RecentListBox(null, null);
        }

        #endregion 点击某个项


        #region 搜索某个关键字        
        /// <summary>
        /// 搜索某个关键字
        /// </summary>
        /// <param name="searchContent"></param>
        /// isRequest4Server 是否需要从某个地方的获取数据
        internal void SearchUserWithStr(string searchContent, bool isRequest4Server = false)
        {
            SearchUserWithStr_UiSafe(searchContent, isRequest4Server);
            return;
        }


        /// <summary>
        /// 搜索某个关键字
        /// </summary>
        /// <param name="searchContent"></param>
        internal void SearchUserWithStr_UiSafe(string searchContent, bool isRequest4Server = false)
        {
            // With false, Initialize gets no token and lists every candidate; searchContent only
            // filters when isRequest4Server is true.
            bool nameSearch8ID = isRequest4Server;            
            if (nameSearch8ID)
            {
                Initialize(true, searchContent);
            }
            else
            {
                Initialize(false, null);
            }            
        }
        #endregion

        internal void Initialize(bool isRequest4Server = false, string token = null)
        {
            this.searchList = new List<SearchModel>();

            // Users are only searched while online. Offline, only groups can be added, and only
            // for recent-list searches, so an offline friend-list search binds an empty result.
            bool isOffline = !App.WhetherOnline();
            if (!isOffline)
            {
                // For example, with OrgEnabled false and no server request, candidates come from
                // the current user's friend ID list instead of the friend list box.
                bool nameSearch8ID = CommonOptions.InitialOptions.OrgEnabled || isRequest4Server;
                if (nameSearch8ID)
                {
                    //客户端-好友
                    var friends = App.MainWindow.friendListBox.GetAllUser();

                    foreach (var f in friends)
                    {
                        bool isNull = string.IsNullOrEmpty(token);

                        // Matching is exact, not substring: token "Li" keeps a friend named "Li"
                        // but skips "Lily". An empty or null token keeps everyone.
                        if (!isNull && f.Name != token && f.DisplayName != token && f.ID != token)
                        {
                            continue;
                        }
                        else
                        {
                            this.searchList.Add(new SearchModel(f));
                        }
                    }
                }
                else
                {
                    var allOrgId = App.ResourceCenter.ClientGlobalCache.CurrentUser.GetAllFriendList();
                    // Distinct removes repeated IDs so one contact yields one hit.
                    allOrgId = allOrgId.Distinct().ToList();

                    // This literal token also adds the current user ahead of the friend hits; the
                    // loop still filters against the same token.
                    if (token == "SELF_SEARCH_KEYWORD")
                    {
                        this.searchList.Add(new SearchModel(App.ResourceCenter.ClientGlobalCache.CurrentUser));
                    }

                    foreach (var f in allOrgId)
                    {
                        var org = App.ResourceCenter.ClientGlobalCache.GetUser(f);
                        bool isNull = string.IsNullOrEmpty(token);
                        if (!isNull && org.Name != token && org.DisplayName != token && org.ID != token)
                        {
                            continue;
                        }
                        else
                        {
                            this.searchList.Add(new SearchModel(org));
                        }
                    }
                }
            }

            bool flag = isClick4Recent;
            if (flag)
            {
                //客户端-群组
                var groups = App.ResourceCenter.ClientGlobalCache.GetAllGroups();

                foreach (var f in groups)
                {
                    // Only groups that list MainWindow.MyID as a member are offered.
                    if (f.MemberList.Contains(App.MainWindow.MyID) == false)
                    {
                        continue;
                    }

                    bool isNull = string.IsNullOrEmpty(token);
                    // Groups match on Name alone, again exactly, and an empty token keeps every
                    // joined group.
                    if (!isNull && f.Name != token)
                    {
                        continue;
                    }
                    else
                    {
                        this.searchList.Add(new SearchModel(f));
                    }
                }
            }
            BindSourceSearch();
        }

        /// <summary>
        /// 生成树形结构集合
        /// </summary>
        internal void BindSourceSearch()
        {
            // Clearing ItemsSource first detaches the previous collection before the new one is
            // bound.
            this.searchTreeView.ItemsSource = null;

            int len = App.ResourceCenter.ClientGlobalCache.GetAllUserID().Count;

            SearchListModel searchListModel = new SearchListModel();
            searchListModel.CatalogName = "SearchResult";
            // ExistValue later reads this list's count through the catalog.
            searchListModel.SearchList = new ObservableObject<SearchModel>(this.searchList);
            searchListModel.IsExpanded = true;

            searchListModels = new ObservableObject<SearchListModel>();
            searchListModels.Add(searchListModel);

            this.searchTreeView.ItemsSource = searchListModels;
        }
        #endregion


        #region 右击




        #region 加好友
        private void addFriend_Click(object sender, RoutedEventArgs e)
        {
            SearchModel smodel = (e.Source as FrameworkElement).DataContext as SearchModel;
            ZaltaVex user = App.ResourceCenter.ClientGlobalCache.GetUser(smodel.ID);
            // The add only goes ahead when the cache knows the ID.
            if (user != null)
            {
                App.MainWindow.orgViewBox.Common_AddFriend(smodel.ID);
            }
        }

        #endregion 加好友

        #region 删除好友
        private void deleteFriend_Click(object sender, RoutedEventArgs e)
        {

            SearchModel smodel = (e.Source as FrameworkElement).DataContext as SearchModel;
            ZaltaVex user = App.ResourceCenter.ClientGlobalCache.GetUser(smodel.ID);
            // The cached user looked up by the hit's ID is handed to friendListBox for removal.
            App.MainWindow.friendListBox.Common_DeleteFriend(user);
        }

        #endregion 删除好友



        #endregion 右击

        void TreeViewItem_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            SearchModel smodel = (e.Source as FrameworkElement).DataContext as SearchModel;
            // A left-click opens the hit through ClickItem only when friendListBox accepts it as a
            // private chat target.
            bool bl = App.MainWindow.friendListBox.IfPrivateChat(smodel.ID);
            if (bl)
            {
                this.ClickItem(smodel.ID);
            }
        }
    }

}
