using System.Collections.Generic;

namespace TalkBase.Client
{
    /// <summary>
    /// TalkBase 客户端与服务器之间的信息类型（1000 至 1109）。
    /// Q = 向服务器的请求（Query），S = 发给服务器的单向通知，R = 经服务器转发给另一个用户的消息，N = 服务器发给客户端的通知。
    /// </summary>
    public static class TalkBaseInfoTypes
    {
        #region 请求（Q）
        /// <summary>Q：我自己（TUser，含好友分组、备注名、置顶与免打扰）。</summary>
        public const int GetMyself = 1001;
        /// <summary>Q：我的好友ID与我所在的群ID（ContactsContract）。</summary>
        public const int GetContacts = 1002;
        /// <summary>Q：List&lt;string&gt; 用户ID -> List&lt;TUser&gt;（从我的角度：备注名、在线状态）。</summary>
        public const int GetUsers = 1003;
        /// <summary>Q：List&lt;string&gt; 群ID -> List&lt;TGroup&gt;。</summary>
        public const int GetGroups = 1004;
        /// <summary>Q：组织架构 -> List&lt;TOrg&gt;。</summary>
        public const int GetOrgItems = 1005;
        /// <summary>Q：GetUserPageContract -> UserPage&lt;TUser&gt;。</summary>
        public const int SearchUserPage = 1006;
        /// <summary>Q：敏感词 -> List&lt;string&gt;。</summary>
        public const int GetSensitiveWords = 1007;
        /// <summary>Q：ChangeBaseInfoContract -> 我自己。</summary>
        public const int ChangeMyBaseInfo = 1010;
        /// <summary>Q：ChangeHeadImageContract -> 我自己。</summary>
        public const int ChangeMyHeadImage = 1011;
        /// <summary>Q：ChangePasswordContract -> Int32（ChangePasswordResult）。</summary>
        public const int ChangeMyPassword = 1012;
        /// <summary>Q：CommentNameContract -> 我自己。</summary>
        public const int ChangeUnitCommentName = 1013;
        /// <summary>Q：FriendCatalogContract -> 我自己。</summary>
        public const int ChangeFriendCatalog = 1014;
        /// <summary>Q：好友ID（UTF-8） -> 我自己。</summary>
        public const int RemoveFriend = 1015;
        /// <summary>Q：FriendRequestContract -> Int32（RequestAddFriendResult）。</summary>
        public const int RequestAddFriend = 1016;
        /// <summary>Q：FriendRequestContract（Agree 为处理结果） -> 我自己。</summary>
        public const int HandleAddFriendRequest = 1017;
        /// <summary>Q：bool（true 为收到的，false 为我发出的） -> AddFriendRequestPage。</summary>
        public const int GetAddFriendPage = 1018;
        /// <summary>Q：SetNotDisturbOrTopChatContract -> 我自己。</summary>
        public const int SetNotDisturb = 1019;
        /// <summary>Q：SetNotDisturbOrTopChatContract -> 我自己。</summary>
        public const int SetTopChat = 1020;
        /// <summary>Q：用户ID（UTF-8） -> bool：我是否在他的黑名单中。</summary>
        public const int IsInHisBlackList = 1021;

