/*
 * Carries the arguments for a paged group search: a group name to match plus the page index and
 * page size. The parameterless constructor leaves GroupName null and both numbers 0 until the
 * properties are set.
 */
using DataRabbit;

namespace TalkBase
{
    /// <summary>
    /// 分页查找群组的参数
    /// </summary>
    public class GetGroupPageContract
    {
        public GetGroupPageContract() { }

        public GetGroupPageContract(string groupName, int pageIndex, int pageSize)
        {
            this.GroupName = groupName;
            this.PageIndex = pageIndex;
            this.PageSize = pageSize;
        }

        public string GroupName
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
