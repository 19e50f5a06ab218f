using System.Collections.Generic;

namespace TalkBase.Client
{
    /// <summary>
    /// TalkBase 客户端与服务器之间的信息类型（1000 至 1099）。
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
        #endregion

        private static readonly HashSet<int> all = new HashSet<int>
        {
            GetMyself, GetContacts, GetUsers, GetGroups, GetOrgItems, SearchUserPage, GetSensitiveWords, ChangeMyBaseInfo, ChangeMyHeadImage,
            ChangeMyPassword, ChangeUnitCommentName, ChangeFriendCatalog, RemoveFriend, RequestAddFriend, HandleAddFriendRequest, GetAddFriendPage,
            SetNotDisturb, SetTopChat, IsInHisBlackList, ChangeMyStatus, ChatMessage, ImageMessage, AudioMessage, SnapchatRead, Recall,
            MediaCommunicate, MissMediaCall, UserStatusChanged, UserInfoChanged, FriendRequestReceived, FriendRequestHandled, FriendRemoved
        };

        public static bool Contains(int informationType)
        {
            return all.Contains(informationType);
        }
    }
}
