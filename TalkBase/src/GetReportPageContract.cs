/*
 * Carries the arguments for a paged search over report records. It names the reporter, the
 * reported user and the handler, says whether the report has been handled, and gives which page of
 * what size to return. The values come from the full constructor or the public setters; the
 * parameterless constructor leaves the IDs null, IsHandled false and both paging numbers 0.
 */
using DataRabbit;

namespace TalkBase
{
    /// <summary>
    /// 搜索应用内的 举报记录的参数
    /// </summary>
    public class GetReportPageContract
    {
        public GetReportPageContract() { }

        /// <param name="reportID">举报发起人ID</param>
        /// <param name="suspecterID">被举报人ID</param>
        /// <param name="handlerID">处理人ID</param>
        /// <param name="isHandled">是否已处理</param>
        /// <param name="pageIndex">页码</param>
        /// <param name="pageSize">单页实体个数</param>
        public GetReportPageContract(string reportID, string suspecterID,string handlerID,bool isHandled, int pageIndex, int pageSize)
        {
            this.ReportID = reportID;
            this.SuspecterID = suspecterID;
            this.HandlerID = handlerID;
            this.IsHandled = isHandled;
            this.PageIndex = pageIndex;
            this.PageSize = pageSize;
        }

        public string ReportID
        {
            get;
            set;
        }

        public string SuspecterID
        {
            get;
            set;
        }

        public string HandlerID
        {
            get;
            set;
        }

        public bool IsHandled
        {
            get;
            set;
        }

        public int PageIndex
        {
            get;
            set;
        }

        public int PageSize
        {
            get;
            set;
        }
    }
}
