/*
 * Runs the login screen. The constructor fills the remembered-account list and the id and password
 * fields from the saved settings. After the window renders, a background task compares the
 * server's version with the client's token and may start auto-login after a short delay.
 * Start_Login hashes the typed password unless a stored hash is already in use (pwdIsMD5 and
 * pwdMD5), logs on through the passive engine, and on success sets up multimedia and chat
 * rendering, saves the settings, hands off to the app and closes. User input sets flags that
 * cancel auto-login, and startPoPMainWindow tells OnClosing whether closing should end the whole
 * process.
 */
using ESFramework;
using ESPlus.Application.Basic;
using ESPlus.Application.CustomizeInfo;
using ESPlus.Rapid;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OMCS;
using OMCS.Passive;
using EvteMex;
using GaltaVex.ViewModels;
using Telrorix.ChatRendering;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using TalkBase;

namespace GaltaVex.Views
{
    /// <summary>
    /// LoginWindow.xaml 的交互逻辑
    /// </summary>
    public partial class LoginWindow : Window
    {
        //构造这个类的对象
        private ViewModels.LoginViewModel model = new LoginViewModel();

        /// <summary>
        /// Handler passed unchanged to PassiveEngine.Initialize in Start_Login.
        /// </summary>
        private ICustomizeHandler customizeHandler;
        /// <summary>
        /// Hash sent at logon: either loaded from settings or the remembered list, or computed from
        /// the typed password in Start_Login.
        /// </summary>
        private string pwdMD5;
        /// <summary>
        /// True means pwdMD5 already holds a stored hash and the empty password box must not be
        /// hashed; any edit to the id or password resets it to false.
        /// </summary>
        private bool pwdIsMD5 = false;
        /// <summary>
        /// Set only after a successful logon; while false, OnClosing kills the process.
        /// </summary>
        private bool startPoPMainWindow = false;
        private App app;
        /// <summary>
        /// Set by a click on the login button; stops the delayed auto-login.
        /// </summary>
        private bool isClickLoginBtn;
        /// <summary>
        /// Set by any key pressed in the id or password box; also stops the delayed auto-login.
        /// </summary>
        private bool isUpdateTextBox = false;
        /// <summary>
        /// Makes the registration-mode query run at most once per window, and only once it
        /// succeeds.
        /// </summary>
        private bool GetRegisteType4Server = false;
        /// <summary>
        /// Default registration mode, switched to phone when the server's answer parses as true.
        /// </summary>
        private RegisterMode register = RegisterMode.account;
        public LoginWindow(ICustomizeHandler handler, App _app)
        {
            this.app = _app;

            InitializeComponent();

            this.tip.Text = MyWpf.SoftName + "用户登录" ;

            // A null or empty saved list falls to the else branch, which offers only the single
            // last-login entry, and only if the password was remembered.
            if (((SystemSettings)SystemSettings.Singleton).LoginUserInfoList != null ? ((SystemSettings)SystemSettings.Singleton).LoginUserInfoList.Any() : false)
            {
                //加载登录用户列表
                this.model.LoginUserList.Clear();
                // Keeps only entries with a remembered password, highest Orderby first, so the
                // dropdown leads with the most highly ordered account.
                List<LoginUserInfo> loginUserInfoList = ((SystemSettings)SystemSettings.Singleton).LoginUserInfoList.Where(p => p.rememberPwd).OrderByDescending(p => p.Orderby).ToList();
                foreach (LoginUserInfo loginUserInfo in loginUserInfoList)
                {
                    this.model.LoginUserList.Add(new LoginUserInfoModel
                    {
                        LoginUserID = loginUserInfo.loginUserID,
                        LoginPwdMD5 = loginUserInfo.loginPwdMD5,
                        RememberPwd = loginUserInfo.rememberPwd
                    });
                }
            }
            else
            {
                bool rememberPwd = ((SystemSettings)SystemSettings.Singleton).RememberPwd;
                // For example, with no saved list and RememberPwd off, the dropdown stays empty.
                if (rememberPwd)
                {
                    this.model.LoginUserList.Add(new LoginUserInfoModel
                    {
                        LoginUserID = ((SystemSettings)SystemSettings.Singleton).LastLoginUserID,
                        LoginPwdMD5 = ((SystemSettings)SystemSettings.Singleton).LastLoginPwdMD5,
                        RememberPwd = true
                    });
                }
            }

            // Set after the list is built, so bindings see the filled collection.
            this.DataContext = this.model;
            this.customizeHandler = handler;

            this.checkBoxRememberPwd.IsChecked = ((SystemSettings)SystemSettings.Singleton).RememberPwd;
            this.checkBoxAutoLogin.IsChecked = ((SystemSettings)SystemSettings.Singleton).AutoLogin;
            // If LoginTextBox_Changed is subscribed to this box's TextChanged, as
            // item_SelectionChanged assumes, setting the id clears the password and pwdIsMD5. The
            // hash flag is therefore set only after this line.
            this.textBoxId.Text = ((SystemSettings)SystemSettings.Singleton).LastLoginUserID;
            if (((SystemSettings)SystemSettings.Singleton).RememberPwd)
            {
                // The box stays empty; the stored hash in pwdMD5 is sent instead. pwdIsMD5 must
                // become true after this line, because clearing the password runs the
                // password-changed handler, which resets it.
                this.textBoxPwd.Password = "";
                this.pwdMD5 = ((SystemSettings)SystemSettings.Singleton).LastLoginPwdMD5;
                this.pwdIsMD5 = true;
            }

            // ContentRendered fires after the first render, so the version check starts only once
            // the window is visible.
            this.ContentRendered += new EventHandler(LoginWindow_ContentRendered);
            this.KeyUp += new KeyEventHandler(LoginWindow_KeyUp);
        }

