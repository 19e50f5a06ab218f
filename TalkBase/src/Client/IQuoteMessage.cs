namespace TalkBase.Client
{
    /// <summary>
    /// 被引用的消息（应用中的 QuoteMessage 实现它）。其 ToString() 为存入 ChatMessageRecord.QuoteMessage 的文本。
    /// </summary>
    public interface IQuoteMessage
    {
        /// <summary>
        /// 被引用消息的GUID；为空时不带引用。
        /// </summary>
        string GUID { get; }
    }
}
