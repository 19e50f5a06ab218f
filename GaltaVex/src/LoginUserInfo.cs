/*
 * Stores one saved login: user ID, password field, remember flag and an Orderby value that only
 * this assembly can set.
 */
using System;
using OMCS.Passive;

namespace GaltaVex
{
    //为了方便序列化和反序列化，定义成public类型，并且字段是public的。
    [Serializable]
    public class LoginUserInfo
    {
        public string loginUserID { get; set; }

        public string loginPwdMD5 { get; set; }

        public bool rememberPwd { get; set; }

        public int Orderby { get; internal set; }

        public LoginUserInfo()
        {
        }
    }
}
