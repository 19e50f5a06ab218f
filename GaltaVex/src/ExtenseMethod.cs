/*
 * Static extension helpers for the WPF chat client, covering five jobs: loose value conversion,
 * turning the rich-text input box into a plain message string, bringing windows to the front,
 * moving images between GDI+ bitmaps, WPF image sources and byte arrays, and expanding TreeView
 * nodes. Most image paths meet in Bitmap2ImageSource, which takes ownership of the bitmap it is
 * given and disposes it. The right-hand panel helpers and IsGroupMember read shared state from App
 * (the main window, its view model and the client cache).
 */
using static GaltaVex.GlobalResourceManager;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml;
using Lsj.Util.Win32;
using Lsj.Util.Win32.BaseTypes;
using OMCS.Passive;
using EvteMex;
using GaltaVex.ViewModels;

namespace GaltaVex
{
    /// <summary>
    /// Holds only extension and static helpers and no state of its own, apart from the DeleteObject
    /// import.
    /// </summary>
    public static class ExtenseMethod
    {
        //用于释放GDI资源。GDI有上限，如果不释放，使用电脑一段时间会导致其他软件打不开等情况
        [DllImportAttribute("gdi32.dll", EntryPoint = "DeleteObject", SetLastError = true)]
        public static extern bool DeleteObject(IntPtr hObject);

