/*
 * Shows the chat history with one friend or group in a window with three tabs (all records,
 * pictures and files), each filled page by page from the local chat record store. The constructor
 * loads the newest page of the all tab, and that first load selects the tab and wires the search
 * box and scroll handlers; the picture and file tabs load their first page when first selected.
 * Scrolling to the top of a tab with the wheel loads the next page, whose index comes from how
 * many records that tab holds, and saves the old extent height so the scroll handler can keep the
 * view in place. When the local store has no page left for the all tab, older records are fetched
 * from ClientOutter, stored locally and shown. Typing in the search box swaps the all or file list
 * for query matches and restores the saved list when the text is cleared.
 */
using EvteMex.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using GaltaVex.Controls;
using EvteMex;
using TalkBase;
using TalkBase.Client;


namespace GaltaVex.Views
{
    /// <summary>
    /// FlatChatRecordWindow.xaml 的交互逻辑
    /// </summary>
    public partial class FlatChatRecordWindow : Window
    {
        /// <summary>
        /// Type argument for the all-records and search queries. PictureMessageType and
        /// FileMessageType match the ChatMessageType values 1 and 2 that InitializeAll(List) turns
        /// into image and file controls.
        /// </summary>
        private const long AllMessageType = 100L;
        private const long PictureMessageType = 1L;
        private const long FileMessageType = 2L;

        bool isFriendChat;
        /// <summary>
        /// Records per page for the all and file tabs; the picture tab uses a fixed 30 instead.
        /// </summary>
        int pageSize;
        int PicSize;
        /// <summary>
        /// Starting page indexes; pageIndex, fileMsgIndex and picMsgIndex stay 0, and later page
        /// indexes come from record counts.
        /// </summary>
        int pageIndex = 0;
        int fileMsgIndex;
        int picMsgIndex;
        /// <summary>
        /// Total record count from the first all-records page that has any, or -1 before that.
        /// Searches pass it as the page size with index 0, so one query returns every match.
        /// </summary>
        int countMsg = -1;
        /// <summary>
        /// The records that paging has loaded into the all and file tabs, shown or not.
        /// </summary>
        int loadedRecordCount;
        /// <summary>
        /// Records that paging has loaded into the file tab, shown or not; used for its page index
        /// while no file search is active.
        /// </summary>
        int loadedFileRecordCount;
        /// <summary>
        /// GUID of the first record in the latest page loaded into the all tab, passed to
        /// GetChatRecordList4Load when the local store runs out.
        /// </summary>
        string LastAllRecordMsgID;
        /// <summary>
        /// Set once the remote fetch returns nothing; after that the wheel handler stops loading
        /// pages for the all tab.
        /// </summary>
        bool IsLoadAllRecord;
        int AllPicMsgCount;
        string friendOrGroupID;
        /// <summary>
        /// Each flag turns true after its tab's first load. IsSeltedAllTx also decides whether
        /// InitializeAll(List) appends (first page) or reverses and inserts at the top (later
        /// pages).
        /// </summary>
        bool IsSeltedAllTx;
        bool IsSeltedPicTx;
        bool IsSeltedFileTx;
        /// <summary>
        /// ExtentHeight of the tab's viewer saved just before a page load; a nonzero value tells
        /// AllScrollViewer_ScrollChanged to restore the position and then reset it to 0.
        /// </summary>
        private int oldscrollHeight = 0;
        private string SelectView = (string)(Demo.Resources.Language.GetValueByKey("l_109"));//默认选中全部记录
        private DateTime occureTime;
        TextBlock selTB;
        /// <summary>
        /// Name of the selected tab's TextBlock; selTB is first assigned at the end of the
        /// constructor's InitializeAll(0) call, so reading this earlier throws.
        /// </summary>
        internal string SelTB
        {
            get { return selTB.Name.ToString(); }
        }
        /// <summary>
        /// Pictures loaded so far; the wheel handler derives the next picture page from it, e.g. 60
        /// gives page 2 and 45 gives 0, meaning no more.
        /// </summary>
        internal int picMsgCount;

        /// <summary>
        /// Controls in the all tab; while a search is active these are the matches, not the paged
        /// records.
        /// </summary>
        internal int AllMsgCount
        {
            get { return allChatBox.ChatBoxCore.ControlList.Count; }
        }

        internal int FileMsgCount
        {
            get { return fileChatBox.ChatBoxCore.ControlList.Count; }
        }

