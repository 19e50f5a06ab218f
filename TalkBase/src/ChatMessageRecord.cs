/*
 * Holds one chat message as a serializable row of the ChatMessageRecord table, with constants
 * giving the column names used when building database filters. Three constructors cover
 * text-and-emotion messages, file or media messages with URLs, and audio or video call records
 * whose content is the call duration. Emoticons are kept outside the text as position-to-code
 * pairs packed into EmotionString. InsertEmotion packs them and GetEmotionDic unpacks them, while
 * GetTextWithPicPlaceholder and GetChatBoxContent2 rebuild display forms from ContentString plus
 * that unpacked map. Flags such as IsGroupChat and IsSnapchat are stored as int, with read-only
 * bool views that compare against 1.
 */
using System;
using System.Collections.Generic;
using Telrorix.ChatRendering;
using ESBasic;
using ESBasic.ObjectManagement;
using ESBasic.ObjectManagement.Managers;
using ESBasic.Serialization;
using DataRabbit;
using DataRabbit.AutogenCodeing ;
using DataRabbit.DBAccessing;

namespace TalkBase
{
    [Serializable]
    /// <summary>
    /// 聊天消息记录
    /// </summary>
    public class ChatMessageRecord
    {
        #region 表名以及字段

        /// <summary>
        /// 类对应的表名
        /// </summary>
        public const string TableName = "ChatMessageRecord";

        

        /// <summary>
        /// SpeakerID的名称
        /// </summary>
        public const string _SpeakerID = "SpeakerID";

        /// <summary>
        /// AudienceID的名称
        /// </summary>
        public const string _AudienceID = "AudienceID";

        /// <summary>
        /// IsGroupChat的名称
        /// </summary>
        public const string _IsGroupChat = "IsGroupChat";

        /// <summary>
        /// OccureTime的名称
        /// </summary>
        public const string _OccureTime = "OccureTime";

        /// <summary>
        /// GUID的名称
        /// </summary>
        public const string _GUID = "GUID";

        /// <summary>
        /// ChatMessageType的名称
        /// </summary>
        public const string _ChatMessageType = "ChatMessageType";

        /// <summary>
        /// ThumbnailUrl的名称
        /// </summary>
        public const string _ThumbnailUrl = "ThumbnailUrl";

        /// <summary>
        /// SourceFileUrl的名称
        /// </summary>
        public const string _SourceFileUrl = "SourceFileUrl";

        /// <summary>
        /// SourceFileSize的名称
        /// </summary>
        public const string _SourceFileSize = "SourceFileSize";

        /// <summary>
        /// IsSnapchat的名称
        /// </summary>
        public const string _IsSnapchat = "IsSnapchat";

       

        /// <summary>
        /// ContentString的名称
        /// </summary>
        public const string _ContentString = "ContentString";

        /// <summary>
        /// EmotionString的名称
        /// </summary>
        public const string _EmotionString = "EmotionString";

        /// <summary>
        /// needDisplay的名称
        /// </summary>
        public const string _NeedDisplay = "NeedDisplay";

        /// <summary>
        /// FileTransState的名称
        /// </summary>
        public const string _FileTransState = "FileTransState";

        #endregion

        private string speakerID = "";
        private string audienceID = "";
        /// <summary>
        /// Each new record is stamped with the local time of its construction; OccureTime can
        /// overwrite it afterwards.
        /// </summary>
        private DateTime occureTime = DateTime.Now;
        /// <summary>
        /// Stored as an int column where 1 means group chat and 0 one-to-one; IsGroupChat2 treats
        /// every value other than 1 as false.
        /// </summary>
        private int isGroupChat = 0;
        /// <summary>
        /// Every instance, including one built by the parameterless constructor, gets a fresh GUID
        /// string at construction, which the GUID setter can replace.
        /// </summary>
        private string guid = Guid.NewGuid().ToString();
        private int chatMessageType = 0;
        private string thumbnailUrl = string.Empty;
        private string sourceFileUrl = string.Empty;
        private long sourceFileSize = 0;

        /// <summary>
        /// Uses the same int-as-flag convention as IsGroupChat; IsSnapchat2 reports true only for
        /// 1.
        /// </summary>
        public int IsSnapchat{get;set;} = 0;

        /// <summary>
        /// @群里的成员的ID，长度建议控制在256以内
        /// </summary>
        private string atMemberIDs = string.Empty;

