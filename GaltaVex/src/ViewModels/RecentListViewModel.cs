using GaltaVex.Models;

namespace GaltaVex.ViewModels
{
    /// <summary>
    /// 最近联系人列表（按目录）的视图模型
    /// </summary>
    public class RecentListViewModel
    {
        public ObservableObject<RecentListModel> RecentListModels { get; set; }
    }
}
