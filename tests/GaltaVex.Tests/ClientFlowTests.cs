using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using ESBasic.Security;
using ESFramework;
using ESPlus.Application.Basic;
using ESPlus.Application.CustomizeInfo;
using ESPlus.Rapid;
using EvteMex;
using TalkBase;
using TalkBase.Client;
using Xunit;
using Center = TalkBase.Client.ResourceCenter<EvteMex.ZaltaVex, EvteMex.OrayGroup, EvteMex.OrayOrganization>;

namespace GaltaVex.Tests
{
    /// <summary>
    /// TalkBase.Client 的流程：客户端经 ResourceCenter 登录到进程内的 TalkServer，彼此收发。
    /// 10001 与 10002 互为好友，10004 不是任何人的好友（且把 10002 拉黑了）。
    /// </summary>
    public class ClientFlowTests : ClientTestBase
    {
        private class Quote : IQuoteMessage
        {
            public string GUID { get; set; }

            public override string ToString()
            {
                return this.GUID + "&quoteSpeakerID=10002&quoteInfo=hi";
            }
        }

        /// <summary>
        /// 语音消息的数据（应用中为 OMCS 的 AudioMessage）。
        /// </summary>
        private class Voice
        {
            public int SpanInMSecs { get; set; }

            public List<byte[]> Frames { get; set; }
        }

        [Fact]
        public void Login_LoadsMyselfFriendsByCatalogGroupsAndOrganisation_AndSeesFriendsPresence()
        {
            Center b = this.Login("10002");
            Center a = this.Login("10001");
            BaseGlobalCache<ZaltaVex, OrayGroup, OrayOrganization> cache = a.ClientGlobalCache;
            Assert.Equal(new[] { "我的好友", "同事" }, cache.CurrentUser.GetFriendCatalogList());
            Assert.Equal("同事", cache.CurrentUser.GetFriendCatalog("admin"));
            Assert.Equal("李四", cache.GetUser("10002").Name);
            Assert.Equal(UserStatus.Online, cache.GetUser("10002").UserStatus);
            Assert.Equal(UserStatus.OffLine, cache.GetUser("admin").UserStatus);
            Assert.Equal(string.Empty, cache.GetUser("10002").Friends);
            OrayGroup group = cache.GetGroup("G1001");
            Assert.Equal(new[] { "10001", "10002", "admin" }, group.MemberList);
            Assert.Equal(new[] { "10002" }, group.GetAdministratorIDList());
            Assert.Equal("总部/研发部", cache.OrganizationManager.GetOrgFullName(cache.CurrentUser.OrgID));
            Assert.Null(cache.GetUser("10003"));

            // 状态变化、下线、重新登录与被管理员踢下线都告知在线的好友
            b.ClientOutter.ChangeMyStatus(UserStatus.Busy);
            Eventually(() => cache.GetUser("10002").UserStatus == UserStatus.Busy);
            this.engines[0].Close();
            Eventually(() => cache.GetUser("10002").UserStatus == UserStatus.OffLine);
            this.Login("10002");
            Eventually(() => cache.GetUser("10002").UserStatus == UserStatus.Online);
            this.Login("admin").ClientOutter.ChangeUserState4Admin("10002", UserState.StopUsing);
            Eventually(() => cache.GetUser("10002").UserStatus == UserStatus.OffLine);
        }

        [Fact]
        public void TextWithQuote_ImageVoiceAndCard_ReachTheFriend_AndAreKeptOnBothSides()
        {
            Center a = this.Login("10001");
            Center b = this.Login("10002");
            BlockingCollection<ChatMessageRecord> received = Messages(b);

            // 输入框的内容带两个表情，如 ChatPanel 发送时那样解析
            Dictionary<uint, uint> emotions;
            string text = Telrorix.ChatRendering.ChatRenderFactory.ParseEmotionRichText("你[id=/001/]好[id=/004/]", out emotions);
            ChatMessageRecord sent = a.ClientOutter.SendChatMessage("10002", new ChatBoxContent2(text, emotions), false, new Quote { GUID = "q1" }, false);
            ChatMessageRecord got = Next(received);
            Assert.Equal(sent.GUID, got.GUID);
            Assert.Equal("q1&quoteSpeakerID=10002&quoteInfo=hi", got.QuoteMessage);
            Assert.Equal("10001", got.SpeakerID);

            string image = Path.Combine(this.root, "pic.png");
            File.WriteAllBytes(image, new byte[] { 1, 2, 3, 4 });
            ChatMessageRecord sentImage = a.ClientOutter.SendImageMessage("10002", image, false, null);
            ChatMessageRecord gotImage = Next(received);
            Assert.Equal(1, gotImage.ChatMessageType);
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, File.ReadAllBytes(gotImage.SourceFileUrl));

