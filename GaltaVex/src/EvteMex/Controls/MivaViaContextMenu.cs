/*
 * Builds one shared WPF ContextMenu, with items for recall, copy, quote, forward, save-as and
 * delete, and forwards each item's Click and the menu's LostFocus to the object stored by
 * SetHandler, cast to IMivaViaContextMenuHandler. Callers set the handler, choose which items are
 * visible for the current target, then call Show. All state is static, so every caller shares the
 * same menu, items and handler.
 */
#region using

using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

#endregion

namespace EvteMex.Controls;

#region Define C# Class MivaViaContextMenu

internal class MivaViaContextMenu
{
    #region Fields

    /// <summary>
    /// The one menu instance for the whole process; each Show reopens this same object, so item
    /// visibility left over from the previous Show stays until it is set again.
    /// </summary>
    private static ContextMenu Menu;

    /// <summary>
    /// Typed as object, but every click and LostFocus casts it to IMivaViaContextMenuHandler.
    /// SetHandler must be given such a handler before the menu is used, or the cast or call throws.
    /// </summary>
    private static object Handler;

    /// <summary>
    /// Kept as fields so the Set...ItemVisiable methods can reach them; the delete item exists only
    /// as a constructor local, so nothing can hide it and it is always shown.
    /// </summary>
    private static MenuItem MenuItemRecall;
    private static MenuItem MenuItemCopy;
    private static MenuItem MenuItemForWard;
    private static MenuItem MenuItemQuote;
    private static MenuItem MenuItemSaveCopyAs;

    #endregion

    /// <summary>
    /// Runs once, before any static member is first used, so the menu and items exist before any
    /// setter or Show; it leaves Handler unset.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    static MivaViaContextMenu()
    {
        Menu = new ContextMenu();
        Menu.FontStyle = FontStyles.Normal;

        #region Copy

        MenuItemCopy = new MenuItem();
        MenuItemCopy.Header = "复制";
        MenuItemCopy.Click += MenuItema_Click;

        #endregion

        #region Quote

        MenuItemQuote = new MenuItem();
        MenuItemQuote.Header = "引用";
        MenuItemQuote.Click += MenuItemb_Click;

        #endregion

        #region ForWard

        MenuItemForWard = new MenuItem();
        MenuItemForWard.Header = "转发";
        MenuItemForWard.Click += MenuItemc_Click;

        #endregion

        #region SaveCopyAs

        MenuItemSaveCopyAs = new MenuItem();
        MenuItemSaveCopyAs.Header = "另存为...";
        MenuItemSaveCopyAs.Click += MenuItemf_Click;

        #endregion

        #region Add SubMenus To Menu

        Menu.Items.Add(MenuItemCopy);
        Menu.Items.Add(MenuItemQuote);
        Menu.Items.Add(MenuItemForWard);
        Menu.Items.Add(MenuItemSaveCopyAs);

        #endregion

        #region Delete Local Message

        var menuItemDelete = new MenuItem();
        menuItemDelete.Header = "删除本地消息";
        menuItemDelete.Click += MenuItemd_Click;
        Menu.Items.Add(menuItemDelete);

        #endregion

        #region Recall

        MenuItemRecall = new MenuItem();
        MenuItemRecall.Header = "撤回";
        MenuItemRecall.Click += MenuIteme_Click;
        // Inserted at index 0 after the other five were appended, so the final order is recall,
        // copy, quote, forward, save as, delete.
        Menu.Items.Insert(0, MenuItemRecall);

        #endregion

        #region Register Event Handler

        // This also goes through the handler cast, so a handler is needed even when the menu
        // closes without a click.
        Menu.LostFocus += Menu_LostFocus;

        #endregion
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void Menu_LostFocus(object sender, RoutedEventArgs e) => ((IMivaViaContextMenuHandler)Handler).OnLostFocus();

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void MenuItemf_Click(
        object sender,
        RoutedEventArgs e) => ((IMivaViaContextMenuHandler)Handler).onSaveCopyAs();

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void MenuIteme_Click(object sender, RoutedEventArgs e) => ((IMivaViaContextMenuHandler)Handler).OnRecall();

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void MenuItemd_Click(object sender, RoutedEventArgs e) => ((IMivaViaContextMenuHandler)Handler).OnDeleteMsg();

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void MenuItemc_Click(
        object sender,
        RoutedEventArgs e) => ((IMivaViaContextMenuHandler)Handler).OnForwarding();

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void MenuItemb_Click(object sender, RoutedEventArgs e) => ((IMivaViaContextMenuHandler)Handler).OnQuote();

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void MenuItema_Click(object sender, RoutedEventArgs e) => ((IMivaViaContextMenuHandler)Handler).OnCopy();

    #region Methods

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void SetHandler(object _handler)
    {
        // Replaces any earlier handler; because the field is static, the most recent caller
        // receives all later clicks and focus loss.
        Handler = _handler;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void Show()
    {
        // Focuses the menu before opening it; the LostFocus subscription from the static
        // constructor then reports to the handler when focus leaves.
        Menu.Focus();
        Menu.IsOpen = true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void SetRecallItemVisiable(bool recall)
    {
        // Collapsed rather than Hidden, so a hidden item leaves no empty row in the menu.
        MenuItemRecall.Visibility = recall ? Visibility.Visible : Visibility.Collapsed;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void SetCopyItemVisiable(bool text)
    {
        MenuItemCopy.Visibility = text ? Visibility.Visible : Visibility.Collapsed;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void SetForWardItemVisiable(bool forward)
    {
        MenuItemForWard.Visibility = forward ? Visibility.Visible : Visibility.Collapsed;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void SetQuoteItemVisiable(bool quote)
    {
        MenuItemQuote.Visibility = quote ? Visibility.Visible : Visibility.Collapsed;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void SetSaveCopyAsItemVisiable(bool save)
    {
        MenuItemSaveCopyAs.Visibility = save ? Visibility.Visible : Visibility.Collapsed;
    }

    #endregion

    /// <summary>
    /// Does nothing; every member is static, so any instance created here shares the same menu and
    /// handler.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public MivaViaContextMenu()
    {
    }
}

#endregion
