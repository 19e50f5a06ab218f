/*
 * Shows the signed-in user's friends as a two-level tree of named catalogs and their members, and
 * keeps that tree in step with the client cache and with server-side changes. The source of truth
 * is friendManager, which maps each catalog name to a FriendListModel holding a sorted member
 * list. Change handlers such as AddUser, DeleteUser, Catalog4Moved and UnitInfoChanged edit that
 * map. BindSource or RefDataBind_CatelogList then push it into a FriendListViewModel that the tree
 * binds to. Context-menu handlers first call ClientOutter to change server state and then apply
 * the same change locally. Initialize must run before anything that adds or sorts users, because
 * it creates the comparers they use.
 */
using ESBasic.ObjectManagement.Managers;
using GaltaVex.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using EvteMex;
using TalkBase;
using TalkBase.Client;
using TalkBase.Client.Application;
using ESBasic;
using ESBasic.Loggers;
using GaltaVex.Controller;
using GaltaVex.Models;
using System.Windows.Controls.Primitives;
using GaltaVex.Views;

namespace GaltaVex.Controls
{
    /// <summary>
    /// 好友分组列表
    /// </summary>
    public partial class FriendListBox : UserControl
    {
        #region 定义ivar

        /// <summary>
        /// Reads App.ResourceCenter on every access and keeps no copy, so each call sees whatever
        /// resource center the application holds at that moment.
        /// </summary>
        private TalkBase.Client.ResourceCenter<EvteMex.ZaltaVex, EvteMex.OrayGroup, EvteMex.OrayOrganization> resourceCenter
        {
            get
            {
                return App.ResourceCenter;
            }
        }

        /// <summary>
        /// Keyed by catalog name. Renaming a catalog means removing the entry and adding it again
        /// under the new key. The view lists are rebuilt from GetAll(), so a change made only here
        /// is not visible until BindSource or RefDataBind_CatelogList runs.
        /// </summary>
        private ESBasic.ObjectManagement.Managers.ObjectManager<string, FriendListModel> friendManager;

        public ESBasic.ObjectManagement.Managers.ObjectManager<string, FriendListModel> FriendManager
        {
            get
            {
                return this.friendManager;
            }
        }

        public ICommand ItemClickCommand { get; set; }

        /// <summary>
        /// 刷新的数据源
        /// </summary>
        public FriendListViewModel PageDataContext;

        /// <summary>
        /// Taken by AddUser, DeleteUser, UnitInfoChanged and SetAllUnitOffline around edits to
        /// member lists. The catalog-level methods (AddCatalog, Catalog4Moved, ChangeCatelogName)
        /// do not take it.
        /// </summary>
        private object locker;
        private Window parentWindow;
        /// <summary>
        /// Both comparers stay null until Initialize assigns them. RefDataBind_CatelogList sorts
        /// with the first, and AddUser and SetAllUnitOffline sort with the second.
        /// </summary>
        private Comparison<FriendListModel> comparison4ListItem;
        private Comparison<ZaltaVexPlus> comparison4User;
        private MenuItem menuItem_moveToCatalog;
        private bool firstLoad;

        /// <summary>       
        /// 删除分组
        /// </summary>
        public event CbGeneric<string> CatalogRemoved;

        /// <summary>
        /// 分组改变时调用
        /// </summary>
        public event CbGeneric<string, string, string> UnitCatalogMoved;
        #endregion

