using GaltaVex.Controls;

namespace TalkBase.Client.Application
{
    /// <summary>
    /// 聊天窗体（好友、群、文件助手）：控制器管理的、显示在主窗体右侧的聊天控件。
    /// </summary>
    public interface IOwnerChatForm
    {
        /// <summary>
        /// 窗体所属单元的ID（文件助手为当前用户ID）。
        /// </summary>
        string ChatFormId();

        ChatPanel GetChatPanel();

        /// <summary>
        /// 显示到主窗体右侧。
        /// </summary>
        void ShowControl();

        /// <summary>
        /// 发送拖入的文件（图片作为图片消息发送）。
        /// </summary>
        void DropSendFiles(string filePath);

        void CaptureScreen(bool b);

        /// <summary>
        /// 控制器注销本窗体时调用：窗体解除它挂在全局对象（文件收发）上的事件处理器。
        /// </summary>
        void OnFormDeleted();
    }
}
