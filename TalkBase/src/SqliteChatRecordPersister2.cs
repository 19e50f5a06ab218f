/*
 * Opens a SQLite file as chat record storage: the constructor builds a transaction scope factory
 * for the path and creates the table and three indexes on first use. It then passes the same
 * factory to the base class so that the inherited queries run against it. Its own extra methods
 * use this class's private copy of the factory, so both sets of methods work against the same
 * database.
 */
using System.Collections.Generic;
using DataRabbit;
using DataRabbit.DBAccessing;
using DataRabbit.DBAccessing.ORM;
using DataRabbit.DBAccessing.Application;
using ESBasic;
using DataRabbit.DBAccessing.Relation;
using System.IO;
using Telrorix.ChatRendering;
using ESFramework;

namespace TalkBase
{
    public class SqliteChatRecordPersister2 : DefaultChatRecordPersister, ISqliteChatRecordPersister
    {
        /// <summary>
        /// This field is separate from the base class's private field; after the constructor both
        /// hold the same factory.
        /// </summary>
        private TransactionScopeFactory transactionScopeFactory;
        public SqliteChatRecordPersister2(string sqliteFilepath)
        {
            // Existence is checked before the factory is created and initialized, so the flag
            // describes the file before this constructor touched it.
            bool notExist = !File.Exists(sqliteFilepath);

            DataConfiguration conf = new SqliteDataConfiguration(sqliteFilepath);
            this.transactionScopeFactory = new TransactionScopeFactory(conf);
            this.transactionScopeFactory.Initialize();
            // Schema creation runs only for a new file; an existing file is used as it is, without
            // checking its tables.
            if (notExist)//如果文件不存在，则需要创建表和索引
            {
                // The three indexes cover the lookups made by the base class: conversation by
                // speaker, audience, flag and time; group by audience, flag and time; and lookup
                // by GUID.
                string tableSql = "CREATE TABLE ChatMessageRecord (GUID VARCHAR( 0, 50 )PRIMARY KEY NOT NULL, SpeakerID VARCHAR( 0, 20 ) NOT NULL, AudienceID VARCHAR( 0, 20 ) NOT NULL, IsGroupChat INT NOT NULL, NeedDisplay  BOOLEAN NOT NULL, ContentString  VARCHAR( 0, 2000 ) NOT NULL, EmotionString  VARCHAR( 0, 500 ) NOT NULL, ChatMessageType INT NOT NULL, ThumbnailUrl VARCHAR( 0, 500 ) NOT NULL,SourceFileUrl VARCHAR( 0, 500 ) NOT NULL,SourceFileSize INTEGER NOT NULL, IsSnapchat INT NOT NULL,AtMemberIDs VARCHAR( 0, 500 ) NOT NULL,QuoteMessage VARCHAR( 0, 500 ) NOT NULL, OccureTime DATETIME NOT NULL ,FileTransState INT NOT NULL); CREATE INDEX idx_ChatMessageRecord ON ChatMessageRecord ( SpeakerID, AudienceID, IsGroupChat, OccureTime DESC );CREATE INDEX idx2_ChatMessageRecord ON ChatMessageRecord ( AudienceID, IsGroupChat, OccureTime DESC);CREATE INDEX idx3_ChatMessageRecord ON ChatMessageRecord ( GUID DESC);";
                using (TransactionScope ts = this.transactionScopeFactory.NewTransactionScope())
                {
                    IRelationAccesser accesser = ts.NewRelationAccesser();

                    accesser.DoCommand(tableSql);
                    ts.Commit();
                }
            }

            base.Initialize(this.transactionScopeFactory);
        }

        public ChatRecordPage GetAllChatRecordPage(int pageSize, int pageIndex, string fuzzyCharacter)
        {
            // Searches text messages (ChatMessageType 0) of every conversation and group. A null
            // fuzzyCharacter concatenates as an empty string, giving "%%", which matches any
            // content.
            IFilterTree tree = new ComplexFilterTree(LogicType.And,new Filter("ChatMessageType", 0), new Filter("ContentString", "%" + fuzzyCharacter + "%", ComparisonOperators.Like));


            return GetChatRecordPage(tree, pageSize, pageIndex);
        }

        /// <summary>
        /// 设置聊天记录隐藏（用于消息撤回）
        /// </summary>
        /// <param name="msgGuid"></param>
        public void SetChatRecordNoDisplay(string msgGuid)
        {
            using (TransactionScope ts = this.transactionScopeFactory.NewTransactionScope())
            {
                IOrmAccesser<ChatMessageRecord> accesser = ts.NewOrmAccesser<ChatMessageRecord>();
                // The row is kept with NeedDisplay set to 0, so its GUID still blocks a re-insert
                // by InsertChatMessageRecord.
                accesser.Update(new ColumnUpdating("NeedDisplay", 0), new Filter("GUID", msgGuid));
                ts.Commit();
            }
        }


        public void UpdateRecordFileTransState(string guid, FileTransState state)
        {
            // As with the source URL update, an unknown GUID returns before any write scope is
            // opened.
            ChatMessageRecord record = GetChatMessageRecord4GUID(guid);
            if (record == null)
            {
                return;
            }

            using (TransactionScope ts = this.transactionScopeFactory.NewTransactionScope())
            {
                IOrmAccesser<ChatMessageRecord> accesser = ts.NewOrmAccesser<ChatMessageRecord>();
                List<ColumnUpdating> updates = new List<ColumnUpdating>();
                updates.Add(new ColumnUpdating("FileTransState", state));
                accesser.Update(updates, new Filter("GUID", guid));
                ts.Commit();
            }
        }
    }
}
