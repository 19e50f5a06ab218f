using ESBasic;
using ESFramework;
using EvteMex;
using GaltaVex.Controls;
using TalkBase;
using TalkBase.Client;

namespace GaltaVex.Views.Boost
{
    /// <summary>
    /// 与一个好友的远程桌面：请求控制对方桌面（ControlMode）、请求对方协助或分享我的桌面（HelpMode），
    /// 应答对方的请求，并按信令显示、收起请求与会话窗口。信令为 Request/Agree/Reject/Terminate；
    /// 同意时 tag 为控制方选择的 RemoteHelpStyle。会话结束时触发 FormClosingCallBack。
    /// </summary>
    public class RemoteDesktopManager<TUser, TGroup, TOrg>
        where TUser : class, IUser, new()
        where TGroup : IGroup, new()
        where TOrg : IOrgItem, new()
    {
        private ResourceCenter<TUser, TGroup, TOrg> resourceCenter;
        private FriendChatBox ownerForm;
        private TUser friend;
        private RemoteDeskHandleWindow handleWindow = null;
        private RemoteDeskRequestWindow requestWindow = null;
        private CommunicateMediaType sessionMediaType;
        private bool requestReceived = false;
        private bool inSession = false;

        /// <summary>
        /// 会话（含等待应答）结束。
        /// </summary>
        public event CbGeneric FormClosingCallBack;

        public RemoteDesktopManager(ResourceCenter<TUser, TGroup, TOrg> rc, FriendChatBox owner, TUser friend)
        {
            this.resourceCenter = rc;
            this.ownerForm = owner;
            this.friend = friend;
        }

        #region 发出请求
        /// <summary>
        /// 请求控制对方的桌面；已有会话或未连接时返回 false。
        /// </summary>
        public bool RequestControlFriendDesktop()
        {
            return this.Request(CommunicateMediaType.ControlMode);
        }

        /// <summary>
        /// 请求对方远程协助我（对方操作我的桌面）。
        /// </summary>
        public void RequestRemoteHelp()
        {
            // 未能发出请求时，让聊天框恢复远程桌面按钮。
            if (!this.Request(CommunicateMediaType.HelpMode) && this.FormClosingCallBack != null)
            {
                this.FormClosingCallBack();
            }
        }

        /// <summary>
        /// 把我的桌面分享给对方：与请求协助相同，由对方同意后查看我的桌面。
        /// </summary>
        public void ShareMyDesktop()
        {
            this.RequestRemoteHelp();
        }

        private bool Request(CommunicateMediaType mediaType)
        {
            if (!this.resourceCenter.Connected || this.inSession || this.requestReceived)
            {
                return false;
            }
            this.inSession = true;
            this.sessionMediaType = mediaType;
            this.ShowHandleWindow(mediaType == CommunicateMediaType.ControlMode);
            this.resourceCenter.ClientOutter.SendMediaCommunicate(this.friend.ID, mediaType, CommunicateType.Request, null);
            return true;
        }
        #endregion

        #region 处理对方的信令
        public void HandleRemoteDesktop(CommunicateMediaType mediaType, CommunicateType type, string tag)
        {
            GlobalResourceManager.UiSafeInvoker.ActionOnUI<CommunicateMediaType, CommunicateType>(this.do_HandleRemoteDesktop, mediaType, type);
        }

        private void do_HandleRemoteDesktop(CommunicateMediaType mediaType, CommunicateType type)
        {
            if (type == CommunicateType.Request)
            {
                // 已有会话时再来的请求直接拒绝。
                if (this.inSession || this.requestReceived)
                {
                    this.resourceCenter.ClientOutter.SendMediaCommunicate(this.friend.ID, mediaType, CommunicateType.Reject, null);
                    return;
                }
                this.requestReceived = true;
                this.sessionMediaType = mediaType;
                if (this.requestWindow == null)
                {
                    this.requestWindow = new RemoteDeskRequestWindow();
                    this.requestWindow.RemoteRequestAnswerd += new CbGeneric<bool, OMCS.Boost.RemoteHelpStyle, bool>(this.requestWindow_RemoteRequestAnswerd);
                }
                this.requestWindow.Initialize(this.friend);
                // 对方请求控制我的桌面时显示“远程控制”，请求我协助时显示“远程协助”。
                this.requestWindow.SetRemoteStyle(mediaType == CommunicateMediaType.ControlMode);
                this.requestWindow.Show_Topmost();
                this.ownerForm.AppendSysMessage(mediaType == CommunicateMediaType.ControlMode ? "对方请求控制您的桌面。" : "对方请求您远程协助。");
                return;
            }

            if (type == CommunicateType.Agree && this.inSession)
            {
                this.handleWindow.OnAgree();
                this.ownerForm.AppendSysMessage("对方同意了您的远程桌面请求。");
                return;
            }

            if (type == CommunicateType.Reject && this.inSession)
            {
                this.handleWindow.OnTerminate();
                this.handleWindow.Hide();
                this.EndSession();
                this.ownerForm.AppendSysMessage("对方拒绝了您的远程桌面请求。");
                return;
            }

            if (type == CommunicateType.Terminate)
            {
                if (this.requestReceived)
                {
                    this.requestReceived = false;
                    this.requestWindow.Hide();
                    this.EndSession();
                    this.ownerForm.AppendSysMessage("对方取消了远程桌面请求。");
                    return;
                }
                if (this.inSession)
                {
                    this.handleWindow.OnTerminate();
                    this.handleWindow.Hide();
                    this.EndSession();
                    this.ownerForm.AppendSysMessage("对方结束了远程桌面。");
                }
            }
        }

        private void requestWindow_RemoteRequestAnswerd(bool agree, OMCS.Boost.RemoteHelpStyle style, bool isRemoteControl)
        {
            this.requestReceived = false;
            if (!agree)
            {
                this.resourceCenter.ClientOutter.SendMediaCommunicate(this.friend.ID, this.sessionMediaType, CommunicateType.Reject, null);
                this.EndSession();
                this.ownerForm.AppendSysMessage("您拒绝了对方的远程桌面请求。");
                return;
            }
            this.resourceCenter.ClientOutter.SendMediaCommunicate(this.friend.ID, this.sessionMediaType, CommunicateType.Agree, ((int)style).ToString());
            this.inSession = true;
            this.ShowHandleWindow(isRemoteControl);
            this.handleWindow.OnAgree();
        }

        /// <summary>
        /// 我或对方离线：请求与会话都结束。
        /// </summary>
        public void OnOffline(bool myself)
        {
            GlobalResourceManager.UiSafeInvoker.ActionOnUI<bool>(this.do_OnOffline, myself);
        }

        private void do_OnOffline(bool myself)
        {
            if (this.requestReceived)
            {
                this.requestReceived = false;
                this.requestWindow.Hide();
                this.EndSession();
            }
            if (this.inSession)
            {
                this.handleWindow.OnTerminate();
                this.handleWindow.Hide();
                this.EndSession();
            }
        }
        #endregion

        #region 会话窗口
        private void ShowHandleWindow(bool remoteControl)
        {
            if (this.handleWindow == null)
            {
                this.handleWindow = new RemoteDeskHandleWindow();
                this.handleWindow.RemoteHelpTerminated += new CbGeneric<bool>(this.handleWindow_RemoteHelpTerminated);
            }
            this.handleWindow.Initialize(this.friend);
            this.handleWindow.SetRemoteStyle(remoteControl);
            this.handleWindow.Show_Topmost();
        }

        /// <summary>
        /// 本方取消了等待或结束了会话：通知对方。
        /// </summary>
        private void handleWindow_RemoteHelpTerminated(bool remoteControl)
        {
            if (!this.inSession)
            {
                return;
            }
            if (this.resourceCenter.Connected)
            {
                this.resourceCenter.ClientOutter.SendMediaCommunicate(this.friend.ID, this.sessionMediaType, CommunicateType.Terminate, null);
            }
            this.EndSession();
            this.ownerForm.AppendSysMessage("您结束了远程桌面。");
        }
        #endregion

        private void EndSession()
        {
            this.inSession = false;
            if (this.FormClosingCallBack != null)
            {
                this.FormClosingCallBack();
            }
        }
    }
}
