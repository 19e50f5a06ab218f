/*
 * Handles the chat input box: region screen capture, key handling, copying and pasting.
 * inputbox_PreviewKeyDown is the entry point for keys. It sends on Return, adds a new paragraph on
 * Ctrl+Return, enforces the 999-character cap, passes Ctrl+V to PasteRichTextBox and handles
 * Ctrl+C with its own copy routine. PasteRichTextBox sorts clipboard content into images and text.
 * Images are sent through SendImage4Path, either directly or after SendImg4ClipBoard's extension
 * check. Text goes to PasteToInputBox, which rebuilds it inline by inline as character runs and
 * emotion images. CaptureScreen runs the capture dialog and then a confirmation dialog before
 * sending, and it changes the main window's state while doing so.
 */
#region using

using ESBasic.Loggers;
using GaltaVex.Views;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;

#endregion



namespace GaltaVex.Controls
{
    /// <summary>
    /// ChatPanel.xaml 的交互逻辑
    /// </summary>
    public partial class ChatPanel : UserControl
    {
        #region 截屏

        #region 截屏
        /// <summary>
        /// 截屏
        /// </summary>
        /// <param name="allScreen">是否截取全屏</param>
        [MethodImpl(MethodImplOptions.NoInlining)]

        public void CaptureScreen(bool allScreen)
        {
            ScreenCapturerWindow screenCapturerWindow = null;
            try
            {
                // Only a region capture (allScreen false) does anything. When allScreen is true
                // the method returns without capturing.
                bool orignalHidden = !allScreen;


                if (orignalHidden)
                {
                    // When hiddenMainWindow is set, the main window is minimized before the
                    // capture dialog opens. It is set back to Normal only on the path where a
                    // capture was made.
                    if (this.hiddenMainWindow)
                    {
                        App.MainWindow.WindowState = WindowState.Minimized;
                    }

                    screenCapturerWindow = new ScreenCapturerWindow();

                    var dialogResult = screenCapturerWindow.ShowDialog();
                    // A null dialog result counts as cancelled.
                    bool isCapture = dialogResult.GetValueOrDefault();

                    if (isCapture)//截屏成功
                    {
                        var bitmap = screenCapturerWindow.cutBit.Clone() as Bitmap;

                        ImageSelectorWindow imageSelectorWindow = new ImageSelectorWindow(bitmap, "");
                        // The capture is sent only when the selector is confirmed.
                        if (imageSelectorWindow.ShowDialog().GetValueOrDefault())
                        {
                            // A second clone is sent, so the bitmap that is sent is a separate
                            // object from the one handed to the selector dialog.
                            var b = screenCapturerWindow.cutBit.Clone() as Bitmap;

                            SendImageMessage(null, b);
                        }

                        App.MainWindow.WindowState = WindowState.Normal;
                    }
                }


            }
            catch (Exception ex)
            {
                // Any exception is logged and swallowed, and the main window keeps whatever state
                // it had reached.
                GlobalResourceManager.Logger.Log(ex, "截屏失败", ErrorLevel.Standard);
            }
        }

        #endregion
        #endregion

        #region 输入框Keydown事件
        /// <summary>
        /// 聊天输入框
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void inputbox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Left, Right, Backspace or Up collapses the group user list if it is showing.
                if (!(e.Key != Key.Left && e.Key != Key.Right && e.Key != Key.Back) || e.Key == Key.Up)
                {
                    if (groupChatUserListPanel.Visibility == Visibility.Visible)
                    {
                        groupChatUserListPanel.Visibility = Visibility.Collapsed;
                    }
                }

