using GaltaVex.Models;

namespace GaltaVex.ViewModels
{
    public partial class GroupVideoViewModel
    {
        public ObservableObject<GroupVideoModel> GroupVideoList { get; set; }

        /// <summary>
        /// 填充成员的部分方法：没有实现时调用被略去，列表由窗口填充。
        /// </summary>
        partial void PaintGroupUserModel();

        public GroupVideoViewModel()
        {
            // Created first so GroupVideoList is set when PaintGroupUserModel runs.
            this.GroupVideoList = new ObservableObject<GroupVideoModel>();
            this.PaintGroupUserModel();
        }
    }
}
