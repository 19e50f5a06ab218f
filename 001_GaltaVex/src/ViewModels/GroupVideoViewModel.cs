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

        /// <summary>
        /// 绘制成员列表：视图模型不带群成员，列表由群视频窗体填入（GroupVideoChatWindow.DataBind 随即换上自己的列表），
        /// 此处无可绘制的成员。
        /// </summary>
        private void PaintGroupUserModel()
        {
        }
    }
}
