// The stand-in IM server's answers to the TalkBase client (TalkBase.Client.TalkBaseInfoTypes): users, friends, groups, organisation, profile and presence.
using System;
using System.Collections.Generic;
using System.Linq;
using ESFramework;
using ESPlus.Serialization;
using EvteMex;
using TalkBase;
using TalkBase.Client;
using T = TalkBase.Client.TalkBaseInfoTypes;

namespace TalkServer
{
    public partial class Server
    {
        /// <summary>
        /// The catalog a friend goes into when none is named and the user has none.
        /// </summary>
        private const string DefaultCatalog = "我的好友";

        private readonly object storeLocker = new object();
        private readonly Dictionary<string, UserStatus> statuses = new Dictionary<string, UserStatus>();

        private void RegisterTalkHandlers()
        {
            this.RegisterQuery(T.GetMyself, (src, type, info) => this.Myself(src));
            this.RegisterQuery(T.GetContacts, (src, type, info) => Serialize(this.GetContacts(src)));
            this.RegisterQuery(T.GetUsers, (src, type, info) => Serialize(this.GetUsers(src, Deserialize<List<string>>(info))));
            this.RegisterQuery(T.GetGroups, (src, type, info) => Serialize(this.GetGroups(Deserialize<List<string>>(info))));
            this.RegisterQuery(T.GetOrgItems, (src, type, info) => Serialize(this.Data.Orgs.Select(this.ToOrganization).ToList()));
            this.RegisterQuery(T.GetSensitiveWords, (src, type, info) => Serialize(this.Data.SensitiveWords));
            this.RegisterQuery(T.SearchUserPage, (src, type, info) => Serialize(this.SearchUserPage(src, Deserialize<GetUserPageContract>(info))));
            this.RegisterQuery(T.ChangeMyBaseInfo, this.ChangeMyBaseInfo);
            this.RegisterQuery(T.ChangeMyHeadImage, this.ChangeMyHeadImage);
            this.RegisterQuery(T.ChangeMyPassword, this.ChangeMyPassword);
            this.RegisterQuery(T.ChangeUnitCommentName, this.ChangeUnitCommentName);
            this.RegisterQuery(T.ChangeFriendCatalog, this.ChangeFriendCatalog);
            this.RegisterQuery(T.SetNotDisturb, (src, type, info) => this.SetNotDisturbOrTopChat(src, Deserialize<SetNotDisturbOrTopChatContract>(info), true));
            this.RegisterQuery(T.SetTopChat, (src, type, info) => this.SetNotDisturbOrTopChat(src, Deserialize<SetNotDisturbOrTopChatContract>(info), false));
            this.RegisterQuery(T.IsInHisBlackList, (src, type, info) => Serialize(this.IsInBlackList(Utf8(info), src)));
            this.RegisterQuery(T.RequestAddFriend, this.RequestAddFriend);
            this.RegisterQuery(T.HandleAddFriendRequest, this.HandleAddFriendRequest);
            this.RegisterQuery(T.GetAddFriendPage, (src, type, info) => Serialize(this.GetAddFriendPage(src, Deserialize<bool>(info))));
            this.RegisterQuery(T.RemoveFriend, this.RemoveFriend);
            this.RegisterQuery(BusinessInfoTypes.SendSmsCode, this.SendSmsCode);
            this.RegisterQuery(BusinessInfoTypes.ChangeMyPhone, this.ChangeMyPhone);
            this.RegisterInformation(T.ChangeMyStatus, (src, type, info) => this.ChangeStatus(src, Deserialize<UserStatus>(info)));
            this.RegisterGroupHandlers();
        }

        #region Model
        private static byte[] Serialize<TObj>(TObj obj)
        {
            return CompactPropertySerializer.Default.Serialize<TObj>(obj);
        }

        private static TObj Deserialize<TObj>(byte[] info)
        {
            return CompactPropertySerializer.Default.Deserialize<TObj>(info, 0);
        }

        private static byte[] Utf8(string text)
        {
            return System.Text.Encoding.UTF8.GetBytes(text);
        }

        private static string Utf8(byte[] info)
        {
            return System.Text.Encoding.UTF8.GetString(info);
        }