        ScrollViewer selView;
        /// <summary>
        /// Lists saved when a search starts on the all or file tab and put back when the search
        /// text is cleared.
        /// </summary>
        List<IMivaViaControl> AllRecordListCopy;
        List<IMivaViaControl> FileRecordListCopy;
        /// <summary>
        /// True while no search is active on the all or file tab, that is, no list is held in the
        /// matching copy field.
        /// </summary>
        bool isFirst;
        bool isFirstFile;
        bool isSendTime;
        /// <summary>
        /// Sets paging defaults before InitializeComponent, looks up the unit to choose between
        /// friend and group queries, then loads page 0 of all records, which also selects the all
        /// tab and wires the handlers.
        /// </summary>
        public FlatChatRecordWindow(string id)
        {
            isFirstFile = true;
            isFirst = true;
            LastAllRecordMsgID = "";
            pageIndex = 0;
            pageSize = 10;
            picMsgIndex = 0;
            PicSize = 40;
            fileMsgIndex = 0;
            AllPicMsgCount = 0;
            IsLoadAllRecord = false;
            IsSeltedAllTx = false;//用来避免加载历史记录时，重复点击、
            IsSeltedPicTx = false;
            IsSeltedFileTx = false;
            oldscrollHeight = 0;
            InitializeComponent();
            allChatBox.parent = this;
            allChatBox.ChatBoxCore.chatOrRecordtype = ChatOrRecordtype.Text;//全部
            fileChatBox.parent = this;
            fileChatBox.ChatBoxCore.chatOrRecordtype = ChatOrRecordtype.File;//文件
            friendOrGroupID = id;
            IUnit pUnit = App.ResourceCenter.ClientGlobalCache.GetUnit(friendOrGroupID);
            isFriendChat = pUnit.IsUser;
            ChatObjName.Text = pUnit.DisplayName;
            InitializeAll(pageIndex);
            this.Closing += this.FlatChatRecordWindow_Closing;
        }

        /// <summary>
        /// Removes this chat from the main window's chatRecordManager when the window closes.
        /// </summary>
        private void FlatChatRecordWindow_Closing(object sender, CancelEventArgs e)
        {
            if (App.MainWindow.chatRecordManager.Contains(friendOrGroupID))
            {
                App.MainWindow.chatRecordManager.Remove(friendOrGroupID);
            }
        }

