using TalkBase;

namespace GaltaVex.Controller
{
    /// <summary>
    /// 好友与群聊天窗体共有的：用户信息、状态与备注名的变化。
    /// </summary>
    public interface IChatForm<TUser> where TUser : IUser
    {
        void FriendInfoChanged(TUser user);

        void FriendStateChanged(string friendID, UserStatus newStatus);

        void MyInfoChanged(TUser my);

        void UnitCommentNameChanged(IUnit unit);
    }
}
