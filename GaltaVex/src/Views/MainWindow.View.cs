/*
 * Builds and maintains the main window's view: it sets up the left-hand list controls, binds a
 * MainViewModel carrying the current user's head image and menu selection, and switches the
 * right-hand pane between chat content and settings pages. InitView drives startup. It calls
 * BindSource before MyInfoChange_NotifyWindowUiSafe, because the latter reads DataContext as a
 * MainViewModel. The fields LeftListControl, contentCopy, isSystemSet and PageDataContext are
 * shared by the menu handlers. SwitchEndMenu stores the right pane's content when settings are
 * entered, and SwitchFirstThreeMenu puts it back.
 */
using ESBasic;
using ESBasic.Loggers;
using EvteMex;
using GaltaVex.Controls;
using GaltaVex.ViewModels;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using TalkBase;
using TalkBase.Client;
using TalkBase.Client.Application;
using static GaltaVex.GlobalResourceManager;

namespace GaltaVex.Views
{
	/// <summary>
	/// MainWindow.xaml 的交互逻辑
	/// </summary>
	public partial class MainWindow : Window, IUnitInfoProvider, ITwinkleNotifySupporter
	{
		/// <summary>
		/// Shows a wait cursor, initializes the list boxes and binding, then picks the starting
		/// left pane; any exception is logged and shown in a message box.
		/// </summary>
		private void InitView()
		{
			try
			{
				base.Cursor = Cursors.Wait;
				Thread.Sleep(100);
				toolTip1 = new System.Windows.Forms.ToolTip();
				friendListBox.Initialize();
				orgViewBox.Initialize(resourceCenter, this, initUser: true);
				groupListBox.Initialize();
				// The recent list starts as the active left control; later code collapses whatever
				// is stored here before showing another list.
				LeftListControl = recentListBox;
				ShowLatestStatus();
				BindSource();
				InitializeFinished();
				MyInfoChange_NotifyWindowUiSafe();
				base.Cursor = Cursors.Arrow;
				// Example: not the first login after registering and 0 recent items, so the friend
				// list is shown, FriendBtn is checked and RecentBtn is unchecked.
				if (!isFirstLogin2Register && recentListBox.Items.Count < 1)
				{
					Click_Open_FriendListBox(null, null);
					if (LeftListControl != null)
					{
						LeftListControl.Visibility = Visibility.Collapsed;
					}
					friendListBox.Visibility = Visibility.Visible;
					LeftListControl = friendListBox;
					RecentBtn.IsChecked = false;
					FriendBtn.IsChecked = true;
					settingControl.Visibility = Visibility.Collapsed;
				}
				// Reached only when every step above succeeded.
				noty = new NotifyControl();
			}
			catch (Exception ex)
			{
				GlobalResourceManager.Logger.Log(ex, "MainWindow.InitView", ErrorLevel.Standard);
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Replaces the data context with a fresh view model whose unread counts start at 0.
		/// </summary>
		private void BindSource()
		{
			ZaltaVex currentUser = resourceCenter.ClientGlobalCache.CurrentUser;
			ImageSource headImageSource = (ImageSource)GlobalResourceManager.GetHeadImageSource(currentUser);
			MainViewModel mainViewModel = new MainViewModel();
			mainViewModel.HeadImage = headImageSource;
			mainViewModel.UnreadMessageCount = 0;
			mainViewModel.UnreadNotifyCount = 0;
			// Copies the selection from the previous PageDataContext before it is replaced below,
			// so the selected menu survives rebinding.
			mainViewModel.SelectedMenu = PageDataContext.SelectedMenu;
			head_Border.ToolTip = "ID: " + MyID + "\nName: " + App.ResourceCenter.ClientGlobalCache.CurrentUser.Name;
			base.DataContext = mainViewModel;
			PageDataContext = mainViewModel;
		}

		/// <summary>
		/// When called off the UI thread, re-enters itself through a synchronous Dispatcher.Invoke,
		/// so the cursor is only changed on the UI thread.
		/// </summary>
		private void InitializeFinished()
		{
			if (!base.Dispatcher.CheckAccess())
			{
				base.Dispatcher.Invoke(new CbGeneric(InitializeFinished));
				return;
			}
			base.Cursor = Cursors.Arrow;
		}

		public System.Drawing.Image GetHeadImage(IUnit unit)
		{
			if (unit.UnitType == UnitType.Group)
			{
				return null;
			}
			if (unit.UnitType == UnitType.Org)
			{
				return null;
			}
			return null;
		}

		/// <summary>
		/// Normal and Enterprise groups both give "Group", other group types give an empty string,
		/// and non-group units give null.
		/// </summary>
		public string GetCatalog(IUnit unit)
		{
			if (unit.UnitType == UnitType.Group)
			{
				IGroup group = (IGroup)unit;
				if (group.GroupType == GroupType.Normal)
				{
					return "Group";
				}
				if (group.GroupType == GroupType.Enterprise)
				{
					return "Group";
				}
				return "";
			}
			return null;
		}

		internal RecentListBox RecentListBox
		{
			get
			{
				return recentListBox;
			}
		}

		internal GroupListBox GroupListBox
		{
			get
			{
				return groupListBox;
			}
		}

		private void Button_WindowMin_Click(object sender, RoutedEventArgs e)
		{
			base.WindowState = WindowState.Minimized;
		}

		internal void MyInfoChange4OtherDevice()
		{
			// Routes the refresh through UiSafeInvoker, so this can be called from a non-UI
			// thread.
			GlobalResourceManager.UiSafeInvoker.ActionOnUI(new Action(MyInfoChange_NotifyWindowUiSafe));
		}

		/// <summary>
		/// Reloads the head image and tooltip from the current user, and re-initializes an
		/// UpdateUserInfoBox if one is showing so it reflects the changed data.
		/// </summary>
		private void MyInfoChange_NotifyWindowUiSafe()
		{
			ImageSource headImageSource = (ImageSource)GlobalResourceManager.GetHeadImageSource(App.ResourceCenter.ClientGlobalCache.CurrentUser);
			MainViewModel mainViewModel = base.DataContext as MainViewModel;
			mainViewModel.HeadImage = headImageSource;
			head_Border.ToolTip = "ID: " + MyID + "\nName: " + App.ResourceCenter.ClientGlobalCache.CurrentUser.Name;
			if (TalkCoumRight != null)
			{
				UpdateUserInfoBox updateUserInfoBox = TalkCoumRight.Content as UpdateUserInfoBox;
				if (updateUserInfoBox != null)
				{
					updateUserInfoBox.Initialize();
				}
			}
		}

		internal bool RightIsNoty()
		{
			object content = null;
			// Reads the pane on the application dispatcher synchronously, so callers on any thread
			// get the current content.
			Application.Current.Dispatcher.Invoke(new Action(() =>
			{
				content = TalkCoumRight.Content;
			}));
			if (content == null)
			{
				return false;
			}
			NotifyControl notifyControl = content as NotifyControl;
			if (notifyControl != null)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Hides every left list, shows the setting control, then opens the page for the first
		/// checked button, tested in a fixed order.
		/// </summary>
		internal void Click_Open_SettingControl(object sender, RoutedEventArgs e)
		{
			PageDataContext.SelectedMenu = "";
			// Saves the current right-pane content before a settings page replaces it.
			SwitchEndMenu();
			if (LeftListControl != null)
			{
				LeftListControl.Visibility = Visibility.Collapsed;
			}
			recentListBox.Visibility = Visibility.Collapsed;
			friendListBox.Visibility = Visibility.Collapsed;
			groupListBox.Visibility = Visibility.Collapsed;
			orgViewBox.Visibility = Visibility.Collapsed;
			settingControl.Visibility = Visibility.Visible;
			bool? isChecked = settingControl.mySelfBtn.IsChecked;
			if (isChecked.Value)
			{
				UpdateUserInfoBox updateUserInfoBox = new UpdateUserInfoBox();
				updateUserInfoBox.ShowRightNav();
				return;
			}
			isChecked = settingControl.notyRadioBtn.IsChecked;
			if (isChecked.Value)
			{
				settingControl.notyRadioBtn_PreviewMouseDown(null, null);
				return;
			}
			isChecked = settingControl.systemBtn.IsChecked;
			if (isChecked.Value)
			{
				SystemSettingBox systemSettingBox = new SystemSettingBox();
				systemSettingBox.ShowRightNav();
				return;
			}
			isChecked = settingControl.searchBtn.IsChecked;
			if (isChecked.Value)
			{
				GlobalSearch globalSearch = new GlobalSearch();
				globalSearch.ShowRightNav();
				return;
			}
			isChecked = settingControl.diskBtn.IsChecked;
			if (isChecked.Value)
			{
				settingControl.diskBtn_Checked(null, null);
				return;
			}
			isChecked = settingControl.CommondiskBtn.IsChecked;
			if (isChecked.Value)
			{
				settingControl.CommondiskBtn_Checked(null, null);
				return;
			}
			isChecked = settingControl.updatePassBtn.IsChecked;
			if (isChecked.Value)
			{
				UpdatePasswordBox updatePasswordBox = new UpdatePasswordBox();
				updatePasswordBox.ShowRightNav();
			}
		}

		/// <summary>
		/// Restores the content saved by SwitchEndMenu, reselects its chat through ChatFormId, and
		/// clears the saved copy and isSystemSet so the next visit to settings saves afresh.
		/// </summary>
		private void SwitchFirstThreeMenu()
		{
			if (contentCopy != null)
			{
				TalkCoumRight.Content = contentCopy;
				IOwnerChatForm ownerChatForm = contentCopy as IOwnerChatForm;
				if (ownerChatForm != null)
				{
					PageDataContext.SelectedMenu = ownerChatForm.ChatFormId();
				}
				GroupChatBox groupChatBox = contentCopy as GroupChatBox;
				if (groupChatBox != null)
				{
					SetMaxWidth();
				}
				contentCopy = null;
			}
			isSystemSet = false;
		}

		private void SwitchEndMenu()
		{
			// Saves only on the first entry into settings. Repeated settings clicks keep the
			// original chat content instead of overwriting it with a settings page.
			if (!isSystemSet)
			{
				object content = TalkCoumRight.Content;
				if (content != null)
				{
					contentCopy = content;
				}
				isSystemSet = true;
			}
		}
	}
}
