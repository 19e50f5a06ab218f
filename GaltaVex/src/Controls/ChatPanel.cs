/*
 * Renders stored chat message records into the chat view, choosing how to draw each one from its
 * numeric ChatMessageType (text, image, file, audio, card or media), with date stamps, @-mention
 * alerts, quoted-message previews and burn-after-reading items. InsertChatMessage is the entry
 * point: it draws the record through the private HandleChatMessage overload or directly through
 * chatBox.ChatRender, then scrolls to the end. Image records whose source is an HTTP address are
 * fetched on a background task, which rewrites the stored path once the download completes. The
 * panel also toggles the burn-after-reading send mode, sends a read receipt when such a message is
 * opened, and checks the input before sending text.
 */
using ESBasic.Helpers;
using ESPlus.Serialization;
using OMCS.Passive.ShortMessages;
using Telrorix.ChatRendering;
using GaltaVex.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using TalkBase;
using FileTransState = Telrorix.ChatRendering.FileTransState;

namespace GaltaVex.Controls
{
    public partial class ChatPanel
    {
        private void snpBtn_Click(object sender, RoutedEventArgs e)
        {
            // When SendingCondition is set and returns false, the mode is left unchanged and the icon is not
            // swapped.
            if (SendingCondition != null && !SendingCondition())
            {
                return;
            }

            // The flag only flips after the SendingCondition check passes, so the icon always
            // matches the mode that will be used.
            isSnpChat = !isSnpChat;
            if (isSnpChat)
            {
                snpBtn.Icon = ExtenseMethod.GetImageSource(Properties.Resources.SnapChatOn, null);
            }
            else
            {
                snpBtn.Icon = ExtenseMethod.GetImageSource(Properties.Resources.SnapChatOff, null);
            }
            // Focus returns to the input box so the user can type straight away after switching
            // modes.
            inputbox.Focus();
        }

        private void TextBlock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Hiding the mention banner also resets the counter, so the next mention shows a count
            // of 1 again.
            atGrid.Visibility = Visibility.Collapsed;
            receiveAtCount = 0;
        }

        internal void SnpChatClick(string msgUid, bool isSnpAccept = false)
        {
            // The accepted case keeps the first string and every other case uses the second;
            // either way the original item is replaced by a system line.
            string msg = StringTable.Get(28848);
            if (!isSnpAccept)
            {
                msg = StringTable.Get(28864);
            }
            chatBox.ChatRender.RemoveChatItem(msgUid);
            chatBox.ChatRender.AddChatItemSystemMessage(msg, null);
        }

        /// <summary>
        /// Clicking a burn-after-reading message: the viewer window reads the content first, then
        /// the read receipt is sent (the receipt deletes the local record).
        /// </summary>
        private void ChatRender_SnapClicked(string msgID)
        {
            ChatMessageRecord record = App.ResourceCenter.LocalChatRecordPersister.GetChatMessageRecord4GUID(msgID);
            GaltaVex.Views.SecretTalkWIndow window = new GaltaVex.Views.SecretTalkWIndow(msgID, this.ChatUnit.ID);
            // A read receipt goes out only for messages from other users; opening one's own
            // message shows the viewer and sends nothing.
            if (record.SpeakerID != App.PassiveEngine.CurrentUserID)
            {
                SnapchatMessageRead read = new SnapchatMessageRead();
                read.GUID = msgID;
                read.SourceCreatorID = record.SpeakerID;
                App.ResourceCenter.ClientOutter.SendSnapchatReadMessage(read);
            }
            // ShowDialog is modal, so this handler does not return until the viewer window is
            // closed.
            window.ShowDialog();
        }

