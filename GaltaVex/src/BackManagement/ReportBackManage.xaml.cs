/*
 * Shows reports fetched from ClientOutter in a paged DataGrid of ten rows per page, newest first,
 * and lets an admin ignore a report or freeze the reported user. ConvertToReports splits fetched
 * reports into page lists held in four caches: all, handled, unhandled and search results.
 * GroupRender picks one cache from isShowAllReport and type, binds the grid to the page at
 * currPage and stores the last page index in totalPages, which the paging buttons check against.
 * The combo box and search box rebuild a cache and jump to page 0. The action buttons call the
 * server, then patch the matching ReportPlus in every cache through UpdateReports.
 */
using EvteMex;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace GaltaVex.BackManagement
{
    public partial class ReportBackManage : UserControl
    {
        /// <summary>
        /// Zero-based index of the last page of the cache last rendered, set by GroupRender; it is
        /// 0 for an empty cache.
        /// </summary>
        int totalPages;
        /// <summary>
        /// Zero-based page shown; GroupRender indexes the chosen cache with it, so it must stay
        /// within 0..totalPages.
        /// </summary>
        int currPage;
        /// <summary>
        /// 0:全部;1:已处理;2:未处理
        /// </summary>
        int type = 0;

        public ReportBackManage()
        {
            // InitializeReport must run before the first render so that allReport holds data when
            // GroupRender reads it with type 0.
            InitializeComponent();
            InitializeReport();
            ReportRender_UISafe(0);
        }

        //是否显示全部:要么按处理状态显示，要么显示搜索的结果。
        bool isShowAllReport = true;
        /// <summary>
        /// Each cache is a list of pages of at most ten ReportPlus; the handled, unhandled and
        /// search caches stay empty until the combo box or search box fills them.
        /// </summary>
        List<List<ReportPlus>> allReport = new List<List<ReportPlus>>();
        List<List<ReportPlus>> searchReport = new List<List<ReportPlus>>();
        List<List<ReportPlus>> isHandledReport = new List<List<ReportPlus>>();
        List<List<ReportPlus>> isNoHandledReport = new List<List<ReportPlus>>();
        /// <summary>
        /// Latest full fetch, newest first; the search box filters this list, not the page caches.
        /// </summary>
        List<Report> reports = null;
        internal void InitializeReport(List<ReportPlus> groups = null)
        {
            try
            {
                reports = App.ResourceCenter.ClientOutter.GetAllReports();
                // Sorts by CreateTime and then reverses, giving newest first; reports with equal
                // times end up in the reverse of their fetched order, because OrderBy is stable.
                reports = reports.OrderBy(r => DateTime.Parse(r.CreateTime.ToString())).ToList();
                reports.Reverse();
                allReport = ConvertToReports(reports);
            }
            catch (Exception ex)
            {
                // On failure allReport keeps its previous content (an empty list at startup), so
                // the grid shows nothing rather than throwing.
                CommonHelper.ShowToolTip(ex.Message.ToString());
                GlobalResourceManager.Logger.Log(ex, "调用ClientOutter.GetAllReports()出错！", ESBasic.Loggers.ErrorLevel.Standard);
            }
        }

        /// <summary>
        /// Cuts the list into pages of ten and gives each ReportPlus its position within its page;
        /// for example, 23 reports give pages of 10, 10 and 3 with indexes 0-9, 0-9 and 0-2.
        /// </summary>
        private List<List<ReportPlus>> ConvertToReports(List<Report> reports)
        {
            int index = 0;
            List<List<ReportPlus>> lists = new List<List<ReportPlus>>();
            List<ReportPlus> group = new List<ReportPlus>();
            for (int i = 0; i < reports.Count; i++)
            {
                // A new page starts at every multiple of ten except 0, so the first page is not
                // closed while still empty.
                if (((i % 10) == 0) && (i != 0))
                {
                    lists.Add(group);
                    index = 0;
                    group = new List<ReportPlus>();
                }

                group.Add(new ReportPlus(reports[i], index));
                index++;
            }

            // The last page is always added, so an empty input yields one empty page, not zero
            // pages, and totalPages becomes 0.
            lists.Add(group);
            return lists;
        }

        internal void ReportRender_UISafe(int _currPage, bool ispaging = false, bool isSetCheck = false)
        {
            // Routes rendering through the UI thread so callers on any thread can request a page.
            GlobalResourceManager.UiSafeInvoker.ActionOnUI(GroupRender, _currPage, ispaging, isSetCheck);
        }
        private void GroupRender(int _currPage, bool ispaging, bool isSetCheck)
        {
            List<List<ReportPlus>> currReport = new List<List<ReportPlus>>();

            // A search result takes precedence over the combo box filter until the search text is
            // cleared.
            if (isShowAllReport)
            {
                switch (type)
                {
                    case 0:
                        currReport = allReport;
                        break;
                    case 1:
                        currReport = isHandledReport;
                        break;
                    case 2:
                        currReport = isNoHandledReport;
                        break;
                    default:
                        break;
                }
            }
            else
            {
                currReport = searchReport;
            }

            currPage = _currPage;
            if (currReport.Count > 0)
            {
                // Page count minus one, because currPage is zero-based; 3 pages give totalPages 2.
                totalPages = currReport.Count - 1;
            }
            else
            {
                totalPages = 0;
            }

            // Cleared first so the grid rebinds even when the same page list object is assigned
            // again.
            dataGrid.DataContext = null;
            if (currReport.Count > 0)
            {
                dataGrid.DataContext = currReport[currPage];
            }
            OrgPaging.Text = "当前第" + (currPage + 1).ToString() + "页";
        }

        private void OrgPaging_Click(object sender, RoutedEventArgs e)
        {
            Button btn = (Button)sender;
            string str = btn.Name;
            // The clicked button's x:Name picks the action; OrgLastBt moves to the previous page,
            // not the last.
            switch (str)
            {
                //第一页
                case "OrgFirstBt":
                    // At a boundary the method shows a hint and returns without rendering, so the
                    // current page stays bound.
                    if (currPage == 0)
                    {
                        CommonHelper.ShowToolTip("再向前走就没了");
                        return;
                    }
                    currPage = 0;
                    break;
                //前一页
                case "OrgLastBt":
                    if (currPage == 0)
                    {
                        CommonHelper.ShowToolTip("再向前走就没了");
                        return;
                    }
                    if (currPage > 0)
                        currPage--;
                    break;
                //后一页
                case "OrgNextBt":
                    if (currPage == totalPages)
                    {
                        CommonHelper.ShowToolTip("再向后走就没了");
                        return;
                    }
                    if (currPage < totalPages)
                        currPage++;
                    break;
                //最后一页
                case "OrgEndBt":
                    if (currPage == totalPages)
                    {
                        CommonHelper.ShowToolTip("再向后走就没了");
                        return;
                    }
                    currPage = totalPages;
                    break;
                default:
                    break;
            }

            ReportRender_UISafe(currPage, true);
        }

        private void Ignore_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Cursor = Cursors.Wait;
                Button btn = (Button)sender;//注意这里是Button
                // Inside a row template the button's DataContext is the row's ReportPlus.
                ReportPlus report = (ReportPlus)btn.DataContext;

                App.ResourceCenter.ClientOutter.HandleReport(report.AutoID, NOTHANDLE);
                // The server is updated first; if HandleReport throws, the local caches are not
                // changed.
                UpdateReports(report.AutoID, NOTHANDLE);
            }
            catch (Exception ex)
            {
                CommonHelper.ShowToolTip(ex.Message.ToString());
                GlobalResourceManager.Logger.Log(ex, "调用HandleReport()出错！", ESBasic.Loggers.ErrorLevel.Standard);
            }
            finally
            {
                Cursor = Cursors.Arrow;
            }
        }
        private void Freeze_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The freeze work is marshalled to the UI thread because it sets Cursor and shows
            // tooltips.
            GlobalResourceManager.UiSafeInvoker.ActionOnUI(UiSafeFreeze_PreviewMouseDown, sender);
        }
        private void UiSafeFreeze_PreviewMouseDown(object sender)
        {
            try
            {
                Button btn = (Button)sender;//注意这里是Button
                ReportPlus report = (ReportPlus)btn.DataContext;
                string userId = report.SuspecterID;

                var user = App.ResourceCenter.ClientGlobalCache.GetUser(userId);
                // A user already frozen is rejected before any server call, so the report stays
                // unhandled.
                if (user.UserState == TalkBase.UserState.Frozen)
                {
                    CommonHelper.ShowToolTip(user.ID + "已经处于冻结状态！");
                    return;
                }

                string msg = btn.Tag.ToString();
                Cursor = Cursors.Wait;
                // The user is frozen before the report is marked; if freezing throws, HandleReport
                // is not called.
                App.ResourceCenter.ClientOutter.ChangeUserState4Admin(userId, TalkBase.UserState.Frozen);
                App.ResourceCenter.ClientOutter.HandleReport(report.AutoID, FREEZE);
                UpdateReports(report.AutoID, FREEZE);
            }
            catch (Exception ex)
            {
                CommonHelper.ShowToolTip(ex.Message.ToString());
                GlobalResourceManager.Logger.Log(ex, "调用FreezeUser()出错！", ESBasic.Loggers.ErrorLevel.Standard);
            }
            finally
            {
                Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// ConvertToReports makes new ReportPlus objects per call, so each cache holds its own copy
        /// and all four must be patched. Items are updated in place, not moved, so a handled report
        /// stays in the unhandled pages until that filter is chosen again.
        /// </summary>
        private void UpdateReports(int autoID, string result)//更新Report记录及处理结果
        {
            for (int i = 0; i < allReport.Count; i++)
            {
                ReportPlus report = allReport[i].Find(x => x.AutoID == autoID);
                if (report != null)
                {
                    report.IsHandled = 1;
                    report.HandleResult = result;
                    break;
                }
            }

            for (int i = 0; i < isHandledReport.Count; i++)
            {
                ReportPlus report = isHandledReport[i].Find(x => x.AutoID == autoID);
                if (report != null)
                {
                    report.IsHandled = 1;
                    report.HandleResult = result;
                    break;
                }
            }

            for (int i = 0; i < isNoHandledReport.Count; i++)
            {
                ReportPlus report = isNoHandledReport[i].Find(x => x.AutoID == autoID);
                if (report != null)
                {
                    report.IsHandled = 1;
                    report.HandleResult = result;
                    break;
                }
            }

            for (int i = 0; i < searchReport.Count; i++)
            {
                ReportPlus report = searchReport[i].Find(x => x.AutoID == autoID);
                if (report != null)
                {
                    report.IsHandled = 1;
                    report.HandleResult = result;
                    break;
                }
            }
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Selection events raised while the control is still being constructed are
                // ignored.
                bool isInitialized = IsInitialized;
                if (!isInitialized)
                {
                    return;
                }
                // Reloads from the server on every filter change, which also replaces the list the
                // search box filters.
                reports = App.ResourceCenter.ClientOutter.GetAllReports();//每次查询都刷新，为了和网页数据同步
                reports = reports.OrderBy(r => DateTime.Parse(r.CreateTime.ToString())).ToList();
                reports.Reverse();
                ComboBoxItem comboBoxItem = (ComboBoxItem)combobox.SelectedItem;
                bool flag2 = comboBoxItem != null;
                if (flag2)
                {
                    string str = comboBoxItem.Content.ToString();
                    string a = str;
                    if (a == "全部")
                    {
                        // Only the cache for the chosen filter is rebuilt; the other two keep
                        // their older content.
                        allReport = ConvertToReports(reports);
                        type = 0;
                        //为了避免当前页弹空(即该页内容清除后无内容)，所以运行到此时应跳转到第一页。
                        ReportRender_UISafe(0);
                        return;
                    }
                    if (a == "已处理")
                    {
                        List<Report> list2;
                        list2 = reports.FindAll(x => x.IsHandled == 1);
                        isHandledReport = ConvertToReports(list2);
                        type = 1;
                        ReportRender_UISafe(0);
                        return;
                    }
                    if (a == "未处理")
                    {
                        List<Report> list;
                        list = reports.FindAll(x => x.IsHandled == 0);
                        isNoHandledReport = ConvertToReports(list);
                        type = 2;
                        ReportRender_UISafe(0);
                        return;
                    }
                    // Any other item text keeps the current type and only jumps back to page 0.
                    ReportRender_UISafe(0);
                }
            }
            catch (Exception ex)
            {
                CommonHelper.ShowToolTip(ex.Message.ToString());
                GlobalResourceManager.Logger.Log(ex, "调用FreezeUser()出错！", ESBasic.Loggers.ErrorLevel.Standard);
            }
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Clearing the box returns to the combo box filter at page 0.
            if (searchUser.Text.Length == 0)
            {
                isShowAllReport = true;
                ReportRender_UISafe(0);
                return;
            }

            string str = searchUser.Text.Trim();
            bool isStrNullOrEmpty = string.IsNullOrEmpty(str);
            if (isStrNullOrEmpty)
            {
                // Text that is only whitespace changes nothing, so the previous view stays.
                return;
            }

            isShowAllReport = false;
            List<Report> list = new List<Report>();
            // Matches when OperatorID or SuspecterID starts with the text, using culture-sensitive
            // StartsWith; for example, "10" matches IDs "1024" and "105". The handled/unhandled
            // filter is not applied to search results.
            foreach (Report report in reports ?? new List<Report>())
            {
                var a = report.OperatorID.StartsWith(str);
                if (!(a || report.SuspecterID.StartsWith(str)))
                {
                    continue;
                }

                list.Add(report);
            }

            searchReport = ConvertToReports(list);

            ReportRender_UISafe(0);
        }

        private void Cell_MouseEnter(object sender, MouseEventArgs e)
        {
            Grid grid = (Grid)sender;
            ReportPlus report = (ReportPlus)grid.DataContext;
            // Expects the cell Grid's first child to be a ContentPresenter whose Content is a
            // TextBlock; any other layout throws an invalid cast.
            ContentPresenter contentPresenter = (ContentPresenter)grid.Children[0];
            TextBlock textBlock = (TextBlock)contentPresenter.Content;
            textBlock.ToolTip = report.Comment2;
        }
    }
}
