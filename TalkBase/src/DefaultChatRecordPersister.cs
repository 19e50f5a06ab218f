/*
 * Stores and queries chat message records through an ORM accessor that comes from a transaction
 * scope factory, which Initialize must supply first. Each operation opens its own scope, runs one
 * or two queries and commits. Queries build filter trees for a private conversation (either
 * speaker/audience direction, IsGroupChat 0) or a group (AudienceID plus IsGroupChat 1). Those
 * trees are optionally narrowed by time, type or content, then passed to shared protected helpers
 * that fetch one page or the latest N rows and reverse them in memory. Inserts are keyed by GUID
 * and skipped when the GUID already exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ESFramework;
using DataRabbit;
using DataRabbit.DBAccessing;
using DataRabbit.DBAccessing.ORM;
using DataRabbit.DBAccessing.Application;
using ESBasic;
using DataRabbit.DBAccessing.Relation;

namespace TalkBase
{
    /// <summary>
    /// One factory field serves both the writing and the reading interface; a subclass supplies the
    /// factory by calling Initialize.
    /// </summary>
    public class DefaultChatRecordPersister : IChatRecordPersister,IChatRecordGetter
    {
        /// <summary>
        /// Stays null until Initialize runs; methods that check it return nothing, an empty page or
        /// null instead of touching storage.
        /// </summary>
        private TransactionScopeFactory transactionScopeFactory;
        /// <summary>
        /// Must be called before any method that does not check the factory for null; calling it
        /// again replaces the factory for all later calls.
        /// </summary>
        public void Initialize(TransactionScopeFactory fac)
        {
            this.transactionScopeFactory = fac;
        }

        public void InsertChatMessageRecord(ChatMessageRecord record)
        {
            // With no factory the record is dropped silently rather than throwing.
            if (this.transactionScopeFactory == null)
            {
                return;
            }

            #region 由于之前已入库的文件消息的文件名称保存为文件GUID,专属云服务器需升级到后台（旧的作为历史遗留文件
            // Runs before the transaction opens and mutates the caller's object, so the filled-in
            // ContentString is what gets stored; a non-empty ContentString is kept as given.
            if (record.ChatMessageType == 2)
            {
                if (string.IsNullOrEmpty(record.ContentString))
                {
                    record.ContentString = FunctionHelper.GetFileName4ShareUrl(record.SourceFileUrl);
                }
            }
            #endregion

            using (TransactionScope ts = this.transactionScopeFactory.NewTransactionScope())
            {
                IOrmAccesser<ChatMessageRecord> accesser = ts.NewOrmAccesser<ChatMessageRecord>();
                // The existence check and the insert share one transaction, so calling this twice
                // with the same GUID stores the record once; the second call only commits an empty
                // transaction.
                ChatMessageRecord r = accesser.GetOne(new Filter[] { new Filter("GUID", record.GUID)});
                //未存才存储
                if(r == null)
                    accesser.Insert(record);

                ts.Commit();
            }
        }

        public void UpdateRecordSourceFileUrl(string guid, string sourceFileUrl)
        {
            // The lookup runs in its own scope before the update scope opens; an unknown GUID ends
            // the method without writing anything.
            ChatMessageRecord record = GetChatMessageRecord4GUID(guid);
            if (record == null)
            {
                return;
            }

            using (TransactionScope ts = this.transactionScopeFactory.NewTransactionScope())
            {
                IOrmAccesser<ChatMessageRecord> accesser = ts.NewOrmAccesser<ChatMessageRecord>();
                List<ColumnUpdating> updates = new List<ColumnUpdating>();
                updates.Add(new ColumnUpdating("SourceFileUrl", sourceFileUrl));
                // Only the SourceFileUrl column of rows whose GUID matches is rewritten; other
                // columns keep their stored values.
                accesser.Update(updates, new Filter("GUID", guid));
                ts.Commit();
            }
        }

        public void UpdateRecordSourceFileSize(string guid, ulong fileSize)
        {
            using (TransactionScope ts = this.transactionScopeFactory.NewTransactionScope())
            {
                IOrmAccesser<ChatMessageRecord> accesser = ts.NewOrmAccesser<ChatMessageRecord>();
                // Unlike the URL update, there is no prior lookup; a GUID with no row simply
                // updates zero rows.
                accesser.Update(new ColumnUpdating("SourceFileSize", fileSize), new Filter("GUID", guid));
                ts.Commit();
            }
        }

        public void UpdateRecordContentString(string guid, string contentString)
        {
            using (TransactionScope ts = this.transactionScopeFactory.NewTransactionScope())
            {
                IOrmAccesser<ChatMessageRecord> accesser = ts.NewOrmAccesser<ChatMessageRecord>();
                // Same single-column pattern as the file size update: matching rows get the new
                // ContentString, and an unknown GUID changes nothing.
                accesser.Update(new ColumnUpdating("ContentString", contentString), new Filter("GUID", guid));
                ts.Commit();
            }
        }

       
        public ChatMessageRecord GetChatMessageRecord(int id)
        {
            ChatMessageRecord record = null;
            using (TransactionScope ts = this.transactionScopeFactory.NewTransactionScope())
            {
                IOrmAccesser<ChatMessageRecord> accesser = ts.NewOrmAccesser<ChatMessageRecord>();
                // Looks up by the accessor's key value; returns null when no row matches, and the
                // caller must handle that.
                record = accesser.GetOne(id);
               
                ts.Commit();
            }

            return record;
        }

        public ChatMessageRecord GetChatMessageRecord4GUID(string guid)
        {
            ChatMessageRecord record = null;
            using (TransactionScope ts = this.transactionScopeFactory.NewTransactionScope())
            {
                IOrmAccesser<ChatMessageRecord> accesser = ts.NewOrmAccesser<ChatMessageRecord>();
                // Returns the first row whose GUID matches, or null; the insert, update and load
                // methods below rely on this helper for their existence checks.
                record = accesser.GetOne(new Filter[] { new Filter("GUID", guid) });

                ts.Commit();
            }

            return record;
        }

        /// <summary>
        /// 获得最近的一个聊天记录
        /// </summary>
        /// <param name="isGroup"></param>
        /// <returns></returns>
        public string GetLastGUID4ChatRecord(bool isGroup)
        {
            string result = null;
            using (TransactionScope ts = this.transactionScopeFactory.NewTransactionScope())
            {
                // Works in two steps inside one transaction: find the latest OccureTime among
                // records of the requested chat kind whose ChatMessageType is not 5 or 6, then
                // fetch a record with exactly that time.
                IOrmAccesser<ChatMessageRecord> accesser = ts.NewOrmAccesser<ChatMessageRecord>();
                //获取最大时间

                DateTime maxTime = accesser.GetAggregateValue<DateTime>(AggregateQueryType.Max, "OccureTime", new SimpleFilterTree(
                        new Filter("IsGroupChat", isGroup?1:0),
                        new Filter("ChatMessageType",new int[]{5,6} ,ComparisonOperators.NotIn)));

                //取得记录
                
                ChatMessageRecord record = accesser.GetOne(new Filter("OccureTime", maxTime));
                // When no record has that time, result stays null.
                if (record != null)
                {
                    result = record.GUID;                    
                }
                ts.Commit();
            }
            return result;
        }

        /// <summary>
        /// 获得群聊记录页
        /// </summary>
        /// <param name="chatRecordTimeScope"></param>
        /// <param name="groupID"></param>
        /// <param name="pageSize"></param>
        /// <param name="pageIndex"></param>
        /// <returns></returns>
        public ChatRecordPage GetGroupChatRecordPage(ChatRecordTimeScope chatRecordTimeScope, string groupID, int pageSize, int pageIndex)
        {
            // Without a factory the caller gets an empty page (zero page count, index 0) instead
            // of an exception.
            if (this.transactionScopeFactory == null)
            {
                return new ChatRecordPage(0, 0, new List<ChatMessageRecord>());
            }

            // Maps the enum to a window ending at the current local time: RecentWeek is 7 days
            // back, RecentMonth 31, Recent3Month 91. Any other value leaves timeScope null, so no
            // time filter is added.
            DateTimeScope timeScope = null;
            DateTime now = DateTime.Now;
            if (chatRecordTimeScope == ChatRecordTimeScope.RecentWeek)
            {
                timeScope = new DateTimeScope(now.AddDays(-7), now);
            }
            else if (chatRecordTimeScope == ChatRecordTimeScope.RecentMonth)
            {
                timeScope = new DateTimeScope(now.AddDays(-31), now);
            }
            else if (chatRecordTimeScope == ChatRecordTimeScope.Recent3Month)
            {
                timeScope = new DateTimeScope(now.AddDays(-91), now);
            }
            else
            {
            }

            // All filters in this list are combined into one tree: the group's ID as audience, the
            // group flag, and optionally the time window.
            List<Filter> filters = new List<Filter>();
            filters.Add(new Filter("AudienceID", groupID));
            filters.Add(new Filter("IsGroupChat", 1));
            if (timeScope != null)
            {
                // InScope takes the two-element array as the lower and upper bound of OccureTime.
                filters.Add(new Filter("OccureTime", new DateTime[] { timeScope.StartDate, timeScope.EndDate }, ComparisonOperators.InScope));
            }

            SimpleFilterTree tree = new SimpleFilterTree(filters);
            return GetChatRecordPage(tree, pageSize, pageIndex);
        }

        /// <summary>
        /// 获得个人间聊天记录页
        /// </summary>
        /// <param name="chatRecordTimeScope"></param>
        /// <param name="myID"></param>
        /// <param name="friendID"></param>
        /// <param name="pageSize"></param>
        /// <param name="pageIndex"></param>
        /// <returns></returns>
        public ChatRecordPage GetChatRecordPage(ChatRecordTimeScope chatRecordTimeScope,string myID, string friendID, int pageSize, int pageIndex)
        {
            // Same guard and the same time-window mapping as the group overload above.
            if (this.transactionScopeFactory == null)
            {
                return new ChatRecordPage(0, 0, new List<ChatMessageRecord>());
            }

            DateTimeScope timeScope = null;
            DateTime now = DateTime.Now;
            if (chatRecordTimeScope == ChatRecordTimeScope.RecentWeek)
            {
                timeScope = new DateTimeScope(now.AddDays(-7), now);
            }
            else if (chatRecordTimeScope == ChatRecordTimeScope.RecentMonth)
            {
                timeScope = new DateTimeScope(now.AddDays(-31), now);
            }
            else if (chatRecordTimeScope == ChatRecordTimeScope.Recent3Month)
            {
                timeScope = new DateTimeScope(now.AddDays(-91), now);
            }
            else
            {
            }

            // A private conversation is either direction of speech, so the two speaker/audience
            // pairs are ORed before the group flag is ANDed on.
            IFilterTree tree1 = new SimpleFilterTree(new Filter("SpeakerID", myID), new Filter("AudienceID", friendID));
            IFilterTree tree2 = new SimpleFilterTree(new Filter("SpeakerID", friendID), new Filter("AudienceID", myID));
            IFilterTree tree = new ComplexFilterTree(LogicType.Or, tree1, tree2);
            ComplexFilterTree tree3 = new ComplexFilterTree(LogicType.And, tree, new Filter("IsGroupChat", 0));
            if (timeScope != null)
            {
                // The time window wraps the existing tree in one more AND, leaving the
                // conversation and group-flag conditions intact.
                tree3 = new ComplexFilterTree(LogicType.And, tree3, new Filter("OccureTime", new DateTime[] { timeScope.StartDate, timeScope.EndDate }, ComparisonOperators.InScope));
            }

            return GetChatRecordPage(tree3, pageSize, pageIndex);
        }

        /// <summary>
        /// 获得聊天记录页（不论群聊还是个人间聊天)
        /// </summary>
        /// <param name="tree"></param>
        /// <param name="pageSize"></param>
        /// <param name="pageIndex">最后一页用int.MaxValue代替</param>
        /// <returns></returns>
        protected ChatRecordPage GetChatRecordPage(IFilterTree tree, int pageSize, int pageIndex)
        {
            // int.MaxValue asks for the last page, so the matching rows are counted first and the
            // index is computed. For example, 25 rows with pageSize 10 give 25/10 = 2 full pages
            // plus a remainder of 5, so pageCount is 3 and pageIndex becomes 2.
            if (pageIndex == int.MaxValue)
            {
                int count = 0;
                using (TransactionScope ts = this.transactionScopeFactory.NewTransactionScope())
                {
                    IOrmAccesser<ChatMessageRecord> accesser = ts.NewOrmAccesser<ChatMessageRecord>();
                    count = (int)accesser.GetCount(tree);
                    ts.Commit();
                }

                int pageCount = count / pageSize;
                if (count % pageSize > 0)
                {
                    pageCount++;
                }
                // With zero matching rows pageCount is 0, so pageIndex becomes -1, which the next
                // check turns into an empty page.
                pageIndex = pageCount - 1;
            }

            // This also returns an empty page when a caller passes -1 directly.
            if (pageIndex == -1)
            {
                return new ChatRecordPage(0, 0, new List<ChatMessageRecord>());
            }

            int pageCount1 = 0;
            ChatMessageRecord[] records = null;
            using (TransactionScope ts = this.transactionScopeFactory.NewTransactionScope())
            {
                IOrmAccesser<ChatMessageRecord> accesser = ts.NewOrmAccesser<ChatMessageRecord>();                
                // The page is taken with OccureTime as the sort column and false as the direction
                // flag; pageCount1 receives the total page count reported by the accessor.
                records = accesser.GetPage(tree, pageSize, pageIndex, "OccureTime", false, out pageCount1);
                ts.Commit();
            }

            List<ChatMessageRecord> list = new List<ChatMessageRecord>(records);
            // The page is reversed in memory, so callers see its rows in the opposite order from
            // the database query; the returned page carries the possibly recomputed index.
            list.Reverse();
            return new ChatRecordPage(pageCount1, pageIndex, list);
        }

        /// <summary>
        /// 获得群聊记录页
        /// </summary>
        /// <param name="timeScope"></param>
        /// <param name="groupID"></param>
        /// <param name="pageSize"></param>
        /// <param name="pageIndex"></param>
        /// <returns></returns>
        public ChatRecordPage GetGroupChatRecordPage(DateTimeScope timeScope, string groupID, int pageSize, int pageIndex)
        {
            // Same filters as the enum-based group overload, but the caller supplies the window
            // directly; null means no time limit. There is no factory null check on this path.
            List<Filter> filters = new List<Filter>();
            filters.Add(new Filter("AudienceID", groupID));
            filters.Add(new Filter("IsGroupChat", 1));
            if (timeScope != null)
            {
                filters.Add(new Filter("OccureTime", new DateTime[] { timeScope.StartDate, timeScope.EndDate }, ComparisonOperators.InScope));
            }

            SimpleFilterTree tree = new SimpleFilterTree(filters);
            return GetChatRecordPage(tree, pageSize, pageIndex);
        }

        /// <summary>
        /// 获得个人间聊天记录页
        /// </summary>
        /// <param name="timeScope"></param>
        /// <param name="myID"></param>
        /// <param name="friendID"></param>
        /// <param name="pageSize"></param>
        /// <param name="pageIndex">最后一页用int.MaxValue代替</param>
        /// <returns></returns>
        public ChatRecordPage GetChatRecordPage(DateTimeScope timeScope, string myID, string friendID, int pageSize, int pageIndex)
        {
            // Conversation tree built the same way as in the enum-based overload; a null timeScope
            // leaves the history unbounded.
            IFilterTree tree1 = new SimpleFilterTree(new Filter("SpeakerID", myID), new Filter("AudienceID", friendID));
            IFilterTree tree2 = new SimpleFilterTree(new Filter("SpeakerID", friendID), new Filter("AudienceID", myID));
            IFilterTree tree = new ComplexFilterTree(LogicType.Or, tree1, tree2);
            ComplexFilterTree tree3 = new ComplexFilterTree(LogicType.And, tree, new Filter("IsGroupChat", 0));
            if (timeScope != null)
            {
                tree3 = new ComplexFilterTree(LogicType.And, tree3, new Filter("OccureTime", new DateTime[] { timeScope.StartDate, timeScope.EndDate }, ComparisonOperators.InScope));
            }

            return GetChatRecordPage(tree3, pageSize, pageIndex);
        }

        /// <summary>
        /// 加载最前面的指定guid的消息之前的作为首次加载（不含指定guid）
        /// </summary>
        /// <param name="requestID"></param>
        /// <param name="destID"></param>
        /// <param name="guid"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public List<ChatMessageRecord> GetChatRecordList4Load(string requestID, string destID, string guid, int pageSize)
        {
            // The two direction trees are combined once and reused by both branches below.
            IFilterTree tree1 = new SimpleFilterTree(new Filter("SpeakerID", requestID), new Filter("AudienceID", destID));
            IFilterTree tree2 = new SimpleFilterTree(new Filter("SpeakerID", destID), new Filter("AudienceID", requestID));
            IFilterTree tree = new ComplexFilterTree(LogicType.Or, tree1, tree2);

            // An empty or null guid means a first load: take the newest pageSize private messages
            // of the conversation with no time bound.
            if (string.IsNullOrEmpty(guid))
            {
                ComplexFilterTree tree4 = new ComplexFilterTree(LogicType.And, tree, new Filter("IsGroupChat", 0));
                return GetChatRecordList4Load(tree4, pageSize);
            }

            // Otherwise the guid marks the earliest message the caller already has; its OccureTime
            // becomes the exclusive upper bound for the next batch.
            ChatMessageRecord record = GetChatMessageRecord4GUID(guid);
            if (record == null)
            {
                // An unknown guid yields an empty list rather than falling back to the newest
                // messages.
                return new List<ChatMessageRecord>();
            }

            // LessThan is strict, so the anchor message is excluded, along with any other message
            // that has exactly the same OccureTime.
            IFilterTree tree3 = new SimpleFilterTree(new Filter("IsGroupChat", 0), new Filter("OccureTime", record.OccureTime, ComparisonOperators.LessThan));
            ComplexFilterTree tree5 = new ComplexFilterTree(LogicType.And, tree, tree3);
            return GetChatRecordList4Load(tree5, pageSize);
        }

        /// <summary>
        /// 加载最前面的指定guid的消息之前的作为首次加载（不含指定guid）
        /// </summary>
        /// <param name="groupID"></param>
        /// <param name="guid"></param>
        /// <returns></returns>
        public List<ChatMessageRecord> GetChatRecordList4Load(string groupID, string guid, int pageSize)
        {
            // Group counterpart of the conversation loader: an empty guid loads the newest batch
            // for the group.
            if (string.IsNullOrEmpty(guid))
            {
                IFilterTree tree0 = new SimpleFilterTree(new Filter("AudienceID", groupID), new Filter("IsGroupChat", 1));
                return GetChatRecordList4Load(tree0, pageSize);
            }

            ChatMessageRecord record = GetChatMessageRecord4GUID(guid);
            if (record == null)
            {
                return new List<ChatMessageRecord>();
            }

            // The group, the group flag and the strict time bound are ANDed in one simple tree.
            IFilterTree tree = new SimpleFilterTree(new Filter("AudienceID", groupID), new Filter("IsGroupChat", 1), new Filter("OccureTime", record.OccureTime, ComparisonOperators.LessThan));
            return GetChatRecordList4Load(tree, pageSize);
        }


        /// <summary>
        /// 加载最新的聊天记录
        /// </summary>
        /// <param name="tree"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        protected List<ChatMessageRecord> GetChatRecordList4Load(IFilterTree tree, int pageSize)
        {
            List<ChatMessageRecord> list = null;
            using (TransactionScope ts = this.transactionScopeFactory.NewTransactionScope())
            {
                IOrmAccesser<ChatMessageRecord> accesser = ts.NewOrmAccesser<ChatMessageRecord>();
                // GetMuch caps the result at pageSize rows, taken in the order given by the
                // OccureTime Orderby with false as its direction flag.
                list = accesser.GetMuch(tree, pageSize, new Orderby[] { new Orderby("OccureTime", false) });
                ts.Commit();
            }

            // The list is reversed after the transaction, so the caller receives the rows in the
            // opposite order to the query.
            list.Reverse();
            return list;
        }

        /// <summary>
        /// 获得最近一次聊天记录
        /// </summary>
        public ChatMessageRecord GetLastFriendRecord(string myID, string friendID)
        {
            // Without a factory, null is returned, the same value the caller gets when the
            // conversation has no messages.
            if (this.transactionScopeFactory == null)
            {
                return null;
            }
            ChatMessageRecord record = null;
            using (TransactionScope ts = this.transactionScopeFactory.NewTransactionScope())
            {
                IOrmAccesser<ChatMessageRecord> accesser = ts.NewOrmAccesser<ChatMessageRecord>();

                IFilterTree tree1 = new SimpleFilterTree(new Filter("SpeakerID", myID), new Filter("AudienceID", friendID));
                IFilterTree tree2 = new SimpleFilterTree(new Filter("SpeakerID", friendID), new Filter("AudienceID", myID));
                IFilterTree tree3 = new ComplexFilterTree(LogicType.Or, tree1, tree2);
                ComplexFilterTree tree = new ComplexFilterTree(LogicType.And, tree3, new Filter("IsGroupChat", 0));

                object maxTime = accesser.GetAggregateValue<object>(AggregateQueryType.Max, "OccureTime", tree);
                // A null maximum means no row matched the conversation filter, so no second query
                // runs and null is returned.
                if (maxTime != null)
                {
                    // The second lookup repeats the conversation filter, so only a record of
                    // this conversation with that OccureTime can be returned.
                    record = accesser.GetMuch(new ComplexFilterTree(LogicType.And, tree, new Filter("OccureTime", maxTime)), 1, new Orderby[] { new Orderby("OccureTime", false) }).FirstOrDefault();
                }

                ts.Commit();
            }
            return record;
        }

        /// <summary>
        /// 获得最近一次聊天记录
        /// </summary>
        public ChatMessageRecord GetLastGroupRecord(string groupID)
        {
            if (this.transactionScopeFactory == null)
            {
                return null;
            }
            ChatMessageRecord record = null;
            using (TransactionScope ts = this.transactionScopeFactory.NewTransactionScope())
            {
                IOrmAccesser<ChatMessageRecord> accesser = ts.NewOrmAccesser<ChatMessageRecord>();

                // Group version of the two-step lookup: the latest OccureTime for this group's
                // messages, then a row matching group, flag and that time.
                object maxTime = accesser.GetAggregateValue<object>(AggregateQueryType.Max, "OccureTime", new Filter("AudienceID", groupID), new Filter("IsGroupChat", 1));
                if (maxTime != null)
                {
                    record = accesser.GetOne(new Filter[] { new Filter("AudienceID", groupID), new Filter("IsGroupChat", 1), new Filter("OccureTime", maxTime) });
                }

                ts.Commit();
            }
            return record;
        }

        public void DeleteChatRecord(string myID, string friendID)
        {
            if (this.transactionScopeFactory == null)
            {
                return;
            }
            using (TransactionScope ts = this.transactionScopeFactory.NewTransactionScope())
            {
                IOrmAccesser<ChatMessageRecord> accesser = ts.NewOrmAccesser<ChatMessageRecord>();

                IFilterTree tree1 = new SimpleFilterTree(new Filter("SpeakerID", myID), new Filter("AudienceID", friendID));
                IFilterTree tree2 = new SimpleFilterTree(new Filter("SpeakerID", friendID), new Filter("AudienceID", myID));
                IFilterTree tree3 = new ComplexFilterTree(LogicType.Or, tree1, tree2);
                // Deletes both directions of the private conversation; group messages addressed to
                // either ID are kept because IsGroupChat must be 0.
                ComplexFilterTree tree = new ComplexFilterTree(LogicType.And, tree3, new Filter("IsGroupChat", 0));

                accesser.Delete(tree);
                ts.Commit();
            }
        }

        public void DeleteGroupChatRecord(string groupID)
        {
            if (this.transactionScopeFactory == null)
            {
                return;
            }
            using (TransactionScope ts = this.transactionScopeFactory.NewTransactionScope())
            {
                IOrmAccesser<ChatMessageRecord> accesser = ts.NewOrmAccesser<ChatMessageRecord>();
                // Removes every message addressed to the group with the group flag set, whoever
                // sent it.
                SimpleFilterTree tree = new SimpleFilterTree(new Filter("AudienceID", groupID), new Filter("IsGroupChat", 1));
                accesser.Delete(tree);
                ts.Commit();
            }
        }

        public void DeleteChatRecord4GUID(string guid)
        {
            if (this.transactionScopeFactory == null)
            {
                return;
            }
            using (TransactionScope ts = this.transactionScopeFactory.NewTransactionScope())
            {
                IOrmAccesser<ChatMessageRecord> accesser = ts.NewOrmAccesser<ChatMessageRecord>();
                // Deletes every row whose GUID matches; an unknown GUID removes nothing.
                SimpleFilterTree tree = new SimpleFilterTree(new Filter("GUID", guid));
                accesser.Delete(tree);
                ts.Commit();
            }
        }

        public ChatRecordPage GetChatRecordPage4Type(long chatMessageType, string myID, string friendID, int pageSize, int pageIndex, string fuzzyCharacter = null)
        {
            IFilterTree tree1 = new SimpleFilterTree(LogicType.And, new Filter("SpeakerID", myID), new Filter("AudienceID", friendID));
            IFilterTree tree2 = new SimpleFilterTree(LogicType.And, new Filter("SpeakerID", friendID), new Filter("AudienceID", myID));
            IFilterTree tree = new ComplexFilterTree(LogicType.Or, tree1, tree2);

            IFilterTree tree3;
            // The type value 100 selects every message type of the conversation; any other value
            // must match ChatMessageType exactly.
            if (chatMessageType == 100)
            {
                tree3 = new ComplexFilterTree(LogicType.And, tree, new Filter("IsGroupChat", 0));
            }
            else
            {
                tree3 = new ComplexFilterTree(LogicType.And, tree, new SimpleFilterTree(new Filter("IsGroupChat", 0), new Filter("ChatMessageType", chatMessageType)));
            }
            IFilterTree tree4 = tree3;

            // A non-empty search text adds a LIKE condition that matches the text anywhere inside
            // ContentString; null or empty skips text filtering.
            if (!string.IsNullOrEmpty(fuzzyCharacter))
            {
                tree4 = new ComplexFilterTree(LogicType.And, tree3, new Filter("ContentString", "%" + fuzzyCharacter + "%", ComparisonOperators.Like));
            }

            // The result goes through the shared pager, so int.MaxValue as pageIndex again selects
            // the last page.
            return GetChatRecordPage(tree4, pageSize, pageIndex);
        }

        public ChatRecordPage GetGroupChatRecordPage4Type(long chatMessageType, string groupID, int pageSize, int pageIndex, string fuzzyCharacter = null)
        {
            // Starts from all messages of the group; the type and text conditions are ANDed on top
            // in the same way as in the private-chat overload.
            IFilterTree tree1 = new SimpleFilterTree(LogicType.And, new Filter("AudienceID", groupID), new Filter("IsGroupChat", 1));

            IFilterTree tree3 = tree1;
            if (chatMessageType != 100)
            {
                tree3 = new ComplexFilterTree(LogicType.And, tree1, new Filter("ChatMessageType", chatMessageType));
            }
            IFilterTree tree4 = tree3;

            if (!string.IsNullOrEmpty(fuzzyCharacter))
            {
                tree4 = new ComplexFilterTree(LogicType.And, tree3, new Filter("ContentString", "%" + fuzzyCharacter + "%", ComparisonOperators.Like));
            }

            return GetChatRecordPage(tree4, pageSize, pageIndex);
        }
        public void ClearAllChatRecord()
        {
            if (this.transactionScopeFactory == null)
            {
                return;
            }
            using (TransactionScope ts = this.transactionScopeFactory.NewTransactionScope())
            {
                IOrmAccesser<ChatMessageRecord> accesser = ts.NewOrmAccesser<ChatMessageRecord>();
                // The cast picks the IFilterTree overload of Delete for the null argument; no
                // condition is added.
                accesser.Delete((IFilterTree)null);
                ts.Commit();
            }
        }
    }


}