        /// <summary>
        /// Downloads the source image from the server into the local image folder; on success the
        /// record's source address becomes the local file.
        /// </summary>
        private void DownloadSourceImage(ChatMessageRecord record)
        {
            string localPath = Path.Combine(SystemSettings.PersonalImageStoragePath, record.GUID + Path.GetExtension(new Uri(record.SourceFileUrl).AbsolutePath));
            ESFramework.Boost.Helpers.HttpDownloader downloader = new ESFramework.Boost.Helpers.HttpDownloader(record.SourceFileUrl, localPath, null);
            downloader.DownLoad();
            // The stored record and the in-memory copy are updated only on Completed; any other
            // state leaves the HTTP address in place.
            if (downloader.State == ESFramework.Boost.Helpers.HttpDownloaderState.Completed)
            {
                App.ResourceCenter.LocalChatRecordPersister.UpdateRecordSourceFileUrl(record.GUID, localPath);
                record.SourceFileUrl = localPath;
            }
        }

        /// <summary>
        /// An image record whose thumbnail file is not on disk gets no date stamp; all other types
        /// always get one.
        /// </summary>
        private void CheckAppendSystemTime(ChatMessageRecord record, int? index)
        {
            if (record.ChatMessageType == 1 && !File.Exists(record.ThumbnailUrl))
            {
                return;
            }
            AppendSendTime(record.OccureTime, index);
        }

        /// <summary>
        /// A null record is ignored. Any exception during rendering is logged and swallowed, and
        /// the history refresh at the end still runs.
        /// </summary>
        internal void InsertChatMessage(ChatMessageRecord record, int? index = null, bool isOthetClient = false)
        {
            if (record == null)
            {
                return;
            }

            try
            {
                App.ResourceCenter.ClientGlobalCache.CheckCacheExistUser(record.SpeakerID);
                // For an appended record the date stamp goes in before the item. For an insert at
                // an index it is added after the item, using the same index.
                if (!index.HasValue)
                {
                    CheckAppendSystemTime(record, index);
                }

                switch (record.ChatMessageType)
                {
                    case 0:
                        HandleChatMessage(record, index);
                        break;
                    case 1:
                        HandleChatMessage(record, index);
                        if (EvteMex.CommonHelper.IsHttpUrl(record.SourceFileUrl))
                        {
                            // This runs on a background task, so a failure there is not caught by
                            // the surrounding try block, and the item already drawn keeps its
                            // current source.
                            Task.Factory.StartNew(new Action(() => DownloadSourceImage(record)));
                        }
                        break;
                    case 2:
                        // The stored state is adjusted before display: Transferring or Paused
                        // becomes Failed; Waiting on a file sent by me becomes Failed; None
                        // becomes Completed for an assistant panel or a file of my own. All other
                        // cases keep the stored value.
                        FileTransState state = record.FileTransState;
                        if (state == FileTransState.Trasnfering || state == FileTransState.Paused)
                        {
                            state = FileTransState.Failed;
                        }
                        else if (state == FileTransState.Waiting && record.SpeakerID == App.MainWindow.MyID)
                        {
                            state = FileTransState.Failed;
                        }
                        else if (state == FileTransState.None && (IsAssistant || record.SpeakerID == App.MainWindow.MyID))
                        {
                            state = FileTransState.Completed;
                        }

                        // The adjusted state is written back only when it differs, so a record
                        // loaded as Paused is stored as Failed from then on.
                        if (state != record.FileTransState)
                        {
                            App.ResourceCenter.LocalChatRecordPersister.UpdateRecordFileTransState(record.GUID, state);
                        }
                        UpdateGroupFileShare();
                        chatBox.ChatRender.AddChatItemFile(record.GUID, record.SpeakerID, record.ContentString, (ulong)record.SourceFileSize, state, index, true);
                        break;
                    case 3:
                        // If the audio file cannot be read, an empty AudioMessage with a span of 0
                        // is used so the item can still be drawn.
                        byte[] data = FileHelper.ReadFileReturnBytes(record.SourceFileUrl);
                        AudioMessage audioMessage;
                        if (data != null)
                        {
                            audioMessage = CompactPropertySerializer.Default.Deserialize<AudioMessage>(data, 0);
                        }
                        else
                        {
                            audioMessage = new AudioMessage(0, record.SpeakerID, 0, new List<byte[]>());
                        }
                        // Tag holds the record GUID so the play-finished and play-interrupted
                        // handlers can tell which item raised the event.
                        audioMessage.PlayFinished += new ESBasic.CbGeneric<AudioMessage>(msg_PlayFinished);
                        audioMessage.PlayInterrupted += new ESBasic.CbGeneric<AudioMessage>(msg_PlayInterrupted);
                        audioMessage.Tag = record.GUID;
                        // Integer division plus one always rounds up to a whole second: 2500 ms
                        // gives 3, and an empty message with 0 ms shows 1.
                        int seconds = audioMessage.SpanInMSecs / 1000 + 1;
                        chatBox.ChatRender.AddChatItemAudio(record.GUID, record.SpeakerID, seconds, audioMessage, index);
                        break;
                    case 4:
                        chatBox.ChatRender.AddChatItemCard(record.GUID, record.SpeakerID, record.ContentString, index);
                        break;
                    case 5:
                        chatBox.ChatRender.AddChatItemMedia(record.GUID, record.SpeakerID, record.ContentString, true, index);
                        break;
                    case 6:
                        chatBox.ChatRender.AddChatItemMedia(record.GUID, record.SpeakerID, record.ContentString, false, index);
                        break;
                }

                if (index.HasValue)
                {
                    CheckAppendSystemTime(record, index);
                }
                ScrollToEnd();
            }
            catch (Exception ex)
            {
                GlobalResourceManager.Logger.LogWithTime(StringTable.Get(28882) + ex.Message);
            }

            if (isLoadHistory)
            {
                chatBox.RefreshUI();
            }
        }

