/*
 * Collects registration details in a borderless WPF dialog and submits them to the server in one
 * of two modes: a user-chosen account or a phone number checked by an SMS code. The constructor
 * picks which input rows show and hooks the SMS code button, which reads the phone number at click
 * time. The confirm handler validates the fields for the current mode, builds an escaped
 * query-style parameter string and passes it to App.PassiveEngine.Initialize with the "register"
 * key. On success it stores the new ID in AccountID and closes with DialogResult true, so the
 * caller reads AccountID only after a true result.
 */
using ESBasic.Loggers;
using EvteMex;
using GaltaVex.Controls;
using System;
using System.Windows;
using System.Windows.Input;
using ESPlus.Rapid;
using TalkBase;
using System.Text.RegularExpressions;

namespace GaltaVex.Views
{
    /// <summary>
    /// RegisterWindow.xaml 的交互逻辑
    /// </summary>
    public partial class RegisterWindow : Window
    {
        public RegisterWindow(RegisterMode mode)
        {
            // InitializeComponent must run first, because the named panels and buttons below are
            // null until the XAML has been loaded.
            InitializeComponent();
            registerMode = mode;
            // Only phone mode hides the account row, while the phone row is made visible in both
            // modes.
            if (registerMode == RegisterMode.phone)
            {
                useriD_WrapPanel.Visibility = Visibility.Collapsed;
            }
            phone_WrapPanel.Visibility = Visibility.Visible;
            // The button is set up for the register code type and marked as not logged in before
            // its click event is hooked.
            smsCodeButton.Initialize(SmsCodeType.Register);
            smsCodeButton.LoggedIn = false;
            smsCodeButton.Button_Clicked += new Action(SmsCodeButton_Button_Clicked);
            this.Height = 280;
        }
        /// <summary>
        /// Chosen once in the constructor and read by the confirm handler, both to pick which
        /// fields to validate and to pick which parameter string to send.
        /// </summary>
        private RegisterMode registerMode;
        /// <summary>
        /// Left null until the server reports success, so it is meaningful only when the dialog
        /// closes with DialogResult true.
        /// </summary>
        public string AccountID { get; set; }
       
