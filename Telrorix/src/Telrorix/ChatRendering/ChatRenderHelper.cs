using System;
using System.Drawing;

namespace Telrorix.ChatRendering
{
    /// <summary>
    /// 聊天项布局用到的辅助方法。
    /// </summary>
    internal static class ChatRenderHelper
    {
        /// <summary>
        /// 保持宽高比缩小到不超过 maxSize；本来就不超过时原样返回。如 400×200 限 200×200 得 200×100。
        /// </summary>
        public static Size GetBitmapMaxSize(Size size, Size maxSize)
        {
            if (size.Width <= maxSize.Width && size.Height <= maxSize.Height)
            {
                return size;
            }

            double ratio = Math.Min((double)maxSize.Width / size.Width, (double)maxSize.Height / size.Height);
            return new Size((int)(size.Width * ratio), (int)(size.Height * ratio));
        }

        /// <summary>
        /// 今天的时间只显示时分秒，否则带上日期。
        /// </summary>
        public static string GetTimeString(DateTime dt)
        {
            if (dt.Date == DateTime.Today)
            {
                return dt.ToString("HH:mm:ss");
            }
            return dt.ToString("yyyy-MM-dd HH:mm:ss");
        }

        /// <summary>
        /// 文本超出 maxWidth 时截短并以"..."结尾。
        /// </summary>
        public static string LimitText(IRender render, string text, int fontSize, int maxWidth)
        {
            if (render.ComputeStringRenderSize(text, fontSize).Width <= maxWidth)
            {
                return text;
            }

            for (int len = text.Length - 1; len > 0; len--)
            {
                string limited = text.Substring(0, len) + "...";
                if (render.ComputeStringRenderSize(limited, fontSize).Width <= maxWidth)
                {
                    return limited;
                }
            }
            return "...";
        }

        public static bool IsURL(string text)
        {
            return CommonHelperAddins.ContainsUrl(text);
        }

        public static void OpenUrl(string url)
        {
            CommonHelperAddins.OpenUrl(url);
        }
    }
}