        private static ZaltaVex ToModel(UserData u)
        {
            return new ZaltaVex
            {
                UserID = u.UserID, Name = u.Name, Signature = u.Signature, HeadImageIndex = u.HeadImageIndex, HeadImageData = u.HeadImageData,
                OrgID = u.OrgID, Position = u.Position, Phone = u.Phone, Friends = u.Friends, CommentNames = new Dictionary<string, string>(u.CommentNames),
                NotDisturbs = u.NotDisturbs, TopChats = u.TopChats, BlackList = u.BlackList, Version = u.Version,
                UserState = u.Frozen ? UserState.Frozen : (u.Disabled ? UserState.StopUsing : UserState.Normal)
            };
        }

        /// <summary>
        /// Changes a user through the model's own operations and keeps the result; returns the changed model.
        /// </summary>
        private ZaltaVex Update(string userID, Action<ZaltaVex> change)
        {
            lock (this.storeLocker)
            {
                UserData u = this.Users[userID];
                ZaltaVex z = ToModel(u);
                change(z);
                u.Name = z.Name;
                u.Signature = z.Signature;
                u.HeadImageIndex = z.HeadImageIndex;
                u.HeadImageData = z.HeadImageData;
                u.OrgID = z.OrgID;
                u.Position = z.Position;
                u.Friends = z.Friends;
                u.CommentNames = z.CommentNames;
                u.NotDisturbs = z.NotDisturbs;
                u.TopChats = z.TopChats;
                u.BlackList = z.BlackList;
                u.Version = z.Version;
                return z;
            }
        }

        private ZaltaVex Model(string userID)
        {
            lock (this.storeLocker)
            {
                return ToModel(this.Users[userID]);
            }
        }

        /// <summary>
        /// A user as the viewer sees him: the viewer's comment name and his presence; his friends and lists only when he is the viewer.
        /// </summary>
        private ZaltaVex BuildUser(UserData u, string viewerID)
        {
            ZaltaVex z;
            lock (this.storeLocker)
            {
                z = ToModel(u);
                z.Groups = string.Join(",", this.Data.Groups.Where(g => g.Members.Contains(u.UserID)).Select(g => g.GroupID));
                z.CommentName = this.Users[viewerID].CommentNames.TryGetValue(u.UserID, out string comment) ? comment : string.Empty;
            }
            z.UserStatus = this.GetStatus(u.UserID, u.UserID == viewerID);
            if (u.UserID != viewerID)
            {
                z.Friends = string.Empty;
                z.CommentNames = new Dictionary<string, string>();
                z.NotDisturbs = string.Empty;
                z.TopChats = string.Empty;
                z.BlackList = string.Empty;
            }
            return z;
        }

        private byte[] Myself(string userID)
        {
            return Serialize(this.BuildUser(this.Users[userID], userID));
        }

        private ContactsContract GetContacts(string userID)
        {
            ContactsContract contacts = new ContactsContract { FriendIDs = this.Model(userID).GetAllFriendList() };
            lock (this.storeLocker)
            {
                contacts.GroupIDs = this.Data.Groups.Where(g => g.Members.Contains(userID)).Select(g => g.GroupID).ToList();
                contacts.OrgUserIDs = this.OrgEnabled ? this.Users.Values.Where(u => !string.IsNullOrEmpty(u.OrgID)).Select(u => u.UserID).ToList() : new List<string>();
            }
            return contacts;
        }

        /// <summary>
        /// The department as the client reads it: its parent is the one the data file names, else its path's; its level is one below its parent's.
        /// </summary>
        private OrayOrganization ToOrganization(OrgData org)
        {
            OrayOrganization item = new OrayOrganization(org.ID, org.Name);
            OrgData parent = this.Data.Orgs.Find(o => o.ID == (org.ParentID ?? item.ParentID));
            if (parent != null)
            {
                item.ParentID = parent.ID;
                item.OrgLevel = this.ToOrganization(parent).OrgLevel + 1;
            }
            return item;
        }

        /// <summary>
        /// The top department (level 0), which a newly registered account joins.
        /// </summary>
        private string RootOrgID
        {
            get { return this.Data.Orgs.Select(this.ToOrganization).FirstOrDefault(o => o.OrgLevel == 0)?.ID ?? string.Empty; }
        }

        private List<ZaltaVex> GetUsers(string viewerID, List<string> ids)
        {
            List<ZaltaVex> list = new List<ZaltaVex>();
            foreach (string id in ids)
            {
                UserData u;
                if (this.Users.TryGetValue(id, out u))
                {
                    list.Add(this.BuildUser(u, viewerID));
                }
            }
            return list;
        }

