using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using ESPlus.FileTransceiver;
using EvteMex.Core;

namespace TalkBase.Client
{
    /// <summary>
    /// IClientOutter 的实现：每个操作通过引擎的 CustomizeOutter 发出一种 TalkBaseInfoTypes 信息。
    /// 发出的聊天消息存入本地聊天记录；改变“我自己”的请求，服务器回复我自己的最新资料，据此更新缓存。
    /// </summary>
    public partial class ClientOutter<TUser, TGroup, TOrg> : IClientOutter
        where TUser : class, IUser, new()
        where TGroup : IGroup, new()
        where TOrg : IOrgItem, new()
    {
        private readonly ResourceCenter<TUser, TGroup, TOrg> resourceCenter;
        private readonly ServerLink link;
        private readonly SesitiveWordManager sensitiveWordManager = SesitiveWordManager.CreateNewInstance();

        internal ClientOutter(ResourceCenter<TUser, TGroup, TOrg> center, ServerLink link)
        {
            this.resourceCenter = center;
            this.link = link;
        }

        private BaseGlobalCache<TUser, TGroup, TOrg> Cache
        {
            get { return this.resourceCenter.ClientGlobalCache; }
        }

        internal void LoadSensitiveWords()
        {
            List<string> words = ServerLink.Deserialize<List<string>>(this.link.Query(TalkBaseInfoTypes.GetSensitiveWords, null));
            this.sensitiveWordManager.Initialize(words ?? new List<string>());
        }

        internal byte[] QueryMyself()
        {
            return this.link.Query(TalkBaseInfoTypes.GetMyself, null);
        }

        #region 一对一聊天
        public ChatMessageRecord SendChatMessage(string destUserID, ChatBoxContent2 content, bool isSnapchat, IQuoteMessage quote, bool isTransfered)
        {
            ChatMessageRecord record = new ChatMessageRecord(this.resourceCenter.CurrentUserID, destUserID, content, false);
            return this.Send(record, isSnapchat, quote, 0, null);
        }

        /// <summary>
        /// 图片文件本身即为记录的缩略图（ThumbnailUrl）。
        /// </summary>
        public ChatMessageRecord SendImageMessage(string destUserID, string imagePath, bool isSnapchat, IQuoteMessage quote)
        {
            ChatMessageRecord record = new ChatMessageRecord(this.resourceCenter.CurrentUserID, destUserID, false, 1, imagePath, imagePath);
            return this.Send(record, isSnapchat, quote, TalkBaseInfoTypes.ImageMessage, File.ReadAllBytes(imagePath));
        }

        /// <summary>
        /// 图片先存为用户目录下 Image 中的 png 文件。
        /// </summary>
        public ChatMessageRecord SendImageMessage(string destUserID, Bitmap image, bool isSnapchat, IQuoteMessage quote)
        {
            string folder = Path.Combine(this.resourceCenter.UserFolder, "Image");
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, Guid.NewGuid().ToString() + ".png");
            image.Save(path, ImageFormat.Png);
            return this.SendImageMessage(destUserID, path, isSnapchat, quote);
        }

        /// <summary>
        /// 语音数据存为用户目录下 Audio 中的文件（名为 guid）后发出。
        /// </summary>
        public ChatMessageRecord SendAudioMessage<TAudio>(string destUserID, TAudio audioMessage, string guid)
        {
            byte[] data;
            ChatMessageRecord record = this.NewAudioRecord(destUserID, false, audioMessage, guid, out data);
            return this.Send(record, false, null, TalkBaseInfoTypes.AudioMessage, data);
        }

