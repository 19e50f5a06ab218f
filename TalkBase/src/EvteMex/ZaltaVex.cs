using System;
using System.Collections.Generic;
using TalkBase;

namespace EvteMex
{
    /// <summary>
    /// 用户（联系人）：好友及其分组、所在群组、备注名、免打扰与置顶、黑名单、头像、组织与职位等。
    /// 列表都以字符串保存，便于客户端与服务端之间序列化。
    /// </summary>
    [Serializable]
    public class ZaltaVex : UserBase
    {
        #region 常量
        private const char CatalogSeparator = ';';
        private const char CatalogNameSeparator = ':';
        private const char IDSeparator = ',';
        #endregion

        public ZaltaVex()
        {
        }

        #region 基本资料
        public string Signature { get; set; } = string.Empty;

        /// <summary>
        /// 系统头像的序号；为负数时使用自定义头像 HeadImageData。
        /// </summary>
        public int HeadImageIndex { get; set; }

        public byte[] HeadImageData { get; set; }

        public string OrgID { get; set; } = string.Empty;

        public string Position { get; set; } = string.Empty;

        public string Phone { get; set; } = string.Empty;

        public string PasswordMD5 { get; set; } = string.Empty;

        /// <summary>
        /// 资料版本，每次资料变化后加一。
        /// </summary>
        public int Version { get; set; }

        public DateTime CreateTime { get; set; } = DateTime.Now;

        public int Tag { get; set; }

        public bool IsWebClientOnline { get; set; }

        /// <summary>
        /// 在群中最早发言的时间。
        /// </summary>
        public DateTime EarliestMessageTime { get; set; }

        /// <summary>
        /// 在群中最后发言的时间。
        /// </summary>
        public DateTime OutMessageTime { get; set; }

        public DateTime GetCreateTime()
        {
            return this.CreateTime;
        }
        #endregion

        #region 好友与分组
        /// <summary>
        /// 格式：分组1:好友ID,好友ID;分组2:好友ID ... 分组按顺序保存，空分组也保存。
        /// </summary>
        public string Friends { get; set; } = string.Empty;

        private List<KeyValuePair<string, List<string>>> ParseFriends()
        {
            List<KeyValuePair<string, List<string>>> catalogs = new List<KeyValuePair<string, List<string>>>();
            if (string.IsNullOrEmpty(this.Friends))
            {
                return catalogs;
            }

            foreach (string part in this.Friends.Split(CatalogSeparator))
            {
                if (part.Length == 0)
                {
                    continue;
                }
                int index = part.IndexOf(CatalogNameSeparator);
                string catalog = index < 0 ? part : part.Substring(0, index);
                List<string> ids = index < 0 ? new List<string>() : ZaltaVex.ParseIDs(part.Substring(index + 1));
                catalogs.Add(new KeyValuePair<string, List<string>>(catalog, ids));
            }
            return catalogs;
        }

        private void SaveFriends(List<KeyValuePair<string, List<string>>> catalogs)
        {
            List<string> parts = new List<string>();
            foreach (KeyValuePair<string, List<string>> pair in catalogs)
            {
                parts.Add(pair.Key + CatalogNameSeparator + string.Join(IDSeparator.ToString(), pair.Value));
            }
            this.Friends = string.Join(CatalogSeparator.ToString(), parts);
        }

        /// <summary>
        /// 所有分组中的全部好友ID。
        /// </summary>
        public List<string> GetAllFriendList()
        {
            List<string> list = new List<string>();
            foreach (KeyValuePair<string, List<string>> pair in this.ParseFriends())
            {
                list.AddRange(pair.Value);
            }
            return list;
        }

        /// <summary>
        /// 所有分组的名称，按保存顺序。
        /// </summary>
        public List<string> GetFriendCatalogList()
        {
            List<string> list = new List<string>();
            foreach (KeyValuePair<string, List<string>> pair in this.ParseFriends())
            {
                list.Add(pair.Key);
            }
            return list;
        }

        /// <summary>
        /// 好友所在的分组；不是好友时返回 null。
        /// </summary>
        public string GetFriendCatalog(string friendID)
        {
            foreach (KeyValuePair<string, List<string>> pair in this.ParseFriends())
            {
                if (pair.Value.Contains(friendID))
                {
                    return pair.Key;
                }
            }
            return null;
        }

        public bool IsFriend(string userID)
        {
            return this.GetFriendCatalog(userID) != null;
        }

        /// <summary>
        /// 加为好友，放入指定分组（分组不存在则新建）；已是好友则移到该分组。
        /// </summary>
        public void AddFriend(string friendID, string catalog)
        {
            List<KeyValuePair<string, List<string>>> catalogs = this.ParseFriends();
            foreach (KeyValuePair<string, List<string>> pair in catalogs)
            {
                pair.Value.Remove(friendID);
            }
            ZaltaVex.GetOrAddCatalog(catalogs, catalog).Add(friendID);
            this.SaveFriends(catalogs);
        }

        public void RemoveFriend(string friendID)
        {
            List<KeyValuePair<string, List<string>>> catalogs = this.ParseFriends();
            foreach (KeyValuePair<string, List<string>> pair in catalogs)
            {
                pair.Value.Remove(friendID);
            }
            this.SaveFriends(catalogs);
        }

        public void AddFriendCatalog(string catalog)
        {
            List<KeyValuePair<string, List<string>>> catalogs = this.ParseFriends();
            ZaltaVex.GetOrAddCatalog(catalogs, catalog);
            this.SaveFriends(catalogs);
        }

