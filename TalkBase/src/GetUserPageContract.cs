/*
 * Carries the arguments for a paged user search, where one text value serves as either a user ID
 * or a name, together with page index and page size. The parameterless constructor leaves the text
 * null and the numbers 0.
 */
using DataRabbit;

namespace TalkBase
{
    /// <summary>
    /// 分页查找用户参数
    /// </summary>
    public class GetUserPageContract
    {
        public GetUserPageContract() { }

        public GetUserPageContract(string userIdOrName,int pageIndex, int pageSize)
        {
            this.UserIdOrName = userIdOrName;
            this.PageIndex = pageIndex;
            this.PageSize = pageSize;
        }

        public string UserIdOrName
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
