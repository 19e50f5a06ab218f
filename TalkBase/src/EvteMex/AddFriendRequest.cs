using System;

namespace EvteMex
{
    /// <summary>
    /// 加好友的申请。State：0 待处理，其余为 RequsetType 的值。
    /// </summary>
    [Serializable]
    public class AddFriendRequest
    {
        public AddFriendRequest()
        {
        }

        public string RequesterID { get; set; } = string.Empty;

        /// <summary>
        /// 申请者把对方放入的分组。
        /// </summary>
        public string RequesterCatalogName { get; set; } = string.Empty;

        public string AccepterID { get; set; } = string.Empty;

        /// <summary>
        /// 接受者把申请者放入的分组。
        /// </summary>
        public string AccepterCatalogName { get; set; } = string.Empty;

        public string Comment2 { get; set; } = string.Empty;

        public int State { get; set; }

        /// <summary>
        /// 1 为已通知。
        /// </summary>
        public int Notified { get; set; }

        public DateTime CreateTime { get; set; } = DateTime.Now;
    }
}
