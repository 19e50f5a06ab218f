/*
 * Lets an administrator edit one user's name, signature, position, phone and password. The
 * constructor fills the fields from a ZaltaVex wrapped in ZaltaVexPlus. Button_MouseUp checks the
 * input, sends ChangeUserInfo4Admin, updates the client cache, reloads this user in the
 * back-office lists and closes the window. The IsModifyPassWord flag links password_KeyDown to the
 * save handler: it decides whether a new hash or the stored one is sent.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using EvteMex;
using ESBasic.Security;
using GaltaVex.Models;
using System.Text.RegularExpressions;
using ESBasic.Loggers;
using ESPlus.Rapid;
using GaltaVex.Views;
using TalkBase;
using TalkBase.Client;

namespace GaltaVex.BackManagement
{
    /// <summary>
    /// ModifyPerson.xaml 的交互逻辑
    /// </summary>
    public partial class ModifyPerson : Window
    {
        /// <summary>
        /// Set by password_KeyDown on the first key press in the password box. Until then, saving
        /// resends the stored PasswordMD5 even though both password boxes must be filled.
        /// </summary>
        private bool IsModifyPassWord = false;
        /// <summary>
        /// Only the ZaltaVex constructor assigns this; the parameterless constructor leaves it null
        /// while the save handler still reads it.
        /// </summary>
        internal ZaltaVexPlus oray;
        private int headImageIndex;

        public ModifyPerson()
        {
            this.InitializeComponent();
            this.headImageIndex = 0;
        }

        public ModifyPerson(ZaltaVex zaltaVex)
        {
            // These fields are set before InitializeComponent. The control texts are filled after
            // it, because the named controls exist only once it has run.
            this.headImageIndex = zaltaVex.HeadImageIndex;
            this.oray = new ZaltaVexPlus(zaltaVex);
            this.InitializeComponent();
            // The position row is shown or hidden according to the organization option.
            this.position_StackPanel.Visibility = CommonOptions.InitialOptions.OrgEnabled.GetVisibility();
            this.id.Text = oray.ID;
            name.Text = oray.Name;
            signature.Text = oray.Signature;
            position.Text = oray.Position;
            // The phone number is read through ClientBusinessOutter by UserID, not from the
            // wrapper.
            phone.Text = ClientBusinessOutter.Instance.GetUserPhone(oray.UserID);
        }

        private void Tv_pwd1_TextInput(object sender, TextCompositionEventArgs e)
        {
            string regex;
            bool result;
            regex = ("^[a-zA-Z0-9!@#$%^&*()+_=-]{6,20}$");
            result = System.Text.RegularExpressions.Regex.Match(e.Text, regex).Success;
            if (result)
            {
                e.Handled = (true);
                return;
            }
        }


        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void Tv_id_TextInput(object sender, TextCompositionEventArgs e)
        {
            Regex regex;
            bool result;
            // Only digits get through: each typed chunk must be 1 to 20 digits. Anything else,
            // such as "a", is marked handled and never reaches the box, while "7" passes.
            regex = new Regex("^[0-9]{1,20}$");
            result = !regex.IsMatch(e.Text);
            if (result)
            {
                e.Handled = (true);
                return;
            }
        }

        private void Button_MouseUp(object sender, MouseButtonEventArgs e)
        {
            string pwd;
            string phone;
            bool check;
            bool check2;
            bool checkConfirm;
            bool check3;
            bool check4;
            bool check5;
            // The save stops silently when App.WhetherOnline returns false.
            if (!App.WhetherOnline())
            {
                return;
            }
            // The checks run in a fixed order, and the first failure shows its tooltip and
            // returns, so only one message appears per click.
            check = string.IsNullOrEmpty(this.name.Text);
            if (check)
            {
                CommonHelper.ShowToolTip(EvteMex.CommonHelper.GetResString(48897));
                this.name.ScrollToEnd();
                return;
            }
            pwd = this.password.Password.Trim();
            check2 = string.IsNullOrEmpty(pwd);
            if (check2)
            {
                CommonHelper.ShowToolTip(EvteMex.CommonHelper.GetResString(51674));
                return;
            }
            checkConfirm = string.IsNullOrEmpty(this.confirmPassword.Password.Trim());
            if (checkConfirm)
            {
                CommonHelper.ShowToolTip(EvteMex.CommonHelper.GetResString(51674));
                return;
            }
            // Bounds apply to the trimmed password. For example, "abc12" (5 chars) is rejected,
            // and 6 to 20 chars pass.
            check4 = pwd.Length < 6;
            if (check4)
            {
                CommonHelper.ShowToolTip(EvteMex.CommonHelper.GetResString(72184));
                this.password.SelectAll();
                this.password.Focus();
                return;
            }
            check5 = pwd.Length > 20;
            if (check5)
            {
                CommonHelper.ShowToolTip(EvteMex.CommonHelper.GetResString(72201));
                this.password.SelectAll();
                this.password.Focus();
                return;
            }
            // Both boxes are compared after trimming, so surrounding spaces do not cause a
            // mismatch.
            check3 = this.password.Password.Trim() != this.confirmPassword.Password.Trim();
            if (check3)
            {
                CommonHelper.ShowToolTip(EvteMex.CommonHelper.GetResString(51706));
                return;
            }

            bool check6;
            phone = this.phone.Text;
            // An empty phone is allowed and skips the format check, which means a blank phone can
            // be saved.
            if (phone.Length > 0)
            {
                check6 = !EvteMex.CommonHelper.IsPhoneNumber(phone);
                if (check6)
                {
                    CommonHelper.ShowToolTip(EvteMex.CommonHelper.GetResString(87206));
                    this.phone.SelectAll();
                    this.phone.Focus();
                    return;
                }
            }

            try
            {
                // The wait cursor is reset in finally on every exit, including the early return on
                // a server error.
                this.Cursor = System.Windows.Input.Cursors.Wait;
                string signatureString = signature.Text.Trim();
                string nameString = name.Text.Trim();
                string position1 = this.position.Text.Trim();
                string passWord = this.oray.PasswordMD5;
                if (!string.IsNullOrEmpty(this.password.Password.Trim()) && IsModifyPassWord)
                {
                    // The hash comes from SecurityHelper.MD5String2 over the trimmed text, the
                    // same text the length checks used.
                    passWord = SecurityHelper.MD5String2(this.password.Password.Trim());
                }

                ReturnResultContract changeUserInfo = ClientBusinessOutter.Instance.ChangeUserInfo4Admin(
                    oray.ID, nameString, signatureString,
                    passWord, oray.OrgID, phone, position1
                );
                var p = changeUserInfo;
                // A non-zero ErrorCode means the change was refused; its ErrorCause is shown and
                // the window stays open.
                if (p.ErrorCode != 0)
                {
                    CommonHelper.ShowToolTip(changeUserInfo.ErrorCause);
                    return;
                }
                else
                {
                    bool change = false;
                    if (headImageIndex != oray.HeadImageIndex)
                    {
                        change = true;
                    }

                    if (change)
                    {
                        // A head image change is sent only when the two indexes differ.
                        App.ResourceCenter.ClientOutter.ChangeMyHeadImage(headImageIndex, null);
                    }
                    // The local cache is updated after the server accepts the change. The
                    // logged-in user's own record is edited when the IDs match; otherwise the
                    // cached entry for that ID is edited.
                    if (oray.ID == App.PassiveEngine.CurrentUserID)
                    {
                        ZaltaVex currentUser = App.ResourceCenter.ClientGlobalCache.CurrentUser;
                        currentUser.Phone = (phone);
                    }
                    else
                    {
                        ZaltaVex user = App.ResourceCenter.ClientGlobalCache.GetUser(oray.ID);
                        user.Phone = (phone);
                    }
                    CommonHelper.ShowToolTip(EvteMex.CommonHelper.GetResString(75577));
                    // A one-element list is passed to both the org and person reloads, so only
                    // this user is refreshed.
                    List<string> userList = new List<string>();
                    userList.Add(oray.ID);
                    ((BackMainWindow)((MainWindow)App.MainWindow).BackMain).orgBack.AgainLoadData(userList);
                    ((BackMainWindow)((MainWindow)App.MainWindow).BackMain).personBack.AgainLoadUserData(userList);
                    this.Close();
                }
            }
            catch (Exception ex)
            {
                // Exceptions are shown to the user and logged, and the window is left open for
                // another try.
                CommonHelper.ShowToolTip(ex.Message);
                GlobalResourceManager.Logger.Log(ex, EvteMex.CommonHelper.GetResString(75595), ErrorLevel.Standard);
            }
            finally
            {
                this.Cursor = System.Windows.Input.Cursors.Arrow;
            }
        }

        /// <summary>
        /// Closing happens on mouse down here but on mouse up in Button_MouseUp_1; neither handler
        /// saves anything.
        /// </summary>
        private void Button_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void Button_MouseUp_1(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void password_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            bool result;
            result = !IsModifyPassWord;
            // Only the first key press changes state; later presses find the flag already set.
            if (result)
            {
                IsModifyPassWord = true;
                return;
            }
        }
    }
}
