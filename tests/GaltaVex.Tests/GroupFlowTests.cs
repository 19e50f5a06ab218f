using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ESBasic.Security;
using ESPlus.Application.Basic;
using ESPlus.FileTransceiver;
using ESPlus.Rapid;
using EvteMex;
using TalkBase;
using TalkBase.Client;
using Xunit;
using Center = TalkBase.Client.ResourceCenter<EvteMex.ZaltaVex, EvteMex.OrayGroup, EvteMex.OrayOrganization>;

namespace GaltaVex.Tests
{
    /// <summary>
    /// 群组、组织架构、举报与管理员的流程。G1001：10001 创建，成员 10001、10002（群管理员）、admin（系统管理员）；10004 不在其中。
    /// </summary>
    public class GroupFlowTests : ClientTestBase
    {
        private static BlockingCollection<string> Changes(Center center)
        {
            BlockingCollection<string> changes = new BlockingCollection<string>();
            center.ClientGlobalCache.GroupChanged += (group, type, operatorID, target) => changes.Add(group.ID + ":" + type + ":" + operatorID + ":" + target);
            return changes;
        }

        [Fact]
        public void CreateJoinByRequestQuitAndDelete_MembersSeeEachChange()
        {
            Center a = this.Login("10001");
            Center b = this.Login("10002");
            Center c = this.Login("10004");
            BlockingCollection<string> seenByB = Changes(b);
            BlockingCollection<string> requests = new BlockingCollection<string>();
            a.TalkBaseHandler.AddGroupRequestReceived += (requester, groupID, comment) => requests.Add(requester + ":" + groupID + ":" + comment);

            a.ClientOutter.CreateGroup("G2", "新群", "公告", new List<string> { "10002" }, false);
            Assert.Equal(new[] { "10001", "10002" }, a.ClientGlobalCache.GetGroup("G2").MemberList);
            Assert.Equal("G2:SomeoneBePulledIn:10001:", Next(seenByB));
            Assert.Equal("新群", b.ClientGlobalCache.GetGroup("G2").Name);

            Assert.Equal(JoinGroupResult.Succeed, c.ClientOutter.RequestAddGroup("G2", "让我进"));
            Assert.Equal("10004:G2:让我进", Next(requests));
            Assert.Equal("10004", a.ClientOutter.GetAddGroupPage(true).AddGroupRequestList.Single().RequesterID);
            a.ClientOutter.HandleAddGroupRequest("10004", "G2", true);
            Assert.Equal("G2:SomeoneJoin:10001:10004", Next(seenByB));
            Eventually(() => c.ClientGlobalCache.GetGroup("G2") != null);

            c.ClientOutter.QuitGroup("G2");
            Assert.Null(c.ClientGlobalCache.GetGroup("G2"));
            Assert.Equal("G2:SomeoneQuit:10004:10004", Next(seenByB));
            Assert.DoesNotContain("10004", b.ClientGlobalCache.GetGroup("G2").MemberList);

            a.ClientOutter.DeleteGroup("G2");
            Assert.Equal("G2:GroupDeleted:10001:", Next(seenByB));
            Assert.Null(b.ClientGlobalCache.GetGroup("G2"));
            Assert.Null(a.ClientOutter.SearchGroup("G2"));
        }

