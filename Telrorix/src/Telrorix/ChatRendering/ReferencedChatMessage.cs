using System;
using System.Drawing;

namespace Telrorix.ChatRendering
{
    /// <summary>
    /// 被回复引用的聊天消息。
    /// </summary>
    public class ReferencedChatMessage
    {
        /// <summary>
        /// 文本（富文本，含表情）消息。
        /// </summary>
        public ReferencedChatMessage(string msgID, string speakerID, string textContent, DateTime messageTime)
            : this(msgID, speakerID, messageTime, ChatMessageType.TextEmotion)
        {
            this.TextContent = textContent;
        }

        /// <summary>
        /// 图片消息。
        /// </summary>
        public ReferencedChatMessage(string msgID, string speakerID, DateTime messageTime, object image, Size imageSize)
            : this(msgID, speakerID, messageTime, ChatMessageType.Image)
        {
            this.Image = image;
            this.ImageSize = imageSize;
        }

        /// <summary>
        /// 文件消息。
        /// </summary>
        public ReferencedChatMessage(string msgID, string speakerID, DateTime messageTime, string fileName, ulong fileSize)
            : this(msgID, speakerID, messageTime, ChatMessageType.File)
        {
            this.FileName = fileName;
            this.FileSize = fileSize;
        }

        /// <summary>
        /// 名片消息。
        /// </summary>
        public ReferencedChatMessage(string msgID, string speakerID, DateTime messageTime, string cardUserID)
            : this(msgID, speakerID, messageTime, ChatMessageType.Card)
        {
            this.CardUserID = cardUserID;
        }

        private ReferencedChatMessage(string msgID, string speakerID, DateTime messageTime, ChatMessageType type)
        {
            this.MessageID = msgID;
            this.SpeakerID = speakerID;
            this.MessageTime = messageTime;
            this.ChatMessageType = type;
        }

        public string MessageID { get; private set; }

        public string SpeakerID { get; private set; }

        public DateTime MessageTime { get; private set; }

        public ChatMessageType ChatMessageType { get; private set; }

        public string TextContent { get; private set; }

        public string FileName { get; private set; }

        public ulong FileSize { get; private set; }

        public string CardUserID { get; private set; }

        public object Image { get; private set; }

        public Size ImageSize { get; private set; }
    }
}
