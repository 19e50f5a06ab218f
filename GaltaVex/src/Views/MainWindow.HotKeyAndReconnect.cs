/*
 * Handles the main window's global hotkey, requests to dissolve or leave a group, the close
 * button, the end of the first data load, and being forced offline or seeing this user's other
 * devices change. WndProc receives raw window messages and, through the chat form controller,
 * starts a screen capture in the selected chat, guarded by a lock flag that a timer tick clears.
 * Group chat boxes get their dissolve and leave handlers when the controller reports them created.
 * Both handlers check online status and the creator, ask the server, then clear the group from the
 * lists and the controller. After the cache's batch load, the view is built and pending server
 * work is requested.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using TalkBase;
using TalkBase.Client;
using TalkBase.Client.Application;

using EvteMex;
using GaltaVex.Controller;
using GaltaVex.Controls;
using GaltaVex.Helpers;
using GaltaVex.Models;
using GaltaVex.ViewModels;


using static GaltaVex.Views.MessageBoxWindow;

namespace GaltaVex.Views
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window, IUnitInfoProvider, ITwinkleNotifySupporter
	{
		#region 热键处理
		/// <summary>
		/// Timer tick handler that clears the hotkey lock so the next press is accepted; it also
		/// disables dTimer when that field is set.
		/// </summary>
		private void UnLockWndProc(object sender, EventArgs e)
		{
			LockWndProc = false;
			if (dTimer != null)
				dTimer.IsEnabled = false;
		}
		
		private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handle)
		{
			// Key carries the hotkey id from wParam; comparing it with HotKey_Event_Key means
			// other hotkeys registered on this window are ignored.
			int Key=0;

			IntPtr Ret_Value = IntPtr.Zero;
			Key = wParam.ToInt32();
			// Only the hotkey message acts, and only while a chat is open. Repeats are
			// dropped for 5 seconds after each accepted press.
			if (msg == 0x0312 && Key == HotKey_Event_Key && !string.IsNullOrEmpty(PageDataContext.FriendCurrentSelectID))
			{
				// While locked, the press is ignored and zero is returned.
				if (LockWndProc) return Ret_Value;

				// The lock is set before the capture starts, so repeats within five seconds are
				// dropped; a new timer is made for each accepted press.
				LockWndProc = true;
				LockWndProcTimer = new DispatcherTimer();
				LockWndProcTimer.Tick += new EventHandler(UnLockWndProc);
				LockWndProcTimer.Interval = new TimeSpan(0, 0, 5);
				LockWndProcTimer.Start();

				// The cast assumes the form for the selected unit implements IOwnerChatForm; if it
				// does not, an InvalidCastException escapes WndProc.
				var form = (IOwnerChatForm)chatFormController.GetForm(PageDataContext.FriendCurrentSelectID, true);
				// Captures the screen for the open chat's box. The box is created
				// first if it is not open yet.
				form.CaptureScreen(false);
			}
			// Zero is returned whether or not the message was acted on.
			return Ret_Value;
		}
		#endregion

		/// <summary>
		/// 将窗口宽度设为群列表宽度
		/// </summary>
		internal void SetMaxWidth()
		{
			this.Width = this.groupBoxWidth;
		}

		/// <summary>
		/// 将窗口宽度恢复为好友列表宽度
		/// </summary>
		internal void SetMinWidth()
		{
			this.Width = this.friendBoxWidth;
		}

		/// <summary>
		/// 聊天窗口创建后的处理
		/// </summary>
		/// <param name="form"></param>
		/// <param name="unit"></param>
		private void chatFormController_ChatFormCreated(UserControl form, IUnit unit)
		{
			// Users get no extra setup; only groups and other unit types continue.
			if (unit.UnitType == UnitType.User)
			{
				return;
			}

			// A unit that is neither a user nor a group is registered with the tray icon's twinkle
			// notifier instead of getting group handlers.
			if (unit.UnitType != UnitType.Group)
			{
				this.twinkleNotifyIcon1.AddTwinkleUnit(unit);
				return;
			}

			// If a group's form is not a GroupChatBox, no handlers are attached.
			GroupChatBox groupChatBox = form as GroupChatBox;
			if (groupChatBox != null)
			{
				groupChatBox.DeleteGroupClicked += GroupChatForm_DeleteGroupClicked;

				groupChatBox.ExitGroupClicked += this.groupChatForm_ExitGroupClicked;
			}
		}

		/// <summary>
		/// 解散群
		/// </summary>
		/// <param name="group"></param>
		private void GroupChatForm_DeleteGroupClicked(IGroup group)
		{
			try
			{
				// While offline the click is ignored, with no message or log line.
				bool isDisconnected = this.resourceCenter.ClientGlobalCache.CurrentUser.UserStatus == UserStatus.OffLine;
				if (isDisconnected)
				{
					return;
				}

				// Only the creator may dissolve; anyone else gets a log line and no dialog.
				bool notManager = group.CreatorID != this.MyID;
				if (notManager)
				{
					GlobalResourceManager.Logger.LogWithTime("只有群创建者才能解散群");
					return;
				}

				MessageBoxWindow msgBoxWnd = new MessageBoxWindow(string.Format(GlobalPara.Lang.Confirm_Delete_GroupName_GroupChat, group.Name),
					"", ButtonEnum.YesNo);
				bool? dialogResult = msgBoxWnd.ShowDialog();
				// Canceled when the dialog returned false or the chosen button is not Yes, so a
				// null dialog result with Yes still proceeds; the single & gives the same result
				// as && because both sides are bool.
				bool canceled = (dialogResult.GetValueOrDefault() == false & dialogResult.HasValue) || msgBoxWnd.ButtonResult != ButtonResult.Yes;
				if (canceled)
				{
					return;
				}

				// The server request goes first, then the group is removed from the group list,
				// the recent list and the chat controller, which both closes and deletes its form.
				this.resourceCenter.ClientOutter.DeleteGroup(group.ID);
				groupListBox.RemoveGroup(group.ID); recentListBox.RemoveUnit(group.ID);
				chatFormController.CloseForm(group.ID); chatFormController.DeleteForm(group.ID);
				GlobalResourceManager.Logger.LogWithTime(string.Format("已解散群：{0}", group.Name));
			}
			catch (Exception e)
			{
				// Any exception is logged and swallowed, so the user sees nothing.
				GlobalResourceManager.Logger.LogWithTime("DeleteSaleGroup:\r\n" + e.ToString());
			}
		}

		/// <summary>
		/// 退出群
		/// </summary>
		private void groupChatForm_ExitGroupClicked(string groupID)
		{
			try
			{
				bool isDisconnected = this.resourceCenter.ClientGlobalCache.CurrentUser.UserStatus == UserStatus.OffLine;
				if (isDisconnected)
				{
					return;
				}
				OrayGroup group = this.resourceCenter.ClientGlobalCache.GetGroup(groupID, false);
				// When the cache has no such group, or it has no members or lacks this user, the
				// group is only removed from the local lists and no server request is sent.
				bool notMember = group == null || group.MemberList.Count == 0 || !group.MemberList.Contains(this.MyID);
				if (notMember)
				{
					groupListBox.RemoveGroup(groupID); recentListBox.RemoveUnit(groupID);
				}
				else
				{
					// The creator is refused with a log line and no dialog.
					bool isManager = group.CreatorID == this.MyID;
					if (isManager)
					{
						GlobalResourceManager.Logger.LogWithTime("群创建者不能退出群");
						return;
					}

					MessageBoxWindow msgBoxWnd = new MessageBoxWindow(GlobalPara.Lang.ConfirmQuitGroup, string.Format(GlobalPara.Lang.ConfirmQuitGroupDetail, group.Name), ButtonEnum.YesNo);
					bool? dialogResult = msgBoxWnd.ShowDialog();
					bool canceled = (dialogResult.GetValueOrDefault() == false && dialogResult.HasValue) || msgBoxWnd.ButtonResult != ButtonResult.Yes;
					if (canceled)
					{
						return;
					}

					this.resourceCenter.ClientOutter.QuitGroup(group.ID);
					groupListBox.RemoveGroup(group.ID);
					recentListBox.RemoveUnit(group.ID);
					chatFormController.CloseForm(group.ID); chatFormController.DeleteForm(group.ID);
					GlobalResourceManager.Logger.LogWithTime(string.Format("已退出群：{0}", group.Name));
				}
			}
			catch (Exception e)
			{
				GlobalResourceManager.Logger.LogWithTime("DeleteSaleGroup:\r\n" + e.ToString());
			}
		}

		/// <summary>
		/// 关闭窗口
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Button_WindowClose_Click(object sender, RoutedEventArgs e)
		{
			// While the player video is shown, the close button switches the player instead of
			// closing.
			bool isShowPlay = false || this.IsShowPlayerVideo;
			if (isShowPlay)
			{
				this.SwitchPalyer(GlobalPara.ChatBroader_Key);
			}
			else
			{
				// With CloseExtClick set the window minimizes, otherwise it is hidden; in neither
				// case does the application exit.
				if (GlobalPara.CloseExtClick)
				{
					this.WindowState = WindowState.Minimized;
				}
				else
				{
					this.Hide();
				}
			}
		}

		private void ClientGlobalCache_BatchLoadCompleted()
		{
			// The pinned and do-not-disturb lists are read from the freshly loaded current user
			// before the bridge to the list boxes is built.
			this.topChatList = this.resourceCenter.ClientGlobalCache.CurrentUser.GetTopChatList();
			this.dontDisTurbList = this.resourceCenter.ClientGlobalCache.CurrentUser.GetNotDisurbList();
			event2ChatListBridge = new Event2ChatListBridge<ZaltaVex, OrayGroup, OrayOrganization>(this.resourceCenter, this.twinkleNotifyIcon1, this.friendListBox,
				this.groupListBox, this.recentListBox,this.orgViewBox);
			GlobalResourceManager.UiSafeInvoker.ActionOnUI(new Action(() =>
			{
				this.Topmost = false;
			}));
			this.LoadChatRecordWhenFirstLogin();
			// Dispatcher.Invoke runs synchronously, so the loading indicator is hidden and
			// InitView has finished before the steps below start.
			this.Dispatcher.Invoke(new Action(() =>
			{
				this.loadProcess.Visibility = Visibility.Collapsed;
				InitView();
			}));

			// DestructWindows gets a one-item list holding only the selected chat's ID.
			List<string> list = new List<string>()
			{
				this.PageDataContext.FriendCurrentSelectID
			};
			chatFormController.DestructWindows(list);
			// Offline messages, download retries and the current status are sent to the server
			// only after the view exists.
			this.resourceCenter.ClientOutter.RequestOfflineMessages();
			this.resourceCenter.ClientOutter.AllowRetryDownloads();
			this.resourceCenter.ClientOutter.ChangeMyStatus(this.resourceCenter.ClientGlobalCache.CurrentUser.UserStatus);
		}

		#region 断线重连

		/// <summary>
		/// 账号在别处登录被挤下线
		/// </summary>
		private void BasicOutter_BeingPushedOut()
		{
			// The reconnecting flag is cleared before the user is sent back to login.
			this.reconnecting = false;

			// Invoke blocks the calling thread until the dialog is closed and ReloadLogin has run
			// on the UI thread.
			this.Dispatcher.Invoke(new Action(delegate
			{
				MessageBoxWindow info = new MessageBoxWindow("账号被挤掉，请重新登录");
				info.ShowDialog();
				this.ReloadLogin();
			}));
		}

		void BasicOutter_BeingKickedOut()
		{
			this.reconnecting = false;
			GlobalResourceManager.Logger.LogWithTime("账号被踢下线");
			this.Dispatcher.Invoke(new Action(delegate
			{
				MessageBoxWindow info = new MessageBoxWindow("账号无效");
				info.ShowDialog();
				this.ReloadLogin();
			}));
		}

		/// <summary>
		/// 监控设备网络状态(手机端)
		/// </summary>
		/// <param name="clientType"></param>
		private void BasicOutter_MyDeviceOffline(ESFramework.ClientType clientType)
		{
			// If this user is not in the friend list cache, nothing changes.
			ZaltaVexPlus user = this.friendListBox.FindUser4Cache(MyID);
			if (user == null)
				return;
			// clientType is not used; the flag depends only on whether CommonHelper.GetTypes
			// returns a non-empty string, so this handler and the online one set it the same way.
			user.IsWebClientOnline = !string.IsNullOrEmpty(CommonHelper.GetTypes());
		}

		/// <summary>
		/// 监控设备网络状态(手机端)
		/// </summary>
		/// <param name="clientType"></param>
		private void BasicOutter_MyDeviceOnline(ESFramework.ClientType clientType)
		{
			ZaltaVexPlus userplus = this.friendListBox.FindUser4Cache(MyID);
			if (userplus == null)
				return;
			userplus.IsWebClientOnline = !string.IsNullOrEmpty(CommonHelper.GetTypes());
		}
		#endregion
	}
}
