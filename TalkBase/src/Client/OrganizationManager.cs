using System.Collections.Generic;
using ESBasic;

namespace TalkBase.Client
{
    /// <summary>
    /// 组织架构（部门与职工）：登录时从服务器加载，以 ParentID 连成树。
    /// </summary>
    public class OrganizationManager<TOrg> : IOrgInfoProvider<TOrg>
        where TOrg : IOrgItem
    {
        /// <summary>
        /// 部门全称中各级名称之间的分隔符。
        /// </summary>
        private const string PathSeparator = "/";

        private readonly object locker = new object();
        private List<TOrg> items = new List<TOrg>();

        public event CbGeneric<TOrg> OrgItemAdded;
        public event CbGeneric<TOrg> OrgItemChanged;
        public event CbGeneric<string> OrgItemDeleted;

        public int Version { get; set; }

        internal void Load(List<TOrg> list)
        {
            lock (this.locker)
            {
                this.items = list;
            }
        }

        /// <summary>
        /// 以新的列表替换，并按 itemID 在新旧列表中的有无触发 OrgItemAdded、OrgItemChanged 或 OrgItemDeleted。
        /// </summary>
        internal void Reload(List<TOrg> list, string itemID)
        {
            bool existed = this.Get(itemID) != null;
            this.Load(list);
            TOrg item = this.Get(itemID);
            CbGeneric<TOrg> handler = existed ? this.OrgItemChanged : this.OrgItemAdded;
            if (item == null)
            {
                CbGeneric<string> deleted = this.OrgItemDeleted;
                if (existed && deleted != null)
                {
                    deleted(itemID);
                }
            }
            else if (handler != null)
            {
                handler(item);
            }
        }

        public TOrg Get(string itemID)
        {
            lock (this.locker)
            {
                return this.items.Find(x => x.ID == itemID);
            }
        }

        public List<TOrg> GetItems()
        {
            lock (this.locker)
            {
                return new List<TOrg>(this.items);
            }
        }

        /// <summary>
        /// 部门名称；没有该部门时返回空串。
        /// </summary>
        public string GetOrgName(string orgID)
        {
            TOrg item = this.Get(orgID);
            return item == null ? string.Empty : item.Name;
        }

        public string GetByID(string orgID)
        {
            return this.GetOrgName(orgID);
        }

        /// <summary>
        /// 从顶级部门到该部门的各级名称，如“总部/研发部”；没有该部门时返回空串。
        /// </summary>
        public string GetOrgFullName(string orgID)
        {
            List<string> names = new List<string>();
            TOrg item = this.Get(orgID);
            while (item != null)
            {
                names.Insert(0, item.Name);
                item = string.IsNullOrEmpty(item.ParentID) ? default(TOrg) : this.Get(item.ParentID);
            }
            return string.Join(PathSeparator, names);
        }
    }
}
