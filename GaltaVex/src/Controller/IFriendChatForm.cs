using ESFramework;
using TalkBase;
using TalkBase.Client.Application;

namespace GaltaVex.Controller
{
    /// <summary>
    /// 与好友聊天的窗体。
    /// </summary>
    public interface IFriendChatForm<TUser> : IChatForm<TUser>, IOwnerChatForm where TUser : IUser
    {
        void HandleChatMessage(ChatMessageRecord record);

        void HandleSnapchatRead(string messageID);

        void HandleMediaCommunicate(ClientType sourceClientType, CommunicateMediaType mediaType, CommunicateType communicateType, string tag);

        void HandleFriendAddedNotify();

        void OnRemovedFromFriend();
    }
}
