using System;

namespace EvteMex
{
    /// <summary>
    /// 加入群组的申请，由群主（AccepterID）处理。State：0 待处理，其余为 RequsetType 的值。
    /// </summary>
    [Serializable]
    public class AddGroupRequest
    {
        public AddGroupRequest()
        {
        }

        public string RequesterID { get; set; } = string.Empty;

        public string GroupID { get; set; } = string.Empty;

        public string AccepterID { get; set; } = string.Empty;

        public string Comment2 { get; set; } = string.Empty;

        public int State { get; set; }

        public DateTime CreateTime { get; set; } = DateTime.Now;
    }
}
