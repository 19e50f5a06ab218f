using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TalkBase;
using Telrorix.ChatRendering;
using Xunit;

namespace GaltaVex.Tests
{
    /// <summary>
    /// 本地聊天记录：SqliteChatRecordPersister2 按客户端的用法存取。
    /// </summary>
    public class ChatRecordPersisterTests : IDisposable
    {
        private readonly string dbPath = Path.Combine(Path.GetTempPath(), "chat-" + Guid.NewGuid().ToString("N") + ".db");
        private readonly DateTime t0 = new DateTime(2024, 5, 1, 10, 0, 0);

        public void Dispose()
        {
            File.Delete(this.dbPath);
        }

        private ChatMessageRecord Text(string speaker, string audience, bool group, string text, int minute)
        {
            ChatMessageRecord r = new ChatMessageRecord(speaker, audience, new ChatBoxContent2(text, new Dictionary<uint, uint> { { 1, 7 } }), group);
            r.OccureTime = this.t0.AddMinutes(minute);
            return r;
        }

        [Fact]
        public void StoresFriendAndGroupMessages_ReadsThemBackNewestFirst_AndUpdatesAFileRecord()
        {
            SqliteChatRecordPersister2 persister = new SqliteChatRecordPersister2(this.dbPath);
            persister.InsertChatMessageRecord(this.Text("me", "tom", false, "m1", 1));
            persister.InsertChatMessageRecord(this.Text("tom", "me", false, "m2", 2));
            persister.InsertChatMessageRecord(this.Text("me", "ann", false, "other", 3));
            // 其他会话里与本会话最新一条同一时刻的记录
            persister.InsertChatMessageRecord(this.Text("me", "ann", false, "same time", 4));
            persister.InsertChatMessageRecord(this.Text("tom", "g1", true, "group", 4));
            persister.InsertChatMessageRecord(this.Text("ann", "g2", true, "same time", 5));
            ChatMessageRecord file = new ChatMessageRecord("me", "tom", false, (int)ChatMsgType.File, "/share/x/a%20b.txt");
            file.OccureTime = this.t0.AddMinutes(5);
            persister.InsertChatMessageRecord(file);

            // 第 0 页是最新的两条，页内按时间正序
            ChatRecordPage page0 = persister.GetChatRecordPage(ChatRecordTimeScope.All, "me", "tom", 2, 0);
            Assert.Equal(new[] { "m2", "a b.txt" }, page0.Content.Select(r => r.ContentString));
            Assert.Equal(3, page0.TotalCount);
            ChatRecordPage last = persister.GetChatRecordPage(ChatRecordTimeScope.All, "me", "tom", 2, int.MaxValue);
            Assert.Equal(1, last.PageIndex);
            Assert.Equal("m1", last.Content.Single().ContentString);
            Assert.Equal(new Dictionary<uint, uint> { { 1, 7 } }, last.Content[0].GetEmotionDic());
            Assert.Equal(this.t0.AddMinutes(1), last.Content[0].OccureTime);

            ChatRecordPage groupPage = persister.GetGroupChatRecordPage(ChatRecordTimeScope.All, "g1", 10, 0);
            Assert.Equal("group", groupPage.Content.Single().ContentString);
            Assert.True(groupPage.Content[0].IsGroupChat2);
            Assert.Equal(file.GUID, persister.GetLastFriendRecord("tom", "me").GUID);
            Assert.Equal("group", persister.GetLastGroupRecord("g1").ContentString);
            Assert.Equal(new[] { "m1", "m2" }, persister.GetChatRecordList4Load("me", "tom", file.GUID, 10).Select(r => r.ContentString));

            persister.UpdateRecordFileTransState(file.GUID, FileTransState.Completed);
            persister.UpdateRecordSourceFileUrl(file.GUID, "/share/y/c.txt");
            ChatMessageRecord stored = persister.GetChatMessageRecord4GUID(file.GUID);
            Assert.Equal(FileTransState.Completed, stored.FileTransState);
            Assert.Equal("/share/y/c.txt", stored.SourceFileUrl);
            Assert.Equal(2, stored.ChatMessageType);
        }

        [Fact]
        public void AKeywordSearchSizedByTheFirstPagesTotal_ShowsEveryMatch()
        {
            SqliteChatRecordPersister2 persister = new SqliteChatRecordPersister2(this.dbPath);
            for (int i = 0; i < 30; i++)
            {
                persister.InsertChatMessageRecord(this.Text("me", "tom", false, i < 25 ? "kw" + i : "other", i));
            }
            // 如历史记录窗口：第一页（10 条）的 TotalCount 作为关键字搜索的页大小
            int countMsg = persister.GetChatRecordPage4Type(100, "me", "tom", 10, 0).TotalCount;
            Assert.Equal(25, persister.GetChatRecordPage4Type(100, "me", "tom", countMsg, 0, "kw").Content.Count);
        }

        [Fact]
        public void EmptyConversation_RecordStoredTwice_AndPagePastTheEnd()
        {
            SqliteChatRecordPersister2 persister = new SqliteChatRecordPersister2(this.dbPath);
            ChatRecordPage empty = persister.GetChatRecordPage(ChatRecordTimeScope.All, "me", "nobody", 10, int.MaxValue);
            Assert.Empty(empty.Content);
            Assert.Equal(0, empty.PageIndex);
            Assert.Null(persister.GetLastFriendRecord("me", "nobody"));
            Assert.Null(persister.GetLastGUID4ChatRecord(true));

            ChatMessageRecord first = this.Text("me", "tom", false, "first", 1);
            persister.InsertChatMessageRecord(first);
            ChatMessageRecord again = this.Text("me", "tom", false, "second", 2);
            again.GUID = first.GUID;
            persister.InsertChatMessageRecord(again);
            // 再次打开已有的库文件
            persister = new SqliteChatRecordPersister2(this.dbPath);
            Assert.Equal("first", persister.GetChatRecordPage(ChatRecordTimeScope.All, "me", "tom", 10, 0).Content.Single().ContentString);

            Assert.Empty(persister.GetChatRecordPage(ChatRecordTimeScope.All, "me", "tom", 10, 3).Content);
        }
    }
}
