// The stand-in IM server's answers about groups (TalkBase.Client.TalkBaseInfoTypes 1070-1076, 1079-1088, 1096-1101, 1105): membership, requests, settings, admins, bans, blacklist and group chat.
using System;
using System.Collections.Generic;
using System.Linq;
using ESFramework;
using EvteMex;
using Newtonsoft.Json;
using TalkBase;
using TalkBase.Client;
using T = TalkBase.Client.TalkBaseInfoTypes;

namespace TalkServer
{
    /// <summary>
    /// What the data file does not hold about a group (kept in memory only).
    /// </summary>
    public partial class GroupData
    {
        public DateTime CreateTime { get; set; } = DateTime.Now;

        public byte[] HeadImageData { get; set; }

        public int IsPrivate { get; set; }

        /// <summary>
        /// 1 when every member is muted.
        /// </summary>
        public int IsBanWords { get; set; }

        /// <summary>
        /// TalkBase.GroupBusinessInfo as JSON (live-stream URL, private chat between members).
        /// </summary>
        public string BusinessInfo { get; set; } = string.Empty;

        public Dictionary<string, string> NickNames { get; set; } = new Dictionary<string, string>();
    }

    public partial class Server
    {
        private readonly List<AddGroupRequest> groupRequests = new List<AddGroupRequest>();
        private readonly List<GroupBan> groupBans = new List<GroupBan>();
        private readonly List<OrayGroupBlacklist> groupBlacklist = new List<OrayGroupBlacklist>();
        private int lastAutoID;

        private void RegisterGroupHandlers()
        {
            this.RegisterQuery(T.CreateGroup, (src, type, info) => Serialize(this.CreateGroup(src, Deserialize<CreateGroupContract>(info))));
            this.RegisterQuery(T.SearchGroup, (src, type, info) => this.SearchGroup(Utf8(info)));
            this.RegisterQuery(T.SearchGroupList, (src, type, info) => Serialize(this.FindGroups(Utf8(info), false).Select(ToGroup).ToList()));
            this.RegisterQuery(T.SearchGroupPage, (src, type, info) => Serialize(this.SearchGroupPage(Deserialize<GetGroupPageContract>(info))));
            this.RegisterQuery(T.RequestAddGroup, (src, type, info) => BitConverter.GetBytes((int)this.RequestAddGroup(src, Deserialize<GroupRequestContract>(info))));
            this.RegisterQuery(T.HandleAddGroupRequest, (src, type, info) => this.HandleGroupRequest(src, Deserialize<GroupRequestContract>(info)));
            this.RegisterQuery(T.GetAddGroupPage, (src, type, info) => Serialize(this.GetAddGroupPage(src, Deserialize<bool>(info))));
            this.RegisterQuery(T.QuitGroup, (src, type, info) => this.QuitGroup(src, Utf8(info)));
            this.RegisterQuery(T.DeleteGroup, (src, type, info) => this.DeleteGroup(src, Utf8(info)));
            this.RegisterQuery(T.ChangeGroup, (src, type, info) => this.ChangeGroup(src, Deserialize<GroupContract>(info)));
            this.RegisterQuery(T.SetGroupAdmin, this.SetGroupAdmin);
            this.RegisterQuery(T.SetGroupIsPrivate, this.SetGroupIsPrivate);
            this.RegisterQuery(T.UpdateMemberNickname, this.UpdateMemberNickname);
            this.RegisterQuery(T.GetGroupBans4Group, (src, type, info) => Serialize(this.GetGroupBans(Utf8(info))));
            this.RegisterQuery(T.GetAllGroupBlacklist, (src, type, info) => Serialize(this.GetAllGroupBlacklist(src)));
            this.RegisterQuery(T.AddGroupBlacklist, this.AddGroupBlacklist);
            this.RegisterQuery(T.DeleteGroupBlacklist, this.DeleteGroupBlacklist);
            this.RegisterInformation(T.GroupChatMessage, (src, type, info) => this.RelayToGroup(src, type, Deserialize<ChatMessageRecord>(info).AudienceID, T.GroupChatMessage, info));
            this.RegisterInformation(T.GroupImageMessage, (src, type, info) => this.RelayToGroup(src, type, Deserialize<MultiMediaChatMessageContract>(info).Accepter, T.ImageMessage, info));
            this.RegisterInformation(T.GroupAudioMessage, (src, type, info) => this.RelayToGroup(src, type, Deserialize<MultiMediaChatMessageContract>(info).Accepter, T.AudioMessage, info));
            this.RegisterInformation(T.GroupRecall, (src, type, info) => this.RelayToGroup(src, type, Deserialize<ChatMessageRecord>(info).AudienceID, T.GroupRecall, info));
            this.RegisterAdminHandlers();
        }

