using System.Collections.Generic;

namespace TalkBase.Client
{
    /// <summary>
    /// 客户端向服务器与其他用户发出的 TalkBase 操作：一对一聊天、好友与群组。
    /// </summary>
    public interface IClientOutter
    {
        #region 一对一聊天
        /// <summary>
        /// 发送个人名片（cardUserID 为名片上的用户）。
        /// </summary>
        ChatMessageRecord SendPersonCardMessage(string destUserID, string cardUserID);

        /// <summary>
        /// 把本地的一条消息转发给多个好友或群。
        /// </summary>
        void TransferMultMessage(List<string> destIDs, string msgID);

        /// <summary>
        /// 把一条记录（如通话记录）存入本地聊天记录。
        /// </summary>
        void StoreChatMessageRecord(string speakerID, ChatMessageRecord record);

        /// <summary>
        /// 向服务器取与好友（或群）的聊天记录中早于 guid 所指的本地记录的最近一批，按时间正序；guid 为空时为最近的一批。
        /// </summary>
        List<ChatMessageRecord> GetChatRecordList4Load(string friendOrGroupID, string guid);
        #endregion

        #region 好友
        bool IsInHisBlackList(string userID);

        void AddNotDisturb(string unitID);

        void RemoveNotDisturb(string unitID);

        void AddTopChat(string unitID);

        void RemoveTopChat(string unitID);
        #endregion

        #region 群组
        /// <summary>
        /// ID或名称包含 text 的群。
        /// </summary>
        List<IGroup> SearchGroupList(string text);

        void QuitGroup(string groupID);

        /// <summary>
        /// 解散群（群主或系统管理员）。
        /// </summary>
        void DeleteGroup(string groupID);

        void ChangeGroupHeadImage(string groupID, byte[] image);

        void ChangeIsPrivate(string groupID, bool isPrivate);

        void SetGroupAdmin(string groupID, string targetID, bool isAdd);

        /// <summary>
        /// 禁言群成员 minutes 分钟。
        /// </summary>
        void SetGroupBan4User(string groupID, string userID, string comment, double minutes);

        void RemoveGroupBan4User(string groupID, string userID);

        /// <summary>
        /// 全员禁言。
        /// </summary>
        void SetAllGroupBan(string groupID);

        void RemoveAllGroupBan(string groupID);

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

        void DeleteGroupBlacklist(int autoID);
        #endregion
    }
}
