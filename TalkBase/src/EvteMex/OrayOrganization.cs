using System;
using TalkBase;

namespace EvteMex
{
    /// <summary>
    /// 组织架构中的一个部门。ID 即部门的路径：上级部门的ID、分隔符（'/' 或 '\'）、本部门的名称部分。
    /// </summary>
    [Serializable]
    public class OrayOrganization : IOrgItem
    {
        public OrayOrganization()
        {
        }

        /// <summary>
        /// 由路径形式的ID得出上级部门的ID与层级（根部门的层级为0，上级ID为空）。
        /// </summary>
        public OrayOrganization(string id, string name)
        {
            this.OrgID = id;
            this.OrgFullPath = id;
            this.Name = name;
            int index = id.LastIndexOfAny(new char[] { '/', '\\' });
            this.ParentID = index < 0 ? string.Empty : id.Substring(0, index);
            int level = 0;
            foreach (char c in id)
            {
                if (c == '/' || c == '\\')
                {
                    ++level;
                }
            }
            this.OrgLevel = level;
        }

        public string OrgID { get; set; } = string.Empty;

        public string ID
        {
            get { return this.OrgID; }
        }

        public string Name { get; set; } = string.Empty;

        public string CommentName { get; set; } = string.Empty;

        public string DisplayName
        {
            get { return string.IsNullOrEmpty(this.CommentName) ? this.Name : this.CommentName; }
        }

        public bool IsUser
        {
            get { return false; }
        }

        public UnitType UnitType
        {
            get { return UnitType.Org; }
        }

        public LastWordsRecord LastWordsRecord { get; set; }

        public string OrgFullPath { get; set; } = string.Empty;

        public int OrgLevel { get; set; }

        public string ParentID { get; set; } = string.Empty;
    }
}
