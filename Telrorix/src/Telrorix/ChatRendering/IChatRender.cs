using System;
using System.Drawing;
using ESPlus.Application.FileTransfering;
using ESPlus.FileTransceiver;

namespace Telrorix.ChatRendering
{
    /// <summary>
    /// 聊天内容渲染器：管理聊天项的布局、绘制与鼠标交互。由 ChatRenderFactory 创建。
    /// </summary>
    public interface IChatRender : IDisposable
    {
        event Action<string, string> CardClicked;
        event Action<string> CommunicateClicked;
        event Action<string> SnapClicked;
        event Action<string, object> ImageClicked;
        event Action<string, object> AudioMessageClicked;
        event Action<Point, ChatMessageType, string> ContextMenuCalled;
        event Action<string> HeadImageClicked;

        void Initialize(ISysRender render, IRenderDataProvider provider, IChatControl ctrl, string myID, string destID, bool isGroup);

        void RegisterFileController(IFileController4Render fileController, Func<ITransferingProject, bool> filter, IFileOperator fileOperator);

        void Render(object drawingContext);

        void AddChatItemImage(string msgID, string userID, object image, Size imgSize, bool isRead, ESFramework.IProgressObserverable observerable = null, int? index = null);

        void AddChatItemText(string msgID, string userID, string text, bool isRead, ReferencedChatMessage referenced = null, Color? textColor = null, int? index = null);

        void AddChatItemMedia(string msgID, string userID, string duration, bool isAudioCommunicate, int? index = null);

        void AddChatItemCard(string msgID, string userID, string cardUserID, int? index = null);

        void AddChatItemSnap(string msgID, string userID, int? index = null);

        void AddChatItemAudio(string msgID, string userID, int audioMessageSecs, object audioMessage, int? index = null);

        void AddChatItemSystemMessage(string msg, int? index = null);

        void AddChatItemTime(DateTime dt, int? index = null);

        void AddChatItemFile(string msgID, string userID, string fileName, ulong fileSize, FileTransState state, int? index = null, bool offline = true);

        void RecallChatMessage(string msgID, string operatorName);

        void StartPlayAudioMessageAnimation(string msgID);

        void StopPlayAudioMessageAnimation(string msgID = null);

        bool IsPlayingAudioMessageAnimation(string msgID);

        /// <summary>
        /// 删除消息，及紧挨在它前面的时间项。
        /// </summary>
        void RemoveChatMessage(string msgID);

        /// <summary>
        /// 只删除该消息项（及其引用块）。
        /// </summary>
        void RemoveChatItem(string msgID);

        /// <summary>
        /// 清空所有聊天项。
        /// </summary>
        void ClearAll();

        string GetSelectedText();
    }
}
