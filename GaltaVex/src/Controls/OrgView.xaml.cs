/*
 * A WPF control that shows the organization tree, with users under their organizations, built from
 * the client cache of a ResourceCenter. Initialize stores the center and calls Initial, which
 * groups organizations by OrgLevel and builds OrgItemLevel nodes recursively from the level-0
 * root. Initial then attaches users, and BindSource wraps the root in a new OrgViewModel used as
 * both DataContext and tree source. orgNodeManager maps organization IDs to their nodes and is the
 * shared index for lookups, edits, searches and visibility passes, while user nodes sit only in
 * their organization's OrgItemLevelList. Context-menu handlers send organization changes through
 * ClientOutter and then patch the local tree, and the search handlers either rebuild the tree from
 * a filtered user list or toggle ShowVisibility on existing nodes.
 */
using EvteMex;
using GaltaVex.Models;
using GaltaVex.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TalkBase;
using TalkBase.Client;
using ESBasic.ObjectManagement.Managers;
using ESBasic;
using ESBasic.Loggers;
using GaltaVex.Controller;
using GaltaVex.ViewModels;

namespace GaltaVex.Controls
{
    /// <summary>
    /// OrgView.xaml 的交互逻辑
    /// </summary>
    public partial class OrgView : UserControl
    {
        //资源管理
        ResourceCenter<ZaltaVex, OrayGroup, OrayOrganization> resourceCenter;

        /// <summary>
        /// Set by BindSource to the same OrgViewModel it assigns to DataContext. The search and
        /// mouse-leave handlers read OrgListModels from it, and it stays null until the first
        /// BindSource.
        /// </summary>
        public OrgViewModel PageDataContext { get; set; }

        /// <summary>
        /// Index from organization ID to tree node. Only organization nodes are added here, by
        /// Initial, ReloadOrgView, FillOrgViewModel4Org, InsertIntoOrgLevelManager and AddOrg.
        /// FindItem, RemoveOrg and the visibility passes depend on it.
        /// </summary>
        ObjectManager<string, OrgItemLevel> orgNodeManager = new ObjectManager<string, OrgItemLevel>();

        Window parentWindow = null;
        /// <summary>
        /// Cleared only by FinishBatchLoad. StartBatchLoad, Initial and ReloadOrgView all set it to
        /// true.
        /// </summary>
        public bool InBatchLoad { get { return this.inBatchLoad; } }
        bool inBatchLoad = false;
        /// <summary>
        /// Serializes AddOrg, ChangeOrgName, the private AddUser and UserCommentNameChanged.
        /// RemoveOrg, RemoveUser and the click handlers change the tree without taking it.
        /// </summary>
        object locker = new object();
        bool isShowTextBox = true;
        /// <summary>
        /// Setting false collapses stackPanel. Setting true afterwards only updates the field and
        /// leaves the panel collapsed.
        /// </summary>
        public bool IsShowTextBox
        {
            get { return this.isShowTextBox; }
            set
            {
                this.isShowTextBox = value;
                if (!this.isShowTextBox)
                {
                    this.stackPanel.Visibility = Visibility.Collapsed;
                }
            }
        }

        public string ParentID { get { return parentID; } set { parentID = value; } }
        string parentID;

        /// <summary>
        /// Raised by TreeViewItem_PreviewMouseDown after an organization node's expansion has been
        /// toggled, with that node as the argument.
        /// </summary>
        public event CbGeneric<OrgItemLevel> UnhandleOrgItemChange;

        bool firstLoad = true;

        OrgItemLevel rootOrgItemLevel = new OrgItemLevel();//这里必须new，不然因为无法初始化而报错（System.Windows.Data error:27: Path 错误: 属性“AccountName”在类型“OrgItemLevel”上是不可访问的。）

        public OrgView()
        {
            InitializeComponent();
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
        }
        /// <summary>
        /// Must run before any member that reads resourceCenter. Passing initUser as false builds a
        /// tree of organizations only.
        /// </summary>
        internal void Initialize(ResourceCenter<ZaltaVex, OrayGroup, OrayOrganization> center, Window _parentWindow, bool initUser = true)
        {
            this.resourceCenter = center;
            this.parentWindow = _parentWindow;

            this.Initial(initUser);
        }

