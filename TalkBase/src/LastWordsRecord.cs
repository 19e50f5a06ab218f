using System;

namespace TalkBase
{
    /// <summary>
    /// 最后一条聊天消息的摘要。
    /// </summary>
    [Serializable]
    public class LastWordsRecord
    {
        public LastWordsRecord(ChatMessageRecord record)
        {
            this.SpeakerID = record.SpeakerID;
            this.ChatMessageType = record.ChatMessageType;
            this.IsSnapchat = record.IsSnapchat2;
            this.ChatContentString = record.ContentString;
        }

        public string SpeakerID { get; set; }

        /// <summary>
        /// 0 文字，1 图片，2 文件，3 音频，4 视频。
        /// </summary>
        public int ChatMessageType { get; set; }

        /// <summary>
        /// 是否阅后即焚。
        /// </summary>
        public bool IsSnapchat { get; set; }

        /// <summary>
        /// 文字内容，表情以 #nnn# 表示。
        /// </summary>
        public string ChatContentString { get; set; }
    }
}
