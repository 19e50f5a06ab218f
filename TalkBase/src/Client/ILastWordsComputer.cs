namespace TalkBase.NetCore.Client
{
    /// <summary>
    /// 计算最近联系人列表中一个单元的最后一句话的预览。
    /// </summary>
    public interface ILastWordsComputer
    {
        string GetLastWords(IUnit unit);
    }
}