            Voice voice = new Voice { SpanInMSecs = 1200, Frames = new List<byte[]> { new byte[] { 7, 7 } } };
            a.ClientOutter.SendAudioMessage("10002", voice, "voice-1");
            ChatMessageRecord gotVoice = Next(received);
            Assert.Equal(3, gotVoice.ChatMessageType);
            Voice heard = ESPlus.Serialization.CompactPropertySerializer.Default.Deserialize<Voice>(File.ReadAllBytes(gotVoice.SourceFileUrl), 0);
            Assert.Equal(new byte[] { 7, 7 }, heard.Frames.Single());

            a.ClientOutter.SendPersonCardMessage("10002", "admin");
            ChatMessageRecord card = Next(received);
            Assert.Equal(4, card.ChatMessageType);
            Assert.Equal("admin", card.ContentString);

            foreach (Center side in new[] { a, b })
            {
                // 两边的记录都还原出渲染器读的富文本（同 TextChatContract），两个表情都在
                ChatMessageRecord kept = side.LocalChatRecordPersister.GetChatMessageRecord4GUID(sent.GUID);
                Assert.Equal("你[id=/001/]好[id=/004/]", Telrorix.ChatRendering.ChatRenderFactory.ConstructEmotionRichText(kept.ContentString, kept.GetEmotionDic()));
                ChatMessageRecord storedImage = side.LocalChatRecordPersister.GetChatMessageRecord4GUID(sentImage.GUID);
                Assert.Equal(storedImage.SourceFileUrl, storedImage.ThumbnailUrl);
                Assert.Equal(4, side.ChatRecordGetter.GetChatRecordPage(ChatRecordTimeScope.All, "10001", "10002", 10, 0).Content.Count);
            }
        }

        [Fact]
        public void Recall_RemovesTheMessageOnBothSides()
        {
            Center a = this.Login("10001");
            Center b = this.Login("10002");
            BlockingCollection<ChatMessageRecord> received = Messages(b);
            BlockingCollection<string> recalled = new BlockingCollection<string>();
            b.TalkBaseHandler.MessageRecalled += (source, guid) => recalled.Add(source + ":" + guid);

            ChatMessageRecord sent = a.ClientOutter.SendChatMessage("10002", new ChatBoxContent2("oops", null), false, null, false);
            Next(received);
            a.ClientOutter.RecallMessage("10002", sent.GUID);
            Assert.Equal("10001:" + sent.GUID, Next(recalled));
            Assert.Null(a.LocalChatRecordPersister.GetChatMessageRecord4GUID(sent.GUID));
            Assert.Null(b.LocalChatRecordPersister.GetChatMessageRecord4GUID(sent.GUID));
        }

        [Fact]
        public void BurnAfterReading_TheReadReceiptReachesTheSender_AndBothSidesDropTheMessage()
        {
            Center a = this.Login("10001");
            Center b = this.Login("10002");
            BlockingCollection<ChatMessageRecord> received = Messages(b);
            BlockingCollection<string> read = new BlockingCollection<string>();
            a.TalkBaseHandler.SnapchatRead += (reader, guid) => read.Add(reader + ":" + guid);

            ChatMessageRecord sent = a.ClientOutter.SendChatMessage("10002", new ChatBoxContent2("secret", null), true, null, false);
            Assert.True(Next(received).IsSnapchat2);
            b.ClientOutter.SendSnapchatReadMessage(new SnapchatMessageRead { GUID = sent.GUID, SourceCreatorID = "10001" });
            Assert.Equal("10002:" + sent.GUID, Next(read));
            Assert.Null(a.LocalChatRecordPersister.GetChatMessageRecord4GUID(sent.GUID));
            Assert.Null(b.LocalChatRecordPersister.GetChatMessageRecord4GUID(sent.GUID));
        }

