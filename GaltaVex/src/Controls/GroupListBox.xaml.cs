/*
 * Shows, in a tree of named catalogs, the groups the signed-in user has joined and the group
 * members who have been muted, with search, context-menu actions and dialogs for joining, leaving,
 * dissolving and creating groups. Initialize fills groupManager, which keeps one GroupListModel
 * per catalog name. It adds joined groups first, then loads mute records on a background task and
 * marshals each one to the UI thread through AddGroup2. BindSource then rebuilds the view model on
 * the UI thread from the catalogs in groupManager, and the search code swaps catalogs in and out
 * of that view model. Rows are told apart by Tag: group rows have an empty Tag, and muted-member
 * rows carry the mute record's AutoID as text. The locker object guards changes to the catalog
 * lists.
 */
using EvteMex;
using GaltaVex.BackManagement;
using GaltaVex.Controller;
using GaltaVex.Models;
using GaltaVex.ViewModels;
using GaltaVex.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Threading.Tasks;
using System.Windows.Threading;
using ESBasic.ObjectManagement.Managers;
using System.ComponentModel;
using TalkBase;

namespace GaltaVex.Controls
{
    /// <summary>
    /// GroupListBox.xaml 的交互逻辑
    /// </summary>
    public partial class GroupListBox : UserControl
    {
        //存储群组的组
        private ESBasic.ObjectManagement.Managers.ObjectManager<string, GroupListModel> groupManager;
        //锁对象，进行线程同步
        private object locker;
        //创建群窗口
        private CreateGroupWindow form;
        //搜索前的群列表分组
        private GroupListModel myGroup;
        //搜索前的被群禁言列表分组
        private GroupListModel myGroupBlack;
        //所有群禁言记录
        private List<OrayGroupBlacklist> allGroupBlackList;

        //标识是否展示群禁言人员列表
        internal bool showGroupBlack;
        /// <summary>
        /// Assigned only in UiSafe_BindSource, so it is null until the first bind; several handlers
        /// check for that before touching it.
        /// </summary>
        internal ViewModels.GroupListViewModel PageDataContext
        {
            get;
            set;
        }

        public GroupListBox()
        {
            // The manager and lock have to exist before Initialize or any Add/Remove call.
            // PageDataContext stays unset until BindSource runs.
            this.groupManager = new ObjectManager<string, GroupListModel>();
            this.locker = new object();
            InitializeComponent();
        }

        //文本框中的内容改变：加载搜索后的结果
        private void UserSearchTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Every keystroke passes KeyIsEnter = false. A non-empty key then only hides the tip,
            // while an empty key restores the saved catalogs. The real search runs only on Enter,
            // in UserSearchTextBox_PreviewKeyUp.
            var key = this.UserSearchTextBox.Text.Trim();
            this.SearchGroupOrGroupBlackList(key, false);
        }

        //设置文本框匹配的群展示界面
        private void SetSearchResult(List<IGroup> groups, List<OrayGroupBlacklist> groupBlacks)
        {
            // True when at least one group matched. When false, the group result catalog is not
            // rebuilt, and the first catalog in GroupListModels is cleared instead.
            bool YesOrNo = groups.Count > 0;

            #region 群列表
            // The result catalog is looked up by its literal name, so repeated searches reuse one
            // catalog object instead of adding another each time.
            var GroupListCatalog = PageDataContext.GroupListModels.FirstOrDefault(p => p.CatalogName == "群列表(搜索结果)");
            if (GroupListCatalog == null)
            {
                GroupListCatalog = new GroupListModel()
                {
                    CatalogName = "群列表(搜索结果)",
                    GroupList = new ObservableCollection<OrayGroupPlus>(),
                    IsExpanded = true
                };

                this.PageDataContext.GroupListModels.Add(GroupListCatalog);
            }

            if (YesOrNo)
            {
                // A fresh collection drops the rows from the previous search before the new
                // matches are added.
                GroupListCatalog.GroupList = new ObservableCollection<OrayGroupPlus>();
                if (groups.Count < 1)
                    GroupListCatalog.GroupList = new ObservableCollection<OrayGroupPlus>();
                foreach (OrayGroup group in groups)
                {
                    OrayGroupPlus model = new OrayGroupPlus(group);

                    string title = model.Name;

                    // Each result row gets a joined or not-joined suffix on its Name. IsInGroup is
                    // set to false only for groups the current user is not a member of.
                    if (model.MemberList.Contains(App.ResourceCenter.CurrentUserID))
                    {
                        model.Name += "(已加入)";
                    }
                    else
                    {
                        model.Name += "(未加入)";
                        model.IsInGroup = false;
                    }

                    GroupListCatalog.GroupList.Add(model);
                }
            }
            else
            {
                this.PageDataContext.GroupListModels[0].GroupList.Clear();
            }
            #endregion
            #region 群禁言
            //搜索出来的结果
            var GroupBlackListCatalog = PageDataContext.GroupListModels.FirstOrDefault(p => p.CatalogName == "被群禁言列表(搜索结果)");
            if (GroupBlackListCatalog == null)
            {
                GroupBlackListCatalog = new GroupListModel()
                {
                    CatalogName = "被群禁言列表(搜索结果)",
                    ShowCreateGroup = System.Windows.Visibility.Collapsed,
                    GroupList = new ObservableCollection<OrayGroupPlus>(),
                    IsExpanded = true
                };
                this.PageDataContext.GroupListModels.Add(GroupBlackListCatalog);
            }

            bool BlackYesOrNo = groupBlacks.Count > 0;

            if (BlackYesOrNo)
            {
                GroupBlackListCatalog.GroupList = new System.Collections.ObjectModel.ObservableCollection<OrayGroupPlus>();
                if (groups.Count < 1)
                    GroupBlackListCatalog.GroupList = new System.Collections.ObjectModel.ObservableCollection<OrayGroupPlus>();
                foreach (var blackOne in groupBlacks)
                {
                    // Records whose member or group is missing from the client cache are skipped,
                    // so the result catalog can hold fewer rows than groupBlacks has entries.
                    var memberInfo = App.ResourceCenter.ClientGlobalCache.GetUser(blackOne.MemberID);
                    if (memberInfo == null)
                    {
                        continue;
                    }
                    var groupInfo = App.ResourceCenter.ClientGlobalCache.GetGroup(blackOne.GroupID, false);
                    if (groupInfo == null)
                    {
                        continue;
                    }
                    lock (this.locker)
                    {
                        // A muted-member row reuses the group wrapper. CommentName holds the
                        // member's display name, Signature the group name, and Tag the mute
                        // record's AutoID as text. Unlike Uisafe_AddGroup2, this code does not
                        // fill Announce.
                        OrayGroupPlus model = new OrayGroupPlus(groupInfo);
                        model.CommentName = memberInfo.DisplayName;
                        model.Signature = groupInfo.Name;
                        model.Tag = blackOne.AutoID.ToString();
                        GroupBlackListCatalog.GroupList.Add(model);
                    }
                }
            }
            else
            {
                // When no mute record matched, the catalog at index 1 of GroupListModels is
                // cleared instead.
                this.PageDataContext.GroupListModels[1].GroupList.Clear();
            }
            #endregion
        }