        /// <summary>
        /// Calls InsertChatMessage with no index, which appends the record at the end. Records that
        /// arrive while ChatUnit is null are not drawn.
        /// </summary>
        internal void HandleChatMessage(ChatMessageRecord record, bool isOthetClient)
        {
            // Messages that arrive before the panel has its chat unit are dropped here rather
            // than rendered.
            if (this.ChatUnit == null)
            {
                return;
            }
            InsertChatMessage(record, null, isOthetClient);
        }

        /// <summary>
        /// Only types 0 and 1 are drawn here; any other type just scrolls. Type 0 chooses between
        /// the burn-after-reading view and normal text with an optional quote.
        /// </summary>
        private void HandleChatMessage(ChatMessageRecord record, int? index = null)
        {
            switch (record.ChatMessageType)
            {
                case 0:
                    if (record.IsSnapchat2)
                    {
                        RenderSnapMsg(record, index);
                    }
                    else
                    {
                        TextChatContract textContract = GetTextContract(record);
                        RenderEmotionText(textContract, GetReferencedChatMessage(record), index);
                        if (!ChatUnit.IsUser)
                        {
                            // "At all" is a substring test on the raw ID string, while "at me"
                            // needs an exact match among the comma-separated IDs.
                            bool atAll = record.AtMemberIDs.Contains(StringTable.Get(28896));
                            List<string> atIds = record.AtMemberIDs.Split(new char[] { ',' }).ToList();
                            bool atMe = atIds.Contains(App.MainWindow.MyID);
                            if (atAll | atMe)
                            {
                                // The banner count rises only while isLoadHistory is set and only
                                // for mentions sent by someone else.
                                if (isLoadHistory && !IsMeSendMsg(record))
                                {
                                    receiveAtCount++;
                                    atTextBlock.Text = string.Format(StringTable.Get(28906), receiveAtCount);
                                    atGrid.Visibility = Visibility.Visible;
                                }
                            }
                        }
                    }
                    break;
                case 1:
                    ImageChatContract imageContract = GetChatContactImage(record);
                    RenderImage(imageContract, index);
                    UpdateGroupFileShare();
                    break;
            }
            ScrollToEnd();
        }