        /// <summary>
        /// The phone number is read when the button is clicked, not when the window opens, so the
        /// button always gets what is currently typed.
        /// </summary>
        private void SmsCodeButton_Button_Clicked()
        {
            String phone = this.phone.Text.Trim();
            smsCodeButton.Phone = phone;
            smsCodeButton.Token = "验证码发送成功，手机号：" + phone;
        }
        private void DragMove4Grid(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }
        private void CloseWindow(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// The checks run in a fixed order and stop at the first failure, moving focus to that
        /// field. Account mode checks the account and phone mode checks the phone and SMS code,
        /// then both modes check the nickname and password.
        /// </summary>
        private void ConFirm_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            String account = this.account.Text.Trim();
            String smsCode = this.smsCode.Text.Trim();
            String phone = this.phone.Text.Trim();
            if (registerMode == RegisterMode.account)
            {
                if (string.IsNullOrEmpty(account))
                {
                    this.account.SelectAll();
                    this.account.Focus();
                    CommonHelper.ShowToolTip("请输入账号");
                    return;
                }
                // Any character from U+0391 up to U+FFE5 is rejected.
                if (Regex.IsMatch(account, "[\u0391-\uFFE5]"))
                {
                    CommonHelper.ShowToolTip("账号中不能包含汉字");
                    this.account.SelectAll();
                    this.account.Focus();
                    return;
                }
                // The accepted account length is 5 to 19 characters after trimming. For example,
                // 19 passes and 20 is rejected here.
                if (account.Length > 19)
                {
                    CommonHelper.ShowToolTip("账号最长不能超过20位");
                    this.account.SelectAll();
                    this.account.Focus();
                    return;
                }
                if (account.Length < 5)
                {
                    CommonHelper.ShowToolTip("账号长度不能少于5位");
                    this.account.SelectAll();
                    this.account.Focus();
                    return;
                }
            }
            else
            {
                if (string.IsNullOrEmpty(phone))
                {
                    CommonHelper.ShowToolTip("请输入手机号码");
                    this.phone.SelectAll();
                    this.phone.Focus();
                    return;
                }
                if (!CommonHelper.IsPhoneNumber(phone))
                {
                    CommonHelper.ShowToolTip("手机号码格式不正确");
                    this.phone.SelectAll();
                    this.phone.Focus();
                    return;
                }
                if (string.IsNullOrEmpty(smsCode))
                {
                    CommonHelper.ShowToolTip("请输入验证码");
                    this.smsCode.SelectAll();
                    this.smsCode.Focus();
                    return;
                }
            }

            // Unlike the account and phone values, the nickname is not trimmed, so a nickname of
            // only spaces passes this check.
            String name = this.name.Text;
            if (string.IsNullOrEmpty(name))
            {
                CommonHelper.ShowToolTip("请输入用户昵称");
                this.name.SelectAll();
                this.name.Focus();
                return;
            }
            String pass = password.Password;
            if (string.IsNullOrEmpty(pass))
            {
                CommonHelper.ShowToolTip("请输入密码");
                this.password.SelectAll();
                this.password.Focus();
                return;
            }
            // The accepted password length is 6 to 20 characters. For example, 6 and 20 pass,
            // while 5 and 21 are rejected.
            if (pass.Length < 6)
            {
                CommonHelper.ShowToolTip("请输入至少6为数的密码");
                this.password.SelectAll();
                this.password.Focus();
                return;
            }
            if (pass.Length > 20)
            {
                CommonHelper.ShowToolTip("密码最长不能超过20位");
                this.password.SelectAll();
                this.password.Focus();
                return;
            }
            if (pass != confirmPassword.Password)
            {
                CommonHelper.ShowToolTip("密码不一致");
                this.confirmPassword.SelectAll();
                this.confirmPassword.Focus();
                return;
            }

            // The button is disabled while the synchronous server call runs, which blocks a second
            // submission. Every failure path below turns it back on.
            ConFirm.IsEnabled = false;
            try
            {
                // Each value is escaped, so a '&' or '=' in it cannot split the parameter string.
                String param = "account" + string.Format("?userName={0}&name={1}&pass={2}", Uri.EscapeDataString(account), Uri.EscapeDataString(name), Uri.EscapeDataString(pass));
                if (registerMode == RegisterMode.phone)
                {
                    // In phone mode the nickname is sent as userName, and the phone number is sent
                    // twice, as phone and as account. The typed account is not sent.
                    param = "phone" + string.Format("?userName={0}&pass={1}&phone={2}&smsToken={3}&verificationMode={4}&phoneType={5}&registerModName={6}&account={7}",
                        new object[] { Uri.EscapeDataString(name), Uri.EscapeDataString(pass), Uri.EscapeDataString(phone), Uri.EscapeDataString(smsCode), "2", 1, "", Uri.EscapeDataString(phone) });
                }

                // If the call returns anything other than a LogonResponse, response is null and
                // the next line throws, which lands in the catch below.
                var response = App.PassiveEngine.Initialize("register", param, MyWpf.ServerIP, MyWpf.ServerPort, null) as ESPlus.Application.Basic.LogonResponse;
                switch (response.FailureCause)
                {
                    case "AccountExists":
                        CommonHelper.ShowToolTip("注册失败：账号已存在");
                        break;
                    case "PhoneExists":
                        CommonHelper.ShowToolTip("注册失败：手机号已被注册");
                        break;
                    case "InvalidSMSToken":
                        CommonHelper.ShowToolTip("注册失败：验证码无效");
                        break;
                    case "SMSTokenExpired":
                        CommonHelper.ShowToolTip("注册失败：验证码已过期");
                        break;
                    case "VerificationInfoWrong":
                        CommonHelper.ShowToolTip("注册失败：验证信息错误");
                        break;
                    case "InvalidAccount":
                        CommonHelper.ShowToolTip("注册失败：账号格式不正确");
                        break;
                    case "Error":
                        CommonHelper.ShowToolTip("注册失败：服务器错误");
                        break;
                    // A cause that matches no known code and lacks the Succeed prefix is shown to
                    // the user unchanged.
                    default:
                        // On success the server packs the new account ID into FailureCause after
                        // the Succeed prefix, so "Succeed10001" gives AccountID "10001".
                        if (response.FailureCause.StartsWith(RegisterResult.Succeed.ToString()))
                        {
                            AccountID = response.FailureCause.Substring(RegisterResult.Succeed.ToString().Length);
                        }
                        else
                        {
                            CommonHelper.ShowToolTip(response.FailureCause);
                        }
                        break;
                }

                // The prefix is checked again after the switch, so success is decided by the same
                // test that set AccountID.
                if (response.FailureCause.StartsWith(RegisterResult.Succeed.ToString()))
                {
                    DialogResult = true;
                    this.Close();
                }
                else
                {
                    ConFirm.IsEnabled = true;
                }
            }
            catch (Exception ee)
            {
                // The button is re-enabled before logging, so the user can retry even after an
                // exception.
                ConFirm.IsEnabled = true;
                GlobalResourceManager.Logger.Log(ee, "发送邀请短信出现问题", ErrorLevel.Standard);
                CommonHelper.ShowToolTip("注册失败:" + ee.Message);
            }
        }

        private void account_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Marking Space as handled stops the key from reaching the account box, so a space
            // cannot be typed there.
            if(e.Key == Key.Space)
            {
                e.Handled = true;
            }
        }
    }
}
