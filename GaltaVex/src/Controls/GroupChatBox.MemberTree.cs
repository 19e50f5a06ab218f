/*
 * Runs the group chat's member panel, where a click shows or hides a side column holding a tree of
 * members and loads it on first opening. Members are kept in one catalog record inside
 * memberManager, keyed by a header built from listBoxToken and a friend count, so a change to
 * membership removes the record and re-adds it under a new key. AddUser puts the creator at the
 * top, administrators just below the first entry and other members after them. All list edits run
 * under locker. Initialize must run first, since AddUser needs the catalog registered and
 * currentGroup set.
 */
using System;
using System.Windows.Controls;
using EvteMex.Core;
using EvteMex;
using GaltaVex.Controller;
using GaltaVex.Models;
using GaltaVex.ViewModels;
using GaltaVex.Views;
using System.Windows;
using ESBasic.ObjectManagement.Managers;
using System.Collections.Generic;
using System.Linq;
using TalkBase.Client.Application;
using System.Windows.Input;

namespace GaltaVex.Controls
{
    /// <summary>
    /// Interaction logic for GroupChatBox.xaml
    /// </summary>
    public partial class GroupChatBox : UserControl, IGroupChatForm<ZaltaVex>, IOwnerChatForm
    {
        /// <summary>
        /// Opens the group file-share window modally for this group unless the chat panel's sending
        /// condition fails; groupFileShare holds the window while it is open.
        /// </summary>
        internal void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (!ChatPanel2_SendingCondition())
                return;


            groupFileShare = new GroupFileShare(UnitID);
            // Clears the field once the window closes, so no closed window stays referenced.
            groupFileShare.Closing += GroupFileShare_Closing;


            groupFileShare.ShowDialog();

        }

