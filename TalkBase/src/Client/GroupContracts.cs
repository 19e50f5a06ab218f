using System.Collections.Generic;

namespace TalkBase.Client
{
    public class CreateGroupContract
    {
        public string GroupID { get; set; }

        public string Name { get; set; }

        public string Announce { get; set; }

        /// <summary>
        /// 创建者之外的成员。
        /// </summary>
        public List<string> Members { get; set; } = new List<string>();

        public bool IsPrivate { get; set; }
    }

    /// <summary>
    /// 加群申请（RequesterID 申请加入 GroupID）及其处理结果（AccepterID 为处理者）。
    /// </summary>
    public class GroupRequestContract
    {
        public string GroupID { get; set; }

        public string RequesterID { get; set; }

        public string AccepterID { get; set; }

        public string Comment { get; set; }

        public bool Agree { get; set; }
    }

    public enum GroupAction
    {
        /// <summary>Members 为新的全部成员。</summary>
        Members,
        /// <summary>Name 与 Text（公告）。</summary>
        Info,
        /// <summary>Data 为群头像。</summary>
        HeadImage,
        /// <summary>Text 为直播地址（GroupBusinessInfo.StreamUrl）。</summary>
        LiveUrl,
        /// <summary>Flag：是否允许群成员之间私聊（GroupBusinessInfo.PersonalChatEnabled）。</summary>
        PrivateChat,
        /// <summary>Flag：全员禁言或解除。</summary>
        AllBan,
        /// <summary>禁言 TargetID Minutes 分钟（Text 为说明）；Minutes 为 0 时解除。</summary>
        Ban
    }

    /// <summary>
    /// 对群的一项修改（由 Action 指明用到的字段）。
    /// </summary>
    public class GroupContract
    {
        public GroupAction Action { get; set; }

        public string GroupID { get; set; }

        public string TargetID { get; set; }

        public string Name { get; set; }

        public string Text { get; set; }

        public bool Flag { get; set; }

        public double Minutes { get; set; }

        public List<string> Members { get; set; }

        public byte[] Data { get; set; }
    }

    /// <summary>
    /// 群的变化：OperatorID 使 TargetUserID（可为空）发生了 Type 的变化。
    /// </summary>
    public class GroupChangedContract
    {
        public string GroupID { get; set; }

        public GroupChangedType Type { get; set; }

        public string OperatorID { get; set; }

        public string TargetUserID { get; set; }
    }

    /// <summary>
    /// 群文件上传完成的通知：群ID与文件名（上传者为信息的发送者）。
    /// </summary>
    public class GroupFileUploadedContract
    {
        public string GroupID { get; set; }

        public string FileName { get; set; }
    }

    public class UserStateContract
    {
        public string UserID { get; set; }

        public UserState UserState { get; set; }
    }

    /// <summary>
    /// ResourceCenter.NoticeType：各种通知对应的信息类型。
    /// </summary>
    public class NoticeTypes
    {
        public int RequestAddFriend
        {
            get { return TalkBaseInfoTypes.FriendRequestHandled; }
        }

        public int RequestAddGroup
        {
            get { return TalkBaseInfoTypes.AddGroupRequestReceived; }
        }

        public int RequestGorupInvitor
        {
            get { return TalkBaseInfoTypes.GroupInvitationReceived; }
        }

        public int HandleGorupInvitor
        {
            get { return TalkBaseInfoTypes.GroupInvitationHandled; }
        }

        public int HandleAddGroupRequest
        {
            get { return TalkBaseInfoTypes.AddGroupRequestHandled; }
        }
    }
}