        /// <summary>
        /// 加载组织和用户
        /// </summary>
        public void Initial(bool initUser)
        {
            //取出组织列表
            List<OrayOrganization> orgs = this.resourceCenter.ClientGlobalCache.OrganizationManager.GetItems();

            // Collects every cached organization and remembers the one with OrgLevel 0 as the
            // root. If several have level 0, the last one seen wins.
            List<IOrgItem> list = new List<IOrgItem>();
            IOrgItem zero = null; //根结点
            foreach (OrayOrganization org in orgs)
            {
                if (org.OrgLevel == 0)
                {
                    zero = org;
                }
                list.Add(org);
            }

            // Without a level-0 organization the tree has no root, so Initial throws here, while
            // ReloadOrgView returns quietly instead.
            if (zero == null)
                throw new Exception("组织结构中不存在根结点");
            // Buckets organizations by level so each recursion step scans only the next level. For
            // example, levels 0, 1, 1, 2 give the keys 0→[root], 1→[a, b] and 2→[c].
            Dictionary<int, List<IOrgItem>> dic = new Dictionary<int, List<IOrgItem>>(); //效率提高
            int maxLevel = zero.OrgLevel;//当前最大的组织level
            foreach (IOrgItem orgItem in list)
            {
                if (orgItem.OrgLevel > maxLevel)//更新组织level
                {
                    maxLevel = orgItem.OrgLevel;
                }
                if (!dic.ContainsKey(orgItem.OrgLevel))
                {
                    dic.Add(orgItem.OrgLevel, new List<IOrgItem>());
                }
                dic[orgItem.OrgLevel].Add(orgItem);
            }

            // The root is registered in orgNodeManager and recorded as parentID before recursion
            // starts, so that its children can be attached beneath it.
            this.inBatchLoad = true;
            this.rootOrgItemLevel = new OrgItemLevel((OrayOrganization)zero);
            this.parentID = this.rootOrgItemLevel.ID;
            this.orgNodeManager.Add(this.rootOrgItemLevel.ID, this.rootOrgItemLevel);
            // Recursion starts at level 0 and assumes each child's OrgLevel is exactly its
            // parent's level plus one.
            this.FillOrgViewModel4Org(this.rootOrgItemLevel, 0, dic);

            List<ZaltaVex> zaltaVexs = new List<ZaltaVex>();
            // Users are attached only after every organization node exists, because
            // FillOrgVIewModel4User finds a user's node through orgNodeManager.
            if (initUser)
            {
                zaltaVexs = this.resourceCenter.ClientGlobalCache.GetAllUser();
                FillOrgVIewModel4User(zaltaVexs);
            }
            this.BindSource();
            this.inBatchLoad = true;//为了实现添加组织结点的时候能正常任何判断

        }
        /// <summary>
        /// 根据条件过滤组织显示源
        /// </summary>
        /// <param name="zaltaVexs">用户列表</param>
        private void ReloadOrgView(List<ZaltaVex> zaltaVexs)
        {
            // Detaches the old tree source before the rebuild. BindSource later attaches the new
            // root.
            this.myOrgTreeView.ItemsSource = null;

            //取出组织列表
            List<OrayOrganization> orgs = this.resourceCenter.ClientGlobalCache.OrganizationManager.GetItems();

            List<IOrgItem> list = new List<IOrgItem>();
            IOrgItem zero = null; //根结点
            foreach (OrayOrganization org in orgs)
            {
                if (org.OrgLevel == 0)
                {
                    zero = org;
                }
                list.Add(org);
            }

            if (zero == null)
                return;
            Dictionary<int, List<IOrgItem>> dic = new Dictionary<int, List<IOrgItem>>(); //效率提高
            int maxLevel = zero.OrgLevel;//当前最大的组织level
            foreach (IOrgItem orgItem in list)
            {
                if (orgItem.OrgLevel > maxLevel)//更新组织level
                {
                    maxLevel = orgItem.OrgLevel;
                }
                if (!dic.ContainsKey(orgItem.OrgLevel))
                {
                    dic.Add(orgItem.OrgLevel, new List<IOrgItem>());
                }
                dic[orgItem.OrgLevel].Add(orgItem);
            }

            this.inBatchLoad = true;
            this.rootOrgItemLevel = new OrgItemLevel((OrayOrganization)zero);
            this.parentID = this.rootOrgItemLevel.ID;
            this.orgNodeManager.Add(this.rootOrgItemLevel.ID, this.rootOrgItemLevel);
            this.FillOrgViewModel4Org(this.rootOrgItemLevel, 0, dic);

            // Only the users passed in are attached, so the rebuilt tree has every organization
            // but only the matching users.
            FillOrgVIewModel4User(zaltaVexs);
            this.BindSource();

            this.inBatchLoad = true;//为了实现添加组织结点的时候能正常任何判断
        }

        private void BindSource()
        {
            // Blocks the calling thread for 100 ms on every rebind, which means on every add,
            // rename, delete or update that calls this method.
            System.Threading.Thread.Sleep(100);
            // Each call subscribes the handler again. The handler only resets the main window's
            // organization button cursor.
            this.myOrgTreeView.Loaded += MyOrgTreeView_Loaded;

            if (this.rootOrgItemLevel != null)
            {
                this.rootOrgItemLevel.IsExpanded = true;
            }

            // A new view model whose single top-level item is the root. Assigning it to both
            // DataContext and PageDataContext keeps the two references pointing at the same
            // object.
            ObservableObject<OrgItemLevel> orgModelDataSource = new ObservableObject<OrgItemLevel>() { this.rootOrgItemLevel };
            OrgViewModel viewModel = new OrgViewModel() { OrgListModels = orgModelDataSource };
            this.DataContext = viewModel;
            this.PageDataContext = viewModel;

            //绑定界面显示源
            this.myOrgTreeView.ItemsSource = viewModel.OrgListModels;
            ExtenseMethod.ExpandFirstNode(this.myOrgTreeView);
        }

