/*
 * Reads chat history for private and group conversations. Records come either as numbered pages
 * within a time scope, given as the enum or an ESBasic.DateTimeScope, or as a pageSize-long list
 * loaded relative to a record named by guid.
 */
using System.Collections.Generic;

namespace TalkBase
{
    public interface IChatRecordGetter
    {
        ChatRecordPage GetChatRecordPage(ChatRecordTimeScope timeScope, string myID,string friendID , int pageSize , int pageIndex );
        ChatRecordPage GetGroupChatRecordPage(ChatRecordTimeScope timeScope,string groupID, int pageSize, int pageIndex);

        //for DataRabbit
        ChatRecordPage GetChatRecordPage(ESBasic.DateTimeScope timeScope, string myID, string friendID, int pageSize, int pageIndex);
        ChatRecordPage GetGroupChatRecordPage(ESBasic.DateTimeScope timeScope, string groupID, int pageSize, int pageIndex);   

        /// <summary>
        /// The two 4Load overloads differ by parameter count: two IDs select a private
        /// conversation, one selects a group.
        /// </summary>
        List<ChatMessageRecord> GetChatRecordList4Load(string requesterID, string destID, string guid, int pageSize);
        List<ChatMessageRecord> GetChatRecordList4Load(string groupID, string guid, int pageSize);      

    }
}