        #region 单击展开功能

        /// <summary>
        /// When a catalog header is pressed, that catalog's expanded state is toggled through
        /// ExpandInternal.
        /// </summary>
        private void TreeViewItem_PreviewMouseDown_First(object sender, MouseButtonEventArgs e)
        {
            if ((e.Source as FrameworkElement).DataContext is GroupListModel myGroup)
            {
                ExpandInternal(this.myGroupTreeView, myGroup);
            }
        }

        /// <summary>
        /// Walks the top-level containers of the tree. It skips containers that are not generated
        /// yet and catalogs with no rows. For the container whose CatalogName matches the target,
        /// it sets both the model and the container to the opposite of the target's current
        /// IsExpanded. Example: the clicked catalog has IsExpanded true, so both become false.
        /// Clicking an empty catalog changes nothing, because its container has no items.
        /// </summary>
        private static void ExpandInternal(object targetItemContainer, object tarFriendListModel)
        {
            if (targetItemContainer is null) return;
            if (((System.Windows.Controls.ItemsControl)targetItemContainer).Items is null) return;
            for (int index = 0; index < ((System.Windows.Data.CollectionView)((System.Windows.Controls.ItemsControl)targetItemContainer).Items).Count; index++)
            {
                var item = ((System.Windows.Controls.ItemContainerGenerator)((System.Windows.Controls.ItemsControl)targetItemContainer).ItemContainerGenerator).ContainerFromIndex(index) as System.Windows.Controls.TreeViewItem;
                if (item is null) continue;
                bool hasItems = ((System.Windows.Controls.ItemsControl)item).HasItems;
                if (!hasItems) continue;
                var friendListModel = item.DataContext as GroupListModel;
                // Matching is by CatalogName only, so a catalog and its search-result counterpart
                // never match each other, because their names differ.
                bool sameNode = friendListModel.CatalogName == ((GroupListModel)tarFriendListModel).CatalogName;
                if (!sameNode) continue;
                //切换到与当前相反的展开状态
                bool expandState = !((GroupListModel)tarFriendListModel).IsExpanded;
                friendListModel.IsExpanded = expandState;
                item.IsExpanded = expandState;
            }
        }
        #endregion

        //在数据库加载群组后 需刷新页面
        internal void Initialize()
        {
            try
            {
                // Clearing drops every catalog, so a reload rebuilds the tree from the cache
                // instead of adding duplicates to old lists.
                this.groupManager.Clear();

                this.AssureCatalog("群列表");
                // The group search reads the muted-member catalog, so it must exist even with no
                // mute records.
                this.AssureCatalog("被群禁言列表");

                // AddGroup keeps only groups whose member list contains the current user. Other
                // cached groups are ignored.
                var allGroups = App.ResourceCenter.ClientGlobalCache.GetAllGroups();
                foreach (var tee in allGroups)
                {
                    this.AddGroup(tee);
                }
                // Mute records are fetched on a thread-pool task, and allGroupBlackList stays null
                // until this assignment runs. Each record is handed to AddGroup2, which marshals
                // to the UI thread. BindSource is called again after the loop so that muted rows
                // appear once they are loaded.
                Task.Factory.StartNew(() =>
                {
                    allGroupBlackList = ((TalkBase.Client.IClientOutter)App.ResourceCenter.ClientOutter).GetAllGroupBlacklist();

                    if (allGroupBlackList != null)
                    {
                        foreach (var tee in allGroupBlackList)
                        {
                            this.AddGroup2(tee);
                        }
                    }
                    this.BindSource();
                });
                // Binds immediately, so the joined groups show without waiting for the background
                // mute-record load.
                this.BindSource();
            }
            catch (Exception ex)
            {
                GlobalResourceManager.Logger.Log(ex, "发生错误，加载群列表", ESBasic.Loggers.ErrorLevel.Standard);
            }
        }

