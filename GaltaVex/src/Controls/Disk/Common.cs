/*
 * Serves as one lazily created shared helper for the disk controls: it looks up file-type icons
 * and sender display names, takes suffixes from paths, checks for web addresses and opens files or
 * URLs. Icon and name lookups go to handlers that outside code attaches to its events; when no
 * handler is attached, they return null or an empty string.
 */
namespace GaltaVex.Controls.Disk
{
    using ESBasic;
    using System;
    using System.Diagnostics;
    using System.Drawing;
    using System.Windows.Media;

    public sealed class Common
    {
        /// <summary>
        /// Lazy's default mode is thread-safe, so the first read of Instance builds the single
        /// Common and every later read returns it.
        /// </summary>
        private static readonly Lazy<Common> lazy = new Lazy<Common>(() => new Common());
        public static System.Drawing.FontFamily DefaultFont = SystemFonts.DefaultFont.FontFamily;
        public event ESBasic.Func<string, ImageSource> GetFileTypeImg;
        public event ESBasic.Func<string, string> GetSenderName;

        public static Common Instance
        {
            get
            {
                return lazy.Value;
            }
        }

        private Common()
        {
        }

        internal string GetUserName(string userID)
        {
            if (!string.IsNullOrEmpty(userID) && this.GetSenderName != null)
            {
                return this.GetSenderName(userID);
            }
            return string.Empty;
        }

        internal ImageSource GetFileImg(string suffix)
        {
            ImageSource iSource = null;
            if (this.GetFileTypeImg != null)
            {
                iSource = this.GetFileTypeImg(suffix);
            }
            return iSource;
        }

        internal string GetFileSuffix(string realPath)
        {
            string str2;
            // A dot at index 0 is not counted, so ".config" comes back whole, while "a\b.txt" has
            // its dot at 3 and yields "txt"; with no dot the whole path is returned.
            int index = realPath.LastIndexOf(".");
            if (index > 0)
            {
                str2 = realPath.Substring(index + 1, (realPath.Length - index) - 1);
            }
            else
            {
                str2 = realPath;
            }
            return str2;
        }

        internal bool IsHttpUrl(string url)
        {
            bool flag = false;
            if (!string.IsNullOrEmpty(url))
            {
                flag = url.ToLower().StartsWith("http");
            }
            return flag;
        }

        public void OpenFileOrUrl(string url)
        {
            url = url.Replace(@"\", @"\\");
            Process.Start(url);
        }
    }
}
