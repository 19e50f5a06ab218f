/*
 * Loads older chat history when the user scrolls the wheel up over the message view, keeps the
 * reading position steady while rows are added at the top, and scrolls to the newest message when
 * asked to. The wheel handler saves the old content height in oldHeight and sets
 * loadRecord4Server. The next ScrollChanged event uses both to restore the offset. History paging
 * keeps its state in pageIndex, firstMsgID, isLoadHistory and allHistoryLoaded. The rest of the
 * file handles the "@" member list, the screenshot toggle, the column layout when the record panel
 * shows, and the banned label that disables input.
 */
using LibVLCSharp.Shared;
using OMCS.Passive;
using EvteMex;
using GaltaVex.Helpers;
using Telrorix.ChatRendering;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TalkBase;
using TalkBase.Client.Application;

namespace GaltaVex.Controls
{
    /// <summary>
    /// ChatPanel.xaml 的交互逻辑
    /// </summary>
    public partial class ChatPanel : UserControl
    {
        private void contentScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // A negative Delta is a turn toward the user (scrolling down), so only upward turns
            // fetch history, and only until an empty batch sets allHistoryLoaded.
            if (e.Delta < 0) return;
            if (allHistoryLoaded) return;

            // This is the content height before anything is inserted; ScrollChanged subtracts it
            // from the new extent to find how much was added above.
            this.oldHeight = this.chatBox.ActualHeight;

            if (this.isLoadHistory)
            {
                // The page number goes up before the fetch and is not rolled back, so each upward
                // turn asks for the next older page.
                pageIndex++;

                ChatRecordPage page = this.GetChatRecordPage(pageIndex);

                if (page == null)
                {
                    isLoadHistory = false;
                    if (!allHistoryLoaded)
                    {
                        return;
                    }
                    else
                    {
                        bool isOffline = OfflineMessageManager.Singleton.DestIDs.Contains(this.ChatUnit.ID);
                        if (isOffline)
                        { 
                            OfflineMessageContract contract = new OfflineMessageContract(this.ChatUnit.ID, (int)this.ChatUnit.UnitType, this.ChatUnit.Name);
                            // The client fetches all offline messages at once; when they arrive, the chat
                            // window's message handling shows them.
                            App.ResourceCenter?.ClientOutter.RequestOfflineMessages();
                        }
                    }

                    return;

                }
                else
                {

                    List<ChatMessageRecord> records = page.Content;
                    // Once the local pages end, the batch before firstMsgID comes from the server
                    // and is stored locally before it is shown.
                    if (records.Count == 0)
                    {
                        records = App.ResourceCenter.ClientOutter.GetChatRecordList4Load(this.ChatUnit.ID, this.firstMsgID);
                        foreach (ChatMessageRecord item in records)
                        {
                            App.ResourceCenter.ClientOutter.StoreChatMessageRecord(item.SpeakerID, item);
                        }
                    }
                    // An empty batch adds a notice once and ends the paging; firstMsgID is left
                    // unchanged. Past this check, records[0] exists.
                    if(records.Count == 0)
                    {
                        this.chatBox.AddChatItemSystemMessage(ResourceUtil.GetStringResource("Language.ChatPanel_ChatBox_Message2"));
                        this.allHistoryLoaded = true;
                        return;
                    }
                    // Because the batch is in time order, records[0] is its oldest message. The
                    // next server fetch asks for the batch before it.
                    this.firstMsgID = records[0].GUID;
                    // Each record is inserted at the top, so the batch (in time order) is walked
                    // from its newest record and ends up in time order above the shown ones.
                    foreach (var record in Enumerable.Reverse(records))
                    {
                        // Records whose content equals either of these two marker strings are not
                        // shown. They only turn the banned label on or off, and the later marker
                        // in the walk wins.
                        if (record.ContentString == "[msgRWred](1000016)")
                        {
                            SetGlobalBannedLabel(true, ChatUnit.ID);
                            continue;
                        }
                        else if (record.ContentString == "[msgRWwhite](1000016)")
                        {
                            SetGlobalBannedLabel(false, ChatUnit.ID);
                            continue;
                        }
                        this.InsertChatMessage(record, 0, false);
                    }
                }

                // The chat box is re-rendered once, after the whole batch is inserted, rather than
                // once per record.
                this.chatBox.ReRender();

                // ScrollChanged then keeps the same message in view.
                this.loadRecord4Server = true;
                return;
            }
            else
            {
                // The notice is added at index 0, the top of the list, and goes through the main
                // window's dispatcher when this runs off the UI thread. It is added again on every
                // upward turn while paging is off.
                bool res = !App.MainWindow.Dispatcher.CheckAccess();
                if (res)
                {
                    App.MainWindow.Dispatcher.Invoke(new Action(() =>
                    {
                        this.chatBox.AddChatItemSystemMessage(ResourceUtil.GetStringResource("Language.ChatPanel_ChatBox_Message1"), 0);
                    }));
                }
                else
                {
                    this.chatBox.AddChatItemSystemMessage(ResourceUtil.GetStringResource("Language.ChatPanel_ChatBox_Message1"), 0);
                }
            }
        }