        #region Model
        private static OrayGroup ToGroup(GroupData g)
        {
            OrayGroup group = new OrayGroup
            {
                GroupID = g.GroupID, Name = g.Name, CreatorID = g.CreatorID, Announce = g.Announce, CreateTime = g.CreateTime, HeadImageData = g.HeadImageData,
                IsPrivate = g.IsPrivate, IsBanWords = g.IsBanWords, BusinessInfo = g.BusinessInfo, NickNames = new Dictionary<string, string>(g.NickNames)
            };
            g.Members.ForEach(group.AddMember);
            g.Admins.ForEach(id => group.SetAdmin(id, true));
            return group;
        }

        /// <summary>
        /// The group; an unknown group is an error.
        /// </summary>
        private GroupData GetGroup(string groupID)
        {
            GroupData g = this.Data.Groups.Find(x => x.GroupID == groupID);
            if (g == null)
            {
                throw new InvalidOperationException("The group " + groupID + " does not exist.");
            }
            return g;
        }

        /// <summary>
        /// The creator, the group's admins and the system's administrators manage a group.
        /// </summary>
        private bool IsManager(GroupData g, string userID)
        {
            return g.CreatorID == userID || g.Admins.Contains(userID) || this.Users[userID].IsAdmin;
        }

        private static void Demand(bool allowed, string what)
        {
            if (!allowed)
            {
                throw new UnauthorizedAccessException("Not allowed: " + what + ".");
            }
        }

        /// <summary>
        /// Groups whose ID or name contains the text (all for an empty text), by ID.
        /// </summary>
        private List<GroupData> FindGroups(string text, bool byNameOnly)
        {
            text = text ?? string.Empty;
            lock (this.storeLocker)
            {
                return this.Data.Groups.Where(g => (!byNameOnly && g.GroupID.Contains(text)) || (g.Name ?? string.Empty).Contains(text)).OrderBy(g => g.GroupID, StringComparer.Ordinal).ToList();
            }
        }

        /// <summary>
        /// Changes a group under the store's lock, then tells the online members (and the users in also, such as removed members)
        /// other than the operator; returns the group as it now is, or null when it is gone.
        /// </summary>
        private byte[] ChangeGroup(string src, string groupID, GroupChangedType type, string targetID, Func<GroupData, IEnumerable<string>> change)
        {
            GroupData g;
            List<string> recipients;
            lock (this.storeLocker)
            {
                g = this.GetGroup(groupID);
                List<string> also = change(g).ToList();
                recipients = g.Members.Union(also).Where(id => id != src).ToList();
                g = this.Data.Groups.Contains(g) ? g : null;
            }
            foreach (string id in recipients.Where(this.IsOnline))
            {
                GroupChangedType seen = type == GroupChangedType.SomeoneBeRemoved && id == targetID ? GroupChangedType.MyselfBeRemoved : type;
                this.Send(id, T.GroupChanged, Serialize(new GroupChangedContract { GroupID = groupID, Type = seen, OperatorID = src, TargetUserID = targetID }));
            }
            return g == null ? null : Serialize(ToGroup(g));
        }
        #endregion

        #region Create, search, join, quit, delete
        private OrayGroup CreateGroup(string src, CreateGroupContract c)
        {
            GroupData g = new GroupData { GroupID = c.GroupID, Name = c.Name, CreatorID = src, Announce = c.Announce ?? string.Empty, IsPrivate = c.IsPrivate ? 1 : 0 };
            g.Members.Add(src);
            g.Members.AddRange((c.Members ?? new List<string>()).Where(id => id != src && this.Users.ContainsKey(id)).Distinct());
            lock (this.storeLocker)
            {
                if (string.IsNullOrEmpty(c.GroupID) || this.Data.Groups.Exists(x => x.GroupID == c.GroupID))
                {
                    throw new InvalidOperationException("The group ID " + c.GroupID + " is empty or taken.");
                }
                this.Data.Groups.Add(g);
            }
            this.ChangeGroup(src, g.GroupID, GroupChangedType.SomeoneBePulledIn, null, x => new string[0]);
            return ToGroup(g);
        }

