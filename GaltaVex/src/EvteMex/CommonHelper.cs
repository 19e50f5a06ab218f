/*
 * Gathers static helpers for the WPF chat client: shared brushes and fonts, date and file-name
 * formatting, file-type and icon lookup, and conversions between System.Drawing and WPF image,
 * color and geometry types. Picture viewing runs through picManager, which holds one PictureWindow
 * per destination ID. LookPicture creates or reuses that window, its Closed handler and
 * RemovePicWindows take it out again, and ChatRecodChange reaches the open window when that chat's
 * records change. Conversions from GDI+ bitmaps create HBITMAP handles that are released through
 * the imported DeleteObject. Messages to the user go through ShowToolTip, which shows a modal box
 * on the UI thread.
 */
namespace EvteMex;

using ESBasic.Loggers;
using ESBasic.ObjectManagement.Managers;
using ESFramework;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Net.Cache;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using GaltaVex;
using GaltaVex.Properties;
using GaltaVex.Views;
using TalkBase;
using Color = System.Windows.Media.Color;
using Image = System.Drawing.Image;
using Pen = System.Windows.Media.Pen;
using Point = System.Windows.Point;
using SystemSettings = GaltaVex.SystemSettings;

internal static class CommonHelper
{
    /// <summary>
    /// Folder under the application base directory, kept with a trailing backslash so a file name
    /// can be appended directly.
    /// </summary>
    public static string ScreenImage = AppDomain.CurrentDomain.BaseDirectory + @"Images\screen\";
    /// <summary>
    /// Stands for a string table entry whose text is not in the project: gives its own name as text.
    /// </summary>
    public static string Images
    {
        get { return "Images"; }
    }
    public static SolidColorBrush GrayBrush = new(Colors.Gray);
    public static SolidColorBrush BlackBrush = new(Colors.Black);
    public static SolidColorBrush WhiteBrush = new(Colors.White);
    public static SolidColorBrush TWTBrush = new(Color.FromRgb(211, 211, 211));
    public static SolidColorBrush ABrush = new(Color.FromRgb(58, 144, 230));
    public static SolidColorBrush SkyBlueBrush = new(Colors.SkyBlue);

    /// <summary>
    /// Family of the system default font, shared by FontA, FontB and the WPF text measuring in
    /// GetFormattedText.
    /// </summary>
    public static System.Drawing.FontFamily DefaultFont = System.Drawing.SystemFonts.DefaultFont.FontFamily;
    public static Font FontA = new(DefaultFont, 13, System.Drawing.FontStyle.Regular);
    public static Font FontB = new(DefaultFont, 12, System.Drawing.FontStyle.Regular);

    /// <summary>
    /// Holds at most one open picture window per destination ID; entries are added in LookPicture
    /// and removed in RemovePicWindows.
    /// </summary>
    public static ObjectManager<string, PictureWindow> picManager = new();

    /// <summary>
    /// Fallback picture built once, when the class is first used, from the Close resource;
    /// GetImage4Show returns it for a missing path.
    /// </summary>
    public static ImageSource fail_default_image = ExtenseMethod.GetImageSource(Resources.Close, null);

    /// <summary>
    /// Releases a GDI object; every HBITMAP made by Bitmap.GetHbitmap in this class is passed here,
    /// because the handle is not released by the garbage collector.
    /// </summary>
    [DllImport("gdi32.dll")]
    public static extern bool DeleteObject(IntPtr hObject);

    /// <summary>
    /// Sequential layout of two ints, matching the Win32 POINT that GetCaretPos fills.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct POINT
    {
        public int X;
        public int Y;
    }

