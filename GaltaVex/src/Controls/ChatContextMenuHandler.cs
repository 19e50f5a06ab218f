namespace GaltaVex.Controls
{
    /// <summary>
    /// 消息右键菜单（ChatContextMenu）的处理者。
    /// </summary>
    interface ChatContextMenuHandler
    {
        void OnCopy();

        void OnQuote();

        void OnForwarding();

        void onSaveCopyAs();

        void OnDelete();

        void OnRecall();
    }
}
