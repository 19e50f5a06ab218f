/*
 * A WPF user control that shows the client's group blacklist as a tree: catalog nodes on top, with
 * one entry per blacklisted member under each. Initialize fetches every blacklist record from the
 * client and passes each one to AddGroupBlack. That method switches to the UI path, wraps the
 * cached user as an entry and files it under the BlackBook catalog in a keyed manager. After each
 * addition, and once more at the end of loading, BindSource rebuilds a fresh view model from the
 * manager and assigns it to DataContext. Mouse handlers toggle hover and current highlights,
 * expand catalogs, and open a detail dialog for the clicked record.
 */
namespace GaltaVex.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Collections.ObjectModel;
    using TalkBase.Client;
    using ESBasic.ObjectManagement.Managers;
    using EvteMex;
    using GaltaVex;
    using TalkBase;

    /// <summary>
    /// GroupBlackListBox.xaml 的交互逻辑
    /// </summary>
    public partial class GroupBlackListBox : UserControl
    {
        /// <summary>
        /// Catalog models keyed by catalog name. Entries from UISafe_AddGroupBlack always go under
        /// the BlackBook key.
        /// </summary>
        private ObjectManager<string, Models.GroupBlackListModel> groupBlackManager;
        /// <summary>
        /// Serializes changes to the manager and its catalog lists inside UISafe_AddGroupBlack.
        /// </summary>
        private object locker;
        private Models.GroupBlackListModel myGroupBlack;//我屏蔽的群（针对自己屏蔽的群）
        private Models.GroupBlackListModel searchGroupBlack;

        public GroupBlackListBox()
        {
            this.groupBlackManager = new ObjectManager<string, Models.GroupBlackListModel>();
            this.locker = new object();

            this.InitializeComponent();
        }

        #region 接口方法	
        internal void Initialize()
        {
            try
            {
                // If ClientOutter is not an IClientOutter, the as-cast yields null and this call
                // throws into the catch below.
                List<EvteMex.OrayGroupBlacklist> groupBlacks = (App.ResourceCenter.ClientOutter as IClientOutter).GetAllGroupBlacklist();
                foreach (EvteMex.OrayGroupBlacklist groupBlack in groupBlacks)
                {
                    // Each addition also queues its own rebind, so the BindSource call below is
                    // one more rebuild after all of them.
                    this.AddGroupBlack(groupBlack);
                }

                this.BindSource();
            }
            catch (Exception ex)
            {
                // A failure stops loading with only a log entry; records added before it stay in
                // the manager.
                GlobalResourceManager.Logger.Log(ex, "Load groupBlack error!", ESBasic.Loggers.ErrorLevel.Standard);
            }
        }

        internal void UiSafe_Initialize()
        {
        }
        #endregion

        #region 数据

        #region 属性

        /// <summary>
        /// 当前页面的绑定模型。
        /// </summary>
        internal ViewModels.GroupBlackListViewModel PageDataContext
        {
            get;
            set;
        }
        #endregion

        #region 数据加载
        private void BindSource()
        {
            // Routes the rebuild through the same invoker that AddGroupBlack uses, since the
            // rebuild assigns DataContext and reads tree containers.
            GlobalResourceManager.UiSafeInvoker.ActionOnUI(
                () => this.UiSafe_BindSource()
            );
        }

        private void UiSafe_BindSource()
        {
            // Builds a new collection on every call, but it holds the same catalog model objects,
            // so their IsExpanded and entry flags carry over between rebuilds.
            ObservableObject<Models.GroupBlackListModel> _groupBlackListModels = new ObservableObject<Models.GroupBlackListModel>(this.groupBlackManager.GetAll());
            // With no records, a placeholder BlackBook catalog with an empty list is shown so the
            // heading still appears. It is not stored in the manager, so the first real addition
            // creates a separate catalog object.
            bool isEmpty = !_groupBlackListModels.Any();
            if (isEmpty)
            {
                Models.GroupBlackListModel groupBlackListModel = new Models.GroupBlackListModel();
                groupBlackListModel.CatalogName = GlobalResourceTable.BlackBook;
                groupBlackListModel.UserList = new ObservableCollection<Models.ZaltaVexPlus>();
                _groupBlackListModels.Add(groupBlackListModel);
            }

            ViewModels.GroupBlackListViewModel viewModel = new ViewModels.GroupBlackListViewModel()
            {
                GroupBlackListModels = _groupBlackListModels
            };

            // Always true here, thanks to the placeholder, so the first catalog model is always
            // marked expanded.
            bool canExpand = viewModel.GroupBlackListModels.Any();
            if (canExpand)
            {
                viewModel.GroupBlackListModels[0].IsExpanded = true;
            }

            // DataContext drives the bindings, while PageDataContext keeps a typed reference for
            // the mouse handlers. ExpandFirstNote then tries to open the first container directly.
            this.DataContext = viewModel;
            this.PageDataContext = viewModel;

            //展开第一项
            GroupBlackListBox.ExpandFirstNote(this.myGroupTreeView);
        }

        /// <summary>
        /// 展开一级节点。
        /// </summary>
        /// <param name="targetItemContainer"></param>
        private static void ExpandFirstNote(object targetItemContainer)
        {
            // Returns at the first missing piece: a null target, null Items, no generated
            // container for index 0, or a catalog with no children.
            if (targetItemContainer == null)
            {
                return;
            }

            if (((ItemsControl)targetItemContainer).Items == null)
            {
                return;
            }

            // ContainerFromIndex returns null until the generator has created containers, as can
            // happen right after DataContext is replaced.
            TreeViewItem itemContainer = ((ItemsControl)targetItemContainer).ItemContainerGenerator.ContainerFromIndex(0) as TreeViewItem;
            if (itemContainer == null)
            {
                return;
            }

            // Empty catalogs such as the placeholder are skipped, leaving only the model flag set
            // at the rebuild.
            bool hasSub = itemContainer.HasItems;
            if (!hasSub)
            {
                return;
            }

            Models.GroupBlackListModel groupModel = itemContainer.DataContext as Models.GroupBlackListModel;
            groupModel.IsExpanded = true;
            itemContainer.IsExpanded = true;
        }
        #endregion
        #endregion
        #region 方法
        /// <summary>
        /// Idempotent: the catalog and its empty observable list are created only when the key is
        /// absent, so repeated calls keep one entry.
        /// </summary>
        private void AssureCatalog(string catalogName)
        {
            if (this.groupBlackManager.Contains(catalogName))
            {
                return;
            }

            this.groupBlackManager.Add(catalogName, new Models.GroupBlackListModel() { CatalogName = catalogName, UserList = new ObservableCollection<Models.ZaltaVexPlus>() });
        }

        /// <summary>
        /// 添加群黑名单。
        /// </summary>
        /// <param name="groupBlacklist"></param>
        public void AddGroupBlack(EvteMex.OrayGroupBlacklist groupBlacklist)
        {
            // The record is passed as the argument of an Action<T> so UISafe_AddGroupBlack
            // receives it on the invoked side.
            GlobalResourceManager.UiSafeInvoker.ActionOnUI(
                new Action<EvteMex.OrayGroupBlacklist>(this.UISafe_AddGroupBlack),
                groupBlacklist
            );
        }

        public void UISafe_AddGroupBlack(OrayGroupBlacklist groupBlacklist)
        {
            lock (this.locker)
            {
                // A record whose member is not in the global cache is dropped, and the early
                // return also skips the rebind. A missing group only leaves Signature unset.
                ZaltaVex zaltaVex = App.ResourceCenter.ClientGlobalCache.GetUser(groupBlacklist.MemberID);
                OrayGroup orayGroup = App.ResourceCenter.ClientGlobalCache.GetGroup(groupBlacklist.GroupID, false);
                if (zaltaVex == null)
                {
                    return;
                }

                Models.ZaltaVexPlus zaltaVexPlus = new Models.ZaltaVexPlus(zaltaVex);
                // AutoID kept in Tag is what ZaltaVexPlus_Click later parses back to find this
                // record again.
                zaltaVexPlus.Tag = groupBlacklist.AutoID;
                if (orayGroup != null)
                {
                    zaltaVexPlus.Signature = orayGroup.Name;
                }

                string catalogName = GlobalResourceTable.BlackBook;
                if (!this.groupBlackManager.Contains(catalogName))
                {
                    this.AssureCatalog(catalogName);
                }

                // There is no duplicate check, so adding the same record twice produces two
                // entries.
                this.groupBlackManager.Get(catalogName).UserList.Add(zaltaVexPlus);
            }

            // Runs outside the lock after every single addition, so loading N records rebuilds the
            // tree N + 1 times.
            this.BindSource();
        }


        #endregion

        #region UI事件
        /// <summary>
        /// Toggles rather than sets IsSelected, so entering the same item again flips it back;
        /// elements whose data is not a member entry are ignored.
        /// </summary>
        private void TreeViewItem_MouseEnter(object sender, MouseEventArgs e)
        {
            Models.ZaltaVexPlus tarFriendList = (e.Source as FrameworkElement).DataContext as Models.ZaltaVexPlus;
            if (tarFriendList is null)
            {
                return;
            }

            tarFriendList.IsSelected = !tarFriendList.IsSelected;
        }

        /// <summary>
        /// On leaving the scroll area, clears IsSelected on every member of every catalog, undoing
        /// all hover toggles.
        /// </summary>
        private void GroupScrollViewer_MouseLeave(object sender, MouseEventArgs e)
        {
            if ((this.PageDataContext == null) || !this.PageDataContext.GroupBlackListModels.Any())
            {
                return;
            }

            foreach (var item in this.PageDataContext.GroupBlackListModels)
            {
                if ((item.UserList == null) || (!item.UserList.Any()))
                {
                    continue;
                }

                foreach (var subItem in item.UserList)
                {
                    if (subItem.IsSelected)
                    {
                        subItem.IsSelected = false;
                    }
                }
            }
        }

        /// <summary>
        /// 点击群黑名单列表项：显示黑名单详细信息/突出显示当前项。
        /// </summary>
        private void ZaltaVexPlus_Click(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Models.ZaltaVexPlus clickUser = (e.Source as FrameworkElement).DataContext as Models.ZaltaVexPlus;

                // Refetches the whole blacklist so the dialog receives the client's record, not
                // the display entry.
                var allBlackUsers = (App.ResourceCenter.ClientOutter as IClientOutter).GetAllGroupBlacklist();
                foreach (OrayGroupBlacklist blackUser in allBlackUsers)//查看黑名单里的这个群没有
                {
                    // Example: Tag 42 gives int.Parse("42") = 42, which matches the record whose
                    // AutoID is 42.
                    var blackGroup = blackUser.AutoID == int.Parse(clickUser.Tag.ToString());//查看黑名单里的这个群，找到那一项.这里取到Tag存储的索引值
                    if (blackGroup)
                    {
                        new Views.UserInfo4GroupBlack(blackUser).ShowDialog();//找到以后，显示这个群的信息
                        // Returning here means the highlight code below runs only when no record
                        // matched the clicked entry's Tag.
                        return;
                    }
                }
                //当前这个item，在列表中突出显示。取消列表中其余item的突出显示。
                clickUser.IsCurUser = true;
                // Clears IsCurUser on other entries by member ID, so a member listed for several
                // groups keeps all of its entries highlighted.
                if (this.PageDataContext != null && this.PageDataContext.GroupBlackListModels.Any())
                {
                    foreach (var item in this.PageDataContext.GroupBlackListModels)
                    {
                        if ((item.UserList == null) || (!item.UserList.Any()))
                        {
                            continue;
                        }

                        foreach (var subItem in item.UserList)
                        {
                            if (subItem.IsCurUser && subItem.ID != clickUser.ID)
                            {
                                subItem.IsCurUser = false;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as a Tag that does not parse as an int, is logged and its
                // message shown as a tooltip.
                GlobalResourceManager.Logger.Log(ex, "ZaltaVexPlus_Click error!", ESBasic.Loggers.ErrorLevel.Standard);
                EvteMex.CommonHelper.ShowToolTip(ex.Message);
            }
        }

        private void TreeViewItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only catalog headers react; member rows carry a different model type and fall
            // through.
            Models.GroupBlackListModel friendListModel = (e.Source as FrameworkElement).DataContext as Models.GroupBlackListModel;
            if (friendListModel != null)
            {
                GroupBlackListBox.ExpandInternal(this.myGroupTreeView, friendListModel);
            }
        }

        /// <summary>
        /// Scans all top-level containers, matches them by CatalogName, and sets both the model and
        /// the container to the opposite of the clicked model's state. Example: a collapsed catalog
        /// (false) becomes true on both; empty catalogs are skipped by the HasItems check.
        /// </summary>
        private static void ExpandInternal(object targetItemContainer, object tarFriendListModel)
        {
            if (targetItemContainer == null)
            {
                return;
            }

            if (((ItemsControl)targetItemContainer).Items == null)
            {
                return;
            }

            Models.GroupBlackListModel tarModel = (Models.GroupBlackListModel)tarFriendListModel;
            for (int i = 0; i < ((ItemsControl)targetItemContainer).Items.Count; i++)
            {
                TreeViewItem itemContainer = ((ItemsControl)targetItemContainer).ItemContainerGenerator.ContainerFromIndex(i) as TreeViewItem;
                if (itemContainer == null)
                {
                    continue;
                }

                bool hasSub = itemContainer.HasItems;
                if (!hasSub)
                {
                    continue;
                }

                Models.GroupBlackListModel temp4 = itemContainer.DataContext as Models.GroupBlackListModel;

                bool a = temp4.CatalogName == tarModel.CatalogName;
                if (a)
                {
                    bool isExpand = !tarModel.IsExpanded;
                    temp4.IsExpanded = isExpand;
                    itemContainer.IsExpanded = isExpand;
                }
            }
        }
        #endregion
    }
}
