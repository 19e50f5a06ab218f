using System;

namespace TalkBase
{
    /// <summary>
    /// 继续获取离线消息：从 LastGuid 那一条之前、StartTime 起的消息。
    /// </summary>
    public class GetOfflineMessageContract
    {
        public GetOfflineMessageContract()
        {
        }

        public GetOfflineMessageContract(string destID, string lastGuid, DateTime startTime)
        {
            this.DestID = destID;
            this.LastGuid = lastGuid;
            this.StartTime = startTime;
        }

        public string DestID { get; set; }

        public string LastGuid { get; set; }

        public DateTime StartTime { get; set; }
    }
}