        /// <summary>
        /// Runs when the tree finishes loading and sets the main window's OrgBtn cursor back to the
        /// arrow.
        /// </summary>
        private void MyOrgTreeView_Loaded(object sender, RoutedEventArgs e)
        {
            (App.MainWindow.OrgBtn).Cursor = System.Windows.Input.Cursors.Arrow;
        }

        //开始批量数据的加载
        public void StartBatchLoad()
        {
            this.inBatchLoad = true;
        }

        //结束批量数据的加载
        public void FinishBatchLoad()
        {
            this.inBatchLoad = false;
        }

        #region(公共方法)
        //增加一个用户
        public void AddUser(IUser user)
        {
            // Ignores the user it is given and rebuilds the whole tree, users included, through
            // Initial.
            this.Initial(true);
        }

        //递归给OrgViewModel的结点树添加组织结点
        private void FillOrgViewModel4Org(OrgItemLevel currentNode, int currentLevel, Dictionary<int, List<IOrgItem>> dic)
        {
            // Recursion stops when there is no bucket for the next level. Only organizations one
            // level below whose ParentID equals this node's ID are attached, so a level-3
            // organization whose parent is at level 1 never appears.
            if (!dic.ContainsKey(currentLevel + 1)) //没有下一级组织
                return;
            List<IOrgItem> orglist = dic[currentLevel + 1];
            foreach (IOrgItem org in orglist)
            {//找到父结点是当前结点的org
                if (org.ParentID == currentNode.ID)
                {
                    OrayOrganization orayOrganization = (OrayOrganization)org;
                    OrgItemLevel orgLevel = new OrgItemLevel(orayOrganization);
                    currentNode.OrgItemLevelList.Add(orgLevel);
                    this.orgNodeManager.Add(orgLevel.ID, orgLevel);
                    // Depth-first: each child's subtree is complete before the next sibling is
                    // added.
                    this.FillOrgViewModel4Org(orgLevel, currentLevel + 1, dic);
                }
            }
        }

        //给OrgView里添加User
        private void FillOrgVIewModel4User(List<ZaltaVex> zaltaVexs)
        {
            // Skips users with an empty OrgID, users whose organization is not indexed, and users
            // that IsShowStopingUser rejects. User nodes are appended after the organization
            // children built earlier, so organizations come first in each list.
            foreach (ZaltaVex user in zaltaVexs)
            {
                if (string.IsNullOrEmpty(user.OrgID))
                    continue;
                OrgItemLevel node = this.orgNodeManager.Get(user.OrgID);
                if (node != null)
                {
                    if (!App.MainWindow.friendListBox.IsShowStopingUser(user))
                        continue;
                    OrgItemLevel userNode = new OrgItemLevel(user);
                    node.OrgItemLevelList.Add(userNode);
                }
            }
        }

        /// <summary>
        /// Adds the organization under its parent unless a child with the same ID is already there,
        /// which prevents duplicate nodes. If the parent is not in the tree, nothing happens.
        /// </summary>
        private void InsertIntoOrgLevelManager(OrayOrganization orayOrganization)
        {
            OrgItemLevel parentNode = this.FindItem(orayOrganization.ParentID, UnitType.Org);
            if(parentNode != null)
            {
                OrgItemLevel item = parentNode.OrgItemLevelList.Find(x => x.ID == orayOrganization.ID);
                if (item == null)
                {
                    item = new OrgItemLevel(orayOrganization);
                    parentNode.OrgItemLevelList.Add(item);
                    this.orgNodeManager.Add(item.ID, item);
                }
            }
        }

