using System.Collections.Generic;
using System.Drawing;

namespace TalkBase.Client
{
    /// <summary>
    /// 客户端向服务器与其他用户发出的 TalkBase 操作：一对一聊天、好友、我的资料与状态、群组、组织架构、举报与管理。
    /// </summary>
    public interface IClientOutter
    {
        #region 一对一聊天
        /// <summary>
        /// 发送文字（含表情）消息；返回已存入本地聊天记录的记录。isTransfered 为转发的消息。
        /// </summary>
        ChatMessageRecord SendChatMessage(string destUserID, ChatBoxContent2 content, bool isSnapchat, IQuoteMessage quote, bool isTransfered);

        ChatMessageRecord SendImageMessage(string destUserID, string imagePath, bool isSnapchat, IQuoteMessage quote);

        ChatMessageRecord SendImageMessage(string destUserID, Bitmap image, bool isSnapchat, IQuoteMessage quote);

        /// <summary>
        /// 发送语音消息（OMCS 的 AudioMessage）：其序列化数据存为文件，记录的 SourceFileUrl 指向它；guid 为记录的GUID。
        /// </summary>
        ChatMessageRecord SendAudioMessage<TAudio>(string destUserID, TAudio audioMessage, string guid);

        /// <summary>
        /// 发送个人名片（cardUserID 为名片上的用户）。
        /// </summary>
        ChatMessageRecord SendPersonCardMessage(string destUserID, string cardUserID);

        /// <summary>
        /// 把本地的一条消息转发给多个好友或群。
        /// </summary>
        void TransferMultMessage(List<string> destIDs, string msgID);

        /// <summary>
        /// 阅后即焚消息已读：通知发送者，双方都删除该记录。
        /// </summary>
        void SendSnapchatReadMessage(SnapchatMessageRead read);

        /// <summary>
        /// 撤回发给好友（或群）的消息：双方（群的每个成员）都删除该记录。
        /// </summary>
        void RecallMessage(string destUserID, string msgID);

        /// <summary>
        /// 音视频通话、远程桌面等的信令。
        /// </summary>
        void SendMediaCommunicate(string destUserID, CommunicateMediaType mediaType, CommunicateType communicateType, string tag);

        /// <summary>
        /// 对方未接听：双方都记下未接通话记录。
        /// </summary>
        void SendMissMediaCall(string destUserID, CommunicateMediaType mediaType, bool isGroup);

        /// <summary>
        /// 把一条记录（如通话记录）存入本地聊天记录。
        /// </summary>
        void StoreChatMessageRecord(string speakerID, ChatMessageRecord record);

        /// <summary>
        /// 向服务器取与好友（或群）的聊天记录中早于 guid 所指的本地记录的最近一批，按时间正序；guid 为空时为最近的一批。
        /// </summary>
        List<ChatMessageRecord> GetChatRecordList4Load(string friendOrGroupID, string guid);

        /// <summary>
        /// 处理登录前（离线期间）收到的消息，完成后触发 ClientGlobalCache.OfflineChatMessageSendCompleted。
        /// </summary>
        void RequestOfflineMessages();
        #endregion

        #region 好友
        RequestAddFriendResult RequestAddFriend(string accepterID, string comment, string catalogName);

        /// <summary>
        /// 处理收到的加好友请求；同意时把请求者放入 catalogName 分组。
        /// </summary>
        void HandleAddFriendRequest(string requesterID, bool agree, string catalogName);

        /// <summary>
        /// 加好友的请求：received 为 true 时是我收到的，否则是我发出的。
        /// </summary>
        EvteMex.AddFriendRequestPage GetAddFriendPage(bool received);

        void RemoveFriend(string friendID);

        bool IsInHisBlackList(string userID);

        void AddFriendCatalog(string catalog);

        void RemoveFriendCatalog(string catalog);

        void ChangeFriendCatalogName(string oldName, string newName, bool isMerge);

        void MoveFriendCatalog(string friendID, string oldCatalog, string newCatalog);

        void ChangeUnitCommentName(string unitID, string commentName);

        void AddNotDisturb(string unitID);

        void RemoveNotDisturb(string unitID);

        void AddTopChat(string unitID);

        void RemoveTopChat(string unitID);

        void DeleteSelfNotDisurb(string unitID);

        void DeleteSelfTopChat(string unitID);
        #endregion

        #region 我的资料与状态
        void ChangeMyBaseInfo(string name, string signature, string orgID, string position);

        /// <summary>
        /// customImage 为 null 时使用系统头像 headImageIndex。
        /// </summary>
        void ChangeMyHeadImage(int headImageIndex, byte[] customImage);

        ChangePasswordResult ChangeMyPassword(string oldPasswordMD5, string newPasswordMD5);

        /// <summary>
        /// 改变在线状态，服务器告知在线的好友。
        /// </summary>
        void ChangeMyStatus(UserStatus status);

        bool IsRegisteSensitiveWord(string text);
        #endregion

        #region 群组
        /// <summary>
        /// 创建群（我为创建者），members 为其他成员；创建后放入缓存。
        /// </summary>
        void CreateGroup(string groupID, string name, string announce, List<string> members, bool isPrivate);

        /// <summary>
        /// 从服务器查找群；没有该群时返回 null。
        /// </summary>
        IGroup SearchGroup(string groupID);

        /// <summary>
        /// ID或名称包含 text 的群。
        /// </summary>
        List<IGroup> SearchGroupList(string text);

