/*
 * Holds the fields every chat-box contract shares: message ID, time, speaker, listener and message
 * type.
 */
using Telrorix.ChatRendering;
using System;

namespace GaltaVex
{
    /// <summary>
    /// 聊天框的契约
    /// </summary>
    public class BaseChatContract
    {
        public String Guid { get; set; }

        public DateTime MessageTime { get; set; }

        public String SpeakerID { get; set; }

        public String ListenerID { get; set; }

        /// <summary>
        ///  聊天的消息类型
        /// </summary>
        public ChatMessageType ChatMessageType { get; set; }

        public BaseChatContract()
        {
            try
            {
                // Runs before each subclass constructor. Record-based constructors overwrite these
                // defaults, while fresh contracts keep the new GUID and the local time.
                this.Guid = System.Guid.NewGuid().ToString();
                this.MessageTime = DateTime.Now;
            }
            catch (Exception ex)
            {
            }
        }
    }
}
