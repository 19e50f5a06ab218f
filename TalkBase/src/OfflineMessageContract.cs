using System;
using System.Collections.Generic;

namespace TalkBase
{
    /// <summary>
    /// 分批获取与某个联系人（或群组）的离线消息：请求时给出 DestID，回复时带回一批记录 OfflineRecord；
    /// Finished 为 false 表示还有更早的消息，可用 GetOfflineMessageContract 从这一批的第一条继续获取。
    /// </summary>
    public class OfflineMessageContract
    {
        public OfflineMessageContract()
        {
        }

        public OfflineMessageContract(string destID, int unitType, string destName)
        {
            this.DestID = destID;
            this.UnitType = unitType;
            this.DestName = destName;
        }

        public string DestID { get; set; }

        /// <summary>
        /// 目标的 UnitType。
        /// </summary>
        public int UnitType { get; set; }

        public string DestName { get; set; }

        public List<ChatMessageRecord> OfflineRecord { get; set; } = new List<ChatMessageRecord>();

        public bool Finished { get; set; }

        /// <summary>
        /// 这一批消息的起始时间。
        /// </summary>
        public DateTime StartTime { get; set; }
    }
}