        [Fact]
        public void GroupChat_ReachesOnlineMembersAtOnce_AndAnOfflineMemberAtHisNextLogin_AndCardsAndForwardsAcrossFriendAndGroup()
        {
            Center a = this.Login("10001");
            Center b = this.Login("10002");
            BlockingCollection<ChatMessageRecord> atB = new BlockingCollection<ChatMessageRecord>();
            b.TalkBaseHandler.GroupChatMessageReceived += (speaker, groupID, record) => atB.Add(record);

            ChatMessageRecord text = a.ClientOutter.SendGroupChatMessage("G1001", new ChatBoxContent2("@李四 开会", null), "10002", null, false);
            ChatMessageRecord got = Next(atB);
            Assert.Equal("@李四 开会", got.ContentString);
            Assert.Equal("10002", got.AtMemberIDs);
            string image = Path.Combine(this.root, "pic.png");
            File.WriteAllBytes(image, new byte[] { 5, 6 });
            ChatMessageRecord picture = a.ClientOutter.SendGroupImageMessage("G1001", image);
            Assert.Equal(new byte[] { 5, 6 }, File.ReadAllBytes(Next(atB).SourceFileUrl));
            ChatMessageRecord friendMessage = a.ClientOutter.SendChatMessage("10002", new ChatBoxContent2("转给群", null), false, null, false);
            a.ClientOutter.TransferMultMessage(new List<string> { "G1001" }, friendMessage.GUID);
            Assert.Equal("转给群", Next(atB).ContentString);
            a.ClientOutter.SendPersonCardMessage("G1001", "10004");
            Assert.Equal("10004", Next(atB).ContentString);
            BlockingCollection<ChatMessageRecord> friendAtB = Messages(b);
            a.ClientOutter.TransferMultMessage(new List<string> { "10002" }, text.GUID);
            Assert.Equal("@李四 开会", Next(friendAtB).ContentString);

            BlockingCollection<ChatMessageRecord> atAdmin = null;
            Center admin = this.Login("admin", center =>
            {
                atAdmin = new BlockingCollection<ChatMessageRecord>();
                center.TalkBaseHandler.GroupChatMessageReceived += (speaker, groupID, record) => atAdmin.Add(record);
            });
            Assert.Equal(text.GUID, Next(atAdmin).GUID);
            Assert.Equal(new byte[] { 5, 6 }, File.ReadAllBytes(Next(atAdmin).SourceFileUrl));
            foreach (Center side in new[] { a, b, admin })
            {
                List<ChatMessageRecord> records = side.ChatRecordGetter.GetGroupChatRecordPage(ChatRecordTimeScope.All, "G1001", 10, 0).Content;
                Assert.Equal(4, records.Count);
                ChatMessageRecord storedPicture = records.Single(r => r.GUID == picture.GUID);
                Assert.Equal(storedPicture.SourceFileUrl, storedPicture.ThumbnailUrl);
            }
            foreach (Center side in new[] { a, b })
            {
                Assert.Contains(side.ChatRecordGetter.GetChatRecordPage(ChatRecordTimeScope.All, "10001", "10002", 10, 0).Content, r => r.ContentString == "@李四 开会");
            }

            // 上次未传完的文件，加载后可以重试
            ChatMessageRecord file = new ChatMessageRecord("10001", "G1001", true, (int)ChatMsgType.File, image) { FileTransState = Telrorix.ChatRendering.FileTransState.Trasnfering };
            a.ClientOutter.StoreChatMessageRecord("10001", file);
            a.ClientOutter.AllowRetryDownloads();
            Assert.Equal(Telrorix.ChatRendering.FileTransState.Disruptted, a.LocalChatRecordPersister.GetChatMessageRecord4GUID(file.GUID).FileTransState);
        }

        [Fact]
        public void AGroupRecall_RemovesTheOtherMembersRecord_AndIsRaisedForTheGroup()
        {
            Center a = this.Login("10001");
            Center b = this.Login("10002");
            BlockingCollection<string> atB = new BlockingCollection<string>();
            b.TalkBaseHandler.GroupChatMessageReceived += (speaker, groupID, record) => atB.Add(record.GUID);
            b.TalkBaseHandler.MessageRecalled += (unitID, guid) => atB.Add(unitID + ":" + guid);

            ChatMessageRecord text = a.ClientOutter.SendGroupChatMessage("G1001", new ChatBoxContent2("说错了", null), null, null, false);
            Assert.Equal(text.GUID, Next(atB));
            a.ClientOutter.RecallMessage("G1001", text.GUID);
            Assert.Equal("G1001:" + text.GUID, Next(atB));
            Assert.Null(b.LocalChatRecordPersister.GetChatMessageRecord4GUID(text.GUID));
        }

        [Fact]
        public void AGroupFile_TheOtherMembersAreTold()
        {
            Center a = this.Login("10001");
            Center b = this.Login("10002");
            BlockingCollection<string> atB = new BlockingCollection<string>();
            b.TalkBaseHandler.GroupFileUploaded += (uploader, groupID, fileName) => atB.Add(uploader + ":" + groupID + ":" + fileName);
            string path = Path.Combine(this.root, "plan.txt");
            File.WriteAllText(path, "计划");

            // GroupChatBox 的发送方式：备注为 "群ID,发送者ID,guid"
            string guid = Guid.NewGuid().ToString();
            a.RapidPassiveEngine.FileOutter.BeginSendFile(null, path, "G1001,10001," + guid, new SendingFileParas(20480, 0), guid);
            Assert.Equal("10001:G1001:plan.txt", Next(atB));
        }