        private byte[] SearchGroup(string groupID)
        {
            lock (this.storeLocker)
            {
                GroupData g = this.Data.Groups.Find(x => x.GroupID == groupID);
                return g == null ? null : Serialize(ToGroup(g));
            }
        }

        private GroupPage<OrayGroup> SearchGroupPage(GetGroupPageContract c)
        {
            List<GroupData> found = this.FindGroups(c.GroupName, true);
            long skip = (long)c.PageIndex * c.PageSize;
            List<OrayGroup> page = found.Skip((int)Math.Min(skip, found.Count)).Take(c.PageSize).Select(ToGroup).ToList();
            return new GroupPage<OrayGroup> { GroupList = page, TotalEntityCount = found.Count };
        }

        /// <summary>
        /// A request to join, told to the group's managers; a new one replaces the waiting one of the same people.
        /// </summary>
        private JoinGroupResult RequestAddGroup(string src, GroupRequestContract c)
        {
            List<string> to;
            lock (this.storeLocker)
            {
                GroupData g = this.Data.Groups.Find(x => x.GroupID == c.GroupID);
                if (g == null)
                {
                    return JoinGroupResult.GroupNotExist;
                }
                c.RequesterID = src;
                this.groupRequests.RemoveAll(r => r.RequesterID == src && r.GroupID == c.GroupID && r.AccepterID == g.CreatorID && r.State == (int)RequsetType.Request);
                this.groupRequests.Add(new AddGroupRequest { RequesterID = src, GroupID = c.GroupID, AccepterID = g.CreatorID, Comment2 = c.Comment ?? string.Empty, CreateTime = DateTime.Now });
                to = g.Admins.Concat(new[] { g.CreatorID }).Distinct().ToList();
            }
            to.ForEach(id => this.Send(id, T.AddGroupRequestReceived, Serialize(c)));
            return JoinGroupResult.Succeed;
        }

        /// <summary>
        /// A manager's answer to a waiting request: on agreement the requester becomes a member; the requester is told either way.
        /// </summary>
        private byte[] HandleGroupRequest(string src, GroupRequestContract c)
        {
            string joiner = c.RequesterID;
            AddGroupRequest request;
            lock (this.storeLocker)
            {
                GroupData g = this.GetGroup(c.GroupID);
                Demand(this.IsManager(g, src), "handling requests of " + c.GroupID);
                request = this.groupRequests.Find(r => r.RequesterID == c.RequesterID && r.GroupID == c.GroupID && r.State == (int)RequsetType.Request);
                if (request == null)
                {
                    throw new InvalidOperationException("No request of " + c.RequesterID + " to " + c.GroupID + " is waiting.");
                }
                request.State = (int)(c.Agree ? RequsetType.Agree : RequsetType.Reject);
            }
            c.AccepterID = src;
            this.Send(c.RequesterID, T.AddGroupRequestHandled, Serialize(c));
            if (!c.Agree)
            {
                return null;
            }
            return this.ChangeGroup(src, c.GroupID, GroupChangedType.SomeoneJoin, joiner, g =>
            {
                if (!g.Members.Contains(joiner))
                {
                    g.Members.Add(joiner);
                }
                return new[] { joiner };
            });
        }

        /// <summary>
        /// The requests to the groups the user manages (received) or the user's own requests, oldest first.
        /// </summary>
        private AddGroupRequestPage GetAddGroupPage(string src, bool received)
        {
            lock (this.storeLocker)
            {
                return new AddGroupRequestPage(this.groupRequests.Where(r => received ? this.Data.Groups.Exists(g => g.GroupID == r.GroupID && this.IsManager(g, src)) : r.RequesterID == src).ToList());
            }
        }

        private byte[] QuitGroup(string src, string groupID)
        {
            return this.ChangeGroup(src, groupID, GroupChangedType.SomeoneQuit, src, g =>
            {
                Demand(g.Members.Remove(src), src + " quitting " + groupID + ", which he is not in");
                g.Admins.Remove(src);
                g.NickNames.Remove(src);
                return new string[0];
            });
        }

