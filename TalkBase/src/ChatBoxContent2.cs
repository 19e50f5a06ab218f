using System;
using System.Collections.Generic;

namespace TalkBase
{
    /// <summary>
    /// 聊天框内容：文字，以及插在文字中的表情（位置 -> 表情序号）。
    /// </summary>
    [Serializable]
    public class ChatBoxContent2
    {
        public ChatBoxContent2()
        {
        }

        public ChatBoxContent2(string text, Dictionary<uint, uint> nonTextItems)
        {
            this.Text = text;
            this.NonTextItemDictionary = nonTextItems;
        }

        public string Text { get; set; }

        /// <summary>
        /// key 为在文字中的位置，value 为表情序号。
        /// </summary>
        public Dictionary<uint, uint> NonTextItemDictionary { get; set; }
    }
}
