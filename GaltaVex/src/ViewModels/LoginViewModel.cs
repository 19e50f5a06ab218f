/*
 * Backs a login view with a popup-open flag and a list of login accounts, each setter storing the
 * value and then raising PropertyChanged with the property name. LoginUserInfoModel holds one
 * account entry, starting with empty strings and remember-password off.
 */
using GaltaVex.Models;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices.WindowsRuntime;

namespace GaltaVex.ViewModels
{
    /// <summary>
    /// 个人信息绑定类
    /// </summary>
    public class LoginViewModel : INotifyPropertyChanged
    {
        private bool popupIsOpen;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 是否显示弹出框
        /// </summary>
        public bool PopupIsOpen
        {
            get => popupIsOpen;
            set
            {
                popupIsOpen = value;
                // Raised on every assignment, even when the new value equals the old one.
                this.OnPropertyChangeed(new PropertyChangedEventArgs(nameof(PopupIsOpen)));
            }
        }

        //下拉的登录用户名称
        private ObservableCollection<LoginUserInfoModel> names;

        public ObservableCollection<LoginUserInfoModel> LoginUserList
        {
            get => names;
            set
            {
                // This notification covers replacing the whole collection; adds and removes inside
                // it are reported by the ObservableCollection itself.
                this.names = value;
                this.OnPropertyChangeed(new PropertyChangedEventArgs(nameof(LoginUserList)));
            }
        }

        /// <summary>
        /// The field is set directly, skipping notification, which is harmless because no handler
        /// can be subscribed during construction.
        /// </summary>
        public LoginViewModel()
        {
            //关闭弹出框
            PopupIsOpen = false;
            //可以绑定用户的登录信息
            names = new ObservableCollection<LoginUserInfoModel>()
            {
            };
        }

        private void OnPropertyChangeed(PropertyChangedEventArgs e)
        {
            this.PropertyChanged?.Invoke(this, e);
        }
    }

    public class LoginUserInfoModel
    {
        /// <summary>
        /// 登录账号
        /// </summary>
        private string loginUserID;

        /// <summary>
        /// 登录密码MD5
        /// </summary>
        private string loginPwdMD5;

        /// <summary>
        /// 是否记住密码
        /// </summary>
        private bool rememberPwd;

        public string LoginUserID { get => loginUserID; set => loginUserID = value; }
        public string LoginPwdMD5 { get => loginPwdMD5; set => loginPwdMD5 = value; }
        public bool RememberPwd { get => rememberPwd; set => rememberPwd = value; }

        public LoginUserInfoModel()
        {
            this.loginUserID = string.Empty;
            this.loginPwdMD5 = string.Empty;
            this.rememberPwd = false;
        }
    }
}
