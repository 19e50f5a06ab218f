using System;

namespace EvteMex
{
    /// <summary>
    /// 群成员被禁言的记录。
    /// </summary>
    [Serializable]
    public class GroupBan
    {
        public GroupBan()
        {
        }

        public string GroupID { get; set; } = string.Empty;

        /// <summary>
        /// 被禁言的成员。
        /// </summary>
        public string MemberID { get; set; } = string.Empty;

        public string OperatorID { get; set; } = string.Empty;

        public string Comment2 { get; set; } = string.Empty;

        public DateTime CreateTime { get; set; } = DateTime.Now;

        /// <summary>
        /// 禁言结束的时间。
        /// </summary>
        public DateTime EnableTime { get; set; }
    }
}