        /// <summary>Q：CreateGroupContract -> TGroup。</summary>
        public const int CreateGroup = 1070;
        /// <summary>Q：群ID（UTF-8） -> TGroup（没有该群时为空）。</summary>
        public const int SearchGroup = 1071;
        /// <summary>Q：文字（UTF-8） -> List&lt;TGroup&gt;：ID或名称包含它的群。</summary>
        public const int SearchGroupList = 1072;
        /// <summary>Q：GetGroupPageContract -> GroupPage&lt;TGroup&gt;。</summary>
        public const int SearchGroupPage = 1073;
        /// <summary>Q：GroupRequestContract -> Int32（JoinGroupResult）。</summary>
        public const int RequestAddGroup = 1074;
        /// <summary>Q：GroupRequestContract（Agree 为处理结果） -> TGroup。</summary>
        public const int HandleAddGroupRequest = 1075;
        /// <summary>Q：bool（true 为我处理的，false 为我发出的） -> AddGroupRequestPage。</summary>
        public const int GetAddGroupPage = 1076;
        /// <summary>Q：群ID（UTF-8） -> 无。</summary>
        public const int QuitGroup = 1079;
        /// <summary>Q：群ID（UTF-8） -> 无。</summary>
        public const int DeleteGroup = 1080;
        /// <summary>Q：GroupContract -> TGroup。</summary>
        public const int ChangeGroup = 1081;
        /// <summary>Q：SetGroupAdminContract -> TGroup。</summary>
        public const int SetGroupAdmin = 1082;
        /// <summary>Q：SetGroupIsPrivateContract -> TGroup。</summary>
        public const int SetGroupIsPrivate = 1083;
        /// <summary>Q：UpdateMemberNicknameContract -> TGroup。</summary>
        public const int UpdateMemberNickname = 1084;
        /// <summary>Q：群ID（UTF-8） -> List&lt;GroupBan&gt;（未到期的）。</summary>
        public const int GetGroupBans4Group = 1085;
        /// <summary>Q：-> List&lt;OrayGroupBlacklist&gt;（我所在的群的，以及我被列入的）。</summary>
        public const int GetAllGroupBlacklist = 1086;
        /// <summary>Q：OrayGroupBlacklist -> Int32（AutoID）。</summary>
        public const int AddGroupBlacklist = 1087;
        /// <summary>Q：Int32（AutoID） -> 无。</summary>
        public const int DeleteGroupBlacklist = 1088;
        /// <summary>Q（管理员）：TOrg -> 无。</summary>
        public const int AddOrgItem = 1089;
        /// <summary>Q（管理员）：TOrg -> 无。</summary>
        public const int UpdateOrgItem = 1090;
        /// <summary>Q（管理员）：部门ID（UTF-8） -> 无。</summary>
        public const int DeleteOrgItem = 1091;
        /// <summary>Q（管理员）：UserStateContract -> 无。</summary>
        public const int ChangeUserState4Admin = 1092;
        /// <summary>Q：Report -> Int32（AutoID）。</summary>
        public const int AddReport = 1093;
        /// <summary>Q（管理员）：GetReportPageContract -> List&lt;Report&gt;。</summary>
        public const int GetReportPage = 1094;
        /// <summary>Q（管理员）：HandleReportContract -> 无。</summary>
        public const int HandleReport = 1095;
        /// <summary>Q：ChatMessageRecord（AudienceID 为好友或群ID，OccureTime 为界） -> List&lt;ChatMessageRecord&gt;：服务器转发过的、早于该时间的最近一批记录，按时间正序。</summary>
        public const int GetChatRecordList4Load = 1109;
        /// <summary>Q：消息GUID（UTF-8） -> 服务器转发过的该图片或语音消息的数据，没有时为空。</summary>
        public const int GetChatMedia = 1110;
        #endregion

        #region 单向通知（S）
        /// <summary>S：Int32（UserStatus），服务器转告在线的好友。</summary>
        public const int ChangeMyStatus = 1030;
        #endregion

        #region 转发给另一个用户（R）
        /// <summary>R：ChatMessageRecord（文字、名片、通话记录）。</summary>
        public const int ChatMessage = 1040;
        /// <summary>R：MultiMediaChatMessageContract（图片）。</summary>
        public const int ImageMessage = 1041;
        /// <summary>R：MultiMediaChatMessageContract（语音消息）。</summary>
        public const int AudioMessage = 1042;
        /// <summary>R：SnapchatMessageRead（阅后即焚已读回执）。</summary>
        public const int SnapchatRead = 1043;
        /// <summary>R：消息GUID（UTF-8），撤回。</summary>
        public const int Recall = 1044;
        /// <summary>R：MediaCommunicateContract（音视频通话等信令）。</summary>
        public const int MediaCommunicate = 1045;
        /// <summary>R：MissMediaCallContract（未接通话）。</summary>
        public const int MissMediaCall = 1046;
        /// <summary>S：ChatMessageRecord（AudienceID 为群ID），服务器以同一类型转给每个成员（离线的在其下次登录时）。</summary>
        public const int GroupChatMessage = 1096;
        /// <summary>S：MultiMediaChatMessageContract（Accepter 为群ID），服务器以 ImageMessage 转给每个成员。</summary>
        public const int GroupImageMessage = 1097;
        /// <summary>S：MultiMediaChatMessageContract（Accepter 为群ID），服务器以 AudioMessage 转给每个成员。</summary>
        public const int GroupAudioMessage = 1098;
        /// <summary>S：ChatMessageRecord（AudienceID 为群ID，GUID 为撤回的消息），服务器以同一类型转给每个成员。</summary>
        public const int GroupRecall = 1105;
        #endregion

