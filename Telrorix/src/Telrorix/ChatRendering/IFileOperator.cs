namespace Telrorix.ChatRendering
{
    /// <summary>
    /// 文件消息框按钮的处理者（由使用者实现）。
    /// </summary>
    public interface IFileOperator
    {
        void OpenFile(string msgID);

        void OpenFolder(string msgID);

        void TurnOfflineSendFile(string originPath);
    }
}
