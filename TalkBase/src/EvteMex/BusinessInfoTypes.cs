namespace EvteMex
{
    /// <summary>
    /// 程序自己的业务消息类型（由 ClientBusinessOutter 发出、ClientBusinessHandler 处理）。
    /// </summary>
    public static class BusinessInfoTypes
    {
        /// <summary>
        /// 发送短信验证码：SendSmsCodeContract，回复首字节为 bool。
        /// </summary>
        public const int SendSmsCode = 10;

        /// <summary>
        /// 管理员添加用户：RegisterUserContract，回复为 Int32 的 RegisterResult。
        /// </summary>
        public const int RegisterUser = 21;

        /// <summary>
        /// 获取用户的手机号：用户ID（UTF-8），回复为手机号（UTF-8）。
        /// </summary>
        public const int GetUserPhone = 22;

        /// <summary>
        /// 换绑手机：ChangePhoneContract，回复为 Int32 的 ChangePhoneResult。
        /// </summary>
        public const int ChangeMyPhone = 23;

        /// <summary>
        /// 管理员修改用户信息：ChangeUserInfo4Admin，回复为 ReturnResultContract。
        /// </summary>
        public const int ChangeUserInfo4Admin = 2031;

        /// <summary>
        /// 是否为以上业务消息类型之一。
        /// </summary>
        public static bool Contains(int informationType)
        {
            return informationType == SendSmsCode || informationType == RegisterUser || informationType == GetUserPhone
                || informationType == ChangeMyPhone || informationType == ChangeUserInfo4Admin;
        }
    }
}
