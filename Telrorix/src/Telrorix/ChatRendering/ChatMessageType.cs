namespace Telrorix.ChatRendering
{
    /// <summary>
    /// 聊天消息的类型。
    /// </summary>
    public enum ChatMessageType
    {
        TextEmotion = 0,
        Image,
        File,
        System,
        Gif,
        AudioMessage,
        Card,
        Media,
        Snap,
        Referenced,
        Text,
        PlainText,
        Img
    }

    /// <summary>
    /// 文件消息框上的按钮。
    /// </summary>
    public enum FileBoxButtonType
    {
        Open = 0,
        OpenFolder,
        Cancel,
        Accept,
        Reject,
        TurnOffline
    }
}
