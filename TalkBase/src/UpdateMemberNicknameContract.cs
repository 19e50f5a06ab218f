/*
 * Carries a request to change one member's nickname within one group, given the group ID, the
 * member ID and the new nickname. The three-argument constructor sets them together, while the
 * parameterless one leaves all three null.
 */
namespace TalkBase
{
    /// <summary>
    /// 修改群成员的群昵称
    /// </summary>
    public class UpdateMemberNicknameContract
    {
        public UpdateMemberNicknameContract() { }

        public UpdateMemberNicknameContract(string groupID,string memberID,string nickname)
        {
            this.GroupID = groupID;
            this.MemberID = memberID;
            this.Nickname = nickname;
        }

        public string GroupID
        {
            get;
            set;
        }

        /// <summary>
        /// 被修改昵称的群成员ID
        /// </summary>
        public string MemberID
        {
            get;
            set;
        }

        public string Nickname
        {
            get;
            set;
        }
    }
}