        /// <summary>
        /// Attached to all three viewers' PreviewMouseWheel; it acts only on the selected tab and
        /// only when that viewer is at the top, where it loads the next page.
        /// </summary>
        private void ScrollViewer_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            try
            {
                string str = SelTB;

                if (allTB.Name == str)
                {
                    if (allScrollViewer.VerticalOffset == 0 && IsLoadAllRecord && e.Delta > 0)
                    {
                        return;
                    }
                    if (allScrollViewer.VerticalOffset == 0 && !IsLoadAllRecord)
                    {
                        // The page follows the records loaded, as a hidden or skipped record is not
                        // shown. While a search shows its matches, those are counted.
                        int pageindex = CurrentRecoedIndex(isFirst ? loadedRecordCount : AllMsgCount);
                        // 0 means the last page came back short or nothing is loaded, so there is
                        // nothing more to page.
                        if (pageindex != 0)
                        {
                            // Saved before loading so the scroll handler can keep the previously
                            // visible content in place.
                            oldscrollHeight = (int)allScrollViewer.ExtentHeight;
                            InitializeAll(pageindex);
                        }
                    }
                }
                else if (picTB.Name == str)
                {
                    if (PictrueScrollViewer.VerticalOffset == 0)
                    {
                        // Same rule as CurrentRecoedIndex, but with the picture page size of 30.
                        int PicMsgIndex = (picMsgCount >= 30 && picMsgCount % 30 == 0) ? picMsgCount / 30 : 0;
                        if (PicMsgIndex != 0)
                        {
                            oldscrollHeight = (int)PictrueScrollViewer.ExtentHeight;
                            InitializePic(PicMsgIndex);
                        }
                    }
                }
                else if (fileTB.Name == str)
                {
                    if (fileScrollViewer.VerticalOffset == 0)
                    {
                        int FileMsgIndex = CurrentRecoedIndex(isFirstFile ? loadedFileRecordCount : FileMsgCount);
                        if (FileMsgIndex != 0)
                        {
                            oldscrollHeight = (int)fileScrollViewer.ExtentHeight;
                            InitializeAllFile(FileMsgIndex);
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                // Any failure while paging is logged and shown as a tooltip instead of leaving the
                // event handler.
                GlobalResourceManager.Logger.Log(ex, (string)(Demo.Resources.Language.GetValueByKey("l_13")), ESBasic.Loggers.ErrorLevel.Standard);
                EvteMex.CommonHelper.ShowToolTip(ex.Message);
            }
        }
        /// <summary>
        /// 搜索框改变触发的事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SearchElTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            string name = searchElTextBox.Text.Trim();

            ChatRecordPage record = null;
            List<ChatMessageRecord> messageall;

            // Any tab but files, pictures included, searches the all tab after switching to it;
            // allTB_MouseDown reads only the sender's Name, so a new TextBlock with that name
            // stands in for a click and the null event args are never touched.
            if (SelTB != fileTB.Name)
            {
                allTB_MouseDown(new TextBlock() { Name = allTB.Name }, null);
                // Only the first keystroke of a search saves the paged list; later keystrokes
                // replace the result list without touching the copy.
                if (isFirst)
                {
                    AllRecordListCopy = allChatBox.ChatBoxCore.ControlList;
                    isFirst = false;
                }
                // Each keystroke starts from an empty list, so matches from the previous keystroke
                // are dropped.
                allChatBox.ChatBoxCore.ControlList = new List<IMivaViaControl>();
                // Empty text ends the search: the saved list comes back and isFirst is reset so
                // the next search saves again.
                if (string.IsNullOrEmpty(name))
                {
                    allChatBox.ChatBoxCore.ControlList = AllRecordListCopy;
                    allChatBox.ChatBoxCore.AutoSizeChanged();
                    isFirst = true;
                    return;
                }
                if (isFriendChat)
                {
                    // countMsg as the page size with index 0 asks for every match in one page.
                    record = ((IChatRecordPersister)this.CurrentChatRecordGetter).GetChatRecordPage4Type(AllMessageType, App.PassiveEngine.CurrentUserID, friendOrGroupID, countMsg, 0, name);
                }
                else
                {
                    record = ((IChatRecordPersister)this.CurrentChatRecordGetter).GetGroupChatRecordPage4Type(AllMessageType, friendOrGroupID, countMsg, 0, name);
                }
                messageall = record.Content;
                if (messageall != null)
                {
                    // Goes through the same builder as paging; since the all tab has already had
                    // its first load, matches are reversed and inserted at the top.
                    InitializeAll(messageall);
                }
                return;
            }

            // The file tab branch mirrors the one above, with FileRecordListCopy and isFirstFile.
            allTB_MouseDown(new TextBlock() { Name = fileTB.Name }, null);
            if (isFirstFile)
            {
                FileRecordListCopy = fileChatBox.ChatBoxCore.ControlList;
                isFirstFile = false;
            }
            fileChatBox.ChatBoxCore.ControlList = new List<IMivaViaControl>();
            if (string.IsNullOrEmpty(name))
            {
                fileChatBox.ChatBoxCore.ControlList = FileRecordListCopy;
                fileChatBox.ChatBoxCore.AutoSizeChanged();
                isFirstFile = true;
                return;
            }
            if (isFriendChat)
            {
                record = ((IChatRecordPersister)this.CurrentChatRecordGetter).GetChatRecordPage4Type(FileMessageType, App.PassiveEngine.CurrentUserID, friendOrGroupID, countMsg, 0, name);
            }
            else
            {
                record = ((IChatRecordPersister)this.CurrentChatRecordGetter).GetGroupChatRecordPage4Type(FileMessageType, friendOrGroupID, countMsg, 0, name);
            }
            messageall = record.Content;
            if (messageall != null)
            {
                InitializeAllFile(messageall);
            }
        }
        /// <summary>
        /// The local persister is cast to ISqliteChatRecordPersister here and to
        /// IChatRecordPersister at each call site.
        /// </summary>
        private ISqliteChatRecordPersister CurrentChatRecordGetter
        {
            get
            {
                return (ISqliteChatRecordPersister)App.ResourceCenter.LocalChatRecordPersister;
            }
        }
        /// <summary>
        /// 加载全部记录
        /// </summary>
        /// <param name="index"></param>
        private void InitializeAll(int index)
        {
            ChatRecordPage record;
            List<ChatMessageRecord> messageall;
            // Friend chats query by the current user and friend IDs, group chats by group ID; both
            // ask for page index of pageSize records of all types.
            if (isFriendChat)
            {
                record = ((IChatRecordPersister)this.CurrentChatRecordGetter).GetChatRecordPage4Type(AllMessageType, App.ResourceCenter.CurrentUserID, friendOrGroupID, pageSize, index, null);
            }
            else
            {
                record = ((IChatRecordPersister)this.CurrentChatRecordGetter).GetGroupChatRecordPage4Type(AllMessageType, friendOrGroupID, pageSize, index, null);
            }
            // Captured once, from the first page that reports records, for use as the search page
            // size.
            if (countMsg == -1 && record.TotalCount > 0)
            {
                countMsg = record.TotalCount;
            }
            messageall = record.Content;
            // Counted before display, so records that InitializeAll(List) skips still advance the
            // page index.
            loadedRecordCount += messageall.Count;
            if (messageall.Count > 0)
            {
                // Read before the overload below, which may reverse messageall in place: the page
                // is in time order, so its first record is the oldest shown so far.
                LastAllRecordMsgID = messageall[0].GUID;
                InitializeAll(messageall);
            }
            else
            {
                // The local store has no page left, so older records are fetched from ClientOutter
                // starting from LastAllRecordMsgID, with a wait cursor meanwhile.
                this.Cursor = Cursors.Wait;
                List<ChatMessageRecord> messageall1 = ((IClientOutter)App.ResourceCenter.ClientOutter).GetChatRecordList4Load(friendOrGroupID, LastAllRecordMsgID);
                if (messageall1.Count > 0)
                {
                    // Each fetched record is stored through StoreChatMessageRecord under its
                    // speaker ID before being shown.
                    foreach (ChatMessageRecord item in messageall1)
                    {
                        ((IClientOutter)App.ResourceCenter.ClientOutter).StoreChatMessageRecord(item.SpeakerID, item);
                    }
                    loadedRecordCount += messageall1.Count;
                    LastAllRecordMsgID = messageall1[0].GUID;
                    InitializeAll(messageall1);
                }
                else
                {
                    // Nothing local or remote is left, so the wheel handler stops asking for more.
                    IsLoadAllRecord = true;
                }
                this.Cursor = Cursors.Arrow;
            }
            // Everything below runs once, on the constructor's first load: it selects the all tab,
            // wires the search and scroll handlers and scrolls to the end.
            if (IsSeltedAllTx)
            {
                return;
            }
            IsSeltedAllTx = true;
            selTB = allTB;
            selView = allScrollViewer;
            searchElTextBox.GotFocus += new RoutedEventHandler(SearchTextBox_GotFocus);
            searchElTextBox.LostFocus += new RoutedEventHandler(SearchTextBox_LostFocus);
            searchElTextBox.TextChanged += new TextChangedEventHandler(SearchElTextBox_TextChanged);
            allScrollViewer.PreviewMouseWheel += this.ScrollViewer_MouseWheel;
            allScrollViewer.ScrollChanged += this.AllScrollViewer_ScrollChanged;
            allScrollViewer.ScrollToEnd();
        }

        /// <summary>
        /// Attached to the all viewer's ScrollChanged in InitializeAll.
        /// </summary>
        private void AllScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            double s, s1;
            double s2;
            string w;
            allChatBox.InvalidateVisual();
            // While the picture or file tab has not had its first load and its viewer has content,
            // ScrollToEnd moves the selected one of them to the bottom.
            if (!IsSeltedPicTx && PictrueScrollViewer.ExtentHeight > 0)
            {
                ScrollToEnd();
            }
            if (!IsSeltedFileTx && fileScrollViewer.ExtentHeight > 0)
            {
                ScrollToEnd();
            }
            // No page load is pending, so there is no position to restore.
            if (oldscrollHeight == 0)
            {
                return;
            }
            w = SelTB;
            if (allTB.Name == w)//全部
            {
                // Keeps the old content where it was: with an old extent of 800 and a new one of
                // 1200 the offset becomes 400, the old top.
                s = allScrollViewer.ExtentHeight - oldscrollHeight;
                allScrollViewer.ScrollToVerticalOffset(s);
            }
            else if (picTB.Name == w)//图片
            {
                s1 = PictrueScrollViewer.ExtentHeight - oldscrollHeight;
                PictrueScrollViewer.ScrollToVerticalOffset(s1);
            }
            else if (fileTB.Name == w)//文件
            {
                s2 = fileScrollViewer.ExtentHeight - oldscrollHeight;
                fileScrollViewer.ScrollToVerticalOffset(s2);
            }
            // Reset so later scrolls do not jump again.
            oldscrollHeight = 0;
        }
        internal void ScrollToEnd()
        {
            // Scrolls the selected picture or file viewer to its bottom, offset ExtentHeight minus
            // ViewportHeight; does nothing for the all tab.
            string a = SelTB;
            if (picTB.Name == a)
            {
                double a2 = PictrueScrollViewer.ExtentHeight - PictrueScrollViewer.ViewportHeight;
                PictrueScrollViewer.ScrollToVerticalOffset(a2);
            }
            else if (fileTB.Name == a)
            {
                double a3 = fileScrollViewer.ExtentHeight - fileScrollViewer.ViewportHeight;
                fileScrollViewer.ScrollToVerticalOffset(a3);
            }
        }
        /// <summary>
        /// 全部记录 加载上一页历史记录
        /// </summary>
        internal void ScrollToEndAll()
            {
                // Same offset as the restore in AllScrollViewer_ScrollChanged, but oldscrollHeight
                // is not reset here.
                double topindex = (allScrollViewer.ExtentHeight - oldscrollHeight);
                allScrollViewer.ScrollToVerticalOffset(topindex);

            }

