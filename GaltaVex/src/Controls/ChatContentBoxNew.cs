using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ESBasic;
using ESFramework.Boost.Helpers;
using ESPlus.Application.FileTransfering;
using ESPlus.FileTransceiver;
using ESPlus.Rapid;
using GaltaVex.Models;
using TalkBase;
using Telrorix.ChatRendering;

namespace GaltaVex.Controls
{
    /// <summary>
    /// 聊天框：由 Telrorix 的 ChatRender 排列与绘制聊天项，WpfRender 绘制，RenderDataProvider 提供数据。
    /// 本控件放在 ChatPanel.contentScrollViewer 中，高度即全部内容的高度；可见区域为滚动条的视口。
    /// 渲染器可能在其它线程上要求重绘或改变高度，都转到界面线程执行。
    /// </summary>
    public class ChatContentBoxNew : UserControl, Telrorix.ChatRendering.IChatControl, IChatRender
    {
        private IChatRender chatRender;
        private IRapidPassiveEngine rapidPassiveEngine;
        private string destID;
        private System.Drawing.Size surfaceSize = System.Drawing.Size.Empty;
        private HttpFileController4Render fileController4RenderOfHttp = new HttpFileController4Render();

        /// <summary>
        /// 所在的 ChatPanel。
        /// </summary>
        public ChatPanel parent;

        /// <summary>
        /// 群聊中点击他人头像（@ 此人）。
        /// </summary>
        public event CbGeneric<ZaltaVexPlus, string> UserClicked;

        public ChatContentBoxNew()
        {
            this.Background = Brushes.Transparent;
            this.Focusable = true;
            this.SizeChanged += new SizeChangedEventHandler(this.ChatContentBoxNew_SizeChanged);
            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(this.ChatContentBoxNew_IsVisibleChanged);
        }

        public IChatRender ChatRender
        {
            get { return this.chatRender; }
        }

        public HttpFileController4Render FileController4RenderOfHttp
        {
            get { return this.fileController4RenderOfHttp; }
        }

        #region 初始化
        public void SetEngine(IRapidPassiveEngine engine, string _destID)
        {
            this.rapidPassiveEngine = engine;
            this.destID = _destID;
        }

        /// <summary>
        /// 须先设置 parent（其 ChatUnit 即当前会话）。
        /// </summary>
        public void Initialize(IRapidPassiveEngine engine, string _destID)
        {
            this.SetEngine(engine, _destID);
            IUnit unit = this.parent.ChatUnit;
            RenderDataProvider provider = new RenderDataProvider(unit);
            this.chatRender = ChatRenderFactory.CreateChatRender();
            this.chatRender.Initialize(ChatRenderFactory.CreateWpfRender(provider.GetEmotions()), provider, this, engine.CurrentUserID, _destID, !unit.IsUser);
            this.chatRender.HeadImageClicked += new Action<string>(this.ChatRender_HeadImageClicked);
        }

        private void ChatRender_HeadImageClicked(string speakerID)
        {
            if (this.parent.ChatUnit.IsUser || speakerID == this.rapidPassiveEngine.CurrentUserID)
            {
                return;
            }
            EvteMex.ZaltaVex user = App.ResourceCenter.ClientGlobalCache.GetUser(speakerID);
            if (user != null)
            {
                this.UserClicked?.Invoke(new ZaltaVexPlus(user), "@");
            }
        }
        #endregion

        #region ChatPanel 调用
        public void AddChatItemSystemMessage(string msg, int? index = null)
        {
            this.chatRender.AddChatItemSystemMessage(msg, index);
            this.InvalidateSurface();
        }

        public void ScrollToBottom()
        {
            this.UpdateLayout();
            this.parent.contentScrollViewer.ScrollToBottom();
        }

        public void RefreshUI()
        {
            this.InvalidateSurface();
        }

        /// <summary>
        /// 按当前宽度重新排列全部聊天项（插入一页历史消息之后）。
        /// </summary>
        public void ReRender()
        {
            this.RenderSurfaceSizeChanged?.Invoke(this.surfaceSize);
            this.InvalidateSurface();
        }

        public void Clear()
        {
            this.chatRender.ClearAll();
        }

        public void ReCallMsg(string msgID, string operatorName)
        {
            this.chatRender.RecallChatMessage(msgID, operatorName);
            this.InvalidateSurface();
        }

