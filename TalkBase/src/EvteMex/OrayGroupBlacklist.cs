using System;

namespace EvteMex
{
    /// <summary>
    /// 群黑名单（被群禁言列表）中的一项。
    /// </summary>
    [Serializable]
    public class OrayGroupBlacklist
    {
        public OrayGroupBlacklist()
        {
        }

        /// <summary>
        /// 记录号，由服务端分配。
        /// </summary>
        public int AutoID { get; set; }

        public string GroupID { get; set; } = string.Empty;

        public string MemberID { get; set; } = string.Empty;

        public string OperatorID { get; set; } = string.Empty;

        public string Reason { get; set; } = string.Empty;

        public DateTime CreateTime { get; set; } = DateTime.Now;
    }
}
