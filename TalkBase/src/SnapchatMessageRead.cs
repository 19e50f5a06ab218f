namespace TalkBase
{
    /// <summary>
    /// 阅后即焚消息已读的通知，发给消息的发送者 SourceCreatorID。
    /// </summary>
    public class SnapchatMessageRead
    {
        public SnapchatMessageRead()
        {
        }

        /// <summary>
        /// 消息的 GUID。
        /// </summary>
        public string GUID { get; set; }

        public string SourceCreatorID { get; set; }
    }
}