        public void RecallMsg4Room(string msgID, string operatorName)
        {
            this.ReCallMsg(msgID, operatorName);
        }

        public void CopySelection()
        {
            string text = this.chatRender.GetSelectedText();
            if (!string.IsNullOrEmpty(text))
            {
                Clipboard.SetText(text);
            }
        }

        /// <summary>
        /// 在滚动区内按下鼠标时取得焦点，Ctrl+C 才能到达滚动区的 KeyDown。
        /// </summary>
        public void ContentScrollPreviewMouseDown(MouseButtonEventArgs e)
        {
            this.Focus();
        }

        public void KeepScrollPosition(double verticalOffset)
        {
            this.RenderSurfaceYScrollChanged?.Invoke((int)verticalOffset);
            this.InvalidateVisual();
        }

        public void ContentScrollSizeChanged()
        {
            this.UpdateSurfaceSize();
        }
        #endregion

        #region 可见区域
        private void ChatContentBoxNew_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.UpdateSurfaceSize();
        }

        /// <summary>
        /// 可见区域为本控件的宽度与滚动条视口的高度；只有改变时才通知渲染器（重新排列会改变本控件的高度）。
        /// </summary>
        private void UpdateSurfaceSize()
        {
            double height = this.parent != null ? this.parent.contentScrollViewer.ViewportHeight : this.ActualHeight;
            System.Drawing.Size size = new System.Drawing.Size((int)this.ActualWidth, (int)height);
            if (size == this.surfaceSize)
            {
                return;
            }
            this.surfaceSize = size;
            this.RenderSurfaceSizeChanged?.Invoke(size);
            this.InvalidateVisual();
        }