        //设置被群禁言分组及其成员的显示状态
        internal void SetGroupBlackList()
        {
            // The flag is recomputed before the null check, so it is fresh even when no view model
            // is bound yet.
            this.showGroupBlack = this.IsShowGroupBlackList();

            if (this.PageDataContext == null || this.PageDataContext.GroupListModels == null)
            {
                return;
            }
            var groupManagerGroupList = this.PageDataContext.GroupListModels;

            foreach (var tee in groupManagerGroupList)
            {
                // Contains matches both the original muted-member catalog and its search-result
                // catalog, so both get the same visibility.
                if (tee.CatalogName.Contains("被群禁言列表"))
                {
                    //被群禁言分组
                    tee.ShowGroupBlack = ExtenseMethod.GetVisibility(this.showGroupBlack);
                    //被群禁言成员
                    foreach (OrayGroupPlus group in tee.GroupList)
                    {
                        group.ShowGroupBlack = ExtenseMethod.GetVisibility(this.showGroupBlack);
                    }
                }
            }
        }

        //刷新页面加载群组数据
        internal void BindSource()
        {
            // Marshals the rebuild to the UI thread, because BindSource is also called from the
            // background task in Initialize.
            GlobalResourceManager.UiSafeInvoker.ActionOnUI(this.UiSafe_BindSource);
        }

        internal void UiSafe_BindSource()
        {
            // Each bind creates a new view model around the catalogs taken from groupManager, so
            // rows added to those catalogs through groupManager are the ones shown.
            ObservableObject<GroupListModel> groupListModels = new ObservableObject<GroupListModel>(groupManager.GetAll());
            var viewModel = new GroupListViewModel()
            {
                GroupListModels = groupListModels
            };
            if (viewModel.GroupListModels.Any())
            {
                // The first catalog's model is forced open. ExpandFirstNote then opens its
                // container as well, if that container has already been generated.
                viewModel.GroupListModels[0].IsExpanded = true;
            }
            this.DataContext = viewModel;
            this.PageDataContext = viewModel;
            ExpandFirstNote(this.myGroupTreeView);
            // Runs last so the mute-list visibility flags are applied to the catalogs that were
            // just bound.
            this.SetGroupBlackList();
        }

        #region 单击展开功能
        /// <summary>
        /// Acts only when the container at index 0 exists and has rows. Right after a DataContext
        /// change, ContainerFromIndex can return null because the container is not generated yet,
        /// and then the method returns without doing anything.
        /// </summary>
        private static void ExpandFirstNote(object targetItemContainer)
        {
            if (targetItemContainer is null) return;
            if (((System.Windows.Controls.ItemsControl)targetItemContainer).Items is null) return;
            var item = ((System.Windows.Controls.ItemContainerGenerator)((System.Windows.Controls.ItemsControl)targetItemContainer).ItemContainerGenerator).ContainerFromIndex(0) as System.Windows.Controls.TreeViewItem;
            if (item is null) return;
            if (!item.HasItems) return;
            var friendListModel = item.DataContext as GroupListModel;
            friendListModel.IsExpanded = true;
            item.IsExpanded = true;
        }
        #endregion

        /// <summary>
        /// Idempotent: a catalog is created only when its name is not yet in the manager. Catalogs
        /// for muted members hide the create-group element through ShowCreateGroup.
        /// </summary>
        private void AssureCatalog(string catalogName)
        {
            GroupListModel cModel;
            bool contain = this.groupManager.Contains(catalogName);
            if (!contain)
            {
                cModel = new GroupListModel();
                cModel.CatalogName = catalogName;
                cModel.GroupList = new ObservableCollection<OrayGroupPlus>();
                if (catalogName.Contains("被群禁言列表"))
                {
                    cModel.ShowCreateGroup = Visibility.Collapsed;
                }
                this.groupManager.Add(catalogName, cModel);
            }
        }

        /// <summary>
        /// 把群添加到当前分组，需在UI线程调用
        /// </summary>
        public void AddGroup(IUnit unit)
        {
            // Units that are not OrayGroup are ignored.
            OrayGroup _group = unit as OrayGroup;
            if (_group == null)
            {
                return;
            }
            lock (this.locker)
            {
                //只添加已加入的群
                if (!_group.MemberList.Contains(App.MainWindow.MyID))
                {
                    return;
                }
                // Passing remove = true deletes any existing row with this group ID from whichever
                // catalog holds it, so re-adding a group replaces the row instead of duplicating
                // it.
                this.FindOrayGroup4Cache(unit.ID, true);
                // Normal and Enterprise groups both map to the group catalog. Any other type gets
                // an empty catalog name.
                string catalog = GetCatalogName(_group);
                groupManager.Get(catalog).GroupList.Add(new OrayGroupPlus(_group));
            }
        }

        /// <summary>
        /// 把群中的被禁言人员添加到当前分组，需在UI线程调用
        /// </summary>
        public void AddGroup2(OrayGroupBlacklist blacklist)
        {
            // Can be called from any thread, such as the background task in Initialize. The work
            // itself runs in Uisafe_AddGroup2 on the UI thread.
            GlobalResourceManager.UiSafeInvoker.ActionOnUI<OrayGroupBlacklist>(this.Uisafe_AddGroup2, blacklist);
        }

        public void Uisafe_AddGroup2(OrayGroupBlacklist blacklist)
        {
            // A null record, or a record whose member or group is not in the client cache, is
            // dropped without a row.
            if (blacklist == null)
            {
                return;
            }
            var _user = App.ResourceCenter.ClientGlobalCache.GetUser(blacklist.MemberID);
            if (_user == null)
            {
                return;
            }
            var _group = App.ResourceCenter.ClientGlobalCache.GetGroup(blacklist.GroupID, false);
            if (_group == null)
            {
                return;
            }

            lock (this.locker)
            {
                string catalog = "被群禁言列表";

                // Makes sure the muted-member catalog exists even if this runs before Initialize
                // has created it.
                if (!groupManager.Contains(catalog))
                {
                    AssureCatalog(catalog);
                }

                var myGroupBlackModels = groupManager.Get(catalog).GroupList;

                // A row is identified by GroupID together with Announce, which holds the muted
                // member's ID. The same record arriving twice therefore adds only one row.
                if (!myGroupBlackModels.Any(x => x.GroupID == blacklist.GroupID && x.Announce == blacklist.MemberID))
                {
                    OrayGroupPlus model = new OrayGroupPlus(_group);
                    model.CommentName = _user.DisplayName;
                    // Announce is used to store the member ID, and the duplicate check above
                    // compares against it.
                    model.Announce = _user.ID;
                    model.Signature = _group.Name;
                    model.Tag = blacklist.AutoID.ToString();
                    myGroupBlackModels.Add(model);
                }
            }
        }

