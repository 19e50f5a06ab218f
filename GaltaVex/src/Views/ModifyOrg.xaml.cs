/*
 * Lets an administrator pick a target organisation from a tree and moves a batch of users into it.
 * Initial reads every organisation from the client cache, groups them by OrgLevel, and builds an
 * OrgItemLevel tree from the single root, registering each node in orgNodeManager by ID.
 * BindSource wraps the root in an OrgViewModel for the TreeView. Clicking a node records its ID in
 * iD and sets isSelOrg. The confirm handler then calls the server once per user ID, in order, and
 * the last call refreshes the staff and organisation views.
 */
using EvteMex;
using GaltaVex.BackManagement;
using GaltaVex.Controller;
using GaltaVex.Models;
using GaltaVex.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TalkBase;

namespace GaltaVex.Views
{
    /// <summary>
    /// ModifyOrg.xaml 的交互逻辑
    /// </summary>
    public partial class ModifyOrg : Window
    {
        // 用于判断是否已选中部门
        private bool isSelOrg = false;

        // 人员数据列表
        private List<Member> memberData = new List<Member>();

        /// <summary>
        /// Hidden from the debugger's variable windows; PageDataContext is the accessor.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private OrgViewModel pageDataContext;

        public OrgViewModel PageDataContext
        {
            get => pageDataContext;
            set => pageDataContext = value;
        }

        //Org
        private OrgItemLevel rootOrgItemLevel = new OrgItemLevel();
        /// <summary>
        /// Maps node ID to tree node. Every node created by Initial and FillOrgViewModel4Org is
        /// added here, so FindItem can reach any organisation without walking the tree.
        /// </summary>
        private ESBasic.ObjectManagement.Managers.ObjectManager<string, OrgItemLevel> orgNodeManager = new ESBasic.ObjectManagement.Managers.ObjectManager<string, OrgItemLevel>();

        /// <summary>
        /// 当前选中的组织ID
        /// </summary>
        internal string iD;
        /// <summary>
        /// 批量移动列表ID
        /// </summary>
        private List<string> listID;

        internal string parentOrgID;

        /// <summary>
        /// Only loads the XAML. The tree is not built and listID stays null.
        /// </summary>
        public ModifyOrg()
        {
            InitializeComponent();
        }

        public ModifyOrg(List<string> _listID)
        {
            InitializeComponent();
            // The tree is built before listID is stored, so a throw from Initial leaves the window
            // unconstructed.
            Initial();
            listID = _listID;
            this.Cursor = System.Windows.Input.Cursors.Arrow;
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
        }

        // 初始化组织结构绑定
        public void Initial()
        {
            // 获取组织
            List<OrayOrganization> allOrganizations = App.ResourceCenter.ClientGlobalCache.OrganizationManager.GetItems();


            Dictionary<int, List<IOrgItem>> dic = new Dictionary<int, List<IOrgItem>>();

            List<IOrgItem> items = new List<IOrgItem>();
            IOrgItem rootItem = null;
            foreach (OrayOrganization orgItem in allOrganizations)
            {
                if (orgItem.OrgLevel == 0)
                {
                    rootItem = orgItem;
                }
                items.Add(orgItem);
            }
            // An organisation with OrgLevel 0 is required as the root. If several have level 0,
            // the last one read becomes the root.
            if (rootItem == null) throw new Exception("组织结构数据有问题，请检查!");

            int maxLevel = rootItem.OrgLevel;
            // Groups the organisations by level so each recursion step scans only the next level
            // down.
            foreach (IOrgItem orgItem in items)
            {
                if (!dic.ContainsKey(orgItem.OrgLevel))
                {
                    dic.Add(orgItem.OrgLevel, new List<IOrgItem>());
                }

                if (maxLevel < orgItem.OrgLevel)
                {
                    maxLevel = orgItem.OrgLevel;
                }

                dic[orgItem.OrgLevel].Add(orgItem);
            }
            rootOrgItemLevel = new OrgItemLevel(rootItem as OrayOrganization);
            orgNodeManager.Add(rootOrgItemLevel.ID, rootOrgItemLevel);
            // Recursion starts at level 0, which is the root's level. For example, root A (level
            // 0), B (level 1, parent A) and C (level 2, parent B) give the tree A→B→C.
            FillOrgViewModel4Org(rootOrgItemLevel, 0, dic);


            BindSource();
        }