        /// <summary>
        /// 当前用户的ID
        /// </summary>
        private string currentID
        {
            get
            {
                // Read through App.MainWindow each time, so it is only valid once the main window
                // exists. IfPrivateChat uses it to recognise the signed-in user.
                return App.MainWindow.MyID;
            }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public FriendListBox()
        {
            // PageDataContext starts as null, and RefDataBind_CatelogList and ClickItem test for
            // that, so catalog edits made before the first BindSource change only friendManager.
            this.friendManager = new ObjectManager<string, FriendListModel>();
            this.PageDataContext = null;
            this.locker = new object();
            this.firstLoad = true;
            this.InitializeComponent();
        }

        /// <summary>
        /// 初始化
        /// </summary>
        public void Initialize()
        {
            this.parentWindow = App.MainWindow;

            #region ---------------------------初始化比较器-----
            this.comparison4ListItem = new Comparison<FriendListModel>(this.CompareChatListItem);
            this.comparison4User = new Comparison<ZaltaVexPlus>(this.Comparison4UserItem);
            #endregion

            // Catalog names come from the signed-in user's cached record, not from the server.
            List<string> catalogNames = this.resourceCenter.ClientGlobalCache.CurrentUser.GetFriendCatalogList();

            #region ------------根据分组名称添加成员----------
            // The order of insertion here is ungrouped first, then every named catalog, then
            // stranger last. isEcho is true, so the duplicate check and the server call are
            // skipped. AddCatalog still returns early when offline, so an offline Initialize
            // leaves friendManager with no catalogs. Until BindSource has run once, each call's
            // refresh returns immediately because PageDataContext is null.
            this.AddCatalog(DefineConst.UnGroupedCatalogName, true);
            foreach (string catelogName in catalogNames)
            {
                // Skipped here so the stranger catalog is added exactly once, after the loop,
                // which puts it last in friendManager's insertion order.
                if (catelogName == DefineConst.StrackerCatalogName)
                {
                    continue;
                }
                this.AddCatalog(catelogName, true);
            }
            this.AddCatalog(DefineConst.StrackerCatalogName, true);
            #endregion

            #region 构造当前用户对象 
            // The signed-in user is listed too. Their Signature is replaced with
            // CommonHelper.GetTypes(), and UnitInfoChanged repeats this for the same user. The
            // user lands in the catalog GetFriendCatalog reports for their own ID, or in ungrouped
            // when that is null.
            ZaltaVexPlus curPerson = new ZaltaVexPlus(this.resourceCenter.ClientGlobalCache.CurrentUser);
            curPerson.Signature = CommonHelper.GetTypes();
            this.AddUser(curPerson);
            #endregion

            this.FindUser4Cache(App.PassiveEngine.CurrentUserID);

            #region 构造好员工表的ManageedUnist

            // Each friend other than the signed-in user (already added above) is wrapped and
            // inserted. Friends missing from the cache or marked StopUsing are left out, because
            // IsShowStopingUser returns false for both.
            List<string> friendList = this.resourceCenter.ClientGlobalCache.CurrentUser.GetAllFriendList();
            foreach (string uID in friendList)
            {
                bool isCurUser = uID == this.resourceCenter.ClientGlobalCache.CurrentUser.UserID;
                if (isCurUser)
                {
                    continue;
                }
                ZaltaVex zaltaVex = resourceCenter.ClientGlobalCache.GetUser(uID);

                bool isShowStopingUser = this.IsShowStopingUser(zaltaVex);
                if (!isShowStopingUser)
                {
                    continue;
                }
                if (zaltaVex != null)
                {
                    this.AddUser(new ZaltaVexPlus(zaltaVex));
                }
            }
            // Builds the view model once all catalogs and members are in place and opens the first
            // catalog.
            this.BindSource(true);
            #endregion
        }

        #region  界面思路 与 底层交互的接口

        /// <summary>
        /// 加载底层数据到界面显示
        /// </summary>
        /// <param name="ExpandFirst">是否展开第一层分组</param>
        internal void BindSource(bool ExpandFirst = true) 
        {
            try
            {
                // Uses the plain GetAll() order rather than the sorted order that
                // RefDataBind_CatelogList produces. Any exception is logged and swallowed, so the
                // tree simply keeps its previous DataContext.
                ObservableObject<FriendListModel> p = new ObservableObject<FriendListModel>(this.friendManager.GetAll());
                if (ExpandFirst && p.Any())
                {
                    p[0].IsExpanded = true;   //默认第一个展开
                }
                // A new view model is created on every call, and DataContext and PageDataContext
                // are pointed at the same instance so that later refreshes reach the bound one.
                FriendListViewModel viewModel = new FriendListViewModel() { FriendListModels = p, PageTitle = "PageTitle" };
                this.DataContext = viewModel;
                this.PageDataContext = viewModel;
                if (ExpandFirst)
                {
                    ExtenseMethod.ExpandFirstNode(this.myFriendTreeView);
                }
                else
                {
                    // With ExpandFirst false, every catalog's IsExpanded flag is cleared, so after
                    // BindSource(false) the whole tree shows collapsed.
                    foreach (var item in p)
                    {
                        if (item.IsExpanded)
                        {
                            item.IsExpanded = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
               GlobalResourceManager.Logger.Log(ex, "分组加载用户绑定异常:", ErrorLevel.Standard);
            }
        }

        /// <summary>
        /// Refreshes the existing view model in place instead of replacing it. The FriendListModel
        /// instances are shared, so their IsExpanded flags survive. It does nothing before the
        /// first BindSource.
        /// </summary>
        internal void RefDataBind_CatelogList() 
        {
            if (this.PageDataContext == null)
            {
                return;
            }
            ObservableObject<FriendListModel> p = new ObservableObject<FriendListModel>(this.friendManager.GetAll());
            // CompareChatListItem puts ungrouped first and stranger last. For example, catalogs
            // {Work, Stranger, Ungrouped, Family} sort to Ungrouped, Family, Work, Stranger.
            p.Sort(this.comparison4ListItem);
            #region //如果存在陌生人分组那么调整分组顺序到最后
            // Moving the stranger entry to the end explicitly makes it the last catalog no matter
            // what order the sort left it in.
            FriendListModel temp = p.Find(x => x.CatalogName == DefineConst.StrackerCatalogName);
            if (temp != null)
            {
                p.Remove(temp);
                p.Add(temp);
            }
            #endregion

            // Assigning the list and then calling RefToUI_FriendListModels is what lets the bound
            // tree pick up the new order.
            this.PageDataContext.FriendListModels = p;
            this.PageDataContext.RefToUI_FriendListModels();
        }

        /// <summary>
        /// 从另外的客户端删除分组列表
        /// </summary>
        /// <param name="catalogName"></param>
        internal void DeleteCatalog4OtherDevice(string catalogName)
        {
            // Applies a catalog deletion that happened elsewhere. It changes local state only and
            // sends nothing to the server. An unknown name is ignored.
            FriendListModel friendListModel = this.friendManager.Get(catalogName);
            if (friendListModel == null)
            {
                return;
            }
            ObservableObject<ZaltaVexPlus> zaltaVexList = friendListModel.UserList;
            // The loop runs from the end because Catalog4Moved removes each user from this same
            // list. Walking forward would shift later members down and skip every other one.
            for (int i = zaltaVexList.Count - 1; i >= 0; i--)
            {
                this.Catalog4Moved(zaltaVexList[i].ID, friendListModel.CatalogName, DefineConst.UnGroupedCatalogName);
            }
            this.friendManager.Remove(friendListModel.CatalogName);
            this.RefDataBind_CatelogList();
        }

        /// <summary>
        /// 修改分组名称
        /// </summary>
        /// <param name="oldName"></param>
        /// <param name="newName"></param>
        public void ChangeCatelogName(string oldName, string newName)
        {
            // Does nothing while the signed-in user's status is OffLine, not even the server call.
            bool isOffline = this.resourceCenter.ClientGlobalCache.CurrentUser.UserStatus == UserStatus.OffLine;
            if (isOffline)
            {
                return;
            }
            // Only the stranger catalog is refused here. Ungrouped is refused earlier, by
            // UpdateCatalogName_Click.
            if (oldName == DefineConst.StrackerCatalogName)
            {
                CommonHelper.ShowToolTip("分组名称系统默认不可修改");
                return;
            }
            FriendListModel friendListModel = this.friendManager.Get(oldName);
            // The old key is removed even if no model was found. The server rename further down is
            // sent in either case.
            this.friendManager.Remove(oldName);
            if (friendListModel != null)
            {
                friendListModel.CatalogName = newName;
                this.friendManager.Add(newName, friendListModel);

                List<FriendListModel> friendList = new List<FriendListModel>() { friendListModel };
                // Recomputes the label from the new name, for example Work(3) becomes Team(3).
                this.UpDateCatalogAndNumber(friendList);
            }
            this.resourceCenter.ClientOutter.ChangeFriendCatalogName(oldName, newName, false);
        }

        /// <summary>
        /// 添加分组
        /// </summary>
        /// <param name="catelogName"></param>
        public void AddCatalog(string catelogName, bool isEcho = false)
        {
            // isEcho true records a catalog the server already knows about, with no duplicate
            // check and no server call. isEcho false is a user request: a name that already exists
            // shows a tooltip and stops, and a new name is sent via AddFriendCatalog. Exceptions
            // are shown as a tooltip and logged.
            try
            {
                // When offline, both the local add and the server call are skipped.
                if (!App.WhetherOnline())
                {
                    return;
                }
                if (false == isEcho)
                {
                    foreach (string item in this.friendManager.GetKeyList())
                    {
                        if (item == catelogName)//分组已存在
                        {
                            CommonHelper.ShowToolTip("分组已存在");
                            return;
                        }
                    }
                }

                // A new catalog has no members, so its label is the bare name. That matches what
                // UpDateCatalogAndNumber produces when the count is zero.
                this.friendManager.Add(catelogName, new FriendListModel() { CatalogName = catelogName, CatalogAndNumber = catelogName, UserList = new ObservableObject<ZaltaVexPlus>() });
                this.RefDataBind_CatelogList();

                if (false == isEcho)
                {
                    this.resourceCenter.ClientOutter.AddFriendCatalog(catelogName);
                }
            }
            catch (Exception ex)
            {
                CommonHelper.ShowToolTip(ex.Message);
                GlobalResourceManager.Logger.Log(ex, ex.Message, ErrorLevel.Standard);
            }
        }

        /// <summary>
        /// 移动分组
        /// </summary>
        /// <param name="friendID"></param>
        /// <param name="oldCatalogName"></param>
        /// <param name="newCatalogName"></param>
        public void Catalog4Moved(string friendID, string oldCatalogName, string newCatalogName)
        {
            // Moves a member in friendManager only; callers decide whether to tell the server. If
            // the old catalog is unknown, nothing happens. If the user or the new catalog is
            // missing, no move happens, but the old catalog's label is still refreshed (a null new
            // model is skipped by UpDateCatalogAndNumber).
            FriendListModel oldFriendListModel = this.friendManager.Get(oldCatalogName);

            if (oldFriendListModel == null)
            {
                return;
            }
            ZaltaVexPlus user = oldFriendListModel.UserList.Find(o => (o.ID == friendID));
            FriendListModel friendListModel = this.friendManager.Get(newCatalogName);
            if (user != null && friendListModel != null)
            {
                oldFriendListModel.UserList.Remove(user);
                // The user is appended at the end of the target list instead of being inserted
                // with comparison4User, so the list is in sorted order only after a later sort or
                // rebuild.
                friendListModel.UserList.Add(user);
            }

            List<FriendListModel> friendList = new List<FriendListModel>() { oldFriendListModel, friendListModel };
            this.UpDateCatalogAndNumber(friendList);
        }

        /// <summary>
        /// 添加联系人
        /// </summary>
        /// <param name="user"></param>
        public void AddUser(ZaltaVexPlus user)
        {
            // The target catalog comes from the cached catalog mapping for the user's ID, not from
            // where the user currently appears in the tree. If that catalog is not in
            // friendManager, the user is silently dropped. A user whose ID is already in the list
            // is ignored, so repeated notifications add no duplicates.
            lock (locker)
            {
                ObservableObject<ZaltaVexPlus> catalogUserList = this.GetCatalogUserList4User(user);
                if (catalogUserList == null)
                {
                    return;
                }
                foreach (ZaltaVexPlus tempUser in catalogUserList)
                {
                    if (string.Equals(tempUser.ID, user.ID))
                    {
                        return;
                    }
                }

                // Inserts by comparison4User so the list stays ordered: signed-in user first, then
                // online users, then offline users, each group by display name. This needs
                // Initialize to have set the comparer.
                catalogUserList.InsertObjectBySort(user, this.comparison4User);
                UpDateCatalogAndNumber(user.ID);
            }
        }

        /// <summary>
        /// A null cache result is passed on and discarded by the ZaltaVex overload.
        /// </summary>
        public void AddUser(string userID)
        {
            ZaltaVex zaltaVex = this.resourceCenter.ClientGlobalCache.GetUser(userID);
            this.AddUser(zaltaVex);
        }

        public void AddUser(ZaltaVex zaltaVex)
        {
            // Monitor locks are reentrant, so the nested lock taken by AddUser(ZaltaVexPlus) on
            // the same thread does not block.
            lock (locker)
            {
                if (zaltaVex == null)
                {
                    return;
                }
                this.AddUser(new ZaltaVexPlus(zaltaVex));
            }
        }

        //删除一个好友时调用
        public void DeleteUser(string userID)
        {
            // Removes the first wrapper with a matching ID. Returning right after Remove ends the
            // enumeration, so the list is never enumerated after it has changed.
            lock (locker)
            {
                List<FriendListModel> models = this.friendManager.GetAll();
                foreach (FriendListModel model in models)
                {
                    foreach (ZaltaVexPlus user in model.UserList)
                    {
                        if (user.ID != userID)
                        {
                            continue;
                        }
                        else
                        {
                            model.UserList.Remove(user);
                            // The label refreshed is for the catalog GetFriendCatalog reports for
                            // this ID, or ungrouped when it reports null. That need not be the
                            // model just edited.
                            this.UpDateCatalogAndNumber(userID);
                            return;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 状态改变
        /// </summary>
        /// <param name="unit"></param>
        public void UserStatusChanged(IUnit unit)
        {
            // Status changes go through the same in-place replacement as other info changes; the
            // list is not re-sorted.
            this.UnitInfoChanged(unit);
        }

        /// <summary>
        /// 信息改变事件
        /// </summary>
        /// <param name="unit"></param>
        public void UnitInfoChanged(IUnit unit)
        {
            lock (locker)
            {
                // unit must be an ZaltaVex, or the cast throws.
                ZaltaVex zaltaVex = (ZaltaVex)unit;
                // Only the first wrapper with a matching ID is replaced, and the method then
                // returns. Replacing the wrapper at its existing index leaves its position in the
                // list unchanged.
                foreach (FriendListModel model in this.friendManager.GetAll())
                {
                    int index = 0;
                    while (index < model.UserList.Count)
                    {
                        if (model.UserList[index].ID == unit.ID)
                        {
                            // A fresh wrapper is built from the changed unit. For the signed-in
                            // user, Signature is overwritten the same way Initialize does it.
                            ZaltaVexPlus newUnit = new ZaltaVexPlus(zaltaVex);
                            bool isCurUser = unit.ID == App.ResourceCenter.CurrentUserID;
                            if (isCurUser)
                            {
                                newUnit.Signature = CommonHelper.GetTypes();
                            }
                            model.UserList[index] = newUnit;
                            return;
                        }
                        index++;
                    }
                }
            }
        }

       public void SetAllUnitOffline()
        {
            lock (locker)
            {
                // Every wrapper in every catalog is set to OffLine, and then each list is
                // re-sorted. With no one online, comparison4User orders each list as the signed-in
                // user first, then all others by display name.
                List<FriendListModel> friendLit = this.friendManager.GetAll();
                for (int i = 0; i < friendLit.Count; i++)
                {
                    for (int y = 0; y < friendLit[i].UserList.Count; y++)
                    {
                        friendLit[i].UserList[y].UserStatus = UserStatus.OffLine;
                    }
                    friendLit[i].UserList.Sort(this.comparison4User);
                }
            }
        }

        /// <summary>
        /// 备注名称改变：由于需要同时调整成员排序,所以忽略增量信息
        /// </summary>
        /// <param name="unit"></param>
        public void UnitCommentNameChanged(IUnit unit)
        {
            this.UnitInfoChanged(unit);
        }

        /// <summary>
        /// 在缓存中查找指定用户
        /// </summary>
        /// <returns></returns>
        internal ZaltaVexPlus FindUser4Cache(string userid)
        {
            // Linear search over all catalogs in friendManager order. Returns the first wrapper
            // with a matching ID, or null.
            foreach (FriendListModel model in this.friendManager.GetAll())
            {
                foreach (ZaltaVexPlus user in model.UserList)
                {
                    bool isContain = user.ID == userid;
                    if (isContain == false)
                        continue;
                    else
                        return user;
                }
            }
            return null;
        }

        /// <summary>
        /// 获取符合当前好友的分组
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        private ObservableObject<ZaltaVexPlus> GetCatalogUserList4User(IUser user)
        {
            // A null catalog from the cache means ungrouped. An empty catalog name, or a catalog
            // not yet added to friendManager, returns null, which makes AddUser skip the user. For
            // example, a friend mapped to Work before Work exists is not shown.
            string currentCatalog = this.resourceCenter.ClientGlobalCache.CurrentUser.GetFriendCatalog(user.ID) ?? DefineConst.UnGroupedCatalogName;
            if (string.IsNullOrEmpty(currentCatalog))
            {
                return null;
            }
            if (!this.friendManager.Contains(currentCatalog))
            {
                return null;
            }
            return this.friendManager.Get(currentCatalog).UserList;
        }

        /// <summary>
        /// 修改分组名称
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UpdateCatalogName_Click(object sender, RoutedEventArgs e)
        {
            // Renames the catalog whose menu was opened, taking the model from the menu item's
            // DataContext. Both system catalogs are refused. The new name is used only when the
            // dialog returns true.
            try
            {
                if (!App.WhetherOnline())
                {
                    return;
                }
                FriendListModel friendListModel = ((MenuItem)e.Source).DataContext as FriendListModel;
                if (friendListModel == null)
                {
                    return;
                }
                string oldName = friendListModel.CatalogName;
                if (oldName == DefineConst.StrackerCatalogName || oldName == DefineConst.UnGroupedCatalogName)
                {
                    CommonHelper.ShowToolTip("分组名称系统默认不可修改");
                    return;
                }
                EditCatelogNameWindow tempWindow = new EditCatelogNameWindow(oldName);
                if (tempWindow.ShowDialog().GetValueOrDefault())
                {
                    this.ChangeCatelogName(oldName, tempWindow.NewName);
                }
            }
            catch (Exception Ex)
            {
                CommonHelper.ShowToolTip(Ex.Message);
                GlobalResourceManager.Logger.Log(Ex, "左边树状图-》分组菜单-》修改分组名称", ErrorLevel.Standard);
            }
        }

        /// <summary>
        /// 添加分组
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AddCatalogName_Click(object sender, RoutedEventArgs e)
        {
            // Goes offline-check, then dialog, then AddCatalog with isEcho false, then
            // BindSource(false). BindSource(false) rebuilds the view model and collapses every
            // catalog. It runs even when AddCatalog refused a duplicate name.
            if (!App.WhetherOnline())
            {
                return;
            }
            EditCatelogNameWindow tempWindow = new EditCatelogNameWindow();
            if (!tempWindow.ShowDialog().GetValueOrDefault())
            {
                return;
            }
            this.AddCatalog(tempWindow.NewName, false);
            this.BindSource(false);
        }

        /// <summary>
        /// 删除分组
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DeleteCatalogName_Click(object sender, RoutedEventArgs e)
        {
            // Deletes a user-made catalog after confirmation. Its members move locally to
            // ungrouped, the catalog is removed locally, the server is told through
            // RemoveFriendCatalog, and the view is refreshed. Ungrouped and stranger cannot be
            // deleted.
            try
            {
                if (!App.WhetherOnline())
                {
                    return;
                }
                FriendListModel friendListModel = ((MenuItem)e.Source).DataContext as FriendListModel;
                if (friendListModel == null)
                {
                    return;
                }
                string catalogName = friendListModel.CatalogName;
                if (DefineConst.UnGroupedCatalogName == catalogName)
                {
                    CommonHelper.ShowToolTip(string.Format("分组{0}不能删除", catalogName));
                    return;
                }
                if (catalogName == DefineConst.StrackerCatalogName)
                {
                    CommonHelper.ShowToolTip(string.Format("分组{0}不能删除", DefineConst.StrackerCatalogName));
                    return;
                }

                // The IDs are copied first because Catalog4Moved removes each member from
                // friendListModel.UserList, so that list cannot be enumerated while members are
                // moved.
                List<string> friendIDs = new List<string>();
                foreach (ZaltaVexPlus user in friendListModel.UserList)
                {
                    friendIDs.Add(user.ID);
                }

                MessageBoxWindow window = new MessageBoxWindow("提示", string.Format("确定删除分组{0}吗？", friendListModel.CatalogName), ButtonEnum.YesNo);
                // Proceeds only when the dialog returns true and its ButtonResult is Yes.
                if (window.ShowDialog().GetValueOrDefault())
                {
                    if (window.ButtonResult == ButtonResult.Yes)
                    {
                        for (int i = 0; i < friendIDs.Count; i++)
                        {
                            this.Catalog4Moved(friendIDs[i], friendListModel.CatalogName, DefineConst.UnGroupedCatalogName);
                        }
                        this.friendManager.Remove(friendListModel.CatalogName);
                        this.resourceCenter.ClientOutter.RemoveFriendCatalog(friendListModel.CatalogName);
                        this.RefDataBind_CatelogList();
                    }
                }
            }
            catch (Exception Ex)
            {
                CommonHelper.ShowToolTip(Ex.Message);
                GlobalResourceManager.Logger.Log(Ex, "左边树状图-》分组菜单-》删除分组", ErrorLevel.Standard);
            }
        }

        /// <summary>
        /// 发起对话
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SendMessage_Click(object sender, RoutedEventArgs e)
        {
            // Same action as a left click on a member. ClickItem ignores a null or non-member
            // DataContext.
            ZaltaVexPlus zaltaVex = ((FrameworkElement)e.Source).DataContext as ZaltaVexPlus;
            this.ClickItem(zaltaVex);

        }

        /// <summary>
        /// 聊天记录
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MessageRecord_Click(object sender, RoutedEventArgs e)
        {
            ZaltaVexPlus zaltaVex = ((FrameworkElement)e.Source).DataContext as ZaltaVexPlus;
            // chatRecordManager keeps at most one record window per user ID. An existing window is
            // brought to the front instead of opening a second one.
            FlatChatRecordWindow window = App.MainWindow.chatRecordManager.Get(zaltaVex.ID);
            if (window != null)
            {
                ExtenseMethod.Show_Topmost(window);
                return;
            }
            window = new FlatChatRecordWindow(zaltaVex.ID);
            App.MainWindow.chatRecordManager.Add(zaltaVex.ID, window);
            ExtenseMethod.Show_Topmost(window);

        }

        /// <summary>
        /// 用户信息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserInfo_Click(object sender, RoutedEventArgs e)
        {

            ZaltaVexPlus zaltaVex = ((FrameworkElement)e.Source).DataContext as ZaltaVexPlus;
            if (zaltaVex == null)
            {
                return;
            }
            // Only member rows open the info window; any other DataContext is ignored.
            OpenUserInfo_Window(zaltaVex.ID);
        }

        /// <summary>
        /// 打开用户详情界面
        /// </summary>
        /// <param name="destID"></param>
        internal void OpenUserInfo_Window(string destID)
        {
            // Same one-window-per-ID pattern as the chat record window, using
            // App.MainWindow.infoManager.
            bool contain = App.MainWindow.infoManager.Contains(destID);
            if (contain)
            {
                UserInfoWindow tempWindow = App.MainWindow.infoManager.Get(destID);
                ExtenseMethod.Show_Topmost(tempWindow);
                return;
            }

            //新开个窗口,放在最前端
            UserInfoWindow newWindow = new UserInfoWindow(destID);
            App.MainWindow.infoManager.Add(destID, newWindow);
            ExtenseMethod.Show_Topmost(newWindow);
        }

        /// <summary>
        /// 修改备注
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UpdateFirendRemark_Click(object sender, RoutedEventArgs e)
        {
            // Sends a new remark name to the server and leaves the local list unchanged.
            try
            {
                if (!App.WhetherOnline())
                {
                    return;
                }

                ZaltaVexPlus zaltaVex = ((FrameworkElement)e.Source).DataContext as ZaltaVexPlus;
                if (zaltaVex == null)
                {
                    return;
                }
                var tempWindow = new EditCommentNameWindow(zaltaVex.CommentName);
                // Online status is checked again after the modal dialog, because the connection
                // can drop while it is open.
                if (tempWindow.ShowDialog().GetValueOrDefault() && tempWindow.DialogResult.GetValueOrDefault())
                {
                    if (!App.WhetherOnline())
                    {
                        return;

                    }
                    this.resourceCenter.ClientOutter.ChangeUnitCommentName(zaltaVex.ID, tempWindow.NewName);
                }

            }
            catch (Exception Ex)
            {
                CommonHelper.ShowToolTip(Ex.Message);
                GlobalResourceManager.Logger.Log(Ex, "左边树状图-》更多菜单-》修改备注 ", ErrorLevel.Standard);
            }
        }

        /// <summary>
        /// 移到分组
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MoveToCatalog_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!App.WhetherOnline())
                {
                    return;

                }

                // The signed-in user's own row is excluded, since it has no friend catalog to
                // change.
                ZaltaVex zaltaVex = ((FrameworkElement)e.Source).DataContext as ZaltaVexPlus;
                if (zaltaVex == null || zaltaVex.ID == this.resourceCenter.CurrentUserID)//不能修改自己的分组
                {
                    return;
                }

                // A null catalog in the cache means the friend is currently in ungrouped. That
                // same name is passed to both the selector dialog and the move.
                string oldCatalog = this.resourceCenter.ClientGlobalCache.CurrentUser.GetFriendCatalog(zaltaVex.ID) ?? DefineConst.UnGroupedCatalogName;
                FriendCatelogSelectorWindow tempWindow = new FriendCatelogSelectorWindow(oldCatalog, this.resourceCenter.ClientGlobalCache.CurrentUser.GetFriendCatalogList());
                if (tempWindow.ShowDialog().GetValueOrDefault())
                {
                    // The order is: server update, then local move, then a full rebind.
                    // BindSource(true) rebuilds the view model and opens the first catalog.
                    this.resourceCenter.ClientOutter.MoveFriendCatalog(zaltaVex.ID, oldCatalog, tempWindow.NewName);
                    this.Catalog4Moved(zaltaVex.ID, oldCatalog, tempWindow.NewName);
                    this.BindSource(true);
                }

            }
            catch (Exception Ex)
            {
                CommonHelper.ShowToolTip(Ex.Message);
                GlobalResourceManager.Logger.Log(Ex, Ex.Message, ErrorLevel.Standard);
            }
        }

        /// <summary>
        /// 删除好友
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DeleteFirend_Click(object sender, RoutedEventArgs e)
        {
            // The button handler discards the result that Common_DeleteFriend returns.
            ZaltaVex zaltaVex = ((FrameworkElement)e.Source).DataContext as ZaltaVexPlus;
            this.Common_DeleteFriend(zaltaVex);
        }

        /// <summary>
        /// 删除好友
        /// </summary>
        /// <param name="zaltaVex"></param>
        internal bool Common_DeleteFriend(ZaltaVex zaltaVex)
        {
            // Returns true only after the user confirms and the delete steps have run. It returns
            // false for a null user, when offline, for the signed-in user, on cancel, and when an
            // exception is caught (which is also logged and shown).
            if (zaltaVex ==null)
            {
                return false;
            }
            try
            {
                if (!App.WhetherOnline())
                {
                    return false;
                }
                if (zaltaVex.ID == this.resourceCenter.RapidPassiveEngine.CurrentUserID)
                {
                    return false;
                }
                MessageBoxWindow window = new MessageBoxWindow(GlobalResourceManager.GetString("Common_Prompt"), string.Format(GlobalResourceManager.GetString("FriendListBox_ConfirmToDelete"), zaltaVex.Name, zaltaVex.ID), ButtonEnum.YesNo);
                if (window.ShowDialog().GetValueOrDefault())
                {
                    if (window.ButtonResult == ButtonResult.Yes)
                    {
                        // Steps after the server request: remove from this tree, rebuild the
                        // organisation view, clear any chat UI for the ID, then refresh the
                        // recent-list entry.
                        this.resourceCenter.ClientOutter.RemoveFriend(zaltaVex.ID);
                        //删除好友请求可能收取不到
                        this.DeleteUser(zaltaVex.ID);
                        App.MainWindow.orgViewBox.Initial(true);

                        #region 模拟老版本如果没有收到删除请求
                        this.PubVersionDealFriendRemoved(zaltaVex.ID);
                        #endregion
                        App.MainWindow.recentListBox.UpdateUserInfo(zaltaVex.ID);
                        return true;
                    }
                }
                return false;
            }
            catch (Exception Ex)
            {
                CommonHelper.ShowToolTip(Ex.Message);
                GlobalResourceManager.Logger.Log(Ex, Ex.Message, ErrorLevel.Standard);
                return false;
            }
        }

        /// <summary>
        /// 判断是否处理与目标的聊天
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        internal bool PubVersionChatDeal(string id)
        {
            // Decides whether a chat with id is handled. It is when org mode is on, when the unit
            // is not a user (for example a group), when it is a friend, or when it is the
            // signed-in user. For example, a non-friend user with org mode off gives false, and an
            // id missing from the cache gives false.
            IUnit unit = (IUnit)App.ResourceCenter.ClientGlobalCache.GetUnit(id);
            if (unit == null)
            {
                return false;
            }
            bool isFriend = App.ResourceCenter.ClientGlobalCache.CurrentUser.IsFriend(id);
            bool whetherHandled = App.IsOrgEnable || !unit.IsUser || isFriend || id == App.ResourceCenter.CurrentUserID;
            return whetherHandled;
        }

        /// <summary>
        /// 属于某个分组列表统计个数
        /// </summary>
        internal void UpDateCatalogAndNumber(List<FriendListModel> friendList)
        {            
            // Builds each label as name plus count. For example, Work with 3 members becomes
            // Work(3), and an empty Work stays Work. Null entries are skipped, which is what lets
            // Catalog4Moved pass a missing target catalog.
            foreach (FriendListModel tempModel in friendList)
            {
                if (tempModel == null)
                {
                    continue;
                }
                string number = string.Empty;
                if (tempModel.UserList.Count > 0)
                {
                    number = "(" + tempModel.UserList.Count + ")";
                }
                tempModel.CatalogAndNumber = tempModel.CatalogName + number;
            }
        }

        /// <summary>
        ///  刷新指定用户的分组个数和分组名称
        /// </summary>
        /// <param name="userID"></param>
        internal void UpDateCatalogAndNumber(string userID)
        {
            // Looks the catalog up from the cached mapping, falling back to ungrouped. A catalog
            // missing from friendManager yields null, which the list overload skips.
            string currentCatalog = resourceCenter.ClientGlobalCache.CurrentUser.GetFriendCatalog(userID) ?? DefineConst.UnGroupedCatalogName;
            FriendListModel modle = friendManager.Get(currentCatalog);
            List<FriendListModel> friendList = new List<FriendListModel>() { modle };
            this.UpDateCatalogAndNumber(friendList);
        }

        /// <summary>
        ///  好友删除后清理聊天相关的界面
        /// </summary>
        /// <param name="id"></param>
        internal void PubVersionDealFriendRemoved(string id)
        {
            // Marshalled to the UI thread, so it can be called from network callbacks. In org mode
            // nothing is removed. Otherwise, an open chat with this ID is cleared, and the ID is
            // taken out of the recent, pinned and do-not-disturb lists.
            GlobalResourceManager.UiSafeInvoker.ActionOnUI(new Action(() =>
            {
                if (App.IsOrgEnable)
                {
                    return;
                }
                if (App.MainWindow.PageDataContext.CurChatID == id)
                {
                    App.MainWindow.TalkCoumRight.Content = null;
                    if (App.MainWindow.PageDataContext != null)
                    {
                        App.MainWindow.PageDataContext.CurChatID = string.Empty;
                    }
                }
                App.MainWindow.recentListBox.RemoveUnit(id);
                App.MainWindow.TopChatList.Remove(id);
                App.MainWindow.DontDisTurbList.Remove(id);
            }));
        }

        /// <summary>
        /// 呼叫通话消息记录
        /// </summary>
        internal void UserCallSave2DataBase(CommunicateMediaType mediaType, string sendID, string receiveID, string callDuration, DateTime occureTime, bool isGroup = false)
        {
            // Forwards to the UI thread with the same arguments.
            GlobalResourceManager.UiSafeInvoker.ActionOnUI<CommunicateMediaType, string, string, string, DateTime, bool>(UISafe_UserCallSave2DataBase, mediaType, sendID, receiveID, callDuration, occureTime, isGroup);        
        }

        private void UISafe_UserCallSave2DataBase(CommunicateMediaType mediaType, string sendID, string receiveID, string callDuration, DateTime occureTime, bool isGroup)
        {
            MainWindow mainWindow = App.MainWindow;
            // Stores the call as a chat record keyed by its SpeakerID. The other party is
            // whichever ID is not the signed-in user; for example, if the signed-in user is A,
            // then send A/receive B gives B, and send B/receive A also gives B.
            var chat = new ChatMessageRecord(sendID, receiveID, isGroup, mediaType, callDuration);
            chat.OccureTime = occureTime;
            App.ResourceCenter.ClientOutter.StoreChatMessageRecord(chat.SpeakerID, chat);

            string unitId;
            if (sendID != App.ResourceCenter.CurrentUserID)
            {
                unitId = sendID;
            }
            else
            {
                unitId = receiveID;
            }
            IUnit tareg = (IUnit)App.ResourceCenter.ClientGlobalCache.GetUnit(unitId);
            //对方是普通用户
            if (tareg.IsUser)
            {
                ZaltaVex destUser = App.ResourceCenter.ClientGlobalCache.GetUser(tareg.ID);
                destUser.LastWordsRecord = new LastWordsRecord(chat);
            }
            else//对方是群组
            {
                OrayGroup destGroup = App.ResourceCenter.ClientGlobalCache.GetGroup(tareg.ID, false);
                destGroup.LastWordsRecord = new LastWordsRecord(chat);
            }
            mainWindow.RecentListBox.LastWordChanged(tareg, mediaType == CommunicateMediaType.Text ? chat.ContentString : GlobalResourceManager.GetString("FriendListBox_VoideAndVice"), true);

            // Only an already-open chat form receives the record; no new form is created. The form
            // is cast directly to FriendChatBox.
            IOwnerChatForm obj = (IOwnerChatForm)MainWindow.ChatFormController.GetExistedForm(unitId);
            bool IsExitstedForm = obj != null;
            if (IsExitstedForm)
            {
                FriendChatBox friendChat = (FriendChatBox)obj;
                friendChat.HandleChatMessage(chat);
            }

        }

        #endregion

        #region 根据好友名称查找好友的业务处理

        /// <summary>
        /// In org mode, every cached user is returned. Otherwise the server is searched with an
        /// empty filter and a page size of int.MaxValue, to fetch all users in one page.
        /// </summary>
        internal List<ZaltaVex> GetAllUser()
        {
            if (App.IsOrgEnable)
            {
                return App.ResourceCenter.ClientGlobalCache.GetAllUser();
            }
            UserPage<ZaltaVex> userPage = App.ResourceCenter.ClientOutter.SearchUserPage("", 0, int.MaxValue);
            return userPage.UserList;
        }

        /// <summary>
        /// The cache path matches a substring in DisplayName, Name or ID, and string.Contains is
        /// case-sensitive. The server path fetches a first page of 10 and, if TotalEntityCount is
        /// larger, queries again with that total as the page size. For example, 37 matches lead to
        /// a second call of size 37.
        /// </summary>
        internal List<ZaltaVex> GetAllUser4Filter(string filter, bool isSearchCache)
        {
            if (isSearchCache)
            {
                List<ZaltaVex> result = new List<ZaltaVex>();
                List<ZaltaVex> allUsers = App.ResourceCenter.ClientGlobalCache.GetAllUser();
                foreach (ZaltaVex user in allUsers)
                {
                    if (user.DisplayName.Contains(filter) || user.Name.Contains(filter) || user.ID.Contains(filter))
                    {
                        result.Add(user);
                    }
                }
                return result;
            }

            UserPage<ZaltaVex> userPage = App.ResourceCenter.ClientOutter.SearchUserPage(filter, 0, 10);
            List<ZaltaVex> userList = userPage.UserList;
            if (userPage.TotalEntityCount > 10)
            {
                UserPage<ZaltaVex> allPage = App.ResourceCenter.ClientOutter.SearchUserPage(filter, 0, userPage.TotalEntityCount);
                userList = allPage.UserList;
            }
            return userList;
        }

        internal List<ZaltaVex> GetUser4filter(string filter)
        {
            List<ZaltaVex> result = new List<ZaltaVex>();
            try
            {
                // In org mode, the cache is filtered on ID and Name only; DisplayName is not
                // checked here, unlike GetAllUser4Filter. Outside org mode the server does the
                // filtering.
                if (App.IsOrgEnable)
                {
                    List<ZaltaVex> allUsers = App.ResourceCenter.ClientGlobalCache.GetAllUser();
                    foreach (ZaltaVex user in allUsers)
                    {
                        if (user.ID.Contains(filter) || user.Name.Contains(filter))
                        {
                            result.Add(user);
                        }
                    }
                }
                else
                {
                    UserPage<ZaltaVex> userPage = App.ResourceCenter.ClientOutter.SearchUserPage(filter, 0, int.MaxValue);
                    result = userPage.UserList;
                }
                return result;
            }
            catch (Exception ex)
            {
                GlobalResourceManager.Logger.Log(ex, "查找用户异常:", ErrorLevel.Standard);
                CommonHelper.ShowToolTip("查找用户异常:" + ex.Message);
                return result;
            }
        }

        internal List<OrayGroup> GetGroup4filter(string filter)
        {
            List<OrayGroup> result = new List<OrayGroup>();
            try
            {
                // Groups are fetched from the server with an empty filter, using the same
                // ten-then-total paging as GetAllUser4Filter. The filter is then applied locally
                // to the group's ID and DisplayName and to the creator's ID, DisplayName and Name.
                // If an exception is thrown, the groups matched so far are returned.
                GroupPage<OrayGroup> groupPage = App.ResourceCenter.ClientOutter.SearchGroupPage("", 0, 10);
                List<OrayGroup> groupList = groupPage.GroupList;
                if (groupPage.TotalEntityCount > 10)
                {
                    GroupPage<OrayGroup> allPage = App.ResourceCenter.ClientOutter.SearchGroupPage("", 0, groupPage.TotalEntityCount);
                    groupList = allPage.GroupList;
                }
                foreach (OrayGroup group in groupList)
                {
                    IUnit creator = App.ResourceCenter.ClientGlobalCache.GetUnit(group.CreatorID);
                    if (group.ID.Contains(filter) || group.DisplayName.Contains(filter) || creator.ID.Contains(filter) || creator.DisplayName.Contains(filter) || creator.Name.Contains(filter))
                    {
                        result.Add(group);
                    }
                }
                return result;
            }
            catch (Exception ex)
            {
                GlobalResourceManager.Logger.Log(ex, "查找群组异常:", ErrorLevel.Standard);
                CommonHelper.ShowToolTip("查找群组异常:" + ex.Message);
                return result;
            }
        }

        /// <summary>
        /// Fetches every group in one page, using int.MaxValue as the page size.
        /// </summary>
        internal List<OrayGroup> GetAllGroup()
        {
            GroupPage<OrayGroup> groupPage = App.ResourceCenter.ClientOutter.SearchGroupPage("", 0, int.MaxValue);
            return groupPage.GroupList;
        }

        /// <summary>
        /// 符合当前同时是桌面端的用户 但是被禁用登录后不能再显示
        /// </summary>
        /// <param name="zaltaVex"></param>
        /// <returns></returns>
        internal bool IsShowStopingUser(ZaltaVex zaltaVex)
        {
            // Returns true when the user should be shown, meaning they exist and are not
            // StopUsing. Initialize hides friends for which this is false.
            if (null == zaltaVex)
            {
                return false;
            }
            return zaltaVex.UserState != TalkBase.UserState.StopUsing;
        }

        /// <summary>
        /// Same rule as the ZaltaVex overload, using a cache lookup by ID first.
        /// </summary>
        internal bool IsShowStopingUser(string id)
        {
            ZaltaVex temp = App.ResourceCenter.ClientGlobalCache.GetUser(id);  
            if (null == temp)
            {
                return false;
            }
            return temp.UserState != TalkBase.UserState.StopUsing;
        }

        /// <summary>
        /// 停用的用户不能单独建立聊天
        /// </summary>
        /// <param name="destID"></param>
        /// <returns></returns>
        internal bool IfPrivateChat(string destID)
        {
            // Decides whether a one-to-one chat may start. An unknown ID gives false. The
            // signed-in user or a non-user unit gives true. A user missing from the cache gives
            // false, and a StopUsing user gives false with a tooltip. A friend gives true. A
            // stranger gives true only when some group contains them and the signed-in user is
            // that group's creator or an administrator; otherwise a tooltip is shown and the
            // result is false.
            IUnit unit = (IUnit)App.ResourceCenter.ClientGlobalCache.GetUnit(destID);
            if (unit == null)
            {
                return false;
            }
            //是当前用户或者目标不是用户 直接返回
            if (destID == this.currentID || !unit.IsUser)
            {
                return true;
            }

            ZaltaVex destUser = App.ResourceCenter.ClientGlobalCache.GetUser(destID);
            if (destUser == null)
            {
                return false;
            }
            //当前聊天的是已删除或者已经停用的用户
            if (destUser.UserState == UserState.StopUsing)
            {
                CommonHelper.ShowToolTip("该用户已停用");
                return false;
            }

            if (App.ResourceCenter.ClientGlobalCache.CurrentUser.IsFriend(destID))
            {
                return true;
            }

            //陌生人：判断是否在同一个群 且当前用户是群主或管理员
            List<OrayGroup> existGroups = App.ResourceCenter.ClientGlobalCache.GetAllGroups();
            foreach (OrayGroup item in existGroups)
            {
                if (item == null)
                {
                    continue;
                }
                if (!item.MemberList.Contains(destID))
                {
                    continue;
                }
                List<string> managerIDs = item.GetAdministratorIDList();
                bool whetherHasSameGroup = managerIDs.Contains(this.currentID) || item.CreatorID == this.currentID;
                if (whetherHasSameGroup)
                {
                    return true;
                }
            }
            CommonHelper.ShowToolTip("两个用户群不同");
            return false;
        }

        /// <summary>
        /// 分组排序：未分组在前，陌生人在后，其余按名称
        /// </summary>
        private int CompareChatListItem(FriendListModel a, FriendListModel b)
        {
            // Reference equality returns 0 first. Ungrouped sorts before everything and stranger
            // after everything; all other catalogs compare by culture-sensitive CompareTo on their
            // names.
            if (a == b)
            {
                return 0;
            }
            if (a.CatalogName == DefineConst.UnGroupedCatalogName)
            {
                return -1;
            }
            if (b.CatalogName == DefineConst.UnGroupedCatalogName)
            {
                return 1;
            }
            if (a.CatalogName == DefineConst.StrackerCatalogName)
            {
                return 1;
            }
            if (b.CatalogName == DefineConst.StrackerCatalogName)
            {
                return -1;
            }
            return a.CatalogName.CompareTo(b.CatalogName);
        }

        /// <summary>
        /// Nulls sort first, then the signed-in user. Any status other than OffLine counts as
        /// online and sorts before offline users, and ties are broken by display name. For example,
        /// online Bob comes before offline Amy, while two online users Amy and Bob stay in
        /// alphabetical order.
        /// </summary>
        public int Comparison4UserItem(ZaltaVexPlus x, ZaltaVexPlus y)
        {
            if (x == y)
            {
                return 0;
            }
            if (x == null)
            {
                return -1;
            }
            if (y == null)
            {
                return 1;
            }
            if (x.ID == resourceCenter.CurrentUserID)
            {
                return -1;
            }
            if (y.ID == resourceCenter.CurrentUserID)
            {
                return 1;
            }
            bool xOffline = x.UserStatus == UserStatus.OffLine;
            bool yOffline = y.UserStatus == UserStatus.OffLine;
            if (xOffline == yOffline)
            {
                return x.DisplayName.CompareTo(y.DisplayName);
            }
            if (!xOffline)
            {
                return -1;
            }
            return 1;
        }
        #endregion

        #region 搜索框
        private void UserSearchTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Typing only hides the hint; the search itself runs on Enter in
            // UserSearchTextBox_PreviewKeyDown. Clearing the box while results are showing
            // restores the tree and hides the results and the no-result tip.
            string searchText = ((TextBox)sender).Text.Trim();
            if (!string.IsNullOrEmpty(searchText))
            {
                UserListSearchTips.Visibility = Visibility.Collapsed;
                return;
            }
            if (scrollViewer.Visibility == Visibility.Collapsed)
            {
                scrollViewer.Visibility = Visibility.Visible;
                UserListSearchTips.Visibility = Visibility.Visible;
                searchUserListBox.Visibility = Visibility.Collapsed;
                searchTip.Visibility = Visibility.Collapsed;
            }
        }
        #endregion

        #region 发消息的处理
        /// <summary>
        /// 打开聊天并标记当前选中的用户
        /// </summary>
        /// <param name="tempUser"></param>
        internal void ClickItem(ZaltaVexPlus tempUser)
        {
            // Rows with an empty UserID are ignored. The chat form is looked up by ID, while the
            // highlight is compared by UserID. The clicked wrapper is marked IsCurUser and the
            // flag is cleared on every other member, so at most one row stays highlighted.
            if (tempUser == null || tempUser.UserID.Length <= 0)
            {
                return;
            }

            MainWindow.ChatFormController.GetForm(tempUser.ID, true);
            tempUser.IsCurUser = true;

            if (this.PageDataContext != null && this.PageDataContext.FriendListModels.Any())
            {
                foreach (var catalog in this.PageDataContext.FriendListModels)
                {
                    if (catalog.UserList == null || catalog.UserList.Any() == false)
                    {
                        continue;
                    }
                    foreach (var user in catalog.UserList)
                    {
                        if (user.IsCurUser && user.UserID != tempUser.UserID)
                        {
                            user.IsCurUser = false;
                        }
                    }

                }

            }

        }

        internal void ClearClickItem()
        {
            // Clears the highlight on every member of every catalog, for example when no chat is
            // selected.
            if (this.PageDataContext != null && this.PageDataContext.FriendListModels.Any())
            {
                foreach (var catalog in this.PageDataContext.FriendListModels)
                {
                    if (catalog.UserList == null || catalog.UserList.Any() == false)
                    {
                        continue;
                    }
                    foreach (var user in catalog.UserList)
                    {
                        if (user.IsCurUser == true)
                            user.IsCurUser = false;
                    }

                }

            }
        }
        #endregion

        #region treeview样式控制


        //点击展开分组
        private void TreeViewItem_PreviewMouseDown_Level1(object sender, MouseButtonEventArgs e)
        {
            // A mouse-down on a catalog header toggles that catalog. Member rows have a
            // non-FriendListModel DataContext and are ignored.
            FriendListModel friend = ((FrameworkElement)e.Source).DataContext as FriendListModel;
            if (friend == null)
            {
                return;
            }
            ExpandInternal(this.myFriendTreeView, friend, false);
        }


        /// <summary>
        /// 展开或收起指定分组
        /// </summary>
        /// <param name="targetItemContainer"></param>
        /// <param name="tarFriendListModel"></param>
        /// <param name="isAllWaysExpanded"></param>
        private static void ExpandInternal(object targetItemContainer, object tarFriendListModel, bool isAllWaysExpanded = false)
        {
            // Walks only the top-level generated containers. Containers that have not been
            // generated, or catalogs with no members, are skipped, so an empty catalog cannot be
            // toggled. Matching is by CatalogName. The new state is the opposite of
            // target.IsExpanded, or true when isAllWaysExpanded is set. It is written to both the
            // model and the container so the two agree.
            bool ischeckFind = targetItemContainer == null;
            if (ischeckFind)
            {
                return;
            }

            ItemsControl container = (ItemsControl)targetItemContainer;
            if (container.Items == null)
            {
                return;
            }
            FriendListModel target = (FriendListModel)tarFriendListModel;

            for (int index = 0; index < container.Items.Count; index++)
            {
                TreeViewItem treeViewItem = container.ItemContainerGenerator.ContainerFromIndex(index) as TreeViewItem;
                if (treeViewItem == null || !treeViewItem.HasItems)
                {
                    continue;
                }
                FriendListModel temp = treeViewItem.DataContext as FriendListModel;
                bool isContain = temp.CatalogName == target.CatalogName;
                if (!isContain)
                {
                    continue;
                }
                bool isExpanded = isAllWaysExpanded ? true : !target.IsExpanded;
                temp.IsExpanded = isExpanded;
                treeViewItem.IsExpanded = isExpanded;
            }
        }


        internal void SetTwinkleState(string unitID, bool v)
        {            
        }

        #endregion

        #region 导航到目标人

        /// <summary>
        /// When the pointer leaves the list, every hover flag is cleared, so no row stays
        /// highlighted.
        /// </summary>
        private void ScrollViewer_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.PageDataContext != null && this.PageDataContext.FriendListModels.Any())
            {
                foreach (var catalog in this.PageDataContext.FriendListModels)
                {
                    if (catalog.UserList != null && catalog.UserList.Any())
                    {
                        foreach (var user in catalog.UserList)
                        {
                            if (user.IsSelected)
                                user.IsSelected = false;
                        }
                    }
                }

            }
        }
        #endregion

        #region 鼠标经过背景色改变
        private void TreeViewItem_MouseEnter(object sender, MouseEventArgs e)
        {
            // Entering a row flips IsSelected rather than setting it. ScrollViewer_MouseLeave
            // resets all flags.
            ZaltaVexPlus user = ((FrameworkElement)e.Source).DataContext as ZaltaVexPlus;
            if (user == null || user.UserID.Length <= 0)
            {
                return;
            }
            user.IsSelected = !user.IsSelected;
        }
        #endregion

        #region 界面right菜单事件及相关几个模块方法

        /// <summary>
        /// Checks online status and then opens ForwardWindow modally with the member's ID.
        /// </summary>
        private void SendPersonCard_Click(object sender, RoutedEventArgs e)
        {
            ZaltaVexPlus zaltaVex = ((FrameworkElement)e.Source).DataContext as ZaltaVexPlus;

            bool noOnLine = !App.WhetherOnline();
            if (noOnLine)
            {
                return;
            }
            ForwardWindow window = new ForwardWindow(zaltaVex.ID, true);
            window.ShowDialog();
        }

        /// <summary>
        /// Runs only on Enter with non-empty trimmed text. The first search swaps the tree for the
        /// result list. The no-result tip is shown when searchUserListBox reports no match.
        /// </summary>
        private void UserSearchTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            string searchText = this.UserSearchTextBox.Text.Trim();
            if (e.Key != Key.Return || string.IsNullOrEmpty(searchText))
            {
                return;
            }

            bool ExistValue = scrollViewer.Visibility == Visibility.Visible;
            if (ExistValue)
            {
                scrollViewer.Visibility = Visibility.Collapsed;
                UserListSearchTips.Visibility = Visibility.Collapsed;
                searchUserListBox.Visibility = Visibility.Visible;
            }
            searchUserListBox.SearchUserWithStr(searchText, true);
            searchTip.Visibility = ExtenseMethod.GetVisibility(!searchUserListBox.ExistValue);
        }


        private void TextBlock_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Clearing the text raises TextChanged, which brings the tree back if search results
            // were showing. Focus then moves to the main window's RecentBtn.
            this.UserSearchTextBox.Text = "";
            App.MainWindow.RecentBtn.Focus();

        }

        private void TreeViewItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A left-button press on a member opens its chat through ClickItem, the same path as
            // the send-message menu item.
            ZaltaVexPlus zaltaVex = ((FrameworkElement)e.Source).DataContext as ZaltaVexPlus;
            this.ClickItem(zaltaVex);
        }


        #endregion
    }
}
