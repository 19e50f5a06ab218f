/*
 * Handles file drops onto the open chat form, dragging the window, resetting the login panel,
 * syncing the top-chat and do-not-disturb lists, and the LibVLC live-stream player of a group
 * chat. ShowPlayVideo creates the player, hooks its events, loads the current URL through SetMedia
 * and starts a 1-second and a 5-second timer. SetMedia, SwitchPalyer and
 * PushStream_PreviewMouseDown all reach UpdateRtspUrl, with isUpdateRtspUrl set first. Video_url
 * is the shared state between pushing a stream and replaying it.
 */
using ESBasic.Loggers;
using ESFramework;
using LibVLCSharp.Shared;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using EvteMex;
using TalkBase;
using TalkBase.Client;
using TalkBase.Client.Application;
using GaltaVex.Controls;
using GaltaVex.Helpers;
using GaltaVex.Controller;
using GaltaVex.ViewModels;
using Newtonsoft.Json;

namespace GaltaVex.Views {
	/// <summary>
	/// MainWindow.xaml 的交互逻辑
	/// </summary>
	public partial class MainWindow : Window, IUnitInfoProvider, ITwinkleNotifySupporter {

		private void Window_Drop(object sender, DragEventArgs e) {
			IOwnerChatForm chatForm = null;
			UserControl uc = null;
			// A drop already taken by a text box sets isTextBoxDropFile; clearing it here makes
			// the window skip only that one drop.
			if (isTextBoxDropFile) {
				isTextBoxDropFile = false;
				return;
			}
			chatForm = this.TalkCoumRight.Content as IOwnerChatForm;
			if (chatForm == null) {
				return;
			}
			uc = (UserControl)chatForm;
			var dataPoint = e.GetPosition(uc);
			// The point must be strictly inside the form, so a drop at X = 0 or X = ActualWidth is
			// ignored.
			if (dataPoint.X > 0 && dataPoint.X < uc.ActualWidth && dataPoint.Y > 0 && dataPoint.Y < uc.ActualHeight) {
				string filePath = "";
				if (e.Data.GetDataPresent(DataFormats.FileDrop)) {
					// From a multi-file drop only the first file is taken.
					filePath = ((Array)e.Data.GetData(DataFormats.FileDrop)).GetValue(0).ToString();
				}
				// Without file-drop data or an existing file, the method stops after the message
				// box.
				if (!File.Exists(filePath)) {
					MessageBox.Show("");
					return;
				}
				string destId = chatForm.ChatFormId();
				IUnit destUnit = App.ResourceCenter.ClientGlobalCache.GetUnit(destId);
				string imagName = System.IO.Path.GetFileName(filePath);
				string destName = destUnit.Name;
				ImageSource imageSource;
				// Users show their head image and groups show the shared group image.
				if (destUnit.IsUser) {
					imageSource = (ImageSource)GlobalResourceManager.GetHeadImage(destUnit);
				} else {
					imageSource = ExtenseMethod.GetImageSource(Properties.Resources.Group, (string)null);
				}
				DragFileSelWindows frm = new DragFileSelWindows(destName, imageSource, imagName);
				var bl = frm.ShowDialog();
				// The file is sent only when the confirmation dialog returned true.
				if (bl.GetValueOrDefault() && frm.DialogResult.GetValueOrDefault()) {
					chatForm.DropSendFiles(filePath);
				}
			}
		}
        #region MoreBtn

		private void moreBtn_Unchecked(object sender, RoutedEventArgs e) {
			this.settingControl.Visibility = Visibility.Collapsed;
		}

		#endregion
		/// <summary>
		/// 通过鼠标拖动空白区域移动窗口
		/// </summary>
		private void StackPanel_PreviewMouseDown(object sender, MouseButtonEventArgs e) {
			bool leftButtonDown = false;
			// WPF's DragMove throws unless the left button is pressed, hence the check.
			leftButtonDown = e.LeftButton == MouseButtonState.Pressed;
			if (leftButtonDown) {
                DragMove();
			}
		}

		///还原界面状态为未提交验证的状态
		private void LeftGrid_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
			// The verification panel is hidden and the login box re-enabled on every visibility
			// change, whether the grid shows or hides.
			Dispatcher.Invoke(()=> {
				VrifyCode.Visibility = Visibility.Collapsed;
				LoginboxGrid.Visibility = Visibility.Visible;
				LoginboxGrid.IsEnabled = true;
			});
		}
		internal void ClearTopAndDistub(string id) {
			// Server settings are deleted first, then the local lists, so both drop the id.
			App.ResourceCenter.ClientOutter.DeleteSelfNotDisurb(id);
			App.ResourceCenter.ClientOutter.DeleteSelfTopChat(id);
			this.topChatList.Remove(id);
			this.dontDisTurbList.Remove(id);
		}
		internal void SynchNotDisurb(string destID) {
			IUnit unit;
			// The whole list is reloaded from the current user, and only destID's row is repainted
			// when it is selected.
			dontDisTurbList = App.ResourceCenter.ClientGlobalCache.CurrentUser.GetNotDisurbList();
			if (recentListBox.IsAnyItemSelected(destID)) {
				recentListBox.FillColorBack(destID);
			}
			unit = App.ResourceCenter.ClientGlobalCache.GetUnit(destID);
			// Only open group chat windows are refreshed to show the new state; user chats are
			// skipped.
			if (!unit.IsUser && ChatFormController.isExistForm(destID)) {
				GroupChatBox temp = chatFormController.GetGroupForms4ID(destID);
				temp.UpdateTopAndDonDisturb();
			}
		}
		internal void SynchTopChat(string destID) {
			IUnit unit;
			topChatList = App.ResourceCenter.ClientGlobalCache.CurrentUser.GetTopChatList();
			if (recentListBox.IsAnyItemSelected(destID)) {
				// The row colour depends on whether destID is in the freshly loaded top-chat list.
				recentListBox.FillColor(destID, this.TopChatList.Contains(destID));
			}
			unit = App.ResourceCenter.ClientGlobalCache.GetUnit(destID);
			if (!unit.IsUser && ChatFormController.isExistForm(destID)) {
				GroupChatBox temp = chatFormController.GetGroupForms4ID(destID);
				temp.UpdateTopAndDonDisturb();
			}
		}

