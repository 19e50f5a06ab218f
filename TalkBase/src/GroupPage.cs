/*
 * Holds one page of groups of any type implementing IGroup, together with the count of all
 * matching groups so a caller can work out the page count. GroupList stays null until assigned.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using DataRabbit;


namespace TalkBase
{
    public class GroupPage<TGroup>
        where TGroup : IGroup
    {
        public GroupPage() { }

        public List<TGroup> GroupList
        {
            get;
            set;
        }

        /// <summary>
        /// 符合条件的群组总数
        /// </summary>
        public int TotalEntityCount
        {
            get;
            set;
        }
    }
}
