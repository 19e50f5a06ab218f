/*
 * Shows an incoming audio-call request for the user in FriendID and turns the user's choice into
 * the AudioRequestAnswerd event: Accept raises true, while Reject or the close box raises false
 * and hides the window. Initialize or FriendID must be set before the window is activated, because
 * activation looks the user up again by that ID. After OnAgree, captured audio from the multimedia
 * manager feeds a decibel display until OnTerminate unsubscribes and stops both displayers.
 * UI-facing callbacks that may arrive on other threads re-run themselves on the dispatcher thread.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Diagnostics;
using System.ComponentModel;

using ESBasic;
using ESBasic.Loggers;
using OMCS.Boost.Controls;
using OMCS.Passive;
using EvteMex;

namespace GaltaVex.Views.Boost
{
    /// <summary>
    /// AudioChatAcceptHandleWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AudioChatAcceptHandleWindow : Window
    {
        private DecibelDisplayer decibelDisplayer1;
        private DecibelDisplayer decibelDisplayer2;

        public event CbGeneric AudioTerminated;
        internal bool isChatAudio;

        #region ctor...
        public AudioChatAcceptHandleWindow()
        {
            InitializeComponent();
            this.decibelDisplayer1 = new DecibelDisplayer();
            this.decibelDisplayer2 = new DecibelDisplayer();
            // Activated fires on every focus gain, so name and head image are refreshed from the
            // cache each time, not only once.
            this.Activated += new EventHandler(this.AudioChatHandleWindow_Activated);
            this.Loaded += new RoutedEventHandler(AudioChatHandleWindow_Loaded);

        }
        #endregion

        #region AudioChatHandleWindow_Activated
        private void AudioChatHandleWindow_Activated(object sender, EventArgs e)
        {
            EvteMex.ZaltaVex user = App.ResourceCenter.ClientGlobalCache.GetUser(FriendID);
            txtDisplayName.Text = user.DisplayName;
            imageHead.ImageSource = GlobalResourceManager.GetHeadImage(user);
        }
        #endregion

        #region AudioChatHandleWindow_Loaded
        private void AudioChatHandleWindow_Loaded(object sender, RoutedEventArgs e)
        {
            txtAlertMess.Text = "请求跟您通话";

            // Docks the window to the bottom-right of the work area; e.g. Right 1920, Bottom 1040,
            // Width 300, Height 200 gives Left 1620, Top 839.
            System.Windows.Rect rect = SystemParameters.WorkArea;
            this.Left = rect.Right - this.Width;
            this.Top = rect.Bottom - this.Height - 1;
        }
        #endregion

        #region Init

        public event CbGeneric<bool> AudioRequestAnswerd;
        /// <summary>
        /// Copies the ID, name and head image from the passed user; the ID is kept in FriendID for
        /// later lookups.
        /// </summary>
        internal void Initialize<TUser>(TUser user)
    where TUser : class, TalkBase.IUser, new()
        {
            FriendID = user.ID;

            this.txtDisplayName.Text = user.DisplayName;
            this.imageHead.ImageSource = GlobalResourceManager.GetHeadImage(user);

        }

        //回调用于处理提示
        private void microphoneConnector1_ConnectEnded(ConnectResult res)
        {
            // Dispatcher.Invoke is synchronous, so the caller waits until the re-entered call on
            // the UI thread has finished.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(new CbGeneric<ConnectResult>(microphoneConnector1_ConnectEnded), res);
                return;
            }

            try
            {
                // A failed result only replaces the alert text with the enum's description; the
                // displayers are still switched on below.
                if (res != ConnectResult.Succeed)
                {
                    //show error infor.
                    this.txtAlertMess.Text = EnumDescription.GetFieldText(res);
                }

                this.decibelDisplayer1.Working = true;
                this.decibelDisplayer2.Working = true;

            }
            catch (Exception ex)
            {
                GlobalResourceManager.Logger.Log(ex, "麦克风读取时出现问题麦克风", ErrorLevel.Standard);

                EvteMex.CommonHelper.ShowToolTip(ex.Message + "\r\n" + ex.StackTrace);

                return;
            }

        }
        #endregion

        #region mgr_AudioCaptured

        private void mgr_AudioCaptured(byte[] obj)
        {
            // Audio is shown on the second displayer only while the manager reports that audio
            // output is on.
            if (!this.multimediaManager.OutputAudio)
            {
                return;
            }

            decibelDisplayer2.DisplayAudioData(obj);
        }
        #endregion

        #region OnAgree

        private OMCS.Passive.IMultimediaManager multimediaManager;
        /// <summary>
        /// Uses FriendID as the destination ID.
        /// </summary>
        public void OnAgree(IMultimediaManager mgr)
        {
            OnAgree(mgr, FriendID);
        }

        public void OnAgree(IMultimediaManager mgr, string destLoginID)
        {
            this.multimediaManager = mgr;
            // Subscription stays active until OnTerminate removes it.
            this.multimediaManager.AudioCaptured += new CbGeneric<byte[]>(mgr_AudioCaptured);

            this.txtAlertMess.Text = "正在连接对方...";
            btnAccept.Visibility = System.Windows.Visibility.Collapsed;
            btnReject.Visibility = System.Windows.Visibility.Collapsed;
            this.isChatAudio = false;
        }
        #endregion

        public string FriendID
        {
            get;set;
        }


        #region Cancel By X
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            // Cancelling after the base call keeps the window alive for reuse; closing becomes a
            // reject that raises false and hides it.
            e.Cancel = true;
            // Null arguments are fine because the handler ignores sender and event args.
            btnReject_Click(null, null);
        }
        #endregion

        #region Terminate 语音通话被终止了

        public void OnTerminate()
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(new CbGeneric(this.OnTerminate));
                return;
            }

            if (null != this.multimediaManager)
            {
                // Removing a new delegate instance works because delegates compare equal by target
                // and method.
                this.multimediaManager.AudioCaptured -= new CbGeneric<byte[]>(mgr_AudioCaptured);
            }
            this.decibelDisplayer1.Working = false;
            this.decibelDisplayer2.Working = false;
        }
        #endregion

        #region ok

        private void btnAccept_Click(object sender, RoutedEventArgs e)
        {

            // The null check avoids raising the event when no handler is attached.
            if (null != AudioRequestAnswerd)
            {
                this.AudioRequestAnswerd(true);
            }
        }
        #endregion

        #region cancel
        private void btnReject_Click(object sender, RoutedEventArgs e)
        {
            if (null != AudioRequestAnswerd)
            {
                AudioRequestAnswerd(false);
            }
            this.isChatAudio = false;
            this.Hide();
        }
        #endregion

    }
}
