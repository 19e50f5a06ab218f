/*
 * Carries a request to grant or revoke group administrator rights: the group, the member affected
 * and a flag choosing between adding and removing. The parameterless constructor leaves
 * IsAddOperation false, which is the cancel direction.
 */
namespace TalkBase
{
    /// <summary>
    /// 设置/取消 群管理员的参数
    /// </summary>
    public class SetGroupAdminContract
    {
        public SetGroupAdminContract() { }

        public SetGroupAdminContract(string groupID,bool isAdd,string targetID)
        {
            this.GroupID = groupID;
            this.IsAddOperation = isAdd;
            this.TargetID = targetID;
        }

        public string GroupID
        {
            get;
            set;
        }

        /// <summary>
        /// true为执行添加管理员操作，false 为取消
        /// </summary>
        public bool IsAddOperation
        {
            get;
            set;
        }

        public string TargetID
        {
            get;
            set;
        }
    }
}
