using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using ESBasic;
using ESBasic.ObjectManagement.Managers;
using Newtonsoft.Json;

namespace TalkBase.Client
{
    /// <summary>
    /// 客户端的全局缓存：登录时从服务器加载我自己、好友、群组与组织架构，此后按服务器的通知更新。
    /// GetUser/GetGroup 在缓存中没有时返回 null，返回的是缓存中的实例本身。
    /// </summary>
    public class BaseGlobalCache<TUser, TGroup, TOrg>
        where TUser : class, IUser, new()
        where TGroup : IGroup, new()
        where TOrg : IOrgItem, new()
    {
        private readonly object locker = new object();
        private readonly ServerLink link;
        private readonly Dictionary<string, TUser> users = new Dictionary<string, TUser>();
        private readonly Dictionary<string, TGroup> groups = new Dictionary<string, TGroup>();
        private readonly HashSet<string> prepaired = new HashSet<string>();
        private List<string> friendIDs = new List<string>();
        private readonly OrganizationManager<TOrg> organizationManager = new OrganizationManager<TOrg>();
        private TUser currentUser;
        private string userFolder;

        #region 事件
        /// <summary>
        /// 登录后第一次加载完成。
        /// </summary>
        public event CbSimple BatchLoadCompleted;

        /// <summary>
        /// 登录前收到的离线消息都已交给 TalkBaseHandler 的事件。
        /// </summary>
        public event CbSimple OfflineChatMessageSendCompleted;

        /// <summary>
        /// 某个用户（好友或其他人）的资料变了，或服务器告知了一个新用户。
        /// </summary>
        public event CbGeneric<TUser> UserInfoChanged;

        /// <summary>
        /// 我自己的资料（含好友分组、置顶、免打扰）变了。
        /// </summary>
        public event CbGeneric<TUser> MyInfoChanged;

        /// <summary>
        /// 好友的在线状态变了（用户ID，新状态）。
        /// </summary>
        public event CbGeneric<string, UserStatus> UserStatusChanged;

        public event CbGeneric<TUser> FriendAdded;

        /// <summary>
        /// 好友被删除（我删了他，或他删了我）。
        /// </summary>
        public event CbGeneric<string> FriendRemoved;

        public event CbGeneric<IUnit> UnitCommentNameChanged;

        /// <summary>
        /// 我所在（或刚离开）的群变了：群、变化、操作者、被操作的成员（可为空）。群已解散或我已不在群中时，群已移出缓存。
        /// </summary>
        public event CbGeneric<TGroup, GroupChangedType, string, string> GroupChanged;
        #endregion

        internal BaseGlobalCache(ServerLink link)
        {
            this.link = link;
        }

        public TUser CurrentUser
        {
            get { return this.currentUser; }
        }

        public OrganizationManager<TOrg> OrganizationManager
        {
            get { return this.organizationManager; }
        }

        #region 加载
        internal void Initialize(string folder)
        {
            this.userFolder = folder;
            this.Load();
            CbSimple handler = this.BatchLoadCompleted;
            if (handler != null)
            {
                handler();
            }
        }

        /// <summary>
        /// 断线重连后重新加载全部单元（缓存中的实例保持不变，只更新其属性）。
        /// </summary>
        public void ReloadAllUnits()
        {
            this.Load();
        }

        private void Load()
        {
            TUser me = ServerLink.Deserialize<TUser>(this.link.Query(TalkBaseInfoTypes.GetMyself, null));
            ContactsContract contacts = ServerLink.Deserialize<ContactsContract>(this.link.Query(TalkBaseInfoTypes.GetContacts, null));
            List<TGroup> groupList = this.link.Query<List<string>, List<TGroup>>(TalkBaseInfoTypes.GetGroups, contacts.GroupIDs) ?? new List<TGroup>();
            List<string> ids = new List<string>(contacts.FriendIDs);
            ids.AddRange(contacts.OrgUserIDs.FindAll(id => !ids.Contains(id) && id != me.ID));
            foreach (TGroup group in groupList)
            {
                foreach (string member in group.MemberList)
                {
                    if (!ids.Contains(member) && member != me.ID)
                    {
                        ids.Add(member);
                    }
                }
            }
            List<TUser> userList = this.link.Query<List<string>, List<TUser>>(TalkBaseInfoTypes.GetUsers, ids) ?? new List<TUser>();
            List<TOrg> orgList = ServerLink.Deserialize<List<TOrg>>(this.link.Query(TalkBaseInfoTypes.GetOrgItems, null)) ?? new List<TOrg>();
            lock (this.locker)
            {
                this.currentUser = this.Put(me);
                foreach (TUser user in userList)
                {
                    this.Put(user);
                }
                foreach (TGroup group in groupList)
                {
                    this.PutGroup(group);
                }
                this.friendIDs = contacts.FriendIDs;
            }
            this.organizationManager.Load(orgList);
        }

        /// <summary>
        /// 放入缓存；已有时把新值的属性拷到缓存中的实例上（LastWordsRecord 是本地的，不覆盖）。
        /// </summary>
        private TUser Put(TUser fresh)
        {
            TUser cached;
            if (!this.users.TryGetValue(fresh.ID, out cached))
            {
                this.users[fresh.ID] = fresh;
                return fresh;
            }
            CopyInto(fresh, cached);
            return cached;
        }

        /// <summary>
        /// 同 Put，用于群（备注名也是本地的，不覆盖）。
        /// </summary>
        private TGroup PutGroup(TGroup fresh)
        {
            TGroup cached;
            if (!this.groups.TryGetValue(fresh.ID, out cached))
            {
                this.groups[fresh.ID] = fresh;
                return fresh;
            }
            CopyInto(fresh, cached);
            return cached;
        }

        private static void CopyInto<T>(T fresh, T cached)
        {
            foreach (PropertyInfo p in typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (p.CanRead && p.GetSetMethod(true) != null && p.GetIndexParameters().Length == 0 && p.Name != "LastWordsRecord" && (p.Name != "CommentName" || !(cached is IGroup)))
                {
                    p.SetValue(cached, p.GetValue(fresh, null), null);
                }
            }
        }

        /// <summary>
        /// 从服务器重新取我自己与好友列表。raiseLater 为 true 时缓存立即更新，MyInfoChanged 则像服务器的通知那样
        /// 在另一线程上触发，不在本调用之内（调用者在调用之后还要读它自己的界面）。
        /// </summary>
        internal void RefreshMyself(byte[] myselfInfo, bool raiseLater = false)
        {
            TUser me = ServerLink.Deserialize<TUser>(myselfInfo);
            ContactsContract contacts = ServerLink.Deserialize<ContactsContract>(this.link.Query(TalkBaseInfoTypes.GetContacts, null));
            lock (this.locker)
            {
                this.Put(me);
                this.friendIDs = contacts.FriendIDs;
            }
            CbGeneric<TUser> handler = this.MyInfoChanged;
            if (handler != null && raiseLater)
            {
                Task.Run(() => handler(this.currentUser));
            }
            else if (handler != null)
            {
                handler(this.currentUser);
            }
        }

        /// <summary>
        /// 从服务器重新取一个用户，放入缓存并返回缓存中的实例；没有该用户时返回 null。
        /// </summary>
        internal TUser LoadUser(string userID)
        {
            List<TUser> list = this.link.Query<List<string>, List<TUser>>(TalkBaseInfoTypes.GetUsers, new List<string> { userID });
            if (list == null || list.Count == 0)
            {
                return null;
            }
            lock (this.locker)
            {
                return this.Put(list[0]);
            }
        }
        #endregion

        #region 查询
        public TUser GetUser(string userID)
        {
            lock (this.locker)
            {
                TUser user;
                this.users.TryGetValue(userID ?? string.Empty, out user);
                return user;
            }
        }

        public string GetUserName(string userID)
        {
            TUser user = this.GetUser(userID);
            return user == null ? userID : user.Name;
        }

        public string GetUserDisplayName(string userID)
        {
            TUser user = this.GetUser(userID);
            return user == null ? userID : user.DisplayName;
        }

        /// <summary>
        /// reload 为 true 时从服务器重新取该群。
        /// </summary>
        public TGroup GetGroup(string groupID, bool reload = false)
        {
            if (reload)
            {
                List<TGroup> list = this.link.Query<List<string>, List<TGroup>>(TalkBaseInfoTypes.GetGroups, new List<string> { groupID });
                if (list != null && list.Count > 0)
                {
                    lock (this.locker)
                    {
                        this.PutGroup(list[0]);
                    }
                }
            }
            lock (this.locker)
            {
                TGroup group;
                this.groups.TryGetValue(groupID ?? string.Empty, out group);
                return group;
            }
        }

        /// <summary>
        /// 用户、群或组织架构中的一项；都没有时返回 null。
        /// </summary>
        public IUnit GetUnit(string unitID)
        {
            TUser user = this.GetUser(unitID);
            if (user != null)
            {
                return user;
            }
            TGroup group = this.GetGroup(unitID);
            if (group != null)
            {
                return group;
            }
            TOrg org = this.organizationManager.Get(unitID);
            return org == null ? null : (IUnit)org;
        }

        public List<TUser> GetAllUser()
        {
            lock (this.locker)
            {
                return new List<TUser>(this.users.Values);
            }
        }

        public List<string> GetAllUserID()
        {
            lock (this.locker)
            {
                return new List<string>(this.users.Keys);
            }
        }

        public List<TGroup> GetAllGroups()
        {
            lock (this.locker)
            {
                return new List<TGroup>(this.groups.Values);
            }
        }

        /// <summary>
        /// 缓存中ID或名称（含备注名）包含 text 的用户。
        /// </summary>
        public List<TUser> SearchUser(string text)
        {
            List<TUser> result = new List<TUser>();
            foreach (TUser user in this.GetAllUser())
            {
                if (user.ID.Contains(text) || (user.Name ?? string.Empty).Contains(text) || (user.DisplayName ?? string.Empty).Contains(text))
                {
                    result.Add(user);
                }
            }
            return result;
        }

        public bool IsFriend(string userID)
        {
            lock (this.locker)
            {
                return this.friendIDs.Contains(userID);
            }
        }

        /// <summary>
        /// 是否有用户直属于该部门。
        /// </summary>
        public bool HasUserInOrg(string orgID)
        {
            PropertyInfo property = typeof(TUser).GetProperty("OrgID");
            return property != null && this.GetAllUser().Exists(u => (string)property.GetValue(u, null) == orgID);
        }

        public bool GetItemExsit(TUser user)
        {
            lock (this.locker)
            {
                return this.users.ContainsKey(user.ID);
            }
        }

        /// <summary>
        /// 确保该用户在缓存中（不在时从服务器取）。
        /// </summary>
        public void CheckCacheExistUser(string userID)
        {
            if (this.GetUser(userID) == null)
            {
                this.LoadUser(userID);
            }
        }
        #endregion

        #region 临时联系人
        /// <summary>
        /// 把非好友的用户作为临时联系人放入缓存；返回是否做了（做了的由调用者以 CancelPrepairUnit 撤销）。
        /// </summary>
        public bool PrepairUnit(IUnit unit)
        {
            TUser user = unit as TUser;
            if (user == null || this.IsFriend(user.ID) || user.ID == this.currentUser.ID)
            {
                return false;
            }
            lock (this.locker)
            {
                if (this.users.ContainsKey(user.ID))
                {
                    return false;
                }
                this.users[user.ID] = user;
                this.prepaired.Add(user.ID);
                return true;
            }
        }

        public void CancelPrepairUnit(IUnit unit)
        {
            lock (this.locker)
            {
                if (this.prepaired.Remove(unit.ID) && !this.friendIDs.Contains(unit.ID))
                {
                    this.users.Remove(unit.ID);
                }
            }
        }

        public void RemoveRelation(TUser user)
        {
            lock (this.locker)
            {
                this.prepaired.Remove(user.ID);
                if (!this.friendIDs.Contains(user.ID))
                {
                    this.users.Remove(user.ID);
                }
            }
        }
        #endregion

        #region 服务器通知引起的更新
        internal void OnUserStatusChanged(string userID, UserStatus status)
        {
            UserBase user = this.GetUser(userID) as UserBase;
            if (user == null)
            {
                return;
            }
            user.UserStatus = status;
            CbGeneric<string, UserStatus> handler = this.UserStatusChanged;
            if (handler != null)
            {
                handler(userID, status);
            }
        }

        /// <summary>
        /// 重新取该用户；不在缓存中的（如管理员刚添加的用户）由此放入缓存。
        /// </summary>
        internal void OnUserInfoChanged(string userID)
        {
            TUser user = this.LoadUser(userID);
            CbGeneric<TUser> handler = this.UserInfoChanged;
            if (user != null && handler != null)
            {
                handler(user);
            }
        }

        internal void OnFriendAdded(string friendID, byte[] myselfInfo)
        {
            this.RefreshMyself(myselfInfo);
            TUser friend = this.LoadUser(friendID);
            lock (this.locker)
            {
                this.prepaired.Remove(friendID);
            }
            CbGeneric<TUser> handler = this.FriendAdded;
            if (friend != null && handler != null)
            {
                handler(friend);
            }
        }

        internal void OnFriendRemoved(string friendID, byte[] myselfInfo)
        {
            this.RefreshMyself(myselfInfo);
            CbGeneric<string> handler = this.FriendRemoved;
            if (handler != null)
            {
                handler(friendID);
            }
        }

        internal void OnCommentNameChanged(string unitID, byte[] myselfInfo)
        {
            this.RefreshMyself(myselfInfo);
            IUnit unit = this.GetUser(unitID) != null ? this.LoadUser(unitID) : this.GetUnit(unitID);
            CbGeneric<IUnit> handler = this.UnitCommentNameChanged;
            if (unit != null && handler != null)
            {
                handler(unit);
            }
        }

        /// <summary>
        /// 更新创建的群的本地缓存。
        /// </summary>
        public void OnCreateGroup(TGroup group)
        {
            lock (this.locker)
            {
                this.PutGroup(group);
            }
        }

        /// <summary>
        /// 群变了：fresh 为服务器上该群的现状（已解散时为空）；我不在其中时移出缓存。然后触发 GroupChanged。
        /// </summary>
        internal void OnGroupChanged(string groupID, TGroup fresh, GroupChangedType type, string operatorID, string targetUserID)
        {
            TGroup group;
            lock (this.locker)
            {
                if (fresh != null && fresh.MemberList.Contains(this.currentUser.ID))
                {
                    group = this.PutGroup(fresh);
                }
                else if (this.groups.TryGetValue(groupID, out group))
                {
                    this.groups.Remove(groupID);
                }
                else
                {
                    group = fresh;
                }
            }
            List<string> missing = fresh == null ? new List<string>() : fresh.MemberList.FindAll(id => this.GetUser(id) == null);
            if (missing.Count > 0)
            {
                List<TUser> members = this.link.Query<List<string>, List<TUser>>(TalkBaseInfoTypes.GetUsers, missing) ?? new List<TUser>();
                lock (this.locker)
                {
                    members.ForEach(u => this.Put(u));
                }
            }
            CbGeneric<TGroup, GroupChangedType, string, string> handler = this.GroupChanged;
            if (group != null && handler != null)
            {
                handler(group, type, operatorID, targetUserID);
            }
        }

        /// <summary>
        /// 服务器通知群变了：取该群的现状后同上。
        /// </summary>
        internal void OnGroupChanged(GroupChangedContract change)
        {
            List<TGroup> list = this.link.Query<List<string>, List<TGroup>>(TalkBaseInfoTypes.GetGroups, new List<string> { change.GroupID });
            this.OnGroupChanged(change.GroupID, list != null && list.Count > 0 ? list[0] : default(TGroup), change.Type, change.OperatorID, change.TargetUserID);
        }

        /// <summary>
        /// 组织架构中的一项变了：重新加载组织架构。
        /// </summary>
        internal void OnOrgItemChanged(string itemID)
        {
            this.organizationManager.Reload(ServerLink.Deserialize<List<TOrg>>(this.link.Query(TalkBaseInfoTypes.GetOrgItems, null)) ?? new List<TOrg>(), itemID);
        }

        internal void OnOfflineMessagesDone()
        {
            CbSimple handler = this.OfflineChatMessageSendCompleted;
            if (handler != null)
            {
                handler();
            }
        }
        #endregion

        /// <summary>
        /// 服务器确认改了手机号后，更新缓存中该用户的手机号。
        /// </summary>
        public void UpdateUserPhone(string userID, string phone)
        {
            TUser user = this.GetUser(userID);
            PropertyInfo property = typeof(TUser).GetProperty("Phone");
            if (user != null && property != null)
            {
                property.SetValue(user, phone, null);
            }
        }

        /// <summary>
        /// 把最近联系人与未读消息数存到本地（用户目录下的 LocalCache.json）。
        /// </summary>
        public void SaveUserLocalCache(IList<string> recentUnitIDs, ObjectManager<string, int> unreadCounts)
        {
            if (this.userFolder == null)
            {
                return;
            }
            LocalCache cache = new LocalCache { RecentUnitIDs = new List<string>(recentUnitIDs), UnreadCounts = unreadCounts.ToDictionary() };
            File.WriteAllText(Path.Combine(this.userFolder, "LocalCache.json"), JsonConvert.SerializeObject(cache));
        }

        /// <summary>
        /// 读回上次存下的最近联系人与未读消息数：未读数放入 unreadCounts，返回最近联系人的ID（最近的在前）。
        /// </summary>
        public List<string> LoadUserLocalCache(ObjectManager<string, int> unreadCounts)
        {
            string path = this.userFolder == null ? null : Path.Combine(this.userFolder, "LocalCache.json");
            if (path == null || !File.Exists(path))
            {
                return new List<string>();
            }
            LocalCache cache = JsonConvert.DeserializeObject<LocalCache>(File.ReadAllText(path));
            foreach (KeyValuePair<string, int> pair in cache.UnreadCounts)
            {
                unreadCounts.Add(pair.Key, pair.Value);
            }
            return cache.RecentUnitIDs;
        }

        private class LocalCache
        {
            public List<string> RecentUnitIDs { get; set; }

            public Dictionary<string, int> UnreadCounts { get; set; }
        }
    }
}
