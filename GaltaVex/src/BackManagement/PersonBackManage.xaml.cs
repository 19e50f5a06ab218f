/*
 * Manages user accounts in a paged table. Users are sorted newest first by creation time and split
 * into pages of ten Member rows held in book, and only book[currPage] is bound to the grid. Row
 * checkboxes collect user IDs in selUserID, which the department-transfer and delete actions use
 * and which each page change clears. Per-row actions send a state change through ClientOutter,
 * then call AgainLoadUserData and the organisation view's AgainLoadData so both views re-read the
 * user from the client cache. Typing a search term swaps book for a filtered set and keeps the
 * full set in bookCopy until the box is emptied again.
 */
using EvteMex;
using ESBasic.Loggers;
using GaltaVex.Views;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TalkBase;

namespace GaltaVex.BackManagement
{
    /// <summary>
    /// PersonBackManage.xaml 的交互逻辑
    /// </summary>
    public partial class PersonBackManage : UserControl
    {
        /// <summary>
        /// Set to book.Count - 1 by UserRender, so it is the zero-based index of the last page
        /// rather than a count; with 3 pages it is 2, the value OrgPaging_Click compares currPage
        /// against.
        /// </summary>
        public int totalPages;    //表格最大页数
        public int currPage = 0;  //当前页数
        /// <summary>
        /// Each inner list is one page of at most ten members, built by InitializeUser and extended
        /// by AddUser; after InitializeUser runs it holds at least one page, possibly empty.
        /// </summary>
        public List<List<Member>> book = new List<List<Member>>();  //打印所有数据信息
        /// <summary>
        /// Receives the unfiltered book when a search starts and is put back when the search box is
        /// cleared; after that restore it references the same list as book.
        /// </summary>
        public List<List<Member>> bookCopy = new List<List<Member>>();  //书本拷贝，主要用于模糊查询
        /// <summary>
        /// Sorted source list from the last InitializeUser call; a search replaces it with the
        /// filtered users.
        /// </summary>
        private List<ZaltaVex> allUsers;
        /// <summary>
        /// Looked up through App.MainWindow on every access; its orgBack view is refreshed after
        /// each state change made here.
        /// </summary>
        private BackMainWindow backMain => (App.MainWindow as MainWindow).BackMain;  //前台总窗口
        private bool isOrgEnable;  //true表示部门功能开启，真实开关需要通过重启程序或程序重登录才能生效
        /// <summary>
        /// Replaced with an empty list whenever OrgPaging_Click changes page, so it holds only IDs
        /// ticked since the last page change.
        /// </summary>
        private List<string> selUserID = new List<string>();  //当前页已经勾选上的成员ID集合
        /// <summary>
        /// Captured by whichever of orgCheckBox_Initialized or CheckBox_Checked runs first; its Uid
        /// doubles as the integer state code read by CheckBox_Checked.
        /// </summary>
        private CheckBox orgCheckBox;  //表格中部门的"全选"按钮
        /// <summary>
        /// True while book holds the full list, so bookCopy is saved only on the first keystroke of
        /// a search and is not overwritten by a filtered book on later keystrokes.
        /// </summary>
        private bool isShowAllUser = true;

        public PersonBackManage()
        {
            InitializeComponent();
            // Order matters: the XAML elements must exist before their visibility is set, and
            // InitializeUser must fill book before page 0 is rendered, because UserRender indexes
            // book directly.
            MoveOrgItem_ifVisible();
            InitializeUser();
            UserRender_UISafe(0);
        }

        /// <summary>判断部门功能开启时，给部门菜单项上所有按钮一次性设成可见，还将两列显示；否则相反</summary>
        private void MoveOrgItem_ifVisible()
        {
            this.isOrgEnable = CommonOptions.InitialOptions.OrgEnabled;   //部门功能是否开启
            Visibility showOrHide = isOrgEnable.GetVisibility();
            (function_Btn.ContextMenu.Items[0] as MenuItem).Visibility = showOrHide;
            org_Colum.Visibility = showOrHide;
            position_Colum.Visibility = showOrHide;
        }

