/*
 * Hosts one conversation with a user, with the current user themself, or with a group. Initialize
 * binds the panel to a chat unit and sets the role flags. It then wires the chat box renderer's
 * events, renders the newest history page and the page before it, and scrolls to the end. The
 * record queries and text colouring read shared state that Initialize and the AdminLists setter
 * fill: ChatUnit, pageSize and the admin list. ChatUnit must therefore be set before any history
 * method runs. A separate timer counts voice-recording ticks and confirms the recording
 * automatically.
 */
using ESBasic;
using ESBasic.ObjectManagement.Managers;
using Telrorix.ChatRendering;
using GaltaVex.Models;
using GaltaVex.ScreenCapturears;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TalkBase;
using TalkBase.Client.Application;

namespace GaltaVex.Controls
{
    public partial class ChatPanel : UserControl
    {
        private double oldHeight;
        private bool loadRecord4Server;
        private bool allHistoryLoaded;
        private string AtFilter;

        #region 离线消息加载标记
        public bool IsLoadOfflineMsg { get; set; }
        #endregion
        #region 发送消息事件
        internal event Func<bool> SendingCondition;
        internal event Func<bool> SendingCondition2;
        #endregion

        #region 最后发送的消息时间
        private DateTime lastMessageTime;
        public DateTime LastMessageTime
        {
            get
            {
                return this.lastMessageTime;
            }
            set
            {
                this.lastMessageTime = value;
            }
        }
        #endregion

        #region 管理列表
        /// <summary>
        /// GetTextColor checks speakers against this list; the setter swaps the whole list
        /// reference rather than copying entries.
        /// </summary>
        internal List<string> AdminLists { 
            get
            {
                return this.adminLists;
            }
            set
            {
                this.adminLists = value;
            }
        }
        #endregion

        #region 加载历史消息到界面
        /// <summary>
        /// 加载历史消息到界面
        /// </summary>
        public void Initialize(IUnit dest)
        {
            this.ChatUnit = dest;
            if (!this.ChatUnit.IsUser)
            {
                // IsUser is set true in the constructor, so it only turns false here, for non-user
                // units such as groups.
                this.IsUser = false;
            }
            else
            {
                // IsAssistant marks a conversation whose unit ID equals the signed-in user's own
                // ID, a chat with oneself.
                this.IsAssistant = this.ChatUnit.ID == App.MainWindow.MyID;
            }

            // The snapshot button appears only for one-to-one chats with someone other than the
            // current user.
            if (this.IsUser && !this.IsAssistant)
            {//单人聊天
                this.snpBtn.Visibility = Visibility.Visible;
            }

            // The chat box gets its parent and unit ID before initView subscribes to its
            // ChatRender events.
            this.chatBox.parent = this;
            this.chatBox.Initialize(App.PassiveEngine, dest.ID);
            this.initView();

            // 每次打开一个聊天会话的时候，都刷新历史消息
            ChatRecordPage record = GetChatRecordPage(pageIndex);
            // An empty or null page leaves firstMsgID unset and renders nothing, though the scroll
            // calls below still run.
            if (record != null && record.Content.Count > 0)
            {
                // firstMsgID keeps the GUID of the first record on the loaded page.
                this.firstMsgID = record.Content[0].GUID;
                // The index comes from the returned page, not from the request. If the page
                // reports index 2, page 1 is rendered first with false and then page 2 with true.
                // A page at index 0 renders alone.
                int previousIndex = record.PageIndex;
                if (previousIndex > 0)
                {
                    previousIndex--;
                    ChatRecordPage previous = GetChatRecordPage(previousIndex);
                    SetHistoryChatMessageRecord(previous, false);
                }
                SetHistoryChatMessageRecord(record, true);
            }

            // UpdateGroupFileShare returns early until this flag is set, so file refreshes wait
            // until history has been rendered.
            this.isLoadHistory = true;
            ScrollToEnd();
            this.chatBox.ScrollToBottom();
        }
        #endregion
        #region 聊天初始化
        bool hiddenMainWindow = true;
        bool isLoadHistory = false;
        bool audioMessageControllerIniDone = false;
        ObjectManager<string, string> atUsersManager = new ObjectManager<string, string>();
        List<string> adminLists = new List<string>();
        /// <summary>
        /// lastMessageTime starts at DateTime.MinValue, so any real message time is later than it.
        /// </summary>
        public ChatPanel()
        {
            IsUser = true;
            IsAssistant = false;

            lastMessageTime = DateTime.MinValue;

            this.InitializeComponent();

            // Passing true as handledEventsToo means these handlers still fire when the
            // RichTextBox has already marked the drag or drop event as handled.
            this.inputbox.AddHandler(RichTextBox.DragOverEvent, new System.Windows.DragEventHandler(RichTextBox_DragOver), true);
            this.inputbox.AddHandler(RichTextBox.DropEvent, new System.Windows.DragEventHandler(inputbox_Drop), true);

            sendCount = 0;
        }

