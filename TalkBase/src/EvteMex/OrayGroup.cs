using System;
using System.Collections.Generic;
using TalkBase;

namespace EvteMex
{
    /// <summary>
    /// 群组。成员、管理员、群名片等都在 GroupBase 中；这里的三个属性把它们交给序列化，
    /// 使群组在客户端与服务端之间传送时不丢失。
    /// </summary>
    [Serializable]
    public class OrayGroup : GroupBase
    {
        public OrayGroup()
        {
        }

        /// <summary>
        /// 即 MemberList。
        /// </summary>
        public List<string> Members
        {
            get { return this.MemberList; }
            set { OrayGroup.CopyInto(value, this.MemberList); }
        }

        /// <summary>
        /// 即 GetAdministratorIDList()。
        /// </summary>
        public List<string> Administrators
        {
            get { return this.GetAdministratorIDList(); }
            set { OrayGroup.CopyInto(value, this.GetAdministratorIDList()); }
        }

        /// <summary>
        /// 即 NickNameDicationary。
        /// </summary>
        public Dictionary<string, string> NickNames
        {
            get { return this.NickNameDicationary; }
            set
            {
                if (value == null || value == this.NickNameDicationary)
                {
                    return;
                }
                this.NickNameDicationary.Clear();
                foreach (KeyValuePair<string, string> pair in value)
                {
                    this.NickNameDicationary.Add(pair.Key, pair.Value);
                }
            }
        }

        private static void CopyInto(List<string> source, List<string> target)
        {
            if (source == null || source == target)
            {
                return;
            }
            target.Clear();
            target.AddRange(source);
        }
    }
}