        /// <summary>
        /// Enter starts a login without setting isClickLoginBtn.
        /// </summary>
        private void LoginWindow_KeyUp(object sender, KeyEventArgs e)
        {
            //处理回车
            if (e.Key == Key.Return)
            {
                this.Start_Login();
            }
        }

        /// <summary>
        /// Any close before a successful logon ends the whole process. After success,
        /// startPoPMainWindow is true and the app keeps running.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);

            if(!this.startPoPMainWindow )
            {
                Process cur = Process.GetCurrentProcess();
                cur.Kill();
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// The pre-login query blocks, so it runs on a worker task, and every UI change is passed
        /// to the UI thread through UiSafeInvoker.
        /// </summary>
        private void LoginWindow_ContentRendered(object sender, EventArgs e)
        {
            Task.Factory.StartNew(()=> UISafe_LoginWindow_ContentRendered());
        }

        private void UISafe_LoginWindow_ContentRendered()
        {
            try
            {
                // Login stays disabled until the version check finishes or fails.
                GlobalResourceManager.UiSafeInvoker.ActionOnUI(() => { this.buttonLogin.IsEnabled = false; });

                string response = App.PassiveEngine.QueryBeforeLogin(MyWpf.ServerIP, MyWpf.ServerPort, 2040, null);
                // An empty response skips the version check entirely.
                bool flag = !string.IsNullOrEmpty(response);
                if (flag)
                {
                    EvteMex.ServerVersionInfo serverVersion = Newtonsoft.Json.JsonConvert.DeserializeObject<EvteMex.ServerVersionInfo>(response);
                    // A version that differs from SystemToken prompts the user. Cancel leaves this
                    // client usable; OK closes other instances, starts a new copy of the
                    // executable and closes this window.
                    if (serverVersion != null && (serverVersion.Version != App.PassiveEngine.SystemToken))
                    {
                        MessageBoxResult result = MessageBox.Show("当前客户端与服务器不匹配，请退出程序重新安装。", "提示", MessageBoxButton.OKCancel );
                        bool flag2 = result == MessageBoxResult.OK;
                        if (flag2)
                        {
                            Process current = Process.GetCurrentProcess();
                            var instance = Process.GetProcesses();
                            foreach (var item in instance)
                            {
                                // The Id check keeps the running process from closing itself.
                                if (item.ProcessName == "EvteMex" && item.Id != current.Id)
                                {
                                    // Close asks the process to close its main window. After one
                                    // second Kill ends it whether or not it closed.
                                    item.Close();
                                    Thread.Sleep(1000);
                                    item.Kill();
                                }
                            }

                            var path = AppDomain.CurrentDomain.BaseDirectory + "EvteMex.exe";
                            var process = Process.Start(path);

                            // Closing here runs OnClosing with startPoPMainWindow still false, so
                            // this process exits.
                            GlobalResourceManager.UiSafeInvoker.ActionOnUI(() => { this.Close(); });
                        }

                    }

                }

                // Re-enabled on every path without an exception, including a mismatch answered
                // with Cancel.
                GlobalResourceManager.UiSafeInvoker.ActionOnUI(() => { this.buttonLogin.IsEnabled = true; });

                // The two-second wait gives the user time to act. A key press in either box or a
                // click on the button during that time cancels auto-login.
                Task.Factory.StartNew(() =>
                {
                    Thread.Sleep(2000);
                    if (((SystemSettings)SystemSettings.Singleton).AutoLogin && !this.isClickLoginBtn && !this.isUpdateTextBox)
                    {
                        GlobalResourceManager.UiSafeInvoker.ActionOnUI(() => { this.Start_Login(); });
                    }
                });

            }
            catch (Exception ex)
            {
                // On failure the button is re-enabled, the error is logged and its message is
                // shown; auto-login is not scheduled.
                GlobalResourceManager.UiSafeInvoker.ActionOnUI(() => { this.buttonLogin.IsEnabled = true; });
                GlobalResourceManager.Logger.Log(ex, "LoginWindow_ContentRendered", ESBasic.Loggers.ErrorLevel.Middle);
                CommonHelper.ShowToolTip(ex.Message.ToString());
            }
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove is only valid while the left button is held down.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        private void Button_WindowClose_Click(object sender, RoutedEventArgs e)
        {
            // Closing before login runs OnClosing, which already ends the process.
            this.Close();
            Application.Current.Shutdown(-1);
            Environment.Exit(0);
        }
        /// <summary>
        /// A changed id invalidates any remembered hash, so the password and pwdIsMD5 are cleared
        /// and the dropdown closes.
        /// </summary>
        private void LoginTextBox_Changed(object sender, TextChangedEventArgs e)
        {
            this.textBoxPwd.Password = "";
            this.pwdIsMD5 = false;
            this.model.PopupIsOpen = false;
        }
        private void LoginPasswordBox_Changed(object sender, RoutedEventArgs e)
        {
            // Marks the password box content as the password to hash at the next login.
            this.pwdIsMD5 = false;
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Recorded before the login so a pending auto-login will not run a second one.
            this.isClickLoginBtn = true;
            this.Start_Login();
        }
        /// <summary>
        /// A blank or whitespace-only id does nothing. An empty password is still hashed and sent.
        /// </summary>
        private void Start_Login()
        {
            string id = this.textBoxId.Text.Trim();
            string pwd = this.textBoxPwd.Password;
            bool flag = id.Length == 0;
            if (!flag)
            {
                // The button is disabled during the blocking logon call; the finally block
                // restores it on every path.
                this.buttonLogin.Cursor = Cursors.Wait;
                this.buttonLogin.IsEnabled = false;
                try
                {
                    App.PassiveEngine.SecurityLogEnabled = false;

                    //没有加密的密码才需要加密
                    if (!pwdIsMD5)
                    {
                        // For example, after choosing a remembered account pwdIsMD5 is true and
                        // the saved hash is sent as is; after typing, the hash of the typed text
                        // replaces it.
                        this.pwdMD5 = ESBasic.Security.SecurityHelper.MD5String2(pwd);
                    }

                    ESPlus.Application.Basic.LogonResponse response =
                        App.PassiveEngine.Initialize(id, this.pwdMD5, MyWpf.ServerIP, MyWpf.ServerPort, this.customizeHandler);
                    // Result values 1, 3 and 2 each show a message and leave the window open. Any
                    // other value is treated as success.
                    if ((ESPlus.Application.Basic.LogonResult)response.LogonResult == (ESPlus.Application.Basic.LogonResult)1)
                    {
                        // The failure text supplied by the server is shown unchanged.
                        CommonHelper.ShowToolTip(response.FailureCause);
                    }
                    else if ((ESPlus.Application.Basic.LogonResult)response.LogonResult == (ESPlus.Application.Basic.LogonResult)3)
                    {
                        CommonHelper.ShowToolTip("该用户已经登录");
                    }
                    else if ((ESPlus.Application.Basic.LogonResult)response.LogonResult == (ESPlus.Application.Basic.LogonResult)2)
                    {
                        CommonHelper.ShowToolTip("该账号已停用。");
                    }
                    else
                    {
                        // On success FailureCause carries the options as JSON. A null result keeps
                        // the existing options.
                        CommonOptions.InitialOptions = JsonConvert.DeserializeObject<InitialOptions>(response.FailureCause) ?? CommonOptions.InitialOptions;
                        App.IsOrgEnable = CommonOptions.InitialOptions.OrgEnabled;
                        // A version of 0 or more turns the filter on; for example, -1 leaves it
                        // off.
                        App.IsSensitiveWordEnabled = CommonOptions.InitialOptions.SensitiveWordVersion >= 0;
                        IMultimediaManager manager = MultimediaManagerFactory.GetSingleton();
                        // The IsDebug setting must parse as a bool. Otherwise the exception
                        // reaches the catch block and is shown as a tooltip.
                        bool flag2 = bool.Parse(ConfigurationManager.AppSettings["IsDebug"]);
                        manager.OmcsLogPath = SystemSettings.SystemSettingsDir + "OmcsLogs\\";
                        // In debug mode UDP receive is added to the TCP channels.
                        manager.ChannelMode = flag2 ? ChannelMode.COM_UdpRecv_And_TcpRecv_And_TcpSend : ChannelMode.Only_TcpRecv_And_TcpSend;
                        manager.CameraDeviceIndex = ((SystemSettings)SystemSettings.Singleton).WebcamIndex;
                        manager.MicrophoneDeviceIndex = ((SystemSettings)SystemSettings.Singleton).MicrophoneIndex;
                        manager.AutoReconnect = true;
                        manager.AutoAdjustCameraEncodeQuality = false;
                        manager.CameraEncodeQuality = 10;
                        manager.CameraVideoSize = new System.Drawing.Size(640, 480);
                        // The media login id is built from the same user id and tagged as a PC
                        // client, and uses the same password hash as the logon.
                        string loginAccountID = ESFramework.MSideHelper.ConstructLoginID(id, ClientType.PC);
                        string connectPassword = ConfigurationManager.AppSettings["ConnectPassword"];
                        // ConnectEncoding must parse as an int, or the exception is handled like
                        // any other logon failure.
                        manager.Initialize(loginAccountID, this.pwdMD5, connectPassword, int.Parse(ConfigurationManager.AppSettings["ConnectEncoding"]));
                        // Chat rendering settings are fixed here, before the main window exists to
                        // use them.
                        Telrorix.ChatRendering.RenderSettings.ReferencedTextBackColor = System.Drawing.Color.FromArgb(232, 232, 232);
                        Telrorix.ChatRendering.RenderSettings.ReferencedTextFontColor = System.Drawing.Color.FromArgb(121, 121, 121);
                        Telrorix.ChatRendering.RenderSettings.TextEmotionSize = new System.Drawing.Size(18, 18);
                        Telrorix.ChatRendering.RenderSettings.TextFontSize = 15;
                        Telrorix.ChatRendering.RenderSettings.ReferencedTextFontSize = 13;
                        Telrorix.ChatRendering.RenderSettings.ReferencedTextEmotionSize = new System.Drawing.Size(16, 16);
                        Telrorix.ChatRendering.RenderSettings.LinkRedirect = true;
                        ((SystemSettings)SystemSettings.Singleton).LastLoginUserID = id;
                        ((SystemSettings)SystemSettings.Singleton).RememberPwd = this.checkBoxRememberPwd.IsChecked.HasValue ? this.checkBoxRememberPwd.IsChecked.Value : false;
                        ((SystemSettings)SystemSettings.Singleton).LastLoginPwdMD5 = this.pwdMD5;
                        ((SystemSettings)SystemSettings.Singleton).AutoLogin = this.checkBoxAutoLogin.IsChecked.HasValue ? this.checkBoxAutoLogin.IsChecked.Value : false;
                        ((SystemSettings)SystemSettings.Singleton).AddLoginUserInfo(((SystemSettings)SystemSettings.Singleton).LastLoginUserID, ((SystemSettings)SystemSettings.Singleton).RememberPwd, ((SystemSettings)SystemSettings.Singleton).LastLoginPwdMD5);
                        ((SystemSettings)SystemSettings.Singleton).Save();
                        // Must be set before Close, or OnClosing would kill the process.
                        this.startPoPMainWindow = true;
                       
                        // The app starts its main part before this window closes.
                        this.app.initialze();

                        this.Close();
                    }
                }
                catch (Exception ex)
                {
                    GlobalResourceManager.Logger.Log(ex, "login", ESBasic.Loggers.ErrorLevel.Middle);
                    CommonHelper.ShowToolTip(ex.Message);
                }
                finally
                {
                    // Also runs after a successful Close, so it only touches this window's own
                    // controls.
                    this.buttonLogin.Cursor = Cursors.Arrow;
                    this.buttonLogin.IsEnabled = true;
                }
            }
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws when the left button is no longer down; that case is ignored.
                this.DragMove();
            }
            catch
            {
            }
        }

        private void TextBlock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // If the query or bool.Parse throws, the flag stays false and the next click asks
                // again.
                bool flag = !this.GetRegisteType4Server;
                if (flag)
                {
                    string keyValue = App.PassiveEngine.QueryBeforeLogin(MyWpf.ServerIP, MyWpf.ServerPort, 2050, null);
                    // The answer must parse as a bool: "true" selects phone registration, "false"
                    // keeps account mode.
                    if (bool.Parse(keyValue))
                    {
                        this.register = RegisterMode.phone;
                    }
                    this.GetRegisteType4Server = true;
                }
                RegisterWindow window = new RegisterWindow(this.register);
                bool? dialogResult = window.ShowDialog();
                // Only a confirmed dialog fills the form.
                if (dialogResult.GetValueOrDefault() && window.DialogResult.GetValueOrDefault())
                {
                    CommonHelper.ShowToolTip(string.Format("注册成功：" + window.AccountID));
                    this.textBoxId.Text = window.AccountID;
                    // The new account's password must be typed, so the box is cleared, focused and
                    // marked for hashing.
                    this.textBoxPwd.Password = "";
                    this.textBoxPwd.Focus();
                    this.pwdIsMD5 = false;
                }
            }
            catch (Exception ex)
            {
                GlobalResourceManager.Logger.Log(ex, "LoginWindow_TextBlock_MouseDown_Error", ESBasic.Loggers.ErrorLevel.Middle);
                CommonHelper.ShowToolTip(ex.Message);
            }
        }

