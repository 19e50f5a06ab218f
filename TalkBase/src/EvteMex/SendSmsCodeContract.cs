using TalkBase;

namespace EvteMex
{
    /// <summary>
    /// 发送短信验证码的参数。
    /// </summary>
    public class SendSmsCodeContract
    {
        public SendSmsCodeContract()
        {
        }

        public SendSmsCodeContract(SmsCodeType smsCodeType, string phone)
        {
            this.SmsCodeType = smsCodeType;
            this.Phone = phone;
        }

        public SmsCodeType SmsCodeType { get; set; }

        public string Phone { get; set; }
    }
}
