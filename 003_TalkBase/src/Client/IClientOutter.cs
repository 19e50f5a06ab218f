using System.Collections.Generic;
using System.Drawing;

namespace TalkBase.Client
{
    /// <summary>
    /// 客户端向服务器与其他用户发出的 TalkBase 操作：一对一聊天、好友、我的资料与状态。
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
        /// 把本地的一条消息转发给多个好友。
        /// </summary>
        void TransferMultMessage(List<string> destIDs, string msgID);

        /// <summary>
        /// 阅后即焚消息已读：通知发送者，双方都删除该记录。
        /// </summary>
        void SendSnapchatReadMessage(SnapchatMessageRead read);

        /// <summary>
        /// 撤回发给好友的消息：双方都删除该记录。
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
    }
}
