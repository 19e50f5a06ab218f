/*
 * Carries what is needed to mark one report as handled: its auto-numbered record ID, who handled
 * it and a text description of the outcome.
 */
namespace TalkBase
{
    /// <summary>
    /// 处理举报的合同
    /// </summary>
    public class HandleReportContract
    {
        public HandleReportContract() { }

        /// <summary>
        /// Sets all three values at once; the parameterless constructor leaves AutoID 0 and both
        /// strings null.
        /// </summary>
        public HandleReportContract(int autoID,string handlerID,string handleResult)
        {
            this.AutoID = autoID;
            this.HandlerID = handlerID;
            this.HandleResult = handleResult;
        }

        /// <summary>
        /// 要处理的记录的自动编号
        /// </summary>
        public int AutoID
        {
            get;
            set;
        }

        /// <summary>
        /// 操作人的ID
        /// </summary>
        public string HandlerID
        {
            get;
            set;
        }

        /// <summary>
        /// 处理结果描述
        /// </summary>
        public string HandleResult
        {
            get;
            set;
        }
    }
}
