using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ESBasic;
using GaltaVex;
using GaltaVex.Controller;
using GaltaVex.Controls;
using GaltaVex.Views;

namespace TalkBase.Client.Application
{
    /// <summary>
    /// 聊天窗体管理器：按单元ID登记好友、群、文件助手的聊天控件，以及通知、确认、加好友、群视频等窗体。
    /// 具体的窗体由子类创建。
    /// </summary>
    public abstract class SeperateChatFormController<TUser, TGroup, TOrg> : IChatFormController
        where TUser : class, IUser, new()
        where TGroup : IGroup, new()
        where TOrg : IOrgItem, new()
    {
        private readonly Dictionary<string, IOwnerChatForm> forms = new Dictionary<string, IOwnerChatForm>();
        private readonly Dictionary<string, Window> chatRecordForms = new Dictionary<string, Window>();
        private Window notifyForm;
        private Window comfirmForm;
        private Window controlForm;
        private Window groupVideoCallForm;
        private Window groupVideoChatForm;
        private string groupVideoChatFormID;

        public event CbGeneric<UserControl, IUnit> FormCreated;

        protected SeperateChatFormController()
        {
        }

        #region 子类创建的窗体
        protected abstract IOwnerChatForm NewFriendChatForm(string friendID);
        protected abstract IOwnerChatForm NewGroupChatForm(string groupID);
        protected abstract IOwnerChatForm NewOrgChatForm(string orgID);
        protected abstract IOwnerChatForm NewFileAssistantForm();
        protected abstract Window NewNotifyForm();
        protected abstract Window NewComfirmForm();
        protected abstract Window NewControlForm();
        protected abstract Window NewAddFriendForm(string unitID);
        protected abstract Window NewGroupVideoCallForm(string videoGroupID, string groupName, string requestorID, List<string> memberIDList);
        protected abstract Window NewGroupVideoChatForm(string videoGroupID);
        #endregion

        public ChatFormMode ChatFormMode
        {
            get { return ChatFormMode.Seperate; }
        }

        #region 聊天窗体
        public IOwnerChatForm GetForm(string unitID, bool isShow)
        {
            IOwnerChatForm form;
            bool created = false;
            lock (this.forms)
            {
                if (!this.forms.TryGetValue(unitID, out form))
                {
                    if (!isShow)
                    {
                        return null;
                    }
                    form = this.CreateForm(unitID);
                    if (form == null)
                    {
                        return null;
                    }
                    this.forms.Add(unitID, form);
                    created = true;
                }
            }

            if (created && this.FormCreated != null)
            {
                this.FormCreated((UserControl)form, App.ResourceCenter.ClientGlobalCache.GetUnit(unitID));
            }
            if (isShow)
            {
                App.MainWindow.Dispatcher.Invoke(() => form.ShowControl());
            }
            return form;
        }

        /// <summary>
        /// 当前用户自己的ID对应文件助手；其它按单元类型创建。
        /// </summary>
        private IOwnerChatForm CreateForm(string unitID)
        {
            if (unitID == App.ResourceCenter.CurrentUserID)
            {
                return this.NewFileAssistantForm();
            }
            IUnit unit = App.ResourceCenter.ClientGlobalCache.GetUnit(unitID);
            if (unit == null)
            {
                return null;
            }
            if (unit.UnitType == UnitType.Group)
            {
                return this.NewGroupChatForm(unitID);
            }
            if (unit.UnitType == UnitType.Org)
            {
                return this.NewOrgChatForm(unitID);
            }
            return this.NewFriendChatForm(unitID);
        }

        public IOwnerChatForm GetFileAssistantForm(bool isCreate = true)
        {
            return this.GetForm(App.ResourceCenter.CurrentUserID, isCreate);
        }

        public bool IsExistAssistantForm()
        {
            return this.isExistForm(App.ResourceCenter.CurrentUserID);
        }

        public bool isExistForm(string unitID)
        {
            lock (this.forms)
            {
                return this.forms.ContainsKey(unitID);
            }
        }

        public IOwnerChatForm GetExistedForm(string unitID)
        {
            return this.GetForm(unitID, false);
        }

        public List<IOwnerChatForm> GetAllForms()
        {
            lock (this.forms)
            {
                return this.forms.Values.ToList();
            }
        }

        public List<IOwnerChatForm> GetAllGroupForms()
        {
            lock (this.forms)
            {
                return this.forms.Values.Where(f => f is GroupChatBox).ToList();
            }
        }

        public GroupChatBox GetGroupForms4ID(string groupID)
        {
            return this.GetExistedForm(groupID) as GroupChatBox;
        }

        /// <summary>
        /// createNew 时不存在则创建；都显示到主窗体右侧。
        /// </summary>
        public void FocusOnForm(string unitID, bool createNew)
        {
            if (createNew)
            {
                this.GetForm(unitID, true);
                return;
            }
            IOwnerChatForm form = this.GetForm(unitID, false);
            if (form != null)
            {
                App.MainWindow.Dispatcher.Invoke(() => form.ShowControl());
            }
        }

        /// <summary>
        /// 注销窗体：此后同一单元的会话重新创建。
        /// </summary>
        public void DeleteForm(string unitID)
        {
            IOwnerChatForm form;
            lock (this.forms)
            {
                if (!this.forms.TryGetValue(unitID, out form))
                {
                    return;
                }
                this.forms.Remove(unitID);
            }
            form.OnFormDeleted();
        }

        public void CloseForm(string unitID)
        {
            this.DeleteForm(unitID);
        }

        public void CloseAllForms()
        {
            List<IOwnerChatForm> deleted;
            lock (this.forms)
            {
                deleted = this.forms.Values.ToList();
                this.forms.Clear();
            }
            deleted.ForEach(form => form.OnFormDeleted());
        }

        /// <summary>
        /// 注销除 noClearID 以外的全部聊天窗体。
        /// </summary>
        public void DestructWindows(List<string> noClearID)
        {
            List<IOwnerChatForm> deleted = new List<IOwnerChatForm>();
            lock (this.forms)
            {
                foreach (string id in this.forms.Keys.ToList())
                {
                    if (noClearID == null || !noClearID.Contains(id))
                    {
                        deleted.Add(this.forms[id]);
                        this.forms.Remove(id);
                    }
                }
            }
            deleted.ForEach(form => form.OnFormDeleted());
        }

        /// <summary>
        /// 单元来了新消息；子类可据此提示。
        /// </summary>
        public virtual void OnNewMessage(string unitID)
        {
        }
        #endregion

        #region 其它窗体
        /// <summary>
        /// 每个单元一个聊天记录窗体，关闭后再次获取时重新创建。
        /// </summary>
        public Window GetChatRecordForm(string unitID)
        {
            lock (this.chatRecordForms)
            {
                Window form;
                if (!this.chatRecordForms.TryGetValue(unitID, out form))
                {
                    form = new FlatChatRecordWindow(unitID);
                    form.Closed += (s, e) => { lock (this.chatRecordForms) { this.chatRecordForms.Remove(unitID); } };
                    this.chatRecordForms.Add(unitID, form);
                }
                return form;
            }
        }

        public Window GetNotifyForm()
        {
            if (this.notifyForm == null)
            {
                this.notifyForm = this.NewNotifyForm();
            }
            return this.notifyForm;
        }

        public bool IsExistNotifyForm()
        {
            return this.notifyForm != null;
        }

        public Window GetComfirmForm()
        {
            if (this.comfirmForm == null)
            {
                this.comfirmForm = this.NewComfirmForm();
                if (this.comfirmForm != null)
                {
                    this.comfirmForm.Closed += (s, e) => this.comfirmForm = null;
                }
            }
            return this.comfirmForm;
        }

        public Window GetControlForm()
        {
            if (this.controlForm == null)
            {
                this.controlForm = this.NewControlForm();
            }
            return this.controlForm;
        }

        public Window GetAddFriendForm(string unitID)
        {
            return this.NewAddFriendForm(unitID);
        }

        public Window GetNewGroupVideoCallForm(string videoGroupID, string groupName, string requestorID, List<string> memberIDList)
        {
            this.groupVideoCallForm = this.NewGroupVideoCallForm(videoGroupID, groupName, requestorID, memberIDList);
            this.groupVideoCallForm.Closed += (s, e) => this.groupVideoCallForm = null;
            return this.groupVideoCallForm;
        }

        public Window GetGroupVideoCallForm(string videoGroupID)
        {
            return this.groupVideoCallForm;
        }

        public bool ExistGroupVideoCallForm()
        {
            return this.groupVideoCallForm != null;
        }

        public Window GetNewGroupVideoChatForm(string videoGroupID)
        {
            Window form = this.NewGroupVideoChatForm(videoGroupID);
            this.groupVideoChatForm = form;
            this.groupVideoChatFormID = videoGroupID;
            // 只有仍登记着的窗体关闭时才清除，后开的会议的窗体不受先前窗体关闭的影响。
            form.Closed += (s, e) => { if (this.groupVideoChatForm == form) { this.groupVideoChatForm = null; } };
            return form;
        }

        public Window GetCustomizeGroupVideoChatForm(string videoGroupID, List<string> memberList = null)
        {
            return this.GetNewGroupVideoChatForm(videoGroupID);
        }

        public Window GetCustomizeGroupVideoChatFormOld(string videoGroupID)
        {
            return this.GetNewGroupVideoChatForm(videoGroupID);
        }

        /// <summary>
        /// 会议 videoGroupID 已打开的群视频窗体；还没有时新建一个（发起方与被邀请方都直接显示它）。
        /// </summary>
        public Window GetGroupVideoChatForm(string videoGroupID)
        {
            return this.GetExistedGroupVideoChatForm(videoGroupID) ?? this.GetNewGroupVideoChatForm(videoGroupID);
        }

        public Window GetExistedGroupVideoChatForm(string videoGroupID)
        {
            return this.groupVideoChatFormID == videoGroupID ? this.groupVideoChatForm : null;
        }

        public bool ExistGroupVideoChatForm()
        {
            return this.groupVideoChatForm != null;
        }
        #endregion
    }
}
