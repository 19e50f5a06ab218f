using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using DataRabbit;
using DataRabbit.DBAccessing;
using DataRabbit.DBAccessing.Application;
using DataRabbit.DBAccessing.ORM;
using EvteMex;
using Telrorix.ChatRendering;

namespace TalkBase.Client
{
    /// <summary>
    /// 群组、组织架构、举报与管理员的操作。改变群的请求，服务器回复该群的现状，据此更新缓存并触发 GroupChanged。
    /// </summary>
    public partial class ClientOutter<TUser, TGroup, TOrg>
    {
        #region 群组
        public void CreateGroup(string groupID, string name, string announce, List<string> members, bool isPrivate)
        {
            CreateGroupContract contract = new CreateGroupContract { GroupID = groupID, Name = name, Announce = announce, Members = members, IsPrivate = isPrivate };
            this.Cache.OnCreateGroup(this.link.Query<CreateGroupContract, TGroup>(TalkBaseInfoTypes.CreateGroup, contract));
        }

        public IGroup SearchGroup(string groupID)
        {
            return ServerLink.Deserialize<TGroup>(this.link.Query(TalkBaseInfoTypes.SearchGroup, ServerLink.Utf8(groupID)));
        }

        public List<IGroup> SearchGroupList(string text)
        {
            List<TGroup> found = ServerLink.Deserialize<List<TGroup>>(this.link.Query(TalkBaseInfoTypes.SearchGroupList, ServerLink.Utf8(text)));
            return found == null ? new List<IGroup>() : found.ConvertAll(g => (IGroup)g);
        }

        /// <summary>
        /// 按名称查找群；("", 0, int.MaxValue) 为全部。
        /// </summary>
        public GroupPage<TGroup> SearchGroupPage(string groupName, int pageIndex, int pageSize)
        {
            return this.link.Query<GetGroupPageContract, GroupPage<TGroup>>(TalkBaseInfoTypes.SearchGroupPage, new GetGroupPageContract(groupName, pageIndex, pageSize));
        }

        public JoinGroupResult RequestAddGroup(string groupID, string comment)
        {
            GroupRequestContract contract = new GroupRequestContract { GroupID = groupID, RequesterID = this.resourceCenter.CurrentUserID, Comment = comment };
            return (JoinGroupResult)BitConverter.ToInt32(this.link.Query(TalkBaseInfoTypes.RequestAddGroup, ServerLink.Serialize(contract)), 0);
        }

        public void HandleAddGroupRequest(string requesterID, string groupID, bool agree)
        {
            GroupRequestContract contract = new GroupRequestContract { GroupID = groupID, RequesterID = requesterID, AccepterID = this.resourceCenter.CurrentUserID, Agree = agree };
            this.ChangeGroup(TalkBaseInfoTypes.HandleAddGroupRequest, ServerLink.Serialize(contract), groupID, GroupChangedType.SomeoneJoin, requesterID, agree);
        }

        public AddGroupRequestPage GetAddGroupPage(bool received)
        {
            return ServerLink.Deserialize<AddGroupRequestPage>(this.link.Query(TalkBaseInfoTypes.GetAddGroupPage, ServerLink.Serialize(received)));
        }

        public void QuitGroup(string groupID)
        {
            this.ChangeGroup(TalkBaseInfoTypes.QuitGroup, ServerLink.Utf8(groupID), groupID, GroupChangedType.SomeoneQuit, this.resourceCenter.CurrentUserID, true);
        }

        public void DeleteGroup(string groupID)
        {
            this.ChangeGroup(TalkBaseInfoTypes.DeleteGroup, ServerLink.Utf8(groupID), groupID, GroupChangedType.GroupDeleted, null, true);
        }

        public void ChangeGroupMembers(string groupID, List<string> newMemberList)
        {
            this.ChangeGroup(new GroupContract { Action = GroupAction.Members, GroupID = groupID, Members = newMemberList }, GroupChangedType.GroupInfoChanged);
        }

        public void ChangeGroupInfo(string groupID, string name, string announce)
        {
            this.ChangeGroup(new GroupContract { Action = GroupAction.Info, GroupID = groupID, Name = name, Text = announce }, GroupChangedType.GroupInfoChanged);
        }

        public void ChangeGroupHeadImage(string groupID, byte[] image)
        {
            this.ChangeGroup(new GroupContract { Action = GroupAction.HeadImage, GroupID = groupID, Data = image }, GroupChangedType.GroupInfoChanged);
        }

        public void GetBitMap(string groupID, byte[] image)
        {
            this.ChangeGroupHeadImage(groupID, image);
        }

        public void ChangeGroupLiveUrl(string groupID, string url)
        {
            this.ChangeGroup(new GroupContract { Action = GroupAction.LiveUrl, GroupID = groupID, Text = url }, GroupChangedType.GroupInfoChanged);
        }

