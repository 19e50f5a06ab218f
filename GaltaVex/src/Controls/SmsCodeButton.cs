/*
 * A WPF button that requests an SMS verification code for the number in Phone and then locks
 * itself behind a visible per-second countdown. A click raises Button_Clicked, checks the phone
 * number, and sends the request through one of two paths depending on LoggedIn. If any step fails,
 * the button is re-enabled. On success, a one-second timer drives TimerCountdown on the UI thread
 * until the count runs out. Initialize(type) should be called before the first click so the engine
 * and code type are set.
 */
using ESPlus.Application.Basic;
using Telrorix.Addins;
using EvteMex;
using GaltaVex;
using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Threading;
using System.Timers;

#pragma warning disable CS1591

namespace GaltaVex.Controls
{
    public partial class SmsCodeButton
    {
        /// <summary>
        /// Stays null until Initialize(type) runs, and is read only on the not-logged-in path.
        /// </summary>
        private ESPlus.Rapid.IRapidPassiveEngine rapidPassiveEngine;
        private TalkBase.SmsCodeType smsCodeType;
        /// <summary>
        /// CountDown sets the starting value for the next run, but every finished run resets it to
        /// 90.
        /// </summary>
        private int countdown = 90;
        public event Action Button_Clicked;
        private string phone;
        public string Phone
        {
            get
            {
                return phone;
            }
            set
            {
                phone = value;
            }
        }

        public string Token { get; set; }

        /// <summary>
        /// Defaults to true, so without a setter call clicks go through SendSmsCode.
        /// </summary>
        private bool loggedIn = true;
        public bool LoggedIn
        {
            get
            {
                return loggedIn;
            }
            set
            {
                loggedIn = value;
            }
        }

        private System.Timers.Timer timer1;

        public int CountDown
        {
            set
            {
                this.countdown = value;
            }
        }

        /// <summary>
        /// 构造方法
        /// </summary>
        public SmsCodeButton()
        {
            // Created before Initialize() runs, because that method sets its interval and Elapsed
            // handler.
            timer1 = new System.Timers.Timer();//创建计时器
            InitializeComponent();
            Initialize();
        }

        /// <summary>
        /// 初始化。
        /// </summary>
        private void Initialize()
        {
            this.btn_SmsCode.FontSize = 12;
            this.btn_SmsCode.Content = "获取验证码";
            this.btn_SmsCode.Cursor = Cursors.Hand;
            this.btn_SmsCode.Click += Btn_SmsCode_Click;
            this.timer1.Interval = 1000;
            this.timer1.Elapsed += new ElapsedEventHandler(Timer_Elapsed);
        }

        private void Btn_SmsCode_Click(object sender, RoutedEventArgs e)
        {
            // The button stays disabled until a failure branch or the end of the countdown
            // re-enables it.
            this.btn_SmsCode.IsEnabled = false;//禁用按钮
            // Raised before validation, so a subscriber can still set Phone for this click.
            if (Button_Clicked != null)
            {
                Button_Clicked();
            }
            if (string.IsNullOrEmpty(this.phone))
            {
                CommonHelper.ShowToolTip("请输入手机号");
                this.btn_SmsCode.IsEnabled = true;//开启按钮
                return;
            }
            else
            {
                if (!CommonHelper.IsPhoneNumber(this.phone))
                {
                    CommonHelper.ShowToolTip("请输入正确手机号");
                    this.btn_SmsCode.IsEnabled = true;//开启按钮
                    return;
                }
            }
            // This pre-check runs only when no code type was set; a result equal to the literal
            // aborts the request.
            if (smsCodeType == default(TalkBase.SmsCodeType))
            {
                string result = App.PassiveEngine.QueryBeforeLogin(MyWpf.ServerIP, MyWpf.ServerPort, 2052, this.phone);
                if (result == "2536")
                {
                    this.btn_SmsCode.IsEnabled = true;//开启按钮
                    CommonHelper.ShowToolTip("获取手机验证码失败");
                    return;
                }
            }
            bool result2;
            // When not logged in, the request goes through the engine's Initialize, and success
            // means FailureCause equals the literal.
            if (!loggedIn)
            {
                LogonResponse response = (LogonResponse)rapidPassiveEngine.Initialize(phone, Token, MyWpf.ServerIP, MyWpf.ServerPort, null);
                result2 = response.FailureCause == "_N-S-D_";
            }
            else
            {
                result2 = ClientBusinessOutter.Instance.SendSmsCode(this.phone, smsCodeType);
            }
            if (result2)
            {
                // The button stays disabled while the timer runs.
                this.timer1.Start();
            }
            else
            {
                this.btn_SmsCode.IsEnabled = true;
                CommonHelper.ShowToolTip("获取手机验证码失败");
                return;
            }
        }

        public void Initialize(TalkBase.SmsCodeType type)
        {
            this.rapidPassiveEngine = App.PassiveEngine;
            this.smsCodeType = type;
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Elapsed fires off the UI thread, so Invoke runs TimerCountdown on the dispatcher
            // before touching the button.
            this.Dispatcher.Invoke(new Action(TimerCountdown));
        }
        /// <summary>
        /// 计时器倒计时方法
        /// </summary>
        private void TimerCountdown()
        {
            // Starting at 90, ticks show 90s down to 1s; the 91st tick finds 0, stops the timer
            // and re-enables the button.
            if (countdown <= 0)//当秒为零时
            {
                timer1.Stop();//停止计时器
                countdown = 90;//秒赋值90
                this.btn_SmsCode.Content = "获取验证码";//按钮显示文字赋值
                this.btn_SmsCode.IsEnabled = true;//开启按钮
            }
            else//不为零时
            {
                this.btn_SmsCode.Content = countdown + "s";//按钮显示文字拼接
                countdown--;//秒减一
            }
        }
    }
}
