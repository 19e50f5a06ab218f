/*
 * Per-group business settings: a stream URL that starts empty and a switch for member-to-member
 * chat that starts off.
 */
using ESBasic.ObjectManagement;

namespace TalkBase
{
    /// <summary>
    /// 群组的业务信息，包括视频流，个人群聊开关
    /// </summary>
    public class GroupBusinessInfo
    {
        public string StreamUrl { get; set; } = string.Empty;

        /// <summary>
        /// 是否开启群成员之间的聊天功能
        /// </summary>
        public bool PersonalChatEnabled { get; set; } = false;
    }
}
