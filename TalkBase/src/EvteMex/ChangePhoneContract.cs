namespace EvteMex
{
    /// <summary>
    /// 换绑手机的参数：新手机号与发到新手机的验证码。
    /// </summary>
    public class ChangePhoneContract
    {
        public ChangePhoneContract()
        {
        }

        public ChangePhoneContract(string newPhone, string smsCode)
        {
            this.NewPhone = newPhone;
            this.SmsCode = smsCode;
        }

        public string NewPhone { get; set; }

        public string SmsCode { get; set; }
    }
}