        private List<OrayGroup> GetGroups(List<string> ids)
        {
            List<OrayGroup> list = new List<OrayGroup>();
            lock (this.storeLocker)
            {
                foreach (GroupData g in this.Data.Groups.Where(x => ids.Contains(x.GroupID)))
                {
                    list.Add(ToGroup(g));
                }
            }
            return list;
        }

        /// <summary>
        /// Users whose ID or name contains the text (all for an empty text), by ID, one page.
        /// </summary>
        private UserPage<ZaltaVex> SearchUserPage(string viewerID, GetUserPageContract contract)
        {
            string text = contract.UserIdOrName ?? string.Empty;
            List<UserData> found = this.Users.Values.Where(u => u.UserID.Contains(text) || (u.Name ?? string.Empty).Contains(text)).OrderBy(u => u.UserID, StringComparer.Ordinal).ToList();
            long skip = (long)contract.PageIndex * contract.PageSize;
            List<ZaltaVex> page = found.Skip((int)Math.Min(skip, found.Count)).Take(contract.PageSize).Select(u => this.BuildUser(u, viewerID)).ToList();
            return new UserPage<ZaltaVex> { UserList = page, TotalEntityCount = found.Count };
        }

        private bool IsInBlackList(string ownerID, string userID)
        {
            return this.Users.ContainsKey(ownerID) && this.Model(ownerID).IsInBlackList(userID);
        }
        #endregion

        #region Profile
        private byte[] ChangeMyBaseInfo(string src, ClientType clientType, byte[] info)
        {
            ChangeBaseInfoContract contract = Deserialize<ChangeBaseInfoContract>(info);
            this.Update(src, z =>
            {
                z.Name = contract.Name;
                z.Signature = contract.Signature;
                z.OrgID = contract.OrgID;
                z.Position = contract.Position;
                z.Version++;
            });
            this.NotifyAllOnline(src);
            return this.Myself(src);
        }

        private byte[] ChangeMyHeadImage(string src, ClientType clientType, byte[] info)
        {
            ChangeHeadImageContract contract = Deserialize<ChangeHeadImageContract>(info);
            this.Update(src, z =>
            {
                z.HeadImageIndex = contract.HeadImageIndex;
                z.HeadImageData = contract.HeadImage;
                z.Version++;
            });
            this.NotifyFriends(src, T.UserInfoChanged, Utf8(src));
            return this.Myself(src);
        }

        /// <summary>
        /// Int32 ChangePasswordResult: the new digest is kept only when the old one matches.
        /// </summary>
        private byte[] ChangeMyPassword(string src, ClientType clientType, byte[] info)
        {
            ChangePasswordContract contract = Deserialize<ChangePasswordContract>(info);
            ChangePasswordResult result = ChangePasswordResult.OldPasswordWrong;
            lock (this.storeLocker)
            {
                UserData u = this.Users[src];
                if (u.PasswordMD5 == contract.OldPasswordMD5)
                {
                    u.PasswordMD5 = contract.NewPasswordMD5;
                    result = ChangePasswordResult.Success;
                }
            }
            return BitConverter.GetBytes((int)result);
        }

        /// <summary>
        /// Query 10: "sends" a six-digit code to the phone; this server has no SMS gateway, so the code is kept in SentSmsCodes
        /// (and written to the console). The reply's first byte is true.
        /// </summary>
        private byte[] SendSmsCode(string src, ClientType clientType, byte[] info)
        {
            SendSmsCodeContract contract = Deserialize<SendSmsCodeContract>(info);
            string code = new Random().Next(100000, 1000000).ToString();
            this.SentSmsCodes[contract.Phone] = code;
            Console.WriteLine("SMS code for " + contract.Phone + ": " + code);
            return BitConverter.GetBytes(true);
        }

        /// <summary>
        /// The codes sent by query 10: phone -> code.
        /// </summary>
        public System.Collections.Concurrent.ConcurrentDictionary<string, string> SentSmsCodes { get; } = new System.Collections.Concurrent.ConcurrentDictionary<string, string>();

