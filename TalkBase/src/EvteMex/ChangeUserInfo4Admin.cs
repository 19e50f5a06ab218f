namespace EvteMex
{
    /// <summary>
    /// 企业管理员修改用户信息的参数。
    /// </summary>
    public class ChangeUserInfo4Admin
    {
        public ChangeUserInfo4Admin()
        {
        }

        public string UserID { get; set; }

        public string UserName { get; set; }

        public string PasswordMD5 { get; set; }

        public string OrgID { get; set; }

        public string Phone { get; set; }

        public string Signature { get; set; }

        public string Position { get; set; }
    }
}
