using System;
using System.Collections.Generic;
using System.IO;
using ESBasic;
using ESBasic.Loggers;
using ESFramework;
using ESPlus.Application.CustomizeInfo;

namespace TalkBase.Client
{
    /// <summary>
    /// 收到的音视频等信令：发送者、发送者的设备类型、媒体类型、信令类型、附加信息。
    /// </summary>
    public delegate void CbMediaCommunicate(string sourceUserID, ClientType sourceType, CommunicateMediaType mediaType, CommunicateType communicateType, string tag);

    /// <summary>
    /// 处理服务器发来的（或经服务器转发的）TalkBase 信息，并以事件告知应用。
    /// 在应用调用 ClientOutter.RequestOfflineMessages 之前收到的信息（含登录时服务器补发的离线消息）先保留，届时按顺序处理。
    /// 收到的聊天记录（一对一与群聊）存入本地聊天记录。
    /// </summary>
    public class TalkBaseHandler<TUser, TGroup, TOrg> : IIntegratedCustomizeHandler
        where TUser : class, IUser, new()
        where TGroup : IGroup, new()
        where TOrg : IOrgItem, new()
    {
        private readonly ResourceCenter<TUser, TGroup, TOrg> resourceCenter;
        private readonly object locker = new object();
        private readonly object processLocker = new object();
        private List<Received> pending = new List<Received>();
        private bool holding = true;

        /// <summary>
        /// 图片、语音的数据先于其聊天记录到达：GUID -> 保存的文件。
        /// </summary>
        private readonly Dictionary<string, string> mediaFiles = new Dictionary<string, string>();

        #region 事件
        /// <summary>
        /// 收到好友的聊天消息（文字、图片、语音、名片、未接通话），已存入本地聊天记录。
        /// </summary>
        public event CbGeneric<string, ClientType, ChatMessageRecord> ChatMessageReceived;

        public event CbMediaCommunicate MediaCommunicateReceived;

        /// <summary>
        /// 对方读了我发的阅后即焚消息（读者ID，消息GUID）。
        /// </summary>
        public event CbGeneric<string, string> SnapchatRead;

        /// <summary>
        /// 对方撤回了消息（发送者ID，群消息为群ID；消息GUID）。
        /// </summary>
        public event CbGeneric<string, string> MessageRecalled;

        /// <summary>
        /// 收到加好友请求（请求者ID，附言）。
        /// </summary>
        public event CbGeneric<string, string> AddFriendRequestReceived;

        /// <summary>
        /// 加好友的请求被处理了（对方ID，我是否请求者，是否同意）。
        /// </summary>
        public event CbGeneric<string, bool, bool> AddFriendRequestHandled;

        /// <summary>
        /// 收到群聊消息（发言者ID，群ID，记录），已存入本地聊天记录。
        /// </summary>
        public event CbGeneric<string, string, ChatMessageRecord> GroupChatMessageReceived;

        /// <summary>
        /// 有人申请加入我管理的群（申请者ID，群ID，附言）。
        /// </summary>
        public event CbGeneric<string, string, string> AddGroupRequestReceived;

        /// <summary>
        /// 我的加群申请被处理了（我的ID，群ID，是否同意）。
        /// </summary>
        public event CbGeneric<string, string, bool> AddGroupRequestHandled;

        /// <summary>
        /// 群里另一成员上传了群文件（上传者ID，群ID，文件名）。
        /// </summary>
        public event CbGeneric<string, string, string> GroupFileUploaded;
        #endregion

        internal TalkBaseHandler(ResourceCenter<TUser, TGroup, TOrg> center)
        {
            this.resourceCenter = center;
        }

        public bool CanHandle(int informationType)
        {
            return TalkBaseInfoTypes.Contains(informationType);
        }

        public void HandleInformation(string sourceUserID, ClientType clientType, int informationType, byte[] info)
        {
            lock (this.locker)
            {
                if (this.holding)
                {
                    this.pending.Add(new Received { SourceUserID = sourceUserID, ClientType = clientType, InformationType = informationType, Info = info });
                    return;
                }
            }
            lock (this.processLocker)
            {
                this.Process(sourceUserID, clientType, informationType, info);
            }
        }

        /// <summary>
        /// 按到达的顺序处理保留的信息，此后收到的随到随处理。
        /// </summary>
        internal void ReleaseHeld()
        {
            lock (this.processLocker)
            {
                List<Received> held;
                lock (this.locker)
                {
                    held = this.pending;
                    this.pending = new List<Received>();
                    this.holding = false;
                }
                foreach (Received r in held)
                {
                    try
                    {
                        this.Process(r.SourceUserID, r.ClientType, r.InformationType, r.Info);
                    }
                    catch (Exception ex)
                    {
                        this.resourceCenter.RaiseError(ex.Message, "TalkBaseHandler.ReleaseHeld", ErrorLevel.Standard);
                    }
                }
            }
        }

        private void Process(string sourceUserID, ClientType clientType, int informationType, byte[] info)
        {
            BaseGlobalCache<TUser, TGroup, TOrg> cache = this.resourceCenter.ClientGlobalCache;
            switch (informationType)
            {
                case TalkBaseInfoTypes.ChatMessage:
                case TalkBaseInfoTypes.GroupChatMessage:
                    ChatMessageRecord record = ServerLink.Deserialize<ChatMessageRecord>(info);
                    string file;
                    lock (this.mediaFiles)
                    {
                        if (this.mediaFiles.TryGetValue(record.GUID, out file))
                        {
                            this.mediaFiles.Remove(record.GUID);
                            record.SourceFileUrl = file;
                            if (record.ChatMessageType == 1)
                            {
                                record.ThumbnailUrl = file;
                            }
                        }
                    }
                    if (informationType == TalkBaseInfoTypes.GroupChatMessage)
                    {
                        cache.CheckCacheExistUser(sourceUserID);
                        this.resourceCenter.LocalChatRecordPersister.InsertChatMessageRecord(record);
                        CbGeneric<string, string, ChatMessageRecord> groupHandler = this.GroupChatMessageReceived;
                        if (groupHandler != null)
                        {
                            groupHandler(sourceUserID, record.AudienceID, record);
                        }
                        break;
                    }
                    this.Receive(sourceUserID, clientType, record);
                    break;
                case TalkBaseInfoTypes.ImageMessage:
                    this.SaveMedia(ServerLink.Deserialize<MultiMediaChatMessageContract>(info), "Image", ".png");
                    break;
                case TalkBaseInfoTypes.AudioMessage:
                    this.SaveMedia(ServerLink.Deserialize<MultiMediaChatMessageContract>(info), "Audio", ".dat");
                    break;
                case TalkBaseInfoTypes.MissMediaCall:
                    MissMediaCallContract miss = ServerLink.Deserialize<MissMediaCallContract>(info);
                    ChatMessageRecord missRecord = new ChatMessageRecord(sourceUserID, this.resourceCenter.CurrentUserID, false, miss.MissCallType, string.Empty);
                    missRecord.OccureTime = miss.OccurrenceTime;
                    this.Receive(sourceUserID, clientType, missRecord);
                    break;
                case TalkBaseInfoTypes.SnapchatRead:
                    SnapchatMessageRead read = ServerLink.Deserialize<SnapchatMessageRead>(info);
                    this.resourceCenter.LocalChatRecordPersister.DeleteChatRecord4GUID(read.GUID);
                    this.Raise(this.SnapchatRead, sourceUserID, read.GUID);
                    break;
                case TalkBaseInfoTypes.Recall:
                    string guid = ServerLink.Utf8(info);
                    this.resourceCenter.LocalChatRecordPersister.DeleteChatRecord4GUID(guid);
                    this.Raise(this.MessageRecalled, sourceUserID, guid);
                    break;
                case TalkBaseInfoTypes.GroupRecall:
                    ChatMessageRecord recalled = ServerLink.Deserialize<ChatMessageRecord>(info);
                    this.resourceCenter.LocalChatRecordPersister.DeleteChatRecord4GUID(recalled.GUID);
                    this.Raise(this.MessageRecalled, recalled.AudienceID, recalled.GUID);
                    break;
                case TalkBaseInfoTypes.MediaCommunicate:
                    MediaCommunicateContract media = ServerLink.Deserialize<MediaCommunicateContract>(info);
                    CbMediaCommunicate mediaHandler = this.MediaCommunicateReceived;
                    if (mediaHandler != null)
                    {
                        mediaHandler(sourceUserID, clientType, media.MediaType, media.CommunicateType, media.Tag);
                    }
                    break;
                case TalkBaseInfoTypes.UserStatusChanged:
                    UserStatusContract status = ServerLink.Deserialize<UserStatusContract>(info);
                    cache.OnUserStatusChanged(status.UserID, status.UserStatus);
                    break;
                case TalkBaseInfoTypes.UserInfoChanged:
                    cache.OnUserInfoChanged(ServerLink.Utf8(info));
                    break;
                case TalkBaseInfoTypes.FriendRequestReceived:
                    FriendRequestContract request = ServerLink.Deserialize<FriendRequestContract>(info);
                    cache.CheckCacheExistUser(request.RequesterID);
                    this.Raise(this.AddFriendRequestReceived, request.RequesterID, request.Comment);
                    break;
                case TalkBaseInfoTypes.FriendRequestHandled:
                    FriendRequestContract handled = ServerLink.Deserialize<FriendRequestContract>(info);
                    if (handled.Agree)
                    {
                        cache.OnFriendAdded(handled.AccepterID, this.resourceCenter.ClientOutter.QueryMyself());
                    }
                    CbGeneric<string, bool, bool> handledHandler = this.AddFriendRequestHandled;
                    if (handledHandler != null)
                    {
                        handledHandler(handled.AccepterID, true, handled.Agree);
                    }
                    break;
                case TalkBaseInfoTypes.FriendRemoved:
                    cache.OnFriendRemoved(ServerLink.Utf8(info), this.resourceCenter.ClientOutter.QueryMyself());
                    break;
                case TalkBaseInfoTypes.GroupChanged:
                    cache.OnGroupChanged(ServerLink.Deserialize<GroupChangedContract>(info));
                    break;
                case TalkBaseInfoTypes.OrgItemChanged:
                    cache.OnOrgItemChanged(ServerLink.Utf8(info));
                    break;
                case TalkBaseInfoTypes.GroupFileUploaded:
                    GroupFileUploadedContract uploaded = ServerLink.Deserialize<GroupFileUploadedContract>(info);
                    CbGeneric<string, string, string> uploadedHandler = this.GroupFileUploaded;
                    if (uploadedHandler != null)
                    {
                        uploadedHandler(sourceUserID, uploaded.GroupID, uploaded.FileName);
                    }
                    break;
                case TalkBaseInfoTypes.AddGroupRequestReceived:
                    GroupRequestContract groupRequest = ServerLink.Deserialize<GroupRequestContract>(info);
                    cache.CheckCacheExistUser(groupRequest.RequesterID);
                    CbGeneric<string, string, string> requestHandler = this.AddGroupRequestReceived;
                    if (requestHandler != null)
                    {
                        requestHandler(groupRequest.RequesterID, groupRequest.GroupID, groupRequest.Comment);
                    }
                    break;
                case TalkBaseInfoTypes.AddGroupRequestHandled:
                    GroupRequestContract groupAnswer = ServerLink.Deserialize<GroupRequestContract>(info);
                    CbGeneric<string, string, bool> answerHandler = this.AddGroupRequestHandled;
                    if (answerHandler != null)
                    {
                        answerHandler(groupAnswer.RequesterID, groupAnswer.GroupID, groupAnswer.Agree);
                    }
                    break;
            }
        }

        private void Receive(string sourceUserID, ClientType clientType, ChatMessageRecord record)
        {
            this.resourceCenter.ClientGlobalCache.CheckCacheExistUser(sourceUserID);
            this.resourceCenter.LocalChatRecordPersister.InsertChatMessageRecord(record);
            CbGeneric<string, ClientType, ChatMessageRecord> handler = this.ChatMessageReceived;
            if (handler != null)
            {
                handler(sourceUserID, clientType, record);
            }
        }

        private void SaveMedia(MultiMediaChatMessageContract contract, string folderName, string extension)
        {
            string path = this.SaveMedia(contract.GUID, contract.Info, folderName, extension);
            lock (this.mediaFiles)
            {
                this.mediaFiles[contract.GUID] = path;
            }
        }

        /// <summary>
        /// 图片、语音的数据存到用户目录下的 folderName 中，文件名为消息GUID；返回文件的路径。
        /// </summary>
        internal string SaveMedia(string guid, byte[] data, string folderName, string extension)
        {
            string folder = Path.Combine(this.resourceCenter.UserFolder, folderName);
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, guid + extension);
            File.WriteAllBytes(path, data);
            return path;
        }

        private void Raise(CbGeneric<string, string> handler, string a, string b)
        {
            if (handler != null)
            {
                handler(a, b);
            }
        }

        private class Received
        {
            public string SourceUserID;
            public ClientType ClientType;
            public int InformationType;
            public byte[] Info;
        }
    }
}
