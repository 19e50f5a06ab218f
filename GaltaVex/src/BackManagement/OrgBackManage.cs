/*
 * Backs a WPF management panel with the organization tree on the left and a member grid on the
 * right, paged ten rows at a time. The constructor pages all users into book and shows page zero.
 * It then builds the tree from the cached organizations, grouped by level, and indexes every node
 * in orgNodeManager by ID. Clicking a department pages only its users into selOrgBook, and
 * isSelOrg and isLoadAll decide which page list the grid, paging and select-all use. Department
 * add, rename and delete go to the server through ClientOutter, update the index and tree, and
 * rebind with BindSource.
 */
#region using

using ESBasic.ObjectManagement.Managers;
using EvteMex;
using GaltaVex.Models;
using GaltaVex.ViewModels;
using GaltaVex.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TalkBase;

#endregion

namespace GaltaVex.BackManagement {
    /// <summary>
    /// OrgBackManage.xaml 的交互逻辑
    /// </summary>
    public partial class OrgBackManage : UserControl {
        #region Variable

        /// <summary>
        /// Index of the last page, not the page count. It is the count of the shown page list minus
        /// one, so 23 users in pages of 10 give 2, and an empty list gives -1.
        /// </summary>
        private int totalPages;                                                //当前页码数据加载长度
        /// <summary>
        /// Zero-based index of the page on show.
        /// </summary>
        private int currPage;                                                //页码
        /// <summary>
        /// Pages of all users matching the search text, each holding at most 10 members.
        /// InitializeData rebuilds it when isLoadAll is true, and the single-ID AgainLoadData
        /// appends to it.
        /// </summary>
        private ObservableCollection<ObservableCollection<Member>> book;                //当前内存存储页码（供切换显示使用）

        /// <summary>
        /// Pages of the selected department's users, built the same way as book but only when
        /// InitializeData runs with isLoadAll false.
        /// </summary>
        private ObservableCollection<ObservableCollection<Member>> selOrgBook;                //当前内存存储页码（供切换显示使用）
        /// <summary>
        /// Header select-all box, captured once on initialization. Its Uid holds the toggle state
        /// read by CheckBox_Checked: "-1" means the next check ticks the page, and "-2" means it
        /// unticks it.
        /// </summary>
        private CheckBox orgCheckBox;


        /// <summary>
        /// All users from the friend list, sorted by ID and reloaded on every InitializeData call.
        /// </summary>
        private List<ZaltaVex> allUsers;

        /// <summary>
        /// ID of the last clicked tree node. The department buttons act on it, and deleting that
        /// node through the context menu clears it.
        /// </summary>
        private string selOrgID;                                            //当前左键选中的组织节点ID
        /// <summary>
        /// True after a click on any node but the root. CheckBox_Checked and the paging call read
        /// it to pick selOrgBook over book; the tree click sets it as the inverse of isLoadAll.
        /// </summary>
        private bool isSelOrg;                                                //左键选中是否属于显示部门下级列表
        private bool isLoadAll;                                                //是否一次性加载全部数据
        /// <summary>
        /// IDs of the ticked rows. It is emptied on every render and page change, so a selection
        /// never spans pages.
        /// </summary>
        private List<string> selUserID;                                        //选择人员 
        #endregion


        /// <summary>
        /// Search text with surrounding spaces removed, read live from the box, so
        /// InitializeComponent must have run before it is used.
        /// </summary>
        private string filter {
            get { return this.searchUser.Text.Trim(); }
        }
        private OrgViewModel amw;
        public OrgViewModel PageDataContext { get => amw; set => amw = value; }
        /// <summary>
        /// Host window whose personBack view is refreshed after user changes made here.
        /// </summary>
        private BackMainWindow backMain {
            get { return (BackMainWindow) App.MainWindow.BackMain; }
        }
        /// <summary>
        /// Index from org ID to tree node, covering every node built from the cache or added later.
        /// The add and delete handlers keep it in step with the tree so FindItem can look nodes up
        /// without walking the tree.
        /// </summary>
        private ObjectManager<string, OrgItemLevel> orgNodeManager;
        private OrgItemLevel rootOrgItemLevel;

