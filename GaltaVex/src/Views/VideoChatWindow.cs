/*
 * A WPF window for one video call with a single friend. The constructor builds a camera connector
 * for the friend, a second camera connector for the user's own preview, a microphone connector for
 * the friend's audio, and a one-second duration timer. Initialize attaches the multimedia manager
 * and, on the side that is not waiting for an answer, calls OnAgree at once. OnAgree starts all
 * three connections, and their frames and results come back on other threads and are marshalled to
 * the UI. Closing runs VideoChatWindow_Closed, which uses hungUpCauseType, isVideoChating and
 * IsSender to save a call record or send a missed-call notice, then disconnects and raises the
 * window's events.
 */
namespace GaltaVex.Views
{
    using ESBasic;
    using ESBasic.Helpers;
    using ESBasic.Loggers;
    using ESBasic.Threading.Timers;
    using ESBasic.Widget;
    using OMCS;
    using OMCS.Boost;
    using OMCS.Passive;
    using OMCS.Passive.Audio;
    using OMCS.Passive.Video;
    using EvteMex;
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using System.Timers;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Threading;
    using TalkBase;

    public partial class VideoChatWindow : Window, IVideoChatForm
    {
        /// <summary>
        /// Connector for the friend's camera, whose frames fill image_camera_other.
        /// CheckConnectorState reads its Connected flag together with the microphone's.
        /// </summary>
        private DynamicCameraConnector dynamicCameraConnector1;
        /// <summary>
        /// Connects to the user's own camera (the manager's CurrentUserID) and feeds the small
        /// preview image.
        /// </summary>
        private DynamicCameraConnector dynamicCameraConnector_myself;
        /// <summary>
        /// Carries the friend's audio. Its Mute is the inverse of the speaker flag.
        /// </summary>
        private MicrophoneConnector microphoneConnector1;
        /// <summary>
        /// Fires every 1000 ms on a thread-pool thread, so Timer_Elapsed must go through the
        /// dispatcher to touch controls.
        /// </summary>
        private System.Timers.Timer timer;
        /// <summary>
        /// Set in the constructor when not waiting, then reset in OnAgree, so the shown duration
        /// counts from the moment connecting begins.
        /// </summary>
        private DateTime startTime;
        /// <summary>
        /// Failure texts from the connect-result handlers are appended here, so several failures
        /// show together in skinLabel_tip.
        /// </summary>
        private string connectResult;
        public static int CommonQualityVideo = 700;
        /// <summary>
        /// Passed to ChangeOwnerCameraVideoSize by the HighR handler. It is static and public, so a
        /// change affects every window.
        /// </summary>
        public static int HighQualityVideo = 1000;
        /// <summary>
        /// Any close not reclassified counts as the user's own hang-up. OnReject sets DestReject,
        /// OnDestHungUpVideo sets DestHungUp, and CheckConnectorState sets Interrupt.
        /// </summary>
        private HungUpCauseType hungUpCauseType = HungUpCauseType.ActiveHungUp;
        private IMultimediaManager multimediaManager;
        /// <summary>
        /// True when this window was opened to wait for the friend's answer. Initialize then skips
        /// OnAgree, which must be called from outside once the friend agrees.
        /// </summary>
        internal bool isWaitingAnswer;
        private TimerLabel timerLabel1;
        private System.Threading.Timer videoTimer;
        /// <summary>
        /// Holds a delayed callback added by the HighR handler. It is stopped when the window
        /// closes.
        /// </summary>
        private CallbackTimer<System.Windows.Size> switchCameraSzieCallbackTimer = new CallbackTimer<System.Windows.Size>();
        private IAgileLogger agileLogger;
        private string currentUserID;
        private string friendID;
        private string friendName;
        private string friendLoginID;
        /// <summary>
        /// Null means no microphone connect error is known. It is shown when the speaker displayer
        /// is clicked.
        /// </summary>
        private string microphoneConnectorConnectError = null;
        /// <summary>
        /// These flags stand for toggle states. The camera and mic flags are copied from the
        /// manager in Initialize, and only CloseVoice_Click flips one of them.
        /// </summary>
        private bool skinCheckBox_camera_Checked = true;
        private bool skinCheckBox_mic_Checked = true;
        private bool skinCheckBox_speaker_Checked = true;
        private bool skinCheckBox_my_Checked = true;
        private bool myselfLittle = true;

