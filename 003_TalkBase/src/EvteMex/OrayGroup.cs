using System;
using TalkBase;

namespace EvteMex
{
    /// <summary>
    /// 群组。成员、管理员、群名片等都在 GroupBase 中。
    /// </summary>
    [Serializable]
    public class OrayGroup : GroupBase
    {
        public OrayGroup()
        {
        }
    }
}
