/*
 * Adds to the chat record store a paged, fuzzy-filtered listing of records across all
 * conversations.
 */
namespace TalkBase
{
    public interface ISqliteChatRecordPersister : IChatRecordPersister, IChatRecordGetter
    {
        ChatRecordPage GetAllChatRecordPage(int pageSize, int pageIndex, string fuzzyCharacter);

        // 隐藏主界面的消息（但其依然保留在消息盒子中）
        void SetChatRecordNoDisplay(string msgGuid);

        //更改传送文件的状态
        void UpdateRecordFileTransState(string guid, Telrorix.ChatRendering.FileTransState state);
    }
}
