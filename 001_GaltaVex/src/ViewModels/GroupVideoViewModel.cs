using GaltaVex.Models;

namespace GaltaVex.ViewModels
{
    public partial class GroupVideoViewModel
    {
        public ObservableObject<GroupVideoModel> GroupVideoList { get; set; }

        public GroupVideoViewModel()
        {
            // Created first so GroupVideoList is set when PaintGroupUserModel runs.
            this.GroupVideoList = new ObservableObject<GroupVideoModel>();
            this.PaintGroupUserModel();
        }
    }
}
