/*
 * Extends the chat record reader with writes. It inserts records, updates a record's file URL,
 * file size or content by guid, and deletes by conversation, group or guid, or clears everything.
 * It also pages records of one message type with an optional fuzzy text filter.
 */
namespace TalkBase
{
    public interface IChatRecordPersister  : IChatRecordGetter
    {
        void InsertChatMessageRecord(ChatMessageRecord record);

        //这3个本来应该是可选的方法，只有sqlite的持久化引擎需要的。为了方便暂时写进接口。
        void UpdateRecordSourceFileUrl(string guid, string sourceFileUrl);
        void UpdateRecordSourceFileSize(string guid, ulong fileSize);
        void UpdateRecordContentString(string guid, string contentString); 

       /// <summary>
       /// isGroup chooses whether the last guid is taken from group records or from private ones.
       /// </summary>
       string GetLastGUID4ChatRecord(bool isGroup);

       void DeleteChatRecord(string myID, string friendID);
       void DeleteGroupChatRecord(string groupID);

       void DeleteChatRecord4GUID(string guid);

       ChatMessageRecord GetChatMessageRecord4GUID(string guid);

       /// <summary>
       /// fuzzyCharacter defaults to null, so callers may leave out the text filter.
       /// </summary>
       ChatRecordPage GetChatRecordPage4Type(long chatMessageType, string myID, string friendID, int pageSize, int pageIndex, string fuzzyCharacter=null);
       ChatRecordPage GetGroupChatRecordPage4Type(long chatMessageType, string groupID, int pageSize, int pageIndex,string fuzzyCharacter = null);       

       void ClearAllChatRecord();
    }
}
