using System;

namespace EvteMex
{
    /// <summary>
    /// 敏感词记录（SensitiveRecordPage 的一项）。
    /// </summary>
    [Serializable]
    public class SensitiveRecord
    {
    }
}
