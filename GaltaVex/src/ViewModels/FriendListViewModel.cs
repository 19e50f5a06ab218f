/*
 * Exposes a friend list collection and a page title for binding. Neither setter raises a
 * notification. After assigning or changing FriendListModels, callers call
 * RefToUI_FriendListModels so that bound views read it again.
 */
using GaltaVex.Models;
using System.ComponentModel;

namespace GaltaVex.ViewModels
{
    public class FriendListViewModel:INotifyPropertyChanged
    {
        private ObservableObject<FriendListModel> friendListModels;
        public ObservableObject<FriendListModel> FriendListModels
        {
            get
            {
                return friendListModels;
            }
            set
            {
                friendListModels = value;
            }
        }

        private string pageTitle;

        public string PageTitle
        {
            get { return pageTitle; }
            set { pageTitle = value; }
        }

        /// <summary>
        /// Call this after any change to FriendListModels that bound views should show. PageTitle
        /// has no matching method, so title changes stay unseen.
        /// </summary>
        public void RefToUI_FriendListModels()
        {
            OnPropertyChangeed(new PropertyChangedEventArgs("FriendListModels"));
        }
        private void OnPropertyChangeed(PropertyChangedEventArgs e)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, e);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