        /// <summary>
        /// 重新读取指定的人员数据
        /// </summary>
        /// <param name="listID"></param>
        internal void AgainLoadUserData(List<string> listID = null)
        {
            // For each ID, the first page holding that member has its Member object updated in
            // place, and the break stops the search at that page.
            foreach (var id in listID)
            {
                foreach (var item in this.book)
                {
                    Member old = item.Find(x => x.ID == id);
                    if (old != null)
                    {
                        // A fresh Member is built from the cached user only to map its fields;
                        // passing old.id keeps the row's position number, and ModifyUser copies
                        // the values onto the existing object so the instance bound to the grid
                        // stays the same.
                        ZaltaVex user = App.ResourceCenter.ClientGlobalCache.GetUser(id);
                        Member member = new Member(user, old.id);
                        ModifyUser(old, member);
                        break;
                    }
                }
                // bookCopy is updated as well so a saved full list stays current while a search is
                // shown; when book and bookCopy are the same list, the member is simply updated
                // twice.
                foreach (var item in this.bookCopy)
                {
                    Member old = item.Find(x => x.ID == id);
                    if (old != null)
                    {
                        ZaltaVex user = App.ResourceCenter.ClientGlobalCache.GetUser(id);
                        Member member = new Member(user, old.id);
                        ModifyUser(old, member);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// 修改成员信息
        /// </summary>
        /// <param name="oldmeb"></param>
        /// <param name="meb"></param>
        private void ModifyUser(Member oldmeb, Member meb)
        {
            // IsSelect is not copied, so a row keeps its tick across a refresh.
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
        /// 添加一个用户到表格上来
        /// </summary>
        internal void AddUser(string id)
        {
            // n becomes the new member's position within its page. Example: if the last page holds
            // 10 members, n > 9 opens a new page and the user gets n = 0; with 3 members the user
            // is appended with n = 3.
            int n = 0;
            ZaltaVex user = App.ResourceCenter.ClientGlobalCache.GetUser(id);
            Member member;
            if (book.Count > 0)
            {
                n = book[book.Count - 1].Count;
                if (n > 9)
                {
                    book.Add(new List<Member>());
                    n = 0;
                }
            }
            member = new Member(user, n);
            // After InitializeUser has run, book always has a last page, even when the user list
            // was empty.
            book[book.Count - 1].Add(member);
            // Re-rendering also refreshes totalPages if a page was added.
            UserRender_UISafe(currPage);
        }

        /// <summary>
        /// 初始化所有用户数据
        /// </summary>
        internal void InitializeUser(List<ZaltaVex> users = null)
        {
            List<Member> sigPageUsers = new List<Member>();
            // With no list given, every user from the friend list is loaded; a search passes its
            // filtered list instead.
            if (users == null)
                allUsers = App.MainWindow.friendListBox.GetAllUser();  //所有单位的员工
            else
                allUsers = users;
            // CreateTime is parsed from its string form; the ascending OrderBy followed by Reverse
            // puts the newest-created users first.
            allUsers = allUsers.OrderBy(r => DateTime.Parse(r.CreateTime.ToString())).ToList();
            allUsers.Reverse();
            book = new List<List<Member>>();
            int number = 0;
            // Example: 23 users give pages of 10, 10 and 3 members, numbered 0–9, 0–9 and 0–2; at
            // i = 10 and i = 20 the previous page is closed before the current user is added.
            for (int i = 0; i < allUsers.Count; i++)
            {
                if ((i % 10 == 0) && (i != 0))
                {
                    book.Add(sigPageUsers);
                    number = 0;
                    sigPageUsers = new List<Member>();
                }
                sigPageUsers.Add(new Member(allUsers[i], number));
                number++;
            }
            // The last, possibly partial page is always added, so an empty source still yields one
            // empty page rather than none. Nothing is rendered here; callers render afterwards.
            book.Add(sigPageUsers);
        }

        /// <summary>
        /// 生成新的表格
        /// </summary>
        internal void UserRender_UISafe(int _currPage, bool ispaging = false)
        {
            // ActionOnUI runs UserRender with both arguments on the UI thread, so this is the
            // entry point to use from any thread.
            GlobalResourceManager.UiSafeInvoker.ActionOnUI(this.UserRender, _currPage, ispaging);
        }

        /// <summary>
        /// 具体生成表格
        /// </summary>
        /// <param name="_currPage"></param>
        /// <param name="ispaging"></param>
        private void UserRender(int _currPage, bool ispaging)
        {
            //默认情况下每次生成新表格之后，"全选"都自动为"□"
            if (ispaging)
                this.SetCheckBoxState();

            // When ispaging is set, SetCheckBoxState runs before ItemsSource changes, so it clears
            // the ticks of the page being left, not the page being shown.
            this.currPage = _currPage;

            // Throws if _currPage lies outside 0..book.Count-1; callers pass 0, currPage, or a
            // value bounded by totalPages.
            this.dataGrid.ItemsSource = book[currPage];
            // Shows currPage + 1, the one-based number of the displayed page; index 2 shows 3.
            this.OrgPaging.Text = "共有" + (currPage + 1) + "页";
            // Recomputed on every render, so pages added by AddUser and a smaller search result
            // are both reflected.
            this.totalPages = book.Count - 1;
        }

        /// <summary>
        /// 部门CheckBox选中事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (this.orgCheckBox == null)
            {
                this.orgCheckBox = sender as CheckBox;
            }
            // Uid is parsed as an integer: -1 ticks every member on the current page and -2
            // unticks them, and both then store -3 so a later Checked event changes nothing until
            // the code is set to -1 or -2 again. Only IsSelect changes here; selUserID is filled
            // by CheckBox_Check. int.Parse throws if Uid is not an integer.
            bool isOrgFirstChecked = int.Parse(this.orgCheckBox.Uid) == -1;
            bool isOrgLastChecked = int.Parse(this.orgCheckBox.Uid) == -2;

            if (isOrgFirstChecked)
            {
                foreach (var item in this.book[currPage])
                    item.IsSelect = true;
                this.orgCheckBox.Uid = "-3";
            }
            else if (isOrgLastChecked)
            {
                foreach (var item in this.book[currPage])
                    item.IsSelect = false;
                this.orgCheckBox.Uid = "-3";
            }
        }

        /// <summary>
        /// 将当前页复选框全部置为未选中
        /// </summary>
        private void SetCheckBoxState()
        {
            // The as cast means only a List<Member> source is cleared; selUserID is left as it is.
            List<Member> mebs = this.dataGrid.ItemsSource as List<Member>;
            if (mebs != null)
            {
                foreach (var item in mebs)
                {
                    item.IsSelect = false;
                }
            }
        }

        /// <summary>
        /// 每一项CheckBox选中事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CheckBox_Check(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = sender as CheckBox;
            string id;
            bool isChecked, isContain;
            DataGridRow selRow;
            IList selList;

            // Tag carries the row's user ID; a checkbox without one is ignored.
            if (checkBox.Tag == null)
                return;
            id = checkBox.Tag.ToString();
            isChecked = checkBox.IsChecked.Value;
            if (isChecked)
            {
                // Adding only when absent and removing only when present keeps selUserID free of
                // duplicates even if the same event repeats.
                isContain = this.selUserID.Contains(id);
                if (!isContain)   //先前不存在才需添加到盒子里
                    this.selUserID.Add(id);
            }
            else
            {
                isContain = this.selUserID.Contains(id);
                if (isContain)  //有已存在，那么反选后还需要移除
                    this.selUserID.Remove(id);
            }

            // Unticking any row also unticks the header checkbox, since the page is no longer
            // fully selected.
            if (checkBox.IsChecked.Value == false)
                this.orgCheckBox.IsChecked = false;//部门的"全选"取消掉

            // Uid holds the row index used below; without it only selUserID is updated.
            if (string.IsNullOrEmpty(checkBox.Uid))
                return;

            // The row index in Uid maps to its grid row, whose item is then added to or removed
            // from SelectedItems so the grid's selection mirrors the tick; the Contains checks
            // prevent duplicate entries.
            selRow = dataGrid.ItemContainerGenerator.ContainerFromIndex(int.Parse(checkBox.Uid)) as DataGridRow;
            selList = this.dataGrid.SelectedItems;
            if (checkBox.IsChecked.Value)
            {
                checkBox.IsChecked = true;
                checkBox.InvalidateVisual();
                if (!selList.Contains(selRow.Item))
                    selList.Add(selRow.Item);
            }
            else
            {
                checkBox.IsChecked = false;
                checkBox.InvalidateVisual();
                if (selList.Contains(selRow.Item))
                    selList.Remove(selRow.Item);
            }
        }

        /// <summary>
        /// 添加用户
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_MouseUp(object sender, MouseButtonEventArgs e)
        {
            AddPerson AP = new AddPerson();
            // ShowDialog blocks until the dialog closes; the table changes only if AddUser is
            // called.
            AP.ShowDialog();
        }

        /// <summary>DepartMentMove_PreviewMouseDown 转移部门事件
        /// </summary>
        private async void DepartMentMove_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // An offline return happens before the wait cursor is set, and the finally block
                // still resets the cursor to Arrow.
                if (!App.WhetherOnline())
                {
                    return;
                }
                this.Cursor = System.Windows.Input.Cursors.Wait;
                if (!(this.selUserID.Count > 0))
                {
                    CommonHelper.ShowToolTip("请先勾选需要转移部门的人员");
                    return;
                }
                // The whole selUserID list goes to ModifyOrg, so only IDs ticked on the current
                // page since the last page change are moved.
                ModifyOrg win = new ModifyOrg(this.selUserID);
                win.ShowDialog();
            }
            catch (Exception ex)
            {
                GlobalResourceManager.Logger.Log(ex, "PersonBackManage.DepartMentMove_PreviewMouseDown", ErrorLevel.Standard);
                CommonHelper.ShowToolTip(ex.Message);
            }
            finally
            {
                this.Cursor = System.Windows.Input.Cursors.Arrow;
            }
        }

        /// <summary> 删除本地用户
        /// </summary>
        private async void DelPerson_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (!App.WhetherOnline())
                {
                    return;
                }
                this.Cursor = System.Windows.Input.Cursors.Wait;
                if (this.selUserID.Count < 1)
                {
                    CommonHelper.ShowToolTip("请先勾选需要删除的人员");
                    return;
                }
                // Deleting means setting each selected user's state to StopUsing, one user at a
                // time, with each change awaited before the next starts.
                for (int i = 0; i < this.selUserID.Count; i++)
                {
                    ZaltaVex user = App.ResourceCenter.ClientGlobalCache.GetUser(this.selUserID[i]);
                    if (user.UserState == TalkBase.UserState.StopUsing)
                    {
                        CommonHelper.ShowToolTip("账号" + user.ID + "已被删除");
                        // Both views are refreshed for the whole selection only once, at the last
                        // index, whether that last user was already stopped or has just been
                        // changed.
                        if (i == this.selUserID.Count - 1)
                        {
                            AgainLoadUserData(this.selUserID);
                            backMain.orgBack.AgainLoadData(this.selUserID);
                        }
                        continue;
                    }
                    // The state change runs on a thread-pool task; because each task is awaited
                    // before i advances, the lambda sees the current index, and
                    // ConfigureAwait(true) resumes the loop on the captured context.
                    await Task.Factory.StartNew(() =>
                    {
                        App.ResourceCenter.ClientOutter.ChangeUserState4Admin(user.ID, TalkBase.UserState.StopUsing);
                        if (i == this.selUserID.Count - 1)
                        {
                            CommonHelper.ShowToolTip("删除成功");
                            AgainLoadUserData(this.selUserID);
                            backMain.orgBack.AgainLoadData(this.selUserID);
                        }
                    }).ConfigureAwait(true);
                }
            }
            catch (Exception ex)
            {
                GlobalResourceManager.Logger.Log(ex, "PersonBackManage.DelPerson_PreviewMouseDown", ErrorLevel.Standard);
                CommonHelper.ShowToolTip(ex.Message);
            }
            finally
            {
                this.Cursor = System.Windows.Input.Cursors.Arrow;
            }
        }

