/*
 * Lays out and draws a vertical list of chat items on a surface supplied by an IChatControl, and
 * turns that control's mouse, scroll, resize and visibility callbacks into item actions and public
 * events. Items are kept in itemList in display order. Each add or remove adjusts the running
 * totalHeight reported to the control and drops the cached visible-item list, which GetVisualItems
 * rebuilds on demand from the scroll offset and surface height. Rendering, hit-testing and GIF
 * animation all walk that cached list with the same running Y sum, so they agree on where each
 * item sits. File-transfer controllers registered after Initialize feed state and progress into
 * file items looked up by project ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Drawing;
using Telrorix.ChatRendering;
using Telrorix.Addins.ChatRendering;
using ESPlus.Application.FileTransfering;
using ESBasic.Helpers;
using ESFramework;
using ESPlus.FileTransceiver;
using ESBasic.ObjectManagement.Managers;

namespace Telrorix.ChatRendering
{
    /// <summary>
    /// Changes to the item list, totalHeight and the visible-item cache are made inside lock(this),
    /// because the GIF timer callback reads the visible items from a thread-pool thread.
    /// </summary>
    class ChatRender : IChatRender
    {
        /// <summary>
        /// Exists only while the control is visible; it is null when hidden, which is how
        /// ChatControl_VisiableChanged decides whether to create a new one.
        /// </summary>
        private System.Threading.Timer timer4Gif;
        /// <summary>
        /// Used both as the timer period and as the elapsed time passed to each GIF's OnTick, so
        /// GIF frame timing assumes ticks arrive on schedule.
        /// </summary>
        private int timerTickMS = 30;

        /// <summary>
        /// Keyed by message ID, which for received files is the transfer project ID, so transfer
        /// events can find the file box they update.
        /// </summary>
        private ObjectManager<string, ChatItemFile> chatItemFileManager = new ObjectManager<string, ChatItemFile>();

        /// <summary>
        /// Read only when an item is constructed, so changing it affects items added afterwards and
        /// not those already in the list.
        /// </summary>
        public bool ShowUnReadTip { get; set; }

        #region  初始化

        public event Action<Exception> ExceptionOccured;
        public event Action<string, string> CardClicked;
        public event Action<string> CommunicateClicked;
        public event Action<string> SnapClicked;
        public event Action<string, object> ImageClicked;
        public event Action<string, object> AudioMessageClicked;
        public event Action<Point, ChatMessageType, string> ContextMenuCalled;
        public event Action<Point, string> HeadImageContextMenuCalled;
        public event Action<string> HeadImageClicked;
        public event Action<string> RefrenceClicked;
        public event Action<ChatMessageType, string, bool> ChatItemClicked;
        IRenderDataProvider renderDataProvider;
        /// <summary>
        /// myID is compared with each speaker ID to decide isMe; destID limits incoming file
        /// requests to this conversation's peer.
        /// </summary>
        string myID, destID;
        bool isGroup;
        ESPlus.Application.FileTransfering.IFileController4Render fileController4Send;
        ESPlus.Application.FileTransfering.IFileController4Render fileController4Receive;

        /// <summary>
        /// Never null after RegisterFileController, because a null filter is replaced by one that
        /// accepts every project.
        /// </summary>
        Func<ITransferingProject, bool> fileFilter;
        IFileOperator fileOperator;
        ISysRender sysRender;

        IChatControl chatControl;
        /// <summary>
        /// Width drives how items wrap; Height sets the size of the visible window in
        /// GetVisualItems.
        /// </summary>
        Size renderSurfaceSize;
        public ISysRender SysRender { get { return this.sysRender; } }

        /// <summary>
        /// Must run before anything else. It resets totalHeight to the top padding, stores the
        /// collaborators, subscribes to every control event and starts the GIF timer.
        /// </summary>
        public void Initialize(ISysRender render, IRenderDataProvider provider, IChatControl ctrl, string _myID, string _destID, bool _isGroup)
        {
            this.totalHeight = iniStartY;
            this.sysRender = render;
            this.renderDataProvider = provider;
            this.chatControl = ctrl;
            this.myID = _myID;
            this.destID = _destID;
            this.isGroup = _isGroup;
            this.renderSurfaceSize = chatControl.RenderSize;

            chatControl.WhenMouseMove += new Action<Point>(ChatControl_MouseMoved);
            chatControl.WhenMouseLeave += new Action<Point>(ChatControl_WhenMouseLeave);
            chatControl.WhenMouseDown += new Action<bool, Point>(ChatControl_WhenMouseDown);
            chatControl.WhenMouseUp += new Action<bool, Point>(ChatControl_WhenMouseUp);
            chatControl.RenderSurfaceSizeChanged += new Action<Size>(ChatControl_RenderSurfaceSizeChanged);
            chatControl.RenderSurfaceYScrollChanged += new Action<int>(ChatControl_RenderSurfaceYScrollChanged);
            chatControl.VisiableChanged += new Action<bool>(ChatControl_VisiableChanged);

            // Starts the GIF timer now instead of waiting for a first VisiableChanged event from
            // the control.
            this.ChatControl_VisiableChanged(true);
        }

        private void ChatControl_VisiableChanged(bool visiable)
        {
            if (visiable)
            {
                if (this.timer4Gif == null)
                {
                    // The first tick comes after one second and later ticks every timerTickMS.
                    // Callbacks run on thread-pool threads, hence the lock in timer1_Tick.
                    this.timer4Gif = new Timer(new TimerCallback(timer1_Tick), null, 1000, this.timerTickMS);
                }
            }
            else
            {
                // Disposing and nulling the timer lets a later visible event create a fresh one,
                // and a hidden control spends no time on GIF ticks.
                this.timer4Gif?.Dispose();
                this.timer4Gif = null;
            }
        }
        
        /// <summary>
        /// Advances only the GIFs in the visible list, so off-screen GIFs stay frozen until they
        /// scroll into view. A repaint is requested only when at least one GIF reports a change.
        /// </summary>
        void timer1_Tick(object state)
        {
            bool needUpdate = false;
            lock (this)
            {
                VisualItems vItems = this.GetVisualItems();
                for (int i = 0; i < vItems.Targets.Count; i++)
                {
                    ChatItemGif g = vItems.Targets[i] as ChatItemGif;
                    if (g != null)
                    {
                        // A true result from any GIF is enough to request one repaint after the
                        // loop.
                        if (g.OnTick(this.timerTickMS))
                        {
                            needUpdate = true;
                        }
                    }
                }
            }

            if (needUpdate)
            {
                // The repaint is requested after the lock is released, so it never runs while this
                // renderer's lock is held.
                this.chatControl.InvalidateSurface();
            }
        }
        #endregion

        #region IChatRender 成员

        /// <summary>
        /// Uses the same controller for both directions. The other overload then subscribes the
        /// transfer events only once.
        /// </summary>
        public void RegisterFileController(IFileController4Render fileController, Func<ITransferingProject, bool> filter, IFileOperator _fileOperator)
        {
            this.RegisterFileController(fileController, fileController, filter, _fileOperator);
        }

        public void RegisterFileController(IFileController4Render controller4Send,IFileController4Render controller4Receive, Func<ITransferingProject, bool> filter, IFileOperator _fileOperator)
        {
            // RenderSettings is addressed through its type, so this shared flag reflects the most
            // recent registration made by any ChatRender.
            RenderSettings.fileReceiveIsFileOutter = controller4Receive is ESPlus.Application.FileTransfering.Passive.IFileOutter;
            this.fileController4Send = controller4Send;
            this.fileController4Receive = controller4Receive;
            this.fileOperator = _fileOperator;
            this.fileFilter = filter ?? ((ITransferingProject pro) => true);
            // Requests sent by this side create file boxes, and the transfer events update their
            // state and progress.
            if (this.fileController4Send != null)
            {
                this.fileController4Send.FileRequestSent += new ESBasic.CbGeneric<ITransferingProject>(FileOutter_FileRequestSent);
                this.fileController4Send.FileTransferingEvents.FileTransStarted += new ESBasic.CbGeneric<ITransferingProject>(FileSendingEvents_FileTransStarted);
                this.fileController4Send.FileTransferingEvents.FileTransProgress += new CbFileSendedProgress(FileSendingEvents_FileTransProgress);
                this.fileController4Send.FileTransferingEvents.FileTransDisruptted += new ESBasic.CbGeneric<ITransferingProject, FileTransDisrupttedType, string>(FileTransferingEvents_FileTransDisruptted);
                this.fileController4Send.FileTransferingEvents.FileTransCompleted += new ESBasic.CbGeneric<ITransferingProject>(FileSendingEvents_FileTransCompleted);
                this.fileController4Send.FileTransferingEvents.FileResumedTransStarted += new ESBasic.CbGeneric<ITransferingProject>(FileSendingEvents_FileResumedTransStarted);
            }
            if (this.fileController4Receive != null)
            {
                // When the two controllers differ, the receive side needs its own transfer-event
                // subscriptions. When they are the same object, the send branch has already
                // subscribed them and only the request event is added, so each event reaches its
                // handler once.
                if (this.fileController4Receive != this.fileController4Send)
                {
                    this.fileController4Receive.FileRequestReceived += new CbFileRequestReceived(FileController4Send_FileRequestReceived);
                    this.fileController4Receive.FileTransferingEvents.FileTransStarted += new ESBasic.CbGeneric<ITransferingProject>(FileSendingEvents_FileTransStarted);
                    this.fileController4Receive.FileTransferingEvents.FileTransProgress += new CbFileSendedProgress(FileSendingEvents_FileTransProgress);
                    this.fileController4Receive.FileTransferingEvents.FileTransDisruptted += new ESBasic.CbGeneric<ITransferingProject, FileTransDisrupttedType, string>(FileTransferingEvents_FileTransDisruptted);
                    this.fileController4Receive.FileTransferingEvents.FileTransCompleted += new ESBasic.CbGeneric<ITransferingProject>(FileSendingEvents_FileTransCompleted);
                    this.fileController4Receive.FileTransferingEvents.FileResumedTransStarted += new ESBasic.CbGeneric<ITransferingProject>(FileSendingEvents_FileResumedTransStarted);
                }
                else
                {
                    this.fileController4Send.FileRequestReceived += new CbFileRequestReceived(FileController4Send_FileRequestReceived);
                }
            }
            else
            {
                // With no receive controller, incoming file requests are taken from the send
                // controller.
                this.fileController4Send.FileRequestReceived += new CbFileRequestReceived(FileController4Send_FileRequestReceived);
            }
        }

        /// <summary>
        /// Adds a file box for an incoming request only when the filter accepts it and the sender
        /// is this conversation's peer. The project ID becomes the item's message ID, and the item
        /// is appended with state NotStart.
        /// </summary>
        void FileController4Send_FileRequestReceived(string projectID, string senderID, ESFramework.ClientType senderType, string fileName, ulong totalSize, ResumedProjectItem resumedFileItem, string comment)
        {
            // Built only so that fileFilter has a project to judge; it is not stored anywhere.
            TransferingProject pro = new TransferingProject() 
            { 
                ProjectID = projectID, SenderID = senderID, AccepterID = this.myID,Comment=comment,
                TotalSize = totalSize, IsSender = false,LocalSavePath = fileName 
            };
            if (!this.fileFilter(pro))
            {
                return;
            }

            if (this.destID != senderID)
            {
                return;
            }

            // A non-empty comment sets the item's offline flag to true; an empty or null comment
            // sets it to false.
            this.AddChatItemFile(projectID, senderID, fileName, totalSize, FileTransState.NotStart, null, !string.IsNullOrEmpty(comment));
        }

        /// <summary>
        /// Ignores a sent request whose project already has a file box, so the same project never
        /// gets two items.
        /// </summary>
        void FileOutter_FileRequestSent(ITransferingProject project)
        {
            if (!this.fileFilter(project))
            {
                return;
            }

            ChatItemFile item = this.chatItemFileManager.Get(project.ProjectID);
            if (item != null) return;

            // The cast expects the concrete TransferingProject; any other ITransferingProject
            // implementation throws InvalidCastException here.
            TransferingProject pro = (TransferingProject)project;
            this.AddChatItemFile(project.ProjectID, project.Sender, project.ProjectName,project.TotalSize, FileTransState.NotStart, null,!string.IsNullOrEmpty(pro.Comment));
        }

        /// <summary>
        /// Events for projects without a file box, for example ones rejected by the filter or from
        /// another peer, are ignored.
        /// </summary>
        void FileTransferingEvents_FileTransDisruptted(ITransferingProject obj1, FileTransDisrupttedType obj2, string cause)
        {
            ChatItemFile item = this.chatItemFileManager.Get(obj1.ProjectID);
            if (item == null)
            {
                return;
            }
            // NetworkError maps to the NetworkError state, and every other disruption type is
            // shown as Refused.
            FileTransState state = obj2 == FileTransDisrupttedType.NetworkError ? FileTransState.NetworkError : FileTransState.Refused;

            // The description text depends on whether this side is the sender of the project.
            item.SetFileTransState(state, FileTransferingHelper.GetDescription4DisrupttedType(obj2, obj1.IsSender));
        }

        void FileSendingEvents_FileResumedTransStarted(ITransferingProject project)
        {
            ChatItemFile item = this.chatItemFileManager.Get(project.ProjectID);
            if (item == null) return;
            item.SetFileTransState(FileTransState.Trasnfering, null);
        }

        void FileSendingEvents_FileTransCompleted(ITransferingProject project)
        {
            ChatItemFile item = this.chatItemFileManager.Get(project.ProjectID);
            if (item == null) return;
            item.SetFileTransState(FileTransState.Completed, null);
        }

        /// <summary>
        /// The total size is not used here; only the transferred byte count is passed to the item.
        /// </summary>
        void FileSendingEvents_FileTransProgress(string projectID, ulong total, ulong transfered)
        {
            ChatItemFile item = this.chatItemFileManager.Get(projectID);
            if (item == null) return;
            item.SetFileProgress((uint)transfered);
        }

        void FileSendingEvents_FileTransStarted(ITransferingProject project)
        {
            ChatItemFile item = this.chatItemFileManager.Get(project.ProjectID);
            if (item == null) return;
            item.SetFileTransState(FileTransState.Trasnfering, null);
        }

        /// <summary>
        /// The item that took the last mouse press. It holds the text selection and is the item
        /// that mouse-up, GetSelectedText and ClearSelText act on.
        /// </summary>
        IChatItem currentChatItem = null;
        /// <summary>
        /// Hit-tests the visible items by starting at FirstItemStartY and adding each item's height
        /// and spacing to get the next item's top, the same layout Render uses. The first item
        /// whose body or head image contains the point wins.
        /// </summary>
        private void ChatControl_WhenMouseDown(bool leftButton, Point pt)
        {
            try
            {
                if (leftButton)
                {
                    // A left press clears the previous selection before the new hit test; a right
                    // press keeps it.
                    this.ClearSelText();
                }

                // Kept because currentChatItem may be replaced below. The old item is reset
                // afterwards only if a different item took over.
                IChatItem prevChatItem = this.currentChatItem;

                VisualItems vItems = this.GetVisualItems();
                IChatItem mouseOnHeadIcon = null;
                int y = vItems.FirstItemStartY;
                for (int i = 0; i < vItems.Targets.Count; i++)
                {
                    IChatItem item = vItems.Targets[i];
                    if (item.MessageMainBodyContains(y, pt))
                    {
                        this.currentChatItem = item;
                        // A true result suppresses ChatItemClicked, so only left presses that the
                        // item does not report as selected raise it.
                        bool selected = item.OnMouseDown(leftButton, y, pt);
                        if (!selected&&leftButton)
                        {
                            // Lets listeners tell a press on a quote block apart from one on an
                            // ordinary message.
                            bool isRef = item is ChatItemReferenced;
                            ChatItemClicked?.Invoke(item.ChatMessageType, item.MessageID,isRef);
                        }
                        break;
                    }
                    else if (item.HeadImageContains(y, pt))
                    {
                        mouseOnHeadIcon = item;
                        break;
                    }
                    y += item.RenderHeight + item.NextItemSpaceLength;
                }

                // A head-image hit raises the head events and returns early, skipping the reset of
                // the previous item.
                if (mouseOnHeadIcon != null)
                {
                    if (leftButton)
                    {
                        if (this.HeadImageClicked != null)
                        {
                            this.HeadImageClicked(mouseOnHeadIcon.SpeakerID);
                        }
                    }
                    else
                    {
                        if (this.HeadImageContextMenuCalled != null)
                        {
                            this.HeadImageContextMenuCalled(pt, mouseOnHeadIcon.SpeakerID);
                        }
                    }
                    return;
                }

                // A press on empty space leaves currentChatItem unchanged, so it still equals
                // prevChatItem and nothing is reset.
                if (prevChatItem != null && prevChatItem != this.currentChatItem)
                {
                    prevChatItem.Reset();
                }
            }
            catch (Exception ee)
            {
                if (this.ExceptionOccured != null)
                {
                    this.ExceptionOccured(ee);
                }
            }
        }

        /// <summary>
        /// Acts only if the button is released over the same item that took the press. Releasing
        /// elsewhere, or after that item left the visible list, does nothing.
        /// </summary>
        private void ChatControl_WhenMouseUp(bool leftButton, Point pt)
        {
            try
            {
                if (this.currentChatItem == null)
                {
                    return;
                }

                VisualItems vItems = this.GetVisualItems();
                int y = vItems.FirstItemStartY;
                for (int i = 0; i < vItems.Targets.Count; i++)
                {
                    IChatItem item = vItems.Targets[i];
                    // The item's top is recomputed with the same running sum as on mouse-down,
                    // because scrolling between press and release changes the visible list.
                    if (this.currentChatItem == item)
                    {
                        if (!item.MessageMainBodyContains(y, pt))
                        {
                            return;
                        }
                        break;
                    }
                    else if (i == vItems.Targets.Count - 1 && this.currentChatItem != item )
                    {
                        return;
                    }
                    y += item.RenderHeight + item.NextItemSpaceLength;
                }

                this.currentChatItem.OnMouseUp(leftButton);

                // A right release asks listeners for a context menu about the pressed item.
                if (!leftButton)
                {
                    if (this.ContextMenuCalled != null)
                    {
                        this.ContextMenuCalled(pt, this.currentChatItem.ChatMessageType, this.currentChatItem.MessageID);
                    }
                }
                else  //左键点击
                {
                    // The type checks are independent, so an item matching several of these types
                    // raises each matching event.
                    ChatItemCard cic = this.currentChatItem as ChatItemCard;
                    if (cic != null)
                    {
                        if (this.CardClicked != null)
                        {
                            this.CardClicked(cic.MessageID, cic.CardUserID);
                        }
                    }

                    ChatItemImage img = this.currentChatItem as ChatItemImage;
                    if (img != null)
                    {
                        if (this.ImageClicked != null)
                        {
                            this.ImageClicked(img.MessageID, img.ChatImage);
                        }
                    }

                    ChatItemSnap snap = this.currentChatItem as ChatItemSnap;
                    if (snap != null)
                    {
                        if (this.SnapClicked != null)
                        {
                            this.SnapClicked(snap.MessageID);
                        }
                    }

                    ChatItemAudioMessage audioMsg = this.currentChatItem as ChatItemAudioMessage;
                    if (audioMsg != null)
                    {
                        if (this.AudioMessageClicked != null)
                        {
                            this.AudioMessageClicked(audioMsg.MessageID, audioMsg.AudioMessage);
                        }
                    }

                    ChatItemMedia communicate = this.currentChatItem as ChatItemMedia;
                    if (communicate != null)
                    {
                        if (this.CommunicateClicked != null)
                        {
                            this.CommunicateClicked(communicate.MessageID);
                        }
                    }

                    ChatItemReferenced referenced = this.currentChatItem as ChatItemReferenced;
                    if (referenced != null)
                    {
                        // Passes the ID of the quoted message, not the ID of the quote item
                        // itself.
                        this.RefrenceClicked?.Invoke(referenced.ReferenceMsgID);
                    }
                }
            }
            catch (Exception ee)
            {
                if (this.ExceptionOccured != null)
                {
                    this.ExceptionOccured(ee);
                }
            }
        }

        /// <summary>
        /// Top of the visible window in content coordinates, as reported by the control.
        /// </summary>
        int surfaceScrollOffsetY = 0;
        /// <summary>
        /// Only stores the offset and drops the cached visible list. The next GetVisualItems call
        /// rebuilds the list for the new window.
        /// </summary>
        private void ChatControl_RenderSurfaceYScrollChanged(int offsetY)
        {
            lock (this)
            {
                this.visualItems = null;
                this.surfaceScrollOffsetY = offsetY;
            }
        }

        /// <summary>
        /// Rewraps every item to the new width and rebuilds totalHeight from scratch, because item
        /// heights depend on the width.
        /// </summary>
        private void ChatControl_RenderSurfaceSizeChanged(Size size)
        {
            lock (this)
            {
                this.visualItems = null;
                this.renderSurfaceSize = size;
                this.totalHeight = iniStartY;
                for (int i = 0; i < this.itemList.Count; i++)
                {
                    IChatItem item = this.itemList[i];
                    item.ChangeSurfaceRenderWidth(this.renderSurfaceSize.Width);
                    // Example: two items 40 and 60 high with spacing 10 give 10 + 50 + 70 = 130.
                    this.totalHeight += item.RenderHeight + RenderSettings.SpaceLengthBetweenItems;
                }
            }

            // Reported after the lock is released, using the total just rebuilt.
            this.chatControl.SetRenderTotalHeight(this.totalHeight);
        }

        /// <summary>
        /// Every visible item gets OnMouseLeave, whether or not the pointer was over it.
        /// </summary>
        private void ChatControl_WhenMouseLeave(Point pt)
        {
            VisualItems vItems = this.GetVisualItems();
            foreach (IChatItem item in vItems.Targets)
            {
                item.OnMouseLeave();
            }
        }

        /// <summary>
        /// Items whose body contains the pointer get OnMouseMove and all other visible items get
        /// OnMouseLeave, so hover state follows the pointer from item to item.
        /// </summary>
        private void ChatControl_MouseMoved(Point pt)
        {
            VisualItems vItems = this.GetVisualItems();
            int y = vItems.FirstItemStartY;
            for (int i = 0; i < vItems.Targets.Count; i++)
            {
                IChatItem item = vItems.Targets[i];
                if (item.MessageMainBodyContains(y, pt))
                {
                    item.OnMouseMove(y, pt);
                }
                else
                {
                    item.OnMouseLeave();
                }

                y += item.RenderHeight + item.NextItemSpaceLength;
            }
        }

        /// <summary>
        /// Resets and forgets the pressed item, then repaints. The repaint happens even when no
        /// item was selected.
        /// </summary>
        public void ClearSelText()
        {
            this.currentChatItem?.Reset();
            this.currentChatItem = null;
            this.chatControl.InvalidateSurface();
        }

        /// <summary>
        /// Marks as read every item from the start of the list through the one with lastReadMsgID;
        /// an unknown ID changes nothing. Only text, image and GIF items are touched.
        /// </summary>
        public void MessageRead(string lastReadMsgID)
        {
            int index = this.itemList.FindIndex(item => item.MessageID == lastReadMsgID);
            if (index < 0) return;

            for (int i = 0; i <= index; i++)
            {
                IChatItem item = this.itemList[i];
                if (item.ChatMessageType == ChatMessageType.TextEmotion)
                {
                    // The as cast still guards the call: an item whose class does not match its
                    // ChatMessageType yields null and is skipped.
                    ChatItemText e = this.itemList[i] as ChatItemText;
                    e?.MessageRead();
                }
                else if (item.ChatMessageType == ChatMessageType.Image)
                {
                    ChatItemImage e = this.itemList[i] as ChatItemImage;
                    e?.MessageRead();
                }
                else if (item.ChatMessageType == ChatMessageType.Gif)
                {
                    ChatItemGif e = this.itemList[i] as ChatItemGif;
                    e?.MessageRead();
                }
            }

            this.chatControl.InvalidateSurface();
        }

        public void SetComputeGraphics(object _computeGraphics)
        {
            this.sysRender.SetComputeGraphics(_computeGraphics);
        }

        #endregion

        #region 渲染
        /// <summary>
        /// Starts at iniStartY and grows by each item's height plus spacing. The control uses it to
        /// size the scrollable area.
        /// </summary>
        int totalHeight = 0;
        List<IChatItem> itemList = new List<IChatItem>();
        /// <summary>
        /// Cache of the items currently in view. It is set to null by any change to the list,
        /// scroll offset or size, and rebuilt lazily by GetVisualItems.
        /// </summary>
        VisualItems visualItems = null;
        int iniStartY = 10;
        /// <summary>
        /// Only the first drawing context is kept. A non-null value means the first Render has
        /// already happened.
        /// </summary>
        object curDrawingContext = null;

        /// <summary>
        /// Sets the drawing context on every call. On the first call it also rewraps all items to
        /// the current width and drops the cache, then it draws each visible item at its running Y.
        /// </summary>
        public void Render(object drawingContext)
        {
            this.sysRender.SetDrawingContext(drawingContext);
            if (this.curDrawingContext == null)
            {
                this.curDrawingContext = drawingContext;
                this.visualItems = null;
                foreach (IChatItem item in this.itemList)
                {
                    item.ChangeSurfaceRenderWidth(this.renderSurfaceSize.Width);
                }
            }

            VisualItems vItems = this.GetVisualItems();
            int y = vItems.FirstItemStartY;
            for (int i = 0; i < vItems.Targets.Count; i++)
            {
                IChatItem item = vItems.Targets[i];
                // Y is in content coordinates, starting at FirstItemStartY; it is not made
                // relative to the scroll offset here.
                item.Render(this.sysRender, y);
                y += item.RenderHeight + item.NextItemSpaceLength;
            }
        }

        /// <summary>
        /// Margin in pixels around the visible window: items within this distance of the window
        /// still count as visible.
        /// </summary>
        int offsetY = 20;
        /// <summary>
        /// Returns the cached list when there is one. Otherwise it walks every item from the top
        /// padding and keeps those overlapping the window widened by offsetY, recording the top of
        /// the first one kept.
        /// </summary>
        public VisualItems GetVisualItems()
        {
            if (this.visualItems != null)
            {
                return this.visualItems;
            }

            // The visible window runs from the scroll offset to that offset plus the surface
            // height, e.g. 100 to 500 for offset 100 and height 400.
            int visualMinY = surfaceScrollOffsetY;
            int visualMaxY = surfaceScrollOffsetY + this.renderSurfaceSize.Height;
            int y = iniStartY;
            int? firstItemStartY = null;
            List<IChatItem> result = new List<IChatItem>();
            for (int i = 0; i < this.itemList.Count; i++)
            {
                IChatItem item = itemList[i];
                int itemMaxY = y + item.RenderHeight;
                // An item is skipped only when its top and its bottom both lie outside the window
                // by more than the margin and it does not span the whole window. With the window
                // 100 to 500, an item from 20 to 70 is skipped (40 < 100 and 90 < 100). An item
                // from 70 to 120 is kept, because 140 is not below 100.
                if ((y + offsetY < visualMinY || y - offsetY > visualMaxY) &&
                    (itemMaxY + offsetY < visualMinY || itemMaxY - offsetY > visualMaxY) &&
                    !(y - offsetY < visualMinY && itemMaxY + offsetY > visualMaxY))
                {
                }
                else
                {
                    if (firstItemStartY == null)
                    {
                        firstItemStartY = y;
                    }
                    result.Add(item);
                }
                // Y advances for every item, visible or not, so the recorded first top stays an
                // absolute content position.
                y += item.RenderHeight + item.NextItemSpaceLength;
            }

            // With no visible items, Targets is empty and FirstItemStartY is 0.
            this.visualItems = new VisualItems() { Targets = result, FirstItemStartY = firstItemStartY == null ? 0 : firstItemStartY.Value };
            return this.visualItems;
        }

        #endregion

        #region  添加渲染对象
        /// <summary>
        /// Every message add method follows one pattern. isMe is set when the speaker is the local
        /// user, and the speaker is shown only in groups and only for other people's messages. The
        /// item is built at the control's current width and passed to DoAddChatItem, where a null
        /// index appends and a value inserts.
        /// </summary>
        public void AddChatItemImage(string msgID, string userID, object image, Size imgSize, bool isRead, ESFramework.IProgressObserverable observerable = null, int? index = null)
        {
            bool isMe = userID == this.myID;
            bool showSpeaker = this.isGroup && !isMe;
            ChatItemImage item = new ChatItemImage(sysRender, renderDataProvider, this.chatControl.RenderSize.Width, msgID, userID, isMe, showSpeaker, image, imgSize, this.ShowUnReadTip, isRead, observerable);
            this.DoAddChatItem(item, index);
        }

        public void AddChatItemGif(string msgID, string userID, GifImage gifInfo, bool isRead, int? index = null,Size? imgSize=null)
        {
            bool isMe = userID == this.myID;
            bool showSpeaker = this.isGroup && !isMe;
            ChatItemGif item = new ChatItemGif(this.sysRender, this.renderDataProvider, this.chatControl.RenderSize.Width, msgID, userID, isMe, showSpeaker, gifInfo, this.ShowUnReadTip, isRead,imgSize);
            this.DoAddChatItem(item, index);
        }

        public void AddChatItemText(string msgID, string userID, string text, bool isRead, ReferencedChatMessage referenced=null, Color? textColor = null, int? index = null)
        {
            bool isMe = userID == this.myID;
            bool showSpeaker = this.isGroup && !isMe;
            ChatItemText item = new ChatItemText(this.sysRender, this.renderDataProvider, this.chatControl.RenderSize.Width, msgID, userID, isMe, showSpeaker, text, this.ShowUnReadTip, isRead, textColor);
            this.DoAddChatItem(item, index);

            // A quote block is added as its own list item right after the text item.
            if (referenced != null)
            {
                int? refIndex = null;
                if (index!=null)
                {
                    // With an explicit index the quote goes directly below the text; without one
                    // it is appended, which also places it right after the text.
                    refIndex = index.Value+1;
                }
                ChatItemReferenced ref_item = new ChatItemReferenced(this.sysRender, this.renderDataProvider, this.chatControl.RenderSize.Width, isMe, referenced);
                // The text item keeps a link to its quote, so recall and removal can take the
                // quote block out as well.
                item.ChatItemReferenced = ref_item;
                this.DoAddChatItem(ref_item,refIndex);
            }
        }

        public void AddChatItemMedia(string msgID, string userID, string duration, bool isAudioCommunicate, int? index = null)
        {
            bool isMe = userID == this.myID;
            bool showSpeaker = this.isGroup && !isMe;
            ChatItemMedia item = new ChatItemMedia(this.sysRender, this.renderDataProvider, this.chatControl.RenderSize.Width, msgID, userID, isMe, showSpeaker, duration, isAudioCommunicate);
            this.DoAddChatItem(item, index);
        }

        public void AddChatItemCard(string msgID, string userID, string cardUserID, int? index = null)
        {
            bool isMe = userID == this.myID;
            bool showSpeaker = this.isGroup && !isMe;
            ChatItemCard item = new ChatItemCard(this.sysRender, this.renderDataProvider, this.chatControl.RenderSize.Width, msgID, userID, isMe, showSpeaker, cardUserID);
            this.DoAddChatItem(item, index);
        }

        public void AddChatItemSnap(string msgID, string userID, int? index = null)
        {
            bool isMe = userID == this.myID;
            bool showSpeaker = this.isGroup && !isMe;
            ChatItemSnap item = new ChatItemSnap(sysRender, renderDataProvider, this.chatControl.RenderSize.Width, msgID, userID, isMe, showSpeaker);
            this.DoAddChatItem(item, index);
        }

        /// <summary>
        /// Also registers the item by message ID for the animation calls. Message IDs must be
        /// unique here, because Dictionary.Add throws on a duplicate key.
        /// </summary>
        public void AddChatItemAudio(string msgID, string userID, int audioMessageSecs, object audioMessage, int? index = null)
        {
            bool isMe = userID == this.myID;
            bool showSpeaker = this.isGroup && !isMe;
            ChatItemAudioMessage item = new ChatItemAudioMessage(this.sysRender, this.renderDataProvider, this.chatControl.RenderSize.Width, msgID, userID, isMe, showSpeaker, audioMessageSecs, audioMessage);
            this.DoAddChatItem(item, index);
            this.audioMessageItemDic.Add(msgID, item);
        }

        /// <summary>
        /// System and time items take no speaker and no data provider, so they have no isMe or
        /// speaker display.
        /// </summary>
        public void AddChatItemSystemMessage(string msg, int? index = null)
        {
            ChatItemSysMessage item = new ChatItemSysMessage(this.sysRender, this.chatControl.RenderSize.Width, msg);
            this.DoAddChatItem(item, index);
        }

        public void AddChatItemTime(DateTime dt, int? index = null)
        {
            ChatItemTime item = new ChatItemTime(this.sysRender, this.chatControl.RenderSize.Width, dt);
            this.DoAddChatItem(item, index);
        }

        public void AddChatItemCustomized(IChatItem item, int? index = null)
        {
            this.DoAddChatItem(item, index);
        }


        /// <summary>
        /// Builds a file box, wires its buttons, records it by message ID for transfer events, then
        /// adds it like any other item.
        /// </summary>
        public void AddChatItemFile(string msgID, string userID, string fileName, ulong fileSize, FileTransState state, int? index = null, bool offline = true)
        {
            bool isMe = userID == this.myID;
            bool showSpeaker = this.isGroup && !isMe;
            var fileBoxItem = new ChatItemFile(this.sysRender, this.renderDataProvider, this.chatControl.RenderSize.Width, msgID, userID, isMe, showSpeaker, fileName, fileSize, state);
            // Re-accepting is turned off when the receive controller is an IBaseFileController.
            fileBoxItem.ReAcceptEnabled = !(this.fileController4Receive is IBaseFileController);
            fileBoxItem.ButtonClicked += Item_ButtonClicked;
            fileBoxItem.isOffline = offline;
            this.chatItemFileManager.Add(msgID, fileBoxItem);
            this.DoAddChatItem(fileBoxItem, index);
        }

        /// <summary>
        /// Own items use the send controller and other people's items the receive controller,
        /// except Accept, which always uses the receive controller. Open and OpenFolder go to
        /// fileOperator and do nothing when no operator was registered.
        /// </summary>
        private void Item_ButtonClicked(string msgID, FileBoxButtonType type,bool isMe,string fileName)
        {
            var fileController = isMe ? this.fileController4Send : this.fileController4Receive;
            if (type == FileBoxButtonType.Accept)
            {
                fileController = this.fileController4Receive;
            }

            if (type == FileBoxButtonType.Open)
            {
                this.fileOperator?.OpenFile(msgID);
            }
            else if (type == FileBoxButtonType.OpenFolder)
            {
                this.fileOperator?.OpenFolder(msgID);
            }
            else if (type == FileBoxButtonType.Cancel)
            {
                if (fileController == null) return;
                fileController.CancelTransfering(msgID);
            }
            else if (type == FileBoxButtonType.Accept)
            {
                if (fileController == null) return;
                // The data provider chooses where the accepted file is saved, given the file name.
                string savePath = this.renderDataProvider.GetFilePathToSave(fileName);
                fileController.BeginReceiveFile(msgID, savePath);
            }
            else if (type == FileBoxButtonType.Reject)
            {
                if (fileController == null) return;
                fileController.RejectFile(msgID);
            }
            else if (type == FileBoxButtonType.TurnOffline)
            {
                // Reads the project's original path, cancels the live transfer, then hands that
                // path to fileOperator to send the file offline.
                var pro = fileController.GetProject(msgID) as TransferingProject;
                if (fileController == null) return;
                fileController.CancelTransfering(msgID);
                fileOperator.TurnOfflineSendFile(pro.OriginPath);
            }
        }

        /// <summary>
        /// Calls Initialize before reading RenderHeight, so the height added to totalHeight comes
        /// from the initialized item.
        /// </summary>
        void DoAddChatItem(IChatItem item, int? index = null)
        {
            lock (this)
            {
                item.Initialize();
                // Any item's redraw request becomes a repaint of the whole surface.
                item.NeedRedraw += new Action<IChatItem>(Item_NeedRedraw);

                if (index == null)
                {
                    this.itemList.Add(item);
                }
                else
                {
                    // List.Insert throws ArgumentOutOfRangeException when the index is outside 0
                    // to Count.
                    this.itemList.Insert(index.Value, item);
                }
                this.totalHeight += item.RenderHeight + item.NextItemSpaceLength;
                this.chatControl.SetRenderTotalHeight(this.totalHeight);
                this.visualItems = null;
            }
        }

        /// <summary>
        /// Subtracts the item's current height and spacing from totalHeight. Audio items are also
        /// dropped from the animation lookup.
        /// </summary>
        void DoRemoveChatItem(IChatItem item)
        {
            lock (this)
            {
                this.itemList.Remove(item);
                if (item is ChatItemAudioMessage)
                {
                    audioMessageItemDic.Remove(item.MessageID);
                }
                this.totalHeight -= item.RenderHeight + item.NextItemSpaceLength;
                this.chatControl.SetRenderTotalHeight(this.totalHeight);
                this.visualItems = null;
            }
        }

        void Item_NeedRedraw(IChatItem item)
        {
            this.chatControl.InvalidateSurface();
        }
        #endregion

        #region IChatRender 成员
        public event Action<string> RecalledMessageReEdit;

        /// <summary>
        /// Passing no operator name makes the recall tip use the speaker's name.
        /// </summary>
        public void RecallChatMessage(string msgID)
        {
            this.RecallChatMessage(msgID, null);
        }
        /// <summary>
        /// Replaces a message with a recall notice in the same position. Unknown IDs do nothing.
        /// </summary>
        public void RecallChatMessage(string msgID, string operatorName)
        {
            lock (this)
            {
                int index = this.itemList.FindIndex(item => item.MessageID == msgID);
                if (index < 0) return;
                IChatItem item = this.itemList[index];
                bool isMe = item.SpeakerID == this.myID;
                // The local user gets a fixed label and others get their name from the data
                // provider. A non-empty operatorName overrides both.
                string userName = isMe ? "你" : this.renderDataProvider.GetUserName(item.SpeakerID);
                if (!string.IsNullOrEmpty(operatorName))
                {
                    userName = operatorName;
                }
                string tip = userName + "撤回了一条消息";

                ChatItemText textItem = item as ChatItemText;
                // Only the local user's own text messages get a recall tip that carries the text
                // for re-editing; every other item becomes a plain system message.
                if (textItem == null || !isMe)
                {
                    var t = new ChatItemSysMessage(this.sysRender, this.chatControl.RenderSize.Width, tip);
                    // Inserting at the recalled item's index pushes that item down one place. It
                    // is then removed by reference, so the tip ends up in its slot.
                    this.DoAddChatItem(t, index);
                }
                else
                {
                    var t = new ChatItemRecallTip(this.sysRender, this.chatControl.RenderSize.Width, tip, textItem.TextContent);
                    t.RecalledMessageReEdit += new ESBasic.CbGeneric<string>(ChatItemRecallTip_RecalledMessageReEdit);
                    this.DoAddChatItem(t, index);
                }
                this.DoRemoveChatItem(item);

                // A recalled text message also loses its quote block.
                var txt = item as ChatItemText;
                if (txt != null)
                {
                    if (txt.ChatItemReferenced != null)
                    {
                        this.DoRemoveChatItem(txt.ChatItemReferenced);
                    }
                }
            }
        }

        /// <summary>
        /// Forwards the recalled text from a recall tip to RecalledMessageReEdit subscribers.
        /// </summary>
        private void ChatItemRecallTip_RecalledMessageReEdit(string content)
        {
            if(this.RecalledMessageReEdit!=null)
            {
                this.RecalledMessageReEdit(content);
            }
        }

        /// <summary>
        /// Removes the message and, when the item just before it is a time item, removes that too.
        /// </summary>
        public void RemoveChatMessage(string msgID)
        {
            lock (this)
            {
                IChatItem item = this.itemList.FirstOrDefault(item1 => item1.MessageID == msgID);
                if (item != null)
                {
                    int index = this.itemList.IndexOf(item);
                    this.DoRemoveChatItem(item);
                    // After removal, index - 1 is the item that came before the message. For
                    // example, in [time, text] the text at index 1 goes first, then the time item
                    // at index 0.
                    if (index - 1 >= 0)
                    {
                        var timeItem = this.itemList[index - 1] as ChatItemTime;
                        if (timeItem != null)
                        {
                            this.DoRemoveChatItem(timeItem);
                        }
                    }

                }

                // A removed text message also takes its quote block with it. When no item matched,
                // item is null and this step is skipped.
                var txt = item as ChatItemText;
                if (txt != null)
                {
                    if (txt.ChatItemReferenced != null)
                    {
                        this.DoRemoveChatItem(txt.ChatItemReferenced);
                    }
                }
            }
        }

        /// <summary>
        /// Removes only this message item (and its quote block); the time item before it stays.
        /// </summary>
        public void RemoveChatItem(string msgID)
        {
            lock (this)
            {
                IChatItem item = this.itemList.FirstOrDefault(item1 => item1.MessageID == msgID);
                if (item == null)
                {
                    return;
                }

                this.DoRemoveChatItem(item);
                var txt = item as ChatItemText;
                if (txt != null && txt.ChatItemReferenced != null)
                {
                    this.DoRemoveChatItem(txt.ChatItemReferenced);
                }
            }
        }

        /// <summary>
        /// Clears every chat item; the total height goes back to its starting value.
        /// </summary>
        public void ClearAll()
        {
            lock (this)
            {
                foreach (IChatItem item in this.itemList)
                {
                    item.Dispose();
                }
                this.itemList.Clear();
                this.audioMessageItemDic.Clear();
                // Also clears the file-box lookup, so later transfer events for old projects find
                // nothing and are ignored.
                this.chatItemFileManager.Clear();
                // Forgets the pressed item so that mouse-up and GetSelectedText cannot act on a
                // removed item.
                this.currentChatItem = null;
                this.totalHeight = iniStartY;
                this.chatControl.SetRenderTotalHeight(this.totalHeight);
                this.visualItems = null;
            }
            this.chatControl.InvalidateSurface();
        }

        /// <summary>
        /// Audio message items by message ID, kept in step with adds, removals and ClearAll.
        /// </summary>
        Dictionary<string, ChatItemAudioMessage> audioMessageItemDic = new Dictionary<string, ChatItemAudioMessage>();
        /// <summary>
        /// Unknown message IDs are ignored.
        /// </summary>
        public void StartPlayAudioMessageAnimation(string msgID)
        {
            if (!this.audioMessageItemDic.ContainsKey(msgID)) return;
            this.audioMessageItemDic[msgID].Start();
        }

        /// <summary>
        /// A null ID stops every audio item; otherwise only the named one is stopped, and unknown
        /// IDs are ignored.
        /// </summary>
        public void StopPlayAudioMessageAnimation(string msgID = null)
        {
            if (msgID == null)
            {
                foreach (ChatItemAudioMessage item in this.audioMessageItemDic.Values)
                {
                    item.Stop();
                }
            }
            else
            {
                if (!this.audioMessageItemDic.ContainsKey(msgID))
                {
                    return;
                }
                this.audioMessageItemDic[msgID].Stop();
            }
        }

        /// <summary>
        /// Returns false for an unknown ID instead of throwing.
        /// </summary>
        public bool IsPlayingAudioMessageAnimation(string msgID)
        {
            if (!this.audioMessageItemDic.ContainsKey(msgID))
            {
                return false;
            }
            return this.audioMessageItemDic[msgID].IsPlaying;
        }
        #endregion        

        #region IDisposable 成员

        /// <summary>
        /// Disposes all items, empties the item list and the audio lookup, and stops the GIF timer.
        /// Unlike ClearAll, it neither resets totalHeight nor tells the control.
        /// </summary>
        public void Dispose()
        {
            foreach (IChatItem item in this.itemList)
            {
                item.Dispose();
            }
            this.itemList.Clear();
            this.audioMessageItemDic.Clear();
            this.timer4Gif?.Dispose();
        }

        #endregion

        #region IChatRender 成员

        /// <summary>
        /// Only a pressed text item has selectable text; any other item, or none, gives null.
        /// </summary>
        public string GetSelectedText()
        {
            ChatItemText ele = this.currentChatItem as ChatItemText;
            if (ele == null)
            {
                return null;
            }
            return ele.SelectedText;
        }

        /// <summary>
        /// Sets FontColor on every text item from userID, including null. No repaint is requested
        /// here.
        /// </summary>
        public void ChangeChatItemTextColor(string userID, Color? color)
        {
            foreach (IChatItem item in this.itemList)
            {
                ChatItemText ele = item as ChatItemText;
                if (ele != null && ele.SpeakerID == userID)
                {
                    ele.FontColor = color;
                }
            }
        }     

        #endregion
    }

    /// <summary>
    /// Result of GetVisualItems: the visible items in display order, plus the content Y of the
    /// first one. Callers add each item's RenderHeight and NextItemSpaceLength to find the next
    /// item's top.
    /// </summary>
    class VisualItems
    {
        public int FirstItemStartY { get; set; }
        public List<IChatItem> Targets { get; set; }
    }
}