        /// <summary>
        /// 自己写的
        /// </summary>
        /// <param name="content"></param>
        private void InitializeAll(List<ChatMessageRecord> content)
        {
            // After the first page each page is reversed and each control inserted at index 0: a
            // page r1, r2, r3 is visited as r3, r2, r1 and ends up as r1, r2, r3 above the
            // existing controls.
            if (IsSeltedAllTx)
            {
                content.Reverse();
            }
            foreach (ChatMessageRecord record in content)
            {
                // Records with NeedDisplay false add no control.
                if (!record.NeedDisplay)
                {
                }
                else
                {
                    IMivaViaControl pChatControl = null;
                    if (record.ChatMessageType == 0)
                    {
                        // Text message: the content string and its emotion dictionary become input
                        // items for a ChatRecordContent.
                        ChatBoxContent2 boxContent = new ChatBoxContent2(record.ContentString, record.GetEmotionDic());
                        // For IsSnapchat2 records the content is replaced by the localized l_112
                        // text and an empty non-text dictionary, so no emotion items remain.
                        if (record.IsSnapchat2)
                        {
                            boxContent.Text = (string)(Demo.Resources.Language.GetValueByKey("l_112"));
                            boxContent.NonTextItemDictionary = new Dictionary<uint, uint>();
                        }
                        bool isMe = record.SpeakerID == App.PassiveEngine.CurrentUserID;
                        bool isFreind = !string.IsNullOrEmpty(record.QuoteMessage.Trim());
                        List<IMivaViaInputItem> iMivaViaInputItems = this.allChatBox.ChatBoxCore.GetIMivaViaInputItems4Text(false, boxContent, false, "", null, null);
                        // In this tab the sender info is always built with isMe false.
                        pChatControl = new ChatRecordContent(record.GUID, iMivaViaInputItems, this.allChatBox, this.GetSenderInfo(record.SpeakerID, record.OccureTime, false),
                            friendOrGroupID, "");
                    }
                    else if (record.ChatMessageType == 1)
                    {
                        // Images show their thumbnail.
                        string imageFilePath = record.ThumbnailUrl;
                        pChatControl = new ChatRecordImage(record.GUID, EvteMex.CommonHelper.GetImage4Show(imageFilePath), this.allChatBox, this.GetSenderInfo(record.SpeakerID, record.OccureTime, false), friendOrGroupID);
                    }
                    else if (record.ChatMessageType == 2)
                    {
                        pChatControl = new ChatRecordFile(record.GUID, record, this.allChatBox, this.GetSenderInfo(record.SpeakerID, record.OccureTime, false), friendOrGroupID);
                    }
                    else
                    {
                        // Any other message type is left out.
                        continue;
                    }
                    if (IsSeltedAllTx)
                    {
                        this.allChatBox.ChatBoxCore.ControlList.Insert(0, pChatControl);
                    }
                    else
                    {
                        this.allChatBox.ChatBoxCore.ControlList.Add(pChatControl);

                    }
                }
            }
            // Recomputes the chat box layout after the list changes.
            this.allChatBox.ChatBoxCore.AutoSizeChanged();
        }