        // 绑定数据源
        private void BindSource()
        {
            if (rootOrgItemLevel != null)
            {
                // The root starts expanded so its first children are visible when the window
                // opens.
                rootOrgItemLevel.IsExpanded = true;
            }

            OrgViewModel viewModel = new OrgViewModel { OrgListModels = new ObservableObject<OrgItemLevel> { rootOrgItemLevel } };

            this.DataContext = viewModel;
            PageDataContext = viewModel;
            myOrgTreeView.ExpandFirstNode();
        }

        // 初始化树状结构
        private void FillOrgViewModel4Org(OrgItemLevel currentNode, int currentLevel, Dictionary<int, List<IOrgItem>> dic)
        {
            // Bottoming out here stops recursion at the deepest level present.
            if (!dic.ContainsKey(currentLevel + 1))
            {
                return;
            }

            List<IOrgItem> children = dic[currentLevel + 1];
            foreach (IOrgItem item in children)
            {
                // A child is attached only when its level is exactly one below the parent and its
                // ParentID matches. An organisation whose level skips a step is never placed in
                // the tree.
                if (item.ParentID == currentNode.ID)
                {
                    OrayOrganization org = item as OrayOrganization;
                    OrgItemLevel itemLevel = new OrgItemLevel(org);
                    currentNode.OrgItemLevelList.Add(itemLevel);

                    // 创建节点
                    orgNodeManager.Add(itemLevel.ID, itemLevel);

                    // 递归遍历节点
                    FillOrgViewModel4Org(itemLevel, currentLevel + 1, dic);
                }
            }
        }

        /// <summary>
        /// 树形菜单鼠标悬停选中状态
        /// </summary>
        private void StackPanel_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            OrgItemLevel itemLevel = (e.Source as FrameworkElement).DataContext as OrgItemLevel;
            if (itemLevel == null) return;

            // Each mouse entry flips the selection flag, so entering a selected node deselects it.
            itemLevel.IsSelected = !itemLevel.IsSelected;
        }

        // 获取节点
        private OrgItemLevel FindItem(string id, UnitType unitType)
        {
            ZaltaVex user = null;
            OrgItemLevel item = null;

            if (unitType == UnitType.Org)
            {
                item = orgNodeManager.Get(id);
            }
            else if (unitType == UnitType.User)
            {
                // For a user, the user's own organisation node is found first. Then only that
                // node's direct children are searched for the user ID.
                user = App.ResourceCenter.ClientGlobalCache.GetUser(id);
                if (user == null)
                {
                    return null;
                }
                item = orgNodeManager.Get(user.OrgID);
                if (item == null)
                {
                    return null;
                }
                foreach (OrgItemLevel organizaton in item.OrgItemLevelList)
                {
                    if (organizaton.ID == id)
                    {
                        return organizaton;
                    }
                }
                return null;
            }
            return item;
        }

        /// <summary>
        /// 结构树节点点击：人员打开会话窗口，组织展开/折叠，并记录选中的部门
        /// </summary>
        private void TreeViewItem_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // 获取目标元素
            OrgItemLevel selItem = (e.Source as FrameworkElement).DataContext as OrgItemLevel;
            if (selItem == null) return;

            // A user node opens or brings up a chat form. An organisation node toggles its
            // expansion.
            if (selItem.IsUser)
            {
                MainWindow.ChatFormController.GetForm(selItem.ID, true);
            }
            else
            {
                // 获取并展开当前节点
                OrgItemLevel item = this.FindItem(selItem.ID, UnitType.Org);
                if (item != null)
                {
                    item.IsExpanded = !item.IsExpanded;
                }
            }