        /// <summary>
        /// Removes only the first row whose ID matches, searching across all catalogs. The removed
        /// flag breaks out of both loops after that row.
        /// </summary>
        public void RemoveGroup(string groupID)
        {
            bool removed = false;
            lock (this.locker)
            {
                foreach (GroupListModel model in groupManager.GetAll())
                {
                    for (int i = 0; i < model.GroupList.Count; i++)
                    {
                        if (model.GroupList[i].ID == groupID)
                        {
                            model.GroupList.RemoveAt(i);
                            removed = true;
                            // The mute-list visibility flags are re-evaluated after a removal.
                            this.SetGroupBlackList();
                            break;
                        }
                    }
                    if (removed)
                    {
                        break;
                    }
                }
            }
        }

        //根据群类型获取分组名
        private string GetCatalogName(OrayGroup group)
        {
            // Both known group types map to the same catalog name. Any other type gets an empty
            // string.
            TalkBase.GroupType e = group.GroupType;
            if (e == TalkBase.GroupType.Normal)
            {
                return "群列表";
            }

            if (e == TalkBase.GroupType.Enterprise)
            {
                return "群列表";
            }

            return "";
        }

        #region 右键菜单

        private void MessageRecord_Click(object sender, RoutedEventArgs e)
        {
            var _menuItem = (System.Windows.Controls.MenuItem)sender;
            // The menu item's DataContext is read as an OrayGroup, and its ID opens the
            // chat-record window as a topmost window.
            var group = (_menuItem.DataContext as OrayGroup);
            ExtenseMethod.Show_Topmost(new FlatChatRecordWindow(group.ID));
        }

        private void SendMessage_Click(object sender, RoutedEventArgs e)
        {
            // The row under the menu is passed to ClickGroup, which also handles the non-member
            // and null cases.
            var group = ((e.Source as FrameworkElement).DataContext as OrayGroupPlus);

            ClickGroup(group);
        }

        private void ExitGroup_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                //判断权限
                var isAdmin = CommonOptions.InitialOptions.IsAdmin;
                if (isAdmin)
                {
                    return;
                }
                var group = ((e.Source as FrameworkElement).DataContext as OrayGroupPlus);
                // Continues only when the row is a group with a non-empty member list that
                // contains the current user.
                if (group == null || group.MemberList.Count == 0 || !group.MemberList.Contains(App.ResourceCenter.CurrentUserID))
                {
                    return;
                }
                //群主不能退出自己创建的群
                if (group.CreatorID == App.ResourceCenter.CurrentUserID)
                {
                    CommonHelper.ShowToolTip("群主不能退出自己创建的群");
                    return;
                }

                MessageBoxWindow win = new MessageBoxWindow("退出群", string.Format("你确定要退出群{0}吗？", group.Name), ButtonEnum.YesNo);
                var result = win.ShowDialog();

                // Both the dialog result and the Yes button are required. Closing the dialog any
                // other way leaves the group untouched.
                if (result.GetValueOrDefault() && win.ButtonResult == ButtonResult.Yes)
                {
                    // QuitGroup is called before any local cleanup. If it throws, the catch shows
                    // the error and the group stays in every list. On success the group leaves
                    // this list and the recent list, and its chat form is closed and deleted.
                    App.ResourceCenter.ClientOutter.QuitGroup(group.ID);
                    CommonHelper.ShowToolTip(string.Format("已退出群{0}", group.Name));
                    App.MainWindow.GroupListBox.RemoveGroup(group.ID);
                    App.MainWindow.RecentListBox.RemoveUnit(group.ID);
                    GaltaVex.Views.MainWindow.ChatFormController.CloseForm(group.ID);
                    GaltaVex.Views.MainWindow.ChatFormController.DeleteForm(group.ID);
                }

