/*
 * Lets the signed-in user change their password. The constructor takes the shared resource center
 * and current user from App and sets up the SMS code button. Confirm_Click then checks the old and
 * new passwords one field at a time and stops at the first failure, showing a tooltip and focusing
 * that box. Only when every check passes are both values passed through SecurityHelper.MD5String2
 * and sent via ChangeMyPassword, with the result or any exception shown as a tooltip.
 */
using EvteMex;
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;

namespace GaltaVex.Controls
{
    /// <summary>
    /// UpdatePasswordBox.xaml 的交互逻辑
    /// </summary>
    public partial class UpdatePasswordBox : UserControl
    {
        TalkBase.Client.ResourceCenter<ZaltaVex, OrayGroup, OrayOrganization> resourceCenter;
        ZaltaVex currentUser;

        public UpdatePasswordBox()
        {
            // These fields are read before InitializeComponent, so they are set before any handler
            // wired in XAML can run; currentUser may be null, which the check below guards.
            resourceCenter = App.ResourceCenter;
            currentUser = resourceCenter.ClientGlobalCache.CurrentUser;

            InitializeComponent();

            // The SMS type is set to ResetPassword before the click handler is subscribed.
            smsCodeButton.Initialize(TalkBase.SmsCodeType.ResetPassword);
            smsCodeButton.Button_Clicked += SmsCodeButton_Button_Clicked;

            if (currentUser != null)
            {
                string phone = ClientBusinessOutter.Instance.GetUserPhone(currentUser.UserID);
            }
        }

        /// <summary>
        /// 字母或数字正则表达式
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static bool IsLetterOrNumber(string str)
        {
            // Accepts one or more ASCII letters or digits only, so an empty string fails because
            // of the + quantifier.
            bool res = Regex.IsMatch(str, "^[a-zA-Z0-9]+$");
            return res;
        }

        private void Confirm_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Trimming means input of only spaces counts as empty, and the new password's
                // length and format checks all run on the trimmed value.
                string old = (oldPwd.Password as string).Trim();
                if (string.IsNullOrEmpty(old))
                {
                    EvteMex.CommonHelper.ShowToolTip("请输入原密码。");
                    oldPwd.SelectAll();
                    oldPwd.Focus();
                    return;
                }

                string newp = (txb_NewPassword.Password as string).Trim();
                if (string.IsNullOrEmpty(newp))
                {
                    EvteMex.CommonHelper.ShowToolTip("请输入新密码。");
                    txb_NewPassword.SelectAll();
                    txb_NewPassword.Focus();
                    return;
                }

                // Together with the next check this allows lengths 6 to 20 inclusive: "abc12" (5
                // characters) is rejected, while "abc123" (6) passes.
                if (newp.Length < 6)
                {
                    EvteMex.CommonHelper.ShowToolTip("密码长度不应小于6位。");
                    txb_NewPassword.SelectAll();
                    txb_NewPassword.Focus();
                    return;
                }

                if (newp.Length > 20)
                {
                    EvteMex.CommonHelper.ShowToolTip("密码长度不应大于20位。");
                    txb_NewPassword.SelectAll();
                    txb_NewPassword.Focus();
                    return;
                }

                string reg = @"^[a-zA-Z0-9]+$";
                bool res = Regex.IsMatch(newp, reg);
                if (!res)
                {
                    EvteMex.CommonHelper.ShowToolTip("密码格式不支持。");
                    txb_NewPassword.SelectAll();
                    txb_NewPassword.Focus();
                    return;
                }

                // The confirmation box is compared untrimmed, so "abc123 " typed with a trailing
                // space does not match the trimmed "abc123".
                if (newp != (txb_NewPassword_1.Password as string))
                {
                    EvteMex.CommonHelper.ShowToolTip("两次密码输入不一致。");
                    txb_NewPassword_1.SelectAll();
                    txb_NewPassword_1.Focus();
                    return;
                }

                // Both passwords are transformed the same way, and only the transformed strings
                // are passed to ChangeMyPassword.
                string pwd1 = ESBasic.Security.SecurityHelper.MD5String2(old);
                string pwd2 = ESBasic.Security.SecurityHelper.MD5String2(newp);

                TalkBase.ChangePasswordResult  result = App.ResourceCenter.ClientOutter.ChangeMyPassword(pwd1, pwd2);
                if (result == TalkBase.ChangePasswordResult.Success)
                {
                    EvteMex.CommonHelper.ShowToolTip("修改密码成功。");
                }
                else
                {
                    // The failure reason text comes from GetFieldText on the returned enum value.
                    EvteMex.CommonHelper.ShowToolTip("修改密码不成功：" + ESBasic.EnumDescription.GetFieldText(result));
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from ChangeMyPassword, is logged and its message is
                // shown instead of being rethrown.
                GlobalResourceManager.Logger.Log(ex, "修改密码失败。", ESBasic.Loggers.ErrorLevel.Standard);
                EvteMex.CommonHelper.ShowToolTip(ex.Message);
            }
            finally
            {
                // Runs on every exit path, including the early returns after failed validation, so
                // the OK button always ends up enabled.
                btn_ok.IsEnabled = true;
            }
        }

        private void SmsCodeButton_Button_Clicked()
        {
        }
    }
}
