using System.Collections.Generic;

namespace TalkBase.Client
{
    /// <summary>
    /// 我的好友ID（各分组的全部）、我所在的群ID与组织架构中的用户。
    /// </summary>
    public class ContactsContract
    {
        public List<string> FriendIDs { get; set; } = new List<string>();

        public List<string> GroupIDs { get; set; } = new List<string>();

        /// <summary>
        /// 启用组织架构时，组织架构中的全部用户。
        /// </summary>
        public List<string> OrgUserIDs { get; set; } = new List<string>();
    }

    public class ChangeBaseInfoContract
    {
        public string Name { get; set; }

        public string Signature { get; set; }

        public string OrgID { get; set; }

        public string Position { get; set; }
    }

    public class ChangeHeadImageContract
    {
        public int HeadImageIndex { get; set; }

        /// <summary>
        /// 自定义头像；为 null 时使用系统头像 HeadImageIndex。
        /// </summary>
        public byte[] HeadImage { get; set; }
    }

    public class ChangePasswordContract
    {
        public string OldPasswordMD5 { get; set; }

        public string NewPasswordMD5 { get; set; }
    }

    /// <summary>
    /// 为好友（或群）设置备注名；空串为取消备注。
    /// </summary>
    public class CommentNameContract
    {
        public string UnitID { get; set; }

        public string CommentName { get; set; }
    }

    public enum FriendCatalogAction
    {
        Add,
        Remove,
        Rename,
        Move
    }

    /// <summary>
    /// 好友分组的增、删、改名，以及把好友移到另一个分组。
    /// </summary>
    public class FriendCatalogContract
    {
        public FriendCatalogAction Action { get; set; }

        public string FriendID { get; set; }

        public string OldName { get; set; }

        public string NewName { get; set; }

        /// <summary>
        /// 改名时新名称已存在：为 true 则并入该分组。
        /// </summary>
        public bool IsMerge { get; set; }
    }

    /// <summary>
    /// 加好友的请求及其处理结果。
    /// </summary>
    public class FriendRequestContract
    {
        public string RequesterID { get; set; }

        public string AccepterID { get; set; }

        public string Comment { get; set; }

        /// <summary>
        /// 请求时为请求者放对方的分组，处理时为接收者放请求者的分组。
        /// </summary>
        public string CatalogName { get; set; }

        public bool Agree { get; set; }
    }

    public enum RequestAddFriendResult
    {
        Succeed,
        UserNotExist,
        IsFriend,
        InHisBlackList
    }

    public class UserStatusContract
    {
        public string UserID { get; set; }

        public UserStatus UserStatus { get; set; }
    }

    /// <summary>
    /// 音视频通话、远程桌面、远程磁盘的信令。
    /// </summary>
    public class MediaCommunicateContract
    {
        public CommunicateMediaType MediaType { get; set; }

        public CommunicateType CommunicateType { get; set; }

        public string Tag { get; set; }
    }
}