        public void ChangeIsPrivate(string groupID, bool isPrivate)
        {
            this.ChangeGroup(TalkBaseInfoTypes.SetGroupIsPrivate, ServerLink.Serialize(new SetGroupIsPrivateContract(groupID, isPrivate)), groupID, GroupChangedType.GroupInfoChanged, null, true);
        }

        public void NoticeGroupPrivateChat(string groupID, bool enabled)
        {
            this.ChangeGroup(new GroupContract { Action = GroupAction.PrivateChat, GroupID = groupID, Flag = enabled }, GroupChangedType.GroupInfoChanged);
        }

        public void SetGroupAdmin(string groupID, string targetID, bool isAdd)
        {
            this.ChangeGroup(TalkBaseInfoTypes.SetGroupAdmin, ServerLink.Serialize(new SetGroupAdminContract(groupID, isAdd, targetID)), groupID, GroupChangedType.MemberInfoChanged, targetID, true);
        }

        public void ManegeGroupAdmin(string groupID, string targetID, bool isAdd)
        {
            this.SetGroupAdmin(groupID, targetID, isAdd);
        }

        public void SetGroupBan4User(string groupID, string userID, string comment, double minutes)
        {
            this.ChangeGroup(new GroupContract { Action = GroupAction.Ban, GroupID = groupID, TargetID = userID, Text = comment, Minutes = minutes }, GroupChangedType.MemberInfoChanged);
        }

        public void ManegeGroupBanned(string groupID, string userID, string comment = "", double minutes = 0)
        {
            this.SetGroupBan4User(groupID, userID, comment, minutes);
        }

        public void RemoveGroupBan4User(string groupID, string userID)
        {
            this.SetGroupBan4User(groupID, userID, string.Empty, 0);
        }

        public void SetAllGroupBan(string groupID)
        {
            this.ChangeGroup(new GroupContract { Action = GroupAction.AllBan, GroupID = groupID, Flag = true }, GroupChangedType.GroupInfoChanged);
        }

        public void RemoveAllGroupBan(string groupID)
        {
            this.ChangeGroup(new GroupContract { Action = GroupAction.AllBan, GroupID = groupID, Flag = false }, GroupChangedType.GroupInfoChanged);
        }

        public void ContinueBanned(string groupID)
        {
            this.SetAllGroupBan(groupID);
        }

        public void StopBanned(string groupID)
        {
            this.RemoveAllGroupBan(groupID);
        }

        public bool ExistAllGroupBan(string groupID)
        {
            TGroup group = this.Cache.GetGroup(groupID, true);
            return group != null && group.IsBanWords2;
        }

        public List<GroupBan> GetGroupBans4Group(string groupID)
        {
            return ServerLink.Deserialize<List<GroupBan>>(this.link.Query(TalkBaseInfoTypes.GetGroupBans4Group, ServerLink.Utf8(groupID))) ?? new List<GroupBan>();
        }

        public List<OrayGroupBlacklist> GetAllGroupBlacklist()
        {
            return ServerLink.Deserialize<List<OrayGroupBlacklist>>(this.link.Query(TalkBaseInfoTypes.GetAllGroupBlacklist, null)) ?? new List<OrayGroupBlacklist>();
        }

        public void AddGroupBlacklist(OrayGroupBlacklist blacklist)
        {
            blacklist.AutoID = BitConverter.ToInt32(this.link.Query(TalkBaseInfoTypes.AddGroupBlacklist, ServerLink.Serialize(blacklist)), 0);
        }

        public void DeleteGroupBlacklist(int autoID)
        {
            this.link.Query(TalkBaseInfoTypes.DeleteGroupBlacklist, BitConverter.GetBytes(autoID));
        }

        public void RemoveBanSomebody(int autoID)
        {
            this.DeleteGroupBlacklist(autoID);
        }

        public void UpdateMemberNickname(string groupID, string memberID, string nickname)
        {
            this.ChangeGroup(TalkBaseInfoTypes.UpdateMemberNickname, ServerLink.Serialize(new UpdateMemberNicknameContract(groupID, memberID, nickname)), groupID, GroupChangedType.MemberInfoChanged, memberID, true);
        }

        private void ChangeGroup(GroupContract contract, GroupChangedType type)
        {
            this.ChangeGroup(TalkBaseInfoTypes.ChangeGroup, ServerLink.Serialize(contract), contract.GroupID, type, contract.TargetID, true);
        }

        /// <summary>
        /// 发出改变群的请求；changed 为 true 时按服务器回复的该群现状更新缓存，并触发 GroupChanged。
        /// </summary>
        private void ChangeGroup(int informationType, byte[] info, string groupID, GroupChangedType type, string targetUserID, bool changed)
        {
            TGroup fresh = ServerLink.Deserialize<TGroup>(this.link.Query(informationType, info));
            if (changed)
            {
                this.Cache.OnGroupChanged(groupID, fresh, type, this.resourceCenter.CurrentUserID, targetUserID);
            }
        }
        #endregion