        /// <summary>
        /// 被引用的消息
        /// </summary>
        private string quoteMessage = string.Empty;

        private string contentString = string.Empty;

        /// <summary>
        /// Packed emoticon map in the form "position:code,position:code", written by InsertEmotion
        /// and read by GetEmotionDic.
        /// </summary>
        private string emotionString = string.Empty;

        private bool needDisplay = true;

        /// <summary>
        /// 文件的传输状态
        /// </summary>
        [NotSerializedCompactlyAttribute]
        public FileTransState FileTransState { get; set; } = FileTransState.None;


        public ChatMessageRecord(){
        }


        /// <summary>
        /// Builds a text message: the text goes to ContentString and the non-text items are packed
        /// into EmotionString, so GetChatBoxContent2 can later turn the pair back into the same
        /// kind of object.
        /// </summary>
        public ChatMessageRecord(string speaker, string audience, ChatBoxContent2 chatBoxContent2, bool groupChat)
        {
            this.speakerID = speaker;
            this.audienceID = audience;
            this.contentString = chatBoxContent2.Text;
            this.InsertEmotion(chatBoxContent2.NonTextItemDictionary);
            this.IsGroupChat = groupChat ? 1 : 0;

            this.ChatMessageType = 0;//文字、图文混合，不区分
        }

        /// <summary>
        /// Builds a file or media message. The caller supplies the numeric type, and the thumbnail
        /// URL is optional and empty by default. SourceFileSize stays 0 unless it is set
        /// afterwards.
        /// </summary>
        public ChatMessageRecord(string speaker, string audience, bool groupChat, int _messageType, string _sourceFileUrl, string thumbnailImgUrl = "")
        {
            this.speakerID = speaker;
            this.audienceID = audience;
            this.IsGroupChat = groupChat ? 1 : 0;

            this.ChatMessageType = _messageType;
            this.SourceFileUrl = _sourceFileUrl;
            this.ThumbnailUrl = thumbnailImgUrl;
        }

        /// <summary>
        /// Builds a call record: Audio maps to type 5, Video to 6, and any other media type also
        /// falls back to 5. ContentString carries the duration text rather than chat text.
        /// </summary>
        public ChatMessageRecord(string speaker, string audience, bool groupChat, CommunicateMediaType mediaType, string callDuration)
        {
            int _messageType = 5;
            if (mediaType == CommunicateMediaType.Audio)
            {
                _messageType = 5;
            }
            else if (mediaType == CommunicateMediaType.Video)
            {
                _messageType = 6;
            }
            this.speakerID = speaker;
            this.audienceID = audience;
            this.IsGroupChat = groupChat ? 1 : 0;

            this.ChatMessageType = _messageType;
            this.ContentString = callDuration;
        }



        public string SpeakerID
        {
            get { return speakerID; }
            set { speakerID = value; }
        }

        public string AudienceID
        {
            get { return audienceID; }
            set { audienceID = value; }
        }

        /// <summary>
        /// 发生时间
        /// </summary>
        public DateTime OccureTime
        {
            get { return occureTime; }
            set { occureTime = value; }
        }


        public int IsGroupChat
        {
            get { return isGroupChat; }
            set { isGroupChat = value; }
        }

        

        /// <summary>
        /// Derived view with no setter, marked as not a database field. For example, IsGroupChat 1
        /// gives true, while 0 or 2 gives false.
        /// </summary>
        [NotDBField]
        public bool IsGroupChat2
        {
            get { return this.IsGroupChat == 1; }
        }

        public string GUID
        {
            get { return guid; }
            set { guid = value; }
        }

        public int ChatMessageType
        {
            get { return chatMessageType; }
            set { chatMessageType = value; }
        }

        /// <summary>
        /// 缩略图文件URL
        /// </summary>
        public string ThumbnailUrl
        {
            get { return thumbnailUrl; }
            set { thumbnailUrl = value; }
        }

        /// <summary>
        /// 原文件URL
        /// </summary>
        public string SourceFileUrl
        {
            get { return sourceFileUrl; }
            set { sourceFileUrl = value; }
        }

        /// <summary>
        /// 原文件字节大小
        /// </summary>
        public long SourceFileSize
        {
            get { return sourceFileSize; }
            set { sourceFileSize = value; }
        }

