/*
 * Collects a new person's account, name, password, confirmation and optional phone, checks them,
 * and registers the person through a server query. The organization is the one last clicked in
 * this window, or else the main window's organization view parent. The server's numeric reply
 * decides which tooltip is shown. On any reply other than the three conflict cases, the person and
 * organization back-management views are reloaded and the window closes.
 */
using ESPlus.Serialization;
using EvteMex;
using GaltaVex.Controls;
using GaltaVex.Views;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TalkBase;

namespace GaltaVex.BackManagement
{
    public partial class AddPerson : Window
    {
        List<Member> memberData;
        public AddPerson()
        {
            memberData = new List<Member>();
            this.InitializeComponent();
        }

        private void CloseBtn_MouseEnter(object sender, MouseEventArgs e)
        {
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        /// <summary>
        /// Checks run in a fixed order and stop at the first failure, so only one tooltip appears
        /// at a time. Every field is compared after trimming.
        /// </summary>
        private void Button_MouseUp(object sender, MouseButtonEventArgs e)
        {
            string pw;

            pw = this.password.Password.Trim();
            if (id.Text.Trim() == "")
            {
                EvteMex.CommonHelper.ShowToolTip("[account-required]");
                id.ScrollToEnd();
                id.Focus();
                return;
            }
            if (name.Text.Trim() == "")
            {
                EvteMex.CommonHelper.ShowToolTip("[name-required]");
                name.ScrollToEnd();
                name.Focus();
                return;
            }
            if (pw == "")
            {
                EvteMex.CommonHelper.ShowToolTip("[password-required]");
                return;
            }
            if (confirmPassword.Password.Trim() == "")
            {
                EvteMex.CommonHelper.ShowToolTip("[confirm-password-required]");
                return;
            }
            // Length is measured on the trimmed text: "  abc12 " becomes "abc12", which is 5
            // characters and fails here. Lengths 6 through 20 pass both checks.
            if (pw.Length < 6)
            {
                EvteMex.CommonHelper.ShowToolTip("密码需要6-20个字符之间");
                password.SelectAll();
                password.Focus();
                return;
            }
            if(pw.Length > 20)
            {
                EvteMex.CommonHelper.ShowToolTip("密码需要6-20个字符之间");
                password.SelectAll();
                password.Focus();
                return;
            }
            if (this.password.Password.Trim() != this.confirmPassword.Password.Trim())
            {
                EvteMex.CommonHelper.ShowToolTip("密码和确认密码不一致");
                return;
            }
            // Phone is optional. It is checked for format only when something other than
            // whitespace was entered.
            if("" != phone.Text.Trim())
            {
                if (!EvteMex.CommonHelper.IsPhoneNumber(phone.Text.Trim()))
                {
                    EvteMex.CommonHelper.ShowToolTip("手机号格式错误，3～18位有效字符");
                    phone.SelectAll();
                    phone.Focus();
                    return;
                }
            }
            try
            {
                // The wait cursor is set inside the try so the finally restores the arrow on every
                // path, including an exception from the query. Early returns above never change
                // the cursor.
                this.Cursor = Cursors.Wait;
                string uid = this.id.Text.Trim();
                string uname = this.name.Text.Trim();
                // Only the output of MD5String2 is placed in the contract, never the typed
                // password text.
                string password = ESBasic.Security.SecurityHelper.MD5String2(this.password.Password.Trim());
                string uphone = this.phone.Text.Trim();
                // orgID stays null until an organization panel is clicked. Until then, the main
                // window's orgViewBox.ParentID is used.
                EvteMex.RegisterUserContract model = new EvteMex.RegisterUserContract(uid, uname, this.orgID ?? App.MainWindow.orgViewBox.ParentID, password, uphone);
                // The contract is serialized with CompactPropertySerializer and sent as query 21.
                // The reply comes back as a byte array.
                byte[] bytes = (byte[])App.PassiveEngine.CustomizeOutter.Query(21, ESPlus.Serialization.CompactPropertySerializer.Default.Serialize(model));
                // Only the first four bytes of the reply are read. They are taken as an Int32 and
                // cast to RegisterResult.
                TalkBase.RegisterResult lResult = (TalkBase.RegisterResult)System.BitConverter.ToInt32(bytes, 0);
                switch (lResult)
                {
                    case TalkBase.RegisterResult.Existed:
                        EvteMex.CommonHelper.ShowToolTip("账号已使用,请重新输入");
                        id.ScrollToEnd();//账号过长时涉总想看到结尾
                        id.Focus();
                        break;
                    case TalkBase.RegisterResult.PhoneExisted:
                        EvteMex.CommonHelper.ShowToolTip("手机号已使用,请重新输入");
                        phone.ScrollToEnd();
                        phone.Focus();
                        break;
                    case TalkBase.RegisterResult.AddingOverRange:
                        EvteMex.CommonHelper.ShowToolTip("人员添加数量已经超过单位限定人数，请联系管理员");
                        break;
                    // Any result other than the three conflict values counts as success.
                    default:
                        EvteMex.CommonHelper.ShowToolTip("[person-added]");
                        // Both back-management views reload their data and re-render before the
                        // window closes, so the new person shows up in each.
                        App.MainWindow.BackMain.personBack.InitializeUser(null);
                        App.MainWindow.BackMain.personBack.UserRender_UISafe(0, false);
                        App.MainWindow.BackMain.OrgBack.InitializeData(true, null);
                        App.MainWindow.BackMain.OrgBack.UserRender_UISafe(0, true, false);
                        this.Close();
                        break;
                }
            }
            catch (System.Exception exp)
            {
                EvteMex.CommonHelper.ShowToolTip("发生异常：" + exp.Message);
            }
            finally
            {
                this.Cursor = Cursors.Arrow;
            }
        }


        private void Button_MouseUp_1(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// Set by StackPanel_PreviewMouseDown and read when the contract is built.
        /// </summary>
        internal string orgID;
        private void StackPanel_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            StackPanel panel = (StackPanel)sender;
             // The clicked panel's DataContext supplies both the ID kept for registration and the
             // name shown in selOrgName.
             OrayOrganization basicOrg = panel.DataContext as OrayOrganization;
            this.orgID = basicOrg.ID;
            selOrgName.Text = basicOrg.Name;
        }
    }
}
