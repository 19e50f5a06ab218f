/*
 * Holds a category name and its collection of Product items for data binding. Setting either
 * property raises PropertyChanged with that property's name, so bound views refresh when the name
 * changes or the whole collection is replaced.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace GaltaVex.ViewModels
{
    public class CategoryModel : INotifyPropertyChanged
    {
        private string categoryName;
        public string CategoryName
        {
            get { return categoryName; }
            set { categoryName = value; OnPropertyChangeed(new PropertyChangedEventArgs("CategoryName")); }
        }

        private ObservableCollection<Product> products;
        public ObservableCollection<Product> Products
        {
            get { return products; }
            set { products = value; OnPropertyChangeed(new PropertyChangedEventArgs("Products")); }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChangeed(PropertyChangedEventArgs e)
        {
            // Raising is skipped when no handler is subscribed, because invoking a null event
            // would throw.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, e);
            }
        }
    }
}
