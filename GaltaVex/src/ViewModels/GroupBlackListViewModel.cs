/*
 * Holds the group blacklist collection. Its setter only stores the value, with no change
 * notification when it is replaced.
 */
using GaltaVex.Models;

namespace GaltaVex.ViewModels
{
    class GroupBlackListViewModel
    {
        private ObservableObject<GroupBlackListModel> groupBlackListModels;
        public ObservableObject<GroupBlackListModel> GroupBlackListModels
        {
            get
            {
                return groupBlackListModels;
            }

            set
            {
                groupBlackListModels = value;
            }
        }
    }
}
