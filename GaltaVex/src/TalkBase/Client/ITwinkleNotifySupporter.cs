using System.Drawing;

namespace TalkBase.Client
{
    /// <summary>
    /// 托盘图标闪烁所需的信息：图标，以及某单元的消息是否需要闪烁（其聊天窗口不是当前窗口时）。
    /// </summary>
    public interface ITwinkleNotifySupporter
    {
        void PlayAudioAsyn();
        Icon GetHeadIcon(string userID);
        Icon Icon64 { get; }
        Icon NoneIcon64 { get; }
        Icon GroupIcon { get; }
        Icon GetStatusIcon(UserStatus status);
        bool NeedTwinkle4User(string userID);
        bool NeedTwinkle4Group(string groupID);
        bool NeedTwinkle4Org(string orgID);
        bool NeedTwinkle4AddFriendNotify();
    }
}