        /// <summary>
        /// Inserts the new organization before the parent's first user child, so organizations stay
        /// ahead of users. For [orgA, orgB, user1] the index becomes 2. With no user child, the
        /// index stays 0 and the new node goes to the top.
        /// </summary>
        public void AddOrg(IOrgItem orayOrganization)
        {
            try
            {
                lock (this.locker)
                {
                    OrgItemLevel parentNode = this.FindItem(orayOrganization.ParentID, UnitType.Org);
                    if (parentNode == null)
                        return;

                    OrgItemLevel item = new OrgItemLevel((OrayOrganization)orayOrganization);
                    ObservableObject<OrgItemLevel> itemList = parentNode.OrgItemLevelList;  //对orgLevelManager的修改在这里就能修改了！
                    int index = 0;
                    for (int i = 0; i < itemList.Count; i++)
                    {
                        if (itemList[i].IsUser)
                        {
                            index = i;
                            break;
                        }
                    }

                    parentNode.OrgItemLevelList.Insert(index, item);
                    this.orgNodeManager.Add(item.ID, item);
                    // Any exception from the insert or the rebind is logged and not rethrown.
                    BindSource();
                }
            }
            catch (Exception ex)
            {
                GlobalResourceManager.Logger.Log(ex, "OrgView.AddOrg Error", ErrorLevel.Standard);
            }
        }
        /// <summary>
        /// The index entry is removed first, then the node is detached from its parent. The root
        /// has no indexed parent, so for the root only the index entry goes.
        /// </summary>
        public void RemoveOrg(String orgID)
        {
            OrgItemLevel item = orgNodeManager.Get(orgID);
            if (item == null)
                return;

            orgNodeManager.Remove(orgID);

            OrgItemLevel parent = orgNodeManager.Get(item.ParentID);
            if (parent == null)
                return;

            parent.OrgItemLevelList.Remove(item);
        }
        /// <summary>
        /// Changes only the local node's Name. Neither the cache nor the server is updated here,
        /// unlike RenameOrgItem.
        /// </summary>
        public void ChangeOrgName(String orgID, String newName)
        {
            lock (this.locker)
            {
                OrgItemLevel orgItemLevel = FindItem(orgID, UnitType.Org);
                if (orgItemLevel != null)
                {
                    orgItemLevel.Name = newName;
                    BindSource();
                }
            }
        }
        /// <summary>
        /// Appends a user node to the user's organization, or does nothing if that organization is
        /// not indexed. Unlike FillOrgVIewModel4User, it does not check IsShowStopingUser.
        /// </summary>
        private void AddUser(ZaltaVex zaltaVex)
        {
            lock (this.locker)
            {
                OrgItemLevel orgLevel = orgNodeManager.Get(zaltaVex.OrgID);
                if (orgLevel != null)
                    orgLevel.OrgItemLevelList.Add(new OrgItemLevel(zaltaVex));
            }
        }