        [Fact]
        public void CallSignalling_ReachesTheFriend_AndAMissedCallIsRecordedOnBothSides()
        {
            Center a = this.Login("10001");
            Center b = this.Login("10002");
            BlockingCollection<ChatMessageRecord> received = Messages(b);
            BlockingCollection<string> signals = new BlockingCollection<string>();
            b.TalkBaseHandler.MediaCommunicateReceived += (source, type, media, communicate, tag) => signals.Add(source + ":" + media + ":" + communicate + ":" + tag);

            a.ClientOutter.SendMediaCommunicate("10002", CommunicateMediaType.Video, CommunicateType.DEFAULT, "call-1");
            Assert.Equal("10001:Video:DEFAULT:call-1", Next(signals));

            a.ClientOutter.SendMissMediaCall("10002", CommunicateMediaType.Video, false);
            ChatMessageRecord missed = Next(received);
            Assert.Equal(6, missed.ChatMessageType);
            Assert.Equal("10001", missed.SpeakerID);
            foreach (Center side in new[] { a, b })
            {
                Assert.Equal(6, side.ChatRecordGetter.GetChatRecordPage(ChatRecordTimeScope.All, "10001", "10002", 10, 0).Content.Single().ChatMessageType);
            }
        }

        [Fact]
        public void AMessageToAnOfflineFriend_IsDeliveredAtHisNextLogin()
        {
            Center a = this.Login("10001");
            ChatMessageRecord sent = a.ClientOutter.SendChatMessage("10002", new ChatBoxContent2("在吗", null), false, null, false);
            Thread.Sleep(200);

            BlockingCollection<ChatMessageRecord> received = null;
            bool offlineDone = false;
            Center b = this.Login("10002", center =>
            {
                received = Messages(center);
                center.ClientGlobalCache.OfflineChatMessageSendCompleted += () => offlineDone = true;
            });
            Assert.Equal(sent.GUID, Next(received).GUID);
            Assert.True(offlineDone);
            Assert.Equal("在吗", b.LocalChatRecordPersister.GetChatMessageRecord4GUID(sent.GUID).ContentString);
        }

        [Fact]
        public void FriendAndGroupHistory_KeptByTheServer_PagesBackAtALoginWithAnEmptyFolder()
        {
            Center a = this.Login("10001");
            Center b = this.Login("10002");
            BlockingCollection<ChatMessageRecord> received = Messages(b);
            BlockingCollection<ChatMessageRecord> inGroup = new BlockingCollection<ChatMessageRecord>();
            b.TalkBaseHandler.GroupChatMessageReceived += (speaker, groupID, record) => inGroup.Add(record);
            for (int i = 0; i < 25; i++)
            {
                a.ClientOutter.SendChatMessage("10002", new ChatBoxContent2("m" + i, null), false, null, false);
                Next(received);
            }
            a.ClientOutter.SendGroupChatMessage("G1001", new ChatBoxContent2("g", null), null, null, false);
            Next(inGroup);
            this.engines[0].Close();
            Eventually(() => !this.server.IsOnline("10001"));

            // 如历史记录窗口：每批存入本地，其最早的一条为下一批的界
            Center again = this.Login("10001", null, Path.Combine(this.root, "elsewhere"));
            List<string> history = new List<string>();
            string anchor = string.Empty;
            List<ChatMessageRecord> batch;
            while ((batch = again.ClientOutter.GetChatRecordList4Load("10002", anchor)).Count > 0)
            {
                batch.ForEach(r => again.ClientOutter.StoreChatMessageRecord(r.SpeakerID, r));
                history.InsertRange(0, batch.Select(r => r.ContentString));
                anchor = batch[0].GUID;
            }
            Assert.Equal(Enumerable.Range(0, 25).Select(i => "m" + i), history);
            Assert.Equal("g", again.ClientOutter.GetChatRecordList4Load("G1001", null).Single().ContentString);
        }

