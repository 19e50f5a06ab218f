using System;
using System.Collections.Generic;

namespace TalkBase
{
    /// <summary>
    /// 聊天记录的一页。
    /// </summary>
    [Serializable]
    public class ChatRecordPage
    {
        private int totalCount = 0;
        private int pageIndex = 0;
        private List<ChatMessageRecord> content = new List<ChatMessageRecord>();

        public ChatRecordPage()
        {
        }

        public ChatRecordPage(int total, int index, List<ChatMessageRecord> _page)
        {
            this.totalCount = total;
            this.pageIndex = index;
            this.content = _page;
        }

        public int TotalCount
        {
            get { return this.totalCount; }
            set { this.totalCount = value; }
        }

        public int PageIndex
        {
            get { return this.pageIndex; }
            set { this.pageIndex = value; }
        }

        public List<ChatMessageRecord> Content
        {
            get { return this.content; }
            set { this.content = value; }
        }
    }
}
