using System;
using System.Collections.Generic;
using ESFramework;
using GaltaVex.Controls;
using GaltaVex.Views;
using TalkBase;
using TalkBase.Client;
using TalkBase.Client.Application;

namespace GaltaVex.Controller
{
    /// <summary>
    /// 把服务器发来的消息与缓存的变化交给打开着的聊天窗体（在界面线程上）。
    /// </summary>
    internal class Event2ChatFormBridge<TUser, TGroup, TOrg>
        where TUser : class, IUser, new()
        where TGroup : IGroup, new()
        where TOrg : IOrgItem, new()
    {
        private ResourceCenter<TUser, TGroup, TOrg> resourceCenter;
        private IChatFormController chatFormController;

        public Event2ChatFormBridge(ResourceCenter<TUser, TGroup, TOrg> center, IChatFormController controller)
        {
            this.resourceCenter = center;
            this.chatFormController = controller;

            this.resourceCenter.TalkBaseHandler.ChatMessageReceived += new ESBasic.CbGeneric<string, ClientType, ChatMessageRecord>(this.TalkBaseHandler_ChatMessageReceived);
            this.resourceCenter.TalkBaseHandler.GroupChatMessageReceived += new ESBasic.CbGeneric<string, string, ChatMessageRecord>(this.TalkBaseHandler_GroupChatMessageReceived);
            this.resourceCenter.TalkBaseHandler.SnapchatRead += new ESBasic.CbGeneric<string, string>(this.TalkBaseHandler_SnapchatRead);
            this.resourceCenter.TalkBaseHandler.MessageRecalled += new ESBasic.CbGeneric<string, string>(this.TalkBaseHandler_MessageRecalled);
            this.resourceCenter.TalkBaseHandler.MediaCommunicateReceived += new CbMediaCommunicate(this.TalkBaseHandler_MediaCommunicateReceived);
            this.resourceCenter.TalkBaseHandler.AddFriendRequestReceived += new ESBasic.CbGeneric<string, string>(this.TalkBaseHandler_AddFriendRequestReceived);
            this.resourceCenter.TalkBaseHandler.AddFriendRequestHandled += new ESBasic.CbGeneric<string, bool, bool>(this.TalkBaseHandler_AddFriendRequestHandled);
            this.resourceCenter.TalkBaseHandler.GroupFileUploaded += new ESBasic.CbGeneric<string, string, string>(this.TalkBaseHandler_GroupFileUploaded);
            this.resourceCenter.ClientGlobalCache.UserInfoChanged += new ESBasic.CbGeneric<TUser>(this.globalUserCache_UserInfoChanged);
            this.resourceCenter.ClientGlobalCache.MyInfoChanged += new ESBasic.CbGeneric<TUser>(this.globalUserCache_MyInfoChanged);
            this.resourceCenter.ClientGlobalCache.UserStatusChanged += new ESBasic.CbGeneric<string, UserStatus>(this.globalUserCache_UserStatusChanged);
            this.resourceCenter.ClientGlobalCache.FriendAdded += new ESBasic.CbGeneric<TUser>(this.globalUserCache_FriendAdded);
            this.resourceCenter.ClientGlobalCache.FriendRemoved += new ESBasic.CbGeneric<string>(this.globalUserCache_FriendRemoved);
            this.resourceCenter.ClientGlobalCache.UnitCommentNameChanged += new ESBasic.CbGeneric<IUnit>(this.globalUserCache_UnitCommentNameChanged);
            this.resourceCenter.ClientGlobalCache.GroupChanged += new ESBasic.CbGeneric<TGroup, GroupChangedType, string, string>(this.globalUserCache_GroupChanged);
        }

        private void OnUI(Action action)
        {
            App.MainWindow.Dispatcher.BeginInvoke(action);
        }

        private IFriendChatForm<TUser> GetFriendForm(string friendID)
        {
            return this.chatFormController.GetExistedForm(friendID) as IFriendChatForm<TUser>;
        }

        /// <summary>
        /// 对每个打开着的好友、群聊天窗体执行。
        /// </summary>
        private void ForEachChatForm(Action<IChatForm<TUser>> action)
        {
            this.OnUI(() =>
            {
                foreach (IOwnerChatForm form in this.chatFormController.GetAllForms())
                {
                    IChatForm<TUser> chatForm = form as IChatForm<TUser>;
                    if (chatForm != null)
                    {
                        action(chatForm);
                    }
                }
            });
        }

        #region 消息
        private void TalkBaseHandler_ChatMessageReceived(string sourceUserID, ClientType clientType, ChatMessageRecord record)
        {
            this.OnUI(() =>
            {
                if (sourceUserID == this.resourceCenter.CurrentUserID)
                {
                    // 我在其它设备上发给自己的（文件助手）
                    IFileAssistantForm assistant = this.chatFormController.GetExistedForm(sourceUserID) as IFileAssistantForm;
                    if (assistant != null)
                    {
                        assistant.HandleChatMessage(record, true);
                    }
                    return;
                }
                IFriendChatForm<TUser> form = this.GetFriendForm(sourceUserID);
                if (form != null)
                {
                    form.HandleChatMessage(record);
                }
            });
        }

        private void TalkBaseHandler_GroupChatMessageReceived(string sourceUserID, string groupID, ChatMessageRecord record)
        {
            this.OnUI(() =>
            {
                GroupChatBox form = this.chatFormController.GetGroupForms4ID(groupID);
                if (form != null)
                {
                    form.HandleGroupChatMessage(sourceUserID, record, null);
                }
            });
        }

        /// <summary>
        /// 群里有人上传了群文件：告知该群打开着的聊天窗体。
        /// </summary>
        private void TalkBaseHandler_GroupFileUploaded(string sourceUserID, string groupID, string fileName)
        {
            this.OnUI(() =>
            {
                GroupChatBox form = this.chatFormController.GetGroupForms4ID(groupID);
                if (form != null)
                {
                    form.HandleGroupFileUploadedNotify(sourceUserID, groupID, fileName);
                }
            });
        }

        private void TalkBaseHandler_SnapchatRead(string readerID, string messageID)
        {
            this.OnUI(() =>
            {
                IFriendChatForm<TUser> form = this.GetFriendForm(readerID);
                if (form != null)
                {
                    form.HandleSnapchatRead(messageID);
                }
            });
        }

        private void TalkBaseHandler_MessageRecalled(string sourceUserID, string messageID)
        {
            this.OnUI(() =>
            {
                IOwnerChatForm form = this.chatFormController.GetExistedForm(sourceUserID);
                if (form != null)
                {
                    form.GetChatPanel().ReCallMsg(messageID, form is IGroupChatForm<TUser> ? string.Empty : this.resourceCenter.ClientGlobalCache.GetUserDisplayName(sourceUserID));
                }
            });
        }

        /// <summary>
        /// 音视频、远程桌面的信令交给与发送者的聊天窗体，没有则打开它。
        /// </summary>
        private void TalkBaseHandler_MediaCommunicateReceived(string sourceUserID, ClientType sourceType, CommunicateMediaType mediaType, CommunicateType communicateType, string tag)
        {
            this.OnUI(() =>
            {
                if (mediaType == CommunicateMediaType.ASK_GV_FORM)
                {
                    this.HandleGroupVideoAsk(sourceUserID, communicateType, tag);
                    return;
                }
                IFriendChatForm<TUser> form = this.chatFormController.GetForm(sourceUserID, true) as IFriendChatForm<TUser>;
                if (form != null)
                {
                    form.HandleMediaCommunicate(sourceType, mediaType, communicateType, tag);
                }
            });
        }

        /// <summary>
        /// 群视频邀请（tag 为 "会议ID:成员1,成员2"）打开邀请窗体；被邀请者的拒绝（tag 为会议ID）交给已打开的群视频窗体。
        /// </summary>
        private void HandleGroupVideoAsk(string sourceUserID, CommunicateType communicateType, string tag)
        {
            if (communicateType == CommunicateType.Reject)
            {
                IGroupVideoForm groupVideoForm = this.chatFormController.GetExistedGroupVideoChatForm(tag) as IGroupVideoForm;
                if (groupVideoForm != null)
                {
                    groupVideoForm.OnRejectJoinReceived(sourceUserID);
                }
                return;
            }
            int index = tag.LastIndexOf(':');
            string videoGroupID = tag.Substring(0, index);
            List<string> memberIDList = new List<string>(tag.Substring(index + 1).Split(','));
            // 会议ID为“群名_发起者ID_时间”
            int nameEnd = videoGroupID.LastIndexOf("_" + sourceUserID + "_");
            string groupName = nameEnd > 0 ? videoGroupID.Substring(0, nameEnd) : videoGroupID;
            this.chatFormController.GetNewGroupVideoCallForm(videoGroupID, groupName, sourceUserID, memberIDList).Show();
        }
        #endregion

        #region 加好友的请求
        private void TalkBaseHandler_AddFriendRequestReceived(string requesterID, string comment)
        {
            this.OnUI(() =>
            {
                INotifyForm notifyForm = App.MainWindow.noty;
                if (notifyForm != null)
                {
                    notifyForm.OnAddFriendRequestReceived(requesterID, comment);
                }
            });
        }

        private void TalkBaseHandler_AddFriendRequestHandled(string friendID, bool isRequester, bool isAgreed)
        {
            this.OnUI(() =>
            {
                INotifyForm notifyForm = App.MainWindow.noty;
                if (notifyForm != null)
                {
                    notifyForm.OnHandleAddFriendRequestReceived(friendID, isRequester, isAgreed);
                }
            });
        }
        #endregion

        #region 用户与好友的变化
        private void globalUserCache_UserInfoChanged(TUser user)
        {
            this.ForEachChatForm(form => form.FriendInfoChanged(user));
        }

        private void globalUserCache_MyInfoChanged(TUser my)
        {
            this.ForEachChatForm(form => form.MyInfoChanged(my));
        }

        private void globalUserCache_UserStatusChanged(string userID, UserStatus status)
        {
            this.ForEachChatForm(form => form.FriendStateChanged(userID, status));
        }

        private void globalUserCache_UnitCommentNameChanged(IUnit unit)
        {
            this.ForEachChatForm(form => form.UnitCommentNameChanged(unit));
        }

        private void globalUserCache_FriendAdded(TUser user)
        {
            this.OnUI(() =>
            {
                IFriendChatForm<TUser> form = this.GetFriendForm(user.ID);
                if (form != null)
                {
                    form.HandleFriendAddedNotify();
                }
            });
        }

        private void globalUserCache_FriendRemoved(string friendID)
        {
            this.OnUI(() =>
            {
                IFriendChatForm<TUser> form = this.GetFriendForm(friendID);
                if (form != null)
                {
                    form.OnRemovedFromFriend();
                }
            });
        }
        #endregion

        /// <summary>
        /// 群的变化交给该群打开着的聊天窗体；禁言的变化（成员的 MemberInfoChanged、全员的 GroupInfoChanged）另交给它的禁言处理。
        /// </summary>
        private void globalUserCache_GroupChanged(TGroup group, GroupChangedType type, string operatorID, string userID)
        {
            this.do_globalUserCache_GroupChanged(group.ID, type, operatorID, userID);
            if ((type != GroupChangedType.MemberInfoChanged && type != GroupChangedType.GroupInfoChanged) || this.chatFormController.GetExistedForm(group.ID) == null)
            {
                return;
            }
            var bans = type == GroupChangedType.MemberInfoChanged && userID != null ? this.resourceCenter.ClientOutter.GetGroupBans4Group(group.ID) : null;
            this.OnUI(() =>
            {
                GroupChatBox form = this.chatFormController.GetExistedForm(group.ID) as GroupChatBox;
                if (form == null)
                {
                    return;
                }
                if (bans != null)
                {
                    EvteMex.GroupBan ban = bans.Find(b => b.MemberID == userID);
                    if (ban != null)
                    {
                        form.HandleGroupBanNotify(operatorID, userID, (ban.EnableTime - DateTime.Now).TotalMinutes);
                    }
                    else
                    {
                        form.HandleRemoveGroupBanNotify(userID);
                    }
                }
                else if (type == GroupChangedType.GroupInfoChanged && group.IsBanWords2 != form.isGlobalBanned)
                {
                    if (group.IsBanWords2)
                    {
                        form.HandleAllGroupBan();
                    }
                    else
                    {
                        form.HandleRemoveAllGroupBan();
                    }
                }
            });
        }

        /// <summary>
        /// 群的变化交给该群打开着的聊天窗体。
        /// </summary>
        public void do_globalUserCache_GroupChanged(string groupID, GroupChangedType type, string operatorID, string userID)
        {
            this.OnUI(() =>
            {
                IGroupChatForm<TUser> form = this.chatFormController.GetExistedForm(groupID) as IGroupChatForm<TUser>;
                if (form != null)
                {
                    form.OnGroupChanged(type, operatorID, userID);
                }
            });
        }
    }
}
