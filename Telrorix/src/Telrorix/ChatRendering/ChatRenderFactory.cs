using System.Collections.Generic;
using System.Text;
using Telrorix.ChatRendering.ChatRendering.Platform;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("GaltaVex.Tests")]

namespace Telrorix.ChatRendering
{
    /// <summary>
    /// 创建渲染器，以及表情富文本与“文本+表情位置”之间的转换。
    /// 富文本中一个表情写作 [id=/NNN/]（三位编码），解析后在文本中只占一个占位字符。
    /// </summary>
    public static class ChatRenderFactory
    {
        /// <summary>
        /// 表情在文本中的占位字符。
        /// </summary>
        private const char EmotionPlaceholder = ' ';

        private const string EmotionPrefix = "[id=/";

        private const string EmotionSuffix = "/]";

        public static IChatRender CreateChatRender()
        {
            return new ChatRender();
        }

        /// <summary>
        /// WPF 绘制器，表情图片须为 ImageSource。
        /// </summary>
        public static ISysRender CreateWpfRender(Dictionary<int, object> emotions)
        {
            return new WpfRender(emotions);
        }

        /// <summary>
        /// 把富文本中的 [id=/NNN/] 换成占位字符，emotions 得到 占位位置→表情编码（按位置升序加入）。
        /// 如 "a[id=/012/]b" 得 "a b"，{1:12}。
        /// </summary>
        public static string ParseEmotionRichText(string richText, out Dictionary<uint, uint> emotions)
        {
            emotions = new Dictionary<uint, uint>();
            if (string.IsNullOrEmpty(richText))
            {
                return richText;
            }

            StringBuilder sb = new StringBuilder(richText.Length);
            int i = 0;
            while (i < richText.Length)
            {
                if (IsEmotionCode(richText, i))
                {
                    emotions.Add((uint)sb.Length, uint.Parse(richText.Substring(i + EmotionPrefix.Length, 3)));
                    sb.Append(EmotionPlaceholder);
                    i += EmotionPrefix.Length + 3 + EmotionSuffix.Length;
                }
                else
                {
                    sb.Append(richText[i]);
                    i++;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// ParseEmotionRichText 的逆过程：把每个表情位置上的占位字符换回 [id=/NNN/]。
        /// </summary>
        public static string ConstructEmotionRichText(string content, Dictionary<uint, uint> emotions)
        {
            if (emotions == null || emotions.Count == 0)
            {
                return content;
            }

            List<uint> positions = new List<uint>(emotions.Keys);
            positions.Sort();
            StringBuilder sb = new StringBuilder(content);
            // 从后往前替换，前面的位置不受影响。
            for (int i = positions.Count - 1; i >= 0; i--)
            {
                int pos = (int)positions[i];
                sb.Remove(pos, 1);
                sb.Insert(pos, EmotionPrefix + emotions[positions[i]].ToString().PadLeft(3, '0') + EmotionSuffix);
            }
            return sb.ToString();
        }

        private static bool IsEmotionCode(string text, int index)
        {
            int code = index + EmotionPrefix.Length;
            return code + 3 + EmotionSuffix.Length <= text.Length
                && string.CompareOrdinal(text, index, EmotionPrefix, 0, EmotionPrefix.Length) == 0
                && IsDigit(text[code]) && IsDigit(text[code + 1]) && IsDigit(text[code + 2])
                && string.CompareOrdinal(text, code + 3, EmotionSuffix, 0, EmotionSuffix.Length) == 0;
        }

        private static bool IsDigit(char c)
        {
            return c >= '0' && c <= '9';
        }
    }
}
