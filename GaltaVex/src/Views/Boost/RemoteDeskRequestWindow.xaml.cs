/*
 * A dialog that asks the local user to accept or refuse another user's remote desktop request.
 * Callers fill it through Initialize, SetRemoteStyle and SetRemoteDesktopStyle. The confirm or
 * cancel button then raises RemoteRequestAnswerd with the stored style and control flag, raises
 * IsComfirmEvent, and hides the window. A close request is turned into a cancel, so the instance
 * is hidden rather than destroyed.
 */
using ESBasic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using TalkBase;

namespace GaltaVex.Views.Boost
{
	/// <summary>
	/// RemoteDeskRequestWindow.xaml 的交互逻辑
	/// </summary>
	public partial class RemoteDeskRequestWindow : Window
	{
		/// <summary>
		/// Set to false in the constructor, so answers report assistance rather than control until
		/// SetRemoteStyle is called.
		/// </summary>
		bool isRemoteControl;

		/// <summary>
		/// bool:是否同意对方的操作请求。OMCS.Boost.RemoteHelpStyle为controller选择的方式。bool为是否远程控制
		/// </summary>
		public event ESBasic.CbGeneric<bool, OMCS.Boost.RemoteHelpStyle, bool> RemoteRequestAnswerd;

		//true:确定；false:取消。
		public event ESBasic.CbGeneric<bool> IsComfirmEvent;


		/// <summary>
		/// Returned unchanged in both answers, and left at the enum default unless
		/// SetRemoteDesktopStyle is called.
		/// </summary>
		OMCS.Boost.RemoteHelpStyle remoteDesktopStyle;

		public RemoteDeskRequestWindow()
		{
			isRemoteControl = false;

			this.InitializeComponent();
			this.Loaded += new RoutedEventHandler(RemoteDeskRequestWindow_Loaded);
		}

		private void RemoteDeskRequestWindow_Loaded(object sender, RoutedEventArgs e)
		{
			var workingArea = System.Windows.SystemParameters.WorkArea;
			// Centers the window in the work area: a right edge of 1920 and a Width of 400 give a
			// Left of 760.
			this.Left = (workingArea.Right - this.Width) / 2;
			this.Top = (workingArea.Bottom - this.Height) / 2;
		}

		private void comfirmBtn_Click(object sender, RoutedEventArgs e)
		{
			if (RemoteRequestAnswerd != null)
			{
				this.RemoteRequestAnswerd(true, this.remoteDesktopStyle, this.isRemoteControl);
			}
			if (IsComfirmEvent != null)
			{
				this.IsComfirmEvent(true);
			}
			// Both events fire before hiding, and Hide keeps the instance usable for later
			// requests.
			this.Hide();
		}

		internal void cancelBtn_Click(object sender, RoutedEventArgs e)
		{
			if (this.RemoteRequestAnswerd != null)
			{
				this.RemoteRequestAnswerd(false, this.remoteDesktopStyle, this.isRemoteControl);
			}
			if (this.IsComfirmEvent != null)
			{
				this.IsComfirmEvent(false);
			}
			this.Hide();
		}

		internal void Initialize<TUser>(TUser user) where TUser : class, IUser, new()
		{
			this.txtDisplayName.Text = user.DisplayName;
			this.imageHead.ImageSource = GlobalResourceManager.GetHeadImage(user);
		}

		public void SetRemoteStyle(bool remoteControl)
		{
			this.isRemoteControl = remoteControl;
			if (this.isRemoteControl)
			{
				this.skinLabel1.Text = "远程控制";
			}
			else
			{
				this.skinLabel1.Text = "远程协助";
			}
		}

		public void SetRemoteDesktopStyle(OMCS.Boost.RemoteHelpStyle style)
		{
			this.remoteDesktopStyle = style;
		}

		private void DockPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// DragMove throws unless the left button is down, hence the guard.
			if (e.LeftButton != MouseButtonState.Pressed)
			{
				return;
			}
			this.DragMove();
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			base.OnClosing(e);
			// Cancelling the close keeps the window alive, and the cancel path then answers with a
			// refusal and hides it; that handler ignores its null arguments.
			e.Cancel = true;
			cancelBtn_Click(null, null);
		}

		private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (e.LeftButton != MouseButtonState.Pressed)
			{
				return;
			}
			this.DragMove();
		}
	}
}