        private ReferencedChatMessage GetReferencedChatMessage(ChatMessageRecord record)
        {
            QuoteMessage quote = null;
            if (!string.IsNullOrEmpty(record.QuoteMessage))
            {
                string quoteText = record.QuoteMessage;
                // The quote string is split at the last occurrence of each of two delimiters, each
                // treated as one character wide. For "A<d1>B<d2>C" the parts are A, B and C.
                int firstIndex = quoteText.LastIndexOf(StringTable.Get(3590));
                int secondIndex = quoteText.LastIndexOf(StringTable.Get(9936));
                string part1 = quoteText.Substring(0, firstIndex);
                string part2 = quoteText.Substring(firstIndex + 1, secondIndex - firstIndex - 1);
                string part3 = quoteText.Substring(secondIndex + 1, quoteText.Length - secondIndex - 1);
                quote = new QuoteMessage(part1, part2, part3);
            }

            if (quote == null)
            {
                return null;
            }

            // The quoted record is read from local storage by GUID, and if it is gone no quote
            // preview is shown.
            ChatMessageRecord quoted = (ChatMessageRecord)App.ResourceCenter.LocalChatRecordPersister.GetChatMessageRecord4GUID(quote.GUID);
            if (quoted == null)
            {
                return null;
            }

            if (quoted.ChatMessageType == 0)
            {
                quote.QuoteInfo = quoted.GetTextWithPicPlaceholder();
                // Unlike the other branches, a text quote carries the quoting record's time, not
                // the quoted record's.
                return new ReferencedChatMessage(quote.GUID, quoted.SpeakerID, quote.QuoteInfo, record.OccureTime);
            }
            if (quoted.ChatMessageType == 1)
            {
                ImageSource image = EvteMex.CommonHelper.GetImage4Show(quoted.ThumbnailUrl);
                // The thumbnail's width and height are truncated to whole numbers for the preview
                // size.
                return new ReferencedChatMessage(quote.GUID, quoted.SpeakerID, quoted.OccureTime, image, new System.Drawing.Size((int)image.Width, (int)image.Height));
            }
            if (quoted.ChatMessageType == 2)
            {
                return new ReferencedChatMessage(quote.GUID, quoted.SpeakerID, quoted.OccureTime, quoted.ContentString, (ulong)quoted.SourceFileSize);
            }
            return new ReferencedChatMessage(quote.GUID, quoted.SpeakerID, quoted.OccureTime, quoted.ContentString);
        }

        private bool IsMeSendMsg(ChatMessageRecord record)
        {
            return record.SpeakerID == App.MainWindow.MyID;
        }

        public void HandleChatMessageOfMine(ChatMessageRecord record)
        {
            // Own messages are drawn at once as the current user, stamped with the local
            // DateTime.Now instead of the record's time.
            ChatBoxContent2 content = new ChatBoxContent2(record.ContentString, record.GetEmotionDic());
            InsertChatBoxContent(true, App.ResourceCenter.ClientGlobalCache.CurrentUser, DateTime.Now, record.GUID, content, null, false);
            ScrollToEnd();
        }

        public void AppendSysMessage(string msg)
        {
            chatBox.ChatRender.AddChatItemSystemMessage(msg, null);
            ScrollToEnd();
        }

        internal void OnFileEvent(string showText, string originPath)
        {
            // The system message is added through the Dispatcher, so this can be called from a
            // non-UI thread.
            this.Dispatcher.BeginInvoke(new Action(() => AppendSysMessage(showText)));
        }

        private void SendMessageTapped(bool isTest = false)
        {
            string text = ExtenseMethod.GetInputBoxContent(inputbox);
            text = text.Trim();

            // In test mode an empty input is replaced by a running counter, so the first test send
            // is "1", then "2", and so on.
            if (string.IsNullOrEmpty(text) & isTest)
            {
                sendCount++;
                text = sendCount.ToString();
            }
            else if (string.IsNullOrEmpty(text))
            {
                MessageBox.Show(StringTable.Get(28926));
                // The send button is re-enabled on each of the three exits from this method.
                sendMessage.IsEnabled = true;
                return;
            }

            if (SendingCondition != null && !SendingCondition())
            {
                sendMessage.IsEnabled = true;
                return;
            }

            SendChatMessage(text);
            FocusInputBox();
            sendMessage.IsEnabled = true;
        }
    }
}