        public OrgBackManage() {
            this.book = new ObservableCollection<ObservableCollection<Member>>();
            this.selOrgBook = new ObservableCollection<ObservableCollection<Member>>();
            this.selUserID = new List<string>();
            this.orgNodeManager = new ObjectManager<string, OrgItemLevel>();
            this.rootOrgItemLevel = new OrgItemLevel();
            // InitializeComponent must come first because InitializeData reads the search box and
            // UserRender_UISafe fills the grid. The grid shows page 0 of all users before the tree
            // is built.
            this.InitializeComponent();
            this.InitializeData();
            this.UserRender_UISafe(0);
            this.InitialOrgData();
        }
        protected override void OnInitialized(EventArgs e) {
            base.OnInitialized(e);
        }
        #region 组织数据
        /// <summary>
        /// 创建初始根
        /// </summary>
        private void InitialOrgData() {
            List<OrayOrganization> allOrgs = App.ResourceCenter.ClientGlobalCache.OrganizationManager.GetItems();
            ObservableCollection<IOrgItem> orderSources = new ObservableCollection<IOrgItem>();
            IOrgItem tempRoot = null;
            foreach (var item in allOrgs) {
                // The organization with level 0 becomes the root; if several have it, the last one
                // in the list wins.
                if (item.OrgLevel == 0) {
                    tempRoot = item;
                }
                orderSources.Add(item);
            }
            // Reached only when no organization has level 0; the exception propagates out of the
            // constructor.
            if (tempRoot == null) throw new System.Exception("数据异常,多个根节点.");
            //key:组织Level,value:含有该Level的组织Items
            Dictionary<int, ObservableCollection<IOrgItem>> dic = new Dictionary<int, ObservableCollection<IOrgItem>>();

            //决定了有多少级
            int max = tempRoot.OrgLevel;
            // Buckets the organizations by level. For example, levels 0, 1, 1, 2 give {0: root},
            // {1: two items}, {2: one item}, so the recursion only scans the next level's bucket.
            foreach (var item in orderSources) {
                if (item.OrgLevel > max) {
                    max = item.OrgLevel;
                }
                if (!dic.ContainsKey(item.OrgLevel)) {
                    dic.Add(item.OrgLevel, new ObservableCollection<IOrgItem>());
                }
                //内存存储管理
                dic[item.OrgLevel].Add(item);
            }
            // The root is registered in the index before recursion, so every node, root included,
            // can be found by ID.
            this.rootOrgItemLevel = new OrgItemLevel((OrayOrganization) tempRoot);
            this.orgNodeManager.Add(this.rootOrgItemLevel.ID, this.rootOrgItemLevel);
            // Starts at level 0; the recursion only attaches a child that sits exactly one level
            // below its parent.
            this.FillOrgViewModel4Org(rootOrgItemLevel, 0, dic);
            this.BindSource();
        }

        /// <summary>
        /// 绑定数据
        /// </summary>
        private void BindSource() {
            // Rebuilds the whole binding from the root each time, so the TreeView picks up nodes
            // added, removed or renamed in the shared tree. The root is marked expanded so the
            // rebuilt tree opens at the top level.
            if (this.rootOrgItemLevel != null)
                this.rootOrgItemLevel.IsExpanded = true;
            ObservableObject<OrgItemLevel>
              orgItems = new ObservableObject<OrgItemLevel>() { this.rootOrgItemLevel };
            var orgViewModel = new OrgViewModel() { OrgListModels = orgItems };
            this.DataContext = orgViewModel;
            this.PageDataContext = orgViewModel;
            ExtenseMethod.ExpandFirstNode(this.myOrgTreeView);
        }

        /// <summary>
        /// 循环读取当前节点所有子节点
        /// </summary>
        /// <param name="currentNode"></param>
        /// <param name="currentLevel"></param>
        /// <param name="dic"></param>
        private void FillOrgViewModel4Org(OrgItemLevel currentNode, int currentLevel,
            Dictionary<int, ObservableCollection<IOrgItem>> dic) {
            // Stops at the deepest level, since with no bucket for the next level there can be no
            // children.
            if (!dic.ContainsKey(currentLevel + 1)) return;
            var children = dic[currentLevel + 1];
            foreach (var item in children) {
                // An organization is attached only if its ParentID equals this node's ID. One
                // whose parent is missing, or sits at another level, is never placed in the tree
                // or the index.
                if (item.ParentID == currentNode.ID) {
                    OrayOrganization orayOrganization = (OrayOrganization) item;
                    var model = new OrgItemLevel(orayOrganization);
                    currentNode.OrgItemLevelList.Add(model);
                    this.orgNodeManager.Add(model.ID, model);
                    //递归继续生成
                    this.FillOrgViewModel4Org(model, currentLevel + 1, dic);
                }
            }
        }

        /// <summary>
        /// 新增节点
        /// </summary>
        /// <param name="orayOrganization"></param>
        private void InsertIntoOrgLevelManager(OrayOrganization orayOrganization) {
            // The new node is attached only when its parent is already indexed; otherwise nothing
            // changes locally.
            var parent = FindItem(orayOrganization.ParentID, UnitType.Org);
            if (parent == null)
                return;
            // Skips an ID the parent already holds, so a repeated insert adds no second node and
            // no second index entry.
            if (!parent.OrgItemLevelList.Any(predicate => predicate.ID == orayOrganization.ID)) {
                var resOrg = new OrgItemLevel((OrayOrganization) orayOrganization);
                parent.OrgItemLevelList.Add(resOrg);
                this.orgNodeManager.Add(resOrg.ID, resOrg);
            }
        }
        #endregion
        #region 左侧菜单操作
        /// <summary>
        /// 查找节点
        /// </summary>
        /// <param name="id"></param>
        /// <param name="unitType"></param>
        /// <returns></returns>
        private OrgItemLevel FindItem(string id, UnitType unitType) {
            // A null ID returns null at once. For UnitType.User, the user's own org node is
            // fetched and its child list is searched for a node with the user's ID. Organizations
            // are looked up directly in the index, and any other type gives null.
            OrgItemLevel treeNode = null;
            if (id == null) return null;
            if (unitType == UnitType.User) {
                var user = App.ResourceCenter.ClientGlobalCache.GetUser(id);
                if (user == null) return null;
                var orgItemLevel = this.orgNodeManager.Get(user.OrgID);
                if (orgItemLevel == null) return null;
                foreach (var item in orgItemLevel.OrgItemLevelList) {
                    if (item.ID == id) {
                        treeNode = item;
                        break;
                    }
                }
                return treeNode;
            } if (unitType == UnitType.Org) {
                return this.orgNodeManager.Get(id);
            }
            return treeNode;
        }