        /// <summary>
        /// 用户可以标记为不显示该记录！
        /// </summary>
        public bool NeedDisplay
        {
            get => this.needDisplay; set => this.needDisplay = value;
        }

        /// <summary>
        /// 不是数据库访问字段
        /// </summary>
        [NotDBField]
        public bool IsSnapchat2
        {
            get { return this.IsSnapchat == 1; }
        }

        /// <summary>
        /// @群里的成员的ID，长度建议控制在256以内。ESPlus客户端@群成员时必须使用标准@格式(@userId)插入消息里
        /// </summary>
        public string AtMemberIDs
        {
            get { return atMemberIDs; }
            set { atMemberIDs = value; }
        }

        /// <summary>
        /// 被引用的消息
        /// </summary>
        public string QuoteMessage
        {
            get { return quoteMessage; }
            set { quoteMessage = value; }
        }


        public string ContentString { get => contentString; set => contentString = value; }

        public string EmotionString
        {
            get { return emotionString; }
            set { emotionString = value; }
        }


        /// <summary>
        /// Packs the map as "key:value" pairs joined by commas, in dictionary enumeration order,
        /// and overwrites emotionString. For example, {3→12, 7→5} becomes "3:12,7:5". A null map
        /// leaves emotionString as it was, and an empty map sets it to empty.
        /// </summary>
        private void InsertEmotion(Dictionary<uint, uint> dic)
        {
            if (dic == null)
            {
                return;
            }

            string text = string.Empty;
            foreach (KeyValuePair<uint, uint> kv in dic)
            {
                text += kv.Key.ToString() + ":" + kv.Value.ToString() + ",";
            }
            // Drops the trailing comma left by the loop; this step is skipped when the map was
            // empty.
            if (text.Length > 0)
            {
                text = text.Remove(text.Length - 1);
            }

            this.emotionString = text;
        }

        /// <summary>
        /// Reverses InsertEmotion and always returns a new dictionary, which is empty when
        /// EmotionString is null or empty. Pieces without exactly one colon, such as the empty
        /// piece from a doubled comma, are skipped. Non-numeric parts make uint.Parse throw, and a
        /// repeated key makes Dictionary.Add throw.
        /// </summary>
        public Dictionary<uint, uint> GetEmotionDic()
        {
            Dictionary<uint, uint> dic = new Dictionary<uint, uint>();
            if (string.IsNullOrEmpty(this.emotionString))
            {
                return dic;
            }

            string[] kvs = this.emotionString.Split(new char[] { ',' });
            foreach (string kv in kvs)
            {
                string[] p = kv.Split(new char[] { ':' });
                if (p.Length != 2)
                {
                    continue;
                }
                dic.Add(uint.Parse(p[0]), uint.Parse(p[1]));
            }

            return dic;
        }

        /// <summary>
        /// 返回文本字符串，表情以占位符代替
        /// </summary>
        /// <returns></returns>
        public string GetTextWithPicPlaceholder(string placeholder= "[表情]")
        {
            // Keys of the emoticon map are character positions in ContentString; with no emoticons
            // the text is returned unchanged.
            Dictionary<uint, uint> dic = this.GetEmotionDic();
            if (dic == null || dic.Count == 0)
            {
                return this.ContentString;
            }

            string text = this.ContentString;
            List<uint> indexList = new List<uint>(dic.Keys);
            // Positions are sorted ascending and then inserted from the highest down, so lower
            // positions still point at the original characters when their turn comes. For example,
            // "hello" with positions 1 and 3 becomes "hel[表情]lo" and then "h[表情]el[表情]lo".
            indexList.Sort((uint x, uint y) => x.CompareTo(y));
            for (int i = indexList.Count - 1; i >= 0; i--)
            {
                // A position beyond the current text length is appended at the end instead of
                // being passed to Insert.
                if (indexList[i] > text.Length)
                {
                    text = text.Insert(text.Length, placeholder);
                }
                else
                {
                    text = text.Insert(Convert.ToInt32(indexList[i]), placeholder);
                }
            }

            return text;
        }

        /// <summary>
        /// Rebuilds the rich-content object from ContentString and a freshly parsed emoticon map,
        /// the inverse of the text-message constructor.
        /// </summary>
        public ChatBoxContent2 GetChatBoxContent2()
        {
            return new ChatBoxContent2(this.ContentString, this.GetEmotionDic());
        }
    }
}
