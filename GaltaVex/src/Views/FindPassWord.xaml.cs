using System;
using System.Windows;
using ESPlus.Rapid;
using EvteMex;
using Newtonsoft.Json.Linq;

namespace GaltaVex.Views
{
    /// <summary>
    /// 找回密码：用绑定的手机号和短信验证码重设密码（登录前，向服务器查询）。
    /// </summary>
    public partial class FindPassWord : Window
    {
        /// <summary>
        /// 登录前发送重设密码的验证码（消息为手机号，回复 "true" 表示已发送）
        /// </summary>
        private const int SendResetPasswordCode = 2053;

        /// <summary>
        /// 登录前重设密码（消息为 {Phone, SmsCode, PasswordMD5}，回复为该账号的ID，失败为空）
        /// </summary>
        private const int ResetPassword = 2054;

        private IRapidPassiveEngine rapidPassiveEngine;

        public FindPassWord()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// 重设了密码的账号
        /// </summary>
        public string AccountID { get; private set; }

        public void Init(IRapidPassiveEngine engine)
        {
            this.rapidPassiveEngine = engine;
        }

        private void btn_SmsCode_Click(object sender, RoutedEventArgs e)
        {
            string phone = this.txb_Phone.Text.Trim();
            if (!CommonHelper.IsPhoneNumber(phone))
            {
                CommonHelper.ShowToolTip("请输入正确手机号");
                return;
            }
            try
            {
                string result = this.rapidPassiveEngine.QueryBeforeLogin(MyWpf.ServerIP, MyWpf.ServerPort, SendResetPasswordCode, phone);
                CommonHelper.ShowToolTip(result == "true" ? "验证码发送成功" : "该手机号没有绑定账号");
            }
            catch (Exception ex)
            {
                CommonHelper.ShowToolTip(ex.Message);
            }
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            string phone = this.txb_Phone.Text.Trim();
            string smsCode = this.txb_SmsCode.Text.Trim();
            string password = this.txb_NewPassword.Password;
            if (!CommonHelper.IsPhoneNumber(phone) || smsCode.Length == 0)
            {
                CommonHelper.ShowToolTip("请输入手机号和验证码");
                return;
            }
            if (password.Length == 0 || password != this.txb_ConfirmPassword.Password)
            {
                CommonHelper.ShowToolTip("两次输入的密码不一致");
                return;
            }
            try
            {
                JObject request = new JObject { { "Phone", phone }, { "SmsCode", smsCode }, { "PasswordMD5", ESBasic.Security.SecurityHelper.MD5String2(password) } };
                string accountID = this.rapidPassiveEngine.QueryBeforeLogin(MyWpf.ServerIP, MyWpf.ServerPort, ResetPassword, request.ToString());
                if (string.IsNullOrEmpty(accountID))
                {
                    CommonHelper.ShowToolTip("验证码错误");
                    return;
                }
                this.AccountID = accountID;
                CommonHelper.ShowToolTip("密码已重设");
                this.DialogResult = true;
            }
            catch (Exception ex)
            {
                CommonHelper.ShowToolTip(ex.Message);
            }
        }
    }
}