        [Fact]
        public void HistoryImageAndVoice_PagedInFromTheServer_AreSavedAsReceivedOnes()
        {
            Center a = this.Login("10001");
            BlockingCollection<ChatMessageRecord> received = Messages(this.Login("10002"));
            string image = Path.Combine(this.root, "pic.png");
            File.WriteAllBytes(image, new byte[] { 1, 2, 3, 4 });
            a.ClientOutter.SendImageMessage("10002", image, false, null);
            Next(received);
            a.ClientOutter.SendAudioMessage("10002", new Voice { SpanInMSecs = 1200, Frames = new List<byte[]> { new byte[] { 7, 7 } } }, "voice-1");
            Next(received);
            this.engines[0].Close();
            Eventually(() => !this.server.IsOnline("10001"));

            // 换一个目录登录：图片与语音不是发送者的文件，而是向服务器取来、存在收到的消息存放之处
            string folder = Path.Combine(this.root, "elsewhere");
            List<ChatMessageRecord> history = this.Login("10001", null, folder).ClientOutter.GetChatRecordList4Load("10002", null);
            Assert.Equal(Path.Combine(folder, "Image", history[0].GUID + ".png"), history[0].ThumbnailUrl);
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, File.ReadAllBytes(history[0].SourceFileUrl));
            Assert.Equal(Path.Combine(folder, "Audio", "voice-1.dat"), history[1].SourceFileUrl);
            Voice heard = ESPlus.Serialization.CompactPropertySerializer.Default.Deserialize<Voice>(File.ReadAllBytes(history[1].SourceFileUrl), 0);
            Assert.Equal(new byte[] { 7, 7 }, heard.Frames.Single());
        }

        [Fact]
        public void FriendRequest_Agreed_MakesBothFriends_AndItsErrorPathsAnswer()
        {
            Center a = this.Login("10001");
            Center c = this.Login("10004");
            BlockingCollection<string> requests = new BlockingCollection<string>();
            c.TalkBaseHandler.AddFriendRequestReceived += (requester, comment) => requests.Add(requester + ":" + comment);
            BlockingCollection<string> answers = new BlockingCollection<string>();
            a.TalkBaseHandler.AddFriendRequestHandled += (friend, isRequester, agreed) => answers.Add(friend + ":" + isRequester + ":" + agreed);

            Assert.Equal(RequestAddFriendResult.Succeed, a.ClientOutter.RequestAddFriend("10004", "hi", "同事"));
            Assert.Equal("10001:hi", Next(requests));
            Assert.Equal("hi", c.ClientOutter.GetAddFriendPage(true).AddFriendRequestList.Single(r => r.RequesterID == "10001").Comment2);
            Assert.Equal("张三", c.ClientGlobalCache.GetUser("10001").Name);
            c.ClientOutter.HandleAddFriendRequest("10001", true, "");
            Assert.Equal("10004:True:True", Next(answers));
            Assert.Equal("我的好友", c.ClientGlobalCache.CurrentUser.GetFriendCatalog("10001"));
            Assert.True(c.ResourceManager.IsMyFriends("10001"));
            Assert.Equal("同事", a.ClientGlobalCache.CurrentUser.GetFriendCatalog("10004"));
            Assert.Equal("赵六", a.ClientGlobalCache.GetUser("10004").Name);
            Assert.Equal((int)RequsetType.Agree, a.ClientOutter.GetAddFriendPage(false).AddFriendRequestList.Single().State);

            Assert.Equal(RequestAddFriendResult.UserNotExist, a.ClientOutter.RequestAddFriend("nobody", "", ""));
            Assert.Equal(RequestAddFriendResult.IsFriend, a.ClientOutter.RequestAddFriend("10002", "", ""));
            Center b = this.Login("10002");
            Assert.True(b.ClientOutter.IsInHisBlackList("10004"));
            Assert.Equal(RequestAddFriendResult.InHisBlackList, b.ClientOutter.RequestAddFriend("10004", "", ""));
        }

        [Fact]
        public void CatalogsCommentNameTopChatAndDoNotDisturb_AreKept_AndRemovingAFriendEndsItOnBothSides()
        {
            Center a = this.Login("10001");
            Center b = this.Login("10002");
            BlockingCollection<string> removed = new BlockingCollection<string>();
            b.ClientGlobalCache.FriendRemoved += id => removed.Add(id);
            ClientOutter<ZaltaVex, OrayGroup, OrayOrganization> outter = a.ClientOutter;

            outter.AddFriendCatalog("家人");
            outter.MoveFriendCatalog("10002", "我的好友", "家人");
            outter.ChangeFriendCatalogName("家人", "亲人", false);
            Assert.Equal("亲人", a.ClientGlobalCache.CurrentUser.GetFriendCatalog("10002"));
            outter.ChangeUnitCommentName("10002", "老李");
            Assert.Equal("老李", a.ClientGlobalCache.GetUser("10002").DisplayName);
            outter.AddTopChat("10002");
            outter.AddNotDisturb("G1001");
            Assert.Equal(new[] { "10002" }, a.CurrentUser.GetTopChatList());
            Assert.Equal(new[] { "G1001" }, a.CurrentUser.GetNotDisurbList());
            outter.DeleteSelfTopChat("10002");
            Assert.Empty(a.CurrentUser.GetTopChatList());

            outter.RemoveFriend("10002");
            Assert.False(a.ResourceManager.IsMyFriends("10002"));
            Assert.Equal("10001", Next(removed));
            Assert.False(b.ClientGlobalCache.CurrentUser.IsFriend("10001"));
        }

        [Fact]
        public void MyProfile_ChangesReachFriends_AndTheSensitiveWordCheckAndSearchAnswer()
        {
            Center a = this.Login("10001");
            Center b = this.Login("10002");
            BlockingCollection<ZaltaVex> changed = new BlockingCollection<ZaltaVex>();
            b.ClientGlobalCache.UserInfoChanged += user => changed.Add(user);

            Assert.True(a.ClientOutter.IsRegisteSensitiveWord("有敏感词的名字"));
            Assert.False(a.ClientOutter.IsRegisteSensitiveWord("张三丰"));
            BlockingCollection<int> myInfoThreads = new BlockingCollection<int>();
            a.ClientGlobalCache.MyInfoChanged += user => myInfoThreads.Add(Thread.CurrentThread.ManagedThreadId);
            a.ClientOutter.ChangeMyBaseInfo("张三丰", "签名", "总部", "经理");
            Assert.Equal("张三丰", a.CurrentUser.Name);
            // 资料框在调用之后还要读它的头像：变化像服务器的通知那样在另一线程上到达
            Assert.NotEqual(Thread.CurrentThread.ManagedThreadId, Next(myInfoThreads));
            ZaltaVex seen = Next(changed);
            Assert.Same(b.ClientGlobalCache.GetUser("10001"), seen);
            Assert.Equal("签名", seen.Signature);
            a.ClientOutter.ChangeMyHeadImage(-1, new byte[] { 9, 8 });
            Assert.Equal(new byte[] { 9, 8 }, Next(changed).HeadImageData);

            UserPage<ZaltaVex> page = a.ClientOutter.SearchUserPage("100", 0, 2);
            Assert.Equal(5, page.TotalEntityCount);
            Assert.Equal(new[] { "10001", "10002" }, page.UserList.Select(u => u.UserID));
            Assert.Equal("10002", a.ClientGlobalCache.SearchUser("李").Single().UserID);
        }

        [Fact]
        public void ChangeMyPassword_RefusesAWrongOldPassword()
        {
            Center a = this.Login("10001");
            Assert.Equal(ChangePasswordResult.OldPasswordWrong, a.ClientOutter.ChangeMyPassword(SecurityHelper.MD5String2("wrong"), SecurityHelper.MD5String2("123456")));
            Assert.Equal(ChangePasswordResult.Success, a.ClientOutter.ChangeMyPassword(SecurityHelper.MD5String2("111111"), SecurityHelper.MD5String2("123456")));
            Assert.Equal(SecurityHelper.MD5String2("123456"), this.server.Users["10001"].PasswordMD5);
        }

        [Fact]
        public void RecentListAndUnreadCounts_SavedAtClose_AreReadBackAtTheNextLogin()
        {
            Center a = this.Login("10001");
            ESBasic.ObjectManagement.Managers.ObjectManager<string, int> unread = new ESBasic.ObjectManagement.Managers.ObjectManager<string, int>();
            unread.Add("10002", 3);
            a.ClientGlobalCache.SaveUserLocalCache(new List<string> { "G1001", "10002" }, unread);
            this.engines[0].Close();
            Eventually(() => !this.server.IsOnline("10001"));
            Center again = this.Login("10001");
            unread = new ESBasic.ObjectManagement.Managers.ObjectManager<string, int>();
            Assert.Equal(new[] { "G1001", "10002" }, again.ClientGlobalCache.LoadUserLocalCache(unread));
            Assert.Equal(3, unread.Get("10002"));
        }
    }
}