        /// <summary>ModifyUser_PreviewMouseDown
        /// </summary>
        private void ModifyUser_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!App.WhetherOnline())
                return;
            Button currButton = sender as Button;
            // Tag holds the row's user ID; the dialog works on the cached user, and this table is
            // not refreshed here.
            string userid = currButton.Tag.ToString();
            EvteMex.ZaltaVex user = App.ResourceCenter.ClientGlobalCache.GetUser(userid);
            var win = new ModifyPerson(user);
            win.ShowDialog();
        }

        /// <summary>
        /// 锁定/启用
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void StopingUser_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (!App.WhetherOnline())
                {
                    return;
                }
                this.Cursor = System.Windows.Input.Cursors.Wait;
                Button currButton = sender as Button;
                string userid = currButton.Tag.ToString();
                // The signed-in admin's own account is refused before any state is read.
                if (userid == App.MainWindow.MyID)
                {
                    CommonHelper.ShowToolTip("不能锁定自己的账号");
                    return;
                }
                // The new state is decided from the cached state at click time, not from the
                // button text as in FreezeUser_PreviewMouseDown.
                TalkBase.UserState state = App.ResourceCenter.ClientGlobalCache.GetUser(userid).UserState;
                // Frozen and Normal both go to StopUsing. Every other state, StopUsing included,
                // goes to Normal (enabled), as the organisation tab's same action does.
                if (state == TalkBase.UserState.Frozen || state == TalkBase.UserState.Normal)
                {
                    App.ResourceCenter.ClientOutter.ChangeUserState4Admin(userid, TalkBase.UserState.StopUsing);
                    // After the state change is sent, both this table and the organisation view
                    // re-read the user from the client cache.
                    AgainLoadUserData(new List<string> { userid });
                    backMain.orgBack.AgainLoadData(new List<string> { userid });
                    CommonHelper.ShowToolTip(userid + "已锁定");
                }
                else
                {
                    App.ResourceCenter.ClientOutter.ChangeUserState4Admin(userid, TalkBase.UserState.Normal);
                    AgainLoadUserData(new List<string> { userid });
                    backMain.orgBack.AgainLoadData(new List<string> { userid });
                    CommonHelper.ShowToolTip(userid + "已启用");
                }
            }
            catch (Exception ex)
            {
                GlobalResourceManager.Logger.Log(ex, "PersonBackManage.StopingUser_PreviewMouseDown", ErrorLevel.Standard);
                CommonHelper.ShowToolTip(ex.Message);
            }
            finally
            {
                this.Cursor = System.Windows.Input.Cursors.Arrow;
            }
        }

        /// <summary>
        /// 开始检索用户
        /// </summary>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            List<ZaltaVex> users;
            // Trimming makes whitespace-only text count as empty here.
            string txt = (searchUser.Text as string).Trim();
            bool in_allusers = string.IsNullOrEmpty(txt);
            if (!in_allusers)
            {
                if (isShowAllUser)
                {
                    isShowAllUser = false;
                    bookCopy = book;
                }
                // InitializeUser replaces book and allUsers with new lists built from the matches,
                // while bookCopy keeps the saved full book; page 0 of the results is shown.
                users = App.MainWindow.friendListBox.GetUser4filter(txt);
                users = users.OrderBy(r => DateTime.Parse(r.CreateTime.ToString())).ToList();
                users.Reverse();
                InitializeUser(users);
                UserRender_UISafe(0);
            }
            else
            {
                // For whitespace-only text the raw length is not zero, so the method returns and
                // the filtered view stays; only a truly empty box restores the full list.
                if (searchUser.Text.Length != 0)
                    return;
                isShowAllUser = true;
                // bookCopy is empty if no search was ever made, in which case book is kept.
                if (bookCopy.Count > 0)
                    book = bookCopy;
                // Renders the page index left by the filtered view within the restored list.
                UserRender_UISafe(currPage);
            }
        }

        /// <summary>
        /// 功能按钮被单击时打开其下拉菜单
        /// </summary>
        private void Button_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Button userbns = sender as Button;
            // Opens the button's context menu on a left-button press.
            userbns.ContextMenu.IsOpen = true;
        }

        /// <summary>
        /// OrgPaging_Click 部门分页快捷按钮事件
        /// </summary>
        private void OrgPaging_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            // The clicked paging button is identified by its Name.
            string order = btn.Name;

            if (order == OrgFirstBt.Name)
            {
                if (currPage == 0)
                {
                    CommonHelper.ShowToolTip("已经是第一页");
                    return;
                }
                currPage = 0;
            }
            else if (order == OrgLastBt.Name)
            {
                // OrgLastBt steps back one page and is refused on page 0.
                if (currPage == 0)
                {
                    CommonHelper.ShowToolTip("已经是第一页");
                    return;
                }
                if (currPage > 0)
                {
                    currPage--;
                }
            }
            else if (order == OrgNextBt.Name)
            {
                // totalPages is the last page index, so this refuses to move past the final page.
                if (currPage == totalPages)
                {
                    CommonHelper.ShowToolTip("已经是最后一页");
                    return;
                }
                if (currPage < totalPages)
                {
                    currPage++;
                }
            }
            else if (order == OrgEndBt.Name)
            {
                if (currPage == totalPages)
                {
                    CommonHelper.ShowToolTip("已经是最后一页");
                    return;
                }
                currPage = totalPages;
            }

            // Selection is per page: selUserID is replaced, ispaging = true clears the old page's
            // ticks, and the header code is reset to -3 so it selects nothing on its own.
            selUserID = new List<string>();
            UserRender_UISafe(currPage, true);
            if (this.orgCheckBox != null)
                this.orgCheckBox.Uid = "-3";
        }

        /// <summary>
        /// 表格"全选"CheckBox.Initialized事件
        /// </summary>
        private void orgCheckBox_Initialized(object sender, EventArgs e)
        {
            // Captures the header checkbox once; a CheckBox_Checked that runs first may already
            // have set it.
            if (this.orgCheckBox == null)
            {
                orgCheckBox = sender as CheckBox;
            }
        }

        /// <summary>
        /// 冻结/解冻
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FreezeUser_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (App.WhetherOnline() == false)
                {
                    return;
                }
                this.Cursor = System.Windows.Input.Cursors.Wait;
                Button currButton = sender as Button;
                string userid = currButton.Tag.ToString();

                // The signed-in admin's own account is refused, with the message taken from the UI
                // resources.
                if (userid == App.MainWindow.MyID)
                {
                    CommonHelper.ShowToolTip(GaltaVex.GlobalResourceManager.UiResourceDict["BackStage_PersonnelManagement_F_Exception"] as string);
                    return;
                }
                // The direction comes from the button's displayed text: if it equals the Unfreeze
                // resource string the user goes to Normal, and any other label freezes the user,
                // so the button Content must match the localized resource exactly.
                string state = currButton.Content.ToString();
                if (state == (string)GaltaVex.GlobalResourceManager.UiResourceDict["BackStage_PersonnelManagement_F_Unfreeze"])
                {
                    App.ResourceCenter.ClientOutter.ChangeUserState4Admin(userid, TalkBase.UserState.Normal);
                    AgainLoadUserData(new List<string> { userid });
                    backMain.orgBack.AgainLoadData(new List<string> { userid });
                    CommonHelper.ShowToolTip(userid + (string)GaltaVex.GlobalResourceManager.UiResourceDict["BackStage_PersonnelManagement_Multiple_ShowMessage_U"]);
                }
                else
                {
                    App.ResourceCenter.ClientOutter.ChangeUserState4Admin(userid, TalkBase.UserState.Frozen);
                    // Both views re-read the changed user from the client cache before the message
                    // is shown.
                    AgainLoadUserData(new List<string> { userid });
                    backMain.orgBack.AgainLoadData(new List<string> { userid });
                    CommonHelper.ShowToolTip(userid + (string)GaltaVex.GlobalResourceManager.UiResourceDict["BackStage_PersonnelManagement_Multiple_ShowMessage_F"]);
                }
            }
            catch (Exception ex)
            {
                GlobalResourceManager.Logger.Log(ex, "PersonBackManage .FreezeUser_PreviewMouse", ErrorLevel.Standard);
                CommonHelper.ShowToolTip(ex.Message);
            }
            finally
            {
                this.Cursor = System.Windows.Input.Cursors.Arrow;
            }
        }
    }
}