		internal void SwitchPalyer(string rtspUrl)
		{
			// Invoke runs the switch synchronously on the UI thread, and the lock keeps it from
			// overlapping other code that locks this window.
			this.Dispatcher.Invoke(() =>
			{
				lock (this)
				{
					try
					{
						// A visible player is stopped before the grid is shown and the new URL
						// applied.
						if (liveViewGrid.Visibility == Visibility.Visible)
						{
							liveViewGrid.VideoView.MediaPlayer.Stop();
						}
						LiveUiSet(Visibility.Visible);
						UpdateRtspUrl(rtspUrl);
					}
					catch (Exception ex)
					{

					}
				}
			});
		}

		/// <summary>
		/// 关闭播放
		/// </summary>
		private void ClosePalyer_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			// After SwitchPalyer, the video surface is hidden and the placeholder shown.
			SwitchPalyer("");
			liveViewGrid.noPlayerVideo.Visibility = Visibility.Visible;
			liveViewGrid.VideoView.Visibility = Visibility.Hidden;
		}

		/// <summary>
		/// 推送直播流
		/// </summary>
		private void PushStream_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			string _Video_url;
			try
			{
				OrayGroup group = App.ResourceCenter.ClientGlobalCache.GetGroup(this.PageDataContext.DestID, false);
				// Only group administrators or the creator may push a stream.
				if (!group.GetAdministratorIDList().Contains(MyID) && group.CreatorID != MyID)
				{
					MessageBox.Show("");
					return;
				}
				// While disconnected, the method returns silently and nothing is changed.
				if (!App.ResourceCenter.Connected)
				{
					return;
				}
				_Video_url = RtspUrl.Text.Trim();
				// The server and Video_url get the trimmed text before the blank check, so a blank
				// entry is still stored; only local playback is skipped.
				App.ResourceCenter.ClientOutter.ChangeGroupLiveUrl(this.PageDataContext.DestID, _Video_url);
				isUpdateRtspUrl = true;
				this.Video_url = _Video_url;
				if (string.IsNullOrWhiteSpace(this.Video_url))
				{
					MessageBox.Show("");
					return;
				}
				SetMedia(false);
				MessageBox.Show("");
			}
			catch (Exception ex)
			{
				// Exceptions are logged rather than escaping the mouse handler.
				GlobalResourceManager.Logger.Log(ex, "PushStream_PreviewMouseDown-->", ErrorLevel.Standard);
			}
		}

		/// <summary>
		/// 显示播放窗口与ui
		/// </summary>
		public void ShowPlayVideo()
		{
			OrayGroup group;
			group = App.ResourceCenter.ClientGlobalCache.GetGroup(this.PageDataContext.DestID, false);
			if (group == null)
				return;
			// For members who are neither administrator nor creator, the main window is collapsed.
			if (!group.GetAdministratorIDList().Contains(MyID) && group.CreatorID != MyID)
				App.MainWindow.Visibility = Visibility.Collapsed;
			// The media player is created only when none exists, and coreInitize keeps
			// Core.Initialize from running again.
			if (liveViewGrid.VideoView.MediaPlayer == null)
			{
				if (!coreInitize)
				{
					LibVLCSharp.Shared.Core.Initialize(null);
					coreInitize = true;
				}
				_libvlc = new LibVLC();
				liveViewGrid.VideoView.MediaPlayer = new LibVLCSharp.Shared.MediaPlayer(_libvlc);
			}
			liveViewGrid.VideoView.MediaPlayer.PositionChanged += MediaPlayer_PositionChanged;
			liveViewGrid.VideoView.MediaPlayer.Opening += MediaPlayer_Opening;
			liveViewGrid.VideoView.MediaPlayer.EncounteredError += MediaPlayer_EncounteredError;
			SetMedia(false);
			// Both timers are System.Timers.Timer: the 1-second one runs ur, the 5-second one runs
			// palyerTimer2_Elapsed.
			palyerTimer = new System.Timers.Timer();
			palyerTimer.Elapsed += palyerTimer_Elapsed;
			palyerTimer.Interval = 1000;
			palyerTimer.Start();

			palyerTimer2 = new System.Timers.Timer();
			palyerTimer2.Elapsed += palyerTimer2_Elapsed;
			palyerTimer2.Interval = 5000;
			palyerTimer2.Start();
		}

		public void LiveUiSet(Visibility visibility)
		{
			// Marshalling through the dispatcher lets this be called from any thread.
			Dispatcher.Invoke(() =>
			{
				liveViewGrid.Visibility = visibility;
			});
		}

		private void MediaPlayer_EncounteredError(object sender, EventArgs e)
		{
			GlobalResourceManager.Logger.LogWithTime("播放报错");
		}
		/// <summary>
		/// 更新播放流的地址
		/// </summary>
		internal void SetMedia(bool isRefreshUrl=false)
		{
			Dispatcher.Invoke(() =>
			{
				// The flag is set even when Video_url is null and no update follows.
				isUpdateRtspUrl = true;
				if(this.Video_url != null)
				UpdateRtspUrl(this.Video_url);
			});
		}
		private void palyerTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			// Elapsed fires on a thread-pool thread, so ur is run through the dispatcher.
			Dispatcher.Invoke(new Action(ur));
		}
    }
}
