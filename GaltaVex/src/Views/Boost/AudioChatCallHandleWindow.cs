/*
 * Runs one audio call with one friend in a WPF window: it shows the waiting state, connects a
 * microphone connector to the friend once the call is agreed, drives two level meters and a
 * duration display, and tears everything down on hang-up, reject or connector drop. Callers set
 * the friend with Initialize and the role with IsSender, then call OnAgree, which starts the
 * connect; ConnectEnded, run on the UI thread, starts the one-second timer and timerLabel1.
 * Hang-up reads timerLabel1.IsWorking to choose between sending a missed-call notice and saving a
 * call record with callDuration. Closing is cancelled and routed to hang-up, so the window is
 * hidden, not destroyed.
 */
namespace GaltaVex.Views.Boost
{
    #pragma warning disable CS1591

    using ESBasic;
    using ESBasic.Widget;
    using OMCS.Passive;
    using OMCS.Passive.Audio;
    using System;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using System.Drawing;
    using System.Windows;
    using System.Windows.Forms;
    using System.Windows.Input;
    using System.Windows.Media;
    using Telrorix.Addins;
    using OMCS.Boost.Controls;
    using EvteMex;
    using TalkBase;

    /// <summary>
    /// AudioChatCallHandleWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AudioChatCallHandleWindow : Window
    {
        /// <summary>
        /// Carries the friend's audio; its ConnectEnded, Disconnected and data events drive most of
        /// this window.
        /// </summary>
        private OMCS.Passive.Audio.MicrophoneConnector microphoneConnector1;
        private OMCS.Boost.Controls.DecibelDisplayer decibelDisplayer1;
        private OMCS.Boost.Controls.DecibelDisplayer decibelDisplayer2;
        private ESBasic.Widget.TimerLabel timerLabel1;
        private OMCS.Boost.Controls.ChannelQualityDisplayer channelQualityDisplayer1;
        private System.Windows.Controls.CheckBox checkBox_speaker;
        private System.Windows.Controls.CheckBox checkBox_mic;
        private System.Windows.Controls.Label skinLabel_msg;
        private System.Windows.Controls.StackPanel panel_decibel;
        /// <summary>
        /// A System.Timers.Timer raises Elapsed off the UI thread, which is why Timer_Elapsed goes
        /// through the dispatcher.
        /// </summary>
        internal System.Timers.Timer timer;
        internal DateTime startTime;
        /// <summary>
        /// Text in minutes:seconds form, rewritten on each tick and reset by ConnectEnded; hang-up
        /// saves it as the call length.
        /// </summary>
        internal string callDuration;

        /// <summary>
        /// Raised on connector disconnect and on hang-up, before OnTerminate runs.
        /// </summary>
        public event CbGeneric AudioTerminated;
        /// <summary>
        /// Raised with true by the accept button and false by the reject button.
        /// </summary>
        public event CbGeneric<bool> AudioRequestAnswerd;
        private string friendID;
        private bool isSender;
        /// <summary>
        /// Null until OnAgree; the mic checkbox handler dereferences it without a check.
        /// </summary>
        private IMultimediaManager multimediaManager;

        public AudioChatCallHandleWindow()
        {
            this.microphoneConnector1 = new OMCS.Passive.Audio.MicrophoneConnector();
            this.decibelDisplayer1 = new OMCS.Boost.Controls.DecibelDisplayer();
            this.decibelDisplayer2 = new OMCS.Boost.Controls.DecibelDisplayer();
            this.timerLabel1 = new ESBasic.Widget.TimerLabel();
            this.channelQualityDisplayer1 = new OMCS.Boost.Controls.ChannelQualityDisplayer();
            this.checkBox_speaker = new System.Windows.Controls.CheckBox();
            this.checkBox_mic = new System.Windows.Controls.CheckBox();
            this.skinLabel_msg = new System.Windows.Controls.Label();
            this.panel_decibel = new System.Windows.Controls.StackPanel();
            this.timer = new System.Timers.Timer();
            InitializeComponent();

            microphoneConnector1.AudioDataReceived += new CbGeneric<byte[]>(microphoneConnector1_AudioDataReceived);
            microphoneConnector1.ConnectEnded += new CbGeneric<ConnectResult>(microphoneConnector1_ConnectEnded);
            microphoneConnector1.Disconnected += new CbGeneric<ConnectorDisconnectedType>(MicrophoneConnector1_Disconnected);

            microphoneConnector1.OwnerOutputChanged += new CbGeneric(microphoneConnector1_OwnerOutputChanged);
            // With no reconnect, a dropped link ends in Disconnected and thus in the terminate
            // path.
            microphoneConnector1.WaitOwnerOnlineSpanInSecs = 0;
            microphoneConnector1.AutoReconnect = false;
            microphoneConnector1.SpringReceivedEventWhenMute = false;
            microphoneConnector1.Mute = false;

            this.timer.Elapsed += Timer_Elapsed;
            timer.Interval = 1000;

            this.Loaded += this.AudioChatHandleWindow_Loaded;

            this.checkBox_mic.IsChecked = true;
            this.checkBox_speaker.IsChecked = true;

            // Assigns the field directly, so the button and message updates in the IsSender setter
            // do not run here.
            this.isSender = false;
            // Each activation reloads name and head image from the client cache by friendID, so
            // Initialize must run first.
            this.Activated += AudioChatHandleWindow_Activated;
        }

        private void AudioChatHandleWindow_Activated(object sender, EventArgs e)
        {
            ZaltaVex user = App.ResourceCenter.ClientGlobalCache.GetUser(friendID);

            this.txtDisplayName.Text = user.DisplayName;
            this.imageHead.ImageSource = GlobalResourceManager.GetHeadImage(user);
        }

        private void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Measured from startTime, which ConnectEnded sets just before starting the timer.
            var timeSpan = DateTime.Now - this.startTime;
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                // The text is whole minutes and seconds without zero padding. For example, 65
                // seconds shows as "1:5". The same string is what hang-up saves to history.
                this.callDuration = $"{(int)timeSpan.TotalMinutes}:{timeSpan.Seconds}";
                this.time_tip.Text = this.callDuration;
            });
        }

        void AudioChatHandleWindow_Loaded(object sender, RoutedEventArgs e)
        {
            var workArea = SystemParameters.WorkArea;
            // Centers in the work area; for a right edge of 1920 and Width 400, Left is (1920 -
            // 400) / 2 = 760.
            this.Left = (workArea.Right - this.Width) / 2;
            // For a bottom of 1040 and Height 300, Top is (1040 - 300 - 1) / 2 = 369.5.
            this.Top = (workArea.Bottom - this.Height - 1) / 2;
        }

        internal void Initialize<TUser>(TUser user) where TUser : class, IUser, new()
        {
            // friendID is the default connect target, the key for the Activated refresh and the
            // peer in hang-up records.
            this.friendID = user.ID;
            this.txtDisplayName.Text = user.DisplayName;
            this.imageHead.ImageSource = GlobalResourceManager.GetHeadImage(user);
        }

        private void microphoneConnector1_OwnerOutputChanged()
        {
            if (this.Dispatcher.CheckAccess())
            {
                this.channelQualityDisplayer1.Visible = this.microphoneConnector1.OwnerOutput;
            }
            else
            {
                // Re-enters this handler on the UI thread; Invoke waits for it to finish.
                this.Dispatcher.Invoke(new CbGeneric(microphoneConnector1_OwnerOutputChanged));
            }
        }
        private void microphoneConnector1_AudioDataReceived(byte[] data)
        {
            // Meter 1 shows the friend's incoming audio; meter 2 shows local capture via
            // mgr_AudioCaptured.
            this.decibelDisplayer1.DisplayAudioData(data);
        }

        private void microphoneConnector1_ConnectEnded(ConnectResult res)
        {
            var checkAccess = this.Dispatcher.CheckAccess();
            if (!checkAccess)
            {
                // Returns after the marshalled call so the body runs once, on the UI thread only.
                this.Dispatcher.Invoke(new CbGeneric<ConnectResult>(microphoneConnector1_ConnectEnded), res);
                return;
            }

            try
            {
                if (res != ConnectResult.Succeed)
                {
                    // A failed result only sets the alert text; the timers and meters below still
                    // start.
                    this.txtAlertMess.Text = "其他错误 " + EnumDescription.GetFieldText(res);
                }
                // Like timerLabel1 below, the count starts whatever the result, since hang-up
                // records the call with this duration once IsWorking. startTime is set before the
                // timer starts, so the first tick measures from this moment, and the duration
                // starts at zero for a hang-up before that tick.
                startTime = DateTime.Now;
                this.callDuration = "0:0";
                timer.Start();

                if (this.timerLabel1.IsWorking)
                {
                    this.timerLabel1.Stop();
                }
                // Stopping, resetting and restarting means a repeated ConnectEnded counts from
                // zero; IsWorking is true from here on.
                this.timerLabel1.Reset();
                this.timerLabel1.Start();
                // Centers the label horizontally; Width 400 and label width 100 give X = 200 - 50
                // = 150.
                this.timerLabel1.Location = new System.Drawing.Point((int)(this.Width / 2 - this.timerLabel1.Width / 2), this.timerLabel1.Location.Y);
                this.channelQualityDisplayer1.Initialize(this.friendID);
                this.channelQualityDisplayer1.Visible = true;
                this.decibelDisplayer1.Working = true;
                this.decibelDisplayer2.Working = true;
            }
            catch (Exception ex)
            {
                // Errors are logged and shown as a tooltip, so none escape to the connector that
                // raised the event.
                GlobalResourceManager.Logger.Log(ex, "AudioChatCallHandleWindow", ESBasic.Loggers.ErrorLevel.Standard);
                CommonHelper.ShowToolTip(ex.Message + " 。 " + ex.StackTrace);
            }
        }

        private void MicrophoneConnector1_Disconnected(ConnectorDisconnectedType obj)
        {
            if (this.AudioTerminated != null)
            {
                // Listeners hear of the drop before cleanup; OnTerminate then calls Disconnect
                // again.
                this.AudioTerminated();
            }
            this.OnTerminate();
        }

        private void mgr_AudioCaptured(byte[] obj)
        {
            // Local capture only feeds the meter while audio output is on, which the mic checkbox
            // controls.
            if (this.multimediaManager.OutputAudio)
            {
                this.decibelDisplayer2.DisplayAudioData(obj);
            }
        }

        public bool IsWorking
        {
            get
            {
                // True from ConnectEnded until OnTerminate stops the label, so it marks a call
                // that actually connected.
                return this.timerLabel1.IsWorking;
            }
        }

        public bool IsSender
        {
            get
            {
                return this.isSender;
            }
            set
            {
                this.isSender = value;
                // The caller sees only hang-up and "正在等待..."; the callee sees reject and
                // "等待你选择接听...".
                this.btnReject.Visibility = (!value).GetVisibility();
                this.skinLabel_msg.Content = value ? "正在等待..." : "等待你选择接听...";
                this.btnHungUp.Visibility = value.GetVisibility();
            }
        }

        public void OnAgree(IMultimediaManager mgr)
        {
            // Uses the friendID stored by Initialize as the destination.
            OnAgree(mgr, friendID);
        }

        public void OnAgree(IMultimediaManager mgr, string destLoginID)
        {
            this.panel_decibel.Visibility = System.Windows.Visibility.Collapsed;
            this.multimediaManager = mgr;
            // The outcome of the connect arrives later through ConnectEnded.
            this.microphoneConnector1.BeginConnect(destLoginID);
            // OnTerminate removes this with a new delegate of the same method and target, which
            // delegate equality matches.
            this.multimediaManager.AudioCaptured += new CbGeneric<byte[]>(mgr_AudioCaptured);
            this.txtAlertMess.Text = "注:由于浏览器限制,请使用Chrome浏览器,并允许浏览器使用音频设备";
            this.skinLabel_msg.Visibility = System.Windows.Visibility.Collapsed;
            this.btnHungUp.Visibility = System.Windows.Visibility.Visible;
            this.btnReject.Visibility = System.Windows.Visibility.Collapsed;
        }

        public void OnTerminate()
        {
            if (!this.Dispatcher.CheckAccess())
            {
                // Runs the teardown on the UI thread and waits for it.
                this.Dispatcher.Invoke(new CbGeneric(this.OnTerminate));
                return;
            }

            // Null when the call was never agreed, so there is nothing to unsubscribe.
            if (this.multimediaManager != null)
            {
                this.multimediaManager.AudioCaptured -= new CbGeneric<byte[]>(mgr_AudioCaptured);
            }
            this.microphoneConnector1.Disconnect();
            // After this IsWorking is false, so a later hang-up sends a missed-call notice instead
            // of a record.
            this.timerLabel1.Stop();
            this.timerLabel1.Reset();
            this.timerLabel1.Visible = false;
            this.channelQualityDisplayer1.Visible = false;
            this.skinLabel_msg.Visibility = System.Windows.Visibility.Visible;
            this.decibelDisplayer1.Working = false;
            this.decibelDisplayer2.Working = false;
            this.panel_decibel.Visibility = System.Windows.Visibility.Collapsed;
        }

        //接受。
        void btnAccept_Click(object sender, RoutedEventArgs e)
        {
            if (this.AudioRequestAnswerd != null)
            {
                // Accepting only raises the event; connecting begins when OnAgree is called.
                AudioRequestAnswerd(true);
            }
        }

        private void checkBox_speaker_CheckedChanged(object sender, EventArgs e)
        {
            bool? isChecked = this.checkBox_speaker.IsChecked;
            // A null (indeterminate) state counts as unchecked, so the connector is muted.
            bool isNotMute = isChecked == null ? false : isChecked.Value;
            this.microphoneConnector1.Mute = !isNotMute;
        }

        private void checkBox_mic_CheckedChanged(object sender, EventArgs e)
        {
            bool? isChecked = this.checkBox_mic.IsChecked;
            bool isOutput = isChecked == null ? false : isChecked.Value;

            // Throws if OnAgree has not yet set multimediaManager.
            this.multimediaManager.OutputAudio = isOutput;
        }
        //拒绝
        void btnReject_Click(object sender, RoutedEventArgs e)
        {
            // Hidden rather than closed, so the same window can be shown again.
            this.Hide();

            if (this.AudioRequestAnswerd != null)
            {
                AudioRequestAnswerd(false);
            }

            // Stops the duration ticks and clears the display.
            this.timer.Stop();
            this.time_tip.Text = "";
        }

        void btnHungUp_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();

            // No connected call, so the friend gets a missed-call notice instead of a saved
            // record.
            if (!this.IsWorking)
            {
                App.ResourceCenter.ClientOutter.SendMissMediaCall(this.friendID, CommunicateMediaType.Audio, false);
            }
            else
            {
                // Roles follow IsSender; if the current user A called friend B, caller is A and
                // callee is B, otherwise reversed.
                string callerID = IsSender ? App.ResourceCenter.CurrentUserID : friendID;
                string calleeID = IsSender ? friendID : App.ResourceCenter.CurrentUserID;
                // Saves the last ticked duration, such as "1:5", stamped with the current time.
                App.MainWindow.friendListBox.UserCallSave2DataBase(CommunicateMediaType.Audio, callerID, calleeID, this.callDuration, DateTime.Now, false);
            }
            this.microphoneConnector1.Disconnect();

            //挂断
            if (this.AudioTerminated != null)
            {
                this.AudioTerminated();
            }
            // OnTerminate resets the label; the duration timer is stopped separately after it.
            this.OnTerminate();
            this.timer.Stop();

            this.time_tip.Text = "";
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Every close attempt becomes a hang-up, including its missed-call notice or record,
            // and the window stays alive.
            e.Cancel = true;
            btnHungUp_Click(null, null);
        }

        private void DockPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

        }
        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // Dragging is started only while the left button is still down.
                this.DragMove();
            }
        }
    }
}
