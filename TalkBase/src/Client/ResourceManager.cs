namespace TalkBase.Client
{
    /// <summary>
    /// 聊天窗口中对好友、置顶与免打扰、群的操作。
    /// </summary>
    public class ResourceManager<TUser, TGroup, TOrg>
        where TUser : class, IUser, new()
        where TGroup : IGroup, new()
        where TOrg : IOrgItem, new()
    {
        private readonly ResourceCenter<TUser, TGroup, TOrg> resourceCenter;

        internal ResourceManager(ResourceCenter<TUser, TGroup, TOrg> center)
        {
            this.resourceCenter = center;
        }

        public bool IsMyFriends(string userID)
        {
            return this.resourceCenter.ClientGlobalCache.IsFriend(userID);
        }

        public void WriteDontDisturbList(string unitID)
        {
            this.resourceCenter.ClientOutter.AddNotDisturb(unitID);
        }

        public void RemoveDontDisturbList(string unitID)
        {
            this.resourceCenter.ClientOutter.RemoveNotDisturb(unitID);
        }

        public void WriteTopChatList(string unitID)
        {
            this.resourceCenter.ClientOutter.AddTopChat(unitID);
        }

        public void RemoveTopChatList(string unitID)
        {
            this.resourceCenter.ClientOutter.RemoveTopChat(unitID);
        }

        public void DeleteGroup(string groupID)
        {
            this.resourceCenter.ClientOutter.DeleteGroup(groupID);
        }

        public void QuitGroup(string groupID)
        {
            this.resourceCenter.ClientOutter.QuitGroup(groupID);
        }
    }
}
