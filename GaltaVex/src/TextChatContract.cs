/*
 * Chat-box contract for a text message, built either from a stored ChatMessageRecord or from a
 * message just sent. The record constructor turns the record's text and its emotion dictionary
 * into renderer rich text and can hide the time. Build4Record keeps the raw text and picks Text or
 * PlainText from the record's message type.
 */
using Telrorix.ChatRendering;
using System;
using System.Linq;
using System.Text;

namespace GaltaVex
{
    /// <summary>
    /// 文本聊天框的契约
    /// </summary>
    public class TextChatContract : BaseChatContract
    {
        /// <summary>
        /// 聊天的字符串
        /// </summary>
        public String ContentStr { get; set; }

        public TextChatContract()
        {
        }

        /// <summary>
        /// 历史记录中的一条文本：ContentStr 是渲染器读的表情富文本（记录的文字加上表情）；showTime 为 false 时界面不显示它的时间，MessageTime 为 DateTime.MinValue
        /// </summary>
        public TextChatContract(TalkBase.ChatMessageRecord record, bool showTime)
        {
            this.Guid = record.GUID;
            this.SpeakerID = record.SpeakerID;
            this.ListenerID = record.AudienceID;
            this.MessageTime = showTime ? record.OccureTime : DateTime.MinValue;
            this.ChatMessageType = ChatMessageType.Text;
            // Merges record.ContentString with record.GetEmotionDic() through ChatRenderFactory.
            // Build4Record, by contrast, copies the text unchanged.
            this.ContentStr = ChatRenderFactory.ConstructEmotionRichText(record.ContentString, record.GetEmotionDic());
        }

        /// <summary>
        /// 刚发出的一条文本
        /// </summary>
        public TextChatContract(string speakerID, string listenerID, string content)
        {
            // No Guid or MessageTime is set here, so the base constructor's new GUID and current
            // time stay.
            this.SpeakerID = speakerID;
            this.ListenerID = listenerID;
            this.ChatMessageType = ChatMessageType.Text;
            this.ContentStr = content;
        }

        /// <summary>
        /// 用ChatMessageRecord来构建的聊天收据
        /// </summary>
        public static TextChatContract Build4Record(TalkBase.ChatMessageRecord record)
        {
            TextChatContract result = new TextChatContract();
            result.Guid = record.GUID;
            result.SpeakerID = record.SpeakerID;
            result.ListenerID = record.AudienceID;
            result.MessageTime = record.OccureTime;
            // Records whose type is in EvteMex.BusinessInfoTypes render as Text. Any other type
            // falls back to PlainText with the same unformatted content.
            if (EvteMex.BusinessInfoTypes.Contains(record.ChatMessageType))
            {
                result.ChatMessageType = ChatMessageType.Text;
                result.ContentStr = record.ContentString;
            }
            else
            {
                result.ContentStr = record.ContentString;
                result.ChatMessageType = ChatMessageType.PlainText;
            }
            return result;
        }
    }
}
