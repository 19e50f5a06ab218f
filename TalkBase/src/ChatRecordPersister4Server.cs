/*
 * Server-side loader for chat history. It builds DataRabbit filter trees over ChatMessageRecord
 * columns and hands them, with a page size, to the inherited GetChatRecordList4Load. Each method
 * returns records older than a given time, either for one-to-one chats involving a user or for
 * messages addressed to a set of groups.
 */
using System;
using System.Collections.Generic;
using DataRabbit;
using TalkBase;


namespace TalkBase
{
    public class ChatRecordPersister4Server:DefaultChatRecordPersister, IChatRecordPersister4Server
    {
        /// <summary>
        /// 获取某时间之前的N条聊天记录。两人聊天
        /// </summary>
        public List<ChatMessageRecord> GetFirstChatRecordList(string targetID,DateTime startTime, int pageSize)
        {
            // A null or empty ID returns an empty list without querying.
            if (String.IsNullOrEmpty(targetID))
            {
                return new List<ChatMessageRecord>();
            }

            //filter
            IFilterTree filterTree1 = new SimpleFilterTree(LogicType.Or, new Filter(ChatMessageRecord._SpeakerID, targetID), new Filter(ChatMessageRecord._AudienceID, targetID));
            // Limits to non-group records before startTime; the ComplexFilterTree then ANDs this
            // with the speaker-or-audience test, so the user may be on either side of the
            // conversation.
            IFilterTree filterTree2 = new SimpleFilterTree(new Filter("IsGroupChat", 0),new Filter(ChatMessageRecord._OccureTime, startTime, ComparisonOperators.less));
            IFilterTree filterTree = new ComplexFilterTree(LogicType.And, filterTree1, filterTree2);

            return this.GetChatRecordList4Load(filterTree, pageSize);
        }

        public List<ChatMessageRecord> GetFirstGroupChatRecordList(string[] groupIDs, DateTime startTime, int pageSize)
        {
            // Only a null array is short-circuited; an empty array still goes to the query.
            if (groupIDs == null)
            {
                return new List<ChatMessageRecord>();
            }

            // Selects group records older than startTime whose AudienceID is one of the given
            // group IDs.
            IFilterTree filterTree = new SimpleFilterTree(new Filter("AudienceID", groupIDs, ComparisonOperators.In), new Filter(ChatMessageRecord._OccureTime, startTime, ComparisonOperators.less), new Filter("IsGroupChat", 1));

            return this.GetChatRecordList4Load(filterTree, pageSize);
        } 

    }
}