        private ChatMessageRecord NewAudioRecord<TAudio>(string destID, bool isGroup, TAudio audioMessage, string guid, out byte[] data)
        {
            data = ServerLink.Serialize(audioMessage);
            string folder = Path.Combine(this.resourceCenter.UserFolder, "Audio");
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, guid + ".dat");
            File.WriteAllBytes(path, data);
            ChatMessageRecord record = new ChatMessageRecord(this.resourceCenter.CurrentUserID, destID, isGroup, 3, path);
            record.GUID = guid;
            return record;
        }

        /// <summary>
        /// destUserID 为群ID时，名片经服务器发给群的每个成员。
        /// </summary>
        public ChatMessageRecord SendPersonCardMessage(string destUserID, string cardUserID)
        {
            bool isGroup = this.Cache.GetGroup(destUserID) != null;
            ChatMessageRecord record = new ChatMessageRecord(this.resourceCenter.CurrentUserID, destUserID, isGroup, 4, string.Empty);
            record.ContentString = cardUserID;
            return isGroup ? this.SendGroup(record, null, null) : this.Send(record, false, null, 0, null);
        }

        /// <summary>
        /// 以新的GUID把消息作为一对一消息发给每个用户、作为群消息发给每个群；图片、语音连同其文件一起发出。
        /// 文件消息则像聊天框发文件那样，从本地的那份文件发出：好友收到文件请求，群的存入群网盘并告知成员。
        /// </summary>
        public void TransferMultMessage(List<string> destIDs, string msgID)
        {
            ChatMessageRecord source = this.resourceCenter.LocalChatRecordPersister.GetChatMessageRecord4GUID(msgID);
            if (source == null)
            {
                return;
            }
            foreach (string destID in destIDs)
            {
                if (source.ChatMessageType == 2)
                {
                    string id = Guid.NewGuid().ToString();
                    string comment = this.Cache.GetGroup(destID) != null ? destID + "," + this.resourceCenter.CurrentUserID + "," + id : Comment4OfflineFile.BuildComment(destID, this.resourceCenter.CurrentClientType, id);
                    this.resourceCenter.RapidPassiveEngine.FileOutter.BeginSendFile(null, source.SourceFileUrl, comment, new SendingFileParas(20480, 0), id);
                    continue;
                }
                ChatMessageRecord record = ServerLink.Deserialize<ChatMessageRecord>(ServerLink.Serialize(source));
                record.GUID = Guid.NewGuid().ToString();
                record.SpeakerID = this.resourceCenter.CurrentUserID;
                record.AudienceID = destID;
                record.OccureTime = DateTime.Now;
                if (this.Cache.GetGroup(destID) != null)
                {
                    record.IsGroupChat = 1;
                    record.IsSnapchat = 0;
                    this.SendGroup(record, null, record.ChatMessageType == 1 || record.ChatMessageType == 3 ? File.ReadAllBytes(record.SourceFileUrl) : null);
                    continue;
                }
                record.IsGroupChat = 0;
                int mediaType = record.ChatMessageType == 1 ? TalkBaseInfoTypes.ImageMessage : (record.ChatMessageType == 3 ? TalkBaseInfoTypes.AudioMessage : 0);
                this.Send(record, record.IsSnapchat2, null, mediaType, mediaType == 0 ? null : File.ReadAllBytes(record.SourceFileUrl));
            }
        }

        /// <summary>
        /// 记录存入本地并发给对方；media 不为空时先把它（图片、语音）以 mediaType 发出。
        /// </summary>
        private ChatMessageRecord Send(ChatMessageRecord record, bool isSnapchat, IQuoteMessage quote, int mediaType, byte[] media)
        {
            record.IsSnapchat = isSnapchat ? 1 : 0;
            record.QuoteMessage = quote == null || string.IsNullOrEmpty(quote.GUID) ? string.Empty : quote.ToString();
            if (media != null)
            {
                MultiMediaChatMessageContract contract = new MultiMediaChatMessageContract(record.AudienceID, media);
                contract.GUID = record.GUID;
                this.link.SendTo(record.AudienceID, mediaType, ServerLink.Serialize(contract));
            }
            this.link.SendTo(record.AudienceID, TalkBaseInfoTypes.ChatMessage, ServerLink.Serialize(record));
            this.resourceCenter.LocalChatRecordPersister.InsertChatMessageRecord(record);
            return record;
        }

        /// <summary>
        /// 通知发送者我已读，并删除本地的这条记录。
        /// </summary>
        public void SendSnapchatReadMessage(SnapchatMessageRead read)
        {
            this.link.SendTo(read.SourceCreatorID, TalkBaseInfoTypes.SnapchatRead, ServerLink.Serialize(read));
            this.resourceCenter.LocalChatRecordPersister.DeleteChatRecord4GUID(read.GUID);
        }

        public void RecallMessage(string destUserID, string msgID)
        {
            if (this.Cache.GetGroup(destUserID) != null)
            {
                this.link.Send(TalkBaseInfoTypes.GroupRecall, new ChatMessageRecord { AudienceID = destUserID, GUID = msgID });
            }
            else
            {
                this.link.SendTo(destUserID, TalkBaseInfoTypes.Recall, ServerLink.Utf8(msgID));
            }
            this.resourceCenter.LocalChatRecordPersister.DeleteChatRecord4GUID(msgID);
        }

        public void SendMediaCommunicate(string destUserID, CommunicateMediaType mediaType, CommunicateType communicateType, string tag)
        {
            MediaCommunicateContract contract = new MediaCommunicateContract { MediaType = mediaType, CommunicateType = communicateType, Tag = tag };
            this.link.SendTo(destUserID, TalkBaseInfoTypes.MediaCommunicate, ServerLink.Serialize(contract));
        }

        public void SendMissMediaCall(string destUserID, CommunicateMediaType mediaType, bool isGroup)
        {
            MissMediaCallContract contract = new MissMediaCallContract { MissCallType = mediaType, SourceUserID = this.resourceCenter.CurrentUserID, DestUserID = destUserID };
            this.link.SendTo(destUserID, TalkBaseInfoTypes.MissMediaCall, ServerLink.Serialize(contract));
            ChatMessageRecord record = new ChatMessageRecord(contract.SourceUserID, destUserID, isGroup, mediaType, string.Empty);
            record.OccureTime = contract.OccurrenceTime;
            this.resourceCenter.LocalChatRecordPersister.InsertChatMessageRecord(record);
        }

        public void StoreChatMessageRecord(string speakerID, ChatMessageRecord record)
        {
            if (this.resourceCenter.LocalChatRecordPersister.GetChatMessageRecord4GUID(record.GUID) == null)
            {
                this.resourceCenter.LocalChatRecordPersister.InsertChatMessageRecord(record);
            }
        }

        /// <summary>
        /// 以该记录的时间（guid 为空时为 DateTime.MaxValue）为界向服务器查询；本地没有 guid 所指的记录时为空。
        /// 图片、语音消息的数据向服务器取来，像收到的消息那样存到用户目录下，记录指向这些文件。
        /// </summary>
        public List<ChatMessageRecord> GetChatRecordList4Load(string friendOrGroupID, string guid)
        {
            ChatMessageRecord query = new ChatMessageRecord { AudienceID = friendOrGroupID, OccureTime = DateTime.MaxValue };
            if (!string.IsNullOrEmpty(guid))
            {
                ChatMessageRecord anchor = this.resourceCenter.LocalChatRecordPersister.GetChatMessageRecord4GUID(guid);
                if (anchor == null)
                {
                    return new List<ChatMessageRecord>();
                }
                query.OccureTime = anchor.OccureTime;
            }
            List<ChatMessageRecord> records = this.link.Query<ChatMessageRecord, List<ChatMessageRecord>>(TalkBaseInfoTypes.GetChatRecordList4Load, query) ?? new List<ChatMessageRecord>();
            foreach (ChatMessageRecord record in records)
            {
                bool isImage = record.ChatMessageType == 1;
                byte[] media = isImage || record.ChatMessageType == 3 ? this.link.Query(TalkBaseInfoTypes.GetChatMedia, ServerLink.Utf8(record.GUID)) : null;
                if (media != null)
                {
                    record.SourceFileUrl = this.resourceCenter.TalkBaseHandler.SaveMedia(record.GUID, media, isImage ? "Image" : "Audio", isImage ? ".png" : ".dat");
                    if (isImage)
                    {
                        record.ThumbnailUrl = record.SourceFileUrl;
                    }
                }
            }
            return records;
        }

        public void RequestOfflineMessages()
        {
            this.resourceCenter.TalkBaseHandler.ReleaseHeld();
            this.Cache.OnOfflineMessagesDone();
        }
        #endregion

        #region 好友
        public RequestAddFriendResult RequestAddFriend(string accepterID, string comment, string catalogName)
        {
            FriendRequestContract contract = new FriendRequestContract { RequesterID = this.resourceCenter.CurrentUserID, AccepterID = accepterID, Comment = comment, CatalogName = catalogName };
            byte[] reply = this.link.Query(TalkBaseInfoTypes.RequestAddFriend, ServerLink.Serialize(contract));
            return (RequestAddFriendResult)BitConverter.ToInt32(reply, 0);
        }

        public void HandleAddFriendRequest(string requesterID, bool agree, string catalogName)
        {
            FriendRequestContract contract = new FriendRequestContract { RequesterID = requesterID, AccepterID = this.resourceCenter.CurrentUserID, CatalogName = catalogName, Agree = agree };
            byte[] myself = this.link.Query(TalkBaseInfoTypes.HandleAddFriendRequest, ServerLink.Serialize(contract));
            if (agree)
            {
                this.Cache.OnFriendAdded(requesterID, myself);
            }
        }

        public EvteMex.AddFriendRequestPage GetAddFriendPage(bool received)
        {
            return ServerLink.Deserialize<EvteMex.AddFriendRequestPage>(this.link.Query(TalkBaseInfoTypes.GetAddFriendPage, ServerLink.Serialize(received)));
        }

        public void RemoveFriend(string friendID)
        {
            this.Cache.OnFriendRemoved(friendID, this.link.Query(TalkBaseInfoTypes.RemoveFriend, ServerLink.Utf8(friendID)));
        }

        public bool IsInHisBlackList(string userID)
        {
            return ServerLink.Deserialize<bool>(this.link.Query(TalkBaseInfoTypes.IsInHisBlackList, ServerLink.Utf8(userID)));
        }

        public void AddFriendCatalog(string catalog)
        {
            this.ChangeFriendCatalog(new FriendCatalogContract { Action = FriendCatalogAction.Add, NewName = catalog });
        }

        public void RemoveFriendCatalog(string catalog)
        {
            this.ChangeFriendCatalog(new FriendCatalogContract { Action = FriendCatalogAction.Remove, OldName = catalog });
        }

        public void ChangeFriendCatalogName(string oldName, string newName, bool isMerge)
        {
            this.ChangeFriendCatalog(new FriendCatalogContract { Action = FriendCatalogAction.Rename, OldName = oldName, NewName = newName, IsMerge = isMerge });
        }

        public void MoveFriendCatalog(string friendID, string oldCatalog, string newCatalog)
        {
            this.ChangeFriendCatalog(new FriendCatalogContract { Action = FriendCatalogAction.Move, FriendID = friendID, OldName = oldCatalog, NewName = newCatalog });
        }

        private void ChangeFriendCatalog(FriendCatalogContract contract)
        {
            this.Cache.RefreshMyself(this.link.Query(TalkBaseInfoTypes.ChangeFriendCatalog, ServerLink.Serialize(contract)));
        }

        public void ChangeUnitCommentName(string unitID, string commentName)
        {
            CommentNameContract contract = new CommentNameContract { UnitID = unitID, CommentName = commentName };
            this.Cache.OnCommentNameChanged(unitID, this.link.Query(TalkBaseInfoTypes.ChangeUnitCommentName, ServerLink.Serialize(contract)));
        }

        public void AddNotDisturb(string unitID)
        {
            this.SetNotDisturbOrTopChat(TalkBaseInfoTypes.SetNotDisturb, true, unitID);
        }

        public void RemoveNotDisturb(string unitID)
        {
            this.SetNotDisturbOrTopChat(TalkBaseInfoTypes.SetNotDisturb, false, unitID);
        }

        public void AddTopChat(string unitID)
        {
            this.SetNotDisturbOrTopChat(TalkBaseInfoTypes.SetTopChat, true, unitID);
        }

        public void RemoveTopChat(string unitID)
        {
            this.SetNotDisturbOrTopChat(TalkBaseInfoTypes.SetTopChat, false, unitID);
        }

        public void DeleteSelfNotDisurb(string unitID)
        {
            this.RemoveNotDisturb(unitID);
        }

        public void DeleteSelfTopChat(string unitID)
        {
            this.RemoveTopChat(unitID);
        }

        private void SetNotDisturbOrTopChat(int informationType, bool isAdd, string unitID)
        {
            this.Cache.RefreshMyself(this.link.Query(informationType, ServerLink.Serialize(new SetNotDisturbOrTopChatContract(isAdd, unitID))));
        }

        /// <summary>
        /// 按ID或名称查找用户；("", 0, int.MaxValue) 为全部。
        /// </summary>
        public UserPage<TUser> SearchUserPage(string idOrName, int pageIndex, int pageSize)
        {
            return this.link.Query<GetUserPageContract, UserPage<TUser>>(TalkBaseInfoTypes.SearchUserPage, new GetUserPageContract(idOrName, pageIndex, pageSize));
        }
        #endregion

        #region 我的资料与状态
        public void ChangeMyBaseInfo(string name, string signature, string orgID, string position)
        {
            ChangeBaseInfoContract contract = new ChangeBaseInfoContract { Name = name, Signature = signature, OrgID = orgID, Position = position };
            this.Cache.RefreshMyself(this.link.Query(TalkBaseInfoTypes.ChangeMyBaseInfo, ServerLink.Serialize(contract)), true);
        }

        public void ChangeMyHeadImage(int headImageIndex, byte[] customImage)
        {
            ChangeHeadImageContract contract = new ChangeHeadImageContract { HeadImageIndex = headImageIndex, HeadImage = customImage };
            this.Cache.RefreshMyself(this.link.Query(TalkBaseInfoTypes.ChangeMyHeadImage, ServerLink.Serialize(contract)));
        }

        public ChangePasswordResult ChangeMyPassword(string oldPasswordMD5, string newPasswordMD5)
        {
            ChangePasswordContract contract = new ChangePasswordContract { OldPasswordMD5 = oldPasswordMD5, NewPasswordMD5 = newPasswordMD5 };
            return (ChangePasswordResult)BitConverter.ToInt32(this.link.Query(TalkBaseInfoTypes.ChangeMyPassword, ServerLink.Serialize(contract)), 0);
        }

        public void ChangeMyStatus(UserStatus status)
        {
            this.link.Send(TalkBaseInfoTypes.ChangeMyStatus, status);
            UserBase me = this.Cache.CurrentUser as UserBase;
            if (me != null)
            {
                me.UserStatus = status;
            }
        }

        public bool IsRegisteSensitiveWord(string text)
        {
            return this.sensitiveWordManager.ExistSensitiveWord(text);
        }

        /// <summary>
        /// 登录时从服务器取得的敏感词库（发送消息前用它 Filter 内容）。
        /// </summary>
        public SesitiveWordManager SensitiveWordFilter
        {
            get { return this.sensitiveWordManager; }
        }
        #endregion
    }
}