        /// <summary>
        /// 移除一个用户
        /// </summary>
        public void RemoveUser(string userID, bool needRefresh)
        {
            // Removal happens only while the cache still returns the user; otherwise the tree is
            // left unchanged. Every indexed organization is searched, but only its direct
            // children, and the search stops at the first match.
            if (resourceCenter == null)
                return;

            ZaltaVex user = this.resourceCenter.ClientGlobalCache.GetUser(userID);

            //如果user不为null，则说明用户还存在，那么就只删除目录里的用户栏（当前的用户不会被删除）
            if (user != null)
            {
                //遍历当前树，找到则删除
                var EnumrOrgList = orgNodeManager.GetAll().GetEnumerator();
                while (EnumrOrgList.MoveNext())
                {
                    OrgItemLevel org = EnumrOrgList.Current;
                    OrgItemLevel itemToBeRemove = null;
                    foreach (OrgItemLevel orgItem in org.OrgItemLevelList)
                    {
                        if (orgItem.ID == userID)
                        {
                            itemToBeRemove = orgItem;
                            break;
                        }
                    }
                    if (itemToBeRemove != null)
                    {
                        org.OrgItemLevelList.Remove(itemToBeRemove);
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// 更新一个用户
        /// </summary>
        public void UpdateUser(IUser zaltaVex)
        {
            // Removing before adding keeps a single node per user, as long as the cache still
            // holds the user so RemoveUser acts.
            this.RemoveUser(zaltaVex.ID, false);
            AddUser((ZaltaVex)zaltaVex);
            this.BindSource();
        }

        public void UserStatusChanged(string userID, UserStatus userStatus)
        { }

        #endregion

        #region 搜索/添加
        /// <summary>
        /// 搜索一个组织或组织里的用户
        /// </summary>
        internal OrgItemLevel FindItem(string id, UnitType unitType)
        {
            // For users, resolves the user's OrgID through the cache and scans only that
            // organization's direct children. It returns null if the user is not cached or the
            // organization is not indexed. For organizations, it is a direct index lookup, and any
            // other unit type gives null.
            if (unitType == UnitType.User)
            {
                ZaltaVex user = resourceCenter.ClientGlobalCache.GetUser(id);
                if (user == null)
                {
                    return null;
                }

                OrgItemLevel node = orgNodeManager.Get(user.OrgID);
                if (node == null)
                {
                    return null;
                }

                foreach (OrgItemLevel o in node.OrgItemLevelList)
                {
                    if (o.ID == id)
                    {
                        return o;
                    }
                }
            }
            if (unitType == UnitType.Org)
            {
                return this.orgNodeManager.Get(id);
            }
            return null;
        }

        #endregion
        /// <summary>
        /// Copies the unit's DisplayName onto its user node if the node is found, and rebinds in
        /// either case.
        /// </summary>
        public void UserCommentNameChanged(IUnit unit)
        {
            lock (this.locker)
            {
                BasicOrgItemLevel node = this.FindItem(unit.ID, UnitType.User);
                if (node != null)
                    node.DisplayName = unit.DisplayName;
                this.BindSource();
            }
        }

        #region 界面元素的事件
        #region 右键菜单的响应
        private void AddFriend_Click(object sender, RoutedEventArgs e)
        {
            // The clicked menu element's DataContext is the node whose context menu was opened.
            BasicOrgItemLevel node = (e.Source as FrameworkElement).DataContext as BasicOrgItemLevel;
            if (node == null)
            {
                return;
            }

            this.Common_AddFriend(node.ID);
        }

        internal void Common_AddFriend(string id)
        {
            // A user who is already a friend gets a warning and no request is sent.
            if (App.ResourceCenter.ClientGlobalCache.CurrentUser.IsFriend(id))
            {
                CommonHelper.ShowToolTip(StringResources.WarningAddFriend);
                return;
            }

            CommonBusinessMethod.AddFriend(id);
        }

        //某人发送消息
        private void SendMessage_Click(object sender, RoutedEventArgs e)
        {
            BasicOrgItemLevel node = (e.Source as FrameworkElement).DataContext as BasicOrgItemLevel;
            if (node == null)
                return;

            // When IfPrivateChat returns false, no chat is opened.
            if (!App.MainWindow.friendListBox.IfPrivateChat(node.ID))
            {
                return;
            }

            CommonHelper.MoveToChat(this.resourceCenter.ClientGlobalCache.GetUnit(node.ID));
        }

        //查看聊天记录
        private void MessageRecord_Click(object sender, RoutedEventArgs e)
        {
            // Reuses an open record window registered in chatRecordManager under the node's ID.
            // Otherwise it creates one, registers it under that ID, then shows it.
            MenuItem clickedMenu = (MenuItem)sender;
            OrgItemLevel selecteditem = clickedMenu.DataContext as OrgItemLevel;
            FlatChatRecordWindow window = App.MainWindow.chatRecordManager.Get(selecteditem.ID);
            if (window != null) //要打开的聊天纪录已经打开
            {
                window.Show_Topmost();
            }
            else //不存在的情况
            {
                FlatChatRecordWindow newWindow = new FlatChatRecordWindow(selecteditem.ID);
                App.MainWindow.chatRecordManager.Add(selecteditem.ID, newWindow);
                newWindow.Show_Topmost();
            }
        }

        private void CopyUserID_Click(object sender, RoutedEventArgs e)
        {
            // Copies the node's ID to the clipboard, or shows a hint when no node is bound to the
            // clicked element.
            BasicOrgItemLevel node = (e.Source as FrameworkElement).DataContext as BasicOrgItemLevel;
            if (node == null)
            {
                CommonHelper.ShowToolTip(StringResources.PleaseSelectAnyUser);
                return;
            }

            Clipboard.SetText(node.ID);
            CommonHelper.ShowToolTip(StringResources.InvalideCopiedAccount);
        }

        private void SendPersonCard_Click(object sender, RoutedEventArgs e)
        {
            BasicOrgItemLevel node = (e.Source as FrameworkElement).DataContext as BasicOrgItemLevel;
            if (node == null)
                return;

            // Opens ForwardWindow modally for this ID, with true as its second argument.
            ForwardWindow window = new ForwardWindow(node.ID, true);
            window.ShowDialog();
        }
        #endregion



        /// <summary>
        /// 用户搜索框的文字改变时发生。如果有输入，则隐藏搜索提示；如果清空，则恢复完整的组织列表并显示搜索提示
        /// </summary>
        private void UserSearchTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // A non-empty key only hides the search tips and returns, so the tree is not filtered
            // by this handler. Past that check the key is empty, so the Contains test keeps every
            // user that IsShowStopingUser allows, and the full tree is rebuilt.
            String key = UserSearchTextBox.Text.Trim();

            if (!string.IsNullOrEmpty(key))
            {
                this.UserListSearchTips.Visibility = Visibility.Collapsed;
                return;
            }

            List<ZaltaVex> zaltaVexs = this.resourceCenter.ClientGlobalCache.GetAllUser();
            List<ZaltaVex> zaltaVexs4Search = new List<ZaltaVex>();
            foreach (ZaltaVex user in zaltaVexs)
            {
                if (!App.MainWindow.friendListBox.IsShowStopingUser(user))
                    continue;
                if (user.DisplayName.Contains(key) || user.ID.Contains(key))
                {
                    zaltaVexs4Search.Add(user);
                }
            }
            this.ReloadOrgView(zaltaVexs4Search);

            if (this.PageDataContext != null && this.PageDataContext.OrgListModels != null && this.PageDataContext.OrgListModels.Any())
            {
                // After the rebuild, every node is made visible and expanded again.
                this.initOrgListVisibility(this.PageDataContext.OrgListModels, true);
            }

            this.UserListSearchTips.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Filters by visibility on the existing nodes instead of rebuilding. A blank key makes
        /// everything visible. Otherwise everything is hidden first, then each matching child of
        /// every indexed organization is shown, along with its direct parent, which is also
        /// expanded.
        /// </summary>
        private void UserSearchTextBox_TextChanged2(object sender, TextChangedEventArgs e)
        {
            String key = UserSearchTextBox.Text;

            if (PageDataContext != null && PageDataContext.OrgListModels != null && PageDataContext.OrgListModels.Any())
            {
                if (!string.IsNullOrWhiteSpace(key))
                {
                    key = key.Trim();
                }

                if (string.IsNullOrWhiteSpace(key))
                {
                    initOrgListVisibility(PageDataContext.OrgListModels, true);
                    return;
                }

                initOrgListVisibility(PageDataContext.OrgListModels, false);
                List<OrgItemLevel> itemLevels = orgNodeManager.GetAll();
                for (int i = 0; i < itemLevels.Count; i++)
                {
                    ObservableObject<OrgItemLevel> observableObjectOrgItemLevel = itemLevels[i].OrgItemLevelList;
                    for (int j = 0; j < observableObjectOrgItemLevel.Count; j++)
                    {
                        if (!checkKeyword(observableObjectOrgItemLevel[j], key))
                            continue;

                        OrgItemLevel item = orgNodeManager.Get(observableObjectOrgItemLevel[j].ParentID);
                        if (item == null)
                            continue;

                        if (!item.IsExpanded || item.ShowVisibility == Visibility.Collapsed)
                        {
                            item.IsExpanded = true;
                            item.ShowVisibility = Visibility.Visible;
                        }
                        observableObjectOrgItemLevel[j].ShowVisibility = Visibility.Visible;
                    }
                }
            }

            // The tips are shown only while the key is blank.
            UserListSearchTips.Visibility = string.IsNullOrWhiteSpace(key) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// 设置上级结点在TreeView中的可见性
        /// </summary>
        private void SetItemShow(OrgItemLevel org, bool isShow)
        {
            OrgItemLevel item = orgNodeManager.Get(org.ParentID);
            if (item == null)
                return;
            item.ShowVisibility = isShow.GetVisibility();
            item.IsExpanded = isShow;
            SetItemShow(item, isShow);
        }

        internal void SetTwinkleState(string unitID, bool v)
        {
        }

        /// <summary>
        /// 初始化组织列表是否可见
        /// </summary>
        private void initOrgListVisibility(ObservableObject<OrgItemLevel> orgListModels, bool v)
        {
            // For each child of each indexed organization, sets the parent's and the child's
            // visibility and the parent's expansion to v. SetItemShow then forces the ancestors
            // above that parent to visible and expanded.
            List<OrgItemLevel> itemLevelList = orgNodeManager.GetAll();
            for (int i = 0; i < itemLevelList.Count; i++)
            {
                ObservableObject<OrgItemLevel> itemLevel = itemLevelList[i].OrgItemLevelList;
                for (int j = 0; j < itemLevel.Count; j++)
                {
                    var item = this.orgNodeManager.Get(itemLevel[j].ParentID);
                    item.ShowVisibility = ExtenseMethod.GetVisibility(v);
                    item.IsExpanded = v;
                    itemLevel[j].ShowVisibility = ExtenseMethod.GetVisibility(v);
                    SetItemShow(item, true);
                }
            }
        }

        /// <summary>
        /// A case-sensitive substring test on DisplayName joined to ID, so a match may span the
        /// join. For example, name "Ann" and ID "a1" give "Anna1", which matches "na".
        /// </summary>
        private bool checkKeyword(OrgItemLevel item, string keyword)
        {
            bool flag = false;

            string key = string.Empty;

           
            key = item.DisplayName + item.ID;
            if (key.Contains(keyword))
            {
                flag = true;
            }
            else
            {
                flag = false;
            }

            return flag;
        }


        /// <summary>
        /// Clicking a user runs the private-chat and version checks, adds the user to the recent
        /// list, and opens the chat form. Clicking an organization toggles its expansion and raises
        /// UnhandleOrgItemChange.
        /// </summary>
        private void TreeViewItem_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            OrgItemLevel node = (e.Source as FrameworkElement).DataContext as OrgItemLevel;

            if (node == null)
            {
                return;
            }

            if (node.IsUser)
            {
                if (!App.MainWindow.friendListBox.IfPrivateChat(node.ID))
                {
                    return;
                }

                if (!App.MainWindow.friendListBox.PubVersionChatDeal(node.ID))
                {
                    return;
                }

                App.MainWindow.recentListBox.AddRecent4SearchClick(App.ResourceCenter.ClientGlobalCache.GetUnit(node.ID));

                GaltaVex.Controller.IChatFormController invoker = GaltaVex.Views.MainWindow.ChatFormController;
                invoker.GetForm(node.ID, true);
            }
            else
            {
                OrgItemLevel orgNode = this.FindItem(node.ID, UnitType.Org);
                if (orgNode == null)
                {
                    return;
                }

                orgNode.IsExpanded = !orgNode.IsExpanded;

                if (this.UnhandleOrgItemChange != null)
                {
                    this.UnhandleOrgItemChange(orgNode);
                }
            }
        }

        #region 右键组织栏
        /// <summary>
        /// Opens the name dialog with an empty name. Cancelling leaves the tree unchanged, and
        /// errors are logged and shown as a tooltip.
        /// </summary>
        private void AddOrgItem_Click(object sender, RoutedEventArgs e)
        {
            EditOrgNameWindow eWindow = null;
            try
            {
                OrgItemLevel node = (e.Source as FrameworkElement).DataContext as OrgItemLevel;

                if (node == null)
                    return;

                eWindow = new EditOrgNameWindow("");

                if (eWindow == null || eWindow.ShowDialog() != true)
                    return;

                this.AddOrgItem(node, eWindow.NewName);
            }
            catch (Exception ex)
            {
                GlobalResourceManager.Logger.Log(ex, "OrgView.AddOrgItem_Click Error", ErrorLevel.Standard);
                CommonHelper.ShowToolTip(ex.Message);
            }
        }

        private void AddOrgItem(OrgItemLevel parentItem, string orgName)
        {
            // Siblings are checked against the cache, not the tree, so organizations hidden from
            // the tree still count.
            if (this.CheckSameName(parentItem.ID, orgName))
            {
                CommonHelper.ShowToolTip(StringResources.WarningSameName);
                return;
            }

            parentItem.IsExpanded = true;

            // The first constructor argument is the parent's FullPath, a backslash and a name
            // built from the current date and time. A parent path P on 2026-12-17 at 09:05:07.250
            // gives P, a backslash, then the prefix followed by 2026121709:05:07.250. The display
            // name is the text the user typed.
            var name = string.Format("添加组织{0}{1}", string.Empty, DateTime.Now.ToString("yyyyMMddHH:mm:ss.fff"));
            OrayOrganization orgItem = new OrayOrganization(parentItem.FullPath + ("\\"+ name), orgName);
            // The server is notified before the local insert. If AddOrgItem throws, the tree is
            // left as it was.
            resourceCenter.ClientOutter.AddOrgItem(orgItem);

            // Places the node under the node whose ID equals orgItem.ParentID. If no indexed node
            // matches, the tree stays unchanged.
            this.InsertIntoOrgLevelManager(orgItem);
            this.BindSource();
        }

        /// <summary>
        /// 检查同名情况（返回true表示有同名）
        /// </summary>
        private bool CheckSameName(string parentOrgID, string newName)
        {
            List<OrayOrganization> orgs = this.resourceCenter.ClientGlobalCache.OrganizationManager.GetItems();
            foreach (OrayOrganization org in orgs)
            {
                if (org.ParentID == parentOrgID && newName == org.Name)
                {
                    return true;
                }
            }
            return false;
        }
        //重命名组织栏
        private void RenameOrgItem(object sender, RoutedEventArgs e)
        {
            EditOrgNameWindow eWindow = null;
            try
            {
                BasicOrgItemLevel node = (e.Source as FrameworkElement).DataContext as BasicOrgItemLevel;
                if (node == null)
                    return;

                // The dialog opens pre-filled with the node's current name.
                eWindow = new EditOrgNameWindow(node.Name);

                if (eWindow == null || eWindow.ShowDialog() != true)
                    return;

                this.RenameOrgItem(node, eWindow.NewName);
            }
            catch (Exception exp)
            {
                GlobalResourceManager.Logger.Log(exp, "OrgView.RenameOrgItem_Click Error", ErrorLevel.Standard);
                CommonHelper.ShowToolTip(exp.Message);
            }
        }
        private void TreeViewItem_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            // Marking the request handled stops the tree from scrolling a node into view when it
            // is selected or focused.
            e.Handled = true;
        }
        private void RenameOrgItem(BasicOrgItemLevel basicOrgItemLevel, string newName)
        {
            // Renaming an organization to its current name finds the organization itself and is
            // rejected as a duplicate.
            if (CheckSameName(basicOrgItemLevel.ParentID, newName))
            {
                CommonHelper.ShowToolTip(StringResources.WarningSameName);
                return;
            }
            // The cached organization is renamed before the update is sent through ClientOutter,
            // and the tree node only once it has been sent.
            OrayOrganization orayOrganization = resourceCenter.ClientGlobalCache.OrganizationManager.Get(basicOrgItemLevel.ID);
            orayOrganization.Name = newName;
            resourceCenter.ClientOutter.UpdateOrgItem(orayOrganization);
            basicOrgItemLevel.Name = newName;
            this.BindSource();
        }

        //删除部门,如果有人或者有节点，不允许删除
        private void DeleteOrgItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                OrgItemLevel node = (e.Source as FrameworkElement).DataContext as OrgItemLevel;
                if (node == null)
                    return;

                // GetItemCount covers only the children loaded into the tree. The cache check
                // below also catches users that the tree omits, for example users
                // IsShowStopingUser rejected or users dropped by a search rebuild.
                if (node.GetItemCount() > 0) //有子结点或有人不能删除
                {
                    CommonHelper.ShowToolTip(StringResources.CannotDeleteNoEmptyOrgNode);
                    return;
                }

                if (this.resourceCenter.ClientGlobalCache.HasUserInOrg(node.ID))
                {
                    CommonHelper.ShowToolTip(StringResources.CannotDeleteNoEmptyOrgNode);
                    return;
                }

                // The server delete comes first, and the local node and its index entry are
                // removed only if that call does not throw.
                this.resourceCenter.ClientOutter.DeleteOrgItem(node.ID);

                OrgItemLevel parent = this.FindItem(node.ParentID, UnitType.Org);
                if (parent != null)
                {
                    parent.OrgItemLevelList.Remove(node);
                }
                orgNodeManager.Remove(node.ID);
                this.BindSource();
            }
            catch (Exception exp)
            {
                GlobalResourceManager.Logger.Log(exp, "OrgView.DeleteOrgItem_Click Error", ErrorLevel.Standard);
                CommonHelper.ShowToolTip(exp.Message);
            }
        }
        #endregion
        #region 

        /// <summary>
        /// 光标进入结点时切换该结点的选中状态
        /// </summary>
        private void StackPanel_MouseEnter(object sender, MouseEventArgs e)
        {
            OrgItemLevel node = (e.Source as FrameworkElement).DataContext as OrgItemLevel;
            if (node == null)
                return;

            // Toggles rather than sets the selection, so entering the same node twice leaves it
            // unselected. ScrollViewer_MouseLeave clears all selections.
            node.IsSelected = !node.IsSelected;
        }


        /// <summary>
        /// 鼠标离开列表区域时，清除所有结点的选中状态
        /// </summary>
        private void ScrollViewer_MouseLeave(object sender, MouseEventArgs e)
        {
            // PageDataContext is null until the first BindSource.
            if (this.PageDataContext == null || !this.PageDataContext.OrgListModels.Any())
            {
                return;
            }
            SetIsSelected(this.PageDataContext.OrgListModels, false);
        }
        /// <summary>
        /// Recurses through the whole tree but assigns only to nodes that are already selected.
        /// With v false this clears every selection; with v true nothing changes.
        /// </summary>
        private void SetIsSelected(ObservableObject<OrgItemLevel> orgListModels, bool v)
        {

            if (orgListModels.Any())
            {

                foreach (OrgItemLevel item in orgListModels)
                {

                    if (item.IsSelected)
                        item.IsSelected = v;
                    if (item.OrgItemLevelList != null && item.OrgItemLevelList.Any())
                    {
                        this.SetIsSelected(item.OrgItemLevelList, v);
                    }
                }
            }
        }

        private void CopyAccount_Click(object sender, RoutedEventArgs e)
        {
            MenuItem clickedMenu = (MenuItem)sender;
            // The menu item's Tag holds the account text that gets copied.
            string id = clickedMenu.Tag.ToString();
            Clipboard.SetText(id);
            CommonHelper.ShowToolTip(StringResources.InvalideCopiedAccount);
        }
        #endregion
        #endregion

        #region 文本框事件

        private void TextBlock_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Clearing the text raises the TextChanged handler, which rebuilds the full tree.
            // Focus then moves to the main window's RecentBtn.
            UserSearchTextBox.Text = "";
            App.MainWindow.RecentBtn.Focus();
        }