        //找回密码
        private void TextBlock_MouseDown_2(object sender, MouseButtonEventArgs e)
        {
            // The recovery dialog uses the same passive engine. Only the account id comes back,
            // and the password still has to be typed.
            FindPassWord window = new FindPassWord();
            window.Init(App.PassiveEngine);
            bool? dialogResult = window.ShowDialog();
            if (dialogResult.GetValueOrDefault() && window.DialogResult.GetValueOrDefault())
            {
                this.textBoxId.Text = window.AccountID;
                this.pwdIsMD5 = false;
            }
        }
        private void TextBlock_MouseDown_1(object sender, MouseButtonEventArgs e)
        {
            // Clicking the placeholder label moves focus into the password box under it.
            this.textBoxPwd.Focus() ;
        }

        private void textBoxPwd_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // Any change means the box's text, not a stored hash, is now the password.
            if (this.pwdIsMD5)
            {
                this.pwdIsMD5 = false;
            }
            // The placeholder PwdTB is shown only while the password box is empty.
            bool flag2 = this.textBoxPwd.Password.Length > 0;
            if (flag2)
            {
                bool flag3 = this.PwdTB.Visibility == Visibility.Visible;
                if (flag3)
                {
                    this.PwdTB.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                bool flag4 = this.PwdTB.Visibility == Visibility.Collapsed;
                if (flag4)
                {
                    this.PwdTB.Visibility = Visibility.Visible;
                }
            }
        }

