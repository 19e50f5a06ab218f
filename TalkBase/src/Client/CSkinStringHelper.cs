namespace TalkBase.Client
{
    /// <summary>
    /// 子页面（视频、文件传输等窗口）的键：聊天窗口按键查找已打开的子页面，同一标题得到同一键。
    /// </summary>
    public static class CSkinStringHelper
    {
        /// <summary>
        /// 标题对应的子页面键：一个标题只对应一个子页面，标题本身即为键。
        /// </summary>
        public static string GetUniqueKey(string title)
        {
            return title;
        }
    }
}