        public static DateTime? ObjToDateNull(this Object obj)
        {
            // A null input gives null rather than DateTime.MinValue, so callers can tell "no
            // value" from a real date.
            if (obj == null)
            {
                return null;
            }
            else
            {
                // Any conversion failure gives null instead of throwing, e.g. "abc" or
                // DBNull.Value.
                try
                {
                    return Convert.ToDateTime(obj);
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        public static void LogExceptions(this Task task)
        {
            // The continuation runs only when the task faults; reading t.Exception marks the
            // exception as observed, so it is not rethrown as an unobserved task exception.
            task.ContinueWith(t => { t.Exception.Flatten(); }, TaskContinuationOptions.OnlyOnFaulted);
        }

        public static Boolean NotN(this Object s)
        {
            Boolean result = true;
            // True only when the object is non-null and its ToString is non-empty, e.g.
            // DBNull.Value gives "" and so false, while " " gives true.
            if (s != null)
            {
                result = !String.IsNullOrEmpty(s.ToString());
            }
            else
            {
                result = false;
            }
            return result;
        }

        public static Visibility GetVisibility(this Boolean b)
        {
            Boolean result = true;
            // False maps to Collapsed, not Hidden, so the element also gives up its layout space.
            if (b == true)
            {
                result = true;
                return Visibility.Visible;
            }
            else
            {
                result = false;
                return Visibility.Collapsed;
            }
        }

        //判断userID是否为groupID群成员
        //优先从群资料里读取
        //读不到则说明userid不是该群成员（该群ID是否有效另有方法判断）
        //（离线成员不在缓存中，故不能从缓存中读所有群成员资料来判断。不必进行if(u.IsGroupMember)这种判断）
        public static Boolean IsGroupMember(this String userID, String groupID)
        {
            Boolean result = false;
            var u = App.ResourceCenter.ClientGlobalCache.GetUser(userID);
            if (u == null)
            {
                result = false;
            }
            else
            {
                result = u.GroupList.Contains(groupID);
            }
            return result;
        }

        /// <summary>
        /// 获取输入框的内容（图文混排）
        /// </summary>
        /// <returns></returns>
        public static String GetInputBoxContent(this System.Windows.Controls.RichTextBox richTextBox)
        {
            var sb = new StringBuilder("");
            var xmlDoc = new XmlDocument();
            // The FlowDocument is serialized to XAML and parsed as XML, so its block elements can
            // be walked by element name.
            xmlDoc.InnerXml = XamlWriter.Save(richTextBox.Document);
            var ele = xmlDoc.FirstChild;
            var nodes = ele.ChildNodes;
            // Marks the first paragraph, so "\r\n" goes between paragraphs but never before the
            // first one.
            var allLine = true;
            foreach (XmlNode node in nodes)
            {
                if (node.Name == ConstantValue.Paragraph)
                {
                    if (!allLine)
                    {
                        sb.Append("\r\n");
                    }
                    allLine = false;

                    var contentNode = node.ChildNodes;
                    foreach (XmlNode item in contentNode)
                    {
                        var n = item;
                        if (n.Name == ConstantValue.Run)
                        {
                            // A Run's first child is its text node; for Run, Span and text alike,
                            // InnerText below gives the plain text.
                            n = n.FirstChild;
                        }
                        // The emotion panel and paste put each emoticon image in an InlineUIContainer inside a Span.
                        if (n.Name == "Span" && n.ChildNodes.Count == 1 && n.FirstChild.Name == "InlineUIContainer")
                        {
                            n = n.FirstChild.FirstChild;
                        }

                        //表情
                        if (n.Name == "Image")
                        {
                            String info = n.OuterXml;
                            String pattern = "id=\",?(\\d+)";
                            var reg = new Regex(pattern);
                            // The pattern takes the digits right after id=" (an optional comma
                            // allowed), and the last backslash-separated part is parsed as the
                            // number.
                            var strId = reg.Match(info).Groups[1].Value;
                            var charId = strId.Split('\\');

                            int id = -1;
                            if (!int.TryParse(charId[charId.Length - 1], out id))
                            {
                                id = -1;
                            }

                            if (id > -1)
                            {
                                // The stored id is one-based while the token is zero-based and
                                // padded to three digits, e.g. id="5" gives imgId 4 and the token
                                // "[id=/004/]".
                                int imgId = id - 1;
                                String imgName = imgId.ToString();
                                String midid = imgName.PadLeft(3, '0');

                                sb.Append("[id=/" + midid + "/]");
                            }
                            else
                            {
                                // An image whose id cannot be parsed adds nothing to the message.
                                sb.Append("");
                            }
                            continue;
                        }

                        //文字
                        sb.Append(n.InnerText);
                    }
                }
            }
            var result = sb.ToString();
            return result;
        }

        public static void Show_Topmost(this Window window)
        {
            // The handle is read from the helper, which is meaningful only once the window has
            // been shown before.
            WindowInteropHelper wih = new WindowInteropHelper(window);

            var foreWndThrID = User32.GetWindowThreadProcessId(wih.Handle, out DWORD foreProID);

            var myWndThrID = User32.GetWindowThreadProcessId(User32.GetForegroundWindow(), out DWORD meProID);
            // Attaching this thread's input to the foreground window's thread lets Show and
            // Activate take focus and the foreground, which Windows would otherwise refuse.
            var b = User32.AttachThreadInput(myWndThrID, foreWndThrID, true);
            window.Show();
            window.Activate();
            // Input is detached right after activation, so the two threads share input state only
            // for the Show/Activate calls.
            User32.AttachThreadInput(myWndThrID, foreWndThrID, false);
            // Toggling Topmost on and off lifts the window above the others in z-order without
            // leaving it topmost.
            window.Topmost = true;
            window.Topmost = false;
        }

        /// <summary>
        /// 展开MainWindow的右侧边栏
        /// </summary>
        /// <param name="control"></param>
        public static void ShowRightNav(this UserControl control)
        {
            // The minimum width is set before the panel content is placed.
            App.MainWindow.SetMinWidth();

            App.MainWindow.TalkCoumRight.Content = control;
        }

        /// <summary>
        /// 关闭MainWindow的右侧边栏
        /// </summary>
        /// <param name="control"></param>
        public static void HideRightNav(this UserControl control)
        {
            // Runs on the UI thread, so it may be called from any thread; clearing CurChatID
            // together with the panel leaves no chat marked as current.
            GlobalResourceManager.UiSafeInvoker.ActionOnUI(() =>
            {
                App.MainWindow.TalkCoumRight.Content = null;
                (App.MainWindow.PageDataContext as MainViewModel).CurChatID = string.Empty;
            });
        }

        public static System.Windows.Media.ImageSource GetImageSource(this System.Drawing.Image image, object DefaultImg = null)
        {
            Bitmap bitmap;
            System.Windows.Media.ImageSource imageSource;
            // A copy is converted, so the caller's image is left as it was, since
            // Bitmap2ImageSource disposes the bitmap it is given.
            bitmap = new Bitmap(image);
            imageSource = Bitmap2ImageSource(bitmap);
            bitmap.Dispose();
            return imageSource;
        }

        /// <summary>
        /// 位图转二进制源
        /// </summary>
        /// <param name="bitmap">位图</param>
        public static ImageSource Bitmap2ImageSource(this System.Drawing.Bitmap bitmap)
        {
            IntPtr hBitmap;
            ImageSource ims;
            ims = null;

            bool delok;
            if (bitmap != null)
            {
                // GetHbitmap makes a GDI handle that must be freed with DeleteObject below.
                hBitmap = bitmap.GetHbitmap();
                ims = (ImageSource)System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
                // Frozen, so an image made off the UI thread (a received file's icon) can be drawn there.
                ims.Freeze();
                // The BitmapSource holds its own pixel copy, so the handle can be freed at once.
                delok = DeleteObject(hBitmap);
            }

            // The passed bitmap is disposed here, even if it was null-checked above, so callers
            // must not use it after this call.
            bitmap?.Dispose();

            return ims;
        }

        public static ImageSource GetImageSource(this System.Drawing.Image image, System.Drawing.Bitmap DefaultImg)
        {
            if (image == null)
            {
                // With no image the default bitmap is converted directly, so it is disposed by
                // Bitmap2ImageSource.
                return GetImageSource(DefaultImg);
            }
            else
            {
                var bitmap = new System.Drawing.Bitmap(image);
                return Bitmap2ImageSource(bitmap);
            }
        }

        public static ImageSource GetImageSource(System.Drawing.Bitmap DefaultImg)
        {
            return Bitmap2ImageSource(DefaultImg);
        }

        /// <summary>
        /// 用户的头像（与 GlobalResourceManager.GetUserHeadImage 相同）
        /// </summary>
        public static ImageSource GetHeadImageSource(this ZaltaVex user)
        {
            return (ImageSource)GlobalResourceManager.GetUserHeadImage(user);
        }

        /// <summary>
        /// 即 GetHeadImageSource
        /// </summary>
        public static object GetHeadImg(this ZaltaVex user)
        {
            return user.GetHeadImageSource();
        }

        public static System.Drawing.Bitmap ImageSource2Bitmap(this ImageSource _imagesource)
        {
            System.Drawing.Bitmap _bitmap;
            MemoryStream ms;
            ms = new MemoryStream();
            System.Windows.Media.Imaging.BitmapEncoder be = new System.Windows.Media.Imaging.BmpBitmapEncoder();
            // The source must be a BitmapSource; any other ImageSource makes this cast throw
            // InvalidCastException.
            be.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create((System.Windows.Media.Imaging.BitmapSource)_imagesource));
            // Encodes as BMP into memory and decodes it back through GDI+.
            be.Save(ms);
            // A bitmap read from a stream needs that stream for its whole life, so a copy is
            // returned and the stream can be closed.
            using (System.Drawing.Bitmap source = new System.Drawing.Bitmap((System.IO.Stream)ms))
            {
                _bitmap = new System.Drawing.Bitmap(source);
            }
            ms.Close();
            return _bitmap;
        }

        /// <summary>
        /// Bitmap转化为Icon
        /// </summary>
        /// <param name="bitmap"></param>
        /// <returns></returns>
        public static System.Drawing.Icon BitMap2Icon(this System.Drawing.Bitmap bitmap)
        {
            // GetHicon creates a new icon handle from the bitmap's pixels, which the returned Icon
            // wraps.
            IntPtr hBitmap = bitmap.GetHicon();
            System.Drawing.Icon icon = System.Drawing.Icon.FromHandle(hBitmap);
            return icon;
        }

        /// <summary>
        /// Image转化为byte[],位图默认保存为Png格式
        /// </summary>
        public static byte[] Bitmap2Byte(this System.Drawing.Bitmap bitmap)
        {
            byte[] result = null;
            using (MemoryStream ms = new MemoryStream())
            {
                // Always encodes as PNG, whatever format the bitmap was loaded from.
                bitmap.Save(ms, ImageFormat.Png);
                result = ms.ToArray();
            }
            return result;
        }

        public static Bitmap Bytes2Bitmap(this byte[] buffer)
        {
            using (MemoryStream ms = new MemoryStream(buffer))
            using (Bitmap source = new Bitmap(ms))
            {
                // A copy, as the stream is closed here and a bitmap read from it needs it open.
                Bitmap bit = new Bitmap(source);
                ms.Close();
                return bit;
            }
        }

        public static System.Windows.Media.Imaging.BitmapImage Bitmap2BitmapImage(this System.Drawing.Bitmap bitmap)
        {
            using (var memory = new MemoryStream())
            {
                bitmap.Save(memory, System.Drawing.Imaging.ImageFormat.Png);
                // The stream is rewound after saving, so the decoder reads from the start.
                memory.Position = 0;

                var bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = memory;
                // OnLoad reads the whole stream during EndInit, so the stream can be disposed when
                // the using block ends.
                bitmapImage.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                bitmapImage.EndInit();
                // Frozen, so the image can be used from threads other than the one that made it.
                bitmapImage.Freeze();

                return bitmapImage;
            }
        }

        public static ImageSource Byte2ImageSource(this byte[] bytes)
        {
            // The stream is not closed here; the BitmapImage keeps it as its StreamSource.
            MemoryStream ms = new MemoryStream(bytes);
            var bitmapImage = new BitmapImage();

            bitmapImage.BeginInit();
            bitmapImage.StreamSource = ms;
            bitmapImage.EndInit();
            return bitmapImage;
        }

        public static void ExpandFirstNode(this TreeView treeView)
        {
            List<TreeViewItem> li = new List<TreeViewItem>();

            TreeViewItem item;
            var idx = 0;
            while (idx < treeView.Items.Count)
            {
                // ContainerFromIndex gives null for items whose container is not generated yet,
                // and such nulls stay in the list.
                var child = treeView.ItemContainerGenerator.ContainerFromIndex(idx);
                li.Add(child as TreeViewItem);
                idx++;
            }
            if (li == null) { return; }
            if (0 == li.Count) { return; }
            item = li[0];
            // Nothing is expanded if the first item's container does not exist yet.
            if (item == null) { return; }
            item.IsExpanded = true;
        }

        public static void ExpandAllNode(this TreeView treeView)
        {
            List<TreeViewItem> li = new List<TreeViewItem>();
            TreeViewItem item;
            for (var last = 0; last < treeView.Items.Count; last++)
            {
                li.Add(treeView.ItemContainerGenerator.ContainerFromIndex(last) as TreeViewItem);
            }
            for (var idx = 0; idx < li.Count; idx++)
            {
                item = li[idx];
                if (item == null) { continue; }
                // ExpandSubtree expands each top-level node and all of its descendants.
                item.ExpandSubtree();
            }
        }

        /// <summary>
        /// 展开最上面的节点
        /// </summary>
        /// <param name="targetItemContainer"></param>
        public static void ExpandFirstNote(ItemsControl targetItemContainer)
        {
            //展开分组
            if (targetItemContainer == null) return;
            // Only the first item's container is looked at.
            if (targetItemContainer.Items == null) return;
            //取得子节点
            TreeViewItem item = targetItemContainer.ItemContainerGenerator.ContainerFromIndex(0) as TreeViewItem;
            if (item == null) return;
            // A node with no children is left collapsed.
            if (!item.HasItems) return;
            item.IsExpanded = true;
        }

        public static void ExpandAll(ItemsControl targetItemContainer)
        {
            if (targetItemContainer == null) return;

            if (targetItemContainer.Items == null) return;
            for (int i = 0; i < targetItemContainer.Items.Count; i++)
            {
                TreeViewItem item = targetItemContainer.ItemContainerGenerator.ContainerFromIndex(i) as TreeViewItem;
                if (item == null) continue;
                if (!item.HasItems) continue;
                item.IsExpanded = true;
                // Each expanded TreeViewItem is itself an ItemsControl, so the same method walks
                // its children; children whose containers are not generated yet are skipped.
                ExpandAll(item);
            }
        }
    }
}
