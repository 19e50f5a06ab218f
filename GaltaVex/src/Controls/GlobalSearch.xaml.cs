/*
 * Searches the local chat records by keyword and shows the matching text messages in a scrolling
 * chat box. Wheeling at the top of the results loads older pages. Each text change resets the
 * paging state and fetches page 0. The mouse-wheel handler fetches the next page, and
 * InitializeAll puts it above the existing items. The scroll-changed handler then shifts the
 * offset so the view stays on what was visible. All handlers share pageIndex, loadedRecordCount,
 * IsLoadAllRecord and IsSeltedAllTx.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using ESBasic.Loggers;
using TalkBase;

namespace GaltaVex.Controls
{
    /// <summary>
    /// Interaction logic for GlobalSearch.xaml
    /// </summary>
    public partial class GlobalSearch : UserControl
    {
        int pageSize;
        int pageIndex;
        int loadedRecordCount;
        /// <summary>
        /// Extent height captured just before an older page is loaded. A nonzero value tells the
        /// next ScrollChanged to adjust the offset once, after which it is reset to 0.
        /// </summary>
        int oldscrollHeight;
        /// <summary>
        /// Set when a fetched page returns fewer than pageSize records, which stops further paging
        /// for the current search.
        /// </summary>
        bool IsLoadAllRecord = false;
        /// <summary>
        /// False only until the first page of a search is shown. After that InitializeAll inserts
        /// pages at the top instead of appending them.
        /// </summary>
        bool IsSeltedAllTx = false;

        /// <summary>
        /// Counts displayed controls. This can be fewer than loadedRecordCount, because
        /// InitializeAll skips some records.
        /// </summary>
        internal int AllMsgCount
        {
            get { return allChatBox.ChatBoxCore.ControlList.Count; }
        }

        ISqliteChatRecordPersister CurrentChatRecordGetter
        {
            get { return App.ResourceCenter.LocalChatRecordPersister; }
        }
        public GlobalSearch()
        {
            InitializeComponent();
            this.allChatBox.parent = this;
            this.searchElTextBox.GotFocus += new RoutedEventHandler(SearchElTextBox_GotFocus);
            this.searchElTextBox.TextChanged += new System.Windows.Controls.TextChangedEventHandler(SearchElTextBox_TextChanged);
            allChatBox.ChatBoxCore.chatOrRecordtype = EvteMex.Controls.ChatOrRecordtype.Text;
            this.allScrollViewer.PreviewMouseWheel += ScrollViewer_MouseWheel;
            this.allScrollViewer.ScrollChanged += AllScrollViewer_ScrollChanged;
            pageSize = 10; pageIndex = 0;
        }
        private void AllScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            this.allChatBox.InvalidateVisual();
            // The extent grows by the height of the inserted page, so scrolling to the growth
            // keeps the earlier content in place. For example, an old extent of 1000 and a new
            // extent of 1600 give an offset of 600.
            if (oldscrollHeight != 0)
            {
                var newHeight = allScrollViewer.ExtentHeight - oldscrollHeight;
                allScrollViewer.ScrollToVerticalOffset(newHeight);
                oldscrollHeight = 0;
            }
        }

        private void ScrollViewer_MouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            try
            {
                // At the top with everything loaded, scrolling up does nothing.
                if (this.allScrollViewer.VerticalOffset == 0 && IsLoadAllRecord && e.Delta > 0)
                {
                    return;
                }
                // This branch does not check Delta, so any wheel movement at the top can trigger a
                // load.
                if (this.allScrollViewer.VerticalOffset == 0 && !IsLoadAllRecord)
                {
                    // A nonzero result means every page fetched so far was full, so another page
                    // may exist.
                    var currentRecordIndex = CurrentRecoedIndex(loadedRecordCount);
                    if (currentRecordIndex != 0)
                    {
                        pageIndex++;
                        // Captured before InitializeAll changes the extent, for use by
                        // AllScrollViewer_ScrollChanged.
                        oldscrollHeight = (int)allScrollViewer.ExtentHeight;
                        string word = this.searchElTextBox.Text.Trim();
                        TalkBase.ChatRecordPage temp = CurrentChatRecordGetter.GetAllChatRecordPage(pageSize, pageIndex, word);
                        if (temp.Content.Count < pageSize)
                        {
                            IsLoadAllRecord = true;
                        }
                        var content = temp.Content;
                        if (content != null)
                        {
                            InitializeAll(content);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalResourceManager.Logger.Log(ex, "ScrollViewer_MouseWheel", ErrorLevel.Standard);
                EvteMex.CommonHelper.ShowToolTip(ex.Message);
            }
        }
        /// <summary>
        /// Returns count / pageSize only when count is a positive multiple of pageSize, and 0
        /// otherwise. With pageSize 10: a count of 20 gives 2, 25 gives 0, and 5 gives 0.
        /// </summary>
        internal int CurrentRecoedIndex(int count)
        {
            int i;
            if (count >= pageSize)
            {
                if (count % pageSize == 0)
                {
                    i = count / pageSize;
                }
                else
                {
                    i = 0;
                }
            }
            else
            {
                i = 0;
            }
            return i;
        }



        private void SearchElTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            this.searchBorder.BorderBrush = new SolidColorBrush(Color.FromRgb(219, 217, 216));
            this.searchBorder.BorderThickness = new Thickness(1);
            this.searchBorder.Background = new SolidColorBrush(Colors.White);
            this.searchColseBtn.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// Emptying the text raises TextChanged, which clears the results. Focus then moves to the
        /// main window's button.
        /// </summary>
        private void searchColseBtn_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.searchColseBtn.Visibility = Visibility.Collapsed;
            this.searchBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
            this.searchBorder.Background = new SolidColorBrush(Color.FromRgb(232, 232, 232));
            this.searchElTextBox.Text = "";
            App.MainWindow.RecentBtn.Focus();
        }

        private void SearchElTextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // A new query restarts paging from page 0 and sets IsSeltedAllTx back to false, so its
            // first page is appended in order.
            IsSeltedAllTx = false;
            IsLoadAllRecord = false;
            pageIndex = 0;
            loadedRecordCount = 0;
            allChatBox.ChatBoxCore.ControlList = new List<EvteMex.Controls.IMivaViaControl>();
            var word = this.searchElTextBox.Text.TrimEnd();
            // An empty query only clears and redraws the list, without querying the store.
            if (string.IsNullOrEmpty(word))
            {
                this.allChatBox.InvalidateVisual();
                return;
            }
            TalkBase.ChatRecordPage temp = CurrentChatRecordGetter.GetAllChatRecordPage(pageSize, pageIndex, word);
            var content = temp.Content;
            if (content == null)
            {
                return;
            }
            InitializeAll(content);
            // Starts the view at the bottom of the first page, so older pages are reached by
            // scrolling up.
            allScrollViewer.ScrollToEnd();
        }
        private void InitializeAll(List<TalkBase.ChatMessageRecord> content)
        {
            // Counts every returned record, including skipped ones, so CurrentRecoedIndex follows
            // the store's page size.
            loadedRecordCount += content.Count;
            // Reversing the list and then inserting each item at index 0 keeps the page's own
            // order above the existing items. Existing [C] and page [A,B] become [B,A], then
            // [B,C], then [A,B,C]. This reverses the caller's list in place.
            if (IsSeltedAllTx) content.Reverse();
            foreach (var item in content)
            {
                if (!item.NeedDisplay) continue;
                EvteMex.Controls.IMivaViaControl chatControl = null;
                // Only message type 0 builds a control here.
                if (item.ChatMessageType == 0)
                {
                    var text = new ChatBoxContent2(item.ContentString, item.GetEmotionDic());
                    // Snapchat-style messages are left out of the search results.
                    if (item.IsSnapchat2)
                    {
                        continue;
                    }
                    bool isMe = item.SpeakerID == App.PassiveEngine.CurrentUserID;
                    bool qutorecord4 = !(string.IsNullOrEmpty(item.QuoteMessage.Trim()));
                    var textB = allChatBox.ChatBoxCore.GetIMivaViaInputItems4Text(false, text, false, "");
                    var unitAccount = App.ResourceCenter.ClientGlobalCache.GetUnit(item.AudienceID);
                    string audienceaccount = "";
                    // The audience label uses different wording for a one-on-one chat with a user
                    // and for a group chat.
                    if (unitAccount.IsUser)
                    {
                        audienceaccount = "所有人 /" + unitAccount.DisplayName + "的单聊";
                    }
                    else {

                        audienceaccount = "所有人 / " + unitAccount.DisplayName + " 的群聊";
                    }
                    chatControl = new EvteMex.Controls.ChatRecordContent(item.GUID, textB, allChatBox, this.GetSenderInfo(item.SpeakerID, item.OccureTime), item.SpeakerID, audienceaccount);
                }
                if (IsSeltedAllTx)
                {
                    allChatBox.ChatBoxCore.ControlList.Insert(0, chatControl);
                }
                else
                {
                    allChatBox.ChatBoxCore.ControlList.Add(chatControl);
                }
            }
            // Layout is recalculated once, after the whole page has been added.
            allChatBox.ChatBoxCore.AutoSizeChanged();
            // Any later page of this search is inserted at the top.
            IsSeltedAllTx = true;
        }
        /// <summary>
        /// isMe defaults to false, and the call in InitializeAll does not pass it.
        /// </summary>
        private EvteMex.Controls.ChatInfo GetSenderInfo(string speakerID, DateTime date, bool isMe = false)
        {
            EvteMex.ZaltaVex zaltaVex;
            zaltaVex = App.ResourceCenter.ClientGlobalCache.GetUser(speakerID);
            var userInfo = new EvteMex.Controls.ChatInfo();
            userInfo.IsMe = isMe;
            userInfo.OccurTime = date;
            userInfo.DisplayName = zaltaVex.DisplayName;
            userInfo.HeadImg = GlobalResourceManager.GetHeadImageSource(zaltaVex);
            return userInfo;
        }

        private void Border_SizeChanged(object sender, SizeChangedEventArgs e)
        {

        }
    }
}
