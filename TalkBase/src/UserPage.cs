/*
 * Holds one page of users of any type implementing IUser, along with the count of all matching
 * users so a caller can derive the page count. UserList stays null until assigned.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using DataRabbit;


namespace TalkBase
{
    public class UserPage<TUser>
        where TUser : IUser
    {
        public UserPage() { }

        public List<TUser> UserList
        {
            get;
            set;
        }

        /// <summary>
        /// 符合条件的用户总数
        /// </summary>
        public int TotalEntityCount
        {
            get;
            set;
        }
    }
}