        private void ChatContentBoxNew_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            this.VisiableChanged?.Invoke((bool)e.NewValue);
        }
        #endregion

        #region 绘制与鼠标
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            if (this.chatRender != null)
            {
                this.chatRender.Render(drawingContext);
            }
        }

        private static System.Drawing.Point ToPoint(Point p)
        {
            return new System.Drawing.Point((int)p.X, (int)p.Y);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            this.WhenMouseMove?.Invoke(ToPoint(e.GetPosition(this)));
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            this.WhenMouseLeave?.Invoke(ToPoint(e.GetPosition(this)));
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            this.WhenMouseDown?.Invoke(e.ChangedButton == MouseButton.Left, ToPoint(e.GetPosition(this)));
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            this.WhenMouseUp?.Invoke(e.ChangedButton == MouseButton.Left, ToPoint(e.GetPosition(this)));
        }
        #endregion

        #region Telrorix.ChatRendering.IChatControl
        System.Drawing.Size Telrorix.ChatRendering.IChatControl.RenderSize
        {
            get { return this.surfaceSize; }
        }

        public event Action<System.Drawing.Point> WhenMouseMove;
        public event Action<System.Drawing.Point> WhenMouseLeave;
        public event Action<bool, System.Drawing.Point> WhenMouseDown;
        public event Action<bool, System.Drawing.Point> WhenMouseUp;
        public event Action<System.Drawing.Size> RenderSurfaceSizeChanged;
        public event Action<int> RenderSurfaceYScrollChanged;
        public event Action<bool> VisiableChanged;

        public void InvalidateSurface()
        {
            if (this.Dispatcher.CheckAccess())
            {
                this.InvalidateVisual();
                return;
            }
            this.Dispatcher.BeginInvoke(new Action(this.InvalidateVisual));
        }

        public void SetRenderTotalHeight(int totalHeight)
        {
            if (this.Dispatcher.CheckAccess())
            {
                this.Height = totalHeight;
                return;
            }
            this.Dispatcher.BeginInvoke(new Action(() => this.Height = totalHeight));
        }
        #endregion

        #region IChatRender：转给 ChatRender
        public event Action<string, string> CardClicked { add { this.chatRender.CardClicked += value; } remove { this.chatRender.CardClicked -= value; } }
        public event Action<string> CommunicateClicked { add { this.chatRender.CommunicateClicked += value; } remove { this.chatRender.CommunicateClicked -= value; } }
        public event Action<string> SnapClicked { add { this.chatRender.SnapClicked += value; } remove { this.chatRender.SnapClicked -= value; } }
        public event Action<string, object> ImageClicked { add { this.chatRender.ImageClicked += value; } remove { this.chatRender.ImageClicked -= value; } }
        public event Action<string, object> AudioMessageClicked { add { this.chatRender.AudioMessageClicked += value; } remove { this.chatRender.AudioMessageClicked -= value; } }
        public event Action<System.Drawing.Point, ChatMessageType, string> ContextMenuCalled { add { this.chatRender.ContextMenuCalled += value; } remove { this.chatRender.ContextMenuCalled -= value; } }
        public event Action<string> HeadImageClicked { add { this.chatRender.HeadImageClicked += value; } remove { this.chatRender.HeadImageClicked -= value; } }

        public void Initialize(ISysRender render, IRenderDataProvider provider, Telrorix.ChatRendering.IChatControl ctrl, string myID, string _destID, bool isGroup) { this.chatRender.Initialize(render, provider, ctrl, myID, _destID, isGroup); }
        public void RegisterFileController(IFileController4Render fileController, System.Func<ITransferingProject, bool> filter, IFileOperator fileOperator) { this.chatRender.RegisterFileController(fileController, filter, fileOperator); }
        public void Render(object drawingContext) { this.chatRender.Render(drawingContext); }
        public void AddChatItemImage(string msgID, string userID, object image, System.Drawing.Size imgSize, bool isRead, ESFramework.IProgressObserverable observerable = null, int? index = null) { this.chatRender.AddChatItemImage(msgID, userID, image, imgSize, isRead, observerable, index); }
        public void AddChatItemText(string msgID, string userID, string text, bool isRead, ReferencedChatMessage referenced = null, System.Drawing.Color? textColor = null, int? index = null) { this.chatRender.AddChatItemText(msgID, userID, text, isRead, referenced, textColor, index); }
        public void AddChatItemMedia(string msgID, string userID, string duration, bool isAudioCommunicate, int? index = null) { this.chatRender.AddChatItemMedia(msgID, userID, duration, isAudioCommunicate, index); }
        public void AddChatItemCard(string msgID, string userID, string cardUserID, int? index = null) { this.chatRender.AddChatItemCard(msgID, userID, cardUserID, index); }
        public void AddChatItemSnap(string msgID, string userID, int? index = null) { this.chatRender.AddChatItemSnap(msgID, userID, index); }
        public void AddChatItemAudio(string msgID, string userID, int audioMessageSecs, object audioMessage, int? index = null) { this.chatRender.AddChatItemAudio(msgID, userID, audioMessageSecs, audioMessage, index); }
        public void AddChatItemTime(DateTime dt, int? index = null) { this.chatRender.AddChatItemTime(dt, index); }
        public void AddChatItemFile(string msgID, string userID, string fileName, ulong fileSize, FileTransState state, int? index = null, bool offline = true) { this.chatRender.AddChatItemFile(msgID, userID, fileName, fileSize, state, index, offline); }
        public void RecallChatMessage(string msgID, string operatorName) { this.chatRender.RecallChatMessage(msgID, operatorName); }
        public void StartPlayAudioMessageAnimation(string msgID) { this.chatRender.StartPlayAudioMessageAnimation(msgID); }
        public void StopPlayAudioMessageAnimation(string msgID = null) { this.chatRender.StopPlayAudioMessageAnimation(msgID); }
        public bool IsPlayingAudioMessageAnimation(string msgID) { return this.chatRender.IsPlayingAudioMessageAnimation(msgID); }
        public void RemoveChatMessage(string msgID) { this.chatRender.RemoveChatMessage(msgID); }
        public void RemoveChatItem(string msgID) { this.chatRender.RemoveChatItem(msgID); }
        public void ClearAll() { this.chatRender.ClearAll(); }
        public string GetSelectedText() { return this.chatRender.GetSelectedText(); }
        public void Dispose() { this.chatRender.Dispose(); }
        #endregion
    }

    /// <summary>
    /// 群共享文件经 HTTP 下载：按消息ID在本地聊天记录中取文件地址，开始下载到 savePath。
    /// </summary>
    public class HttpFileController4Render
    {
        public HttpDownloader ReceiveFile(string msgID, string savePath)
        {
            ChatMessageRecord record = App.ResourceCenter.LocalChatRecordPersister.GetChatMessageRecord4GUID(msgID);
            if (record == null)
            {
                return null;
            }
            HttpDownloader downloader = new HttpDownloader(record.SourceFileUrl, savePath, new HttpProject() { ProjectID = msgID });
            downloader.StartAsyn();
            return downloader;
        }
    }
}