        private void GroupFileShare_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            groupFileShare = null;
        }

        /// <summary>
        /// Toggles the member list. A column span of 1 means the list is showing, so the chat grid
        /// widens over both columns and the list collapses; otherwise the list is opened. Focus
        /// returns to the chat box either way.
        /// </summary>
        private void TextBlock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            int columnSpan = (int)chatBoxGrid.GetValue(Grid.ColumnSpanProperty);

            if (columnSpan == 1)
            {
                chatBoxGrid.SetValue(Grid.ColumnSpanProperty, 2);
                memberListBorder.Visibility = Visibility.Collapsed;
                chatPanel2.chatBox.Focus();
                return;
            }

            // Members are loaded only on the first opening; later openings reuse the existing
            // tree.
            if (!groupMembersLoaded)
            {
                this.Initialize(this.currentGroup, false);
                groupMembersLoaded = true;
            }

            chatBoxGrid.SetValue(Grid.ColumnSpanProperty, 1);
            memberListBorder.Visibility = Visibility.Visible;
            chatPanel2.chatBox.Focus();
        }

        public void CaptureScreen(bool b)
        {
            chatPanel2.CaptureScreen(b);
        }

        private void TreeView_DoubleTapped(object sender, RoutedEventArgs e)
        {

            FrameworkElement ele = e.OriginalSource as FrameworkElement;

            // OriginalSource can be any nested element. Only member rows carry an ZaltaVexPlus
            // DataContext.
            if (ele != null && ele.DataContext is ZaltaVexPlus)
            {
                var user = (ZaltaVexPlus)ele.DataContext;
                // Opens a private chat with the double-clicked member.
                this.chatPanel2.PrivateChat(user.ID);
            }

        }

        /// <summary>
        /// Rebuilds the member catalog for the group by adding the current user first, then every
        /// other member the client cache can resolve, and then rebinding the tree. IDs the cache
        /// returns null for are skipped.
        /// </summary>
        public void Initialize(OrayGroup orayGroup, bool isUpdate = false)
        {
            currentGroup = orayGroup;
            nickNameDicationary = orayGroup.NickNameDicationary;

            // currentGroup must be assigned before this line, since MemberCount reads its member
            // list.
            catalogName = $"{listBoxToken}({MemberCount})";

            AddCatalogName(catalogName);

            AddUser(GetUserPlus4Member(App.ResourceCenter.ClientGlobalCache.CurrentUser), isUpdate);

            foreach (var item in currentGroup.MemberList)
            {
                if (item == App.ResourceCenter.ClientGlobalCache.CurrentUser.ID)
                    continue;

                ZaltaVex zaltaVex = App.ResourceCenter.ClientGlobalCache.GetUser(item);

                if (zaltaVex == null)
                    continue;

                AddUser(GetUserPlus4Member(zaltaVex), isUpdate);
            }

            BindSource();
        }

        /// <summary>
        /// Wraps all catalog records in a new view model, expands the first record so its members
        /// show at once, and hands the collection to the tree.
        /// </summary>
        private void BindSource()
        {
            var viewModel = new FriendListViewModel()
            {
                FriendListModels = new ObservableObject<FriendListModel>(memberManager.GetAll())
            };

            if (viewModel.FriendListModels.Any())
            {
                viewModel.FriendListModels[0].IsExpanded = true;
            }
            this.treeView.ItemsSource = viewModel.FriendListModels;
            this.treeView.UpdateLayout();
        }

        private void AddCatalogName(string catalogName)
        {
            // Adding the same header again keeps the existing record and its user list.
            if (memberManager.Contains(catalogName))
            {
                return;
            }

            memberManager.Add(catalogName, new FriendListModel() { CatalogName = catalogName, UserList = new ObservableObject<ZaltaVexPlus>() });
        }

        /// <summary>
        /// Counts only group members that are the current user's friends. With 5 members of whom 3
        /// are friends, the header reads token(3).
        /// </summary>
        private int MemberCount
        {
            get
            {
                int count = 0;

                foreach (var item in currentGroup.MemberList)
                {
                    var zaltaVex = App.ResourceCenter.ClientGlobalCache.GetUser(item);

                    if (App.ResourceCenter.ClientGlobalCache.CurrentUser.IsFriend(item))
                    {
                        count++;
                    }
                }

                return count;
            }
        }

        public void AddUser(ZaltaVexPlus user, bool isUpdate = false)
        {
            lock (locker)
            {
                if (user == null)
                    return;

                // Nothing is added until Initialize has registered the catalog under the current
                // header.
                if (!memberManager.Contains(catalogName))
                    return;

                if (nickName != null && nickNameDicationary != null && nickNameDicationary.ContainsKey(user.ID))
                {
                    var nick = nickNameDicationary[user.ID];

                    // An empty DisplayName falls back to the ID, so ID u1 with nick n1 shows as
                    // u1(n1).
                    user.CommentName = $"{(string.IsNullOrWhiteSpace(user.DisplayName) ? user.ID : user.DisplayName)}({nick})";
                }

                var users = memberManager.Get(catalogName).UserList;

                ZaltaVexPlus orderUser = users.Find(item => item.ID == user.ID);

                // A new entry goes to index 0 if it is the creator, to index 1 if it is an
                // administrator and the list is not empty, or else before the first ordinary
                // member. With [creator, admin, r1], adding r2 inserts at index 2, giving
                // [creator, admin, r2, r1].
                if (orderUser == null)
                {
                    int index = 0;

                    if (currentGroup.GetAdministratorIDList().Contains(user.ID))
                    {
                        if (users.Count > 0)
                        {
                            index = 1;
                        }
                    }
                    else if (user.ID != currentGroup.CreatorID)
                    {
                        List<string> administrators = currentGroup.GetAdministratorIDList();

                        index = users.Count;

                        for (int i = 0; i < users.Count; i++)
                        {
                            if (users[i].ID != currentGroup.CreatorID && !administrators.Contains(users[i].ID))
                            {
                                index = i;
                                break;
                            }
                        }
                    }

                    users.Insert(index, user);
                }
                else if (isUpdate)
                {
                    int index = users.IndexOf(orderUser);
                    users.Remove(orderUser);
                    users.Insert(index, user);
                }

                // Keeps the group's member list in step, so the recount below includes this user.
                if (!currentGroup.MemberList.Contains(user.ID))
                {
                    currentGroup.MemberList.Add(user.ID);
                }

                FriendListModel record = memberManager.Get(catalogName);

                // The header is the manager key, so the record is removed and re-added under the
                // recounted name.
                if (isUpdate && record != null)
                {
                    memberManager.Remove(catalogName);

                    catalogName = $"{listBoxToken}({MemberCount})";

                    record.CatalogName = catalogName;

                    memberManager.Add(catalogName, record);
                }
            }
        }

        public void DeleteUser(string userID)
        {

            lock (locker)
            {
                // Members live in the first catalog record, so at least one record must be
                // registered.
                var record = memberManager.GetAll()[0];

                foreach (ZaltaVexPlus orderUser in record.UserList)
                {
                    if (orderUser.ID != userID)
                    {
                        continue;
                    }

                    record.UserList.Remove(orderUser);

                    memberManager.Remove(catalogName);

                    catalogName = $"{listBoxToken}({MemberCount})";

                    record.CatalogName = catalogName;

                    memberManager.Add(catalogName, record);

                    // Returning right after the removal stops the loop before it enumerates the
                    // changed list again.
                    return;
                }
            }
        }
    }
}
