using TalkBase;

namespace GaltaVex.Controller
{
    /// <summary>
    /// 文件助手（与自己的其它设备之间的会话）。
    /// </summary>
    public interface IFileAssistantForm
    {
        void HandleChatMessage(ChatMessageRecord record, bool isOthetClient);
    }
}