        /// <summary>
        /// 申请加入群，由群主与群管理员处理。
        /// </summary>
        JoinGroupResult RequestAddGroup(string groupID, string comment);

        /// <summary>
        /// 处理加群申请（我为群主或群管理员）；同意时申请者成为成员。
        /// </summary>
        void HandleAddGroupRequest(string requesterID, string groupID, bool agree);

        /// <summary>
        /// 加群的申请：received 为 true 时是我（群主或群管理员）收到的，否则是我发出的。
        /// </summary>
        EvteMex.AddGroupRequestPage GetAddGroupPage(bool received);

        void QuitGroup(string groupID);

        /// <summary>
        /// 解散群（群主或系统管理员）。
        /// </summary>
        void DeleteGroup(string groupID);

        /// <summary>
        /// 以新的全部成员替换群成员。
        /// </summary>
        void ChangeGroupMembers(string groupID, List<string> newMemberList);

        /// <summary>
        /// 群名称与群公告。
        /// </summary>
        void ChangeGroupInfo(string groupID, string name, string announce);

        void ChangeGroupHeadImage(string groupID, byte[] image);

        /// <summary>
        /// 同 ChangeGroupHeadImage。
        /// </summary>
        void GetBitMap(string groupID, byte[] image);

        /// <summary>
        /// 群的直播地址（GroupBusinessInfo.StreamUrl）。
        /// </summary>
        void ChangeGroupLiveUrl(string groupID, string url);

        void ChangeIsPrivate(string groupID, bool isPrivate);

        /// <summary>
        /// 是否允许群成员之间私聊（GroupBusinessInfo.PersonalChatEnabled）。
        /// </summary>
        void NoticeGroupPrivateChat(string groupID, bool enabled);

        void SetGroupAdmin(string groupID, string targetID, bool isAdd);

        void ManegeGroupAdmin(string groupID, string targetID, bool isAdd);

        /// <summary>
        /// 禁言群成员 minutes 分钟。
        /// </summary>
        void SetGroupBan4User(string groupID, string userID, string comment, double minutes);

        /// <summary>
        /// minutes 大于 0 时禁言，否则解除禁言。
        /// </summary>
        void ManegeGroupBanned(string groupID, string userID, string comment = "", double minutes = 0);

        void RemoveGroupBan4User(string groupID, string userID);

        /// <summary>
        /// 全员禁言。
        /// </summary>
        void SetAllGroupBan(string groupID);

        void RemoveAllGroupBan(string groupID);

        /// <summary>
        /// 同 SetAllGroupBan。
        /// </summary>
        void ContinueBanned(string groupID);

        /// <summary>
        /// 同 RemoveAllGroupBan。
        /// </summary>
        void StopBanned(string groupID);

        /// <summary>
        /// 该群是否全员禁言（从服务器重新取该群）。
        /// </summary>
        bool ExistAllGroupBan(string groupID);

        /// <summary>
        /// 该群中未到期的禁言。
        /// </summary>
        List<EvteMex.GroupBan> GetGroupBans4Group(string groupID);

        /// <summary>
        /// 我所在的群的黑名单，以及我被列入的黑名单。
        /// </summary>
        List<EvteMex.OrayGroupBlacklist> GetAllGroupBlacklist();

        /// <summary>
        /// 列入群黑名单；服务器分配的 AutoID 写回 blacklist。
        /// </summary>
        void AddGroupBlacklist(EvteMex.OrayGroupBlacklist blacklist);

        void DeleteGroupBlacklist(int autoID);

        /// <summary>
        /// 同 DeleteGroupBlacklist。
        /// </summary>
        void RemoveBanSomebody(int autoID);

        void UpdateMemberNickname(string groupID, string memberID, string nickname);

        /// <summary>
        /// 群聊文字消息（atMemberIDs 为被@的成员，逗号分隔）；经服务器发给每个成员，并存入本地聊天记录。
        /// </summary>
        ChatMessageRecord SendGroupChatMessage(string groupID, ChatBoxContent2 content, string atMemberIDs, IQuoteMessage quote, bool isTransfered);

        ChatMessageRecord SendGroupImageMessage(string groupID, string imagePath);

        ChatMessageRecord SendGroupImageMessage(string groupID, Bitmap image);

        ChatMessageRecord SendGroupAudioMessage<TAudio>(string groupID, TAudio audioMessage, string guid);

        /// <summary>
        /// 加载完成后调用：上次退出时未完成的文件传送标为中断，使其可以重试。
        /// </summary>
        void AllowRetryDownloads();
        #endregion

        #region 组织架构、举报与管理
        /// <summary>
        /// 删除部门（管理员）。
        /// </summary>
        void DeleteOrgItem(string orgID);

        /// <summary>
        /// 管理员改变用户的状态（冻结、停用、恢复正常）；冻结或停用的用户被迫下线且不能登录。
        /// </summary>
        void ChangeUserState4Admin(string userID, UserState state);

        /// <summary>
        /// 举报；服务器分配的 AutoID 写回 report。
        /// </summary>
        void AddReport(EvteMex.Report report);

        /// <summary>
        /// 全部举报：未处理的在前（管理员）。
        /// </summary>
        List<EvteMex.Report> GetAllReports();

        /// <summary>
        /// 处理举报（管理员），handleResult 为处理结果。
        /// </summary>
        void HandleReport(int autoID, string handleResult);
        #endregion
    }
}