                // Keyboard.Modifiers is compared for equality with Control alone. So Return with
                // no modifier sends, and so do Shift+Return and Ctrl+Shift+Return.
                if (e.Key == Key.Return && Keyboard.Modifiers != ModifierKeys.Control)//禁用输入框回车换行
                {
                    this.SendMessageTapped(false);
                    e.Handled = true;
                }
                else if (e.Key == Key.Return)//回车
                {
                    // Ctrl+Return adds an empty paragraph right after the one holding the
                    // selection start and moves the caret into it.
                    BlockCollection bk = inputbox.Document.Blocks;                                              //输入聊天事件源
                    Paragraph chatH = (Paragraph)inputbox.Selection.Start.Paragraph;                            //当前输入段落
                    Paragraph chatP = new Paragraph();                                                          //输入聊天事件目标
                    bk.InsertAfter(chatH, chatP);                                                               //将某段落插入到某某段落后面
                    inputbox.CaretPosition = chatP.ContentEnd;
                }
                else
                {
                    //禁止输入框超过限定文字个数
                    TextRange tr = new TextRange(this.inputbox.Document.ContentStart, this.inputbox.Document.ContentEnd);
                    string a = (string)tr.Text;

                    // For example, with 1000 characters in the box, typing a letter is blocked
                    // with a message, while arrows, Delete and Backspace still work. Ctrl+V also
                    // lands in this branch, so the paste path below runs only while the text is
                    // under the limit.
                    if (a.Length > 999)
                    {
                        if (e.Key != Key.Left && e.Key != Key.Right && e.Key != Key.Delete && e.Key != Key.Back && e.Key != Key.Down && e.Key != Key.Up)
                        {
                            e.Handled = true;
                            MessageBoxWindow.Show("输入文字超过最大范围");//输入文字超过最大范围
                        }
                    }
                    else if (Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.V)//Ctril+v
                    {
                        // The custom paste replaces the RichTextBox's own paste, which is
                        // suppressed by marking the key handled.
                        PasteRichTextBox();
                        e.Handled = true;
                    }
                }