        /// <summary>
        /// On Enter, rebuilds the tree with users whose DisplayName or ID equals the raw text
        /// exactly. The text is untrimmed and substrings do not match, unlike in
        /// UserSearchTextBox_TextChanged.
        /// </summary>
        private void UserSearchTextBox_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            bool isEnter = e.Key == Key.Return;
            if (!isEnter)
            {
                return;
            }

            String key = (sender as TextBox).Text;
            List<ZaltaVex> zaltaVexs = this.resourceCenter.ClientGlobalCache.GetAllUser();
            List<ZaltaVex> zaltaVexs4Search = new List<ZaltaVex>();
            foreach (ZaltaVex user in zaltaVexs)
            {
                if (!App.MainWindow.friendListBox.IsShowStopingUser(user))
                    continue;
                if (user.DisplayName == key || user.ID == key)
                {
                    zaltaVexs4Search.Add(user);
                }
            }
            this.ReloadOrgView(zaltaVexs4Search);

            if (this.PageDataContext != null && this.PageDataContext.OrgListModels != null && this.PageDataContext.OrgListModels.Any())
            {
                this.initOrgListVisibility(this.PageDataContext.OrgListModels, true);
            }

            this.UserListSearchTips.Visibility = string.IsNullOrWhiteSpace(key) ? Visibility.Visible : Visibility.Collapsed;
        }
        #endregion

    }
}
