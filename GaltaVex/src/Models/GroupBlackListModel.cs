/*
 * Holds one named catalog of ZaltaVexPlus users for a WPF view and works out from that list
 * whether the catalog should be shown. The property setters raise no change notification. After
 * the list or its members' ShowVisibility values change, a caller has to invoke RefToUI so bound
 * controls re-read IsVisibility. The constructor starts ShowCreateGroup as Visible.
 */
using System.Linq;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows;

namespace GaltaVex.Models
{
    public class GroupBlackListModel : INotifyPropertyChanged
    {
        public string CatalogName
        {
            get
            {
                return this.catalogName;
            }
            set
            {
                this.catalogName = value;
            }
        }

        public Visibility ShowCreateGroup
        {
            get
            {
                return this.showCreateGroup;
            }
            set
            {
                this.showCreateGroup = value;
            }
        }

        public ObservableCollection<ZaltaVexPlus> UserList
        {
            get
            {
                return this.userList;
            }
            set
            {
                this.userList = value;
            }
        }

        public bool IsExpanded
        {
            get
            {
                return this.isExpanded;
            }
            set
            {
                this.isExpanded = value;
            }
        }

        public Visibility IsVisibility
        {
            get
            {
                // The flag is true only when UserList is non-null and at least one member has
                // ShowVisibility set to Visible, so a null or empty list yields false;
                // ExtenseMethod.GetVisibility turns the flag into a Visibility.
                return ExtenseMethod.GetVisibility(this.UserList != null && this.UserList.Where<ZaltaVexPlus>((ZaltaVexPlus p) => p.ShowVisibility == Visibility.Visible).Any<ZaltaVexPlus>());
            }
        }

        public void RefToUI()
        {
            this.OnPropertyChangeed(new PropertyChangedEventArgs("IsVisibility"));
            this.OnPropertyChangeed(new PropertyChangedEventArgs("GroupList"));
        }

        private void OnPropertyChangeed(PropertyChangedEventArgs e)
        {
            // Copying the handler first means a subscriber removed between the null check and the
            // call cannot cause a null invocation.
            PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if (propertyChanged != null)
            {
                propertyChanged(this, e);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public GroupBlackListModel()
        {
            this.showCreateGroup = Visibility.Visible;
        }

        private string catalogName;

        private Visibility showCreateGroup;

        private ObservableCollection<ZaltaVexPlus> userList;

        private bool isExpanded;
    }
}
