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

        /// <summary>
        /// 用ChatMessageRecord来构建的聊天收据
        /// </summary>
        public static TextChatContract Build4Record(TalkBase.ChatMessageRecord record)
        {
            TextChatContract result = new TextChatContract();
            // Guid and time come from the stored record, replacing those the base constructor
            // generated.
            result.Guid = record.GUID;
            result.SpeakerID = record.SpeakerID;
            result.ListenerID = record.AudienceID;
            result.MessageTime = record.OccureTime;
            // Business info types carry the text as UTF-8 bytes and render as Text; any other type
            // code is shown through ToString as PlainText.
            if (EvteMex.BusinessInfoTypes.Contains(record.TypeCode))
            {
                result.ChatMessageType = ChatMessageType.Text;
                result.ContentStr = System.Text.Encoding.UTF8.GetString((byte[])record.MessageObj);
            }
            else
            {
                result.ContentStr = record.MessageObj.ToString();
                result.ChatMessageType = ChatMessageType.PlainText;
            }
            return result;
        }
    }
}
