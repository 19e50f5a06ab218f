/*
 * Holds a reference to a quoted chat message: the message GUID, the sender ID and the quoted
 * content. The constructor also looks the GUID up in the local chat record store to take the
 * message type. ToString joins GUID, sender and content into one string with '&' between them.
 */
using System.Collections.Generic;

namespace GaltaVex.Models
{
    class QuoteMessage : TalkBase.Client.IQuoteMessage
    {
        #region 变量
        /// <summary>
        /// Stored as object, but the shown setters and constructor assign only strings, so the
        /// string cast in the getter succeeds; it starts as an empty string.
        /// </summary>
        private object quoteSpeakerID = string.Empty;       //引用消息发送者ID
        private object quoteInfo = string.Empty;            //引用消息内容
        private long types;                                 //信息类型
        /// <summary>
        /// Has no initializer, so it stays null until the setter is called.
        /// </summary>
        private List<EvteMex.Controls.IMivaViaInputItem> listICydebexContent;          
        #endregion

        #region 属性
        /// <summary>
        /// 引用消息发送者ID
        /// </summary>
        public string QuoteSpeakerID
        {
            get { return (string)quoteSpeakerID; }
            set { quoteSpeakerID = value; }
        }

        /// <summary>
        /// 信息类型
        /// </summary>
        internal long Types {
            get
            {
                return types;
            }
        }
        internal List<EvteMex.Controls.IMivaViaInputItem> ListICydebexContent
        {
            get
            {
                return listICydebexContent;
            }
            set
            {
                listICydebexContent = value;
            }

        }
        /// <summary>
        /// 引用消息内容
        /// </summary>
        public string QuoteInfo
        {
            get { return (string)quoteInfo; }
            set { quoteInfo = value; }
        }

        public string GUID { get; set; }
        #endregion
        public QuoteMessage(string _guid,string _quoteSpeakerID, string _quoteInfo)
        {
            // GUID must be set before the lookup below, which uses it as the key.
            GUID = _guid;
            quoteSpeakerID = _quoteSpeakerID;
            quoteInfo = _quoteInfo;
            {
                bool flag;
                TalkBase.ChatMessageRecord chatMessageRecord = App.ResourceCenter.LocalChatRecordPersister.GetChatMessageRecord4GUID(GUID);
                flag = chatMessageRecord != null;
                // When no record matches the GUID, types keeps its default of 0.
                if (flag)
                {
                    types = chatMessageRecord.ChatMessageType;
                }
            }            
        }

        public override string ToString()
        {
            // Example: GUID "g1", sender "u2", content "hi" gives
            // "g1&quoteSpeakerID=u2&quoteInfo=hi".
            return this.GUID + "&" + "quoteSpeakerID=" + quoteSpeakerID +
                   "&" + "quoteInfo=" + quoteInfo;
        }
    }
}
