/*
 * Holds the group list collection. Assigning a new collection only stores it and raises no change
 * notification.
 */
using GaltaVex.Models;

namespace GaltaVex.ViewModels
{
    class GroupListViewModel
    {
        private ObservableObject<GroupListModel> groupListModels;
        public ObservableObject<GroupListModel> GroupListModels
        {
            get
            {
                return groupListModels;
            }

            set
            {
                groupListModels = value;
            }
        }
    }
}