        #region 服务器的通知（N）
        /// <summary>N：UserStatusContract，好友的在线状态变了。</summary>
        public const int UserStatusChanged = 1060;
        /// <summary>N：用户ID（UTF-8），该用户的资料变了。</summary>
        public const int UserInfoChanged = 1061;
        /// <summary>N：FriendRequestContract，收到加好友请求。</summary>
        public const int FriendRequestReceived = 1062;
        /// <summary>N：FriendRequestContract，我发出的请求被处理了。</summary>
        public const int FriendRequestHandled = 1063;
        /// <summary>N：好友ID（UTF-8），对方把我从好友中删除了。</summary>
        public const int FriendRemoved = 1064;
        /// <summary>N：GroupChangedContract，我所在（或刚离开）的群变了。</summary>
        public const int GroupChanged = 1099;
        /// <summary>N：GroupRequestContract，有人申请加入我管理的群。</summary>
        public const int AddGroupRequestReceived = 1100;
        /// <summary>N：GroupRequestContract，我的加群申请被处理了。</summary>
        public const int AddGroupRequestHandled = 1101;
        /// <summary>有人邀请我入群（ResourceCenter.NoticeType 的编号；应用不发入群邀请，服务器也不发此通知）。</summary>
        public const int GroupInvitationReceived = 1102;
        /// <summary>我发出的入群邀请被处理了（同上，只是编号）。</summary>
        public const int GroupInvitationHandled = 1103;
        /// <summary>N：部门ID（UTF-8），组织架构中该项被增、改或删了。</summary>
        public const int OrgItemChanged = 1104;
        /// <summary>N：GroupFileUploadedContract，群里另一成员（信息的发送者）上传的群文件已存入群的网盘目录。</summary>
        public const int GroupFileUploaded = 1106;
        #endregion

        private static readonly HashSet<int> all = new HashSet<int>
        {
            GetMyself, GetContacts, GetUsers, GetGroups, GetOrgItems, SearchUserPage, GetSensitiveWords, ChangeMyBaseInfo, ChangeMyHeadImage,
            ChangeMyPassword, ChangeUnitCommentName, ChangeFriendCatalog, RemoveFriend, RequestAddFriend, HandleAddFriendRequest, GetAddFriendPage,
            SetNotDisturb, SetTopChat, IsInHisBlackList, ChangeMyStatus, ChatMessage, ImageMessage, AudioMessage, SnapchatRead, Recall,
            MediaCommunicate, MissMediaCall, UserStatusChanged, UserInfoChanged, FriendRequestReceived, FriendRequestHandled, FriendRemoved,
            CreateGroup, SearchGroup, SearchGroupList, SearchGroupPage, RequestAddGroup, HandleAddGroupRequest, GetAddGroupPage,
            QuitGroup, DeleteGroup, ChangeGroup, SetGroupAdmin, SetGroupIsPrivate, UpdateMemberNickname, GetGroupBans4Group,
            GetAllGroupBlacklist, AddGroupBlacklist, DeleteGroupBlacklist, AddOrgItem, UpdateOrgItem, DeleteOrgItem, ChangeUserState4Admin, AddReport,
            GetReportPage, HandleReport, GetChatRecordList4Load, GetChatMedia, GroupChatMessage, GroupImageMessage, GroupAudioMessage, GroupRecall, GroupChanged, AddGroupRequestReceived,
            AddGroupRequestHandled, OrgItemChanged, GroupFileUploaded
        };

        public static bool Contains(int informationType)
        {
            return all.Contains(informationType);
        }
    }
}
