using EvteMex;
using TalkBase;

namespace GaltaVex.Models
{
    /// <summary>
    /// 组织架构树的节点（组织或用户）：ID、名称、上级ID、组织的全路径。
    /// </summary>
    public abstract class BasicOrgItemLevel
    {
        private string name;

        protected BasicOrgItemLevel()
        {
        }

        /// <summary>
        /// 组织的上级是 ParentID，用户的上级是他所在的组织。
        /// </summary>
        protected BasicOrgItemLevel(IUnit unit)
        {
            this.ID = unit.ID;
            this.Name = unit.Name;
            this.DisplayName = unit.DisplayName;
            this.IsUser = unit.IsUser;
            OrayOrganization org = unit as OrayOrganization;
            if (org != null)
            {
                this.ParentID = org.ParentID;
                this.FullPath = org.OrgFullPath;
            }
            ZaltaVex user = unit as ZaltaVex;
            if (user != null)
            {
                this.ParentID = user.OrgID;
            }
        }

        public string ID { get; protected set; }

        /// <summary>
        /// 改名（如部门重命名）时显示名随之改变：树上显示的是 DisplayName。
        /// </summary>
        public string Name
        {
            get { return this.name; }
            set
            {
                this.name = value;
                this.DisplayName = value;
            }
        }

        public string DisplayName { get; set; }

        public string ParentID { get; protected set; }

        public string FullPath { get; protected set; }

        public bool IsUser { get; protected set; }

        /// <summary>
        /// 下级节点数
        /// </summary>
        public abstract int GetItemCount();
    }
}
