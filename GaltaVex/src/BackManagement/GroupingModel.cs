/*
 * Represents one node in a tree of groups and members, with child nodes held in an observable
 * collection for data binding. Selection lives in IsSelete, and setting it raises change
 * notifications for itself and for the two Visibility properties derived from it, so bound views
 * refresh all three together. The head image is replaced by a fixed resource when the node's Id
 * equals the main window's MyID.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace GaltaVex.BackManagement
{
    public class GroupingModel: INotifyPropertyChanged
    {
        public bool IsGrouping { get; set; }
        public ObservableCollection<GroupingModel> Children { get; set; }

        public string DisplayName { get; set; }
        public string Name { get; set; }

        public string Id { get; set; }


        public System.Windows.Media.ImageSource showHeadImageSource;
        /// <summary>
        /// This property raises no change notification, so a later change to the backing field or
        /// to Id is not pushed to bound views.
        /// </summary>
        public System.Windows.Media.ImageSource ShowHeadImageSource
        {
            get{

                if (Id == App.MainWindow.MyID)
                {
                    return ExtenseMethod.GetImageSource(GaltaVex.Properties.Resources.FileAssistant);
                }
                return showHeadImageSource;
            }
        }
        public bool isSelete;
        public bool IsSelete { get
            {
                return isSelete;
            }
            set
            {
                isSelete = value;
                this.OnPropertyChangeed(new PropertyChangedEventArgs("IsSelete"));
                this.OnPropertyChangeed(new PropertyChangedEventArgs("IsSeleteState"));
                this.OnPropertyChangeed(new PropertyChangedEventArgs("IsNoSeleteState"));
            }
        }

        /// <summary>
        /// Both state properties are opposite readings of IsSelete through GetVisibility, and their
        /// setters do nothing, so only assigning IsSelete changes what they return.
        /// </summary>
        public Visibility IsSeleteState
        {
            get
            {
               return (!IsSelete).GetVisibility();
            } set
            {
                
            }
        }
        public Visibility IsNoSeleteState
        {
            get
            {
                return IsSelete.GetVisibility();
            }
            set
            {
                
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// PropertyChanged is raised only when at least one handler is attached.
        /// </summary>
        private void OnPropertyChangeed(PropertyChangedEventArgs e)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, e);
        }
    }
}