            // Both branches fall through to here, so clicking a user node also stores that user's
            // ID in iD and sets isSelOrg.
            iD = selItem.ID;
            curSelOrgName.Text = App.ResourceCenter.ClientGlobalCache.OrganizationManager.GetOrgFullName(selItem.ID);
            isSelOrg = true;
        }

        // 取消
        private void Button_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void Button_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        // 取消
        private void Button_PreviewMouseDown_1(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// 点击“确定”
        /// </summary>
        private async void Button_PreviewMouseDown_2(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // When the client is offline nothing is changed, but the finally block still
                // closes the window.
                if (App.WhetherOnline())
                {
                    if (!isSelOrg)
                    {
                        CommonHelper.ShowToolTip("未选择组织部门");
                        return;
                    }
                    // The organisation is looked up in the main window's tree, not in this
                    // window's orgNodeManager.
                    OrgItemLevel org = App.MainWindow.orgViewBox.FindItem(iD, UnitType.Org) as OrgItemLevel;
                    if (org == null)
                    {
                        CommonHelper.ShowToolTip("组织结构获取失败");
                        // Closing here and in the early returns also passes through the finally
                        // block, which resets the cursor and calls Close.
                        this.Close();
                        return;
                    }

                    this.Cursor = Cursors.Wait;

                    // 先向服务器传递新组织ID，再向客户端刷新数据
                    Button button = sender as Button;
                    // The button's Tag selects the action. A non-numeric Tag throws, and the catch
                    // block logs it and shows the message.
                    int n = int.Parse(button.Tag.ToString());



                    // With a Tag of 1, no user is moved and the window just closes.
                    if (n != 1)
                    {
                        // 逐个移动到同一个组织
                        int i = 0;
                        // Shared with every worker task, so one refused user suppresses the final
                        // success message.
                        bool failed = false;
                        while (i < this.listID.Count)
                        {
                            // The user is read from the cache on the UI thread. If the ID is
                            // unknown, oray is null, and reading its properties throws inside the
                            // task. The await rethrows that into the catch block.
                            ZaltaVex oray = App.ResourceCenter.ClientGlobalCache.GetUser(listID[i]);
                            await Task.Factory.StartNew(() =>
                            {
                                string phone = ClientBusinessOutter.Instance.GetUserPhone(listID[i]);
                                // Only the organisation changes. The name, signature, password
                                // hash, phone and position are sent back as they currently stand.
                                ReturnResultContract result = ClientBusinessOutter.Instance.ChangeUserInfo4Admin(listID[i],//用户ID
                                    oray.Name,//用户姓名
                                    oray.Signature,//签名
                                    oray.PasswordMD5,//密码MD5
                                    iD,//所属组织ID
                                    phone,//手机号
                                    oray.Position);//职务
                                if (result.ErrorCode != 0)
                                {
                                    failed = true;
                                    CommonHelper.ShowToolTip(result.ErrorCause);
                                }
                                // Only the last user's task refreshes the staff and organisation
                                // views. This runs on the worker thread, after that user's server
                                // call has returned. Success is shown only when no user was
                                // refused.
                                if (this.listID.Count - 1 == i)
                                {
                                    // Waits 100 ms before the views reload from the just-changed
                                    // data.
                                    System.Threading.Thread.Sleep(100);
                                    //刷新排序
                                    App.MainWindow.BackMain.personBack.AgainLoadUserData(listID);
                                    //刷新组织界面
                                    App.MainWindow.BackMain.orgBack.AgainLoadData(listID);
                                    if (!failed)
                                    {
                                        CommonHelper.ShowToolTip("修改成功");
                                    }
                                }
                            });

                            // The index advances only after the awaited task has finished. The
                            // lambda reads the captured i, so each task sees its own user's index.
                            i++;
                        }
                    }
                }
            }
            catch (Exception ee)
            {
                // Any failure stops the remaining moves. Users already moved stay moved.
                GlobalResourceManager.Logger.Log(ee, "修改部门失败", ESBasic.Loggers.ErrorLevel.Standard);
                CommonHelper.ShowToolTip(ee.Message);
            }
            finally
            {
                this.Cursor = Cursors.Arrow;
                // Runs on every path, so the window always closes after Confirm, whether it
                // succeeded, failed or returned early.
                this.Close();
            }
        }

        //按住鼠标左键拖动窗体
        private void Grid_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only a left-button press starts the drag. DragMove requires the left button to be
            // down.
            if (e.ChangedButton != MouseButton.Left) return;
            this.DragMove();
        }
    }
}
