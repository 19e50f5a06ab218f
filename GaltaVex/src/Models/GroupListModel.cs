/*
 * Holds one named catalog of OrayGroupPlus groups for a WPF view and works out from that list
 * whether the catalog should be shown. Only ShowGroupBlack raises PropertyChanged when set, and
 * the other setters stay silent. After GroupList or a group's ShowVisibility changes, a caller
 * must invoke RefToUI, which announces IsVisibility and GroupList so bindings re-read both. The
 * constructor starts both visibility flags as Visible.
 */
using System.Linq;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;

namespace GaltaVex.Models
{
    public class GroupListModel : INotifyPropertyChanged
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

        public Visibility ShowGroupBlack
        {
            get
            {
                return this.showGroupBlack;
            }
            set
            {
                this.showGroupBlack = value;
                // Raising the event here lets a bound control hide or show the black-list entry as
                // soon as the value changes, without waiting for RefToUI.
                this.OnPropertyChangeed(new PropertyChangedEventArgs("ShowGroupBlack"));
            }
        }

        public ObservableCollection<OrayGroupPlus> GroupList
        {
            get
            {
                return this.groupList;
            }
            set
            {
                this.groupList = value;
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
                // For example, a list of three groups where one has ShowVisibility set to Visible
                // passes true, while a null, empty or all-hidden list passes false to
                // ExtenseMethod.GetVisibility.
                return ExtenseMethod.GetVisibility(this.GroupList != null && this.GroupList.Where<OrayGroupPlus>((OrayGroupPlus p) => p.ShowVisibility == Visibility.Visible).Any<OrayGroupPlus>());
            }
        }

        public void RefToUI()
        {
            this.OnPropertyChangeed(new PropertyChangedEventArgs("IsVisibility"));
            this.OnPropertyChangeed(new PropertyChangedEventArgs("GroupList"));
        }

        private void OnPropertyChangeed(PropertyChangedEventArgs e)
        {
            // The local copy keeps the null check and the call on the same delegate even if a
            // subscriber detaches in between.
            PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if (propertyChanged != null)
            {
                propertyChanged(this, e);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public GroupListModel()
        {
            this.showCreateGroup = Visibility.Visible;
            this.showGroupBlack = Visibility.Visible;
        }

        private string catalogName;

        private Visibility showCreateGroup;

        private Visibility showGroupBlack;

        private ObservableCollection<OrayGroupPlus> groupList;

        private bool isExpanded;
    }
}