        /// <summary>
        /// 删除分组，其中的好友移到第一个分组（默认分组）。默认分组本身不能删除。
        /// </summary>
        public void RemoveFriendCatalog(string catalog)
        {
            List<KeyValuePair<string, List<string>>> catalogs = this.ParseFriends();
            int index = catalogs.FindIndex(x => x.Key == catalog);
            if (index <= 0)
            {
                return;
            }
            catalogs[0].Value.AddRange(catalogs[index].Value);
            catalogs.RemoveAt(index);
            this.SaveFriends(catalogs);
        }

        /// <summary>
        /// 分组改名；新名称已存在时两个分组合并。
        /// </summary>
        public void ChangeFriendCatalogName(string oldName, string newName)
        {
            List<KeyValuePair<string, List<string>>> catalogs = this.ParseFriends();
            int index = catalogs.FindIndex(x => x.Key == oldName);
            if (index < 0 || oldName == newName)
            {
                return;
            }
            List<string> ids = catalogs[index].Value;
            int existed = catalogs.FindIndex(x => x.Key == newName);
            if (existed >= 0)
            {
                catalogs[existed].Value.AddRange(ids);
                catalogs.RemoveAt(index);
            }
            else
            {
                catalogs[index] = new KeyValuePair<string, List<string>>(newName, ids);
            }
            this.SaveFriends(catalogs);
        }

        /// <summary>
        /// 把好友从旧分组移到新分组（新分组不存在则新建）。好友不在旧分组时不做任何事。
        /// </summary>
        public void MoveFriend(string friendID, string oldCatalog, string newCatalog)
        {
            List<KeyValuePair<string, List<string>>> catalogs = this.ParseFriends();
            int index = catalogs.FindIndex(x => x.Key == oldCatalog);
            if (index < 0 || !catalogs[index].Value.Remove(friendID))
            {
                return;
            }
            ZaltaVex.GetOrAddCatalog(catalogs, newCatalog).Add(friendID);
            this.SaveFriends(catalogs);
        }

        private static List<string> GetOrAddCatalog(List<KeyValuePair<string, List<string>>> catalogs, string catalog)
        {
            foreach (KeyValuePair<string, List<string>> pair in catalogs)
            {
                if (pair.Key == catalog)
                {
                    return pair.Value;
                }
            }
            List<string> ids = new List<string>();
            catalogs.Add(new KeyValuePair<string, List<string>>(catalog, ids));
            return ids;
        }
        #endregion

        #region 群组
        /// <summary>
        /// 所在群组的ID，以逗号分隔。
        /// </summary>
        public string Groups { get; set; } = string.Empty;

        public List<string> GroupList
        {
            get { return ZaltaVex.ParseIDs(this.Groups); }
        }

        public void JoinGroup(string groupID)
        {
            this.Groups = ZaltaVex.AddID(this.Groups, groupID);
        }
        #endregion

        #region 备注名
        /// <summary>
        /// 我给其他用户或群组起的备注名：ID -> 备注名。
        /// </summary>
        public Dictionary<string, string> CommentNames { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// 设置备注名；为空时删除。
        /// </summary>
        public void ChangeUnitCommentName(string unitID, string commentName)
        {
            if (string.IsNullOrEmpty(commentName))
            {
                this.CommentNames.Remove(unitID);
            }
            else
            {
                this.CommentNames[unitID] = commentName;
            }
        }
        #endregion

        #region 免打扰、置顶与黑名单
        /// <summary>
        /// 免打扰的用户或群组ID，以逗号分隔。
        /// </summary>
        public string NotDisturbs { get; set; } = string.Empty;

        /// <summary>
        /// 置顶聊天的用户或群组ID，以逗号分隔。
        /// </summary>
        public string TopChats { get; set; } = string.Empty;

        /// <summary>
        /// 被我拉黑的用户ID，以逗号分隔。
        /// </summary>
        public string BlackList { get; set; } = string.Empty;

        public List<string> GetNotDisurbList()
        {
            return ZaltaVex.ParseIDs(this.NotDisturbs);
        }

        public List<string> GetTopChatList()
        {
            return ZaltaVex.ParseIDs(this.TopChats);
        }

        public void AddNotDisturb(string unitID)
        {
            this.NotDisturbs = ZaltaVex.AddID(this.NotDisturbs, unitID);
        }

        public void RemoveNotDisturb(string unitID)
        {
            this.NotDisturbs = ZaltaVex.RemoveID(this.NotDisturbs, unitID);
        }

        public void AddTopChat(string unitID)
        {
            this.TopChats = ZaltaVex.AddID(this.TopChats, unitID);
        }

        public void RemoveTopChat(string unitID)
        {
            this.TopChats = ZaltaVex.RemoveID(this.TopChats, unitID);
        }

        public bool IsInBlackList(string userID)
        {
            return ZaltaVex.ParseIDs(this.BlackList).Contains(userID);
        }

        #endregion

        #region ID 列表
        private static List<string> ParseIDs(string text)
        {
            List<string> list = new List<string>();
            if (string.IsNullOrEmpty(text))
            {
                return list;
            }
            foreach (string id in text.Split(IDSeparator))
            {
                if (id.Length > 0)
                {
                    list.Add(id);
                }
            }
            return list;
        }

        private static string AddID(string text, string id)
        {
            List<string> list = ZaltaVex.ParseIDs(text);
            if (!list.Contains(id))
            {
                list.Add(id);
            }
            return string.Join(IDSeparator.ToString(), list);
        }

        private static string RemoveID(string text, string id)
        {
            List<string> list = ZaltaVex.ParseIDs(text);
            list.Remove(id);
            return string.Join(IDSeparator.ToString(), list);
        }
        #endregion
    }
}
