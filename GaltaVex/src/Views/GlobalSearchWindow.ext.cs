/*
 * Runs a paged text search over the local chat record store and shows the hits in a chat box. Each
 * edit of the search box resets all paging state, queries page 0, appends it and scrolls to the
 * bottom. Turning the mouse wheel at the very top then asks for the next page index and prepends
 * it, and the ScrollChanged handler moves the offset so the view does not jump. The fields are
 * shared by all the handlers: InitializeAll reads IsSeltedAllTx to decide between appending and
 * prepending, and the wheel handler reads loadedRecordCount and IsLoadAllRecord to decide whether
 * another page exists.
 */
using ESBasic.Loggers;
using OMCS.Passive;
using EvteMex;
using EvteMex.Controls;
using GaltaVex.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using TalkBase;

namespace GaltaVex.Views
{
    public partial class GlobalSearchWindow : Window
    {
        /// <summary>
        /// Records asked for per query. Both the end-of-results test and the page arithmetic in
        /// CurrentRecoedIndex depend on it.
        /// </summary>
        private int pageSize = 10;
        /// <summary>
        /// Page last requested for the current query. It is reset to 0 on each text change and
        /// raised by one for each older page.
        /// </summary>
        private int pageIndex = 0;
        /// <summary>
        /// Records received for the current query, counted before snapchat records are filtered
        /// out, so it can exceed the number of controls shown.
        /// </summary>
        private int loadedRecordCount = 0;
        /// <summary>
        /// Extent height saved just before an older page is prepended. Zero means no scroll restore
        /// is pending.
        /// </summary>
        private int oldscrollHeight = 0;
        /// <summary>
        /// Set once a short page arrives. While true, the wheel handler no longer queries.
        /// </summary>
        private bool IsLoadAllRecord = false;
        /// <summary>
        /// False until the first batch of a query has been rendered. InitializeAll appends while it
        /// is false and prepends once it is true.
        /// </summary>
        private bool IsSeltedAllTx = false;
        /// <summary>
        /// Counts rendered controls. Skipped snapchat records are not included, so this can be
        /// lower than loadedRecordCount.
        /// </summary>
        internal int AllMsgCount
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return allChatBox.ChatBoxCore.ControlList.Count;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public GlobalSearchWindow()
        {
            this.InitializeComponent();
            this.allChatBox.parent = this;
            // Puts the shared chat box into text-record mode before any content is built.
            this.allChatBox.ChatBoxCore.chatOrRecordtype = ChatOrRecordtype.Text;
            this.searchElTextBox.TextChanged += SearchElTextBox_TextChanged;
            this.searchElTextBox.LostFocus += SearchElTextBox_LostFocus;
            this.searchElTextBox.GotFocus += SearchElTextBox_GotFocus;
            // The preview (tunnelling) wheel event is used because the ScrollViewer handles the
            // bubbling MouseWheel itself, so a bubbling handler might not run.
            this.allScrollViewer.PreviewMouseWheel += ScrollViewer_MouseWheel;
            this.allScrollViewer.ScrollChanged += AllScrollViewer_ScrollChanged;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AllScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Redraws the chat box on every scroll change, whether or not a restore is pending.
            this.allChatBox.InvalidateVisual();
            bool flag = this.oldscrollHeight != 0;
            if (flag)
            {
                // oldscrollHeight is nonzero only while an older page is being prepended.
                // Offsetting by the growth keeps the previously top item in view: extent 800
                // before, 1200 after, gives offset 400. Resetting to 0 stops later scrolls from
                // jumping.
                double num = this.allScrollViewer.ExtentHeight - (double)this.oldscrollHeight;
                this.allScrollViewer.ScrollToVerticalOffset(num);
                this.oldscrollHeight = 0;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ScrollViewer_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            try
            {
                // Older pages load only when the wheel turns while the view is already at the very
                // top and the end has not been reached.
                bool flag2 = this.allScrollViewer.VerticalOffset == 0.0 && !this.IsLoadAllRecord;
                if (flag2)
                {
                    // A nonzero result means every page so far was full. For example, 20 loaded
                    // records give 2 and allow another query, while 7 or 15 give 0 and stop it.
                    int currentRecoedIndex = this.CurrentRecoedIndex(this.loadedRecordCount);
                    bool flag5 = currentRecoedIndex == 0;
                    if (!flag5)
                    {
                        this.pageIndex++;
                        // Taken before InitializeAll grows the extent, so the ScrollChanged
                        // handler can restore the position.
                        this.oldscrollHeight = (int)this.allScrollViewer.ExtentHeight;
                        string text = this.searchElTextBox.Text.Trim();
                        // Reuses the current box text, fully trimmed, with the raised page index.
                        ChatRecordPage chatRecordPage = this.CurrentChatRecordGetter.GetAllChatRecordPage(this.pageSize, this.pageIndex, text);
                        // A page shorter than pageSize is the last one, so later wheel events at
                        // the top stop querying.
                        bool flag9 = chatRecordPage.Content.Count < this.pageSize;
                        if (flag9)
                        {
                            this.IsLoadAllRecord = true;
                        }
                        List<ChatMessageRecord> content = chatRecordPage.Content;
                        bool flag8 = content != null;
                        if (flag8)
                        {
                            this.InitializeAll(content);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure in paging is logged with a localized message and also shown to the
                // user as a tooltip, so the wheel event itself never throws.
                GlobalResourceManager.Logger.Log(ex, Telrorix.Lang.LangResource.Instance["MessageList-01"], ErrorLevel.Standard);
                EvteMex.CommonHelper.ShowToolTip(ex.Message);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal int CurrentRecoedIndex(int count)
        {
            // Example with pageSize 10: 9 gives 0, 30 gives 3 and 25 gives 0. Zero is returned
            // both for a partial first page and for any count that is not a whole number of pages.
            int result;
            bool flag = count < this.pageSize;
            if (flag)
            {
                result = 0;
            }
            else
            {
                bool flag2 = count % this.pageSize == 0;
                if (flag2)
                {
                    result = count / this.pageSize;
                }
                else
                {
                    result = 0;
                }
            }
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SearchElTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            this.searchBorder.Background = new SolidColorBrush(Color.FromRgb(232, 232, 232));
            this.searchBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
            this.searchColseBtn.Visibility = Visibility.Collapsed;
            // Clearing the text raises TextChanged, which empties the results and resets paging.
            this.searchElTextBox.Text = "";
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SearchElTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            this.searchBorder.Background = new SolidColorBrush(Colors.White);
            this.searchBorder.BorderBrush = new SolidColorBrush(Color.FromRgb(219, 217, 216));
            this.searchColseBtn.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// The persister is looked up from the application resource center on every access, with no
        /// copy kept here.
        /// </summary>
        private ISqliteChatRecordPersister CurrentChatRecordGetter
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return App.ResourceCenter.LocalChatRecordPersister;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SearchElTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // A new query restarts paging from page 0, appending mode and a fresh control list.
            this.IsSeltedAllTx = false;
            this.IsLoadAllRecord = false;
            this.pageIndex = 0;
            this.loadedRecordCount = 0;
            // A new list replaces the old one, so the controls from the previous query are dropped
            // rather than cleared in place.
            this.allChatBox.ChatBoxCore.ControlList = new List<IMivaViaControl>();
            // TrimEnd with an empty array removes trailing whitespace only, so text made only of
            // spaces counts as empty.
            string contains = this.searchElTextBox.Text.TrimEnd(Array.Empty<char>());
            bool flag4 = string.IsNullOrEmpty(contains);
            if (flag4)
            {
                // When the text is empty, the chat box is redrawn so that it shows the new empty
                // list, and no query is made.
                this.allChatBox.InvalidateVisual();
                return;
            }
            ChatRecordPage chatRecordPage = this.CurrentChatRecordGetter.GetAllChatRecordPage(this.pageSize, this.pageIndex, contains);
            List<ChatMessageRecord> content = chatRecordPage.Content;
            bool flag3 = content != null;
            if (flag3)
            {
                this.InitializeAll(content);
                // Scrolls to the end so the first page opens at its bottom, leaving the top free
                // for wheel-triggered loading.
                this.allScrollViewer.ScrollToEnd();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InitializeAll(List<ChatMessageRecord> content)
        {
            // The whole page is counted before snapchat filtering, so page arithmetic follows the
            // store's paging and not the number of visible items.
            this.loadedRecordCount += content.Count;
            bool flag = this.IsSeltedAllTx;
            if (flag)
            {
                // Reversing and then inserting each item at index 0 keeps the page in its original
                // order above the existing items. For example, [a,b,c] becomes [c,b,a], and the
                // inserts give a,b,c followed by the old items. The reverse changes the caller's
                // list in place.
                content.Reverse();
            }
            foreach (ChatMessageRecord chatMessageRecord in content)
            {
                IMivaViaControl mivaViaControl = null;
                bool flag2 = chatMessageRecord.ChatMessageType == 0;// text
                if (flag2)
                {
                    // The content is built before the snapchat check, so a skipped record still
                    // costs this construction.
                    ChatBoxContent2 chatBoxContent = new ChatBoxContent2(chatMessageRecord.ContentString, chatMessageRecord.GetEmotionDic());
                    // Check whether it is SnapChat
                    if (chatMessageRecord.IsSnapchat2)
                    {
                        continue;
                    }
                    bool isMe = chatMessageRecord.SpeakerID == App.PassiveEngine.CurrentUserID;
                    bool flag3 = !string.IsNullOrEmpty(chatMessageRecord.QuoteMessage.Trim());
                    // Turns the record text and its emotion map into input items for the
                    // ChatRecordContent below.
                    List<IMivaViaInputItem> imivaViaInputItems4Text = this.allChatBox.ChatBoxCore.GetIMivaViaInputItems4Text(false, chatBoxContent, false, "", null, null);
                    // The audience is looked up in the client cache. Its display name and its
                    // IsUser flag shape the quote label.
                    IUnit unit = App.ResourceCenter.ClientGlobalCache.GetUnit(chatMessageRecord.AudienceID);
                    string quoteContent = "";
                    // The quote label wraps the audience's display name, with a different suffix
                    // for a user than for any other unit.
                    bool isUser = unit.IsUser;
                    if (isUser)
                    {
                        quoteContent = Telrorix.Lang.LangResource.Instance["ChatBox-07"] + unit.DisplayName + Telrorix.Lang.LangResource.Instance["ChatBox-08"];
                    }
                    else
                    {
                        quoteContent = Telrorix.Lang.LangResource.Instance["ChatBox-07"] + unit.DisplayName + Telrorix.Lang.LangResource.Instance["ChatBox-09"];
                    }
                    // Each control is keyed by the record GUID and shows the speaker's name,
                    // avatar and time through GetSenderInfo.
                    mivaViaControl = new ChatRecordContent(chatMessageRecord.GUID, imivaViaInputItems4Text, this.allChatBox, this.GetSenderInfo(chatMessageRecord.SpeakerID, chatMessageRecord.OccureTime, false), chatMessageRecord.SpeakerID, quoteContent);
                }
                bool flag4 = this.IsSeltedAllTx;
                if (flag4)
                {
                    this.allChatBox.ChatBoxCore.ControlList.Insert(0, mivaViaControl);
                }
                else
                {
                    this.allChatBox.ChatBoxCore.ControlList.Add(mivaViaControl);
                }
            }
            // The size is recomputed once per batch, after all inserts, rather than per item.
            this.allChatBox.ChatBoxCore.AutoSizeChanged();
            // Every call after the first batch is treated as an older page to prepend.
            this.IsSeltedAllTx = true;
        }

        /// <summary>
        /// Builds the header data from the cached user: display name, head image and the given
        /// time. IsMe is whatever is passed in, false by default.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private ChatInfo GetSenderInfo(string speakerID, DateTime date, bool isMe = false)
        {
            ZaltaVex user = App.ResourceCenter.ClientGlobalCache.GetUser(speakerID);
            ChatInfo chatInfo = new ChatInfo();
            chatInfo.IsMe = isMe;
            chatInfo.DisplayName = user.DisplayName;
            chatInfo.HeadImg = user.GetHeadImg();
            chatInfo.OccurTime = date;
            ChatInfo result = chatInfo;
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // With WindowStyle None there is no system title bar, so the top row drags the window.
            base.DragMove();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Button_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The close button shuts the window on mouse down, before any click is completed.
            base.Close();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void searchColseBtn_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.searchBorder.Background = new SolidColorBrush(Color.FromRgb(232, 232, 232));
            this.searchBorder.BorderBrush = new SolidColorBrush(Colors.Transparent);
            this.searchColseBtn.Visibility = Visibility.Collapsed;
            // Same reset as losing focus, and the cleared text also empties the results.
            this.searchElTextBox.Text = "";
        }
    }
}