        /// <summary>
        /// 加载全部类型文件历史记录
        /// </summary>
        /// <param name="index"></param>
        private void InitializeAllFile(int index)
        {
            List<ChatMessageRecord> messageall;
            ChatRecordPage record;
            // Page 0 is loaded only once; later calls with index 0, such as reselecting the tab,
            // return here.
            if (IsSeltedFileTx && index == 0)
            {
                return;
            }
            if (isFriendChat)
            {
                record = ((IChatRecordPersister)this.CurrentChatRecordGetter).GetChatRecordPage4Type(FileMessageType, App.PassiveEngine.CurrentUserID, friendOrGroupID, pageSize, index, null);
            }
            else
            {
                record = ((IChatRecordPersister)this.CurrentChatRecordGetter).GetGroupChatRecordPage4Type(FileMessageType, friendOrGroupID, pageSize, index, null);
            }
            messageall = record.Content;
            // Counted before display, as in the all tab, so skipped records still advance the page
            // index.
            loadedFileRecordCount += messageall.Count;
            InitializeAllFile(messageall);
            if (!IsSeltedFileTx)
            {
                IsSeltedFileTx = true;
            }
        }

        /// <summary>
        /// 自己
        /// </summary>
        /// <param name="content"></param>
        private void InitializeAllFile(List<ChatMessageRecord> content)
        {
            // Every page is reversed and appended at the end of the file list, so pages appear in
            // load order and each page in reverse of the order returned.
            content.Reverse();
            foreach (ChatMessageRecord record in content)
            {
                if (!record.NeedDisplay)
                {
                }
                else
                {
                    // Unlike the all tab, the file tab passes the real isMe to the sender info.
                    bool isMe = record.SpeakerID == App.ResourceCenter.CurrentUserID;
                    ChatRecordAllFile pChatControl = new ChatRecordAllFile(record.GUID, record, this.fileChatBox, this.GetSenderInfo(record.SpeakerID, record.OccureTime, isMe), friendOrGroupID);
                    this.fileChatBox.ChatBoxCore.ControlList.Add(pChatControl);


                }
            }
            this.fileChatBox.ChatBoxCore.AutoSizeChanged();
        }

