/*
 * Handles the chat input box. It places the @-mention user list near the mouse, inserts mentions
 * and emoticon images into the rich text input, and splices new inline content in after the
 * caret's inline. It also clears the mention filter when the list hides and turns a dropped file
 * into a confirm-then-send action. The mention methods share atUsersManager and AtFilter, and
 * every insertion path ends by moving the caret or focus back to inputbox.
 */
using Lsj.Util.Win32;
using Newtonsoft.Json.Linq;
using OMCS.Passive;
using EvteMex;
using EvteMex.Controls;
using GaltaVex.Models;
using GaltaVex.Views;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using TalkBase;
using TalkBase.Client.Application;
using Image = System.Windows.Controls.Image;

namespace GaltaVex.Controls
{
    /// <summary>
    /// ChatPanel.xaml 的交互逻辑
    /// </summary>
    public partial class ChatPanel : UserControl
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        void Inputbox_TAToolTapped()
        {
            // The list is only repositioned while it is showing.
            if (this.groupChatUserListPanel.Visibility != Visibility.Visible)
            {
                return;
            }
            Point position = Mouse.GetPosition(App.MainWindow);
            Point pInputInWindow = this.inputbox.TranslatePoint(new Point(0.0, 0.0), App.MainWindow);
            Point offset = new Point();
            // X is the mouse position relative to the input box's left edge plus 16. For example,
            // with the mouse at 500, the box at 100 and a width of 450: 500-100+160=560 exceeds
            // 450, so X becomes 416-180=236 and the list stays inside the box.
            offset.X = position.X - pInputInWindow.X + 16;
            offset.Y = 0;
            if (position.X - pInputInWindow.X + 160.0 > this.inputbox.ActualWidth)
            {
                offset.X -= 180;
            }
            this.groupChatUserListPanel.Margin = new Thickness(offset.X, offset.Y, 0, 0);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void GroupChatUserListPanel_UserClicked1(ZaltaVexPlus unit, string atToken = "")
        {
            // This all-users text is used when unit is null or is not a user.
            string text = "@" + ResourceUtil.GetString("AllUser");
            if (unit != null && unit.UnitType == UnitType.User)
            {
                // Each user is registered once by ID, so mentioning the same person twice adds no
                // duplicate entry.
                if (this.atUsersManager.Get(unit.ID) == null)
                {
                    this.atUsersManager.Add(unit.ID, unit.DisplayName);
                }
                text = atToken + unit.DisplayName;
                if (!string.IsNullOrEmpty(this.AtFilter))
                {
                    // The first AtFilter.Length characters are dropped because the user has
                    // already typed them. With a three-character filter, "@Anna" becomes "na".
                    text = text.Remove(0, this.AtFilter.Length);
                }
            }
            else
            {
                // Mentioning everyone replaces all individual mentions with a single entry keyed
                // by the all-users token, with an empty name.
                this.atUsersManager.Clear();
                this.atUsersManager.Add("@" + ResourceUtil.GetString("AllUser"), "");
            }
            // The trailing space separates the mention from whatever is typed next.
            text += " ";
            this.inputbox.AppendText(text);
            this.groupChatUserListPanel.Visibility = Visibility.Collapsed;
            this.inputbox.Focus();
            // AppendText adds at the document end, so the caret is moved there to continue after
            // the mention.
            this.inputbox.CaretPosition = this.inputbox.Document.ContentEnd;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void EmotionPanel_EmotionClicked(int _emotionIndex, ImageSource _imageSource)
        {
            string index = "";
            // Pads the number to two digits: index 0 gives "01", 8 gives "09", and 9 gives "10".
            if (_emotionIndex < 9)
            {
                index = "0";
            }
            index = index + (_emotionIndex + 1).ToString();
            string path = App.commentEmotion + index + ".png";
            Image image = new Image();
            BitmapImage bitmapImage = new BitmapImage();
            // The image is fixed at 18x18 so it sits inline with the text.
            image.Width = 18.0;
            image.Height = 18.0;
            image.SnapsToDevicePixels = true;
            // GetInputBoxContent reads the emoticon number (index + 1) back from the Uid.
            image.Uid = index;
            bitmapImage.BeginInit();
            bitmapImage.UriSource = new Uri(path, UriKind.Absolute);
            bitmapImage.EndInit();
            image.Source = bitmapImage;
            InlineUIContainer inlineUiContainer = new InlineUIContainer(image);
            Span span = new Span(inlineUiContainer);
            // Passing no run makes Insert4Index insert the span at the caret.
            this.Insert4Index(span, null);
            this.emotionPanel.Visibility = Visibility.Collapsed;
            this.inputbox.Focus();
        }

        /// <summary>
        /// 插入
        /// </summary>
        /// <param name="span"></param>
        /// <param name="run"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Insert4Index(Span span, Run run = null)
        {
            // The new element goes right after the inline holding the selection start, not at a
            // character offset inside it. If the start sits directly in the paragraph, no inline
            // matches and the element is appended at the paragraph end.
            TextPointer begin = this.inputbox.Selection.Start;
            TextPointer end = this.inputbox.Selection.End;
            List<Inline> inlineList = new List<Inline>();
            bool flag = false;
            if (end.Paragraph != null || begin.Paragraph != null)
            {
                Paragraph element;
                if (end.Paragraph != null)
                {
                    element = end.Paragraph;
                }
                else
                {
                    element = begin.Paragraph;
                }
                // Everything after the matched inline is collected first. The flag is set after
                // the check, so the matched inline itself stays in place.
                foreach (Inline current in element.Inlines)
                {
                    if (flag)
                    {
                        inlineList.Add(current);
                    }
                    if (current.Equals(begin.Parent))
                    {
                        flag = true;
                    }
                }
                // Removal runs in a separate loop so the collection is not changed while it is
                // being enumerated.
                foreach (Inline x in inlineList)
                {
                    begin.Paragraph.Inlines.Remove(x);
                }
                if (run == null)
                {
                    begin.Paragraph.Inlines.Add(span);
                    // The caret is placed after the new element before the collected inlines are
                    // put back behind it.
                    this.inputbox.CaretPosition = span.ElementEnd;
                }
                else
                {
                    begin.Paragraph.Inlines.Add(run);
                    this.inputbox.CaretPosition = run.ElementEnd;
                }
                begin.Paragraph.Inlines.AddRange(inlineList);
            }
            else
            {
                // With no paragraph at the selection, for example in an empty document, a new
                // paragraph is created to hold the element.
                Paragraph paragraph = new Paragraph();
                this.inputbox.Document.Blocks.Add(paragraph);
                if (run == null)
                    paragraph.Inlines.Add(span);
                else
                    paragraph.Inlines.Add(run);
                this.inputbox.CaretPosition = this.inputbox.Document.ContentEnd;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void FocusInputBox()
        {
            // Focusing is deferred through the dispatcher at Render priority, so FocusInputbox
            // runs after the current work completes.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(this.FocusInputbox));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void groupChatUserListPanel_IsVisibleChanged(object sender, 
            DependencyPropertyChangedEventArgs e)
        {
            // Only the hiding transition matters: clearing AtFilter means the next mention starts
            // with no typed prefix.
            if ((bool)e.NewValue)
                return;
            this.AtFilter = "";
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void inputbox_Drop(object sender, DragEventArgs e)
        {
            // The main window is made topmost, and this method does not reset it.
            App.MainWindow.Topmost = true;
            string path = "";
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                // Only the first dropped path is used; any others are ignored.
                path = ((Array)e.Data.GetData(DataFormats.FileDrop)).GetValue(0).ToString();
            }
            if (string.IsNullOrEmpty(path))
            {
                return;
            }
            string unitDisplayName = this.ChatUnit.DisplayName;
            string _imagePath = path;
            ImageSource _image;
            // The dialog shows the user's head image for a user chat, or the group resource
            // otherwise.
            if (this.ChatUnit.IsUser)
                _image = GlobalResourceManager.GetHeadImage(this.ChatUnit);
            else
                _image = ExtenseMethod.GetImageSource(Properties.Resources.Group, null);
            DragFileSelWindows fileSelWindows = new DragFileSelWindows(unitDisplayName, _image, _imagePath);
            bool? nullable = fileSelWindows.ShowDialog();
            // The path is sent only when the dialog returned true; a null or false result does
            // nothing.
            if (nullable.GetValueOrDefault() && fileSelWindows.DialogResult.GetValueOrDefault())
                this.chatRoom.DropSendFiles(path);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RichTextBox_DragOver(object sender, DragEventArgs e)
        {
            // Any effect is accepted only for file drops. Leaving Handled false lets the event
            // keep routing.
            bool flag = e.Data.GetDataPresent(DataFormats.FileDrop);
            if (flag)
                e.Effects = DragDropEffects.All;
            else
                e.Effects = DragDropEffects.None;
            e.Handled =false;
        }
    }
}
