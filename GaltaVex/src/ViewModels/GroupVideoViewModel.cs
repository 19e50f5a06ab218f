using GaltaVex.Models;

namespace GaltaVex.ViewModels
{
    public partial class GroupVideoViewModel
    {
        public ObservableObject<GroupVideoModel> GroupVideoList { get; set; }

        /// <summary>
        /// Partial method that fills the members: with no implementation the call is left out, and
        /// the window fills the list.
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