        /// <summary>
        /// 返回记录页数index
        /// </summary>
        /// <param name="count"></param>
        /// <returns></returns>
        internal int CurrentRecoedIndex(int count)
        {
            // Next page index from a record count: count / pageSize only when count is a positive
            // multiple of pageSize, else 0, meaning the last page came back short. With pageSize
            // 10, 20 gives 2 and 25 gives 0.
            int fileMsgIndex = 0;
            if (count >= pageSize && count % pageSize == 0)
            {
                fileMsgIndex = count / pageSize;
            }
            return fileMsgIndex;
        }
        
        
        /// <summary>
        /// 加载左侧图片导航
        /// </summary>
        /// <param name="index"></param>
        private void InitializePic(int index)
        {
            ChatRecordPage record;
            List<ChatMessageRecord> messageall;
            if (isFriendChat)
            {
                // 30 pictures per page, matching the divisor in the wheel handler.
                record = ((IChatRecordPersister)this.CurrentChatRecordGetter).GetChatRecordPage4Type(PictureMessageType, App.PassiveEngine.CurrentUserID, friendOrGroupID, 30, index, null);
            }
            else
            {
                record = ((IChatRecordPersister)this.CurrentChatRecordGetter).GetGroupChatRecordPage4Type(PictureMessageType, friendOrGroupID, 30, index, null);
            }
            messageall = record.Content;
            if (messageall.Count > 0)
            {
                InitializePic(messageall);
            }
            // Advanced after display; the wheel handler derives the next picture page from it.
            picMsgCount += messageall.Count;
            AllPicMsgCount = record.TotalCount;
            // Marks the tab as loaded, which stops allTB_MouseDown from reloading page 0 and
            // AllScrollViewer_ScrollChanged from scrolling this viewer to the end.
            IsSeltedPicTx = true;
        }

