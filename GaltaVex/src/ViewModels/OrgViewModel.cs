using GaltaVex.Models;

namespace GaltaVex.ViewModels
{
    /// <summary>
    /// 组织架构树的视图模型
    /// </summary>
    public class OrgViewModel
    {
        public ObservableObject<OrgItemLevel> OrgListModels { get; set; }
    }
}
