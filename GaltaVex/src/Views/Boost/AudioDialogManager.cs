using System;
using ESBasic;
using ESFramework;
using GaltaVex.Controls;
using OMCS.Passive;
using TalkBase;
using TalkBase.Client;

namespace GaltaVex.Views.Boost
{
    /// <summary>
    /// 与一个好友的语音通话：发出请求、应答对方的请求，并按信令打开、关闭通话窗口。
    /// 信令为 CommunicateMediaType.Audio 的 Request/Agree/Reject/Terminate。
    /// 两个窗口都只隐藏不关闭，故每个管理器各用一个实例。
    /// </summary>
    public class AudioDialogManager<TUser, TGroup, TOrg>
        where TUser : class, IUser, new()
        where TGroup : IGroup, new()
        where TOrg : IOrgItem, new()
    {
        private const string PanelTitle = "语音通话";
        private ResourceCenter<TUser, TGroup, TOrg> resourceCenter;
        private FriendChatBox ownerForm;
        private TUser friend;
        private AudioChatCallHandleWindow callWindow = null;
        private AudioChatAcceptHandleWindow acceptWindow = null;
        private ClientType requestSourceType;
        private bool requestReceived = false;
        private bool isCalling = false;

        public AudioDialogManager(ResourceCenter<TUser, TGroup, TOrg> rc, FriendChatBox owner, TUser friend)
        {
            this.resourceCenter = rc;
            this.ownerForm = owner;
            this.friend = friend;
        }

        /// <summary>
        /// 有未应答的请求、正在等待对方应答或通话中时为 true。
        /// </summary>
        public bool isChatAudio
        {
            get { return this.requestReceived || this.isCalling; }
        }

        #region 发出请求
        public void RequestAudioDialog()
        {
            if (!this.resourceCenter.Connected)
            {
                return;
            }
            this.ShowCallWindow(true);
            this.resourceCenter.ClientOutter.SendMediaCommunicate(this.friend.ID, CommunicateMediaType.Audio, CommunicateType.Request, null);
            this.ownerForm.AppendSysMessage("您向对方发出了语音通话请求，请等待对方应答。");
        }
        #endregion

        #region 处理对方的信令
        public void HandleAudioDialog(ClientType sourceType, CommunicateType type, string tag)
        {
            GlobalResourceManager.UiSafeInvoker.ActionOnUI<ClientType, CommunicateType>(this.do_HandleAudioDialog, sourceType, type);
        }

        private void do_HandleAudioDialog(ClientType sourceType, CommunicateType type)
        {
            if (type == CommunicateType.Request)
            {
                // 正在语音时再来的请求直接拒绝。
                if (this.isChatAudio)
                {
                    this.resourceCenter.ClientOutter.SendMediaCommunicate(this.friend.ID, CommunicateMediaType.Audio, CommunicateType.Reject, null);
                    return;
                }
                this.requestReceived = true;
                this.requestSourceType = sourceType;
                if (this.acceptWindow == null)
                {
                    this.acceptWindow = new AudioChatAcceptHandleWindow();
                    this.acceptWindow.AudioRequestAnswerd += new CbGeneric<bool>(this.acceptWindow_AudioRequestAnswerd);
                }
                this.acceptWindow.Initialize(this.friend);
                this.acceptWindow.Show_Topmost();
                this.ownerForm.AppendSysMessage("对方请求与您进行语音通话。");
                return;
            }

            if (type == CommunicateType.Agree && this.isCalling)
            {
                this.callWindow.OnAgree(MultimediaManagerFactory.GetSingleton(), ESFramework.MSideHelper.ConstructLoginID(this.friend.ID, sourceType));
                this.ownerForm.AppendSysMessage("对方同意了您的语音通话请求。");
                return;
            }

            if (type == CommunicateType.Reject && this.isCalling)
            {
                this.EndCall();
                this.ownerForm.AppendSysMessage("对方拒绝了您的语音通话请求。");
                return;
            }

            if (type == CommunicateType.Terminate)
            {
                if (this.requestReceived)
                {
                    this.requestReceived = false;
                    this.acceptWindow.Hide();
                    this.ownerForm.AppendSysMessage("对方取消了语音通话请求。");
                    return;
                }
                if (this.isCalling)
                {
                    this.EndCall();
                    this.ownerForm.AppendSysMessage("对方挂断了语音通话。");
                }
            }
        }

        private void acceptWindow_AudioRequestAnswerd(bool agree)
        {
            this.requestReceived = false;
            this.acceptWindow.Hide();
            if (!agree)
            {
                this.resourceCenter.ClientOutter.SendMediaCommunicate(this.friend.ID, CommunicateMediaType.Audio, CommunicateType.Reject, null);
                this.ownerForm.AppendSysMessage("您拒绝了对方的语音通话请求。");
                return;
            }
            this.resourceCenter.ClientOutter.SendMediaCommunicate(this.friend.ID, CommunicateMediaType.Audio, CommunicateType.Agree, null);
            this.ShowCallWindow(false);
            // 连接请求方发出请求的那台设备的麦克风。
            this.callWindow.OnAgree(MultimediaManagerFactory.GetSingleton(), ESFramework.MSideHelper.ConstructLoginID(this.friend.ID, this.requestSourceType));
        }

        /// <summary>
        /// 我在其他设备上应答了对方的请求：本机的应答窗口关闭。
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
            this.requestReceived = false;
            this.acceptWindow.Hide();
            this.ownerForm.AppendSysMessage(string.Format("已在{0}上{1}了语音通话请求。", answerType, agree ? "同意" : "拒绝"));
        }

        /// <summary>
        /// 我或对方离线：未应答的请求与通话都结束。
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
                this.acceptWindow.Hide();
            }
            if (this.isCalling)
            {
                this.EndCall();
                this.ownerForm.AppendSysMessage(myself ? "您已离线，语音通话结束。" : "对方已离线，语音通话结束。");
            }
        }
        #endregion

        #region 通话窗口
        private void ShowCallWindow(bool isSender)
        {
            if (this.callWindow == null)
            {
                this.callWindow = new AudioChatCallHandleWindow();
                this.callWindow.AudioTerminated += new CbGeneric(this.callWindow_AudioTerminated);
            }
            this.callWindow.Initialize(this.friend);
            this.callWindow.IsSender = isSender;
            this.isCalling = true;
            this.ownerForm.AddDisplayedPanel(PanelTitle, this.callWindow);
        }

        /// <summary>
        /// 本方挂断（窗口已记下通话或未接来电）：通知对方。
        /// </summary>
        private void callWindow_AudioTerminated()
        {
            if (!this.isCalling)
            {
                return;
            }
            this.isCalling = false;
            if (this.resourceCenter.Connected)
            {
                this.resourceCenter.ClientOutter.SendMediaCommunicate(this.friend.ID, CommunicateMediaType.Audio, CommunicateType.Terminate, null);
            }
            this.ownerForm.RemoveDisplayedPanel(PanelTitle);
            this.ownerForm.AppendSysMessage("您挂断了语音通话。");
        }

        /// <summary>
        /// 对方结束了通话：断开麦克风并收起窗口，不再通知对方。
        /// </summary>
        private void EndCall()
        {
            if (!this.isCalling)
            {
                return;
            }
            this.isCalling = false;
            this.callWindow.OnTerminate();
            this.ownerForm.RemoveDisplayedPanel(PanelTitle);
        }
        #endregion
    }
}
