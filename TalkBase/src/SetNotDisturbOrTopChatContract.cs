/*
 * Carries a request to turn pinning or do-not-disturb on or off for one target. The contract holds
 * only the on/off flag and the target ID, not which of the two settings applies.
 */
namespace TalkBase
{
    /// <summary>
    /// 设置免打扰/置顶聊天消息的参数
    /// </summary>
    public class SetNotDisturbOrTopChatContract
    {
        public SetNotDisturbOrTopChatContract() { }

        public SetNotDisturbOrTopChatContract(bool isAdd, string targetID)
        {
            this.IsAddOperation = isAdd;
            this.TargetID = targetID;
        }

        /// <summary>
        /// true为执行 置顶/免打扰操作，false 为取消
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
