/*
 * Shows groups in a paged, checkable data grid and handles adding, editing, viewing, searching and
 * deleting them. Groups live in book, a list of pages that InitializeGroup builds ten rows at a
 * time, newest first. GroupRender binds the current page to the grid after GroupRender_UISafe
 * moves the call onto the UI thread. While a search is active, the unfiltered pages wait in
 * Searchbook and book holds the filtered ones; clearing the search swaps them back. Row checkboxes
 * collect group ids in selUserID for the bulk delete, and paging empties that list and resets the
 * select-all header checkbox, whose Uid carries its state.
 */
using EvteMex;
using GaltaVex.Views;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GaltaVex.BackManagement
{
    /// <summary>
    /// GroupBackManage.xaml 的交互逻辑
    /// </summary>
    public partial class GroupBackManage : UserControl
    {
        /// <summary>
        /// Index of the last page (book.Count - 1), not the number of pages; it is 0 when only one
        /// page exists.
        /// </summary>
        int totalPages;
        /// <summary>
        /// Zero-based index into book of the page on screen.
        /// </summary>
        int currPage;
        /// <summary>
        /// True while the search box holds text; the first non-empty change sets it and saves the
        /// full pages into Searchbook.
        /// </summary>
        bool isShowSearch;
        /// <summary>
        /// Pages of Group rows; each Group's id is its position within its own page.
        /// </summary>
        List<List<Group>> book;
        /// <summary>
        /// Holds the unfiltered pages while a search is active; it is emptied when the search ends
        /// or a group is deleted.
        /// </summary>
        List<List<Group>> Searchbook;
        /// <summary>
        /// Select-all checkbox in the grid header, captured once by orgCheckBox_Initialized; its
        /// Uid string holds a numeric state that CheckBox_Checked parses.
        /// </summary>
        CheckBox orgCheckBox;
        bool isOrgEnable;
        /// <summary>
        /// Ids of groups whose row checkbox is checked, with no duplicates; the bulk delete reads
        /// it.
        /// </summary>
        List<string> selUserID;


        public GroupBackManage()
        {
            InitializeComponent();
            // The add-group control's visibility follows the organisation option, converted
            // through GetVisibility.
            isOrgEnable = CommonOptions.InitialOptions.OrgEnabled;
            this.AddGroups.Visibility = isOrgEnable.GetVisibility();
            book = new List<List<Group>>();
            Searchbook = new List<List<Group>>();
            selUserID = new List<string>();
            // book must be built before the first render, which indexes book[currPage].
            InitializeGroup();
            GroupRender_UISafe(0);
        }

        #region 编辑群信息
        /// <summary>
        /// 管理界面群信息修改通知
        /// </summary>
        /// <param name="listID"></param>
        internal void GroupInfoChange(List<string> listID)
        {
            // For each changed id, refreshes the matching row in both the live pages and the saved
            // search pages; each break stops only the page loop of that collection.
            foreach (string id in listID)
            {
                foreach (List<Group> groups in book)
                {
                    Group modifyGroup = groups.Find(x => x.ID == id);
                    if (modifyGroup != null)
                    {
                        OrayGroup cydebexGroup = App.ResourceCenter.ClientGlobalCache.GetGroup(id , true);
                        // The fresh Group keeps the old row's position id, and ModifyGroup copies
                        // only display fields onto the old instance, so the object bound to the
                        // grid is updated in place rather than replaced.
                        Group gp = new Group(cydebexGroup, modifyGroup.id);
                        ModifyGroup(modifyGroup, gp);
                        break;
                    }
                }

                foreach (List<Group> groups in Searchbook)
                {
                    Group modifyGroup = groups.Find(x => x.ID == id);
                    if (modifyGroup != null)
                    {
                        OrayGroup cydebexGroup = App.ResourceCenter.ClientGlobalCache.GetGroup(id , true);
                        Group gp = new Group(cydebexGroup, modifyGroup.id);
                        ModifyGroup(modifyGroup, gp);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// 修改群信息
        /// </summary>
        /// <param name="oldGroup"></param>
        /// <param name="Group"></param>
        void ModifyGroup(Group oldGroup, Group Group)
        {
            // Only these four properties are copied; the position id stays as it was on oldGroup.
            oldGroup.ID = Group.ID;
            oldGroup.GroupName = Group.GroupName;
            oldGroup.CreatePenson = Group.CreatePenson;
            oldGroup.GroupNotice = Group.GroupNotice;
        }
        #endregion

        #region  增加群

        /// <summary>
        /// 增加群
        /// </summary>
        /// <param name="id"></param>
        internal void AddGroup(string id)
        {
            // The new group is appended to the last page; after InitializeGroup, book always has
            // at least one page.
            int i = 0;
            bool IsNext = book.Count > 0;
            if (IsNext)
            {
                i = book.Count - 1;
            }

            // A new page starts only once the last page holds more than ten rows, and the new
            // row's id is its index on its page. For example, a last page with 4 rows gives id 4,
            // while one with 11 rows starts a new page and gives id 0.
            int count = book[i].Count;
            if (count > 10)
            {
                count = 0;
                book.Add(new List<Group>());
                i++;
            }

            OrayGroup cydebexGroups = App.ResourceCenter.ClientGlobalCache.GetGroup(id , false);
            Group gp = new Group(cydebexGroups, count);
            book[i].Add(gp);
            // Re-renders the page the user is on, which need not be the page the group was added
            // to.
            GroupRender_UISafe(currPage);
        }
        #endregion

        #region 删除群

        /// <summary>
        /// Removes the deleted ids from both page sets, clears the search text, drops the saved
        /// search pages and rebuilds book from every group in the friend list. It then shows page 0
        /// with the select-all state reset.
        /// </summary>
        private void AgainLoadDataDeleteGroup(List<string> listID)
        {
            foreach (string id in listID)
            {
                foreach (List<Group> groups in book)
                {
                    Group deleteGroup = groups.Find(x => x.ID == id);
                    if (deleteGroup != null)
                    {
                        groups.Remove(deleteGroup);
                        break;
                    }
                }

                foreach (List<Group> groups in Searchbook)
                {
                    Group deleteGroup = groups.Find(x => x.ID == id);
                    if (deleteGroup != null)
                    {
                        groups.Remove(deleteGroup);
                        break;
                    }
                }
            }

            GlobalResourceManager.UiSafeInvoker.ActionOnUI(() =>
            {
                searchUser.Clear();
            });
            // InitializeGroup replaces book with a new list built from GetAllGroup, so the rows
            // shown afterwards come from that list.
            Searchbook = new List<List<Group>>();
            InitializeGroup();
            GroupRender_UISafe(0, false, true);
        }

        #endregion

        /// <summary>
        /// 加载数据
        /// </summary>
        internal void InitializeGroup(List<OrayGroup> groups = null)
        {

            // book is replaced rather than cleared, so a Searchbook that refers to the old list
            // keeps it intact.
            book = new List<List<Group>>();
            List<OrayGroup> cydebexGroups = new List<OrayGroup>();
            // With no argument, every group from the friend list box is loaded; the search passes
            // its filtered list instead.
            if (groups == null)
            {
                cydebexGroups = App.MainWindow.friendListBox.GetAllGroup();

            }
            else
            {
                cydebexGroups = groups;
            }

            // CreateTime is turned into text and parsed back into a DateTime for ordering;
            // ascending order followed by Reverse puts the newest first.
            cydebexGroups = cydebexGroups.OrderBy(r => DateTime.Parse(r.CreateTime.ToString())).ToList();
            cydebexGroups.Reverse();
            int count = 0;
            List<Group> groupList = new List<Group>();
            for (int i = 0; i < cydebexGroups.Count; i++)
            {
                // At i = 10, 20, and so on, the filled page is stored, a new one is started and
                // count restarts at 0. For 23 groups this gives pages of 10, 10 and 3 rows, with
                // ids 0–9, 0–9 and 0–2.
                if (i % 10 == 0 && i != 0)
                {

                    book.Add(groupList);
                    count = 0;
                    groupList = new List<Group>();
                }

                groupList.Add(new Group(cydebexGroups[i], count));
                count++;
            }

            // The final page is always added, so empty input still yields one empty page and
            // book.Count is at least 1.
            book.Add(groupList);
        }

        /// <summary>
        /// 异步刷新数据到界面
        /// </summary>
        /// <param name="_currPage">当前页</param>
        /// <param name="ispaging">是否是翻页</param>
        /// <param name="isSetCheck">是否重置全选</param>
        internal void GroupRender_UISafe(int _currPage, bool ispaging = false, bool isSetCheck = false)
        {
            // Passes the three arguments through to GroupRender on the UI thread, so callers such
            // as the bulk-delete worker task can use it.
            GlobalResourceManager.UiSafeInvoker.ActionOnUI<int, bool, bool>(GroupRender, _currPage, ispaging, isSetCheck);
        }

        /// <summary>
        /// 渲染群资料数据
        /// </summary>
        /// <param name="_currPage"></param>
        /// <param name="ispaging"></param>
        /// <param name="isSetCheck"></param>
        void GroupRender(int _currPage, bool ispaging, bool isSetCheck)
        {
            // When paging, the IsSelect flags of the list held in the grid's DataContext are
            // cleared first.
            bool isfirst = ispaging;
            if (isfirst)
            {
                SetCheckBoxState();
            }

            bool isSet = isSetCheck;
            if (isSet)
            {
                // Resets the header to the state read from resource 41858, the same state
                // CheckBox_Checked stores after deselecting a page, and unchecks it.
                orgCheckBox.Uid = ResourceUtil.GetGlobalStrings(41858);
                orgCheckBox.IsChecked = false;
            }

            currPage = _currPage;
            totalPages = 0;

            // totalPages becomes the last page index; for example, 3 pages give 2.
            bool b = book.Count > 0;
            if (b)
                totalPages = book.Count - 1;

            // The page is bound through ItemsSource, and _currPage must be a valid index into
            // book.
            dataGrid.DataContext = null;
            if (book.Count > 0)
            {
                dataGrid.ItemsSource = book[currPage];
            }

            // The page label shows the one-based page number between two resource strings.
            OrgPaging.Text = ResourceUtil.GetGlobalStrings(41866) + (currPage + 1) + ResourceUtil.GetGlobalStrings(41872);
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {

            // The header's Uid drives a toggle. A value of -1 selects every row on the current
            // page and stores the state from resource 41878; -2 clears those rows and stores the
            // state from 41858; any other value changes nothing. Only IsSelect is set here, and
            // selUserID is left untouched.
            int isAll = int.Parse(orgCheckBox.Uid);
            if (isAll == -1)
            {
                foreach (Group user in book[currPage])
                {
                    user.IsSelect = true;
                }

                orgCheckBox.Uid = ResourceUtil.GetGlobalStrings(41878);
            }
            else if (isAll == -2)
            {

                foreach (Group user in book[currPage])
                {
                    user.IsSelect = false;
                }

                orgCheckBox.Uid = ResourceUtil.GetGlobalStrings(41858);
            }
        }



        /// <summary>
        /// 上下翻页按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OrgPaging_Click(object sender, RoutedEventArgs e)
        {
            Button button = (Button)sender;
            string name = (string)button.Name;
            // The clicked button is identified by comparing its Name with four resource strings;
            // judged by what each branch does, they are the first, previous, next and last page
            // buttons.
            if (name == ResourceUtil.GetGlobalStrings(41886))
            {
                // On page 0, the first and previous buttons only show a tooltip and leave the page
                // unchanged.
                if (currPage == 0)
                {
                    CommonHelper.ShowToolTip(ResourceUtil.GetGlobalStrings(41974));
                    return;
                }

                currPage = 0;
            }
            else if (name == ResourceUtil.GetGlobalStrings(41910))
            {

                if (currPage == 0)
                {
                    CommonHelper.ShowToolTip(ResourceUtil.GetGlobalStrings(41974));
                    return;
                }

                currPage--;

            }
            else if (name == ResourceUtil.GetGlobalStrings(41932))
            {


                // Comparing with totalPages, the last index, stops the next and last buttons from
                // moving past the final page.
                if (currPage == totalPages)
                {
                    CommonHelper.ShowToolTip(ResourceUtil.GetGlobalStrings(41990));
                    return;
                }

                currPage++;

            }
            else if (name == ResourceUtil.GetGlobalStrings(41954))
            {
                if (currPage == totalPages)
                {
                    CommonHelper.ShowToolTip(ResourceUtil.GetGlobalStrings(41990));
                    return;
                }

                currPage = totalPages;

            }

            // Selections do not carry across pages: the id list is emptied, ispaging clears the
            // row flags and the header state is reset. A button name that matches none of the four
            // still reaches this point and re-renders the current page.
            selUserID = new List<string>();
            GroupRender_UISafe(currPage, true);
            if (orgCheckBox != null)
                orgCheckBox.Uid = ResourceUtil.GetGlobalStrings(41858);

        }

        private void SetCheckBoxState()
        {
            // Clears IsSelect on every row of the list held in the grid's DataContext; any other
            // DataContext leaves the rows unchanged.
            List<Group> groupList = dataGrid.DataContext as List<Group>;
            if (groupList != null)
            {
                for (int i = 0; i < groupList.Count; i++)
                {
                    groupList[i].IsSelect = false;
                }
            }
        }

        private void CheckBox_Check(object sender, RoutedEventArgs e)
        {
            CheckBox Check = (CheckBox)sender;
            bool b = Check.IsChecked.Value;
            // Row checkboxes carry the group id in Tag and their row index in Uid; without a Tag
            // the event is ignored.
            if (Check.Tag == null)
            {
                return;
            }

            string id = Check.Tag.ToString();
            if (b)
            {
                // Checking adds the id once; unchecking removes it and also unchecks the header,
                // because the page is no longer fully selected.
                if (!selUserID.Contains(id))
                {
                    selUserID.Add(id);

                }

            }
            else
            {
                selUserID.Remove(id);
                orgCheckBox.IsChecked = false;
            }

            bool IsNull = string.IsNullOrEmpty(Check.Uid);
            if (IsNull)
            {
                return;
            }

            // The row index in Uid locates the DataGridRow so that the grid's own SelectedItems
            // mirror the checkbox, and a row already present there is not added twice.
            DataGridRow row = (DataGridRow)dataGrid.ItemContainerGenerator.ContainerFromIndex(int.Parse(Check.Uid));
            IList selUsers = dataGrid.SelectedItems;

            bool isAfter = Check.IsChecked.Value;
            if (isAfter)
            {
                Check.IsChecked = true;
                Check.InvalidateVisual();

                bool boolResult = selUsers.Contains(row.Item);
                if (!boolResult)
                {
                    selUsers.Add(row.Item);
                }
            }
            else
            {
                Check.IsChecked = false;
                Check.InvalidateVisual();

                bool bl = selUsers.Contains(row.Item);
                if (bl)
                {
                    selUsers.Remove(row.Item);
                }
            }

        }

        /// <summary>
        /// 新增群
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Each action handler returns silently when App.WhetherOnline reports the client as
            // offline.
            bool islines = App.WhetherOnline();
            if (!islines)
            {
                return;
            }

            // If the main window already holds an AddGroup window, no second one is opened;
            // otherwise a new modal dialog is shown.
            AddGroup addGroup = App.MainWindow.AddGroup;
            if (addGroup != null)
            {
                return;
            }

            addGroup = new AddGroup();
            addGroup.ShowDialog();
        }


        /// <summary>
        /// 查看群成员
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Member_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            bool islines = App.WhetherOnline();
            if (!islines)
            {
                return;
            }

            Button set = (Button)sender;
            // The button's Tag holds the group id, as in the edit and delete handlers, and
            // GroupInfo opens modally for that group.
            string id = set.Tag.ToString();
            GroupInfo detail = new GroupInfo(id);
            detail.ShowDialog();
        }


        /// <summary>
        /// 编辑群资料
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Modify_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            bool islines = App.WhetherOnline();

            if (!islines)
            {
                return;
            }

            Button set = (Button)sender;
            string id = set.Tag.ToString();

            EditGroupName editGroupName = new EditGroupName(id);
            editGroupName.ShowDialog();
        }

        /// <summary>
        /// 删除群
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>

        private async void Delete_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                bool islines = App.WhetherOnline();
                if (!islines)
                {
                    return;
                }

                // The wait cursor is set after the online check, and the finally block restores
                // the arrow on every exit, including exceptions.
                this.Cursor = Cursors.Wait;
                Button set = (Button)sender;
                string id = set.Tag.ToString();
                OrayGroup cydebexGroup = App.ResourceCenter.ClientGlobalCache.GetGroup(id , true);
                MessageBoxWindow messageBox = new MessageBoxWindow(ResourceUtil.GetGlobalStrings(32548), string.Format(ResourceUtil.GetGlobalStrings(45512), cydebexGroup.Name), ButtonEnum.YesNo);
                // The delete goes ahead only when the dialog closes with true and Yes was pressed.
                if (messageBox.ShowDialog() == true && messageBox.ButtonResult == ButtonResult.Yes)
                {
                    // After the delete call, the grid is rebuilt, other views are updated through
                    // CommonHelper.UpdateGroup on the UI thread and a tooltip names the group; any
                    // exception is logged and its message shown.
                    App.ResourceCenter.ClientOutter.DeleteGroup(cydebexGroup.ID);
                    List<string> groupIDs = new List<string>() { id };
                    //删除群后重新获取并加载群资料
                    this.AgainLoadDataDeleteGroup(groupIDs);
                    GlobalResourceManager.UiSafeInvoker.ActionOnUI<List<string>>(CommonHelper.UpdateGroup, groupIDs);
                    CommonHelper.ShowToolTip(string.Format(ResourceUtil.GetGlobalStrings(14872), cydebexGroup.Name));
                    groupIDs = null;
                }
            }
            catch (Exception ex)
            {
                GlobalResourceManager.Logger.Log(ex, ResourceUtil.GetGlobalStrings(45608), ESBasic.Loggers.ErrorLevel.Standard);
                CommonHelper.ShowToolTip(ex.Message);
            }
            finally
            {
                this.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// 搜索事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            string txt = searchUser.Text;
            bool lenth = !string.IsNullOrEmpty(txt);

            if (lenth)
            {
                // Only the first non-empty change saves the current pages, so later keystrokes
                // keep Searchbook as the unfiltered data rather than an earlier filter result.
                bool IsShow = !isShowSearch;
                if (IsShow)
                {
                    isShowSearch = true;
                    // Searchbook takes the same list object; InitializeGroup then gives book a new
                    // list, so the saved one is not overwritten.
                    Searchbook = book;
                }

                List<OrayGroup> cydebexGroups = App.MainWindow.friendListBox.GetGroup4filter(txt);
                // InitializeGroup sorts the list again, so the final order is decided there.
                cydebexGroups = cydebexGroups.OrderBy(r => DateTime.Parse(r.CreateTime.ToString())).ToList();
                cydebexGroups.Reverse();
                InitializeGroup(cydebexGroups);
                GroupRender_UISafe(0);
            }
            else
            {
                // Empty text ends the search: the saved pages come back if there are any, and page
                // 0 is shown.
                isShowSearch = false;
                if (Searchbook.Count > 0)
                    book = Searchbook;

                Searchbook = new List<List<Group>>();
                GroupRender_UISafe(0);
            }
        }

        private void orgCheckBox_Initialized(object sender, EventArgs e)
        {
            // Only the first header checkbox to initialize is kept; later instances are ignored.
            if (orgCheckBox == null)
                orgCheckBox = (CheckBox)sender;
        }

        private async void Button_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                bool islines = App.WhetherOnline();
                if (!islines)
                {
                    return;
                }

                this.Cursor = Cursors.Wait;
                var factory = System.Threading.Tasks.Task.Factory;
                // At least one checked group is required; this return still passes through
                // finally, which restores the cursor.
                if (this.selUserID.Count < 1)
                {
                    CommonHelper.ShowToolTip(ResourceUtil.GetGlobalStrings(45486));
                    return;
                }

                List<OrayGroup> cydebexGroups = new List<OrayGroup>();
                string names = "";
                foreach (string id in this.selUserID)
                {
                    OrayGroup cydebexGroup;
                    cydebexGroup = App.ResourceCenter.ClientGlobalCache.GetGroup(id , true);
                    cydebexGroups.Add(cydebexGroup);
                    // Names are joined with the separator from resource 45506, and the last
                    // character is then removed to drop the trailing separator when it is one
                    // character long. For groups A and B, "A", sep, "B", sep becomes "A", sep,
                    // "B".
                    names += cydebexGroup.Name + ResourceUtil.GetGlobalStrings(45506);
                    cydebexGroup = null;
                }
                names = names.Remove(names.Length - 1, 1);
                MessageBoxWindow messageBox = new MessageBoxWindow(ResourceUtil.GetGlobalStrings(32548), string.Format(ResourceUtil.GetGlobalStrings(45512), names), ButtonEnum.YesNo);

                if (messageBox.ShowDialog() == true && messageBox.ButtonResult == ButtonResult.Yes)
                {
                    for (int i = 0; i < cydebexGroups.Count; i++)
                    {
                        // Each delete runs on a thread-pool task and is awaited before the next
                        // one starts, so deletes happen one at a time and the captured i still
                        // holds this iteration's index when the task reads it.
                        var deleteGroup = factory.StartNew(() =>
                        {
                            App.ResourceCenter.ClientOutter.DeleteGroup(cydebexGroups[i].ID);
                            // cydebexGroups was built from selUserID in the same order, so this
                            // index marks the last delete; the list is rebuilt and page 0 shown
                            // only once, from the worker thread.
                            if (i == this.selUserID.Count - 1)
                            {
                                this.InitializeGroup();
                                this.GroupRender_UISafe(0);
                                CommonHelper.ShowToolTip(ResourceUtil.GetGlobalStrings(18026));
                            }
                        });
                        // ConfigureAwait(true) resumes on the captured context, so the loop and
                        // the selUserID accesses after it continue on the UI thread.
                        await deleteGroup.ConfigureAwait(true);
                    }

                    // Once every delete has run, other views are told about the removed ids and
                    // the selection is emptied.
                    GlobalResourceManager.UiSafeInvoker.ActionOnUI<List<string>>(CommonHelper.UpdateGroup, this.selUserID);
                    this.selUserID = new List<string>();
                }

                names = null;
                messageBox = null;
            }
            catch (Exception ex)
            {
                // An exception stops the loop, leaving the earlier delete calls issued; it is
                // shown as a tooltip and logged.
                CommonHelper.ShowToolTip(ex.Message);
                GlobalResourceManager.Logger.Log(ex, ResourceUtil.GetGlobalStrings(45536), ESBasic.Loggers.ErrorLevel.Standard);
            }
            finally
            {
                this.Cursor = Cursors.Arrow;
            }
        }
    }
}
