/*
 * Server-side chat record store that adds fetching the first records from a start time, for one
 * target or for several groups at once.
 */
using System;
using System.Collections.Generic;

namespace TalkBase
{
    public interface IChatRecordPersister4Server : IChatRecordPersister, IChatRecordGetter
    { 
        List<ChatMessageRecord> GetFirstChatRecordList(string targetID, DateTime startTime, int pageSize);
        List<ChatMessageRecord> GetFirstGroupChatRecordList(string[] groupIDs, DateTime startTime, int pageSize);
    }
}