        /// <summary>
        /// Query 23: Int32 ChangePhoneResult; the phone changes only with the code sent to the new phone, which is then used up.
        /// An empty new phone unbinds the user's phone, with the code sent to that phone.
        /// </summary>
        private byte[] ChangeMyPhone(string src, ClientType clientType, byte[] info)
        {
            ChangePhoneContract contract = Deserialize<ChangePhoneContract>(info);
            string phone = string.IsNullOrEmpty(contract.NewPhone) ? this.Users[src].Phone : contract.NewPhone;
            string code;
            if (!this.SentSmsCodes.TryGetValue(phone ?? string.Empty, out code) || code != contract.SmsCode)
            {
                return BitConverter.GetBytes((int)ChangePhoneResult.SmsCodeError);
            }
            this.SentSmsCodes.TryRemove(phone, out code);
            lock (this.storeLocker)
            {
                this.Users[src].Phone = contract.NewPhone;
            }
            return BitConverter.GetBytes((int)ChangePhoneResult.SUCCESS);
        }

        private byte[] ChangeUnitCommentName(string src, ClientType clientType, byte[] info)
        {
            CommentNameContract contract = Deserialize<CommentNameContract>(info);
            this.Update(src, z => z.ChangeUnitCommentName(contract.UnitID, contract.CommentName));
            return this.Myself(src);
        }

        private byte[] ChangeFriendCatalog(string src, ClientType clientType, byte[] info)
        {
            FriendCatalogContract c = Deserialize<FriendCatalogContract>(info);
            this.Update(src, z =>
            {
                switch (c.Action)
                {
                    case FriendCatalogAction.Add:
                        z.AddFriendCatalog(c.NewName);
                        break;
                    case FriendCatalogAction.Remove:
                        z.RemoveFriendCatalog(c.OldName);
                        break;
                    case FriendCatalogAction.Rename:
                        z.ChangeFriendCatalogName(c.OldName, c.NewName);
                        break;
                    case FriendCatalogAction.Move:
                        z.MoveFriend(c.FriendID, c.OldName, c.NewName);
                        break;
                }
            });
            return this.Myself(src);
        }

        /// <summary>
        /// isNotDisturb picks the do-not-disturb list, otherwise the top-chat list.
        /// </summary>
        private byte[] SetNotDisturbOrTopChat(string src, SetNotDisturbOrTopChatContract c, bool isNotDisturb)
        {
            this.Update(src, z =>
            {
                if (isNotDisturb && c.IsAddOperation)
                {
                    z.AddNotDisturb(c.TargetID);
                }
                else if (isNotDisturb)
                {
                    z.RemoveNotDisturb(c.TargetID);
                }
                else if (c.IsAddOperation)
                {
                    z.AddTopChat(c.TargetID);
                }
                else
                {
                    z.RemoveTopChat(c.TargetID);
                }
            });
            return this.Myself(src);
        }
        #endregion

        #region Friends
        /// <summary>
        /// Int32 RequestAddFriendResult; a request that passes is kept and sent to the accepter (at his next logon if he is off line).
        /// </summary>
        private byte[] RequestAddFriend(string src, ClientType clientType, byte[] info)
        {
            FriendRequestContract c = Deserialize<FriendRequestContract>(info);
            RequestAddFriendResult result;
            if (!this.Users.ContainsKey(c.AccepterID ?? string.Empty) || c.AccepterID == src)
            {
                result = RequestAddFriendResult.UserNotExist;
            }
            else if (this.Model(src).IsFriend(c.AccepterID))
            {
                result = RequestAddFriendResult.IsFriend;
            }
            else if (this.IsInBlackList(c.AccepterID, src))
            {
                result = RequestAddFriendResult.InHisBlackList;
            }
            else
            {
                lock (this.storeLocker)
                {
                    this.Data.FriendRequests.RemoveAll(r => r.RequesterID == src && r.AccepterID == c.AccepterID && r.State == (int)RequsetType.Request);
                    this.Data.FriendRequests.Add(new AddFriendRequest { RequesterID = src, AccepterID = c.AccepterID, Comment2 = c.Comment ?? string.Empty, RequesterCatalogName = c.CatalogName ?? string.Empty, CreateTime = DateTime.Now });
                }
                c.RequesterID = src;
                this.Send(c.AccepterID, T.FriendRequestReceived, Serialize(c));
                result = RequestAddFriendResult.Succeed;
            }
            return BitConverter.GetBytes((int)result);
        }

