/*
 * Finds and opens web links in chat text. A case-insensitive pattern loaded from the string table
 * picks out candidate matches. Each candidate has a leading Q/群 label stripped, must contain one
 * of the listed domain suffixes, and must parse as an absolute URI with an accepted scheme.
 * ExtractUrls and ContainsUrl share this filter chain, and OpenUrl runs its input back through
 * ExtractUrls and launches the first result.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Telrorix.ChatRendering
{
    /// <summary>
    /// 聊天内容中URL链接的辅助方法
    /// </summary>
    public static class CommonHelperAddins
    {
        /// <summary>
        /// The pattern text comes from string table entry 434; it is built once and shared by
        /// ExtractUrls and ContainsUrl.
        /// </summary>
        private static readonly Regex UrlRegex = new Regex(GetResourceString(434), RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// These are checked with Contains, so each suffix can match anywhere in the text, not only
        /// at the end. They are lowercase because IsValidUrl lowercases its input before comparing.
        /// </summary>
        private static readonly string[] TopLevelDomains = {
            ".com", ".cn", ".net", ".org", ".gov", ".cc", ".edu", ".info", ".biz",
            ".xyz", ".top", ".vip", ".tech", ".online", ".site", ".club", ".mobi"
        };

        /// <summary>
        /// 智能打开URL链接
        /// </summary>
        /// <param name="url">链接地址</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void OpenUrl(string url)
        {
            // Any failure is swallowed, including a null url, no link being found, or the launch
            // itself failing, and the call returns without opening anything.
            try
            {
                // 以www.开头的链接自动添加http://
                if (url.ToLower().StartsWith("www."))
                {
                    url = url.Insert(0, "http://");
                }

                // Only the first accepted link is kept. If none is accepted, indexing the empty
                // list throws and the catch ends the call.
                url = ExtractUrls(url)[0];

                // Hands the link to the system to open with its default handler.
                System.Diagnostics.Process.Start(url);
            }
            catch (Exception)
            {
                // 静默处理异常
            }
        }

        /// <summary>
        /// 提取文本中的URL链接
        /// </summary>
        /// <param name="inputText">输入文本</param>
        /// <returns>提取出的URL列表</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static List<string> ExtractUrls(string inputText)
        {
            var urls = new List<string>();

            if (string.IsNullOrWhiteSpace(inputText))
                return urls;

            MatchCollection matches = UrlRegex.Matches(inputText);
            foreach (Match match in matches)
            {
                string url = match.Value;
                url = CleanUrlPrefix(url);
                if (IsValidUrl(url) && IsLikelyRealUrl(url))
                {
                    if (url.StartsWith("www.", StringComparison.OrdinalIgnoreCase))
                    {
                        url = "http://" + url;
                    }

                    urls.Add(url);

                }
            }

            // Links stay in the order they appear in the text, and duplicates are kept.
            return urls;
        }

        /// <summary>
        /// 判断文本是否包含URL
        /// </summary>
        /// <param name="inputText">输入文本</param>
        /// <returns>是否包含URL</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static bool ContainsUrl(string inputText)
        {
            if (string.IsNullOrWhiteSpace(inputText))
                return false;

            // Uses the same filter as ExtractUrls but stops at the first accepted match instead of
            // building a list.
            MatchCollection matches = UrlRegex.Matches(inputText);
            foreach (Match match in matches)
            {
                string url = CleanUrlPrefix(match.Value);
                if (IsValidUrl(url) && IsLikelyRealUrl(url))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// 清理URL前缀
        /// </summary>
        /// <param name="url">原始URL</param>
        /// <returns>清理后的URL</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static string CleanUrlPrefix(String url)
        {
            // Removes a leading run of one to eleven Q's with optional g's followed by 群, or one
            // or two Q/q letters with an optional 号, together with any whitespace after it.
            return Regex.Replace(url, "^(Q{1,11}g*群|[Qq][Qq]?号?)\\s*", "");
        }

        /// <summary>
        /// 判断是否包含已知的顶级域名
        /// </summary>
        /// <param name="url">URL地址</param>
        /// <returns>是否有效</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static bool IsValidUrl(String url)
        {
            String lowerUrl = url.ToLower();

            // 检查是否包含顶级域名
            bool hasValidTLD = false;
            foreach (string tld in TopLevelDomains)
            {
                if (lowerUrl.Contains(tld))
                {
                    hasValidTLD = true;
                    break;
                }
            }

            return hasValidTLD;
        }

        /// <summary>
        /// 进一步验证是否像真实URL
        /// </summary>
        /// <param name="url">URL地址</param>
        /// <returns>是否像真实URL</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static bool IsLikelyRealUrl(String url)
        {
            string fullUrl = url;

            // 如果以www.开头，添加http://前缀后再验证
            if (url.StartsWith("www.", StringComparison.OrdinalIgnoreCase))
            {
                fullUrl = "http://" + url;
            }

            Uri uri;
            // Text without a scheme fails here; for example "abc.com" passes IsValidUrl but is not
            // an absolute URI, so it is rejected.
            if (!Uri.TryCreate(fullUrl, UriKind.Absolute, out uri))
                return false;

            // Uri.Scheme is lowercase, and the fourth accepted scheme is read from string table
            // entry 422.
            return uri.Scheme == Uri.UriSchemeHttp ||
                   uri.Scheme == Uri.UriSchemeHttps ||
                   uri.Scheme == Uri.UriSchemeFtp ||
                   uri.Scheme == GetResourceString(422);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static string GetResourceString(int id)
        {
            // Looks up text by numeric id; both the URL pattern and the extra scheme are read
            // through this method.
            return ImageResources.StringTable.bBaJLogMnq(id);
        }
    }
}
