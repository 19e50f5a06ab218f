/*
 * Lets the current user bind a phone number, or change an existing one, after verifying an SMS
 * code. The caller sets IsUpdatePhone and then calls Init, which either shows the stored phone
 * read-only or clears the phone box for entry. When the SMS button raises Button_Clicked, the
 * trimmed phone text is copied into its Phone property. The OK handler validates the input and
 * calls ChangeMyPhone on the business singleton. It then shows the result text and closes; any
 * exception is logged and shown, and the window stays open.
 */
using ESBasic;
using ESBasic.Loggers;
using EvteMex;
using System;
using System.Windows;
using System.Windows.Input;
using TalkBase;

namespace GaltaVex.Views
{
    /// <summary>
    /// 修改手机号。
    /// </summary>
    public partial class ChangeMyPhone : Window
    {
        private bool isUpdatePhone;//原来有手机号，现在修改
        private string newPhone;

        public string NewPhone
        {
            get { return newPhone; }
            set { newPhone = value; }
        }

        public bool IsUpdatePhone
        {
            get { return isUpdatePhone; }
            set { isUpdatePhone = value; }
        }

        public ChangeMyPhone()
        {
            InitializeComponent();

            this.smsCodeButton.Initialize(SmsCodeType.ChangePhone);
            this.smsCodeButton.Button_Clicked += SmsCodeButton_Button_Clicked;
            // newPhone starts empty, and in update mode nothing here overwrites it, so
            // ChangeMyPhone receives "" unless the caller set NewPhone.
            this.newPhone = "";
        }

        /// <summary>
        /// Call this after setting IsUpdatePhone, because the constructor applies neither mode.
        /// </summary>
        internal void Init()
        {
            if (this.IsUpdatePhone)
            {
                this.Title = CydebexLanResourceHelper.WlanCardInfoController_TB4;

                this.tb_title.Text = this.Title;
                this.phone.IsHitTestVisible = false;
                string curPhone = (string)(App.ResourceCenter.ClientGlobalCache.CurrentUser.Phone);
                this.phone.Text = curPhone;

            }
            else
            {
                this.Title = CydebexLanResourceHelper.Common_BD;

                this.tb_title.Text = this.Title;
                this.phone.IsHitTestVisible = true;
                this.phone.Background = null;
                this.phone.SelectAll();
                this.phone.Focus();
                // The box is cleared after focusing, so it opens empty with the caret inside it.
                this.phone.Text = "";
            }
        }

        private void Grid_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void Button_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void SmsCodeButton_Button_Clicked()
        {
            string phoneNumber = (string)this.phone.Text.Trim();
            this.smsCodeButton.Phone = phoneNumber;
        }

        private void Button_PreviewMouseDown_1(object sender, MouseButtonEventArgs e)
        {
            ChangePhoneResult result;
            try
            {
                string smsCode = (string)this.smsCode.Text.Trim();

                // In update mode the phone box is not read, so newPhone keeps whatever NewPhone
                // held.
                if (!this.IsUpdatePhone)
                {
                    this.newPhone = (string)this.phone.Text.Trim();
                    if (string.IsNullOrEmpty(this.newPhone))
                    {
                        EvteMex.CommonHelper.ShowToolTip(CydebexLanResourceHelper.TipContent_PLZ_IP_2);
                        this.phone.SelectAll();
                        this.phone.Focus();
                        return;
                    }
                    if (!EvteMex.CommonHelper.IsPhoneNumber((string)this.newPhone))
                    {
                        EvteMex.CommonHelper.ShowToolTip(CydebexLanResourceHelper.TipContent_PLZ_RE);
                        this.phone.SelectAll();
                        this.phone.Focus();
                        return;
                    }
                }

                if (string.IsNullOrEmpty(smsCode))
                {
                    EvteMex.CommonHelper.ShowToolTip(CydebexLanResourceHelper.Common_PLZ_Input_TB8);
                    this.smsCode.SelectAll();
                    this.smsCode.Focus();
                    return;
                }

                // The button is disabled before the server call.
                this.btn_OK.IsEnabled = false;
                result = ClientBusinessOutter.Instance.ChangeMyPhone((string)this.newPhone, (string)smsCode);

                if (result == ChangePhoneResult.SUCCESS)
                {
                    // Only SUCCESS sets DialogResult true, which is how the caller of ShowDialog
                    // can tell success apart from other outcomes.
                    this.DialogResult = true;
                }

                // The result's description text is shown for every outcome, success or failure,
                // and the window closes in both cases.
                EvteMex.CommonHelper.ShowToolTip(EnumDescription.GetFieldText((object)result));
                this.Close();
            }
            catch (Exception ox)
            {
                // The error is logged under the "CS_ChangeMyPhone" tag, and its message is shown
                // without closing the window.
                GlobalResourceManager.Logger.Log(ox, "CS_ChangeMyPhone", ErrorLevel.Standard);
                EvteMex.CommonHelper.ShowToolTip(ox.Message);
            }
        }
    }
}
