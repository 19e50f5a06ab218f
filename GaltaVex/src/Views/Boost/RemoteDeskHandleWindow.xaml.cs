/*
 * Runs a small dialog for a remote-desktop request: it shows the other user's name and head image,
 * waits for an answer, and times the session once it is accepted. Callers set the mode with
 * SetRemoteStyle, fill the user with Initialize, and call OnAgree when the other side accepts.
 * Cancelling, whether by the button or by closing the window, raises RemoteHelpTerminated with the
 * stored mode and then IsCancelEvent. It then resets the display and hides the window, so the same
 * instance can be shown again.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Effects;
using System.Windows.Controls;
using ESBasic.Widget;
using ESBasic;
using System.Windows.Media;
using System.ComponentModel;
using System.Windows.Input;

namespace GaltaVex.Views.Boost {
    /// <summary>
    /// RemoteDeskHandleWindow.xaml 的交互逻辑
    /// </summary>
    public partial class RemoteDeskHandleWindow : Window {
        /// <summary>
        /// Defaults to false in the constructor, is set only by SetRemoteStyle, and is read only
        /// when it is passed to RemoteHelpTerminated on cancel.
        /// </summary>
        private bool isRemoteControl;//是否是个人远程
        /// <summary>
        /// Created in code before InitializeComponent rather than in XAML; its running state backs
        /// IsWorking.
        /// </summary>
        private TimerLabel timerLabel1;

        #region 事件定义
        private ESBasic.CbGeneric IsCancelEv;
        /// <summary>
        /// Adds the handler without a lock: it combines onto a snapshot and stores the result only
        /// if the field still holds that snapshot, retrying otherwise so concurrent subscriptions
        /// are not lost.
        /// </summary>
        public event ESBasic.CbGeneric IsCancelEvent {
            add {
                ESBasic.CbGeneric eventHandler;
                ESBasic.CbGeneric eventHandler2 = this.IsCancelEv;
                do {
                    eventHandler = eventHandler2;
                    ESBasic.CbGeneric value2 = (ESBasic.CbGeneric) System.Delegate.Combine(eventHandler, value);
                    eventHandler2 = System.Threading.Interlocked.CompareExchange<ESBasic.CbGeneric>(ref this.IsCancelEv, value2, eventHandler);
                } while (eventHandler2 != eventHandler);
            }
            // Same compare-exchange loop using Delegate.Remove; removing a handler that was never
            // added leaves the list unchanged.
            remove {
                ESBasic.CbGeneric eventHandler;
                ESBasic.CbGeneric eventHandler2 = this.IsCancelEv;
                do {
                    eventHandler = eventHandler2;
                    ESBasic.CbGeneric value2 = (ESBasic.CbGeneric) System.Delegate.Remove(eventHandler, value);
                    eventHandler2 = System.Threading.Interlocked.CompareExchange<ESBasic.CbGeneric>(ref this.IsCancelEv, value2, eventHandler);
                } while (eventHandler2 != eventHandler);
            }
        }

        private ESBasic.CbGeneric<bool> RemoteHelpTerminatedEv;//不用直接传IUser作为参数，避免不必要的依赖。
        /// <summary>
        /// Uses the same lock-free add and remove pattern as IsCancelEvent; the bool passed is
        /// isRemoteControl.
        /// </summary>
        public event ESBasic.CbGeneric<bool> RemoteHelpTerminated {
            add {
                ESBasic.CbGeneric<bool> eventHandler;
                ESBasic.CbGeneric<bool> eventHandler2 = this.RemoteHelpTerminatedEv;
                do {
                    eventHandler = eventHandler2;
                    ESBasic.CbGeneric<bool> value2 = (ESBasic.CbGeneric<bool>) System.Delegate.Combine(eventHandler, value);
                    eventHandler2 = System.Threading.Interlocked.CompareExchange<ESBasic.CbGeneric<bool>>(ref this.RemoteHelpTerminatedEv, value2, eventHandler);
                } while (eventHandler2 != eventHandler);
            }
            remove {
                ESBasic.CbGeneric<bool> eventHandler;
                ESBasic.CbGeneric<bool> eventHandler2 = this.RemoteHelpTerminatedEv;
                do {
                    eventHandler = eventHandler2;
                    ESBasic.CbGeneric<bool> value2 = (ESBasic.CbGeneric<bool>) System.Delegate.Remove(eventHandler, value);
                    eventHandler2 = System.Threading.Interlocked.CompareExchange<ESBasic.CbGeneric<bool>>(ref this.RemoteHelpTerminatedEv, value2, eventHandler);
                } while (eventHandler2 != eventHandler);
            }
        }
        #endregion


        #region 构造方法
        public RemoteDeskHandleWindow() {
            this.timerLabel1 = new TimerLabel();
            this.InitializeComponent();

            this.timerLabel1.Visible = false;
            this.skinLabel_msg.Visibility = System.Windows.Visibility.Visible;
            this.isRemoteControl = false;

            this.Loaded += new RoutedEventHandler(RemoteDeskHandleWindow_Loaded);
        }
        #endregion

        #region 窗体加载处理
        private void RemoteDeskHandleWindow_Loaded(object sender, RoutedEventArgs e) {
            Rect rect = SystemParameters.WorkArea;

            // Centres the window in the work area, e.g. Right 1920 and Width 400 give Left
            // (1920-400)/2 = 760.
            this.Left = (rect.Right - this.Width) / 2;
            this.Top = (rect.Bottom - this.Height) / 2;  
        }
        #endregion

        public void SetRemoteStyle(bool remoteControl) {
            this.isRemoteControl = remoteControl;
        }

        #region 初始化
        /// <summary>
        /// Only reads DisplayName and the head image from the user; it does not change the mode or
        /// the timer.
        /// </summary>
        internal void Initialize<TUser>(TUser user) where TUser : class, TalkBase.IUser, new() {
            this.txtDisplayName.Text = user.DisplayName;
            this.imageHead.ImageSource = GlobalResourceManager.GetHeadImage(user);
        }
        #endregion

        #region IsWorking
        /// <summary>
        /// Follows the timer label, which OnAgree starts and OnTerminate stops.
        /// </summary>
        public bool IsWorking {
            get {
                return this.timerLabel1.IsWorking;
            }
        }
        #endregion

        #region 按钮取消处理
        /// <summary>
        /// Both events fire if they have subscribers, RemoteHelpTerminated first and then
        /// IsCancelEv, before the display is reset.
        /// </summary>
        private void cancelBtn_Click(object sender, RoutedEventArgs e) {
            if (this.RemoteHelpTerminatedEv != null) {//如果是正在等对方回应时取消
                this.RemoteHelpTerminatedEv(this.isRemoteControl);
            }

            if (this.IsCancelEv != null) {
                this.IsCancelEv();//如果是对方邀请自己时取消
            }

            OnTerminate();
            // Hides rather than closes, so the window survives for reuse.
            this.Hide();
        }
        #endregion

        //对方同意了。
        public void OnAgree() {
            this.timerLabel1.Visible = true;
            this.skinLabel_msg.Visibility = System.Windows.Visibility.Collapsed;

            // Centres the label horizontally and keeps its Y, e.g. Width 400 and label width 100
            // give X 150.
            this.timerLabel1.Location = new System.Drawing.Point((int)(this.Width / 2 - this.timerLabel1.Width / 2), this.timerLabel1.Location.Y);

            this.timerLabel1.Start();
        }

        //终止此次对话。
        public void OnTerminate() {
            this.timerLabel1.Visible = false;
            this.skinLabel_msg.Visibility = System.Windows.Visibility.Visible;

            // Stops and resets the label, so IsWorking drops and a later OnAgree starts it from
            // its reset state.
            this.timerLabel1.Stop();
            this.timerLabel1.Reset();
        }

        #region 窗体移动处理
        private void DockPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            bool isLeftButtonPressed = e.LeftButton == MouseButtonState.Pressed;
            // WPF's DragMove throws unless the left button is down, so other presses return early.
            if (!isLeftButtonPressed) {
                return;
            }

            this.DragMove();
        }
        #endregion

        #region 窗体关闭
        /// <summary>
        /// Base Closing handlers run first; the close is then routed through the cancel logic and
        /// cancelled, so the window is only hidden and subscribers hear of it as a cancel.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e) {
            base.OnClosing(e);
            cancelBtn_Click(null, null);
            e.Cancel = true;
        }
        #endregion

        #region 窗体鼠标按下事件
        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            bool isLeftButtonPressed = e.LeftButton == MouseButtonState.Pressed;
            // Same guard as the DockPanel handler: drag only while the left button is pressed.
            if (!isLeftButtonPressed) {
                return;
            }
            this.DragMove();
        }
        #endregion
    }
}
