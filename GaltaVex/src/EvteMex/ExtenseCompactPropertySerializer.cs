using ESPlus.Serialization;

namespace EvteMex
{
    /// <summary>
    /// 程序的契约序列化器（App 启动时设为 CompactPropertySerializer.Default）。
    /// </summary>
    public class ExtenseCompactPropertySerializer : CompactPropertySerializer
    {
    }
}