        /// <summary>
        /// Raised from the Closed handler only when the cause is still ActiveHungUp.
        /// </summary>
        public event CbGeneric ActiveHungUpVideo;

        /// <summary>
        /// Raised from the Closed handler only when the cause is Interrupt, which
        /// CheckConnectorState sets.
        /// </summary>
        public event CbGeneric ConnectorDisconnected;

        /// <summary>
        /// Raised last in the Closed handler, after the timers are disposed and even if the first
        /// block failed.
        /// </summary>
        public event CbGeneric FormClosed;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public VideoChatWindow(string currentID, string _friendID, string friendName, bool waitingAnswer, IAgileLogger logger)
        {
            // The window's named controls (lab_title, image views, labels) exist only after this
            // call, so it must come first.
            this.InitializeComponent();
            this.currentUserID = currentID;
            this.friendID = _friendID;
            this.friendName = friendName;
            this.isWaitingAnswer = waitingAnswer;
            // The waiting side is the one that placed the call, so IsSender later makes this user
            // the caller in saved records.
            this.IsSender = waitingAnswer;
            this.agileLogger = logger;
            this.dynamicCameraConnector1 = new DynamicCameraConnector();
            this.dynamicCameraConnector_myself = new DynamicCameraConnector();
            this.microphoneConnector1 = new MicrophoneConnector();
            this.timer = new System.Timers.Timer();
            this.timer.Elapsed += new ElapsedEventHandler(this.Timer_Elapsed);
            this.timer.Interval = 1000;
            if (!waitingAnswer)
            {
                this.startTime = DateTime.Now;
                // The non-waiting side counts at once. Initialize then calls OnAgree, which starts
                // the timer again (harmless while it is already running) and resets startTime.
                this.timer.Start();
            }
            this.connectResult = "";
            // Not added to the window here. It is started in
            // do_dynamicCameraConnector1_ConnectEnded and stopped on close.
            this.timerLabel1 = new TimerLabel();
            if (waitingAnswer)
            {
                // The waiting side shows a caption formatted with the friend's name, the other
                // side a fixed caption. OnAgree later sets the friend caption for both sides.
                this.lab_title.Content = string.Format(MyResourcesManager.GetFormCaption("VideoChatWindow_5", "EvteMex"), friendName);
            }
            else
            {
                this.lab_title.Content = MyResourcesManager.GetFormCaption("VideoChatWindow_7", "EvteMex");
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The whole minutes are shown, so 65 min 10 s shows 65 and 10.
            TimeSpan timeSpan = DateTime.Now - this.startTime;
            // Invoke is synchronous, so the timer thread waits until CallDuration and the label
            // are both set. TotalMinutes is used so the count keeps growing past an hour instead
            // of wrapping at 60.
            Application.Current.Dispatcher.Invoke(delegate
            {
                // CallDuration is the text saved with the call record on close.
                this.CallDuration = string.Format(MyResourcesManager.Str141, (int)timeSpan.TotalMinutes, timeSpan.Seconds);
                this.time_tip.Content = this.CallDuration;
            });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Initialize(IMultimediaManager mgr, string destLoginID)
        {
            this.multimediaManager = mgr;
            this.friendLoginID = destLoginID;
            // IsotropicScale keeps the aspect ratio. DynamicCameraConnector1_ConnectEnded switches
            // to FillWindow for phone or pad sources.
            this.dynamicCameraConnector1.VideoDrawMode = VideoDrawMode.IsotropicScale;
            this.multimediaManager.AudioCaptured += new CbGeneric<byte[]>(this.multimediaManager_AudioCaptured);
            this.microphoneConnector1.AudioDataReceived += new CbGeneric<byte[]>(this.microphoneConnector1_AudioDataReceived);
            // Microphone and own-camera disconnects both lead to CheckConnectorState, which tests
            // the friend's camera and the microphone, not the own camera.
            this.microphoneConnector1.Disconnected += new CbGeneric<ConnectorDisconnectedType>(this.microphoneConnector1_Disconnected);
            this.dynamicCameraConnector_myself.Disconnected += new CbGeneric<ConnectorDisconnectedType>(this.cameraConnector1_Disconnected);
            // The flags take the manager's current output state, so the first toggle flips from
            // the real state rather than from the default true.
            this.skinCheckBox_camera_Checked = this.multimediaManager.OutputVideo;
            this.skinCheckBox_mic_Checked = this.multimediaManager.OutputAudio;
            // The side that has already agreed (not waiting) connects at once; the waiting side
            // connects when its request is agreed and OnAgree is called.
            if (!this.isWaitingAnswer)
            {
                this.OnAgree(this.friendLoginID);
            }
            // Attached last, so a window closed without Initialize never runs the record-saving
            // and cleanup in VideoChatWindow_Closed.
            this.Closed += new EventHandler(this.VideoChatWindow_Closed);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void cameraConnector1_Disconnected(ConnectorDisconnectedType type)
        {
            // Disconnects of type PassiveDisconnect are ignored. The others are moved to the UI
            // thread because the check may call Close.
            if (type != ConnectorDisconnectedType.PassiveDisconnect)
            {
                GlobalResourceManager.UiSafeInvoker.ActionOnUI<ConnectorDisconnectedType>(new Action<ConnectorDisconnectedType>(this.do_cameraConnector1_Disconnected), type);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void do_cameraConnector1_Disconnected(ConnectorDisconnectedType type)
        {
            this.CheckConnectorState();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void microphoneConnector1_Disconnected(ConnectorDisconnectedType type)
        {
            if (type != ConnectorDisconnectedType.PassiveDisconnect)
            {
                GlobalResourceManager.UiSafeInvoker.ActionOnUI<ConnectorDisconnectedType>(new Action<ConnectorDisconnectedType>(this.do_microphoneConnector1_Disconnected), type);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void do_microphoneConnector1_Disconnected(ConnectorDisconnectedType type)
        {
            this.CheckConnectorState();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CheckConnectorState()
        {
            // Closes only when both the friend's camera and the microphone are down. For example,
            // a lost camera with a live microphone leaves the window open as audio only.
            if (!this.dynamicCameraConnector1.Connected && !this.microphoneConnector1.Connected)
            {
                this.hungUpCauseType = HungUpCauseType.Interrupt;
                this.Close();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void microphoneConnector1_AudioDataReceived(byte[] data)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void multimediaManager_AudioCaptured(byte[] obj)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void FocusCurrent(object sender, EventArgs e)
        {
            this.Focus();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnAgree(string destLoginID)
        {
            try
            {
                // From here on the call counts as established. VideoChatWindow_Closed then saves a
                // record instead of sending a missed-call notice.
                this.isVideoChating = true;
                // The recorded duration starts at zero, so a close before the first tick still has
                // one to store.
                this.CallDuration = string.Format(MyResourcesManager.Str141, 0, 0);
                this.friendLoginID = destLoginID;
                // Each call adds these handlers again, so OnAgree must run once per window. They
                // are attached before any BeginConnect so the results of these connects reach
                // them.
                this.dynamicCameraConnector_myself.NewFrameReceived += new CbGeneric<byte[]>(this.DynamicCameraConnector_myself_NewFrameReceived);
                this.dynamicCameraConnector1.NewFrameReceived += new CbGeneric<byte[]>(this.DynamicCameraConnector1_NewFrameReceived);
                this.dynamicCameraConnector_myself.ConnectEnded += new CbGeneric<ConnectResult>(this.DynamicCameraConnector_myself_ConnectEnded);
                this.dynamicCameraConnector1.ConnectEnded += new CbGeneric<ConnectResult>(this.DynamicCameraConnector1_ConnectEnded);
                this.microphoneConnector1.ConnectEnded += new CbGeneric<ConnectResult>(this.MicrophoneConnector1_ConnectEnded);
                // The own preview is fetched through the same connector type, addressed by the
                // user's own ID.
                this.dynamicCameraConnector_myself.BeginConnect(this.multimediaManager.CurrentUserID);
                this.dynamicCameraConnector1.BeginConnect(this.friendLoginID);
                this.timer.Start();
                this.startTime = DateTime.Now;
                this.lab_title.Content = string.Format(MyResourcesManager.GetFormCaption("VideoChatWindow_5", "EvteMex"), this.friendName);
                // The microphone connects last, after the title and timer are set.
                this.microphoneConnector1.BeginConnect(this.friendLoginID);
            }
            catch (Exception exception)
            {
                // A failure here is shown and logged but leaves the window open, with
                // isVideoChating already true.
                CommonHelper.ShowToolTip(exception.Message);
                GlobalResourceManager.Logger.Log(exception, "OnAgree", ErrorLevel.High);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DynamicCameraConnector_myself_NewFrameReceived(byte[] data)
        {
            // The raw bytes are read as an RGB24 bitmap of VideoSize. A null result drops the
            // frame.
            System.Drawing.Bitmap img = null;
            if (this.dynamicCameraConnector_myself.Connected)
            {
                img = ESBasic.Helpers.ImageHelper.ConstructRGB24Bitmap(data, this.dynamicCameraConnector_myself.VideoSize.Width, this.dynamicCameraConnector_myself.VideoSize.Height);
                if (img != null)
                {
                    // Rotate180FlipX equals a vertical flip (RotateNoneFlipY), turning bottom-up
                    // rows into a top-down image.
                    img.RotateFlip(System.Drawing.RotateFlipType.Rotate180FlipX);
                    Action action1 = delegate {
                        this.image_camera_myself.Source = ExtenseMethod.GetImageSource(img, (string)null);
                    };
                    // Queued without waiting, so the capture thread is not held by the UI. The
                    // closure carries this frame's bitmap.
                    GlobalResourceManager.UiSafeInvoker.BeginActionOnUI(action1);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DynamicCameraConnector1_NewFrameReceived(byte[] data)
        {
            if (this.dynamicCameraConnector1.Connected)
            {
                System.Drawing.Bitmap img;
                // For phone or pad sources, width and height are swapped. For example, a VideoSize
                // of 640x480 is built as a bitmap 480 wide and 640 tall.
                if ((this.dynamicCameraConnector1.OwnerMachineType == MachineType.MobilePhone) || (this.dynamicCameraConnector1.OwnerMachineType == MachineType.Pad))
                {
                    img = ESBasic.Helpers.ImageHelper.ConstructRGB24Bitmap(data, this.dynamicCameraConnector1.VideoSize.Height, this.dynamicCameraConnector1.VideoSize.Width);
                }
                else
                {
                    img = ESBasic.Helpers.ImageHelper.ConstructRGB24Bitmap(data, this.dynamicCameraConnector1.VideoSize.Width, this.dynamicCameraConnector1.VideoSize.Height);
                }
                if (img != null)
                {
                    // The same vertical flip as the preview, applied after the size choice.
                    img.RotateFlip(System.Drawing.RotateFlipType.Rotate180FlipX);
                    Action action1 = delegate {
                        this.image_camera_other.Source = ExtenseMethod.Bitmap2ImageSource(img);
                    };
                    GlobalResourceManager.UiSafeInvoker.BeginActionOnUI(action1);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void MicrophoneConnector1_ConnectEnded(ConnectResult res)
        {
            // Only failures are reported. The result text is appended to connectResult so a camera
            // failure and a mic failure both stay visible.
            if (res != ConnectResult.Success)
            {
                Application.Current.Dispatcher.Invoke(delegate
                {
                    string separator = (this.skinLabel_tip.Content == null) ? "" : "";
                    this.connectResult = string.Concat(this.connectResult, separator, "\uff1a", EnumDescription.GetFieldText(res));
                    this.skinLabel_tip.Content = this.connectResult;
                });
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DynamicCameraConnector_myself_ConnectEnded(ConnectResult res)
        {
            // Moved to the UI thread first. The Dispatcher.Invoke inside then runs directly
            // because it is already on that thread.
            GlobalResourceManager.UiSafeInvoker.ActionOnUI<ConnectResult>(new Action<ConnectResult>(this.do_DynamicCameraConnector_myself_ConnectEnded), res);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void do_DynamicCameraConnector_myself_ConnectEnded(ConnectResult res)
        {
            if (res != ConnectResult.Success)
            {
                Application.Current.Dispatcher.Invoke(delegate
                {
                    string separator = (this.skinLabel_tip.Content == null) ? "" : "";
                    this.connectResult = string.Concat(this.connectResult, separator, "\uff1a", EnumDescription.GetFieldText(res));
                    this.skinLabel_tip.Content = this.connectResult;
                });
            }
            else
            {
                // The preview panel becomes visible only after the own camera connects
                // successfully.
                this.StackPanel_Camera_myself.Visibility = Visibility.Visible;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DynamicCameraConnector1_ConnectEnded(ConnectResult res)
        {
            // Runs on the connector's thread. Only the failure path goes through the dispatcher,
            // while the success path sets connector properties directly.
            if (res == ConnectResult.Success)
            {
                if ((this.dynamicCameraConnector1.OwnerMachineType == MachineType.MobilePhone) || (this.dynamicCameraConnector1.OwnerMachineType == MachineType.Pad))
                {
                    // Phone and pad sources are rotated by 270 degrees and stretched to fill the
                    // view.
                    this.dynamicCameraConnector1.RotateAngle = RotateAngle.Angle270;
                    this.dynamicCameraConnector1.VideoDrawMode = VideoDrawMode.FillWindow;
                }
            }
            else
            {
                Application.Current.Dispatcher.Invoke(delegate
                {
                    string separator = (this.skinLabel_tip.Content == null) ? "" : "";
                    this.connectResult = string.Concat(this.connectResult, separator, "\uff1a", EnumDescription.GetFieldText(res));
                    this.skinLabel_tip.Content = this.connectResult;
                });
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnReject()
        {
            // Records the cause only and does not close. When the window later closes, the Closed
            // handler stores an OtherReject record.
            this.hungUpCauseType = HungUpCauseType.DestReject;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnDestHungUpVideo()
        {
            // The window is hidden before closing so it disappears at once. DestHungUp keeps the
            // Closed handler from saving the established-call record, and neither event fires.
            this.Visibility = ExtenseMethod.GetVisibility(false);
            this.hungUpCauseType = HungUpCauseType.DestHungUp;
            this.Close();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void VideoChatWindow_Closed(object sender, EventArgs e)
        {
            try
            {
                // Order of cases: a rejection saves OtherReject, an established call not ended by
                // the friend saves CallDuration, and a caller closing before connecting sends a
                // missed-call notice. For example, a caller who closes while waiting has IsSender
                // true and isVideoChating false, so the third branch runs.
                if (this.hungUpCauseType == HungUpCauseType.DestReject)
                {
                    // IsSender decides the order: the sender is the caller and the friend is the
                    // callee, or the other way round.
                    string callerID = this.IsSender ? App.ResourceCenter.CurrentUserID : this.friendID;
                    string calleeID = this.IsSender ? this.friendID : App.ResourceCenter.CurrentUserID;
                    App.MainWindow.friendListBox.UserCallSave2DataBase(CommunicateMediaType.Video, callerID, calleeID, GaltaVex.Controls.CallDuration.OtherReject, DateTime.Now, false);
                }
                else if (this.isVideoChating && this.hungUpCauseType != HungUpCauseType.DestHungUp)
                {
                    string callerID = this.IsSender ? App.ResourceCenter.CurrentUserID : this.friendID;
                    string calleeID = this.IsSender ? this.friendID : App.ResourceCenter.CurrentUserID;
                    App.MainWindow.friendListBox.UserCallSave2DataBase(CommunicateMediaType.Video, callerID, calleeID, this.CallDuration, DateTime.Now, false);
                }
                else if (this.IsSender && !this.isVideoChating)
                {
                    App.ResourceCenter.ClientOutter.SendMissMediaCall(this.friendID, CommunicateMediaType.Video, false);
                }

                // This return leaves the whole handler, so the disconnects, timer disposal and
                // FormClosed are all skipped when no manager was set.
                if (this.multimediaManager == null)
                {
                    return;
                }
                // All three connections are released before the events are raised.
                this.microphoneConnector1.Disconnect();
                this.dynamicCameraConnector1.Disconnect();
                this.dynamicCameraConnector_myself.Disconnect();
                this.switchCameraSzieCallbackTimer.Stop();
                this.timerLabel1.Stop();
                // At most one of these two events fires, chosen by the final cause.
                if (this.hungUpCauseType == HungUpCauseType.ActiveHungUp && this.ActiveHungUpVideo != null)
                {
                    this.ActiveHungUpVideo();
                }
                if (this.hungUpCauseType == HungUpCauseType.Interrupt && this.ConnectorDisconnected != null)
                {
                    this.ConnectorDisconnected();
                }
            }
            catch (Exception exception)
            {
                // Errors are shown only as a tooltip. The second block still runs afterwards.
                EvteMex.CommonHelper.ShowToolTip(exception.Message);
            }
            try
            {
                // The timers are disposed apart from the first block, so their failure cannot skip
                // FormClosed, and errors here are dropped.
                this.timer.Dispose();
                if (this.videoTimer != null)
                {
                    this.videoTimer.Dispose();
                    this.videoTimer = null;
                }
            }
            catch (Exception)
            {
            }
            // Subscribers are told last, after the connections and timers are released.
            if (this.FormClosed != null)
            {
                this.FormClosed();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void dynamicCameraConnector1_ConnectEnded(ConnectResult res)
        {
            // Moves the result to the UI thread before the labels are touched.
            GlobalResourceManager.UiSafeInvoker.ActionOnUI<ConnectResult>(new Action<ConnectResult>(this.do_dynamicCameraConnector1_ConnectEnded), res);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void do_dynamicCameraConnector1_ConnectEnded(ConnectResult res)
        {
            try
            {
                // Whatever the result, the title is reset and timerLabel1 starts.
                this.lab_title.Content = string.Format(MyResourcesManager.GetFormCaption("VideoChatWindow_5", "EvteMex"), this.friendName);
                this.timerLabel1.Start();
                if (res == ConnectResult.Success)
                {
                    if ((this.dynamicCameraConnector1.OwnerMachineType == MachineType.MobilePhone) || (this.dynamicCameraConnector1.OwnerMachineType == MachineType.Pad))
                    {
                        // This handler rotates phone and pad sources by 90 degrees.
                        this.dynamicCameraConnector1.RotateAngle = RotateAngle.Angle90;
                        this.dynamicCameraConnector1.VideoDrawMode = VideoDrawMode.FillWindow;
                    }
                }
                else
                {
                    // A failure shows the enum name of the result in the camera error label.
                    this.skinLabel_cameraError.Content = res.ToString();
                    this.skinLabel_cameraError.Visibility = ExtenseMethod.GetVisibility(true);
                }
            }
            catch (Exception exception)
            {
                // The exception is logged at High level, and its message with the stack trace is
                // shown as a tooltip.
                this.agileLogger.Log(exception, "客户端界面处理音视频连接结果出错", ErrorLevel.High);
                EvteMex.CommonHelper.ShowToolTip(exception.Message + "\n" + exception.StackTrace);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void microphoneConnector1_ConnectEnded(ConnectResult res)
        {
            GlobalResourceManager.UiSafeInvoker.ActionOnUI<ConnectResult>(new Action<ConnectResult>(this.do_microphoneConnector1_ConnectEnded), res);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void do_microphoneConnector1_ConnectEnded(ConnectResult res)
        {
            // Cleared first so that a later successful connect removes an earlier error.
            this.microphoneConnectorConnectError = null;
            if (res != ConnectResult.Success)
            {
                this.microphoneConnectorConnectError = EnumDescription.GetFieldText(res);
            }
            // The P2P label shows whether a direct channel to the friend exists at the time of the
            // result.
            bool flag = this.multimediaManager.IsP2PChannelExist(this.friendLoginID);
            this.label_P2P.Visibility = ExtenseMethod.GetVisibility(flag);
        }

        private void skinCheckBox_camera_CheckedChanged(object sender, EventArgs e)
        {
            // Pushes the stored flag to the manager. The flag itself is not flipped here.
            this.multimediaManager.OutputVideo = this.skinCheckBox_camera_Checked;
        }

        private void skinCheckBox_mic_CheckedChanged(object sender, EventArgs e)
        {
            this.multimediaManager.OutputAudio = this.skinCheckBox_mic_Checked;
        }

        private void skinCheckBox_speaker_CheckedChanged(object sender, EventArgs e)
        {
            // Speaker on means not muted, so the flag is inverted.
            this.microphoneConnector1.Mute = !this.skinCheckBox_speaker_Checked;
        }

        private void skinCheckBox_my_CheckedChanged(object sender, EventArgs e)
        {
            // Shows or hides the user's own panel according to the stored flag.
            this.skinPanel_Myself.Visibility = ExtenseMethod.GetVisibility(this.skinCheckBox_my_Checked);
        }

        private void skinButton_State_Click(object sender, EventArgs e)
        {
        }

        private void dynamicCameraConnector1_OwnerOutputChanged()
        {
            // Moves the work to the UI thread before any control could be touched.
            GlobalResourceManager.UiSafeInvoker.ActionOnUI(new Action(this.do_dynamicCameraConnector1_OwnerOutputChanged));
        }

        public void do_dynamicCameraConnector1_OwnerOutputChanged()
        {
        }

        private void microphoneConnector1_OwnerOutputChanged()
        {
            // Moves the work to the UI thread like the camera counterpart.
            GlobalResourceManager.UiSafeInvoker.ActionOnUI(new Action(this.do_microphoneConnector1_OwnerOutputChanged));
        }

        private void do_microphoneConnector1_OwnerOutputChanged()
        {
        }

        private void skinCheckBox_HighR_CheckedChanged(object sender, EventArgs e)
        {
            int newQuality;
            // Schedules the size-changed callback with an empty Size, using the delay value 10,
            // before requesting HighQualityVideo from the friend's camera.
            this.switchCameraSzieCallbackTimer.AddCallback(10, new CbGeneric<System.Windows.Size>(this.dynamicCameraConnector1_OwnerCameraVideoSizeChanged), new System.Windows.Size(0.0, 0.0));
            newQuality = HighQualityVideo;
            this.dynamicCameraConnector1.ChangeOwnerCameraVideoSize(newQuality);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void dynamicCameraConnector1_OwnerCameraVideoSizeChanged(System.Windows.Size obj)
        {
            // Moves the size change to the UI thread.
            GlobalResourceManager.UiSafeInvoker.ActionOnUI<System.Windows.Size>(new Action<System.Windows.Size>(this.do_dynamicCameraConnector1_OwnerCameraVideoSizeChanged), obj);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void do_dynamicCameraConnector1_OwnerCameraVideoSizeChanged(System.Windows.Size obj)
        {
        }

        private void skinComboBox_quality_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        private void decibelDisplayer_speaker_MouseClick(object sender, MouseEventArgs e)
        {
            // Clicking shows the last microphone connect error, and does nothing when the connect
            // succeeded.
            if ((this.microphoneConnectorConnectError != null))
            {
                EvteMex.CommonHelper.ShowToolTip(this.microphoneConnectorConnectError);
            }
        }

        private void skinPanel2_MouseDoubleClick(object sender, MouseEventArgs e)
        {
        }

        private void dynamicCameraConnector_myself_ConnectEnded(ConnectResult obj)
        {
        }

        private void skinPictureBox1_Click(object sender, EventArgs e)
        {
        }

        private void CloseVoice_Click(object sender, RoutedEventArgs e)
        {
            // Flips the mic flag and applies it to the manager at once. The button turns grey
            // while sending and red while muted.
            this.skinCheckBox_mic_Checked = !this.skinCheckBox_mic_Checked;
            this.multimediaManager.OutputAudio = this.skinCheckBox_mic_Checked;
            if (this.skinCheckBox_mic_Checked == true)
            {
                this.CloseVoiceBtn.Foreground = new SolidColorBrush(Color.FromRgb(0x99,0x99,0x99));
            }
            else
            {
                this.CloseVoiceBtn.Foreground = new SolidColorBrush(Color.FromRgb(0xff,0x48,0x48));
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Button_WindowClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Button_WindowMin_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void DockPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is down, so the check guards the call.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        private void Button_WindowMax_Click(object sender, RoutedEventArgs e)
        {
            // Only maximizes and never restores the window.
            this.WindowState = WindowState.Maximized;
        }

        public bool DisplayVideoParas
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Reads and writes the friend camera connector's setting directly.
                return this.dynamicCameraConnector1.DisplayVideoParameters;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.dynamicCameraConnector1.DisplayVideoParameters = value;
            }
        }

        /// <summary>
        /// Set from waitingAnswer in the constructor. It decides caller and callee order and
        /// whether a missed-call notice is sent.
        /// </summary>
        public bool IsSender { get; set; }

        /// <summary>
        /// Written in OnAgree and on each timer tick. It is the duration text saved for an
        /// established call.
        /// </summary>
        public string CallDuration { get; set; }

        /// <summary>
        /// Set only in OnAgree. It separates an established call from one that never connected.
        /// </summary>
        public bool isVideoChating { get; set; }
    }
}
