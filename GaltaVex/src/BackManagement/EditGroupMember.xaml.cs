/*
 * Lets the user add members to a group or remove members from it, chosen by the constructor flag.
 * LoadData fills the left list with candidates. In add mode these are friend-list users not
 * already in the cached group. In delete mode they are the cached group's members, with the
 * creator first and its selection marker hidden. Clicking a candidate toggles it into the right
 * (selected) list, and BindSource rebinds both tree views, showing search results in place of the
 * left list while the search box has text. Sending edits the member list by the selected IDs and
 * passes the whole list to ChangeGroupMembers, then closes the window.
 */
using EvteMex;
using GaltaVex.Models;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GaltaVex.BackManagement
{
    /// <summary>
    /// Interaction logic for EditGroupMember.xaml
    /// </summary>
    public partial class EditGroupMember : Window
    {
        private OrayGroup orayGroup = null;
        private bool addMember = true;
        /// <summary>
        /// Add-mode title text; Initialize replaces it in delete mode before writing it to the
        /// title element.
        /// </summary>
        private string msgTip = "搜索添加成员";
        /// <summary>
        /// Assigned in LoadData from the group's MemberList; SendBtn_MouseDown edits it in place
        /// and sends the whole list.
        /// </summary>
        private List<string> curMemberList;
        private ObservableObject<RecentContactModel> rightList;
        private ObservableObject<RecentContactModel> LeftList;
        private ObservableObject<RecentContactModel> searchUserList = new ObservableObject<RecentContactModel>();
        /// <summary>
        /// Rebuilt from rightList on every read. Because selections are inserted at index 0, the
        /// IDs come out newest-selection first.
        /// </summary>
        private List<string> SelID
        {
            get
            {
                List<string> ls = new List<string>();
                foreach (var item in rightList)
                {
                    ls.Add(item.ID);
                }
                return ls;
            }
        }
        /// <summary>
        /// Only LoadData goes through this setter; the click handlers change the field directly and
        /// set the button visibility themselves.
        /// </summary>
        internal ObservableObject<RecentContactModel> RightList
        {
            get
            {
                return rightList;
            }
            set
            {
                rightList = value;
                this.surfaceSendBtn.Visibility = ExtenseMethod.GetVisibility(rightList.Count == 0);
            }
        }

        public EditGroupMember(OrayGroup _orayGroup, bool isAdd)
        {
            addMember = isAdd;
            InitializeComponent();
            Initialize(_orayGroup, isAdd);
        }

        private void Initialize(OrayGroup _orayGroup, bool isAdd)
        {
            // Wait cursor covers the synchronous load in LoadData and is reset once it returns.
            Cursor = Cursors.Wait;
            orayGroup = _orayGroup;

            bool isDelete = !isAdd;
            if (isDelete)
            {
                msgTip = "删除组成员";
            }
            this.title.Text = msgTip;

            LoadData();
            Cursor = Cursors.Arrow;
        }

        private void BindSource()
        {
            if ((this.search.Text.Length > 0))
            {
                this.myRecentTreeView.ItemsSource = searchUserList;
            }
            else
            {
                this.myRecentTreeView.ItemsSource = LeftList;
            }
            this.SelTreeView.ItemsSource = rightList;
            ExtenseMethod.ExpandFirstNode(myRecentTreeView);
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void TreeViewItem_MouseDown(object sender, MouseButtonEventArgs e)
        {
            RecentContactModel model = (e.Source as FrameworkElement).DataContext as RecentContactModel;
            // The creator can never be toggled; in delete mode its selection marker is also
            // collapsed, so it cannot be removed.
            var isCreator = model.ID == orayGroup.CreatorID;
            if (isCreator)
            {
                return;
            }
            var isSelete = model.IsSelete;
            if (isSelete)
            {
                model.StateImgaeSource = model.IsNotSeleteImage;
                // Removal matches by ID rather than by reference, so the right-list entry is
                // dropped even if it is a different object with the same ID.
                RecentContactModel model1 = rightList.Find(x => x.ID == model.ID);
                if (model1 != null)
                {
                    rightList.Remove(model1);
                }
            }
            else
            {
                model.StateImgaeSource = model.IsSeleteImage;
                // New selections go to the front, so the most recent pick appears at the top of
                // the selected list.
                rightList.Insert(0, model);
            }

            // Counter shows the selected count, e.g. three picks give 选中：3人; surfaceSendBtn is
            // visible only while nothing is selected.
            if (SelID.Count == 0)
            {
                this.selectCount.Text = "选中：0人";
                this.surfaceSendBtn.Visibility = Visibility.Visible;
            }
            else
            {
                this.selectCount.Text = "选中：" + SelID.Count + "人";
                this.surfaceSendBtn.Visibility = Visibility.Collapsed;
            }
            BindSource();
        }

        private void Button_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Button button = (Button)sender;
            // The remove button's Tag carries the member ID of the right-list row it belongs to.
            string id = button.Tag.ToString();
            RecentContactModel model1 = rightList.Find(x => x.ID == id);
            if (model1 != null)
            {
                rightList.Remove(model1);
            }
            // Search results are built from LeftList entries, so clearing the image on the
            // LeftList model also updates a row shown in the search view.
            RecentContactModel model = LeftList.Find(x => x.ID == id);
            if (model != null)
            {
                model.StateImgaeSource = model.IsNotSeleteImage;
            }

            if (SelID.Count == 0)
            {
                this.selectCount.Text = "选中：0人";
                this.surfaceSendBtn.Visibility = Visibility.Visible;
            }
            else
            {
                this.selectCount.Text = "选中：" + SelID.Count + "人";
                this.surfaceSendBtn.Visibility = Visibility.Collapsed;
            }

            // While a search is active only the left tree is rebound to the search results; the
            // method returns without calling BindSource.
            if (this.search.Text.Trim().Length > 0)
            {
                this.myRecentTreeView.ItemsSource = searchUserList;
                return;
            }
            BindSource();
        }

        private void CancelBtn_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void SendBtn_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Returning here still runs the finally block, so when offline the window closes
                // without saving.
                if (!App.WhetherOnline()) return;
                this.Cursor = Cursors.Wait;
                if (!addMember) // 组成员删除
                {
                    // Each selected ID removes its first occurrence from the member list.
                    foreach (string item in SelID)
                    {
                        curMemberList.Remove(item);
                    }
                    App.ResourceCenter.ClientOutter.ChangeGroupMembers(orayGroup.ID,
                       curMemberList);
                }
                else
                {
                    // Appends the selected IDs to the existing members, and the full combined list
                    // is sent rather than only the additions.
                    curMemberList.AddRange(SelID);
                    App.ResourceCenter.ClientOutter.ChangeGroupMembers(orayGroup.ID,
                        curMemberList);
                }
                // 修改成功
                EvteMex.CommonHelper.ShowToolTip("保存成功");
            }
            catch (Exception ex)
            {
                // Failures are logged and their message shown; the finally block then closes the
                // window either way.
                GlobalResourceManager.Logger.Log(ex, "EditGroupMember", ESBasic.Loggers.ErrorLevel.Standard);
                // 修改失败
                EvteMex.CommonHelper.ShowToolTip(ex.Message);
            }
            finally
            {
                this.Cursor = Cursors.Arrow;
                this.Close();
            }
        }

        private void LoadData()
        {
            this.LeftList = new ObservableObject<RecentContactModel>();
            this.RightList = new ObservableObject<RecentContactModel>();
            this.curMemberList = this.orayGroup.MemberList;
            bool flag = this.addMember;
            if (flag)
            {
                List<ZaltaVex> ls = App.MainWindow.friendListBox.GetAllUser();
                // Reads the group from the client cache rather than the passed-in object to decide
                // who is already a member.
                List<string> groupMembers = App.ResourceCenter.ClientGlobalCache.GetGroup(this.orayGroup.ID, false).MemberList;

                foreach (string id2 in groupMembers)
                {
                    ZaltaVex user2 = ls.Find((ZaltaVex x) => x.ID == id2);
                    // If a member is not in the friend list, Find returns null and Remove(null)
                    // does nothing, so non-friend members are simply skipped.
                    ls.Remove(user2);
                }
                foreach (ZaltaVex user3 in ls)
                {
                    RecentContactModel model2 = new RecentContactModel(user3, false);
                    model2.IsRecentlist = false;
                    this.LeftList.Add(model2);
                }
            }
            else
            {
                // Replaces orayGroup with the cached copy, so CreatorID and the click-handler
                // guard use current data; curMemberList was taken from the object passed in.
                this.orayGroup = App.ResourceCenter.ClientGlobalCache.GetGroup(this.orayGroup.ID, false);
                List<string> memberList = orayGroup.MemberList;
                foreach (string id in memberList)
                {
                    ZaltaVex user = App.ResourceCenter.ClientGlobalCache.GetUser(id);
                    RecentContactModel model = new RecentContactModel(user, false)
                    {
                        IsRecentlist = false
                    };
                    // The creator is placed first with its marker collapsed; all other members
                    // keep their cache order.
                    bool flag2 = id == orayGroup.CreatorID;
                    if (flag2)
                    {
                        model.IsShowSelState = Visibility.Collapsed;
                        this.LeftList.Insert(0, model);
                    }
                    else this.LeftList.Add(model);
                }
            }
            this.BindSource();
        }

        private void Grid_MouseDown_1(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void SearchUser_TextChanged(object sender, TextChangedEventArgs e)
        {
            // A model matches if its name, ID or comment name contains the trimmed key, using
            // ordinal case-sensitive matching. For example, key "ab" matches ID "xab1" but not
            // "AB1".
            string skey = search.Text.Trim();
            if (this.search.Text.Trim().Length > 0)
            {
                // The result list is rebuilt on every change, so results never carry over from an
                // earlier key.
                this.searchUserList = new ObservableObject<RecentContactModel>();
                foreach (RecentContactModel model in LeftList)
                {
                    string tmpStr = "";
                    // A null comment name becomes an empty string, which cannot contain a
                    // non-empty key, so only the name and ID are tested.
                    if (model.CommentName is null == false)
                        tmpStr = (string)model.CommentName;
                    if (model.Name.Contains(skey) || model.ID.Contains(skey) || tmpStr.Contains(skey))
                        searchUserList.Add(model);
                }
                this.myRecentTreeView.ItemsSource = searchUserList;
                return;
            }
            else if (this.search.Text.Length == 0)
            {
                this.myRecentTreeView.ItemsSource = LeftList;
            }
        }

        private void ClearTextBox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            this.search.Clear();
            // Called directly with null arguments; the handler reads only the search box, so the
            // arguments are unused.
            SearchUser_TextChanged(null, null);
        }
    }
}
