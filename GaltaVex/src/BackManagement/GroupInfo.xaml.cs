/*
 * Shows a window with one group's details and members, and opens profile windows for members. The
 * constructor reads the group from the client cache, fills the text fields and builds the member
 * list. InitializeListBox turns each member ID into a wrapped user model on the view model, which
 * is bound as DataContext. After the add or remove dialog closes, the list is rebuilt with a fresh
 * read of the group. Open UserInfoWindows are tracked in objectManager, keyed by the clicked
 * image's tooltip. Each one is removed from tracking when it closes, and all of them are closed
 * when this window closes.
 */
using ESBasic.ObjectManagement.Managers;
using EvteMex;
using GaltaVex.Models;
using GaltaVex.ViewModels;
using GaltaVex.Views;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TalkBase;

namespace GaltaVex.BackManagement
{
    /// <summary>
    /// GroupInfo.xaml 的交互逻辑
    /// </summary>
    public partial class GroupInfo : Window
    {
        /// <summary>
        /// Bound as DataContext; its BackUserModels collection is replaced on every list load.
        /// </summary>
        BackMemberViewModel viewModel;

        private OrayGroup group;
        /// <summary>
        /// Holds at most one UserInfoWindow per key, so clicking the same member again brings that
        /// window forward instead of opening a second one.
        /// </summary>
        private ObjectManager<string, UserInfoWindow> objectManager;

        private bool isOrgEnable;

        public GroupInfo()
        {
            viewModel = new BackMemberViewModel();
            InitializeComponent();
        }
        public GroupInfo(string groupID)
        {
            viewModel = new BackMemberViewModel();
            // 加载界面
            InitializeComponent();

            // The add-member control is visible only when the organization option is enabled.
            this.isOrgEnable = CommonOptions.InitialOptions.OrgEnabled;
            this.addMember.Visibility = isOrgEnable.GetVisibility();
            // The wait cursor covers the cache reads below and is restored to the arrow at the end
            // of the constructor.
            this.Cursor = Cursors.Wait;
            group = App.ResourceCenter.ClientGlobalCache.GetGroup(groupID,true);

            this.ID.Text = group.ID; 
            this.Name.Text = group.DisplayName;

            // Only GroupType.Normal gets the normal label; every other type is labelled as an
            // organization.
            bool a = this.group.GroupType == TalkBase.GroupType.Normal;
            if (a)
            {
                this.Type.Text = "普通";
            }
            else {
                this.Type.Text = "组织";
            }
            this.Announce.Text = group.Announce;
            this.Creater.Text = App.ResourceCenter.ClientGlobalCache.GetUser(group.CreatorID).DisplayName;

            // Passing false reuses the group fetched above and leaves listBox.ItemsSource
            // unchanged.
            InitializeListBox(false);
            // Created here, so it exists before the window is shown and any image can be clicked.
            objectManager = new ObjectManager<string, UserInfoWindow>();

            this.Cursor = Cursors.Arrow;
        }


        private void InitializeListBox(bool isRefresh)
        {
            this.viewModel.BackUserModels = new ObservableObject<ZaltaVexPlus>();

            bool a = isRefresh;

            List<string> groupMembers;
            if (a)
            {
                // On refresh, the group is fetched again and this.group is replaced, so membership
                // changes made in the edit dialog appear.
                this.group = App.ResourceCenter.ClientGlobalCache.GetGroup(this.group.ID, true);
                groupMembers = ((GroupBase)this.group).MemberList;
            }
            else
            {
                groupMembers = ((GroupBase)this.group).MemberList;
            }

            //将群成员加入到ObservableCollection<GroupMember>集合对象当中
            ObservableObject<ZaltaVexPlus> viewModelUserCollection = new ObservableObject<ZaltaVexPlus>();
            // One entry per member ID, in MemberList order; a duplicate ID produces a duplicate
            // row.
            foreach (string groupMemberID in groupMembers)
            {
                ZaltaVex model = App.ResourceCenter.ClientGlobalCache.GetUser(groupMemberID);
                viewModelUserCollection.Add(new ZaltaVexPlus(model));
            }

            //设置记录的对象
            this.viewModel.BackUserModels = viewModelUserCollection;

            this.DataContext = this.viewModel;

            // On refresh, the list box is pointed directly at the newly built collection.
            if (isRefresh)
            {
                this.listBox.ItemsSource = this.viewModel.BackUserModels;
            }

            // The count comes from group.MemberCount, not from the number of rows built.
            this.memberList.Text = "成员(" + group.MemberCount + ")";
        }

        private void Button_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void Grid_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        /// <summary>
        /// 编辑群组成员
        /// </summary>
        private void Button_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Button TheName = (Button)sender;
            string valueText = TheName.Tag.ToString();
            // For a private group, a tooltip is shown and the method returns before any dialog
            // opens.
            bool isPrivate = this.group.IsPrivate2;
            if (isPrivate)
            {
                CommonHelper.ShowToolTip("该群只有管理人员可以添加或移除其他人员");
                return;
            }

            // A Tag of "Remove" opens the dialog in remove mode; any other Tag means add.
            bool isAdd = valueText != "Remove";
            EditGroupMember selectMemberInfo = new EditGroupMember(this.group, isAdd);

            // ShowDialog blocks until the dialog closes, so the refresh on the next line sees the
            // edits.
            selectMemberInfo.ShowDialog();
            InitializeListBox(true); // 刷新
        }

       
        private void Image_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Image TheName = (Image)sender;
            string valueText = TheName.ToolTip.ToString();

            // The image tooltip text serves as the user ID and as the tracking key.
            bool a = objectManager.Contains(valueText);
           
            if (a)
            {
                UserInfoWindow openedWindow = objectManager.Get(valueText);
                // The window is shown through the dispatcher at Render priority, after the current
                // mouse event has finished.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new Action(delegate()
                {
                    ExtenseMethod.Show_Topmost(openedWindow);
                }));
            }
            else
            {
                UserInfoWindow userInfoWindow = new UserInfoWindow(valueText);

                // Removing the entry when this window closes lets a later click create a new
                // window.
                userInfoWindow.Closing += new System.ComponentModel.CancelEventHandler(this.UserInfoWindow_Closing);
                objectManager.Add(valueText, userInfoWindow);
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new Action(delegate()
                {
                    ExtenseMethod.Show_Topmost(userInfoWindow);
                }));
            }
        }

        /// <summary>
        /// UserInfoWindow窗口关闭时
        /// </summary>
        private void UserInfoWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            UserInfoWindow userInfoWindow = (UserInfoWindow)sender;
            this.objectManager.RemoveByValue(userInfoWindow);
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);

            // When no member windows are tracked, there is nothing to close.
            bool canCloseWindows = this.objectManager.Count > 0;

            if (!canCloseWindows)
            {
                return;
            }

            List<UserInfoWindow> windowList = this.objectManager.GetAll();

            int i = 0;
            bool canLoop = i < windowList.Count;
            while (canLoop)
            {
                // Each Close raises UserInfoWindow_Closing, which removes that window from
                // objectManager.
                windowList[i].Close();
                i++;
                canLoop = i < windowList.Count;
            }
        }
    }
}
