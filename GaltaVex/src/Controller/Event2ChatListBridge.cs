using System;
using System.Collections.Generic;
using System.Linq;
using ESFramework;
using GaltaVex.BackManagement;
using GaltaVex.Controls;
using TalkBase;
using TalkBase.Client;
using TalkBase.NetCore.Client;

namespace GaltaVex.Controller
{
    /// <summary>
    /// 把收到的消息与缓存的变化反映到主窗体的列表（最近联系人、好友、群、组织）与管理员的后台列表上（在界面线程上）。
    /// </summary>
    internal class Event2ChatListBridge<TUser, TGroup, TOrg>
        where TUser : class, IUser, new()
        where TGroup : IGroup, new()
        where TOrg : IOrgItem, new()
    {
        private ResourceCenter<TUser, TGroup, TOrg> resourceCenter;
        private TwinkleNotifyIcon twinkleNotifyIcon;
        private FriendListBox friendListBox;
        private GroupListBox groupListBox;
        private RecentListBox recentListBox;
        private OrgView orgView;
        private ILastWordsComputer lastWordsComputer;

        public Event2ChatListBridge(ResourceCenter<TUser, TGroup, TOrg> center, TwinkleNotifyIcon notifyIcon, FriendListBox friendList, GroupListBox groupList, RecentListBox recentList, OrgView org)
        {
            this.resourceCenter = center;
            this.twinkleNotifyIcon = notifyIcon;
            this.friendListBox = friendList;
            this.groupListBox = groupList;
            this.recentListBox = recentList;
            this.orgView = org;
            this.lastWordsComputer = new DefaultLastWordsComputer<TUser, TGroup, TOrg>(center);

            this.resourceCenter.TalkBaseHandler.ChatMessageReceived += new ESBasic.CbGeneric<string, ClientType, ChatMessageRecord>(this.TalkBaseHandler_ChatMessageReceived);
            this.resourceCenter.TalkBaseHandler.GroupChatMessageReceived += new ESBasic.CbGeneric<string, string, ChatMessageRecord>(this.TalkBaseHandler_GroupChatMessageReceived);
            this.resourceCenter.ClientGlobalCache.UserStatusChanged += new ESBasic.CbGeneric<string, UserStatus>(this.globalUserCache_UserStatusChanged);
            this.resourceCenter.ClientGlobalCache.UserInfoChanged += new ESBasic.CbGeneric<TUser>(this.globalUserCache_UserInfoChanged);
            this.resourceCenter.ClientGlobalCache.FriendAdded += new ESBasic.CbGeneric<TUser>(this.globalUserCache_FriendAdded);
            this.resourceCenter.ClientGlobalCache.FriendRemoved += new ESBasic.CbGeneric<string>(this.globalUserCache_FriendRemoved);
            this.resourceCenter.ClientGlobalCache.UnitCommentNameChanged += new ESBasic.CbGeneric<IUnit>(this.globalUserCache_UnitCommentNameChanged);
            this.resourceCenter.ClientGlobalCache.GroupChanged += new ESBasic.CbGeneric<TGroup, GroupChangedType, string, string>(this.globalUserCache_GroupChanged);
            this.resourceCenter.ClientGlobalCache.OrganizationManager.OrgItemAdded += new ESBasic.CbGeneric<TOrg>(this.organizationManager_OrgItemAdded);
            this.resourceCenter.ClientGlobalCache.OrganizationManager.OrgItemChanged += new ESBasic.CbGeneric<TOrg>(this.organizationManager_OrgItemChanged);
            this.resourceCenter.ClientGlobalCache.OrganizationManager.OrgItemDeleted += new ESBasic.CbGeneric<string>(this.organizationManager_OrgItemDeleted);
        }

        /// <summary>
        /// 最近联系人列表中最后一句话的预览。
        /// </summary>
        public ILastWordsComputer LastWordsComputer
        {
            get { return this.lastWordsComputer; }
        }

        private void OnUI(Action action)
        {
            App.MainWindow.Dispatcher.BeginInvoke(action);
        }

        private void TalkBaseHandler_ChatMessageReceived(string sourceUserID, ClientType clientType, ChatMessageRecord record)
        {
            IUnit unit = this.resourceCenter.ClientGlobalCache.GetUnit(sourceUserID);
            if (unit == null)
            {
                return;
            }
            unit.LastWordsRecord = new LastWordsRecord(record);
            this.OnUI(() =>
            {
                this.recentListBox.LastWordChanged(unit, this.lastWordsComputer.GetLastWords(unit), false);
                // 免打扰的不闪烁、不响铃，未读数照记
                if (!App.MainWindow.DontDisTurbList.Contains(unit.ID))
                {
                    this.twinkleNotifyIcon.AddTwinkleUnit(unit);
                }
            });
        }

        /// <summary>
        /// 群消息：最后一句话记在群上。
        /// </summary>
        private void TalkBaseHandler_GroupChatMessageReceived(string speakerID, string groupID, ChatMessageRecord record)
        {
            this.TalkBaseHandler_ChatMessageReceived(groupID, ClientType.PC, record);
        }

        private void globalUserCache_UserStatusChanged(string userID, UserStatus status)
        {
            IUnit unit = this.resourceCenter.ClientGlobalCache.GetUnit(userID);
            if (unit != null)
            {
                this.OnUI(() => this.friendListBox.UserStatusChanged(unit));
            }
        }

        /// <summary>
        /// 组织树上，该人从原处移出、按他现在的部门放入（新加的人也由此放入）；已停用（删除）的人只移出，与登录时一样。
        /// </summary>
        private void globalUserCache_UserInfoChanged(TUser user)
        {
            this.OnUI(() =>
            {
                this.friendListBox.UnitInfoChanged(user);
                if (this.friendListBox.IsShowStopingUser(user.ID))
                {
                    this.orgView.UpdateUser(user);
                }
                else
                {
                    this.orgView.RemoveUser(user.ID, true);
                }
                this.RefreshBackManagement(user.ID);
            });
        }

        /// <summary>
        /// 管理员的后台窗口开着时，人员页与组织页随之更新：已列出的人员就地刷新；未列出的（管理员刚添加的）则像 AddPerson 那样重新加载两页。
        /// </summary>
        private void RefreshBackManagement(string userID)
        {
            BackMainWindow back = App.MainWindow.BackMain;
            if (back == null)
            {
                return;
            }
            List<string> ids = new List<string> { userID };
            if (back.PersonBack.book.Concat(back.PersonBack.bookCopy).Any(page => page.Exists(m => m.ID == userID)))
            {
                back.PersonBack.AgainLoadUserData(ids);
                back.OrgBack.AgainLoadData(ids);
                return;
            }
            back.PersonBack.InitializeUser(null);
            back.PersonBack.UserRender_UISafe(0, false);
            back.OrgBack.InitializeData(true, null);
            back.OrgBack.UserRender_UISafe(0, true, false);
        }

        private void globalUserCache_FriendAdded(TUser user)
        {
            this.OnUI(() => this.friendListBox.AddUser(user.ID));
        }

        private void globalUserCache_FriendRemoved(string friendID)
        {
            this.OnUI(() => this.friendListBox.DeleteUser(friendID));
        }

        private void globalUserCache_UnitCommentNameChanged(IUnit unit)
        {
            this.OnUI(() =>
            {
                if (unit.IsUser)
                {
                    this.friendListBox.UnitCommentNameChanged(unit);
                }
                else
                {
                    this.groupListBox.GroupCommentNameChanged(unit);
                }
            });
        }

        /// <summary>
        /// 组织架构中增加、改名、删除的部门反映到组织树上。
        /// </summary>
        private void organizationManager_OrgItemAdded(TOrg org)
        {
            this.OnUI(() => this.orgView.AddOrg(org));
        }

        private void organizationManager_OrgItemChanged(TOrg org)
        {
            this.OnUI(() => this.orgView.ChangeOrgName(org.ID, org.Name));
        }

        private void organizationManager_OrgItemDeleted(string orgID)
        {
            this.OnUI(() => this.orgView.RemoveOrg(orgID));
        }

        /// <summary>
        /// 我所在的群变了：仍是其成员则在群列表中更新（或加入）该群，否则（退出、被移出、已解散）从群列表与最近联系人中移除。
        /// </summary>
        private void globalUserCache_GroupChanged(TGroup group, GroupChangedType type, string operatorID, string userID)
        {
            this.OnUI(() =>
            {
                TGroup mine = this.resourceCenter.ClientGlobalCache.GetGroup(group.ID);
                if (mine == null || !mine.MemberList.Contains(this.resourceCenter.CurrentUserID))
                {
                    this.groupListBox.RemoveGroup(group.ID);
                    this.recentListBox.RemoveUnit(group.ID);
                    return;
                }
                this.groupListBox.AddGroup(mine);
                this.groupListBox.BindSource();
            });
        }
    }
}