        [Fact]
        public void GroupSettings_ReachTheMembers()
        {
            Center a = this.Login("10001");
            Center b = this.Login("10002");
            BlockingCollection<string> seenByB = Changes(b);

            a.ClientOutter.ChangeGroupInfo("G1001", "项目一组", "明天发版");
            a.ClientOutter.ChangeGroupLiveUrl("G1001", "rtsp://127.0.0.1/live");
            a.ClientOutter.NoticeGroupPrivateChat("G1001", true);
            a.ClientOutter.ChangeIsPrivate("G1001", true);
            a.ClientOutter.GetBitMap("G1001", new byte[] { 1 });
            for (int i = 0; i < 5; i++)
            {
                Assert.Equal("G1001:GroupInfoChanged:10001:", Next(seenByB));
            }
            OrayGroup group = b.ClientGlobalCache.GetGroup("G1001");
            Assert.Equal("明天发版", group.Announce);
            GroupBusinessInfo business = Newtonsoft.Json.JsonConvert.DeserializeObject<GroupBusinessInfo>(group.BusinessInfo);
            Assert.Equal("rtsp://127.0.0.1/live", business.StreamUrl);
            Assert.True(business.PersonalChatEnabled);
            Assert.True(group.IsPrivate2);
            Assert.Equal(new byte[] { 1 }, group.HeadImageData);
        }

        [Fact]
        public void AdminsMutingBlacklistAndNicknames_AreKept_AndOnlyManagersMayUseThem()
        {
            Center a = this.Login("10001");
            Center b = this.Login("10002");
            Center c = this.Login("10004");
            ClientOutter<ZaltaVex, OrayGroup, OrayOrganization> outter = a.ClientOutter;

            outter.SetGroupAdmin("G1001", "admin", true);
            Assert.Equal(new[] { "10002", "admin" }, a.ClientGlobalCache.GetGroup("G1001").GetAdministratorIDList());
            outter.ManegeGroupBanned("G1001", "10002", "", int.MaxValue);
            Assert.Equal("10002", b.ClientOutter.GetGroupBans4Group("G1001").Single().MemberID);
            outter.RemoveGroupBan4User("G1001", "10002");
            Assert.Empty(b.ClientOutter.GetGroupBans4Group("G1001"));
            outter.ContinueBanned("G1001");
            Assert.True(b.ClientOutter.ExistAllGroupBan("G1001"));
            outter.StopBanned("G1001");
            Assert.False(b.ClientOutter.ExistAllGroupBan("G1001"));

            OrayGroupBlacklist entry = new OrayGroupBlacklist { GroupID = "G1001", MemberID = "10002", Reason = "刷屏" };
            outter.AddGroupBlacklist(entry);
            outter.ChangeGroupMembers("G1001", new List<string> { "10001", "admin" });
            Eventually(() => b.ClientGlobalCache.GetGroup("G1001") == null);
            Assert.Equal(entry.AutoID, b.ClientOutter.GetAllGroupBlacklist().Single().AutoID);
            outter.RemoveBanSomebody(entry.AutoID);
            Assert.Empty(a.ClientOutter.GetAllGroupBlacklist());

            outter.UpdateMemberNickname("G1001", "admin", "老板");
            Assert.Equal("老板", a.ClientGlobalCache.GetGroup("G1001").NickNameDicationary["admin"]);

            Assert.Throws<Exception>(() => c.ClientOutter.SetGroupBan4User("G1001", "10001", "", 10));
            Assert.Throws<Exception>(() => c.ClientOutter.UpdateMemberNickname("G1001", "10001", "x"));
            Assert.Equal(JoinGroupResult.GroupNotExist, c.ClientOutter.RequestAddGroup("G404", ""));
            Assert.Null(c.ClientOutter.SearchGroup("G404"));
            Assert.Throws<Exception>(() => c.ClientOutter.QuitGroup("G1001"));
        }

