/*
 * Holds one ObservableObject-wrapped OrayGroupPlus selection for binding and declares the
 * PropertyChanged event; the constructor leaves the field null until a caller assigns it.
 */
using OMCS.Passive;
using GaltaVex.Models;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Security.Policy;

namespace GaltaVex.ViewModels
{
    public class GroupSelectedViewModel : INotifyPropertyChanged
    {
        private ObservableObject<OrayGroupPlus> groupSelectedModel;

        /// <summary>
        /// Both accessors pass straight through to the field, and assignment raises no change
        /// notification.
        /// </summary>
        public ObservableObject<OrayGroupPlus> GroupSelectedModels { get => groupSelectedModel; set => groupSelectedModel = value; }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChangeed(PropertyChangedEventArgs e)
        {
            this.PropertyChanged?.Invoke(this, e);
        }

        public GroupSelectedViewModel() {
        }

    }
}