        private byte[] DeleteGroup(string src, string groupID)
        {
            return this.ChangeGroup(src, groupID, GroupChangedType.GroupDeleted, null, g =>
            {
                Demand(g.CreatorID == src || this.Users[src].IsAdmin, "deleting " + groupID);
                this.Data.Groups.Remove(g);
                this.groupBans.RemoveAll(b => b.GroupID == groupID);
                return new string[0];
            });
        }
        #endregion

        #region Settings, admins, bans, nicknames
        private byte[] ChangeGroup(string src, GroupContract c)
        {
            if (c.Action == GroupAction.Members)
            {
                return this.ChangeMembers(src, c.GroupID, c.Members ?? new List<string>());
            }
            bool isBan = c.Action == GroupAction.Ban;
            return this.ChangeGroup(src, c.GroupID, isBan ? GroupChangedType.MemberInfoChanged : GroupChangedType.GroupInfoChanged, c.TargetID, g =>
            {
                Demand(this.IsManager(g, src), "changing " + c.GroupID);
                GroupBusinessInfo business = JsonConvert.DeserializeObject<GroupBusinessInfo>(g.BusinessInfo ?? string.Empty) ?? new GroupBusinessInfo();
                switch (c.Action)
                {
                    case GroupAction.Info:
                        g.Name = c.Name;
                        g.Announce = c.Text ?? string.Empty;
                        break;
                    case GroupAction.HeadImage:
                        g.HeadImageData = c.Data;
                        break;
                    case GroupAction.LiveUrl:
                        business.StreamUrl = c.Text ?? string.Empty;
                        break;
                    case GroupAction.PrivateChat:
                        business.PersonalChatEnabled = c.Flag;
                        break;
                    case GroupAction.AllBan:
                        g.IsBanWords = c.Flag ? 1 : 0;
                        break;
                    case GroupAction.Ban:
                        Demand(g.Members.Contains(c.TargetID ?? string.Empty), "muting " + c.TargetID + ", who is not in " + c.GroupID);
                        this.groupBans.RemoveAll(b => b.GroupID == c.GroupID && b.MemberID == c.TargetID);
                        if (c.Minutes > 0)
                        {
                            DateTime now = DateTime.Now;
                            DateTime end = c.Minutes >= (DateTime.MaxValue - now).TotalMinutes ? DateTime.MaxValue : now.AddMinutes(c.Minutes);
                            this.groupBans.Add(new GroupBan { GroupID = c.GroupID, MemberID = c.TargetID, OperatorID = src, Comment2 = c.Text ?? string.Empty, CreateTime = now, EnableTime = end });
                        }
                        break;
                }
                g.BusinessInfo = JsonConvert.SerializeObject(business);
                return new string[0];
            });
        }

        /// <summary>
        /// The whole new member list (the creator stays); each one added or removed is told to the members old and new.
        /// </summary>
        private byte[] ChangeMembers(string src, string groupID, List<string> members)
        {
            List<string> added = null, removed = null;
            byte[] result = this.ChangeGroup(src, groupID, GroupChangedType.GroupInfoChanged, null, g =>
            {
                Demand(this.IsManager(g, src), "changing the members of " + groupID);
                List<string> now = members.Where(this.Users.ContainsKey).Union(new[] { g.CreatorID }).ToList();
                added = now.Except(g.Members).ToList();
                removed = g.Members.Except(now).ToList();
                g.Members.Clear();
                g.Members.AddRange(now);
                g.Admins.RemoveAll(removed.Contains);
                return removed;
            });
            added.ForEach(id => this.ChangeGroup(src, groupID, GroupChangedType.SomeoneBePulledIn, id, g => removed));
            removed.ForEach(id => this.ChangeGroup(src, groupID, GroupChangedType.SomeoneBeRemoved, id, g => removed));
            return result;
        }

        private byte[] SetGroupAdmin(string src, ClientType clientType, byte[] info)
        {
            SetGroupAdminContract c = Deserialize<SetGroupAdminContract>(info);
            return this.ChangeGroup(src, c.GroupID, GroupChangedType.MemberInfoChanged, c.TargetID, g =>
            {
                Demand(g.CreatorID == src || this.Users[src].IsAdmin, "setting admins of " + c.GroupID);
                Demand(g.Members.Contains(c.TargetID ?? string.Empty), "making " + c.TargetID + ", who is not in " + c.GroupID + ", an admin");
                g.Admins.Remove(c.TargetID);
                if (c.IsAddOperation)
                {
                    g.Admins.Add(c.TargetID);
                }
                return new string[0];
            });
        }