        private void initView()
        {
            this.emotionPanel.EmotionClicked += new CbGeneric<int, ImageSource>(this.EmotionPanel_EmotionClicked);
            this.groupChatUserListPanel.UserClicked += new CbGeneric<ZaltaVexPlus, string>(this.GroupChatUserListPanel_UserClicked1);
            this.FocusInputBox();
            this.chatBox.UserClicked += new CbGeneric<ZaltaVexPlus, string>(this.GroupChatUserListPanel_UserClicked1);
            this.chatBox.ChatRender.AudioMessageClicked += this.ChatBoxCore_AudioMessageClicked;
            this.chatBox.ChatRender.SnapClicked += this.ChatRender_SnapClicked;
            this.chatBox.ChatRender.ContextMenuCalled += this.ChatRender_ContextMenuCalled;
            this.chatBox.ChatRender.ImageClicked += this.ChatRender_ImageClicked;
            this.chatBox.ChatRender.CardClicked += this.ChatRender_CardClicked;
        }

        /// <summary>
        /// Number of records requested per history page in GetChatRecordPage.
        /// </summary>
        private int pageSize = 20;
        internal bool IsUser;
        internal bool IsAssistant;
        internal IUnit ChatUnit;
        int pageIndex = 0;
        string firstMsgID;
        private System.Timers.Timer audioTimer;
        private int audioDuration;
        internal IChatRecordGetter CurrentChatRecordGetter
        {
            // The getter is read from the application's resource centre on every access rather
            // than cached.
            get
            {
                return App.ResourceCenter.ChatRecordGetter;
            }
        }

        /// <summary>
        /// Groups are queried by group ID alone. Personal chats are queried by the pair of the
        /// current user's ID and the chat unit's ID. Both use the All time scope.
        /// </summary>
        private ChatRecordPage GetChatRecordPage(int pageIndex)
        {
            ChatRecordPage page = null;
            if (this.ChatUnit.UnitType == UnitType.Group) //如果是群
            {
                page = this.CurrentChatRecordGetter.GetGroupChatRecordPage(ChatRecordTimeScope.All, this.ChatUnit.ID, this.pageSize, pageIndex);
            }
            else
            {
                page = this.CurrentChatRecordGetter.GetChatRecordPage(ChatRecordTimeScope.All, App.MainWindow.MyID, this.ChatUnit.ID, this.pageSize, pageIndex);
            }
            return page;
        }
        /// <summary>
        /// Fetches every record as one page, with size int.MaxValue and index 0, then scans from
        /// the end of the content list. For content [A, B, C] where C has NeedDisplay false, the
        /// result is B.
        /// </summary>
        ChatMessageRecord GetLastRecord()
        {
            ChatRecordPage page = null;
            ChatMessageRecord lastRecord = null;
            if (this.ChatUnit.UnitType == UnitType.Group)
            {
                page = this.CurrentChatRecordGetter.GetGroupChatRecordPage(ChatRecordTimeScope.All, this.ChatUnit.ID, int.MaxValue, 0);
            }
            else
            {
                page = this.CurrentChatRecordGetter.GetChatRecordPage(ChatRecordTimeScope.All, App.MainWindow.MyID, this.ChatUnit.ID, int.MaxValue, 0);
            }

            if (page != null && page.TotalCount > 0)
            {
                List<ChatMessageRecord> list = page.Content;
                if (list.Count() > 0)
                {
                    // List.Reverse reorders page.Content in place, so the page object is left
                    // reversed.
                    list.Reverse();
                    foreach (ChatMessageRecord r in list)
                    {
                        // Records no longer displayed and group records are skipped. If none
                        // remain, the method returns null.
                        if (!r.NeedDisplay || r.IsGroupChat2)
                        {
                            continue;
                        }
                        lastRecord = r;
                        break;
                    }
                }
            }

            return lastRecord;
        }
        #endregion


        #region 显示时间
        private void AppendSendTime(DateTime time, int? index = null)
        {
            // Rendering a time marker also updates LastMessageTime, keeping the property in step
            // with the last marker shown.
            LastMessageTime = time;
            this.chatBox.ChatRender.AddChatItemTime(time, index);
        }
        #endregion

        #region 渲染表情聊天消息
        internal void RenderEmotionText(TextChatContract contact, ReferencedChatMessage referenced = null, int? index = null)
        {
            if (contact == null)
                return;
            // Text colour depends on the speaker, through GetTextColor and the admin list.
            chatBox.ChatRender.AddChatItemText(contact.Guid, contact.SpeakerID, contact.ContentStr, true, referenced, GetTextColor(contact.SpeakerID), index);
        }