    /// <summary>
    /// Reads the caret position in client coordinates of the window that owns the caret, not the
    /// mouse position.
    /// </summary>
    [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.I2)]
    internal static extern short GetCaretPos([MarshalAs(UnmanagedType.Struct)] out POINT lpPoint);
    
    /// <summary>
    /// 多截取的给几个省略号
    /// </summary>
    public static string CutOffString(this string str, int length)
    {
        // Null and empty strings, and strings not longer than length, come back unchanged.
        if (string.IsNullOrEmpty(str))
        {
            return str;
        }
        if (str.Length <= length)
        {
            return str;
        }
        // Keeps the first length characters and appends one period, so "abcdef" with length 3
        // gives "abc.".
        str = str.Substring(0, length);
        str += ".";
        return str;
    }
    
    /// <summary>
    /// A null unit is ignored; otherwise the chat form for the unit's ID is requested from the main
    /// window's controller.
    /// </summary>
    public static void MoveToChat(IUnit unit)
    {
        if (unit == null)
        {
            return;
        }
        MainWindow.ChatFormController.GetForm(unit.ID, true);
    }

    /// <summary>
    /// 验证本地路径文件路径是否存在
    /// </summary>
    public static bool PathExistLocal(string path)
    {
        // Any exception from the check counts as not existing; File.Exists is also false for a
        // directory.
        try
        {
            return System.IO.File.Exists(path);
        }
        catch (Exception)
        {
            return false;
        }
    }

    public static bool IsRealImage(string path)
    {
        try
        {
            // The file counts as an image only if GDI+ can load it; the loaded image is disposed
            // at once.
            using (Image img = Image.FromFile(path))
            {
                return true;
            }
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// 通过图像消息GUID查看图片
    /// </summary>
    public static void LookPicture(string destID, string guid)
    {
        // The chat record is looked up by message GUID; without it a warning box is shown and
        // nothing opens.
        ChatMessageRecord record = App.ResourceCenter.LocalChatRecordPersister.GetChatMessageRecord4GUID(guid);
        if (record == null)
        {
            ShowToolTip("警告警告，查看图像消息的参数有问题");
            return;
        }
        // The original file is preferred, and the thumbnail is used only when the original is
        // missing; if both are gone a warning is shown.
        var thumPath = record.SourceFileUrl;
        if (!File.Exists(thumPath))
        {
            thumPath = record.ThumbnailUrl;
            if (!File.Exists(thumPath))
            {
                ShowToolTip("警告警告，缩略图文件未找到");
                return;
            }
        }

        // A window already open for this destination is reused and given the new picture rather
        // than opening a second one.
        PictureWindow picWindow = picManager.Get(destID);
        if (null == picWindow)
        {
            var unit = App.ResourceCenter.ClientGlobalCache.GetUnit(destID);
            // Without a cached unit for destID no window is made and no message is shown.
            if (unit == null)
            {
                return;
            }

            picWindow = new PictureWindow(unit);
            picManager.Add(destID, picWindow);
            // The Closed handler removes the window from picManager, so a later call creates a
            // fresh one.
            picWindow.Closed += PictureWindow_Closed;
        }
        picWindow.SetImagePath(thumPath, record);
        picWindow.Show_Topmost();
    }

    private static void PictureWindow_Closed(object sender, EventArgs e)
    {
        // The destination ID is read back from the window's unit, which is the unit it was created
        // with and keyed by in LookPicture.
        PictureWindow picWin = (PictureWindow)sender;
        string destId = picWin.Unit.ID;
        CommonHelper.RemovePicWindows(destId, true);
    }

    //图像关闭事件删除对象
    public static void RemovePicWindows(string destID, bool closed)
    {
        // closed false means the window is still open: it is closed on the UI thread, and that
        // close also raises the Closed handler, which calls this method again with true.
        if (!closed)
        {
            GlobalResourceManager.UiSafeInvoker.ActionOnUI(() =>
            {
                PictureWindow winTemp = picManager.Get(destID);
                if (null == winTemp)
                {
                    return;
                }
                winTemp.Close();
            });
        }
        // The entry is removed in both cases, so picManager never keeps a closed window.
        CommonHelper.picManager.Remove(destID);
    }

    //通知图像窗口进行消息数量更换
    public static void ChatRecodChange(string destID, bool add)
    {
        // Does nothing when no picture window is open for destID.
        PictureWindow picWindow = picManager.Get(destID);
        if (null != picWindow)
        {
            if (add)
            {
                picWindow.SetSwitchBtn_State();
            }
            else
            {
                picWindow.GetRecentPicPath(false, true);
            }
        }
    }

    /// <summary>
    /// 判断字符串是否为URL形式 
    /// </summary>
    public static bool IsHttpUrl(string url)
    {
        bool itIs;
        if (string.IsNullOrEmpty(url))
        {
            itIs = false;
        }
        else if (url.ToLower().StartsWith("http://"))
        {
            itIs = true;
        }
        else
        {
            itIs = url.ToLower().StartsWith("https://");
        }
        return itIs;
    }

    /// <summary>
    /// 转化为常见的表达形式（聊天窗口上部的时间显示）
    /// </summary>
    public static string ShowRecentTime(DateTime date)
    {
        var now = DateTime.Now;

        // A date not on today's calendar day is shown as month, day and time, for example "03-05
        // 14:20".
        if (date.ToString("yyyy-MM-dd") != now.ToString("yyyy-MM-dd"))
        {
            return date.ToString("MM-dd HH:mm");
        }

        // Hours 13 to 23 take the afternoon prefix and 0 to 12 the morning one, so 14:05 shows as
        // 下午14:05 and 12:30 as 上午12:30.
        var hour = int.Parse(date.ToString("HH"));
        var beforeAndAfterNoonString = hour > 12 ? "下午" : "上午";

        var dateString = date.ToString("HH:mm");
        if (!dateString.Contains(beforeAndAfterNoonString))
        {
            dateString = beforeAndAfterNoonString + dateString;
        }
        return dateString;
    }

    /// <summary>
    /// Tells whether two moments fall in the same Monday-to-Sunday week counted back from the later
    /// one.
    /// </summary>
    private static bool isWeek(DateTime dtmS, DateTime dtmE)
    {
        double totalDays = 0;
        if (dtmE > dtmS)
        {
            totalDays = (dtmE - dtmS).TotalDays;
        }
        else
        {
            totalDays = (dtmS - dtmE).TotalDays;
        }
        // The later date's weekday is used with Sunday moved from 0 to 7, so Monday is 1 and
        // Sunday closes the week.
        int dayOfWeek = Convert.ToInt32((dtmE > dtmS ? dtmE : dtmS).DayOfWeek);
        if (dayOfWeek == 0)
        {
            dayOfWeek = 7;
        }
        // Seven or more days apart can never be the same week.
        if (totalDays >= 7)
        {
            return false;
        }

        // The gap must be shorter than the days already passed in the later date's week; for a
        // Wednesday (3) at 10:00, the Monday before at 09:00 is 2.04 days back and counts, while
        // the Sunday before at 09:00 is 3.04 days back and does not.
        if (totalDays < dayOfWeek)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// 转化为常见的表达形式（聊天窗口中消息对应的时间显示）
    /// </summary>
    public static string ShowRecordTime(DateTime date)
    {
        var now = DateTime.Now;
        string dateString;
        // Today's messages show only the short time in the current culture's format; others show
        // the full date and time.
        if (date.ToString("yyyy-MM-dd") == now.ToString("yyyy-MM-dd"))
        {
            dateString = date.ToShortTimeString();
        }
        else
        {
            dateString = date.ToString("yyyy-MM-dd HH:mm");
        }
        return dateString;
    }

    /// <summary>
    /// 提示
    /// </summary>
    public static void ShowToolTip(string str)
    {
        // Dispatcher.Invoke runs the box on the UI thread and waits, so the calling thread is
        // blocked until the user closes the modal box.
        Application.Current.Dispatcher.Invoke(() =>
        {
            MessageBoxWindow window = new MessageBoxWindow("提示", str, ButtonEnum.Ok);
            window.ShowDialog();
        });
    }

    /// <summary>
    /// 获取类型
    /// </summary>
    public static string GetTypes()
    {
        var pa = App.PassiveEngine.BasicOutter.GetMyOnlineDevice();
        string outputString = "";
        string tmpString;
        foreach (ClientType ct in pa)
        {
            switch (ct)
            {
                case ClientType.Windows:
                    {
                        tmpString = "Windows";
                        break;
                    }
                case ClientType.OSX:
                    {
                        tmpString = "MacOSX";
                        break;
                    }
                case ClientType.Linux:
                    {
                        tmpString = "其他:Linux";
                        break;
                    }
                case ClientType.iPhone:
                    {
                        tmpString = "iPhone";
                        break;
                    }
                case ClientType.Android:
                    {
                        tmpString = "Android";
                        break;
                    }
                default:
                    {
                        tmpString = "没有设置过的类型";
                        break;
                    }
            }
            outputString = outputString + tmpString + "+";
        }
        // The trailing '+' is dropped, and no device gives an empty string. Example: Windows and
        // Android give "Windows+Android".
        outputString = outputString.TrimEnd('+');
        return outputString;
    }

    public static ImageSource GetImage4Show(string imagePath)
    {
        ImageSource showImage;
        // An empty path or a file that cannot be found gives the shared fallback image instead of
        // an exception.
        if (string.IsNullOrEmpty(imagePath) || !PathExistLocal(imagePath))
        {
            showImage = fail_default_image;
        }
        else
        {
            using (Image img = Image.FromFile(imagePath))
            {
                using (Bitmap bitSrc = (Bitmap)img)
                {
                    // The GDI+ bitmap is copied into a WPF BitmapSource through an HBITMAP, which
                    // is released right after the copy.
                    IntPtr ip = bitSrc.GetHbitmap();
                    showImage = Imaging.CreateBitmapSourceFromHBitmap(ip, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                    DeleteObject(ip);
                }
            }
        }
        return showImage;
    }

    public static ImageSource GetImage4Show2(string imagePath)
    {
        FileStream fs = null;
        try
        {
            // FileMode.Open throws for a missing file, and that and any other failure make the
            // method return null.
            fs = new FileStream(imagePath, System.IO.FileMode.Open);
            // The whole file is read into memory so the image is decoded from the MemoryStream and
            // the file itself can be closed in finally.
            byte[] bytes = new byte[fs.Length];
            fs.Read(bytes, 0, (int)fs.Length);
            MemoryStream ms = new MemoryStream(bytes);

            BitmapImage img = new BitmapImage();
            img.BeginInit();

            img.CacheOption = BitmapCacheOption.None;
            img.UriCachePolicy = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore);

            img.StreamSource = ms;
            img.EndInit();
            return img;
        }
        catch (Exception)
        {
            return null;
        }
        finally
        {
            if (null != fs)
            {
                fs.Close();
            }
        }
    }

    public static void OpenFileOrUrl(string url)
    {
        try
        {
            url = url.Replace("file:///", "");
            bool isDirectory = false;
            if (Directory.Exists(url))
            {
                isDirectory = true;
            }
            // Only an existing file or directory is started; otherwise the user is told the target
            // is gone and nothing is launched.
            if (!File.Exists(url) && !isDirectory)
            {
                ShowToolTip("目标已经不存在，或曾存在，但已被移动。");
                return;
            }
            // Start failures are shown to the user and logged rather than thrown.
            Process.Start(url);
        }
        catch (Exception ex)
        {
            ShowToolTip(ex.Message);
            GlobalResourceManager.Logger.Log(ex, "CommonHelper.OpenFileOrUrl", ErrorLevel.Standard);
        }
    }

    #region "获取一些格式的值"

    public static SolidColorBrush ConvertBrushForW(System.Drawing.Color color)
    {
        return new SolidColorBrush(Color.FromRgb(color.R, color.G, color.B));
    }

    public static SolidColorBrush ConvertBrushForW(double f, System.Drawing.Color color)
    {
        // f becomes the alpha channel after conversion to byte, so 127.9 gives 127.
        return new SolidColorBrush(Color.FromArgb((byte)f, color.R, color.G, color.B));
    }

    public static Pen ConvertPenForW(System.Drawing.Color color, int width = 1)
    {
        return new Pen(new SolidColorBrush(Color.FromRgb(color.R, color.G, color.B)), width);
    }

    public static Pen ConvertPenForW(int f, System.Drawing.Color color)
    {
        return new Pen(new SolidColorBrush(Color.FromArgb((byte)f, color.R, color.G, color.B)), 1);
    }

    public static Point ConvertPointForW(System.Drawing.Point pt)
    {
        return new Point(pt.X, pt.Y);
    }

    public static Rect ConvertRectForW(System.Drawing.Rectangle rectangle)
    {
        return new Rect(rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height);
    }

    public static Point ConvertPointForW(System.Drawing.Rectangle rectangle)
    {
        return new Point(rectangle.X, rectangle.Y);
    }

    /// <summary>
    /// Alpha is dropped, so the result is always opaque.
    /// </summary>
    public static System.Drawing.Color ConvertDBrushForW(Color color)
    {
        return System.Drawing.Color.FromArgb(color.R, color.G, color.B);
    }

    /// <summary>
    /// 适合描画的矩形
    /// </summary>
    public static Rect ConvertRectForLTRB(int x, int y, int x1, int y1)
    {
        // FromLTRB gives width x1 - x and height y1 - y, which are negative when the end point is
        // left of or above the start.
        Rectangle rectangle = Rectangle.FromLTRB(x, y, x1, y1);
        int left = Math.Abs(rectangle.X);
        int top = Math.Abs(rectangle.Y);
        int width = Math.Abs(rectangle.Width);
        int height = Math.Abs(rectangle.Height);
        // A negative extent moves the corner back so the rect still covers the drag; x 50 to x1 10
        // gives width -40, then left 50 - 40 = 10 and width 40.
        if (rectangle.Width < 0)
        {
            left -= width;
        }
        if (rectangle.Height < 0)
        {
            top -= height;
        }
        Rect rect = new(left, top, width, height);
        return rect;
    }

    /// <summary>
    /// 适合描画椭圆的矩形
    /// </summary>
    public static Rect ConvertEllipseForLTRB(int x, int y, int x1, int y1)
    {
        // The result holds the ellipse center as its position and the half-width and half-height
        // as its size, not a bounding box.
        Rectangle rectangle = Rectangle.FromLTRB(x, y, x1, y1);
        // Integer division truncates, so a width of 101 gives a half-width of 50.
        var aw2 = Math.Abs(rectangle.Width) / 2;
        var ah2 = Math.Abs(rectangle.Height) / 2;
        // For x 10, y 20, x1 110, y1 80 the halves are 50 and 30 and the center is (60, 50),
        // giving Rect(60, 50, 50, 30).
        var centerX = rectangle.Width < 0 ? rectangle.X - aw2 : rectangle.X + aw2;
        var centerY = rectangle.Height < 0 ? rectangle.Y - ah2 : rectangle.Y + ah2;
        Rect rect = new Rect(centerX, centerY, aw2, ah2);
        return rect;
    }

    #endregion

    internal static void UpdateGroup(List<string> groups)
    {
        foreach (var item in groups)
        {
            // Each group is reported to its open chat as dissolved by the current user, then removed
            // from both the group list and the recent list.
            App.MainWindow.Event2ChatFormBridge.do_globalUserCache_GroupChanged(item, GroupChangedType.GroupDeleted, App.PassiveEngine.CurrentUserID, null);
            App.MainWindow.GroupListBox.RemoveGroup(item);
            App.MainWindow.RecentListBox.RemoveUnit(item);
        }
    }

    /// <summary>
    /// 获取内置头像文件列表
    /// </summary>
    public static List<string> GetHeadImageFiles(string path)
    {
        var aryFiles = new List<string>();
        // Files are taken from the application base directory, not from the path argument.
        System.IO.DirectoryInfo dir = new System.IO.DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory + @""); //当前目录
        var files = dir.GetFiles("*.jpg");
        // FileNameSort decides the order of the returned list.
        Array.Sort(files, new FileNameSort());
        foreach (var f in files)
        {
            aryFiles.Add(f.ToString());
        }
        return aryFiles;
    }

    /// <summary>
    /// 获取光标位置
    /// </summary>
    public static Point GetPoint4Cursor()
    {
        POINT point;
        // The return value of GetCaretPos is not checked.
        GetCaretPos(out point);
        return new Point(point.X, point.Y);
    }

    public static string GetFilePath(string filename)
    {
        string temp = filename;
        // The name is split at its last dot; with no dot the whole name is the stem and the
        // extension is empty.
        int startIndex = temp.LastIndexOf(".");
        if (startIndex < 0)
        {
            startIndex = temp.Length;
        }
        string fileName = temp.Substring(0, startIndex);
        string postName = temp.Substring(startIndex, temp.Length - startIndex);

        int id = 0;
        // Tries the plain name first, then stem(1).ext, stem(2).ext and so on, returning the first
        // path in the personal storage folder that does not yet exist; "a.txt" becomes "a(1).txt"
        // when "a.txt" is taken.
        while (true)
        {
            if (id > 0)
            {
                filename = fileName + "(" + id + ")" + postName;
            }
            id++;
            var path = SystemSettings.PersonalFileStoragePath + filename;
            if (!File.Exists(path))
            {
                return path;
            }
        }
    }

    public static bool IsPhoneNumber(string phone)
    {
        if (!string.IsNullOrEmpty(phone))
        {
            // Accepts exactly 11 digits whose first three match one of the listed prefixes, so
            // "13812345678" matches and a 10-digit number does not.
            Regex regex = new Regex("^(13[0-9]|15[012356789]|166|17[3678]|18[0-9]|14[579])[0-9]{8}$");
            return regex.IsMatch(phone);
        }
        else
        {
            return false;
        }
    }

    // 二元判断返回字符串转bool型
    public static bool StringIntoBool(string boolStr)
    {
        // Comparison ignores case, so "True" and "TRUE" give true; any other text gives false, and
        // a null argument throws.
        return boolStr.ToLower() == "true";
    }

    /// <summary>
    /// 获得OMCS的UserID
    /// </summary>
    public static string GetUserID4OMCS(string id)
    {
        // Text after the first '#' and before the next one is taken; "a#b#c" gives "b".
        string[] test = id.Split('#');
        string result;
        if (test == null || test.Length == 0)
        {
            result = "";
        }
        else if (test.Length == 1)
        {
            // Without a '#' the whole id is returned unchanged.
            result = test[0];
        }
        else
        {
            result = test[1];
        }
        return result;
    }


    // 获得文件的类型
    public static FileType GetFileType(string fileName)
    {
        FileType fileType;
        try
        {
            // With no dot LastIndexOf gives -1, so the whole name is used as the extension;
            // "README" becomes "readme" and falls to Other.
            string ext = fileName.Substring(fileName.LastIndexOf('.') + 1);

            // Extensions are compared in lower case, so "report.PDF" maps to PDF.
            switch (ext.ToLower())
            {
                case "txt":
                case "chm":
                    fileType = FileType.Txt;
                    break;
                case "xls":
                    fileType = FileType.Excel;
                    break;
                case "doc":
                case "odt":
                case "rtf":
                    fileType = FileType.Word;
                    break;
                case "ppt":
                case "pps":
                case "ppa":
                    fileType = FileType.PPT;
                    break;
                case "pdf":
                    fileType = FileType.PDF;
                    break;
                case "rar":
                case "zip":
                    fileType = FileType.Rar;
                    break;
                case "exe":
                case "com":
                    fileType = FileType.Exe;
                    break;
                case "png":
                case "ico":
                case "tga":
                case "jpg":
                case "gif":
                    fileType = FileType.Image;
                    break;
                case "mid":
                case "wav":
                case "wma":
                case "rmi":
                case "mp3":
                case "m4a":
                    fileType = FileType.Music;
                    break;
                case "mpeg":
                case "3gpp":
                case "asf":
                case "avi":
                case "dat":
                case "mkv":
                case "flv":
                case "mpg":
                case "mov":
                case "mp4":
                case "rmvb":
                case "mpe":
                case "3gp":
                case "mpa":
                    fileType = FileType.Video;
                    break;
                default:
                    fileType = FileType.Other;
                    break;
            }
        }
        catch (Exception)
        {
            // A failure, such as a null file name, gives None rather than Other.
            fileType = FileType.None;
        }

        return fileType;
    }

    // 获取文件的图标  
    public static ImageSource GetFileIconBitmap(string fileName)
    {
        string folderName;
        try
        {
            var fileType = GetFileType(fileName);

            // Each file type picks a key for the icon manager; types without a case here, such as
            // Exe, share the Other icon.
            switch (fileType)
            {
                case FileType.None:
                    folderName = "FileType_None";
                    break;
                case FileType.Excel:
                    folderName = "FileType_Excel";
                    break;
                case FileType.Word:
                    folderName = "FileType_Word";
                    break;
                case FileType.PPT:
                    folderName = "FileType_PPT";
                    break;
                case FileType.PDF:
                    folderName = "FileType_PDF";
                    break;
                case FileType.Txt:
                    folderName = "FileType_Txt";
                    break;
                case FileType.Rar:
                    folderName = "FileType_Rar";
                    break;
                case FileType.Image:
                    folderName = "FileType_Img";
                    break;
                case FileType.Music:
                    folderName = "FileType_Music";
                    break;
                case FileType.Video:
                    folderName = "FileType_Video";
                    break;
                default:
                    folderName = "FileType_Other";
                    break;
            }

            Image image = GlobalResourceManager.FileTypeManger.Get(folderName);
            return ExtenseMethod.GetImageSource(image, null);
        }
        catch (Exception)
        {
            // Any failure in the lookup or the conversion gives null instead of an icon.
            return null;
        }
    }

    public static System.Windows.Size GetBitmapMaxSize(ImageSource bitmap, int maxSize)
    {
        double width;
        double height;
        // A null image gives a zero size.
        if (bitmap == null)
        {
            return new System.Windows.Size(0.0, 0.0);
        }
        // Images that already fit are returned at their own size, truncated to whole units.
        if (bitmap.Width <= maxSize && bitmap.Height <= maxSize)
        {
            return new System.Windows.Size((int)bitmap.Width, (int)bitmap.Height);
        }
        // The longer side is set to maxSize and the other scaled to keep the aspect ratio; 800x400
        // with maxSize 200 gives 200x100.
        if (bitmap.Width > bitmap.Height)
        {
            width = maxSize;
            height = maxSize * bitmap.Height / bitmap.Width;
        }
        else
        {
            width = maxSize * bitmap.Width / bitmap.Height;
            height = maxSize;
        }
        return new System.Windows.Size((int)width, (int)height);
    }

    // 将Bitmap图像转换为ImageSource
    public static ImageSource ChangeBitmapToImageSource(Bitmap bitmap)
    {
        IntPtr ip = bitmap.GetHbitmap();//从GDI+ Bitmap创建GDI位图对象 
        ImageSource wpfBitmap = Imaging.CreateBitmapSourceFromHBitmap(ip, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
        // A failed release of the GDI handle is raised as a Win32Exception carrying the last Win32
        // error.
        if (!DeleteObject(ip))
        {
            throw new Win32Exception();
        }
        return wpfBitmap;
    }

    // 将ImageSource转换为Bitmap图像
    public static Bitmap ChangeImageSourceToBitmap(ImageSource imageSource)
    {
        MemoryStream ms = new MemoryStream();
        Bitmap bit;
        BmpBitmapEncoder bbe = new BmpBitmapEncoder();
        // The cast fails for ImageSource kinds that are not BitmapSource; the image is encoded as
        // BMP into memory and read back by GDI+.
        bbe.Frames.Add(BitmapFrame.Create((BitmapSource)imageSource));
        bbe.Save(ms);
        bit = new Bitmap(ms);
        ms.Close();
        return bit;
    }

    public static BitmapSource ToBitmapSource(this Bitmap bmp)
    {
        IntPtr hBitmap = bmp.GetHbitmap();

        BitmapSource source;
        try
        {
            source = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
        }
        finally
        {
            // The handle is released in finally, so it is freed even when the conversion throws.
            DeleteObject(hBitmap);
        }

        return source;
    }

    /// <summary>
    /// Width and height are measured with the same text settings as GetFormattedText.
    /// </summary>
    public static double ComputeTextWidth(string text, int fontsize)
    {
        System.Windows.Media.FormattedText p = GetFormattedText(text, fontsize);
        return p.Width;
    }

    public static double ComputeTextHeight(string text, int fontsize)
    {
        System.Windows.Media.FormattedText p = GetFormattedText(text, fontsize);
        return p.Height;
    }

    public static string ConvertDateToStr(DateTime date)
    {
        var now = DateTime.Now;

        // Only the day of month is subtracted, so today and yesterday also require the same year
        // and month.
        var intervalDay = now.Day - date.Day;

        var nowTimeS = now.ToString("yyyy-MM");
        var dateTimeS = date.ToString("yyyy-MM");
        var isSameMonth = nowTimeS == dateTimeS;

        string dateString;

        // Ordered from Sunday so DayOfWeek, which counts Sunday as 0, indexes it directly.
        string[] chineseWeekString = { "星期日", "星期一", "星期二", "星期三", "星期四", "星期五", "星期六" };

        bool isToday = intervalDay == 0 && isSameMonth;
        bool isYesterday = intervalDay == 1 && isSameMonth;
        if (isToday)
        {
            dateString = date.ToString("HH:mm");
        }
        else if (isYesterday)
        {
            dateString = "昨天";
        }
        else if (isWeek(date, now))
        {
            // Earlier days of the current week show their weekday name; older dates show the full
            // Chinese-style date.
            dateString = chineseWeekString[Convert.ToInt16(date.DayOfWeek)];
        }
        else
        {
            dateString = date.ToString("yyyy年MM月dd日");
        }
        return dateString;
    }

    public static FormattedText GetFormattedText(string text, int fontsize)
    {
        const string defalutText = "";
        // Null text is measured as an empty string.
        text = text == null ? defalutText : text;
        FormattedText result = new FormattedText(
                              text,
                              CultureInfo.CurrentUICulture,
                              System.Windows.FlowDirection.LeftToRight,
                              new Typeface(DefaultFont.Name),
                              fontsize, null);
        return result;
    }

    /// <summary>
    /// Stands for a string table whose text is not in the project: returns the id as text.
    /// </summary>
    public static string GetResString(int id)
    {
        // GetResString(5) gives "5".
        return id.ToString();
    }

    /// <summary>
    /// Stands for a string table whose text is not in the project: returns the id as text.
    /// </summary>
    public static object GetResName(int id)
    {
        return id.ToString();
    }
}