        private byte[] SetGroupIsPrivate(string src, ClientType clientType, byte[] info)
        {
            SetGroupIsPrivateContract c = Deserialize<SetGroupIsPrivateContract>(info);
            return this.ChangeGroup(src, c.GroupID, GroupChangedType.GroupInfoChanged, null, g =>
            {
                Demand(this.IsManager(g, src), "changing " + c.GroupID);
                g.IsPrivate = c.IsPrivate ? 1 : 0;
                return new string[0];
            });
        }

        /// <summary>
        /// A member sets his own nickname; the managers set anyone's.
        /// </summary>
        private byte[] UpdateMemberNickname(string src, ClientType clientType, byte[] info)
        {
            UpdateMemberNicknameContract c = Deserialize<UpdateMemberNicknameContract>(info);
            return this.ChangeGroup(src, c.GroupID, GroupChangedType.MemberInfoChanged, c.MemberID, g =>
            {
                Demand(g.Members.Contains(c.MemberID ?? string.Empty) && (c.MemberID == src || this.IsManager(g, src)), "naming " + c.MemberID + " in " + c.GroupID);
                g.NickNames[c.MemberID] = c.Nickname ?? string.Empty;
                return new string[0];
            });
        }

        /// <summary>
        /// The bans of the group that have not ended.
        /// </summary>
        private List<GroupBan> GetGroupBans(string groupID)
        {
            lock (this.storeLocker)
            {
                return this.groupBans.Where(b => b.GroupID == groupID && b.EnableTime > DateTime.Now).ToList();
            }
        }
        #endregion

        #region Blacklist
        /// <summary>
        /// The blacklists of the user's groups and the entries naming the user.
        /// </summary>
        private List<OrayGroupBlacklist> GetAllGroupBlacklist(string src)
        {
            lock (this.storeLocker)
            {
                return this.groupBlacklist.Where(b => b.MemberID == src || this.Data.Groups.Exists(g => g.GroupID == b.GroupID && g.Members.Contains(src))).ToList();
            }
        }

        /// <summary>
        /// Int32: the AutoID given to the new entry.
        /// </summary>
        private byte[] AddGroupBlacklist(string src, ClientType clientType, byte[] info)
        {
            OrayGroupBlacklist entry = Deserialize<OrayGroupBlacklist>(info);
            lock (this.storeLocker)
            {
                Demand(this.IsManager(this.GetGroup(entry.GroupID), src), "blacklisting in " + entry.GroupID);
                entry.AutoID = ++this.lastAutoID;
                entry.OperatorID = src;
                entry.CreateTime = DateTime.Now;
                this.groupBlacklist.Add(entry);
            }
            return BitConverter.GetBytes(entry.AutoID);
        }

        private byte[] DeleteGroupBlacklist(string src, ClientType clientType, byte[] info)
        {
            int autoID = BitConverter.ToInt32(info, 0);
            lock (this.storeLocker)
            {
                OrayGroupBlacklist entry = this.groupBlacklist.Find(b => b.AutoID == autoID);
                if (entry == null)
                {
                    throw new InvalidOperationException("No blacklist entry " + autoID + ".");
                }
                Demand(this.IsManager(this.GetGroup(entry.GroupID), src), "removing from the blacklist of " + entry.GroupID);
                this.groupBlacklist.Remove(entry);
            }
            return null;
        }
        #endregion

        #region Group chat
        /// <summary>
        /// A member's message goes to every other member, kept for those off line until their next logon.
        /// </summary>
        internal void RelayToGroup(string src, ClientType clientType, string groupID, int informationType, byte[] info)
        {
            List<string> members;
            lock (this.storeLocker)
            {
                GroupData g = this.Data.Groups.Find(x => x.GroupID == groupID);
                if (g == null || !g.Members.Contains(src))
                {
                    return;
                }
                members = g.Members.Where(id => id != src).ToList();
            }
            this.KeepChatRecord(informationType, info);
            members.ForEach(id => this.Send(id, informationType, info, src, clientType));
        }
        #endregion
    }
}