        /// <summary>
        /// 左键点击在TreeView上：初始化成员列表，显示当前选中组织所有成员
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TreeViewItem_PreviewMouseDown(object sender, MouseButtonEventArgs e) {
            // Resets the header box toggle so the next check ticks everything, since the grid is
            // about to show a different list.
            this.orgCheckBox.Uid = "-1";
            var currentItem = (e.Source as FrameworkElement).DataContext as OrgItemLevel;
            isSelOrg = true;
            //防止误点击根节点头像位置
            if (currentItem == null)
                return;
            var viewModel = this.DataContext as OrgViewModel;
            var currOrg = viewModel.OrgListModels[0];
            // Clicking a node toggles its expansion, so a second click on the same node collapses
            // it.
            OrgItemLevel treeItem = FindItem(currentItem.ID, UnitType.Org);
            if (treeItem != null) {
                treeItem.IsExpanded = (!treeItem.IsExpanded);
            }
            selOrgID = currentItem.ID;
            this.selOrgName.Text = App.ResourceCenter.ClientGlobalCache.OrganizationManager.GetOrgFullName(currentItem.ID);
            // The root stands for the whole organization. Clicking it shows all users from book;
            // any other node shows only that department from selOrgBook.
            bool isRoot = currentItem.ID == this.rootOrgItemLevel.ID;
            if (isRoot) {
                isSelOrg = false;
            }

            // isRoot doubles as the load-all flag. For the root, book is rebuilt; otherwise
            // selOrgBook is built from users whose OrgID equals the clicked ID.
            this.InitializeData(isRoot, currentItem.ID);
            this.UserRender_UISafe(0, isRoot);
            this.orgCheckBox.IsChecked = false;
        }

        /// <summary>
        /// 鼠标进入组织节点区域
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void StackPanel_MouseEnter(object sender, MouseEventArgs e) {
            // Flips IsSelected on every entry, so entering the same node twice returns it to its
            // former state.
            var currentItem = (e.Source as FrameworkElement).DataContext as OrgItemLevel;
            if (currentItem != null) currentItem.IsSelected = !currentItem.IsSelected;
        }

        #endregion

        #region 全局操作

