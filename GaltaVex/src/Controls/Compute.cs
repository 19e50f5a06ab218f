/*
 * Measures how wide or tall a string renders in WPF and shortens strings that exceed a pixel width
 * to a prefix ending in "...". Each truncation method first measures the whole string and returns
 * it unchanged when it fits. Otherwise it grows a prefix one character at a time, measures each
 * prefix, and stops at the first one that reaches the width. The width and height helpers share
 * GetFormattedText, which lays text out left to right in the current UI culture with the default
 * font name.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;

namespace GaltaVex.Controls
{
    public class Compute
    {
        /// <summary>
        /// 测算字符串
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static string LimitText(string s, int fontsize, int AllWidth)
        {
            // The whole string is measured once, so text that already fits is returned without
            // running the per-character loop.
            FormattedText formattedText = new FormattedText(s, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                new Typeface(EvteMex.CommonHelper.DefaultFont.Name), fontsize, null);

            string str = string.Empty;
            // The test is strictly greater here, so a string exactly AllWidth wide is kept whole.
            // The object overload uses >= and truncates in that case.
            bool isMax = formattedText.Width > AllWidth;
            if (isMax)
            {
                char[] sx;

                sx = s.ToCharArray();
                for (int i = 0; i < sx.Length - 1; i++)
                {
                    str = str + sx[i];
                    if (EvteMex.CommonHelper.ComputeTextWidth(str, fontsize) >= AllWidth)
                    {
                        // Up to two characters are dropped to make room for the ellipsis. For example,
                        // if "abcde" is the first prefix to reach the width, the result is
                        // "abc...".
                        str = str.Substring(0, System.Math.Max(0, str.Length - 2));
                        str = str + "...";
                        break;
                    }
                }

                return str;
            }
            else
            {
                return s;
            }

        }

        /// <summary>
        /// This overload uses the same prefix-growing truncation, but widths come from
        /// GetStringSize. So s must be a string and font a System.Drawing.Font, or the casts throw.
        /// </summary>
        internal static string LimitText(object s, object font, int AllWidth)
        {
            var formattedText = GetStringSize(s, font);
            var str = string.Empty;
            var isMax = formattedText.Width >= AllWidth;
            if (isMax)
            {
                var sx = ((string)s).ToCharArray();
                for (var i = 0; i < sx.Length - 1; i++)
                {
                    str = str + sx[i];
                    if (GetStringSize(str, font).Width >= AllWidth)
                    {
                        str = str.Substring(0, System.Math.Max(0, str.Length - 2));
                        str = str + "...";
                        break;
                    }
                }

                return str;
            }
            else
            {
                return (string)s;
            }

        }
        /// <summary>
        /// 聊天测算
        /// </summary>
        /// <param name="text"></param>
        /// <param name="fontsize"></param>
        /// <returns></returns>
        public static double ComputeTextWidth(string text, int fontsize)
        {
            FormattedText formattedText = GetFormattedText(text, fontsize);
            return formattedText.Width;
        }
        public static double ComputeTextHeight(string text, int fontsize)
        {
            FormattedText formattedText = GetFormattedText(text, fontsize);
            return formattedText.Height;
        }

        /// <summary>
        /// No foreground brush is supplied, and the callers shown here read only Width and Height.
        /// </summary>
        public static FormattedText GetFormattedText(string text, int fontsize)
        {
            FormattedText formattedText = new FormattedText(text, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                new Typeface(EvteMex.CommonHelper.DefaultFont.Name), fontsize, null);

            return formattedText;
        }

        /// <summary>
        /// Only the family name is taken from the GDI font, and text is laid out at a fixed size of
        /// 12 in the invariant culture. The width includes trailing whitespace, so "ab " measures
        /// wider than "ab".
        /// </summary>
        internal static Size GetStringSize(object str, object f)
        {
            FormattedText formattedText = new FormattedText((string)str,
                CultureInfo.InvariantCulture,
                FlowDirection.LeftToRight,
                new Typeface(((System.Drawing.Font)f).FontFamily.ToString()),
                12,
                System.Windows.Media.Brushes.Black);
            return new Size(formattedText.WidthIncludingTrailingWhitespace, formattedText.Height);
        }
    }
}
