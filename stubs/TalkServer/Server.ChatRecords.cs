// The stand-in IM server's store of the friend and group chat records it relays (with their images and voice messages), and its answers to TalkBase.Client.TalkBaseInfoTypes.GetChatRecordList4Load and GetChatMedia.
using System.Collections.Generic;
using System.Linq;
using TalkBase;
using T = TalkBase.Client.TalkBaseInfoTypes;

namespace TalkServer
{
    public partial class Server
    {
        /// <summary>
        /// How many records one answer holds at most (the client names no count).
        /// </summary>
        private const int ChatRecordBatch = 20;

        private readonly List<ChatMessageRecord> chatRecords = new List<ChatMessageRecord>();

        /// <summary>
        /// The picture or voice message of a relayed record, by the record's GUID.
        /// </summary>
        private readonly Dictionary<string, byte[]> chatMedia = new Dictionary<string, byte[]>();

        private void RegisterChatRecordHandlers()
        {
            this.RegisterQuery(T.GetChatRecordList4Load, (src, type, info) => Serialize(this.GetChatRecordList4Load(src, Deserialize<ChatMessageRecord>(info))));
            this.RegisterQuery(T.GetChatMedia, (src, type, info) => this.GetChatMedia(Utf8(info)));
        }

        /// <summary>
        /// Keeps a relayed friend or group chat record (burn-after-reading ones excepted) and the picture or voice message sent before it,
        /// and drops a recalled one.
        /// </summary>
        private void KeepChatRecord(int informationType, byte[] info)
        {
            lock (this.chatRecords)
            {
                if (informationType == T.ChatMessage || informationType == T.GroupChatMessage)
                {
                    ChatMessageRecord record = Deserialize<ChatMessageRecord>(info);
                    if (!record.IsSnapchat2)
                    {
                        this.chatRecords.Add(record);
                    }
                }
                else if (informationType == T.ImageMessage || informationType == T.AudioMessage)
                {
                    MultiMediaChatMessageContract media = Deserialize<MultiMediaChatMessageContract>(info);
                    this.chatMedia[media.GUID] = media.Info;
                }
                else if (informationType == T.Recall || informationType == T.GroupRecall)
                {
                    string guid = informationType == T.Recall ? Utf8(info) : Deserialize<ChatMessageRecord>(info).GUID;
                    this.chatRecords.RemoveAll(r => r.GUID == guid);
                    this.chatMedia.Remove(guid);
                }
            }
        }

        /// <summary>
        /// The latest kept records before query.OccureTime between the user and query.AudienceID (a friend, or a group he is in), in time order.
        /// </summary>
        private List<ChatMessageRecord> GetChatRecordList4Load(string userID, ChatMessageRecord query)
        {
            string unitID = query.AudienceID;
            bool isGroup;
            lock (this.storeLocker)
            {
                GroupData group = this.Data.Groups.Find(g => g.GroupID == unitID);
                if (group != null && !group.Members.Contains(userID))
                {
                    return new List<ChatMessageRecord>();
                }
                isGroup = group != null;
            }
            List<ChatMessageRecord> found;
            lock (this.chatRecords)
            {
                found = this.chatRecords
                    .Where(r => r.OccureTime < query.OccureTime && (isGroup
                        ? r.IsGroupChat2 && r.AudienceID == unitID
                        : !r.IsGroupChat2 && ((r.SpeakerID == userID && r.AudienceID == unitID) || (r.SpeakerID == unitID && r.AudienceID == userID))))
                    .OrderByDescending(r => r.OccureTime)
                    .Take(ChatRecordBatch)
                    .ToList();
            }
            found.Reverse();
            return found;
        }

        /// <summary>
        /// The kept picture or voice message of a record, or null.
        /// </summary>
        private byte[] GetChatMedia(string guid)
        {
            lock (this.chatRecords)
            {
                byte[] media;
                this.chatMedia.TryGetValue(guid, out media);
                return media;
            }
        }
    }
}
