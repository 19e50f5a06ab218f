/*
 * Places a unit in the organization tree through its org ID, full path, level and parent ID.
 */
namespace TalkBase
{
    /// <summary>
    /// 组织架构的明细行（一个部门或者一个职工）
    /// </summary>
    public interface IOrgItem : IUnit
    { 
        string OrgID { get; set; }
        string OrgFullPath { get; set; }
        int OrgLevel { get; set; }
        string ParentID { get; set; }
    }
}