        /// <summary>
        /// 加载图片
        /// </summary>
        /// <param name="content"></param>
        private void InitializePic(List<ChatMessageRecord> content)
        {
            // Pictures are grouped by year and month, each group a header TextBlock followed by a
            // WrapPanel of 86 by 86 thumbnails.
            content.Reverse();
 
            WrapPanel wp = null;
            string date = "";
            bool wpInPanel = false;
            //最新行WrapPanel
            if (picPanel.Children.Count > 0)
            {
                // When the panel already ends with a WrapPanel from an earlier page, it is reused:
                // pictures of the same year and month join it, and its Tag gives the month to
                // compare against.
                UIElementCollection Childrens = picPanel.Children;
                WrapPanel picWrapPanel = Childrens[Childrens.Count - 1] as WrapPanel;
                if (picWrapPanel != null)
                {
                    wp = picWrapPanel;
                    wpInPanel = true;
                    // The 'y' formats are the culture's year-month patterns; the first one is the
                    // group key.
                    date = ((DateTime)wp.Tag).GetDateTimeFormats('y')[0].ToString();
                }
            }

            for (int i = 0; i < content.Count; i++)
            {
                ChatMessageRecord chat = content[i];

                if (chat.NeedDisplay)
                {
                    //日期
                    if (date != chat.OccureTime.GetDateTimeFormats('y')[0].ToString())//判断年月是否和之前的一样
                    {
                        // A finished group is added only if it is not already in the panel; a
                        // reused group stays where it is.
                        if (wp != null && !wpInPanel)
                        {
                            TextBlock tb = new TextBlock();
                            tb.Text = date;
                            tb.FontSize = 14;
                            tb.Width = 552;
                            tb.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                            tb.Margin = new Thickness(42, 10, 0, 0);
                            picPanel.Children.Add(tb); //加载日期
                            picPanel.Children.Add(wp); //加载图片
                        }
                        // Starts a new group for the new month, not yet in the panel.
                        wp = new WrapPanel();//每天图片
                        wpInPanel = false;
                        wp.Width = 470;
                        wp.Margin = new Thickness(0, 10, 0, 0);
                    }

                    //每张图片
                    Border bd = new Border();
                    Image img = new Image();
                    bd.Width = 86;
                    bd.Height = 86;
                    bd.Margin = new Thickness(6, 0, 0, 6);
                    bd.Background = new SolidColorBrush(System.Windows.Media.Colors.White);
                    bd.BorderBrush = new SolidColorBrush(Color.FromRgb(62, 187, 61));
                    bd.BorderThickness = new Thickness(0);
                    string filename = chat.ThumbnailUrl;
                    img.Source = EvteMex.CommonHelper.GetImage4Show(filename);
                    // The image carries the source file URL, and the border carries the record
                    // GUID that Border_MouseDown uses.
                    img.Tag = chat.SourceFileUrl;
                    img.Stretch = System.Windows.Media.Stretch.Uniform;
                    img.Cursor = System.Windows.Input.Cursors.Hand;
                    bd.Child = img;
                    bd.Tag = chat.GUID;
                    bd.MouseMove += Border_MouseMove;
                    bd.MouseLeave += Border_MouseLeave;
                    bd.MouseDown += Border_MouseDown;
                    wp.Children.Add(bd);
                    date = chat.OccureTime.GetDateTimeFormats('y')[0].ToString();
                }
                //图片加载完全时
                if (i == content.Count - 1 && wp != null)
                {
                    // Only the current group gets a Tag, the time of the page's last record
                    // whether or not that record is shown; a later page reads it back when it
                    // reuses this group.
                    wp.Tag = chat.OccureTime;
                }
            }
            // The final group is added here, its header first, unless it is already in the panel.
            if (wp == null || wpInPanel)
            {
                return;
            }
            // The header text comes from the Tag set in the loop.
            DateTime d = (DateTime)wp.Tag;
           
            string d2 = d.GetDateTimeFormats('y')[0].ToString();
            TextBlock tb2 = new TextBlock();
            tb2.Text = d2;
            tb2.FontSize = 14;
            tb2.Width = 552;
            tb2.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            tb2.Margin = new Thickness(42, 10, 0, 0);
            picPanel.Children.Add(tb2); //加载日期
            picPanel.Children.Add(wp); //加载图片

        }

        /// <summary>
        /// 图片的点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Opens the picture by the record GUID stored in the border's Tag.
            Border bd = (Border)sender;
            string key = bd.Tag.ToString();
            EvteMex.CommonHelper.LookPicture(friendOrGroupID, key);
        }

        private void Border_MouseLeave(object sender, MouseEventArgs e)
        {
            Border bd = (Border)sender;
            bd.BorderThickness = new Thickness(0);
        }

        private void Border_MouseMove(object sender, MouseEventArgs e)
        {
            Border bd = (Border)sender;
            // A 2-pixel green border shows while the pointer is over a thumbnail and is removed
            // when it leaves.
            bd.BorderThickness = new Thickness(2);
        }

        /// <summary>
        /// Looks up the speaker in the client cache and fills a ChatInfo with the time, the isMe
        /// flag, the display name and a head image from GlobalResourceManager.ara.
        /// </summary>
        private ChatInfo GetSenderInfo(string speakerID, DateTime date, bool isMe = false)
        {
            ZaltaVex pUnit = null;
            ChatInfo chatInfo;
            {
                pUnit = App.ResourceCenter.ClientGlobalCache.GetUser(speakerID);
            }
            chatInfo = new ChatInfo();
            chatInfo.OccurTime = date;
            chatInfo.IsMe = isMe;
            chatInfo.DisplayName = pUnit.DisplayName;
            chatInfo.HeadImg = GlobalResourceManager.ara(pUnit);
            return chatInfo;
        }

