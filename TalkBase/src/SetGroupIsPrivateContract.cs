/*
 * Carries a request to make a group non-public or public again, given the group ID and a flag. A
 * default-constructed contract has IsPrivate false, meaning the cancel direction.
 */
namespace TalkBase
{
    /// <summary>
    /// 设置/取消群不公开
    /// </summary>
    public class SetGroupIsPrivateContract
    {
        public SetGroupIsPrivateContract() { }

        public SetGroupIsPrivateContract(string groupID, bool isPrivate)
        {
            this.GroupID = groupID;
            this.IsPrivate = isPrivate;
        }

        public string GroupID
        {
            get;
            set;
        }

        /// <summary>
        /// true为执行群不公开操作，false 为取消
        /// </summary>
        public bool IsPrivate
        {
            get;
            set;
        }
    }
}
