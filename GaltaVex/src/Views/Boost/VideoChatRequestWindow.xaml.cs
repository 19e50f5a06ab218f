/*
 * A reusable pop-up that asks the user to accept or decline a video chat request and reports the
 * choice through VideoRequestAnswerd, with true for accept and false for decline. Initialize or
 * FriendId sets the peer. Each activation reloads that peer's name and head image from the client
 * cache. Either button, or closing the window, hides it rather than closing it, so the same
 * instance can be shown again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ESBasic;
using EvteMex;

namespace GaltaVex.Views.Boost
{
    /// <summary>
    /// VideoChatRequestWindow.xaml 的交互逻辑
    /// </summary>
    public partial class VideoChatRequestWindow : Window
    {
        internal bool isChatVideo;

        public event CbGeneric<bool> VideoRequestAnswerd;
        private string friendId;

        public VideoChatRequestWindow()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(VideoChatRequestWindow_Loaded);
            this.Activated += new EventHandler(VideoChatRequestWindow_Activated);
        }

        void VideoChatRequestWindow_Activated(object sender, EventArgs e)
        {
            // An empty or null id skips the cache lookup, so the shown name and image stay as they
            // are.
            bool isGroup = string.IsNullOrEmpty(this.friendId);
            if (isGroup)
            {
                return;
            }
            var user = App.ResourceCenter.ClientGlobalCache.GetUser(friendId);
            this.txtDisplayName.Text = user.DisplayName;
            this.imageHead.ImageSource = GlobalResourceManager.GetHeadImage(user);
        }

        /// <summary>
        /// 对方ID
        /// </summary>
        public string FriendId
        {
            get { return this.friendId; }
            set { this.friendId = value; }
        }

        void VideoChatRequestWindow_Loaded(object sender, RoutedEventArgs e)
        {
            var rect = System.Windows.SystemParameters.WorkArea;
            // Puts the window in the lower-right corner of the work area: for example, with a
            // right edge of 1920 and a width of 300, Left is 1620.
            this.Left = rect.Right - this.Width;
            this.Top = rect.Bottom - this.Height - 1;
            this.txtAlertMess.Text = "邀请您进行视频会话";
        }

        private void comfirmBtn_Click(object sender, RoutedEventArgs e)
        {
            var isNotNull = VideoRequestAnswerd != null;
            if (isNotNull)
            {
                VideoRequestAnswerd(true);
            }
            this.isChatVideo = false;
            this.Hide();
        }

        private void cancelBtn_Click(object sender, RoutedEventArgs e)
        {
            var isNotNull = VideoRequestAnswerd != null;
            if (isNotNull)
            {
                VideoRequestAnswerd(false);
            }
            this.isChatVideo = false;
            this.Hide();
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
            // Cancelling the close keeps the window alive, and the cancel handler then treats the
            // close as a decline and hides it.
            e.Cancel = true;
            this.cancelBtn_Click(null, null);
        }

        internal void Initialize<TUser>(TUser user) where TUser : class, TalkBase.IUser, new()
        {
            this.friendId = user.ID;
            this.txtDisplayName.Text = user.DisplayName;
            this.imageHead.ImageSource = GlobalResourceManager.GetHeadImage(user);
        }
    }
}