        private void SearchTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            searchBorder.Background = new SolidColorBrush(Color.FromRgb(232, 232, 232));
            searchBorder.BorderBrush = new SolidColorBrush(System.Windows.Media.Colors.Transparent);
            this.searchColseBtn.Visibility = Visibility.Collapsed;
            // Clearing the text fires SearchElTextBox_TextChanged, which ends any search and
            // restores the saved list.
            this.searchElTextBox.Text = "";
        }

        private void SearchTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            searchBorder.Background = new SolidColorBrush(System.Windows.Media.Colors.White);
            searchBorder.BorderBrush = new SolidColorBrush(Color.FromRgb(219, 217, 216));
            this.searchColseBtn.Visibility = Visibility.Visible;
        }
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void allTB_MouseDown(object sender, MouseButtonEventArgs e)
        {
            TextBlock pControl;
            string name;
            bool pIsAll;
            bool pIsPic;
            {
                pControl = (TextBlock)sender;
            }
            // Only the sender's Name decides the tab, so callers may pass any TextBlock with a
            // tab's name and null event args.
            name = pControl.Name.ToString();
            if (allTB.Name == name)//左侧按钮1 全部记录
            {
                // Selecting the current tab does nothing.
                if (SelTB == allTB.Name)
                {
                    return;
                }
                // The old tab turns gray and its viewer hides; the new tab turns green and its
                // viewer becomes selView.
                selTB.Foreground = new SolidColorBrush(Color.FromRgb(153, 153, 153));
                allTB.Foreground = new SolidColorBrush(Color.FromRgb(26, 173, 25));
                selTB = allTB;
                selView.Visibility = Visibility.Collapsed;
                allScrollViewer.Visibility = Visibility.Visible;
                selView = allScrollViewer;
                return;
            }
            if (picTB.Name == name)//左侧按钮3 图片
            {
                if (SelTB == picTB.Name)
                {
                    return;
                }
                selTB.Foreground = new SolidColorBrush(Color.FromRgb(153, 153, 153));
                picTB.Foreground = new SolidColorBrush(Color.FromRgb(26, 173, 25));
                selTB = picTB;
                selView.Visibility = Visibility.Collapsed;
                PictrueScrollViewer.Visibility = Visibility.Visible;
                selView = PictrueScrollViewer;
                // The first selection loads page 0, scrolls to the end and attaches the wheel
                // handler; IsSeltedPicTx keeps this to once.
                pIsPic = IsSeltedPicTx == false;
                if (pIsPic)
                {
                    InitializePic(picMsgIndex);
                    PictrueScrollViewer.ScrollToEnd();
                    PictrueScrollViewer.PreviewMouseWheel += this.ScrollViewer_MouseWheel;
                }
                return;
            }
            if (fileTB.Name == name)//左侧按钮2 文件
            {
                if (SelTB == fileTB.Name)
                {
                    return;
                }
                selTB.Foreground = new SolidColorBrush(Color.FromRgb(153, 153, 153));
                fileTB.Foreground = new SolidColorBrush(Color.FromRgb(26, 173, 25));
                selTB = fileTB;
                selView.Visibility = Visibility.Collapsed;
                fileScrollViewer.Visibility = Visibility.Visible;
                selView = fileScrollViewer;
                // The first selection loads page 0 of files, scrolls to the end and attaches the
                // wheel handler; IsSeltedFileTx keeps this to once.
                pIsAll = IsSeltedFileTx == false;
                if (pIsAll)
                {
                    InitializeAllFile(fileMsgIndex);
                    fileScrollViewer.ScrollToEnd();
                    fileScrollViewer.PreviewMouseWheel += this.ScrollViewer_MouseWheel;
                }
                return;
            }
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Lets the window be dragged by this grid.
            this.DragMove();
        }

        private void Button_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        private void fileScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Repaints the file chat box on each scroll.
            fileChatBox.InvalidateVisual();
        }

        private void searchColseBtn_MouseDown(object sender, MouseButtonEventArgs e)
        {
            searchBorder.Background = new SolidColorBrush(Color.FromRgb(232, 232, 232));
            searchBorder.BorderBrush = new SolidColorBrush(System.Windows.Media.Colors.Transparent);
            this.searchColseBtn.Visibility = Visibility.Collapsed;
            // As on losing focus, clearing the text ends any active search.
            searchElTextBox.Text = "";
        }
    }
}
