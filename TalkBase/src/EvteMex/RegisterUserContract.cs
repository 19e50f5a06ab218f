using System;

namespace EvteMex
{
    /// <summary>
    /// 管理员添加用户（BusinessInfoTypes.RegisterUser）的参数。
    /// </summary>
    public class RegisterUserContract
    {
        public RegisterUserContract()
        {
        }

        public RegisterUserContract(string userID, string name, string orgID, string passwordMD5, string phone)
        {
            this.UserID = userID;
            this.Name = name;
            this.OrgID = orgID;
            this.PasswordMD5 = passwordMD5;
            this.Phone = phone;
        }

        public string UserID { get; set; }

        public string Name { get; set; }

        public string OrgID { get; set; }

        public string PasswordMD5 { get; set; }

        public string Phone { get; set; }
    }
}