        private void textBox1_LostFocus(object sender, RoutedEventArgs e)
        {
            // Closes the remembered-account dropdown when the id box loses focus.
            this.model.PopupIsOpen = false;
        }

        private void textBoxId_GotFocus(object sender, RoutedEventArgs e)
        {
            // BeginInvoke queues the opening on the dispatcher, so it runs after the current focus
            // event has been handled.
            this.Dispatcher.BeginInvoke(new Action(()=>this.model.PopupIsOpen = true));
        }

        private void item_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            LoginUserInfoModel selectItem = (sender as ListBox).SelectedItem as LoginUserInfoModel;
            // Cleared selections just close the dropdown.
            bool falg = selectItem == null;
            if (falg)
            {
                this.model.PopupIsOpen = false;
                return;
            }

            try
            {
                // Detached so that setting the id does not run LoginTextBox_Changed. The finally
                // block always attaches it again. Clearing the password still resets the flag,
                // which is why pwdIsMD5 is set after both assignments.
                this.textBoxId.TextChanged -= new System.Windows.Controls.TextChangedEventHandler(this.LoginTextBox_Changed);
                this.textBoxPwd.Password = "";
                this.textBoxId.Text = selectItem.LoginUserID;
                this.pwdMD5 = selectItem.LoginPwdMD5;
                this.pwdIsMD5 = true;
                this.model.PopupIsOpen = false;
            }
            catch
            {
            }
            finally
            {
                //事件恢复
                this.textBoxId.TextChanged += new System.Windows.Controls.TextChangedEventHandler(LoginTextBox_Changed); 
            }
        }

        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Failed drags are ignored, as in the grid handler.
                this.DragMove();
            }
            catch
            {
            }
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // Before login this close ends the process through OnClosing.
            this.Close();
        }
        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            // Opens the fixed link with the system's default handler.
            Process.Start("http://www.talkvendor.example/");
        }

        private void textBoxId_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Any key counts as editing and cancels the pending auto-login; spaces are blocked so
            // an id cannot contain them.
            isUpdateTextBox = true;
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
        }

        private void textBoxPwd_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Any key here also cancels the pending auto-login.
            isUpdateTextBox = true;
        }
    }
}
