/*
 * Runs a window for picking up to nine recent contacts, friends or search results and then either
 * forwarding one message to them or sending them a person card. The constructor chosen decides the
 * mode, and initialize builds four single-group view models and fills the recent list from the
 * main window's recent list. Clicks on tree items add or remove the contact in SelRecentList,
 * which is the shared selection. Each list that can show a contact (recent, new-chat, user search,
 * group search) marks it by swapping its state image, so every list re-marks from SelID when it is
 * rebuilt or shown. SendBtn_MouseDown reads the selection, leaves out groups that refuse the
 * user's messages, sends, and closes.
 */
using ESBasic.Loggers;
using EvteMex;
using GaltaVex.Controls;
using GaltaVex.Models;
using GaltaVex.ViewModels;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using TalkBase;
using TalkBase.Client;
using System.Runtime.CompilerServices;

namespace GaltaVex.Views
{
    /// <summary>
    /// ForwardWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ForwardWindow : Window
    {
        /// <summary>
        /// Upper limit on selected targets, set to 9 by both constructors and checked in
        /// TreeViewItem_MouseDown.
        /// </summary>
        private int selMaxCount;

        /// <summary>
        /// Id of the message passed to TransferMultMessage in forward mode.
        /// </summary>
        private string msgID;

        /// <summary>
        /// Set once the new-chat area is opened. Nothing here sets it back to false, so from then
        /// on the search box switches between the new-chat grid and the search grid instead of the
        /// recent grid.
        /// </summary>
        private bool isClickNewChat;

        private object locker;

        /// <summary>
        /// Set to true by both constructors and read in initialize when the current user's own
        /// entry is met.
        /// </summary>
        private bool isShowMe;

        /// <summary>
        /// Picks the send path: person card when true, message forward when false.
        /// </summary>
        private bool isSendPersonCard;

        private string cardID;

        /// <summary>
        /// Counts the selection directly from the single group in SelDataContext, so it needs
        /// InitDataContext to have run.
        /// </summary>
        internal int SelCount
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return SelDataContext.RecentListModels[0].RecentList.Count;
            }
        }

        /// <summary>
        /// Selection shared by every list in the window. The setter also shows surfaceSendBtn when
        /// the new list is empty and hides it otherwise, the same rule the click handlers apply.
        /// </summary>
        internal ObservableObject<Models.RecentContactModel> SelRecentList
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return SelDataContext.RecentListModels[0].RecentList;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                SelDataContext.RecentListModels[0].RecentList = value;
                if (SelDataContext.RecentListModels[0].RecentList.Count == 0)
                {
                    if (surfaceSendBtn.Visibility == Visibility.Collapsed)
                    {
                        surfaceSendBtn.Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    if (surfaceSendBtn.Visibility == Visibility.Visible)
                    {
                        surfaceSendBtn.Visibility = Visibility.Collapsed;
                    }
                }
            }
        }

        internal ObservableObject<Models.RecentContactModel> RecentList
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return RecentDataContext.RecentListModels[0].RecentList;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                RecentDataContext.RecentListModels[0].RecentList = value;
            }
        }

        internal ObservableObject<Models.RecentContactModel> SearchUserList
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return SearchUserContext.RecentListModels[0].RecentList;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                SearchUserContext.RecentListModels[0].RecentList = value;
            }
        }

        internal ObservableObject<Models.RecentContactModel> SearchGroupList
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return SearchGroupContext.RecentListModels[0].RecentList;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                SearchGroupContext.RecentListModels[0].RecentList = value;
            }
        }

        /// <summary>
        /// Builds a new list of the selected IDs on each read, so callers that read it inside loops
        /// rebuild it every time.
        /// </summary>
        private List<string> SelID
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                List<string> list = new List<string>();
                ObservableObject<Models.RecentContactModel> selRecentList = SelRecentList;
                foreach (Models.RecentContactModel selRecentList2 in SelRecentList)
                {
                    list.Add(selRecentList2.ID);
                }
                return list;
            }
        }

        public RecentListViewModel RecentDataContext
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        public RecentListViewModel NewChatContext
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        public RecentListViewModel SearchUserContext
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        public RecentListViewModel SearchGroupContext
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        public RecentListViewModel SelDataContext
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        public RecentListViewModel AppPageDataContext
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        /// <summary>
        /// Forward-message mode. A call with a single string binds here and not to the card
        /// overload, because C# prefers the candidate that needs no default argument.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ForwardWindow(string _msgID)
        {
            selMaxCount = 9;
            locker = new object();
            isShowMe = true;
            // InitializeComponent must come before initialize, which assigns DataContexts to the
            // named tree views that it creates.
            InitializeComponent();
            initialize();
            msgID = _msgID;
        }

        /// <summary>
        /// Person-card mode. The card is sent to each selected target, and msgID stays null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ForwardWindow(string _cardID, bool _isSendPersonCard = true)
        {
            selMaxCount = 9;
            locker = new object();
            isShowMe = true;
            InitializeComponent();
            initialize();
            isSendPersonCard = _isSendPersonCard;
            cardID = _cardID;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void initialize()
        {
            // Reads the main window's recent list view model, so the main window must already
            // exist with its recent list filled.
            AppPageDataContext = (RecentListViewModel)((MainWindow)App.MainWindow).RecentListBox.PageDataContext;
            RecentDataContext = new RecentListViewModel();
            RecentDataContext = InitDataContext(RecentDataContext);
            SearchUserContext = new RecentListViewModel();
            SearchUserContext = InitDataContext(SearchUserContext);
            SearchGroupContext = new RecentListViewModel();
            SearchGroupContext = InitDataContext(SearchGroupContext);
            SelDataContext = new RecentListViewModel();
            SelDataContext = InitDataContext(SelDataContext);
            // Copies every contact from every group of the main window's recent list into the
            // single group here. For the current user's own entry, it is left out when isShowMe is
            // false or when IsShowStopingUser returns false for that ID.
            foreach (RecentListModel current in AppPageDataContext.RecentListModels)
            {
                foreach (Models.RecentContactModel current2 in current.RecentList)
                {
                    if (current2.ID == App.PassiveEngine.CurrentUserID)
                    {
                        if (!isShowMe)
                        {
                            continue;
                        }
                        if (!App.MainWindow.friendListBox.IsShowStopingUser(current2.ID))
                        {
                            continue;
                        }
                    }
                    // Clears the selected mark before showing, because these are the model objects
                    // from the main window's list and may still carry a state image from earlier
                    // use.
                    current2.StateImgaeSource = current2.IsNotSeleteImage;
                    RecentList.Add(current2);
                }
            }
            BindSource();
        }

        /// <summary>
        /// Gives the view model exactly one expanded RecentListModel with an empty contact list,
        /// which every RecentListModels[0] accessor above relies on.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private RecentListViewModel InitDataContext(RecentListViewModel viewModel)
        {
            viewModel.RecentListModels = new ObservableObject<RecentListModel>();
            RecentListModel recentListModel = new RecentListModel();
            recentListModel.IsExpanded = true;
            viewModel.RecentListModels.Add(recentListModel);
            viewModel.RecentListModels[0].RecentList = new ObservableObject<Models.RecentContactModel>();
            return viewModel;
        }

        /// <summary>
        /// Builds a new non-recent contact that copies ID, name, comment name and head image, so
        /// the copy starts with its own state image. Passing false also hides surfaceSendBtn.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Models.RecentContactModel ConvertContact(Models.RecentContactModel recentContact, bool isShowBtn = true)
        {
            if (!isShowBtn)
            {
                surfaceSendBtn.Visibility = Visibility.Collapsed;
            }
            Models.RecentContactModel recentContactModel = new Models.RecentContactModel();
            recentContactModel.IsRecent = false;
            recentContactModel.ID = recentContact.ID;
            recentContactModel.Name = recentContact.Name;
            recentContactModel.CommentName = recentContact.CommentName;
            recentContactModel.HeadImageData = recentContact.HeadImageData;
            recentContactModel.HeadImageIndex = recentContact.HeadImageIndex;
            return recentContactModel;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void BindSource()
        {
            myRecentTreeView.DataContext = RecentDataContext;
            SelTreeView.DataContext = SelDataContext;
            searchUserTreeView.DataContext = SearchUserContext;
            searchGroupTreeView.DataContext = SearchGroupContext;
            // Only the recent tree is expanded here. The other trees get their content later.
            ExtenseMethod.ExpandFirstNode(myRecentTreeView);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void TreeViewItem_MouseEnter(object sender, MouseEventArgs e)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void TreeViewItem_PreviewMouseDown_First(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Toggles a group in the new-chat tree when its header is pressed, provided the pressed
        /// element's DataContext is a RecentListModel.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void TreeViewItem_PreviewMouseDown_Level1(object sender, MouseButtonEventArgs e)
        {
            RecentListModel recentListModel = (e.Source as FrameworkElement).DataContext as RecentListModel;
            if (recentListModel != null)
            {
                ExpandInternal(newChatTreeView, recentListModel);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ExpandInternal(object targetItemContainer, object tarFriendListModel)
        {
            if (targetItemContainer == null)
            {
                return;
            }
            ItemsControl itemsControl = (ItemsControl)targetItemContainer;
            if (itemsControl.Items == null)
            {
                return;
            }
            RecentListModel tarModel = (RecentListModel)tarFriendListModel;
            for (int i = 0; i < itemsControl.Items.Count; i++)
            {
                TreeViewItem treeViewItem = itemsControl.ItemContainerGenerator.ContainerFromIndex(i) as TreeViewItem;
                if (treeViewItem == null || !treeViewItem.HasItems)
                {
                    continue;
                }
                RecentListModel recentListModel = treeViewItem.DataContext as RecentListModel;
                if (recentListModel.CatalogName == tarModel.CatalogName)
                {
                    bool isExpanded = !tarModel.IsExpanded;
                    recentListModel.IsExpanded = isExpanded;
                    treeViewItem.IsExpanded = isExpanded;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void createGrid_MouseMove(object sender, MouseEventArgs e)
        {
            // Light grey hover highlight on the new-chat entry, reset to white on leave.
            createGrid.Background = new SolidColorBrush(Color.FromRgb(232, 231, 231));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void createGrid_MouseLeave(object sender, MouseEventArgs e)
        {
            createGrid.Background = new SolidColorBrush(Colors.White);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Toggles one contact in or out of the selection. Contacts for which IfPrivateChat is
        /// false ignore the click.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void TreeViewItem_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Models.RecentContactModel recentListModel = (e.Source as FrameworkElement).DataContext as Models.RecentContactModel;
            if (!App.MainWindow.friendListBox.IfPrivateChat(recentListModel.ID))
            {
                return;
            }
            // IsSelete decides the direction. Deselecting clears the mark and removes the entry
            // from the selection by ID, because the clicked object may not be the instance that
            // was stored.
            if (recentListModel.IsSelete)
            {
                recentListModel.StateImgaeSource = recentListModel.IsNotSeleteImage;
                Models.RecentContactModel recentContactModel = SelRecentList.Find(x => x.ID == recentListModel.ID);
                if (recentContactModel != null)
                {
                    SelRecentList.Remove(recentContactModel);
                }
            }
            else
            {
                recentListModel.StateImgaeSource = recentListModel.IsSeleteImage;
                // Selection is full: with 9 already chosen, a tenth click briefly sets the
                // selected image, then restores it and returns without changing the count or the
                // button text.
                if (SelCount == selMaxCount)
                {
                    recentListModel.StateImgaeSource = recentListModel.IsNotSeleteImage;
                    return;
                }
                SelRecentList.Add(recentListModel);
            }
            // Empty selection shows the plain send label and shows surfaceSendBtn. Otherwise the
            // label carries the count, for example 3 targets give "(3/9)".
            if (SelID.Count == 0)
            {
                selectCount.Text = "发送";
                surfaceSendBtn.Visibility = Visibility.Visible;
            }
            else
            {
                selectCount.Text = "发送 (" + SelID.Count + "/9)";
                surfaceSendBtn.Visibility = Visibility.Collapsed;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Button_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Button butle = (Button)sender;
            string id = butle.Tag.ToString();
            Models.RecentContactModel selModel = SelRecentList.Find(x => x.ID == id);
            if (selModel != null)
            {
                SelRecentList.Remove(selModel);
            }
            if (myRecentGrid.Visibility == Visibility.Visible)
            {
                Models.RecentContactModel recentListModel = RecentList.Find(x => x.ID == id);
                if (recentListModel != null)
                {
                    recentListModel.StateImgaeSource = recentListModel.IsNotSeleteImage;
                }
            }
            else if (NewChatContext != null)
            {
                Models.RecentContactModel recentContactModel = IsExistModel(id);
                if (recentContactModel != null)
                {
                    recentContactModel.StateImgaeSource = recentContactModel.IsNotSeleteImage;
                }
            }
            if (searchGrid.Visibility == Visibility.Visible)
            {
                Models.RecentContactModel searchUser = SearchUserList.Find(x => x.ID == id);
                if (searchUser != null)
                {
                    searchUser.StateImgaeSource = searchUser.IsNotSeleteImage;
                }
                Models.RecentContactModel searchGroup = SearchGroupList.Find(x => x.ID == id);
                if (searchGroup != null)
                {
                    searchGroup.StateImgaeSource = searchGroup.IsNotSeleteImage;
                }
            }
            if (SelID.Count == 0)
            {
                selectCount.Text = "发送";
                surfaceSendBtn.Visibility = Visibility.Visible;
            }
            else
            {
                selectCount.Text = "发送 (" + SelID.Count + "/9)";
                surfaceSendBtn.Visibility = Visibility.Collapsed;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CancelBtn_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ContinureSendMsg2Group(string id)
        {
            OrayGroup orayGroup = App.ResourceCenter.ClientGlobalCache.GetGroup(id, false);
            if (orayGroup == null)
            {
                return true;
            }
            string myID = App.MainWindow.MyID;
            if (orayGroup.CreatorID == myID || orayGroup.GetAdministratorIDList().Contains(myID))
            {
                return true;
            }
            if (((IClientOutter)App.ResourceCenter.ClientOutter).ExistAllGroupBan(id))
            {
                CommonHelper.ShowToolTip(orayGroup.DisplayName + "\n\n发送消息被拒绝。\r\n可能被群管理员开启了禁言模式。\r\n\r\n请详细询问本群管理员！");
                return false;
            }
            EvteMex.GroupBan groupBan = ((IClientOutter)App.ResourceCenter.ClientOutter).GetGroupBans4Group(id).Find((EvteMex.GroupBan x) => x.MemberID == myID);
            if (groupBan != null)
            {
                CommonHelper.ShowToolTip("给\r\n" + orayGroup.DisplayName + "\n\n发送消息被拒绝。\r\n可能群安全系统检测到不安全因素。\r\n\r\n请详细询问本群管理员！");
                return false;
            }
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SendBtn_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // When WhetherOnline returns false, nothing is sent and the window stays open.
                if (!App.WhetherOnline())
                {
                    return;
                }
                ZaltaVex currentUser = App.ResourceCenter.ClientGlobalCache.CurrentUser;
                DateTime now = DateTime.Now;
                List<string> list = new List<string>();
                // Takes the IDs from SelRecentList in selection order.
                foreach (Models.RecentContactModel current in SelRecentList)
                {
                    list.Add(current.ID);
                }
                if (isSendPersonCard)
                {
                    // Card mode sends one message per target, and any target refused by the group
                    // check is skipped with its tooltip.
                    foreach (string item in list)
                    {
                        if (!ContinureSendMsg2Group(item))
                        {
                            continue;
                        }
                        TalkBase.ChatMessageRecord chatMessageRecord = (TalkBase.ChatMessageRecord)((IClientOutter)App.ResourceCenter.ClientOutter).SendPersonCardMessage(item, cardID);
                    }
                }
                else
                {
                    // Forward mode removes refused targets from the list in place. i is stepped
                    // back after each removal so the element that moves into slot i is still
                    // checked. For example, with [a,b,c] and b refused, i goes 1, back to 0, then
                    // 1 again and checks c.
                    for (int i = 0; i < list.Count; i++)
                    {
                        if (!ContinureSendMsg2Group(list[i]))
                        {
                            list.Remove(list[i]);
                            i--;
                        }
                    }
                    ((IClientOutter)App.ResourceCenter.ClientOutter).TransferMultMessage(list, msgID);
                }
                // The window closes only after a send that did not throw. On an exception, the
                // message is shown as a tooltip, the error is logged, and the window stays open.
                Close();
            }
            catch (Exception ex)
            {
                CommonHelper.ShowToolTip(ex.Message);
                GlobalResourceManager.Logger.Log(ex, "cyberen", ErrorLevel.Standard);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SearchTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            string text = SearchTextBox.Text.Trim();
            // Cleared search: restores the recent or new-chat area, whichever is active, re-marks
            // it from SelID, and empties both search lists.
            if (string.IsNullOrEmpty(text))
            {
                SetNewChatGridVisib(true);
                if (!isClickNewChat)
                {
                    myRecentGrid.Visibility = Visibility.Visible;
                    // Every recent entry is cleared first and then only the IDs still selected are
                    // marked again, because selections may have changed while the search grid was
                    // shown.
                    foreach (Models.RecentContactModel entry in RecentList)
                    {
                        entry.StateImgaeSource = entry.IsNotSeleteImage;
                    }
                    foreach (string id in SelID)
                    {
                        if (RecentDataContext == null)
                        {
                            continue;
                        }
                        Models.RecentContactModel recentItem = RecentList.Find(x => x.ID == id);
                        if (recentItem != null)
                        {
                            recentItem.StateImgaeSource = recentItem.IsSeleteImage;
                        }
                    }
                }
                else
                {
                    newChatGrid.Visibility = Visibility.Visible;
                    foreach (string id in SelID)
                    {
                        if (NewChatContext == null)
                        {
                            continue;
                        }
                        Models.RecentContactModel recentItem = IsExistModel(id);
                        if (recentItem != null)
                        {
                            recentItem.StateImgaeSource = recentItem.IsSeleteImage;
                        }
                    }
                }
                SearchUserList = new ObservableObject<Models.RecentContactModel>();
                SearchGroupList = new ObservableObject<Models.RecentContactModel>();
                searchGrid.Visibility = Visibility.Collapsed;
                return;
            }
            // Text present: hides the new-chat entry and the active list area, shows the search
            // grid, and rebuilds both search lists from scratch on each keystroke.
            SetNewChatGridVisib(false);
            SearchUserList = new ObservableObject<Models.RecentContactModel>();
            SearchGroupList = new ObservableObject<Models.RecentContactModel>();
            if (isClickNewChat)
            {
                newChatGrid.Visibility = Visibility.Collapsed;
            }
            else
            {
                myRecentGrid.Visibility = Visibility.Collapsed;
            }
            if (searchGrid.Visibility == Visibility.Collapsed)
            {
                searchGrid.Visibility = Visibility.Visible;
            }
            List<ZaltaVex> matchingUserList = App.ResourceCenter.ClientGlobalCache.SearchUser(text);
            List<IGroup> matchingGroupList = ((IClientOutter)App.ResourceCenter.ClientOutter).SearchGroupList(text);
            foreach (ZaltaVex current2 in matchingUserList)
            {
                // Users for which IsShowStopingUser returns false are left out of the results.
                if (!App.MainWindow.friendListBox.IsShowStopingUser(current2))
                {
                    continue;
                }
                // Results are new model objects, so the selected mark is applied from SelID and
                // not carried over from other lists.
                Models.RecentContactModel conver = new Models.RecentContactModel(current2, true);
                if (SelID.Contains(current2.ID))
                {
                    conver.StateImgaeSource = conver.IsSeleteImage;
                }
                SearchUserList.Add(conver);
            }
            foreach (IGroup group in matchingGroupList)
            {
                // The group search returns IGroup, and each result is cast to OrayGroup to build
                // its model. A result of any other type would throw here.
                OrayGroup orayGroup = (OrayGroup)(object)group;
                Models.RecentContactModel groupModel = new Models.RecentContactModel(orayGroup);
                if (SelID.Contains(orayGroup.ID))
                {
                    groupModel.StateImgaeSource = groupModel.IsSeleteImage;
                }
                SearchGroupList.Add(groupModel);
            }
            // Assigned directly as ItemsSource as well, since the setters above replace the list
            // inside the view model with a new instance.
            searchUserTreeView.ItemsSource = SearchUserList;
            searchGroupTreeView.ItemsSource = SearchGroupList;
        }

        /// <summary>
        /// Toggles the new-chat entry only before it has been clicked. After that it stays
        /// collapsed, as createGrid_MouseDown left it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetNewChatGridVisib(bool show)
        {
            if (!isClickNewChat)
            {
                createGrid.Visibility = ExtenseMethod.GetVisibility(show);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AllUserTB_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Switches to the new-chat area by building NewChatContext from the main friend list's
        /// catalogs, one RecentListModel per catalog. The catalog named "HiddenCatalog" is skipped.
        /// Each friend becomes a new contact model, marked when its ID is already in SelID.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void createGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            isClickNewChat = true;
            createGrid.Visibility = Visibility.Collapsed;
            searchGrid.Visibility = Visibility.Collapsed;
            // Fixed height applied to the search grid for use after the switch.
            searchGrid.Height = 418.0;
            NewChatContext = new RecentListViewModel();
            NewChatContext.RecentListModels = new ObservableObject<RecentListModel>();
            FriendListViewModel friendListViewModel = (FriendListViewModel)App.MainWindow.friendListBox.DataContext;
            foreach (FriendListModel friendListModel in friendListViewModel.FriendListModels)
            {
                if (friendListModel.CatalogName == "HiddenCatalog")
                {
                    continue;
                }
                RecentListModel recentListModel = new RecentListModel();
                recentListModel.CatalogName = friendListModel.CatalogName;
                recentListModel.RecentList = new ObservableObject<Models.RecentContactModel>();
                foreach (ZaltaVex user in friendListModel.UserList)
                {
                    Models.RecentContactModel recentContact = new Models.RecentContactModel(user, true);
                    if (SelID.Contains(user.ID))
                    {
                        recentContact.StateImgaeSource = recentContact.IsSeleteImage;
                    }
                    recentListModel.RecentList.Add(recentContact);
                }
                NewChatContext.RecentListModels.Add(recentListModel);
            }
            newChatTreeView.DataContext = NewChatContext;
            myRecentGrid.Visibility = Visibility.Collapsed;
            newChatGrid.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Searches the new-chat catalogs in order and returns the first contact with the ID, or
        /// null when there is none. NewChatContext must be set, so callers check for null first.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Models.RecentContactModel IsExistModel(string id)
        {
            Models.RecentContactModel recentContact = null;
            foreach (RecentListModel recentListModel in NewChatContext.RecentListModels)
            {
                recentContact = recentListModel.RecentList.Find(x => x.ID == id);
                if (recentContact != null)
                {
                    break;
                }
            }
            return recentContact;
        }
    }
}
