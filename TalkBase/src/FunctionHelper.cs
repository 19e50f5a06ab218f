using System;

namespace TalkBase
{
    public static class FunctionHelper
    {
        /// <summary>
        /// 从文件的分享地址（或路径）中取出文件名；地址为空时返回空串。
        /// </summary>
        public static string GetFileName4ShareUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return string.Empty;
            }

            int queryIndex = url.IndexOf('?');
            if (queryIndex >= 0)
            {
                url = url.Substring(0, queryIndex);
            }
            return Uri.UnescapeDataString(url.Substring(url.LastIndexOfAny(new char[] { '/', '\\' }) + 1));
        }
    }
}