        private void contentScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // The chat box gets the offset on every scroll change, whether or not history was just
            // loaded.
            this.chatBox.KeepScrollPosition(this.contentScrollViewer.VerticalOffset);
            if (!loadRecord4Server) return;
            // For example, with oldHeight 800 and a new extent of 1200, the offset becomes 400.
            // This brings the content that was first before the insert back to the top of the
            // view.
            var value = contentScrollViewer.ExtentHeight - this.oldHeight;
            // The flag is cleared before scrolling, so the ScrollChanged event raised by
            // ScrollToVerticalOffset does not adjust the offset a second time.
            this.loadRecord4Server = false;
            this.contentScrollViewer.ScrollToVerticalOffset(value);
        }


        private void contentScrollViewer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.chatBox.ContentScrollSizeChanged();
        }

        private void ChatBoxCore_ContentScrollToEnd()
        {
            this.ScrollToEnd();
        }

        private void ScrollToEnd()
        {
            // Automatic scrolling happens only while isLoadHistory is true.
            if (!this.isLoadHistory) return;
            GlobalResourceManager.UiSafeInvoker.ActionOnUI(this.DoScrollToLatest);
        }
        private void ScrollToLatest()
        {
            // Unlike ScrollToEnd, this queues the scroll on this control's dispatcher and returns
            // at once, with no isLoadHistory check.
            this.Dispatcher.BeginInvoke(new Action(this.DoScrollToLatest));
        }

        private void DoScrollToLatest()
        {
            var btn = System.Windows.Input.Mouse.LeftButton;
            // The view is not pulled to the bottom while the left button is held over the viewer,
            // for example while the user drags a selection or the scrollbar.
            if (btn != MouseButtonState.Pressed || !this.contentScrollViewer.IsMouseOver)
            {
                this.contentScrollViewer.ScrollToBottom();
            }
        }

        private void inputbox_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Nothing happens unless the "@" member list is open.
            bool flag = groupChatUserListPanel.Visibility == Visibility.Visible;
            if (!flag) { return; }

            Inputbox_TAToolTapped();
        }

        private void inputbox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // While the list is collapsed, an "@" typed with an empty filter opens it. The typed
            // character is not used as a filter.
            bool isSelectEnd = groupChatUserListPanel.Visibility == Visibility.Collapsed;
            if(isSelectEnd)
            {
                // Only an "@" typed while the filter is still empty opens the list. Any other
                // character typed while the list is closed is ignored here.
                if(e.Text == "@" && AtFilter == string.Empty)
                { 
                    groupChatUserListPanel.Visibility = Visibility.Visible;
                    Inputbox_TAToolTapped();
                }
                return;
            }

            // While the list is open, each other character extends the filter and the list is
            // rebuilt. Typing "a" then "b" gives the filter "ab".
            if (e.Text == "@") return;

            AtFilter += e.Text;
            groupChatUserListPanel.initializeData(AtFilter);
        }

        private void ScreenShotSetBorder_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Each click flips the setting; the ellipse shows whether it is on, and the settings
            // border closes after the choice.
            this.hiddenMainWindow = !this.hiddenMainWindow;
            screenShotEllipse.Visibility = this.hiddenMainWindow ? Visibility.Visible : Visibility.Collapsed;
            screenShotSetBorder.Visibility = Visibility.Collapsed;
        }

        private void sendMessage_LostFocus(object sender, RoutedEventArgs e)
        {
            screenShotSetBorder.Visibility = Visibility.Collapsed;
        }

        private void TalkRecordPanel_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // While the record panel is visible, these three controls give up the second grid
            // column to it. When it hides, they span both columns again.
            bool flag = (bool)e.NewValue;
            if (flag)
            {
                Grid.SetColumnSpan(contentScrollViewer, 1);
                Grid.SetColumnSpan(atGrid, 1);
                Grid.SetColumnSpan(emotionPanel, 1);
            }
            else
            {
                Grid.SetColumnSpan(contentScrollViewer, 2);
                Grid.SetColumnSpan(atGrid, 2);
                Grid.SetColumnSpan(emotionPanel, 2);
            }
        }

        internal void SetGlobalBannedLabel(bool isShow, string groupID)
        {
            GlobalResourceManager.UiSafeInvoker.ActionOnUI(UiSafe_SetGlobalBannedLabel, isShow, groupID);
        }

        private void UiSafe_SetGlobalBannedLabel(bool isShow, string groupID)
        {
            List<string> adminIDs = new List<string>();
            var group = App.ResourceCenter.ClientGlobalCache.GetGroup(groupID, false);
            // The creator and the administrators never see the label, because isShow is cleared
            // for them. If the group is not in the cache, the passed value is used as is.
            if (isShow && group != null)
            {
                adminIDs = group.GetAdministratorIDList();
                if (App.MainWindow.MyID == group.CreatorID || adminIDs.Contains(App.MainWindow.MyID))
                {
                    isShow = false;
                }
            }
            // Input is disabled exactly when the label is visible.
            inputbox.IsEnabled = !isShow;

            bannedLabel.Visibility = isShow ? Visibility.Visible : Visibility.Collapsed;
        }

        private void GroupFile_Click(object sender, RoutedEventArgs e)
        {
            // A null SendingCondition lets the action through. Only a false result cancels it.
            if (SendingCondition != null && !SendingCondition())
            {
                return;
            }
            ((GroupChatBox)chatRoom).MenuItem_Click(sender, e);
        }

        private void contentScrollViewer_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            this.chatBox.ContentScrollPreviewMouseDown(e);
        }

        private void contentScrollViewer_KeyDown(object sender, KeyEventArgs e)
        {
            // The Control modifier must be the only one held, so Ctrl+Shift+C does not copy.
            if (Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.C)
            {
                this.chatBox.CopySelection();
            }
        }

        private void PasteMenuItem_Click(object sender, RoutedEventArgs e)
        {
            this.PasteRichTextBox();
        }

        private void inputbox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A click in the input box closes an open emotion panel and leaves the click to the
            // input box.
            if (emotionPanel.Visibility == Visibility.Visible)
            {
                emotionPanel.Visibility = Visibility.Collapsed;
            }
        }

        internal void PrivateChat(string destID)
        {
            if (!App.ResourceCenter.ClientGlobalCache.CurrentUser.IsFriend(destID))
            {
                return;
            }
            if (!App.ResourceCenter.ClientGlobalCache.CurrentUser.IsFriend(destID))
            {
                return;
            }
            // Nothing opens if the user is not in the global cache.
            ZaltaVex user = App.ResourceCenter.ClientGlobalCache.GetUser(destID);
            if (user == null)
            {
                return;
            }
            FormRoomManager.JumpChatRoom(user);
        }

        public void ClearAllRender()
        {
            // Only the rendered content of the chat box is cleared; paging fields such as
            // pageIndex and firstMsgID keep their values.
            this.chatBox.ChatRender.ClearAll();
        }
    }
}