                #region Ctrl+C复制
                // This check is separate from the chain above, so it runs whatever that chain did.
                if (Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.C)//Ctril+c
                {
                    // s and g are the elements containing the selection's start and end. They are
                    // compared against the paragraph's inlines below to find where copying starts
                    // and stops.
                    DependencyObject s = inputbox.Selection.Start.Parent;
                    DependencyObject g = inputbox.Selection.End.Parent;
                    Paragraph paragraph = (Paragraph)inputbox.Selection.Start.Paragraph;
                    if (paragraph == null)
                    {
                        return;
                    }
                    var ff = paragraph.Inlines;

                    // k becomes true at the inline where the selection starts. From then on each
                    // inline adds to textStr until the end inline is reached.
                    bool k = false;
                    bool hasTx = false;
                    #region 先检查段落中是否有表情
                    foreach (Inline inline in ff)
                    {
                        if (inline is Span)
                        {
                            hasTx = true;
                            break;
                        }
                    }
                    // Both early returns leave the key unhandled, so the RichTextBox's own copy
                    // runs. Only paragraphs holding some Span take this path, and WPF's Bold,
                    // Italic and Hyperlink are Spans too.
                    if (!hasTx)
                    {
                        return;
                    }
                    #endregion

                    string textStr = string.Empty;
                    foreach (Inline item in ff)
                    {
                        Span _span = item as Span;
                        Run _run = item as Run;
                        if (_span != null)//选中的位置是表情
                        {
                            if (s.Equals(_span))
                            {
                                k = true;
                            }
                            if (k)
                            {
                                string all = _span.ToString();
                                // The marker is searched for in the text the span's ToString
                                // returns.
                                int x = all.IndexOf("italic,edgecolor=#00000000;\"/>");

                                // If the marker is absent, the copy is the text of every Run in
                                // the paragraph, once: what was collected before is dropped and
                                // the collecting stops.
                                if (x == -1)
                                {
                                    textStr = string.Empty;
                                    foreach (Inline item1 in ff)
                                    {
                                        Run runn = item1 as Run;
                                        if (runn == null)
                                        {
                                            continue;
                                        }
                                        textStr += runn.Text;
                                    }
                                    break;
                                }
                                else
                                {
                                    // The two characters before the marker are read as a number,
                                    // reduced by one and padded to three digits. For example, "12"
                                    // gives 11 and then "011". Non-numeric characters make Convert
                                    // throw, which the catch below logs, and then nothing is
                                    // copied.
                                    string _img4path4 = (Convert.ToInt32(all.Substring(x - 2, 2)) - 1).ToString().PadLeft(3, '0');//043

                                    string _img = @"/Res/lonelygirl/" + _img4path4 + ".gif";

                                    textStr += (string)_img;
                                }
                                // Copying stops when the selection starts and ends in one inline,
                                // or when the end inline has been reached.
                                if (s.Equals(g) || g.Equals(_span))
                                {
                                    break;
                                }
                            }
                        }

                        if (_run != null)//选中的位置是文字
                        {
                            if (s.Equals(_run))
                            {
                                k = true;
                            }
                            if (k)
                            {
                                textStr += _run.Text;
                                if (s.Equals(g) || g.Equals(_run))
                                {
                                    break;
                                }
                            }

                        }
                    }
                    // An empty result leaves the clipboard unchanged, but the key is still marked
                    // handled, so the default copy does not run either.
                    if (textStr != string.Empty)
                    {
                        Clipboard.SetText(textStr);
                    }
                    e.Handled = true;
                }
                #endregion

            }
            catch (Exception)
            {
                // Any exception is logged with a fixed message only, and the exception object
                // itself is not passed to the logger.
                GlobalResourceManager.Logger.LogWithTime("检测当前键盘输入LHL");
            }

        }
        #endregion

        #region 输入框粘贴
        /// <summary>
        /// 输入框粘贴
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PasteRichTextBox()
        {
            TextRange ss = new TextRange(inputbox.Selection.Start, inputbox.Selection.End);
            // The selection is cleared before the clipboard is read, so it is removed even when
            // the clipboard content is then rejected.
            ss.Text = "";
            IDataObject iData = Clipboard.GetDataObject();
            bool isFromFile = iData.GetDataPresent(DataFormats.FileDrop);//自Windows资源管理器
            bool isCFImage = iData.GetDataPresent(DataFormats.Bitmap);//Print Screen 时的图片

            #region v2.5 手机截图
            // The image branches are tried in order (metafile, file drop, bitmap), and only the
            // first match runs.
            if (iData.GetDataPresent(DataFormats.MetafilePicture))
            {
                BitmapSource imageSource = (BitmapSource)Clipboard.GetImage();
                var ret = imageSource != null;
                if (ret)
                {
                    // The clipboard image is converted to a Bitmap and sent with an empty path.
                    var bitmap = EvteMex.CommonHelper.ChangeImageSourceToBitmap(imageSource);
                    SendImage4Path("", bitmap);
                }
            }
            #endregion

            #region 从资源管理器复制

            else if (isFromFile)
            {
                StringCollection v = Clipboard.GetFileDropList();
                bool b = (v.Count == 0);

                if (b)
                {
                    // An empty drop list returns before the text check below.
                    return;
                }

                // Only the first dropped file is considered. Any others are ignored.
                var c = EvteMex.CommonHelper.IsRealImage(v[0]);
                if (c)
                {
                    SendImg4ClipBoard(v[0]);//发送图片
                }
            }

            #endregion

            #region v2.0 bmp
            else if (isCFImage && Clipboard.ContainsImage())
            {
                BitmapSource imageSource = (BitmapSource)Clipboard.GetImage();
                var ret = imageSource != null;
                if (ret)
                {
                    var bitmap = EvteMex.CommonHelper.ChangeImageSourceToBitmap(imageSource);
                    SendImage4Path("", bitmap);
                }
            }
            #endregion

            #region 复制的是文字
            // This block also runs after an image branch above, so a clipboard holding both an
            // image and text sends the image and then handles the text.
            if (!iData.GetDataPresent(DataFormats.Text))
            {
                return;
            }

            string path = (string)iData.GetData(DataFormats.Text);
            // Text that is the path of an image file is sent as that image instead of being
            // pasted.
            if (EvteMex.CommonHelper.IsRealImage(path))
            {
                SendImg4ClipBoard(path);
                return;
            }

            var textStr = Clipboard.GetText();
            // The limit applies to the pasted text on its own, not combined with the box's current
            // content. Over 999 characters, nothing is pasted.
            if (textStr.Length > 999)
            {
                MessageBoxWindow.Show("输入文字超过最大范围");
                return;
            }
            PasteToInputBox(textStr);
            #endregion
        }
        #endregion

        #region 输入框粘贴发送图片
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SendImg4ClipBoard(string path)
        {
            #region 确保是一张图片
            // With no dot, i is -1 and temp is the whole path. For example, "C:\pics\a.jpg" gives
            // "jpg", while "a.PNG" gives "PNG" and is rejected, because the comparison is
            // case-sensitive.
            int i = path.LastIndexOf('.');
            // temp is the extension after the last dot. The send goes ahead only when it equals
            // one of the listed names exactly.
            string temp = path.Substring(i + 1, (path.Length - i - 1));
            if (!(temp == "png" || temp == "jpg" || temp == "bmp" || temp == "gif" || temp == "jpeg" || temp == "tiff"))
            {
                return;
            }
            #endregion

            // A null bitmap with a path is the counterpart of the empty path with a bitmap used
            // for clipboard images.
            SendImage4Path(path, null);
        }
        #endregion

        #region 输入框粘贴方法
        /// <summary>
        /// 输入框粘贴方法
        /// </summary>
        /// <param name="str">粘贴的文字</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PasteToInputBox(string str)
        {
            #region 去除标签文字
            Dictionary<uint, uint> dictionary = null;
            // Returns the text to insert, with dictionary mapping a character index to a
            // zero-based emotion index.
            str = Telrorix.ChatRendering.ChatRenderFactory.ParseEmotionRichText(str, out dictionary);
            #endregion

            // Only the front of this list is compared with i, so the keys must come in ascending
            // index order. A key that does not come up in turn never matches, and its character
            // goes in as plain text.
            var positions = dictionary.Keys.ToList();
            char[] array = str.ToArray();//将字符串变成数组

            int i = 0;
            while (i < array.Length)
            {
                // At a mapped index the image takes the place of the character there, so that
                // character is not inserted.
                if (positions.Count > 0 && positions[0] == i)
                {
                    //插入表情
                    var code = dictionary[(uint)i] + 1;

                    // A zero-based index becomes a two-digit one-based file name, as the emotion
                    // panel inserts it. For example, 4 gives "05.png".
                    var s = code.ToString().PadLeft(2, '0') + ".png";

                    System.Windows.Controls.Image image = new System.Windows.Controls.Image();
                    BitmapImage bitmapImage = new BitmapImage();
                    // The image is fixed at 18 by 18, whatever the image file's own size.
                    image.Height = 18;
                    image.Width = 18;
                    // GetInputBoxContent reads the emoticon number (index + 1) back from the Uid.
                    image.Uid = code.ToString();
                    bitmapImage.BeginInit();
                    bitmapImage.UriSource = new Uri(App.commentEmotion + s, UriKind.RelativeOrAbsolute);
                    bitmapImage.EndInit();
                    image.Source = bitmapImage;

                    InlineUIContainer container = new InlineUIContainer(image);

                    Span run = new Span(container);
                    // Insert4Index gets either a span or a run, with the other argument null, one
                    // inline per character in string order.
                    Insert4Index(run, null);
                    positions.Remove((uint)i);
                }
                else
                {
                    // Each plain character becomes its own Run.
                    Run runtxt = new Run(array[i].ToString());
                    Insert4Index(null, runtxt);
                }
                i++;
            }
        }
        #endregion
    }
}