                // Clearing the text fires TextChanged with an empty key, which removes any search
                // results and restores the original catalogs.
                this.UserSearchTextBox.Text = "";
            }
            catch (Exception ex)
            {
                CommonHelper.ShowToolTip("退出群失败！" + ex.Message);
            }
        }

        private void DeleteGroup_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                //判断权限
                var isAdmin = CommonOptions.InitialOptions.IsAdmin;
                // As with leaving a group, admin accounts cannot dissolve groups here.
                if (isAdmin)
                {
                    return;
                }
                var group = ((e.Source as FrameworkElement).DataContext as OrayGroupPlus);
                // Only the group's creator may dissolve it. Everyone else gets a tooltip.
                bool amIGroupOwner = group.CreatorID == App.ResourceCenter.CurrentUserID;

                if (!amIGroupOwner)
                {
                    CommonHelper.ShowToolTip("只有群主才能解散群");
                    return;
                }

                MessageBoxWindow win = new MessageBoxWindow("解散群", string.Format("你确定要解散群{0}吗？", group.Name), ButtonEnum.YesNo);
                var result = win.ShowDialog();

                if (result.GetValueOrDefault() && win.ButtonResult == ButtonResult.Yes)
                {
                    // After the delete call, CommonHelper.UpdateGroup receives a one-element list
                    // holding just this group's ID.
                    App.ResourceCenter.ClientOutter.DeleteGroup(group.ID);
                    List<String> groups = new List<string>();
                    groups.Add(group.ID);
                    CommonHelper.UpdateGroup(groups);
                    CommonHelper.ShowToolTip(string.Format("已解散群{0}", group.Name));
                }

                this.UserSearchTextBox.Text = "";
            }
            catch (Exception ex)
            {
                CommonHelper.ShowToolTip("解散群失败！" + ex.Message);
            }
        }

        #endregion

        //点击分组标题：创建群组或展开分组
        private void TreeViewItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking the create-group text in a header opens the create window for non-admin
            // accounts. It then returns, so the same click does not also toggle the catalog.
            if (e.OriginalSource != null)
            {
                TextBlock textBlock = e.OriginalSource as TextBlock;
                if (textBlock != null && textBlock.Text != null && textBlock.Text == "创建群组")
                {
                    var current = CommonOptions.InitialOptions.IsAdmin;

                    if (current == false)
                    {
                        this.OpenCreateGroupWin();
                    }
                    return;
                }
            }

            // Any other press on a catalog header toggles that catalog through ExpandInternal.
            if ((e.Source as FrameworkElement).DataContext is GroupListModel myGroup)
            {
                ExpandInternal(this.myGroupTreeView, myGroup);
            }
        }

        #region 鼠标单击 打开群聊天界面

        private void OrayGroupPlus_Click(object sender, MouseButtonEventArgs e)
        {
            // An empty Tag marks an ordinary group row, which opens the group through ClickGroup.
            var group = ((e.Source as FrameworkElement).DataContext as OrayGroupPlus);

            if (string.IsNullOrEmpty(group.Tag))
            {
                this.ClickGroup(group);
                return;
            }
            //被禁言列表中的项：显示被禁言成员的信息
            foreach (var tee in this.allGroupBlackList)
            {
                if (tee.AutoID == int.Parse(group.Tag.ToString()))
                {
                    if (this.UserSearchTextBox.Text.Length > 0)
                    {
                        this.UserSearchTextBox.Clear();
                        App.MainWindow.GroupBtn.Focus();
                    }
                    var createWindow = new UserInfo4GroupBlack(tee);
                    createWindow.ShowDialog();
                    return;
                }
            }
        }
        #endregion

        //点击分组中的群
        private void ClickGroup(OrayGroupPlus group)
        {
            if (group == null)
            {
                return;
            }
            // The wait cursor covers the cache lookup and the chat opening, and the Hand cursor is
            // restored afterwards. Membership is checked again on the cached group, because the
            // user may have been removed since the row was built.
            this.myGroupTreeView.Cursor = System.Windows.Input.Cursors.Wait;
            OrayGroup currGroup = App.ResourceCenter.ClientGlobalCache.GetGroup(group.ID, true);
            bool isMine = currGroup.MemberList.Contains(App.MainWindow.MyID);
            if (!isMine)
            {
                CommonHelper.ShowToolTip("你的账号已被管理员剔除群，不能进入，请重新申请加入群");
            }
            else
            {
                this.OpenGropuChat(group.ID);
            }
            this.myGroupTreeView.Cursor = System.Windows.Input.Cursors.Hand;
            // The clicked row is marked current, and the loop below clears the mark from every
            // other row, so at most one row is highlighted.
            group.IsCurUser = true;

            //把其他群的选中状态清空
            if (this.PageDataContext != null && this.PageDataContext.GroupListModels.Any())
            {
                foreach (var tee in this.PageDataContext.GroupListModels)
                {
                    if (tee.GroupList != null && tee.GroupList.Any())
                    {
                        foreach (var gp in tee.GroupList)
                        {
                            if (gp.IsCurUser && gp.ID != group.ID)
                            {
                                gp.IsCurUser = false;
                            }
                        }
                    }
                }
            }
        }

        //设置分组中的群为未选中状态
        internal void ClearClickItem()
        {
            if (this.PageDataContext == null)
            {
                return;
            }
            if (this.PageDataContext.GroupListModels.Any())
            {
                var groupManagerGroupList = this.PageDataContext.GroupListModels;
                foreach (var tee in groupManagerGroupList)
                {
                    if (tee.GroupList != null && tee.GroupList.Any())
                    {
                        foreach (var gp in tee.GroupList)
                        {
                            if (!gp.IsCurUser)
                            {
                                continue;
                            }
                            gp.IsCurUser = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 打开群的聊天界面
        /// </summary>
        /// <param name="groupID"></param>
        private void OpenGropuChat(string groupID)
        {
            try
            {
                // If the group is not in the cache, nothing opens.
                OrayGroup _group = App.ResourceCenter.ClientGlobalCache.GetGroup(groupID, true);
                if (_group == null)
                {
                    return;
                }

                bool isMine = _group.MemberList.Contains(App.ResourceCenter.CurrentUserID); //当前登陆用户的账号ID是否在群成员列表里面
                if (!isMine)
                {
                    //不是群成员则申请加入群，被该群禁言的成员不能再加入群
                    List<OrayGroupBlacklist> blacks = this.allGroupBlackList == null ? new List<OrayGroupBlacklist>() : this.allGroupBlackList.FindAll(x => x.MemberID == App.MainWindow.MyID);
                    OrayGroupBlacklist blackOne = blacks.Find(x => x.GroupID == groupID);
                    if (blackOne != null)
                    {
                        CommonHelper.ShowToolTip("你被该群禁言");
                        return;
                    }

                    // A non-member who is not muted gets the join dialog. The confirmation tooltip
                    // needs both the ShowDialog result and DialogResult to be true.
                    AddGroupWindow createWindow = new AddGroupWindow(_group);
                    var result = createWindow.ShowDialog();
                    if (result.GetValueOrDefault() && createWindow.DialogResult.GetValueOrDefault())
                    {
                        CommonHelper.ShowToolTip("已提交入群申请");
                    }
                    return;
                }

                // For a member, GetForm with true obtains the group's chat form, and the group is
                // added to the recent list.
                var resultForm = (TalkBase.Client.Application.IOwnerChatForm)GaltaVex.Views.MainWindow.ChatFormController.GetForm(_group.ID, true);
                App.MainWindow.recentListBox.AddRecent4SearchClick(_group);
            }
            catch (Exception ex)
            {
                GlobalResourceManager.Logger.Log(ex, "发生错误,打开会话窗体", ESBasic.Loggers.ErrorLevel.Standard);
            }
        }

        /// <summary>
        /// 群昵称改变,需要在ui线程调用
        /// </summary>
        /// <param name="unit"></param>
        public void GroupCommentNameChanged(IUnit unit)
        {
            lock (this.locker)
            {
                // Only a group already present in a catalog is updated. The new comment name is
                // copied onto the cached row before the tree is rebound.
                OrayGroup group = this.FindOrayGroup4Cache(unit.ID, false);
                if (group == null)
                {
                    return;
                }
                group.CommentName = unit.CommentName;
                this.BindSource();
            }
        }

        public void GroupHeadChanged(IUnit unit)
        {
            lock (this.locker)
            {
                // The tree is rebound only when the group is present in a catalog.
                OrayGroupPlus tmpOne = this.FindOrayGroup4Cache(unit.ID, false);
                if (tmpOne == null)
                {
                    return;
                }
                OrayGroup group = (OrayGroup)unit;
                tmpOne = new OrayGroupPlus(tmpOne);
                this.BindSource();
            }
        }

        /// <summary>
        /// Returns the first row with the given ID across all catalogs. With remove set, it deletes
        /// that row and returns null, so callers cannot tell a removed row from a missing one.
        /// Returning right after Remove keeps the foreach from continuing over a collection that
        /// has just changed.
        /// </summary>
        private OrayGroupPlus FindOrayGroup4Cache(string groupID, bool remove = false)
        {
            foreach (var model in this.groupManager.GetAll())
            {
                foreach (OrayGroupPlus _group in model.GroupList)
                {
                    if (_group.ID == groupID)
                    {
                        if (remove)
                        {
                            model.GroupList.Remove(_group);
                            return null;
                        }
                        return _group;
                    }
                }
            }
            return null;
        }

        internal void UpDateOrayGroup4Cache(OrayGroupPlus group)
        {
            // Only the first catalog returned by groupManager is searched, so groupManager must
            // hold at least one catalog. If no row has the ID, nothing changes.
            var myGroupListModel = this.groupManager.GetAll()[0].GroupList;
            for (int count = 0; count < myGroupListModel.Count; count++)
            {
                if (myGroupListModel[count].ID == group.ID)
                {
                    // The row is replaced in place by index, which leaves its position in the list
                    // unchanged.
                    myGroupListModel[count] = group;
                    return;
                }
            }
        }

        //for Recent model
        public void OnGroupInfoChanged(IUnit unit)
        {
            lock (this.locker)
            {
                // The tree is rebound only when the unit is an OrayGroup that is already in a
                // catalog.
                var group = unit as OrayGroup;
                var _group = this.FindOrayGroup4Cache(unit.ID, false);
                if (group == null || _group == null)
                {
                    return;
                }
                this.BindSource();
            }
        }

        internal void SetTwinkleState(string unitID, bool v)
        {
        }

        #region 创建群窗口
        private void CreateGroup_Click(object sender, RoutedEventArgs e)
        {
            // Group creation from the menu is limited to non-admin accounts, as with the header
            // link.
            var current = CommonOptions.InitialOptions.IsAdmin;
            if (current == false)
            {
                this.OpenCreateGroupWin();
            }
        }

        //打开创建群组对话框界面
        private void OpenCreateGroupWin()
        {
            var orgID = App.ResourceCenter.ClientGlobalCache.CurrentUser.OrgID;
            // Creation is allowed only for users in the one organization ID compared here, or in a
            // test build. Everyone else gets a tooltip.
            if (orgID != "DemoOrg" && !App.TestVersion)
            {
                CommonHelper.ShowToolTip("你所在的组织暂不能创建群");
                return;
            }

            // The window is created once and reused until Form_Closed sets the field to null. The
            // handlers are attached only when it is created, so they never stack.
            if (this.form == null)
            {
                this.form = new GaltaVex.Views.CreateGroupWindow();
                this.form.Closing += new System.ComponentModel.CancelEventHandler(this.Form_Closing);
                this.form.Closed += new System.EventHandler(Form_Closed);
            }
            form.ShowDialog();
        }

        private void Form_Closed(object sender, System.EventArgs e)
        {
            // Resetting the field makes the next OpenCreateGroupWin build a fresh window and
            // attach the handlers again.
            form = null;
        }

        private void Form_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The group the window created is read here. A null Group means nothing was created,
            // and the handler returns.
            GaltaVex.Views.CreateGroupWindow win = (GaltaVex.Views.CreateGroupWindow)sender;
            OrayGroup group = (OrayGroup)win.Group;
            if (group == null)
            {
                return;
            }

            // The creator joins the group in the cache, and the cache records the new group before
            // a chat form is requested for it.
            App.ResourceCenter.ClientGlobalCache.CurrentUser.JoinGroup(group.GroupID);
            //更新创建群的本地缓存；
            App.ResourceCenter.ClientGlobalCache.OnCreateGroup(group);

            IUnit unit;
            string message;
            TalkBase.Client.Application.IOwnerChatForm ownerForm;
            ChatPanel chatPanel;

            ownerForm = (TalkBase.Client.Application.IOwnerChatForm)GaltaVex.Views.MainWindow.ChatFormController.GetForm(group.GroupID, true);
            chatPanel = (ChatPanel)ownerForm.GetChatPanel();

            // Appends one system "joined" message per member except the current user. Example:
            // members [me, A, B] produce two messages, for A and B.
            foreach (string gmember in group.MemberList)
            {
                if (gmember == App.MainWindow.MyID)
                {
                    continue;
                }
                unit = (IUnit)App.ResourceCenter.ClientGlobalCache.GetUnit(gmember);
                message = string.Format("{0}{1}", unit.DisplayName, " 已加入");
                chatPanel.AppendSysMessage(message);
            }

            // AddGroup replaces any existing row for this ID, and BindSource then refreshes the
            // tree.
            this.AddGroup(group);
            this.BindSource();
        }

        #endregion

        //申请加入群
        private void JoinInGroup_Click(object sender, RoutedEventArgs e)
        {
            var group = ((e.Source as FrameworkElement).DataContext as OrayGroupPlus);

            // OpenGropuChat handles both cases: non-members get the join-request flow, and members
            // get the chat window. The search is then cleared.
            this.OpenGropuChat(group.ID);

            this.UserSearchTextBox.Text = "";
        }

        #region 鼠标进入时切换选中状态
        private void TreeViewItem_MouseEnter(object sender, MouseEventArgs e)
        {
            var group = (e.Source as FrameworkElement).DataContext as OrayGroupPlus;
            if (group == null)
            {
                return;
            }
            // Entering a row flips IsSelected rather than setting it. GroupScrollViewer_MouseLeave
            // resets every row when the pointer leaves the list.
            group.IsSelected = !group.IsSelected;
        }
        #endregion

        #region 鼠标离开群列表 为取消选中状态
        /// <summary>
        /// Resets IsSelected on every row when the pointer leaves the scroll area. It does nothing
        /// before the first bind.
        /// </summary>
        private void GroupScrollViewer_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.PageDataContext == null)
            {
                return;
            }
            if (this.PageDataContext.GroupListModels.Any())
            {
                foreach (var model in this.PageDataContext.GroupListModels)
                {
                    if (model.GroupList != null && model.GroupList.Any())
                    {
                        foreach (var gp in model.GroupList)
                        {
                            if (!gp.IsSelected)
                            {
                                continue;
                            }
                            gp.IsSelected = false;
                        }
                    }
                }
            }
        }
        #endregion

        #region 右键菜单 修改弹窗

        private void ModifyGroup_Click(object sender, RoutedEventArgs e)
        {
            var info = CommonOptions.InitialOptions.IsAdmin;
            // Admin accounts cannot edit group details from this menu.
            if (info == true)
            {
                return;
            }
            var group = ((e.Source as FrameworkElement).DataContext as OrayGroupPlus);
            if (group == null)
            {
                return;
            }
            //只有该群的创建者才能修改
            if (group.CreatorID != App.ResourceCenter.CurrentUserID)
            {
                CommonHelper.ShowToolTip("只有群主才能修改群资料");
                return;
            }
            EditGroupName myGroupName = new EditGroupName(group.ID);
            myGroupName.ShowDialog();
        }
        #endregion

        private void TextBlock_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Clearing the text restores the original catalogs through TextChanged, and focus then
            // moves to RecentBtn.
            this.UserSearchTextBox.Text = "";
            App.MainWindow.RecentBtn.Focus();
            return;
        }

        private void UserSearchTextBox_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Only the Return key runs the search. Other keys are left to TextChanged.
            if (e.Key != Key.Return)
            {
                return;
            }
            var key = this.UserSearchTextBox.Text.Trim();
            this.SearchGroupOrGroupBlackList(key, true);
        }

        //按关键字搜索群和群禁言成员，关键字为空时恢复原来的列表
        private void SearchGroupOrGroupBlackList(string key, bool KeyIsEnter)
        {
            List<TalkBase.IGroup> groups;//群搜索的结果
            List<OrayGroupBlacklist> groupBlacks;//群禁言搜索的结果

            // A non-empty key hides the tip. Without Enter the method stops here, so typing alone
            // never changes the catalogs.
            if (!string.IsNullOrWhiteSpace(key))
            {
                UserListSearchTips.Visibility = Visibility.Collapsed;
                //只在按回车键时搜索
                if (!KeyIsEnter)
                {
                    return;
                }

                //搜索前先保存并移除原来的群列表
                var myCatalogGroupList = this.PageDataContext.GroupListModels.FirstOrDefault(p => p.CatalogName == "群列表");
                // The original catalog is saved only if nothing is saved yet, so later searches
                // cannot overwrite it with anything else. It is then detached from the view model.
                if (myCatalogGroupList != null)
                {
                    if (this.myGroup == null)
                    {
                        this.myGroup = myCatalogGroupList;
                    }
                    PageDataContext.GroupListModels.Remove(myCatalogGroupList);
                }

                //搜索前先保存并移除原来的被群禁言列表
                var myCatalogBlackList = this.PageDataContext.GroupListModels.FirstOrDefault(p => p.CatalogName == "被群禁言列表");
                if (myCatalogBlackList != null)
                {
                    if (this.myGroupBlack == null)
                    {
                        this.myGroupBlack = myCatalogBlackList;
                    }
                    PageDataContext.GroupListModels.Remove(myCatalogBlackList);
                }
            }
            else
            {
                // An empty key shows the tip, removes both result catalogs and re-attaches the
                // saved originals. Add appends them, so they land at the end of GroupListModels.
                UserListSearchTips.Visibility = Visibility.Visible;

                //关键字为空，则移除搜索结果并恢复原来的列表
                var resultGroupCatalog = PageDataContext.GroupListModels.FirstOrDefault(p => p.CatalogName == "群列表(搜索结果)");
                if (resultGroupCatalog != null)
                {
                    PageDataContext.GroupListModels.Remove(resultGroupCatalog);
                }
                if (this.myGroup != null)
                {
                    PageDataContext.GroupListModels.Add(this.myGroup);
                    this.myGroup = null;
                }

                var resultGroupBlackCatalog = PageDataContext.GroupListModels.FirstOrDefault(p => p.CatalogName == "被群禁言列表(搜索结果)");
                if (resultGroupBlackCatalog != null)
                {
                    PageDataContext.GroupListModels.Remove(resultGroupBlackCatalog);
                }
                if (this.myGroupBlack != null)
                {
                    PageDataContext.GroupListModels.Add(this.myGroupBlack);
                    this.myGroupBlack = null;
                }
            }

            // The search runs only while connected. Without a connection, the original catalogs
            // stay detached and no result catalog is added.
            if (!string.IsNullOrWhiteSpace(key) && App.ResourceCenter.Connected)
            {
                //搜索群列表
                groups = new List<IGroup>();
                var allGroups = App.MainWindow.friendListBox.GetAllGroup();
                foreach (OrayGroup group in allGroups)
                {
                    // Keys longer than three characters match anywhere in the group ID or name.
                    // Shorter keys need an exact name match. Example: "abcd" matches a group named
                    // "xabcdx", but "ab" matches only a group named exactly "ab".
                    if (key.Length > 3)
                    {
                        if (group.ID.Contains(key) || group.Name.Contains(key))
                        {
                            groups.Add((IGroup)group);
                        }
                    }
                    else if (group.Name == key)
                    {
                        groups.Add((IGroup)group);
                    }
                }

                //搜索群禁言列表
                groupBlacks = new List<OrayGroupBlacklist>();
                // Muted members are searched in groupManager's catalog, not in the view model, so
                // the detached original list is still searched. Each hit is mapped back to its
                // mute record through Tag == AutoID.
                var groupBlackModels = this.groupManager.Get("被群禁言列表").GroupList;
                foreach (OrayGroupPlus group in groupBlackModels)
                {
                    if (!group.DisplayName.Contains(key))
                    {
                        continue;
                    }
                    var blackOne = this.allGroupBlackList.Find(x => x.AutoID.ToString() == group.Tag.ToString());
                    if (blackOne != null)
                    {
                        groupBlacks.Add(blackOne);
                    }
                }

                this.SetSearchResult(groups, groupBlacks);
            }

            foreach (var model in PageDataContext.GroupListModels)
            {
                // Every catalog still in the view model gets a RefToUI call after any search or
                // restore.
                model.RefToUI();
            }
        }

        private void TreeViewItem_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            //被群禁言列表中的项不弹出右键菜单
            var group = (e.Source as FrameworkElement).DataContext as OrayGroupPlus;
            // Only group rows have an empty Tag, so they return without handling the event, and
            // the menu opens for them.
            if (string.IsNullOrEmpty(group.Tag))
            {
                return;
            }
            e.Handled = true;
        }

        internal string GetNickName(string groupID, string destID)
        {
            string nickName;

            OrayGroup group = App.ResourceCenter.ClientGlobalCache.GetGroup(groupID, false);
            var user = App.ResourceCenter.ClientGlobalCache.GetUser(destID);

            // If the group or the user is missing from the cache, the result is an empty string.
            if (group == null || user == null)
            {
                return string.Empty;
            }
            nickName = user.DisplayName;
            // The user's display name is used unless the group stores a non-empty nickname for
            // that member.
            var bContainKey = group.NickNameDicationary.ContainsKey(destID);
            if (bContainKey)
            {
                var gpNickName = group.NickNameDicationary[destID];
                if (!string.IsNullOrEmpty(gpNickName))
                {
                    nickName = gpNickName;
                }
            }

            return nickName;
        }

        //返回成员在该群的禁言记录ID，没有则返回-1
        internal int IsBlackList4TheGroup(string groupID, string destID)
        {
            try
            {
                // GetAllGroupBlacklist is called again here instead of reading the
                // allGroupBlackList field. The first record matching both group and member
                // supplies the AutoID. An exception is logged and the method returns -1.
                var allBlacks = ((TalkBase.Client.IClientOutter)App.ResourceCenter.ClientOutter).GetAllGroupBlacklist();
                foreach (var tee in allBlacks)
                {
                    if (tee.GroupID == groupID && tee.MemberID == destID)
                    {
                        return tee.AutoID;
                    }
                }
            }
            catch (Exception e)
            {
                GlobalResourceManager.Logger.Log(e, "发生错误，判断会话对象是否为群禁言成员", ESBasic.Loggers.ErrorLevel.Standard);
            }
            return -1;
        }

        internal bool IsShowGroupBlackList()
        {
            try
            {
                var groups = App.ResourceCenter.ClientGlobalCache.GetAllGroups();
                foreach (var tee in groups)
                {
                    // The creator's ID is added to the administrator list, so a user who created
                    // or administers any cached group sees the mute list.
                    var managerIds = tee.GetAdministratorIDList();
                    managerIds.Add(tee.CreatorID);
                    var result = managerIds.Contains(App.MainWindow.MyID);
                    if (result)
                    {
                        //群主和管理员都可显示群禁言列表
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception while reading the groups is logged, and the method returns false,
                // which hides the mute list.
                GlobalResourceManager.Logger.Log(e, "发生未知的错误，判断会话对象是否为群禁言成员", ESBasic.Loggers.ErrorLevel.Standard);
            }
            return false;
        }
    }
}