        internal void RenderSnapMsg(ChatMessageRecord record, int? index = null)
        {
            if (record == null)
            {
                return;
            }
            this.chatBox.ChatRender.AddChatItemSnap(record.GUID, record.SpeakerID, index);
        }

        private int receiveAtCount;
        #endregion


        #region 群文件
        private IOwnerChatForm chatRoom;
        public IOwnerChatForm ChatRoom
        {
            get
            {
                return this.chatRoom;
            }
            set
            {
                this.chatRoom = value;
            }
        }

        /// <summary>
        /// 群文件版本的更新
        /// </summary>
        private void UpdateGroupFileShare()
        {
            if (this.isLoadHistory == false)
                return;
            // Only a GroupChatBox owner has a file share to refresh; other IOwnerChatForm types
            // are skipped.
            GroupChatBox box = this.chatRoom as GroupChatBox;
            if (box != null && box.groupFileShare != null)
            {
                box.groupFileShare.RefreshFiles();
            }
        }
        #endregion

        #region 引用消息
        internal GaltaVex.Models.QuoteMessage reference;
        #endregion

        bool isSnpChat;
        #region 渲染图片消息
        private void RenderImage(ImageChatContract contact, int? index = null)
        {
            if (contact == null)
                return;

            this.chatBox.ChatRender.AddChatItemImage(contact.Guid, contact.SpeakerID, contact.ImageSource, contact.ImgSize, true, null, index);

            // After the image item is added, the record-change helper is notified with this chat
            // unit's ID.
            EvteMex.CommonHelper.ChatRecodChange(ChatUnit.ID, true);
        }

        private TextChatContract GetTextContract(ChatMessageRecord record)
        {
            // History contracts take their show-time flag from the main window's per-record
            // decision.
            return new TextChatContract(record, App.MainWindow.ShowTimeOfHistoryMessage(record));
        }

        internal TextChatContract GetTextContract(string content)
        {
            return new TextChatContract(App.MainWindow.MyID, this.ChatUnit.ID, content);
        }

        private ImageChatContract GetChatContactImage(ChatMessageRecord record)
        {
            ImageChatContract contract = null;
            // Returns null when the thumbnail file does not exist, so callers must handle a
            // missing contract.
            if (File.Exists(record.ThumbnailUrl))
            {
                System.Drawing.Image image = System.Drawing.Image.FromFile(record.ThumbnailUrl);
                try
                {
                    ImageSource source = EvteMex.CommonHelper.ChangeBitmapToImageSource((System.Drawing.Bitmap)image);
                    contract = new ImageChatContract(record, source);
                }
                finally
                {
                    // The System.Drawing image is disposed after conversion, and the finally block
                    // disposes it even when the conversion throws.
                    if (image != null) image.Dispose();
                }
            }

            return contract;
        }

        #endregion

        #region 窗口改变时划屏刷新
        internal void Window_Changed()
        {
            // Resizing or other window changes keep the view pinned to the newest message.
            this.chatBox.ScrollToBottom();
        }
        #endregion

        #region 发送按钮

        int sendCount;
        bool isContinure;


        #endregion

        //管理员的聊天内容的红黄字设定
        #region 字体颜色
        /// <summary>
        /// 根据管理权限确认文字颜色，其他管理员红色，自己是管理员时黄色
        /// </summary>
        private System.Drawing.Color? GetTextColor(string destID)
        {
            // Example with admins ["u1", "u2"] and current user "u2": speaker u1 gets Red and
            // speaker u2 gets Yellow. A speaker not in the list gets null, meaning no override
            // colour. Because adminLists starts empty, every speaker gets null until AdminLists is
            // assigned.
            if (AdminLists.Contains(destID) && destID != App.MainWindow.MyID)
            {
                return System.Drawing.Color.Red;
            }
            else if (AdminLists.Contains(destID))
            {
                return System.Drawing.Color.Yellow;
            }
            else
            {
                return null;
            }
        }
        #endregion

        #region 语音聊天相关
        private void AudioTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // System.Timers.Timer raises Elapsed on a thread-pool thread when no
            // SynchronizingObject is set. The counter is checked before it is incremented:
            // starting from 0, the confirm handler first runs on the 60th tick, when audioDuration
            // is 59. It runs again on every later tick until the timer is stopped.
            if ((audioDuration > 58))
            {
                audioMessageComfirmButton_Click(null, null);
            }
            audioDuration++;
        }

        private void CancleAudioTimer()
        {
            // Stopping the timer and zeroing the counter means the next recording counts from the
            // start again.
            audioTimer.Stop();
            audioDuration = 0;
        }
        #endregion
    }
}
