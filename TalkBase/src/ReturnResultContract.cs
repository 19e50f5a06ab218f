namespace TalkBase
{
    /// <summary>
    /// 请求的结果：ErrorCode 为 0 表示成功，否则 ErrorCause 为失败原因。
    /// </summary>
    public class ReturnResultContract
    {
        public ReturnResultContract()
        {
        }

        public ReturnResultContract(int errorCode, string errorCause)
        {
            this.ErrorCode = errorCode;
            this.ErrorCause = errorCause;
        }

        public int ErrorCode { get; set; }

        public string ErrorCause { get; set; }
    }
}
