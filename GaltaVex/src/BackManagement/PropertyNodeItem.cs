/*
 * Holds one node of a tree of named items with icons, and tells listeners when any of its values
 * change. Every public setter stores the value in a private backing property and then, if a
 * handler is attached to PropertyChanged, raises it with that public property's name. Nodes nest
 * through Children, which the constructor fills with an empty collection of the same node type.
 */
using System.ComponentModel;

namespace GaltaVex.BackManagement
{
    public class PropertyNodeItem : INotifyPropertyChanged
    {
        /// <summary>
        /// These backing stores are private auto-properties; assigning them directly raises no
        /// notification, only the public wrappers do.
        /// </summary>
        private string icon { get; set; }

        private string editIcon { get; set; }

        private string displayName { get; set; }

        private string name { get; set; }

        private ObservableObject<PropertyNodeItem> children { get; set; }

        public PropertyNodeItem()
        {
            // Goes through the public setter, but no handler can be attached yet during
            // construction, so nothing is raised.
            Children = new ObservableObject<PropertyNodeItem>();
        }

        public string Icon
        {
            get
            {
                return this.icon;
            }
            set
            {
                this.icon = value;
                // The null check skips raising when nothing is subscribed; the name passed must
                // match the public property for listeners to recognise it.
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("Icon"));
                }
            }
        }

        public string EditIcon
        {
            get
            {
                return this.editIcon;
            }
            set
            {
                this.editIcon = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("EditIcon"));
            }
        }

        public string DisplayName
        {
            get
            {
                return this.displayName;
            }
            set
            {
                displayName = value;
                if (this.PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("DisplayName"));
                }
            }
        }

        public string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                name = value;
                if (this.PropertyChanged != null)
                    this.PropertyChanged(this, new PropertyChangedEventArgs("Name"));
            }
        }

        public ObservableObject<PropertyNodeItem> Children
        {
            get
            {
                return this.children;
            }
            set
            {
                // Only replacing the whole collection raises Children here; adding or removing
                // nodes inside it is not reported by this setter.
                this.children = value;
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("Children"));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
