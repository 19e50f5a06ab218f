/*
 * Shows friend or group request notifications as panels stacked newest first, and records the
 * panels of requests still at State 0 under a "requester-target" key so a later reply can find and
 * remove them. The NotifyType given at construction decides which request kind a list accepts;
 * other kinds are ignored. Adds, Restore and the friend removal run through the UI invoker. The
 * lookups split each key on '-' and compare its two halves with the given IDs, the friend lookup
 * also using the current user ID from the resource center.
 */
using ESBasic.ObjectManagement.Managers;
using EvteMex;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace GaltaVex.Controls
{
    /// <summary>
    /// NotifyListPanel.xaml 的交互逻辑
    /// </summary>
    public partial class NotifyListPanel : UserControl
    {
        /// <summary>
        /// Set only by the second constructor; the parameterless one leaves this at the enum
        /// default and resourceCenter null.
        /// </summary>
        private TalkBase.NotifyType notifyType;
        private TalkBase.Client.ResourceCenter<ZaltaVex, OrayGroup, OrayOrganization> resourceCenter;

        /// <summary>
        /// Returns only the recorded State-0 panels, not every panel shown in the stack.
        /// </summary>
        public List<NotifyItemPanel> NotifyItemPanelList => this.requestPanel4RequestingDic.GetAll();

        /// <summary>
        /// Keys are RequesterID + "-" + AccepterID for friends and RequesterID + "-" + GroupID for
        /// groups, so both halves come back from one split.
        /// </summary>
        private ObjectManager<string, NotifyItemPanel> requestPanel4RequestingDic;

        internal NotifyListPanel()
        {
            this.requestPanel4RequestingDic = new ObjectManager<string, NotifyItemPanel>();
            this.InitializeComponent();
            this.Initialize();
        }

        internal NotifyListPanel(TalkBase.Client.ResourceCenter<ZaltaVex, OrayGroup, OrayOrganization> center, TalkBase.NotifyType notifyType)
        {
            this.requestPanel4RequestingDic = new ObjectManager<string, NotifyItemPanel>();

            this.InitializeComponent();
            this.Initialize();
            this.resourceCenter = center;
            this.notifyType = notifyType;
        }

        private void Initialize()
        {
        }

        public void AddNotifyItem(AddFriendRequest addFriendRequest, bool isNewAdd = false)
        {
            GlobalResourceManager.UiSafeInvoker.ActionOnUI(() =>
            {
                // Friend requests are shown only in a User or MySelfRequstFriend list. Any other list
                // ignores them.
                if ((this.notifyType != TalkBase.NotifyType.MySelfRequstFriend) && (this.notifyType != TalkBase.NotifyType.User)) return;
                NotifyItemPanel panel = new NotifyItemPanel();
                panel.Initialize(addFriendRequest);
                this.AddItemPanel(panel);
                // Requests with any other State are still shown, but without a key the lookup and
                // removal methods cannot reach them.
                if (addFriendRequest.State != 0) return;

                // For example, requester "a" and accepter "b" give the key "a-b".
                this.requestPanel4RequestingDic.Add(addFriendRequest.RequesterID + "-" + addFriendRequest.AccepterID, panel);
            }
            );
        }

        public void AddNotifyItem(AddGroupRequest addGroupRequest, bool isNewAdd = false)
        {
            GlobalResourceManager.UiSafeInvoker.ActionOnUI(() =>
            {
                // Group requests are taken only by a Group list.
                if (this.notifyType != TalkBase.NotifyType.Group) return;
                NotifyItemPanel panel = new NotifyItemPanel();
                panel.Initialize(addGroupRequest);
                this.AddItemPanel(panel);
                if (addGroupRequest.State != 0) return;
                this.requestPanel4RequestingDic.Add(addGroupRequest.RequesterID + "-" + addGroupRequest.GroupID, panel);
            }
            );
        }

        private void AddItemPanel(NotifyItemPanel panel)
        {
            // Inserting at index 0 puts the latest request at the top.
            this.stackPanel.Children.Insert(0, panel);
        }

        internal void Restore()
        {
            GlobalResourceManager.UiSafeInvoker.ActionOnUI(() =>
            {
                this.requestPanel4RequestingDic.Clear();
                this.stackPanel.Children.Clear();
            }
            );
        }

        /// <summary>
        /// Each key splits into [requester, accepter]. With isRequester, a key "userID-current"
        /// matches, meaning userID asked the current user. If isRequester is set without
        /// isMyRequest, that is the only direction checked. Otherwise "current-userID" also
        /// matches, meaning the current user asked userID. The first match in key order is
        /// returned, or null.
        /// </summary>
        public NotifyItemPanel GetNotifyItemPanel4Requesting(string userID, bool isRequester, bool isMyRequest = false)
        {
            string current = (string)this.resourceCenter.CurrentUserID;
            return this.requestPanel4RequestingDic.GetKeyList().Select(key =>
            {
                var split = key.Split(new char[] { '-' });

                if (isRequester &&
                userID == split[0] &&
                current == split[1])
                {
                    return this.requestPanel4RequestingDic.Get(key);
                }
                if (isRequester && !isMyRequest)
                {
                    return null;
                }
                if (current == split[0] && userID == split[1])
                {
                    return this.requestPanel4RequestingDic.Get(key);
                }
                return null;
            }).FirstOrDefault(item => item != null);
        }

        /// <summary>
        /// Matches only when both the requester and the group equal the key's halves; returns null
        /// otherwise.
        /// </summary>
        public NotifyItemPanel GetNotifyItemPanel4Requesting(string requesterID, string groupID)
        {
            return this.requestPanel4RequestingDic.GetKeyList().Select(key =>
            {
                var split = key.Split(new char[] { '-' });
                if (requesterID == split[0] && groupID == split[1])
                {
                    return this.requestPanel4RequestingDic.Get(key);
                }
                return null;
            }).FirstOrDefault(item => item != null);
        }

        public void RemoveNotifyItem4Requesting(string requesterID, bool isMyRequest = false)
        {
            GlobalResourceManager.UiSafeInvoker.ActionOnUI(() =>
            {
                // isRequester is true, so this finds requests userID sent to the current user,
                // plus the current user's own request when isMyRequest is set.
                NotifyItemPanel notifyItemPanel4Requesting = this.GetNotifyItemPanel4Requesting(requesterID, true, isMyRequest);
                if (notifyItemPanel4Requesting != null)
                {
                    this.stackPanel.Children.Remove(notifyItemPanel4Requesting);
                }
            }
            );
        }

        /// <summary>
        /// This overload does not go through the UI invoker, so it must be called on the UI thread
        /// to change stackPanel.
        /// </summary>
        public void RemoveNotifyItem4Requesting(string requesterID, string groupID)
        {
            var notifyItemPanel4Requesting = this.GetNotifyItemPanel4Requesting(requesterID, groupID);
            if (notifyItemPanel4Requesting == null)
            {
                return;
            }
            // Only the visual panel is removed; its key stays in the record, so the lookup can
            // still return it.
            this.stackPanel.Children.Remove(notifyItemPanel4Requesting);
        }

        /// <summary>
        /// 收到好友申请的回复
        /// </summary>
        /// <param name="friendID"></param>
        /// <param name="isRequester"></param>
        /// <param name="IsAgreed"></param>
        public void OnHandleAddFriendRequestReceived(string friendID, bool isRequester, bool IsAgreed)
        {

        }

    }
}
