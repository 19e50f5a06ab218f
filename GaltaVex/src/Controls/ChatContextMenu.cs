/*
 * Builds one shared WPF context menu for chat messages, offering six actions. The static
 * constructor creates every item once, wires each Click to a private method and adds the items to
 * the menu. Each click method passes the click on to whatever handler object was last given to
 * SetHandler, cast to ChatContextMenuHandler. Callers are expected to call SetHandler and the
 * Set…ItemVisible methods, then Show.
 */
using System.Windows.Controls;
using System.Windows;

namespace GaltaVex.Controls
{
    class ChatContextMenu
    {
        /// <summary>
        /// Stored as object and cast only when a click arrives. A handler of the wrong type fails
        /// with InvalidCastException, and an unset one fails with NullReferenceException, on the
        /// first click rather than in SetHandler.
        /// </summary>
        private static object Handler;

        /// <summary>
        /// The menu and its items exist once per process and are shared by every caller, so any
        /// visibility set for one message stays in effect until it is set again.
        /// </summary>
        private static object Menu;
        private static object MenuItemRecall;
        private static object MenuItemCopy;
        private static object MenuItemForWard;
        private static object MenuItemQuote;
        private static object MenuItemSaveCopyAs;
        private static object MenuItemDelete;

        /// <summary>
        /// Items appear in the order they are added, not the order they are created: Recall, Copy,
        /// Quote, Forward, SaveCopyAs, Delete.
        /// </summary>
        static ChatContextMenu()
        {
            Menu = new ContextMenu();
            ((ContextMenu)Menu).FontStyle = FontStyles.Normal;
            MenuItemRecall = new MenuItem();
            ((MenuItem)MenuItemRecall).Header = "撤回";
            ((MenuItem)MenuItemRecall).Click += MenuIteme_Click;


            MenuItemCopy = new MenuItem();
            ((MenuItem)MenuItemCopy).Header = "复制";
            ((MenuItem)MenuItemCopy).Click += MenuItema_Click;

            MenuItemForWard = new MenuItem();
            ((MenuItem)MenuItemForWard).Header = "转发";
            ((MenuItem)MenuItemForWard).Click += MenuItemc_Click;

            MenuItemQuote = new MenuItem();
            ((MenuItem)MenuItemQuote).Header = "引用";
            ((MenuItem)MenuItemQuote).Click += MenuItemb_Click;

            MenuItemSaveCopyAs = new MenuItem();
            ((MenuItem)MenuItemSaveCopyAs).Header = "另存副本为";
            ((MenuItem)MenuItemSaveCopyAs).Click += MenuItemf_Click;

            MenuItemDelete = new MenuItem();
            ((MenuItem)MenuItemDelete).Header = "删除";
            ((MenuItem)MenuItemDelete).Click += MenuItemd_Click;

            ((ItemCollection)(((ContextMenu)Menu).Items)).Add(MenuItemRecall);
            ((ItemCollection)(((ContextMenu)Menu).Items)).Add(MenuItemCopy);
            ((ItemCollection)(((ContextMenu)Menu).Items)).Add(MenuItemQuote);
            ((ItemCollection)(((ContextMenu)Menu).Items)).Add(MenuItemForWard);
            ((ItemCollection)(((ContextMenu)Menu).Items)).Add(MenuItemSaveCopyAs);

            ((ItemCollection)(((ContextMenu)Menu).Items)).Add(MenuItemDelete);

        }
        /// <summary>
        /// The letter suffixes of the click methods do not follow menu order. The static
        /// constructor pairs each one with its item; for example, MenuIteme_Click belongs to
        /// MenuItemRecall.
        /// </summary>
        private static void MenuItemf_Click(object sender, object e)
        {
            ((ChatContextMenuHandler)Handler).onSaveCopyAs();
        }
        private static void MenuIteme_Click(object sender, object e)
        {
            ((ChatContextMenuHandler)Handler).OnRecall();
        }
        private static void MenuItemd_Click(object sender, object e)
        {
            ((ChatContextMenuHandler)Handler).OnDelete();
        }
        private static void MenuItemc_Click(object sender, object e)
        {
            ((ChatContextMenuHandler)Handler).OnForwarding();
        }
        private static void MenuItemb_Click(object sender, object e)
        {
            ((ChatContextMenuHandler)Handler).OnQuote();
        }
        private static void MenuItema_Click(object sender, object e)
        {
            ((ChatContextMenuHandler)Handler).OnCopy();
        }

        /// <summary>
        /// Replaces any earlier handler. Call it before Show so that clicks reach the handler for
        /// the message now being acted on.
        /// </summary>
        public static void SetHandler(object _handler)
        {
            Handler = _handler;
        }

        /// <summary>
        /// Opens the shared menu with whatever visibility each item was last given, so set all six
        /// items before each call.
        /// </summary>
        public static void Show()
        {
            ((ContextMenu)Menu).IsOpen = true;
        }

        /// <summary>
        /// Collapsed, not Hidden, is used so that a switched-off item takes no space and leaves no
        /// blank row in the menu.
        /// </summary>
        public static void SetRecallItemVisible(bool recall)
        {
            ((UIElement)MenuItemRecall).Visibility = recall ? Visibility.Visible : Visibility.Collapsed;
        }

        public static void SetCopyItemVisible(bool text)
        {
            ((UIElement)MenuItemCopy).Visibility = text ? Visibility.Visible : Visibility.Collapsed;
        }

        public static void SetForWardItemVisible(bool forward)
        {
            ((UIElement)MenuItemForWard).Visibility = forward ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// The parameter is named save, but it controls the Delete item.
        /// </summary>
        public static void SetDeleteItemVisible(bool save)
        {
            ((UIElement)MenuItemDelete).Visibility = save ? Visibility.Visible : Visibility.Collapsed;
        }

        public static void SetQuoteItemVisible(bool quote)
        {
            ((UIElement)MenuItemQuote).Visibility = quote ? Visibility.Visible : Visibility.Collapsed;
        }

        public static void SetSaveCopyAsItemVisible(bool save)
        {
            ((UIElement)MenuItemSaveCopyAs).Visibility = save ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
