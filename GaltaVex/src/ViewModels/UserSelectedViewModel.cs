/*
 * Holds one ObservableObject-wrapped UserSelectedModel for binding and declares the
 * PropertyChanged event; the setter only stores the reference, and the constructor leaves it null
 * until assigned.
 */
using GaltaVex.Models;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace GaltaVex.ViewModels
{
    public class UserSelectedViewModel : INotifyPropertyChanged
    {
        private ObservableObject<UserSelectedModel> userSelectedModel;

        public ObservableObject<UserSelectedModel> UserSelectedModels { get => userSelectedModel; set => userSelectedModel = value; }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChangeed(PropertyChangedEventArgs e)
        {
            this.PropertyChanged?.Invoke(this, e);
        }

        public UserSelectedViewModel() {
        }

    }
}
