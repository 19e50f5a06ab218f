using System;
using System.Windows;
using ESBasic;
using ESFramework;
using EvteMex;
using GaltaVex.Controls;
using OMCS.Passive;
using TalkBase;
using TalkBase.Client;

namespace GaltaVex.Views.Boost
{
    /// <summary>
    /// 与一个好友的视频通话：发出请求、应答对方的请求，并按信令打开、关闭视频窗体。
    /// 信令为 CommunicateMediaType.Video 的 Request/Agree/Reject/Terminate。
    /// </summary>
    public class VideoDialogManager<TUser, TGroup, TOrg>
        where TUser : class, IUser, new()
        where TGroup : IGroup, new()
        where TOrg : IOrgItem, new()
    {
        private ResourceCenter<TUser, TGroup, TOrg> resourceCenter;
        private FriendChatBox ownerForm;
        private TUser friend;
        private VideoChatRequestWindow requestWindow = null;
        private IVideoChatForm videoForm = null;
        private bool requestReceived = false;

        public VideoDialogManager(ResourceCenter<TUser, TGroup, TOrg> rc, FriendChatBox owner, TUser friend)
        {
            this.resourceCenter = rc;
            this.ownerForm = owner;
            this.friend = friend;
        }

        /// <summary>
        /// 正在进行的视频窗体（等待应答或通话中）；没有时为 null。
        /// </summary>
        public IVideoChatForm VideoForm
        {
            get { return this.videoForm; }
        }

        /// <summary>
        /// 有未应答的请求或有视频窗体时为 true。
        /// </summary>
        public bool isChatVideo
        {
            get { return this.requestReceived || this.videoForm != null; }
        }

        private string PanelTitle
        {
            get { return CSkinStringHelper.GetUniqueKey(EvteMex.Resource.LanguageKeys.Chat_Title_VideoChat); }
        }

        #region 发出请求
        public void RequestVideoDialog()
        {
            if (!this.resourceCenter.Connected)
            {
                return;
            }
            // 等待应答的一方先打开窗体；对方同意后才连接其设备（OnAgree）。
            this.OpenVideoForm(true, ClientType.PC);
            this.resourceCenter.ClientOutter.SendMediaCommunicate(this.friend.ID, CommunicateMediaType.Video, CommunicateType.Request, null);
            this.ownerForm.AppendSysMessage("您向对方发出了视频会话请求，请等待对方应答。");
        }
        #endregion

        #region 处理对方的信令
        public void HandleVideoDialog(ClientType sourceType, CommunicateType type, string tag)
        {
            GlobalResourceManager.UiSafeInvoker.ActionOnUI<ClientType, CommunicateType>(this.do_HandleVideoDialog, sourceType, type);
        }

        private void do_HandleVideoDialog(ClientType sourceType, CommunicateType type)
        {
            if (type == CommunicateType.Request)
            {
                // 正在视频时再来的请求直接拒绝。
                if (this.isChatVideo)
                {
                    this.resourceCenter.ClientOutter.SendMediaCommunicate(this.friend.ID, CommunicateMediaType.Video, CommunicateType.Reject, null);
                    return;
                }
                this.requestReceived = true;
                this.requestSourceType = sourceType;
                if (this.requestWindow == null)
                {
                    this.requestWindow = new VideoChatRequestWindow();
                    this.requestWindow.VideoRequestAnswerd += new CbGeneric<bool>(this.requestWindow_VideoRequestAnswerd);
                }
                this.requestWindow.Initialize(this.friend);
                this.requestWindow.Show_Topmost();
                this.ownerForm.AppendSysMessage("对方请求与您进行视频会话。");
                return;
            }

            if (type == CommunicateType.Agree)
            {
                if (this.videoForm != null)
                {
                    this.videoForm.OnAgree(ESFramework.MSideHelper.ConstructLoginID(this.friend.ID, sourceType));
                    this.ownerForm.AppendSysMessage("对方同意了您的视频会话请求。");
                }
                return;
            }

            if (type == CommunicateType.Reject)
            {
                if (this.videoForm != null)
                {
                    this.videoForm.OnReject();
                    ((Window)this.videoForm).Close();
                    this.ownerForm.AppendSysMessage("对方拒绝了您的视频会话请求。");
                }
                return;
            }

            if (type == CommunicateType.Terminate)
            {
                if (this.requestReceived)
                {
                    this.CloseRequestWindow();
                    this.ownerForm.AppendSysMessage("对方取消了视频会话请求。");
                    return;
                }
                if (this.videoForm != null)
                {
                    this.videoForm.OnDestHungUpVideo();
                    this.ownerForm.AppendSysMessage("对方挂断了视频会话。");
                }
            }
        }

        private ClientType requestSourceType;

        private void requestWindow_VideoRequestAnswerd(bool agree)
        {
            this.requestReceived = false;
            if (!agree)
            {
                this.resourceCenter.ClientOutter.SendMediaCommunicate(this.friend.ID, CommunicateMediaType.Video, CommunicateType.Reject, null);
                this.ownerForm.AppendSysMessage("您拒绝了对方的视频会话请求。");
                return;
            }
            this.resourceCenter.ClientOutter.SendMediaCommunicate(this.friend.ID, CommunicateMediaType.Video, CommunicateType.Agree, null);
            // 已同意的一方的窗体在 Initialize 中即连接请求方发出请求的那台设备。
            this.OpenVideoForm(false, this.requestSourceType);
        }

        /// <summary>
        /// 我在其他设备上应答了对方的请求：本机的请求窗口关闭。
        /// </summary>
        public void OnMediaCommunicateAnswerOnOtherDevice(ClientType answerType, bool agree)
        {
            GlobalResourceManager.UiSafeInvoker.ActionOnUI<ClientType, bool>(this.do_OnMediaCommunicateAnswerOnOtherDevice, answerType, agree);
        }

        private void do_OnMediaCommunicateAnswerOnOtherDevice(ClientType answerType, bool agree)
        {
            if (!this.requestReceived)
            {
                return;
            }
            this.CloseRequestWindow();
            this.ownerForm.AppendSysMessage(string.Format("已在{0}上{1}了视频会话请求。", answerType, agree ? "同意" : "拒绝"));
        }

        /// <summary>
        /// 我或对方离线：未应答的请求与视频窗体都关闭。
        /// </summary>
        public void OnOffline(bool myself)
        {
            GlobalResourceManager.UiSafeInvoker.ActionOnUI<bool>(this.do_OnOffline, myself);
        }

        private void do_OnOffline(bool myself)
        {
            if (this.requestReceived)
            {
                this.CloseRequestWindow();
            }
            if (this.videoForm != null)
            {
                this.videoForm.OnDestHungUpVideo();
                this.ownerForm.AppendSysMessage(myself ? "您已离线，视频会话结束。" : "对方已离线，视频会话结束。");
            }
        }
        #endregion

        #region 视频窗体
        private void OpenVideoForm(bool waitingAnswer, ClientType destType)
        {
            IVideoChatForm form = this.ownerForm.DoCreateVideoChatForm(waitingAnswer);
            form.ActiveHungUpVideo += new CbGeneric(this.videoForm_ActiveHungUpVideo);
            form.ConnectorDisconnected += new CbGeneric(this.videoForm_ConnectorDisconnected);
            form.FormClosed += new CbGeneric(this.videoForm_FormClosed);
            this.videoForm = form;
            form.Initialize(MultimediaManagerFactory.GetSingleton(), ESFramework.MSideHelper.ConstructLoginID(this.friend.ID, destType));
            this.ownerForm.AddDisplayedPanel(this.PanelTitle, (Window)form);
        }

        private void videoForm_ActiveHungUpVideo()
        {
            if (this.resourceCenter.Connected)
            {
                this.resourceCenter.ClientOutter.SendMediaCommunicate(this.friend.ID, CommunicateMediaType.Video, CommunicateType.Terminate, null);
            }
            this.ownerForm.AppendSysMessage("您挂断了视频会话。");
        }

        private void videoForm_ConnectorDisconnected()
        {
            if (this.resourceCenter.Connected)
            {
                this.resourceCenter.ClientOutter.SendMediaCommunicate(this.friend.ID, CommunicateMediaType.Video, CommunicateType.Terminate, null);
            }
            this.ownerForm.AppendSysMessage("视频连接已中断，视频会话结束。");
        }

        private void videoForm_FormClosed()
        {
            this.videoForm = null;
            this.ownerForm.RemoveDisplayedPanel(this.PanelTitle);
        }
        #endregion

        private void CloseRequestWindow()
        {
            this.requestReceived = false;
            this.requestWindow.Hide();
        }
    }
}
