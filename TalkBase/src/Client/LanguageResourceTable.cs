namespace TalkBase.Client
{
    /// <summary>
    /// 代表一张按编号取文字的字符串表，其文字不在本项目中：Read 返回编号本身的文本。
    /// </summary>
    public class LanguageResourceTable
    {
        public string Read(int id)
        {
            return id.ToString();
        }
    }
}
