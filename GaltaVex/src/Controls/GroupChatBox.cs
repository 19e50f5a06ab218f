/*
 * Gives the group chat control a set of static helpers, most of which take their operands as
 * object, cast them to one concrete type and make a single call, property read or property write
 * on it. Reference results come back typed as object, so callers cast again before using them.
 * Every helper carries NoInlining, so the JIT keeps each one as its own call frame. The helpers
 * hold no state, and a wrongly typed argument fails with an InvalidCastException at the cast
 * rather than inside the target.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections;
using System.Threading;
using System.Windows.Threading;

using OMCS.Passive;
using TalkBase;
using TalkBase.Client.Application;
using ESFramework;
using ESBasic.ObjectManagement.Managers;

using EvteMex;

using GaltaVex;
using GaltaVex.Controller;
using GaltaVex.Models;
using GaltaVex.Views;
using ESBasic.Security;
using ESBasic.Helpers;
using TalkBase.Client;
using System.Windows.Shapes;

namespace GaltaVex.Controls
{
    public partial class GroupChatBox : UserControl, IGroupChatForm<ZaltaVex>, IChatForm<ZaltaVex>, IOwnerChatForm
    {
        /// <summary>
        /// Releases a lock taken with Monitor.Enter on the same object. It throws
        /// SynchronizationLockException when the calling thread does not own that lock, so it must
        /// run on the entering thread and once per Enter.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ExitMonitor(object a)
        {
            Monitor.Exit(a);
        }

        /// <summary>
        /// Empties the ObjectManager of FriendListModel entries keyed by string. Any other argument
        /// type fails at the cast.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ClearFriendListManager(object a)
        {
            ((ObjectManager<string, FriendListModel>)a).Clear();
        }

        /// <summary>
        /// A null group passes the cast and then throws NullReferenceException on the property
        /// read.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetGroupMemberCount(object a)
        {
            return ((GroupBase)a).MemberCount;
        }

        /// <summary>
        /// Returns false once the sequence is exhausted. For an empty collection the first call
        /// already returns false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool MoveNextEnumerator(object a)
        {
            return ((IEnumerator)a).MoveNext();
        }

        /// <summary>
        /// Accepts any IDisposable, not only enumerators. The cast throws for objects that do not
        /// implement IDisposable, so callers must check before disposing an enumerator of unknown
        /// type.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void DisposeObject(object a)
        {
            ((IDisposable)a).Dispose();
        }

        /// <summary>
        /// Reads UserStatus, which is a different member from the UserState read by GetUserState.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static UserStatus GetUserStatus(object a)
        {
            return ((UserBase)a).UserStatus;
        }

        /// <summary>
        /// Passes the second argument as the string key to IsInHisBlackList and returns its answer
        /// unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ClientIsInHisBlackList(object a, object b)
        {
            return ((IClientOutter)a).IsInHisBlackList((string)b);
        }

        /// <summary>
        /// Casts the second argument to IUnit, so a null unit reaches PrepairUnit as null. The bool
        /// comes straight from the cache.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool CachePrepairUnit(object a, object b)
        {
            return ((BaseGlobalCache<ZaltaVex, OrayGroup, OrayOrganization>)a).PrepairUnit((IUnit)b);
        }

        /// <summary>
        /// Targets the same generic cache type that CachePrepairUnit casts to, so both helpers
        /// accept the same cache object.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void CacheCancelPrepairUnit(object a, object b)
        {
            ((BaseGlobalCache<ZaltaVex, OrayGroup, OrayOrganization>)a).CancelPrepairUnit((IUnit)b);
        }

        /// <summary>
        /// Directory.Exists returns false instead of throwing for null, empty or malformed paths
        /// and for paths the process cannot access.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool DirectoryExists(object a)
        {
            return System.IO.Directory.Exists((string)a);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ClientAddNotDisturb(object a, object b)
        {
            ((IClientOutter)a).AddNotDisturb((string)b);
        }

        /// <summary>
        /// Calls RecentListBox.FillColorBack with the string key.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void RecentListUpdateDisturb(object a, object b)
        {
            ((RecentListBox)a).FillColorBack((string)b);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ClientRemoveNotDisturb(object a, object b)
        {
            ((IClientOutter)a).RemoveNotDisturb((string)b);
        }

        /// <summary>
        /// Calls FillColor and passes the isAdd flag through untouched.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void RecentListUpdateUnitIndex(object a, object b, bool isAdd)
        {
            ((RecentListBox)a).FillColor((string)b, isAdd);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ClientRemoveTopChat(object a, object b)
        {
            ((IClientOutter)a).RemoveTopChat((string)b);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ClientAddTopChat(object a, object b)
        {
            ((IClientOutter)a).AddTopChat((string)b);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ClientDeleteGroup(object a, object b)
        {
            ((IClientOutter)a).DeleteGroup((string)b);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ClientQuitGroup(object a, object b)
        {
            ((IClientOutter)a).QuitGroup((string)b);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void GroupListRemoveGroup(object a, object b)
        {
            ((GroupListBox)a).RemoveGroup((string)b);
        }

        /// <summary>
        /// Returns the window's RecentListBox as object, so the result can go straight into the
        /// RecentList helpers in this class.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetRecentListBox(object a)
        {
            return ((MainWindow)a).RecentListBox;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void RecentListRemoveUnit(object a, object b)
        {
            ((RecentListBox)a).RemoveUnit((string)b);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ControllerCloseForm(object a, object b)
        {
            ((IChatFormController)a).CloseForm((string)b);
        }

        /// <summary>
        /// VerticalOffset is measured in device-independent units from the top of the scrolled
        /// content, so 0 means scrolled fully to the top.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static double GetVerticalOffset(object a)
        {
            return ((System.Windows.Controls.ScrollChangedEventArgs)a).VerticalOffset;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetBusinessInfo(object a)
        {
            return ((TalkBase.GroupBase)a).BusinessInfo;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void MainWindowSwitchPlayer(object a, object b)
        {
            ((MainWindow)a).SwitchPalyer((string)b);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetHeader(object a)
        {
            return ((System.Windows.Controls.HeaderedItemsControl)a).Header;
        }

        /// <summary>
        /// The three strings are passed in order and the minutes value goes through unchanged. No
        /// range check happens here.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ClientSetGroupBan4User(object a, object b, object e, object f, double minutes)
        {
            ((IClientOutter)a).SetGroupBan4User((string)b, (string)e, (string)f, minutes);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ClientRemoveGroupBan4User(object a, object b, object e)
        {
            ((IClientOutter)a).RemoveGroupBan4User((string)b, (string)e);
        }

        /// <summary>
        /// ItemsSource stays null unless a collection was bound or assigned, even when Items holds
        /// entries added directly.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetItemsSource(object a)
        {
            return ((System.Windows.Controls.ItemsControl)a).ItemsSource;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static TalkBase.UserState GetUserState(object a)
        {
            return ((UserBase)a).UserState;
        }

        /// <summary>
        /// Setting true shows the ContextMenu at its placement target, and false closes it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetContextMenuOpen(object a, bool b)
        {
            ((System.Windows.Controls.ContextMenu)a).IsOpen = b;
        }

        /// <summary>
        /// Together with MoveNextEnumerator, GetEnumeratorCurrent and DisposeObject, this walks any
        /// non-generic IEnumerable. Get the enumerator here, call MoveNext, read Current only after
        /// MoveNext returned true, and then dispose.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetEnumeratorOf(object a)
        {
            return ((System.Collections.IEnumerable)a).GetEnumerator();
        }

        /// <summary>
        /// Current is defined only after MoveNext has returned true. Value-type elements arrive
        /// boxed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetEnumeratorCurrent(object a)
        {
            return ((System.Collections.IEnumerator)a).Current;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetItems(object a)
        {
            return ((System.Windows.Controls.ItemsControl)a).Items;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetItemContainerGenerator(object a)
        {
            return ((System.Windows.Controls.ItemsControl)a).ItemContainerGenerator;
        }

        /// <summary>
        /// ContainerFromItem returns null when no container has been generated for the item. This
        /// happens when the item is scrolled out of a virtualizing panel or is not in the control.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetContainerFromItem(object a, object b)
        {
            return ((ItemContainerGenerator)a).ContainerFromItem(b);
        }

        /// <summary>
        /// A null container from GetContainerFromItem throws NullReferenceException here, so a null
        /// check is needed between the two calls.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetTreeViewItemSelected(object a, bool b)
        {
            ((TreeViewItem)a).IsSelected = b;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ClientSetGroupAdmin(object a, object b, object e, bool isAdd)
        {
            ((IClientOutter)a).SetGroupAdmin((string)b, (string)e, isAdd);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsAdminOption(object a)
        {
            return ((InitialOptions)a).IsAdmin;
        }

        /// <summary>
        /// Forwards the flag to ExtenseMethod.GetVisibility and returns its result.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static Visibility ToVisibility(bool b)
        {
            return ExtenseMethod.GetVisibility(b);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetHeader(object a, object b)
        {
            ((System.Windows.Controls.HeaderedItemsControl)a).Header = b;
        }

        /// <summary>
        /// Returns the int result of IsBlackList4TheGroup with both strings passed in order.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GroupListIsBlackList4TheGroup(object a, object b, object e)
        {
            return ((GroupListBox)a).IsBlackList4TheGroup((string)b, (string)e);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetAllGroupBanTurnOffImage()
        {
            return GaltaVex.Properties.Resources.allGroupBanTurnOff;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetGroupCreaterImage()
        {
            return GaltaVex.Properties.Resources.GroupCreater;
        }

        /// <summary>
        /// The value must already be a WPF ImageSource. ConvertImage in this class is the helper
        /// that accepts a System.Drawing.Image.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetGroupMemberTokenImg(object a, object b)
        {
            ((ZaltaVexPlus)a).GroupMemberTokenImg = (System.Windows.Media.ImageSource)b;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetGroupAdminImage()
        {
            return GaltaVex.Properties.Resources.GroupAdmin;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetBannedTokenImg(object a, object b)
        {
            ((ZaltaVexPlus)a).BannedTokenImg = (System.Windows.Media.ImageSource)b;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void MainWindowLiveUiSet(object a, Visibility visibility)
        {
            ((MainWindow)a).LiveUiSet(visibility);
        }

        /// <summary>
        /// ToolTip is typed object and may hold a string, a ToolTip or any other content.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetToolTip(object a)
        {
            return ((System.Windows.FrameworkElement)a).ToolTip;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ClientSetAllGroupBan(object a, object b)
        {
            ((IClientOutter)a).SetAllGroupBan((string)b);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ClientRemoveAllGroupBan(object a, object b)
        {
            ((IClientOutter)a).RemoveAllGroupBan((string)b);
        }

        /// <summary>
        /// Hands the argument to GlobalResourceManager.UiSafeInvoker.ActionOnUI unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void InvokeActionOnUI(object a)
        {
            GlobalResourceManager.UiSafeInvoker.ActionOnUI(a);
        }

        /// <summary>
        /// FrameworkElement.Name is an empty string when no name was set, not null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetElementName(object a)
        {
            return ((System.Windows.FrameworkElement)a).Name;
        }

        /// <summary>
        /// Process.Start can return null when no new process is started, for example when an
        /// already running process handles the file.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object StartProcess(object a)
        {
            return System.Diagnostics.Process.Start((string)a);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ClientChangeIsPrivate(object a, object b, bool isPrivate)
        {
            ((IClientOutter)a).ChangeIsPrivate((string)b, isPrivate);
        }

        /// <summary>
        /// For example, new GridLength(0) collapses the row, while GridLength.Auto sizes it to its
        /// content.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetRowHeight(object a, GridLength b)
        {
            ((RowDefinition)a).Height = b;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetCurrentDomain()
        {
            return System.AppDomain.CurrentDomain;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetBaseDirectory(object a)
        {
            return ((System.AppDomain)a).BaseDirectory;
        }

        /// <summary>
        /// Creates every missing parent directory along the path. It does nothing when the
        /// directory already exists.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object CreateDirectory(object a)
        {
            return System.IO.Directory.CreateDirectory((string)a);
        }

        /// <summary>
        /// Fills placeholders {0} to {2}; for example "{0}-{1}-{2}" with "a", 7 and "b" gives
        /// "a-7-b". A format that references {3} throws FormatException.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object FormatString(object a, object b, object e, object f)
        {
            return string.Format((string)a, (object)b, (object)e, (object)f);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetFileDirectory(object a)
        {
            return ((System.IO.FileInfo)a).Directory;
        }

        /// <summary>
        /// Exists is cached by the FileSystemInfo object. After DirectoryInfo.Create it can still
        /// report the old value until Refresh is called.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool FileSystemInfoExists(object a)
        {
            return ((System.IO.FileSystemInfo)a).Exists;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void CreateDirectoryInfo(object a)
        {
            ((System.IO.DirectoryInfo)a).Create();
        }

        /// <summary>
        /// Writers created with this encoding emit a UTF-8 byte-order mark at the start of a new
        /// stream.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetUtf8Encoding()
        {
            return System.Text.Encoding.UTF8;
        }

        /// <summary>
        /// Appends Environment.NewLine after the text.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void WriteLineToWriter(object a, object b)
        {
            ((System.IO.TextWriter)a).WriteLine((string)b);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static DateTime GetMobileOfflineTime(object a)
        {
            return ((UserBase)a).MobileOfflineTime;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static DateTime GetPcOfflineTime(object a)
        {
            return ((UserBase)a).PcOfflineTime;
        }

        /// <summary>
        /// The comparison is strict, so equal times give false. DateTime comparison looks only at
        /// ticks and ignores Kind.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsLaterThan(DateTime a, DateTime b)
        {
            return a > b;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object ConcatStrings(object a)
        {
            // Null elements count as empty, so {"a", null, "b"} gives "ab". A null array throws
            // ArgumentNullException.
            return string.Concat((string[])a);
        }

        /// <summary>
        /// For a StreamWriter, Close flushes buffered text before releasing the writer.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void CloseWriter(object a)
        {
            ((System.IO.TextWriter)a).Close();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void CloseStream(object a)
        {
            ((System.IO.Stream)a).Close();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetFolderPath(Environment.SpecialFolder a)
        {
            // Returns an empty string when the special folder does not exist on this system.
            return System.Environment.GetFolderPath(a);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetFileName(object a)
        {
            // For example, a path ending in "dir\name.txt" gives "name.txt". A path ending in a
            // separator gives an empty string.
            return System.IO.Path.GetFileName((string)a);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetPathToSave(object a, object b, object e)
        {
            // Passes the three strings in order to FileHelper.GetPathToSave.
            return ESBasic.Helpers.FileHelper.GetPathToSave((string)a, (string)b, (string)e);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void CopyFile(object a, object b)
        {
            // This overload does not overwrite, so an existing destination file causes an
            // IOException.
            System.IO.File.Copy((string)a, (string)b);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void DeleteFile(object a)
        {
            // A missing file is not an error, but a missing directory in the path throws
            // DirectoryNotFoundException.
            System.IO.File.Delete((string)a);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ClientDeleteGroupBlacklist(object a, int autoID)
        {
            ((IClientOutter)a).DeleteGroupBlacklist(autoID);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ChatPanelPrivateChat(object a, object b)
        {
            ((ChatPanel)a).PrivateChat((string)b);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object ConvertImage(object a)
        {
            // Converts a System.Drawing.Image through ImageHelper.Convert and returns the result
            // as object.
            return ESBasic.Helpers.ImageHelper.Convert((System.Drawing.Image)a);
        }

        /// <summary>
        /// Sends the image bytes unchanged with the string key to ChangeGroupHeadImage.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ClientChangeGroupHeadImage(object a, object b, object e)
        {
            ((IClientOutter)a).ChangeGroupHeadImage((string)b, (byte[])e);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void LoadComponentFromUri(object a, object b)
        {
            // LoadComponent with a component expects a relative URI and throws ArgumentException
            // for an absolute one.
            System.Windows.Application.LoadComponent(a, (System.Uri)b);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object CreateDelegateFor(Type a, object b, object e)
        {
            // Binds to the instance method named by the third argument on the target. It throws
            // ArgumentException when no method with a matching signature exists.
            return Delegate.CreateDelegate(a, b, (string)e);
        }

        /// <summary>
        /// None of these event helpers removes a handler. Subscribing the same delegate twice makes
        /// it run twice per event.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void AddMouseDownHandler(object a, object b)
        {
            ((UIElement)a).MouseDown += (MouseButtonEventHandler)b;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void AddMouseRightButtonUpHandler(object a, object b)
        {
            ((UIElement)a).MouseRightButtonUp += (MouseButtonEventHandler)b;
        }

        /// <summary>
        /// The delegate type must match the routed event's handler type, or AddHandler throws. This
        /// overload skips events already marked handled.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void AddRoutedHandler(object a, object b, object e)
        {
            ((UIElement)a).AddHandler((RoutedEvent)b, (Delegate)e);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void AddButtonClickHandler(object a, object b)
        {
            ((System.Windows.Controls.Primitives.ButtonBase)a).Click += (RoutedEventHandler)b;
        }

        /// <summary>
        /// The Preview events tunnel from the root before the bubbling MouseDown and MouseUp
        /// events, so these handlers run first.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void AddPreviewMouseDownHandler(object a, object b)
        {
            ((UIElement)a).PreviewMouseDown += (MouseButtonEventHandler)b;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void AddPreviewMouseUpHandler(object a, object b)
        {
            ((UIElement)a).PreviewMouseUp += (MouseButtonEventHandler)b;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void AddMenuItemClickHandler(object a, object b)
        {
            ((System.Windows.Controls.MenuItem)a).Click += (RoutedEventHandler)b;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void AddPreviewMouseLeftButtonDownHandler(object a, object b)
        {
            ((UIElement)a).PreviewMouseLeftButtonDown += (MouseButtonEventHandler)b;
        }

        /// <summary>
        /// Focus returns true only when keyboard focus actually moved to the element. It returns
        /// false for elements that are not focusable or not visible.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool FocusElement(object a)
        {
            return ((UIElement)a).Focus();
        }
    }
}
