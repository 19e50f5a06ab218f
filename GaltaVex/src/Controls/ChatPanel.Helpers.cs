/*
 * Helper members of the chat panel. A few instance methods refresh the last-message summary, keep
 * sending while a continuous flag is set, and forward focus and scroll calls. The rest are static
 * forwarders: each takes its inputs as object, casts them to a concrete type (unit, record, page,
 * timer, UI element, dispatcher, logger, audio controller) and makes one member call or property
 * read, returning any result as object. A wrong argument type throws InvalidCastException at the
 * cast. Every member is marked NoInlining, so the JIT keeps each one as a separate call.
 */
namespace GaltaVex.Controls
{
    using ESBasic.Loggers;
    using ESPlus.Rapid;
    using Microsoft.Win32;
    using OMCS.Passive;
    using OMCS.Passive.ShortMessages;
    using EvteMex;
    using GaltaVex;
    using GaltaVex.ScreenCapturears;
    using GaltaVex.Views;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using System.Windows;
    using System.Windows.Threading;
    using TalkBase;
    using TalkBase.Client;
    using Timers = System.Timers;

    public partial class ChatPanel : System.Windows.Controls.UserControl
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RefreshLastWords()
        {
            // Newest record of the conversation; null when there is none.
            ChatMessageRecord lastRecord = this.GetLastRecord();
            // Cleared before the null check so an empty conversation leaves no stale summary
            // behind.
            this.ChatUnit.LastWordsRecord = null;
            if (lastRecord != null)
            {
                this.ChatUnit.LastWordsRecord = new LastWordsRecord(lastRecord);
            }
            // The last-words text is computed from the unit just updated, so the assignment above
            // must happen first. The text is then passed to the recent list with false as its
            // third argument.
            string userName = App.MainWindow.Event2ChatListBridge.LastWordsComputer.GetLastWords(this.ChatUnit);
            App.MainWindow.recentListBox.LastWordChanged(this.ChatUnit, userName, false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void KeepSendingWhileContinuous()
        {
            // Blocks its calling thread until isContinure turns false. Each pass waits 500 ms and
            // then sends, so about two sends per second. Running this on the UI thread would
            // freeze that thread.
            while (this.isContinure)
            {
                // The wait comes before the send, so if the flag is cleared during the wait, one
                // more send still happens before the loop exits.
                Thread.Sleep(500);
                // The send is marshalled to the UI thread, with true passed to SendMessageTapped.
                GlobalResourceManager.UiSafeInvoker.ActionOnUI<bool>(new Action<bool>(this.SendMessageTapped), true);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void FocusInputbox()
        {
            // The bool that Focus returns is ignored, so a failed focus is silent.
            this.inputbox.Focus();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InvokeScrollToLatest()
        {
            this.ScrollToLatest();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InvokeDoScrollToLatest()
        {
            this.DoScrollToLatest();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetLocalChatRecordPersister(object a)
        {
            // The cast only succeeds for this exact generic instantiation; any other
            // ResourceCenter type throws.
            return ((ResourceCenter<ZaltaVex, OrayGroup, OrayOrganization>)a).LocalChatRecordPersister;
        }

        /// <summary>
        /// In WPF the last argument is handledEventsToo: true makes the handler run even for events
        /// already marked handled.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void AddRoutedHandler(object a, object b, object e, bool f)
        {
            ((UIElement)a).AddHandler((RoutedEvent)b, (Delegate)e, f);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsUnitUser(object a)
        {
            return ((IUnit)a).IsUser;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetUnitID(object a)
        {
            return ((IUnit)a).ID;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool StringEquals(object a, object b)
        {
            // String == compares by value, and two nulls compare equal. A non-null argument that
            // is not a string throws at the cast.
            return (string)a == (string)b;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetVisibility(object a, Visibility b)
        {
            ((UIElement)a).Visibility = b;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetChatBoxEngine(object a, object b, object e)
        {
            ((ChatContentBoxNew)a).SetEngine((IRapidPassiveEngine)b, (string)e);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetRecordCount(object a)
        {
            // A null list throws NullReferenceException here rather than returning 0.
            return ((List<ChatMessageRecord>)a).Count;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetRecordGuid(object a)
        {
            return ((ChatMessageRecord)a).GUID;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetPageIndex(object a)
        {
            return ((ChatRecordPage)a).PageIndex;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void RefreshChatBoxUI(object a)
        {
            ((ChatContentBoxNew)a).RefreshUI();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object ParseChatMessageRecord(object a, object b)
        {
            return ((GaltaVex.Views.MainWindow)a).ParseChatMessageRecord((ChatMessageRecord)b);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetThumbnailUrl(object a)
        {
            return ((ChatMessageRecord)a).ThumbnailUrl;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool FileExists(object a)
        {
            // File.Exists returns false for a null, empty or invalid path instead of throwing.
            return File.Exists((string)a);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object LoadImageFromFile(object a)
        {
            // GDI+ keeps the file locked until the returned image is disposed, for example through
            // DisposeObject.
            return System.Drawing.Image.FromFile((string)a);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object BitmapToImageSource(object a)
        {
            // The argument must really be a Bitmap; any other Image subclass fails the cast.
            return ExtenseMethod.Bitmap2ImageSource((System.Drawing.Bitmap)a);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void DisposeObject(object a)
        {
            ((IDisposable)a).Dispose();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void RefreshGroupFiles(object a)
        {
            ((GroupFileShare)a).RefreshFiles();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void StopTimer(object a)
        {
            ((Timers.Timer)a).Stop();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static UnitType GetUnitType(object a)
        {
            return ((IUnit)a).UnitType;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetGroupChatRecordPage(object a, ChatRecordTimeScope b, object e, int f, int g)
        {
            // The scope, group ID and both integers are passed through in the same order.
            return ((IChatRecordGetter)a).GetGroupChatRecordPage(b, (string)e, f, g);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetChatRecordPage(object a, ChatRecordTimeScope b, object e, object f, int g, int i)
        {
            // Same as the group version, but with two string IDs before the two integers.
            return ((IChatRecordGetter)a).GetChatRecordPage(b, (string)e, (string)f, g, i);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetTotalCount(object a)
        {
            return ((ChatRecordPage)a).TotalCount;
        }

        /// <summary>
        /// Reverses the caller's list in place; no copy is made.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ReverseRecords(object a)
        {
            ((List<ChatMessageRecord>)a).Reverse();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool NeedDisplay(object a)
        {
            return ((ChatMessageRecord)a).NeedDisplay;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsNullOrEmpty(object a)
        {
            // Returns true for both null and "".
            return string.IsNullOrEmpty((string)a);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static DateTime GetNow()
        {
            // Local time, not UTC.
            return DateTime.Now;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void RecallMessageForRoom(object a, object b, object e)
        {
            ((ChatContentBoxNew)a).RecallMsg4Room((string)b, (string)e);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetLogger()
        {
            return GlobalResourceManager.Logger;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void LogError(object a, object b, object e, ErrorLevel f)
        {
            ((IAgileLogger)a).Log((Exception)b, (string)e, f);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetCurrentApplication()
        {
            // Null when no WPF Application object exists in the process.
            return System.Windows.Application.Current;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetDispatcher(object a)
        {
            return ((DispatcherObject)a).Dispatcher;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void InvokeOnDispatcher(object a, object b)
        {
            ((Dispatcher)a).Invoke((System.Action)b);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static Visibility GetVisibility(object a)
        {
            return ((UIElement)a).Visibility;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool FocusElement(object a)
        {
            // Returns false when the element cannot take keyboard focus, for example when it is
            // hidden or disabled.
            return ((UIElement)a).Focus();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object CloneImage(object a)
        {
            // The clone is an independent image that must be disposed separately from the source.
            return ((System.Drawing.Image)a).Clone();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetTimerInterval(object a, double b)
        {
            ((Timers.Timer)a).Interval = b;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void AddTimerElapsed(object a, object b)
        {
            ((Timers.Timer)a).Elapsed += (Timers.ElapsedEventHandler)b;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetMultimediaManager()
        {
            // Every call returns the same shared manager instance.
            return OMCS.Passive.MultimediaManagerFactory.GetSingleton();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetAudioMessageController(object a)
        {
            return ((IMultimediaManager)a).AudioMessageController;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void StartAudioCapture(object a)
        {
            ((IAudioMessageController)a).StartCapture();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void StartTimer(object a)
        {
            ((Timers.Timer)a).Start();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetExceptionMessage(object a)
        {
            return ((System.Exception)a).Message;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ShowToolTip(object a)
        {
            // The message goes straight to the shared tooltip helper with no formatting.
            CommonHelper.ShowToolTip((string)a);
        }
    }
}
