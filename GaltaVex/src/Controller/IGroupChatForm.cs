using TalkBase;

namespace GaltaVex.Controller
{
    /// <summary>
    /// 群聊天窗体。
    /// </summary>
    public interface IGroupChatForm<TUser> : IChatForm<TUser> where TUser : IUser
    {
        void OnGroupChanged(GroupChangedType type, string operatorID, string userID);
    }
}
