using System;

namespace EvteMex.Controls
{
    /// <summary>
    /// 气泡的发送者信息。
    /// </summary>
    public class ChatInfo
    {
        public string MsgID { get; set; }

        public string UserID { get; set; }

        public string DisplayName { get; set; }

        /// <summary>
        /// 头像（ImageSource）。
        /// </summary>
        public object HeadImg { get; set; }

        public bool IsMe { get; set; }

        public DateTime OccurTime { get; set; }

        public SenderShowType SenderShowType { get; set; }
    }

    /// <summary>
    /// 发送者在气泡旁的显示方式。
    /// </summary>
    public enum SenderShowType
    {
        /// <summary>
        /// 只显示头像。
        /// </summary>
        Head = 0,

        /// <summary>
        /// 显示头像和名字（群聊中他人的消息）。
        /// </summary>
        HeadAndName
    }

    /// <summary>
    /// 聊天记录框显示的记录种类。
    /// </summary>
    public enum ChatOrRecordtype
    {
        Text = 0,
        File
    }

    /// <summary>
    /// 气泡中文字的汇总（复制、转发时用）。
    /// </summary>
    public class DrawTextAttribute
    {
        public string Text { get; set; }
    }

    /// <summary>
    /// 名片消息。
    /// </summary>
    public class PersonCardModel
    {
        public string CardID { get; set; }

        public string UserID { get; set; }

        public string NickName { get; set; }

        public System.Windows.Media.ImageSource CardImage { get; set; }
    }
}
