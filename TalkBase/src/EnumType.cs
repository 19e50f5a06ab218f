 
/*
 * Declares the enumerations the chat base layer passes around: unit kinds, user and presence
 * states, outcomes of registration, password, phone and group operations, SMS code purposes,
 * request and notification kinds, group change kinds and chat-record query scopes. Most members
 * take implicit values counting up from zero, so reordering them changes their numbers. UserStatus
 * starts at 2 and ChatMsgType sets File to 2 explicitly.
 */
using Telrorix.ChatRendering;

namespace TalkBase
{   
    public enum UnitType
    {
        User, 
        Group, 
        Org
    }
   

   
    public enum UserState
    {
        /// <summary>
        /// Each state carries an ESBasic.EnumDescription attribute whose text is the label shown
        /// for it.
        /// </summary>
        [ESBasic.EnumDescription("正常")]
        Normal,

        [ESBasic.EnumDescription("冻结")]
        Frozen,

        [ESBasic.EnumDescription("禁言")]
        NoSpeaking,

        [ESBasic.EnumDescription("停用")]
        StopUsing
    }
   
    public enum JoinGroupResult
    {
        Succeed,
        GroupNotExist,        
    }
   
    
    public enum SendSmsCodeResult
    {
       Succeed,
       Error,           
    }
    public enum RequsetType
    {
        Request,
        Agree,
        Reject
     }

    public enum NotifyType
    {
        User,
        Group,
        MySelfRequstFriend
    }
    public enum RegisterResult
    {
        Succeed,//注册成功
        Existed,//ID已经被注册
        Error,//出错
        IdIsLuckNumber,//注册失败，这个号码是靓号，非常抱歉
        SmsCodeError,//注册失败，vcode错误
        SmsCodeExpired,//注册失败，vcode过期了
        PhoneExisted,//注册失败，这个号码已经被注册了
        PhoneBindExceedMaxNumber,//注册失败，这个手机已经绑定账号超过最大数量
        ContainsSensitiveWords,//注册失败，该账户包含敏感词
        AddingOverRange//注册失败，用户数量已达上限
    }
    /// <summary>
    /// Error comes first, so an unset ResetPasswordResult (value 0) reads as Error. RegisterResult
    /// is the other way round: its 0 is Succeed.
    /// </summary>
    public enum ResetPasswordResult
    {
        Error,
        Succeed,
        UserNotExist,
        SmsCodeError,
        SmsCodeExpired,
    }

    public enum SmsCodeType
    {
       Register,
       ResetPassword,
       UnbindPhone,
       ChangePhone,
       DismissGroup,
       FindID,/*找回呢称*/
       BindPhone,
    }   

    /// <summary>
    /// Values run from 2 to 7 with no member at 0, so default(UserStatus) matches no named status.
    /// </summary>
    public enum UserStatus
    {
        Online = 2,
        Away = 3,
        Busy = 4,
        DontDisturb = 5,
        OffLine = 6,
        Hide = 7
    }

}

namespace TalkBase
{
    public enum GroupType
    {
        Normal,
        Enterprise
    }

    /// <summary>
    /// 查询聊天记录的时间范围：全部、最近一周（7天）、一个月（31天）、三个月（91天）。
    /// </summary>
    public enum ChatRecordTimeScope
    {
        All,
        RecentWeek,
        RecentMonth,
        Recent3Month
    }

    public enum CommunicateMediaType
    {
        Audio,
        Video,
        Text,
        File,
        HelpMode,
        ControlMode,
        ASK_GV_FORM
    }

    public enum CommunicateType
    {
        /// <summary>
        /// DEFAULT is 0, so an unassigned CommunicateType reads as DEFAULT rather than as a
        /// request.
        /// </summary>
        DEFAULT,
        Request,
        Agree,
        Reject,
        Terminate
    }

    public enum GroupChangedType
    {
        MemberInfoChanged,
        SomeoneBePulledIn,
        SomeoneBeRemoved,
        GroupInfoChanged,
        MyselfBeRemoved,
        GroupDeleted,
        SomeoneQuit,
        SomeoneJoin,
        MemberDeleted
    }

    /// <summary>
    /// 聊天记录的消息类型（ChatMessageRecord.ChatMessageType）。
    /// </summary>
    public enum ChatMsgType
    {
        File = 2
    }

    public enum ChangePasswordResult
    {
        Success,
        OldPasswordWrong
    }

    public enum ChangePhoneResult
    {
        SUCCESS,
        SmsCodeError
    }

    public enum RegisterMode
    {
        account,
        phone
    }
}
