/*
 * Builds one shared WPF context menu for a member's avatar in a group, offering six actions. The
 * static constructor creates the items once, wires each Click and adds them in creation order.
 * Every click is passed on to the object last given to SetHandler, cast to HeadContextMenuHandler2
 * at click time. As a result, an unset handler throws NullReferenceException and one of the wrong
 * type throws InvalidCastException, but only when an item is clicked.
 */
using System.Windows.Controls;
using System.Windows;

namespace GaltaVex.Controls
{
    class HeadContextMenu
    {
        private static object Handler;

        /// <summary>
        /// The menu is shared by every caller, so visibility set for one member carries over to the
        /// next Show unless it is set again.
        /// </summary>
        private static object Menu;
        private static object MenuItemBanned;
        private static object MenuItemCancelBanned;
        private static object MenuItemSetManagement;
        private static object MenuItemCancelSetManagement;
        /// <summary>
        /// No method here changes the visibility of MenuItemGroupAt or MenuItemReport, so they stay
        /// visible on every Show.
        /// </summary>
        private static object MenuItemGroupAt;
        private static object MenuItemReport;

        static HeadContextMenu()
        {
            Menu = new ContextMenu();
            ((ContextMenu)Menu).FontStyle = FontStyles.Normal;
            MenuItemBanned = new MenuItem();
            ((MenuItem)MenuItemBanned).Header = "全员禁言";
            ((MenuItem)MenuItemBanned).Click += MenuItema_Click;
            MenuItemCancelBanned = new MenuItem();
            ((MenuItem)MenuItemCancelBanned).Header = "取消全员禁言";
            ((MenuItem)MenuItemCancelBanned).Click += MenuItemb_Click;
            MenuItemSetManagement = new MenuItem();
            ((MenuItem)MenuItemSetManagement).Header = "设为管理员";
            ((MenuItem)MenuItemSetManagement).Click += MenuItemc_Click;
            MenuItemCancelSetManagement = new MenuItem();
            ((MenuItem)MenuItemCancelSetManagement).Header = "取消管理员";
            ((MenuItem)MenuItemCancelSetManagement).Click += MenuItemd_Click;
            MenuItemGroupAt = new MenuItem();
            ((MenuItem)MenuItemGroupAt).Header = "Ta的群名片";
            ((MenuItem)MenuItemGroupAt).Click += MenuIteme_Click;
            MenuItemReport = new MenuItem();
            ((MenuItem)MenuItemReport).Header = "举报";
            ((MenuItem)MenuItemReport).Click += MenuItemf_Click;

            ((ItemCollection)(((ContextMenu)Menu).Items)).Add(MenuItemBanned);
            ((ItemCollection)(((ContextMenu)Menu).Items)).Add(MenuItemCancelBanned);
            ((ItemCollection)(((ContextMenu)Menu).Items)).Add(MenuItemSetManagement);
            ((ItemCollection)(((ContextMenu)Menu).Items)).Add(MenuItemCancelSetManagement);
            ((ItemCollection)(((ContextMenu)Menu).Items)).Add(MenuItemGroupAt);
            ((ItemCollection)(((ContextMenu)Menu).Items)).Add(MenuItemReport);
        }
        /// <summary>
        /// Each click method calls the handler method that matches its item as wired in the static
        /// constructor; for example, MenuItema_Click belongs to MenuItemBanned.
        /// </summary>
        private static void MenuItema_Click(object sender, object e)
        {
            ((HeadContextMenuHandler2)Handler).OnBanned();
        }
        private static void MenuItemb_Click(object sender, object e)
        {
            ((HeadContextMenuHandler2)Handler).OnCancelBanned();
        }
        private static void MenuItemc_Click(object sender, object e)
        {
            ((HeadContextMenuHandler2)Handler).OnSetManagement();
        }
        private static void MenuItemd_Click(object sender, object e)
        {
            ((HeadContextMenuHandler2)Handler).OnCancelSetManagement();
        }
        private static void MenuIteme_Click(object sender, object e)
        {
            ((HeadContextMenuHandler2)Handler).OnGroupAt();
        }
        private static void MenuItemf_Click(object sender, object e)
        {
            ((HeadContextMenuHandler2)Handler).OnReport();
        }

        /// <summary>
        /// Replaces any earlier handler. Set it before Show so clicks act on the current member.
        /// </summary>
        public static void SetHandler(object _handler)
        {
            Handler = _handler;
        }

        /// <summary>
        /// Opens the menu with each item's most recently set visibility.
        /// </summary>
        public static void Show()
        {
            ((ContextMenu)Menu).IsOpen = true;
        }

        /// <summary>
        /// The Banned and CancelBanned items are switched independently, and nothing here keeps
        /// them mutually exclusive, so the caller decides whether both, one or neither appear.
        /// </summary>
        public static void SetBannedItemVisible(bool banned)
        {
            ((UIElement)MenuItemBanned).Visibility = banned ? Visibility.Visible:Visibility.Collapsed;
        }
        public static void SetCancelBannedItemVisible(bool banned)
        {
            ((UIElement)MenuItemCancelBanned).Visibility = banned? Visibility.Visible:Visibility.Collapsed;
        }
        /// <summary>
        /// The same applies to SetManagement and CancelSetManagement. Collapsed removes the item
        /// from layout rather than leaving an empty row.
        /// </summary>
        public static void SetManagementItemVisible(bool management)
        {
            ((UIElement)MenuItemSetManagement).Visibility = management ? Visibility.Visible:Visibility.Collapsed;
        }
        public static void SetCancelManagementItemVisible(bool management)
        {
            ((UIElement)MenuItemCancelSetManagement).Visibility = management? Visibility.Visible:Visibility.Collapsed;
        }
    }
}