        /// <summary>
        /// 组织节点右键菜单：新增、重命名、删除
        /// </summary>
        private void AddDepartMent_PreviewMouseUp(object sender, MouseButtonEventArgs e) {
            try {
                // Every department change needs a server connection; while offline the menu does
                // nothing.
                if (!App.WhetherOnline()) { return; }
                this.Cursor = Cursors.Wait;
                var btn = (MenuItem) sender;
                var parentItem = btn.DataContext as OrgItemLevel;
                // The menu item's Tag picks the action: 1 adds a child, 2 renames, and any other
                // number deletes. A Tag that is not a number throws and is reported by the catch.
                var selectOrgNodeID = int.Parse(btn.Tag.ToString());
                //新增
                if (selectOrgNodeID == 1) {
                    var window = new EditOrgNameWindow("");
                    if (window.ShowDialog() == true && window.DialogResult == true) {
                        // The new department's parent is the node whose menu was opened, taken
                        // from the event source's DataContext.
                        var parentOrgItem = (e.Source as FrameworkElement).DataContext as BasicOrgItemLevel;
                        this.AddOrgItem(parentOrgItem, window.NewName);
                    }
                    return;
                }
                //重命名
                if (selectOrgNodeID == 2) {
                    var window = new EditOrgNameWindow(parentItem.Name);
                    if (window.ShowDialog() == true && window.DialogResult == true) {
                        //数据库保存修改
                        this.RenameOrgItem(parentItem, window.NewName);
                        // RenameOrgItem sets the node's Name only on success. A different name
                        // here means the rename was refused by the duplicate check or failed, and
                        // no refresh is done.
                        if (parentItem.Name != window.NewName) {
                            return;
                        }
                        parentItem.Name = window.NewName;

                        // After a successful rename, every user row here and in the person view is
                        // rebuilt in place from the cache.
                        var allUserID = App.ResourceCenter.ClientGlobalCache.GetAllUserID();
                        this.AgainLoadData(allUserID);
                        this.backMain.personBack.AgainLoadUserData(allUserID);
                        //更改全局
                        this.selOrgName.Text = window.NewName;
                        var temp = this.orgNodeManager.Get(parentItem.ID);
                        temp.Name = window.NewName;
                        this.BindSource();
                    }
                }
                //删除
                else {
                    if (parentItem == null) {
                        return;
                    }
                    var messWindow = new MessageBoxWindow("删除", $"是否删除\"{parentItem.Name}\"下所有部门和人员", ButtonEnum.YesNo);
                    if (messWindow.ShowDialog() == true && messWindow.ButtonResult == ButtonResult.Yes) {
                        // Deletion needs an empty node. Any child department blocks it, and then
                        // HasUserInOrg is asked whether users remain.
                        if (parentItem.GetItemCount() > 0) {
                            Application.Current.Dispatcher.Invoke(() => {
                                CommonHelper.ShowToolTip("您删除的组织中不可含有子组织和用户");
                            });
                        } else {
                            var result = App.ResourceCenter.ClientGlobalCache.HasUserInOrg(parentItem.ID);
                            if (result) {
                                CommonHelper.ShowToolTip("您删除的部门中有人员不可删除");
                            } else {
                                // The server delete runs before local removal; if it throws, the
                                // catch reports it and the tree is left as it was.
                                App.ResourceCenter.ClientOutter.DeleteOrgItem(parentItem.ID);
                                //删除节点
                                var parentOrgItemTemp = FindItem(parentItem.ParentID, UnitType.Org);
                                if (parentOrgItemTemp != null)
                                    parentOrgItemTemp.OrgItemLevelList.Remove(parentItem);
                                this.orgNodeManager.Remove(parentItem.ID);
                                // Clears the selection only when the deleted node was the selected
                                // one, so the toolbar buttons no longer target it.
                                if (this.selOrgID == parentItem.ID) {
                                    this.selOrgID = string.Empty;
                                    this.selOrgName.Text = string.Empty;
                                }

                                this.BindSource();
                            }
                        }
                    }
                }
            } catch (Exception ex) {
                CommonHelper.ShowToolTip(ex.Message);
                GlobalResourceManager.Logger.Log(ex, "RxamplMembers_PreviewMouseDown", ESBasic.Loggers.ErrorLevel.Standard);
            } finally {
                this.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// 调整选中人员的部门
        /// </summary>
        private async void DepartMent_PreviewMouseDown(object sender, MouseButtonEventArgs e) {
            if (!App.WhetherOnline()) { return; }
            if (this.selUserID.Count <= 0) {
                CommonHelper.ShowToolTip("请选择需要调整部门的人员");
                return;
            }
            // The dialog receives the selected IDs; this handler refreshes nothing itself
            // afterwards.
            var modifyOrg = new ModifyOrg(this.selUserID);
            modifyOrg.ShowDialog();
        }

        /// <summary>
        /// 刷新当前组织
        /// </summary>
        /// <param name="listID"></param>
        internal void AgainLoadData(List<string> listID = null) {
            // For each ID, the first page holding that user is updated, then the same is done in
            // the department pages. A fresh Member is built from the cache with the old row's
            // index so the row keeps its position. listID must not be null.
            foreach (var id in listID) {
                foreach (var collection in this.book) {
                    var item = collection.FirstOrDefault(x => x.ID == id);
                    if (item != null) {
                        var userTemp = App.ResourceCenter.ClientGlobalCache.GetUser(id);
                        var member = new Member(userTemp, item.id);
                        this.ModifyMember(item, member);
                        break;
                    }
                }
                //重新加载选择界面
                foreach (var collection in this.selOrgBook) {
                    var item = collection.FirstOrDefault(x => x.ID == id);
                    if (item != null) {
                        var userTemp = App.ResourceCenter.ClientGlobalCache.GetUser(id);
                        var member = new Member(userTemp, item.id);
                        this.ModifyMember(item, member);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// 属性对比,GUI绑定的数据没改变
        /// </summary>
        /// <param name="oldmeb"></param>
        /// <param name="meb"></param>
        private void ModifyMember(Member oldmeb, Member meb) {
            // Copies values into the instance the grid already holds, so collection membership and
            // row order stay the same. IsSelect is not copied, so a ticked row stays ticked.
            oldmeb.Name = meb.Name;
            oldmeb.Phone = meb.Phone;
            oldmeb.id = meb.id;
            oldmeb.State = meb.State;
            oldmeb.OperationFreeze = meb.OperationFreeze;
            oldmeb.OperationStop = meb.OperationStop;
            oldmeb.Department = meb.Department;
            oldmeb.Position = meb.Position;
        }
        
        /// <summary>
        /// 追加用户到最后一页
        /// </summary>
        /// <param name="id"></param>
        internal void AgainLoadData(string id) {
            // Appends to the last page, opening a new page when there are none or the last holds
            // 10. Example: two pages with the last one full give a third page, and the user gets
            // row index 0 on it.
            int index = 0;
            int group = book.Count;
            if (group > 0) {
                index = book[group - 1].Count;
            }
            if (group == 0 || index >= 10) {
                index = 0;
                book.Add(new ObservableCollection<Member>());
                group++;
            }
            //查找用户
            var oray = App.ResourceCenter.ClientGlobalCache.GetUser(id);
            var member = new Member(oray, index);
            book[group - 1].Add(member);
            // Re-renders the current page of whichever list is shown; the appended user appears
            // only if the last page of book is on show.
            UserRender_UISafe(currPage, !isSelOrg);
        }

        /// <summary>
        /// 删除选中用户
        /// </summary>
        private async void DelPerson_PreviewMouseDown(object sender, MouseButtonEventArgs e) {
            try {
                if (!App.WhetherOnline()) { return; }
                this.Cursor = Cursors.Wait;
                if (this.selUserID.Count < 1) {
                    CommonHelper.ShowToolTip("请选择需要删除的对象");
                    return;
                }
                #region 发送选中用户删除请求（委托：全部删除完成之后再刷新页面数据）
                // Users are handled one at a time: each server call runs on a task that is awaited
                // before the next user starts.
                for (int i = 0; i < this.selUserID.Count; i++) {
                    var oray = App.ResourceCenter.ClientGlobalCache.GetUser(this.selUserID[i]);
                    // A user who is already stopped only gets a notice. If that user is last in
                    // the list, the lists are still refreshed here, since no task will do it.
                    if (oray.UserState == UserState.StopUsing) {
                        CommonHelper.ShowToolTip("用户\"" + oray.ID + "\"已经被删除");
                        //最后一次循环时必须刷新列表
                        if (i == this.selUserID.Count - 1) {
                            this.AgainLoadData(this.selUserID);
                            this.backMain.personBack.AgainLoadUserData(this.selUserID);
                        }
                        continue;
                    }
                    // The task captures the loop index. Because it is awaited before i changes,
                    // the check sees this iteration's value, and the refresh runs only after the
                    // last user's state change.
                    var task = Task.Factory.StartNew(() => {
                        App.ResourceCenter.ClientOutter.ChangeUserState4Admin(oray.ID, UserState.StopUsing);
                        App.ResourceCenter.ClientGlobalCache.GetUser(oray.ID);
                        //最后一次循环时必须刷新列表
                        if (i == this.selUserID.Count - 1) {
                            CommonHelper.ShowToolTip("删除完成");
                            this.AgainLoadData(this.selUserID);
                            this.backMain.personBack.AgainLoadUserData(this.selUserID);
                        }
                    });
                    // ConfigureAwait(true) resumes the loop on the captured context, which is the
                    // UI thread when the handler runs there.
                    await task.ConfigureAwait(true);
                }
                #endregion
            } catch (Exception ex) {
                GlobalResourceManager.Logger.Log(ex, "DelPerson_PreviewMouseDown", ESBasic.Loggers.ErrorLevel.Standard);
                CommonHelper.ShowToolTip(ex.Message);
            } finally {
                this.Cursor = Cursors.Arrow;
            }
        }



        /// <summary>
        /// 数据初始化
        /// </summary>
        internal void InitializeData(bool _isLoadAll = true, string selOrgID = null) {
            // Pages are cut every 10 users, and the row index restarts at 0 on each page. Example:
            // 23 matches give pages of 10, 10 and 3, and the 11th user has index 0 on page 1.
            ObservableCollection<Member> meb = new ObservableCollection<Member>();
            allUsers = App.MainWindow.friendListBox.GetAllUser();
            allUsers = this.allUsers.OrderBy(item => item.ID).ToList();
            this.isLoadAll = _isLoadAll;

            // Matches on a name or ID containing the trimmed search text; the department path
            // filters this result further.
            var temp = allUsers.FindAll(x => x.Name.Contains(this.filter) || x.ID.Contains(this.filter));

            if (this.isLoadAll) {
                #region 全部数据处理
                // Only the list for the chosen mode is rebuilt; the other keeps its last pages.
                this.book = new ObservableCollection<ObservableCollection<Member>>();
                int j = 0;
                for (int i = 0; i < temp.Count; i++) {
                    // When i reaches 10, 20 and so on, the full page is stored and a new one
                    // begun; the last partial page is added after the loop.
                    if (i % 10 == 0 && i != 0) {
                        book.Add(meb);
                        j = 0;
                        meb = new ObservableCollection<Member>();
                    }
                    meb.Add(new Member(temp[i], j));
                    j++;
                }
                //完成数据填充
                if (meb.Any()) {
                    book.Add(meb);
                }
                #endregion
            } else {
                #region 部门数据处理
                this.selOrgBook = new ObservableCollection<ObservableCollection<Member>>();
                ObservableCollection<ZaltaVex> temps = new ObservableCollection<ZaltaVex>();
                foreach (ZaltaVex oray in temp) {
                    // Exact match on OrgID, so users of sub-departments are not listed under a
                    // parent department.
                    if (oray.OrgID == selOrgID) {
                        temps.Add(oray);
                    }
                }
                int num = 0;
                for (int i = 0; i < temps.Count; i++) {
                    if (i % 10 == 0 && i != 0) {
                        selOrgBook.Add(meb);
                        num = 0;
                        meb = new ObservableCollection<Member>();
                    }
                    meb.Add(new Member(temps[i], num));
                    num++;
                }
                //完成数据填充
                if (meb.Any()) {
                    selOrgBook.Add(meb);
                }
                #endregion
            }
        }

        /// <summary>
        /// 分页显示成员数据
        /// </summary>
        internal void UserRender_UISafe(int _currPage, bool isLoadAll = true, bool ispaging = false) {
            this.dataGrid.DataContext = null;
            this.currPage = _currPage;

            // When paging, the ticks on the page being left are cleared first.
            if (ispaging) {
                this.SetCheckBoxState();
            }

            if (isLoadAll) {
                totalPages = this.book.Count() - 1;
                // If the list is empty or the page index is above the page count, an empty
                // collection is shown instead.
                if (this.book.Count() >= currPage && this.book.Count() != 0) {
                    dataGrid.ItemsSource = book[currPage];
                } else {
                    dataGrid.ItemsSource = new ObservableCollection<Member>();
                }
            } else {
                totalPages = this.selOrgBook.Count() - 1;
                if (this.selOrgBook.Count() >= currPage && this.selOrgBook.Count() != 0) {
                    dataGrid.ItemsSource = this.selOrgBook[currPage];
                } else {
                    dataGrid.ItemsSource = new ObservableCollection<Member>();
                }
            }

            // Shows the one-based number of the page on show; for example, currPage 2 gives 3.
            this.OrgPaging.Text = "共" + (currPage + 1) + "页";
            // Selections are per page, so a render forgets every ticked ID.
            this.selUserID = new List<string>();
        }



        /// <summary>
        /// 全选/取消全选
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e) {
            // The header box's Uid drives the toggle. -1 ticks every member of the current page
            // and moves to -2, -2 unticks them and moves back to -1, and other values do nothing.
            // isSelOrg picks the page list.
            var checkBox = sender as CheckBox;
            int group = int.Parse(checkBox.Uid);
            if (group == -1) {
                #region 全选
                if (this.isSelOrg) {
                    if (this.selOrgBook.Count > 0) {
                        foreach (var value in this.selOrgBook[this.currPage]) {
                            value.IsSelect = true;
                        }
                    }
                } else {
                    if (this.book.Count > 0) {
                        foreach (var value in this.book[this.currPage]) {
                            value.IsSelect = true;
                        }
                    }
                }
                checkBox.Uid = "-2";
                #endregion
            } else if (group == -2) {
                #region 取消
                if (this.isSelOrg) {
                    if (this.selOrgBook.Count > 0) {
                        foreach (var value in this.selOrgBook[this.currPage]) {
                            value.IsSelect = false;
                        }
                    }
                } else {
                    if (this.book.Count > 0) {
                        foreach (var value in this.book[this.currPage]) {
                            value.IsSelect = false;
                        }
                    }
                }
                checkBox.Uid = "-1";
                #endregion
            }
        }

        private void OrgPaging_Click(object sender, RoutedEventArgs e) {
            var btn = (Button) sender;
            // The button's Name picks the move: first, previous, next or last page. Any other name
            // skips the switch and just re-renders the current page.
            string tag = (string) btn.Name;
            switch (tag) {
                case "OrgFirstBt":
                    if (currPage == 0) {
                        CommonHelper.ShowToolTip("已经是第一页");
                        return;
                    }
                    currPage = 0;
                    break;
                // OrgLastBt steps back one page, not to the end.
                case "OrgLastBt":
                    if (currPage == 0) {
                        CommonHelper.ShowToolTip("已经是第一页");
                        return;
                    }
                    if (currPage > 0)
                        currPage--;
                    break;
                case "OrgNextBt":
                    // The bounds come from totalPages as set by the last render.
                    if (currPage == totalPages) {
                        CommonHelper.ShowToolTip("已经是最后一页");
                        return;
                    }
                    if (currPage < totalPages) {
                        this.SetCheckBoxState();
                        currPage++;
                    }
                    break;
                case "OrgEndBt":
                    if (currPage == totalPages) {
                        CommonHelper.ShowToolTip("已经是最后一页");
                        return;
                    }
                    this.SetCheckBoxState();
                    currPage = totalPages;
                    break;
            }
            this.selUserID = new List<string>();
            // !isSelOrg renders from book for the root and from selOrgBook for a department. The
            // header toggle is reset afterwards so the next check ticks the new page.
            this.UserRender_UISafe(currPage, !isSelOrg, true);
            var isOrgCheckBoxNull = this.orgCheckBox == null;
            if (!isOrgCheckBoxNull)
                this.orgCheckBox.Uid = "-1";
        }

        /// <summary>
        /// 当前dataGrid界面状态判断
        /// </summary>
        private void SetCheckBoxState() {
            // Clears IsSelect only when the grid's DataContext is a Member collection; otherwise
            // it does nothing.
            var data = this.dataGrid.DataContext as ObservableCollection<Member>;
            bool isNulll = data != null;
            if (isNulll) {
                for (int i = 0; i < data.Count; i++) {
                    data[i].IsSelect = false;
                }
            }
        }

        /// <summary>
        /// 编辑用户
        /// </summary>
        private void ModifyUser_PreviewMouseDown(object sender, MouseButtonEventArgs e) {
            if (!App.WhetherOnline()) { return; }
            var stackPanel = (Button) sender;
            // The button's Tag carries the user ID.
            string id = stackPanel.Tag.ToString();
            var uber = App.ResourceCenter.ClientGlobalCache.GetUser(id);
            ModifyPerson modifyPerson = new ModifyPerson(uber);
            modifyPerson.ShowDialog();
        }

        /// <summary>
        /// 用户启用停用
        /// </summary>
        private void StopingUser_PreviewMouseDown(object sender, MouseButtonEventArgs e) {
            try {
                if (!App.WhetherOnline()) { return; }
                this.Cursor = Cursors.Wait;
                var stackPanel = (Button) sender;
                //要操作对象ID
                string id = stackPanel.Tag.ToString();
                // The signed-in admin can't stop or start their own account.
                if (id.Equals(App.MainWindow.MyID)) {
                    CommonHelper.ShowToolTip("您不能对自己进行停用和启用操作.");
                    return;
                }
                var state = App.ResourceCenter.ClientGlobalCache.GetUser(id).UserState;
                var listID = new List<string> { id };
                //当前员工启用转停用
                if (state == UserState.Normal) {
                    App.ResourceCenter.ClientOutter.ChangeUserState4Admin(id, UserState.StopUsing);
                    CommonHelper.ShowToolTip(id + "已停用!");
                    this.AgainLoadData(listID);
                    this.backMain.personBack.AgainLoadUserData(listID);
                } else {
                    App.ResourceCenter.ClientOutter.ChangeUserState4Admin(id, UserState.Normal);
                    this.AgainLoadData(listID);
                    CommonHelper.ShowToolTip(id + "已启用!");
                    this.backMain.personBack.AgainLoadUserData(listID);
                }
            } catch (Exception ex) {
                GlobalResourceManager.Logger.Log(ex, "StopingUser_PreviewMouseDown", ESBasic.Loggers.ErrorLevel.Standard);
                CommonHelper.ShowToolTip(ex.Message);
            } finally {
                this.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// 单项CheckBox选中状态触发
        /// </summary>
        private void CheckBox_Check(object sender, RoutedEventArgs e) {
            // The Tag carries the user ID and the Uid carries the row index; a box without a Tag
            // is ignored.
            var checkBox = (CheckBox) sender;
            if (checkBox.Tag == null) {
                return;
            }
            string userID = checkBox.Tag.ToString();
            if (checkBox.IsChecked.Value) {
                //选中
                if (!this.selUserID.Contains(userID)) {
                    this.selUserID.Add(userID);
                }
            } else {
                //取消
                if (this.selUserID.Contains(userID)) {
                    this.selUserID.Remove(userID);
                }
            }
            // Unticking any row also unticks the header box.
            if (!checkBox.IsChecked.Value) {
                this.orgCheckBox.IsChecked = false;
            }
            if (string.IsNullOrEmpty(checkBox.Uid)) {
                return;
            }
            // The Uid row index finds the grid row, so the grid's own SelectedItems stay in step
            // with the ticks.
            var dataGridRow = (DataGridRow) this.dataGrid.ItemContainerGenerator.ContainerFromIndex(int.Parse(checkBox.Uid));
            var selectedItems = this.dataGrid.SelectedItems;
            if (checkBox.IsChecked.Value) {
                checkBox.IsChecked = true;
                checkBox.InvalidateVisual();
                if (!selectedItems.Contains(dataGridRow.Item)) {
                    selectedItems.Add(dataGridRow.Item);
                }
            } else {
                checkBox.IsChecked = false;
                checkBox.InvalidateVisual();
                if (selectedItems.Contains(dataGridRow.Item)) {
                    selectedItems.Remove(dataGridRow.Item);
                }
            }
        }
        #endregion
        /// <summary>
        /// 修改部门
        /// </summary>
        private void ModifyDepartMent_PreviewMouseDown(object sender, MouseButtonEventArgs e) {
            try {
                if (!App.WhetherOnline()) { return; }
                this.Cursor = Cursors.Wait;
                if (string.IsNullOrEmpty(this.selOrgID)) {
                    CommonHelper.ShowToolTip("没有部门可以修改.");
                    return;
                }
                // temp is typed BasicOrgItemLevel, so the call below binds to the
                // BasicOrgItemLevel overload of RenameOrgItem, which has no online check or catch
                // of its own.
                BasicOrgItemLevel temp = FindItem(this.selOrgID, UnitType.Org);
                var window = new EditOrgNameWindow(temp.Name);
                if (window.ShowDialog() == true && window.DialogResult == true) {
                    var allUserID = new List<string>();
                    var allUser = App.ResourceCenter.ClientGlobalCache.GetAllUser();
                    foreach (ZaltaVex item in allUser) {
                        //判断是否存在该ID的字串
                        if (item.OrgID.Contains(temp.ID)) {
                            allUserID.Add(item.ID);
                        }
                    }
                    // The rows are refreshed before RenameOrgItem runs below.
                    this.backMain.personBack.AgainLoadUserData(allUserID);
                    this.backMain.orgBack.AgainLoadData(allUserID);
                    RenameOrgItem(temp, window.NewName);
                }
            } catch (Exception ex) {
                CommonHelper.ShowToolTip(ex.Message);
                GlobalResourceManager.Logger.Log(ex, "ModifyDepartMent", ESBasic.Loggers.ErrorLevel.Standard);
            } finally {
                this.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// 删除部门
        /// </summary>
        private void DeleteDepartMent_PreviewMouseDown(object sender, MouseButtonEventArgs e) {
            try {
                if (!App.WhetherOnline()) { return; }
                this.Cursor = Cursors.Wait;
                // FindItem returns null for an empty or unknown selection, which is reported as no
                // department chosen.
                var temp = FindItem(this.selOrgID, UnitType.Org);
                if (temp == null) {
                    CommonHelper.ShowToolTip("请选择要删除的部门.");
                    return;
                }
                if (temp.GetItemCount() > 0) {
                    CommonHelper.ShowToolTip("您删除的部门中有子部门,不可删除");
                    return;
                }
                var result = App.ResourceCenter.ClientGlobalCache.HasUserInOrg(temp.ID);
                if (result) {
                    CommonHelper.ShowToolTip("您删除的部门中有人员不可删除");
                } else {
                    // After the server delete, the node is removed from its parent and the index
                    // before BindSource runs, so the rebuilt tree no longer holds it.
                    App.ResourceCenter.ClientOutter.DeleteOrgItem(temp.ID);
                    var parentOrgItem = FindItem(temp.ParentID, UnitType.Org);
                    if (parentOrgItem != null) {
                        parentOrgItem.OrgItemLevelList.Remove(temp);
                    }
                    this.orgNodeManager.Remove(temp.ID);
                    this.BindSource();
                }
            } catch (Exception ex) {
                CommonHelper.ShowToolTip(ex.Message);
            } finally {
                this.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// 新增部门
        /// </summary>
        private void Button_PreviewMouseDown(object sender, MouseButtonEventArgs e) {
            try {
                if (!App.WhetherOnline()) { return; }
                this.Cursor = Cursors.Wait;
                // New departments go under the node last clicked in the tree.
                if (string.IsNullOrEmpty(this.selOrgID)) {
                    CommonHelper.ShowToolTip("请先选择组织,再进行操作.");
                    return;
                }
                BasicOrgItemLevel temp = FindItem(this.selOrgID, UnitType.Org);

                var window = new EditOrgNameWindow("");
                if (window.ShowDialog() == true && window.DialogResult == true) {
                    this.AddOrgItem(temp, window.NewName);
                }
            } catch (Exception ex) {
                GlobalResourceManager.Logger.Log(ex, "AddDepartMent_PreviewMouseDown", ESBasic.Loggers.ErrorLevel.Standard);
                CommonHelper.ShowToolTip(ex.Message);
            } finally {
                this.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// 增加组织节点
        /// </summary>
        /// <param name="parentItem"></param>
        /// <param name="orgName"></param>
        private void AddOrgItem(BasicOrgItemLevel parentItem, string orgName) {
            try {
                if (!App.WhetherOnline()) {
                    return;
                }
                // Names must be unique among siblings; the check scans the cached organizations
                // that share this ParentID.
                var result = CheckSameName(parentItem.ID, orgName);
                if (result) {
                    CommonHelper.ShowToolTip("部门名称已存在");
                    return;
                }
                // The ID is the parent's FullPath, a slash and the current date and time to the
                // millisecond. Example: a parent path P on 2026-12-17 at 09:05:07.250 gives
                // "P/20261217090507250".
                string id = parentItem.FullPath + "/" + DateTime.Now.ToString("yyyyMMddHHmmssfff");
                OrayOrganization orayOrganization = new OrayOrganization(id, orgName);
                // The server add comes first; only if it returns is the node inserted locally and
                // the tree rebound.
                App.ResourceCenter.ClientOutter.AddOrgItem(orayOrganization);
                this.InsertIntoOrgLevelManager(orayOrganization);
                this.BindSource();
            } catch (System.Exception ex) {
                CommonHelper.ShowToolTip(ex.Message);
                GlobalResourceManager.Logger.Log(ex, "AddOrgItem", ESBasic.Loggers.ErrorLevel.Standard);
            }
        }

        /// <summary>
        /// 修改组织节点
        /// </summary>
        private void RenameOrgItem(OrgItemLevel org, string newName) {
            try {
                if (!App.WhetherOnline()) {
                    return;
                }
                // The node itself is among its parent's children, so renaming it to its current
                // name is reported as already existing.
                var result = CheckSameName(org.ParentID, newName);
                if (result) {
                    CommonHelper.ShowToolTip("部门名称已存在");
                    return;
                }
                // The cached organization is renamed in place before it is sent, so the cache, the
                // server and the tree node all carry the new name.
                var orayOrganization = App.ResourceCenter.ClientGlobalCache.OrganizationManager.Get(org.ID);
                orayOrganization.Name = newName;
                App.ResourceCenter.ClientOutter.UpdateOrgItem(orayOrganization);
                org.Name = newName;
                this.BindSource();
            } catch (System.Exception ex) {
                CommonHelper.ShowToolTip(ex.Message);
                GlobalResourceManager.Logger.Log(ex, "RenameOrgItem", ESBasic.Loggers.ErrorLevel.Standard);
            }
        }
        /// <summary>
        /// Same steps as the OrgItemLevel overload, but without the online check or catch, so
        /// errors go to the caller. It also sets the name on the node found in the index.
        /// </summary>
        private void RenameOrgItem(BasicOrgItemLevel org, string newName) {
            var result = CheckSameName(org.ParentID, newName);
            if (result) {
                CommonHelper.ShowToolTip("部门名称已存在");
                return;
            }
            //修改本地缓存
            var orayOrganization = App.ResourceCenter.ClientGlobalCache.OrganizationManager.Get(org.ID);
            orayOrganization.Name = newName;

            //修改数据库
            App.ResourceCenter.ClientOutter.UpdateOrgItem(orayOrganization);
            org.Name = newName;

            //渲染界面
            var temp = this.orgNodeManager.Get(org.ID);
            temp.Name = newName;
            this.BindSource();
        }

        /// <summary>
        /// 判断同级的名字是否重复
        /// </summary>
        /// <param name="parentOrgID"></param>
        /// <param name="newName"></param>
        /// <returns></returns>
        private bool CheckSameName(string parentOrgID, string newName) {
            // Linear scan of every cached organization. It returns true on the first sibling whose
            // name is exactly equal, compared case-sensitively.
            var allOrgs = App.ResourceCenter.ClientGlobalCache.OrganizationManager.GetItems();
            foreach (var org in allOrgs) {
                if (org.ParentID == parentOrgID) {
                    if (newName == org.Name) {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// 鼠标按下对菜单栏的操作
        /// </summary>
        private void Button_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            var btn = (Button) sender;
            // Opens the button's context menu on a left click as well.
            btn.ContextMenu.IsOpen = true;
        }

        /// <summary>
        /// 记录全选
        /// </summary>
        private void orgCheckBox_Initialized(object sender, EventArgs e) {
            // Keeps the first header box created; later Initialized events leave the field as it
            // was.
            var isNull = this.orgCheckBox == null;
            if (isNull) {
                this.orgCheckBox = (CheckBox) sender;
            }
        }

        /// <summary>
        /// 过滤
        /// </summary>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e) {
            // Each keystroke rebuilds the pages of the list on show (all users, or the selected
            // department) from the full user list and shows the first page.
            this.InitializeData(this.isLoadAll, this.selOrgID);
            this.UserRender_UISafe(0, this.isLoadAll);
        }
    }
}