        [Fact]
        public void OrgItems_AddedRenamedAndDeletedByTheAdmin_ReachOtherUsers_AndOrgUsersAreLoaded()
        {
            Center admin = this.Login("admin");
            Center a = this.Login("10001");
            BlockingCollection<string> events = new BlockingCollection<string>();
            a.ClientGlobalCache.OrganizationManager.OrgItemAdded += item => events.Add("added:" + item.Name);
            a.ClientGlobalCache.OrganizationManager.OrgItemChanged += item => events.Add("changed:" + item.Name);
            a.ClientGlobalCache.OrganizationManager.OrgItemDeleted += id => events.Add("deleted:" + id);

            Assert.Equal("赵六", a.ClientGlobalCache.GetUser("10004").Name);
            Assert.True(a.ClientGlobalCache.HasUserInOrg("总部/研发部"));
            string addedForAdmin = null;
            admin.ClientGlobalCache.OrganizationManager.OrgItemAdded += item => addedForAdmin = item.ID;
            admin.ClientOutter.AddOrgItem(new OrayOrganization("总部/市场部", "市场部"));
            Assert.Equal("总部/市场部", addedForAdmin);
            Assert.Equal("added:市场部", Next(events));
            Assert.Equal("总部/市场部", a.ClientGlobalCache.OrganizationManager.GetOrgFullName("总部/市场部"));
            Assert.False(a.ClientGlobalCache.HasUserInOrg("总部/市场部"));
            admin.ClientOutter.UpdateOrgItem(new OrayOrganization("总部/市场部", "销售部"));
            Assert.Equal("changed:销售部", Next(events));
            admin.ClientOutter.DeleteOrgItem("总部/市场部");
            Assert.Equal("deleted:总部/市场部", Next(events));
            Assert.Null(admin.ClientGlobalCache.OrganizationManager.Get("总部/市场部"));

            Assert.Throws<Exception>(() => a.ClientOutter.AddOrgItem(new OrayOrganization("总部/x", "x")));
        }

        [Fact]
        public void AReport_IsSeenByTheAdmin_WhoFreezesTheSuspect_AndOnlyAnAdminMay()
        {
            Center b = this.Login("10002");
            Center c = this.Login("10004");
            Center admin = this.Login("admin");
            Report report = new Report { SuspecterID = "10004", Comment2 = "骚扰" };
            b.ClientOutter.AddReport(report);

            Report seen = admin.ClientOutter.GetAllReports().Single();
            Assert.Equal(report.AutoID, seen.AutoID);
            Assert.Equal("10002", seen.OperatorID);
            Assert.Equal(0, seen.IsHandled);
            admin.ClientOutter.ChangeUserState4Admin("10004", UserState.Frozen);
            admin.ClientOutter.HandleReport(report.AutoID, "冻结");
            Assert.Equal("冻结", admin.ClientOutter.GetAllReports().Single(r => r.IsHandled == 1).HandleResult);
            Assert.Equal(UserState.Frozen, admin.ClientGlobalCache.GetUser("10004").UserState);
            Eventually(() => !this.server.IsOnline("10004"));
            IRapidPassiveEngine engine = RapidEngineFactory.CreatePassiveEngine();
            Assert.NotEqual(LogonResult.Succeed, engine.Initialize("10004", SecurityHelper.MD5String2("444444"), "127.0.0.1", this.server.Port, null).LogonResult);

            Assert.Throws<Exception>(() => b.ClientOutter.GetAllReports());
            Assert.Throws<Exception>(() => b.ClientOutter.ChangeUserState4Admin("10001", UserState.StopUsing));
        }

        [Fact]
        public void AdminPages_ListGroupsByPage_AndDeleteAGroup()
        {
            Center admin = this.Login("admin");
            Center a = this.Login("10001");
            admin.ClientOutter.CreateGroup("G2", "项目二组", "", new List<string>(), false);
            GroupPage<OrayGroup> page = admin.ClientOutter.SearchGroupPage("项目", 1, 1);
            Assert.Equal(2, page.TotalEntityCount);
            Assert.Equal("G2", page.GroupList.Single().GroupID);
            Assert.Equal(new[] { "G1001" }, a.ClientOutter.SearchGroupList("1001").Select(g => g.ID));

            admin.ClientOutter.DeleteGroup("G1001");
            Assert.Null(a.ClientOutter.SearchGroup("G1001"));
        }
    }
}
