/*
 * Builds the main window, tracks its size and tears it down on close. The constructor starts a
 * five-minute timer that saves the recent-contact list and unread count. It also hooks the
 * closing, state and size handlers and creates the view model and window managers. Closing saves
 * options and the cache, releases media, the engine and the hot key. It then either exits the
 * process or, when ReloadLogin set the flag first, arms a one-second timer that restarts the
 * executable.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using ESBasic.ObjectManagement.Managers;
using OMCS.Passive;
using TalkBase;
using TalkBase.Client;
using EvteMex.Core;
using GaltaVex;
using GaltaVex.ViewModels;
using GaltaVex.Controls;

namespace GaltaVex.Views
{


	/// <summary>
	/// MainWindow.xaml 的交互逻辑
	/// </summary>
	public partial class MainWindow : Window, IUnitInfoProvider, ITwinkleNotifySupporter
	{

		internal void ShowUserInfo(UserInfoWindow userInfoWindow1)//因为增加了搜索界面，快速点击会导致窗口出错（Expected a keep alive on the current frame）
		{
			// Invoke is synchronous, so the caller waits on the UI thread's queue at Render
			// priority until Show has run.
			this.Dispatcher.Invoke(DispatcherPriority.Render, new Action(() =>
			{
				userInfoWindow1.Show();
			}));
		}


		#region Hot Key
		private IntPtr handle { get; set; }
		#endregion


		public MainWindow()
		{
			InitializeComponent();

			this.time4SaveRecentList.Elapsed += new ElapsedEventHandler(Time4SaveRecentList_Elapsed);
            // 5 × 60 × 1000 = 300000 ms between saves; Enabled below starts the timer.
            this.time4SaveRecentList.Interval =  5 * 60 * 1000;//5分钟保存一次
            this.time4SaveRecentList.Enabled = true;
			this.Title = MyWpf.SoftName;

			this.Closing += new CancelEventHandler(MainWindow_Closing);
			this.StateChanged += new EventHandler(MainWindow_StateChanged);
			SizeChanged += new SizeChangedEventHandler(MainWindow_SizeChanged);

            PageDataContext = new MainViewModel();
			this.infoManager = new ObjectManager<string, UserInfoWindow>();
			this.chatRecordManager = new ObjectManager<string, FlatChatRecordWindow>();

			radio = RecentBtn;
			if (!CommonOptions.InitialOptions.ShowSoftNameOnly)
			{
				this.Title = MyWpf.SoftName + "";
			}
			this.versionToken.Text = SystemSettings.VersionToken;
		}

		#region 主界面
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void MainWindow_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			// The size is kept as the normal size only when neither dimension equals the primary
			// screen's, so a full-screen size does not overwrite it.
			if ((ActualHeight != SystemParameters.PrimaryScreenHeight) && (ActualWidth != SystemParameters.PrimaryScreenWidth))
			{
				normalSize = new Size(ActualWidth, ActualHeight);
			}
			// Both widths come from Width truncated to int, e.g. 812.6 becomes 812.
			this.groupBoxWidth = this.friendBoxWidth = (int)this.Width;

			if (TalkCoumRight.Content != null)
			{
				NotifyControl notifyControl = TalkCoumRight.Content as NotifyControl;
				if (notifyControl != null)
				{
					// The right-hand content is sized from the host's actual size. For a 600-high
					// host, the notify scroll area gets 590; the search border gets 490 and its
					// scroll viewer 494.
					notifyControl.scroll.Height = TalkCoumRight.ActualHeight - 10;
				}
				else
				{
					GlobalSearch globalSearch = TalkCoumRight.Content as GlobalSearch;
					if (globalSearch != null)
					{
						globalSearch.allBorder.Height = TalkCoumRight.ActualHeight - 110;
						globalSearch.allBorder.Width = TalkCoumRight.ActualWidth - 10;
						globalSearch.allScrollViewer.Height = TalkCoumRight.ActualHeight - 106;
						globalSearch.allScrollViewer.Width = TalkCoumRight.ActualWidth - 10;
					}
				}
			}
		}

		private void MainWindow_StateChanged(object sender, EventArgs e)
		{
			if (this.WindowState == WindowState.Minimized)
			{
			}
		}

		void Time4SaveRecentList_Elapsed(object sender, ElapsedEventArgs e)
		{
			// This is the same save Closing performs.
			this.resourceCenter.ClientGlobalCache.SaveUserLocalCache(this.recentListBox.GetRecentUserList(20), this.unReadMsgCount);
		}

		public void Exit()
		{
			this.Close();
		}

		/// <summary>
		/// 改变用户
		/// </summary>
		public void ReloadLogin()
		{
			// Closing reads this flag to choose the restart path instead of shutting down.
			gotoReloadLogin = true;
			this.Close();
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void MainWindow_Closing(object sender, CancelEventArgs e)
		{
			CommonOptions.InitialOptions.MainFormSize = new System.Drawing.Size((int)this.Width, (int)this.Height);
			// A window at or above the maximized screen size is stored as 0×0 rather than its real
			// size.
			if (this.Width >= SystemParameters.MaximizedPrimaryScreenWidth || this.Height >= SystemParameters.MaximizedPrimaryScreenHeight)
			{
				CommonOptions.InitialOptions.MainFormSize = new System.Drawing.Size(0, 0);
			}
			CommonOptions.InitialOptions.Save();
			this.resourceCenter.ClientGlobalCache.SaveUserLocalCache(this.recentListBox.GetRecentUserList(20), this.unReadMsgCount);
			MultimediaManagerFactory.GetSingleton().Dispose();
			this.Visibility = System.Windows.Visibility.Collapsed;
			if (this.MySelfNet != null) this.mySelfNet.BeforeDispose();

			// The handle property is passed as stored.
			UnregisterHotKey(handle, HotKey_Event_Key);
			this.twinkleNotifyIcon1.Visibility = System.Windows.Visibility.Collapsed;
			this.resourceCenter.RapidPassiveEngine.Close();
			ReleaseFileEvents();
			if (this.MySelfNet != null) this.MySelfNet.BeforeDispose();

			if (this.gotoReloadLogin)
			{
				// This is the last window, so closing it must not end the application: the timer
				// below has to fire for the restart.
				System.Windows.Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
				// The timer ticks after one second on the dispatcher. Its handler stops it, so the
				// restart runs once.
				this.dTimer = new DispatcherTimer();
				this.dTimer.Tick += new EventHandler(dispatcherTimer_Tick);
				this.dTimer.Interval = new TimeSpan(0, 0, 1);
				this.dTimer.Start();
				return;
			}

			this.liveViewGrid.VideoView.Dispose();
			// Environment.Exit then ends the process with code 0 even if other threads are still
			// running.
			System.Windows.Application.Current.Shutdown(); //解决没点击退出按钮主界面还在的问题
			Environment.Exit(0);
		}

		#endregion

		private void dispatcherTimer_Tick(object sender, EventArgs e)
		{
			// Stopping first keeps the tick from repeating while shutdown and the new launch
			// happen.
			this.dTimer.Stop();
			// Shuts down with exit code -1, then starts the same executable again for a new login.
			// The new copy is given this process's ID and waits for it to end before its
			// single-instance check.
			System.Windows.Application.Current.Shutdown(-1);
			Process.Start(System.Windows.Application.ResourceAssembly.Location, Process.GetCurrentProcess().Id.ToString());
		}


	}
}