        #region 群聊
        public ChatMessageRecord SendGroupChatMessage(string groupID, ChatBoxContent2 content, string atMemberIDs, IQuoteMessage quote, bool isTransfered)
        {
            ChatMessageRecord record = new ChatMessageRecord(this.resourceCenter.CurrentUserID, groupID, content, true);
            record.AtMemberIDs = atMemberIDs ?? string.Empty;
            return this.SendGroup(record, quote, null);
        }

        public ChatMessageRecord SendGroupImageMessage(string groupID, string imagePath)
        {
            ChatMessageRecord record = new ChatMessageRecord(this.resourceCenter.CurrentUserID, groupID, true, 1, imagePath, imagePath);
            return this.SendGroup(record, null, File.ReadAllBytes(imagePath));
        }

        /// <summary>
        /// 图片先存为用户目录下 Image 中的 png 文件。
        /// </summary>
        public ChatMessageRecord SendGroupImageMessage(string groupID, Bitmap image)
        {
            string folder = Path.Combine(this.resourceCenter.UserFolder, "Image");
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, Guid.NewGuid().ToString() + ".png");
            image.Save(path, ImageFormat.Png);
            return this.SendGroupImageMessage(groupID, path);
        }

        public ChatMessageRecord SendGroupAudioMessage<TAudio>(string groupID, TAudio audioMessage, string guid)
        {
            byte[] data;
            ChatMessageRecord record = this.NewAudioRecord(groupID, true, audioMessage, guid, out data);
            return this.SendGroup(record, null, data);
        }

        /// <summary>
        /// 记录（文字、图片、语音、文件链接）存入本地并经服务器发给群的每个成员；media 不为空时先把它发出。
        /// </summary>
        private ChatMessageRecord SendGroup(ChatMessageRecord record, IQuoteMessage quote, byte[] media)
        {
            record.QuoteMessage = quote == null || string.IsNullOrEmpty(quote.GUID) ? string.Empty : quote.ToString();
            if (media != null)
            {
                MultiMediaChatMessageContract contract = new MultiMediaChatMessageContract(record.AudienceID, media);
                contract.GUID = record.GUID;
                this.link.Send(record.ChatMessageType == 3 ? TalkBaseInfoTypes.GroupAudioMessage : TalkBaseInfoTypes.GroupImageMessage, contract);
            }
            this.link.Send(TalkBaseInfoTypes.GroupChatMessage, record);
            this.resourceCenter.LocalChatRecordPersister.InsertChatMessageRecord(record);
            return record;
        }

        public void AllowRetryDownloads()
        {
            TransactionScopeFactory factory = new TransactionScopeFactory(new SqliteDataConfiguration(this.resourceCenter.ChatRecordFile));
            factory.Initialize();
            using (TransactionScope ts = factory.NewTransactionScope())
            {
                IOrmAccesser<ChatMessageRecord> accesser = ts.NewOrmAccesser<ChatMessageRecord>();
                accesser.Update(new ColumnUpdating("FileTransState", (int)FileTransState.Disruptted), new Filter("FileTransState", new int[] { (int)FileTransState.Trasnfering, (int)FileTransState.Waiting }, ComparisonOperators.In));
                ts.Commit();
            }
        }
        #endregion

        #region 组织架构、举报与管理
        public void AddOrgItem(TOrg item)
        {
            this.link.Query(TalkBaseInfoTypes.AddOrgItem, ServerLink.Serialize(item));
            this.Cache.OnOrgItemChanged(item.ID);
        }

        public void UpdateOrgItem(TOrg item)
        {
            this.link.Query(TalkBaseInfoTypes.UpdateOrgItem, ServerLink.Serialize(item));
            this.Cache.OnOrgItemChanged(item.ID);
        }

        public void DeleteOrgItem(string orgID)
        {
            this.link.Query(TalkBaseInfoTypes.DeleteOrgItem, ServerLink.Utf8(orgID));
            this.Cache.OnOrgItemChanged(orgID);
        }

        public void ChangeUserState4Admin(string userID, UserState state)
        {
            this.link.Query(TalkBaseInfoTypes.ChangeUserState4Admin, ServerLink.Serialize(new UserStateContract { UserID = userID, UserState = state }));
            this.Cache.LoadUser(userID);
        }

        public void AddReport(Report report)
        {
            report.AutoID = BitConverter.ToInt32(this.link.Query(TalkBaseInfoTypes.AddReport, ServerLink.Serialize(report)), 0);
        }

        public List<Report> GetAllReports()
        {
            List<Report> all = new List<Report>();
            foreach (bool handled in new[] { false, true })
            {
                GetReportPageContract contract = new GetReportPageContract(null, null, null, handled, 0, int.MaxValue);
                all.AddRange(this.link.Query<GetReportPageContract, List<Report>>(TalkBaseInfoTypes.GetReportPage, contract) ?? new List<Report>());
            }
            return all;
        }

        public void HandleReport(int autoID, string handleResult)
        {
            this.link.Query(TalkBaseInfoTypes.HandleReport, ServerLink.Serialize(new HandleReportContract(autoID, this.resourceCenter.CurrentUserID, handleResult)));
        }
        #endregion
    }
}