        /// <summary>
        /// The accepter's answer to a waiting request: on agreement each goes into the other's catalog; the requester is told either way.
        /// </summary>
        private byte[] HandleAddFriendRequest(string src, ClientType clientType, byte[] info)
        {
            FriendRequestContract c = Deserialize<FriendRequestContract>(info);
            AddFriendRequest request;
            lock (this.storeLocker)
            {
                request = this.Data.FriendRequests.Find(r => r.RequesterID == c.RequesterID && r.AccepterID == src && r.State == (int)RequsetType.Request);
                if (request == null)
                {
                    throw new InvalidOperationException("No friend request from " + c.RequesterID + " is waiting.");
                }
                request.State = (int)(c.Agree ? RequsetType.Agree : RequsetType.Reject);
                request.AccepterCatalogName = c.CatalogName ?? string.Empty;
            }
            if (c.Agree)
            {
                this.Update(src, z => z.AddFriend(request.RequesterID, CatalogOf(z, c.CatalogName)));
                this.Update(request.RequesterID, z => z.AddFriend(src, CatalogOf(z, request.RequesterCatalogName)));
            }
            c.AccepterID = src;
            this.Send(request.RequesterID, T.FriendRequestHandled, Serialize(c));
            return this.Myself(src);
        }

        /// <summary>
        /// The requests the user received (or, when received is false, made), oldest first.
        /// </summary>
        private AddFriendRequestPage GetAddFriendPage(string src, bool received)
        {
            lock (this.storeLocker)
            {
                return new AddFriendRequestPage(this.Data.FriendRequests.Where(r => (received ? r.AccepterID : r.RequesterID) == src).ToList());
            }
        }

        /// <summary>
        /// The catalog named, else the user's first catalog, else the default one.
        /// </summary>
        private static string CatalogOf(ZaltaVex z, string catalog)
        {
            if (!string.IsNullOrEmpty(catalog))
            {
                return catalog;
            }
            List<string> catalogs = z.GetFriendCatalogList();
            return catalogs.Count > 0 ? catalogs[0] : DefaultCatalog;
        }

        /// <summary>
        /// Ends the friendship on both sides and tells the other user.
        /// </summary>
        private byte[] RemoveFriend(string src, ClientType clientType, byte[] info)
        {
            string friendID = Utf8(info);
            this.Update(src, z => z.RemoveFriend(friendID));
            if (this.Users.ContainsKey(friendID))
            {
                this.Update(friendID, z => z.RemoveFriend(src));
                this.Send(friendID, T.FriendRemoved, Utf8(src));
            }
            return this.Myself(src);
        }
        #endregion

        #region Presence
        /// <summary>
        /// What others see: off line when not connected or hidden; the user himself sees his own status.
        /// </summary>
        private UserStatus GetStatus(string userID, bool himself)
        {
            if (!this.IsOnline(userID))
            {
                return UserStatus.OffLine;
            }
            UserStatus status;
            lock (this.statuses)
            {
                if (!this.statuses.TryGetValue(userID, out status))
                {
                    status = UserStatus.Online;
                }
            }
            return !himself && status == UserStatus.Hide ? UserStatus.OffLine : status;
        }

        private void ChangeStatus(string userID, UserStatus status)
        {
            lock (this.statuses)
            {
                this.statuses[userID] = status;
            }
            UserStatusContract contract = new UserStatusContract { UserID = userID, UserStatus = this.GetStatus(userID, false) };
            this.NotifyFriends(userID, T.UserStatusChanged, Serialize(contract));
        }

        /// <summary>
        /// Called when a session became the user's online session (a logon or a reconnect): his friends see him as he now is.
        /// </summary>
        private void OnUserOnline(string userID)
        {
            UserStatusContract contract = new UserStatusContract { UserID = userID, UserStatus = this.GetStatus(userID, false) };
            this.NotifyFriends(userID, T.UserStatusChanged, Serialize(contract));
        }

        /// <summary>
        /// Called when a user's online session ended: his friends see him off line.
        /// </summary>
        private void OnUserOffline(string userID)
        {
            lock (this.statuses)
            {
                this.statuses.Remove(userID);
            }
            UserStatusContract contract = new UserStatusContract { UserID = userID, UserStatus = UserStatus.OffLine };
            this.NotifyFriends(userID, T.UserStatusChanged, Serialize(contract));
        }

        /// <summary>
        /// Sends to the user's friends that are on line (the others read the change at their next logon).
        /// </summary>
        private void NotifyFriends(string userID, int informationType, byte[] info)
        {
            foreach (string friendID in this.Model(userID).GetAllFriendList())
            {
                if (this.IsOnline(friendID))
                {
                    this.Send(friendID, informationType, info);
                }
            }
        }
        #endregion
    }
}
